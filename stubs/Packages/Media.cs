// Stand-in for Plugin.Media, which no registry here serves: the camera and the gallery return the picture file that the device hands them, null when none (as when the user cancels).
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile : System.IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }
        public string Path { get; }
        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
        // Each GetStream opens its own stream, which its caller disposes; the file holds nothing open.
        public void Dispose()
        {
        }
    }
}

namespace Plugin.Media
{
    public class Media
    {
        // The picture file the device's camera or gallery returns next; taken once.
        public string NextPicture { get; set; }
        public bool IsCameraAvailable { get; set; } = true;
        public bool IsTakePhotoSupported { get; set; } = true;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }
        public Task<MediaFile> PickPhotoAsync()
        {
            return Task.FromResult(Take());
        }
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(Take());
        }
        private MediaFile Take()
        {
            var path = NextPicture;
            NextPicture = null;
            return path == null ? null : new MediaFile(path);
        }
    }

    public static class CrossMedia
    {
        public static Media Current { get; } = new Media();
    }
}
