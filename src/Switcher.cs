/*
 * Drives the update. Run uppercases the arguments, reads the add-in install folder from HKLM and
 * checks that the .xla is there, then finds the Excel install folder and copies the .xla into its
 * Library subfolder. It then runs FMRegisterUtility.exe with INSTALL53 SILENT and registers the
 * copied .xla through Excel COM automation. A missing value, a missing file or a failed copy ends
 * Run with a logged message, while the child's exit code and registerXla's result are only logged.
 * All output goes through the static Write, which echoes to the console unless SILENT was given
 * and always writes to the FMLog file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32; // registry access for Install Locations
using System.IO;
using System.Diagnostics;
using Excel = Microsoft.Office.Interop.Excel;
using System.Reflection;
using Microsoft.Win32.SafeHandles;
using System.ComponentModel;
using System.Runtime.InteropServices;

using System.Globalization;

namespace FMUpdater
{
    class Switcher
    {
        // These flags must be static to control the message mechanism.
        private static bool s_SilentMode;
        public static bool s_DebugMode;
        private bool m_InitializationNeedsToRun;


        #region Constructors

        internal Switcher()
        {

        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Every step reports through Write; anything not caught by an inner handler lands in the
        /// outer catch, which logs UnexpectedError and the full exception text, so Run itself
        /// returns normally on every path.
        /// </summary>
        public void Run(string[] commandLineArgs)
        {
            try
            {
                List<string> commandLineList = new List<string>();
                foreach (string s in commandLineArgs)
                {
                    // Uppercasing with the invariant culture makes switch matching
                    // case-insensitive: silent, Silent and SILENT all match. The echo below still
                    // prints the arguments as typed.
                    commandLineList.Add(s.ToUpper(CultureInfo.InvariantCulture));
                }

                // - echo the command line args
                try
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (string s in commandLineArgs)
                    {
                        sb.Append(s + " ");
                    }
                    // This runs before SILENT is parsed, so the argument echo reaches the console
                    // even in silent mode.
                    Switcher.Write("INFO: Command arguments: " + sb.ToString());
                }
                catch
                {
                }


                if (commandLineList.Contains("SILENT")) s_SilentMode = true;

                if (commandLineList.Contains("DEBUG")) s_DebugMode = true;

                Switcher.Write("INFO: Initialization");
                Switcher.Write(String.Empty);

                // Help is shown only when it is the sole argument; HELP combined with any other
                // switch falls through to a normal run.
                if ((commandLineList.Count == 1) &&
                    (commandLineList.Contains("HELP") || commandLineList.Contains("?")))
                {
                    Switcher.Write(Properties.Resources.Usage);
                    return;
                }


                if (m_InitializationNeedsToRun)
                {
                    Switcher.Write("----------------------------------------------------------------------");
                    Switcher.Write(Properties.Resources.NeedToFinishInitialization);
                    Switcher.Write("----------------------------------------------------------------------");
                }


                // Get install location from registry
                string fmDir = null;
                string fmXla = null;

                /////////////////////////////////////////////////
                fmDir = RegistryHelper.GetHKLMRegistryValue(StaticStrings.HKLMFMInstallRoot,
                StaticStrings.HKLMFMInstallRoot_Wow6432Node,
                StaticStrings.InstallLocation);

                System.Diagnostics.Debug.Assert(fmDir != null);
                // Null means the key or value could not be read; an empty string is treated the
                // same, as the add-in not being installed.
                if (fmDir == null || fmDir.Length < 1)
                {
                    Switcher.Write(FMUpdater.Properties.Resources.AddinNotFound);
                    return;
                }
                else
                {
                    Switcher.Write("FM install location: " + fmDir);
                }

                // Get address of .xla
                fmXla = Path.Combine(fmDir, StaticStrings.FmXlaName);

                // The .xla must exist in the install folder before anything is copied or launched.
                if (!File.Exists(fmXla))
                {
                    Switcher.Write(FMUpdater.Properties.Resources.XlaNotFound);
                    return;
                }

                string excelInstallFolder = null;

                /////////////////////////////////////////////////
                excelInstallFolder = RegistryHelper.GetHKLMRegistryValue(StaticStrings.HKLMExcelInstallRoot,
                StaticStrings.HKLMExcelInstallRoot_Wow6432Node,
                StaticStrings.Path);

                System.Diagnostics.Debug.Assert(excelInstallFolder != null);
                if (excelInstallFolder == null || excelInstallFolder.Length < 1)
                {
                    Switcher.Write(Properties.Resources.OfficeFolderNotFound);
                    return;
                }
                else
                {
                    Switcher.Write("Office install path is as follows: " + excelInstallFolder);
                }



                // Get address of office
                string officeLocation = null;

                // Union current fmXla and the libary path from the regentry.
                officeLocation = System.IO.Path.Combine(excelInstallFolder, "Library");

                // For example, an Excel folder of X:\Office\ yields X:\Office\Library\ followed by
                // the FmXlaName file name.
                officeLocation = System.IO.Path.Combine(officeLocation, StaticStrings.FmXlaName);

                try
                {
                    // Overwrite is true, so a copy left by an earlier run is replaced. A failed
                    // copy ends Run before either registration step.
                    File.Copy(fmXla, officeLocation, true);
                }
                catch(System.Exception ex)
                {
                    Switcher.Write("Exception during copy of " + fmXla + 
                        "to " + officeLocation 
                        + " The exception follows " 
                        + ex.Message);
                    return;
                }
                Switcher.Write("INFO: " + fmXla + " copied to " + officeLocation + ".");


                // Call FMRegApp
                ProcessStartInfo psi = new ProcessStartInfo(
                                                    Path.Combine(fmDir, 
                                                     StaticStrings.FmRegApp),
                                                     "INSTALL53 SILENT");
                // Output is redirected and read to its end, so a child that fills the pipe buffer
                // cannot block WaitForExit.
                psi.RedirectStandardOutput = true;
                // Must be false for standard output redirection to be allowed.
                psi.UseShellExecute = false;

                Process p = Process.Start(psi);
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();

                // ExitCode is read before Dispose releases the process object. The code is only
                // logged, so a failing utility does not stop the .xla registration.
                int regCode = p.ExitCode;
                p.Dispose();

                Switcher.Write("FMRegisterUtility.exe exited with the following code "
                    + regCode.ToString()
                    );

                // Now call register XLA on officeLocation.
                int xlaReturnCode = registerXla(officeLocation);

                Switcher.Write("RegisterXla exited with the following code "
                                   + xlaReturnCode.ToString()
                                   );

                Switcher.Write(Properties.Resources.SuccessfulCompletion);
            }
            catch (Exception ex)
            {
                Switcher.Write(Properties.Resources.UnexpectedError);
                Switcher.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Starts a new instance of the COM class given by the CLSID, cast to Excel.Application,
        /// and adds a blank workbook. It then adds the file as an add-in with the copy flag set,
        /// marks it installed and quits. Returns 0 on success, or 1 after logging any exception.
        /// </summary>
        private int registerXla(string strExcelAddInFilename)
        {
            try
            {
                Excel.Application app =
                (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(
                Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));
                app.Workbooks.Add(Missing.Value);
                Excel.AddIn addIn = app.AddIns.Add(strExcelAddInFilename, true);
                addIn.Installed = true;
                app.Quit();
                // Releasing the COM reference and dropping the variable, then collecting twice
                // with finalizers run in between, lets the automation process exit once no
                // references remain.
                NAR(app);
                app = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch (Exception e)
            {
                Switcher.Write(Properties.Resources.UnexpectedError);
                Switcher.Write("Exception within registerXla");
                Switcher.Write(e.ToString());
                return 1;
            }
            return 0;
        }


        // cleanup.
        protected void NAR(object o)
        {
            try
            {
                // A null object is ignored; ReleaseComObject decrements the runtime callable
                // wrapper's reference count.
                if (o != null)
                    Marshal.ReleaseComObject(o);   // disconnect from unmanged object.
            }
            finally
            {
                o = null;
            }
        }

        /// <summary>
        /// s_SilentMode only suppresses the console echo; every message is also written to the log
        /// file through FMLog, in either mode.
        /// </summary>
        internal static void Write([Localizable(false)]string text)
        {
            if (!s_SilentMode) Console.WriteLine(text);
            Switcher.FMLog.WriteLine(text);
        }
        /// <summary>
        /// A single static log shared by all callers, including RegistryHelper. As a static field
        /// initializer, it is created, deleting any old FMUpdater.log, before the first Write
        /// reaches it.
        /// </summary>
        public static TraceBot FMLog = new TraceBot();
        #endregion
    }
}
