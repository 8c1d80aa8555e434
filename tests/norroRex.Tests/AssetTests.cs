using System.Text.RegularExpressions;
using Xunit;

namespace norroRex.Tests
{
    public class AssetTests
    {
        /// <summary>
        /// Signs in with the tech account and taps the shortcut image that leads to the asset list,
        /// returning the phone on that screen for the caller to dispose.
        /// </summary>
        static Phone OpenAssets(WebService service)
        {
            var phone = service.Staff("tech", "tech123");
            phone.Tap("SourtCut3Technician.png");
            return phone;
        }

        [Fact]
        public void TheAssetsPageWithLoadMoreAndPreviousAndTheSearchFiltersThePage()
        {
            using (var service = new WebService())
            using (var phone = OpenAssets(service))
            {
                Assert.Contains("Asset No: A-100", phone.Screen);
                // A-100 shows and A-110 does not, so the first screen holds only one page of the
                // list.
                Assert.DoesNotContain("Asset No: A-110", phone.Screen);
                var filtered = phone.Type("search", "pump");
                Assert.Contains("Fire Pump", filtered);
                Assert.DoesNotContain("Generator", filtered);
                // The search is cleared first, so LOAD MORE pages the whole list rather than the
                // filtered one.
                phone.Type("search", "");
                var next = phone.Tap("LOAD MORE");
                Assert.Contains("Asset No: A-113", next);
                // The next page replaces the first instead of adding to it.
                Assert.DoesNotContain("Asset No: A-100", next);
                Assert.Contains("Asset No: A-100", phone.Tap("PREVIOUS"));
            }
        }

        [Fact]
        public void AnAssetIsAddedWithACroppedPhoto()
        {
            using (var service = new WebService())
            using (var phone = OpenAssets(service))
            {
                phone.Tap("ADD Asset");
                phone.Do("picture " + TaskUpdateTests.Photo);
                phone.Tap("AddImage.png");
                // Cropping the picked photo leaves a 48x48 picture on the form.
                Assert.Contains("image picture 48x48", phone.Tap("( Crop )"));
                phone.Type("Asset No", "A-200");
                phone.Type("Asset Name", "Pump");
                phone.Type("Asset Value", "abc");
                // A value that is not a number is refused with a toast, and the same form is
                // filled again.
                Assert.Contains("toast: Please Enter Valid Asset Value", phone.Tap("( Continue )"));
                phone.Type("Asset Value", "900");
                Assert.Contains("Asset was added successfully", phone.Tap("( Continue )"));
                Assert.Contains("Asset No: A-200", phone.Do("ok"));
                // Reads the stored asset straight from the service and takes the Image address out
                // of its JSON.
                var image = Regex.Match(service.Call("GetAsset", "{\"AssetNo\":\"A-200\"}"), "\"Image\":\"([^\"]+)\"").Groups[1].Value;
                // 0x89 is the first byte of the PNG signature, so the download holds the uploaded
                // picture.
                Assert.Equal(0x89, service.Download(image)[0]);
                phone.Tap("ADD Asset");
                phone.Type("Asset No", "A-200");
                phone.Type("Asset Name", "Second pump");
                // A second asset with the same number, A-200, is refused as a duplicate.
                Assert.Contains("toast: Duplicate Entery Please Change Asset No", phone.Tap("( Continue )"));
            }
        }

        [Fact]
        public void AnAssetIsEdited()
        {
            using (var service = new WebService())
            using (var phone = OpenAssets(service))
            {
                phone.Tap("edit.png");
                phone.Type("Asset Name", "Electric Water Heater");
                Assert.Contains("Asset was updated successfully", phone.Tap("( Continue )"));
                Assert.Contains("Asset Name: Electric Water Heater", phone.Do("ok"));
                // Checks that the service kept the new name, not only the screen.
                Assert.Contains("Electric Water Heater", service.Call("GetAsset", "{\"AssetNo\":\"A-100\"}"));
            }
        }

        [Fact]
        public void AnAssetIsDeleted()
        {
            using (var service = new WebService())
            using (var phone = OpenAssets(service))
            {
                phone.Tap("delete.png");
                Assert.DoesNotContain("Asset No: A-100", phone.Do("yes"));
                // Once the asset is deleted, GetAsset answers the text false.
                Assert.Equal("false", service.Call("GetAsset", "{\"AssetNo\":\"A-100\"}"));
            }
        }
    }
}
