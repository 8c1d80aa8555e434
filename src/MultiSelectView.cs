/*
 * A list cell that shows one MultiSelectViewItem as a bold formatted name on the left and a
 * tappable selection image on the right, with sizes and positions taken from Settings. Tapping the
 * image swaps its source between two shared static images. The two-way binding carries that source
 * back into the bound item's ImgSelected, so the item records whether it is selected. The item's
 * Id is bound onto the tag of a hidden label. Each constructed cell also adds itself to
 * Settings.MultiSelectViewList.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace norroRex
{
    public class MultiSelectViewItem
    {
        public ImageSource ImgSelected { get; set; }
        public FormattedString Name { get; set; }
        public int Index { get; set; }
        public String Id { get; set; }
        public MultiSelectView Item { get; set; }
    }
    public class MultiSelectView : ViewCell
    {
        /// <summary>
        /// These are shared instances, and ImgSelectedClick compares against PassUn by reference.
        /// The toggle therefore sees "unselected" only when the current source is this same object,
        /// not another source built from the same resource.
        /// </summary>
        public static ImageSource PassUn = ImageSource.FromResource("norroRex.Images.PassUn.png");
        public static ImageSource Pass = ImageSource.FromResource("norroRex.Images.Pass.png");
        public CachedImage ImgSelected = new CachedImage();
        public CustomLabel LBName = new CustomLabel();
        public CustomLabel LBId = new CustomLabel();
        public MultiSelectView()
        {
            AbsoluteLayout abLayout = new AbsoluteLayout()
            {
                WidthRequest = Settings.TechnicianViewWidth,
                HeightRequest = Settings.TechnicianViewHeight
            };

            // w is reused as the side of the square selection image. For example, with a view
            // width of 300 and a label height of 30, the name label is 300-45=255 wide and the
            // image sits at x=300-30-5=265. This keeps a 5-unit margin on each side of the image.
            double x = 5, y = 5, h = abLayout.HeightRequest, w = Settings.CustomLabelheight;

            LBName = new CustomLabel()
            {
                WidthRequest = (abLayout.WidthRequest) - (w + 15),
                HeightRequest = Settings.CustomLabelheight,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = Settings.FontSize + 1,

            };
            LBName.SetBinding(Label.FormattedTextProperty, "Name");
            x = 5;
            abLayout.Children.Add(LBName, new Point(x, y));
            LBId = new CustomLabel()
            {
                WidthRequest = 1,
                HeightRequest = 1,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = Settings.FontSize + 1,
                IsVisible = false,
                Text = "",

                BackgroundColor = Color.Transparent,
            };
            LBId.SetBinding(CustomLabel.TagProperty, "Id");
            abLayout.Children.Add(LBId, new Point(0, 0));
           ImgSelected = new CachedImage()
            {
                WidthRequest = w,
                HeightRequest = w,
                Aspect = Aspect.Fill,
                Source = PassUn
            };
            // The bound item's ImgSelected replaces the initial PassUn once a binding context is
            // set. TwoWay makes each tap's new source flow back into the item.
            ImgSelected.SetBinding(CachedImage.SourceProperty, "ImgSelected", BindingMode.TwoWay);
            x = (abLayout.WidthRequest) - (ImgSelected.WidthRequest) - 5;
            abLayout.Children.Add(ImgSelected, new Point(x, 5));
            Settings.SetFont(ref abLayout);
            View = abLayout;
            ImgSelected.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ImgSelectedClick();
                })
            });
            // Every constructed cell is appended to this shared list, and nothing in this class
            // removes it.
            Settings.MultiSelectViewList.Add(this);
        }
        void ImgSelectedClick()
        {
            if (ImgSelected.Source == PassUn)
            {
                ImgSelected.Source = Pass;
            }
            else
            {
                ImgSelected.Source = PassUn;
            }
        }
    }
}
