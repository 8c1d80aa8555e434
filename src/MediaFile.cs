using System.IO;

namespace norroRex
{
    /// <summary>
    /// A picked picture handed to ImageCropper: its bytes and size.
    /// </summary>
    public class MediaFile
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public MemoryStream Source { get; set; }
    }
}
