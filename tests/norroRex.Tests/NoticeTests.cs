/*
 * Checks the dashboard, location tracker, notification and letter screens by reading the text
 * Phone returns after each command. The dashboard test counts pending requests before and after
 * service.Call adds one, then signs a second phone into the same service as admin to filter by a
 * technician. The other tests page through notices and open the request one of them refers to.
 * They also search staff positions and compare the letters of a seeded tenant with those of a user
 * who has none.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace norroRex.Tests
{
    public class NoticeTests
    {
        /// <summary>
        /// Finds the first "Pending: n" after the given section heading, lazily and across line
        /// breaks, and parses n; for a dashboard reading "All Your Requests … Pending: 24" it
        /// returns 24. If the heading or the count is absent the group is empty and int.Parse
        /// throws.
        /// </summary>
        static int Pending(string dashboard, string summary) =>
            int.Parse(Regex.Match(dashboard, summary + @"[\s\S]*?Pending: (\d+)").Groups[1].Value);

        [Fact]
        public void TheDashboardCountsTheRequestsByPeriodAndTheAdminFiltersByTechnician()
        {
            using (var service = new WebService())
            {
                using (var phone = service.Phone())
                {
                    phone.SignIn("tenant@example.com", "tenant123");
                    var before = phone.Tap("SourtCut4Customer.png");
                    // Cutting the text at the all-time heading keeps the current month's section
                    // out of the match; the counts add up, 24 + 2 + 2 + 2 = 30.
                    Assert.Contains("Total: 30   ■ Pending: 24   ■ In Process: 2\n■ Completed: 2   ■ Canceled: 2", before.Substring(before.IndexOf("All Your Requests")));
                    service.Call("SendRequest", "{\"CustomerNo\":\"C001\",\"CustomerName\":\"Tina Tenant\",\"ProblemType\":\"Painting\",\"PropertyNo\":\"P001\",\"PropertyName\":\"Harbor Tower\",\"UnitNo\":\"HT-101\",\"Description\":\"Peeling paint\"}");
                    // Going back and tapping the tile again reloads the dashboard, so the request
                    // sent through service.Call is counted.
                    phone.Do("back");
                    var after = phone.Tap("SourtCut4Customer.png");
                    // The new request falls in the current month, so both sections gain exactly
                    // one pending request.
                    Assert.Equal(Pending(before, "Current Month Requests") + 1, Pending(after, "Current Month Requests"));
                    Assert.Equal(Pending(before, "All Your Requests") + 1, Pending(after, "All Your Requests"));
                }
                using (var phone = service.Phone())
                {
                    phone.SignIn("admin", "admin123", employee: true);
                    Assert.Contains("Total: 32", phone.Tap("SourtCut1Manager.png"));
                    phone.Tap("Technicain/Contractor: All");
                    var filtered = phone.Tap("Ali Hassan (Technician)");
                    Assert.Contains("Technician: Ali Hassan", filtered);
                    Assert.Contains("All Your Tasks\nAvg Rating:", filtered);
                    // [\s\S]* lets the match cross lines, and the space after 8 keeps a total such
                    // as 80 from passing.
                    Assert.Matches(@"All Your Tasks[\s\S]*Total: 8 ", filtered);
                }
            }
        }

        [Fact]
        public void TheSupervisorSeesTheEmployeesPositions()
        {
            using (var service = new WebService())
            using (var phone = service.Staff("supervisor", "super123"))
            {
                var all = phone.Tap("LocationTracker.png");
                Assert.Contains("Name: Sami Contractor", all);
                // Typing into the search box answers the filtered list; the lowercase query still
                // finds a name spelled with a capital, so the match ignores case.
                var found = phone.Type("search", "ali");
                Assert.DoesNotContain("Sami Contractor", found);
                Assert.Contains("Name: Alia Supervisor", found);
                Assert.Contains("open: http://maps.google.com/maps?saddr=Your location&daddr=25.2100,55.2800", phone.Tap("Alia Supervisor"));
            }
        }

        [Fact]
        public void NotificationsPageNewestFirstAndOneTiedToARequestOpensIt()
        {
            using (var service = new WebService())
            using (var phone = service.Phone())
            {
                phone.SignIn("tenant@example.com", "tenant123");
                var first = phone.Tap("NotificationMenu.png");
                // Newer notices come first; the first page stops before notice 11, LOAD MORE
                // replaces the page instead of appending to it, and PREVIOUS brings the first page
                // back.
                Assert.True(first.IndexOf("Notice 2:") < first.IndexOf("Notice 3:"));
                Assert.DoesNotContain("Notice 11:", first);
                var more = phone.Tap("LOAD MORE");
                Assert.Contains("Notice 11:", more);
                Assert.DoesNotContain("Notice 2:", more);
                Assert.Contains("Notice 2:", phone.Tap("PREVIOUS"));
                // A notice tied to a request opens that request's details when tapped.
                var details = phone.Tap("Your request 1002 was updated");
                Assert.Contains("Request Details", details);
                Assert.Contains("Unit No: HT-102", details);
            }
        }

        [Fact]
        public void LettersFromPreAreListedForTheTenant()
        {
            using (var service = new WebService())
            {
                using (var phone = service.Phone())
                {
                    phone.SignIn("tenant@example.com", "tenant123");
                    var letters = phone.Tap("PRELetters.png");
                    Assert.Contains("LETTERS FROM PRE", letters);
                    // Only the relative position of the two letters on screen is checked.
                    Assert.True(letters.IndexOf("Your lease renewal is due next month") < letters.IndexOf("Welcome to Harbor Tower"));
                }
                // This user must first replace the password that sign-in asks for, as in
                // PasswordTests, before the tiles can be reached.
                using (var phone = service.Phone())
                {
                    phone.SignIn("new@example.com", "first123");
                    phone.Type("New Password", "second12");
                    phone.Type("Repeat Password", "second12");
                    phone.Tap("( Save )");
                    Assert.Contains("There is no letters yet.", phone.Tap("PRELetters.png"));
                }
            }
        }
    }
}
