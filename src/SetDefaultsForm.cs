/*
 * Edits the attachment defaults kept in TDDefaults. The constructor lines up the fields, loads the
 * stored values and picks an expiry unit; Save writes every field back in one storeSettings call.
 * Expiry is stored in seconds but edited as a count of hours, days or weeks. expireUnitsChanged
 * keeps convertExpiry and the count's maximum in step with the unit combo box. Cancel closes
 * without storing anything.
 */
using System;
using System.Windows.Forms;

namespace PriroVel {
	/// <summary>
	/// Shows the stored attachment defaults and stores them with TDDefaults.storeSettings.
	/// </summary>
	public class SetDefaultsForm : System.Windows.Forms.Form {
		/// <summary>
		/// Seconds per selected unit: 3600, 86400 or 604800. It is zero until the first unit is
		/// selected, so nothing may divide by it before then.
		/// </summary>
		private int convertExpiry;
		// Ten 365-day years in seconds, the cap of the attachment dialog.
		private int maxExpiry = (10*365*24*60*60);

		public SetDefaultsForm() {
			InitializeComponent();
			this.Icon = Properties.Resources.braritor;

			this.Text = TDBrand.brandedString(TDStrings.BrandedDefaultSettings);
			this.defaultsGroupBox.Text = TDStrings.AttachmentDefaults;
			this.expiryTimeLabel.Text = TDStrings.ExpiryTime;
			this.showPasswordCheckBox.Text = TDStrings.ShowPassword;
			this.inlineCheckBox.Text = TDStrings.InlineAttachments;
			this.strategyGroupBox.Text = TDBrand.brandedString(TDStrings.BrandedUseTDWhenAttachingFiles);
			this.askRadioButton.Text = TDBrand.brandedString(TDStrings.BrandedAskIfUploadOk);
			this.sizeLimitedRadioButton.Text = TDBrand.brandedString(TDStrings.BrandedOnlyViaButton);
			this.largeFilesCheckBox.Text = TDBrand.brandedString(TDStrings.BrandedEnableLargeFiles);
			this.saveButton.Text = TDStrings.Save;
			this.cancelButton.Text = TDStrings.Cancel;
			FormUtils.setBoxLabel(TDStrings.OptionalPassword + ": ", ref this.passwordLabel, ref this.passwordBox);
			FormUtils.setBoxLabel(TDStrings.LinkTitle + " ", ref this.linkTitleLabel, ref this.linkTitle);
			FormUtils.alignLabel(ref this.expiryTimeLabel, this.expireyTime);

			// The boxes start after the widest label, so all fields line up.
			int shift = Math.Max(this.expiryTimeLabel.Width, Math.Max(this.passwordLabel.Width, this.linkTitleLabel.Width));
			int newX = this.expiryTimeLabel.Location.X + shift;
			FormUtils.shiftBox(newX, ref this.passwordBox);
			FormUtils.shiftBox(newX, ref this.linkTitle);
			// The number box and its unit combo move by the same offset, so the combo stays beside
			// it.
			int shiftExpire = newX - this.expireyTime.Location.X;
			this.expireyTime.Location = FormUtils.shiftPoint(shiftExpire, this.expireyTime.Location);
			this.expireTimeComboBox.Location = FormUtils.shiftPoint(shiftExpire, this.expireTimeComboBox.Location);
			// Only X changes, so the checkbox sits right under the password box.
			this.showPasswordCheckBox.Location = FormUtils.setPoint(this.passwordBox.Location.X, this.showPasswordCheckBox.Location);

			ToolTip tip = FormUtils.getToolTip();
			tip.SetToolTip(this.expireyTime, TDStrings.defaultExpireyToolTip);
			tip.SetToolTip(this.passwordBox, TDStrings.defaultPasswordBoxToolTip);
			tip.SetToolTip(this.linkTitle, TDStrings.DefaultLinkTitleBoxToolTip);
			tip.SetToolTip(this.strategyGroupBox, TDBrand.brandedString(TDStrings.UseTDWhenAttachingFilesToolTip));
			tip.SetToolTip(this.askRadioButton, TDBrand.brandedString(TDStrings.BrandedAskToolTip));
			tip.SetToolTip(this.largeFilesCheckBox, TDBrand.brandedString(TDStrings.BrandedEnableLargeFilesToolTip));

			this.expireTimeComboBox.Items.AddRange(new object[] { TDStrings.Hours, TDStrings.Days, TDStrings.Weeks });
			// The largest unit that divides the stored seconds evenly is shown, as in the
			// attachment dialog.
			int expire = TDDefaults.ExpireTime;
			// Setting SelectedIndex raises SelectedIndexChanged, so expireUnitsChanged sets
			// convertExpiry and the maximum before the division below. For 172800 seconds, Days is
			// picked, convertExpiry becomes 86400, the maximum 3650 and the count 2.
			if (expire % (86400 * 7) == 0) {
				this.expireTimeComboBox.SelectedIndex = 2;
			} else if (expire % 86400 == 0) {
				this.expireTimeComboBox.SelectedIndex = 1;
			} else {
				this.expireTimeComboBox.SelectedIndex = 0;
			}
			// A stored expiry beyond ten years is shown at the cap, as in the attachment dialog.
			this.expireyTime.Value = Math.Min(expire / convertExpiry, this.expireyTime.Maximum);

			this.passwordBox.Text = TDDefaults.AttachmentPassword;
			this.linkTitle.Text = TDDefaults.DefaultTitle;
			this.inlineCheckBox.Checked = TDDefaults.DefaultInlineAttachments;
			this.sizeLimitedRadioButton.Checked = TDDefaults.DefaultAttachmentHandling == TDDefaults.DefaultAttachmentStrategy.OutlookNativeSizeLimited;
			// Exactly one strategy button is checked; any stored strategy other than size-limited
			// shows as Ask.
			this.askRadioButton.Checked = !this.sizeLimitedRadioButton.Checked;
			this.largeFilesCheckBox.Checked = TDDefaults.EnableLargeFiles;
		}

