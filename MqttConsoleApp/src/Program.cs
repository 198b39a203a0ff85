using System;
using System.Threading.Tasks;
using CommandLine;
using MqttSnUdpBridge;
using TelsaNo;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Net;
using TelsaNo.Topics.System;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.IO;
using TelsaNo.Topics;

namespace MqttConsoleApp //Be DLL friendly, just in case
{
  internal class Program
  {
    public static MqttSnUdpBridge.MqttsnTopicTable TopicTable;
    public static MqttClientConnection MqttClient;
    private static NorleRioBrokerManager _brokerManager = null;
    private static GatewayUdpBridge _gatewayCommunicator = null;


    private NorleRioInterfaceConfig.ErrorCallbackDelegate Error
    {
      get
      {
        return new NorleRioInterfaceConfig.ErrorCallbackDelegate((message) => { Console.WriteLine(message); });
      }
    }
    private static void Main(string[] args)
    {

      // Static Main only hands off to an instance of MainClass, so the startup code can use the
      // LogHelper members (LogInfo, LogFatal) it inherits.
      var p = new MainClass();
      p.Main(args);
    }

    private class MainClass : LogHelper

    {
      public /*static*/ void Main(string[] args)
      {

        TopicTable = new MqttSnUdpBridge.MqttsnTopicTable();
        StaticTopicTable.TopicTable = TopicTable;

        //set default log level sender
        Logger.GlobalLogger_Init(LogLevel.Info);
        AppDomain currentDomain = AppDomain.CurrentDomain;
        currentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
        // Ctrl+C stops the broker before exiting, when one was created. The handler is async and
        // the event does not wait for it, so the default termination is cancelled and the process
        // ends at Environment.Exit, once the awaited stop is done.
        Console.CancelKeyPress += async (sender, eventArgs) =>
        {
          eventArgs.Cancel = true;
          if (_brokerManager != null)
          {
            await _brokerManager.StopMqttBroker();
          }

          Environment.Exit(0);
        };



        // The parsed callback waits for RunProgram, so Main returns only when the broker or the
        // bridge is done.
        Parser.Default.ParseArguments<ProgramOptions>(args)
            .WithParsed<ProgramOptions>(parsedOptions =>
             {
               try
               {
                 RunProgram(parsedOptions).Wait();
               }
               catch (AggregateException e)
               {
                 Logger.GlobalLogger.WriteLine(LogLevel.Error, e.Message);
               }

             });
      }//Main
      private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
      {
        Console.WriteLine(e.ToString());
      } //-----------------------------------------
      private async void RunBridge()
      {
        this.LogInfo("Starting bridge...");

        //Start the Bridge
        if (!_gatewayCommunicator.ConnectDevice())
        {
          this.LogFatal("Cannot connect to device");

        }


        if (!_gatewayCommunicator.ConnectSocket())
        {
          this.LogFatal("Cannot connect the socket");
        }


        Console.WriteLine("");
        Console.WriteLine("Socket & Device Ready");
        Console.WriteLine("Press S to toggle Start/Stop\n");
        Console.WriteLine("Press Q to quit\n");

        bool stateRun = false;
        while (true)
        {
          // ReadKey echoes the key, so each status line starts with an empty WriteLine to move
          // past the echoed character.
          char key = Char.ToLower(Console.ReadKey().KeyChar);
          if (key == 'q')
          {
            Console.WriteLine("");
            Console.WriteLine("STOP");
            _gatewayCommunicator.Stop();
            break;
          }

          switch (key)
          {
            case 's':
              // S flips between running and stopped. Each start creates a new
              // MqttClientConnection, replacing the earlier one, which is disconnected.
              stateRun = !stateRun;
              Console.WriteLine("");
              if (stateRun)
              {
                Console.WriteLine("START");

                _gatewayCommunicator.StartBridge();

                MqttClient?.Disconnect();
                MqttClient = new MqttClientConnection(
                  new ParsedMessageHandler(MessageHandler)
                );
                // The broker connect runs on the thread pool so the key loop stays responsive. The
                // client name is the app domain's friendly name.
                Task.Run(() => MqttClient.ConnectClientToBroker(AppDomain.CurrentDomain.FriendlyName));
              }
              else
              {
                Console.WriteLine("STOP");
                _gatewayCommunicator.Stop();
              }
              break;

            case 'v':
              // V, C and U publish through MqttClient, which is assigned only after the first S.
              // Before that, there is no client and nothing is sent.
              Task.Run(() => MqttClient?.PublishMessage(new SystemVersionRequest()));


              break;
            case 'c':
              Task.Run(() => MqttClient?.PublishMessage(new SystemCompileTimeRequest()));
              break;
            case 'u':
              Task.Run(() => MqttClient?.PublishMessage(new SystemDeviceUuidRequest()));
              break;
            case 't':
              break;
          }
        }

        this.LogInfo("Exit/Done");
      } //RunBridge

