namespace ServiceReference1 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getEvaluation", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class getEvaluationRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int _evaluationID;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public int _rolleID;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _version;
        
        public getEvaluationRequest() {
        }
        
        public getEvaluationRequest(ServiceReference1.Login _login, int _evaluationID, int _rolleID, string _version) {
            this._login = _login;
            this._evaluationID = _evaluationID;
            this._rolleID = _rolleID;
            this._version = _version;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getEvaluationResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public class getEvaluationResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int getEvaluationResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _oVisitsSource;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _oName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _oSurName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public string _oSaldo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=5)]
        public string _oMessageCaption;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=6)]
        public string _oMessage;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 7)]
        public int _oMessagetype;

        public getEvaluationResponse() {
        }

        public getEvaluationResponse(int getEvaluationResult, string _oVisitsSource, string _oName, string _oSurName, string _oSaldo, string _oMessageCaption, string _oMessage, int _oMessagetype) {
            this.getEvaluationResult = getEvaluationResult;
            this._oVisitsSource = _oVisitsSource;
            this._oName = _oName;
            this._oSurName = _oSurName;
            this._oSaldo = _oSaldo;
            this._oMessageCaption = _oMessageCaption;
            this._oMessage = _oMessage;
            this._oMessagetype = _oMessagetype;
        }
    }
}
