using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace UniDrawer.Tests
{
    // Starts the built UniDrawer.exe with mono, as callers do, and reads its response line.
    public class UniDrawerTests
    {
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        static readonly string Exe = Path.Combine(Root, "src/bin/Debug/net48/UniDrawer.exe");

        static Process Start(string file, string[] args, params (string Name, string Value)[] env)
        {
            ProcessStartInfo info = new ProcessStartInfo(file)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (string arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            foreach ((string name, string value) in env)
            {
                info.Environment[name] = value;
            }
            return Process.Start(info);
        }

        static string Run(string json, out string stderr, params (string Name, string Value)[] env)
        {
            using Process program = Start("mono", new[] { Exe, json }, env);
            return Response(program, out stderr);
        }

        static string Response(Process program, out string stderr)
        {
            string stdout = program.StandardOutput.ReadToEnd();
            stderr = program.StandardError.ReadToEnd();
            program.WaitForExit();
            foreach (string line in stdout.Split('\n'))
            {
                if (line.StartsWith("[UNIDRAWER-RESPONSE] "))
                {
                    return line.Substring("[UNIDRAWER-RESPONSE] ".Length);
                }
            }
            return "no response line in: " + stdout + stderr;
        }

        static string Expected(string code, string message)
        {
            return "{\"ResponseCode\":\"" + code + "\",\"ResponseMessage\":\"" + message + "\"}";
        }

        [Fact]
        public void NoArgumentShowsVersionBoxAndAnswersVersion()
        {
            using Process xvfb = Start("Xvfb", new[] { "-displayfd", "1", "-nolisten", "tcp" });
            (string, string) display = ("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            using Process program = Start("mono", new[] { Exe }, display);
            try
            {
                bool shown = false;
                for (int i = 0; i < 120 && !shown; i++)
                {
                    using Process search = Start("xdotool", new[] { "search", "--name", "UniDrawer Version" }, display);
                    search.WaitForExit();
                    shown = search.ExitCode == 0;
                    Thread.Sleep(250);
                }
                Assert.True(shown, "no UniDrawer Version box");
                Start("xdotool", new[] { "key", "Return" }, display).WaitForExit();
                Assert.Equal(Expected("00", "Version: v1.0"), Response(program, out _));
            }
            finally
            {
                program.Kill();
                xvfb.Kill();
            }
        }

        [Fact]
        public void ArgumentChecks()
        {
            Assert.Equal(Expected("01", "Missing Required Param: DeviceType."), Run("{\"DeviceType\":\"\",\"PortName\":\"/dev/ttyUSB0\"}", out _));
            Assert.Equal(Expected("01", "Missing Required Param: PortName."), Run("{\"DeviceType\":\"Posiflex\",\"PortName\":\"\"}", out _));
            Assert.Equal(Expected("01", "Unknown Error Occurred."), Run("{\"DeviceType\":\"Other\",\"PortName\":\"/dev/ttyUSB0\"}", out _));
            Assert.Equal(Expected("01", "Unknown Error Occurred."), Run("not json", out _));
        }
    }
}
