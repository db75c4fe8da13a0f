namespace ServiceReference1 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName = "SendEventInfoPicture", WrapperNamespace = "http://tempuri.org/", IsWrapped=true)]
    public class SendEventInfoPictureRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int _EventInfoID;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 2)]
        public byte[] _eventInfoPicture;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _version;

        public SendEventInfoPictureRequest() {
        }

        public SendEventInfoPictureRequest(ServiceReference1.Login _login, int _EventInfoID, byte[] _eventInfoPicture, string _version) {
            this._login = _login;
            this._EventInfoID = _EventInfoID;
            this._eventInfoPicture = _eventInfoPicture;
            this._version = _version;
        }
    }
}
