namespace PriroVel
{
	partial class UploadProgressForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.uploadProgressBar = new System.Windows.Forms.ProgressBar();
			this.cancelButton = new System.Windows.Forms.Button();
			this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this.remainingValueLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// uploadProgressBar
			// 
			this.uploadProgressBar.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.uploadProgressBar.Location = new System.Drawing.Point(11, 40);
			this.uploadProgressBar.Name = "uploadProgressBar";
			this.uploadProgressBar.Size = new System.Drawing.Size(207, 10);
			this.uploadProgressBar.TabIndex = 0;
			// 
			// cancelButton
			// 
			this.cancelButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.cancelButton.Location = new System.Drawing.Point(143, 56);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// backgroundWorker1
			// 
			this.backgroundWorker1.WorkerReportsProgress = true;
			this.backgroundWorker1.WorkerSupportsCancellation = true;
			this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.localClientThread);
			this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.localClientThreadCompleted);
			// 
			// remainingValueLabel
			// 
			this.remainingValueLabel.AutoSize = true;
			this.remainingValueLabel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.remainingValueLabel.Location = new System.Drawing.Point(11, 15);
			this.remainingValueLabel.Name = "remainingValueLabel";
			this.remainingValueLabel.Size = new System.Drawing.Size(31, 13);
			this.remainingValueLabel.TabIndex = 3;
			this.remainingValueLabel.Text = "1234";
			// 
			// UploadProgressForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(232, 87);
			this.Controls.Add(this.remainingValueLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.uploadProgressBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UploadProgressForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Uploading: <?>";
			this.TopMost = true;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UploadProgressForm_FormClosing);
			this.Load += new System.EventHandler(this.UploadProgressForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.ProgressBar uploadProgressBar;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.BackgroundWorker backgroundWorker1;
		private System.Windows.Forms.Label remainingValueLabel;
	}
}
