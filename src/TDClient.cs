/*
 * Acts as the HTTP client for a server API reached under "/api/", authenticating with a Basic
 * header built from the user and password in the connection settings. It tests connections,
 * registers, verifies and deregisters this device, uploads files into a space, and publishes,
 * unpublishes, comments on and deletes files. Each request goes through either doConnectionTest, a
 * GET with a short timeout, or one of two call overloads for POST bodies and longer work. Both
 * keep the request in flight in activeRequest under a lock so that abort can cancel it from
 * another thread, and the connectionAborted flag makes every later step throw.
 * internalTestConnection runs the full check in a fixed order and writes what it learns (space id
 * and name, local paths, trash rights) back into connectionInfo. Replies are JSON parsed with
 * DataContractJsonSerializer into private data-contract classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Diagnostics.Contracts;
using System.Windows.Forms;
using System.Net;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization.Formatters;
using Microsoft.Win32;

namespace PriroVel
{
    public class TDClient
    {
        /// <summary>
        /// ConnectionOK is 0 and each later member takes the next number in declaration order.
        /// connectionStatusText gives each member a display text, and several members share one
        /// text.
        /// </summary>
        public enum ConnectionStatus{ ConnectionOK=0, NoConnection, SpaceNotFound, 
            BadVersion, BadUserPassword, ConnectionError, InvalidConnectionData, InternalError,
            InvalidLicense,AlreadyConnected,NotRegistered,Registered,NoLicense,BadPassword,BadUser,BadApp,WrongDistributor};

        /// <summary>
        /// Returns true for exactly five members: BadVersion, BadUserPassword,
        /// InvalidConnectionData, InvalidLicense and WrongDistributor. Every other member returns
        /// false, including NoConnection, ConnectionError and SpaceNotFound.
        /// </summary>
        public static bool invalidTarget(ConnectionStatus connectionStatus)
        {
            if ((connectionStatus == ConnectionStatus.BadVersion) ||
                (connectionStatus == ConnectionStatus.BadUserPassword) ||
                      (connectionStatus == ConnectionStatus.InvalidConnectionData) ||
                            (connectionStatus == ConnectionStatus.InvalidLicense) || 
                              (connectionStatus == ConnectionStatus.WrongDistributor))
                return true;
            return false;

       }
        
        /// <summary>
        /// Maps a status to display text. BadUserPassword, BadPassword and BadUser share one text;
        /// InvalidLicense and NoLicense share the license message; NotRegistered, BadApp and
        /// WrongDistributor all show the not-registered text. Only NoConnection and SpaceNotFound
        /// pass through TDBrand.brandedString. AlreadyConnected has no case, so it reaches the
        /// default literal.
        /// </summary>
        public static string connectionStatusText(ConnectionStatus connectionStatus)
        {
            switch (connectionStatus)
            {
                case ConnectionStatus.ConnectionOK :
                    return TDStrings.Connected;
                case ConnectionStatus.NoConnection  :
                    return TDBrand.brandedString(TDStrings.NoConnection);
                case ConnectionStatus.SpaceNotFound :
                    return TDBrand.brandedString(TDStrings.BrandedSpaceNameNotFound);
                case ConnectionStatus.BadVersion :
                    return TDStrings.OldVersion;
                case ConnectionStatus.BadUserPassword :
                    return TDStrings.BadUserPasswd;
                case ConnectionStatus.ConnectionError :
                    return TDStrings.ConnectionFailed;
                case ConnectionStatus.InvalidConnectionData :
                    return TDStrings.InvalidConnectionData;
                case ConnectionStatus.InternalError :
                    return TDStrings.InternalError;
                case ConnectionStatus.InvalidLicense :
                    return TDStrings.LicenseErrorMessage;
                case ConnectionStatus.NotRegistered :
                    return TDStrings.NotRegistered;
                case ConnectionStatus.Registered :
                    return TDStrings.Registered;
                case ConnectionStatus.NoLicense :
                    return TDStrings.LicenseErrorMessage;
                 case ConnectionStatus.BadPassword :
                    return TDStrings.BadUserPasswd;
                 case ConnectionStatus.BadUser :
                    return TDStrings.BadUserPasswd;
                 case ConnectionStatus.BadApp:
                     return TDStrings.NotRegistered;
                 case ConnectionStatus.WrongDistributor:
                     return TDStrings.NotRegistered;
                default:
                    return "unKnown state";
            }
        }

         
        /// <summary>
        /// Body of a successful upload reply. uploadFile takes file.id and newVersionId as the
        /// attachment's ids and reads the publish fields of file.
        /// </summary>
        [DataContractAttribute]
        private class FileUploadReply
        {
            [DataMemberAttribute]
            public File file;
            [DataMemberAttribute]
            public Int64 newVersionId;
            [DataMemberAttribute]
            public bool result;
        }

        /// <summary>
        /// Reply to publishFile. publishAttachment treats a null publicUrl as a failed publish and
        /// throws.
        /// </summary>
        [DataContractAttribute]
        private class FilePublishReply
        {
            [DataMemberAttribute]
            public bool result;
            [DataMemberAttribute]
            public string publicUrl = "";
        }

        /// <summary>
        /// One file or folder entry as the server returns it, both in folder listings and inside an
        /// upload reply. getUniqueName compares name, and uploadFile reads id, publicUrl,
        /// publishExpiryTime, publishPasswordSet and hasComments.
        /// </summary>
        [DataContractAttribute]
        public class File
        {
            [DataMemberAttribute]
            public bool confirmed;
            [DataMemberAttribute]
            public string created = "";
            [DataMemberAttribute]
            public string creator = "";
            [DataMemberAttribute]
            public long currentVersionId;
            [DataMemberAttribute]
            public bool hasComments;
            [DataMemberAttribute]
            public bool hasNameConflict;
            [DataMemberAttribute]
            public bool hasPublishedVersions;
            [DataMemberAttribute]
            public bool hasVersionConflict;
            [DataMemberAttribute]
            public long id;
            [DataMemberAttribute]
            public string icon = "";
            [DataMemberAttribute]
            public bool isDir;
            [DataMemberAttribute]
            public bool isLockedByMe;
            [DataMemberAttribute]
            public bool isLockedByOther;
            [DataMemberAttribute]
            public string lastModified = "";
            [DataMemberAttribute]
            public string name = "";
            [DataMemberAttribute]
            public string path = "";
            [DataMemberAttribute]
            public string permissions = "";
            [DataMemberAttribute]
            public long size;
            [DataMemberAttribute]
            public string time = "";
            [DataMemberAttribute]
            public string type = "";
            [DataMemberAttribute]
            public long spaceId;
            [DataMemberAttribute]
            public string publicUrl = "";
            [DataMemberAttribute]
            public string publishExpiryTime = "";
            [DataMemberAttribute]
            public bool publishPasswordSet;
        }

        /// <summary>
        /// Reply to getLoginInformation. getClientUser returns its username.
        /// </summary>
        [DataContractAttribute]
        private class LoginInfoReply
        {
            [DataMemberAttribute]
            public string username = "";
        }

        /// <summary>
        /// One entry of the getSpaces list. internalTestConnection matches entries by name and
        /// checks status, permissionLevel and supportsSnapshots. For an inactive space it keeps id,
        /// spaceRoot and currentSnapshotId so that a later joinSpace can reactivate it.
        /// </summary>
        [DataContractAttribute]
        private class SpaceInfoReply
        {
            [DataMemberAttribute]
            public long id;
            [DataMemberAttribute]
            public bool supportsSnapshots;
            [DataMemberAttribute]
            public long currentSnapshotId;
            [DataMemberAttribute]
            public string name = "";
            [DataMemberAttribute]
            public string status = "";
            [DataMemberAttribute]
            public string permissionLevel = "";
            [DataMemberAttribute]
            public string spaceRoot = "";
        }

        /// <summary>
        /// Reply to both createSpace and joinSpace. spaceId and space.name replace the space id and
        /// name held for this connection.
        /// </summary>
        [DataContractAttribute]
        private class createSpaceReply 
        {
            [DataMemberAttribute]
            public long spaceId;
            [DataMemberAttribute]
            public SpaceInfoReply space;
        }

        /// <summary>
        /// Reply to internalApiVersion. checkClientApiVersion compares version against 1 and 2 to
        /// set the registration behaviour.
        /// </summary>
        [DataContractAttribute]
        private class ApiVersionReply
        {
            [DataMemberAttribute]
            public long version;
        }

        /// <summary>
        /// Reply to the "about" request. versionNumber is only checked when no API version was
        /// obtained. ImportVersionsPath is copied into connectionInfo in every case where this
        /// reply is parsed.
        /// </summary>
        [DataContractAttribute]
        private class ServerInfoReply
        {
            [DataMemberAttribute]
            public string versionNumber = "";
            [DataMemberAttribute]
            public string version = "";
            [DataMemberAttribute]
            public string ImportVersionsPath = "";

        }

        /// <summary>
        /// Reply to getSetting. getSetting returns value, which is null when the JSON lacks the
        /// member.
        /// </summary>
        [DataContractAttribute]
        private class GetSettingReply
        {
            [DataMemberAttribute]
            public string value = "";
        }

        /// <summary>
        /// Error fields shared by the registration replies. result reports success, and
        /// errorReplyException turns the remaining fields into the text of an exception.
        /// </summary>
        [DataContractAttribute]
        private class StandardReply
        {
            [DataMemberAttribute]
            public string error;
            [DataMemberAttribute]
            public string status_code;
            [DataMemberAttribute]
            public string error_message;
            [DataMemberAttribute]
            public string proxyPort;
            [DataMemberAttribute]
            public string proxyHost;
            [DataMemberAttribute]
            public string proxyRealm;
            [DataMemberAttribute]
            public bool result;

            public StandardReply():base() { 
                error = null;
                status_code = null;
                error_message = null;
                proxyPort = null;
                proxyHost = null;
                proxyRealm = null;
                result = false;
            }
        }
        /// <summary>
        /// Reply to sendTempAppRegPassword. emailSent tells doRegistrstion whether the server
        /// mailed a one-time password, which decides which password dialog is shown.
        /// </summary>
        [DataContractAttribute]
        private class SendTempAppRegPasswordReply: StandardReply 
        {
            [DataMemberAttribute]
            public bool emailSent;
            public SendTempAppRegPasswordReply():base(){
                emailSent = false;
            }

        }         
        /// <summary>
        /// Reply to registerApp, verifyAppRegisteration and deregisterApp. verifyRegistrstion and
        /// doRegistrstion each test its flags in a fixed order, and the first flag that is set
        /// decides the returned state.
        /// </summary>
        [DataContractAttribute]
        private class RegistrationReply: StandardReply
        {
            [DataMemberAttribute]
            public Int64 deviceid;
            [DataMemberAttribute]
            public string shadowkey;
            [DataMemberAttribute]
            public string md5;
            [DataMemberAttribute]
            public string[] licenses;
            [DataMemberAttribute]
            public bool bad_user;
            [DataMemberAttribute]
            public bool bad_passwd;
            [DataMemberAttribute]
            public bool bad_license;
            [DataMemberAttribute]
            public bool duplicate_registration;
            [DataMemberAttribute]
            public bool bad_distributor;
            [DataMemberAttribute]
            public bool registered;
            [DataMemberAttribute]
            public bool no_reply;
            [DataMemberAttribute]
            public string result_message;

            /// <summary>
            /// For an instance created with new, bad_license and no_reply start as true and all the
            /// other flags start as false.
            /// </summary>
            public RegistrationReply() : base() { 
                deviceid = 0;
                shadowkey = null;
                md5 = null;
                licenses = null;
                bad_user = false;
                bad_passwd = false;
                duplicate_registration = false;
                bad_distributor = false;
                registered = false;
                result_message = null;
                bad_license = true;
                no_reply = true;
            }

            /// <summary>
            /// Needs registered set and a non-null licenses array. "Professional" or "SecureOffice"
            /// makes the result true, but a restricted entry returns false at once, even after a
            /// valid one. For example, ["Professional"] gives true, ["Professional","Restricted"]
            /// gives false, and an unregistered reply gives false whatever it lists.
            /// </summary>
            public bool hasValidLicense()
            {
                bool validLicense = false;
                if (registered && licenses != null)
                {
                    foreach (string license in licenses)
                    {
                        if (license == "Professional" || license == "SecureOffice")
                            validLicense = true;
                        if (license == "Restricted" || license == "Eingeschränkt")
                            return false;
                    }
                }
                return validLicense;
            }
        }


        /// <summary>
        /// Folder prefix inside the space that is put before every uploaded path. The constructor
        /// normalises it to either an empty string or a path without a leading slash and with a
        /// trailing slash.
        /// </summary>
        private string subPath;
        /// <summary>
        /// Basic authorization value computed once in the constructor. The default call overload
        /// and the agent upload send it. getClientUser and internalTestConnection compute a fresh
        /// value instead.
        /// </summary>
        private string credentials;
        /// <summary>
        /// Connection settings for this client. internalTestConnection and checkClientApiVersion
        /// write spaceId, spaceName, ImportVersionsPath, DefaultLogsPath and the trash-delete right
        /// back into it.
        /// </summary>
        private TDConnectionInfo.AgentInfo connectionInfo;
        /// <summary>
        /// Static, so it is shared by all instances. It becomes true once the setSetting request in
        /// enablePublishFileFeatures succeeds, and after that doRegistrstion no longer sends that
        /// request.
        /// </summary>
        private static bool initService = false;
        /// <summary>
        /// Static flag that lets enablePublishFileFeatures show only the first of several
        /// consecutive failures. A later success clears it.
        /// </summary>
        private static bool initServiceError = false;
        /// <summary>
        /// Set by checkClientApiVersion. When true, doRegistrstion asks the user for a password, or
        /// a mailed one-time password, before calling registerApp.
        /// </summary>
        private bool requiresRegPassword;
        /// <summary>
        /// Becomes true only when the server reports an API version above 2. sendRegEmail does
        /// nothing and returns false while it is false.
        /// </summary>
        private bool canSendRegEmail;
        /// <summary>
        /// The request currently in flight, or null between requests. It is set and cleared under
        /// activeRequestLock so that abort, called from another thread, can cancel it.
        /// </summary>
        private TDRequest activeRequest;
        private readonly object activeRequestLock;
        /// <summary>
        /// Set by abort and never cleared for this instance. From then on every checkAbort throws,
        /// so each later request on this client fails before it is sent.
        /// </summary>
        private bool connectionAborted;

        /// <summary>
        /// Turns on a server setting through setSetting and marks the service as initialised. On
        /// failure it reports the error only when the previous attempt did not also fail, so
        /// repeated failures stay silent until one attempt succeeds.
        /// </summary>
        void enablePublishFileFeatures()
        {
            try
            {
                string parameters = "{\"key\": \"http-api-enable-feature-alerts\",\"value\": \"True\"}";
                call("setSetting", parameters).close();
                initService = true;
                initServiceError = false;
            }
            catch (Exception ex)
            {
                 if (!initServiceError) TDUtils.handleGernericException(ex);
                 initServiceError = true;
            }
        }
        /// <summary>
        /// Copies the settings and normalises the sub-path. For example, "/Mail/Attachments"
        /// becomes "Mail/Attachments/", "Docs/" stays as it is, and null or "" becomes "".
        /// TrimStart removes every leading slash, not just one.
        /// </summary>
        public TDClient(ref TDConnectionInfo.AgentInfo info)
        {
            connectionAborted = false;
            connectionInfo = info;
            
            if (connectionInfo.path == null)
                subPath = "";
            else
                subPath = connectionInfo.path;

            if (subPath.Length > 0)
            {
                if (!subPath.EndsWith("/"))
                    subPath += "/";
                if (subPath.StartsWith("/"))
                    subPath = subPath.TrimStart(new char[] { '/' });
            }

            // The header is fixed here from the user and password held at construction time. Calls
            // through the default call overload keep sending this value.
            credentials = getCredentials();
            requiresRegPassword = true;
            canSendRegEmail = false;
            activeRequest = null;
            activeRequestLock = new object();
        }

        /// <summary>
        /// The flag is set before the lock is taken, so even when no request is active the next
        /// checkAbort throws. Inside the lock, the request currently published in activeRequest is
        /// cancelled. The same lock guards the places that set and clear that field.
        /// </summary>
        public void abort()
        {
            connectionAborted = true;
            lock (activeRequestLock)
            {
                if (activeRequest != null)
                {
                    TDLogging.log("Request aborted");
                    activeRequest.abort();
                }
            }
        }
        /// <summary>
        /// Called before and after each network step so that an abort turns into an "Aborted"
        /// TDException instead of a connection error.
        /// </summary>
        private void checkAbort()
        {
            if (connectionAborted)
                throw new TDException(TDStrings.ConnectionTestCaption, "Aborted", true);
        }

        /// <summary>
        /// Basic scheme: the UTF-8 bytes of "user:passwd" encoded in Base64. For example, user "a"
        /// with password "b" gives "Basic YTpi".
        /// </summary>
        private string getCredentials()
        {
             byte[] credbuf = Encoding.UTF8.GetBytes(connectionInfo.user + ":" + connectionInfo.passwd);
             return "Basic " + Convert.ToBase64String(credbuf);
        }

        /// <summary>
        /// Returns 0 for any text Int32.TryParse rejects, such as null, "" or "7b". checkVersion
        /// therefore treats a non-numeric version part as 0.
        /// </summary>
        private static int safeConvert(string s)
        {
            int ival=0;
            Int32.TryParse(s, out ival);
            return ival;
        }

        private static string jsonEscape(string s)
        {
            if (s == null) return "";
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c == '"') sb.Append("\\\"");
                else if (c == '\\') sb.Append("\\\\");
                else if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Sends a request (GET by default) to "/api/" plus cmd with a 5000 timeout, adding the
        /// authorization only when credentials are given. It returns the open response for a 2xx
        /// status, and the caller must close it. The status argument is written only on failure, so
        /// on success it keeps whatever the caller had put in it. Every failure ends in a
        /// TDException with the connection-test caption.
        /// </summary>
        private TDResponse doConnectionTest(string cmd, ref ConnectionStatus status, string test_credentials = null, string method = "GET")
        {
            string url = connectionInfo.server;
            checkAbort();
            // Rejects a server value that does not start with an http or https scheme. A null
            // server is not rejected at this point.
            if (url != null && !url.StartsWith("http://") && !url.StartsWith("https://"))
            {
                string errStr = TDBrand.brandedString(TDStrings.BrandedServerFormatError) + ": " + url;
                status = ConnectionStatus.InvalidConnectionData;
                throw new TDException(TDStrings.ConnectionTestCaption, errStr);
            }
            string requestPath = "/api/" + cmd;
            TDLogging.log(requestPath);
            lock (activeRequestLock)
            {
                // The request is published under the lock so that abort can find it while
                // getResponse blocks.
                activeRequest = new TDRequest(requestPath, url);
            }
            activeRequest.timeout(5000);
            activeRequest.method(method);
            if (test_credentials != null)
                activeRequest.authorization(test_credentials);

            TDResponse response;
            try
            {
                 response = activeRequest.getResponse();
                 lock (activeRequestLock)
                 {
                     activeRequest = null;
                 }
            }
            catch (Exception ex)
            {
                lock (activeRequestLock)
                {
                    activeRequest = null;
                }
                // The field is cleared first, then the abort check runs, so a request cancelled by
                // abort reports "Aborted" instead of a connection error.
                checkAbort();
                status = ConnectionStatus.ConnectionError;
                string errStr = TDBrand.brandedString(TDStrings.BrandedServerConnectionError) + ":" + url;
                errStr += "\n" + ex.Message;
                // A stack trace is logged only for a TDException whose title is the internal-error
                // text. Other failures keep only their message in the thrown text.
                if ((ex is TDException) && (((TDException)ex).errorTitle == TDStrings.InternalError))
                    TDLogging.logStackTrace(ex);
                throw new TDException(TDStrings.ConnectionTestCaption, errStr);
            }

            checkAbort();
            int statusCode = response.statusCode();
            if (statusCode < 200 || statusCode > 299)
            {
                status = ConnectionStatus.ConnectionError;
                string errText;
                // When credentials were sent, a 500 status is reported as a bad user or password
                // and the status becomes BadUserPassword. A status code of 0 gets the branded
                // connection-error text, and any other code uses the response's status
                // description.
                if ((statusCode == 500) && (test_credentials != null)) {
                    errText = TDStrings.BadUserPasswd;
                    status = ConnectionStatus.BadUserPassword;
                }
                else if ( statusCode == 0)
                {
                    errText = TDBrand.brandedString(TDStrings.BrandedServerConnectionError); 
                }
                else
                    errText = response.statusDescription();

                // The error body is only logged, read as ASCII. It is not put into the exception
                // text.
                Stream errStream = response.getResponseStream();
                if (errStream != null)
                {
                    StreamReader str = new StreamReader(errStream, Encoding.ASCII);
                    TDLogging.log(str.ReadToEnd());
                    errStream.Close();
                }
                response.close();
                throw new TDException(TDStrings.ConnectionTestCaption, errText);
            }
            return response;
        }

        
        /// <summary>
        /// Builds the multi-line exception text from the error fields of a reply. Each line ends
        /// with "\n". The lines are the remote-error heading, the error and the status code, then
        /// error_message only when present. The proxy host and port follow only when proxyHost is
        /// set, and the realm only when proxyRealm is also set. For example, a reply with only
        /// error and status_code gives three lines.
        /// </summary>
        private static TDException errorReplyException(string caption, StandardReply reply)
        {
            string eol = "\n";
            string details = TDStrings.RemoteError + eol;
            details += TDStrings.Error + ": " + reply.error + eol;
            details += TDStrings.StatusCode + ": " + reply.status_code + eol;
            if (reply.error_message != null)
                details += reply.error_message + eol;

            if (reply.proxyHost != null)
            {
                details += TDStrings.ProxyHost + ": " + reply.proxyHost + eol;
                details += TDStrings.ProxyPort + ": " + reply.proxyPort + eol;
                if (reply.proxyRealm != null)
                    details += TDStrings.ProxyRealm + ": " + reply.proxyRealm + eol;
            }
            return new TDException(caption, details);
        }

         
        /// <summary>
        /// Posts the device id (as a JSON number), the shadow key and the user name to
        /// verifyAppRegisteration, with a 10000 timeout. It throws when no_reply is set or result
        /// is false. Otherwise it checks bad_passwd, duplicate_registration, bad_distributor,
        /// registered and the license, in that order, and the first match decides the state. For
        /// example, a reply with both bad_passwd and duplicate_registration set returns
        /// BadPassword.
        /// </summary>
        public TDRegistration.RegistrationState verifyRegistrstion(Int64 deviceId, string shadowkey, string name)
        {
            string parameters = "{\"deviceid\": " + deviceId.ToString() + ", \"shadowkey\": \"" + jsonEscape(shadowkey) + "\", \"username\": \"" + jsonEscape(name) + "\"}";

            // Goes through the default call overload, so a failed request first re-runs the
            // connection test before the error surfaces.
            TDResponse response = call("verifyAppRegisteration", parameters, "POST", 10000);
            Stream rstr = response.getResponseStream();
            if (rstr == null)
            {
                response.close();
                throw new TDException(TDStrings.RegistrationErrorCaption, TDStrings.UnexpectedReply + " (verifyRegistrstion 1)");
            }
            RegistrationReply reply;
            try
            {
                // A parse failure is logged with its stack trace, the stream and response are
                // closed, and the error is rethrown as an internal error carrying the parser's
                // message.
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(RegistrationReply));
                reply = (RegistrationReply)serializer.ReadObject(rstr);
            }
            catch (Exception ex)
            {
                 TDLogging.logStackTrace(ex); 
                 response.close();
                 if (rstr != null) rstr.Close();
                throw new TDException(TDStrings.InternalError, ex.Message);
            }
            rstr.Close();
            response.close();

            if (reply.no_reply || !reply.result)
            {
                throw errorReplyException(TDStrings.RegistrationErrorCaption, reply);
            }

            if (reply.bad_passwd)
            {
                 return TDRegistration.RegistrationState.BadPassword;
            }
            else if (reply.duplicate_registration)
            {
                return TDRegistration.RegistrationState.BadApp;
            }
            else if (reply.bad_distributor )
            {
                return TDRegistration.RegistrationState.WrongDistributor;
            }
            else if (!reply.registered)
            {
                return TDRegistration.RegistrationState.NotRegistered;
            }
            else
            {
                if (!reply.hasValidLicense())
                    return TDRegistration.RegistrationState.NoLicense;
            }
            return TDRegistration.RegistrationState.Registered;
        }

        /// <summary>
        /// Sends the same body as verifyRegistrstion to deregisterApp. Only result is checked:
        /// false throws an exception built by errorReplyException, and true returns with nothing to
        /// report.
        /// </summary>
        public void deregistrstion(Int64 deviceId, string shadowkey, string name)
        {
            string parameters = "{\"deviceid\": " + deviceId.ToString() + ", \"shadowkey\": \"" + jsonEscape(shadowkey) + "\", \"username\": \"" + jsonEscape(name) + "\"}";

            TDResponse response = call("deregisterApp", parameters, "POST", 0);
            Stream rstr = response.getResponseStream();
            if (rstr == null)
            {
                response.close();
                throw new TDException(TDStrings.RegistrationErrorCaption, TDStrings.UnexpectedReply + " (verifyRegistrstion 2)");
            }
            RegistrationReply reply;
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(RegistrationReply));
                reply = (RegistrationReply)serializer.ReadObject(rstr);
               
            }
            catch (Exception ex)
            {
                TDLogging.logStackTrace(ex);
                response.close();
                if (rstr != null) rstr.Close();
                throw new TDException(TDStrings.InternalError, ex.Message);
            }
            rstr.Close();
            response.close();
            if (!reply.result)
            {
                throw errorReplyException(TDStrings.RegistrationErrorCaption, reply);
            }
        }


        /// <summary>
        /// Returns false without any request while the server API is too old for this call.
        /// Otherwise it asks the server to mail a one-time registration password only if one is
        /// required, and returns the server's emailSent flag.
        /// </summary>
        public bool sendRegEmail(string name)
        {
            if (!canSendRegEmail) return false;
            checkAbort();
            string parameters = "{\"appid\": \"outlook-plugin\",\"onlyifrequired\": \"true\", \"username\": \"" + jsonEscape(name) + "\"}";

            TDResponse response = call("sendTempAppRegPassword", parameters, "POST", 0);
            Stream rstr = response.getResponseStream();
            if (rstr == null)
            {
                response.close();
            }
            SendTempAppRegPasswordReply reply;
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SendTempAppRegPasswordReply));
                reply = (SendTempAppRegPasswordReply)serializer.ReadObject(rstr);
            }
            catch (Exception ex)
            {
                TDLogging.logStackTrace(ex);
                response.close();
                if (rstr != null) rstr.Close();
                throw new TDException(TDStrings.InternalError, ex.Message);
            }
             rstr.Close();
             response.close();

             return reply.emailSent;
        }

        /// <summary>
        /// Registers this machine for the given user and returns the resulting state. deviceId and
        /// shadowkey stay 0 and null on every path except Registered. Cancelling either password
        /// dialog returns BadPassword without any registerApp request. Errors inside the loop
        /// propagate as exceptions.
        /// </summary>
        public TDRegistration.RegistrationState doRegistrstion(string name, out Int64 deviceId, out string shadowkey)
        {
            string mguid = null;
            deviceId = 0;
            shadowkey = null;
            string password = null;
            bool pwdIsEmail = false;
            bool force = false;
            checkAbort();
            // When the server reports that a one-time password was mailed, the code entered in
            // OTPForm is sent with the useotp marker. Otherwise the user types the password into
            // PasswordForm.
            if (requiresRegPassword)
            {
                if (sendRegEmail(name))
                {
                    pwdIsEmail = true;
                    OTPForm otpForm = new OTPForm(name, this);
                    otpForm.ShowDialog();
                    if (otpForm.canceled)
                        return TDRegistration.RegistrationState.BadPassword;
                    password = otpForm.password;
                }
                else
                {
                    pwdIsEmail = false;
                    PasswordForm pwdForm = new PasswordForm(name + " " + TDStrings.Password, name, TDStrings.ImportPasswordTextBoxToolTip);
                    pwdForm.ShowDialog();
                    if (pwdForm.canceled)
                        return TDRegistration.RegistrationState.BadPassword;
                    password = pwdForm.password;
                }
            }
            // The machine GUID is read from the 64-bit view of
            // HKLM\SOFTWARE\Microsoft\Cryptography. If the key or the value is missing, mguid
            // stays null and the method throws before anything is sent.
            RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            baseKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            if (baseKey != null)
            {
                mguid = (string)baseKey.GetValue(@"MachineGuid");
                baseKey.Close();
            }
            if (mguid == null)
                throw new TDException(TDStrings.InternalError, "Could not open registry key: HKEY_LOCAL_MACHINE/SOFTWARE/Microsoft/Cryptography/MachineGuid ");

            RegistrationReply reply;
            do
            {
                AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
                // The JSON is built by concatenation. Each optional member starts by closing the
                // previous string value, and the final "\"}" closes the last value. With a
                // password and neither OTP nor force set, the body ends with "hostname":
                // "<machine>", "password": "<password>"}.
                string parameters = "{\"app\": \"outlook-plugin\", \"uuid\": \"" + jsonEscape(mguid) + "\", \"appid\": \"outlook-plugin\", \"appversion\": \"" + assemblyName.Version.ToString()
                        + "\", \"username\": \"" + jsonEscape(name)
                        + "\", \"distributorcode\": \"" + jsonEscape(TDBrand.distributorCode())
                        + "\", \"hostname\": \"" + jsonEscape(System.Environment.MachineName);
                if (password != null)
                    parameters += "\", \"password\": \"" + jsonEscape(password);
                if (pwdIsEmail)
                    parameters += "\", \"useotp\": \" true";
                if (force)
                    parameters += "\", \"force\": \"true";
                parameters += "\"}";

                TDResponse response = call("registerApp", parameters, "POST", 0);
                Stream rstr = response.getResponseStream();
                if (rstr == null)
                {
                    response.close();
                }
                try
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(RegistrationReply));
                    reply = (RegistrationReply)serializer.ReadObject(rstr);
                }
                catch (Exception ex)
                {
                    TDLogging.logStackTrace(ex);
                    response.close();
                    if (rstr != null) rstr.Close();
                   throw new TDException(TDStrings.InternalError, ex.Message);
                }
                rstr.Close();
                response.close();
                // registered is checked before every other flag. On success the id and key are
                // handed back, and the feature setting is sent only while the static initService
                // flag is still false.
                if (reply.registered)
                {
                    deviceId = reply.deviceid;
                    shadowkey = reply.shadowkey;
                    if (!initService)
                        enablePublishFileFeatures();
                    return TDRegistration.RegistrationState.Registered;
                }
                if (reply.bad_passwd)
                {
                    return TDRegistration.RegistrationState.BadPassword;
                }
                if (reply.bad_user)
                {
                    return TDRegistration.RegistrationState.BadUser;
                }
                // On a duplicate the user is asked whether to force the registration. Yes resends
                // the request with force set. No, or a second duplicate while force is already
                // set, leaves the loop with duplicate_registration still true, which returns
                // BadApp.
                if (reply.duplicate_registration)
                {
                    if (force) 
                        break;
                    if (MessageBox.Show( TDBrand.brandedString(TDStrings.BrandedDuplicateRegistrationText.Replace("<?>", name)),
                            TDStrings.DuplicateRegistrationCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        force = true;
                    else
                        break;
                }
            } while (reply.duplicate_registration);
            
            if (reply.duplicate_registration)
            {
                return TDRegistration.RegistrationState.BadApp;
            }

            // These two cases show a message box before returning. A reply that sets none of the
            // checked flags ends in an exception carrying result_message.
            if (reply.bad_distributor)
            {
                TDUtils.showMessage(TDBrand.brandedString(TDStrings.BrandedWrongDistributor), TDStrings.RegistrationError, MessageBoxIcon.Error);
                return TDRegistration.RegistrationState.WrongDistributor;
            }
            
            if (reply.bad_license)
            {
                TDUtils.showMessage(TDStrings.LicenseErrorMessage, TDStrings.RegistrationError, MessageBoxIcon.Error);
                return TDRegistration.RegistrationState.NoLicense;
            }
            throw new TDException(TDStrings.RegistrationError, reply.result_message);
        }

        /// <summary>
        /// Asks getLoginInformation, with freshly computed credentials, for the name the server
        /// knows this login by. Any failure, whether network, status or parsing, is shown through
        /// TDUtils.handleGernericException and yields "".
        /// </summary>
        public string getClientUser()
        {
            string clientUser = "";
            try
            {
                string credentials = getCredentials();
                TDResponse response;
                ConnectionStatus status = ConnectionStatus.InternalError;

                response = doConnectionTest("getLoginInformation", ref status, credentials);
                Stream rstr = response.getResponseStream();
                if (rstr == null)
                {
                    response.close();
                    throw new TDException(TDStrings.ConnectionTestCaption, TDStrings.UnexpectedReply + " (3)");
                }

                try
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(LoginInfoReply));
                    LoginInfoReply reply = (LoginInfoReply)serializer.ReadObject(rstr);
                    clientUser = reply.username;
                }
                catch (Exception ex)
                {
                    TDLogging.logSerializerException(rstr);
                    response.close();
                    rstr.Close();
                    throw new TDException(TDStrings.InternalError, ex.Message);
                }

                rstr.Close();
                response.close();
            }
            catch (Exception ex)
            {
                TDUtils.handleGernericException(ex);
            }
            return clientUser;
        }
        public string getSpaceName()
        {
            return connectionInfo.spaceName;
        }
        /// <summary>
        /// internalTestConnection overwrites this on every run, and writes 0 when no usable space
        /// was found.
        /// </summary>
        public Int64 getSpaceId()
        {
            return connectionInfo.spaceId;
        }

        /// <summary>
        /// Reads one server setting by key, with the key placed into the query string as given. A
        /// failed request (no response, non-2xx status or missing stream) returns dflt and is not
        /// reported. A reply that cannot be parsed throws an internal error instead.
        /// </summary>
        string getSetting(string credentials, string setting, string dflt)
        {
            Stream rstr = null;
            TDResponse response = null;
            try
            {
                // GET call with authorization
                ConnectionStatus status = ConnectionStatus.InternalError;
                response = doConnectionTest("getSetting?key=" + setting, ref status, credentials);
                rstr = response.getResponseStream();
            }
            catch { }
            if (rstr == null)
            {
                if (response != null)
                    response.close();
                return dflt;
            }

            GetSettingReply reply;
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(GetSettingReply));
                reply = (GetSettingReply)serializer.ReadObject(rstr);
            }
            catch (Exception ex)
            {
                response.close();
                TDLogging.logSerializerException(rstr);
                if (rstr != null) rstr.Close();
                throw new TDException(TDStrings.InternalError, ex.Message);
            }
            rstr.Close();
            response.close();
            return reply.value;
        }

        private static bool checkVersion(string versionNumberStr, string minVersionStr)
        {
            string[] parts = versionNumberStr.Split(new Char[] { '.' });
            string[] minVerParts = minVersionStr.Split(new Char[] { '.' });
            if (parts.Length != 4)
                return false;
            // The first part that differs decides, so 5.0.0 passes a minimum of 4.6.4.
            for (int i = 0; i < 3; i++)
            {
                int part = safeConvert(parts[i]);
                int minPart = Int32.Parse(minVerParts[i]);
                if (part != minPart)
                    return part > minPart;
            }
            return true;
        }

        /// <summary>
        /// True when a server URL is configured.
        /// </summary>
        private bool isAgentConnection()
        {
            return connectionInfo.server != null;
        }

        /// <summary>
        /// Starts from the strictest settings (a password is required and no email can be sent),
        /// then asks internalApiVersion. A version above 1 makes a password required only for agent
        /// connections, and a version above 2 allows the registration email. In those cases "about"
        /// is not called. Any failure, including an abort inside the first request, is swallowed
        /// here, and the "about" request then checks for an abort again.
        /// </summary>
        private void checkClientApiVersion(ref ConnectionStatus status)
        {
            requiresRegPassword = true;
            canSendRegEmail = false;
            long apiVersion = 0;
            try
            {
                TDResponse response = doConnectionTest("internalApiVersion", ref status);
                Stream rstr = response.getResponseStream();
                if (rstr == null)
                {
                    response.close();
                    status = ConnectionStatus.InternalError;
                    throw new TDException(TDStrings.ConnectionTestCaption, TDStrings.UnexpectedReply + " internalApiVersion");
                }

                ApiVersionReply reply;
                try
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ApiVersionReply));
                    reply = (ApiVersionReply)serializer.ReadObject(rstr);
                }
                catch (Exception ex)
                {
                    status = ConnectionStatus.InternalError;
                    response.close();
                    TDLogging.logSerializerException(rstr);
                    if (rstr != null) rstr.Close();
                    throw new TDException(TDStrings.InternalError, ex.Message);
                }

                rstr.Close();
                response.close();
                apiVersion = reply.version;
                if ( reply.version > 1)
                {
                    requiresRegPassword = isAgentConnection();
                    if (reply.version > 2)
                        canSendRegEmail = true;
                    return;
                }

            }
            catch { }

            // Reached when the API version call failed or reported 1 or less. For example, version
            // 1 skips the minimum-version check below but still copies ImportVersionsPath. A
            // failed call leaves apiVersion at 0, and then the server must report at least 4.6.4.
            TDResponse aboutResponse = doConnectionTest("about", ref status);
            Stream aboutStream = aboutResponse.getResponseStream();
            if (aboutStream == null)
            {
                aboutResponse.close();
                status = ConnectionStatus.InternalError;
                throw new TDException(TDStrings.ConnectionTestCaption, TDStrings.UnexpectedReply + " (about)");
            }

            ServerInfoReply aboutReply;
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ServerInfoReply));
                aboutReply = (ServerInfoReply)serializer.ReadObject(aboutStream);
            }
            catch (Exception ex)
            {
                status = ConnectionStatus.InternalError;
                aboutResponse.close();
                TDLogging.logSerializerException(aboutStream);
                if (aboutStream != null) aboutStream.Close();
                throw new TDException(TDStrings.InternalError, ex.Message);
            }

            aboutStream.Close();
            aboutResponse.close();
            if (apiVersion == 0)
            {
                if (aboutReply.versionNumber == null)
                {
                    status = ConnectionStatus.InternalError;
                    throw new TDException(TDStrings.ConnectionTestCaption, TDStrings.UnexpectedReply + " (versionNumber == null)");
                }

                if (!checkVersion(aboutReply.versionNumber, "4.6.4"))
                {
                    status = ConnectionStatus.BadVersion;
                    throw new TDException(TDStrings.ConnectionTestCaption, TDStrings.OldVerionError + "4.6.4");
                }
            }

            connectionInfo.ImportVersionsPath = aboutReply.ImportVersionsPath;
        }

        /// <summary>
        /// Runs the whole connection check in order: the local connectivity check (only without an
        /// agent), the API version, the local paths, credentials (getSpaceIds), the license, and
        /// the space lookup with an optional create or join. Each step throws a TDException and
        /// sets status when it fails. status ends as ConnectionOK only when every step passes.
        /// </summary>
        private void internalTestConnection(ref ConnectionStatus status, bool createSpace = false)
        {
            string credentials = getCredentials();
            if (!connectionInfo.isAgentSet())
            {
                if (!TDOutlookLib.haveConnection())
                {
                    status = ConnectionStatus.NoConnection;
                    throw new TDException(TDStrings.ConnectionTestCaption, TDBrand.brandedString(TDStrings.BrandedServerConnectionError));
                }
            }

            checkClientApiVersion( ref status );

            // Without an agent, the import directory must be known, either from the "about" reply
            // or from the import-versions-path setting. The logs path is taken from the data-path
            // setting with "logs" appended and no separator added. Failing that, it is the sibling
            // folder "logs" of the import directory.
            if (!connectionInfo.isAgentSet())
            {
                if (connectionInfo.ImportVersionsPath == null)
                     connectionInfo.ImportVersionsPath = getSetting(credentials, "import-versions-path", null);
                if (connectionInfo.ImportVersionsPath == null)
                {
                    status = ConnectionStatus.InternalError;
                    throw new TDException(TDStrings.ConnectionTestCaption, TDStrings.MissingSetting + ": import-versions-path");
                }
                connectionInfo.DefaultLogsPath = getSetting(credentials, "data-path", null);
                if (connectionInfo.DefaultLogsPath != null)
                {
                    connectionInfo.DefaultLogsPath += "logs";
                } else 
                {
                    // For example, "C:/X/import-versions/" loses its trailing slash, keeps "C:/X/"
                    // up to its last slash, and becomes "C:/X/logs". A path with no slash gives
                    // just "logs". The result is dropped to null if that directory does not exist.
                    string importVersionsPath = connectionInfo.ImportVersionsPath;
                    
                    if (importVersionsPath.EndsWith("/"))
                        importVersionsPath = importVersionsPath.TrimEnd(new char[] { '/' });
                    connectionInfo.DefaultLogsPath = importVersionsPath.Substring(0, importVersionsPath.LastIndexOf('/') + 1) + "logs";
                }
                if ((connectionInfo.DefaultLogsPath != null) && !new DirectoryInfo(connectionInfo.DefaultLogsPath).Exists)
                    connectionInfo.DefaultLogsPath = null;
            }
            else
            {
                connectionInfo.DefaultLogsPath = Path.GetTempPath();
            }

            TDResponse response;
            Stream rstr;
            bool validspace = true;

            // User credentials test
            response = doConnectionTest("getSpaceIds", ref status, credentials);
            response.close();

            // Licence
            response = doConnectionTest("getLicense", ref status, credentials);
            string license = new StreamReader(response.getResponseStream(), Encoding.ASCII).ReadToEnd();
            response.close();
            // A plain substring test on the raw license text. Any body containing either name
            // passes.
            if (!license.Contains("Professional") && !license.Contains("SecureOffice"))
            {
                status = ConnectionStatus.InvalidLicense;
                throw new TDException(TDStrings.ConnectionTestCaption, TDStrings.LicenseErrorMessage);
            }

            // Space request
            // try to get the current spaces information by syncing the space list before calling getSpaces
            response = doConnectionTest("getSpaces?sync", ref status, credentials);
            rstr = response.getResponseStream();
            if (rstr == null)
            {
                status = ConnectionStatus.InternalError;
                response.close();
                throw new TDException(TDStrings.ConnectionTestCaption, TDStrings.UnexpectedReply + " (getSpaces)");
            }
            SpaceInfoReply[] spaceList;
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(SpaceInfoReply[]));
                spaceList = (SpaceInfoReply[])serializer.ReadObject(rstr);
            }
            catch (Exception ex)
            {
                status = ConnectionStatus.InternalError;
                TDLogging.logSerializerException(rstr);
                response.close();
                rstr.Close();
                throw new TDException(TDStrings.InternalError, ex.Message);
            }

            rstr.Close();
            response.close();
            validspace = false;
            bool spaceStopped = false;
            bool spaceExists = false;
            Int64 spaceId = 0;
            Int64 currentSnapshotId = 0;
            string spaceRoot = "";
            string errMsg = TDBrand.brandedString(TDStrings.BrandedSpaceNameNotFound);
            // An active entry with the configured name ends the search, whether it is usable or
            // not. An inactive matching entry records its problem and the search continues, so a
            // later active entry with the same name can still succeed. errMsg ends as the last
            // problem recorded. The trash-delete right is set for any match with write-level
            // permission and snapshot support, even an inactive one.
            foreach (SpaceInfoReply si in spaceList)
            {
                if (si.name == connectionInfo.spaceName)
                {
                    bool spaceActive = (si.status == "active");
                    spaceExists = true;
                    if ((si.permissionLevel == "none") || (si.permissionLevel == "read"))
                    {
                        errMsg = TDBrand.brandedString(TDStrings.BrandedSpacePermissionLevel);
                        if (spaceActive)
                            break;
                    }
                    else if (!si.supportsSnapshots)
                    {
                        errMsg = TDStrings.SpaceHostServerInvalid;
                        if (spaceActive)
                            break;
                    }
                    else
                    {
                        connectionInfo.haveDeleteFileFromTrashRights = ((si.permissionLevel == "administrator") || (si.permissionLevel == "masterUser"));
                        if (spaceActive)
                        {
                            spaceStopped = false;
                            validspace = true;
                            spaceId = si.id;
                            break;
                        }
                        else
                        {
                            errMsg = TDBrand.brandedString(TDStrings.BrandedSpaceNotActive);
                            spaceId = si.id;
                            spaceRoot = si.spaceRoot;
                            currentSnapshotId = si.currentSnapshotId;
                            spaceStopped = true;
                        }
                    }
                }
            }

            // The dialog appears only when createSpace is requested and the space is either
            // missing or inactive but otherwise usable. A space rejected for its permission level
            // or for lacking snapshot support is never created or joined here. Yes joins the
            // stopped space or creates a new one under the spaces-path setting.
            if ((spaceStopped || !spaceExists) & createSpace)
            {
                string caption = "\"" + connectionInfo.spaceName + "\" ";
                string title;
                if (spaceStopped)
                {
                    caption += TDBrand.brandedString(TDStrings.BrandedActivateSpaceQ);
                    title = TDBrand.brandedString(TDStrings.BrandedSpaceNotActive);
                }
                else
                {
                    caption += TDBrand.brandedString(TDStrings.BrandedCreateSpaceQ);
                    title = TDBrand.brandedString(TDStrings.BrandedSpaceNameNotFound);
                }
                 
                DialogResult result = MessageBox.Show(caption, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    string spacesPath = getSetting(credentials, "spaces-path", null);
                    
                    createSpaceReply createSpaceReply;
                    if (spaceStopped)
                    {
                        string parameters = "{\"id\":\"" + spaceId.ToString() + "\", \"disableFileSystem\":"
                        + "\"False\", \"sync\":\"True\", \"spacePath\":\"" + jsonEscape(spaceRoot) + "\", \"snapshotId\":\"" + currentSnapshotId.ToString() + "\"}";
                        // The overload with explicit credentials is used here. Its failures do not
                        // start another internalTestConnection, so this call cannot re-enter the
                        // method that is running it.
                        response = call("joinSpace", parameters, "POST", credentials);
                    }
                    else
                    {
                        string parameters = "{\"spaceName\": \"" + jsonEscape(connectionInfo.spaceName) + "\", \"spacePath\":\"" + jsonEscape(spacesPath + "/" + connectionInfo.spaceName) + "\"}";
                        response = call("createSpace", parameters, "POST", credentials);
                    }
                    rstr = response.getResponseStream();
                    if (rstr == null)
                    {
                        response.close();
                        throw new TDException(TDStrings.ConnectionTestCaption, TDStrings.UnexpectedReply + " (4)");
                    }

                    try
                    {
                        DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(createSpaceReply));
                        createSpaceReply = (createSpaceReply)serializer.ReadObject(rstr);
                    }
                    catch (Exception ex)
                    {
                        status = ConnectionStatus.InternalError;
                        TDLogging.logSerializerException(rstr);
                        response.close();
                        rstr.Close();
                        throw new TDException(TDStrings.InternalError, ex.Message);
                    }
                    spaceId = createSpaceReply.spaceId;
                    // The name the server returns replaces the configured space name.
                    connectionInfo.spaceName = createSpaceReply.space.name;
                    rstr.Close();
                    response.close();
                    validspace = true;
                }
            }
            // Written before the validity check, so a failed run leaves spaceId at 0 or at the id
            // of the inactive space that was found.
            connectionInfo.spaceId = spaceId;
            if (!validspace)
            {
                status = ConnectionStatus.SpaceNotFound;
                throw new TDException(TDStrings.ConnectionTestCaption, errMsg);
            }
            status = ConnectionStatus.ConnectionOK;
        }

        /// <summary>
        /// Returns false on any failure and shows the error unless quiet is set. status tells the
        /// caller at which step the check stopped.
        /// </summary>
        public bool testConnection(ref ConnectionStatus status, bool quiet = false, bool createSpace = false)
        {
            try
            {
                internalTestConnection(ref status, createSpace);
            }
            catch (Exception ex)
            {
                if (!quiet)
                    TDUtils.handleGernericException(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A silent check that returns true only when the whole test ends with ConnectionOK.
        /// createSpace stays false, so no dialog can appear.
        /// </summary>
        public bool pingConnection()
        {
            bool connected = false;
            try
            {
                ConnectionStatus status = ConnectionStatus.NoConnection;
                internalTestConnection(ref status);
                connected = (status == ConnectionStatus.ConnectionOK);
            }
            catch { }

            return connected;
        }

        /// <summary>
        /// Uploads straight to the agent's "/files/&lt;spaceId&gt;/" URL. Uri.EscapeDataString also
        /// escapes the slashes, so "Mail/a.pdf" is sent as "Mail%2Fa.pdf". A cancel that carries an
        /// error re-tests the connection, which throws its own exception if the connection is gone,
        /// and otherwise throws UploadFailed. A plain cancel returns null.
        /// </summary>
        private UploadProgressForm uploadFileToAgent( ref Attachment att, string spacePath, string fileName )
        {
            //upload via agent URL
            Uri uri = new Uri(connectionInfo.server + "/files/" + connectionInfo.spaceId.ToString() + "/" + Uri.EscapeDataString(spacePath));
            UploadProgressForm uploadProgressForm = new UploadProgressForm(new ExtendedWebClient(att.path, uri, credentials), fileName);
            uploadProgressForm.ShowDialog();
            if (uploadProgressForm.uploadCanceled)
            {
                if (uploadProgressForm.uploadError != null)
                {
                    ConnectionStatus status = ConnectionStatus.InternalError;
                    internalTestConnection(ref status);
                    throw new TDException(TDStrings.UploadFailed, uploadProgressForm.uploadError);
                }
                else
                    return null;
            }
            return uploadProgressForm;
        }

        /// <summary>
        /// Copies the file into the local import-versions directory, overwriting any earlier copy
        /// and creating the directory if needed. It then asks importLocalFile, with a 300000
        /// timeout, to take the copy into the space. Cancel handling matches uploadFileToAgent.
        /// </summary>
        private UploadProgressForm uploadFileToClient( ref Attachment att, string spacePath, string fileName )
        {
            // upload via local import-versions directory
            if (!Directory.Exists(connectionInfo.ImportVersionsPath))
                Directory.CreateDirectory(connectionInfo.ImportVersionsPath);
            System.IO.File.Copy(att.path, connectionInfo.ImportVersionsPath + "/" + fileName, true);
            TDRequest request = new TDRequest("/api/importLocalFile?spaceId=" + connectionInfo.spaceId.ToString() +
                "&filePath=" + Uri.EscapeDataString(spacePath) + "&importFile=" + Uri.EscapeDataString(fileName), connectionInfo.server);
            request.timeout(300000);
            request.method("GET");

            UploadProgressForm uploadProgressForm = new UploadProgressForm(request, fileName);
            uploadProgressForm.ShowDialog();
            if (uploadProgressForm.uploadCanceled)
            {
                if (uploadProgressForm.uploadError != null)
                {
                    ConnectionStatus status = ConnectionStatus.InternalError;
                    internalTestConnection(ref status);
                    throw new TDException(TDStrings.UploadFailed, uploadProgressForm.uploadError);
                }
                else {
                    return null;
                }
            }
            return uploadProgressForm;
        }

        private static string addressToFolderName(string addr)
        {
            string name;

            if (addr.Length < 32)
                name = addr;
            else
            {
                string[] parts = addr.Split(new Char[] { '@' });
                if (parts.Length != 2)
                {
                    TDLogging.log("Strange email address: " + addr);
                    name = addr.Substring(addr.Length - 32);
                }
                else
                {
                    string domain = parts[1].Split(new Char[] { '.' })[0];
                    if (domain.Length > 20)
                        domain = domain.Substring(0, 20);
                    int usernameLength = 31 - domain.Length;
                    if (usernameLength < parts[0].Length)
                        name = parts[0].Substring(parts[0].Length - usernameLength);
                    else
                        name = parts[0];
                    name = name + "@" + domain;
                }
            }

            // Remove Illegal Characters.
            char[] illegalChars = Path.GetInvalidFileNameChars();
            int i = 0;
            // Removes every character that Path.GetInvalidFileNameChars reports, one at a time,
            // until none is left.
            while ((i = name.IndexOfAny(illegalChars)) >= 0)
                name = name.Remove(i, 1);

            // Trim whitespace and trailing dots
            char[] wsdot = new char[] { '.', ' ' };
            // Dots and spaces are stripped at both ends, and one Replace pass turns each ".." into
            // ".".
            name = name.Trim(wsdot);
            name = name.Replace("..", ".");
            if (!name.Equals(addr))
            {
                TDLogging.log("Shortened email address for use as folder name: " + addr + " to: " + name);
            }
            return name;
        }

        public bool uploadFile( ref Attachment att, string addr = null,  string fileName = null)
        {
            if (fileName == null)
                fileName = Path.GetFileName(att.path);

            UploadProgressForm uploadProgressForm;
            string spacePath = subPath + fileName;
            if (addr != null)
                spacePath = subPath + addressToFolderName(addr) + "/" + fileName;
            else
                spacePath = subPath  + fileName;

            FileInfo fi = new FileInfo(att.path);
            if (fi.Length == 0)
            {
                TDUtils.showMessage(TDStrings.ZeroLengthFile, fileName, MessageBoxIcon.Error);
                return false;
            }

            // An agent connection uploads over HTTP. Otherwise the file goes through the local
            // import directory.
            if (connectionInfo.isAgentSet())
                uploadProgressForm = uploadFileToAgent(ref att, spacePath, fileName);
            else
                uploadProgressForm = uploadFileToClient(ref att, spacePath, fileName);

            if (uploadProgressForm == null)
                return false;

            int statusCode = uploadProgressForm.statusCode;
            Stream rstr = uploadProgressForm.getResponseStream();

            // The connection is re-tested first, so a lost connection surfaces as that error.
            // Otherwise a status of 0 reports the form's upload error or a connection failure, and
            // any other non-2xx code reports the code, its description and the reply body.
            if (statusCode < 200 || statusCode > 299)
            {
                // Check wether the agent is still running. If not an exception signaling connection
                // failure is thrown. If there is an agent running the below exception is raised.
                ConnectionStatus status = ConnectionStatus.InternalError;
                internalTestConnection(ref status);
                string reply = "";
                if (rstr != null)
                {
                    reply = new StreamReader(rstr, Encoding.UTF8).ReadToEnd();
                    rstr.Close();
                }

                if (statusCode == 0)
                {
                    if (uploadProgressForm.uploadError != null) 
                        throw new TDException(TDStrings.UploadFailed, uploadProgressForm.uploadError + "\n" + reply );
                    else
                        throw new TDException(TDStrings.ConnectionFailed, TDBrand.brandedString(TDStrings.BrandedServerConnectionError) + ":\n" + connectionInfo.server);
                }
                else
                    throw new TDException(TDStrings.NetworkError, TDStrings.UploadFailed + "  (" + statusCode.ToString() + "):" + uploadProgressForm.statusDescription + "\n" + reply);
            }

            FileUploadReply uploadReply = (FileUploadReply)new DataContractJsonSerializer(typeof(FileUploadReply)).ReadObject(rstr);
            rstr.Close();

            att.fileId = uploadReply.file.id;
            att.versionId = uploadReply.newVersionId;
            // Both ids must be non-zero, because later deleteFile, publishAttachment and
            // addComment calls identify the file by them.
            if ((att.fileId == 0) || (att.versionId == 0))
                throw new TDException(TDStrings.InternalError, TDStrings.UploadAttachment + ": " + fileName + " " + TDStrings.Error + ": fileId = " + att.fileId.ToString() + " versionId = " + att.versionId.ToString());

            // When the uploaded file is already published, its URL, expiry and password flag are
            // copied. Otherwise the publish fields are cleared, unpublishing is allowed, and
            // deleting is allowed only while the file has no comments.
            if (uploadReply.file.publicUrl != null)
            {
                att.publishedUrl = uploadReply.file.publicUrl;
                att.publishExpiryTime = uploadReply.file.publishExpiryTime;
                att.passwordProtected = uploadReply.file.publishPasswordSet;
            }
            else
            {
                att.passwordProtected = false;
                att.publishExpiryTime = null;
                att.publishedUrl = null;
                att.canUnpublish = true;
                att.canDelete = !uploadReply.file.hasComments;
            }
            return true;
        }

        /// <summary>
        /// Sends one API request with the given method and authorization. The body is encoded as
        /// UTF-8, its length is always declared, and it is written only for POST. It returns the
        /// open response for a 2xx status, and the caller must close it. Network failures become
        /// NetworkError texts with the scrubbed parameters appended, non-2xx replies include the
        /// code and body, and any other exception is wrapped as ConnectionFailed.
        /// </summary>
        private TDResponse call(string cmd, string parameters, string method, string authorization, int timeout=0)
        {
            checkAbort();
            try
            {
                string requestPath = "/api/" + cmd;

                byte[] data = Encoding.UTF8.GetBytes(parameters);

                lock (activeRequestLock)
                {
                    activeRequest = new TDRequest(requestPath, connectionInfo.server);
                }
                activeRequest.method(method);
                activeRequest.contentLength(data.Length);
                activeRequest.authorization(authorization);
                activeRequest.timeout(timeout);
                Stream downloadStream = null;

                TDLogging.log(cmd + " :: " + parameters);
                if (method == "POST")
                    downloadStream = activeRequest.getRequestStream();
                TDResponse response;
                try
                {
                    if (downloadStream != null)
                        downloadStream.Write(data, 0, data.Length);
                    response = activeRequest.getResponse();
                    lock (activeRequestLock)
                    {
                        activeRequest = null;
                    }
                }
                catch
                {
                    lock (activeRequestLock)
                    {
                        activeRequest = null;
                    }
                    if (downloadStream != null)
                        downloadStream.Close();
                    // The abort check runs after clearing the field and closing the stream, so an
                    // aborted request reports "Aborted" instead of the network error.
                    checkAbort();
                    string errText = TDBrand.brandedString(TDStrings.BrandedServerConnectionError) + ":\n" + connectionInfo.server;
                    errText += "\n" + cmd + "\n" + TDUtils.scrubData(parameters);
                    throw new TDException(TDStrings.NetworkError, errText);
                }

                if (downloadStream != null)
                    downloadStream.Close();
                checkAbort();
                int statusCode = response.statusCode();
                if (statusCode < 200 || statusCode > 299)
                {
                    string errText = "";
                    downloadStream = response.getResponseStream();
                    if (downloadStream != null)
                    {
                        errText = new StreamReader(downloadStream, Encoding.ASCII).ReadToEnd();
                        downloadStream.Close();
                    }
                    response.close();
                    throw new TDException(TDStrings.NetworkError, cmd + "  (" + statusCode.ToString() + "):" + response.statusDescription() + "\n" + errText);
                }

                return response;
            }
            catch (Exception ex)
            {
                if (ex is TDException)
                    throw ex;
                throw new TDException(TDStrings.ConnectionFailed, ex.Message);
            }
        }

        /// <summary>
        /// Sends with the stored credentials. On failure, unless the client was aborted, it runs
        /// the full connection test. When that test fails, its exception replaces the original one;
        /// when it passes, the original exception is rethrown.
        /// </summary>
        private TDResponse call(string cmd, string parameters, string method = "POST", int timeout = 0)
        {
            try
            {
                return call(cmd, parameters, method, credentials, timeout);
            }
            catch (Exception ex)
            {
                if (!connectionAborted)
                {
                    ConnectionStatus status = ConnectionStatus.InternalError;
                    internalTestConnection(ref status);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Moves the version to the trash, then removes it from the trash only when
        /// TDConnectionInfo.HaveDeleteFileFromTrashRights allows it. Failures are only logged, so
        /// the caller cannot tell whether either step worked.
        /// </summary>
        public void deleteFile( ref Attachment att )
        {
            try
            {
                string parameters = "{\"fileId\": " + att.fileId.ToString() + ", \"versionId\": " + att.versionId.ToString() + ", \"inTrash\": true}";
                call("setTrashed", parameters).close();
                if (TDConnectionInfo.HaveDeleteFileFromTrashRights)
                {
                    parameters = "{\"fileId\": " + att.fileId.ToString() + ", \"versionId\": " + att.versionId.ToString() + " }";
                    call("deleteFileFromTrash", parameters).close();
                }
            }
            catch (Exception ex)
            {
                TDLogging.log("deleteFile Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Lists the target folder ("/" plus subPath, plus the address folder when given) and
        /// returns the first "name(n).ext" that no entry's name matches exactly, starting at n = 1.
        /// The counter is always added: "report.pdf" gives "report(1).pdf", or "report(2).pdf" when
        /// that is taken. Errors from the listing propagate to the caller.
        /// </summary>
        public string getUniqueName(string originalFileName, string addr)
        {
            string outName = Path.GetFileNameWithoutExtension(originalFileName);
            string ext = Path.GetExtension(originalFileName);
            string path = "/" + subPath;
            if (addr != null)
                path += addressToFolderName(addr) + "/";

            string cmd = "getFullFolderContent?trashed=False&spaceId=" + connectionInfo.spaceId.ToString() + "&filePath=" + Uri.EscapeDataString(path);
            TDResponse response = call(cmd, "", "GET");
            Stream rstr = response.getResponseStream();
            File[] files;
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(File[]));
                files = (File[])serializer.ReadObject(rstr);
            }
            finally
            {
                rstr.Close();
                response.close();
            }

            int i = 0;
            string newName = null;
            bool exists = true;
            do
            {
                exists = false;
                i++;
                newName = outName + "(" + i.ToString() + ")" + ext;
                foreach (File file in files)
                {
                    exists = (file.name == newName);
                    if (exists) break;
                }
            } while (exists);

            return newName;
        }

        /// <summary>
        /// Publishes the stored version under att.publishedName with an expiry att.expires seconds
        /// from now. The parameters are sent as a form-style string, not JSON, and the password is
        /// added only when it is not "". The expiry goes to the server as local time in the
        /// sortable "yyyy-MM-ddTHH:mm:ss" form, while att keeps it converted to UTC. A reply
        /// without publicUrl throws.
        /// </summary>
        public void publishAttachment(ref Attachment att, Boolean supportsNewPublishFeatures = true)
        {
            DateTime expiry = DateTime.Now;
            expiry = expiry.AddSeconds(att.expires);
            string parameters = "fileId=" + att.fileId.ToString() + "&versionId=" + att.versionId.ToString() + "&expiryDate=" + expiry.ToString("s", CultureInfo.InvariantCulture);
            parameters += "&publishAs=" + WebUtility.UrlEncode(att.publishedName);
            if (att.passwd != "")
                parameters += "&password=" + WebUtility.UrlEncode(att.passwd);
            if (supportsNewPublishFeatures) 
               parameters += "&createShortUrl=True&encrypted=True";

            TDResponse response = call("publishFile", parameters, "POST");
            Stream rstr = response.getResponseStream();
            FilePublishReply publishReply;
            try
            {
                 DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(FilePublishReply));
                 publishReply = (FilePublishReply)serializer.ReadObject(rstr);
            }
            finally
            {
                rstr.Close();
                response.close();
            }

            if (publishReply.publicUrl == null)
            {
                string errStr = String.Format(TDStrings.PublishFileError, att.publishedName);
                throw new TDException(TDStrings.PublishFileErrorCaption, errStr);
            }
            
            att.publishExpiryTime = expiry.ToUniversalTime().ToString("s");
            att.publishedUrl = publishReply.publicUrl;
            att.passwordProtected = (att.passwd != "");
        }

        /// <summary>
        /// Unpublishes the stored version. Failures are only logged, so att is left unchanged in
        /// every case.
        /// </summary>
        public void unpublishAttachment(ref Attachment att)
        {
            try
            {
                string parameters = "fileId=" + att.fileId.ToString() + "&versionId=" + att.versionId.ToString();
                call("unpublishFile", parameters).close();
            }
            catch (Exception ex)
            {
                TDLogging.log("unpublishAttachment Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds a comment to the stored version without notifying members. The text is escaped for
        /// JSON, and failures are only logged.
        /// </summary>
        public void addComment(Attachment att, string comment)
        {
            try
            {
                string parameters = "{\"fileId\": " + att.fileId.ToString() + ", \"versionId\": " + att.versionId.ToString()
                             + ", \"comment\": \"" + jsonEscape(comment) + "\", \"notifyMembers\": false}";
                call("addComment", parameters).close();
            }
            catch (Exception ex)
            {
                TDLogging.log("addComment Exception: " + ex.Message);
            }
        }
    }
}
