/*
 * Uploads one file by HTTP PUT with a fixed Authorization header and no request timeout, reporting
 * progress and completion through handlers the caller supplies.
 */
using System;
using System.Net;
using System.Threading;
using Microsoft.Win32;

namespace PriroVel
{
	public class ExtendedWebClient : WebClient
	{
		public bool AllowWriteStreamBuffering { get; set; }

		private String file;
		private Uri uri;

		protected override WebRequest GetWebRequest(Uri address)
		{
			WebRequest w = base.GetWebRequest(address);
			if (w != null)
			{
				// -1 equals Timeout.Infinite, so a long upload is never cut off by the request
				// timeout.
				w.Timeout = -1;
				HttpWebRequest httpWebRequest = w as HttpWebRequest;
				if (httpWebRequest != null)
				{
					// The buffering setting is applied only to HTTP requests.
					httpWebRequest.AllowWriteStreamBuffering = AllowWriteStreamBuffering;
				}

			}
			return w;
		}

        public ExtendedWebClient(string _file, Uri _uri, string credentials)
		{
			Headers.Add("Authorization", credentials);
			file = _file;
			uri = _uri;
		}

		public void upload(UploadProgressChangedEventHandler changeEventHandler, UploadFileCompletedEventHandler completionHandler)
		{
			// Handlers are attached before the asynchronous upload starts, so no event is missed.
			UploadFileCompleted += completionHandler;
			UploadProgressChanged += changeEventHandler;
			UploadFileAsync(uri, "PUT", file);
		}
	}
}
