/*
 * Connects requests arriving on a named pipe to ISimInterface calls and sends the simulator's
 * events back to the pipe client, which polls for them. HandleRequest splits each comma-separated
 * request and forwards the command and its parsed arguments. The constructor attaches handlers in
 * WireEvents. These handlers store the latest value of each event, together with a "Set" flag,
 * under localUniversalLocker. The ReceiveEvents and ConnectToSim requests return
 * BuildResultString, which reads and clears those flags. Each stored value is therefore reported
 * once. The window handle from SetWinHandle is passed on only when ConnectToSim runs.
 */
using BelroNor.Pipes;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Windows.Forms;
using RenviVik.Core.HelperClasses;
using RenviVik.Core.SimInterface;
using RenviVik.Core.SimInterface.SimEnums;
using static RenviVik.Core.SimInterface.SimStructs;

namespace BelroNor.SimConnect
{
    /// <summary>
    /// Stores the simulator's events between polls and hands them out, in a fixed field order, to
    /// each request that asks for results.
    /// </summary>
    class SimConnectPipe : BasePipeManager
    {
        /// <summary>
        /// Used both to split incoming requests and to join the fields of the result string, so the
        /// client parses results with the same separator.
        /// </summary>
        const string delimeter = ",";

        /// <summary>
        /// WireEvents runs here, before any request arrives, so events raised before the first
        /// ReceiveEvents are already stored. The separate log writes to a file in addonFolder.
        /// </summary>
        public SimConnectPipe(string addonFolder, IMessageLogger logger, IShutDownCleaner shutDownCleaner, bool verboseLog) : base(logger, verboseLog)
        {
            this.shutDownCleaner = shutDownCleaner;
            simConnectLogger = ServerLogger.AttemptInit(addonFolder, addonFolder + @"\AS_FS_SimConnectionLog.txt");
            simInterface = SimInterfaceFS.Create();
            WireEvents();
        }

        readonly IShutDownCleaner shutDownCleaner;
        readonly ISimInterface simInterface;
        /// <summary>
        /// Collects every local aircraft record received since the last result string;
        /// BuildResultString empties it after reporting.
        /// </summary>
        readonly IList<LocalACStruct> localACStructs = new List<LocalACStruct>();

        readonly IMessageLogger simConnectLogger;

        /// <summary>
        /// Forwards a window message to the sim interface and returns its answer.
        /// </summary>
        public bool HandleSimConnectEvents(ref Message m)
        {
            return simInterface.HandleSimConnectEvents(ref m);
        }

        IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// The stored handle is read only when a ConnectToSim request builds its
        /// ConnectionParameters, so this must be called first or IntPtr.Zero is passed.
        /// </summary>
        public void SetWinHandle(IntPtr handleParam)
        {
            handle = handleParam;
        }

        /// <summary>
        /// Fields named ...Event are one-shot flags cleared once reported. Each value field has a
        /// matching ...Set flag below, so a value is sent once per update and the field is left
        /// empty otherwise. All of them are read and written under localUniversalLocker.
        /// </summary>
        bool locationChangedEvent = false;
        EnvironmentStruct environmentStruct;
        readonly object localUniversalLocker = new object();
        /// <summary>
        /// Has no Set flag, so its current value goes into every result string.
        /// </summary>
        bool simConnected = false;
        bool simRunning = false;
        bool simPaused = false;
        bool simCrashedEvent = false;
        CommsStruct commsStruct;
        CloudStatusStruct cloudStatusStruct;
        GeneralStruct generalStruct;
        string flightPlanFileName;
        bool menuRequestEvent = false;
        int menuPressValue;

        bool environmentStructSet = false;
        bool simRunningSet = false;
        bool simPausedSet = false;
        bool commsStructSet = false;
        bool cloudStatusStructSet = false;
        bool generalStructSet = false;
        bool flightPlanFileNameSet = false;
        bool menuPressValueSet = false;

        protected override string GetPipeName()
        {
            return "SimConnectPipe";
        }

