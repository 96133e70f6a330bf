/*
 * Writes timestamped lines to an optional log file whose path and on/off flag are kept in the
 * add-in's registry key. loadSettings reads these settings, setLogging changes and persists them,
 * and log appends a line only when logging is on and a path is known. The header given to
 * initLogging is written once, before the first line logged after startup, and is then cleared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PriroVel
{
    class TDLogging
    {
        /// <summary>
        /// Logging stays off until loadSettings or setLogging supplies both a path and the flag.
        /// </summary>
        private static bool activateLogging = false;
        private static string logPath = null;
        private static string startupHeader = null;
        
        public static void initLogging(string header)
        {
            startupHeader = header;
            loadSettings();
        }

        public static void loadSettings()
        {
            Microsoft.Win32.RegistryKey defaults = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\braritor\\OutlookAddIn");
            if (defaults != null)
            {
                // The flag is read only when a path is stored; without OutlookLogPath, logging
                // keeps its current state.
                object defaultResult = defaults.GetValue("OutlookLogPath");
                if (defaultResult != null)
                {
                    logPath = defaultResult.ToString();
                    defaultResult = defaults.GetValue("ActivateLogging");
                    if (defaultResult != null)
                    {
                        TDLogging.activateLogging = bool.Parse(defaultResult.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Returns early when nothing changes. On a path change, the old file's text is appended to
        /// the new file and the old file is deleted, so the history moves with the log.
        /// </summary>
        public static void setLogging(string path, bool active)
        {
            if (path == logPath && active == activateLogging)
                return;

            if (path != logPath && File.Exists(logPath))
            {
                //------------------------------------------------------
                // File path is changing, preserve original log as a 'rename' action
                //------------------------------------------------------
                TDLogging.log("============== Log Renamed: " + logPath + " ============== ");
                // The rename line above goes to the old path while it is still current, so it is
                // carried over with the rest.
                File.AppendAllText(path, File.ReadAllText(logPath));
                File.Delete(logPath);
            }

            TDLogging.logPath = path;
            TDLogging.activateLogging = active;

            Microsoft.Win32.RegistryKey defaults = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\braritor\\OutlookAddIn");
            if (defaults != null)
            {
                defaults.SetValue("OutlookLogPath", TDLogging.logPath);
                defaults.SetValue("ActivateLogging", TDLogging.activateLogging);
                defaults.Close();
            }
        }

        public static bool isLoggingOn()
        {
            return TDLogging.activateLogging;
        }

        public static string getLogPath()
        {
            return TDLogging.logPath;
        }

        public static void log(string msg)
        {
            if (TDLogging.activateLogging && TDLogging.logPath != null)
            {
                try
                {
                    // Opens in append mode for each message, creating the file if it is missing.
                    using (StreamWriter w = new StreamWriter(TDLogging.logPath, true))
                    {
                        // Every message passes through TDUtils.scrubData before it is written.
                        string cleanMsg = TDUtils.scrubData(msg);
                        string datestr = "[" + DateTime.Now.ToString("yy-MM-dd HH:mm:ss") + "] ";
                        if (startupHeader != null)
                        {
                            w.WriteLine(startupHeader);
                            startupHeader = null;
                        }
                        w.WriteLine(datestr + cleanMsg);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// For a seekable stream, rewinds and reads s.Length bytes from the start in one Read call,
        /// then logs them as UTF-8; the stream is left positioned after what was read.
        /// </summary>
        public static void logSerializerException(Stream s)
        {
            if (TDLogging.activateLogging)
            {
                if (s != null && s.CanSeek)
                {
                    s.Seek(0, SeekOrigin.Begin);
                    byte[] buf = new byte[s.Length];
                    s.Read(buf, 0, (int)s.Length);
                    TDLogging.log("Serializer Exception: " + System.Text.Encoding.UTF8.GetString(buf));
                }
                else
                {
                    string streamError;
                    if (s == null)
                    {
                        streamError = "NULL stream";
                    }
                    else
                    {
                        streamError = "Cannot Seek";
                    }
                    TDLogging.log("Serializer Exception: " + streamError);
                }
            }
        }

        /// <summary>
        /// Goes through log, so it is written only when logging is active.
        /// </summary>
        public static void logStackTrace(Exception e)
        {
            TDLogging.log("Stack Trace: " + e.StackTrace);
        }
    }
}
