/*
 * Adds a DisplayMemberPath property to Picker. Setting it to a property name makes each item show
 * that property through ItemDisplayBinding, and an empty or null name clears the binding, so items
 * fall back to their default text.
 */
namespace BraleTec.Custom
{
    /// <summary>
    /// A picker whose items show the property named by DisplayMemberPath.
    /// </summary>
    public class BindablePicker : Picker
    {
        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(
            nameof(DisplayMemberPath), typeof(string), typeof(BindablePicker), null,
            propertyChanged: (b, o, n) => ((Picker)b).ItemDisplayBinding = string.IsNullOrEmpty((string)n) ? null : new Binding((string)n));

        public string DisplayMemberPath
        {
            get => (string)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }
    }
}
