/*
 * A list cell that shows one SelectionViewItem's Text in a bold, gray, left-aligned and vertically
 * centred label on a white background. The label's size and font size come from Settings.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace norroRex
{
    public class SelectionViewItem
    {
        public string Text { get; set; }
        public int Index { get; set; }
    }
    class SelectionView:ViewCell
    {
        public SelectionView()
        {
            CustomLabel LBSelTitle = new CustomLabel()
            {
                WidthRequest = Settings.width,
                HeightRequest = Settings.height,
                BackgroundColor = Color.White,
                TextColor = Color.FromRgb(105, 105, 105),
                FontAttributes = FontAttributes.Bold,
                FontSize = Settings.FontSize,
            };
            // Only Text is bound here, and the label itself is the cell's whole view.
            LBSelTitle.SetBinding(Label.TextProperty, "Text");
            LBSelTitle.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start;
            LBSelTitle.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;
            View = LBSelTitle;

        }
    }
}
