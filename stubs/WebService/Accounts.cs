// Part of the web service stand-in: finding an account, the recovery code and the new password.
using System;
using Newtonsoft.Json.Linq;

namespace norroRex.WebService
{
    public static partial class Service
    {
        static readonly Random random = new Random();

        static void RegisterAccounts()
        {
            methods["Search"] = request =>
            {
                var text = Text(request, "Text");
                foreach (JObject user in List("Users"))
                    if (Text(user, "UserType") == Text(request, "UserType") && Text(user, "CompanyId") == Text(request, "CompanyId") && (Same(Text(user, "Email"), text) || Text(user, "ContactNo") == text))
                        return user;
                return "false";
            };
            methods["SendCode"] = request =>
            {
                var user = Find("Users", "RecordId", Text(request, "RecordId"));
                if (user == null) return "false";
                user["Code"] = random.Next(100000, 1000000).ToString();
                // Mail and SMS can't be had here: the message goes to the console, the stand-in's outbox.
                Console.WriteLine("outbox: to " + Text(request, "Text") + ": Your code to reset your password is " + user["Code"]);
                return "true";
            };
            methods["CheckCode"] = request =>
            {
                var user = Find("Users", "RecordId", Text(request, "RecordId"));
                return user != null && Text(user, "Code") != "" && Text(user, "Code") == Text(request, "Code") ? "true" : "false";
            };
            methods["ResetPassword"] = request =>
            {
                var user = Find("Users", "RecordId", Text(request, "RecordId"));
                if (user == null) return "false";
                user["Password"] = Text(request, "Password");
                user["Exp7"] = "";
                user["Code"] = "";
                return "true";
            };
        }
    }
}
