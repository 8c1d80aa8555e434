// Stand-in for ZXing.Net.Mobile (MobileBarcodeScanner), which no registry here serves: gives ZXing.Net's Result for the code the camera is pointed at.
using System.Threading.Tasks;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        // The code the device's camera is pointed at; null when none.
        public static string PointedAt;

        public Task<Result> Scan()
        {
            return Task.FromResult(PointedAt == null ? null : new Result(PointedAt, null, null, BarcodeFormat.QR_CODE));
        }
    }
}
