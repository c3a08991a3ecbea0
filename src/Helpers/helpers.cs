/*
 * Locates and creates the program's folders: the folder holding this assembly, and a per-user
 * "marcedit" folder under the roaming application data folder with "configs" and "tasks" beneath
 * it. Each path is returned with a trailing separator so callers can append file names. Getting
 * the configs folder also seeds it from a "configs" folder next to the program.
 */
using System;
using System.IO;

namespace Helpers
{
    public static class helpers
    {
        /// <summary>
        /// Creates the folder and any missing parents, leaving an existing folder alone, and
        /// returns the same path so each getter can create and return in one expression.
        /// </summary>
        static string Dir(string s)
        {
            Directory.CreateDirectory(s);
            return s;
        }

        public static string AppPath()
        {
            return Path.GetDirectoryName(typeof(helpers).Assembly.Location) + Path.DirectorySeparatorChar;
        }

        public static string ShadowPath()
        {
            return AppPath();
        }

        public static string UserDataPath()
        {
            return Dir(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "marcedit") + Path.DirectorySeparatorChar);
        }

        public static string ConfigDataPath()
        {
            string sPath = Dir(UserDataPath() + "configs" + Path.DirectorySeparatorChar);
            string sShipped = ShadowPath() + "configs";
            // Only files the user folder lacks are copied, so a user's edited copy of a shipped
            // file is not overwritten; the shipped folder may be absent.
            if (Directory.Exists(sShipped))
                foreach (string s in Directory.GetFiles(sShipped))
                    if (!File.Exists(sPath + Path.GetFileName(s)))
                        File.Copy(s, sPath + Path.GetFileName(s));
            return sPath;
        }

        public static string TaskDataPath(bool bCreate)
        {
            return Dir(UserDataPath() + "tasks" + Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Null or empty gives false; otherwise each character must be 0-9 or appear in extra, so
        /// IsNumeric("1.5", ".") is true and IsNumeric("1.5", "") is false.
        /// </summary>
        public static bool IsNumeric(string value, string extra)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            foreach (char c in value)
                if ((c < '0' || c > '9') && extra.IndexOf(c) < 0)
                    return false;
            return true;
        }
    }
}
