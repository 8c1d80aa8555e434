// Stand-in for AsNum.XFControls (Radio), which no registry here serves: a labelled radio that a tap selects.
using Xamarin.Forms;

namespace AsNum.XFControls
{
    public class Radio : View
    {
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(Radio), false);

        public Radio()
        {
            var tap = new TapGestureRecognizer();
            // Selected after the handlers that the app adds, which read the state the tap found.
            tap.Tapped += (s, e) => Device.BeginInvokeOnMainThread(() => IsSelected = true);
            GestureRecognizers.Add(tap);
        }
        public string Text { get; set; }
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        public TextAlignment TextAlignment { get; set; }
        public ImageSource OnImg { get; set; }
        public ImageSource OffImg { get; set; }
    }
}
