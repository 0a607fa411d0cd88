/*
 * Runs the built UniDrawer.exe under mono as a separate process for each case and checks the
 * single JSON response line it prints. Shared helpers start processes with exact argument lists
 * and extra environment variables, then pull the prefixed response out of stdout. Serial cases
 * link a pseudo-terminal to a free /dev/ttyUSB name, and socat copies whatever the program writes
 * there into a temporary file for byte-level comparison. A display case drives the version box
 * through Xvfb and xdotool, and the Sektor case loads a library from the stubs directory whose
 * calls come back on stderr.
 */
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
        /// <summary>
        /// Resolved four directories above the test binary's folder, so Exe and Stubs both break if
        /// the test output depth changes.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        static readonly string Exe = Path.Combine(Root, "src/bin/Debug/net48/UniDrawer.exe");
        static readonly string Stubs = Path.Combine(Root, "stubs");

        /// <summary>
        /// ArgumentList passes each string as one argument without shell quoting, which keeps the
        /// JSON with its quotes intact; env entries add to or override the inherited environment.
        /// </summary>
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

        /// <summary>
        /// Both streams are read to the end before waiting, and only the first line carrying the
        /// prefix counts; without one, the returned text holds all output, so an equality assertion
        /// fails showing it.
        /// </summary>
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

        /// <summary>
        /// Comparison is by exact string, so field order and the absence of spaces matter, and
        /// message is inserted without escaping.
        /// </summary>
        static string Expected(string code, string message)
        {
            return "{\"ResponseCode\":\"" + code + "\",\"ResponseMessage\":\"" + message + "\"}";
        }

        // A stand-in drawer: a pty linked as /dev/ttyUSB<n> (a name no device here holds),
        // whose other end socat records to a file.
        sealed class FakeDrawer : IDisposable
        {
            public readonly string Port;
            public readonly string Recorded = Path.GetTempFileName();
            readonly Process socat;

            public FakeDrawer()
            {
                // Starts at 90 and skips any name that already exists, so the link never replaces
                // a real device node.
                int n = 90;
                while (File.Exists("/dev/ttyUSB" + n))
                {
                    n++;
                }
                Port = "/dev/ttyUSB" + n;
                // The -u option copies in one direction only, pty to file, and creat,trunc makes
                // the recording start empty.
                socat = Start("socat", new[] { "-u", "pty,link=" + Port + ",raw,echo=0", "OPEN:" + Recorded + ",creat,trunc" });
                // Waits up to 5 seconds (100 × 50 ms) for socat to create the link, and carries on
                // silently if it never appears.
                for (int i = 0; i < 100 && !File.Exists(Port); i++)
                {
                    Thread.Sleep(50);
                }
            }

            /// <summary>
            /// Polls up to 5 seconds until at least expected bytes are recorded, then returns the
            /// whole file, so any extra bytes make the caller's equality check fail.
            /// </summary>
            public byte[] Bytes(int expected)
            {
                for (int i = 0; i < 100 && new FileInfo(Recorded).Length < expected; i++)
                {
                    Thread.Sleep(50);
                }
                return File.ReadAllBytes(Recorded);
            }

            public void Dispose()
            {
                // socat is stopped before the link and recording are deleted.
                socat.Kill();
                socat.WaitForExit();
                File.Delete(Port);
                File.Delete(Recorded);
            }
        }

        /// <summary>
        /// Xvfb with -displayfd 1 prints its display number on stdout, so ReadLine blocks until the
        /// server is ready and yields the DISPLAY value.
        /// </summary>
        [Fact]
        public void NoArgumentShowsVersionBoxAndAnswersVersion()
        {
            using Process xvfb = Start("Xvfb", new[] { "-displayfd", "1", "-nolisten", "tcp" });
            (string, string) display = ("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            using Process program = Start("mono", new[] { Exe }, display);
            try
            {
                bool shown = false;
                // Polls up to 120 times at 250 ms, about 30 seconds; xdotool search exits 0 once a
                // window with that name exists.
                for (int i = 0; i < 120 && !shown; i++)
                {
                    using Process search = Start("xdotool", new[] { "search", "--name", "UniDrawer Version" }, display);
                    search.WaitForExit();
                    shown = search.ExitCode == 0;
                    Thread.Sleep(250);
                }
                Assert.True(shown, "no UniDrawer Version box");
                // The response line is read only after Return dismisses the box.
                Start("xdotool", new[] { "key", "Return" }, display).WaitForExit();
                Assert.Equal(Expected("00", "Version: v1.0"), Response(program, out _));
            }
            finally
            {
                // Runs even when an assertion fails, so neither process outlives the test.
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

        [Theory]
        [InlineData("Posiflex", new byte[] { 0x07 })]
        [InlineData("ETech", new byte[] { 0x1b, 0x70, 0x00, 0x19, 0xfa })]
        [InlineData("Clientron", new byte[] { 0x60, 0x28, 0x08, 0x01, 0x00 })]
        public void SerialDrawerGetsItsCommand(string deviceType, byte[] command)
        {
            using FakeDrawer drawer = new FakeDrawer();
            string response = Run("{\"DeviceType\":\"" + deviceType + "\",\"PortName\":\"" + drawer.Port + "\"}", out _,
                ("LD_PRELOAD", Path.Combine(Stubs, "ptyioctl.so")));
            Assert.Equal(Expected("00", "Success"), response);
            Assert.Equal(command, drawer.Bytes(command.Length));
        }

        [Fact]
        public void SerialPortErrors()
        {
            using FakeDrawer drawer = new FakeDrawer();
            // The drawer is created here only so the ETech call below has a port; COM9 exists
            // nowhere on this system.
            Assert.Equal(Expected("01", "Port COM9 Not Found."), Run("{\"DeviceType\":\"Posiflex\",\"PortName\":\"COM9\"}", out _));
            // without the stand-in's ioctl, the pty can't be opened as a serial port
            Assert.Equal(Expected("01", "Exception Occurred."), Run("{\"DeviceType\":\"ETech\",\"PortName\":\"" + drawer.Port + "\"}", out _));
        }

        [Fact]
        public void SektorOpensThroughCashdrawerLibrary()
        {
            // LD_LIBRARY_PATH makes the program load the stubs library, whose calls arrive on
            // stderr and are compared line by line.
            string response = Run("{\"DeviceType\":\"Sektor\",\"PortName\":\"COM1\"}", out string calls, ("LD_LIBRARY_PATH", Stubs));
            Assert.Equal(Expected("00", "Success"), response);
            Assert.Equal("HSInitCashDrawer(20)\nHSOpenCashDrawer(20)\n", calls);
        }
    }
}
