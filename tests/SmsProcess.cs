using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Tests
{
    // Runs SMSPROCESS.exe as the calling program does: mono, a fresh working folder, an X display.
    // This fixture starts and stops that display (Xvfb) and the stand-ins, at which the setting points.
    public sealed class SmsProcess : IDisposable
    {
        /// <summary>
        /// Four folders above the test binaries; the src and stubs build outputs are looked up
        /// under it.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        readonly string exe;
        /// <summary>
        /// With -displayfd 1, Xvfb writes the display number it picked to standard output, and the
        /// constructor reads it from there.
        /// </summary>
        readonly Process xvfb = Start("Xvfb", "-displayfd", "1", "-nolisten", "tcp", "-noreset");
        readonly string[] screen;
        readonly Process stubs;

        public SmsProcess()
        {
            // This must run before Windows(), because the xdotool calls reach the display through
            // DISPLAY.
            Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            Environment.SetEnvironmentVariable("XAUTHORITY", null);
            // These are the windows visible before any run, so Run only reacts to windows that
            // SMSPROCESS opens.
            screen = Windows();
            string app = Directory.CreateTempSubdirectory("smsprocess-app").FullName;
            foreach (string f in Directory.GetFiles(Path.Combine(Root, "src/bin/Debug/net48")))
                File.Copy(f, Path.Combine(app, Path.GetFileName(f)));
            exe = Path.Combine(app, "SMSPROCESS.exe");
            File.WriteAllText(exe + ".config", File.ReadAllText(exe + ".config").Replace("http://www.renbevik.example/", "http://127.0.0.1:8780/"));
            stubs = Start("dotnet", Path.Combine(Root, "stubs/bin/Debug/net10.0/stubs.dll"));
            stubs.StandardOutput.ReadLine();
        }

        // The answer file's lines (null when none was written) and whether a message box was shown and closed.
        public (string[] Lines, bool Box) Run(string answerFile, string sendsms, params string[] args)
        {
            string dir = Directory.CreateTempSubdirectory("smsprocess-run").FullName;
            if (sendsms != null) File.WriteAllText(Path.Combine(dir, "Sendsms.xml"), sendsms);
            var info = new ProcessStartInfo("mono") { WorkingDirectory = dir };
            info.ArgumentList.Add(exe);
            foreach (string a in args) info.ArgumentList.Add(a);
            bool box = false;
            using (var p = Process.Start(info))
            {
                var watch = Stopwatch.StartNew();
                while (!p.WaitForExit(300))
                {
                    if (watch.Elapsed.TotalSeconds > 60) { p.Kill(); throw new TimeoutException("SMSPROCESS did not end"); }
                    // After each Return the loop polls again, so several boxes shown one after
                    // another are each closed.
                    string id = Windows().Except(screen).FirstOrDefault();
                    if (id == null) continue;
                    box = true;
                    Thread.Sleep(300);
                    Start("xdotool", "windowfocus", id).WaitForExit();
                    Start("xdotool", "key", "Return").WaitForExit();
                }
            }
            string file = Path.Combine(dir, answerFile);
            return (File.Exists(file) ? File.ReadAllLines(file) : null, box);
        }

        static string[] Windows()
        {
            // An empty name pattern matches every visible window, and the output has one window id
            // per line.
            using var p = Start("xdotool", "search", "--onlyvisible", "--name", "");
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        static Process Start(string file, params string[] args)
        {
            var info = new ProcessStartInfo(file) { RedirectStandardOutput = true };
            foreach (string a in args) info.ArgumentList.Add(a);
            return Process.Start(info);
        }

        public void Dispose()
        {
            stubs.Kill();
            xvfb.Kill();
        }
    }
}
