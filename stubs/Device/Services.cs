// The app's platform services, as a phone's platform project registers them, standing in on this machine:
// text files in a data folder, toasts printed, picture sizes and crops with SkiaSharp, hiding the app,
// and an app store that answers the version a setting gives.
using System;
using System.IO;
using System.Threading.Tasks;
using norroRex.Interfaces;
using SkiaSharp;
using Xamarin.Forms;

namespace norroRex.Device
{
    public class SaveAndLoad : ISaveAndLoad
    {
        // NORROREX_DATA names the folder that keeps the app's files (the saved session, Cash.txt).
        static string Folder => Environment.GetEnvironmentVariable("NORROREX_DATA") ?? Path.Combine(AppContext.BaseDirectory, "data");
        public void SaveText(string filename, string text)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, filename), text);
        }
        public string LoadText(string filename)
        {
            var path = Path.Combine(Folder, filename);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        public void SaveTextAsync(string filename, string text) => SaveText(filename, text);
        public Task<string> LoadTextAsync(string filename) => Task.FromResult(LoadText(filename));
    }

    public class Toast : IMyToast
    {
        public void MakeText(string Text, bool Short) => Program.Print("toast: " + Text);
    }

    public class ImageResource : IImageResource
    {
        public Size GetSize(string fileName)
        {
            using (var codec = File.Exists(fileName) ? SKCodec.Create(fileName) : null)
                return codec == null ? new Size(0, 0) : new Size(codec.Info.Width, codec.Info.Height);
        }
    }

    public class ImageResizer : IImageResizer
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            using (var bitmap = SKBitmap.Decode(imageData))
                return Draw(bitmap, new SKRect(0, 0, bitmap.Width, bitmap.Height), (int)width, (int)height);
        }
        public byte[] CropImage(byte[] photoToCropBytes, Rectangle rectangleToCrop, double outputWidth, double outputHeight)
        {
            using (var bitmap = SKBitmap.Decode(photoToCropBytes))
                return Draw(bitmap, new SKRect((float)rectangleToCrop.Left, (float)rectangleToCrop.Top, (float)rectangleToCrop.Right, (float)rectangleToCrop.Bottom), (int)outputWidth, (int)outputHeight);
        }
        static byte[] Draw(SKBitmap bitmap, SKRect source, int width, int height)
        {
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            {
                surface.Canvas.DrawBitmap(bitmap, source, new SKRect(0, 0, width, height));
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                    return data.ToArray();
            }
        }
    }

    public class AppHider : IAppHider
    {
        public void HideApp() => Program.Hidden = true;
    }

    public class VersionChecker : IVersionChecker
    {
        // NORROREX_STORE_VERSION is the version the app store answers.
        public Task<string> GetAppStoreAppVersion() => Task.FromResult(Environment.GetEnvironmentVariable("NORROREX_STORE_VERSION") ?? "1.0");
        public void OpenAppOnAppStore() => Program.Print("open: https://store.example/apps/norroRex");
    }
}
