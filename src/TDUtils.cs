/*
 * Shared helpers for the add-in: message boxes that can be silenced, exception reporting, DPAPI
 * protection of registry values, byte-size formatting, masking of password values in logged text,
 * and a one-time registry migration. showMessage is the common reporting path; every message is
 * also written to TDLogging, even when noShow suppresses the box. storeProtectedKey and
 * readProtectedKey must agree on the UTF-8 encoding, the entropy array and the CurrentUser scope,
 * or reading fails.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Reflection;
using System.Windows.Forms;

namespace PriroVel
{
	class TDUtils
	{
		//We don't want no stinkin' messages when running tests!
		public static bool noShow = false;

		/// <summary>
		/// Passed as entropy to both Protect and Unprotect, so data protected with one value cannot
		/// be read back with another.
		/// </summary>
		private static byte[] s_aditionalEntropy = { 0, 0, 0, 0, 0, 0, 0, 0 };
		/// <summary>
		/// Makes checkVersion run at most once per process.
		/// </summary>
		private static bool checkDone = false;

		public static void showMessage(string msg, string caption,
			MessageBoxIcon icon = MessageBoxIcon.Hand)
		{
			if (!noShow) MessageBox.Show(msg, caption, MessageBoxButtons.OK, icon);
			TDLogging.log(caption + ": " + msg);
		}

		public static void handleGernericException(Exception e)
		{
			bool show = true;
			string caption = TDStrings.InternalError;

			TDLogging.logStackTrace(e);
			if (e is TDException)
			{
				// A TDException is shown only on its first pass through here; later calls with the
				// same instance still log its stack trace but show no box.
				caption = (e as TDException).errorTitle;
				show = !(e as TDException).handled;
				(e as TDException).handled = true;
			}
			if (show) showMessage(e.Message, caption, MessageBoxIcon.Hand);
		}

		public static byte[] protectedData(byte[] data)
		{
			return ProtectedData.Protect(data, s_aditionalEntropy, DataProtectionScope.CurrentUser);
		}

		public static byte[] unprotectedData(byte[] data)
		{
			return ProtectedData.Unprotect(data, s_aditionalEntropy, DataProtectionScope.CurrentUser);
		}

		public static void storeProtectedKey(RegistryKey key, string name, string value)
		{
			byte[] data;
			byte[] plaindata = Encoding.UTF8.GetBytes(value);

			try
			{
				// If protection or the write fails, nothing is stored and the error is reported
				// instead.
				data = protectedData(plaindata);
				key.SetValue(name, data, RegistryValueKind.Binary);
			}
			catch (Exception e)
			{
				showMessage(e.ToString(),
					TDStrings.EncryptionError,
					MessageBoxIcon.Asterisk);
			}
		}

		public static string readProtectedKey(RegistryKey key, string name)
		{
			string result = "";
			object data = key.GetValue(name);
			if (data == null) return result;
			// Values that are not binary are returned as they stand, unprotected.
			if (data.GetType() != typeof(byte[]))
			{
				result = (string)data;
				return result;
			}
			byte[] cryptedData = (byte[])data;
			try
			{
				byte[] plaindata = unprotectedData(cryptedData);
				result = Encoding.UTF8.GetString(plaindata);
			}
			catch (Exception e)
			{
				// On failure the caller gets an empty string.
				showMessage(e.ToString(),
					TDStrings.EncryptionError,
					MessageBoxIcon.Asterisk);
			}

			return result;
		}

		public static string dispayUnits(long size)
		{
			string result;
			// 1536 gives 1.5 KB and 1048576 gives 1 MB; anything at or above 1024 MB stays in MB.
			if (size < 1024)
			{
				result = Convert.ToString(size) + " Bytes";
			}
			else
			{
				decimal dSize = size;
				dSize = dSize / 1024;
				if (dSize < 1024)
				{
					result = Convert.ToString(Decimal.Round(dSize, 1)) + " KB";
				}
				else
				{
					dSize = dSize / 1024;
					result = Convert.ToString(Decimal.Round(dSize, 1)) + " MB";
				}
			}
			return result;
		}

		public static string scrubData(String data)
		{
			string result = "";
			// For "user=a&password=secret&x=1", pos goes 7, then 15 (the '='), then 16, '&' is
			// found at 22, and the result is "user=a&password=****&x=1".
			while (data.Contains("password") || data.Contains("Password"))
			{
				int index;
				int pos = data.IndexOf("password");
				// "password" is masked before "Password" when both occur.
				if (pos < 0) pos = data.IndexOf("Password");
				if (pos >= 0)
				{
					pos += 8;
					// The word ends the text, so the rest is kept and the loop stops.
					if (pos >= data.Length)
					{
						result += data;
						data = "";
						continue;
					}
					if (data[pos] == '\"')
					{
						// For a quoted key such as {"password": "abc"}, skips the closing quote,
						// colon, space and opening quote, then masks up to the next quote.
						pos = Math.Min(pos + 4, data.Length);
						index = data.IndexOf("\"", pos);
					}
					else
					{
						pos++;
						index = data.IndexOf("&", pos);
					}

					result += data.Substring(0, pos);
					result += "****";
					// With no closing delimiter, everything after the mask is dropped.
					if (index < 0)
					{
						data = "";
					}
					else
					{
						data = data.Substring(index);
					}
				}
				else
				{
					return result;
				}
			}
			result += data;
			return result;
		}

		//Check the version and modify stuff as required.
		public static void checkVersion()
		{
			if (checkDone) return;
			checkDone = true;
			Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
			RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\braritor\\OutlookAddIn", true);
			object val = key.GetValue("Version");
			// no version, so less than 0.2.33, modify accordingly
			bool changeKeys = true;
			if (val != null)
			{
				string regVersion = (string)val;
				// Already migrated for this build, so nothing is written.
				if (appVersion.ToString() == regVersion) { key.Close(); return; }
				string[] regVersionParts = regVersion.Split('.');
				if (regVersionParts.Length == 4)
				{
					int major = 0, minor = 0, bld = 0;
					int.TryParse(regVersionParts[0], out major);
					int.TryParse(regVersionParts[1], out minor);
					int.TryParse(regVersionParts[2], out bld);
					if (major > 2 || minor > 1 || bld > 33)
					{
						changeKeys = false;
					}
				}
			}
			if (changeKeys)
			{
				//wrong name for wrapper page key
				val = key.GetValue("HtlmWrapperTemplate");
				if (val != null)
				{
					key.SetValue("HtmlWrapperTemplate", val);
					key.DeleteValue("HtlmWrapperTemplate");
				}

				//wrong name for registration info key
				val = key.GetValue("RegistrstionInfo");
				if (val != null)
				{
					key.SetValue("RegistrationInfo", val);
					key.DeleteValue("RegistrstionInfo");
				}
			}
			// change version key
			key.SetValue("Version", Assembly.GetExecutingAssembly().GetName().Version);
			key.Close();
		}
	}
}
