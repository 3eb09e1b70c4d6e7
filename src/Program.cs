/*
 * Command-line uninstaller with three modes chosen by the first argument: /register records the
 * install, data and shortcut locations under a per-user Uninstall registry key, /uninstall reads
 * them back and starts the cleanup, and /uninstall2 finishes it. If the process lacks the
 * Administrator role, both uninstall modes first relaunch themselves elevated through the runas
 * verb. Stage one closes the listed processes and deletes the shortcut and data folder. It then
 * copies its own executable to the temp folder and starts that copy with /uninstall2, so the
 * install folder holding the original can be removed. Stage two repeats the closing and deletion,
 * removes the install folder and the registry key, and hands anything still locked to background
 * cmd loops that retry after the process exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace TRCCCAP.Uninstall
{
    internal static class Program
    {
        /// <summary>
        /// Subkey under HKEY_CURRENT_USER. Register creates it, both uninstall stages read the
        /// custom TRCCCAP_* values from it, and both delete the whole tree at the end. Its presence
        /// under the Uninstall path is what lists the product among installed programs.
        /// </summary>
        private const string UninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\TRCCCAP";

        /// <summary>
        /// Exit codes: 0 on success or after handing off to an elevated copy; 2 for an unknown or
        /// missing mode or too few /register arguments; 1 when an exception escapes or the registry
        /// key cannot be created. The mode switch compares args[0] case-insensitively, so
        /// /UNINSTALL also matches.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            try
            {
                if (args != null && args.Length > 0 && string.Equals(args[0], "/register", StringComparison.OrdinalIgnoreCase))
                {
                    return Register(args);
                }

                if (args != null && args.Length > 0 && string.Equals(args[0], "/uninstall", StringComparison.OrdinalIgnoreCase))
                {
                    // When this returns false, an elevated copy with the same arguments has been
                    // started, so this instance exits with 0 and leaves all the work to it.
                    if (!EnsureRunAsAdministrator(args))
                    {
                        return 0;
                    }
                    return Uninstall();
                }

                if (args != null && args.Length > 0 && string.Equals(args[0], "/uninstall2", StringComparison.OrdinalIgnoreCase))
                {
                    if (!EnsureRunAsAdministrator(args))
                    {
                        return 0;
                    }
                    return UninstallStage2(args);
                }

                Console.WriteLine("Usage:");
                Console.WriteLine("  TRCCCAP.Uninstall.exe /register \"<InstallDir>\" \"<DataDir>\" \"<ShortcutLnkPath>\"");
                Console.WriteLine("  TRCCCAP.Uninstall.exe /uninstall");
                return 2;
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns true when the caller should continue in this process: it is already an admin,
        /// its own path is unknown, or relaunching failed for any reason (including the user
        /// declining the elevation prompt, which makes Process.Start throw). Returns false only
        /// after Process.Start succeeded with the runas verb, which requires UseShellExecute.
        /// </summary>
        private static bool EnsureRunAsAdministrator(string[] args)
        {
            try
            {
                if (IsRunningAsAdministrator())
                {
                    return true;
                }

                string exe = null;
                // MainModule can throw; exe then stays null, and the check below keeps the work in
                // this process.
                try { exe = Process.GetCurrentProcess().MainModule.FileName; } catch { }
                if (string.IsNullOrWhiteSpace(exe) || !File.Exists(exe))
                {
                    return true;
                }

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = exe;
                psi.Arguments = BuildArguments(args);
                psi.UseShellExecute = true;
                psi.Verb = "runas";
                Process.Start(psi);
                return false;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Any failure to query the token counts as not elevated, which sends
        /// EnsureRunAsAdministrator down the relaunch path.
        /// </summary>
        private static bool IsRunningAsAdministrator()
        {
            try
            {
                using (WindowsIdentity id = WindowsIdentity.GetCurrent())
                {
                    WindowsPrincipal principal = new WindowsPrincipal(id);
                    return principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Re-joins the original arguments for the relaunch, quoting each with QuoteArg so that
        /// paths with spaces stay single arguments; e.g. /uninstall2 and C:\My App become
        /// "/uninstall2" "C:\My App".
        /// </summary>
        private static string BuildArguments(string[] args)
        {
            try
            {
                if (args == null || args.Length == 0)
                {
                    return string.Empty;
                }

                string s = QuoteArg(args[0]);
                for (int i = 1; i < args.Length; i++)
                {
                    s += " " + QuoteArg(args[i]);
                }
                return s;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Picks the icon source for the Uninstall entry. It prefers TRCC.exe in installDir;
        /// otherwise it takes the first top-level .exe returned by Directory.GetFiles that is
        /// neither this uninstaller (compared by full path, ignoring case) nor a .vshost.exe file.
        /// A missing folder, no match or any exception yields fallbackExePath.
        /// </summary>
        private static string GetDisplayIconPath(string installDir, string fallbackExePath)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(installDir) && Directory.Exists(installDir))
                {
                    string trccExe = Path.Combine(installDir, "TRCC.exe");
                    if (File.Exists(trccExe))
                    {
                        return trccExe;
                    }

                    string[] exes = Directory.GetFiles(installDir, "*.exe", SearchOption.TopDirectoryOnly);
                    if (exes != null)
                    {
                        for (int i = 0; i < exes.Length; i++)
                        {
                            string p = exes[i];
                            if (string.IsNullOrWhiteSpace(p))
                            {
                                continue;
                            }

                            if (fallbackExePath != null && string.Equals(Path.GetFullPath(p), Path.GetFullPath(fallbackExePath), StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            if (p.EndsWith(".vshost.exe", StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            return p;
                        }
                    }
                }
            }
            catch
            {
            }

            return fallbackExePath;
        }

        /// <summary>
        /// Expects args[1..3] to be the install folder, data folder and shortcut path; with fewer
        /// than four arguments it returns 2 without touching the registry. Values are stored
        /// exactly as given, and CreateSubKey opens an existing key, so running it again overwrites
        /// the previous entry.
        /// </summary>
        private static int Register(string[] args)
        {
            if (args == null || args.Length < 4)
            {
                return 2;
            }

            string installDir = args[1];
            string dataDir = args[2];
            string shortcut = args[3];

            string exePath = null;
            try { exePath = Process.GetCurrentProcess().MainModule.FileName; } catch { }

            // Both UninstallString and QuietUninstallString run this same executable in /uninstall
            // mode, which is what the system invokes to remove the program.
            string uninstallString = "\"" + exePath + "\" /uninstall";

            string displayIconPath = GetDisplayIconPath(installDir, exePath);

            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(UninstallKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (k == null)
                {
                    return 1;
                }

                k.SetValue("DisplayName", "TRCCCAP");
                if (!string.IsNullOrWhiteSpace(displayIconPath))
                {
                    // The ,0 suffix selects the first icon resource inside the executable.
                    k.SetValue("DisplayIcon", displayIconPath + ",0");
                }
                k.SetValue("DisplayVersion", "2.1.6");
                k.SetValue("Publisher", "TRCCCAP");
                k.SetValue("InstallLocation", installDir);
                k.SetValue("UninstallString", uninstallString);
                k.SetValue("QuietUninstallString", uninstallString);
                // A DWORD value of 1 for NoModify and NoRepair hides the Change and Repair
                // options, leaving only Uninstall.
                k.SetValue("NoModify", 1, RegistryValueKind.DWord);
                k.SetValue("NoRepair", 1, RegistryValueKind.DWord);

                // These three custom values are the only source Uninstall has for what to delete,
                // and the fallback source for UninstallStage2.
                k.SetValue("TRCCCAP_InstallDir", installDir);
                k.SetValue("TRCCCAP_DataDir", dataDir);
                k.SetValue("TRCCCAP_Shortcut", shortcut);
            }

            return 0;
        }

        /// <summary>
        /// Stage one runs from the installed copy and returns 0 on every path that does not throw.
        /// If the key is absent, all three locations stay null and each deletion helper skips them.
        /// </summary>
        private static int Uninstall()
        {
            string exePath = null;
            try { exePath = Process.GetCurrentProcess().MainModule.FileName; } catch { }

            // Read installed locations from registry
            string installDir = null;
            string dataDir = null;
            string shortcut = null;
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(UninstallKeyPath, false))
            {
                if (k != null)
                {
                    installDir = k.GetValue("TRCCCAP_InstallDir") as string;
                    dataDir = k.GetValue("TRCCCAP_DataDir") as string;
                    shortcut = k.GetValue("TRCCCAP_Shortcut") as string;
                }
            }

            // Stage-1 in THIS process: close running processes, then remove the shortcut and data folder now.
            TryCloseProcesses(new[] { "TRCC", "HWINFO", "USBLCD", "USBLCDNEW", "TRCCLCDAPP" });
            // The shortcut and data folder can be removed here because this executable does not
            // live in them; the install folder is left for the temp helper.
            TryDeleteFile(shortcut);
            TryDeleteDirectoryNow(dataDir);
            
            // On success this process exits at once, releasing its own executable so the helper
            // can delete it along with the install folder.
            if (TryStartUninstallHelper(installDir, dataDir, shortcut, exePath))
            {
                return 0;
            }

            // Fallback (should rarely happen): if helper can't start for some reason,
            // continue with in-process deletion + temp cmd.
            if (!string.IsNullOrWhiteSpace(installDir))
            {
                // Normalises e.g. " C:\App\ " to C:\App; if GetFullPath throws, the assignment is
                // skipped and the original string is kept.
                try { installDir = Path.GetFullPath(installDir.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)); } catch { }
                TryDeleteDirectoryNow(installDir);
                if (Directory.Exists(installDir))
                {
                    // Whatever is still locked, including this running executable, goes to a
                    // background script that retries about once a second, for up to 60 rounds.
                    ScheduleDeleteDirectoryAfterExit(installDir, exePath);
                }
            }

            // Passing false suppresses the error when the key is already gone; any other failure
            // is swallowed as well.
            try { Registry.CurrentUser.DeleteSubKeyTree(UninstallKeyPath, false); } catch { }
            return 0;
        }

        /// <summary>
        /// Stage two runs from the temp copy and receives the four quoted values in the order
        /// TryStartUninstallHelper writes them.
        /// </summary>
        private static int UninstallStage2(string[] args)
        {
            // args: /uninstall2 <installDir> <dataDir> <shortcut> <parentExePath>
            string installDir = (args != null && args.Length > 1) ? args[1] : null;
            string dataDir = (args != null && args.Length > 2) ? args[2] : null;
            string shortcut = (args != null && args.Length > 3) ? args[3] : null;
            string parentExe = (args != null && args.Length > 4) ? args[4] : null;

            // Fallback if some args missing: read from registry (shouldn't usually happen)
            if (string.IsNullOrWhiteSpace(installDir) || string.IsNullOrWhiteSpace(dataDir) || string.IsNullOrWhiteSpace(shortcut))
            {
                // Only empty or whitespace values are filled from the registry; values given on
                // the command line take precedence.
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(UninstallKeyPath, false))
                {
                    if (k != null)
                    {
                        if (string.IsNullOrWhiteSpace(installDir)) installDir = k.GetValue("TRCCCAP_InstallDir") as string;
                        if (string.IsNullOrWhiteSpace(dataDir)) dataDir = k.GetValue("TRCCCAP_DataDir") as string;
                        if (string.IsNullOrWhiteSpace(shortcut)) shortcut = k.GetValue("TRCCCAP_Shortcut") as string;
                    }
                }
            }

            // Close known processes holding handles inside InstallDir
            // (this is done from TEMP copy, so it never blocks deletion
            // because of our own EXE being inside InstallDir).
            TryCloseProcesses(new[] { "TRCC", "HWINFO", "USBLCD", "USBLCDNEW", "TRCCLCDAPP" });

            TryDeleteFile(shortcut);
            TryDeleteDirectoryNow(dataDir);
            // parentExe is the installed uninstaller, and the stage-one process may still be
            // exiting, so this delete can fail; the script scheduled below retries that file.
            TryDeleteFile(parentExe);

            if (!string.IsNullOrWhiteSpace(installDir))
            {
                try { installDir = Path.GetFullPath(installDir.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)); } catch { }
                TryDeleteDirectoryNow(installDir);
                if (Directory.Exists(installDir))
                {
                    // Passing parentExe makes the script keep retrying the installed uninstaller
                    // alongside the folder.
                    ScheduleDeleteDirectoryAfterExit(installDir, parentExe);
                }
            }

            // The key is removed even if folders remain, because the scheduled scripts carry the
            // paths themselves.
            try { Registry.CurrentUser.DeleteSubKeyTree(UninstallKeyPath, false); } catch { }

            // Finally, delete this temp copy after it exits.
            try { ScheduleDeleteFileAfterExit(Process.GetCurrentProcess().MainModule.FileName); } catch { }
            return 0;
        }

        /// <summary>
        /// Copies the running executable to a uniquely named temp file (a fresh GUID per call,
        /// overwrite allowed) and starts it hidden with /uninstall2. It returns false if its own
        /// path is unknown or missing, or if the copy or start throws, so that Uninstall falls back
        /// to in-process deletion. With UseShellExecute off, the child starts directly under this
        /// process's token, including elevation.
        /// </summary>
        private static bool TryStartUninstallHelper(string installDir, string dataDir, string shortcut, string exePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(exePath) || !File.Exists(exePath))
                {
                    return false;
                }

                string tempExe = Path.Combine(Path.GetTempPath(), "TRCCCAP_Uninstall_Helper_" + Guid.NewGuid().ToString("N") + ".exe");
                File.Copy(exePath, tempExe, true);

                // Argument order must match the indexes UninstallStage2 reads: 1 install folder, 2
                // data folder, 3 shortcut, 4 this executable. Null values become an empty quoted
                // pair, so later arguments keep their positions.
                string args = "/uninstall2 " + QuoteArg(installDir) + " " + QuoteArg(dataDir) + " " + QuoteArg(shortcut) + " " + QuoteArg(exePath);

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = tempExe;
                psi.Arguments = args;
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                Process.Start(psi);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Null or empty input becomes an empty quoted pair, so the receiver still sees an argument
        /// in that position.
        /// </summary>
        private static string QuoteArg(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }
            // Embedded quotes are escaped as \" so the receiving process parses each value as a
            // single argument. Trailing backslashes are doubled so the last one does not escape the
            // closing quote.
            string trail = new string('\\', value.Length - value.TrimEnd('\\').Length);
            // For C:\Data\ the trail is one backslash, giving "C:\Data\\", which the receiver
            // parses back as C:\Data\.
            return "\"" + value.Replace("\"", "\\\"") + trail + "\"";
        }

        /// <summary>
        /// For each name, runs up to three passes. Each pass lists the matching processes and asks
        /// each one to close its main window. It waits 2.5 s, kills the process if it is still
        /// running and waits again. It then runs taskkill on the name and sleeps 500 ms. A pass
        /// that finds no processes ends the loop for that name, and every error is swallowed so one
        /// stubborn process does not stop the rest.
        /// </summary>
        private static void TryCloseProcesses(string[] names)
        {
            if (names == null)
            {
                return;
            }

            for (int i = 0; i < names.Length; i++)
            {
                string n;
                try
                {
                    n = names[i];
                    if (string.IsNullOrWhiteSpace(n))
                    {
                        continue;
                    }

                    // allow passing names with or without extension
                    n = Path.GetFileNameWithoutExtension(n.Trim());
                    if (string.IsNullOrWhiteSpace(n))
                    {
                        continue;
                    }
                }
                catch
                {
                    continue;
                }

                try
                {
                    for (int pass = 0; pass < 3; pass++)
                    {
                        Process[] procs;
                        try
                        {
                            procs = Process.GetProcessesByName(n);
                        }
                        catch
                        {
                            procs = null;
                        }

                        if (procs == null || procs.Length == 0)
                        {
                            break;
                        }

                        foreach (Process p in procs)
                        {
                            try
                            {
                                try
                                {
                                    if (p.HasExited)
                                    {
                                        continue;
                                    }

                                    try { p.CloseMainWindow(); } catch { }
                                    try { p.WaitForExit(2500); } catch { }
                                    if (!p.HasExited)
                                    {
                                        try { p.Kill(); } catch { }
                                        try { p.WaitForExit(2500); } catch { }
                                    }
                                }
                                catch
                                {
                                }
                            }
                            finally
                            {
                                // Close releases this Process object's handle whether or not
                                // termination worked; it does not affect the target process.
                                try { p.Close(); } catch { }
                            }
                        }

                        // Runs after the per-process attempts as a forced sweep, catching anything
                        // the Process API failed to stop.
                        TryTaskKill(n);
                        System.Threading.Thread.Sleep(500);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// /F forces termination, /T includes child processes, and /IM matches the image name with
        /// .exe appended; waits up to 5 s for taskkill itself.
        /// </summary>
        private static void TryTaskKill(string processName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(processName))
                {
                    return;
                }

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "taskkill.exe";
                psi.Arguments = "/F /T /IM \"" + processName + ".exe\"";
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                using (Process p = Process.Start(psi))
                {
                    if (p != null)
                    {
                        try { p.WaitForExit(5000); } catch { }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Attributes are reset to Normal first because File.Delete refuses read-only files; a
        /// missing path or any error is ignored.
        /// </summary>
        private static void TryDeleteFile(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                {
                    return;
                }
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Every file's attributes are reset to Normal before the recursive delete, since a
        /// read-only file would make Directory.Delete fail. Any failure, such as a file still in
        /// use, leaves the folder partly or fully in place; the stage code checks Directory.Exists
        /// on the install folder afterwards.
        /// </summary>
        private static void TryDeleteDirectoryNow(string dir)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dir) || !Directory.Exists(dir))
                {
                    return;
                }

                string[] files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                for (int i = 0; i < files.Length; i++)
                {
                    try { File.SetAttributes(files[i], FileAttributes.Normal); } catch { }
                }

                Directory.Delete(dir, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Starts a detached cmd loop that tries up to 60 times, about a second apart (ping -n 2),
        /// to clear attributes and delete filePath, stopping as soon as the file is gone. It is
        /// used for the temp helper's own executable, which cannot be deleted while it runs.
        /// </summary>
        private static void ScheduleDeleteFileAfterExit(string filePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    return;
                }
                filePath = filePath.Trim();
                try { filePath = Path.GetFullPath(filePath); } catch { }

                // Retry a few times while we may still have a handle open (race right after exit)
                // The loop is quoted so the first cmd hands it whole to the second; on a command line
                // its variable is %i, not %%i.
                string args = "/c start \"\" /b cmd.exe /c \"" +
                              "for /l %i in (1,1,60) do (" +
                              "attrib -r -s -h \"" + filePath + "\" >nul 2>nul & " +
                              "del /f /q \"" + filePath + "\" >nul 2>nul & " +
                              "if not exist \"" + filePath + "\" exit /b 0 & " +
                              "ping 127.0.0.1 -n 2 >nul" +
                              ")\"";

                // start /b runs the loop without a new window, and the outer cmd returns
                // immediately, so this process can exit and release the file.
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "cmd.exe";
                psi.Arguments = args;
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                Process.Start(psi);
            }
            catch
            {
            }
        }
        
        /// <summary>
        /// Writes a temp .cmd script with DIR and EXE set to the given paths and starts it
        /// detached. Each of up to 60 rounds deletes EXE (if set and present), clears attributes
        /// and removes DIR recursively, then pauses about a second. The loop stops early once DIR
        /// is gone and EXE is either unset or gone, and the script then deletes itself via %~f0.
        /// </summary>
        private static void ScheduleDeleteDirectoryAfterExit(string dir, string exePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(dir))
                {
                    return;
                }

                // Trailing separators are stripped so that "%DIR%\*" in the script forms a single
                // backslash.
                dir = dir.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (!string.IsNullOrWhiteSpace(exePath))
                {
                    try { exePath = Path.GetFullPath(exePath.Trim()); } catch { }
                }

                // The GUID in the name keeps concurrent runs from sharing a script file.
                string cmd = Path.Combine(Path.GetTempPath(), "TRCCCAP_Uninstall_" + Guid.NewGuid().ToString("N") + ".cmd");
                // Inside a script file the loop variable is written %%i, unlike the command-line
                // form in ScheduleDeleteFileAfterExit.
                string script =
                    "@echo off\r\n" +
                    "setlocal\r\n" +
                    "set \"DIR=" + dir + "\"\r\n" +
                    "set \"EXE=" + (exePath ?? string.Empty) + "\"\r\n" +
                    "for /l %%i in (1,1,60) do (\r\n" +
                    "  if not \"%EXE%\"==\"\" if exist \"%EXE%\" (\r\n" +
                    "    attrib -r -s -h \"%EXE%\" >nul 2>nul\r\n" +
                    "    del /f /q \"%EXE%\" >nul 2>nul\r\n" +
                    "  )\r\n" +
                    "  if exist \"%DIR%\" (\r\n" +
                    "    attrib -r -s -h \"%DIR%\\*\" /s /d >nul 2>nul\r\n" +
                    "    rmdir /s /q \"%DIR%\" >nul 2>nul\r\n" +
                    "  )\r\n" +
                    "  if not exist \"%DIR%\" if \"%EXE%\"==\"\" goto done\r\n" +
                    "  if not \"%EXE%\"==\"\" if not exist \"%EXE%\" if not exist \"%DIR%\" goto done\r\n" +
                    "  ping 127.0.0.1 -n 2 >nul\r\n" +
                    ")\r\n" +
                    ":done\r\n" +
                    "del /f /q \"%~f0\" >nul 2>nul\r\n" +
                    "endlocal\r\n";
                File.WriteAllText(cmd, script);

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = "cmd.exe";
                // The script path is quoted because the temp folder may contain spaces, and start
                // /b returns at once so this process can exit before the script's first round.
                psi.Arguments = "/c start \"\" /b \"" + cmd + "\"";
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                Process.Start(psi);
            }
            catch
            {
            }
        }
    }
}
