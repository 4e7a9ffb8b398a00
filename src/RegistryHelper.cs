using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security;


using System.Globalization;

namespace FMUpdater
{
    class RegistryHelper
    {
        private RegistryHelper()
        {
        }

        internal static bool RegistryPermission
        {
            get
            {
                // return true on all platforms
                return true;
            }
        }

        internal static bool DoesWow6432NodeExist
        {
            get
            {
                using (RegistryKey l_rkWow6432Node = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node", false))
                {
                    if (l_rkWow6432Node == null)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// regPath and regPathWow6432 are format strings with {0} filled by key. The fallback path
        /// regPathWow6432 is tried when regPath does not open.
        /// </summary>
        internal static RegistryKey GetHklmKey(string regPath, string regPathWow6432,
            string key, bool writable)
        {
            string keyPath = String.Format(CultureInfo.InvariantCulture, regPath, key);
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(keyPath, writable);

            // next line for .NET 64 bit OS
            if (registryKey == null)
            {
                // found this on a .NET 64 bit OS
                registryKey = Registry.LocalMachine.OpenSubKey(String.Format
                    (CultureInfo.InvariantCulture, regPathWow6432, key), writable);
            }

            // Returns null when neither path opens; callers must check before reading values.
            if (registryKey == null)
                Switcher.Write("Cannot open the following registry key " + keyPath + "\r\n");
            return registryKey;
        }

        /// <summary>
        /// Despite the name, this only reports whether an InstallRoot key exists for 15.0, 14.0 or
        /// 12.0, tried newest first. version is set to the first hit and stays "" when none is
        /// found.
        /// </summary>
        internal static bool IsExcel64bit(out string version)
        {
            string[] versions = new string[] { StaticStrings.Office15, StaticStrings.Office14, StaticStrings.Office12 };
            version = "";

            string excelInstallRoot = null;
            foreach (string v in versions)
            {
                excelInstallRoot = String.Format(CultureInfo.InvariantCulture, StaticStrings.ExcelInstallRoot, v);
                
                // Only the key's existence matters here.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(excelInstallRoot, false);
                if (rk != null)
                {
                    rk.Close();
                    version = v;
                    Switcher.Write("IsExcel64bit: True");
                    return true;
                }
            }

            Switcher.Write("IsExcel64bit: False");
            return false;
        }
        /// <summary>
        /// regPath and writable are not read. The vendor key under SOFTWARE wins, and
        /// regPathWow6432 is used only when it is absent.
        /// </summary>
        internal static string GetFMLocation(string regPath, string regPathWow6432, bool writable)
        {
            string fmLocation = "";
            RegistryKey k = Registry.LocalMachine;
            RegistryKey rkSoftware = k.OpenSubKey(@"SOFTWARE\GARRETRA Institute Inc.");
            RegistryKey rkKey = null;
            if (rkSoftware != null)
                rkKey = rkSoftware.OpenSubKey("Financial Management Add-In for Microsoft Office\\5.3");

            if (rkKey == null)
                rkKey = k.OpenSubKey(regPathWow6432);

            if (rkKey != null)
            {
                // An empty string is returned when no key opens or InstallLocation is missing.
                fmLocation = rkKey.GetValue("InstallLocation", "").ToString();
            }
            return fmLocation;
        }

        /// <summary>
        /// Only the 15.0 InstallRoot is consulted; other Office versions yield an empty string.
        /// </summary>
        internal static string GetExcelInstallLocation()
        {
            string excelInstallLocation = "";
            RegistryKey k = Registry.LocalMachine;  // HKLM
            RegistryKey rkSoftware = k.OpenSubKey(@"SOFTWARE\MicroSoft\Office");
            if (rkSoftware != null)
            {
                string keyPath = @"15.0\Excel\InstallRoot";
                RegistryKey rk = rkSoftware.OpenSubKey(keyPath);
                if (rk != null)
                {
                    excelInstallLocation = rk.GetValue("Path", "").ToString();



                    try
                    {

                        Switcher.Write("INFO: office install path is as follows: " + excelInstallLocation);
                    }
                    catch { }
                }
                else
                {
                    Switcher.Write("Office Install not found. Registry value not found: SOFTWARE\\MicroSoft\\Office\\" + keyPath);
                }
            }
            else
            {
                Switcher.Write("Office install not found. HKLM not available");
            }
            return excelInstallLocation;
        }

        // param keyPath      - !!! Correct case is required. Read the docs!
        //       keyName ***Name must appear exactly as typed. Capitalization is important***
        // returns null if the value isn't present.
        internal static string GetHKLMRegistryValue(string keyPath, string wowKeyPath, string keyName)
        {
            RegistryKey l_rkBase = Registry.LocalMachine;
            if (l_rkBase == null)
            {
                Switcher.Write(Properties.Resources.NoRegistryPermission);
                return null;
            }

            // Read the following MSDN article before formatting the registry key name.
            // http://msdn.microsoft.com/msdnmag/issues/04/09/NETMatters/
            RegistryKey l_rkInstallLocation = l_rkBase.OpenSubKey(keyPath);

            if (l_rkInstallLocation != null)
            {
                return l_rkInstallLocation.GetValue(keyName)?.ToString();
            }

            l_rkInstallLocation = l_rkBase.OpenSubKey(wowKeyPath);

            if (l_rkInstallLocation != null)
                return l_rkInstallLocation.GetValue(keyName)?.ToString();
            else
            {
                //For .NET 4.0. 
                //After the migration to .NET 4.0 assemblies which have platform target x86 will run in WOW64
                //When a 32-bit process is running it sees the HKLM/HKCU redirected registry hives. Path to the
                //specific keys is HKCUSoftwareWow6432NodeCompany Name when process accesses
                //RegistryHive.CurrentUser/Registry.CurrentUser or
                //HKLMSoftwareWow6432NodeCompany Name when process accesses RegistryHive.LocalMachine/Registry.LocalMachine
                return (string)GetHKLMRegVal(keyPath, wowKeyPath, keyName);
            }
        }
        /// <summary>
        /// Opens the 64-bit view on a 64-bit OS so a 32-bit process can reach keys that WOW64 would
        /// otherwise redirect. If that fails, keyPath is retried in the 32-bit view, but only on a
        /// 64-bit OS with a non-null wowKeyPath. Returns null when nothing opens or the value is
        /// absent.
        /// </summary>
        private static object GetHKLMRegVal(string keyPath, string wowKeyPath, string keyName)
        {
            RegistryKey rkBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                (Environment.Is64BitOperatingSystem ?
                                RegistryView.Registry64 :
                                RegistryView.Registry32));
            RegistryKey rkInstallLocation = rkBase.OpenSubKey(keyPath);
            if (rkInstallLocation == null)
            {
                rkBase = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                if (Environment.Is64BitOperatingSystem && wowKeyPath != null)
                {
                    rkInstallLocation = rkBase.OpenSubKey(keyPath);
                    if (rkInstallLocation == null)
                        return null;
                }
                else
                    return null;
            }

            return rkInstallLocation.GetValue(keyName);
        }
    }
}
