using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Add2Printer.Settings;
using Microsoft.Win32;
using Xunit;

namespace CydaLia.Tests
{
    /// <summary>
    /// Starts the built launcher as its users do, `mono CydaLia.exe <version>` with MONO_IOMAP=all in a
    /// freshly laid package folder, as root, and reads what it did: the folders under /AddAdd/<version>/,
    /// the values under LocalMachine\Software\Add2PaperClient and the print client stand-in's calls.
    /// One class, so the tests that share those values run one after another.
    /// Mono keeps a process's view of a registry key while a handle to it is open, so each read and write
    /// here, ClientSettings' own included, opens the key anew and sees what the launcher recorded.
    /// </summary>
    public class LauncherTests
    {
        private static readonly string binDir = AppDomain.CurrentDomain.BaseDirectory;

        private static string PackageFolders(string version)
        {
            return Path.Combine(Path.GetTempPath(), "CydaLia.Tests", version);
        }

        private static string LayPackageFolder(string version)
        {
            string folder = Path.Combine(PackageFolders(version), Guid.NewGuid().ToString("N"));
            foreach (string deploy in new[] { "DeployX86", "DeployX64" })
            {
                Directory.CreateDirectory(Path.Combine(folder, deploy));
                File.Copy(Path.Combine(binDir, "Add2Printer.exe"), Path.Combine(folder, deploy, "Add2Printer.exe"));
            }
            File.Copy(Path.Combine(binDir, "CydaLia.exe"), Path.Combine(folder, "CydaLia.exe"));
            File.Copy(Path.Combine(binDir, "System.Deployment.dll"), Path.Combine(folder, "System.Deployment.dll"));
            return folder;
        }

        /// <summary>
        /// Runs the launcher of a new package folder in that folder or in the given working directory,
        /// then waits for the stand-in to record the expected number of calls there, and returns the folder.
        /// </summary>
        private static string Start(string version, int expectedCalls, string workingDirectory = null)
        {
            string folder = LayPackageFolder(version);
            workingDirectory = workingDirectory ?? folder;
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "CydaLia.exe") + "\" " + version);
            start.WorkingDirectory = workingDirectory;
            start.UseShellExecute = false;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // A message box then fails at once instead of waiting for a click.
            start.EnvironmentVariables.Remove("DISPLAY");
            using (Process launcher = Process.Start(start))
            {
                Assert.True(launcher.WaitForExit(60000), "the launcher did not exit");
                Assert.Equal(0, launcher.ExitCode);
            }
            for (int i = 0; i < 100 && Calls(workingDirectory).Length < expectedCalls; i++)
            {
                Thread.Sleep(100);
            }
            return folder;
        }

        private static string[] Calls(string folder)
        {
            string record = Path.Combine(folder, "Add2Printer.calls");
            return File.Exists(record) ? File.ReadAllLines(record) : new string[0];
        }

        /// <summary>
        /// Records both versions, whatever earlier starts left there.
        /// </summary>
        private static void Record(string deployed, string installed)
        {
            ClientSettings.Default.LastDeployedVersion = deployed;
            ClientSettings.Default.LastInstalledVersion = installed;
        }

        private static void Remove(string version)
        {
            foreach (string folder in new[] { "/AddAdd/" + version, PackageFolders(version) })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void FirstStartDeploysAlwaysInstallsAndStartsTheClient()
        {
            Remove("7.0.0.1");
            try
            {
                // A fresh deploy installs even when the version is already recorded as installed.
                Record("7.0.0.0", "7.0.0.1");
                string folder = Start("7.0.0.1", 2);

                Assert.False(Directory.Exists(Path.Combine(folder, "DeployX86")));
                Assert.False(Directory.Exists(Path.Combine(folder, "DeployX64")));
                Assert.True(File.Exists("/AddAdd/7.0.0.1/DeployX86/Add2Printer.exe"));
                Assert.True(File.Exists("/AddAdd/7.0.0.1/DeployX64/Add2Printer.exe"));
                Assert.Equal(new[] { "Add2Printer.exe install 7.0.0.1", "Add2Printer.exe" }, Calls(folder));
                Assert.Equal("7.0.0.1", ClientSettings.Default.LastDeployedVersion);
                Assert.Equal("7.0.0.1", ClientSettings.Default.LastInstalledVersion);
            }
            finally
            {
                Remove("7.0.0.1");
            }
        }

        [Fact]
        public void ElevatedRelaunchInTheSystemFolderDeploysFromThePackageFolder()
        {
            Remove("7.0.0.4");
            try
            {
                string system = Directory.CreateDirectory(Path.Combine(PackageFolders("7.0.0.4"), "system")).FullName;
                string folder = Start("7.0.0.4", 2, system);

                Assert.False(Directory.Exists(Path.Combine(folder, "DeployX86")));
                Assert.True(File.Exists("/AddAdd/7.0.0.4/DeployX64/Add2Printer.exe"));
                Assert.Equal(new[] { "Add2Printer.exe install 7.0.0.4", "Add2Printer.exe" }, Calls(system));
            }
            finally
            {
                Remove("7.0.0.4");
            }
        }

        [Fact]
        public void StartForTheInstalledVersionOnlyStartsTheClient()
        {
            Remove("7.0.0.2");
            try
            {
                Start("7.0.0.2", 2);
                string folder = Start("7.0.0.2", 1);

                Assert.True(Directory.Exists(Path.Combine(folder, "DeployX86")));
                Assert.True(Directory.Exists(Path.Combine(folder, "DeployX64")));
                Assert.Equal(new[] { "Add2Printer.exe" }, Calls(folder));
            }
            finally
            {
                Remove("7.0.0.2");
            }
        }

        [Fact]
        public void StartForADeployedButNotInstalledVersionInstallsAgain()
        {
            Remove("7.0.0.3");
            try
            {
                Start("7.0.0.3", 2);
                Record("7.0.0.3", "7.0.0.0");
                string folder = Start("7.0.0.3", 2);

                Assert.True(Directory.Exists(Path.Combine(folder, "DeployX86")));
                Assert.True(Directory.Exists(Path.Combine(folder, "DeployX64")));
                Assert.Equal(new[] { "Add2Printer.exe install 7.0.0.3", "Add2Printer.exe" }, Calls(folder));
                Assert.Equal("7.0.0.3", ClientSettings.Default.LastInstalledVersion);
            }
            finally
            {
                Remove("7.0.0.3");
            }
        }

        [Fact]
        public void ClientSettingsStoreBoolsAsDwordsAndReadDefaultsOnAnyFailure()
        {
            ClientSettings.Default.Shortcut = true;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\\\Add2PaperClient"))
            {
                Assert.Equal(1, key.GetValue("Shortcut"));
            }
            Assert.True(ClientSettings.Default.Shortcut);
            ClientSettings.Default.Shortcut = false;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\\\Add2PaperClient"))
            {
                Assert.Equal(0, key.GetValue("Shortcut"));
            }
            Assert.False(ClientSettings.Default.Shortcut);

            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\\\Add2PaperClient"))
            {
                key.SetValue("SpoolServerPort", "9100");
                key.DeleteValue("ClientID", false);
                key.DeleteValue("Delayed", false);
            }
            Assert.Equal(0, ClientSettings.Default.SpoolServerPort);
            Assert.Null(ClientSettings.Default.ClientID);
            Assert.False(ClientSettings.Default.Delayed);
        }
    }
}
