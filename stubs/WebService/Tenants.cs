// Part of the web service stand-in: leases and receipts, the user's account, and what tenants send in.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace norroRex.WebService
{
    public static partial class Service
    {
        static void RegisterTenants()
        {
            methods["GetLeaseReceipts"] = request =>
                (object)data["Leases"][Text(request, "LeaseNo")] ?? new JObject { ["LeaseReceipts"] = new JArray(), ["AdditionalAmounts"] = new JArray() };
            methods["ModifyAccount"] = request =>
            {
                var user = Find("Users", "RecordId", Text(request, "RecordId"));
                if (user == null) return "false";
                foreach (JObject other in List("Users"))
                {
                    if (other == user) continue;
                    if (Same(Text(other, "Email"), Text(request, "Email"))) return "email";
                    if (Text(other, "ContactNo") == Text(request, "ContactNo")) return "phone";
                }
                foreach (var field in new[] { "UserName", "ContactNo", "Email", "Password" })
                    user[field] = Text(request, field);
                return "true";
            };
            // The ID picture comes in parts, in order; the details come with the last part.
            methods["SendUpdateRequest"] = request =>
            {
                var key = "update" + Text(request, "UserId");
                if (Text(request, "ImagePartIndex") == "0") parts[key] = "";
                parts[key] += Text(request, "ImagePart");
                if (Text(request, "IsLastPart") == "true")
                {
                    var stored = (JObject)request.DeepClone();
                    stored.Remove("ImagePart");
                    stored["Image"] = Store(Convert.FromBase64String(parts[key]));
                    List("UpdateRequests").Add(stored);
                }
                return "true";
            };
            methods["SendContactUs"] = request => Keep("ContactMessages", request);
            methods["SendServiceRequest"] = request => Keep("ServiceRequests", request);
        }

        static string Keep(string list, JObject request)
        {
            request["CreatedOn"] = Now();
            List(list).Add(request);
            return "true";
        }
    }
}
