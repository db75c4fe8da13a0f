namespace ServiceReference1 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAdressGPSPositionTolerance", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class getAdressGPSPositionToleranceRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _ClientNumber;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _version;
        
        public getAdressGPSPositionToleranceRequest() {
        }
        
        public getAdressGPSPositionToleranceRequest(ServiceReference1.Login _login, string _ClientNumber, string _version) {
            this._login = _login;
            this._ClientNumber = _ClientNumber;
            this._version = _version;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAdressGPSPositionToleranceResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class getAdressGPSPositionToleranceResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int getAdressGPSPositionToleranceResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int GPSPositionTolerance;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _oMessageCaption;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _oMessage;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 4)]
        public int _oMessagetype;

        public getAdressGPSPositionToleranceResponse() {
        }
        
        public getAdressGPSPositionToleranceResponse(int getAdressGPSPositionToleranceResult, int GPSPositionTolerance, string _oMessageCaption, string _oMessage, int _oMessagetype) {
            this.getAdressGPSPositionToleranceResult = getAdressGPSPositionToleranceResult;
            this.GPSPositionTolerance = GPSPositionTolerance;
            this._oMessageCaption = _oMessageCaption;
            this._oMessage = _oMessage;
            this._oMessagetype = _oMessagetype;
        }
    }
}
