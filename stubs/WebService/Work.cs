// Part of the web service stand-in: a task's material requests, working hours and check list.
using System;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace norroRex.WebService
{
    public static partial class Service
    {
        static int nextRecord = 1;

        static void RegisterWork()
        {
            methods["GetMaterialRequest"] = request => new JArray(List("Materials").Where(m => Text(m, "TaskRecordId") == Text(request, "TaskRecordId")));
            methods["AddUpdateMaterial"] = request =>
            {
                var add = Text(request, "Operation") == "Add";
                if (List("Materials").Any(m => Text(m, "TaskRecordId") == Text(request, "TaskRecordId") && Text(m, "ItemNo") == Text(request, "ItemNo") && (add || Text(m, "DetailID") != Text(request, "DetailId"))))
                    return "duplicate";
                var material = add ? new JObject { ["DetailID"] = "M" + nextRecord++, ["TaskRecordId"] = request["TaskRecordId"], ["CreatedBy"] = request["UserName"], ["CreatedOn"] = DateTime.Now.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) }
                    : Find("Materials", "DetailID", Text(request, "DetailId"));
                if (material == null) return "false";
                foreach (var field in new[] { "Service", "Type", "ItemName", "ItemNo", "Quantity", "ItemSpecification", "RequestType", "CostCenter4", "CostCenter5" })
                    material[field] = Text(request, field);
                // An item of type Assets is priced at the asset's value, an inventory item at its sale price.
                material["ItemPrice"] = (Text(request, "Type") == "Assets" ? data["AppData"]["AssetList"].FirstOrDefault(a => Text(a, "AssetNo") == Text(request, "ItemNo"))?["AssetValue"]
                    : data["AppData"]["ItemList"].FirstOrDefault(i => Text(i, "ItemNo") == Text(request, "ItemNo"))?["SalePrice"]) ?? "";
                var approved = Text(request, "IsApprove") == "1";
                material["Status"] = approved ? "Approved" : "Pending for supervisor approval";
                material["StatusColor"] = approved ? "Green" : "Orange";
                material["ModifiedBy"] = request["UserName"];
                material["ModifiedOn"] = DateTime.Now.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture);
                if (add) List("Materials").Add(material);
                return "true";
            };
            methods["DeleteMaterial"] = request => Remove("Materials", "DetailID", Text(request, "RecordId"));
            methods["GetWorkingHours"] = request => new JObject { ["WorkingHoursItems"] = new JArray(List("WorkingHours").Where(w => Text(w, "TaskCode") == Text(request, "TaskCode"))) };
            // TimeIn and TimeOut come as "yyyy-MM-dd h:mm:000"; the list shows the date as "dd/MMM/yyyy" and the times as "h:mm".
            methods["AddUpdateWorkingHours"] = request =>
            {
                var add = Text(request, "Operation") == "Add";
                var hours = add ? new JObject { ["RecordId"] = "W" + nextRecord++, ["TaskCode"] = request["TaskCode"], ["Technician"] = request["Technician"] }
                    : Find("WorkingHours", "RecordId", Text(request, "RecordId"));
                if (hours == null) return "false";
                var timeIn = Text(request, "TimeIn").Split(' ');
                hours["Date"] = DateTime.ParseExact(timeIn[0], "yyyy-MM-dd", CultureInfo.InvariantCulture).ToString("dd/MMM/yyyy", CultureInfo.InvariantCulture);
                hours["TimeIn"] = timeIn[1].Substring(0, timeIn[1].LastIndexOf(':'));
                var timeOut = Text(request, "TimeOut").Split(' ')[1];
                hours["TimeOut"] = timeOut.Substring(0, timeOut.LastIndexOf(':'));
                hours["WorkingHours"] = request["WorkingHours"];
                hours["Status"] = request["Status"];
                if (add) List("WorkingHours").Add(hours);
                return "true";
            };
            methods["ApproveWH"] = request =>
            {
                var hours = Find("WorkingHours", "RecordId", Text(request, "RecordId"));
                if (hours == null) return "false";
                hours["Status"] = request["Status"];
                return "true";
            };
            methods["DeleteWorkingHours"] = request => Remove("WorkingHours", "RecordId", Text(request, "RecordId"));
            methods["GetCheckList"] = request => (object)Find("Tasks", "TaskRecordId", Text(request, "TaskRecordId"))?["CheckList"] ?? new JArray();
            methods["SaveCheckList"] = request =>
            {
                var task = Find("Tasks", "TaskRecordId", Text(request, "TaskRecordId"));
                if (task == null) return "false";
                foreach (var answer in request["CheckListItems"])
                {
                    var item = task["CheckList"]?.FirstOrDefault(i => Text(i, "Description") == Text(answer, "Description"));
                    if (item != null)
                        foreach (var field in new[] { "Yes", "No", "NotApplicable", "Remarks" }) item[field] = Text(answer, field);
                }
                return "true";
            };
        }

        static string Remove(string list, string field, string value)
        {
            var item = Find(list, field, value);
            if (item == null) return "false";
            item.Remove();
            return "true";
        }
    }
}
