namespace PriroVel
{
    partial class AgentConnectionSetupForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.agentGroupBox = new System.Windows.Forms.GroupBox();
            this.spaceNameLabel = new System.Windows.Forms.Label();
            this.spaceNameTextBox = new System.Windows.Forms.TextBox();
            this.SpaceCreateTextBox = new System.Windows.Forms.TextBox();
            this.showPasswordCheckBox = new System.Windows.Forms.CheckBox();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.userTextBox = new System.Windows.Forms.TextBox();
            this.userLabel = new System.Windows.Forms.Label();
            this.serverTextBox = new System.Windows.Forms.TextBox();
            this.serverLabel = new System.Windows.Forms.Label();
            this.controlPanel = new System.Windows.Forms.Panel();
            this.saveButton = new System.Windows.Forms.Button();
            this.testButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.EncryptionGroupBox = new System.Windows.Forms.GroupBox();
            this.setPasswordCheckBox = new System.Windows.Forms.CheckBox();
            this.setPasswordTextBox = new System.Windows.Forms.TextBox();
            this.setPasswordLabel = new System.Windows.Forms.Label();
            this.StatusInfoLabel = new System.Windows.Forms.Label();
            this.statusLabel = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.agentGroupBox.SuspendLayout();
            this.controlPanel.SuspendLayout();
            this.EncryptionGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // agentGroupBox
            // 
            this.agentGroupBox.Controls.Add(this.spaceNameLabel);
            this.agentGroupBox.Controls.Add(this.spaceNameTextBox);
            this.agentGroupBox.Controls.Add(this.SpaceCreateTextBox);
            this.agentGroupBox.Controls.Add(this.showPasswordCheckBox);
            this.agentGroupBox.Controls.Add(this.passwordTextBox);
            this.agentGroupBox.Controls.Add(this.passwordLabel);
            this.agentGroupBox.Controls.Add(this.userTextBox);
            this.agentGroupBox.Controls.Add(this.userLabel);
            this.agentGroupBox.Controls.Add(this.serverTextBox);
            this.agentGroupBox.Controls.Add(this.serverLabel);
            this.agentGroupBox.Location = new System.Drawing.Point(10, 37);
            this.agentGroupBox.Name = "agentGroupBox";
            this.agentGroupBox.Size = new System.Drawing.Size(375, 173);
            this.agentGroupBox.TabIndex = 0;
            this.agentGroupBox.TabStop = false;
            this.agentGroupBox.Text = "Agent Settings";
            // 
            // spaceNameLabel
            // 
            this.spaceNameLabel.AutoSize = true;
            this.spaceNameLabel.Location = new System.Drawing.Point(7, 126);
            this.spaceNameLabel.Name = "spaceNameLabel";
            this.spaceNameLabel.Size = new System.Drawing.Size(72, 13);
            this.spaceNameLabel.TabIndex = 0;
            this.spaceNameLabel.Text = "Space Name:";
            // 
            // spaceNameTextBox
            // 
            this.spaceNameTextBox.Location = new System.Drawing.Point(85, 119);
            this.spaceNameTextBox.Name = "spaceNameTextBox";
            this.spaceNameTextBox.Size = new System.Drawing.Size(282, 20);
            this.spaceNameTextBox.TabIndex = 4;
            this.spaceNameTextBox.Click += new System.EventHandler(this.textBoxModifiedChanged);
            this.spaceNameTextBox.TextChanged += new System.EventHandler(this.textBoxModifiedChanged);
            // 
            // SpaceCreateTextBox
            // 
            this.SpaceCreateTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.SpaceCreateTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.SpaceCreateTextBox.Location = new System.Drawing.Point(7, 145);
            this.SpaceCreateTextBox.Name = "SpaceCreateTextBox";
            this.SpaceCreateTextBox.Size = new System.Drawing.Size(360, 13);
            this.SpaceCreateTextBox.TabIndex = 0;
            this.SpaceCreateTextBox.TabStop = false;
            this.SpaceCreateTextBox.Text = "The space will be created or activated if required.";
            // 
            // showPasswordCheckBox
            // 
            this.showPasswordCheckBox.AutoSize = true;
            this.showPasswordCheckBox.Location = new System.Drawing.Point(85, 96);
            this.showPasswordCheckBox.Name = "showPasswordCheckBox";
            this.showPasswordCheckBox.Size = new System.Drawing.Size(102, 17);
            this.showPasswordCheckBox.TabIndex = 0;
            this.showPasswordCheckBox.TabStop = false;
            this.showPasswordCheckBox.Text = "Show Password";
            this.showPasswordCheckBox.UseVisualStyleBackColor = true;
            this.showPasswordCheckBox.CheckStateChanged += new System.EventHandler(this.showPasswordCheckBox_CheckedChanged);
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(83, 70);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new System.Drawing.Size(282, 20);
            this.passwordTextBox.TabIndex = 3;
            this.passwordTextBox.Click += new System.EventHandler(this.textBoxModifiedChanged);
            this.passwordTextBox.TextChanged += new System.EventHandler(this.textBoxModifiedChanged);
            // 
            // passwordLabel
            // 
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(8, 77);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(56, 13);
            this.passwordLabel.TabIndex = 0;
            this.passwordLabel.Text = "Password:";
            // 
            // userTextBox
            // 
            this.userTextBox.Location = new System.Drawing.Point(83, 44);
            this.userTextBox.Name = "userTextBox";
            this.userTextBox.Size = new System.Drawing.Size(282, 20);
            this.userTextBox.TabIndex = 2;
            this.userTextBox.Click += new System.EventHandler(this.textBoxModifiedChanged);
            this.userTextBox.TextChanged += new System.EventHandler(this.textBoxModifiedChanged);
            // 
            // userLabel
            // 
            this.userLabel.AutoSize = true;
            this.userLabel.Location = new System.Drawing.Point(8, 51);
            this.userLabel.Name = "userLabel";
            this.userLabel.Size = new System.Drawing.Size(32, 13);
            this.userLabel.TabIndex = 0;
            this.userLabel.Text = "User:";
            // 
            // serverTextBox
            // 
            this.serverTextBox.Location = new System.Drawing.Point(83, 18);
            this.serverTextBox.Name = "serverTextBox";
            this.serverTextBox.Size = new System.Drawing.Size(282, 20);
            this.serverTextBox.TabIndex = 1;
            this.serverTextBox.Click += new System.EventHandler(this.textBoxModifiedChanged);
            this.serverTextBox.TextChanged += new System.EventHandler(this.textBoxModifiedChanged);
            // 
            // serverLabel
            // 
            this.serverLabel.AutoSize = true;
            this.serverLabel.Location = new System.Drawing.Point(8, 25);
            this.serverLabel.Name = "serverLabel";
            this.serverLabel.Size = new System.Drawing.Size(63, 13);
            this.serverLabel.TabIndex = 0;
            this.serverLabel.Text = "Agent URL:";
            // 
            // controlPanel
            // 
            this.controlPanel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.controlPanel.Controls.Add(this.saveButton);
            this.controlPanel.Controls.Add(this.testButton);
            this.controlPanel.Controls.Add(this.cancelButton);
            this.controlPanel.Location = new System.Drawing.Point(9, 292);
            this.controlPanel.Name = "controlPanel";
            this.controlPanel.Size = new System.Drawing.Size(375, 29);
            this.controlPanel.TabIndex = 21;
            // 
            // saveButton
            // 
            this.saveButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.saveButton.Location = new System.Drawing.Point(213, 3);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(75, 23);
            this.saveButton.TabIndex = 8;
            this.saveButton.Text = "Save";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveFileButton_Click);
            // 
            // testButton
            // 
            this.testButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.testButton.Location = new System.Drawing.Point(131, 3);
            this.testButton.Name = "testButton";
            this.testButton.Size = new System.Drawing.Size(75, 23);
            this.testButton.TabIndex = 7;
            this.testButton.Text = "Test";
            this.testButton.UseVisualStyleBackColor = true;
            this.testButton.Click += new System.EventHandler(this.testButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(295, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 9;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // EncryptionGroupBox
            // 
            this.EncryptionGroupBox.Controls.Add(this.setPasswordCheckBox);
            this.EncryptionGroupBox.Controls.Add(this.setPasswordTextBox);
            this.EncryptionGroupBox.Controls.Add(this.setPasswordLabel);
            this.EncryptionGroupBox.Location = new System.Drawing.Point(10, 217);
            this.EncryptionGroupBox.Name = "EncryptionGroupBox";
            this.EncryptionGroupBox.Size = new System.Drawing.Size(375, 68);
            this.EncryptionGroupBox.TabIndex = 0;
            this.EncryptionGroupBox.TabStop = false;
            this.EncryptionGroupBox.Text = "Encrypt Connection Data";
            // 
            // setPasswordCheckBox
            // 
            this.setPasswordCheckBox.AutoSize = true;
            this.setPasswordCheckBox.Location = new System.Drawing.Point(86, 44);
            this.setPasswordCheckBox.Name = "setPasswordCheckBox";
            this.setPasswordCheckBox.Size = new System.Drawing.Size(102, 17);
            this.setPasswordCheckBox.TabIndex = 0;
            this.setPasswordCheckBox.TabStop = false;
            this.setPasswordCheckBox.Text = "Show Password";
            this.setPasswordCheckBox.UseVisualStyleBackColor = true;
            this.setPasswordCheckBox.CheckStateChanged += new System.EventHandler(this.showPasswordCheckBox_CheckedChanged);
            // 
            // setPasswordTextBox
            // 
            this.setPasswordTextBox.Location = new System.Drawing.Point(84, 18);
            this.setPasswordTextBox.Name = "setPasswordTextBox";
            this.setPasswordTextBox.Size = new System.Drawing.Size(282, 20);
            this.setPasswordTextBox.TabIndex = 5;
            this.setPasswordTextBox.Click += new System.EventHandler(this.textBoxModifiedChanged);
            this.setPasswordTextBox.TextChanged += new System.EventHandler(this.textBoxModifiedChanged);
            // 
            // setPasswordLabel
            // 
            this.setPasswordLabel.AutoSize = true;
            this.setPasswordLabel.Location = new System.Drawing.Point(9, 25);
            this.setPasswordLabel.Name = "setPasswordLabel";
            this.setPasswordLabel.Size = new System.Drawing.Size(75, 13);
            this.setPasswordLabel.TabIndex = 0;
            this.setPasswordLabel.Text = "Set Password:";
            // 
            // StatusInfoLabel
            // 
            this.StatusInfoLabel.AutoSize = true;
            this.StatusInfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.StatusInfoLabel.Location = new System.Drawing.Point(98, 15);
            this.StatusInfoLabel.Name = "StatusInfoLabel";
            this.StatusInfoLabel.Size = new System.Drawing.Size(124, 13);
            this.StatusInfoLabel.TabIndex = 40;
            this.StatusInfoLabel.Text = "<connection Status>";
            this.StatusInfoLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.statusLabel.Location = new System.Drawing.Point(22, 17);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(43, 13);
            this.statusLabel.TabIndex = 38;
            this.statusLabel.Text = "Status :";
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.progressBar1.Location = new System.Drawing.Point(10, 12);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(375, 18);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 39;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // AgentConnectionSetupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(404, 330);
            this.Controls.Add(this.StatusInfoLabel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.EncryptionGroupBox);
            this.Controls.Add(this.agentGroupBox);
            this.Controls.Add(this.controlPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AgentConnectionSetupForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "BrariTor Agent Connection Setup";
            this.agentGroupBox.ResumeLayout(false);
            this.agentGroupBox.PerformLayout();
            this.controlPanel.ResumeLayout(false);
            this.EncryptionGroupBox.ResumeLayout(false);
            this.EncryptionGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox agentGroupBox;
        private System.Windows.Forms.CheckBox showPasswordCheckBox;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox userTextBox;
        private System.Windows.Forms.Label userLabel;
        private System.Windows.Forms.TextBox serverTextBox;
        private System.Windows.Forms.Label serverLabel;
        private System.Windows.Forms.Panel controlPanel;
        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Button testButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.TextBox SpaceCreateTextBox;
        private System.Windows.Forms.Label spaceNameLabel;
        private System.Windows.Forms.TextBox spaceNameTextBox;
        private System.Windows.Forms.GroupBox EncryptionGroupBox;
        private System.Windows.Forms.CheckBox setPasswordCheckBox;
        private System.Windows.Forms.TextBox setPasswordTextBox;
        private System.Windows.Forms.Label setPasswordLabel;
        private System.Windows.Forms.Label StatusInfoLabel;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
    }
}
