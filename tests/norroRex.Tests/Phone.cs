/*
 * Runs the built device program as a child process and talks to it line by line. Each command goes
 * to its standard input, and the lines it prints up to a separator line form the answered screen,
 * kept in Screen. Output arrives through a background reader into a blocking queue that ReadScreen
 * drains, so every command must produce exactly one separator-ended screen or later reads fall out
 * of step. Tap and Type turn visible text into an element number through Number, and the tests
 * build on these and on raw Do commands.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace norroRex.Tests
{
    /// <summary>The app run in the device stand-in, as a person types at it: each command answers the screen it leads to.</summary>
    public sealed class Phone : IDisposable
    {
        readonly Process process;
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        public readonly string DataFolder;
        public string Screen { get; private set; }

        /// <summary>
        /// Walks up from the test binaries' folder to the one holding norroRex.sln, the repository
        /// root that Built and the tests' file paths start from.
        /// </summary>
        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "norroRex.sln"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        public static string Built(string project, string assembly)
        {
            // A base path containing "/Release/" selects the Release build of the device program;
            // anything else selects Debug.
            var config = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
            return Path.Combine(Root, project, "bin", config, "net10.0", assembly);
        }

        public Phone(string service = null, string dataFolder = null, string storeVersion = null)
        {
            // Without a given folder each phone gets a new temporary data folder; passing an
            // existing one lets a later phone reuse what an earlier one saved, as the session test
            // does.
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("norroRex").FullName;
            var start = new ProcessStartInfo("dotnet", Built("stubs/Device", "norroRex.Device.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment["NORROREX_DATA"] = DataFolder;
            if (service != null) start.Environment["NORROREX_SERVICE"] = service;
            if (storeVersion != null) start.Environment["NORROREX_STORE_VERSION"] = storeVersion;
            process = Process.Start(start);
            // A null line means the output stream closed, which completes the queue so ReadScreen
            // stops waiting.
            process.OutputDataReceived += (s, e) => { if (e.Data == null) lines.CompleteAdding(); else lines.Add(e.Data); };
            process.BeginOutputReadLine();
            // Two screens are read before the constructor returns, and Screen then holds the
            // second.
            ReadScreen();
            ReadScreen();
        }

        string ReadScreen()
        {
            var text = new StringBuilder();
            // Stops at the separator, when the queue is completed and empty, or when no line comes
            // for 120 seconds, returning whatever was read so far.
            while (!lines.IsCompleted && lines.TryTake(out var line, TimeSpan.FromSeconds(120)) && line != "================================")
                text.AppendLine(line);
            return Screen = text.ToString();
        }

        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            return ReadScreen();
        }

        /// <summary>The number of the first element whose line holds the text, or of the list row that holds that line.</summary>
        public int Number(string text, int skip = 0)
        {
            // Example: for the lines "[3] List" and "   Job No: 1001", the text "Job No: 1001"
            // walks up to the [3] line, which is less indented, and yields 3. A matching line
            // whose nearest numbered line above is not less indented, or that has none above, adds
            // nothing.
            var lines = Screen.Split('\n');
            var numbers = new System.Collections.Generic.List<int>();
            for (int i = 0; i < lines.Length; i++)
            {
                if (!lines[i].Contains(text)) continue;
                var j = i;
                while (j >= 0 && !Regex.IsMatch(lines[j], @"^\s*\[\d+\]")) j--;
                if (j >= 0 && (j == i || Indent(lines[j]) < Indent(lines[i]))) numbers.Add(int.Parse(Regex.Match(lines[j], @"\[(\d+)\]").Groups[1].Value));
            }
            // skip picks the match at that position in screen order; too few matches throw with
            // the whole screen in the message.
            if (numbers.Count <= skip) throw new InvalidOperationException("no element '" + text + "' on the screen:\n" + Screen);
            return numbers[skip];
        }

        static int Indent(string line) => line.Length - line.TrimStart().Length;

        /// <summary>Signs in from the sign-in screen, as a tenant or, with employee, as staff.</summary>
        public string SignIn(string user, string password, bool employee = false)
        {
            if (employee) Tap("( ) Employee");
            Type("Email or Mobile Number", user);
            Type("Password", password);
            return Tap("Sign In");
        }

        public string Tap(string text, int skip = 0) => Do("tap " + Number(text, skip));
        /// <summary>
        /// An empty value still sends "type n " with a trailing space, which the search test uses
        /// to empty a field.
        /// </summary>
        public string Type(string field, string value) => Do("type " + Number(field) + " " + value);

        public void Dispose()
        {
            // Asks the program to quit and waits up to ten seconds; a failed write is ignored, and
            // a process still running is killed together with its child processes.
            try { process.StandardInput.WriteLine("quit"); process.WaitForExit(10000); } catch { }
            if (!process.HasExited) process.Kill(true);
        }
    }
}