		private void expireUnitsChanged(object sender, EventArgs e) {
			int[] units = { 3600, 86400, 86400 * 7 };
			convertExpiry = units[this.expireTimeComboBox.SelectedIndex];
			// Integer division caps the count at ten years: 87600 hours, 3650 days or 521 weeks,
			// since 315360000 / 604800 is 521.4.
			this.expireyTime.Maximum = (decimal)(maxExpiry / convertExpiry);
			// The count is clamped but not converted. 5 hours become 5 weeks when Weeks is picked,
			// and 600 days become 521 weeks.
			if (this.expireyTime.Value > this.expireyTime.Maximum) {
				this.expireyTime.Value = this.expireyTime.Maximum;
			}
		}

		private void showPasswordCheckBox_CheckedChanged(object sender, EventArgs e) {
			// The box starts masked; checking the checkbox shows the plain text.
			this.passwordBox.UseSystemPasswordChar = !this.showPasswordCheckBox.Checked;
		}

		private void saveButton_Click(object sender, EventArgs e) {
			int strategy = this.sizeLimitedRadioButton.Checked ? TDDefaults.DefaultAttachmentStrategy.OutlookNativeSizeLimited : TDDefaults.DefaultAttachmentStrategy.AskIfUploadOk;
			// The count times the unit gives seconds again. The largest product, 87600 hours, is
			// 315360000 and fits in an int.
			TDDefaults.storeSettings((int)this.expireyTime.Value * convertExpiry, this.passwordBox.Text, this.inlineCheckBox.Checked,
				strategy, this.largeFilesCheckBox.Checked, this.linkTitle.Text);
			Close();
		}

		private void cancelButton_Click(object sender, EventArgs e) {
			Close();
		}

		#region Windows Form Designer generated code

