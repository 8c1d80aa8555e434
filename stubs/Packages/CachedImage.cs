// Stand-in for FFImageLoading.Forms (CachedImage), which no registry here serves: an image view with the members the app calls.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// Loads and draws nothing, unlike FFImageLoading's CachedImage, which fetches, caches and
    /// shows its Source.
    /// </summary>
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null);
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
        public Aspect Aspect
        {
            get { return (Aspect)GetValue(AspectProperty); }
            set { SetValue(AspectProperty, value); }
        }
        public bool DownsampleToViewSize { get; set; }
        public bool BitmapOptimizations { get; set; }
    }
}
