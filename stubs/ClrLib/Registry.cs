// Stand-in for the maker's library ClrLib (served by no registry): the current user's registry.
using Microsoft.Win32;

namespace ClrLib.OS.Registry.Impl
{
    public static class RegistryUtils
    {
        /// <summary>
        /// The value as text, or null when the key or the value is absent.
        /// </summary>
        public static string GetFromCurrentUser(string sKeyPath, string sName)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sKeyPath))
            {
                return key?.GetValue(sName)?.ToString();
            }
        }

        /// <summary>
        /// Creates the key when it is absent.
        /// </summary>
        public static void SetToCurrentUserSubTree(string sKeyPath, string sName, string sValue)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(sKeyPath))
            {
                key.SetValue(sName, sValue);
            }
        }
    }
}
