/*
 * Contract returning a Xamarin.Forms Size for an image named by file name.
 */
using Xamarin.Forms;

namespace norroRex
{   
    public interface IImageResource
    {
       Size GetSize(string fileName);
    }
}
