#pragma warning disable 1591

namespace ServiceReference1 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Login", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class LoginRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _version;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _language;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public int _oRoleID;
        
        public LoginRequest() {
        }
        
        public LoginRequest(ServiceReference1.Login _login, string _version, string _language, int _oRoleID) {
            this._login = _login;
            this._version = _version;
            this._language = _language;
            this._oRoleID = _oRoleID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="LoginResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class LoginResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int LoginResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int _oRoleID;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _oCompanyName;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public bool _oAtWork;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public ServiceReference1.CustomerInfo _oOpenCustomerInfo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=5)]
        public ServiceReference1.BDEInfo _oOpenBDEInfo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=6)]
        public ServiceReference1.UserSettings _oUserSettings;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=7)]
        public ServiceReference1.Commission[] _commissions;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=8)]
        public ServiceReference1.Work[] _works;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=9)]
        public ServiceReference1.RoleV2[] _oRoles;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=10)]
        public ServiceReference1.AbsenceReason[] _oAbsenceReasons;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=11)]
        public string _oNextMission;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=12)]
        public string _oClientNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=13)]
        public string[] _oSupportedLanguages;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=14)]
        public string _oMessageCaption;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=15)]
        public string _oMessage;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=16)]
        public int _oMessagetype;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=17)]
        public bool _oAccepted;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=18)]
        public int _oPZEID;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=19)]
        public int _oBDEID;
        
        public LoginResponse() {
        }
        
        public LoginResponse(int LoginResult, int _oRoleID, string _oCompanyName, bool _oAtWork, ServiceReference1.CustomerInfo _oOpenCustomerInfo, ServiceReference1.BDEInfo _oOpenBDEInfo, ServiceReference1.UserSettings _oUserSettings, ServiceReference1.Commission[] _commissions, ServiceReference1.Work[] _works, ServiceReference1.RoleV2[] _oRoles, ServiceReference1.AbsenceReason[] _oAbsenceReasons, string _oNextMission, string _oClientNumber, string[] _oSupportedLanguages, string _oMessageCaption, string _oMessage, int _oMessagetype, bool _oAccepted, int _oPZEID, int _oBDEID) {
            this.LoginResult = LoginResult;
            this._oRoleID = _oRoleID;
            this._oCompanyName = _oCompanyName;
            this._oAtWork = _oAtWork;
            this._oOpenCustomerInfo = _oOpenCustomerInfo;
            this._oOpenBDEInfo = _oOpenBDEInfo;
            this._oUserSettings = _oUserSettings;
            this._commissions = _commissions;
            this._works = _works;
            this._oRoles = _oRoles;
            this._oAbsenceReasons = _oAbsenceReasons;
            this._oNextMission = _oNextMission;
            this._oClientNumber = _oClientNumber;
            this._oSupportedLanguages = _oSupportedLanguages;
            this._oMessageCaption = _oMessageCaption;
            this._oMessage = _oMessage;
            this._oMessagetype = _oMessagetype;
            this._oAccepted = _oAccepted;
            this._oPZEID = _oPZEID;
            this._oBDEID = _oBDEID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Come", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class ComeRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public ServiceReference1.ActivityV2 _activity;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public int _rolleID;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _version;
        
        public ComeRequest() {
        }
        
        public ComeRequest(ServiceReference1.Login _login, ServiceReference1.ActivityV2 _activity, int _rolleID, string _version) {
            this._login = _login;
            this._activity = _activity;
            this._rolleID = _rolleID;
            this._version = _version;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ComeResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class ComeResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int ComeResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public ServiceReference1.CustomerInfo _oCustomerInfo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _oMessageCaption;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _oMessage;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public int _oMessagetype;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=5)]
        public bool _oAccepted;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=6)]
        public int _oPZEID;
        
        public ComeResponse() {
        }
        
        public ComeResponse(int ComeResult, ServiceReference1.CustomerInfo _oCustomerInfo, string _oMessageCaption, string _oMessage, int _oMessagetype, bool _oAccepted, int _oPZEID) {
            this.ComeResult = ComeResult;
            this._oCustomerInfo = _oCustomerInfo;
            this._oMessageCaption = _oMessageCaption;
            this._oMessage = _oMessage;
            this._oMessagetype = _oMessagetype;
            this._oAccepted = _oAccepted;
            this._oPZEID = _oPZEID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Go", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class GoRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public ServiceReference1.ActivityV2 _activity;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public bool _tracking;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _eventInfoRemark;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public string _version;
        
        public GoRequest() {
        }
        
        public GoRequest(ServiceReference1.Login _login, ServiceReference1.ActivityV2 _activity, bool _tracking, string _eventInfoRemark, string _version) {
            this._login = _login;
            this._activity = _activity;
            this._tracking = _tracking;
            this._eventInfoRemark = _eventInfoRemark;
            this._version = _version;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GoResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class GoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int GoResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _oNextMission;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public string _oMessageCaption;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _oMessage;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public int _oMessagetype;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=5)]
        public bool _oAccepted;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=6)]
        public int _oEventInfoID;
        
        public GoResponse() {
        }
        
        public GoResponse(int GoResult, string _oNextMission, string _oMessageCaption, string _oMessage, int _oMessagetype, bool _oAccepted, int _oEventInfoID) {
            this.GoResult = GoResult;
            this._oNextMission = _oNextMission;
            this._oMessageCaption = _oMessageCaption;
            this._oMessage = _oMessage;
            this._oMessagetype = _oMessagetype;
            this._oAccepted = _oAccepted;
            this._oEventInfoID = _oEventInfoID;
        }
    }
}

#pragma warning restore 1591
