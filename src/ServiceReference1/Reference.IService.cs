namespace ServiceReference1 {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RoleTypeEnum", Namespace="http://schemas.datacontract.org/2004/07/evvatiaSMARTTIME_WebService.ModelV2" +
        "")]
    public enum RoleTypeEnum : int {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pze = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BdeGeplant = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BdeUngeplant = 3,
    }
}

namespace ServiceReference1 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.IService")]
    public interface IService {
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/CheckVersion", ReplyAction="http://tempuri.org/IService/CheckVersionResponse")]
        System.Threading.Tasks.Task<CheckVersionResponse> CheckVersionAsync(CheckVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Login", ReplyAction="http://tempuri.org/IService/LoginResponse")]
        System.Threading.Tasks.Task<LoginResponse> LoginAsync(LoginRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Come", ReplyAction="http://tempuri.org/IService/ComeResponse")]
        System.Threading.Tasks.Task<ComeResponse> ComeAsync(ComeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Go", ReplyAction="http://tempuri.org/IService/GoResponse")]
        System.Threading.Tasks.Task<GoResponse> GoAsync(GoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/getEvaluation", ReplyAction="http://tempuri.org/IService/getEvaluationResponse")]
        System.Threading.Tasks.Task<getEvaluationResponse> getEvaluationAsync(getEvaluationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Reconfimation", ReplyAction="http://tempuri.org/IService/ReconfimationResponse")]
        System.Threading.Tasks.Task<ReconfimationResponse> ReconfimationAsync(ReconfimationRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/getAdressGPSPositionTolerance", ReplyAction="http://tempuri.org/IService/getAdressGPSPositionToleranceResponse")]
        System.Threading.Tasks.Task<getAdressGPSPositionToleranceResponse> getAdressGPSPositionToleranceAsync(getAdressGPSPositionToleranceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/ComeBDE", ReplyAction="http://tempuri.org/IService/ComeBDEResponse")]
        System.Threading.Tasks.Task<ComeBDEResponse> ComeBDEAsync(ComeBDERequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/GoBDE", ReplyAction="http://tempuri.org/IService/GoBDEResponse")]
        System.Threading.Tasks.Task<GoBDEResponse> GoBDEAsync(GoBDERequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/Remark", ReplyAction="http://tempuri.org/IService/RemarkResponse")]
        System.Threading.Tasks.Task<RemarkResponse> RemarkAsync(RemarkRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/SendEventInfoPicture", ReplyAction="http://tempuri.org/IService/SendEventInfoPictureResponse")]
        System.Threading.Tasks.Task<SendEventInfoPictureResponse> SendEventInfoPictureAsync(SendEventInfoPictureRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/getAbsences", ReplyAction="http://tempuri.org/IService/getAbsencesResponse")]
        System.Threading.Tasks.Task<getAbsencesResponse> getAbsencesAsync(getAbsencesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/setAbsence", ReplyAction="http://tempuri.org/IService/setAbsenceResponse")]
        System.Threading.Tasks.Task<setAbsenceResponse> setAbsenceAsync(setAbsenceRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/getMissions", ReplyAction="http://tempuri.org/IService/getMissionsResponse")]
        System.Threading.Tasks.Task<getMissionsResponse> getMissionsAsync(getMissionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/getNextMissionHtmlById", ReplyAction="http://tempuri.org/IService/getNextMissionHtmlByIdResponse")]
        System.Threading.Tasks.Task<getNextMissionHtmlByIdResponse> getNextMissionHtmlByIdAsync(getNextMissionHtmlByIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/getCurrentMissionHtmlById", ReplyAction="http://tempuri.org/IService/getCurrentMissionHtmlByIdResponse")]
        System.Threading.Tasks.Task<getCurrentMissionHtmlByIdResponse> getCurrentMissionHtmlByIdAsync(getCurrentMissionHtmlByIdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/getCurrentUserMission", ReplyAction="http://tempuri.org/IService/getCurrentUserMissionResponse")]
        System.Threading.Tasks.Task<getCurrentUserMissionResponse> getCurrentUserMissionAsync(getCurrentUserMissionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/getQrCodeNextMissionHtmlByEmployee", ReplyAction="http://tempuri.org/IService/getQrCodeNextMissionHtmlByEmployeeResponse")]
        System.Threading.Tasks.Task<getQrCodeNextMissionHtmlByEmployeeResponse> getQrCodeNextMissionHtmlByEmployeeAsync(getQrCodeNextMissionHtmlByEmployeeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IService/SaveToLog", ReplyAction="http://tempuri.org/IService/SaveToLogResponse")]
        System.Threading.Tasks.Task<int> SaveToLogAsync(Login _login, string _data);
    }
}
