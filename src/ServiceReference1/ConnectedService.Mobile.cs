namespace ServiceReference1
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Login", Namespace="http://schemas.datacontract.org/2004/07/BraleTec_WebService.Model")]
    public partial class Login
    {
        
        private string AppCodeField;
        
        private string AppVersionField;
        
        private string CompanyNumberField;
        
        private string DeviceIDField;

        private string DeviceNameField;
        
        private string InitialsField;
        
        private string PasswordHashField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AppCode
        {
            get
            {
                return this.AppCodeField;
            }
            set
            {
                this.AppCodeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AppVersion
        {
            get
            {
                return this.AppVersionField;
            }
            set
            {
                this.AppVersionField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CompanyNumber
        {
            get
            {
                return this.CompanyNumberField;
            }
            set
            {
                this.CompanyNumberField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceID
        {
            get
            {
                return this.DeviceIDField;
            }
            set
            {
                this.DeviceIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DeviceName
        {
            get
            {
                return this.DeviceNameField;
            }
            set
            {
                this.DeviceNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Initials
        {
            get
            {
                return this.InitialsField;
            }
            set
            {
                this.InitialsField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PasswordHash
        {
            get
            {
                return this.PasswordHashField;
            }
            set
            {
                this.PasswordHashField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CustomerInfo", Namespace="http://schemas.datacontract.org/2004/07/BraleTec_WebService.Model")]
    public partial class CustomerInfo
    {
        
        private float GPSLatitudeField;
        
        private float GPSLongitudeField;

        private int GPSPositionToleranceField;
        
        private string GenAdressField;
        
        private System.Nullable<System.DateTime> GoTimeField;
        
        private int MinutesUntilAlarmField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float GPSLatitude
        {
            get
            {
                return this.GPSLatitudeField;
            }
            set
            {
                this.GPSLatitudeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float GPSLongitude
        {
            get
            {
                return this.GPSLongitudeField;
            }
            set
            {
                this.GPSLongitudeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int GPSPositionTolerance
        {
            get
            {
                return this.GPSPositionToleranceField;
            }
            set
            {
                this.GPSPositionToleranceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GenAdress
        {
            get
            {
                return this.GenAdressField;
            }
            set
            {
                this.GenAdressField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> GoTime
        {
            get
            {
                return this.GoTimeField;
            }
            set
            {
                this.GoTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MinutesUntilAlarm
        {
            get
            {
                return this.MinutesUntilAlarmField;
            }
            set
            {
                this.MinutesUntilAlarmField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BDEInfo", Namespace="http://schemas.datacontract.org/2004/07/BraleTec_WebService.Model")]
    public partial class BDEInfo
    {
        
        private string CommissionNumberField;
        
        private string WorkCodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CommissionNumber
        {
            get
            {
                return this.CommissionNumberField;
            }
            set
            {
                this.CommissionNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string WorkCode
        {
            get
            {
                return this.WorkCodeField;
            }
            set
            {
                this.WorkCodeField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserSettings", Namespace="http://schemas.datacontract.org/2004/07/BraleTec_WebService.Model")]
    public partial class UserSettings
    {
        
        private bool AllowBDEField;
        
        private bool AllowBDETimeEditField;
        
        private bool AllowClosedVisitsPreviewField;
        
        private bool AllowNotesField;
        
        private bool AllowScannerField;
        
        private string AnnotationField;
        
        private bool ErlaubenDropdownsField;

        private Evaluation[] EvaluationsField;
        
        private bool GPSActiveField;
        
        private int GPSMinAccuracyField;
        
        private int GPSTrackingIntervallField;
        
        private string LanguageField;
        
        private int MaxPictureCountField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowBDE
        {
            get
            {
                return this.AllowBDEField;
            }
            set
            {
                this.AllowBDEField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowBDETimeEdit
        {
            get
            {
                return this.AllowBDETimeEditField;
            }
            set
            {
                this.AllowBDETimeEditField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowClosedVisitsPreview
        {
            get
            {
                return this.AllowClosedVisitsPreviewField;
            }
            set
            {
                this.AllowClosedVisitsPreviewField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowNotes
        {
            get
            {
                return this.AllowNotesField;
            }
            set
            {
                this.AllowNotesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllowScanner
        {
            get
            {
                return this.AllowScannerField;
            }
            set
            {
                this.AllowScannerField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Annotation
        {
            get
            {
                return this.AnnotationField;
            }
            set
            {
                this.AnnotationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ErlaubenDropdowns
        {
            get
            {
                return this.ErlaubenDropdownsField;
            }
            set
            {
                this.ErlaubenDropdownsField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public Evaluation[] Evaluations
        {
            get
            {
                return this.EvaluationsField;
            }
            set
            {
                this.EvaluationsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool GPSActive
        {
            get
            {
                return this.GPSActiveField;
            }
            set
            {
                this.GPSActiveField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int GPSMinAccuracy
        {
            get
            {
                return this.GPSMinAccuracyField;
            }
            set
            {
                this.GPSMinAccuracyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int GPSTrackingIntervall
        {
            get
            {
                return this.GPSTrackingIntervallField;
            }
            set
            {
                this.GPSTrackingIntervallField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Language
        {
            get
            {
                return this.LanguageField;
            }
            set
            {
                this.LanguageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MaxPictureCount
        {
            get
            {
                return this.MaxPictureCountField;
            }
            set
            {
                this.MaxPictureCountField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Evaluation", Namespace="http://schemas.datacontract.org/2004/07/BraleTec_WebService.Model")]
    public partial class Evaluation
    {
        
        private int IDField;
        
        private string NameField;
        
        private System.DateTime SinceField;
        
        private string ViewNameField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ID
        {
            get
            {
                return this.IDField;
            }
            set
            {
                this.IDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get
            {
                return this.NameField;
            }
            set
            {
                this.NameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime Since
        {
            get
            {
                return this.SinceField;
            }
            set
            {
                this.SinceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ViewName
        {
            get
            {
                return this.ViewNameField;
            }
            set
            {
                this.ViewNameField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Commission", Namespace="http://schemas.datacontract.org/2004/07/BraleTec_WebService.Model")]
    public partial class Commission
    {
        
        private string NumberField;
        
        private int OccurrenceField;
        
        private string TextField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Number
        {
            get
            {
                return this.NumberField;
            }
            set
            {
                this.NumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Occurrence
        {
            get
            {
                return this.OccurrenceField;
            }
            set
            {
                this.OccurrenceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text
        {
            get
            {
                return this.TextField;
            }
            set
            {
                this.TextField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Work", Namespace="http://schemas.datacontract.org/2004/07/BraleTec_WebService.Model")]
    public partial class Work
    {
        
        private string CodeField;
        
        private int OccurrenceField;
        
        private string TextField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Code
        {
            get
            {
                return this.CodeField;
            }
            set
            {
                this.CodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Occurrence
        {
            get
            {
                return this.OccurrenceField;
            }
            set
            {
                this.OccurrenceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text
        {
            get
            {
                return this.TextField;
            }
            set
            {
                this.TextField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RoleV2", Namespace="http://schemas.datacontract.org/2004/07/evvatiaSMARTTIME_WebService.ModelV2")]
    public partial class RoleV2
    {
        
        private int IDField;
        
        private string NameField;
        
        private RoleTypeEnum RoleTypeField;
        
        private bool ShowAddressField;

        private bool UseMissionSelectionField;
        
        private bool UseQrCodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ID
        {
            get
            {
                return this.IDField;
            }
            set
            {
                this.IDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name
        {
            get
            {
                return this.NameField;
            }
            set
            {
                this.NameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RoleTypeEnum RoleType
        {
            get
            {
                return this.RoleTypeField;
            }
            set
            {
                this.RoleTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShowAddress
        {
            get
            {
                return this.ShowAddressField;
            }
            set
            {
                this.ShowAddressField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool UseMissionSelection
        {
            get
            {
                return this.UseMissionSelectionField;
            }
            set
            {
                this.UseMissionSelectionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool UseQrCode
        {
            get
            {
                return this.UseQrCodeField;
            }
            set
            {
                this.UseQrCodeField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AbsenceReason", Namespace="http://schemas.datacontract.org/2004/07/BraleTec_WebService.Model")]
    public partial class AbsenceReason
    {
        
        private int IDField;
        
        private string TextField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ID
        {
            get
            {
                return this.IDField;
            }
            set
            {
                this.IDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text
        {
            get
            {
                return this.TextField;
            }
            set
            {
                this.TextField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActivityV2", Namespace="http://schemas.datacontract.org/2004/07/BraleTec_WebService.Model")]
    public partial class ActivityV2
    {
        
        private System.Nullable<System.DateTime> ActivityDateTimeField;

        private System.Nullable<double> ActivityTimeZoneOffsetMinutesField;
        
        private string ClientnumberField;
        
        private string CommissionNumberField;
        
        private float GPSLatitudeField;
        
        private float GPSLongitudeField;
        
        private float LocationAccuracyField;
        
        private System.Nullable<int> MissionIDField;
        
        private System.Nullable<bool> OfflineField;
        
        private RoleTypeEnum RoleTypeField;
        
        private string WorkCodeField;
        
        private string ZoneIDField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> ActivityDateTime
        {
            get
            {
                return this.ActivityDateTimeField;
            }
            set
            {
                this.ActivityDateTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<double> ActivityTimeZoneOffsetMinutes
        {
            get
            {
                return this.ActivityTimeZoneOffsetMinutesField;
            }
            set
            {
                this.ActivityTimeZoneOffsetMinutesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Clientnumber
        {
            get
            {
                return this.ClientnumberField;
            }
            set
            {
                this.ClientnumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CommissionNumber
        {
            get
            {
                return this.CommissionNumberField;
            }
            set
            {
                this.CommissionNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float GPSLatitude
        {
            get
            {
                return this.GPSLatitudeField;
            }
            set
            {
                this.GPSLatitudeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float GPSLongitude
        {
            get
            {
                return this.GPSLongitudeField;
            }
            set
            {
                this.GPSLongitudeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float LocationAccuracy
        {
            get
            {
                return this.LocationAccuracyField;
            }
            set
            {
                this.LocationAccuracyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> MissionID
        {
            get
            {
                return this.MissionIDField;
            }
            set
            {
                this.MissionIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> Offline
        {
            get
            {
                return this.OfflineField;
            }
            set
            {
                this.OfflineField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public RoleTypeEnum RoleType
        {
            get
            {
                return this.RoleTypeField;
            }
            set
            {
                this.RoleTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string WorkCode
        {
            get
            {
                return this.WorkCodeField;
            }
            set
            {
                this.WorkCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ZoneID
        {
            get
            {
                return this.ZoneIDField;
            }
            set
            {
                this.ZoneIDField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Absence", Namespace="http://schemas.datacontract.org/2004/07/BraleTec_WebService.Model")]
    public partial class Absence
    {
        
        private bool AllDayField;
        
        private System.DateTime DateFromField;
        
        private System.DateTime DateToField;
        
        private string DaysField;
        
        private bool EditableField;
        
        private System.Nullable<int> IDField;
        
        private string NoticeField;
        
        private int ReasonIDField;
        
        private string ReasonTextField;
        
        private int StateIDField;
        
        private string StateTextField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool AllDay
        {
            get
            {
                return this.AllDayField;
            }
            set
            {
                this.AllDayField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DateFrom
        {
            get
            {
                return this.DateFromField;
            }
            set
            {
                this.DateFromField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DateTo
        {
            get
            {
                return this.DateToField;
            }
            set
            {
                this.DateToField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Days
        {
            get
            {
                return this.DaysField;
            }
            set
            {
                this.DaysField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Editable
        {
            get
            {
                return this.EditableField;
            }
            set
            {
                this.EditableField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> ID
        {
            get
            {
                return this.IDField;
            }
            set
            {
                this.IDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Notice
        {
            get
            {
                return this.NoticeField;
            }
            set
            {
                this.NoticeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ReasonID
        {
            get
            {
                return this.ReasonIDField;
            }
            set
            {
                this.ReasonIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ReasonText
        {
            get
            {
                return this.ReasonTextField;
            }
            set
            {
                this.ReasonTextField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int StateID
        {
            get
            {
                return this.StateIDField;
            }
            set
            {
                this.StateIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StateText
        {
            get
            {
                return this.StateTextField;
            }
            set
            {
                this.StateTextField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MissionInfo", Namespace="http://schemas.datacontract.org/2004/07/BraleTec_WebService.Model")]
    public partial class MissionInfo
    {
        
        private string AdresseNummerField;
        
        private int IDField;
        
        private float MengeField;
        
        private System.Nullable<System.DateTime> StartField;

        private int StatusField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AdresseNummer
        {
            get
            {
                return this.AdresseNummerField;
            }
            set
            {
                this.AdresseNummerField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ID
        {
            get
            {
                return this.IDField;
            }
            set
            {
                this.IDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float Menge
        {
            get
            {
                return this.MengeField;
            }
            set
            {
                this.MengeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> Start
        {
            get
            {
                return this.StartField;
            }
            set
            {
                this.StartField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Status
        {
            get
            {
                return this.StatusField;
            }
            set
            {
                this.StatusField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CheckVersion", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class CheckVersionRequest
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public ServiceReference1.Login _login;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public string _version;
        
        public CheckVersionRequest()
        {
        }
        
        public CheckVersionRequest(ServiceReference1.Login _login, string _version)
        {
            this._login = _login;
            this._version = _version;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "8.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CheckVersionResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class CheckVersionResponse
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int CheckVersionResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int _oUserID;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public int _oCompanyID;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public string _oMessageCaption;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public string _oMessage;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=5)]
        public int _oMessagetype;
        
        public CheckVersionResponse()
        {
        }
        
        public CheckVersionResponse(int CheckVersionResult, int _oUserID, int _oCompanyID, string _oMessageCaption, string _oMessage, int _oMessagetype)
        {
            this.CheckVersionResult = CheckVersionResult;
            this._oUserID = _oUserID;
            this._oCompanyID = _oCompanyID;
            this._oMessageCaption = _oMessageCaption;
            this._oMessage = _oMessage;
            this._oMessagetype = _oMessagetype;
        }
    }
}
