// Test helpers: the IpmServer on a free loopback port with the tests' own data, and the Device
// run as a process from SplashScreen with a fresh data folder, answering with its screens.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace QuickTask.Tests
{
    public static class Repo
    {
        public static readonly string Root = Up(AppContext.BaseDirectory);
        static string Up(string d) => File.Exists(Path.Combine(d, "QuickTask.slnx")) ? d : Up(Path.GetDirectoryName(d.TrimEnd('/')));
        public static string Dll(string project, string name) =>
            Directory.GetFiles(Path.Combine(Root, "stubs", project, "bin"), name, SearchOption.AllDirectories).OrderByDescending(File.GetLastWriteTimeUtc).First();
    }

    public sealed class Ipm : IDisposable
    {
        readonly Process process;
        readonly string copy;
        static readonly HttpClient http = new();
        public string Url { get; }
        /// <summary>The server with a data file of the tests; with a version, the same data served as that API version.</summary>
        public Ipm(string dataFile = "testdata.json", int version = 0) : this(dataFile, version > 0 ? data => data["version"] = version : null) { }
        /// <summary>The server with a data file of the tests changed by the test, e.g. given Fail rows; it serves a copy, deleted on Dispose.</summary>
        public Ipm(string dataFile, Action<JsonObject> change)
        {
            var data = Path.Combine(AppContext.BaseDirectory, dataFile);
            if (change != null)
            {
                var changed = JsonNode.Parse(File.ReadAllText(data)).AsObject();
                change(changed);
                copy = Path.Combine(Path.GetTempPath(), $"qt-{Guid.NewGuid():N}-{dataFile}");
                File.WriteAllText(copy, changed.ToJsonString());
                data = copy;
            }
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
            Url = "http://127.0.0.1:" + port;
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{Repo.Dll("IpmServer", "IpmServer.dll")}\" --urls {Url} --data \"{data}\"")
            { RedirectStandardOutput = true, RedirectStandardError = true });
            process.OutputDataReceived += (s, e) => { }; process.BeginOutputReadLine(); process.BeginErrorReadLine();
            for (int i = 0; i < 200; i++)
            {
                try { http.GetStringAsync(Url + "/_data/Device").Wait(); return; } catch { Thread.Sleep(100); }
            }
            throw new Exception("IpmServer did not start");
        }
        /// <summary>A "Fail" row of the data: the next calls of its kind (e.g. "POST WO"), as many as times, are answered with this status and body.</summary>
        public static JsonObject Fail(string call, int status = 500, string body = "boom", int times = 1) =>
            new() { ["Call"] = call, ["Times"] = times, ["Status"] = status, ["Body"] = body };
        public JsonArray Data(string collection) => JsonNode.Parse(http.GetStringAsync(Url + "/_data/" + collection).Result).AsArray();
        public void Dispose() { try { process.Kill(true); } catch { } process.Dispose(); if (copy != null) File.Delete(copy); }
    }

    /// <summary>One run of the app on the Device; Screens[0] is the first screen, Screens[i] the one after command i.</summary>
    public sealed class Phone
    {
        public readonly string DataDir = Directory.CreateTempSubdirectory("qt-").FullName;
        /// <summary>The phone's locale, e.g. en-GB for day-first dates.</summary>
        public string Locale = "en-US";
        public List<string> Screens { get; private set; }
        public string Last => Screens.Last();

        /// <summary>Presets the app's preferences, as UserPreferences stores them.</summary>
        public Phone Prefs(Ipm server, string user = "manager", string password = "pass1", string portfolio = "demo|portal", string employee = "EMP01", bool mingle = false)
        {
            var dir = Directory.CreateDirectory(Path.Combine(DataDir, "shared_prefs")).FullName;
            File.WriteAllText(Path.Combine(dir, "dorveren.propmgmt.quicktask_preferences.json"), JsonSerializer.Serialize(new Dictionary<string, object>
            { ["PREF_AMSIAPIURL"] = server.Url, ["PREF_USERNAME"] = user, ["PREF_PASSWORD"] = password, ["PREF_PORTFOLIO"] = portfolio, ["PREF_EMPLOYEEID"] = employee, ["PREF_USEMINGLE"] = mingle }));
            return this;
        }

        /// <summary>Commands that store a tenant profile by QR scan and sign in through OAuth (with Prefs(..., mingle: true)).</summary>
        public static string[] OAuthSignIn(Ipm ipm, string tenant, string clientId, string clientSecret) => new[] { "tap settings_button", "menu quicktaskAdd", "menu menu_release",
            $"scan {{\"ti\":\"{tenant}\",\"ci\":\"{clientId}\",\"cs\":\"{clientSecret}\",\"iu\":\"{ipm.Url}\",\"pu\":\"{ipm.Url}\",\"oa\":\"/oauth/authorize\",\"ot\":\"/oauth/token\",\"or\":\"/oauth/revoke\",\"ru\":\"dorveren.propmgmt.quicktask://oauth\",\"ev\":\"test\"}}",
            "tap btnsave", "back", "tap mingleauthenticate_button" };

        public Phone Run(params string[] commands)
        {
            var psi = new ProcessStartInfo("dotnet", $"\"{Repo.Dll("Device", "Device.dll")}\" --data \"{DataDir}\" --locale {Locale}")
            { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using var p = Process.Start(psi);
            var err = p.StandardError.ReadToEndAsync();
            foreach (var c in commands) p.StandardInput.WriteLine(c);
            p.StandardInput.WriteLine("quit");
            var output = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(180000)) { p.Kill(true); throw new TimeoutException(output.Result); }
            var text = output.Result;
            Screens = ("\n" + text).Split("\n> ").Select(s => s.Trim('\n')).ToList();
            return this;
        }
    }
}
