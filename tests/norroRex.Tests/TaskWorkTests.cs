/*
 * Drives the app on a phone against its own freshly started WebService to check a technician's
 * work on a job: requesting materials, logging working hours that a supervisor then approves, and
 * answering the check list of a PPM task. Each test reaches screens by tapping their labels and
 * asserts on the text that the last Tap or Do returns. Each test creates and disposes its own
 * service, so every test starts from the same seeded jobs. AddMaterial fills the material request
 * form in one fixed order and hands back what Save shows.
 */
using Xunit;

namespace norroRex.Tests
{
    public class TaskWorkTests
    {
        /// <summary>
        /// Walks the whole form in the order it is filled on screen, choosing type and item from
        /// the arguments and fixed values for the rest, then returns the text shown after Save so
        /// the caller can assert success or the toast raised by the quantity.
        /// </summary>
        static string AddMaterial(Phone phone, string quantity, string type = "Inventory Items", string item = "PVC Pipe")
        {
            phone.Tap("Add Material Request");
            phone.Tap("Select Service");
            phone.Tap("Replace");
            phone.Tap("Select Type");
            phone.Tap(type);
            phone.Tap("Select Item");
            phone.Tap(item);
            phone.Tap("Select Cost Center 4");
            phone.Tap("Zone A");
            phone.Tap("Select Cost Center 5");
            phone.Tap("Project X");
            phone.Type("Quantity", quantity);
            return phone.Tap("( Save )");
        }

        [Fact]
        public void ATechnicianRequestsMaterialsForATask()
        {
            using (var service = new WebService())
            using (var phone = service.Staff("tech", "tech123"))
            {
                phone.Tap("SourtCut1Technician.png");
                phone.Tap("Job No: 1001");
                phone.Tap("Materials");
                // A non-numeric quantity such as "x" is refused before anything is stored, and
                // "back" then leaves the form.
                Assert.Contains("toast: Please Enter Valid Quantity Value", AddMaterial(phone, "x"));
                phone.Do("back");
                // The same form with quantity 2 succeeds, and "ok" returns the materials list that
                // now holds the request.
                Assert.Contains("Material was added successfully", AddMaterial(phone, "2"));
                var list = phone.Do("ok");
                Assert.Contains("Item Name: PVC Pipe", list);
                Assert.Contains("Status: Pending for supervisor approval", list);
                // Requesting the same item again is refused even with a different quantity of 3,
                // so the item must be deleted before the asset case below.
                Assert.Contains("toast: Duplicate material entry", AddMaterial(phone, "3"));
                phone.Do("back");
                phone.Tap("Item Name: PVC Pipe");
                phone.Tap("( Delete )");
                phone.Do("yes");
                // After the delete is confirmed with "yes", the list returned by "ok" no longer
                // names the item.
                Assert.DoesNotContain("PVC Pipe", phone.Do("ok"));
                // An asset is priced at its value, which an edit checks again.
                Assert.Contains("Material was added successfully", AddMaterial(phone, "1", "Assets", "Split AC"));
                // The quantity on the new asset line is then changed from 1 to 4 and saved as an
                // update.
                phone.Do("ok");
                phone.Tap("Item Name: Split AC");
                phone.Type("Quantity", "4");
                Assert.Contains("Material was updated successfully", phone.Tap("( Save )"));
            }
        }

        [Fact]
        public void WorkingHoursAreAddedByTheTechnicianAndApprovedByTheSupervisor()
        {
            using (var service = new WebService())
            {
                using (var phone = service.Staff("tech", "tech123"))
                {
                    phone.Tap("SourtCut1Technician.png");
                    phone.Tap("Job No: 1001");
                    phone.Tap("W.H");
                    phone.Tap("Add Working Hours");
                    // The first time field gets 08:00 and the second gets 07:00, so Save must
                    // refuse an out time earlier than the in time.
                    phone.Do("set " + phone.Number("time:") + " 08:00");
                    phone.Do("set " + phone.Number("time:", 1) + " 07:00");
                    Assert.Contains("Time In must be less than time Out", phone.Tap("( Save )"));
                    phone.Do("ok");
                    // Only the out time changes to 12:30, so 08:00 to 12:30 gives the 4.5 hours
                    // checked below.
                    phone.Do("set " + phone.Number("time:", 1) + " 12:30");
                    Assert.Contains("Record was added successfully", phone.Tap("( Save )"));
                    var list = phone.Do("ok");
                    Assert.Contains("Working Hours: 4.5", list);
                    Assert.Contains("Status: Pending", list);
                }
                // A second phone signs in as supervisor on the same service and sees the record
                // the technician left pending.
                using (var phone = service.Staff("supervisor", "super123"))
                {
                    phone.Tap("SourtCut1Technician.png");
                    phone.Tap("Job No: 1001");
                    phone.Tap("W.H");
                    phone.Tap("Technician: tech");
                    Assert.Contains("Approved successfully", phone.Tap("Approve"));
                    Assert.Contains("Status: Approved", phone.Do("ok"));
                    phone.Tap("Technician: tech");
                    // The service is stopped mid-session so that the Reject tap shows the
                    // connection toast, and its Dispose skips the kill when the using block ends
                    // it again.
                    service.Dispose();
                    Assert.Contains("toast: Please check your internet connection", phone.Tap("Reject"));
                }
            }
        }

        [Fact]
        public void TheCheckListOfAPpmTaskIsAnsweredAndSaved()
        {
            using (var service = new WebService())
            using (var phone = service.Staff("tech", "tech123"))
            {
                phone.Tap("PPM.png");
                phone.Tap("Job No: 2001");
                phone.Tap("C.L");
                phone.Tap("( ) Yes");
                phone.Tap("( ) No", 2);
                phone.Tap("Not Applicable", 2);
                phone.Type("____ : ", "Filters cleaned");
                Assert.Contains("Data was saved successfully", phone.Tap("( Save )"));
                phone.Do("ok");
                var list = phone.Tap("C.L");
                Assert.Contains("Filters cleaned", list);
                // "(*)" marks a chosen answer, and [\s\S]* spans line breaks, so the three answers
                // must show as chosen in this order when the list is reopened.
                Assert.Matches(@"\(\*\) Yes[\s\S]*\(\*\) No[\s\S]*\(\*\) Not Applicable", list);
            }
        }
    }
}
