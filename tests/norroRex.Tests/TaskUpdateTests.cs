/*
 * Drives staff through task updates: a technician on site with an asset scan, a photo and a
 * signature; a supervisor assigning two technicians; and a technician completing a task, which
 * asks for the customer's rating and signature first. Results are checked on screen and through
 * service.Call("GetTaskDetails"), whose JSON reply is matched as text. Uploaded pictures are
 * fetched through service.Download.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace norroRex.Tests
{
    public class TaskUpdateTests
    {
        /// <summary>
        /// The sample picture sits in the test project's folder under the repository root.
        /// </summary>
        public static readonly string Photo = Path.Combine(Phone.Root, "tests", "norroRex.Tests", "photo.png");

        [Fact]
        public void ATechnicianUpdatesATaskOnSiteWithAPhotoAndASignature()
        {
            // Staff signs in at a given position that is away from the property, so Next is
            // refused until the position is moved.
            using (var service = new WebService())
            using (var phone = service.Staff("tech", "tech123", "25.30 55.40"))
            {
                phone.Tap("SourtCut1Technician.png");
                phone.Tap("Job No: 1001");
                // The scan command sets the code the next Scan tap reads; an unknown code answers
                // a toast.
                phone.Do("scan Z-999");
                Assert.Contains("toast: Asset is not found", phone.Tap("Scan Asset QR Code"));
                phone.Do("scan A-100");
                Assert.Contains("Asset No: A-100  Asset Name: Water Heater", phone.Tap("Scan Asset QR Code"));
                phone.Tap("Select Status");
                phone.Tap("In Process");
                phone.Type("____ : ", "Replaced the breaker");
                Assert.Contains("toast: you have to be in the same property to proceed", phone.Tap("( Next )"));
                phone.Do("position 25.2048 55.2708");
                phone.Tap("( Next )");
                phone.Do("picture " + Photo);
                phone.Tap("Take Photo");
                phone.Tap("Add Signature");
                // The draw command takes the pad's element number and a stroke of x,y points.
                phone.Do("draw " + phone.Number("signature pad") + " 10,10 100,100 150,40");
                phone.Tap("Save");
                Assert.Contains("Data was sent successfully", phone.Tap("Save"));
                // After ok the updated job is gone from the list shown, and it is found on the
                // InProcess tab.
                Assert.DoesNotContain("Job No: 1001", phone.Do("ok"));
                phone.Tap("InProcess");
                phone.Tap("Job No: 1001");
                var pictures = Regex.Matches(phone.Tap("View Photos"), @"image (http://\S+)").Select(m => m.Groups[1].Value).ToList();
                Assert.Equal(2, pictures.Count);
                // The first picture matches the photo byte for byte; the second starts with 0x89,
                // the first byte of every PNG file.
                Assert.Equal(File.ReadAllBytes(Photo), service.Download(pictures[0]));
                Assert.Equal(0x89, service.Download(pictures[1])[0]);
                var task = service.Call("GetTaskDetails", "{\"TaskId\":\"T1001\"}");
                Assert.Contains("\"Status\":\"InProcess\"", task);
                Assert.Contains("\"Remarks\":\"Replaced the breaker\"", task);
                Assert.Contains("\"AssetNo\":\"A-100\"", task);
            }
        }

        [Fact]
        public void ASupervisorAssignsTwoTechnicians()
        {
            using (var service = new WebService())
            using (var phone = service.Staff("supervisor", "super123"))
            {
                phone.Tap("SourtCut1Technician.png");
                phone.Tap("Job No: 1005");
                phone.Tap("Select technician");
                // The first tick takes the first technician listed; after the search narrows the
                // list the next tick takes the remaining match, and the assignee line joins both
                // names, each followed by ";".
                phone.Tap("PassUn.png");
                var filtered = phone.Type("Search", "Sami");
                Assert.DoesNotContain("Ali Hassan", filtered);
                phone.Tap("PassUn.png");
                Assert.Contains("Assigned To: Ali Hassan;Sami Contractor;", phone.Tap("( Save )"));
                phone.Tap("Select Status");
                phone.Tap("In Process");
                phone.Tap("( Next )");
                phone.Tap("Save");
                phone.Do("ok");
                phone.Tap("InProcess");
                Assert.Contains("Assigned To: Ali Hassan;Sami Contractor;", phone.Tap("Job No: 1005"));
            }
        }

        [Fact]
        public void ATechnicianCompletingATaskTakesTheCustomersRatingFirst()
        {
            using (var service = new WebService())
            using (var phone = service.Staff("tech", "tech123"))
            {
                phone.Tap("SourtCut1Technician.png");
                phone.Tap("InProcess");
                phone.Tap("Job No: 1030");
                phone.Tap("Select Status");
                phone.Tap("Completed");
                Assert.Contains("Customer Rating", phone.Tap("( Next )"));
                phone.Tap("Rating5.png");
                // Phone.Type has no skip, so the review field, the second "____ : " on screen, is
                // filled with a raw type command.
                phone.Do("type " + phone.Number("____ : ", 1) + " Very happy");
                // Skip 1 takes the rating screen's Next; without a signature it is refused.
                Assert.Contains("toast: Please sign before saving", phone.Tap("( Next )", 1));
                phone.Do("draw " + phone.Number("signature pad") + " 5,5 80,60");
                Assert.Contains("Customer feedback was sent successfully", phone.Tap("( Next )", 1));
                // After ok the flow goes on to the photo step.
                Assert.Contains("Take Photo", phone.Do("ok"));
                var task = service.Call("GetTaskDetails", "{\"TaskId\":\"T1030\"}");
                Assert.Contains("\"CustomerRating\":\"5\"", task);
                Assert.Contains("\"CustomerReview\":\"Very happy\"", task);
                Assert.Contains("\"CustomerSignature\":\"http", task);
            }
        }
    }
}
