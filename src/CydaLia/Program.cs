/*
 * Launches the Add2Printer client and first brings it up to the current version. It works out that
 * version and compares it with the versions stored in ClientSettings. If either is behind, it
 * relaunches itself elevated, moves the bundled package folders into a per-version folder under
 * Program Files and runs the installer. Each stage records its version only on success, so a
 * failed stage runs again on the next launch. It then starts the service, or the client executable
 * when the service cannot be started.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Deployment.Application;
using System.Deployment;
using Add2Printer;
using Add2Printer.Settings;
using System.ServiceProcess;

namespace CydaLia
{
    class Program
    {
        private static string deployPath(string version)
        {
            string result = "";
            if (Environment.Is64BitOperatingSystem)
            {
                result = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            }
            else
            {
                result = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            result += "\\AddAdd\\" + version + "\\";
            return result;
        }

        static void Main(string[] args)
        {
            try
            {
                string functionalVersion = args.Length > 0 ? args[0] : "";
                try
                {
                    // The ClickOnce version, when available, overrides the argument. Outside a
                    // ClickOnce deployment this throws, and the argument is kept, such as the
                    // version the elevated relaunch passes.
                    functionalVersion = ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
                }
                catch
                {
                }
                if (functionalVersion == "")
                {
                    MessageBox.Show("정상 실행이 아닙니다.");
                    return;
                }

                string execvPath = deployPath(functionalVersion);

                bool needDeploy = ClientSettings.Default.LastDeployedVersion != functionalVersion;
                bool needInstall = needDeploy || ClientSettings.Default.LastInstalledVersion != functionalVersion;

                if (needDeploy || needInstall)
                {
                    // The unelevated copy only starts the elevated one and then returns, whether
                    // or not that succeeded.
                    if (!Uac.CheckRunningWithUACRights())
                    {
                        try
                        {
                            // UAC실행하도록
                            Uac.RunSelfWithUACRights(functionalVersion);
                        }
                        catch
                        {
                            MessageBox.Show("설치에 실패했습니다. 관리자 권한으로 실행되어야 설치가 가능합니다.");
                        }
                        return;
                    }

                    if (needDeploy)
                    {
                        try
                        {
                            try
                            {
                                Directory.CreateDirectory(execvPath);
                            }
                            catch
                            {
                            }
                            // Moves take the package folder from the launcher's own folder, as the
                            // elevated relaunch starts in the system folder; a second run for the
                            // same version fails because the targets already exist.
                            Directory.Move(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeployX86"), execvPath + "\\DeployX86");
                            Directory.Move(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeployX64"), execvPath + "\\DeployX64");
                            ClientSettings.Default.LastDeployedVersion = functionalVersion;
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("디플로이 오류. 재부팅, 설치파일 삭제 후 시도해주세요: " + e.Message);
                            return;
                        }
                    }

                    if (needInstall)
                    {
                        // Runs the 32-bit package's installer with the version and blocks until it
                        // exits. Only exit code 0 records the version; otherwise the next launch
                        // repeats the install without deploying again.
                        Process p = Process.Start(execvPath + "\\DeployX86\\Add2Printer.exe", "install " + functionalVersion);
                        p.WaitForExit();
                        if (p.ExitCode == 0)
                        {
                            ClientSettings.Default.LastInstalledVersion = functionalVersion;
                        }
                        else
                        {
                            MessageBox.Show("인스톨이 제대로 완료되지 않았습니다.");
                            return;
                        }
                    }
                }

                try
                {
                    try
                    {
                        // If the service is missing or cannot be queried or started, the catch
                        // starts the client executable directly, with no arguments.
                        using (ServiceController schSvr = new ServiceController("Add Add Add"))
                        {
                            if (schSvr.Status != ServiceControllerStatus.Running)
                            {
                                schSvr.Start();
                            }
                        }
                    }
                    catch
                    {
                        Process.Start(execvPath + "\\DeployX86\\Add2Printer.exe");
                    }
                }
                catch (Exception startExc)
                {
                    MessageBox.Show(startExc.Message);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show("unhandled: " + exc.ToString());
            }
        }
    }
}
