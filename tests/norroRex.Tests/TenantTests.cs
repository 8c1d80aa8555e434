/*
 * Checks what a signed-in tenant sees and sends through the app: lease figures and receipts for a
 * unit, the contact form, service requests, and a request to update details with an ID picture.
 * One test also changes a staff account's password and email and proves the change by signing in
 * afresh. Each test starts its own WebService and phone. Where the app sends data, the test reads
 * back what the service holds through Data, and for the picture it uses Download.
 */
using Xunit;

namespace norroRex.Tests
{
    public class TenantTests
    {
        [Fact]
        public void TheLeaseOfAUnitShowsItsFiguresAndReceipts()
        {
            using (var service = new WebService())
            using (var phone = service.Tenant())
            {
                phone.Tap("SourtCut3Customer.png");
                phone.Tap("Select Property");
                phone.Tap("Harbor Tower");
                phone.Tap("Select Unit No");
                // Picking the unit returns the lease screen; its grand total of 66,150.00 less the
                // additional 3,150.00 leaves 63,000.00, the same figure as Total Paid.
                var lease = phone.Tap("HT-101");
                Assert.Contains("Agreement No: L-1001", lease);
                Assert.Contains("Additional Amounts: 3,150.00", lease);
                Assert.Contains("Grand Total Amount: 66,150.00", lease);
                Assert.Contains("Total Paid: 63,000.00", lease);
                Assert.Contains("Lease Receipt No: R-502", lease);
                // Tapping a receipt opens its detail, and "back" returns to the lease.
                Assert.Contains("Second instalment", phone.Tap("Lease Receipt No: R-502"));
                phone.Do("back");
                // The property picker is reopened from its current value, and choosing the other
                // property shows a lease with nothing paid that still lists a receipt.
                phone.Tap("Property: Harbor Tower");
                var unpaid = phone.Tap("Palm Court");
                Assert.Contains("Total Paid: 0.00", unpaid);
                Assert.Contains("Lease Receipt No: R-701", unpaid);
            }
        }

        [Fact]
        public void AccountSettingsAreCheckedAndSaved()
        {
            using (var service = new WebService())
            {
                using (var phone = service.Staff("tech", "tech123"))
                {
                    phone.Tap("AccountSettingsMenu.png");
                    // "short" has five characters, one under the six-character minimum, so the
                    // first Save fails on length before the email is looked at.
                    phone.Type("Type your password", "short");
                    phone.Type("Re-type your password", "short");
                    Assert.Contains("toast: Password must be at least 6 characters.", phone.Tap("( Save )"));
                    phone.Type("Type your password", "better12");
                    phone.Type("Re-type your password", "better12");
                    // The email typed here already belongs to the tenant account, so Save refuses
                    // it.
                    phone.Type("Email address", "tenant@example.com");
                    Assert.Contains("toast: Email address you entered belongs to another account.", phone.Tap("( Save )"));
                    phone.Type("Email address", "ali@example.com");
                    Assert.Contains("Data was saved successfully", phone.Tap("( Save )"));
                    phone.Do("ok");
                }
                // A fresh phone, placed at the same position that Staff uses, signs in with the
                // new email and password, which proves the first session saved both.
                using (var phone = service.Phone())
                {
                    phone.Do("position 25.2048 55.2708");
                    Assert.Contains("SourtCut1Technician.png", phone.SignIn("ali@example.com", "better12", employee: true));
                }
            }
        }

        [Fact]
        public void ARequestToUpdateTheTenantsDetailsIsSentWithTheIdPicture()
        {
            using (var service = new WebService())
            using (var phone = service.Tenant())
            {
                // On a tenant's settings screen the email is shown as fixed rather than editable.
                Assert.Contains("(fixed) Email address", phone.Tap("AccountSettingsMenu.png"));
                phone.Tap("Request to update my details");
                phone.Type("Address", "Harbor Tower, flat 101");
                // Sending without a picture is refused even though the address is filled.
                Assert.Contains("toast: Please attach your ID or passport picture", phone.Tap("( Send )"));
                // The picture command supplies the file, and Select Photo attaches it.
                phone.Do("picture " + TaskUpdateTests.Photo);
                phone.Tap("Select Photo");
                Assert.Contains("Your request was sent successfully", phone.Tap("( Send )"));
                var held = service.Data("UpdateRequests");
                Assert.Contains("Harbor Tower, flat 101", held);
                // The regex pulls the Image value out of the held JSON and matches only that exact
                // key, quote and spacing layout; the file at that address must equal the original
                // photo byte for byte.
                var image = System.Text.RegularExpressions.Regex.Match(held, "\"Image\": \"([^\"]+)\"").Groups[1].Value;
                Assert.Equal(System.IO.File.ReadAllBytes(TaskUpdateTests.Photo), service.Download(image));
            }
        }

        [Fact]
        public void TheContactFormIsSent()
        {
            using (var service = new WebService())
            using (var phone = service.Tenant())
            {
                phone.Tap("ContactUsMenu.png");
                // An empty message is refused with a toast before anything reaches the service.
                Assert.Contains("toast: Please enter your message.", phone.Tap("( Send )"));
                phone.Type("____ : ", "The lift is noisy");
                Assert.Contains("Your message was sent successfully", phone.Tap("( Send )"));
                Assert.Contains("The lift is noisy", service.Data("ContactMessages"));
            }
        }

        [Fact]
        public void AServiceRequestIsSent()
        {
            using (var service = new WebService())
            using (var phone = service.Tenant())
            {
                phone.Tap("ServiceRequest.png");
                phone.Tap("Select Property");
                phone.Tap("Harbor Tower");
                phone.Tap("Select Unit No");
                phone.Tap("HT-101");
                phone.Tap("Select Request Type");
                phone.Tap("Purchase");
                phone.Type("____ : ", "Parking card for a second car");
                // The request type and text are set, but a missing activity type still blocks
                // Save.
                Assert.Contains("toast: Please Select Activity Type", phone.Tap("( Save )"));
                phone.Tap("Select Activity Type");
                phone.Tap("Parking Card");
                Assert.Contains("Your request has been sent successfully", phone.Tap("( Save )"));
                var held = service.Data("ServiceRequests");
                Assert.Contains("Parking card for a second car", held);
                // The stored JSON must carry the chosen activity as its ActivityType value.
                Assert.Contains("\"ActivityType\": \"Parking Card\"", held);
            }
        }
    }
}
