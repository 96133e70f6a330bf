/*
 * Prompts for a registration PIN and leaves the outcome in the public password and canceled fields
 * when the window closes. Continue is the only path that sets password and clears canceled.
 */
using System;
using System.Windows.Forms;

namespace PriroVel {
	/// <summary>
	/// Asks for the registration PIN that the server emailed to the user; the PIN can be sent
	/// again.
	/// </summary>
	public class OTPForm : System.Windows.Forms.Form {
		/// <summary>
		/// Stays null unless Continue was pressed.
		/// </summary>
		public string password;
		public bool canceled;

		private string userName;
		private TDClient client;

		public OTPForm(string name, TDClient tdClient) {
			InitializeComponent();

			this.Icon = Properties.Resources.braritor;

			userName = name;
			client = tdClient;
			// Closing the window by its title bar counts as a cancel; only Continue clears it.
			this.canceled = true;
			this.Text = TDStrings.RegistrationPIN;
			this.pinGroupBox.Text = name;
			this.infoLabel.Text = TDStrings.PINWasSent;
			this.continueButton.Text = TDStrings.Continue;
			this.resendButton.Text = TDStrings.ResendPIN;
			this.cancelButton.Text = TDStrings.Cancel;
			// Continue is enabled only while the PIN box holds text; textBoxModifiedChanged keeps
			// this up to date.
			this.continueButton.Enabled = false;

			FormUtils.setBoxLabel(TDStrings.UserPIN + ": ", ref this.pinLabel, ref this.pinTextBox);
		}

		private void continueButton_Click(object sender, EventArgs e) {
			this.password = this.pinTextBox.Text;
			this.canceled = false;
			Close();
		}

		private void resendButton_Click(object sender, EventArgs e) {
			try {
				// Asks, through the client, for the PIN to be emailed again to userName. The
				// dialog stays open either way.
				client.sendRegEmail(userName);
			}
			catch (Exception ex) {
				// A failure goes to TDUtils.handleGernericException, and the user can retry or
				// type a PIN.
				TDUtils.handleGernericException(ex);
			}
		}

		private void cancelButton_Click(object sender, EventArgs e) {
			this.canceled = true;
			Close();
		}

		private void textBoxModifiedChanged(object sender, EventArgs e) {
			this.continueButton.Enabled = (this.pinTextBox.Text.Length > 0);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.infoLabel = new System.Windows.Forms.Label();
			this.pinGroupBox = new System.Windows.Forms.GroupBox();
			this.pinLabel = new System.Windows.Forms.Label();
			this.pinTextBox = new System.Windows.Forms.TextBox();
			this.continueButton = new System.Windows.Forms.Button();
			this.resendButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.pinGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// infoLabel
			// 
			this.infoLabel.Location = new System.Drawing.Point(13, 7);
			this.infoLabel.Name = "infoLabel";
			this.infoLabel.Size = new System.Drawing.Size(310, 56);
			this.infoLabel.TabIndex = 0;
			// 
			// pinLabel
			// 
			this.pinLabel.AutoSize = true;
			this.pinLabel.Location = new System.Drawing.Point(6, 27);
			this.pinLabel.Name = "pinLabel";
			this.pinLabel.Size = new System.Drawing.Size(28, 13);
			this.pinLabel.TabIndex = 6;
			this.pinLabel.Text = "PIN:";
			// 
			// pinTextBox
			// 
			this.pinTextBox.Location = new System.Drawing.Point(68, 20);
			this.pinTextBox.Name = "pinTextBox";
			this.pinTextBox.Size = new System.Drawing.Size(234, 20);
			this.pinTextBox.TabIndex = 1;
			this.pinTextBox.TextChanged += new System.EventHandler(this.textBoxModifiedChanged);
			// 
			// pinGroupBox
			// 
			this.pinGroupBox.Controls.Add(this.pinLabel);
			this.pinGroupBox.Controls.Add(this.pinTextBox);
			this.pinGroupBox.Location = new System.Drawing.Point(13, 66);
			this.pinGroupBox.Name = "pinGroupBox";
			this.pinGroupBox.Size = new System.Drawing.Size(310, 52);
			this.pinGroupBox.TabIndex = 10;
			this.pinGroupBox.TabStop = false;
			// 
			// continueButton
			// 
			this.continueButton.Location = new System.Drawing.Point(13, 126);
			this.continueButton.Name = "continueButton";
			this.continueButton.Size = new System.Drawing.Size(75, 23);
			this.continueButton.TabIndex = 2;
			this.continueButton.UseVisualStyleBackColor = true;
			this.continueButton.Click += new System.EventHandler(this.continueButton_Click);
			// 
			// resendButton
			// 
			this.resendButton.Location = new System.Drawing.Point(118, 126);
			this.resendButton.Name = "resendButton";
			this.resendButton.Size = new System.Drawing.Size(100, 23);
			this.resendButton.TabIndex = 3;
			this.resendButton.UseVisualStyleBackColor = true;
			this.resendButton.Click += new System.EventHandler(this.resendButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(248, 126);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// OTPForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(336, 157);
			this.Controls.Add(this.infoLabel);
			this.Controls.Add(this.pinGroupBox);
			this.Controls.Add(this.continueButton);
			this.Controls.Add(this.resendButton);
			this.Controls.Add(this.cancelButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OTPForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.pinGroupBox.ResumeLayout(false);
			this.pinGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Label infoLabel;
		private System.Windows.Forms.GroupBox pinGroupBox;
		private System.Windows.Forms.Label pinLabel;
		private System.Windows.Forms.TextBox pinTextBox;
		private System.Windows.Forms.Button continueButton;
		private System.Windows.Forms.Button resendButton;
		private System.Windows.Forms.Button cancelButton;
	}
}
