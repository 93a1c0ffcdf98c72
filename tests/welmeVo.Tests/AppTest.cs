using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AndroidHost;
using Xunit;

// The app's state is global (Xamarin.Forms' Application.Current, the Android stand-in's device): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace welmeVo.Tests
{
    /// <summary>The server stand-in, started as a process on a free port with its own data folder, for all the app's tests.</summary>
    public sealed class ServerFixture : IDisposable
    {
        readonly Process process;
        public string Url { get; }
        /// <summary>Where the server keeps what it received.</summary>
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "welmevo-server-" + Guid.NewGuid().ToString("N"));

        public ServerFixture()
        {
            // The server's build output: stubs/Server/bin in the repo, or bin/Server beside the tests with --artifacts-path.
            string dll = null;
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dll == null; dir = dir.Parent)
                foreach (var sub in new[] { Path.Combine("stubs", "Server", "bin"), "Server" })
                    if (dll == null && Directory.Exists(Path.Combine(dir.FullName, sub)))
                        dll = Directory.GetFiles(Path.Combine(dir.FullName, sub), "Server.dll", SearchOption.AllDirectories)
                            .OrderByDescending(File.GetLastWriteTimeUtc).FirstOrDefault();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start(); int port = ((IPEndPoint)listener.LocalEndpoint).Port; listener.Stop();
            Url = "http://localhost:" + port;
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.ArgumentList.Add(dll); psi.ArgumentList.Add(port.ToString()); psi.ArgumentList.Add(DataDir);
            process = Process.Start(psi);
            var ready = new TaskCompletionSource<bool>();
            process.OutputDataReceived += (s, e) => { if (e.Data?.Contains("server stand-in on") == true) ready.TrySetResult(true); };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine(); process.BeginErrorReadLine();
            if (!ready.Task.Wait(TimeSpan.FromSeconds(60))) { Dispose(); throw new Exception("The server stand-in did not start"); }
        }

        public void Dispose()
        {
            try { process.Kill(true); process.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>A test acts as a user: a new phone (fresh data folder, fresh app process) against the server stand-in.</summary>
    [Collection("app")]
    public abstract class AppTest : IDisposable
    {
        protected readonly ServerFixture Server;
        protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "welmevo-phone-" + Guid.NewGuid().ToString("N"));
        protected Phone Phone;

        protected AppTest(ServerFixture server)
        {
            Server = server;
            Environment.SetEnvironmentVariable("WELMEVO_APPCONFIG_ENDPOINT", server.Url);
            Android.Host.DataDir = DataDir;
            Phone.EndProcess(newDevice: true);
        }

        /// <summary>The user starts the app (extras: those of the starting Intent, e.g. a tapped notification's).</summary>
        protected Phone Start(IDictionary<string, string> extras = null) => Phone = Phone.Start(extras, DataDir);

        /// <summary>The user starts the app and signs in to the first pack of the group (password: the login and "123"), up to the terms.</summary>
        protected void SignInToTerms(string group, string login)
        {
            Start();
            See(group);
            Phone.Pick("Group", group);
            Phone.Pick("Packs", "0");
            Phone.Type("Login", login);
            Phone.Type("Password", login + "123");
            Phone.Tap("SIGN IN");
            See("Agree");
        }

        /// <summary>Waits until the screen shows the text; fails with the screen if it never does.</summary>
        protected void See(string text, double seconds = 30) => Assert.True(Phone.WaitFor(text, seconds), $"The screen never showed \"{text}\":\n{Phone.ScreenText}");

        /// <summary>The item of that kind (button, picker, entry, alert...) whose text contains the text, if the screen shows one.</summary>
        protected Phone.Item Shown(string kind, string text)
        {
            Phone.Screen();
            return Phone.Items.FirstOrDefault(i => i.Kind == kind && i.Text.Contains(text));
        }

        public void Dispose()
        {
            Phone.EndProcess(newDevice: true);
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
