using System;
using System.IO;
using System.Text.RegularExpressions;
using BelroNor.SimConnect;
using RenviVik.Core.HelperClasses;
using Xunit;
using static RenviVik.Core.SimInterface.SimStructs;

namespace BelroNor.Tests
{
    // The pipe as the program makes it, against the SimConnect stand-in: the simulator's variables come from
    // the file named by SIMCONNECT_STANDIN_VARS, and what the simulator is told is printed to the console.
    // The fields of the event string: 0 location changed, 1 environment, 2 connected, 3 running, 4 paused,
    // 8 general data, 12 the number of aircraft, then the aircraft.
    public class SimConnectPipeTests : IDisposable
    {
        /// <summary>
        /// An aircraft in flight: latitude and longitude are non-zero, and it is 1500 ft above
        /// ground and not on the ground.
        /// </summary>
        static readonly string[] Airborne =
        {
            "TITLE=Cessna 172", "ATC ID=N123", "PLANE LATITUDE=47.5", "PLANE LONGITUDE=8.5",
            "PLANE ALTITUDE=3000", "PLANE ALT ABOVE GROUND=1500", "SIM ON GROUND=0"
        };

        readonly TestFolder folder = new TestFolder();
        readonly StringWriter simulator = new StringWriter();
        /// <summary>
        /// The real console, put back in Dispose.
        /// </summary>
        readonly TextWriter console = Console.Out;
        /// <summary>
        /// One Cleaner per test, handed to every pipe so the effect of DisposeConnection can be
        /// seen.
        /// </summary>
        readonly Cleaner cleaner = new Cleaner();

        public SimConnectPipeTests()
        {
            Console.SetOut(simulator);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("SIMCONNECT_STANDIN_VARS", null);
            folder.Dispose();
        }

        [Fact]
        public void ConnectToSim_Connects()
        {
            // ConnectToSim answers with the event string, and field 2 is connected.
            Assert.Equal("True", Pipe(Airborne).HandleRequest("ConnectToSim,F10").Split(',')[2]);
            // The F10 key from the request is mapped to the menu hotkey event, and the weather
            // request menu item is added.
            Assert.Contains("SimConnect.MapInputEventToClientEvent(Input0, F10, EventMenuhotkey, 1, EventMenuhotkey, 2, True)", simulator.ToString());
            Assert.Contains("SimConnect.MenuAddItem(RenviVik Weather Request, EventMenurequest, 1)", simulator.ToString());
        }

        [Fact]
        public void ReceiveEvents_CarriesTheSimulatorsData()
        {
            SimConnectPipe pipe = Pipe(Airborne);
            // Field 3 is running, which is True here with a non-zero longitude.
            Assert.Equal("True", pipe.HandleRequest("ConnectToSim,F10").Split(',')[3]);

            string[] events = Events(pipe);
            // Field 1 parses as an EnvironmentStruct and field 8 as a GeneralStruct, through their
            // string constructors.
            EnvironmentStruct environment = new EnvironmentStruct(events[1]);
            Assert.Equal(47.5, environment.latitude);
            Assert.Equal(8.5, environment.longitude);
            Assert.Equal(1500, environment.altitudeAboveGround);
            Assert.Equal("N123", environment.atcID);
            Assert.Equal("Cessna 172", new GeneralStruct(events[8]).title);
        }

        [Fact]
        public void SimIsRunning_IsNotReportedWhileLongitudeIsZero()
        {
            // Only latitude is given, so longitude is 0 and field 3 comes back empty rather than
            // False.
            Assert.Equal("", Pipe("PLANE LATITUDE=47.5").HandleRequest("ConnectToSim,F10").Split(',')[3]);
        }

        [Fact]
        public void FlightLoad_RestoresASavedFlight()
        {
            SimConnectPipe pipe = Connected(Airborne);
            string flight = folder.Combine("saved.FLT");
            // Saved while at the Airborne position, at latitude 47.5.
            Assert.Equal("ok", pipe.HandleRequest("FlightSave," + flight + ",Test flight,A test"));
            Assert.True(File.Exists(flight));
            // The events are drained after the move, so what is read after the load comes from the
            // load.
            pipe.HandleRequest("SetLocation,10,20,5000,90,120,1,1,1");
            Events(pipe);

            Assert.Equal("ok", pipe.HandleRequest("FlightLoad," + flight));
            string[] events = Events(pipe);
            // Field 0, location changed, is set by the load, and the latitude is back to the saved
            // 47.5.
            Assert.Equal("True", events[0]);
            Assert.Equal(47.5, new EnvironmentStruct(events[1]).latitude);
        }

