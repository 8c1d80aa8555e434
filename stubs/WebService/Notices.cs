// Part of the web service stand-in: the dashboard, employees' positions, notifications and letters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace norroRex.WebService
{
    public static partial class Service
    {
        const int NoticePage = 10;

        static void RegisterNotices()
        {
            foreach (var list in new[] { "Notifications", "Letters" })
                foreach (var item in List(list))
                    item["CreatedOn"] = Binary(Text(item, "CreatedOn"));
            // Five summaries of the tasks the user sees, by the task's date: this month, last month, the last 6 and 12 months, all.
            methods["GetDashboard"] = request =>
            {
                var user = User(Text(request, "UserId"));
                var tasks = List("Tasks").Where(t => Sees(user, t));
                var technician = Text(request, "Technician");
                if (technician == "All Technicians" || technician == "All Contractors")
                    tasks = tasks.Where(t => t["Technicians"].Any(x => Text(User(Text(x, "Id")), "UserRole") == technician.Substring(4, technician.Length - 5)));
                else if (technician != "All" && technician != "")
                    tasks = tasks.Where(t => t["Technicians"].Any(x => Text(x, "Name") == technician));
                var problem = Text(request, "ProblemType");
                if (problem != "All" && problem != "")
                    tasks = tasks.Where(t => Text(t, "ProblemType").Split(", ").Contains(problem));
                var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                var periods = new (DateTime from, DateTime to)[] { (month, DateTime.MaxValue), (month.AddMonths(-1), month), (DateTime.Today.AddMonths(-6), DateTime.MaxValue), (DateTime.Today.AddMonths(-12), DateTime.MaxValue), (DateTime.MinValue, DateTime.MaxValue) };
                return new JObject { ["TaskSummaryList"] = new JArray(periods.Select(p => Summary(tasks.Where(t => When(t, "Date") >= p.from && When(t, "Date") < p.to).ToList()))) };
            };
            methods["GetEmplyeesLocation"] = request => List("EmployeeLocations");
            methods["GetNotifications"] = request => Notices("Notifications", request, true);
            methods["GetLetters"] = request => Notices("Letters", request, false);
            methods["GetUnReadNotifications"] = request => List("Notifications").Count(n => Text(n, "UserId") == Text(request, "UserId") && !(bool)n["Read"]).ToString();
            methods["GetDetailedRequest"] = request =>
            {
                var task = Find("Tasks", "TaskRecordId", Text(request, "TaskRecordId"));
                return task == null ? "false" : new JObject { ["TaskDetails"] = Reading(request, task), ["Request"] = task, ["CurrentStatus"] = task["Status"] };
            };
        }

        static JObject Summary(List<JToken> tasks)
        {
            int Count(string status) => tasks.Count(t => Text(t, "Status") == status);
            var ratings = tasks.Select(t => Text(t, "CustomerRating")).Where(r => r != "").Select(r => double.Parse(r, CultureInfo.InvariantCulture)).ToList();
            return new JObject
            {
                ["Pending"] = Count("Pending").ToString(), ["InProcess"] = Count("InProcess").ToString(), ["Completed"] = Count("Completed").ToString(),
                ["Canceled"] = Count("Cancelled").ToString(), ["AverageRating"] = ratings.Count == 0 ? "" : ratings.Average().ToString("0.#", CultureInfo.InvariantCulture)
            };
        }

        /// <summary>The user's notifications or letters, newest first, a page older than the cursor ("Current" for the first page).</summary>
        static JArray Notices(string list, JObject request, bool markRead)
        {
            var items = List(list).Where(n => Text(n, "UserId") == Text(request, "UserId"));
            if (Text(request, "CreatedOn") != "Current")
            {
                var cursor = DateTime.FromBinary(long.Parse(Text(request, "CreatedOn")));
                items = items.Where(n => When(n, "CreatedOn") < cursor);
            }
            var page = items.OrderByDescending(n => When(n, "CreatedOn")).Take(NoticePage).ToList();
            if (markRead) page.ForEach(n => n["Read"] = true);
            return new JArray(page);
        }
    }
}
