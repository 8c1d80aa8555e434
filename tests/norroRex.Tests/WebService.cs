/*
 * Runs the built web service as a separate dotnet process on a free loopback port and gives tests
 * ways to reach it: phones signed in as a tenant or as staff, direct posts to web methods, and
 * reads of held data and files. The constructor picks the port, passes it through NORROREX_PORT,
 * gathers the process's standard output into Console, and returns only once a TCP connection
 * succeeds. Dispose kills the process together with anything it started.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace norroRex.Tests
{
    /// <summary>The web service stand-in on a free loopback port, with its seed data fresh.</summary>
    public sealed class WebService : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can check on and kill the running service.
        /// </summary>
        readonly Process process;
        /// <summary>
        /// Output lines arrive on the reader's own thread, so they are queued in a concurrent
        /// collection that tests can read at any time.
        /// </summary>
        public readonly ConcurrentQueue<string> Console = new ConcurrentQueue<string>();
        public readonly string Url;

        public WebService()
        {
            // Binding to port 0 lets the operating system pick a free port; the listener is
            // stopped at once so the child process can bind the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/norroRexWebService.asmx";
            // Standard output can only be redirected when UseShellExecute is false.
            var start = new ProcessStartInfo("dotnet", norroRex.Tests.Phone.Built("stubs/WebService", "norroRex.WebService.dll")) { RedirectStandardOutput = true, UseShellExecute = false };
            start.Environment["NORROREX_PORT"] = port.ToString();
            process = Process.Start(start);
            // The handler is attached before reading starts so that no early line is lost, and a
            // null Data marks the end of the stream.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) Console.Enqueue(e.Data); };
            process.BeginOutputReadLine();
            // Up to 300 attempts 100 ms apart, about 30 seconds, until a connection succeeds; the
            // client is closed at once because it only proves the port is open.
            for (int i = 0; i < 300; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new TimeoutException("the web service stand-in did not start");
        }

        public Phone Phone(string dataFolder = null) => new Phone(Url, dataFolder);

        public Phone Tenant()
        {
            var phone = Phone();
            phone.SignIn("tenant@example.com", "tenant123");
            return phone;
        }

        /// <summary>A phone signed in as staff, standing at the position (by default at the seed tasks' property).</summary>
        public Phone Staff(string user, string password, string position = "25.2048 55.2708")
        {
            var phone = Phone();
            phone.Do("position " + position);
            phone.SignIn(user, password, employee: true);
            return phone;
        }

        /// <summary>Posts to a web method as the app does and answers the text of its reply.</summary>
        public string Call(string method, string content)
        {
            // The text goes in a single form field named Content, the call blocks on .Result, and
            // XElement.Value returns all text inside the reply's root element.
            using (var client = new System.Net.Http.HttpClient())
            {
                var form = new System.Net.Http.FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>("Content", content) });
                var reply = client.PostAsync(Url + "/" + method, form).Result.Content.ReadAsStringAsync().Result;
                return System.Xml.Linq.XElement.Parse(reply).Value;
            }
        }

        /// <summary>What the stand-in holds under the name, as JSON.</summary>
        public string Data(string name)
        {
            using (var client = new System.Net.Http.HttpClient())
                return client.GetStringAsync(Url.Replace("/norroRexWebService.asmx", "/data/" + name)).Result;
        }

        /// <summary>
        /// Takes a full address, such as the Image value a held record carries, and blocks until
        /// all bytes are read.
        /// </summary>
        public byte[] Download(string address)
        {
            using (var client = new System.Net.Http.HttpClient())
                return client.GetByteArrayAsync(address).Result;
        }

        public void Dispose()
        {
            // The HasExited check lets Dispose run a second time, after a test has already stopped
            // the service, and Kill(true) ends the whole process tree.
            if (!process.HasExited) process.Kill(true);
        }
    }
}
