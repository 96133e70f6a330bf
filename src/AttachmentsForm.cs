/*
 * A dialog that gathers upload settings for one attachment: password, expiry, published name,
 * inline style and link title. The constructor fills the controls from the caller's values, lines
 * the text boxes up with the widest label, and turns a stored expiry in seconds into a count and a
 * unit. Event handlers keep the unit, the spin box maximum and the enabled states in step while
 * the user edits. After the form closes, the caller reads the public fields: Continue sets
 * addAttachment, the standard button sets standardAttachment, and Abort sets neither.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PriroVel {

	public class AttachmentsForm: Form {
		private System.ComponentModel.IContainer components;

		private Label passwordLable;
		private TextBox passwordBox;
        private Button continueButton;
		private NumericUpDown expireyTime;
		private ComboBox expireTimeComboBox;
		private Label expiryTimeLabel;
		private CheckBox useForAllCheckBox;
		private GroupBox groupBox1;
		private Button noUploadButton;
		private CheckBox showPasswordCheckBox;
		private TextBox publishedName;
		private Label publishNameLabel;
        private CheckBox inlineCheckBox;
		private Label linkTitleLabel;
		private TextBox linkTitle;
		private Button StandardAttachmentButton;
		private GroupBox attachmentStyleGroupBox;

        /// <summary>
        /// Ten years in seconds (315,360,000). Dividing it by the unit's seconds gives the spin box
        /// maximum: 87600 hours, 3650 days or 521 weeks, since integer division drops the fraction.
        /// </summary>
        private int maxExpiry = (10*365*24*60*60);

		/// <summary>
		/// Results the caller reads after closing. continueAction fills password, expireTime (in
		/// seconds), publishName and title.
		/// </summary>
		public string password;
		public int expireTime;
		public bool useAsDefaults;
		public bool addAttachment;
		public bool standardAttachment;
        public bool inline;
        public string publishName;
		public string title;

        private string fileName;
		/// <summary>
		/// Seconds per selected unit: 3600, 86400 or 604800. continueAction multiplies the spin box
		/// count by it, so it must always match the combo box selection.
		/// </summary>
		private int		convertExpiry;

		/// <summary>
		/// The title argument only fills the link title box. The public title field stays unset
		/// until Continue.
		/// </summary>
		public AttachmentsForm(string originalName, string name, string title, string _password, int _expireTime, bool _inline, bool isTDAttachment, bool force_inline) {

			InitializeComponent();
			Icon = PriroVel.Properties.Resources.braritor;

			fileName = originalName;
			addAttachment = false;
			standardAttachment = false;
			passwordBox.Text = _password;
			inline = _inline;
			
			useForAllCheckBox.Text = TDStrings.UseForAll;
			showPasswordCheckBox.Text = TDStrings.ShowPassword;
			inlineCheckBox.Text = TDStrings.InlineAttachment;

			// Setting Checked raises inlineChanged when the value changes, which updates inline.
			// The enabling of linkTitle below reads that updated value.
			if(force_inline) {
				inlineCheckBox.Checked = true;
				inlineCheckBox.Enabled = false;
			} else {
				inlineCheckBox.Checked = inline;
				inlineCheckBox.Enabled = true;
			}

			publishName = name;
			publishedName.Text = publishName;
			linkTitle.Text = title;
			linkTitle.Enabled = inline;

			this.Text =  TDBrand.brandedString(TDStrings.BrandedAttachFilesWithTD);
			groupBox1.Text = TDStrings.AttachmentUploadSettings;
			expiryTimeLabel.Text = TDStrings.ExpiryTime;
			FormUtils.alignLabel(ref expiryTimeLabel, expireyTime);

			attachmentStyleGroupBox.Text = TDStrings.AttachmentStyle;

			FormUtils.setBoxLabel(TDStrings.Password + ": ", ref passwordLable, ref passwordBox);
			FormUtils.setBoxLabel(TDStrings.PublishedAs + ": ", ref publishNameLabel, ref publishedName);
			FormUtils.setBoxLabel(TDStrings.LinkTitle + ": ", ref linkTitleLabel, ref linkTitle);

			// Finds the widest of the four labels so that every input box can start at one shared
			// column.
			int shift = expiryTimeLabel.Width;
			if(passwordLable.Width > shift) { shift = passwordLable.Width; }
			if(publishNameLabel.Width > shift) { shift = publishNameLabel.Width; }
			if(linkTitleLabel.Width > shift) { shift = linkTitleLabel.Width; }

			// Example: if the widest label is 71 wide and starts at X 6, every box starts at 77.
			int newX = expiryTimeLabel.Location.X + shift;
			
			FormUtils.shiftBox(newX, ref passwordBox);
			FormUtils.shiftBox(newX, ref publishedName);
			FormUtils.shiftBox(newX, ref linkTitle);


			// The spin box and the unit combo box move by the same offset so they stay side by
			// side.
			int shiftExpire = newX - expireyTime.Location.X;
			expireyTime.Location = FormUtils.shiftPoint(shiftExpire, expireyTime.Location);
			expireTimeComboBox.Location = FormUtils.shiftPoint(shiftExpire, expireTimeComboBox.Location);

			showPasswordCheckBox.Location = FormUtils.setPoint(passwordBox.Location.X, showPasswordCheckBox.Location);

			ToolTip tip = FormUtils.getToolTip();

			// The order Hours, Days, Weeks gives indexes 0, 1 and 2, which the constructor and
			// defaultExpirey_UnitsChanged both rely on.
			expireTimeComboBox.Items.AddRange(new object[]{TDStrings.Hours, TDStrings.Days, TDStrings.Weeks});

			tip.SetToolTip(passwordBox, TDStrings.PasswordBoxToolTip);
			tip.SetToolTip(expireyTime, TDStrings.ExpireyToolTip);
			tip.SetToolTip(expireTimeComboBox, TDStrings.ExpireyToolTip);
			tip.SetToolTip(publishedName, TDStrings.PublishedAsToolTip);
			tip.SetToolTip(inlineCheckBox, TDStrings.InlineAttachmentToolTip);
			tip.SetToolTip(linkTitle, TDStrings.LinkTitleToolTip);

			continueButton.Text = TDStrings.Continue;
			noUploadButton.Text = TDStrings.Abort;

			StandardAttachmentButton.Text = TDBrand.brandedString(TDStrings.BrandedStandardAttachmentButton);
			StandardAttachmentButton.Visible = !isTDAttachment;

			// Under one hour, zero included, opens at one hour, the least the spin box takes.
			int expiryNumber = Math.Max(_expireTime, 3600);
			// Pick the largest unit that divides the seconds evenly; weeks must be tested before
			// days because every week multiple is also a day multiple. 1209600 gives 2 weeks,
			// 90000 gives 25 hours, and 5400 truncates to 1 hour.
			if(expiryNumber % (86400*7) == 0) {
				expireTimeComboBox.SelectedIndex = 2;
				convertExpiry = 86400*7;
			} else if(expiryNumber % (86400) == 0) {
				expireTimeComboBox.SelectedIndex = 1;
				convertExpiry = 86400;
			} else {
				expireTimeComboBox.SelectedIndex = 0;
				convertExpiry = 3600;
			}

			// Selecting the unit above already set its Maximum, so a stored expiry beyond ten years
			// is clamped to it here.
			expireyTime.Value = Math.Min((decimal) (expiryNumber / convertExpiry), expireyTime.Maximum);
			expireyTime.Maximum = (decimal) (maxExpiry / convertExpiry);
		}

		private void AttachmentsForm_Load(object sender, EventArgs e) {
		}

			

		/// <summary>
		/// Wired to Click, so each click flips the mask. The box starts masked and the check box
		/// starts unchecked, which keeps the two in step.
		/// </summary>
		private void togglePasswordDisplayAction(object sender, EventArgs e) {
			passwordBox.UseSystemPasswordChar = !passwordBox.UseSystemPasswordChar;
		}

		private void continueAction(object sender, EventArgs e) {
			addAttachment = true;
			password = passwordBox.Text;

			// Example: 3 with Weeks selected gives 3 × 604800 = 1,814,400 seconds.
			expireTime = ((int)expireyTime.Value)*convertExpiry;

			// The checkbox only counts while enabled. checkEnabledControls disables it once the
			// published name differs from the caller's name.
			useAsDefaults = useForAllCheckBox.Enabled && useForAllCheckBox.Checked;
			// If the box is empty or use-for-all applies, publishName keeps the caller's value.
			if(publishedName.Text.Length > 0 && !useAsDefaults) {
				publishName = publishedName.Text;
			}

			inline = inlineCheckBox.Checked;

			if(linkTitle.Text.Length > 0) {
				title = linkTitle.Text;
			} else {
				title = publishName;
			}
			Close();
		}

		private void cancelAction(object sender, EventArgs e) {
			Close();
		}

		/// <summary>
		/// Leaves password, expiry and names unread. Only useAsDefaults and standardAttachment
		/// change.
		/// </summary>
		private void continueStandardAction(object sender, EventArgs e) {
			useAsDefaults = useForAllCheckBox.Enabled && useForAllCheckBox.Checked;
			standardAttachment = true;
			Close();
		}

		private void checkCanUseAsDefault(object sender, EventArgs e) {
			if(useForAllCheckBox.Checked) {
				publishedName.Enabled = false;
			} else {
				publishedName.Enabled = true;;
			}
		}

		/// <summary>
		/// publishName still holds the caller's name until Continue. Any edit disables use-for-all,
		/// and typing the original name back enables it again.
		/// </summary>
		private void checkEnabledControls() {
			if(publishedName.Text != publishName) {
				useForAllCheckBox.Enabled = false;
			} else {
				useForAllCheckBox.Enabled = true;
			}
		}
		private void text_changed(object sender, EventArgs e) {
			checkEnabledControls();
		}

		/// <summary>
		/// Leave handler shared by both text boxes. An emptied box is refilled with the original
		/// file name. The character check runs only when leaving publishedName. On a rejected name,
		/// Continue is disabled and the method returns early, skipping the link title default and
		/// checkEnabledControls.
		/// </summary>
		private void checkPublishName(object sender, EventArgs e) {
			if(publishedName.Text.Length == 0 )  {
				publishedName.Text = fileName;
			}
			if(sender.Equals(publishedName)) {
				// These characters are not allowed in Windows file names. A leading dot is
				// rejected separately below.
				char[] invalids = new char[]{'<','>',':','"','\\','/','|', '*','?'};
				int invalid_at = publishedName.Text.IndexOfAny(invalids);
				if(invalid_at != -1) {
					TDUtils.showMessage(string.Format("'{0}' {1}", publishedName.Text[invalid_at],TDStrings.InvalidChar),TDStrings.InvalidName, MessageBoxIcon.Hand);
					continueButton.Enabled = false;
					return;
				} else if(publishedName.Text[0] == '.') {
					TDUtils.showMessage(string.Format("'.' {0}",TDStrings.InvalidChar),TDStrings.InvalidName, MessageBoxIcon.Hand);
					continueButton.Enabled = false;
					return;
				} else {
					continueButton.Enabled = true;
				}
			}
			if(linkTitle.Text.Length == 0) {
				linkTitle.Text = fileName;
			}
			// check this after the null default to file name
			checkEnabledControls();
		}
		

		/// <summary>
		/// The count is kept, not converted. For example, 2 weeks switched to Days becomes 2 days.
		/// A count above the new maximum is clamped, so 5000 days switched to Weeks becomes 521.
		/// </summary>
		private void defaultExpirey_UnitsChanged(object sender, EventArgs e) {
			if(expireTimeComboBox.SelectedIndex == 2) {
				convertExpiry = 86400*7;
			} else if(expireTimeComboBox.SelectedIndex == 1) {
				convertExpiry = 86400;
			} else {
				convertExpiry = 3600;
			}
				expireyTime.Maximum = (decimal) (maxExpiry / convertExpiry);
			
			if(expireyTime.Value > expireyTime.Maximum) {
				expireyTime.Value = expireyTime.Maximum;
			}
		}


		/// <summary>
		/// The link title can only be edited while inline is on and use-for-all is unchecked.
		/// </summary>
		private void inlineChanged(object sender, EventArgs e) {
			inline = inlineCheckBox.Checked;
			if(inline) {
				linkTitle.Enabled = !useForAllCheckBox.Checked;
			} else {
				linkTitle.Enabled = false;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and places every control and wires the handlers the class depends on, so the
		/// constructor must call it before touching any control. Continue and the standard button
		/// return DialogResult.Yes. Abort returns Cancel and is the form's CancelButton, so
		/// pressing Escape runs cancelAction.
		/// </summary>
		private void InitializeComponent() {
            this.passwordLable = new System.Windows.Forms.Label();
            this.passwordBox = new System.Windows.Forms.TextBox();
            this.continueButton = new System.Windows.Forms.Button();
            this.expireyTime = new System.Windows.Forms.NumericUpDown();
            this.expireTimeComboBox = new System.Windows.Forms.ComboBox();
            this.expiryTimeLabel = new System.Windows.Forms.Label();
            this.useForAllCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.publishedName = new System.Windows.Forms.TextBox();
            this.publishNameLabel = new System.Windows.Forms.Label();
            this.showPasswordCheckBox = new System.Windows.Forms.CheckBox();
            this.noUploadButton = new System.Windows.Forms.Button();
            this.inlineCheckBox = new System.Windows.Forms.CheckBox();
            this.linkTitleLabel = new System.Windows.Forms.Label();
            this.linkTitle = new System.Windows.Forms.TextBox();
            this.StandardAttachmentButton = new System.Windows.Forms.Button();
            this.attachmentStyleGroupBox = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.expireyTime)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.attachmentStyleGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // passwordLable
            // 
            this.passwordLable.AutoSize = true;
            this.passwordLable.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.passwordLable.Location = new System.Drawing.Point(6, 80);
            this.passwordLable.Name = "passwordLable";
            this.passwordLable.Size = new System.Drawing.Size(64, 15);
            this.passwordLable.TabIndex = 0;
            this.passwordLable.Text = "Password:";
            // 
            // passwordBox
            // 
            this.passwordBox.Location = new System.Drawing.Point(78, 75);
            this.passwordBox.Name = "passwordBox";
            this.passwordBox.Size = new System.Drawing.Size(385, 20);
            this.passwordBox.TabIndex = 6;
            this.passwordBox.UseSystemPasswordChar = true;
            // 
            // continueButton
            // 
            this.continueButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.continueButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.continueButton.Location = new System.Drawing.Point(323, 246);
            this.continueButton.Name = "continueButton";
            this.continueButton.Size = new System.Drawing.Size(75, 23);
            this.continueButton.TabIndex = 1;
            this.continueButton.Text = "Continue";
            this.continueButton.UseVisualStyleBackColor = true;
            this.continueButton.Click += new System.EventHandler(this.continueAction);
            // 
            // expireyTime
            // 
            this.expireyTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.expireyTime.Location = new System.Drawing.Point(83, 20);
            this.expireyTime.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
            this.expireyTime.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.expireyTime.Name = "expireyTime";
            this.expireyTime.Size = new System.Drawing.Size(57, 21);
            this.expireyTime.TabIndex = 3;
            this.expireyTime.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // expireTimeComboBox
            // 
            this.expireTimeComboBox.FormattingEnabled = true;
            this.expireTimeComboBox.Location = new System.Drawing.Point(141, 20);
            this.expireTimeComboBox.Name = "expireTimeComboBox";
            this.expireTimeComboBox.Size = new System.Drawing.Size(65, 21);
            this.expireTimeComboBox.TabIndex = 4;
            this.expireTimeComboBox.SelectedIndexChanged += new System.EventHandler(this.defaultExpirey_UnitsChanged);
            // 
            // expiryTimeLabel
            // 
            this.expiryTimeLabel.AutoSize = true;
            this.expiryTimeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.expiryTimeLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.expiryTimeLabel.Location = new System.Drawing.Point(6, 26);
            this.expiryTimeLabel.Name = "expiryTimeLabel";
            this.expiryTimeLabel.Size = new System.Drawing.Size(71, 15);
            this.expiryTimeLabel.TabIndex = 10;
            this.expiryTimeLabel.Text = "ExpiryTime:";
            // 
            // useForAllCheckBox
            // 
            this.useForAllCheckBox.AutoSize = true;
            this.useForAllCheckBox.Location = new System.Drawing.Point(11, 221);
            this.useForAllCheckBox.Name = "useForAllCheckBox";
            this.useForAllCheckBox.Size = new System.Drawing.Size(197, 17);
            this.useForAllCheckBox.TabIndex = 10;
            this.useForAllCheckBox.Text = "Use for all attachments in this email. ";
            this.useForAllCheckBox.UseVisualStyleBackColor = true;
            this.useForAllCheckBox.CheckedChanged += new System.EventHandler(this.checkCanUseAsDefault);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.publishedName);
            this.groupBox1.Controls.Add(this.publishNameLabel);
            this.groupBox1.Controls.Add(this.expireyTime);
            this.groupBox1.Controls.Add(this.showPasswordCheckBox);
            this.groupBox1.Controls.Add(this.expiryTimeLabel);
            this.groupBox1.Controls.Add(this.passwordBox);
            this.groupBox1.Controls.Add(this.passwordLable);
            this.groupBox1.Controls.Add(this.expireTimeComboBox);
            this.groupBox1.Location = new System.Drawing.Point(11, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(469, 128);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Attachment upload settings";
            // 
            // publishedName
            // 
            this.publishedName.Location = new System.Drawing.Point(78, 48);
            this.publishedName.MaxLength = 255;
            this.publishedName.Name = "publishedName";
            this.publishedName.Size = new System.Drawing.Size(385, 20);
            this.publishedName.TabIndex = 5;
            this.publishedName.TextChanged += new System.EventHandler(this.text_changed);
            this.publishedName.Leave += new System.EventHandler(this.checkPublishName);
            // 
            // publishNameLabel
            // 
            this.publishNameLabel.AutoSize = true;
            this.publishNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.publishNameLabel.Location = new System.Drawing.Point(6, 53);
            this.publishNameLabel.Name = "publishNameLabel";
            this.publishNameLabel.Size = new System.Drawing.Size(67, 15);
            this.publishNameLabel.TabIndex = 16;
            this.publishNameLabel.Text = "Publish as:";
            // 
            // showPasswordCheckBox
            // 
            this.showPasswordCheckBox.AutoSize = true;
            this.showPasswordCheckBox.Location = new System.Drawing.Point(78, 102);
            this.showPasswordCheckBox.Name = "showPasswordCheckBox";
            this.showPasswordCheckBox.Size = new System.Drawing.Size(102, 17);
            this.showPasswordCheckBox.TabIndex = 7;
            this.showPasswordCheckBox.Text = "Show Password";
            this.showPasswordCheckBox.UseVisualStyleBackColor = true;
            this.showPasswordCheckBox.Click += new System.EventHandler(this.togglePasswordDisplayAction);
            // 
            // noUploadButton
            // 
            this.noUploadButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.noUploadButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.noUploadButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.noUploadButton.Location = new System.Drawing.Point(405, 246);
            this.noUploadButton.Name = "noUploadButton";
            this.noUploadButton.Size = new System.Drawing.Size(75, 23);
            this.noUploadButton.TabIndex = 2;
            this.noUploadButton.Text = "Abort";
            this.noUploadButton.UseVisualStyleBackColor = true;
            this.noUploadButton.Click += new System.EventHandler(this.cancelAction);
            // 
            // inlineCheckBox
            // 
            this.inlineCheckBox.AutoSize = true;
            this.inlineCheckBox.Location = new System.Drawing.Point(9, 19);
            this.inlineCheckBox.Name = "inlineCheckBox";
            this.inlineCheckBox.Size = new System.Drawing.Size(116, 17);
            this.inlineCheckBox.TabIndex = 8;
            this.inlineCheckBox.Text = "Inline Atttachments";
            this.inlineCheckBox.UseVisualStyleBackColor = true;
            this.inlineCheckBox.CheckedChanged += new System.EventHandler(this.inlineChanged);
            // 
            // linkTitleLabel
            // 
            this.linkTitleLabel.AutoSize = true;
            this.linkTitleLabel.Location = new System.Drawing.Point(6, 50);
            this.linkTitleLabel.Name = "linkTitleLabel";
            this.linkTitleLabel.Size = new System.Drawing.Size(53, 13);
            this.linkTitleLabel.TabIndex = 19;
            this.linkTitleLabel.Text = "Link Title:";
            // 
            // linkTitle
            // 
            this.linkTitle.Location = new System.Drawing.Point(78, 43);
            this.linkTitle.Name = "linkTitle";
            this.linkTitle.Size = new System.Drawing.Size(385, 20);
            this.linkTitle.TabIndex = 9;
            this.linkTitle.TextChanged += new System.EventHandler(this.text_changed);
            this.linkTitle.Leave += new System.EventHandler(this.checkPublishName);
            // 
            // StandardAttachmentButton
            // 
            this.StandardAttachmentButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.StandardAttachmentButton.AutoSize = true;
            this.StandardAttachmentButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.StandardAttachmentButton.Location = new System.Drawing.Point(11, 246);
            this.StandardAttachmentButton.Name = "StandardAttachmentButton";
            this.StandardAttachmentButton.Size = new System.Drawing.Size(146, 23);
            this.StandardAttachmentButton.TabIndex = 11;
            this.StandardAttachmentButton.Text = "No Secure Attachment";
            this.StandardAttachmentButton.UseVisualStyleBackColor = true;
            this.StandardAttachmentButton.Click += new System.EventHandler(this.continueStandardAction);
            // 
            // attachmentStyleGroupBox
            // 
            this.attachmentStyleGroupBox.Controls.Add(this.inlineCheckBox);
            this.attachmentStyleGroupBox.Controls.Add(this.linkTitleLabel);
            this.attachmentStyleGroupBox.Controls.Add(this.linkTitle);
            this.attachmentStyleGroupBox.Location = new System.Drawing.Point(11, 141);
            this.attachmentStyleGroupBox.Name = "attachmentStyleGroupBox";
            this.attachmentStyleGroupBox.Size = new System.Drawing.Size(469, 73);
            this.attachmentStyleGroupBox.TabIndex = 22;
            this.attachmentStyleGroupBox.TabStop = false;
            this.attachmentStyleGroupBox.Text = "Attachment Style";
            // 
            // AttachmentsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.noUploadButton;
            this.ClientSize = new System.Drawing.Size(492, 276);
            this.Controls.Add(this.StandardAttachmentButton);
            this.Controls.Add(this.noUploadButton);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.useForAllCheckBox);
            this.Controls.Add(this.continueButton);
            this.Controls.Add(this.attachmentStyleGroupBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AttachmentsForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Attach files with BrariTor";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.AttachmentsForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.expireyTime)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.attachmentStyleGroupBox.ResumeLayout(false);
            this.attachmentStyleGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
	}
}
