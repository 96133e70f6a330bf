using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;
using System.Text;

namespace PriroVel
{
    /// <summary>
    /// Forwards requests to the 32- or 64-bit native helper that matches the current process.
    /// </summary>
    public class TDOutlookLib
    {
        static bool is64bit = true;
        static bool loaded = false;
        static TDOutlookLib32 myOutlookLib32 = null;
        static TDOutlookLib64 myOutlookLib64 = null;

        private static void loadLib(bool quiet)
        {

            loaded = false;
            string logPath = "";
            // The bitness is taken from the running process, not the OS, because a native DLL can
            // only load into a process of the same bitness.
            is64bit = Environment.Is64BitProcess;
            if (TDLogging.isLoggingOn())
            {
                // The native library receives the log path only while logging is on; otherwise it
                // gets an empty string.
                logPath = TDLogging.getLogPath();
            }

            try
            {
                if (is64bit)
                {
                    myOutlookLib64 = new TDOutlookLib64();
                    // loaded stays false if initDll returns false or throws, so haveConnection
                    // will retry on the next call.
                    loaded = myOutlookLib64.initDll(logPath);
                } else {
                    myOutlookLib32 = new TDOutlookLib32();
                    loaded = myOutlookLib32.initDll(logPath);
                }
            } catch (Exception e)
            {
                if (!quiet)
                {
                    string libName = is64bit ? "OutlookLib64.dll" : "OutlookLib32.dll";
                    TDUtils.showMessage(String.Format("{0} {1} \n\n {2}", "Error occurred loading ", libName, e.Message), "DLL Access failed", MessageBoxIcon.Error);
                }
            }
        }

        static string PtrToStringUtf8(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return "";

            // find the terminating null byte
            int numBytes = 0;
            // Scans byte by byte for the terminating zero; the native result must be
            // null-terminated or this reads past the buffer.
            while (System.Runtime.InteropServices.Marshal.ReadByte(ptr, numBytes) != 0)
                numBytes++;

            if (numBytes == 0)
                return "";

            // copy the bytes into a buffer
            byte[] buffer = new byte[numBytes];
            Marshal.Copy(ptr, buffer, 0, numBytes);

            // interpret the bytes as a UTF8 string
            return Encoding.UTF8.GetString(buffer);
        }

        //============================================
        // Purpose: Reload the library even when it was loaded (marked as loaded)
        // This is needed when trying init the library the first time fails but then the
        // user clicks connect later - eliminates needing to restart Outlook.
        //============================================
        public static void reloadLib()
        {
            myOutlookLib64 = null;
            myOutlookLib32 = null;
            loaded = false;
            loadLib(true);
        }

        //============================================
        // Purpose: Check for a working DLL
        //============================================
        public static bool haveConnection()
        {
            if (!loaded)
            {
                loadLib(true);
            }
            return loaded;
        }

        //============================================
        // Purpose: Stop any running query
        //============================================
        public static void cancelQuery()
        {
            if (!loaded)
            {
                TDException parserException = new TDException(TDStrings.InternalError, "Not connected", false);
                throw parserException;
            }
            if (is64bit)
            {
                myOutlookLib64.cancelTDQuery();
            }
            else
            {
                myOutlookLib32.cancelTDQuery();
            }
        }

        //============================================
        // Purpose: Send a query request through the native library
        // Returns the raw response from the DLL as a UTF-8 string.
        // Inputs:
        //       request: location (URI) for request
        //       method: get, put, post, ...
        //       body: byte[] for the http body, can be empty
        //       timeout: the timeout for this request
        //============================================
        public static string sendQuery(string request, string method, byte[] body, int timeout, out int status)
        {
            // Callers must ensure the library is loaded first, for example through haveConnection;
            // otherwise this throws instead of loading.
            if (!loaded)
            {
                TDException parserException = new TDException(TDStrings.InternalError, "Not connected", false);
                throw parserException;
            }

            IntPtr result;
            if (is64bit)
            {

                result = myOutlookLib64.sendQuerytoTD(request, method, body, timeout, out status);
            }
            else
            {
                result = myOutlookLib32.sendQuerytoTD(request, method, body, timeout, out status);
            }
            return PtrToStringUtf8(result);
        }
    }
 }
