// Stand-in for the company's ASMX web service (norroRexWebService.asmx), which can't be had here: each method
// reads the request's JSON from the form field Content and answers as ASMX does, the text inside <string>.
// Its data is the seed file beside it, held in memory while it runs and changed by what the app sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace norroRex.WebService
{
    public static partial class Service
    {
        static JObject data;
        static string self;
        static readonly Dictionary<string, Func<JObject, object>> methods = new Dictionary<string, Func<JObject, object>>();

        public static void Main(string[] args)
        {
            // NORROREX_PORT is the port it listens on, on this machine's loopback.
            var port = Environment.GetEnvironmentVariable("NORROREX_PORT") ?? "5080";
            self = "http://127.0.0.1:" + port + "/norroRexWebService.asmx";
            data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            Register();
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.MapPost("/norroRexWebService.asmx/{method}", async (string method, HttpContext context) =>
            {
                var form = await context.Request.ReadFormAsync();
                object reply;
                lock (data)
                    reply = methods.TryGetValue(method, out var run) ? run(JObject.Parse(form["Content"].ToString())) : null;
                if (reply == null) return Results.NotFound();
                var text = reply as string ?? JsonConvert.SerializeObject(reply);
                return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"http://tempuri.org/\">" + text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + "</string>", "text/xml; charset=utf-8");
            });
            // What the stand-in holds, for a person or a test to read.
            app.MapGet("/data/{name}", (string name) => { lock (data) return Results.Text(data[name]?.ToString() ?? "null", "application/json"); });
            app.MapGet("/files/{name}", (string name) =>
                files.TryGetValue(name, out var bytes) ? Results.Bytes(bytes, "image/png") : Results.NotFound());
            Console.WriteLine("web service stand-in: " + self);
            app.Run();
        }

        static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        /// <summary>Keeps a picture sent by the app and answers the address it is served at.</summary>
        static string Store(byte[] picture)
        {
            var name = Guid.NewGuid().ToString("N") + ".png";
            files[name] = picture;
            return self.Replace("/norroRexWebService.asmx", "/files/" + name);
        }

        static JArray List(string name) => (JArray)data[name];
        static string Text(JToken token, string field) => (string)token[field] ?? "";
        static bool Same(string a, string b) => string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);

        static JObject Find(string list, string field, string value)
        {
            foreach (JObject item in List(list))
                if (Text(item, field) == value) return item;
            return null;
        }

        static void Register()
        {
            methods["GetCompany"] = request =>
            {
                var company = Find("Companies", "CompanyId", Text(request, "CompanyId"));
                if (company == null) return "false";
                company["WebServiceUrl"] = self;
                return company;
            };
            methods["Login"] = request =>
            {
                var name = Text(request, "UserName");
                foreach (JObject user in List("Users"))
                    if (Text(user, "UserType") == Text(request, "UserType") && (Same(Text(user, "Email"), name) || Text(user, "ContactNo") == name || Same(Text(user, "UserName"), name)))
                        return Text(user, "Password") == Text(request, "Password") ? user : "Wrong Password";
                return "no rows";
            };
            // One object that the app reads both as AppData and as SettingData.
            methods["GetAppData"] = request => data["AppData"];
            methods["GetCustomerData"] = request => (object)data["Customers"][Text(request, "CustomerId")] ?? StaffProperties(User(Text(request, "CustomerId")));
            methods["GetTechnicians"] = request => Technicians();
            RegisterAccounts();
            RegisterTasks();
            RegisterAssets();
            RegisterWork();
            RegisterNotices();
            RegisterTenants();
        }

        /// <summary>Staff work in every tenant's properties: those, with their units, under the staff member's name.</summary>
        static object StaffProperties(JObject user)
        {
            if (user == null) return "false";
            var properties = new JArray();
            foreach (var customer in ((JObject)data["Customers"]).Properties())
                foreach (var property in customer.Value["CustomerPropertyList"])
                {
                    var known = properties.FirstOrDefault(p => Text(p, "PropertyNo") == Text(property, "PropertyNo"));
                    if (known == null) properties.Add(property.DeepClone());
                    else foreach (var unit in property["CustomerUnitList"]) ((JArray)known["CustomerUnitList"]).Add(unit.DeepClone());
                }
            return new JObject { ["CustomerName"] = user["FullName"], ["CustomerPropertyList"] = properties };
        }

        /// <summary>The technicians and contractors, as the app's Technicain.</summary>
        static JArray Technicians()
        {
            var technicians = new JArray();
            foreach (JObject user in List("Users"))
                if (Text(user, "UserRole") == "Technician" || Text(user, "UserRole") == "Contractor")
                    technicians.Add(new JObject { ["TechnicainId"] = user["UserId"], ["TechnicainName"] = user["FullName"], ["Department"] = user["UserRole"] });
            return technicians;
        }
    }
}
