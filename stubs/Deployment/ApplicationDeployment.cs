// Stands in for System.Deployment.Application (ClickOnce launch deployment), which Mono ships
// without types: a program started here is network deployed only when the environment variable
// DEPLOYMENT_ACTIVATION_URI holds an activation URL, which is then its ActivationUri; unset, its
// arguments come from the command line. Compiled into the 006 assembly.
namespace System.Deployment.Application
{
    public sealed class ApplicationDeployment
    {
        static string ActivationUrl { get { return Environment.GetEnvironmentVariable("DEPLOYMENT_ACTIVATION_URI"); } }

        public static bool IsNetworkDeployed { get { return !string.IsNullOrEmpty(ActivationUrl); } }

        public static ApplicationDeployment CurrentDeployment
        {
            get
            {
                if (!IsNetworkDeployed) throw new InvalidDeploymentException("Application identity is not set.");
                return new ApplicationDeployment();
            }
        }

        public Uri ActivationUri { get { return new Uri(ActivationUrl); } }
    }

    public class InvalidDeploymentException : SystemException
    {
        public InvalidDeploymentException(string message) : base(message) { }
    }
}
