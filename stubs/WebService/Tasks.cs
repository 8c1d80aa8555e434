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
        static readonly Dictionary<string, string> parts = new Dictionary<string, string>();
        static readonly string[] dateFields = { "Date", "AssignedDate", "CreatedOn" };

        /// <summary>A seed date such as "today-3 10:00" or "2026-12-01 10:00", as the DateTime.ToBinary text the app reads.</summary>
        static string Binary(string seed)
        {
            if (string.IsNullOrEmpty(seed) || long.TryParse(seed, out _)) return seed;
            var parts = seed.Split(' ');
            var day = parts[0].StartsWith("today") ? DateTime.Today.AddDays(parts[0].Length > 5 ? int.Parse(parts[0].Substring(5)) : 0)
                : DateTime.ParseExact(parts[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            return new DateTime((day + TimeSpan.Parse(parts[1], CultureInfo.InvariantCulture)).Ticks).ToBinary().ToString();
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

        /// <summary>The task as the reader sees it: to a customer, a copy whose Name and Mobile are the company's supervisor's, whom the details screen names and calls.</summary>
        static JObject Reading(JObject request, JObject task)
        {
            if (task == null || Text(request, "UserType") != "Customer") return task;
            var supervisor = List("Users").First(u => Text(u, "Exp3") == "Supervisor");
            var copy = (JObject)task.DeepClone();
            copy["Name"] = supervisor["FullName"];
            copy["Mobile"] = supervisor["ContactNo"];
            return copy;
        }

        /// <summary>Writes the request form's fields onto the task; availability not given is "01-Jan-1900 00:00", as the details screen expects.</summary>
        static void Edit(JObject task, JObject request)
        {
            foreach (var field in new[] { "Description", "ProblemType", "PropertyNo", "PropertyName", "UnitNo", "RefNo", "AvailabilityNote" })
                task[field] = Text(request, field);
            task["AvailableFrom"] = Text(request, "AvailableFrom") == "" ? "01-Jan-1900 00:00" : Text(request, "AvailableFrom");
            task["AvailabileTo"] = Text(request, "AvailableTo") == "" ? "01-Jan-1900 00:00" : Text(request, "AvailableTo");
            task["Assets"] = new JArray((request["SelectedAssets"] ?? new JArray()).Select(a => new JObject { ["RecordId"] = a["Id"], ["AssetName"] = a["Name"] }));
        }

        static string SetStatus(string taskRecordId, string status)
        {
            var task = Find("Tasks", "TaskRecordId", taskRecordId);
            if (task == null) return "false";
            task["Status"] = task["TechnicianStatus"] = status;
            return "true";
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
                // 1993-10-01 01:01:01 means no date, and the answer is a page of 20; otherwise the task's date falls in FromDate's day
                // to SelectedDate's, and the answer is the whole range, which the app pages itself.
                var from = DateTime.FromBinary(long.Parse(Text(request, "FromDate")));
                var ranged = from != new DateTime(1993, 10, 1, 1, 1, 1);
                if (ranged)
                {
                    var to = DateTime.FromBinary(long.Parse(Text(request, "SelectedDate"))).Date.AddDays(1);
                    tasks = tasks.Where(t => When(t, "Date") >= from.Date && When(t, "Date") < to);
                }
                if (Text(request, "ModifiedOn") != "Current")
                {
                    var cursor = DateTime.FromBinary(long.Parse(Text(request, "ModifiedOn")));
                    tasks = tasks.Where(t => When(t, "CreatedOn") < cursor);
                }
                return new JArray(tasks.OrderByDescending(t => When(t, "CreatedOn")).Take(ranged ? int.MaxValue : 20));
            };
            methods["GetTaskDetails"] = request => (object)Reading(request, Find("Tasks", "TaskRecordId", Text(request, "TaskId"))) ?? "false";
            methods["SendRequest"] = request =>
            {
                var number = List("Tasks").Max(t => int.Parse(Text(t, "RequestNo"))) + 1;
                var task = new JObject
                {
                    ["TaskRecordId"] = "T" + number, ["RequestNo"] = number.ToString(), ["TaskCode"] = "TC-" + number,
                    ["CustomerNo"] = request["CustomerNo"], ["Name"] = request["CustomerName"], ["Mobile"] = request["ContactNo"],
                    ["Status"] = "Pending", ["TechnicianStatus"] = "Pending", ["Remarks"] = "", ["AssetNo"] = "", ["AssetName"] = "",
                    ["Date"] = Now(), ["AssignedDate"] = Now(), ["CreatedOn"] = Now(),
                    ["AssignedTo"] = null, ["Technicians"] = new JArray(), ["IsPPM"] = "0", ["TaskCategory"] = "Corrective",
                    ["CustomerRating"] = "", ["CustomerReview"] = "", ["SupervisorRemarks"] = "", ["TaskImageList"] = new JArray()
                };
                var problems = request["SelectedProblems"]?.Select(p => Text(p, "Name")).ToList();
                if (problems != null && problems.Count > 0) request["ProblemType"] = string.Join(", ", problems);
                Edit(task, request);
                var property = ((JObject)data["Customers"]).Properties().SelectMany(c => c.Value["CustomerPropertyList"]).FirstOrDefault(p => Text(p, "PropertyNo") == Text(task, "PropertyNo"));
                task["Latitude"] = property?["Latitude"] ?? "";
                task["Longitude"] = property?["Longitude"] ?? "";
                List("Tasks").Add(task);
                return task;
            };
            methods["EditRequest"] = request =>
            {
                var task = Find("Tasks", "TaskRecordId", Text(request, "RecordId"));
                if (task == null) return "false";
                Edit(task, request);
                return task;
            };
            methods["CancelRequest"] = request => SetStatus(Text(request, "RecordId"), "Cancelled");
            methods["GetMoreDetails"] = request =>
            {
                var task = Find("Tasks", "TaskRecordId", Text(request, "TaskRecordId"));
                if (task == null) return "false";
                return "Task Code: " + Text(task, "TaskCode") + "\nCategory: " + Text(task, "TaskCategory") + "\nStatus: " + Text(task, "Status")
                    + "\nTechnicians: " + string.Join(", ", task["Technicians"].Select(t => Text(t, "Name"))) + "\nCreated On: " + When(task, "CreatedOn").ToString("d-MMM-yyyy HH:mm");
            };
            methods["RateEmployee"] = request =>
            {
                var task = Find("Tasks", "TaskRecordId", Text(request, "TaskId"));
                if (task == null) return "false";
                task["CustomerRating"] = request["CustomerRating"];
                task["CustomerReview"] = request["CustomerReview"];
                if (Text(request, "Signature") != "") task["CustomerSignature"] = Store(Convert.FromBase64String(Text(request, "Signature")));
                return "true";
            };
            methods["GetTechnicianList"] = request => Technicians();
            // The status the app sends is a description from AppData's MaintenanceStatusList; its Index gives the list it moves to.
            methods["UpdateRequest"] = request =>
            {
                var task = Find("Tasks", "TaskRecordId", Text(request, "RecordId"));
                if (task == null) return "false";
                var status = data["AppData"]["MaintenanceStatusList"].FirstOrDefault(s => Text(s, "Description") == Text(request, "Status"));
                if (status != null) task["Status"] = task["TechnicianStatus"] = new[] { "Pending", "InProcess", "Completed", "Cancelled" }[int.Parse(Text(status, "Index")) - 1];
                task["Remarks"] = request["Remarks"];
                task["AssetNo"] = request["AssetNo"];
                task["AssetName"] = request["AssetName"];
                if (request["Technicians"] is JArray technicians && technicians.Count > 0)
                {
                    task["Technicians"] = technicians;
                    task["AssignedTo"] = string.Concat(technicians.Select(t => Text(t, "Name") + ";"));
                }
                return "true";
            };
            // A picture comes in parts, in order; the last part stores it and adds it to the task's pictures.
            methods["UploadImagePart"] = request =>
            {
                var task = Find("Tasks", "TaskRecordId", Text(request, "TaskRecordId"));
                if (task == null) return "false";
                var key = Text(request, "TaskRecordId") + Text(request, "PicType");
                if (Text(request, "ImagePartIndex") == "0") parts[key] = "";
                parts[key] += Text(request, "ImagePart");
                if (Text(request, "IsLastPart") == "true")
                    ((JArray)task["TaskImageList"]).Add(new JObject { ["ImagePath"] = Store(Convert.FromBase64String(parts[key])), ["PicType"] = request["PicType"] });
                return "true";
            };
            methods["TaskReopen"] = request =>
            {
                var task = Find("Tasks", "TaskRecordId", Text(request, "TaskId"));
                if (task == null) return "false";
                task["CustomerReview"] = request["CustomerReview"];
                return SetStatus(Text(task, "TaskRecordId"), "Pending");
            };
        }
    }
}
