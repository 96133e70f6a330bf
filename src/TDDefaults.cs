/*
 * Keeps the add-in's user defaults in static fields backed by a per-user registry key, loading
 * them on the first property read and writing them back through storeSettings. Each public getter
 * calls loadSettings while settingsLoaded is false; if the key does not exist yet, loadSettings
 * writes the built-in defaults through storeSettings. Switching the large-file option also edits
 * Outlook's MaximumAttachmentSize preference, parking the prior value under the add-in key so it
 * can be put back later. uninstall turns that option off, then wipes the add-in key except for the
 * native library path.
 */
using System.Windows.Forms;

namespace PriroVel
{
    /// <summary>
    /// All members are static, so the cached values are shared by the whole process.
    /// </summary>
    class TDDefaults
    {
        /// <summary>
        /// Values of DefaultAttachmentHandling: every attachment goes through the add-in's dialog,
        /// or, with large files enabled, attachments under 20 MB stay with Outlook.
        /// </summary>
        public static class DefaultAttachmentStrategy
        {
            public const int AskIfUploadOk = 1;
            public const int OutlookNativeSizeLimited = 2;
        }

        /// <summary>
        /// Cached copies of the registry values; they are meaningful only after loadSettings has
        /// run, which settingsLoaded records.
        /// </summary>
        private static int defaultExpireTime;
        private static string defaultPassword;
        private static bool defaultInlineAttachments;
        private static int defaultAttachmentHandling;
        private static string defaultTitle;
        private static bool enableLargeFiles;
        /// <summary>
        /// Set only at the end of loadSettings and never reset, so the registry is read once per
        /// process.
        /// </summary>
        private static bool settingsLoaded = false;

        /// <summary>
        /// Only this 16.0 preferences path is edited by the large-file switch.
        /// </summary>
        const string OutlookPrefs = @"Software\Microsoft\Office\16.0\Outlook\Preferences";
        const string MaximumAttachmentSize = "MaximumAttachmentSize";
        /// <summary>
        /// Value name under the add-in key where Outlook's prior limit is kept while large files
        /// are enabled.
        /// </summary>
        const string SavedAttachmentSize = "OriginalMaximumAttachmentSize";

        /// <summary>
        /// Reverses the add-in's registry changes: restores Outlook's attachment limit, then
        /// removes the whole add-in key while carrying OutlookDLLPath over into a fresh key.
        /// </summary>
        public static void uninstall()
        {
            // Loading first makes enableLargeFiles reflect the stored state; with the default
            // false, setLargeFileAttachmentsEnabled(false) would do nothing and leave Outlook's
            // limit at 0.
            if (!settingsLoaded)
            {
                loadSettings();
            }
            setLargeFileAttachmentsEnabled(false);
            Microsoft.Win32.RegistryKey resetKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\braritor\\OutlookAddIn");
            if (resetKey != null)
            {
                object dllPath = null;

                // The path is read before DeleteSubKeyTree, which removes every value in the key.
                dllPath = resetKey.GetValue("OutlookDLLPath");
                resetKey.Close();
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\braritor\\OutlookAddIn");
                if (dllPath != null)
                {
                    resetKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\braritor\\OutlookAddIn");
                    resetKey.SetValue("OutlookDLLPath", dllPath.ToString());
                    resetKey.Close();
                }
            }
        }

