namespace ServiceReference1 {
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SendEventInfoPictureResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class SendEventInfoPictureResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int SendEventInfoPictureResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _oMessageCaption;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _oMessage;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public int _oMessagetype;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public bool _oAccepted;
        
        public SendEventInfoPictureResponse() {
        }
        
        public SendEventInfoPictureResponse(int SendEventInfoPictureResult, string _oMessageCaption, string _oMessage, int _oMessagetype, bool _oAccepted) {
            this.SendEventInfoPictureResult = SendEventInfoPictureResult;
            this._oMessageCaption = _oMessageCaption;
            this._oMessage = _oMessage;
            this._oMessagetype = _oMessagetype;
            this._oAccepted = _oAccepted;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAbsences", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class getAbsencesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public System.DateTime _dateFrom;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public System.DateTime _dateTo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _version;
        
        public getAbsencesRequest() {
        }
        
        public getAbsencesRequest(ServiceReference1.Login _login, System.DateTime _dateFrom, System.DateTime _dateTo, string _version) {
            this._login = _login;
            this._dateFrom = _dateFrom;
            this._dateTo = _dateTo;
            this._version = _version;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getAbsencesResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class getAbsencesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int getAbsencesResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public ServiceReference1.Absence[] _oAbsences;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _oMessageCaption;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _oMessage;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public int _oMessagetype;
        
        public getAbsencesResponse() {
        }
        
        public getAbsencesResponse(int getAbsencesResult, ServiceReference1.Absence[] _oAbsences, string _oMessageCaption, string _oMessage, int _oMessagetype) {
            this.getAbsencesResult = getAbsencesResult;
            this._oAbsences = _oAbsences;
            this._oMessageCaption = _oMessageCaption;
            this._oMessage = _oMessage;
            this._oMessagetype = _oMessagetype;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="setAbsence", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class setAbsenceRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public ServiceReference1.Absence _Absence;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public bool _delete;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _version;
        
        public setAbsenceRequest() {
        }
        
        public setAbsenceRequest(ServiceReference1.Login _login, ServiceReference1.Absence _Absence, bool _delete, string _version) {
            this._login = _login;
            this._Absence = _Absence;
            this._delete = _delete;
            this._version = _version;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="setAbsenceResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class setAbsenceResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int setAbsenceResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _oMessageCaption;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _oMessage;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public int _oMessagetype;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public bool _oAccepted;
        
        public setAbsenceResponse() {
        }
        
        public setAbsenceResponse(int setAbsenceResult, string _oMessageCaption, string _oMessage, int _oMessagetype, bool _oAccepted) {
            this.setAbsenceResult = setAbsenceResult;
            this._oMessageCaption = _oMessageCaption;
            this._oMessage = _oMessage;
            this._oMessagetype = _oMessagetype;
            this._oAccepted = _oAccepted;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getMissions", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class getMissionsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _version;
        
        public getMissionsRequest() {
        }
        
        public getMissionsRequest(ServiceReference1.Login _login, string _version) {
            this._login = _login;
            this._version = _version;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getMissionsResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class getMissionsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int getMissionsResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int _outNextMissionId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public ServiceReference1.MissionInfo[] _outMissions;
        
        public getMissionsResponse() {
        }
        
        public getMissionsResponse(int getMissionsResult, int _outNextMissionId, ServiceReference1.MissionInfo[] _outMissions) {
            this.getMissionsResult = getMissionsResult;
            this._outNextMissionId = _outNextMissionId;
            this._outMissions = _outMissions;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getNextMissionHtmlById", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class getNextMissionHtmlByIdRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _version;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public int id;
        
        public getNextMissionHtmlByIdRequest() {
        }
        
        public getNextMissionHtmlByIdRequest(ServiceReference1.Login _login, string _version, int id) {
            this._login = _login;
            this._version = _version;
            this.id = id;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getNextMissionHtmlByIdResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class getNextMissionHtmlByIdResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int getNextMissionHtmlByIdResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string html;
        
        public getNextMissionHtmlByIdResponse() {
        }
        
        public getNextMissionHtmlByIdResponse(int getNextMissionHtmlByIdResult, string html) {
            this.getNextMissionHtmlByIdResult = getNextMissionHtmlByIdResult;
            this.html = html;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurrentMissionHtmlById", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class getCurrentMissionHtmlByIdRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _version;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public int id;
        
        public getCurrentMissionHtmlByIdRequest() {
        }
        
        public getCurrentMissionHtmlByIdRequest(ServiceReference1.Login _login, string _version, int id) {
            this._login = _login;
            this._version = _version;
            this.id = id;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurrentMissionHtmlByIdResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class getCurrentMissionHtmlByIdResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int getCurrentMissionHtmlByIdResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string html;
        
        public getCurrentMissionHtmlByIdResponse() {
        }
        
        public getCurrentMissionHtmlByIdResponse(int getCurrentMissionHtmlByIdResult, string html) {
            this.getCurrentMissionHtmlByIdResult = getCurrentMissionHtmlByIdResult;
            this.html = html;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurrentUserMission", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class getCurrentUserMissionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _version;
        
        public getCurrentUserMissionRequest() {
        }
        
        public getCurrentUserMissionRequest(ServiceReference1.Login _login, string _version) {
            this._login = _login;
            this._version = _version;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCurrentUserMissionResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class getCurrentUserMissionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int getCurrentUserMissionResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public ServiceReference1.MissionInfo _outMission;
        
        public getCurrentUserMissionResponse() {
        }
        
        public getCurrentUserMissionResponse(int getCurrentUserMissionResult, ServiceReference1.MissionInfo _outMission) {
            this.getCurrentUserMissionResult = getCurrentUserMissionResult;
            this._outMission = _outMission;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getQrCodeNextMissionHtmlByEmployee", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class getQrCodeNextMissionHtmlByEmployeeRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _version;
        
        public getQrCodeNextMissionHtmlByEmployeeRequest() {
        }
        
        public getQrCodeNextMissionHtmlByEmployeeRequest(ServiceReference1.Login _login, string _version) {
            this._login = _login;
            this._version = _version;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getQrCodeNextMissionHtmlByEmployeeResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class getQrCodeNextMissionHtmlByEmployeeResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int getQrCodeNextMissionHtmlByEmployeeResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string html;
        
        public getQrCodeNextMissionHtmlByEmployeeResponse() {
        }
        
        public getQrCodeNextMissionHtmlByEmployeeResponse(int getQrCodeNextMissionHtmlByEmployeeResult, string html) {
            this.getQrCodeNextMissionHtmlByEmployeeResult = getQrCodeNextMissionHtmlByEmployeeResult;
            this.html = html;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    public partial class ServiceClient : System.ServiceModel.ClientBase<ServiceReference1.IService>, ServiceReference1.IService {
        
        public ServiceClient() : 
                base(ServiceClient.GetDefaultBinding(), ServiceClient.GetDefaultEndpointAddress()) {
            this.Endpoint.Name = EndpointConfiguration.BasicHttpBinding_IService.ToString();
        }
        
        public ServiceClient(EndpointConfiguration endpointConfiguration) : 
                base(ServiceClient.GetBindingForEndpoint(endpointConfiguration), ServiceClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public ServiceClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(ServiceClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public ServiceClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(ServiceClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.CheckVersionResponse> CheckVersionAsync(ServiceReference1.CheckVersionRequest request) {
            return base.Channel.CheckVersionAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.LoginResponse> LoginAsync(ServiceReference1.LoginRequest request) {
            return base.Channel.LoginAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.ComeResponse> ComeAsync(ServiceReference1.ComeRequest request) {
            return base.Channel.ComeAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.GoResponse> GoAsync(ServiceReference1.GoRequest request) {
            return base.Channel.GoAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.getEvaluationResponse> getEvaluationAsync(ServiceReference1.getEvaluationRequest request) {
            return base.Channel.getEvaluationAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.ReconfimationResponse> ReconfimationAsync(ServiceReference1.ReconfimationRequest request) {
            return base.Channel.ReconfimationAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.getAdressGPSPositionToleranceResponse> getAdressGPSPositionToleranceAsync(ServiceReference1.getAdressGPSPositionToleranceRequest request) {
            return base.Channel.getAdressGPSPositionToleranceAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.ComeBDEResponse> ComeBDEAsync(ServiceReference1.ComeBDERequest request) {
            return base.Channel.ComeBDEAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.GoBDEResponse> GoBDEAsync(ServiceReference1.GoBDERequest request) {
            return base.Channel.GoBDEAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.RemarkResponse> RemarkAsync(ServiceReference1.RemarkRequest request) {
            return base.Channel.RemarkAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.SendEventInfoPictureResponse> SendEventInfoPictureAsync(ServiceReference1.SendEventInfoPictureRequest request) {
            return base.Channel.SendEventInfoPictureAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.getAbsencesResponse> getAbsencesAsync(ServiceReference1.getAbsencesRequest request) {
            return base.Channel.getAbsencesAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.setAbsenceResponse> setAbsenceAsync(ServiceReference1.setAbsenceRequest request) {
            return base.Channel.setAbsenceAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.getMissionsResponse> getMissionsAsync(ServiceReference1.getMissionsRequest request) {
            return base.Channel.getMissionsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.getNextMissionHtmlByIdResponse> getNextMissionHtmlByIdAsync(ServiceReference1.getNextMissionHtmlByIdRequest request) {
            return base.Channel.getNextMissionHtmlByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.getCurrentMissionHtmlByIdResponse> getCurrentMissionHtmlByIdAsync(ServiceReference1.getCurrentMissionHtmlByIdRequest request) {
            return base.Channel.getCurrentMissionHtmlByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.getCurrentUserMissionResponse> getCurrentUserMissionAsync(ServiceReference1.getCurrentUserMissionRequest request) {
            return base.Channel.getCurrentUserMissionAsync(request);
        }
        
        public System.Threading.Tasks.Task<ServiceReference1.getQrCodeNextMissionHtmlByEmployeeResponse> getQrCodeNextMissionHtmlByEmployeeAsync(ServiceReference1.getQrCodeNextMissionHtmlByEmployeeRequest request) {
            return base.Channel.getQrCodeNextMissionHtmlByEmployeeAsync(request);
        }
        
        public System.Threading.Tasks.Task<int> SaveToLogAsync(ServiceReference1.Login _login, string _data) {
            return base.Channel.SaveToLogAsync(_login, _data);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IService)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IService)) {
                return new System.ServiceModel.EndpointAddress("http://timeservice.example:8091/Service.svc");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            return ServiceClient.GetBindingForEndpoint(EndpointConfiguration.BasicHttpBinding_IService);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return ServiceClient.GetEndpointAddress(EndpointConfiguration.BasicHttpBinding_IService);
        }
        
        public enum EndpointConfiguration {
            
            BasicHttpBinding_IService,
        }
    }
}
