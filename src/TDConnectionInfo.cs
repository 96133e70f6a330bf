/*
 * Keeps one connection record (AgentInfo) for the whole add-in in a static field guarded by
 * connectionInfoLock. The record is stored as JSON in a protected value under the current user's
 * registry key. loadInfo reads and tests it at start-up. The configure and export methods let a
 * dialog edit a copy and replace the record only when the dialog reports success, while import
 * reads a password-protected file. saveConfigFile and loadConfigFile encrypt the user, password
 * and space name with a chosen password and prove that password with an encrypted timestamp.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Microsoft.Win32;
using System.Windows.Forms;

namespace PriroVel
{
	public class TDConnectionInfo
	{
        private const string TD_AGENT_INFO_KEY_NAME = "AgentInfo";
	   
	    /// <summary>
	    /// Only [DataMember] fields go into the JSON; the rights flag and the two path fields exist
	    /// only in memory. The serializer does not run constructors, so on a record read from JSON
	    /// the flag starts false and the paths null.
	    /// </summary>
	    [DataContract]
	    public class AgentInfo
	    {
	        [DataMember] public string timeStamp;
	        [DataMember] public string checksum;
	        [DataMember] public string server;
	        [DataMember] public long spaceId;
	        [DataMember] public string spaceName;
	        [DataMember] public string user;
	        [DataMember] public string passwd;
            [DataMember] public string path;
	        public bool haveDeleteFileFromTrashRights;
	        public string ImportVersionsPath;
	        public string DefaultLogsPath;
	        public AgentInfo()
	        {
	            server = null;
	            spaceId = 0;
	            spaceName = null;
	            user = null;
	            passwd = null;
	            timeStamp = null;
	            checksum = null;
	            path = null;
	            haveDeleteFileFromTrashRights = true;
            }

	        /// <summary>
	        /// Copies the serialized fields and the rights flag but not ImportVersionsPath or
	        /// DefaultLogsPath, so a copy has both paths null.
	        /// </summary>
	        public AgentInfo(AgentInfo i)
	        {
	            server = i.server;
	            spaceId = i.spaceId;
	            spaceName = i.spaceName;
	            user = i.user;
	            passwd = i.passwd;
	            timeStamp = i.timeStamp;
	            checksum = i.checksum;
                path = i.path;
                haveDeleteFileFromTrashRights = i.haveDeleteFileFromTrashRights;
	        }


	        public bool isAgentSet()
	        {
	            return server != null && server.Length > 0;
	        }

	        public bool isValid()
	        {
	            // A space name is always required, and a user only when a server is set. For
	            // example, a server with a null user gives false, while a null server and null
	            // user with a space name give true.
	            return spaceName != null && (server == null || user != null );
	        }

	        public bool isEncrypted()
	        {
	            // A present checksum is taken as the mark that user, password and space name are
	            // encrypted.
	            return checksum != null;
	        }

	        public void clear()
	        {
	            // Resets every serialized field; the rights flag and the two path fields keep
	            // their values.
	            spaceId = 0;
	            spaceName = null;
	            user = null;
	            passwd = null;
	            timeStamp = null;
	            checksum = null;
	            path = null;
	            server = null;
	        }

	    }

        static AgentInfo tdAgentInfo = null;
		static readonly object connectionInfoLock = new object();
	    /// <summary>
	    /// Set true only after a successful connection test or a dialog that reports a working
	    /// connection. haveTDInfo reads it without the lock.
	    /// </summary>
	    static bool haveValidTDInfo = false;

	    public static bool loadInfo()
	    {
            lock (connectionInfoLock)
            {
                // Cleared first, so every early exit (no key, empty value, invalid record, failed
                // test, exception) returns false.
                haveValidTDInfo = false;
                RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\braritor\\OutlookAddIn");
                if (key != null)
                {
                    String readString = TDUtils.readProtectedKey(key, TD_AGENT_INFO_KEY_NAME);
                    key.Close();
                    if (readString.Length > 0)
                    {
                        try
                        {
                            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof (AgentInfo));
                            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(readString));
                            tdAgentInfo = (AgentInfo) serializer.ReadObject(stream);
                            // An invalid record is reported but stays in tdAgentInfo, and the flag
                            // stays false.
                            if (!tdAgentInfo.isValid())
                            {
                                TDUtils.showMessage(TDStrings.BadAgentInfoText, TDStrings.BadAgentInfoCaption, MessageBoxIcon.Hand);
                            }
                            else
                            {
                                // testConnection gets the record by ref and may change spaceId;
                                // when it does, the record is written back to the registry.
                                long oldSpaceId = tdAgentInfo.spaceId;
                                bool oldNOErrorsAndMsgs = TDUtils.noShow;
                                // The previous noShow value is kept and restored once the test
                                // returns.
                                TDUtils.noShow = true;
                                TDClient.ConnectionStatus cs = TDClient.ConnectionStatus.InternalError;
                                TDClient newClient = new TDClient(ref tdAgentInfo);
                                if (newClient.testConnection(ref cs, false, false))
                                {
                                    if (oldSpaceId != tdAgentInfo.spaceId)
                                    {
                                        saveConnectionInfo();
                                    }
                                    haveValidTDInfo = true;
                                }
                                TDUtils.noShow = oldNOErrorsAndMsgs;
                            }
                        }
                        catch (Exception ex)
                        {
                            TDUtils.showMessage(ex.Message, TDStrings.BadAgentInfoCaption, MessageBoxIcon.Hand);
                            TDLogging.logStackTrace(ex);
                        }
                    }
                }
            }
	        return haveValidTDInfo;
	    }
	    
        public static bool haveTDInfo()
        {
            return haveValidTDInfo;
	    }

	    public static bool configureLocalConnection()
		{
		    bool ret = false;
            ClientConnectionForm connDialog;
            lock (connectionInfoLock)
            {
                if (tdAgentInfo == null)
                {
                    tdAgentInfo = new AgentInfo();
                }
                connDialog = new ClientConnectionForm(new AgentInfo(tdAgentInfo));
            }
            // The modal dialog runs outside the lock, so other callers are not blocked while it is
            // open. It edits a copy, so cancelling leaves the shared record untouched.
            connDialog.ShowDialog();
			lock (connectionInfoLock)
			{
				// The dialog's log path is applied even when the connection was not accepted.
				if (connDialog.spaceConfig.DefaultLogsPath != null)
				{
				    TDLogging.setLogging(Path.Combine(connDialog.spaceConfig.DefaultLogsPath, "Outlook.log"),
						TDLogging.isLoggingOn());
                }
				if (connDialog.connectionOK())
				{
					tdAgentInfo = connDialog.spaceConfig;
			        haveValidTDInfo = true;
			        saveConnectionInfo();
				}
				// The return value reports registration, apart from whether the record was
				// replaced.
				ret = connDialog.registeredOK();
			}
            return ret;
		}

        public static bool configureAgentConnection()
        {
            bool ret = false;
            AgentConnectionForm connDialog;
            lock (connectionInfoLock)
            {
                if (tdAgentInfo == null)
                {
                    tdAgentInfo = new AgentInfo();
                }
                connDialog = new AgentConnectionForm(new AgentInfo(tdAgentInfo));
            }
            connDialog.ShowDialog();
            lock (connectionInfoLock)
            {
                if (connDialog.connectionOK())
                {
                    tdAgentInfo = connDialog.spaceConfig;
                    haveValidTDInfo = true;
			        saveConnectionInfo();
                }
                ret = connDialog.registeredOK();
            }
            return ret;
        }

		public static void importConnection()
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			// Lists the branded connection files (*.tdsc) first, with an all-files choice.
			openFileDialog.Filter = TDBrand.brandedString(TDStrings.BrandedOutlookConectionFile) + " (*.tdsc)|*.tdsc|" +
				"All files (*.*)|*.*";
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				lock (connectionInfoLock)
				{
                    // loadConfigFile returns null on cancel or failure, which keeps the current record.
                    AgentInfo loaded = loadConfigFile(openFileDialog.FileName);
                    if (loaded != null)
                    {
                        tdAgentInfo = loaded;
			            saveConnectionInfo();
                    }
				}
			}
		}

		public static void exportConnection()
		{
            AgentConnectionSetupForm connDialog;
            lock (connectionInfoLock)
            {
                if (tdAgentInfo == null)
                {
                    tdAgentInfo = new AgentInfo();
                }
                connDialog = new AgentConnectionSetupForm(new AgentInfo(tdAgentInfo));
            }
            connDialog.ShowDialog();
			lock (connectionInfoLock)
			{
				if (connDialog.connectionOK())
				{
					// The edited record replaces the shared one in memory only; unlike the
					// configure methods, this method does not write it to the registry.
					tdAgentInfo = connDialog.spaceConfig;
				}
			}
		}

        public static void saveConfigFile(AgentInfo _info, string file, String password)
        {
            // Works on a copy, so the shared record keeps its unencrypted values.
            AgentInfo info = new AgentInfo(_info);
			info.user = TDEncrypt.encryptString(info.user, password);
			info.passwd = TDEncrypt.encryptString(info.passwd, password);
			info.spaceName = TDEncrypt.encryptString(info.spaceName, password);
			// The "u" format gives a universal sortable time string. Encrypted with the same
			// password, it becomes the checksum that loadConfigFile uses to test a password.
			info.timeStamp = DateTime.Now.ToString("u");
			info.checksum = TDEncrypt.encryptString(info.timeStamp, password);
			FileStream stream = null;
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(AgentInfo));
                stream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write);
				// OpenOrCreate does not truncate, so the length is cut to zero first; otherwise a
				// shorter JSON would leave old bytes at the end.
				stream.SetLength(0);
                serializer.WriteObject(stream, info);
            }
            catch (Exception e)
            {
                TDUtils.showMessage(e.Message, TDStrings.ExportFailedCaption, MessageBoxIcon.Hand);
                if (stream != null)
                {
                    stream.Close();
                }
            }
            if (stream != null)
            {
                stream.Close();
            }
        }

        public static AgentInfo loadConfigFile(string file)
        {
			AgentInfo info = null;
	        // Monitor locks are re-entrant, so importConnection can call this while already
	        // holding the same lock.
	        lock (connectionInfoLock)
	        {
		        FileStream stream = null;
                try
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(AgentInfo));
                    stream = new FileStream(file, FileMode.Open, FileAccess.Read);
                    info = (AgentInfo)serializer.ReadObject(stream);
                    stream.Close();
                    stream = null;
                    if (info != null)
                    {
                        PasswordForm dlg = new PasswordForm(TDStrings.GetImportPassword, TDStrings.DataEncryptionPassword, TDStrings.ImportPasswordTextBoxToolTip);
	                    bool passwordFit = false;
	                    // Asks again until the entered password decrypts the checksum back to the
	                    // stored timestamp; cancelling returns null.
	                    while (!passwordFit)
	                    {
		                    dlg.ShowDialog();
		                    if (dlg.canceled)
		                    {
			                    return null;
		                    }
                            String decpw = TDEncrypt.decryptString(info.checksum, dlg.password);
		                    passwordFit = decpw != null && decpw.Equals(info.timeStamp);
		                    if (!passwordFit)
		                    {
			                    TDUtils.showMessage(TDStrings.BadAgentInfoText,TDStrings.BadPassword, MessageBoxIcon.Hand);
		                    }
	                    }
                        // Only the three encrypted fields are decrypted. The checksum is kept, so
                        // isEncrypted stays true, and the timestamp becomes the import time.
                        info.user = TDEncrypt.decryptString(info.user, dlg.password);
	                    info.passwd = TDEncrypt.decryptString(info.passwd, dlg.password);
	                    info.spaceName = TDEncrypt.decryptString(info.spaceName, dlg.password);
	                    info.timeStamp = DateTime.Now.ToString("u");
                    }
                }
                catch (Exception e)
                {
                    TDUtils.showMessage(e.Message, TDStrings.BadAgentInfoCaption, MessageBoxIcon.Hand);
                    TDLogging.logStackTrace(e);
                    if (stream != null)
                    {
                        stream.Close();
                    }
                    info = null;
                }
                // Also reached after an exception, where info is already null.
                if (info != null && !info.isValid())
                {
                    TDUtils.showMessage(TDStrings.BadAgentInfoText, TDStrings.BadAgentInfoCaption, MessageBoxIcon.Hand);
                    info = null;
                }
	        }
	        return info;
		}

	    static void saveConnectionInfo()
	    {
		    // Callers such as loadInfo and importConnection already hold the lock; taking it again
		    // also covers direct calls.
		    lock (connectionInfoLock)
		    {
			    try
			    {
				    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof (AgentInfo));
				    MemoryStream stream = new MemoryStream();
				    serializer.WriteObject(stream, tdAgentInfo);
				    // The JSON goes through storeProtectedKey into the same value that loadInfo
				    // reads with readProtectedKey.
				    String writeString = Encoding.UTF8.GetString(stream.ToArray());
				    using (RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\braritor\\OutlookAddIn"))
					    TDUtils.storeProtectedKey(key, TD_AGENT_INFO_KEY_NAME, writeString);
			    }
			    catch (Exception e)
			    {
					    // Failures go to the shared handler and are not rethrown, so callers get
					    // no signal that the save failed.
					    TDUtils.handleGernericException(e);
			    }
		    }
	    }

	    public static bool isAgent
        {
            get
            {
                lock (connectionInfoLock)
                {
                    if (tdAgentInfo == null)
                    {
                        return false;
                    }
                    return tdAgentInfo.isAgentSet();
                }
            }
        }

        public static bool hasFixedLogPath
        {
            get
            {
                lock (connectionInfoLock)
                {
                    // True only when a log path is set and no agent server is configured.
                    if (tdAgentInfo == null || tdAgentInfo.DefaultLogsPath == null)
                    {
                        return false;
                    }
                    return !tdAgentInfo.isAgentSet();
                }
            }
        }

        /// <summary>
        /// Like the other getters here, returns an empty string, false or zero when there is no
        /// record or the field is null, so the strings are never null.
        /// </summary>
        public static string SpaceName
        {
			get
			{
				lock (connectionInfoLock)
				{
                    if (tdAgentInfo == null || tdAgentInfo.spaceName == null)
                    {
                        return "";
                    }
                    return tdAgentInfo.spaceName;
				}
            }
        }

	    public static string UserName
	    {
		    get
		    {
				lock (connectionInfoLock)
				{
                    if (tdAgentInfo == null || tdAgentInfo.user == null)
                    {
                        return "";
                    }
                    return tdAgentInfo.user;
			    }
		    }
	    }

	    public static string UserPassword
	    {
		    get
		    {
				lock (connectionInfoLock)
				{
                    if (tdAgentInfo == null || tdAgentInfo.passwd == null)
                    {
                        return "";
                    }
                    return tdAgentInfo.passwd;
			    }
		    }
	    }

	    public static string server
	    {
		    get
		    {
				lock (connectionInfoLock)
				{
                    if (tdAgentInfo == null || tdAgentInfo.server == null)
                    {
                        return "";
                    }
                    return tdAgentInfo.server;
			    }
		    }
	    }

        public static string path
        {
            get
            {
                lock (connectionInfoLock)
                {
                    if (tdAgentInfo == null || tdAgentInfo.path == null)
                    {
                        return "";
                    }
                    return tdAgentInfo.path;
                }
            }
        }

	    public static bool UserPasswordHidden
        {
            get
            {
				lock (connectionInfoLock)
				{
                    if (tdAgentInfo == null || tdAgentInfo.passwd == null)
                    {
                        // A missing password reads as not hidden, even when a checksum exists.
                        return false;
                    }
                    return tdAgentInfo.isEncrypted();
                }
            }
        }

        public static long SpaceId
        {
            get
            {
				lock (connectionInfoLock)
				{
                    if (tdAgentInfo == null)
                    {
                        return 0;
                    }
                    return tdAgentInfo.spaceId;
                }
            }
        }

        public static bool HaveDeleteFileFromTrashRights
        {
			get
			{
				lock (connectionInfoLock)
				{
                    if (tdAgentInfo == null )
                    {
                        return false;
                    }
                    return tdAgentInfo.haveDeleteFileFromTrashRights;
                }
            }
        }

        public static string Connection
        {
            get
            {
                lock (connectionInfoLock)
                {
                    if (tdAgentInfo == null)
                        return "";
                    // A record without a user or a server is shown as the branded local
                    // connection.
                    if (tdAgentInfo.user == null || tdAgentInfo.server == null)
                        return TDBrand.brandedString(TDStrings.BrandedLocalConnection);
                    String[] tokens = tdAgentInfo.server.Split(new[] { "://" }, StringSplitOptions.None);
                    if (tokens.Length != 2)
                        return "";
                    return tdAgentInfo.user + "@" + tokens[1];
                }
            }
        }

        public static TDClient getConnection()
        {
            lock (connectionInfoLock)
            {
				// The record is passed by ref, so the constructor can change or replace the shared
				// record itself while the lock is held.
				return tdAgentInfo == null ? null : new TDClient(ref tdAgentInfo);
			}
        }

        public static TDRegistration getRegistration()
        {
			lock (connectionInfoLock)
			{
				return tdAgentInfo == null ? null : new TDRegistration(ref tdAgentInfo);
			}
        }

	    public static void resetNextCheck()
	    {
		    TDRegistration.resetNextCheck();
	    }


        public static bool checkRegistration()
		{
			lock (connectionInfoLock)
			{
				bool ret = false;
				// getRegistration takes the same lock again, which the re-entrant lock allows.
				TDRegistration registration = getRegistration();
				if (registration != null)
				{
					ret = registration.checkRegistration();
				}
				return ret;
			}
		}

		public static bool checkConnection()
		{
			// Builds a new client from the current record on each call.
			return getConnection().pingConnection();
		}
	}
}