        /// <summary>
        /// Returns "ok" after a command is forwarded, or the event string for ReceiveEvents and
        /// ConnectToSim. A missing, unknown or unparsable argument gives "failed". An exception
        /// from the interface is logged and also ends in "failed".
        /// </summary>
        public override string HandleRequest(string request)
        {
            try
            {
                List<string> pieces = new List<string>();
                StringSplitter.SplitTo(request, pieces, delimeter, false);

                // Guards only the command name; each case below checks its own argument count.
                if (pieces.Count < 1) return "failed";

                switch (pieces[0])
                {
                    case "FlightLoad":
                        // FlightLoad and FlightSave do not check the count, so a missing argument
                        // makes the indexer throw, and the catch logs it and returns "failed".
                        string filename = pieces[1];
                        simInterface.FlightLoad(filename);

                        return "ok";

                    case "FlightSave":
                        string flightFileName = pieces[1];
                        string title = pieces[2];
                        string description = pieces[3];
                        simInterface.FlightSave(flightFileName, title, description);

                        return "ok";

                    case "ClearWeather":
                        simInterface.ClearWeather();

                        return "ok";

                    case "CreateStation":
                        // Needs ICAO id, name, latitude, longitude and altitude, so six pieces
                        // including the command.
                        if (pieces.Count < 6) return "failed";
                        string icaoId = pieces[1];
                        string stationName = pieces[2];
                        float latF;
                        if (!InvariantFloat.TryParse(pieces[3], out latF)) return "failed";
                        float longF;
                        if (!InvariantFloat.TryParse(pieces[4], out longF)) return "failed";
                        float altF;
                        if (!InvariantFloat.TryParse(pieces[5], out altF)) return "failed";
                        simInterface.CreateStation(icaoId, stationName, latF, longF, altF);

                        return "ok";

                    case "DeleteStation":
                        if (pieces.Count < 2) return "failed";
                        string icaoIdToDelete = pieces[1];
                        simInterface.DeleteStation(icaoIdToDelete);

                        return "ok";

                    case "GetAircraft":
                        simInterface.GetAircraft();

                        return "ok";

                    case "SendExternalData":
                        if (pieces.Count < 4) return "failed";
                        int objectID;
                        if (!int.TryParse(pieces[1], out objectID)) return "failed";
                        int dataDefCode;
                        if (!int.TryParse(pieces[2], out dataDefCode)) return "failed";
                        int eventType;
                        if (!int.TryParse(pieces[3], out eventType)) return "failed";
                        simInterface.SendExternalData(objectID, dataDefCode, eventType);

                        return "ok";

                    case "SetLocation":
                        // Example: "SetLocation,47.5,-122.3,1000,270,0,2023,150,14" has nine
                        // pieces; any of the eight values that fails to parse returns "failed"
                        // before the interface is called.
                        if (pieces.Count < 9) return "failed";
                        double latD;
                        if (!InvariantDouble.TryParse(pieces[1], out latD)) return "failed";
                        double longD;
                        if (!InvariantDouble.TryParse(pieces[2], out longD)) return "failed";
                        double alt;
                        if (!InvariantDouble.TryParse(pieces[3], out alt)) return "failed";
                        double heading;
                        if (!InvariantDouble.TryParse(pieces[4], out heading)) return "failed";
                        double gs;
                        if (!InvariantDouble.TryParse(pieces[5], out gs)) return "failed";
                        int year;
                        if (!int.TryParse(pieces[6], out year)) return "failed";
                        int day;
                        if (!int.TryParse(pieces[7], out day)) return "failed";
                        int hour;
                        if (!int.TryParse(pieces[8], out hour)) return "failed";
                        simInterface.SetLocation(latD, longD, alt, heading, gs, year, day, hour);

                        return "ok";

                    case "SendRotation":
                        if (pieces.Count < 3) return "failed";
                        // The whole packed value arrives as one piece, and the struct constructor
                        // parses it.
                        RotationStruct rotationStruct = new RotationStruct(pieces[1]);
                        bool wakeTurbulence;
                        if (!bool.TryParse(pieces[2], out wakeTurbulence)) return "failed";
                        simInterface.SendRotation(rotationStruct, wakeTurbulence);

                        return "ok";

                    case "SendMsFsAmbients":
                        if (pieces.Count < 2) return "failed";
                        MsFsAmbients msFsAmbients = new MsFsAmbients(pieces[1]);
                        simInterface.SendMsFsAmbients(msFsAmbients);

                        return "ok";

                    case "SendCameraMovement":
                        if (pieces.Count < 2) return "failed";
                        CameraMoveStruct cameraMoveStruct = new CameraMoveStruct(pieces[1]);
                        simInterface.SendCameraMovement(cameraMoveStruct);

                        return "ok";

                    case "SendScrollMessage":
                        if (pieces.Count < 2) return "failed";
                        simInterface.SendScrollMessage(pieces[1]);

                        return "ok";

                    case "SetDynamicRate":
                        if (pieces.Count < 2) return "failed";
                        int dynamicRate;
                        if (!int.TryParse(pieces[1], out dynamicRate)) return "failed";
                        simInterface.SetDynamicRate(dynamicRate);

                        return "ok";

                    case "SendTextMenu":
                        if (pieces.Count < 2) return "failed";
                        simInterface.SendTextMenu(pieces[1]);

                        return "ok";

                    case "SetMode":
                        if (pieces.Count < 3) return "failed";
                        FSMode fsMode;
                        // Enum.TryParse accepts a member name or numeric text.
                        if (!Enum.TryParse(pieces[1], out fsMode)) return "failed";
                        string themeName = pieces[2];
                        simInterface.SetMode(fsMode, themeName);

                        return "ok";

                    case "ReceiveEvents":
                        simInterface.ReceiveEvents();

                        // The result reflects whatever the handlers have stored by the time
                        // BuildResultString takes the lock.
                        return BuildResultString();

                    case "DisposeConnection":
                        // The shutdown cleanup runs before the sim connection is disposed.
                        shutDownCleaner.Cleanup();

                        simInterface.DisposeConnection();

                        return "ok";

                    case "ConnectToSim":
                        if (pieces.Count < 2) return "failed";

                        ConnectionParameters connectionParameters = new ConnectionParameters(pieces[1], handle);
                        simInterface.ConnectToSim(connectionParameters);

                        return BuildResultString();

                    default:
                        return "failed";
                }
            }
            catch (Exception e)
            {
                // The error text and stack trace go to the logger and the console; the caller gets
                // only "failed".
                logger.LogMessage($"Error code 9999: {e.Message} {e.StackTrace}");
                Console.WriteLine(e);
            }
            return "failed";

        }

