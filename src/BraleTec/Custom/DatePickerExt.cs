namespace BraleTec.Custom
{
    /// <summary>
    /// The month picker of the expenses list.
    /// </summary>
    public class DatePickerExt : DatePicker
    {
    }
}
