/*
 * Tracks the add-in's device registration with a remote service through TDClient and keeps the
 * result in a per-user registry value as JSON stored via TDUtils.storeProtectedKey. One static
 * RegistrationInfo, guarded by regInfoLock, is loaded on first use and shared by every
 * TDRegistration instance; instances differ only in their connection and registered flag.
 * register, deregister and checkRegistration change that record through the server and save it on
 * success. A stored record from a different assembly version is marked for re-registration when
 * loaded, and while registration holds, checkRegistration asks the server again at most every 30
 * minutes.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Microsoft.Win32;

namespace PriroVel
{
    public class TDRegistration
    {
        /**
         * Basic registration Status.  Will get more detailed when we need to deal with more cases
         */
        public enum RegistrationState
        {
            NotRegistered,
            Registered,
            NoLicense,
            BadPassword,
            BadUser,
            BadApp,
            WrongDistributor
        }

        //============================================
        // This will create a new registration object to store registration values
        // for the given connection
        //============================================
        public TDRegistration(ref TDClient conn)
        {
            // This connection is used for every server call made by this instance.
            this.tdConnection = conn;
        }

        //============================================
        // This will create a new registration object using a new connection
        // built from the given agent configuration.
        //============================================
        public TDRegistration(ref TDConnectionInfo.AgentInfo spaceConfig)
        {
            this.tdConnection = new TDClient(ref spaceConfig);
        }

        //============================================
        // The following tries to ensure attempts to register are not repeated too rapidly...
        //============================================
        public static void resetNextCheck()
        {
            // Makes the next checkRegistration contact the server even when already registered,
            // because nextRegTest is then no longer in the future.
            nextRegTest = DateTime.Now;
        }

        /// <summary>
        /// Serializes the shared record to JSON and stores it; any failure goes to
        /// handleGernericException, and the in-memory record stays as it is.
        /// </summary>
        private void saveRegistrationInfo()
        {
            lock (regInfoLock)
            {
                if (regInfo != null)
                {
                    try
                    {
                        DataContractJsonSerializer dataSerializer = new DataContractJsonSerializer(typeof(TDRegistration.RegistrationInfo));
                        MemoryStream s = new MemoryStream();
                        dataSerializer.WriteObject(s, regInfo);

                        RegistryKey rKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\braritor\\OutlookAddIn");
                        string sData = System.Text.Encoding.UTF8.GetString(s.ToArray());

                        TDUtils.storeProtectedKey(rKey, "RegistrationInfo", sData);
                        rKey.Close();
                    }
                    catch (Exception e)
                    {
                        TDUtils.handleGernericException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Loads under the lock so concurrent callers share one record; the record is returned
        /// outside the lock, and its methods run unlocked.
        /// </summary>
        private RegistrationInfo getRegistrationInfo()
        {
            lock (regInfoLock)
            {
                if (regInfo == null)
                {
                    regInfo = loadRegistrationInfo();
                }
            }
            return regInfo;
        }

        /// <summary>
        /// Always returns a record: a missing value yields a new NotRegistered one, and an
        /// unreadable value is deleted, reported and replaced by a new record.
        /// </summary>
        private static RegistrationInfo loadRegistrationInfo()
        {
            RegistrationInfo _regInfo = null;
            RegistryKey rKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\braritor\\OutlookAddIn");
            if (rKey != null)
            {
                string sData = TDUtils.readProtectedKey(rKey, "RegistrationInfo");
                if (sData.Length > 0)
                {
                    try
                    {
                        DataContractJsonSerializer dataSerializer = new DataContractJsonSerializer(typeof(TDRegistration.RegistrationInfo));
                        MemoryStream s = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(sData));
                        _regInfo = (RegistrationInfo)dataSerializer.ReadObject(s);
                        // Runs on every load, so a record saved by another add-in version comes
                        // back with version null and state NotRegistered.
                        _regInfo.checkVersion();
                    }
                    catch (Exception e)
                    {
                        rKey.DeleteValue("RegistrationInfo");
                        TDUtils.showMessage(e.Message, TDStrings.BadRegInfoCaption, MessageBoxIcon.Error);
                    }
                }
                rKey.Close();
            }
            if (_regInfo == null)
            {
                _regInfo = new RegistrationInfo();
            }
            return _regInfo;
        }

        public RegistrationState getState()
        {
            return getRegistrationInfo().getState();
        }

        public bool getIsBlocked()
        {
            return getRegistrationInfo().isBlocked();
        }

        /// <summary>
        /// Maps each RegistrationState onto the TDClient.ConnectionStatus of the same name; a state
        /// without a branch falls through to InternalError.
        /// </summary>
        public TDClient.ConnectionStatus getConStatus()
        {
            var myState = this.getState();
            if (myState == RegistrationState.NotRegistered)
            {
                return TDClient.ConnectionStatus.NotRegistered;
            }
            else if (myState == RegistrationState.Registered)
            {
                return TDClient.ConnectionStatus.Registered;
            }
            else if (myState == RegistrationState.NoLicense)
            {
                return TDClient.ConnectionStatus.NoLicense;
            }
            else if (myState == RegistrationState.BadPassword)
            {
                return TDClient.ConnectionStatus.BadPassword;
            }
            else if (myState == RegistrationState.BadUser)
            {
                return TDClient.ConnectionStatus.BadUser;
            }
            else if (myState == RegistrationState.BadApp)
            {
                return TDClient.ConnectionStatus.BadApp;
            }
            else if (myState == RegistrationState.WrongDistributor)
            {
                return TDClient.ConnectionStatus.WrongDistributor;
            }
            return TDClient.ConnectionStatus.InternalError;
        }

        public string getName()
        {
            return getRegistrationInfo().getName();
        }

        /// <summary>
        /// Verifies with the server without touching registered, nextRegTest or the stored value,
        /// so any state change stays in memory.
        /// </summary>
        public bool verifyRegistration(bool quiet=false)
        {
            return getRegistrationInfo().verifyRegistration(ref tdConnection, quiet);
        }

        public bool isRegistered()
        {
            return getRegistrationInfo().getState() == RegistrationState.Registered;
        }

        /// <summary>
        /// These static checks read the registry again on each call and neither use nor fill the
        /// shared cache.
        /// </summary>
        public static bool wasRegistered()
        {
            return loadRegistrationInfo().wasRegistered();
        }

        public static bool isBlocked()
        {
            return loadRegistrationInfo().isBlocked();
        }

        /// <summary>
        /// Contacts the server when this instance has no confirmed registration or the 30-minute
        /// window has passed, and otherwise returns the cached flag. A record without a shadow key
        /// counts as not registered with no server call.
        /// </summary>
        public bool checkRegistration()
        {
            if (!registered || DateTime.Compare(nextRegTest, DateTime.Now) < 0)
            {
                RegistrationInfo _regInfo = getRegistrationInfo();
                if (_regInfo.wasRegistered())
                {
                    // Taken before verification, which re-registers and sets version when it was
                    // null; true here means the record changed and must be saved.
                    bool needSave = _regInfo.mustReregister();
                    registered = _regInfo.verifyRegistration(ref tdConnection, true);
                    if (registered)
                    {
                        if (needSave)
                        {
                            saveRegistrationInfo();
                        }
                        // Example: a successful check at 10:00 skips server checks until 10:30.
                        nextRegTest = DateTime.Now.AddMinutes(30);
                    }
                    else
                    {
                        // Messages are shown only for an ordinary failed check, not after a failed
                        // re-registration.
                        if (!needSave)
                        {
                            // NoLicense leaves the stored record as it is; any other failure saves
                            // the new state and names the user in the message.
                            if (_regInfo.getState() == RegistrationState.NoLicense)
                            {
                                TDUtils.showMessage(TDStrings.LicenseErrorMessage, TDStrings.NotRegisteredCaption, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                saveRegistrationInfo();
                                TDUtils.showMessage(TDBrand.brandedString(TDStrings.BrandedNotRegisteredMessage).Replace("<?>", _regInfo.getName()), TDStrings.NotRegisteredCaption, MessageBoxIcon.Warning);
                            }
                        }
                    }
                }
                else
                {
                    registered = false;
                }
            }
            return registered;
        }

        /// <summary>
        /// Refused without a server call while isBlocked reports too many recent registrations.
        /// </summary>
        public bool register(string name)
        {
            RegistrationInfo _regInfo = getRegistrationInfo();
            if (!_regInfo.isBlocked())
            {
                if (_regInfo.register(ref tdConnection, name))
                {
                    saveRegistrationInfo();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only a record with a key is deregistered, and the cleared record is saved so later loads
        /// see NotRegistered.
        /// </summary>
        public bool deregister()
        {
            RegistrationInfo _regInfo = getRegistrationInfo();
            if (_regInfo.wasRegistered())
            {
                if (_regInfo.deregister(ref tdConnection))
                {
                    saveRegistrationInfo();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Registrations allowed in one 24-hour window before isBlocked can return true.
        /// </summary>
        private const int TD_MaxRegistrationCount = 2;

        /// <summary>
        /// Per instance, so each new TDRegistration checks the server on its first
        /// checkRegistration.
        /// </summary>
        private bool registered = false;
        /// <summary>
        /// Shared by all instances, unlike registered.
        /// </summary>
        private static DateTime nextRegTest;

        /// <summary>
        /// One record for the process, created on first use by getRegistrationInfo.
        /// </summary>
        private static RegistrationInfo regInfo = null;
        private static readonly Object regInfoLock = new object();
        private TDClient tdConnection = null;

        //============================================
        // A copy of the values in this structure is saved to survive Outlook
        // restarts and provide instant knowledge of registration state to the
        // plugin.
        //============================================
        [DataContractAttribute]
        class RegistrationInfo
        {
            /// <summary>
            /// Members marked DataMember make up the stored JSON. The serializer does not run the
            /// constructor, so a member missing from older data is read back as its type default.
            /// </summary>
            [DataMemberAttribute]
            private string user;
            /// <summary>
            /// wasRegistered tests only whether this is non-null; deregister sets it back to null.
            /// </summary>
            [DataMemberAttribute]
            private string shadowkey;
            [DataMemberAttribute]
            private Int64 deviceid;
            /// <summary>
            /// Assembly version that last registered; null makes the next verifyRegistration
            /// register again instead of checking.
            /// </summary>
            [DataMemberAttribute]
            private string version;
            [DataMemberAttribute]
            private TDRegistration.RegistrationState registrationState;
            /// <summary>
            /// newRegDate holds the tick count at which the current 24-hour window ends, and
            /// newRegCount counts the registrations made within it.
            /// </summary>
            [DataMemberAttribute]
            private Int64 newRegDate;
            [DataMemberAttribute]
            private Int64 newRegCount;

            //============================================
            // Returns TRUE when the licenseHolder has already tried MaxRegistrations in a 24 hour period
            //============================================
            public bool isBlocked()
            {
                // A Registered record is never blocked. Otherwise, two registrations in the window
                // block further attempts until newRegDate passes.
                if (this.registrationState != RegistrationState.Registered && this.newRegCount >= TD_MaxRegistrationCount)
                {
                    // Returns whether it is before the expiration day (newRegDate)
                    return DateTime.Now.Ticks < this.newRegDate;
                }
                return false;
            }

            public bool wasRegistered()
            {
                return this.shadowkey != null;
            }

            public string getName()
            {
                if (this.user != null)
                {
                    return this.user;
                }
                return "";
            }

            public RegistrationState getState()
            {
                return this.registrationState;
            }

            public bool mustReregister()
            {
                return this.version == null;
            }

            /// <summary>
            /// Returns false with no server call when there is no key. Errors are swallowed, and
            /// shown unless quiet, so the result then reflects the state held before the call.
            /// </summary>
            public bool verifyRegistration(ref TDClient conn, bool quiet=false)
            {
                if (shadowkey == null)
                {
                    return false;
                }
                try
                {
                    // After an add-in update, the stored key is not checked but replaced by a
                    // fresh registration under the same user name.
                    if (this.version == null)
                    {
                        TDLogging.log("Force a reregistration after Add-in update");
                        register(ref conn, this.user);
                    }
                    else
                    {
                        this.registrationState = conn.verifyRegistrstion(this.deviceid, this.shadowkey, this.user);
                    }
                }
                catch (System.Exception e)
                {
                    if (!quiet)
                    {
                        TDUtils.handleGernericException(e);
                    }
                }
                return this.registrationState == TDRegistration.RegistrationState.Registered;
            }

            /// <summary>
            /// doRegistrstion writes device id and key straight into the fields, so they are
            /// snapshotted and put back on failure. registrationState is not restored and keeps the
            /// server's answer.
            /// </summary>
            public bool register(ref TDClient conn, string name)
            {
                bool result = false;
                var origUser = this.user;
                var origShadowkey = this.shadowkey;
                var origDeviceId = this.deviceid;
                try
                {
                    this.registrationState = conn.doRegistrstion(name, out this.deviceid, out this.shadowkey);
                    result = this.registrationState == RegistrationState.Registered;

                    if (result)
                    {
                        // A Registered answer with no usable device id or key is downgraded to
                        // BadUser.
                        if (this.deviceid == 0 || this.shadowkey == null || this.shadowkey == "")
                        {
                            result = false;
                            this.registrationState = TDRegistration.RegistrationState.BadUser;
                            TDLogging.log("register failed: bad shadowkey or deviceid");
                        }
                        else
                        {
                            this.user = name;
                            // Set before the old device is deregistered, which may throw.
                            this.version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                            // When a new key replaces an old one, the old device is deregistered
                            // and the daily count is unchanged; otherwise this counts as a new
                            // registration in the 24-hour window.
                            if (origShadowkey != null && origShadowkey != this.shadowkey)
                            {
                                // Registration changed - deregister old device
                                conn.deregistrstion(origDeviceId, origShadowkey, origUser);
                            } else {
                                var now = DateTime.Now;
                                // Example: a first registration at 09:00 opens a window until
                                // 09:00 next day with count 1, and another at 15:00 makes it 2.
                                if (now.Ticks < this.newRegDate)
                                {
                                    this.newRegCount++;
                                }
                                else
                                {
                                    this.newRegDate = DateTime.Now.AddHours(24).Ticks;
                                    this.newRegCount = 1;
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // An exception after success, from deregistering the old device, keeps the new
                    // registration and is not reported.
                    if (!result)
                    {
                        TDUtils.handleGernericException(e);
                    }
                }
                if (!result)
                {
                    this.user = origUser;
                    this.shadowkey = origShadowkey;
                    this.deviceid = origDeviceId;
                }

                return result;
            }

            /// <summary>
            /// On a server error, returns false and keeps every field. On success, or when there
            /// was no key, clears the record to NotRegistered, nulling version too.
            /// </summary>
            public bool deregister(ref TDClient conn)
            {
                try
                {
                    if (shadowkey != null)
                    {
                        conn.deregistrstion(this.deviceid, this.shadowkey, this.user);
                        // Restores one registration count
                        if (this.newRegCount > 0)
                        {
                            this.newRegCount--;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    TDUtils.handleGernericException(e);
                    return false;
                }

                this.user = null;
                this.shadowkey = null;
                this.deviceid = 0;
                this.version = null;
                this.registrationState = TDRegistration.RegistrationState.NotRegistered;
                return true;
            }

            /// <summary>
            /// On a mismatch, user, key and device id are kept, so verifyRegistration re-registers
            /// rather than failing for lack of a key.
            /// </summary>
            public void checkVersion()
            {
                var myVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                if (this.version != myVer)
                {
                    this.version = null;  // Force reregistration when version changes
                    this.registrationState = TDRegistration.RegistrationState.NotRegistered;
                }
            }

            /// <summary>
            /// Also used when nothing valid is stored; user stays null and both counters stay 0.
            /// </summary>
            public RegistrationInfo()
            {
                shadowkey = null;
                deviceid = 0;
                version = null;
                this.registrationState = TDRegistration.RegistrationState.NotRegistered;
            }
        }
    }
}