        /// <summary>
        /// Writes twelve fields in fixed order, each followed by a comma. Then comes the aircraft
        /// count and each aircraft record, each also followed by a comma. Example: with nothing
        /// pending and no connection the output is False,,False,,,False,,,,,False,,0, where empty
        /// slots are values not updated since the last call. Flags are cleared as they are read,
        /// inside the lock, so an update arriving meanwhile waits for the next call.
        /// </summary>
        private string BuildResultString()
        {
            lock (localUniversalLocker)
            {
                StringBuilder result = new StringBuilder();

                #region Handle events

                // Event flags are always written as True or False and then cleared.
                result.Append(locationChangedEvent.ToString());
                locationChangedEvent = false;
                result.Append(delimeter);

                if (environmentStructSet)
                {
                    result.Append(environmentStruct.ToString());
                    environmentStructSet = false;
                }
                result.Append(delimeter);

                result.Append(simConnected);
                result.Append(delimeter);

                if (simRunningSet)
                {
                    result.Append(simRunning.ToString());
                    simRunningSet = false;
                }
                result.Append(delimeter);

                if (simPausedSet)
                {
                    result.Append(simPaused.ToString());
                    simPausedSet = false;
                }
                result.Append(delimeter);

                result.Append(simCrashedEvent.ToString());
                simCrashedEvent = false;
                result.Append(delimeter);

                if (commsStructSet)
                {
                    result.Append(commsStruct.ToString());
                    commsStructSet = false;
                }
                result.Append(delimeter);

                if (cloudStatusStructSet)
                {
                    result.Append(cloudStatusStruct.ToString());
                    cloudStatusStructSet = false;
                }
                result.Append(delimeter);

                if (generalStructSet)
                {
                    result.Append(generalStruct.ToString());
                    generalStructSet = false;
                }
                result.Append(delimeter);

                if (flightPlanFileNameSet)
                {
                    result.Append(flightPlanFileName);
                    flightPlanFileNameSet = false;
                }
                result.Append(delimeter);

                result.Append(menuRequestEvent.ToString());
                menuRequestEvent = false;
                result.Append(delimeter);

                if (menuPressValueSet)
                {
                    result.Append(menuPressValue.ToString());
                    menuPressValueSet = false;
                }
                result.Append(delimeter);

                // A count of zero leaves only "0," after the fixed fields.
                StringBuilder localAcResult = new StringBuilder();
                localAcResult.Append(localACStructs.Count);
                localAcResult.Append(delimeter);
                if (localACStructs.Count > 0)
                {
                    foreach (LocalACStruct localACStruct in localACStructs)
                    {
                        localAcResult.Append(localACStruct.ToString());
                        localAcResult.Append(delimeter);
                    }

                    // Cleared inside the same lock, so an aircraft record that arrives after this
                    // point is kept for the next call.
                    localACStructs.Clear();
                }

                #endregion

                result.Append(localAcResult.ToString());

                return result.ToString();
            }
        }

