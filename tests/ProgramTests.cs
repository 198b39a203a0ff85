/*
 * Runs the built MqttConsoleApp.dll through dotnet, each time in a new temporary folder, and
 * checks its output, its exit code and the files it writes. Run gathers stdout and stderr lines
 * into one buffer under a lock, because each stream's handler runs on a thread of its own; WaitFor
 * polls that buffer and ExitCode waits up to 20 s. Dispose kills the process tree if it is still
 * running, so a failed assert leaves no program behind. The tests cover options from a JSON file,
 * mistakes in the options, and broker-only mode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// The built program run as a process; the modes driven by keys need a terminal.
/// </summary>
public class ProgramTests
{
    sealed class Run : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        /// <summary>
        /// A relative file in the arguments, such as config.json or a log file, is read or written
        /// in this folder, the program's working directory.
        /// </summary>
        public string Folder { get; } = Directory.CreateTempSubdirectory().FullName;

        public Run(string args, string file = null, string fileText = null)
        {
            // The file is written before the process starts, so the program finds it at startup.
            if (file != null)
                File.WriteAllText(Path.Combine(Folder, file), fileText);
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "MqttConsoleApp.dll") + " " + args)
            {
                WorkingDirectory = Folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true
            };
            process = Process.Start(start);
            // The end of each stream comes as a null line, at a time of its own.
            DataReceivedEventHandler add = (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.OutputDataReceived += add;
            process.ErrorDataReceived += add;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public string Output { get { lock (output) return output.ToString(); } }

        public void WaitFor(string text)
        {
            Assert.True(SpinWait.SpinUntil(() => Output.Contains(text), 20000), "not written: " + text + "\n" + Output);
        }

        public int ExitCode()
        {
            Assert.True(process.WaitForExit(20000), "still running:\n" + Output);
            // The untimed wait after a timed one lets the redirected streams finish, so Output is
            // complete when it is checked.
            process.WaitForExit();
            return process.ExitCode;
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, not just dotnet.
            if (!process.HasExited)
                process.Kill(true);
        }
    }

    [Fact]
    public void OptionsFromAJsonFileWithEveryKeyAreLoggedAndApplied()
    {
        const string json = @"{
  ""log_level"": 5,
  ""log_filename"": ""run.log"",
  ""BrokerPort"": 18850,
  ""GatewayIP"": ""127.0.0.1"",
  ""GatewayPort"": 18851,
  ""BLEServiceUUID"": ""6E400001-B5A3-F393-E0A9-E50E24DCCA9E"",
  ""BLEReceiveUUID"": ""6E400003-B5A3-F393-E0A9-E50E24DCCA9E"",
  ""BLETransmitUUID"": ""6E400002-B5A3-F393-E0A9-E50E24DCCA9E"",
  ""SerialPortNum"": 7,
  ""BaudRate"": 9600,
  ""MqttsnDecodePackets"": true,
  ""BrokerOnly"": false,
  ""NoBroker"": true
}";
        // The options logged must equal the file's text, so -p 1 and -c 2 on the command line
        // leave what is logged unchanged; carriage returns are removed so the comparison holds
        // whatever line endings this source has.
        using var run = new Run("-j config.json -p 1 -c 2", "config.json", json);
        // No COM7 in the working folder: the device cannot be opened.
        Assert.Equal(1, run.ExitCode());
        Assert.Contains("Options in effect:\n" + json.Replace("\r", "") + "\n", run.Output);
        // SerialPortNum 7 and BaudRate 9600 show as "uart: COM7 @ 9600".
        Assert.Contains("uart: COM7 @ 9600", run.Output);
        Assert.Contains("Cannot connect to device", run.Output);
        // The log file named in the JSON is created in the working folder and also holds the
        // options.
        Assert.Contains(json.Replace("\r", ""), File.ReadAllText(Path.Combine(run.Folder, "run.log")));
    }

    [Fact]
    public void MistakesInTheOptionsEndTheProgramWithTheirMessage()
    {
        using (var missing = new Run("-j nothere.json"))
        {
            Assert.NotEqual(0, missing.ExitCode());
            Assert.Contains("Missing: nothere.json", missing.Output);
        }
        using (var broken = new Run("-j config.json", "config.json", "{ BrokerPort: "))
        {
            Assert.NotEqual(0, broken.ExitCode());
            // A truncated file ends the program before any options are logged.
            Assert.Contains("Unexpected end", broken.Output);
            Assert.DoesNotContain("Options in effect", broken.Output);
        }
        using (var syntax = new Run("-j config.json", "config.json", "{ \"BrokerPort\": 1883 x }"))
        {
            Assert.Equal(1, syntax.ExitCode());
            // The message names the file and the exception type.
            Assert.Contains("config.json: Newtonsoft.Json.JsonReaderException", syntax.Output);
        }
        // An exception in the run is logged, not left to crash the program.
        using (var uuid = new Run("-o -s bad"))
        {
            // The exit code is not checked here, only that the bad UUID's exception is logged and
            // not left unhandled.
            uuid.ExitCode();
            Assert.Contains("Unrecognized Guid format", uuid.Output);
            Assert.DoesNotContain("Unhandled exception", uuid.Output);
        }
        // At log level Error the options in effect are not logged.
        using (var gateway = new Run("-l Error -g 300.1.2.3"))
        {
            Assert.NotEqual(0, gateway.ExitCode());
            // 300 is not a valid IPv4 octet.
            Assert.Contains("invalid gateway: 300.1.2.3", gateway.Output);
            Assert.DoesNotContain("Options in effect", gateway.Output);
        }
    }

    [Fact]
    public void BrokerOnlyTakesConnectionsUntilStoppedAndEndsWhenItsPortIsTaken()
    {
        // -o runs the broker alone on port 18852 and -f names its log file.
        using (var run = new Run("-o -p 18852 -f broker.log"))
        {
            run.WaitFor("MQTT Broker Started");
            using (var client = new MqttPeer("probe", 18852))
            {
                run.WaitFor("Client connected with ID probe");
                client.Subscribe("norlerio/sys/status/rsp");
                run.WaitFor("Topic subscribed client probe Topic Name norlerio/sys/status/rsp");
            }
            // The broker's start is written to the log file as well as the output.
            Assert.Contains("MQTT Broker Started", File.ReadAllText(Path.Combine(run.Folder, "broker.log")));
        }

        // Listening on every address takes port 18853 before the program starts, and the finally
        // frees it even when an assert fails.
        var listener = new TcpListener(IPAddress.Any, 18853);
        listener.Start();
        try
        {
            using var taken = new Run("--brokeronly -p 18853");
            // Only the message is checked; the exit code is waited for but not compared.
            taken.ExitCode();
            Assert.Contains("Port 18853 is being used by another process", taken.Output);
        }
        finally
        {
            listener.Stop();
        }
    }
}
