namespace VideoDownloader.SupportedSite.SitesCommon {
    using System.Diagnostics;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ServiceLogicClient : System.ServiceModel.ClientBase<IServiceLogic>, IServiceLogic {
        
        public ServiceLogicClient() {
        }
        
        public ServiceLogicClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServiceLogicClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceLogicClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceLogicClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public HttpVideoInfo[] GetQualityInfo(string htmlUrl) {
            return base.Channel.GetQualityInfo(htmlUrl);
        }
    }
}