        private void WireEvents()
        {
            // Each handler stores its value and raises its flag under the shared lock, so
            // BuildResultString never sees a value without its flag.
            simInterface.LocationChanged += () =>
            {
                lock (localUniversalLocker)
                {
                    locationChangedEvent = true;
                }
            };

            simInterface.SendEnvironmentData += (value) =>
            {
                lock (localUniversalLocker)
                {
                    environmentStruct = value;
                    environmentStructSet = true;
                }
            };

            simInterface.SimConnected += (value) =>
            {
                simConnected = value;
            };

            simInterface.SendLocalAcData += (value) =>
            {
                lock (localUniversalLocker)
                {
                    localACStructs.Add(value);
                }
            };

            // Every general message is written to the SimConnect log file.
            simInterface.SendGeneralMessage += (value) =>
            {
                lock (localUniversalLocker)
                {
                    simConnectLogger.LogMessage($@"Sim general message:{value}");

                    // A message containing this HRESULT text while connected clears simConnected,
                    // so the next result reports the connection as down.
                    if (simConnected && value.Contains("Exception from HRESULT") && value.Contains("0xC000014B"))
                    {
                        simConnected = false;
                    }
                }
            };

            simInterface.SimIsRunning += (value) =>
            {
                lock (localUniversalLocker)
                {
                    simRunning = value;
                    simRunningSet = true;
                }
            };

            simInterface.SimIsPaused += (value) =>
            {
                lock (localUniversalLocker)
                {
                    simPaused = value;
                    simPausedSet = true;
                }
            };

            simInterface.SimCrashed += () =>
            {
                lock (localUniversalLocker)
                {
                    simCrashedEvent = true;
                }
            };

            simInterface.SendCommsData += (value) =>
            {
                lock (localUniversalLocker)
                {
                    commsStruct = value;
                    commsStructSet = true;
                }
            };

            simInterface.SendGeneralData += (value) =>
            {
                lock (localUniversalLocker)
                {
                    generalStruct = value;
                    generalStructSet = true;
                }
            };

            simInterface.FlightPlanLoaded += (value) =>
            {
                lock (localUniversalLocker)
                {
                    flightPlanFileName = value;
                    flightPlanFileNameSet = true;
                }
            };

            simInterface.MenuRequest += () =>
            {
                lock (localUniversalLocker)
                {
                    menuRequestEvent = true;
                }
            };

            simInterface.MenuPress += (value) =>
            {
                lock (localUniversalLocker)
                {
                    menuPressValue = value;
                    menuPressValueSet = true;
                }
            };

            simInterface.SendCloudData += (value) =>
            {
                lock (localUniversalLocker)
                {
                    cloudStatusStruct = value;
                    cloudStatusStructSet = true;
                }
            };
        }
    }
}
