/*
 * Runs a dialog that checks and changes this machine's registration with a client space. The
 * constructor reads the stored user name and registration state, then starts a first test. Every
 * test or connect press goes through backgroundTask, which copies the text boxes into fields and
 * starts a BackgroundWorker. DoWork tests, registers or unregisters off the UI thread and leaves
 * its results in connectionStatus and isRegistered. RunWorkerCompleted puts TDUtils.noShow back
 * and redraws the form through updateStatus.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PriroVel
{
    /*
     * Dialog for the connection to the local BrariTor client, reached through the native library.
     * It tests the connection to a space of the client, registers or unregisters this machine, and
     * shows where the client keeps its logs.
     */
    public class ClientConnectionForm : Form
    {
        /// <summary>
        /// Agent settings the dialog edits. The constructor clears their agent, and each background
        /// task overwrites spaceName from the text box.
        /// </summary>
        public TDConnectionInfo.AgentInfo spaceConfig;

        private bool isRegistered;
        private bool doRegistration;                // the background task registers or unregisters after the test
        private string registrationName;
        /// <summary>
        /// Value TDUtils.noShow had before the current task began; the completion handler puts it
        /// back.
        /// </summary>
        private bool backgroundShow;
        TDClient.ConnectionStatus connectionStatus;

        // every status from AlreadyConnected on means the local client answered and accepted the test
        public bool connectionOK()
        {
            return connectionStatus >= TDClient.ConnectionStatus.AlreadyConnected;
        }

        public bool registeredOK()
        {
            return isRegistered;
        }

        public ClientConnectionForm(TDConnectionInfo.AgentInfo tdAgentInfo)
        {
            InitializeComponent();
            spaceConfig = tdAgentInfo;
            // A local connection has no agent; a stored agent record is not carried over.
            if (spaceConfig.isAgentSet())
            {
                spaceConfig.clear();
            }
            // Stays InternalError until the first background task stores the status it got.
            connectionStatus = TDClient.ConnectionStatus.InternalError;

            TDRegistration reg = new TDRegistration(ref spaceConfig);
            userTextBox.Text = reg.getName();
            isRegistered = reg.isRegistered();
            spaceNameTextBox.Text = spaceConfig.spaceName;

            this.Icon = Properties.Resources.braritor;
            this.Text = TDBrand.brandedString(TDStrings.BrandedSetLocalConnection);
            groupBox1.Text = TDStrings.ConnectionSetup;
            statusLabel.Text = TDStrings.Status + ": ";
            closeButton.Text = TDStrings.Close;
            testButton.Text = TDStrings.Test;
            FormUtils.setBoxLabel(TDBrand.brandedString(TDStrings.BrandedSpace) + ": ", ref spaceNameLabel, ref spaceNameTextBox);
            FormUtils.setBoxLabel(TDStrings.UserLabel + ": ", ref userLabel, ref userTextBox);
            logPathLabel.Text = TDStrings.LogPathLabel + ": ";
            FormUtils.getToolTip().SetToolTip(spaceNameTextBox, TDBrand.brandedString(TDStrings.BrandedSpaceNameTextBoxToolTip));
            FormUtils.alignLabel(ref StatusInfoLabel, progressBar1);
            FormUtils.alignLabel(ref statusLabel, StatusInfoLabel);

            // Starts the first test as the dialog opens. It must come after the text box setup,
            // since backgroundTask reads the space name from that box.
            backgroundTask(false);
        }

        private void updateStatus()
        {
            progressBar1.Visible = false;
            statusLabel.Visible = true;
            StatusInfoLabel.Visible = true;
            testButton.Enabled = true;

            // Registration wins over the connection result. A registered machine shows green
            // registration text whatever connectionStatus holds; otherwise the status text is red.
            StatusInfoLabel.ForeColor = isRegistered ? Color.Green : Color.Red;
            StatusInfoLabel.Text = isRegistered ? TDStrings.Registered : TDClient.connectionStatusText(connectionStatus);
            connectButton.Text = isRegistered ? TDStrings.UnregisterButton : TDStrings.RegistrationButton;
            // Registering needs a user name, while unregistering needs none;
            // textBoxModifiedChanged applies the same rule while the user types.
            connectButton.Enabled = isRegistered || userTextBox.Text.Length > 0;
            spaceNameTextBox.Text = spaceConfig.spaceName;
            logPathValue.Text = spaceConfig.DefaultLogsPath;
        }

        // Tests the connection in the background; with register set it then registers, or
        // unregisters a registered machine.
        void backgroundTask(bool register)
        {
            // With no space name nothing is started: the status becomes NoConnection and noShow is
            // left alone.
            if (spaceNameTextBox.Text.Length == 0)
            {
                connectionStatus = TDClient.ConnectionStatus.NoConnection;
                updateStatus();
                return;
            }
            // noShow is held true for the whole task and restored on completion, so its old value
            // must be saved before it is set.
            backgroundShow = TDUtils.noShow;
            TDUtils.noShow = true;
            progressBar1.Visible = true;
            statusLabel.Visible = false;
            StatusInfoLabel.Visible = false;
            testButton.Enabled = false;
            connectButton.Enabled = false;

            // Control values are copied into fields here because DoWork runs on a worker thread
            // and reads these fields, not the controls.
            spaceConfig.spaceName = spaceNameTextBox.Text;
            registrationName = userTextBox.Text;
            doRegistration = register;
            backgroundWorker1.RunWorkerAsync();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            TDClient client = new TDClient(ref spaceConfig);
            TDRegistration reg = new TDRegistration(ref client);
            // An unregister skips the connection test. isRegistered stays true when deregister
            // returns false.
            if (doRegistration && isRegistered)
            {
                isRegistered = !reg.deregister();
                connectionStatus = reg.getConStatus();
                return;
            }

            // On a failed test, connectionStatus keeps what testConnection wrote through the ref,
            // and no registration is tried.
            if (!client.testConnection(ref connectionStatus, true))
                return;

            if (doRegistration)
            {
                isRegistered = reg.register(registrationName);
            }
            // After a successful test the status comes from the registration object, whether or
            // not a registration was attempted.
            connectionStatus = reg.getConStatus();
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // This runs on the UI thread, so the controls can be touched here.
            TDUtils.noShow = backgroundShow;
            updateStatus();
        }

        private void testButton_Click(object sender, EventArgs e)
        {
            backgroundTask(false);
        }

        private void connectButton_Click(object sender, EventArgs e)
        {
            backgroundTask(true);
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void textBoxModifiedChanged(object sender, EventArgs e)
        {
            connectButton.Enabled = isRegistered || userTextBox.Text.Length > 0;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.statusLabel = new System.Windows.Forms.Label();
            this.StatusInfoLabel = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.spaceNameLabel = new System.Windows.Forms.Label();
            this.spaceNameTextBox = new System.Windows.Forms.TextBox();
            this.userLabel = new System.Windows.Forms.Label();
            this.userTextBox = new System.Windows.Forms.TextBox();
            this.logPathLabel = new System.Windows.Forms.Label();
            this.logPathValue = new System.Windows.Forms.Label();
            this.testButton = new System.Windows.Forms.Button();
            this.connectButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Location = new System.Drawing.Point(10, 15);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(43, 13);
            this.statusLabel.TabIndex = 35;
            // 
            // StatusInfoLabel
            // 
            this.StatusInfoLabel.AutoSize = true;
            this.StatusInfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.StatusInfoLabel.Location = new System.Drawing.Point(90, 13);
            this.StatusInfoLabel.Name = "StatusInfoLabel";
            this.StatusInfoLabel.Size = new System.Drawing.Size(124, 13);
            this.StatusInfoLabel.TabIndex = 37;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(10, 10);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(338, 18);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 36;
            // 
            // spaceNameLabel
            // 
            this.spaceNameLabel.AutoSize = true;
            this.spaceNameLabel.Location = new System.Drawing.Point(9, 24);
            this.spaceNameLabel.Name = "spaceNameLabel";
            this.spaceNameLabel.Size = new System.Drawing.Size(72, 13);
            this.spaceNameLabel.TabIndex = 0;
            // 
            // spaceNameTextBox
            // 
            this.spaceNameTextBox.Location = new System.Drawing.Point(90, 20);
            this.spaceNameTextBox.Name = "spaceNameTextBox";
            this.spaceNameTextBox.Size = new System.Drawing.Size(238, 20);
            this.spaceNameTextBox.TabIndex = 1;
            // 
            // userLabel
            // 
            this.userLabel.AutoSize = true;
            this.userLabel.Location = new System.Drawing.Point(9, 50);
            this.userLabel.Name = "userLabel";
            this.userLabel.Size = new System.Drawing.Size(32, 13);
            this.userLabel.TabIndex = 2;
            // 
            // userTextBox
            // 
            this.userTextBox.Location = new System.Drawing.Point(90, 46);
            this.userTextBox.Name = "userTextBox";
            this.userTextBox.Size = new System.Drawing.Size(238, 20);
            this.userTextBox.TabIndex = 3;
            this.userTextBox.TextChanged += new System.EventHandler(this.textBoxModifiedChanged);
            // 
            // logPathLabel
            // 
            this.logPathLabel.AutoSize = true;
            this.logPathLabel.Location = new System.Drawing.Point(9, 76);
            this.logPathLabel.Name = "logPathLabel";
            this.logPathLabel.Size = new System.Drawing.Size(50, 13);
            this.logPathLabel.TabIndex = 4;
            // 
            // logPathValue
            // 
            this.logPathValue.AutoSize = true;
            this.logPathValue.Location = new System.Drawing.Point(90, 76);
            this.logPathValue.Name = "logPathValue";
            this.logPathValue.Size = new System.Drawing.Size(0, 13);
            this.logPathValue.TabIndex = 5;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.spaceNameLabel);
            this.groupBox1.Controls.Add(this.spaceNameTextBox);
            this.groupBox1.Controls.Add(this.userLabel);
            this.groupBox1.Controls.Add(this.userTextBox);
            this.groupBox1.Controls.Add(this.logPathLabel);
            this.groupBox1.Controls.Add(this.logPathValue);
            this.groupBox1.Location = new System.Drawing.Point(10, 35);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(338, 100);
            this.groupBox1.TabIndex = 40;
            this.groupBox1.TabStop = false;
            // 
            // testButton
            // 
            this.testButton.Location = new System.Drawing.Point(10, 143);
            this.testButton.Name = "testButton";
            this.testButton.Size = new System.Drawing.Size(80, 23);
            this.testButton.TabIndex = 6;
            this.testButton.UseVisualStyleBackColor = true;
            this.testButton.Click += new System.EventHandler(this.testButton_Click);
            // 
            // connectButton
            // 
            this.connectButton.Location = new System.Drawing.Point(96, 143);
            this.connectButton.Name = "connectButton";
            this.connectButton.Size = new System.Drawing.Size(90, 23);
            this.connectButton.TabIndex = 7;
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(273, 143);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 8;
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // ClientConnectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(358, 174);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.StatusInfoLabel);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.testButton);
            this.Controls.Add(this.connectButton);
            this.Controls.Add(this.closeButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClientConnectionForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.Label StatusInfoLabel;
        /// <summary>
        /// Drawn over the status labels in the top row. backgroundTask and updateStatus switch
        /// which of them is visible.
        /// </summary>
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label spaceNameLabel;
        private System.Windows.Forms.TextBox spaceNameTextBox;
        private System.Windows.Forms.Label userLabel;
        private System.Windows.Forms.TextBox userTextBox;
        private System.Windows.Forms.Label logPathLabel;
        private System.Windows.Forms.Label logPathValue;
        private System.Windows.Forms.Button testButton;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.Button closeButton;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
    }
}
