/*
 * A modal dialog that runs one upload and blocks closing until it finishes. The ExtendedWebClient
 * path reports percent progress through callbacks; the TDRequest path runs on a BackgroundWorker
 * behind a marquee bar. Load starts the work and sets uploadRunning. Each completion path clears
 * it and closes the form. Afterwards the caller reads uploadCanceled, uploadError, statusCode,
 * statusDescription and getResponseStream.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.ComponentModel;
using System.Text;

namespace PriroVel
{
	public partial class UploadProgressForm : Form
	{
		/// <summary>
		/// CS_NOCLOSE, ORed into the window class style to disable the title-bar close box.
		/// </summary>
		private const int CP_NOCLOSE_BUTTON = 512;

		public bool uploadCanceled;
		public string uploadError;
		private byte[] uploadReply;
		public int statusCode;
		public string statusDescription;

		private bool uploadRunning;
		private string fileName;
		private bool isLocalConnection;
		private TDRequest uploadRequest;
		private ExtendedWebClient webClient;

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams myCp = base.CreateParams;
				myCp.ClassStyle = myCp.ClassStyle | CP_NOCLOSE_BUTTON;
				return myCp;
			}
		}

		private void initUploadProgressForm(string name)
		{
			this.InitializeComponent();
			Icon = PriroVel.Properties.Resources.braritor;
			uploadError = null;
			fileName = name;
			uploadCanceled = false;
			uploadRunning = false;
			statusCode = 0;
			statusDescription = "";
			//the file name
			this.Text = TDStrings.Uploading.Replace("<?>", name);

			cancelButton.Text = TDStrings.Cancel;
		}

		public UploadProgressForm(ExtendedWebClient myWebClient, string name)
		{
			isLocalConnection = false;
			webClient = myWebClient;
			initUploadProgressForm(name);
			this.uploadProgressBar.Maximum = 100;
		}
			
		public UploadProgressForm(TDRequest request, string name)
		{
			isLocalConnection = true;
			uploadRequest = request;
			initUploadProgressForm(name);
			// No byte counts come from this path, so a marquee replaces the percentage bar.
			this.uploadProgressBar.Maximum = 0;
			this.uploadProgressBar.Style = ProgressBarStyle.Marquee;
			this.remainingValueLabel.Text = TDStrings.WaitingForSyncronization;
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			// Set before aborting so the completion handlers keep no error from the cancelled
			// upload.
			uploadCanceled = true;
			if (isLocalConnection)
			{
				uploadRequest.abort();
			}
			else
			{
				webClient.CancelAsync();
			}
		}

		private void UploadProgressForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing is refused until a completion handler clears uploadRunning before calling
			// Close.
			e.Cancel = uploadRunning;
		}

		/// <summary>
		/// Runs on the worker thread; if getResponse or the read throws, uploadRunning stays set
		/// and localClientThreadCompleted handles it.
		/// </summary>
		private void localClientThread(object sender, DoWorkEventArgs e)
		{
			TDResponse response = uploadRequest.getResponse();
			statusCode = response.statusCode();
			Stream stream = response.getResponseStream();
			if (stream != null)
			{
				// The reply's bytes are kept as they came, and the stream is closed even when a
				// read fails.
				try
				{
					MemoryStream data = new MemoryStream();
					stream.CopyTo(data);
					uploadReply = data.ToArray();
				}
				finally
				{
					stream.Close();
				}
			}
			statusDescription = response.statusDescription();
			uploadRunning = false;

		}

		/// <summary>
		/// RunWorkerCompleted runs on the UI thread. When the worker threw, uploadRunning is still
		/// set; it is cleared here and the error kept, as completionHandler does, unless cancelled.
		/// </summary>
		private void localClientThreadCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			uploadRunning = false;
			if (e.Error != null && !uploadCanceled)
				uploadError = uploadErrorText(e.Error);
			Close();
		}

		private void UploadProgressCallback(object sender, System.Net.UploadProgressChangedEventArgs e)
		{
			// Percent of bytes sent, for example 512000 of 2048000 gives 25.
			uploadProgressBar.Value = (int)(e.BytesSent * 100 / e.TotalBytesToSend);
			remainingValueLabel.Text = String.Format("{0} {1} : {2}.", 
				TDStrings.Uploaded, TDUtils.dispayUnits(e.BytesSent), TDUtils.dispayUnits(e.TotalBytesToSend));
		}

		private static string uploadErrorText(Exception error)
		{
			return String.Format("{0}\n{1}: \n{2}\n", TDStrings.ErrorUploadingFile, TDStrings.ErrorText, error.Message);
		}

		private void completionHandler(object sender, System.Net.UploadFileCompletedEventArgs e)
		{
			// A cancelled upload keeps no reply, status or error, and a late duplicate completion
			// does nothing.
			if (uploadRunning && !uploadCanceled)
			{
				if (e.Error == null) uploadReply = e.Result;
				if (e.Error != null)
				{
					// Only an HTTP response inside a WebException supplies a status; otherwise
					// statusCode stays 0.
					if (e.Error.GetType().Name == "WebException")
					{
						System.Net.HttpWebResponse wr = ((System.Net.WebException)e.Error).Response as System.Net.HttpWebResponse;
						if (wr != null)
						{
							statusCode = (int)wr.StatusCode;
							statusDescription = wr.StatusDescription;
						}
					}
					uploadError = uploadErrorText(e.Error);
				}
				else
				{
					// Success without a status from the server is recorded as 200.
					statusCode = 200;
				}
			}
			uploadRunning = false;
			Close();
		}

		private void UploadProgressForm_Load(object sender, EventArgs e)
		{
			uploadRunning = true;
			if (isLocalConnection)
			{
				backgroundWorker1.RunWorkerAsync();
			}
			else
			{
				webClient.upload(new System.Net.UploadProgressChangedEventHandler(UploadProgressCallback),
						new System.Net.UploadFileCompletedEventHandler(completionHandler));
			}
		}

		/// <summary>
		/// Null when no reply was stored, as after a failed or cancelled upload.
		/// </summary>
		public Stream getResponseStream()
		{
			// Each call returns a new stream positioned at the start of the stored reply.
			return uploadReply == null ? null : new MemoryStream(uploadReply);
		}
	}
}
