/*
 * Stores a text value on each mail in a named MAPI property through Outlook's PropertyAccessor,
 * encrypted with DPAPI for the current Windows user and then base64-encoded. Mails that still
 * carry the legacy user property are migrated when read: getOldAttachmentProperty takes its value,
 * nulls it, and rewrites it through setAttachmentProperty. Both hasAttachmentProperty and
 * getAttachmentProperty fall back to that migration when the named property is absent. Each
 * PropertyAccessor and UserProperties object obtained here is released with
 * Marshal.ReleaseComObject after use.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Office.Interop.Outlook;
using System.Security;
using System.Runtime.InteropServices;

namespace PriroVel
{
    class AttachmentProperty
    {
        private const string TD_OLD_ATTACHMENT_PROPERTY =           "TDAttachments";
        /// <summary>
        /// Full named-property path in the MAPI string namespace, the form PropertyAccessor
        /// expects. Its value is the base64 text written by setAttachmentProperty.
        /// </summary>
        private const string TD_ATTACHMENT_PROPERTY =               "http://schemas.microsoft.com/mapi/string/{E7CE16A3-81AD-45CF-87E5-5546C0D9965F}/info";

        /// <summary>
        /// Get the old attachment property, which is stored as User property.
        /// Note this property is obsolete and should no longer be used.
        /// </summary>
        /// <param name="mail"></param>
        /// <returns>The attachment property if valid, null otherwise.</returns>
        public static string getOldAttachmentProperty(MailItem mailItem)
        {
            string result = null;

            UserProperties userProperties = mailItem.UserProperties;
            UserProperty userProperty = userProperties[TD_OLD_ATTACHMENT_PROPERTY];

            if (userProperty != null)
            {
                result = userProperty.Value;
                // The legacy value is cleared, and the result is rewritten below into the
                // encrypted property, so later reads find the new property.
                userProperty.Value = null;
            }
            Marshal.ReleaseComObject(userProperties);
            if (result != null)
            {
                TDLogging.log("Old AttachmentProperty found ");
                setAttachmentProperty(mailItem, result);
            }
            return result;
        }

        /// <summary>
        /// Check if attachment propertyis valid.
        /// </summary>
        /// <param name="mail">The mail where to check for the property.</param>
        /// <returns>True if present, false otherwise</returns>
        public static bool hasAttachmentProperty(MailItem mailItem)
        {
            bool result = false;
            PropertyAccessor pacc = mailItem.PropertyAccessor;

            try
            {
                // Any exception from GetProperty, such as the one raised for a property the mail
                // lacks, leaves result false instead of propagating.
                if ( (string)pacc.GetProperty(TD_ATTACHMENT_PROPERTY) != null)
                { 
                   result = true;
                }
            }
            catch
            {
            }
            finally
            {
                Marshal.ReleaseComObject(pacc);
            }
            if ( ! result )
            {
                // Can migrate the legacy value as a side effect, so even this check may write to
                // the mail.
                result = getOldAttachmentProperty(mailItem) != null;
            }
            return result;
        }

        //entropy.

        static byte[] aditionalEntropy = { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };

        public static string getAttachmentProperty(MailItem mailItem)
        {
            string result = null;
            string base64Encrypted = null;

            PropertyAccessor pacc = mailItem.PropertyAccessor;

            try
            {
                base64Encrypted = (string)pacc.GetProperty(TD_ATTACHMENT_PROPERTY);
            }
            catch
            {
            }
            finally
            {
                Marshal.ReleaseComObject(pacc);
            }
            // A value that is present but cannot be decrypted, for example one protected under
            // another Windows user, is logged and yields null. In that case the legacy property is
            // not consulted.
            if (base64Encrypted != null)
            {
                try
                {
                    byte[] encrypted = Convert.FromBase64String(base64Encrypted);
                    byte[] unencryptedBytes = ProtectedData.Unprotect(encrypted, aditionalEntropy, DataProtectionScope.CurrentUser);
                    result = Encoding.UTF8.GetString(unencryptedBytes);
                }
                catch (System.Exception ex)
                {
                    TDLogging.log("getAttachmentProperty Error: " + ex.Message);
                }
            }
            else
            {
                result = getOldAttachmentProperty(mailItem);
            }
            return result;
        }


        public static void setAttachmentProperty(MailItem mailItem, string info)
        {
            PropertyAccessor pacc = mailItem.PropertyAccessor;

            try
            {
                byte[] unencrypted = Encoding.UTF8.GetBytes(info);
                // CurrentUser scope ties the data to the Windows account, and base64 turns the
                // bytes into the string the property holds.
                byte[] encrypted = ProtectedData.Protect(unencrypted, aditionalEntropy, DataProtectionScope.CurrentUser);
                string base64encoded = Convert.ToBase64String(encrypted);

                pacc.SetProperty(TD_ATTACHMENT_PROPERTY, base64encoded);
            }
            catch (System.Exception ex)
            {
                // Failures are logged and not rethrown, including the GetBytes exception a null
                // info causes, so callers cannot detect a failed write.
                TDLogging.log("setAttachmentProperty Error: " + ex.Message);
            }
            finally
            {
                Marshal.ReleaseComObject(pacc);
            }
        }

        public static void removeAttachmentProperty(MailItem mailItem)
        {
            PropertyAccessor pacc = mailItem.PropertyAccessor;

            try
            {
                // Only the named property is removed; any legacy user property on the mail is left
                // as it is.
                pacc.DeleteProperty(TD_ATTACHMENT_PROPERTY);
            }
            catch (System.Exception ex)
            {
                TDLogging.log("pacc.DeleteProperty Error: " + ex.Message);
            }
            finally
            {
                Marshal.ReleaseComObject(pacc);
            }
        }
    }
}
