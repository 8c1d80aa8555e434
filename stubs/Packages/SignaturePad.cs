// Stand-in for SignaturePad.Forms, which no registry here serves: strokes drawn on a pad, and a PNG of them drawn with SkiaSharp.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    /// <summary>
    /// Only PNG here, where SignaturePad.Forms also offers Jpeg.
    /// </summary>
    public enum SignatureImageFormat { Png }

    public class SignaturePadView : View
    {
        public readonly List<Point[]> Strokes = new List<Point[]>();
        public Color StrokeColor { get; set; } = Color.Black;
        public float StrokeWidth { get; set; } = 2;
        public Color ClearTextColor { get; set; }

        public void Draw(params Point[] stroke)
        {
            Strokes.Add(stroke);
        }
        public void Clear()
        {
            Strokes.Clear();
        }
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format)
        {
            if (Strokes.Count == 0)
                return Task.FromResult<Stream>(null);
            int width = (int)System.Math.Max(WidthRequest, 1), height = (int)System.Math.Max(HeightRequest, 1);
            // The colour's alpha is left out, so strokes are drawn opaque, unlike
            // SignaturePad.Forms, which keeps the stroke colour as given.
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            using (var paint = new SKPaint { Color = new SKColor((byte)(StrokeColor.R * 255), (byte)(StrokeColor.G * 255), (byte)(StrokeColor.B * 255)), StrokeWidth = StrokeWidth, Style = SKPaintStyle.Stroke, IsAntialias = true })
            {
                surface.Canvas.Clear(SKColors.White);
                foreach (var stroke in Strokes)
                    for (int i = 1; i < stroke.Length; i++)
                        surface.Canvas.DrawLine((float)stroke[i - 1].X, (float)stroke[i - 1].Y, (float)stroke[i].X, (float)stroke[i].Y, paint);
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
            }
        }
    }
}