        [Fact]
        public void SetLocation_MovesAndPausesTheAircraft()
        {
            SimConnectPipe pipe = Connected(Airborne);

            // After the position and altitude come two more values, then the year 2024, which
            // Request_ReachesTheSimulator shows sent as the year-set event.
            Assert.Equal("ok", pipe.HandleRequest("SetLocation,10.5,20.25,5000,90,120,2024,100,12"));
            string[] events = Events(pipe);
            EnvironmentStruct environment = new EnvironmentStruct(events[1]);
            Assert.Equal(10.5, environment.latitude);
            Assert.Equal(20.25, environment.longitude);
            Assert.Equal(5000, environment.altitude);
            // Field 4, paused, is True after the move.
            Assert.Equal("True", events[4]);
            // the simulator knows the events that set the time
            Assert.DoesNotContain("Exception received", SimConnectLog());
        }

        [Fact]
        public void GetAircraft_ListsTheUsersAircraft()
        {
            SimConnectPipe pipe = Connected(Airborne);
            // Drains the events from connecting first.
            Events(pipe);

            Assert.Equal("ok", pipe.HandleRequest("GetAircraft"));
            string[] events = Events(pipe);
            // Field 12 counts the aircraft and field 13 is the first one, the user's own with ATC
            // ID N123.
            Assert.Equal("1", events[12]);
            Assert.Equal("N123", new LocalACStruct(events[13]).atcId);
        }

        [Fact]
        public void SendMsFsAmbients_StartsTheAirEffectsOnTheAircraft()
        {
            SimConnectPipe pipe = Connected(Airborne);

            // Eight ::-separated values in MsFsAmbients text form.
            Assert.Equal("ok", pipe.HandleRequest("SendMsFsAmbients,270::15::30::50::50::50::0.5::90"));
            Events(pipe);
            Assert.Contains("Air effects loop activated at 1500 agl", SimConnectLog());
            Assert.Contains("SimConnect.SetDataOnSimObject(AmbientsStruct, 0, VELOCITY BODY X=", simulator.ToString());
        }

        [Theory]
        [InlineData("PLANE ALT ABOVE GROUND=99", "SIM ON GROUND=0")]
        [InlineData("PLANE ALT ABOVE GROUND=1500", "SIM ON GROUND=1")]
        public void AirEffects_RestBelow100FeetAndOnTheGround(string aboveGround, string onGround)
        {
            SimConnectPipe pipe = Connected("PLANE LATITUDE=47.5", "PLANE LONGITUDE=8.5", aboveGround, onGround);

            pipe.HandleRequest("SendMsFsAmbients,270::15::30::50::50::50::0.5::90");
            Events(pipe);
            // Neither 99 ft above ground nor being on the ground at 1500 ft starts the loop or
            // writes the ambients.
            Assert.DoesNotContain("Air effects loop activated", SimConnectLog());
            Assert.DoesNotContain("SetDataOnSimObject(AmbientsStruct", simulator.ToString());
        }

        [Fact]
        public void SendRotation_AddsItsRotationOnce()
        {
            SimConnectPipe pipe = Connected(Airborne);
            // Sets up the air effects that the rotation is added to.
            pipe.HandleRequest("SendMsFsAmbients,270::15::0::0::50::50::0::0");

            Assert.Equal("ok", pipe.HandleRequest("SendRotation,0.5::0::0::100,true"));
            Events(pipe);
            // There are two rounds of events, yet the rotation must be logged only once, with 0.5
            // about X shown as 5000.
            Events(pipe);
            Assert.Single(Regex.Matches(SimConnectLog(), "Adding Rotation for Wake Turbulence: 5000, 0, 0"));
        }

        [Fact]
        public void SendRotation_PastTheCapKeepsItsSign()
        {
            SimConnectPipe pipe = Connected(Airborne);
            pipe.HandleRequest("SendMsFsAmbients,270::15::0::0::50::50::0::0");

            pipe.HandleRequest("SendRotation,-5::0::0::100,true");
            Events(pipe);
            // At the ratio of 0.5 to 5000, -5 would give -50000; the log shows the cap of 10000
            // with the minus sign kept.
            Assert.Contains("Adding Rotation for Wake Turbulence: -10000, 0, 0", SimConnectLog());
        }

        [Fact]
        public void SendRotation_AboutYAloneIsWrittenToTheAircraft()
        {
            SimConnectPipe pipe = Connected(Airborne);
            // no turbulence and no draft, so nothing else moves the aircraft
            pipe.HandleRequest("SendMsFsAmbients,0::0::0::0::0::0::0::0");

            pipe.HandleRequest("SendRotation,0::1::0::100,true");
            Events(pipe);
            // A rotation of 1 about Y is written as an acceleration of 20.
            Assert.Contains("ROTATION ACCELERATION BODY Y=20,", simulator.ToString());
        }

