/*
 * Contract turning image bytes into new image bytes, either by resizing or by cropping a
 * rectangle.
 */
using Xamarin.Forms;

namespace norroRex
{
   public interface IImageResizer
    {
        byte[] ResizeImage(byte[] imageData, float width, float height);

        byte[] CropImage(byte[] photoToCropBytes, Rectangle rectangleToCrop, double outputWidth, double outputHeight);
    }
}
