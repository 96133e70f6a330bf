namespace PriroVel {

	partial class PasswordForm {
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.cancelButton = new System.Windows.Forms.Button();
			this.continueButton = new System.Windows.Forms.Button();
			this.passwordGroupBox = new System.Windows.Forms.GroupBox();
			this.showPasswordCheckBox = new System.Windows.Forms.CheckBox();
			this.passwordGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(68, 20);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.Size = new System.Drawing.Size(156, 20);
			this.passwordTextBox.TabIndex = 1;
			this.passwordTextBox.TextChanged += new System.EventHandler(this.textBoxModifiedChanged);
			// 
			// passwordLabel
			// 
			this.passwordLabel.AutoSize = true;
			this.passwordLabel.Location = new System.Drawing.Point(6, 27);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(56, 13);
			this.passwordLabel.TabIndex = 6;
			this.passwordLabel.Text = "Password:";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(170, 84);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// continueButton
			// 
			this.continueButton.Location = new System.Drawing.Point(13, 84);
			this.continueButton.Name = "continueButton";
			this.continueButton.Size = new System.Drawing.Size(75, 23);
			this.continueButton.TabIndex = 3;
			this.continueButton.Text = "Continue";
			this.continueButton.UseVisualStyleBackColor = true;
			this.continueButton.Click += new System.EventHandler(this.continueButton_Click);
			// 
			// passwordGroupBox
			// 
			this.passwordGroupBox.Controls.Add(this.showPasswordCheckBox);
			this.passwordGroupBox.Controls.Add(this.passwordLabel);
			this.passwordGroupBox.Controls.Add(this.passwordTextBox);
			this.passwordGroupBox.Location = new System.Drawing.Point(13, 7);
			this.passwordGroupBox.Name = "passwordGroupBox";
			this.passwordGroupBox.Size = new System.Drawing.Size(232, 71);
			this.passwordGroupBox.TabIndex = 10;
			this.passwordGroupBox.TabStop = false;
			this.passwordGroupBox.Text = "Data Encryption Password";
			// 
			// showPasswordCheckBox
			// 
			this.showPasswordCheckBox.AutoSize = true;
			this.showPasswordCheckBox.Location = new System.Drawing.Point(68, 47);
			this.showPasswordCheckBox.Name = "showPasswordCheckBox";
			this.showPasswordCheckBox.Size = new System.Drawing.Size(102, 17);
			this.showPasswordCheckBox.TabIndex = 2;
			this.showPasswordCheckBox.Text = "Show Password";
			this.showPasswordCheckBox.UseVisualStyleBackColor = true;
			this.showPasswordCheckBox.CheckedChanged += new System.EventHandler(this.showPasswordCheckBox_CheckedChanged);
			// 
			// PasswordForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ClientSize = new System.Drawing.Size(255, 112);
			this.Controls.Add(this.passwordGroupBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.continueButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PasswordForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Settings File Password";
			this.passwordGroupBox.ResumeLayout(false);
			this.passwordGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button continueButton;
		private System.Windows.Forms.GroupBox passwordGroupBox;
		private System.Windows.Forms.CheckBox showPasswordCheckBox;
	}
}
