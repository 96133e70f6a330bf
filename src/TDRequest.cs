/*
 * Wraps one HTTP request that is sent either through a LocalRequest or, when an agent prefix is
 * given, through an HttpWebRequest. The isLocal flag set in the constructor decides which object
 * each later call is forwarded to. Callers set the method, timeout, content length and optional
 * authorization, may write a body through getRequestStream, and then call getResponse to get a
 * TDResponse built from the matching request.
 */
using System.IO;
using System.Net;

namespace PriroVel
{
    public class TDRequest
    {
        HttpWebRequest agentRequest;
        LocalRequest clientRequest;

        bool isLocal;
        
        // creates an either local or ralvomex request.
        public TDRequest(string uri, string agent)
        {
            // Only a null agent selects the local path; any other agent, even an empty one, builds
            // a web request whose URL is agent and uri joined directly, so agent "A/" and uri "b"
            // give "A/b".
            if (agent == null)
            {
                isLocal = true;
                clientRequest = new LocalRequest(uri);
            }
            else
            {
                isLocal = false;
                agentRequest = WebRequest.Create(agent + uri) as HttpWebRequest;
                // With write buffering off, a body is sent as it is written, so contentLength
                // should be set before getRequestStream when sending one.
                agentRequest.AllowWriteStreamBuffering = false;
                agentRequest.Headers["Cache-Control"] = "no-cache, no-store";
            }
            return;

        }
        public void method(string method)
        {
            if(isLocal)
                clientRequest.method = method;
            else
                agentRequest.Method = method;

            return;
        }

        public void timeout(int timeout)
        {
            if (isLocal)
                clientRequest.timeout = timeout;
            else
            {
                // On the web path a timeout of zero is replaced by 60000 ms (one minute); the
                // local path passes zero through unchanged.
                if (timeout == 0)
                    agentRequest.Timeout = 60000;
                else
                    agentRequest.Timeout = timeout;

            }
            return;
        }

        public void contentLength (long length)
        {
            if (isLocal)
                clientRequest.contentLength = length;
            else
                agentRequest.ContentLength = length;

            return;
        }
        /// <summary>
        /// Add auth header for proxy login if not local
        /// </summary>
        /// <param name="credentials"></param>
        public void authorization(string credentials)
        {
            // Local requests ignore the credentials; the web path sends the value exactly as
            // given.
            if(!this.isLocal)
                this.agentRequest.Headers.Add("Authorization", credentials);
            return;
        }

        public TDResponse getResponse()
        {
            if(isLocal)
                return new TDResponse (ref clientRequest);

            return new TDResponse(ref agentRequest);
        }

        public Stream getRequestStream()
        {
            if(isLocal)
                return clientRequest.getRequestStream ();

            return agentRequest.GetRequestStream ();
        }

        public void abort()
        {
            if(isLocal)
                clientRequest.abort ();
            else
                agentRequest.Abort ();

            return;
        }

    }
}