		private void InitializeComponent() {
			this.defaultsGroupBox = new System.Windows.Forms.GroupBox();
			this.expiryTimeLabel = new System.Windows.Forms.Label();
			this.expireyTime = new System.Windows.Forms.NumericUpDown();
			this.expireTimeComboBox = new System.Windows.Forms.ComboBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordBox = new System.Windows.Forms.TextBox();
			this.showPasswordCheckBox = new System.Windows.Forms.CheckBox();
			this.linkTitleLabel = new System.Windows.Forms.Label();
			this.linkTitle = new System.Windows.Forms.TextBox();
			this.inlineCheckBox = new System.Windows.Forms.CheckBox();
			this.strategyGroupBox = new System.Windows.Forms.GroupBox();
			this.askRadioButton = new System.Windows.Forms.RadioButton();
			this.sizeLimitedRadioButton = new System.Windows.Forms.RadioButton();
			this.largeFilesCheckBox = new System.Windows.Forms.CheckBox();
			this.saveButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.expireyTime)).BeginInit();
			this.defaultsGroupBox.SuspendLayout();
			this.strategyGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// expiryTimeLabel
			// 
			this.expiryTimeLabel.AutoSize = true;
			this.expiryTimeLabel.Location = new System.Drawing.Point(6, 24);
			this.expiryTimeLabel.Name = "expiryTimeLabel";
			this.expiryTimeLabel.Size = new System.Drawing.Size(64, 13);
			this.expiryTimeLabel.TabIndex = 0;
			// 
			// expireyTime
			// 
			this.expireyTime.Location = new System.Drawing.Point(110, 20);
			this.expireyTime.Maximum = new decimal(new int[] { 87600, 0, 0, 0 });
			this.expireyTime.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.expireyTime.Name = "expireyTime";
			this.expireyTime.Size = new System.Drawing.Size(57, 20);
			this.expireyTime.TabIndex = 1;
			this.expireyTime.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// expireTimeComboBox
			// 
			this.expireTimeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.expireTimeComboBox.Location = new System.Drawing.Point(173, 20);
			this.expireTimeComboBox.Name = "expireTimeComboBox";
			this.expireTimeComboBox.Size = new System.Drawing.Size(80, 21);
			this.expireTimeComboBox.TabIndex = 2;
			this.expireTimeComboBox.SelectedIndexChanged += new System.EventHandler(this.expireUnitsChanged);
			// 
			// passwordLabel
			// 
			this.passwordLabel.AutoSize = true;
			this.passwordLabel.Location = new System.Drawing.Point(6, 54);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(56, 13);
			this.passwordLabel.TabIndex = 3;
			// 
			// passwordBox
			// 
			this.passwordBox.Location = new System.Drawing.Point(110, 50);
			this.passwordBox.Name = "passwordBox";
			this.passwordBox.Size = new System.Drawing.Size(300, 20);
			this.passwordBox.TabIndex = 4;
			this.passwordBox.UseSystemPasswordChar = true;
			// 
			// showPasswordCheckBox
			// 
			this.showPasswordCheckBox.AutoSize = true;
			this.showPasswordCheckBox.Location = new System.Drawing.Point(110, 74);
			this.showPasswordCheckBox.Name = "showPasswordCheckBox";
			this.showPasswordCheckBox.Size = new System.Drawing.Size(102, 17);
			this.showPasswordCheckBox.TabIndex = 5;
			this.showPasswordCheckBox.CheckedChanged += new System.EventHandler(this.showPasswordCheckBox_CheckedChanged);
			// 
			// linkTitleLabel
			// 
			this.linkTitleLabel.AutoSize = true;
			this.linkTitleLabel.Location = new System.Drawing.Point(6, 102);
			this.linkTitleLabel.Name = "linkTitleLabel";
			this.linkTitleLabel.Size = new System.Drawing.Size(53, 13);
			this.linkTitleLabel.TabIndex = 6;
			// 
			// linkTitle
			// 
			this.linkTitle.Location = new System.Drawing.Point(110, 98);
			this.linkTitle.Name = "linkTitle";
			this.linkTitle.Size = new System.Drawing.Size(300, 20);
			this.linkTitle.TabIndex = 7;
			// 
			// inlineCheckBox
			// 
			this.inlineCheckBox.AutoSize = true;
			this.inlineCheckBox.Location = new System.Drawing.Point(9, 126);
			this.inlineCheckBox.Name = "inlineCheckBox";
			this.inlineCheckBox.Size = new System.Drawing.Size(200, 17);
			this.inlineCheckBox.TabIndex = 8;
			// 
			// defaultsGroupBox
			// 
			this.defaultsGroupBox.Controls.Add(this.expiryTimeLabel);
			this.defaultsGroupBox.Controls.Add(this.expireyTime);
			this.defaultsGroupBox.Controls.Add(this.expireTimeComboBox);
			this.defaultsGroupBox.Controls.Add(this.passwordLabel);
			this.defaultsGroupBox.Controls.Add(this.passwordBox);
			this.defaultsGroupBox.Controls.Add(this.showPasswordCheckBox);
			this.defaultsGroupBox.Controls.Add(this.linkTitleLabel);
			this.defaultsGroupBox.Controls.Add(this.linkTitle);
			this.defaultsGroupBox.Controls.Add(this.inlineCheckBox);
			this.defaultsGroupBox.Location = new System.Drawing.Point(12, 6);
			this.defaultsGroupBox.Name = "defaultsGroupBox";
			this.defaultsGroupBox.Size = new System.Drawing.Size(420, 152);
			this.defaultsGroupBox.TabIndex = 0;
			this.defaultsGroupBox.TabStop = false;
			// 
			// askRadioButton
			// 
			this.askRadioButton.Location = new System.Drawing.Point(9, 19);
			this.askRadioButton.Name = "askRadioButton";
			this.askRadioButton.Size = new System.Drawing.Size(400, 20);
			this.askRadioButton.TabIndex = 0;
			// 
			// sizeLimitedRadioButton
			// 
			this.sizeLimitedRadioButton.Location = new System.Drawing.Point(9, 42);
			this.sizeLimitedRadioButton.Name = "sizeLimitedRadioButton";
			this.sizeLimitedRadioButton.Size = new System.Drawing.Size(400, 44);
			this.sizeLimitedRadioButton.TabIndex = 1;
			// 
			// largeFilesCheckBox
			// 
			this.largeFilesCheckBox.AutoSize = true;
			this.largeFilesCheckBox.Location = new System.Drawing.Point(9, 90);
			this.largeFilesCheckBox.Name = "largeFilesCheckBox";
			this.largeFilesCheckBox.Size = new System.Drawing.Size(200, 17);
			this.largeFilesCheckBox.TabIndex = 2;
			// 
			// strategyGroupBox
			// 
			this.strategyGroupBox.Controls.Add(this.askRadioButton);
			this.strategyGroupBox.Controls.Add(this.sizeLimitedRadioButton);
			this.strategyGroupBox.Controls.Add(this.largeFilesCheckBox);
			this.strategyGroupBox.Location = new System.Drawing.Point(12, 164);
			this.strategyGroupBox.Name = "strategyGroupBox";
			this.strategyGroupBox.Size = new System.Drawing.Size(420, 116);
			this.strategyGroupBox.TabIndex = 1;
			this.strategyGroupBox.TabStop = false;
			// 
			// saveButton
			// 
			this.saveButton.Location = new System.Drawing.Point(276, 288);
			this.saveButton.Name = "saveButton";
			this.saveButton.Size = new System.Drawing.Size(75, 23);
			this.saveButton.TabIndex = 2;
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(357, 288);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// SetDefaultsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(444, 320);
			this.Controls.Add(this.defaultsGroupBox);
			this.Controls.Add(this.strategyGroupBox);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.cancelButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SetDefaultsForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			((System.ComponentModel.ISupportInitialize)(this.expireyTime)).EndInit();
			this.defaultsGroupBox.ResumeLayout(false);
			this.defaultsGroupBox.PerformLayout();
			this.strategyGroupBox.ResumeLayout(false);
			this.strategyGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.GroupBox defaultsGroupBox;
		private System.Windows.Forms.Label expiryTimeLabel;
		/// <summary>
		/// Count of expiry units; its Maximum is replaced whenever the unit changes.
		/// </summary>
		private System.Windows.Forms.NumericUpDown expireyTime;
		private System.Windows.Forms.ComboBox expireTimeComboBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox passwordBox;
		private System.Windows.Forms.CheckBox showPasswordCheckBox;
		private System.Windows.Forms.Label linkTitleLabel;
		private System.Windows.Forms.TextBox linkTitle;
		private System.Windows.Forms.CheckBox inlineCheckBox;
		private System.Windows.Forms.GroupBox strategyGroupBox;
		private System.Windows.Forms.RadioButton askRadioButton;
		private System.Windows.Forms.RadioButton sizeLimitedRadioButton;
		private System.Windows.Forms.CheckBox largeFilesCheckBox;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.Button cancelButton;
	}
}
