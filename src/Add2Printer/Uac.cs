/*
 * Checks whether the process token is in the Administrators role. If it is not, the running
 * executable can relaunch itself through the shell with the runas verb, which makes Windows ask
 * for elevation.
 */
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;

namespace Add2Printer
{
    public static class Uac
    {
        public static bool CheckRunningWithUACRights()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            if (principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static void RunSelfWithUACRights(string arguments)
        {
            try
            {
                ProcessStartInfo proc = new ProcessStartInfo(Assembly.GetExecutingAssembly().CodeBase);
                
                proc.Arguments = arguments;
                proc.UseShellExecute = true;
                proc.Verb = "runas";
                    
                // Returns as soon as the process starts and does not wait for it. If the user
                // declines the prompt, the exception thrown here reaches the caller.
                Process.Start(proc);
            }
            catch
            {
                throw;
            }
        }
    }
}
