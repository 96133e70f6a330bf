/*
 * Edits logging settings: whether logging is on, the log file name and its folder. The constructor
 * localizes the controls, lines the text boxes up behind the wider label, picks the support text
 * by whether a forum URL exists, and loads the current state from TDLogging. Save stays disabled
 * until an edit passes setSaveEnabled. Saving checks that the folder exists, then calls
 * TDLogging.setLogging and TDOutlookLib.reloadLib before closing. When
 * TDConnectionInfo.hasFixedLogPath is set, the name, path and browse controls stay disabled
 * whatever the checkbox says.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PriroVel {

	public partial class SupportForm : System.Windows.Forms.Form {
		/// <summary>
		/// With a fixed log path this does nothing, so the disabled state set by the constructor
		/// holds.
		/// </summary>
		private void setLoggingActive() {
			if (!TDConnectionInfo.hasFixedLogPath) {
				this.logNameTextBox.Enabled = this.activateLoggingCheckBox.Checked;
				this.logPathTextBox.Enabled = this.activateLoggingCheckBox.Checked;
				this.browseButton.Enabled = this.activateLoggingCheckBox.Checked;
			}
		}
		public SupportForm() {
			InitializeComponent();
			this.Icon = Properties.Resources.braritor;

			this.Text = TDStrings.Support;
			this.activateLoggingCheckBox.Text = TDStrings.ActivateLogging;
			this.logGroupBox.Text = TDStrings.LoggingGroupBox;
			this.browseButton.Text = TDStrings.BrowseButton;
			this.saveButton.Text = TDStrings.Save;
			this.cancelButton.Text = TDStrings.Cancel;

			FormUtils.setBoxLabel(TDStrings.NameLabel + ": ", ref this.logNameLabel, ref this.logNameTextBox);
			FormUtils.setBoxLabel(TDStrings.LogPathLabel + ": ", ref this.logPathLabel, ref this.logPathTextBox);
			int maxLabel = logNameLabel.Width;
			if (logPathLabel.Width > maxLabel) {
				maxLabel = logPathLabel.Width;
			}

			// Both text boxes get the same shift, so they line up after the wider label; for
			// example, X 7 with label widths 40 and 55 gives 62.
			int labelShift = logNameLabel.Location.X + maxLabel;
			FormUtils.shiftBox(labelShift, ref this.logNameTextBox);
			FormUtils.shiftBox(labelShift, ref this.logPathTextBox);

			// Without a forum URL the link is blanked, disabled and hidden. Either branch puts the
			// support email in place of "<?>".
			if (TDBrand.forumURL() == null) {
				this.forumLinkLabel.Text = "";
				this.forumLinkLabel.Enabled = false;
				this.forumLinkLabel.Hide();
				this.supportTextBox.Text = TDStrings.SupportTextWithOutForum.Replace("<?>", TDBrand.supportEmail());
			}
			else {
				this.forumLinkLabel.Text = TDBrand.brandedString(TDBrand.brandedString(TDStrings.BrandedForumLabel));
				this.supportTextBox.Text = TDStrings.SupportTextWithForum.Replace("<?>", TDBrand.supportEmail());
			}
			TDAddIn.checkStatus(true);
			this.activateLoggingCheckBox.Checked = TDLogging.isLoggingOn();
			String logPath = TDLogging.getLogPath();
			if (TDConnectionInfo.hasFixedLogPath) {
				this.logNameTextBox.Enabled = false;
				this.logPathTextBox.Enabled = false;
				this.browseButton.Enabled = false;
				this.browseButton.Hide();
			}
			else {
				this.logNameTextBox.Enabled = true;
				this.logPathTextBox.Enabled = true;
				this.browseButton.Enabled = true;
				this.browseButton.Show();
			}

			// With no stored path the name defaults to Outlook.log and the folder is empty, so
			// Save stays disabled until a folder longer than three characters is entered.
			if ((logPath == null) || (logPath.Length == 0)) {
				this.logNameTextBox.Text = "Outlook.log";
				this.logPathTextBox.Text = "";
			}
			else {
				this.logNameTextBox.Text = Path.GetFileName(logPath);
				this.logPathTextBox.Text = Path.GetDirectoryName(logPath);
			}
			setLoggingActive();
			// Must come last: setting the text boxes above fires TextChanged, which runs
			// setSaveEnabled and may have enabled Save.
			this.saveButton.Enabled = false;
		}

		private void setSaveEnabled() {
			// The folder must be longer than three characters and the name non-empty; for example,
			// "C:\" has length 3 and fails, while "C:\x" passes.
			this.saveButton.Enabled = (this.logPathTextBox.Text.Length > 3) && (this.logNameTextBox.Text.Length > 0);
		}

		private void form_shown(object sender, EventArgs e) {
			// move this here so it is shown after the GUI is up
			if ((this.logPathTextBox.Text.Length > 0) && !Directory.Exists(this.logPathTextBox.Text)) {
				MessageBox.Show(TDStrings.FolderDoesntExist + "\n" + logPathTextBox.Text, TDStrings.InvalidParameterCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		/// <summary>
		/// The dialog is disposed whether or not a folder was chosen.
		/// </summary>
		private void browseButton_Click(object sender, EventArgs e) {
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			if (folderBrowserDialog.ShowDialog() == DialogResult.OK) {
				this.logPathTextBox.Text = folderBrowserDialog.SelectedPath;
				setSaveEnabled();
			}
			folderBrowserDialog.Dispose();
		}

		private void saveButton_Click(object sender, System.EventArgs e) {
			// The folder is checked only when logging is on, so logging can be switched off even
			// with a missing folder. After the warning Save stays disabled until the next edit.
			if (this.activateLoggingCheckBox.Checked && !Directory.Exists(this.logPathTextBox.Text)) {
				MessageBox.Show(TDStrings.FolderDoesntExist + "\n" + logPathTextBox.Text, TDStrings.InvalidParameterCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				this.saveButton.Enabled = false;
			}
			else {
				TDLogging.setLogging(Path.Combine(this.logPathTextBox.Text, this.logNameTextBox.Text), this.activateLoggingCheckBox.Checked);
				// The library is reloaded after the new setting is stored, and before the form
				// closes.
				TDOutlookLib.reloadLib();
				Close();
			}
		}

		private void cancelButton_Click(object sender, System.EventArgs e) {
			Close();
		}

		private void loggingBox_CheckedChanged(object sender, System.EventArgs e) {
			setLoggingActive();
			setSaveEnabled();
		}

		private void textBoxModifiedChanged(object sender, System.EventArgs e) {
			setSaveEnabled();
		}

		/// <summary>
		/// Reachable only when forumURL is non-null, because otherwise the constructor disables and
		/// hides this link.
		/// </summary>
		private void forumLabel_Click(object sender, System.EventArgs e) {
			String url = TDBrand.forumURL();
			System.Diagnostics.Process.Start(url);
		}
	}
}
