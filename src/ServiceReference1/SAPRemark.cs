namespace ServiceReference1 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Remark", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class RemarkRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int _PZEID;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 2)]
        public int _BDEID;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _Remark;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public string _version;
        
        public RemarkRequest() {
        }
        
        public RemarkRequest(ServiceReference1.Login _login, int _PZEID, int _BDEID, string _Remark, string _version) {
            this._login = _login;
            this._PZEID = _PZEID;
            this._BDEID = _BDEID;
            this._Remark = _Remark;
            this._version = _version;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName = "RemarkResponse", WrapperNamespace = "http://tempuri.org/", IsWrapped=true)]
    public class RemarkResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int RemarkResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _oMessageCaption;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _oMessage;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 3)]
        public int _oMessagetype;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 4)]
        public int _oEventInfoID;

        public RemarkResponse() {
        }
        
        public RemarkResponse(int RemarkResult, string _oMessageCaption, string _oMessage, int _oMessagetype, int _oEventInfoID) {
            this.RemarkResult = RemarkResult;
            this._oMessageCaption = _oMessageCaption;
            this._oMessage = _oMessage;
            this._oMessagetype = _oMessagetype;
            this._oEventInfoID = _oEventInfoID;
        }
    }
}