      private Task MessageHandler(string topic, object msg)
      {
        // Responses are routed by topic string. Each case assumes msg has the matching response
        // type, because the as cast gives null otherwise.
        switch (topic)
        {
          case "norlerio/sys/device/uuids/rsp":
            var uuidMsg = msg as SystemDeviceUuidResponse;
            Console.WriteLine("");
            Console.WriteLine("Device-Class UUID: " + uuidMsg.DeviceClassUuid.ToString());
            Console.WriteLine("Device-Specific UUID: " + uuidMsg.DeviceSpecificUuid.ToString());

            break;

          case "norlerio/sys/compdatetime/rsp":
            var compMsg = msg as SystemCompileTimeResponse;
            Console.WriteLine("");
            Console.WriteLine("Compile Time: " + compMsg.SystemCompileTimeString);

            break;
          case "norlerio/sys/version/rsp":
            var verMsg = msg as SystemVersionResponse;
            Console.WriteLine("");
            Console.WriteLine("Version String: " + verMsg.SystemVersionString);
            break;

        }
        return Task.CompletedTask;
      }//Message Handler

      private void _logInfo(string msg)
      {
        LogInfo(msg);
      }
      private void _logWarning(string msg)
      {
        LogWarning(msg);
      }
      private void _logError(string msg)
      {
        LogError(msg);
      }



