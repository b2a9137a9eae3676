using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Xunit;

namespace bbtWebJob.Tests
{
    /// <summary>
    /// Runs the built program, and the stand-in streaming server, as processes.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// BaseDirectory is tests/bin/&lt;configuration&gt;/net10.0/, so four steps up reach the
        /// repository root.
        /// </summary>
        private static readonly string _root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

        // bin/<configuration>/net10.0, as this test project is built
        private static readonly string _outputPath = Path.GetRelativePath(Path.Combine(_root, "tests"), AppContext.BaseDirectory);

        /// <summary>
        /// The program project is expected to build into the same configuration and framework
        /// subpath as this test project.
        /// </summary>
        private static readonly string _programFolder = Path.Combine(_root, "src", _outputPath);

        [Theory]
        [InlineData("", "Missing Beebotte channel(s).")]
        [InlineData("123", "Channel is not in the required format")]
        public void StopsOnABadChannelSetting(string channel, string expected)
        {
            // The build output is copied so the config can be edited without changing the shared
            // build.
            var folder = Directory.CreateTempSubdirectory().FullName;
            foreach (var file in Directory.GetFiles(_programFolder))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            var config = Path.Combine(folder, "bbtWebJob.dll.config");
            // Each case replaces the whole channel list, so the program sees only the bad value.
            File.WriteAllText(config, File.ReadAllText(config).Replace("dev,weather.temp", channel));
            var output = new List<string>();
            using (var program = Start(Path.Combine(folder, "bbtWebJob.dll"), folder, output))
            {
                try
                {
                    Assert.True(program.WaitForExit(30000), "The program did not exit.");
                    // The timeout overload can return before redirected output is fully read; this
                    // call waits until the output handler has drained it.
                    program.WaitForExit();
                    Assert.Contains(output, line => line.StartsWith(expected));
                }
                finally
                {
                    program.Kill();
                }
            }
        }

        [Fact]
        public void ForwardsSubscribedMessagesToTheEventHub()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            // The program's channel lookup reads channels.json from its working folder, which both
            // Start calls below set to this folder.
            File.Copy(Path.Combine(_root, "stubs/channels.json"), Path.Combine(folder, "channels.json"));
            var serverOutput = new List<string>();
            var programOutput = new List<string>();
            var server = Start(Path.Combine(_root, "stubs/BeebotteServer", _outputPath, "BeebotteServer.dll"), folder, serverOutput);
            Process program = null;
            try
            {
                // Starting the program before the server listens would make its connection fail.
                WaitFor(serverOutput, lines => lines.Contains("Listening on 127.0.0.1:80."));
                program = Start(Path.Combine(_programFolder, "bbtWebJob.dll"), folder, programOutput);
                // private-dev.* shows that dev was subscribed as private for every resource, and
                // weather.temp for a single resource.
                WaitFor(serverOutput, lines => lines.Contains("subscribed private-dev.*") && lines.Contains("subscribed weather.temp"));
                server.StandardInput.WriteLine("{\"channel\":\"private-dev\",\"resource\":\"temp\",\"data\":21.5}");
                // weather.wind matches no subscription, so only two of the three messages should
                // reach the hub.
                server.StandardInput.WriteLine("{\"channel\":\"weather\",\"resource\":\"wind\",\"data\":7}");
                server.StandardInput.WriteLine("{\"channel\":\"weather\",\"resource\":\"temp\",\"data\":{\"c\":3}}");
                WaitFor(programOutput, lines => lines.Count(line => line == "Message sent") == 2);

                var events = File.ReadAllLines(Path.Combine(folder, "bbtevents.log"))
                    .Select(line => JsonDocument.Parse(line).RootElement)
                    .Select(e => string.Join(" ", e.GetProperty("Channel"), e.GetProperty("Resource"), e.GetProperty("Data").GetRawText()));
                // Channel is expected without the private- prefix, and Data keeps its raw JSON,
                // whether a number or an object.
                Assert.Equal(new[] { "dev temp 21.5", "weather temp {\"c\":3}" }, events);

                program.StandardInput.WriteLine();
                Assert.True(program.WaitForExit(30000), "Enter did not end the program.");
            }
            finally
            {
                // The server exits only when its input ends, so it is killed; program stays null
                // if its Start was never reached.
                server.Kill();
                program?.Kill();
            }
        }

        private static Process Start(string dll, string workingDirectory, List<string> output)
        {
            var startInfo = new ProcessStartInfo("dotnet", new[] { dll })
            {
                WorkingDirectory = workingDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            var process = Process.Start(startInfo);
            // Events arrive on another thread, so additions lock the list that WaitFor reads; null
            // Data marks the end of the stream.
            process.OutputDataReceived += (sender, e) =>
            {
                lock (output)
                {
                    if (e.Data != null)
                    {
                        output.Add(e.Data);
                    }
                }
            };
            // Comes after the handler is attached, so no early line is missed.
            process.BeginOutputReadLine();
            return process;
        }

        private static void WaitFor(List<string> output, Func<List<string>, bool> done)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < deadline)
            {
                lock (output)
                {
                    if (done(output))
                    {
                        return;
                    }
                }
                Thread.Sleep(100);
            }
            lock (output)
            {
                // Failing with the collected output shows how far the processes got.
                Assert.Fail("Timed out. Output so far:\n" + string.Join("\n", output));
            }
        }
    }
}
