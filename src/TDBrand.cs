/*
 * Returns fixed branding values: a word substitution for text, a distributor code, a support
 * address, the installer file name and no forum link.
 */
using System;

namespace PriroVel
{
    class TDBrand
    {
        public static string brandedString(string val)
        {

            // Replace is case-sensitive and replaces every occurrence.
            val = val.Replace("BrariTor", "garnemex");

            return val;
        }


        public static string distributorCode()
        {
            return "EURO";
        }

        public static string forumURL()
        {
            return null;
        }

        public static string supportEmail()
        {
            return "<info@helpdesk.example>";
        }

        public static string msiInstaller()
        {
            return "dalroNex.msi";
        }
    }
}
