/*
 * Dialog that collects an agent URL, user, password and space name, tests them on a
 * BackgroundWorker, and saves them to a file encrypted with a separate password. The constructor
 * copies any existing settings from the passed AgentInfo into the text boxes, lines up labels and
 * boxes, and starts a first test. Text box edits recompute which buttons are enabled. Both Test
 * and the constructor go through backgroundTask, which copies the boxes into spaceConfig before
 * the worker reads it. The worker writes connectionStatus, the completion handler shows it through
 * updateStatus, and callers read the outcome with connectionOK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PriroVel
{
    public partial class AgentConnectionSetupForm : Form
    {

        // operation data.

        public TDConnectionInfo.AgentInfo spaceConfig;
        /// <summary>
        /// Written by the worker through TDClient.testConnection and read by updateStatus and
        /// connectionOK. It starts as InternalError, so connectionOK is false until a test reports
        /// ConnectionOK.
        /// </summary>
        TDClient.ConnectionStatus connectionStatus;
        /// <summary>
        /// Passed to testConnection and used in the constructor to pick the create or not-create
        /// message, so the message shown matches what the test is asked to do.
        /// </summary>
        bool createSpace;

        /// <summary>
        /// Check to see if connection is ok.
        /// </summary>
        /// <returns></returns>
        public bool connectionOK() { return connectionStatus == TDClient.ConnectionStatus.ConnectionOK; }

        /// <summary>
        /// Update the status display.
        /// </summary>
        void updateStatus()
        {
            // Red is the default colour; only a ConnectionOK result switches it to green below.
            StatusInfoLabel.ForeColor = Color.Red;

            // Undoes backgroundTask, which hid the status labels and showed the progress bar while
            // the worker ran.
            progressBar1.Visible = false;
            statusLabel.Visible = true;
            StatusInfoLabel.Visible = true;

            // When the test is disabled because a required box is empty, the status text is
            // blanked. The NoConnection status that backgroundTask sets in that case therefore
            // shows nothing.
            if (testButton.Enabled)
            {
                StatusInfoLabel.Text = TDClient.connectionStatusText(connectionStatus);
                if (connectionStatus == TDClient.ConnectionStatus.ConnectionOK)
                {
                    StatusInfoLabel.ForeColor = Color.Green;
                }
            }
            else
            {
                StatusInfoLabel.Text = "";
            }

            // Writes the config's space name back into the box. If it differs from the current
            // text, this raises TextChanged and re-runs the button check.
            spaceNameTextBox.Text = spaceConfig.spaceName;
        }

        /// <summary>
        /// Construct the dialog layout and visible controls.
        /// </summary>
        public AgentConnectionSetupForm(TDConnectionInfo.AgentInfo tdAgentInfo)
        {
            InitializeComponent();

            spaceConfig = tdAgentInfo;


            // A config without agent settings is cleared. Otherwise user, server and space name
            // are shown, but the password box stays empty, so canTest is false and the first
            // backgroundTask call reports no status until a password is typed.
            if ( ! spaceConfig.isAgentSet() )
            {
                spaceConfig.clear();
            }
            else
            {
                userTextBox.Text = spaceConfig.user;
                serverTextBox.Text = spaceConfig.server;
                spaceNameTextBox.Text = spaceConfig.spaceName;

                passwordTextBox.Text = "";
            }
            // A null or empty space name falls back to the fixed default, so the space box is
            // never empty when the dialog opens.
            if ( spaceConfig.spaceName == null || spaceConfig.spaceName.Length == 0)
            {
                spaceConfig.spaceName = "Outlook-Attachments";
            }
            spaceNameTextBox.Text = spaceConfig.spaceName;
            connectionStatus = TDClient.ConnectionStatus.InternalError;

            Icon = Properties.Resources.braritor;

            Text = TDBrand.brandedString(TDStrings.BrandedSetAgentConnection);
            agentGroupBox.Text = TDStrings.AgentSettings;
            FormUtils.setBoxLabel(TDStrings.AgentURL + ": ", ref serverLabel, ref serverTextBox);
            FormUtils.setBoxLabel(TDStrings.UserLabel + ": ", ref userLabel, ref userTextBox);
            FormUtils.setBoxLabel(TDStrings.Password + ": ", ref passwordLabel, ref passwordTextBox);
            FormUtils.setBoxLabel(TDBrand.brandedString(TDStrings.BrandedSpace) + ": ", ref spaceNameLabel, ref spaceNameTextBox);

            // Picks the widest of the four relabelled labels and shifts all four boxes to the same
            // column. For example, widths 63, 32, 56 and 72 with serverLabel at X 8 give pos 80.
            int maxLabel = serverLabel.Width;
            if (userLabel.Width > maxLabel)
            {
                maxLabel = userLabel.Width;
            }
            if ( passwordLabel.Width > maxLabel )
            {
                maxLabel = passwordLabel.Width;
            }
            if (spaceNameLabel.Width > maxLabel)
            {
                maxLabel = spaceNameLabel.Width;
            }
            int pos = serverLabel.Location.X + maxLabel;
            FormUtils.shiftBox(pos, ref serverTextBox);
            FormUtils.shiftBox(pos, ref userTextBox);
            FormUtils.shiftBox(pos, ref passwordTextBox);
            FormUtils.shiftBox(pos, ref spaceNameTextBox);
      
            // Keeps the check boxes and the space message left-aligned with the boxes they belong
            // to after the shift.
            showPasswordCheckBox.Location = FormUtils.setPoint(passwordTextBox.Location.X, showPasswordCheckBox.Location);
   
            EncryptionGroupBox.Text = TDStrings.EncryptedConnectionData;

            if (createSpace)
            {
                SpaceCreateTextBox.Text = TDBrand.brandedString(TDStrings.BrandedWillCreateSpaceMessage);
            }
            else
            {
                SpaceCreateTextBox.Text = TDBrand.brandedString(TDStrings.BrandedWillNotCreateSpaceMessage);
            }

            SpaceCreateTextBox.Location = FormUtils.setPoint(spaceNameTextBox.Location.X, SpaceCreateTextBox.Location);
            FormUtils.setBoxLabel(TDStrings.SetPassword + ": ", ref setPasswordLabel, ref setPasswordTextBox);

            setPasswordCheckBox.Location = FormUtils.setPoint(setPasswordTextBox.Location.X, setPasswordCheckBox.Location);

            statusLabel.Text = TDStrings.Status + ": ";
            // The status labels sit on the form, outside agentGroupBox, so the group box's X
            // offset is added to turn its inner coordinates into form coordinates.
            statusLabel.Location = FormUtils.setPoint(serverLabel.Location.X + agentGroupBox.Location.X, statusLabel.Location);
            StatusInfoLabel.Location = FormUtils.setPoint(serverTextBox.Location.X + agentGroupBox.Location.X, StatusInfoLabel.Location);
            FormUtils.alignLabel(ref StatusInfoLabel, progressBar1);
            FormUtils.alignLabel(ref statusLabel, StatusInfoLabel);

            cancelButton.Text = TDStrings.Cancel;
            saveButton.Text = TDStrings.Save;
            testButton.Text = TDStrings.Test;
            showPasswordCheckBox.Text = TDStrings.ShowPassword;
            // Both password boxes start masked; only their check boxes unmask them.
            showPasswordCheckBox.Checked = false;
            passwordTextBox.UseSystemPasswordChar = true;
            setPasswordCheckBox.Text = TDStrings.ShowPassword;
            setPasswordCheckBox.Checked = false;
            setPasswordTextBox.UseSystemPasswordChar = true;


            testButton.Enabled = canTest();
            // Save stays disabled until an edit runs textBoxModifiedChanged, which also requires
            // the encryption password.
            saveButton.Enabled = false;

            // Runs an initial test when all four fields are filled; otherwise it sets
            // NoConnection.
            backgroundTask();

        }

        private void showPasswordCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Both check boxes are wired to this handler, so each call resyncs both password boxes
            // from their own check box.
            passwordTextBox.UseSystemPasswordChar = ! showPasswordCheckBox.Checked;
            setPasswordTextBox.UseSystemPasswordChar = ! setPasswordCheckBox.Checked;
        }

        private void saveFileButton_Click(object sender, EventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = TDBrand.brandedString(TDStrings.BrandedOutlookConectionFile) + " (*.tdsc)|*.tdsc|All files (*.*)|*.*";
            // Nothing is copied into spaceConfig unless the user confirms a file name. The
            // encryption password is taken from setPasswordTextBox and passed only to
            // saveConfigFile, not stored in spaceConfig.
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                spaceConfig.user = userTextBox.Text;
                spaceConfig.passwd = passwordTextBox.Text;
                spaceConfig.server = serverTextBox.Text;
                spaceConfig.spaceName = spaceNameTextBox.Text;
                TDConnectionInfo.saveConfigFile(spaceConfig, saveFileDialog.FileName, setPasswordTextBox.Text);
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }


        private bool canTest()
        {
            // All four fields must be non-empty; the encryption password is not needed for
            // testing.
            return userTextBox.Text.Length > 0 && passwordTextBox.Text.Length > 0 && serverTextBox.Text.Length > 0 && spaceNameTextBox.Text.Length > 0;
        }

        private void textBoxModifiedChanged(object sender, EventArgs e)
        {
            testButton.Enabled = canTest();
            // Wired to Click and TextChanged of all five text boxes. Saving additionally requires
            // a non-empty encryption password.
            saveButton.Enabled = testButton.Enabled && setPasswordTextBox.Text.Length > 0;
        }

        private void backgroundTask()
        {
            if ( canTest() )
            {
                // RunWorkerAsync throws InvalidOperationException while the worker is still
                // running, so a Test click during a test is ignored.
                if (backgroundWorker1.IsBusy)
                {
                    return;
                }

                progressBar1.Visible = true;
                statusLabel.Visible = false;
                StatusInfoLabel.Visible = false;

                // The worker uses spaceConfig, not the controls, so the current box values are
                // copied here on the UI thread before it starts.
                spaceConfig.user = userTextBox.Text;
                spaceConfig.passwd = passwordTextBox.Text;
                spaceConfig.server = serverTextBox.Text;
                spaceConfig.spaceName = spaceNameTextBox.Text;

	            // start background process.	
                backgroundWorker1.RunWorkerAsync();
            }
            else
            {
                connectionStatus = TDClient.ConnectionStatus.NoConnection;
                updateStatus();
            }
        }

        private void testButton_Click(object sender, EventArgs e)
        {
            backgroundTask();
        }

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread. testConnection reports through a ref to the
            // connectionStatus field, which is only read after the worker completes.
            TDClient newClient = new TDClient(ref spaceConfig);
            newClient.testConnection(ref connectionStatus, true, createSpace);
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised after DoWork ends, on the UI thread that started the worker, so the controls
            // can be updated here.
            updateStatus();
        }

    }
}
