using System;
using Microsoft.Win32;

namespace PanelManager
{
    /// <summary>
    /// The view follows the OS bitness, so on 64-bit Windows the 64-bit view is used even from a
    /// 32-bit process.
    /// </summary>
    public class RegistryHelper
    {
        private const string RP_Base = "Quavilor\\\\QuavilorSettings";

        public RegistryHelper()
        {

        }

        ~RegistryHelper()
        {
        }

        /// <summary>
        /// Set Resgistry Value
        /// </summary>
        /// <param name="regHive">Reg hive name</param>
        /// <param name="regName">Reg name</param>
        /// <param name="regValue">Reg value</param>
        /// <param name="regValueKind">Reg value kind</param>
        /// <param name="regPath">Reg path</param>
        /// <returns></returns>
        public static bool SetValue(RegistryHive regHive, string regName, object regValue, RegistryValueKind regValueKind, string regPath = RP_Base)
        {
            try
            {
                RegistryKey key = RegistryKey.OpenBaseKey(regHive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                // Opened writable. A missing key is created, and CreateSubKey returns a writable
                // key.
                RegistryKey rKey = key.OpenSubKey(regPath, true);

                if (rKey == null)
                {
                    rKey = key.CreateSubKey(regPath);
                }
                // The using closes the key also when a write throws.
                using (rKey)
                {
                    rKey.SetValue(regName, regValue, regValueKind);

                    // Flush writes the key's changes to disk before the key is closed.
                    rKey.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, such as no write access to the hive, is logged and reported as
                // false.
                LogManagerNameSpace.LogManager.Instance.Log("RegistryHelper SetValue - " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Get Registry value with type object
        /// </summary>
        /// <param name="regHive">Reg hive name</param>
        /// <param name="regName">Reg name</param>
        /// <param name="regPath">Reg path</param>
        /// <returns></returns>
        public static object GetValue(RegistryHive regHive, string regName, string regPath = RP_Base)
        {
            try
            {
                RegistryKey key = RegistryKey.OpenBaseKey(regHive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                RegistryKey rKey = key.OpenSubKey(regPath);
                // Even a read creates a missing key, so it can fail without write access and then
                // return null.
                if (rKey == null)
                {
                    rKey = key.CreateSubKey(regPath);
                }
                // An absent name yields a boxed -1, while null means the read itself failed.
                // Callers must tell these apart.
                using (rKey)
                {
                    return rKey.GetValue(regName, -1);
                }
            }
            catch (Exception ex)
            {
                LogManagerNameSpace.LogManager.Instance.Log("RegistryHelper GetValue - " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Get Registry value with type string
        /// </summary>
        /// <param name="regHive">Reg hive name</param>
        /// <param name="regName">Reg name</param>
        /// <param name="regPath">Reg path</param>
        /// <returns></returns>
        public static string GetStringValue(RegistryHive regHive, string regName, string regPath = RP_Base)
        {
            try
            {
                RegistryKey key = RegistryKey.OpenBaseKey(regHive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                RegistryKey rKey = key.OpenSubKey(regPath);
                if (rKey == null)
                {
                    rKey = key.CreateSubKey(regPath);
                }
                // An absent name gives an empty string. A non-string value makes the cast throw,
                // and the method returns null; the key is closed on both paths.
                using (rKey)
                {
                    return (string)rKey.GetValue(regName, "");
                }
            }
            catch (Exception ex)
            {
                LogManagerNameSpace.LogManager.Instance.Log("RegistryHelper GetValue - " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Check Registry Key Existence
        /// </summary>
        /// <param name="regHive">Reg hive name</param>
        /// <param name="regPath">Reg path</param>
        /// <returns></returns>
        public static bool CheckRegKey(RegistryHive regHive, string regPath)
        {
            try
            {
                RegistryKey key = RegistryKey.OpenBaseKey(regHive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                using (RegistryKey rkey = key.OpenSubKey(regPath))
                {
                    // True only when the key opens for reading; no key is created here.
                    return rkey != null;
                }
            }
            catch (Exception ex)
            {
                LogManagerNameSpace.LogManager.Instance.Log("RegistryHelper CheckRegKey - " + ex.Message);
                return false;
            }
        }
    }
}
