using System;
using System.IO;
using System.IO.Compression;

namespace PriroVel
{
    /// <summary>
    /// Collects one request and sends it through the native library as a single in-memory body.
    /// </summary>
    public class LocalRequest
    {
        public string request;
        public string method;
        public int timeout;
        public long contentLength;
        private MemoryStream body;

        //============================================
        // Create a local request for the given URI
        //============================================
        public LocalRequest(string _uri) {
            this.request = _uri;
            timeout = 0;
            method = "Get";
            contentLength = 0;
        }

        //============================================
        // Purpose: Send the request through the native library and
        // return the parsed response.
        //============================================
        public LocalResponse GetResponse()
        {
            if (!TDOutlookLib.haveConnection())
            {
                TDException parserException = new TDException(TDStrings.InternalError, "Not connected.", false);
                throw parserException;
            }

            int status;

            byte[] _body;
            if (body != null)
            {
                _body = body.ToArray();
            }
            else
            {
                // No body was requested, so an empty byte array is sent, never null.
                _body = System.Text.Encoding.UTF8.GetBytes("");
            }

            String result;
            try
            {
                result = TDOutlookLib.sendQuery(request, method, _body, timeout, out status);
            } catch ( System.Exception e)
            {
                TDUtils.showMessage(String.Format("{0}\n\n {1}", "sendQuery() failed", e.Message), "DLL Access failed", System.Windows.Forms.MessageBoxIcon.Error);
                // The user is shown the failure, then the exception is rethrown to the caller.
                throw e;
            }

            LocalResponse response = new LocalResponse();
            response.loadReply(result, status);

            return response;
        }

        /// <summary>
        /// Return a stream to accept data for the request.
        /// </summary>
        /// <returns></returns>
        public Stream getRequestStream()
        {
            //============================================
            // Create an in memory stream to hold the output from the caller
            //============================================
            this.body = new MemoryStream(1024);
            return this.body;
        }
        // Stop transfer of a partially consumed data stream
        public void abort()
        {
            // Cancels the library's running query and throws if the library is not loaded.
            TDOutlookLib.cancelQuery();
        }
    }

}
