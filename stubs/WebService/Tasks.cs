// Part of the web service stand-in: the maintenance requests and tasks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace norroRex.WebService
{
    public static partial class Service
    {
        static readonly string[] dateFields = { "Date", "AssignedDate", "CreatedOn" };

        /// <summary>A seed date such as "today-3 10:00" or "2026-12-01 10:00", as the DateTime.ToBinary text the app reads.</summary>
        static string Binary(string seed)
        {
            if (string.IsNullOrEmpty(seed) || long.TryParse(seed, out _)) return seed;
            var parts = seed.Split(' ');
            var day = parts[0].StartsWith("today") ? DateTime.Today.AddDays(parts[0].Length > 5 ? int.Parse(parts[0].Substring(5)) : 0)
                : DateTime.ParseExact(parts[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return (day + TimeSpan.Parse(parts[1], CultureInfo.InvariantCulture)).ToBinary().ToString();
        }

        static DateTime When(JToken item, string field) => DateTime.FromBinary(long.Parse(Text(item, field)));

        static string Now() => new DateTime(DateTime.Now.Ticks).ToBinary().ToString();

        static JObject User(string userId) => Find("Users", "UserId", userId);

        /// <summary>Whether the user sees the task: a tenant their own, staff those assigned to them, a supervisor, admin or manager all.</summary>
        static bool Sees(JObject user, JToken task)
        {
            if (user == null) return false;
            if (Text(user, "UserType") == "Customer") return Text(task, "CustomerNo") == Text(user, "UserId");
            if (Text(user, "Exp3") == "Supervisor" || Text(user, "UserRole") == "Admin" || Text(user, "UserRole") == "Manager") return true;
            return task["Technicians"].Any(t => Text(t, "Id") == Text(user, "UserId"));
        }

        static void RegisterTasks()
        {
            foreach (var task in List("Tasks"))
                foreach (var field in dateFields)
                    task[field] = Binary(Text(task, field));
            methods["GetRequests"] = request =>
            {
                var user = User(Text(request, "CustomerNo"));
                IEnumerable<JToken> tasks = List("Tasks").Where(t => Sees(user, t) && Text(t, "Status") == Text(request, "Status") && Text(t, "IsPPM") == Text(request, "IsPPM"));
                foreach (var field in new[] { "PropertyNo", "UnitNo", "TaskCategory" })
                    if (Text(request, field) != "") tasks = tasks.Where(t => Text(t, field) == Text(request, field));
                var search = Text(request, "TaskCodeJobNo");
                if (search != "")
                    tasks = tasks.Where(t => Same(Text(t, "TaskCode"), search) || Text(t, "RequestNo") == search
                        || Text(t, "Description").Contains(search, StringComparison.OrdinalIgnoreCase) || Text(t, "ProblemType").Contains(search, StringComparison.OrdinalIgnoreCase));
                // 1993-10-01 01:01:01 means no date; otherwise the task's date falls in FromDate's day to SelectedDate's.
                var from = DateTime.FromBinary(long.Parse(Text(request, "FromDate")));
                if (from != new DateTime(1993, 10, 1, 1, 1, 1))
                {
                    var to = DateTime.FromBinary(long.Parse(Text(request, "SelectedDate"))).Date.AddDays(1);
                    tasks = tasks.Where(t => When(t, "Date") >= from.Date && When(t, "Date") < to);
                }
                if (Text(request, "ModifiedOn") != "Current")
                {
                    var cursor = DateTime.FromBinary(long.Parse(Text(request, "ModifiedOn")));
                    tasks = tasks.Where(t => When(t, "CreatedOn") < cursor);
                }
                return new JArray(tasks.OrderByDescending(t => When(t, "CreatedOn")).Take(20));
            };
            methods["GetTaskDetails"] = request => (object)Find("Tasks", "TaskRecordId", Text(request, "TaskId")) ?? "false";
        }
    }
}
