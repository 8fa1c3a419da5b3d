// Stand-in for ClickOnce, the host that starts the launcher on Windows and is not here.
// Nothing is network-deployed, so CurrentDeployment always throws, as ClickOnce does then.
using System;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        public static ApplicationDeployment CurrentDeployment
        {
            get
            {
                throw new InvalidOperationException("Application identity is not set.");
            }
        }

        public Version CurrentVersion { get; private set; }
    }
}