        /// <summary>
        /// Acts only when the requested state differs from the cached enableLargeFiles. The caller
        /// must update that field afterwards, as storeSettings does, or a repeated call edits the
        /// registry again.
        /// </summary>
        private static void setLargeFileAttachmentsEnabled(bool enable)
        {
            if (enableLargeFiles != enable)
            {
                object valueObj;
                var maxAttachmentSize = 0;
                // CreateSubKey opens or creates both keys, so neither is null here.
                Microsoft.Win32.RegistryKey mailPreferences = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(OutlookPrefs);
                Microsoft.Win32.RegistryKey addInPreferences = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\braritor\OutlookAddIn");

                if (enable)
                {
                    valueObj = mailPreferences.GetValue(MaximumAttachmentSize);
                    if (valueObj != null)
                    {
                        maxAttachmentSize = int.Parse(valueObj.ToString());
                        addInPreferences.SetValue(SavedAttachmentSize, maxAttachmentSize, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                    // 0 is written whether or not a limit existed before; the disable branch
                    // relies on finding exactly 0.
                    mailPreferences.SetValue(MaximumAttachmentSize, 0, Microsoft.Win32.RegistryValueKind.DWord);
                }
                else
                {
                    valueObj = mailPreferences.GetValue(MaximumAttachmentSize);
                    if (valueObj != null)
                    {
                        // Only a limit still at 0 is restored; a value the user has changed in the
                        // meantime is kept.
                        if (int.Parse(valueObj.ToString()) == 0)
                        {
                            // Example: a limit of 20 before enabling is saved as
                            // OriginalMaximumAttachmentSize=20, and on disable the limit goes back
                            // to 20 and the saved copy is deleted.
                            valueObj = addInPreferences.GetValue(SavedAttachmentSize);
                            if (valueObj != null)
                            {
                                maxAttachmentSize = int.Parse(valueObj.ToString());
                                mailPreferences.SetValue(MaximumAttachmentSize, maxAttachmentSize, Microsoft.Win32.RegistryValueKind.DWord);
                                addInPreferences.DeleteValue(SavedAttachmentSize);
                            }
                            else
                            {
                                // No saved copy means there was no limit entry before enabling, so
                                // the entry is removed rather than left at 0.
                                mailPreferences.DeleteValue(MaximumAttachmentSize);
                            }
                        }
                    }
                    else
                    {
                        // Outlook has no limit entry, so any leftover saved copy is discarded.
                        if (addInPreferences.GetValue(SavedAttachmentSize) != null)
                        {
                            addInPreferences.DeleteValue(SavedAttachmentSize);
                        }
                    }
                }
                mailPreferences.Close();
                addInPreferences.Close();
                // Shown on each real change of the setting unless TDUtils.noShow is set.
                if (!TDUtils.noShow)
                {
                    System.Windows.Forms.MessageBox.Show(TDStrings.RestartOutlookRequired, TDStrings.RestartOutlook, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
            }
        }

        /// <summary>
        /// The large-file change runs first, while enableLargeFiles still holds the old value, so
        /// the comparison inside sees the transition. settingsLoaded is not set here.
        /// </summary>
        public static void storeSettings(int expire, string password, bool inlineAttachments,
            int attachmentHandling, bool _enableLargeFiles, string _defaultTitle)
        {
            setLargeFileAttachmentsEnabled(_enableLargeFiles);
            defaultExpireTime = expire;
            defaultPassword = password;
            defaultInlineAttachments = inlineAttachments;
            defaultAttachmentHandling = attachmentHandling;
            defaultTitle = _defaultTitle;
            enableLargeFiles = _enableLargeFiles;

            // The password goes through TDUtils.storeProtectedKey. The other values are written
            // directly, and SetValue stores the bools as their string form, which is why
            // loadSettings reads them back with bool.Parse.
            Microsoft.Win32.RegistryKey defaults = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\braritor\\OutlookAddIn");

            defaults.SetValue("ExpireTime", defaultExpireTime);
            TDUtils.storeProtectedKey(defaults, "AttachmentPassword", defaultPassword);
            defaults.SetValue("DefaultInlineAttachments", defaultInlineAttachments);
            defaults.SetValue("DefaultAttachmentHandling", defaultAttachmentHandling);
            defaults.SetValue("DefaultTitle", defaultTitle);
            defaults.SetValue("EnableLargeFiles", enableLargeFiles);

            defaults.Close();
        }

        /// <summary>
        /// Resets every field to its built-in default, then overrides each one the registry key
        /// holds.
        /// </summary>
        private static void loadSettings()
        {
            defaultExpireTime = 1209600;
            defaultPassword = "";
            defaultTitle = "";
            defaultInlineAttachments = true;
            defaultAttachmentHandling = DefaultAttachmentStrategy.OutlookNativeSizeLimited;
            enableLargeFiles = false;

            // OpenSubKey returns null when the key is absent, as on first run.
            Microsoft.Win32.RegistryKey defaults = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\braritor\\OutlookAddIn");

            if (defaults != null)
            {
                object defaultResult = defaults.GetValue("ExpireTime");
                if (defaultResult != null)
                {
                    defaultExpireTime = int.Parse(defaultResult.ToString());
                    if (defaultExpireTime < 3600)
                    {
                        // Minimum of 1 hour
                        defaultExpireTime = 3600;
                    }
                }

                // Read whether or not the value exists, so AttachmentPassword is whatever
                // readProtectedKey returns for a missing value.
                defaultPassword = TDUtils.readProtectedKey(defaults, "AttachmentPassword");

                defaultResult = defaults.GetValue("DefaultTitle");
                if (defaultResult != null)
                {
                    defaultTitle = defaultResult.ToString();
                }

                defaultResult = defaults.GetValue("DefaultInlineAttachments");
                if (defaultResult != null)
                {
                    defaultInlineAttachments = bool.Parse(defaultResult.ToString());
                }

                defaultResult = defaults.GetValue("DefaultAttachmentHandling");
                if (defaultResult != null)
                {
                    defaultAttachmentHandling = int.Parse(defaultResult.ToString());
                }
                // Logging settings live in the same key and are refreshed here as well.
                TDLogging.loadSettings();
                defaultResult = defaults.GetValue("EnableLargeFiles");
                if (defaultResult != null)
                {
                    enableLargeFiles = bool.Parse(defaultResult.ToString());
                }

                defaults.Close();
            }
            else
            {
                // First run: the defaults just set are written so the key exists next time.
                // enableLargeFiles is already false, so Outlook's preferences are not touched.
                storeSettings(defaultExpireTime, defaultPassword, defaultInlineAttachments,
                defaultAttachmentHandling, enableLargeFiles, defaultTitle);
            }
            settingsLoaded = true;
        }

        /// <summary>
        /// Each getter triggers the one-time load; after that, values come from the cache even if
        /// the registry changes.
        /// </summary>
        public static int ExpireTime
        {
            get
            {
                if (!settingsLoaded)
                {
                    loadSettings();
                }
                return defaultExpireTime;
            }
        }

        public static string AttachmentPassword
        {
            get
            {
                if (!settingsLoaded)
                {
                    loadSettings();
                }
                return defaultPassword;
            }
        }

        public static bool DefaultInlineAttachments
        {
            get
            {
                if (!settingsLoaded)
                {
                    loadSettings();
                }
                return defaultInlineAttachments;
            }
        }

        public static string DefaultTitle
        {
            get
            {
                if (!settingsLoaded)
                {
                    loadSettings();
                }
                return defaultTitle;
            }
        }

        public static int DefaultAttachmentHandling
        {
            get
            {
                if (!settingsLoaded)
                {
                    loadSettings();
                }
                return defaultAttachmentHandling;
            }
        }

        public static bool EnableLargeFiles
        {
            get
            {
                if (!settingsLoaded)
                {
                    loadSettings();
                }
                return enableLargeFiles;
            }
        }
    }
}
