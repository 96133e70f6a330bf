/*
 * Wraps the response to a TDRequest, holding either a LocalResponse or an HttpWebResponse
 * depending on which constructor ran, and forwards status, description, body stream and close to
 * it. On the web path, HTTP error statuses that arrive as a WebException are turned back into a
 * normal response, so callers read them like any other status.
 */
using System;
using System.IO;
using System.Net;

namespace PriroVel
{
    public class TDResponse
    {
        HttpWebResponse agentResponse;
        LocalResponse clientResponse;
        bool isLocal;

        public TDResponse(ref LocalRequest request)
        {
            isLocal = true;

            clientResponse = request.GetResponse();

            return;
        }
        public TDResponse(ref HttpWebRequest request)
        {
            isLocal = false;
            // HttpWebRequest.GetResponse throws WebException for 4xx and 5xx statuses, so the
            // catch lets the response attached to that exception be used instead.
            try
            {
                 agentResponse = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception ex)
            {
                // Hack for reusing status codes from agent / cloud when using a http webrequest.
                // these are not really errors
                if (ex is WebException)
                {
                    WebException eWeb = (WebException)ex;
                    TDLogging.log("WebException Exception Message :" + ex.Message);
                    // A ProtocolError status means the server answered, so the exception carries a
                    // response whose code and description can be logged.
                    if (eWeb.Status == WebExceptionStatus.ProtocolError)
                    {
                        TDLogging.log(string.Format("Status Code : {0}",
                        ((HttpWebResponse)((WebException)eWeb).Response).StatusCode) + "\n"
                               + String.Format("Status Description : {0}",
                        ((HttpWebResponse)((WebException)eWeb).Response).StatusDescription));
                    }
                    agentResponse = (HttpWebResponse)((WebException)ex).Response;
                }
                else
                {
                    agentResponse = null;
                }

                // The bare throw rethrows the original exception, so only failures with no server
                // response reach the caller: a 404 gives a TDResponse with statusCode 404, while a
                // failed connection propagates.
                if(agentResponse == null)
                    throw;
            }
            return;
        }

        public int statusCode()
        {
            if (isLocal)
                return clientResponse.statusCode;

            // Casting the enum gives the numeric code, for example NotFound becomes 404.
            return (int)agentResponse.StatusCode;
        }
        public string statusDescription()
        {
            if (isLocal)
                return clientResponse.statusDescription;

            return agentResponse.StatusDescription;
        }
        public void close()
        {
            if (isLocal)
                clientResponse.close();
            else
                agentResponse.Close();
        }
        public Stream getResponseStream()
        {
            if (isLocal)
                return clientResponse.getResponseStream();

            return agentResponse.GetResponseStream();
        }

    }
}
