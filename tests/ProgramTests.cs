/*
 * Runs the built uninstaller bundle as a separate process against a throwaway temp tree and the
 * real HKCU uninstall key, then checks exit codes, registry values and what is left on disk. Each
 * test instance gets its own root holding an install folder with a copy of the bundle, a data
 * folder with one file and a fake shortcut, and the constructor deletes any leftover key first.
 * Run starts the program with the stubs folder on PATH and TMPDIR set to root, so helper copies
 * land where Dispose removes them. Register and RunStage2 build the argument lines, and
 * AssertAllRemoved waits for the detached helper before checking.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// All tests share the one uninstall key under HKCU.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TRCCCAP.Uninstall.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Cleared in the constructor and read back by GetValue and KeyExists; Dispose leaves it,
        /// so the next constructor cleans up.
        /// </summary>
        private const string UninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\TRCCCAP";

        private readonly string root;
        private readonly string bundle;
        private readonly string stubs;
        /// <summary>
        /// Not readonly because the trailing-backslash case of UninstallRemovesEverything renames
        /// these folders and moves the exe.
        /// </summary>
        private string installDir;
        private string dataDir;
        private readonly string shortcut;
        private string exePath;

        public ProgramTests()
        {
            // The tests run from tests/bin/<Configuration>/net48; the build puts the bundle in
            // src/bin/<Configuration>/bundle.
            DirectoryInfo config = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent;
            // From tests/bin/Debug/net48, config is Debug and three more Parent steps reach the
            // repo root; config.Name keeps the bundle from the same configuration.
            string repo = config.Parent.Parent.Parent.FullName;
            bundle = Path.Combine(repo, "src", "bin", config.Name, "bundle", "TRCCCAP.Uninstall.exe");
            stubs = Path.Combine(repo, "stubs");

            // The "N" format is 32 hex digits without hyphens, giving each test a fresh root.
            root = Path.Combine(Path.GetTempPath(), "TRCCCAP_Test_" + Guid.NewGuid().ToString("N"));
            installDir = Path.Combine(root, "inst");
            dataDir = Path.Combine(root, "data");
            shortcut = Path.Combine(root, "TRCCCAP.lnk");
            Directory.CreateDirectory(installDir);
            Directory.CreateDirectory(dataDir);
            File.WriteAllText(Path.Combine(dataDir, "settings.ini"), "x");
            File.WriteAllText(shortcut, "x");
            exePath = Path.Combine(installDir, "TRCCCAP.Uninstall.exe");
            File.Copy(bundle, exePath);

            // Passing false means a missing key is not an error.
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKeyPath, false);
        }

        public void Dispose()
        {
            // Errors are swallowed so a file still in use cannot fail the test.
            try { Directory.Delete(root, true); } catch { }
        }

        private int Run(string exe, string args, out string output, string workDir = null)
        {
            ProcessStartInfo psi = new ProcessStartInfo(exe, args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.WorkingDirectory = workDir ?? root;
            // The helper copy and the scripts go to the program's temp folder, kept inside root.
            psi.EnvironmentVariables["TMPDIR"] = root;
            // The stubs come first so they shadow any same-named program later on PATH.
            psi.EnvironmentVariables["PATH"] = stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process p = Process.Start(psi))
            {
                // Output is read to the end before waiting, so a full pipe cannot block the child
                // while the test waits on it.
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        private int Run(string args)
        {
            string output;
            return Run(exePath, args, out output);
        }

        private int Register()
        {
            // Doubled backslashes reach the program as one; a trailing one then cannot escape the quote.
            return Run("/register \"" + installDir.Replace("\\", "\\\\") + "\" \"" + dataDir.Replace("\\", "\\\\") + "\" \"" + shortcut + "\"");
        }

        // Registers, then starts a copy of the bundle outside InstallDir as the stage-2 helper.
        private int RunStage2(string paths)
        {
            // Registration must succeed first so the stage-2 helper can fall back on the stored
            // values.
            Assert.Equal(0, Register());
            string helper = Path.Combine(root, "helper.exe");
            File.Copy(bundle, helper);
            string output;
            return Run(helper, "/uninstall2 " + paths, out output);
        }

        private object GetValue(string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(UninstallKeyPath, false))
            {
                return k == null ? null : k.GetValue(name);
            }
        }

        private bool KeyExists()
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(UninstallKeyPath, false))
            {
                return k != null;
            }
        }

        private void AssertAllRemoved()
        {
            // The helper finishes after the process that started it has exited.
            for (int i = 0; i < 100 && (Directory.Exists(installDir) || KeyExists()); i++)
            {
                Thread.Sleep(200);
            }
            Assert.False(File.Exists(shortcut));
            Assert.False(Directory.Exists(dataDir));
            Assert.False(Directory.Exists(installDir));
            Assert.False(KeyExists());
        }

        [Fact]
        public void NoArgumentsPrintsUsage()
        {
            string output;
            // An empty argument line must print usage and exit with code 2.
            Assert.Equal(2, Run(exePath, "", out output));
            Assert.Contains("Usage:", output);
            Assert.Contains("TRCCCAP.Uninstall.exe /uninstall", output);
        }

        [Fact]
        public void RegisterWritesUninstallEntry()
        {
            string trcc = Path.Combine(installDir, "TRCC.exe");
            File.WriteAllText(trcc, "x");

            Assert.Equal(0, Register());

            Assert.Equal("TRCCCAP", GetValue("DisplayName"));
            Assert.Equal(installDir, GetValue("InstallLocation"));
            // The exe path is quoted so spaces in it survive when the command line is split.
            Assert.Equal("\"" + exePath + "\" /uninstall", GetValue("UninstallString"));
            Assert.Equal(installDir, GetValue("TRCCCAP_InstallDir"));
            Assert.Equal(dataDir, GetValue("TRCCCAP_DataDir"));
            Assert.Equal(shortcut, GetValue("TRCCCAP_Shortcut"));
            // The ",0" suffix selects the first icon in the file; TRCC.exe wins over the
            // uninstaller.
            Assert.Equal(trcc + ",0", GetValue("DisplayIcon"));
        }

        [Fact]
        public void RegisterWithFewerPathsExits2()
        {
            Assert.Equal(2, Run("/register"));
            Assert.Equal(2, Run("/register \"" + installDir + "\" \"" + dataDir + "\""));
            // Neither short form may create the key.
            Assert.False(KeyExists());
        }

        [Fact]
        public void DisplayIconFallsBackToAnotherExeThenToOwnPath()
        {
            // Given as ".", the folder lists the uninstaller under another spelling of its own
            // path, which must still be skipped.
            string output;
            // Run from installDir with "." as the folder, the only exe found is the uninstaller
            // itself, so the icon falls back to exePath.
            Assert.Equal(0, Run(exePath, "/register . \"" + dataDir + "\" \"" + shortcut + "\"", out output, installDir));
            Assert.Equal(exePath + ",0", GetValue("DisplayIcon"));

            string app = Path.Combine(installDir, "App.exe");
            File.WriteAllText(app, "x");
            // With App.exe present, a fresh registration must pick it instead.
            Assert.Equal(0, Register());
            Assert.Equal(app + ",0", GetValue("DisplayIcon"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("\\")]
        public void UninstallRemovesEverything(string end)
        {
            // Folder paths ending in a backslash must reach the helper unchanged. Mono cannot
            // start a program from a path that holds a backslash, so that uninstaller runs from root.
            if (end.Length > 0)
            {
                // On Mono the backslash is just part of the name, so "inst" becomes a folder whose
                // name ends in one.
                Directory.Move(installDir, installDir + end);
                Directory.Move(dataDir, dataDir + end);
                installDir += end;
                dataDir += end;
                // The copy left inside the renamed folder is not used; this one runs from root.
                exePath = Path.Combine(root, "TRCCCAP.Uninstall.exe");
                File.Copy(bundle, exePath);
            }
            Assert.Equal(0, Register());

            Assert.Equal(0, Run("/uninstall"));

            // Exactly one helper copy must appear in root, the folder given as TMPDIR.
            Assert.Single(Directory.GetFiles(root, "TRCCCAP_Uninstall_Helper_*.exe"));
            AssertAllRemoved();
        }

        [Fact]
        public void UninstallEndsRunningApp()
        {
            Assert.Equal(0, Register());
            string trcc = Path.Combine(root, "TRCC");
            // A copy of sleep named TRCC stands in for the app and would otherwise run for 30
            // seconds.
            File.Copy("/bin/sleep", trcc);
            using (Process app = Process.Start(trcc, "30"))
            {
                Assert.Equal(0, Run("/uninstall"));

                // The app must have ended within 5 seconds, long before its sleep would finish.
                Assert.True(app.WaitForExit(5000));
            }
        }

        [Fact]
        public void Stage2RemovesEverything()
        {
            // Arguments are install folder, data folder, shortcut and the uninstaller path, in
            // that order.
            Assert.Equal(0, RunStage2("\"" + installDir + "\" \"" + dataDir + "\" \"" + shortcut + "\" \"" + exePath + "\""));

            AssertAllRemoved();
        }

        [Fact]
        public void Stage2TakesEmptyPathsFromRegistry()
        {
            // The first three are empty, so stage 2 must take those paths from the values Register
            // stored.
            Assert.Equal(0, RunStage2("\"\" \"\" \"\" \"" + exePath + "\""));

            AssertAllRemoved();
        }
    }
}
