// Stands in for System.Deployment.Application (ClickOnce launch deployment), which Mono ships
// without types: a program started here is never network deployed, so its arguments come from
// the command line. Compiled into the 006 assembly.
namespace System.Deployment.Application
{
    public sealed class ApplicationDeployment
    {
        public static bool IsNetworkDeployed { get { return false; } }

        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidDeploymentException("Application identity is not set."); }
        }

        public Uri ActivationUri { get { return null; } }
    }

    public class InvalidDeploymentException : SystemException
    {
        public InvalidDeploymentException(string message) : base(message) { }
    }
}
