/*
 * Stacks a notification's time, its text and a thin divider line vertically, binding Text to Time
 * and Content on the binding context.
 */
using Xamarin.Forms;

namespace norroRex
{
    public class NotificationView : StackLayout
    {
        public CustomLabel LBTime;
        public CustomLabel LBContent;
        public NotificationView()
        {
            WidthRequest = Settings.NotificationViewWidth;
            BackgroundColor = Color.Transparent;
            // The 5-unit padding on each side is why each child is
            // Settings.NotificationViewWidth-10 wide, which fills the inner width exactly.
            Padding = new Thickness(5, 5, 5, 5);
            Spacing = 5;
            LBTime = new CustomLabel
            {
                WidthRequest = Settings.NotificationViewWidth - 10,
                HeightRequest = Settings.CustomLabelheight,
                TextColor = Settings.UnFocusColor,
                FontSize = Settings.FontSize - 2,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Settings.EnglishFontFamily
            };
            LBTime.SetBinding(Label.TextProperty, "Time");
            Children.Add(LBTime);
            // This label has no HeightRequest, so its height follows its text, while the time row
            // stays one label high.
            LBContent = new CustomLabel
            {
                WidthRequest = Settings.NotificationViewWidth - 10,
                TextColor = Color.Black,
                FontSize = Settings.FontSize,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Settings.EnglishFontFamily
            };
            LBContent.SetBinding(Label.TextProperty, "Content");
            Children.Add(LBContent);
            // A label with no text and a height of 1 serves as the separator. Its UnFocusColor
            // background is what shows.
            var lineLB = new CustomLabel
            {
                BackgroundColor = Settings.UnFocusColor,
                WidthRequest = Settings.NotificationViewWidth - 10,
                HeightRequest = 1
            };
            Children.Add(lineLB);

        }
    }
}
