/*
 * Prompts for a password in a modal dialog; the caller reads the public fields password and
 * canceled once the form closes. canceled starts true and only continueButton_Click clears it, so
 * closing by Cancel or by the window frame both report cancellation. password is assigned only on
 * Continue, and Continue stays disabled while the text box is empty, so a returned password always
 * has at least one character.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PriroVel {
	public partial class PasswordForm : System.Windows.Forms.Form {
		public string password;
		public bool canceled;

		public PasswordForm(string title, string prompt, string passwd_tip) {
			InitializeComponent();

			this.Icon = Properties.Resources.braritor;

			this.canceled = true;
			this.cancelButton.Text = TDStrings.Cancel;
			this.continueButton.Text = TDStrings.Continue;
			this.passwordGroupBox.Text = prompt;
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.showPasswordCheckBox.Text = TDStrings.ShowPassword;
			this.Text = title;
			// Stays disabled until textBoxModifiedChanged sees at least one character.
			this.continueButton.Enabled = false;

			FormUtils.setBoxLabel(TDStrings.Password + ": ", ref this.passwordLabel, ref this.passwordTextBox);
			this.showPasswordCheckBox.Location = FormUtils.setPoint(this.passwordTextBox.Location.X, this.showPasswordCheckBox.Location);
			FormUtils.getToolTip().SetToolTip(this.passwordTextBox, passwd_tip);
		}

		private void continueButton_Click(object sender, System.EventArgs e) {
			this.password = this.passwordTextBox.Text;
			this.canceled = false;
			Close();
		}

		private void cancelButton_Click(object sender, System.EventArgs e) {
			this.canceled = true;
			Close();
		}

		private void textBoxModifiedChanged(object sender, System.EventArgs e) {
			this.continueButton.Enabled = (this.passwordTextBox.Text.Length > 0);
		}

		private void showPasswordCheckBox_CheckedChanged(object sender, EventArgs e) {
			// Toggles instead of reading Checked; this stays in step because masking is switched
			// on here in the constructor while the checkbox starts unchecked.
			this.passwordTextBox.UseSystemPasswordChar = !this.passwordTextBox.UseSystemPasswordChar;
		}
	}
}