        [Theory]
        [InlineData("ClearWeather", "WeatherSetModeTheme()")]
        [InlineData("SetMode,Custom,", "WeatherSetModeCustom()")]
        [InlineData("SetMode,Global,", "WeatherSetModeGlobal()")]
        [InlineData("SetMode,Server,", "WeatherSetModeServer(0, 60)")]
        [InlineData("SetMode,Theme,Storm", "WeatherSetModeTheme(Storm)")]
        [InlineData("CreateStation,EGLL,15,51.47,-0.45,83", "WeatherCreateStation(RequestPs, EGLL, 15, 51.47, -0.45, 83)")]
        [InlineData("DeleteStation,EGLL", "WeatherRemoveStation(RequestPs, EGLL)")]
        [InlineData("SetDynamicRate,3", "WeatherSetDynamicUpdateRate(3)")]
        [InlineData("SendScrollMessage,Hello pilot", "Text(SCROLL_BLUE, 60, EventText, Hello pilot)")]
        [InlineData("SendTextMenu,Weather menu", "Text(MENU, 0, EventMenupress, Weather menu)")]
        [InlineData("SendCameraMovement,1::2::3::4.5::5::6", "CameraSetRelative6DOF(1, 2, 3, 4.5, 5, 6)")]
        [InlineData("SetLocation,1,2,3,4,5,2024,100,12", "TransmitClientEvent(0, EventTimeYearSet, 2024, SimTimeGroup, GROUPID_IS_PRIORITY)")]
        public void Request_ReachesTheSimulator(string request, string call)
        {
            Assert.Equal("ok", Connected().HandleRequest(request));
            // The newline after the call makes the whole argument list match, so
            // WeatherSetModeTheme() is not satisfied by WeatherSetModeTheme(Storm).
            Assert.Contains("SimConnect." + call + Environment.NewLine, simulator.ToString());
        }

        [Fact]
        public void DisposeConnection_CleansUpAndClosesTheConnection()
        {
            SimConnectPipe pipe = Connected();

            Assert.Equal("ok", pipe.HandleRequest("DisposeConnection"));
            Assert.True(cleaner.CleanedUp);
            Assert.Contains("SimConnect.Dispose()", simulator.ToString());
        }

        [Theory]
        [InlineData("CreateStation,EGLL,15,51.47,-0.45")]
        [InlineData("CreateStation,EGLL,15,north,-0.45,83")]
        [InlineData("SetLocation,1,2,3,4,5,1,1,noon")]
        [InlineData("SendRotation,1::2::3::4,maybe")]
        [InlineData("SetMode,Sunny,")]
        [InlineData("FlightLoad")]
        [InlineData("Launch")]
        public void Request_ThatThePipeRefusesFails(string request)
        {
            // Each request lacks a field, has a word where a number or true/false belongs, names
            // an unknown mode or is unknown itself, and each gets the plain failed.
            Assert.Equal("failed", Connected().HandleRequest(request));
        }

        // the pipe as the program makes it, on a simulator whose variables are the given NAME=value lines
        SimConnectPipe Pipe(params string[] variables)
        {
            // Every pipe rewrites vars.txt and points the variable at it before the pipe is made.
            Environment.SetEnvironmentVariable("SIMCONNECT_STANDIN_VARS", folder.Write("vars.txt", string.Join("\n", variables)));
            // The pipe gets the test folder as its root, which is where SimConnectLog reads the
            // connection log.
            return new SimConnectPipe(folder.Root, ServerLogger.AttemptInit(folder.Root, StringConstants.UtilsLogFile), cleaner, false);
        }

        SimConnectPipe Connected(params string[] variables)
        {
            SimConnectPipe pipe = Pipe(variables);
            // The ConnectToSim answer is dropped; tests that need it call Pipe and send the
            // request themselves.
            pipe.HandleRequest("ConnectToSim,F10");
            return pipe;
        }

        static string[] Events(SimConnectPipe pipe)
        {
            // The reply is split on commas, which is why the struct text forms use :: inside a
            // field.
            return pipe.HandleRequest("ReceiveEvents").Split(',');
        }

        string SimConnectLog()
        {
            return File.ReadAllText(folder.Combine("AS_FS_SimConnectionLog.txt"));
        }

        class Cleaner : IShutDownCleaner
        {
            /// <summary>
            /// Becomes true only when the pipe calls Cleanup.
            /// </summary>
            public bool CleanedUp { get; private set; }

            public void Cleanup()
            {
                CleanedUp = true;
            }
        }
    }
}
