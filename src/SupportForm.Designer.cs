namespace PriroVel {

	partial class SupportForm {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SupportForm));
			this.logGroupBox = new System.Windows.Forms.GroupBox();
			this.logPathTextBox = new System.Windows.Forms.TextBox();
			this.logNameTextBox = new System.Windows.Forms.TextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.logPathLabel = new System.Windows.Forms.Label();
			this.activateLoggingCheckBox = new System.Windows.Forms.CheckBox();
			this.logNameLabel = new System.Windows.Forms.Label();
			this.supportTextBox = new System.Windows.Forms.TextBox();
			this.saveButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.forumLinkLabel = new System.Windows.Forms.LinkLabel();
			this.logGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// logGroupBox
			// 
			this.logGroupBox.Controls.Add(this.logPathTextBox);
			this.logGroupBox.Controls.Add(this.logNameTextBox);
			this.logGroupBox.Controls.Add(this.browseButton);
			this.logGroupBox.Controls.Add(this.logPathLabel);
			this.logGroupBox.Controls.Add(this.activateLoggingCheckBox);
			this.logGroupBox.Controls.Add(this.logNameLabel);
			this.logGroupBox.Location = new System.Drawing.Point(12, 7);
			this.logGroupBox.Name = "logGroupBox";
			this.logGroupBox.Size = new System.Drawing.Size(410, 98);
			this.logGroupBox.TabIndex = 0;
			this.logGroupBox.TabStop = false;
			this.logGroupBox.Text = "Log File";
			// 
			// logPathTextBox
			// 
			this.logPathTextBox.Location = new System.Drawing.Point(48, 71);
			this.logPathTextBox.Name = "logPathTextBox";
			this.logPathTextBox.Size = new System.Drawing.Size(271, 20);
			this.logPathTextBox.TabIndex = 4;
			this.logPathTextBox.ModifiedChanged += new System.EventHandler(this.textBoxModifiedChanged);
			this.logPathTextBox.TextChanged += new System.EventHandler(this.textBoxModifiedChanged);
			// 
			// logNameTextBox
			// 
			this.logNameTextBox.Location = new System.Drawing.Point(48, 44);
			this.logNameTextBox.Name = "logNameTextBox";
			this.logNameTextBox.Size = new System.Drawing.Size(100, 20);
			this.logNameTextBox.TabIndex = 3;
			this.logNameTextBox.ModifiedChanged += new System.EventHandler(this.textBoxModifiedChanged);
			this.logNameTextBox.TextChanged += new System.EventHandler(this.textBoxModifiedChanged);
			// 
			// browseButton
			// 
			this.browseButton.Location = new System.Drawing.Point(326, 70);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(75, 23);
			this.browseButton.TabIndex = 2;
			this.browseButton.Text = "Browse";
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// logPathLabel
			// 
			this.logPathLabel.AutoSize = true;
			this.logPathLabel.Location = new System.Drawing.Point(10, 78);
			this.logPathLabel.Name = "logPathLabel";
			this.logPathLabel.Size = new System.Drawing.Size(29, 13);
			this.logPathLabel.TabIndex = 1;
			this.logPathLabel.Text = "Path";
			// 
			// activateLoggingCheckBox
			// 
			this.activateLoggingCheckBox.AutoSize = true;
			this.activateLoggingCheckBox.Location = new System.Drawing.Point(6, 20);
			this.activateLoggingCheckBox.Name = "activateLoggingCheckBox";
			this.activateLoggingCheckBox.Size = new System.Drawing.Size(106, 17);
			this.activateLoggingCheckBox.TabIndex = 1;
			this.activateLoggingCheckBox.Text = "Activate Logging";
			this.activateLoggingCheckBox.UseVisualStyleBackColor = true;
			this.activateLoggingCheckBox.CheckedChanged += new System.EventHandler(this.loggingBox_CheckedChanged);
			// 
			// logNameLabel
			// 
			this.logNameLabel.AutoSize = true;
			this.logNameLabel.Location = new System.Drawing.Point(7, 51);
			this.logNameLabel.Name = "logNameLabel";
			this.logNameLabel.Size = new System.Drawing.Size(35, 13);
			this.logNameLabel.TabIndex = 0;
			this.logNameLabel.Text = "Name";
			// 
			// supportTextBox
			// 
			this.supportTextBox.Location = new System.Drawing.Point(12, 112);
			this.supportTextBox.Multiline = true;
			this.supportTextBox.Name = "supportTextBox";
			this.supportTextBox.ReadOnly = true;
			this.supportTextBox.Size = new System.Drawing.Size(410, 139);
			this.supportTextBox.TabIndex = 2;
			this.supportTextBox.Text = resources.GetString("supportTextBox.Text");
			// 
			// saveButton
			// 
			this.saveButton.Location = new System.Drawing.Point(265, 258);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(75, 23);
			this.saveButton.TabIndex = 3;
			this.saveButton.Text = "Save";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(347, 258);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// forumLinkLabel
			// 
			this.forumLinkLabel.AutoSize = true;
			this.forumLinkLabel.Location = new System.Drawing.Point(12, 263);
			this.forumLinkLabel.Name = "forumLinkLabel";
			this.forumLinkLabel.Size = new System.Drawing.Size(91, 13);
			this.forumLinkLabel.TabIndex = 5;
			this.forumLinkLabel.TabStop = true;
			this.forumLinkLabel.Text = "BrariTor Forum";
			this.forumLinkLabel.Click += new System.EventHandler(this.forumLabel_Click);
			// 
			// SupportForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(432, 288);
			this.Controls.Add(this.forumLinkLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.supportTextBox);
			this.Controls.Add(this.logGroupBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SupportForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "SupportForm";
			this.Shown += new System.EventHandler(this.form_shown);
			this.logGroupBox.ResumeLayout(false);
			this.logGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.GroupBox logGroupBox;
		private System.Windows.Forms.TextBox logPathTextBox;
		private System.Windows.Forms.TextBox logNameTextBox;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.Label logPathLabel;
		private System.Windows.Forms.Label logNameLabel;
		private System.Windows.Forms.CheckBox activateLoggingCheckBox;
		private System.Windows.Forms.TextBox supportTextBox;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.LinkLabel forumLinkLabel;
	}
}
