/*
 * Checks how a tenant's request list pages and filters. The Show All list and the search view each
 * show twenty jobs a page, and LOAD MORE and PREVIOUS move between pages. The search panel narrows
 * the results by task code, property and a date range. Job numbers are read back from the screen
 * text.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace norroRex.Tests
{
    public class RequestListTests
    {
        [Fact]
        public void TheListPagesTwentyAtATimeWithLoadMoreAndPrevious()
        {
            using (var service = new WebService())
            using (var phone = service.Phone())
            {
                phone.SignIn("tenant@example.com", "tenant123");
                phone.Tap("SourtCut1Customer.png");
                var first = phone.Tap("Show All");
                Assert.Contains("Your Requests", first);
                Assert.Contains("Job No: 1001", first);
                Assert.Contains("Job No: 1020", first);
                // The first page ends at job 1020; LOAD MORE replaces it with the next page, so
                // 1020 is gone and 1023 shows.
                Assert.DoesNotContain("Job No: 1021", first);
                var more = phone.Tap("LOAD MORE");
                Assert.Contains("Job No: 1023", more);
                Assert.DoesNotContain("Job No: 1020", more);
                Assert.Contains("Job No: 1001", phone.Tap("PREVIOUS"));
                // The status tabs switch the list, and each check looks for one job expected in
                // that state.
                Assert.Contains("Job No: 1041", phone.Tap("Completed"));
                Assert.Contains("Job No: 1051", phone.Tap("Cancelled"));
                Assert.Contains("Request Details", phone.Tap("row 1"));
            }
        }

        [Fact]
        public void TheSearchViewGetsTheWholeRangeAndPagesItTwentyAtATime()
        {
            using (var service = new WebService())
            using (var phone = service.Phone())
            {
                // Pulls every job number off a screen, in screen order.
                int[] Jobs(string screen) => Regex.Matches(screen, @"Job No: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
                phone.SignIn("tenant@example.com", "tenant123");
                var first = Jobs(phone.Tap("SourtCut1Customer.png"));
                Assert.Contains("toast: Search Completed..! Results: 23", phone.Screen);
                var second = Jobs(phone.Tap("LOAD MORE"));
                Assert.Equal(20, first.Length);
                // The search reports 23 results but shows 20; the second page holds the other 3.
                // The two pages, sorted, must equal 1001 to 1023 exactly, so a repeated or missing
                // job fails.
                Assert.Equal(Enumerable.Range(1001, 23), first.Concat(second).OrderBy(n => n));
            }
        }

        [Fact]
        public void TheSearchPanelFiltersByTaskCodePropertyAndDates()
        {
            using (var service = new WebService())
            using (var phone = service.Phone())
            {
                phone.SignIn("tenant@example.com", "tenant123");
                phone.Tap("SourtCut1Customer.png");
                phone.Type("Task Code or Job No or Request", "TC-1005");
                var found = phone.Tap("( Search )");
                Assert.Contains("toast: Search Completed..! Results: 1", found);
                Assert.Contains("Job No: 1005", found);
                // The code field is emptied so only the property filters the next search.
                phone.Type("Task Code or Job No or Request", "");
                phone.Tap("Select Property");
                Assert.Contains("UnitNo: PC-7", phone.Tap("Palm Court"));
                Assert.DoesNotContain("Unit No: HT-101", phone.Tap("( Search )"));
                // The first and second "date:" fields are set to the same day, which leaves no
                // pending request in range.
                phone.Do("set " + phone.Number("date:") + " 2026-01-02");
                phone.Do("set " + phone.Number("date:", 1) + " 2026-01-02");
                Assert.Contains("There is no Pending Requests yet.", phone.Tap("( Search )"));
            }
        }
    }
}
