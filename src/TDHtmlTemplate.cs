/*
 * Supplies the HTML wrapper template, kept in the per-user registry with a built-in resource as
 * fallback, and caches the usable part in a static field. Everything up to and including the
 * End-Customization-Comment--> marker is dropped before use, and a usable template must contain
 * Target-URL after that point. getHtmlWrapper fills the cache on first use; setHtmlTemplate and
 * resetHtmlTemplate write the registry and replace the cache together.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PriroVel
{
    class TDHtmlTemplate
    {
        /// <summary>
        /// Empty means not loaded yet, and getHtmlWrapper reloads whenever it is empty.
        /// </summary>
        private static string htmlWrapperTemplate = "";

        /// <summary>
        /// Example: "&lt;!-- notes End-Customization-Comment--&gt;&lt;html&gt;" yields
        /// "&lt;html&gt;". Text without the marker is returned whole, and only the first marker
        /// counts.
        /// </summary>
        private static string stripHtmlComment(string template)
        {
            string result;
            string hcTerm = "End-Customization-Comment-->";
            int foundAt = template.IndexOf(hcTerm);
            if (foundAt != -1)
            {
                foundAt += hcTerm.Length;
                result = template.Substring(foundAt);
            }
            else
            {
                result = template;
            }
            return result;
        }

        public static string getHtmlWrapper()
        {
            if (0 == htmlWrapperTemplate.Length)
            {
                // A stored template without the placeholder shows an error and falls back to the
                // resource. That fallback is cached but not written to the registry, so the error
                // returns in a later process.
                htmlWrapperTemplate = stripHtmlComment(getHtmlTemplate());
                if (htmlWrapperTemplate.IndexOf("Target-URL") == -1)
                {
                    TDUtils.showMessage(TDStrings.BadHtmlWrapperText, TDStrings.BadHtmlWrapper, MessageBoxIcon.Error);
                    htmlWrapperTemplate = stripHtmlComment(PriroVel.Properties.Resources.Outlookwrapper);
                }
            }
            return htmlWrapperTemplate;
        }

        public static string getHtmlTemplate()
        {
            string htmlWrapper = null;

            // CreateSubKey creates the key if needed, so the first call seeds HtmlWrapperTemplate
            // with the resource text.
            RegistryKey rKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\braritor\\OutlookAddIn");
            if (rKey != null)
            {
                object htmlObj = rKey.GetValue("HtmlWrapperTemplate");
                if (htmlObj != null && ((string)htmlObj).Length > 0)
                {
                    htmlWrapper = (string)htmlObj;
                }
                else
                {
                    htmlWrapper = PriroVel.Properties.Resources.Outlookwrapper;
                    rKey.SetValue("HtmlWrapperTemplate", htmlWrapper);
                }
                rKey.Close();
            }
            return htmlWrapper;
        }

        public static void setHtmlTemplate(string template)
        {
            // Rejected templates are neither stored nor cached, so the previous template stays in
            // effect. The placeholder must stand after the customization comment, which is dropped.
            if (stripHtmlComment(template).IndexOf("Target-URL") == -1)
            {
                TDUtils.showMessage(TDStrings.BadHtmlWrapperText, TDStrings.BadHtmlWrapper, MessageBoxIcon.Error);
            }
            else
            {
                RegistryKey rKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\braritor\\OutlookAddIn");
                if (rKey != null)
                {
                    rKey.SetValue("HtmlWrapperTemplate", template);
                    rKey.Close();
                }
                htmlWrapperTemplate = stripHtmlComment(template);
            }
        }

        public static void resetHtmlTemplate()
        {
            string htmlWrapper = PriroVel.Properties.Resources.Outlookwrapper;
            RegistryKey rKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\braritor\\OutlookAddIn");
            if (rKey != null)
            {
                rKey.SetValue("HtmlWrapperTemplate", htmlWrapper);
                rKey.Close();
            }
            htmlWrapperTemplate = stripHtmlComment(htmlWrapper);
        }
    }
}
