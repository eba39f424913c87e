namespace WorkBook.VersionReporting {
    using System;
    

   [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
   [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WorkBook.VersionReporting.IVersionReporting")]
   public interface IVersionReporting {

      [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVersionReporting/ReportVersion", ReplyAction="http://tempuri.org/IVersionReporting/ReportVersionResponse")]
      void ReportVersion(int majorVersion, int minorVersion, int buildNumber, int revisionNumber, string licenseKey, string licenseName, bool isProduction, string databaseName, string databaseServer, string webServer);
   }
}

namespace WorkBook.VersionReporting {
   [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
   [System.Diagnostics.DebuggerStepThroughAttribute()]
   public class VersionReportingClient : System.ServiceModel.ClientBase<WorkBook.VersionReporting.IVersionReporting>, WorkBook.VersionReporting.IVersionReporting {

      public VersionReportingClient() {
      }

      public VersionReportingClient(string endpointConfigurationName) : 
              base(endpointConfigurationName) {
      }

      public VersionReportingClient(string endpointConfigurationName, string remoteAddress) : 
              base(endpointConfigurationName, remoteAddress) {
      }

      public VersionReportingClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
              base(endpointConfigurationName, remoteAddress) {
      }

      public VersionReportingClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
              base(binding, remoteAddress) {
      }

      public void ReportVersion(int majorVersion, int minorVersion, int buildNumber, int revisionNumber, string licenseKey, string licenseName, bool isProduction, string databaseName, string databaseServer, string webServer) {
         base.Channel.ReportVersion(majorVersion, minorVersion, buildNumber, revisionNumber, licenseKey, licenseName, isProduction, databaseName, databaseServer, webServer);
      }
   }
}
