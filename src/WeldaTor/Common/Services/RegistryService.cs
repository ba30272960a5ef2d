using Microsoft.Win32;

namespace WeldaTor.Common.Services
{
    /// <summary>
    /// Keeps the chosen domain's Url in HKCU\Software\WeldaTor (Windows only).
    /// </summary>
    public static class RegistryService
    {
        private const string KEY_PATH = @"Software\WeldaTor";
        private const string VALUE_NAME = "SelectedDomain";

        /// <summary>
        /// Saves the chosen domain's Url.
        /// </summary>
        public static void SaveSelectedDomain(string url)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY_PATH))
            {
                key.SetValue(VALUE_NAME, url);
            }
        }

        /// <summary>
        /// Loads the saved Url, or null when nothing is saved.
        /// </summary>
        public static string? LoadSelectedDomain()
        {
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(KEY_PATH))
            {
                return key?.GetValue(VALUE_NAME) as string;
            }
        }

        /// <summary>
        /// Removes the saved Url.
        /// </summary>
        public static void ClearSelectedDomain()
        {
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(KEY_PATH, true))
            {
                key?.DeleteValue(VALUE_NAME, false);
            }
        }
    }
}