      /// <summary>
      /// Builds the configuration from the command line or from the JSON file and runs the bridge and/or the broker.
      /// If there is a JSON file, and it fails to deserialize, log the error, and exit the program immeditaley as fatal.
      /// </summary>
      /// <param name="cmdlineOpts">An amalgamation of the values passed in via the JSON file if it exists or the command line data</param>
      private async Task RunProgram(ProgramOptions cmdlineOpts)
      {





        NorleRioInterfaceConfig _config = new NorleRioInterfaceConfig()
        {
          InfoMsg = this._logInfo
        , WarnMsg = this._logWarning
        , ErrorMsg = this._logError
        };



        // When a JSON file is given, every setting comes from it and the other command line values
        // are ignored.
        ProgramOptions theOpts = null;
        //Determine First if we have a Or Not JSON file given to the program through the command line.
        //The main deciding factor is to read some output out from the JSON, but if we find a JSON, we do not want to use the additional parameters from the command line.
        //However we need that output to determine if there is a JSON file.


        //If the user did not provide a JSON file, then we simply use whatever the command line options are (since they aren't optional)
        if (String.IsNullOrEmpty(cmdlineOpts.JsonConfigPath))
        {
          theOpts = cmdlineOpts;
        }
        //If the user provided a JSON configuration file, we need to determine if it exists first.
        else if (!File.Exists(cmdlineOpts.JsonConfigPath))
        {
          // The file is missing and theOpts stays null, so the code below depends on LogFatal
          // ending the process.
          Logger.LogFatal("Missing: " + cmdlineOpts.JsonConfigPath);
        }
        else
        {
          //we need to attempt to deserialize the ENTIRE JSON file into the ProgramOptions class AND ensure it is all there (i.e. no incorrect names or anything that could be missing / misspelled)

          ProgramOptions jsonOpt = null;
          try
          {
            //Exception thrown if there are issues during deserialization (mismatching elemnets)
            //Return any error the user put in the JSON is the wrong format (this is why we have 2 separate steps, first determine if the file is valid, PERIOD)
            //and then extract it's information out. Expecting here, is a valid JSON, ELSE report it to the user and don't allow a silly mistake wreck the program.
            jsonOpt = JsonConvert.DeserializeObject<ProgramOptions>(File.ReadAllText(cmdlineOpts.JsonConfigPath));
          }
          catch (JsonException e)
          {
            this.LogFatal(cmdlineOpts.JsonConfigPath + ": " + e.ToString());
            return;
          }

          theOpts = jsonOpt;
        }


        // The log level and file are applied only once the effective options are known, so
        // messages logged earlier use the INFO default set in Main.
        Logger.GlobalLogger.Setting.Level = theOpts.LogLevel;

        Logger.GlobalLogger.Setting.Filename = theOpts.LogFilename;

        Logger.GlobalLogger.OpenLogFile();

        this.LogInfo("Options in effect:");

        // All effective options are logged as indented JSON, the same shape the JSON file uses.
        var SettingsJson = JsonConvert.SerializeObject(theOpts, Formatting.Indented);
        this.LogInfo(SettingsJson);

        _config.BrokerOnly = theOpts.BrokerOnly;
        _config.BrokerPort = theOpts.BrokerPort;
        _config.SerialPortNum = theOpts.ComPort;
        _config.BaudRate = theOpts.BaudRate;
        _config.DecodeMqttSN_Packets = theOpts.DecodeMqttSnPackets;
        try
        {
          _config.GatewayIpAddress = IPAddress.Parse(theOpts.GatewayIp);
        }
        catch (System.FormatException)
        {
          this.LogFatal("invalid gateway: " + theOpts.GatewayIp);
          return;
        }
        _config.GatewayPort = theOpts.GatewayPort;
        _config.NoBroker = theOpts.NoBroker;
        // A malformed UUID string makes new Guid throw FormatException, which is not caught here.
        _config.RxCharGuid = new Guid(theOpts.RxCharUuid);
        _config.ServiceGuid = new Guid(theOpts.ServiceUuid);
        _config.TxCharGuid = new Guid(theOpts.TxCharUuid);


        if (!_config.BrokerOnly || _config.NoBroker)
        {
          _gatewayCommunicator = new GatewayUdpBridge(_config);
          if (_gatewayCommunicator.UseBle)
          {
            var bleDevice = _gatewayCommunicator.BleDevice;
            // Scanning stays on while the user chooses. Only one keypress is read per selection,
            // so a device is picked by a single digit, index 0 to 9.
            bleDevice.ScanStart();

            while (true)
            {
              Console.WriteLine("Press S to stop, or digit 0..9 to select\n");

              ConsoleKeyInfo keyPress = Console.ReadKey();

              if (char.ToLower(keyPress.KeyChar) == 's')
              {
                break;
              }
              else if (Char.IsNumber(keyPress.KeyChar))
              {
                int index = Int32.Parse(keyPress.KeyChar.ToString());

                var selected = bleDevice.DiscoveredDevices_nth(index);

                if (selected == null)
                {
                  Console.WriteLine("no such device");
                }
                else
                {
                  bleDevice.SelectedDevice = selected;
                  break;
                }

              }


            }//while




            bleDevice.ScanStop();

            // Reached after S is pressed without a selection.
            if (bleDevice.SelectedDevice == null)
            {
              LogFatal("no ble device selected");
            }
          }
        }

        //if no broker is wanted, just run the bridge and be done.
        if (_config.NoBroker)
        {

          // RunBridge is async void and is not awaited. Its own ReadKey loop keeps the console
          // busy, while RunProgram returns at once.
          RunBridge();
          return;
        }

        //else set the broker manager and let it do the rest

        _brokerManager = new NorleRioBrokerManager(_config);


        // LaunchMqttBroker returns false when the broker could not start, for example because the
        // port is already in use. RunProgram then simply returns.
        bool brokerLaunched = await _brokerManager.LaunchMqttBroker();


        //if broker not launched, as example already in use, just nop out and die
        if (brokerLaunched)
        {
          if (!_config.BrokerOnly)
          {
            RunBridge();
          }

          // The broker runs in the background, so this loop only keeps RunProgram pending.
          while (true)
          {
            //Just infinite sleep, clients should do their own stuff
            await Task.Delay(System.Threading.Timeout.Infinite);
          }



        }
      }//RunProgram

    }
  }
}
