/*
 * Walks a signed-in tenant through sending, editing, cancelling, rating and reopening requests,
 * each test on its own service. Forms are filled through the pickers and the set and type
 * commands. The outcome is read back through Details, which reopens the request list and the job.
 */
using Xunit;

namespace norroRex.Tests
{
    public class RequestTests
    {
        /// <summary>
        /// Expects the tiles on screen: it taps the request tile, switches to the tab and opens the
        /// row whose line holds the job number, returning that details screen.
        /// </summary>
        static string Details(Phone phone, string tab, string jobNo)
        {
            phone.Tap("SourtCut1Customer.png");
            phone.Tap(tab);
            return phone.Tap("Job No: " + jobNo);
        }

        [Fact]
        public void ATenantSendsARequestWithTwoProblemsAndAnAsset()
        {
            using (var service = new WebService())
            using (var phone = service.Tenant())
            {
                phone.Tap("SourtCut2Customer.png");
                phone.Tap("Select Property");
                phone.Tap("Harbor Tower");
                phone.Tap("Select Unit No");
                phone.Tap("HT-101");
                phone.Tap("Select Maintenance Request");
                // Two taps tick two problems, which the details later show together.
                phone.Tap("PassUn.png");
                phone.Tap("PassUn.png");
                // Skip 1 takes the second Save on screen, the picker's own; the form's Save comes
                // first and is tapped later with skip 0.
                phone.Tap("( Save )", 1);
                phone.Tap("Select Assets");
                phone.Tap("PassUn.png");
                phone.Tap("( Save )", 1);
                // The two "time:" fields are set in screen order.
                phone.Do("set " + phone.Number("time:") + " 09:00");
                phone.Do("set " + phone.Number("time:", 1) + " 12:00");
                // Saving without a description is refused with a toast; the description goes into
                // the field labelled "____ : ".
                Assert.Contains("toast: Please type your problem description", phone.Tap("( Save )"));
                phone.Type("____ : ", "Leaking pipe and sparks");
                Assert.Contains("Request was sent successfully", phone.Tap("( Save )"));
                // The success answer asks a question; "no" answers it and leaves the tiles up for
                // Details.
                phone.Do("no");
                // The new request is expected to get job number 2002.
                var details = Details(phone, "Pending", "2002");
                Assert.Contains("Plumbing, Electrical", details);
                Assert.Contains("Water Heater", details);
                Assert.Contains("Leaking pipe and sparks", details);
            }
        }

        [Fact]
        public void ATenantEditsARequest()
        {
            using (var service = new WebService())
            using (var phone = service.Tenant())
            {
                Details(phone, "Pending", "1005");
                phone.Tap("Edit Request");
                phone.Type("____ : ", "Still leaking");
                phone.Do("set " + phone.Number("time:") + " 09:00");
                phone.Do("set " + phone.Number("time:", 1) + " 12:00");
                Assert.Contains("Request was updated successfully", phone.Tap("( Save )"));
                phone.Do("no");
                Assert.Contains("Description: Still leaking", Details(phone, "Pending", "1005"));
            }
        }

        [Fact]
        public void ATenantCancelsARequest()
        {
            using (var service = new WebService())
            using (var phone = service.Tenant())
            {
                Details(phone, "Pending", "1005");
                Assert.Contains("Are you sure you want to cancel your request?", phone.Tap("Cancel Request"));
                // "yes" answers the confirmation, and the screen it returns lists job 1005
                // alongside job 1050.
                var cancelled = phone.Do("yes");
                Assert.Contains("Job No: 1005", cancelled);
                Assert.Contains("Job No: 1050", cancelled);
            }
        }

        [Fact]
        public void ATenantRatesTheTechnicianOfACompletedRequest()
        {
            using (var service = new WebService())
            using (var phone = service.Tenant())
            {
                Details(phone, "Completed", "1040");
                phone.Tap("Job Done?");
                phone.Tap("Rating4.png");
                phone.Type("____ : ", "Good work");
                Assert.Contains("Your feedback was sent successfully", phone.Tap("( Save )"));
                phone.Do("ok");
                var details = Details(phone, "Completed", "1040");
                // Rating4Active without Rating5Active shows that exactly four stars were kept.
                Assert.Contains("Rating4Active.png", details);
                Assert.DoesNotContain("Rating5Active.png", details);
                Assert.Contains("Review: Good work", details);
            }
        }

        [Fact]
        public void ATenantReopensAJobNotDone()
        {
            using (var service = new WebService())
            using (var phone = service.Tenant())
            {
                Details(phone, "Completed", "1040");
                Assert.Contains("Job Reopen Request", phone.Tap("Job not done?"));
                phone.Type("____ : ", "The pipe still leaks");
                Assert.Contains("Your feedback was sent successfully", phone.Tap("( Save )"));
                phone.Do("ok");
                phone.Tap("SourtCut1Customer.png");
                // A reopened job shows up again on the Pending tab.
                Assert.Contains("Job No: 1040", phone.Tap("Pending"));
            }
        }
    }
}
