/*
 * Holds the compile-time constants the updater shares: file names, HKLM registry paths with
 * matching Wow6432Node variants, registry value names, Office version strings and config-file
 * tags. RegistryHelper opens the plain path first and falls back to its Wow6432Node twin, so each
 * pair must name the same key as seen from the 64-bit and 32-bit views. Members are read directly
 * as StaticStrings.Name.
 */
using System;

namespace FMUpdater
{
    class StaticStrings
    {
        // Filenames
        internal const string FmXlaName = "GARRETRA Financial Management Functions.xla";
        internal const string FmRegApp = "FMRegisterUtility.exe";
        internal const string FmToolApp = "ExcelAddinTool.exe";
        internal const string Excel = "Excel";
        internal const string Version53 = "5.3";
        internal const string Version54 = "5.4";
        /// <summary>
        /// Points at Version54, while the add-in install-root paths below are built from Version53,
        /// so changing this constant does not move those registry paths.
        /// </summary>
        internal const string CurrentVersion = Version54;

        // Path to Install Location entry in registry.
        internal const string HKLMFMInstallRoot = @"SOFTWARE\GARRETRA Institute Inc." +
            @"\Financial Management Add-In for Microsoft Office\"+ Version53;

        /// <summary>
        /// The same key as HKLMFMInstallRoot under the 32-bit view of a 64-bit Windows;
        /// GetHKLMRegistryValue opens it only after the plain path fails to open.
        /// </summary>
        internal const string HKLMFMInstallRoot_Wow6432Node = @"SOFTWARE\Wow6432Node\GARRETRA Institute Inc." +
            @"\Financial Management Add-In for Microsoft Office\" + Version53;

        /// <summary>
        /// Fixed to Office 15.0; Run reads its Path value to find the Excel folder whose Library
        /// subfolder receives the .xla.
        /// </summary>
        internal const string HKLMExcelInstallRoot = @"Software\Microsoft\Office"+
            @"\15.0\Excel\InstallRoot";

        internal const string HKLMExcelInstallRoot_Wow6432Node = @"Software\Wow6432Node\Microsoft\Office"+
            @"\15.0\Excel\InstallRoot";

        /// <summary>
        /// Value name read under the Excel InstallRoot key; its data is the folder Run combines
        /// with Library.
        /// </summary>
        internal const string Path = "Path";

        // Registry value to find fm install path.
        internal const string InstallLocation = "InstallLocation";

        // For writing the .net library location to the registry
        // respective keys
        internal const string CLSID = @"CLSID";
        internal const string CLSID_Wow6432Node = @"Wow6432Node\CLSID";
        internal const string Count = @"Count";
        internal const string PublicKey = @"PublicKey";
        internal const string Url = @"Url";
        internal const string LoadBehavior = @"LoadBehavior";
        internal const string CommandLineSafe = @"CommandLineSafe";
        internal const string Description = @"Description";
        internal const string FriendlyName = @"FriendlyName";
        internal const string Manifest = @"Manifest";
        internal const string Version = @"Version";
        internal const string RequireShutdownNotification = @"RequireShutdownNotification";
        internal const string InstallConfiguration = @"InstallConfiguration";

        // Excel registry locations -
        internal const string Office12UserSettings =
            @"Software\Microsoft\Office\12.0\User Settings\";
        internal const string Office14UserSettings =
           @"Software\Microsoft\Office\14.0\User Settings\";
        internal const string Office15UserSettings =
           @"Software\Microsoft\Office\15.0\User Settings\";

        internal const string Office12UserSettings_Wow6432Node =
            @"SOFTWARE\Wow6432Node\Microsoft\Office\12.0\User Settings";
        internal const string Office14UserSettings_Wow6432Node =
           @"SOFTWARE\Wow6432Node\Microsoft\Office\14.0\User Settings";
        internal const string Office15UserSettings_Wow6432Node =
           @"SOFTWARE\Wow6432Node\Microsoft\Office\15.0\User Settings";
        /// <summary>
        /// Format string whose {0} takes Office12, Office14 or Office15; for example, Office15
        /// yields Software\Microsoft\Office\15.0\Excel\InstallRoot, which IsExcel64bit probes from
        /// newest to oldest.
        /// </summary>
        internal const string ExcelInstallRoot =
            @"Software\Microsoft\Office\{0}\Excel\InstallRoot";
        internal const string ExcelInstallRoot_Wow6432Node =
            @"Software\Wow6432Node\Microsoft\Office\{0}\Excel\InstallRoot";
        internal const string Office12 = "12.0";
        internal const string Office14 = "14.0";
        internal const string Office15 = "15.0";
        internal const string Windir = "windir";
        internal const string DotNet = "v4.0.30319";

        // Config file
        internal const string ConfigFile = "FMRegisterUtilityOptions.xml";
        internal const string ConfigHeaderLocation = "Locations";
        internal const string ConfigInstallLocation = "Install";
        internal const string ConfigRegasmLocation = "Regasm";
        internal const string ConfigDotNetVersion = "DotNetVersion";
        internal const string ConfigCommentStart = "<!--";
        internal const string ConfigCommentEnd = "-->";

        /// <summary>
        /// Private so the class serves only as a constant holder and cannot be instantiated.
        /// </summary>
        private StaticStrings()
        {
        }
    }

}
