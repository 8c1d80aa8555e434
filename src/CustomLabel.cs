using Xamarin.Forms;

namespace norroRex
{
    /// <summary>
    /// Label carrying a string Tag that a binding can set.
    /// </summary>
    public class CustomLabel : Label
    {
        public static readonly BindableProperty TagProperty = BindableProperty.Create(nameof(Tag), typeof(string), typeof(CustomLabel), null);

        public string Tag
        {
            get { return (string)GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }
    }

    public class CustomDatePicker : DatePicker
    {
    }
}
