using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace FMUpdater.Tests
{
    /// <summary>
    /// Each test runs the built FMUpdater.exe under mono in its own working folder, with its own
    /// Mono registry, set up by the installers' stand-in stubs/install.sh.
    /// </summary>
    public class FMUpdaterTests : IDisposable
    {
        /// <summary>
        /// Climbs four levels from the test output folder to the repository root, and every stub
        /// and exe path is built from it.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        static readonly string Exe = Path.Combine(Root, "src/bin/Debug/net48/FMUpdater.exe");
        /// <summary>
        /// Loads the updater's assembly into the test process only to read its string resources,
        /// which Message looks up by name.
        /// </summary>
        static readonly ResourceManager Resources = new ResourceManager("FMUpdater.Properties.Resources", Assembly.LoadFrom(Exe));

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own GUID-named folder,
        /// which Dispose deletes recursively.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "FMUpdaterTests-" + Guid.NewGuid());
        string Registry => Path.Combine(dir, "registry");
        string AddinDir => Path.Combine(dir, "addin");
        string Xla => Path.Combine(AddinDir, "GARRETRA Financial Management Functions.xla");
        string Library => Path.Combine(dir, "Excel", "Library");
        string CopiedXla => Path.Combine(Library, "GARRETRA Financial Management Functions.xla");
        string UtilityArgs => Path.Combine(AddinDir, "FMRegisterUtility.args");
        /// <summary>
        /// Read anew on each access, so it must only be used after Run has returned.
        /// </summary>
        string Log => File.ReadAllText(Path.Combine(dir, "FMUpdater.log"));

        public FMUpdaterTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        static string Message(string name) => Resources.GetString(name);

        /// <summary>Runs a program in the test's folder and registry, and returns its console output.</summary>
        string Execute(string fileName, string arguments)
        {
            var psi = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Points mono's registry emulation at the test folder, so the keys that install.sh
            // writes are the ones the updater reads.
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            psi.EnvironmentVariables["LD_LIBRARY_PATH"] = Path.Combine(Root, "stubs/lib");
            using (var p = Process.Start(psi))
            {
                // Reading stdout asynchronously before waiting keeps a child with large output
                // from blocking on a full pipe while this thread waits for it to exit.
                var output = p.StandardOutput.ReadToEndAsync();
                // A child that runs past 60 seconds is killed and fails the test. Every program
                // started here, the updater on its error paths included, must exit with code 0.
                bool exited = p.WaitForExit(60000);
                if (!exited) p.Kill();
                Assert.True(exited, fileName + " did not exit");
                Assert.Equal(0, p.ExitCode);
                return output.Result;
            }
        }

        void Install(string xlaContent = "xla")
        {
            Execute("bash", $"\"{Root}/stubs/install.sh\" addin Excel");
            // Null leaves the add-in folder without an xla, and an empty string writes an empty
            // one.
            if (xlaContent != null) File.WriteAllText(Xla, xlaContent);
        }

        string Run(string arguments = "") => Execute("mono", $"\"{Exe}\" {arguments}");

        static string WithoutStandIn(string output) =>
            string.Join("\n", output.Split('\n').Where(l => !l.StartsWith("Excel stand-in:"))).TrimEnd('\n');

        [Fact]
        public void HelpPrintsUsageOnlyAndLogsIt()
        {
            Install();
            string output = Run("HELP");

            Assert.Contains(Message("Usage"), output);
            Assert.DoesNotContain("install location", output);
            Assert.False(File.Exists(CopiedXla));
            Assert.Equal(output.TrimEnd('\n'), Log.TrimEnd('\n'));
        }

        [Fact]
        public void UpdateCopiesRegistersAndEnablesTheXla()
        {
            Install();
            string output = Run();

            Assert.Equal("xla", File.ReadAllText(CopiedXla));
            Assert.Equal("INSTALL53 SILENT", File.ReadAllText(UtilityArgs));
            Assert.Contains("FMRegisterUtility.exe exited with the following code 0\n", output);
            Assert.Contains("Excel stand-in: Workbooks.Add: workbook 1 added\n", output);
            Assert.Contains("Excel stand-in: AddIns.Add: add-in added: " + CopiedXla + "\n", output);
            Assert.Contains("Excel stand-in: AddIn.Installed = True: " + CopiedXla + "\n", output);
            Assert.Contains("RegisterXla exited with the following code 0\n" + Message("SuccessfulCompletion"), output);
            Assert.Equal(WithoutStandIn(output), Log.TrimEnd('\n'));
        }

        [Fact]
        public void UtilityThatWritesMuchOutputDoesNotHangTheUpdate()
        {
            Install();
            string utility = Path.Combine(AddinDir, "FMRegisterUtility.exe");
            // A script that writes 1,000,000 zero bytes replaces the utility. The update must
            // still finish, which requires the updater to drain the utility's output.
            File.WriteAllText(utility, "#!/bin/sh\nhead -c 1000000 /dev/zero\n");
            Execute("chmod", $"+x \"{utility}\"");
            string output = Run();

            Assert.Contains("FMRegisterUtility.exe exited with the following code 0\n", output);
            Assert.EndsWith(Message("SuccessfulCompletion") + "\n", output);
        }

        [Fact]
        public void SilentUpdateWritesOnlyTheArgumentsLineToTheConsole()
        {
            Install();
            string output = Run("SILENT");

            // In SILENT mode only the arguments line, with its trailing space, reaches the
            // console, while the log keeps the full progress.
            Assert.Equal("INFO: Command arguments: SILENT ", WithoutStandIn(output));
            Assert.Contains("Excel stand-in: AddIn.Installed = True: " + CopiedXla, output);
            Assert.Contains("FMRegisterUtility.exe exited with the following code 0", Log);
            Assert.Contains("RegisterXla exited with the following code 0", Log);
            Assert.Contains(Message("SuccessfulCompletion"), Log);
        }

        [Fact]
        public void NoAddinKeyEndsInAddinNotFound()
        {
            Assert.EndsWith(Message("AddinNotFound") + "\n", Run());
        }

        [Fact]
        public void AddinKeyWithoutItsValueEndsInAddinNotFound()
        {
            Install();
            // Deleting values.xml leaves the key's folder but removes its values.
            File.Delete(Path.Combine(Registry, "LocalMachine/software/garretra institute inc./" +
                "financial management add-in for microsoft office/5.3/values.xml"));

            Assert.EndsWith(Message("AddinNotFound") + "\n", Run());
        }

        [Fact]
        public void AddinFolderWithoutXlaEndsInXlaNotFound()
        {
            Install(xlaContent: null);

            Assert.EndsWith(Message("XlaNotFound") + "\n", Run());
        }

        [Fact]
        public void NoExcelKeyEndsInOfficeFolderNotFound()
        {
            Install();
            Directory.Delete(Path.Combine(Registry, "LocalMachine/software/microsoft"), true);

            Assert.EndsWith(Message("OfficeFolderNotFound") + "\n", Run());
        }

        [Fact]
        public void CopyFailureIsLoggedAndStopsBeforeTheUtility()
        {
            Install();
            // Without the Library folder the copy fails, and the missing arguments file shows that
            // the run stopped before the utility.
            Directory.Delete(Library);
            string output = Run();

            Assert.Contains("Exception during copy of " + Xla, output);
            Assert.Contains("Exception during copy of " + Xla, Log);
            Assert.False(File.Exists(UtilityArgs));
            Assert.DoesNotContain(Message("SuccessfulCompletion"), output);
        }

        [Fact]
        public void RegistrationFailureInsideExcelIsLoggedAndTheRunGoesOn()
        {
            Install(xlaContent: "");
            string output = Run();

            Assert.Contains("Exception within registerXla\nSystem.Runtime.InteropServices.COMException", output);
            Assert.Contains("RegisterXla exited with the following code 1\n" + Message("SuccessfulCompletion"), output);
        }

        [Fact]
        public void OtherExceptionEndsInUnexpectedError()
        {
            Install();
            // Starting the missing utility throws a Win32Exception, which the updater reports as
            // UnexpectedError.
            File.Delete(Path.Combine(AddinDir, "FMRegisterUtility.exe"));
            string output = Run();

            Assert.Contains(Message("UnexpectedError") + "\nSystem.ComponentModel.Win32Exception", output);
            Assert.DoesNotContain(Message("SuccessfulCompletion"), output);
        }
    }
}
