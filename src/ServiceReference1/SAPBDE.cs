namespace ServiceReference1 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ComeBDE", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class ComeBDERequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public ServiceReference1.ActivityV2 _activity;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 2)]
        public string _version;

        public ComeBDERequest() {
        }

        public ComeBDERequest(ServiceReference1.Login _login, ServiceReference1.ActivityV2 _activity, string _version) {
            this._login = _login;
            this._activity = _activity;
            this._version = _version;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ComeBDEResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class ComeBDEResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int ComeBDEResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _oMessageCaption;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _oMessage;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public int _oMessagetype;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public bool _oAccepted;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 5)]
        public int _oBDEID;

        public ComeBDEResponse() {
        }

        public ComeBDEResponse(int ComeBDEResult, string _oMessageCaption, string _oMessage, int _oMessagetype, bool _oAccepted, int _oBDEID) {
            this.ComeBDEResult = ComeBDEResult;
            this._oMessageCaption = _oMessageCaption;
            this._oMessage = _oMessage;
            this._oMessagetype = _oMessagetype;
            this._oAccepted = _oAccepted;
            this._oBDEID = _oBDEID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GoBDE", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GoBDERequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public ServiceReference1.ActivityV2 _activity;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 2)]
        public string _eventInfoRemark;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _version;

        public GoBDERequest() {
        }

        public GoBDERequest(ServiceReference1.Login _login, ServiceReference1.ActivityV2 _activity, string _eventInfoRemark, string _version) {
            this._login = _login;
            this._activity = _activity;
            this._eventInfoRemark = _eventInfoRemark;
            this._version = _version;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GoBDEResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class GoBDEResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int GoBDEResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _oMessageCaption;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _oMessage;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public int _oMessagetype;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public bool _oAccepted;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 5)]
        public int _oEventInfoID;

        public GoBDEResponse() {
        }

        public GoBDEResponse(int GoBDEResult, string _oMessageCaption, string _oMessage, int _oMessagetype, bool _oAccepted, int _oEventInfoID) {
            this.GoBDEResult = GoBDEResult;
            this._oMessageCaption = _oMessageCaption;
            this._oMessage = _oMessage;
            this._oMessagetype = _oMessagetype;
            this._oAccepted = _oAccepted;
            this._oEventInfoID = _oEventInfoID;
        }
    }
}
