/*
 * Connects to the flight simulator through managed SimConnect, registers data definitions, system
 * events and a menu hotkey, and turns the messages it receives into the public events declared
 * near the end of the class. ConnectToSim creates the connection with a window handle and
 * WM_USER_SIMCONNECT, and InitDataRequest then sets up definitions and periodic requests. After
 * that, the host's window procedure pumps messages through HandleSimConnectEvents and
 * ReceiveEvents, which dispatch to the OnRecv handlers. Environment samples are cached so that the
 * air-effects loop, run by each writable ambient frame, can scale random rotation and translation
 * forces by height above ground, frame timing and the MsFsAmbients settings passed in through
 * SendMsFsAmbients. It then writes those forces back to the user aircraft. A null simConnect means
 * not connected, and many public methods then return without acting.
 */
using RenviVik.Common;
using RenviVik.Core.HelperClasses;
using Microsoft.FlightSimulator.SimConnect;
using System;
using System.Diagnostics;
using System.Drawing;

namespace RenviVik.Core.SimInterface
{
    /// <summary>
    /// Implements ISimInterface. Dispose only releases the SimConnect object through
    /// DisposeConnection and leaves event subscribers attached.
    /// </summary>
    internal class SimInterfaceFS : ISimInterface, IDisposable
    {
        /// <summary>
        /// Factory used in place of the protected constructor. Each call returns a new, unconnected
        /// instance whose connection starts with ConnectToSim.
        /// </summary>
        public static ISimInterface Create()
        {
            return new SimInterfaceFS();
        }

        /// <summary>
        /// Live connection. It is null before ConnectToSim succeeds and after DisposeConnection,
        /// and guarded members check it before use.
        /// </summary>
        private SimConnect simConnect;
        private const string menuItemDesc = "RenviVik Weather Request";
        /// <summary>
        /// Custom window message number given to SimConnect at construction. HandleSimConnectEvents
        /// compares incoming messages against it, so both uses must keep the same value.
        /// </summary>
        private const int WM_USER_SIMCONNECT = 0x0412;
        /// <summary>
        /// Key combination copied from ConnectionParameters in ConnectToSim. It must be set before
        /// InitDataRequest runs, because RegisterMenuEvents binds it to the hotkey event.
        /// </summary>
        private string simHotKey;
        /// <summary>
        /// Set by the open reply or by the first general sample with a nonempty title.
        /// CloseConnection reports a disconnect without changing it.
        /// </summary>
        private bool mConnected;
        /// <summary>
        /// Follows the Paused and Unpaused events. While it is true, ProcessAirEffectsLoop returns
        /// before computing or writing any force.
        /// </summary>
        private bool mSimIsPaused;
        /// <summary>
        /// Set once environment data shows a nonzero latitude and longitude. Nothing in this class
        /// clears it, so that path raises SimIsRunning(true) only the first time.
        /// </summary>
        private bool mSimIsRunning;
        private SimStructs.AmbientsStructReadOnly simAmbientStructsReadOnly;
        /// <summary>
        /// Writable ambient struct. SetMSFSForces and ApplyEffects reload it from the incoming
        /// frame, add offsets to it, and send it back with SetDataOnSimObject.
        /// </summary>
        private SimStructs.AmbientsStruct localAmbientsStructReadWrite;
        /// <summary>
        /// Protected, so instances come from Create or from a subclass.
        /// </summary>
        protected SimInterfaceFS()
        {
        }

        /// <summary>
        /// Registers every data definition, event mapping and subscription, starts the periodic
        /// data requests, then pumps the first messages. Order matters here: each definition must
        /// exist before RequestDataOnSimObject refers to it. All handlers must also be attached
        /// before ReceiveEvents, since the managed client raises its OnRecv events only while
        /// ReceiveMessage runs.
        /// </summary>
        private void InitDataRequest()
        {
            BaseSendSimMessage("Init Data Request Start");
            
            // The open, quit and exception handlers are attached first so that a reply to any of
            // the setup calls below finds a handler.
            simConnect.OnRecvOpen += SimConnectOnRecvOpen;
            simConnect.OnRecvQuit += SimConnectOnRecvQuit;
            simConnect.OnRecvException += SimConnectOnRecvException;

            // define a data structure
            SimStructs.GeneralStruct.AddToDataDefinition(simConnect);

            //location request
            SimStructs.LocationStruct.AddToDataDefinition(simConnect);

            // PAUSE_ON is mapped and placed in a standard-priority group so that SetLocation can
            // transmit it right after moving the aircraft.
            simConnect.MapClientEventToSimEvent(SimEnums.EventID.EventPauseOn, "PAUSE_ON");
            simConnect.AddClientEventToNotificationGroup(SimEnums.GroupID.PauseOnGroup, SimEnums.EventID.EventPauseOn, false);
            simConnect.SetNotificationGroupPriority(SimEnums.GroupID.PauseOnGroup, SimConnect.SIMCONNECT_GROUP_PRIORITY_STANDARD);

            // the time that SetLocation sets
            simConnect.MapClientEventToSimEvent(SimEnums.EventID.EventTimeYearSet, "ZULU_YEAR_SET");
            simConnect.MapClientEventToSimEvent(SimEnums.EventID.EventTimeDaySet, "ZULU_DAY_SET");
            simConnect.MapClientEventToSimEvent(SimEnums.EventID.EventTimeHourSet, "ZULU_HOURS_SET");
            simConnect.MapClientEventToSimEvent(SimEnums.EventID.EventTimeMinuteSet, "ZULU_MINUTES_SET");
       
            //instrumentaion request
            SimStructs.InstrumentsStruct.AddToDataDefinition(simConnect);

            // simple controls
            SimStructs.SimpleControls.AddToDataDefinition(simConnect);

            // environment
            SimStructs.EnvironmentStruct.AddToDataDefinition(simConnect);

            // comms radios
            SimStructs.CommsStruct.AddToDataDefinition(simConnect);

            //cloudStatus
            SimStructs.CloudStatusStruct.AddToDataDefinition(simConnect);

            // Ambients
            SimStructs.AmbientsStructReadOnly.AddToDataDefinition(simConnect);
            // The writable definition is the one SetDataOnSimObject later sends back with forces
            // added. The read-only definition is only read and stored.
            SimStructs.AmbientsStruct.AddToDataDefinition(simConnect);

            // localAc
            SimStructs.LocalACStruct.AddToDataDefinition(simConnect);

            SimStructs.RotationStruct.AddToDataDefinition(simConnect);
            
            // Subscribe to events
            simConnect.SubscribeToSystemEvent(SimEnums.EventID.EventPaused, "Paused");
            simConnect.SubscribeToSystemEvent(SimEnums.EventID.EventUnpaused, "Unpaused");
            simConnect.SubscribeToSystemEvent(SimEnums.EventID.EventSimstart, "SimStart");
            simConnect.SubscribeToSystemEvent(SimEnums.EventID.EventLocationchanged, "PositionChanged");
            // A Sim event carries 1 in dwData while the sim runs, and SimConnectOnRecvEvent
            // forwards that as SimIsRunning.
            simConnect.SubscribeToSystemEvent(SimEnums.EventID.EventSim, "Sim");
            simConnect.SubscribeToSystemEvent(SimEnums.EventID.EventCrashreset, "CrashReset");
            simConnect.SubscribeToSystemEvent(SimEnums.EventID.EventSimstop, "SimStop");

            // These three system events arrive as filename messages. They are handled in
            // SimConnectOnRecvEventFilename, not in SimConnectOnRecvEvent.
            simConnect.SubscribeToSystemEvent(SimEnums.EventID.EventFlightloaded, "FlightLoaded");
            simConnect.SubscribeToSystemEvent(SimEnums.EventID.EventFlightplanloaded, "FlightPlanActivated");
            simConnect.SubscribeToSystemEvent(SimEnums.EventID.EventFlightplanCleared, "FlightPlanDeactivated");
            // Relies on simHotKey being set already, which ConnectToSim does before calling this
            // method.
            RegisterMenuEvents();


            // request daata chunk
            try
            {
                // Every request targets the user aircraft with no flags, no origin and no count
                // limit. The second-based requests use interval 1, while the controls and
                // read-only ambient requests run on sim frames with intervals 10 and 20.
                simConnect.RequestDataOnSimObject(SimEnums.DataRequests.RequestGeneral, SimEnums.Definitions.GeneralStruct, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, 0, 0, 1, 0);
                simConnect.RequestDataOnSimObject(SimEnums.DataRequests.RequestInstruments, SimEnums.Definitions.InstrumentsStruct, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, 0, 0, 1, 0);
                simConnect.RequestDataOnSimObject(SimEnums.DataRequests.RequestControls, SimEnums.Definitions.SimpleControls, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SIM_FRAME, 0, 0, 10, 0);
                simConnect.RequestDataOnSimObject(SimEnums.DataRequests.RequestEnvironment, SimEnums.Definitions.EnvironmentStruct, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, 0, 0, 1, 0);
                simConnect.RequestDataOnSimObject(SimEnums.DataRequests.RequestComms, SimEnums.Definitions.CommsStruct, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, 0, 0, 1, 0);
                simConnect.RequestDataOnSimObject(SimEnums.DataRequests.RequestAmbientReadOnly, SimEnums.Definitions.AmbientsStructReadOnly, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SIM_FRAME, 0, 0, 20, 0);
                // The writable ambient request runs on visual frames with interval 4. This request
                // sets how often ProcessAirEffectsLoop runs, and so how often forces are written.
                simConnect.RequestDataOnSimObject(SimEnums.DataRequests.RequestAmbient, SimEnums.Definitions.AmbientsStruct, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.VISUAL_FRAME, 0, 0, 4, 0);
                simConnect.RequestDataOnSimObject(SimEnums.DataRequests.RequestCloudStatus, SimEnums.Definitions.CloudStatusStruct, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SECOND, 0, 0, 1, 0);
            }
            catch (Exception e)
            {
                // Logs a closed-sim notice when the message matches, then rethrows so
                // ConnectToSim's catch disposes the connection. The data handlers below are then
                // never attached.
                CheckException(e);
                throw;
            }

            // Data and event handlers are attached after the requests but before ReceiveEvents, so
            // no dispatched message misses them.
            simConnect.OnRecvSimobjectDataBytype += SimConnectOnRecvSimobjectDataBytype;
            simConnect.OnRecvSimobjectData += SimConnectOnRecvSimobjectData;
            simConnect.OnRecvEvent += SimConnectOnRecvEvent;
            simConnect.OnRecvEventFilename += SimConnectOnRecvEventFilename;

            BaseSendSimMessage("Init Data Request Finish");
            // Pumps any messages already queued, such as the open reply, so setup does not wait
            // for the next window message.
            ReceiveEvents();
        }

        /// <summary>
        /// Searches the exception text for a fixed code string. When it finds one it only logs a
        /// message; the caller decides whether to rethrow or close.
        /// </summary>
        private void CheckException(Exception e)
        {
            if (e.Message.IndexOf("0xC000020D", StringComparison.InvariantCulture) >= 0) { BaseSendSimMessage("SimConnect Msg: Sim closed while RenviVik Connected!"); }
        }

        /// <summary>
        /// Handles the three file-name system events. A loaded flight is reported as
        /// LocationChanged, and an activated flight plan passes its path to FlightPlanLoaded. A
        /// deactivated plan passes null, so subscribers must accept null.
        /// </summary>
        private void SimConnectOnRecvEventFilename(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME data)
        {
            SimEnums.EventID eventID = (SimEnums.EventID)data.uEventID;
            switch (eventID)
            {
                case SimEnums.EventID.EventFlightloaded:
                    if (LocationChanged != null)
                    {
                        LocationChanged();
                    }
                    break;
                case SimEnums.EventID.EventFlightplanloaded:
                    if (FlightPlanLoaded != null)
                    {
                        FlightPlanLoaded(data.szFileName);
                    }
                    break;
                case SimEnums.EventID.EventFlightplanCleared:
                    if (FlightPlanLoaded != null)
                    {
                        FlightPlanLoaded(null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps system and client events onto the public events by ID. Any ID not listed here is
        /// ignored without a log line.
        /// </summary>
        private void SimConnectOnRecvEvent(SimConnect sender, SIMCONNECT_RECV_EVENT data)
        {
            SimEnums.EventID eventID = (SimEnums.EventID)data.uEventID;
            switch (eventID)
            {
                case SimEnums.EventID.EventCrashreset:
                    if (SimCrashed != null) SimCrashed();
                    break;

                case SimEnums.EventID.EventLocationchanged:
                    if (LocationChanged != null) LocationChanged();
                    break;

                case SimEnums.EventID.EventPaused:
                    if (SimIsPaused != null) SimIsPaused(true);
                    // This flag, not the event, is what ProcessAirEffectsLoop checks to skip
                    // paused frames.
                    mSimIsPaused = true;
                    break;

                case SimEnums.EventID.EventUnpaused:
                    if (SimIsPaused != null) SimIsPaused(false);
                    mSimIsPaused = false;
                    break;

                case SimEnums.EventID.EventSim:
                    // Only a dwData of exactly 1 reports running; any other value reports false.
                    if (SimIsRunning != null) SimIsRunning(data.dwData == 1);
                    break;

                case SimEnums.EventID.EventSimstop:
                    if (SimIsRunning != null) SimIsRunning(false);
                    break;

                case SimEnums.EventID.EventSimstart:
                    if (SimIsRunning != null) SimIsRunning(true);
                    break;

                case SimEnums.EventID.EventMenurequest:
                    if (MenuRequest != null) MenuRequest();
                    break;

                case SimEnums.EventID.EventMenupress:
                    // dwData carries the selection from the text menu shown by SendTextMenu, cast
                    // to int.
                    if (MenuPress != null) MenuPress((int)data.dwData);
                    break;

                // The hotkey and the menu item both raise MenuRequest, so subscribers cannot tell
                // which one was used.
                case SimEnums.EventID.EventMenuhotkey:
                    if (MenuRequest != null) MenuRequest();
                    break;
            }
        }
        double lastRotX = 0;
        double lastRotY = 0;
        double lastRotZ = 0;
        

        /// <summary>
        /// Dispatches periodic data by request ID. Each payload is an object array whose first
        /// element is the boxed struct of the registered definition. Each cast must match the
        /// definition used by that request, or unboxing throws InvalidCastException.
        /// </summary>
        private void SimConnectOnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            switch ((SimEnums.DataRequests)data.dwRequestID)
            {
                case SimEnums.DataRequests.RequestGeneral:
                    SimStructs.GeneralStruct generalResults = (SimStructs.GeneralStruct)((object[])data.dwData)[0];
                    if (SendGeneralData != null) SendGeneralData(generalResults);

                    // Connection can also be marked here, from the first general sample with a
                    // nonempty title, if that sample arrives while mConnected is still false.
                    if (!mConnected && !string.IsNullOrEmpty(generalResults.title))
                    {
                        mConnected = true;
                        if (SimConnected != null) SimConnected(true);
                    }
                    break;

                case SimEnums.DataRequests.RequestInstruments:
                    SimStructs.InstrumentsStruct instrumentsResults = (SimStructs.InstrumentsStruct)((object[])data.dwData)[0];
                    if (SendInstrumentData != null) SendInstrumentData(instrumentsResults);
                    break;

                case SimEnums.DataRequests.RequestEnvironment:
                    SimStructs.EnvironmentStruct environmentResults = (SimStructs.EnvironmentStruct)((object[])data.dwData)[0];
                    // Cached for ProcessAirEffectsLoop, which reads altitudeAboveGround and
                    // SimOnGround from it on every ambient frame.
                    mCurrentEnvironmentStruct = environmentResults;
                    if (SendEnvironmentData != null) SendEnvironmentData(environmentResults);
                    // Both coordinates must be nonzero, so a position with latitude or longitude
                    // exactly 0 raises nothing. For example, (0, 0) is skipped, while the first
                    // sample with two nonzero values raises SimIsRunning(true) and sets the flag,
                    // so later samples skip this block.
                    if (!mSimIsRunning && mCurrentEnvironmentStruct.latitude != 0 && mCurrentEnvironmentStruct.longitude != 0)
                    {
                        if (SimIsRunning != null) SimIsRunning(true);
                        mSimIsRunning = true;
                    }
                    break;

                case SimEnums.DataRequests.RequestComms:
                    SimStructs.CommsStruct commsResults = (SimStructs.CommsStruct)((object[])data.dwData)[0];
                    if (SendCommsData != null) SendCommsData(commsResults);

                    break;

                case SimEnums.DataRequests.RequestAmbientReadOnly:
                    SimStructs.AmbientsStructReadOnly ambientResultsReadOnly = (SimStructs.AmbientsStructReadOnly)((object[])data.dwData)[0];
                    this.simAmbientStructsReadOnly = ambientResultsReadOnly;
                    break;

                case SimEnums.DataRequests.RequestAmbient:
                   // Each writable ambient frame drives one pass of the air-effects loop with that
                   // frame's data.
                   ProcessAirEffectsLoop(data);
                    break;

                case SimEnums.DataRequests.RequestCloudStatus:
                    var cloudStatus = (SimStructs.CloudStatusStruct)((object[])data.dwData)[0];
                    if (SendCloudData != null) SendCloudData(cloudStatus);
                    break;

                // Controls samples are accepted here without further handling, so they never reach
                // the unknown-ID log below.
                case SimEnums.DataRequests.RequestControls:
                    break;

                default:
                    // An unrecognised request ID is logged rather than thrown, and the frame is
                    // dropped.
                    BaseSendSimMessage("Sim Msg: Unknown request ID: " + data.dwRequestID);
                    break;
            }
        }

        /// <summary>
        /// Reloads the writable ambient struct from the frame, nudges the body velocities, and
        /// sends the struct back. VelocityBodyY first gets a fixed 250 / 100 = 2.5. Each axis then
        /// gets a random offset with a spread of ±1 for X, ±1.5 for Y and ±0.5 for Z, multiplied by
        /// turbulenceFactor / 10. With turbulence 5 (factor 1), the X offset lies between -0.1 and
        /// 0.1.
        /// </summary>
        private void ApplyEffects(SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            if (simConnect == null) return;

            localAmbientsStructReadWrite = (SimStructs.AmbientsStruct)((object[])data.dwData)[0];
            // Without client settings from SendMsFsAmbients, the struct is reloaded but nothing is
            // sent.
            if (clientAmbients == null)
            { return; }

            int turbulence = clientAmbients.Turbulence;
            float wakeStrength = (float)clientAmbients.WakeTurbulenceStrength;
            float wakeHeading = (float)clientAmbients.WakeTurbulenceVortexHeading;
            int draft = clientAmbients.Draft;
            double addTempTurb = draft / 60.0;

            int turbRange = 1000;
            double turbulenceFactor = 0.5;

            // Turbulence levels 1 to 6 each pick a factor; any other value keeps the default of
            // 0.5.
            switch (turbulence)
            {
                case 1:
                    turbulenceFactor = 0.15;
                    break;
                case 2:
                    turbulenceFactor = 0.30;
                    break;
                case 3:
                    turbulenceFactor = 0.5;
                    break;
                case 4:
                    turbulenceFactor = 0.7;
                    break;
                case 5:
                    turbulenceFactor = 1;
                    break;
                case 6:
                    turbulenceFactor = 1.1;
                    break;
            }

            Random rand = new Random();

            addTempTurb = 250;

            var velocBodyYLocalVal = localAmbientsStructReadWrite.VelocityBodyY;
            velocBodyYLocalVal += addTempTurb * 1d / 100;
            localAmbientsStructReadWrite.VelocityBodyY = velocBodyYLocalVal;

            double turbFactor = rand.NextDouble();
            turbFactor = (-0.5 + turbFactor) * 2;
            var velocBodyXLocalVal = localAmbientsStructReadWrite.VelocityBodyX;
            velocBodyXLocalVal += (turbFactor) * turbulenceFactor * 1d / 10;
            localAmbientsStructReadWrite.VelocityBodyX = velocBodyXLocalVal;

            // Also alter velocity Y & Z
            turbFactor = rand.NextDouble();
            turbFactor = (-0.5 + turbFactor) * 3;
            var velocBodyYLocalVal2 = localAmbientsStructReadWrite.VelocityBodyY;
            velocBodyYLocalVal2 += (turbFactor) * turbulenceFactor * 1d / 10;
            localAmbientsStructReadWrite.VelocityBodyY = velocBodyYLocalVal2;

            turbFactor = rand.NextDouble();
            turbFactor = (-0.5 + turbFactor) * 1;
            var velocBodyZLocalVal = localAmbientsStructReadWrite.VelocityBodyZ;
            velocBodyZLocalVal += (turbFactor) * turbulenceFactor * 1d / 10;
            localAmbientsStructReadWrite.VelocityBodyZ = velocBodyZLocalVal;

            turbFactor = rand.NextDouble();
            turbFactor = (-0.5 + turbFactor) * turbRange;
            var accelBodyXLocalVal = localAmbientsStructReadWrite.RotationAccelerationBodyX;

            turbFactor = rand.NextDouble();
            turbFactor = (-0.5 + turbFactor) * turbRange;
            var accelBodyYLocalVal = localAmbientsStructReadWrite.RotationAccelerationBodyY;

            turbFactor = rand.NextDouble();
            turbFactor = (-0.5 + turbFactor) * turbRange;
            var accelBodyZLocalVal = localAmbientsStructReadWrite.RotationAccelerationBodyZ;

            if (simConnect != null)
                simConnect.SetDataOnSimObject(SimEnums.Definitions.AmbientsStruct, SimConnect.SIMCONNECT_OBJECT_ID_USER, 0, localAmbientsStructReadWrite);


            BaseSendSimMessage($"Current: {localAmbientsStructReadWrite.VelocityBodyX}");
        }

        Stopwatch trackerStopwatch = Stopwatch.StartNew();
        /// <summary>
        /// Logs the milliseconds since its last call, creates an ActiveEffect on the first call and
        /// returns. On later calls it replaces activeEffect with whatever ChangeState returns,
        /// passing ApplyEffects for this frame as the callback. stopWatchLastValue is also
        /// overwritten by ProcessAirEffectsLoop, so the logged interval counts from whichever
        /// method ran last.
        /// </summary>
        private void HandleAmbients(SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            var ms = trackerStopwatch.ElapsedMilliseconds - stopWatchLastValue;
            BaseSendSimMessage($"Time elapsed: {ms}");
            stopWatchLastValue = trackerStopwatch.ElapsedMilliseconds;

            if (activeEffect == null)
            {
                activeEffect = new ActiveEffect(BaseSendSimMessage, stopWatchLastValue, EffectState.Active);
                return;
            }

            activeEffect = activeEffect.ChangeState(stopWatchLastValue, () => ApplyEffects(data));
        }

        private long stopWatchLastValue = 0;
        private SimStructs.EnvironmentStruct mCurrentEnvironmentStruct;

        /// <summary>
        /// float.MinValue marks a rotation not yet set. Checks below test for it with &lt;
        /// -100000000 or != float.MinValue. Entering or leaving the air-effects loop sets these to
        /// 0 instead.
        /// </summary>
        private float previousRotationForceX = float.MinValue;
        private float previousRotationForceY = float.MinValue;
        private float previousRotationForceZ = float.MinValue;

        /// <summary>
        /// Last random rotation target, reused by the 60% smoothing branch. The Z value stays
        /// float.MinValue until the first target is stored, which disables reuse until then.
        /// </summary>
        private float previousRotationForceXTarg = float.MinValue;
        private float previousRotationForceYTarg = float.MinValue;
        private float previousRotationForceZTarg = float.MinValue;

        private ActiveEffect activeEffect;
        /// <summary>
        /// Not started at construction. ProcessAirEffectsLoop restarts it only at the end of a full
        /// pass, so its reading is the gap since the last pass that got that far.
        /// </summary>
        private Stopwatch frameRateStopWatch = new Stopwatch();
        private bool airEffectsLoopActive = false;
        /// <summary>
        /// mCounter counts frames inside the current burst. mDuration is that burst's length, 0 to
        /// 9 frames, drawn whenever a new burst starts.
        /// </summary>
        private int mCounter = 0;
        private int mDuration = 0;

        /// <summary>
        /// Translation chosen at the start of a burst and held for the rest of it.
        /// </summary>
        private float previousTranslationForceX;
        private float previousTranslationForceY;
        private float previousTranslationForceZ;
        /// <summary>
        /// Last turbulence strength, used to flag a change of strength as pcsNewEvent.
        /// </summary>
        private float previousStrength;

        /// <summary>
        /// Pending rotation from SendRotation. It is consumed and cleared on the next airborne pass
        /// of ProcessAirEffectsLoop.
        /// </summary>
        private SimStructs.RotationStruct activeRotationStruct;

        /// <summary>
        /// Runs once per writable ambient frame. It skips paused frames, works out a frame-rate
        /// factor, and runs only while at least 100 above ground and not on the ground. It derives
        /// a turbulence strength from the client settings and runs bursts of random forces, each
        /// with its own drawn length. Rotation changes are rate-limited, then draft and any pending
        /// wake rotation are added, and nonzero results go to SetMSFSForces.
        /// </summary>
        private void ProcessAirEffectsLoop(SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            if (mSimIsPaused) return;

            // A gap over 2000 ms counts as 200 ms. Such gaps build up when earlier returns skip
            // the restart at the end. For example, a 40 ms gap gives 1000 / (40 / 4) = 100, and a
            // capped gap gives 1000 / 50 = 20. A reading of 0 ms, as on the first pass, gives
            // positive infinity in float division.
            long currentEFR = frameRateStopWatch.ElapsedMilliseconds;
            if (currentEFR > 2000) currentEFR = 200;
            float fixedEFR = 1000f / (currentEFR / 4f);

            float framerateadjust = MathFuncs.LinearInterpolate(fixedEFR, new PointF(0, 2f), new PointF(100, 0.8f));
            // Whatever the interpolation returns, the factor is then held between 0.8 and 2.0.
            if (framerateadjust < 0.8f) framerateadjust = 0.8f;
            if (framerateadjust > 2.0f) framerateadjust = 2.0f;
            // With no connection, or no settings from SendMsFsAmbients yet, the loop state is left
            // untouched.
            if (simConnect == null || clientAmbients == null)
                return;

            // Entering the airborne band resets the previous forces and strength to 0 and reseeds
            // savedRandom. Leaving it resets them again and returns, so each airborne period
            // starts its smoothing from zero.
            if (mCurrentEnvironmentStruct.altitudeAboveGround >= 100 && !mCurrentEnvironmentStruct.SimOnGround)
            {
                if (!airEffectsLoopActive)
                {
                    airEffectsLoopActive = true;
                    previousRotationForceX = 0;
                    previousRotationForceY = 0;
                    previousRotationForceZ = 0;
                    previousTranslationForceX = 0;
                    previousTranslationForceY = 0;
                    previousTranslationForceZ = 0;
                    previousStrength = 0;
                    savedRandom = new Random();

                    BaseSendSimMessage(" Air effects loop activated at " + mCurrentEnvironmentStruct.altitudeAboveGround.ToString("0") + " agl - EFR = " + fixedEFR.ToString());
                }
            }
            else
            {
                if (airEffectsLoopActive)
                {
                    airEffectsLoopActive = false;
                    previousRotationForceX = 0;
                    previousRotationForceY = 0;
                    previousRotationForceZ = 0;
                    previousTranslationForceX = 0;
                    previousTranslationForceY = 0;
                    previousTranslationForceZ = 0;
                    previousStrength = 0;

                    BaseSendSimMessage(" Air effects loop deactivated at " + mCurrentEnvironmentStruct.altitudeAboveGround.ToString("0") + " agl");
                }
                return;
            }

            // This shared value is also what HandleAmbients measures its logged interval from.
            stopWatchLastValue = trackerStopwatch.ElapsedMilliseconds;


            int turbulence = clientAmbients.Turbulence;
            int setting = clientAmbients.ScaleSetting;
            // Scale settings above 50 are remapped through the points (50, 50) and (100, 300)
            // before the frame factor is applied. The product is truncated to int; for example,
            // setting 40 at factor 1.5 becomes 60.
            if (setting > 50)
            {
                setting = (int)MathFuncs.LinearInterpolate(setting, new PointF(50, 50), new PointF(100, 300));
            }
            setting = (int)(setting * framerateadjust);

            float wakeStrength = (float)clientAmbients.WakeTurbulenceStrength;
            float wakeHeading = (float)clientAmbients.WakeTurbulenceVortexHeading;
            int draft = clientAmbients.Draft;

            // Base multiplier for the rotation targets. The altitude limiter below scales it down
            // near the ground.
            float windAdjust = 0.003f;

            float transX = 0;
            float transY = 0;
            float transZ = 0;

            float rotX = 0;
            float rotY = 0;
            float rotZ = 0;

            float xTemp = 0;
            float yTemp = 0;
            float zTemp = 0;

            double draftPull = draft;

            int altCenterRange = 250;
            int altTopRange = 500;
            int altTop = 50;
            float rotationPreCalcLimiter = 1f;
            // The limiter is (agl - 50) / 450, with a floor that depends on height. For example,
            // 150 gives 0.222, while 120 gives 0.156 and is raised to 0.2. Likewise 300 gives
            // 0.556 and is raised to 0.7, 400 gives 0.778, and at 500 and above the limiter stays
            // 1. The floor changes at 250, so the value jumps there from about 0.44 to 0.7.
            if (mCurrentEnvironmentStruct.altitudeAboveGround < altCenterRange)
            {
                rotationPreCalcLimiter = ((float)mCurrentEnvironmentStruct.altitudeAboveGround - altTop) / (altTopRange - altTop);
                if (rotationPreCalcLimiter < .2f) rotationPreCalcLimiter = .2f;
            }
            else if (mCurrentEnvironmentStruct.altitudeAboveGround < altTopRange)
            {
                rotationPreCalcLimiter = ((float)mCurrentEnvironmentStruct.altitudeAboveGround - altTop) / (altTopRange - altTop);
                if (rotationPreCalcLimiter < .7f) rotationPreCalcLimiter = .7f;
            }

            windAdjust *= rotationPreCalcLimiter;

            //PCS Turbulence Calculations

            double pcsTurbulence = turbulence + -20 + (savedRandom.NextDouble() * 20);
            // Strength is the turbulence setting minus a random 0 to 20, clamped to the range 0 to
            // 100. For example, turbulence 60 with a draw of 0.5 gives 50.
            if (pcsTurbulence < 0) pcsTurbulence = 0;
            if (pcsTurbulence > 100) pcsTurbulence = 100;
            // Continuing that example with setting 50, the blower is 50 / 100 × 50 / 50 × 75 =
            // 37.5. Setting 100 doubles it, and strength 0 gives 0.
            double pcsSettingTurbulenceBlower = ((pcsTurbulence / 100) * (setting / 50d) * 75);

            //PCS Rotation Calculations
            double pcsRotationRotorWashFwdCtr = pcsSettingTurbulenceBlower * MathFuncs.LinearInterpolate(clientAmbients.RotationalSetting, new PointF(0, 0.75f), new PointF(100, 1.25f));
            // The forward and side multipliers use opposite end points as RotationalSetting goes
            // from 0 to 100: 0.75 to 1.25 for forward, and 1.5 to 0.5 for side.
            double pcsRotationRotorWashSideCtr = pcsSettingTurbulenceBlower * MathFuncs.LinearInterpolate(clientAmbients.RotationalSetting, new PointF(0, 1.5f), new PointF(100, .5f));


            //PCS Shared Calcs
            bool pcsNewEvent = false;
            // pcsNewEvent becomes true when strength differs from the last frame and is at least
            // 0.0001. The float copy stored here is what the next frame's double value is compared
            // with.
            if (pcsSettingTurbulenceBlower != previousStrength)
            {
                if (!(pcsSettingTurbulenceBlower < 0.0001f)) pcsNewEvent = true;
                previousStrength = (float)pcsSettingTurbulenceBlower;
            }


            // Below 0.01, a running burst counts down its remaining frames. After that, every
            // force and saved previous value returns to 0 and the burst ends.
            if (pcsSettingTurbulenceBlower < 0.01)
            {
                if (mCounter < mDuration)
                {
                    rotX *= .5f;
                    rotY *= .5f;
                    rotZ *= .5f;
                    transX *= .5f;
                    transY *= .5f;
                    transZ *= .5f;
                    mCounter++;
                }
                else
                {
                    rotX = 0;
                    rotY = 0;
                    rotZ = 0;
                    transX = 0;
                    transY = 0;
                    transZ = 0;
                    previousRotationForceX = 0f;
                    previousRotationForceY = 0f;
                    previousRotationForceZ = 0f;
                    previousTranslationForceX = 0f;
                    previousTranslationForceY = 0f;
                    previousTranslationForceZ = 0f;
                    mCounter = 0;
                    mDuration = 0;
                }
            }
            else
            {
                // Inside a burst, fresh rotation targets are drawn from the forward multiplier. Z
                // uses 2.5 × 50 against 1 × 25 for X and Y, so Z gets five times their scale.
                if (mCounter < mDuration)
                {
                    mCounter++;

                    //New Approach:
                    xTemp = (savedRandom.Next(-100, 100) * (((float)pcsRotationRotorWashFwdCtr * 1)) * windAdjust * 25);
                    yTemp = (savedRandom.Next(-100, 100) * (((float)pcsRotationRotorWashFwdCtr * 1)) * windAdjust * 25);
                    zTemp = (savedRandom.Next(-100, 100) * (((float)pcsRotationRotorWashFwdCtr * 2.5f)) * windAdjust * 50);

                    bool isSmoothingEvent = false;
                    //PCS Acceleration Smoothing
                    if (pcsSettingTurbulenceBlower > 0 && (savedRandom.Next(0, 100) < 60))
                    {
                        isSmoothingEvent = true;
                    }

                    // About 60% of frames reuse the last stored target once one exists. Rotation
                    // therefore tends to stay on one target for several frames.
                    if (isSmoothingEvent && previousRotationForceZTarg > -100000000)
                    {
                        xTemp = previousRotationForceXTarg;
                        yTemp = previousRotationForceYTarg;
                        zTemp = previousRotationForceZTarg;
                    }
                    else
                    {
                        previousRotationForceXTarg = xTemp;
                        previousRotationForceYTarg = yTemp;
                        previousRotationForceZTarg = zTemp;
                    }

                    bool isNonSmoothingEventPreviousZero = false;
                    //PCS Velocity Smoothing
                    float maxRotationChange = savedRandom.Next(1, 10) * 50f;
                    float rotationChangeAdjust = framerateadjust;
                    if (rotationChangeAdjust < 1f) rotationChangeAdjust = 1f;
                    maxRotationChange *= rotationChangeAdjust;

                    // A previous value still at float.MinValue lets the target through with no
                    // limit.
                    if ((Math.Abs(xTemp - previousRotationForceX) <= maxRotationChange || previousRotationForceX < -100000000) || isNonSmoothingEventPreviousZero)
                    {
                        rotX = xTemp;
                    }
                    else if (xTemp < previousRotationForceX)
                    {
                        rotX = previousRotationForceX - maxRotationChange;
                    }
                    else
                    {
                        rotX = previousRotationForceX + maxRotationChange;
                    }

                    if ((Math.Abs(yTemp - previousRotationForceY) <= maxRotationChange || previousRotationForceY < -100000000) || isNonSmoothingEventPreviousZero)
                    {
                        rotY = yTemp;
                    }
                    else if (yTemp < previousRotationForceY)
                    {
                        rotY = previousRotationForceY - maxRotationChange;
                    }
                    else
                    {
                        rotY = previousRotationForceY + maxRotationChange;
                    }

                    if ((Math.Abs(zTemp - previousRotationForceZ) <= maxRotationChange || previousRotationForceZ < -100000000) || isNonSmoothingEventPreviousZero)
                    {
                        rotZ = zTemp;
                    }
                    else if (zTemp < previousRotationForceZ)
                    {
                        rotZ = previousRotationForceZ - maxRotationChange;
                    }
                    else
                    {
                        rotZ = previousRotationForceZ + maxRotationChange;
                    }

                    // Stored so the next frame's step limit is measured from these values.
                    previousRotationForceX = rotX;
                    previousRotationForceY = rotY;
                    previousRotationForceZ = rotZ;

                    // Translation stays at the value set when this burst started.
                    transX = previousTranslationForceX;
                    transY = previousTranslationForceY;
                    transZ = previousTranslationForceZ;
                }
                else
                {

                    // A new burst is starting here, and it has a 30% chance of carrying no
                    // translation.
                    bool pcsIsNegative = false;
                    if (savedRandom.Next(0, 100) < 30)
                        pcsIsNegative = true;

                    // New Approach:
                    xTemp = (savedRandom.Next(-100, 100) * (((float)pcsRotationRotorWashSideCtr * 1.5f)));
                    yTemp = (savedRandom.Next(-100, 100) * (((float)pcsRotationRotorWashSideCtr * 1.5f)));
                    zTemp = (savedRandom.Next(-100, 100) * (((float)pcsRotationRotorWashSideCtr * 1.5f)));

                    int rotationMultiplier = 25;

                    xTemp = xTemp * 0.001f * rotationMultiplier;
                    yTemp = yTemp * 0.001f * rotationMultiplier;
                    zTemp = zTemp * 0.001f * rotationMultiplier;
                    //Axis Multipliers
                    xTemp = xTemp * 50f;
                    yTemp = yTemp * 100f;
                    zTemp = zTemp * 100f;
                    if (windAdjust > .00001)
                    {
                        xTemp = xTemp * windAdjust;
                        yTemp = yTemp * windAdjust;
                        zTemp = zTemp * windAdjust;
                    }

                    if (pcsIsNegative)
                    {
                        xTemp = 0;
                        yTemp = 0;
                        zTemp = 0;

                        // Both branches draw a length of 0 to 9 frames. With 0, the next frame
                        // starts another burst straight away.
                        mDuration = savedRandom.Next(0, 10);
                    }
                    else
                    {
                        mDuration = savedRandom.Next(0, 10);
                    }

                    // Resetting the counter and saving the translation lets the following burst
                    // frames hold it.
                    mCounter = 0;
                    transX = xTemp;
                    transY = yTemp;
                    transZ = zTemp;

                    previousTranslationForceX = transX;
                    previousTranslationForceY = transY;
                    previousTranslationForceZ = transZ;

                    // Rotation keeps its last smoothed value at a burst start instead of being
                    // redrawn.
                    if (previousRotationForceX != float.MinValue &&
                        previousRotationForceY != float.MinValue &&
                        previousRotationForceZ != float.MinValue)
                    {
                        rotX = previousRotationForceX;
                        rotY = previousRotationForceY;
                        rotZ = previousRotationForceZ;
                    }
                }
            }

            // Draft is added to vertical translation at one tenth: draft 20 adds 2 to transY each
            // frame, whether or not a burst is running.
            float draftPush = (float)draftPull / 10;

            transY = transY + draftPush;

            // A pending wake-vortex rotation is scaled by 10000, 10000 and 20000 per axis and
            // applied once, then cleared. Any value whose magnitude exceeds the cap is set to the
            // cap with its own sign.
            if (Math.Abs(activeRotationStruct.RotationX) > double.Epsilon ||
                Math.Abs(activeRotationStruct.RotationY) > double.Epsilon ||
                Math.Abs(activeRotationStruct.RotationZ) > double.Epsilon)
            {
                float AddedRotationX = (float)activeRotationStruct.RotationX * 10000;
                float AddedRotationY = (float)activeRotationStruct.RotationY * 10000;
                float AddedRotationZ = (float)activeRotationStruct.RotationZ * 20000;

                float maxAddedRotationX = 10000;
                float maxAddedRotationY = 10000;
                float maxAddedRotationZ = 20000;

                if (Math.Abs(AddedRotationX) > maxAddedRotationX) AddedRotationX = Math.Sign(AddedRotationX) * maxAddedRotationX;
                if (Math.Abs(AddedRotationY) > maxAddedRotationY) AddedRotationY = Math.Sign(AddedRotationY) * maxAddedRotationY;
                if (Math.Abs(AddedRotationZ) > maxAddedRotationZ) AddedRotationZ = Math.Sign(AddedRotationZ) * maxAddedRotationZ;

                rotX += AddedRotationX;
                rotY += AddedRotationY;
                rotZ += AddedRotationZ;

                BaseSendSimMessage(" Adding Rotation for Wake Turbulence: " + AddedRotationX + ", " + AddedRotationY + ", " + AddedRotationZ);


                activeRotationStruct = new SimStructs.RotationStruct();
            }

            // Forces are written when any rotation or translation is nonzero; a frame with all six
            // at zero sends nothing.
            if (rotX != 0 || rotY != 0 || rotZ != 0 || transX != 0 || transY != 0 || transZ != 0)
                SetMSFSForces(rotX, rotY, rotZ,
                transX, transY, transZ, data, pcsNewEvent);


            // Restarted only here, so frames that return early leave the timer running and the
            // next full pass sees a longer gap.
            frameRateStopWatch.Restart();
        }


        /// <summary>
        /// Generator shared across the loop's frames, replaced by a new instance each time the loop
        /// activates.
        /// </summary>
        private Random savedRandom = new Random();

        /// <summary>
        /// Reloads the writable struct from this frame, adds each force times 0.002 to the matching
        /// body velocity or rotation acceleration, and sends the struct to the user aircraft. For
        /// example, transY 2.8 adds 0.0056 to VelocityBodyY, and rotX 300 adds 0.6 to
        /// RotationAccelerationBodyX. Each frame starts from the sim's own values, so offsets do
        /// not accumulate inside this class.
        /// </summary>
        private void SetMSFSForces(float rotationForceX, float rotationForceY, float rotationForceZ,
            float translationForceX, float translationForceY, float translationForceZ,
            SIMCONNECT_RECV_SIMOBJECT_DATA data, bool newEvent)
        {
            double velTravelRateCorrection = 0.002;

            localAmbientsStructReadWrite = (SimStructs.AmbientsStruct)((object[])data.dwData)[0];

            localAmbientsStructReadWrite.VelocityBodyX +=
              (translationForceX * velTravelRateCorrection);

            localAmbientsStructReadWrite.VelocityBodyY +=
                (translationForceY * velTravelRateCorrection);

            localAmbientsStructReadWrite.VelocityBodyZ +=
                (translationForceZ * velTravelRateCorrection);
           
            localAmbientsStructReadWrite.RotationAccelerationBodyX +=
            (rotationForceX * velTravelRateCorrection);

            localAmbientsStructReadWrite.RotationAccelerationBodyY +=
                (rotationForceY * velTravelRateCorrection);

            localAmbientsStructReadWrite.RotationAccelerationBodyZ +=
                (rotationForceZ * velTravelRateCorrection);


            if (newEvent)
                newEvent = false;

            if (simConnect != null)
                simConnect.SetDataOnSimObject(SimEnums.Definitions.AmbientsStruct, SimConnect.SIMCONNECT_OBJECT_ID_USER, 0, localAmbientsStructReadWrite);
        }

        /// <summary>
        /// Only the aircraft request from GetAircraft is handled. Each message's payload is read
        /// from its first element and forwarded to SendLocalAcData.
        /// </summary>
        private void SimConnectOnRecvSimobjectDataBytype(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data)
        {
            switch ((SimEnums.DataRequests)data.dwRequestID)
            {
                case SimEnums.DataRequests.RequestAircraft:
                    SimStructs.LocalACStruct localAircraftResults = (SimStructs.LocalACStruct)((object[])data.dwData)[0];
                    if (SendLocalAcData != null) SendLocalAcData(localAircraftResults);
                    break;
            }
        }

        /// <summary>
        /// Maps SimConnect's numeric exception code to its constant name for the log. Codes above
        /// 37 fall to the default text. The exception is only logged, and the connection stays
        /// open.
        /// </summary>
        private void SimConnectOnRecvException(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data)
        {
            string eException;
            switch (data.dwException)
            {
                case 0:
                    eException = "SIMCONNECT_EXCEPTION_NONE";
                    break;

                case 1:
                    eException = "SIMCONNECT_EXCEPTION_ERROR";
                    break;

                case 2:
                    eException = "SIMCONNECT_EXCEPTION_SIZE_MISMATCH";
                    break;

                case 3:
                    eException = "SIMCONNECT_EXCEPTION_UNRECOGNIZED_ID";
                    break;

                case 4:
                    eException = "SIMCONNECT_EXCEPTION_UNOPENED";
                    break;

                case 5:
                    eException = "SIMCONNECT_EXCEPTION_VERSION_MISMATCH";
                    break;

                case 6:
                    eException = "SIMCONNECT_EXCEPTION_TOO_MANY_GROUPS";
                    break;

                case 7:
                    eException = "SIMCONNECT_EXCEPTION_NAME_UNRECOGNIZED";
                    break;

                case 8:
                    eException = "SIMCONNECT_EXCEPTION_TOO_MANY_EVENT_NAMES";
                    break;

                case 9:
                    eException = "SIMCONNECT_EXCEPTION_EVENT_ID_DUPLICATE";
                    break;

                case 10:
                    eException = "SIMCONNECT_EXCEPTION_TOO_MANY_MAPS";
                    break;

                case 11:
                    eException = "SIMCONNECT_EXCEPTION_TOO_MANY_OBJECTS";
                    break;

                case 12:
                    eException = "SIMCONNECT_EXCEPTION_TOO_MANY_REQUESTS";
                    break;

                case 13:
                    eException = "SIMCONNECT_EXCEPTION_WEATHER_INVALID_PORT";
                    break;

                case 14:
                    eException = "SIMCONNECT_EXCEPTION_WEATHER_INVALID_METAR";
                    break;

                case 15:
                    eException = "SIMCONNECT_EXCEPTION_WEATHER_UNABLE_TO_GET_OBSERVATION";
                    break;

                case 16:
                    eException = "SIMCONNECT_EXCEPTION_WEATHER_UNABLE_TO_CREATE_STATION";
                    break;

                case 17:
                    eException = "SIMCONNECT_EXCEPTION_WEATHER_UNABLE_TO_REMOVE_STATION";
                    break;

                case 18:
                    eException = "SIMCONNECT_EXCEPTION_INVALID_DATA_TYPE";
                    break;

                case 19:
                    eException = "SIMCONNECT_EXCEPTION_INVALID_DATA_SIZE";
                    break;

                case 20:
                    eException = "SIMCONNECT_EXCEPTION_DATA_ERROR";
                    break;

                case 21:
                    eException = "SIMCONNECT_EXCEPTION_INVALID_ARRAY";
                    break;

                case 22:
                    eException = "SIMCONNECT_EXCEPTION_CREATE_OBJECT_FAILED";
                    break;

                case 23:
                    eException = "SIMCONNECT_EXCEPTION_LOAD_FLIGHTPLAN_FAILED";
                    break;

                case 24:
                    eException = "SIMCONNECT_EXCEPTION_OPERATION_INVALID_FOR_OJBECT_TYPE";
                    break;

                case 25:
                    eException = "SIMCONNECT_EXCEPTION_ILLEGAL_OPERATION";
                    break;

                case 26:
                    eException = "SIMCONNECT_EXCEPTION_ALREADY_SUBSCRIBED";
                    break;

                case 27:
                    eException = "SIMCONNECT_EXCEPTION_INVALID_ENUM";
                    break;

                case 28:
                    eException = "SIMCONNECT_EXCEPTION_DEFINITION_ERROR";
                    break;

                case 29:
                    eException = "SIMCONNECT_EXCEPTION_DUPLICATE_ID";
                    break;

                case 30:
                    eException = "SIMCONNECT_EXCEPTION_DATUM_ID";
                    break;

                case 31:
                    eException = "SIMCONNECT_EXCEPTION_OUT_OF_BOUNDS";
                    break;

                case 32:
                    eException = "SIMCONNECT_EXCEPTION_ALREADY_CREATED";
                    break;

                case 33:
                    eException = "SIMCONNECT_EXCEPTION_OBJECT_OUTSIDE_REALITY_BUBBLE";
                    break;

                case 34:
                    eException = "SIMCONNECT_EXCEPTION_OBJECT_CONTAINER";
                    break;

                case 35:
                    eException = "SIMCONNECT_EXCEPTION_OBJECT_AI";
                    break;

                case 36:
                    eException = "SIMCONNECT_EXCEPTION_OBJECT_ATC";
                    break;

                case 37:
                    eException = "SIMCONNECT_EXCEPTION_OBJECT_SCHEDULE";
                    break;

                default:
                    eException = "UNKOWN ERROR";
                    break;
            }

            BaseSendSimMessage("Sim Msg: Exception received: " + eException);
        }

        /// <summary>
        /// A quit message reports the disconnect but keeps the SimConnect object, which is not
        /// disposed here.
        /// </summary>
        private void SimConnectOnRecvQuit(SimConnect sender, SIMCONNECT_RECV data)
        {
            CloseConnection();
        }

        /// <summary>
        /// Sets up the hotkey path and the menu item. The custom client event is mapped, added as
        /// maskable to the standard-priority Group0, then bound to simHotKey through Input0. Key
        /// down sends dwData 1 and key up sends 2, both as EventMenuhotkey. The menu item sends
        /// EventMenurequest.
        /// </summary>
        private void RegisterMenuEvents()
        {
            // The menu hotkey
            simConnect.MapClientEventToSimEvent(SimEnums.EventID.EventMenuhotkey, "My.MenuRequest");
            simConnect.AddClientEventToNotificationGroup(SimEnums.GroupID.Group0, SimEnums.EventID.EventMenuhotkey, true);
            simConnect.SetNotificationGroupPriority(SimEnums.GroupID.Group0, SimConnect.SIMCONNECT_GROUP_PRIORITY_STANDARD);

            // Trigger Menu event
            simConnect.MapInputEventToClientEvent(SimEnums.InputID.Input0, simHotKey, SimEnums.EventID.EventMenuhotkey, 1, SimEnums.EventID.EventMenuhotkey, 2, true); //my hotkey
            simConnect.SetInputGroupState(SimEnums.InputID.Input0, 1); //enable the hotkey event

            //MENU ITEM
            simConnect.MenuAddItem(menuItemDesc, SimEnums.EventID.EventMenurequest, 1); //activate menu item	
            simConnect.SetInputGroupPriority(SimEnums.InputID.Input0, SimConnect.SIMCONNECT_GROUP_PRIORITY_HIGHEST); // hotkey event is important, so set it with the highest priority
        }

        /// <summary>
        /// Clears the air-effects flag so the next airborne frame reinitialises loop state. It then
        /// pumps further messages and reports the connection to subscribers.
        /// </summary>
        private void SimConnectOnRecvOpen(SimConnect sender, SIMCONNECT_RECV_OPEN data)
        {
            BaseSendSimMessage("Sim Msg: Connected to the sim");
            mConnected = true;
            airEffectsLoopActive = false;
            ReceiveEvents();
            if (SimConnected != null) SimConnected(true);
        }

        public event LocationChangedEventHandler LocationChanged;
        public event SendCommsDataEventHandler SendCommsData;
        public event SendEnvironmentDataEventHandler SendEnvironmentData;
        public event SendCloudDataEventHandler SendCloudData;
        public event SendGeneralDataEventHandler SendGeneralData;
        public event SendGeneralMessageEventHandler SendGeneralMessage;
        /// <summary>
        /// Every log line in the class goes through here; with no subscriber, the text is dropped.
        /// </summary>
        protected void BaseSendSimMessage(string value)
        {
            SendGeneralMessage?.Invoke(value);
        }

        public event SendInstrumentDataEventHandler SendInstrumentData;
        public event SendLocalACDataEventHandler SendLocalAcData;
        public event SimConnectedEventHandler SimConnected;
        public event SimCrashedEventHandler SimCrashed;
        public event SimIsRunningEventHandler SimIsRunning;
        public event SimIsRunningEventHandler SimIsPaused;
        public event FlightPlanLoadedEventHandler FlightPlanLoaded;

        public event MenuRequestEventHandler MenuRequest;

        public event MenuPressEventHandler MenuPress;

        /// <summary>
        /// Guarded calls like this one do nothing while disconnected.
        /// </summary>
        public void FlightLoad(string flightFileName)
        {
            if (simConnect != null)
                simConnect.FlightLoad(flightFileName);
        }

        public void FlightSave(string flightFileName, string name, string desc)
        {
            if (simConnect != null)
                simConnect.FlightSave(flightFileName, name, desc, 0);
        }

        /// <summary>
        /// Switches the sim to theme mode with an empty theme name.
        /// </summary>
        public void ClearWeather()
        {
            SetMode(SimEnums.FSMode.Theme);
        }

        /// <summary>
        /// Both station calls use RequestPs as their request ID and do nothing while disconnected.
        /// </summary>
        public void CreateStation(string icaoid, string name, float lat, float lon, float alt)
        {
            if (simConnect != null)
                simConnect.WeatherCreateStation(SimEnums.DataRequests.RequestPs, icaoid, name, lat, lon, alt);
        }

        public void DeleteStation(string icaoid)
        {
            if (simConnect != null)
                simConnect.WeatherRemoveStation(SimEnums.DataRequests.RequestPs, icaoid);
        }

        /// <summary>
        /// Reports the disconnect only when a connection object exists. It leaves simConnect set,
        /// so callers that want a fresh connect follow it with DisposeConnection.
        /// </summary>
        private void CloseConnection()
        {
            if (simConnect != null)
            {
                BaseSendSimMessage("Sim Msg: Connection closed");
                if (SimConnected != null) SimConnected(false);
            }
        }

        /// <summary>
        /// Releasing and nulling simConnect lets the next ConnectToSim build a new connection.
        /// </summary>
        public void DisposeConnection()
        {
            if (simConnect != null)
            {
                simConnect.Dispose();
                simConnect = null;
            }
        }

        /// <summary>
        /// Stores the hotkey first, since InitDataRequest needs it. Without a connection it creates
        /// one and runs setup. Any exception in either step is logged, and the half-made connection
        /// is closed and disposed so a later call can retry. When a connection already exists, it
        /// only pumps messages.
        /// </summary>
        public void ConnectToSim(ConnectionParameters connectionParameters)
        {
            this.simHotKey = connectionParameters.SimHotKey;

            if (simConnect == null)
            {
                BaseSendSimMessage("Sim Connect Pre Attempt: Connected = " + mConnected);
                try
                {
                    BaseSendSimMessage("Sim Msg: simconnect is null ...");
                    // Messages will be posted to connectionParameters.Handle as
                    // WM_USER_SIMCONNECT, and the host must route them to HandleSimConnectEvents.
                    simConnect = new SimConnect("RenviVik managed Data Request", connectionParameters.Handle, WM_USER_SIMCONNECT, null, 0);

                    BaseSendSimMessage("Sim Msg: Connection request sent ...");

                    InitDataRequest();
                }
                catch (Exception e)
                {
                    BaseSendSimMessage("Sim Msg: Failed to connect - Please ensure the sim is running:" + e.Message);
                    CloseConnection();
                    DisposeConnection();
                }
                // mConnected is set by the open reply or the first titled general sample, so it
                // reads false if neither has been processed yet.
                BaseSendSimMessage("Sim Connect Post Attempt: Connected = " + mConnected);
            }
            else
            {
                BaseSendSimMessage("NoEventsReceived!");

                ReceiveEvents();
            }
        }

        /// <summary>
        /// Requests aircraft within 50000 meters of the user, and replies arrive at
        /// SimConnectOnRecvSimobjectDataBytype. A failure closes and disposes the connection.
        /// </summary>
        public void GetAircraft()
        {
            if (simConnect != null)
            {
                try
                {
                    simConnect.RequestDataOnSimObjectType(SimEnums.DataRequests.RequestAircraft, SimEnums.Definitions.LocalACStruct, 50000, SIMCONNECT_SIMOBJECT_TYPE.AIRCRAFT);
                }
                catch (Exception e)
                {
                    CheckException(e);
                    CloseConnection();
                    DisposeConnection();
                }
            }
        }

        /// <summary>
        /// Dispatches queued SimConnect messages to the OnRecv handlers on the calling thread. Any
        /// exception ends and disposes the connection.
        /// </summary>
        public void ReceiveEvents()
        {
            if (simConnect == null) return;

            try
            {
                simConnect.ReceiveMessage();
            }
            catch (Exception e)
            {
                BaseSendSimMessage("Sim Error: " + e.Message);
                CloseConnection();
                DisposeConnection();
            }
        }

        /// <summary>
        /// Hook for the host's window procedure. It returns true only for WM_USER_SIMCONNECT, after
        /// pumping messages, and false otherwise so the host handles the message itself.
        /// </summary>
        public bool HandleSimConnectEvents(ref System.Windows.Forms.Message m)
        {
            if (m.Msg != WM_USER_SIMCONNECT) return false;

            ReceiveEvents();

            return true;
        }

        public void SendExternalData(int dir, int speed, int pws)
        {
        }

        /// <summary>
        /// Moves the user aircraft with pitch and bank zeroed, transmits PAUSE_ON, and sets zulu
        /// time with minutes fixed at 0. Passing year 1 leaves the time unchanged. It calls
        /// simConnect without a null check, so it needs a live connection.
        /// </summary>
        public void SetLocation(double latitude, double longitude, double altitude, double heading, double speed,
            int year, int day, int hour)
        {
            SimStructs.LocationStruct definitionStruct = new SimStructs.LocationStruct();
            definitionStruct.Latitude = latitude;
            definitionStruct.Longitude = longitude;
            definitionStruct.Altitude = altitude;
            definitionStruct.Heading = heading;
            definitionStruct.Speed = speed;
            definitionStruct.Pitch = 0.0;
            definitionStruct.Bank = 0.0;
            simConnect.SetDataOnSimObject(SimEnums.Definitions.LocationStruct,
                SimConnect.SIMCONNECT_OBJECT_ID_USER, 0, definitionStruct);

            simConnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, SimEnums.EventID.EventPauseOn, 1,
                SimEnums.GroupID.PauseOnGroup, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

            //SET THE TIME
            int minute = 0;
            if (year != 1)
            {
                simConnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, SimEnums.EventID.EventTimeYearSet, (uint)year,
                    SimEnums.GroupID.SimTimeGroup, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                simConnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, SimEnums.EventID.EventTimeDaySet, (uint)day,
                    SimEnums.GroupID.SimTimeGroup, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                simConnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, SimEnums.EventID.EventTimeHourSet, (uint)hour,
                    SimEnums.GroupID.SimTimeGroup, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);

                simConnect.TransmitClientEvent(SimConnect.SIMCONNECT_OBJECT_ID_USER, SimEnums.EventID.EventTimeMinuteSet, (uint)minute,
                    SimEnums.GroupID.SimTimeGroup, SIMCONNECT_EVENT_FLAG.GROUPID_IS_PRIORITY);
            }
        }

        /// <summary>
        /// Settings from SendMsFsAmbients. While null, neither the air-effects loop nor
        /// ApplyEffects writes anything.
        /// </summary>
        private MsFsAmbients clientAmbients;

        public void SendMsFsAmbients(MsFsAmbients ambients)
        {
            clientAmbients = ambients;
        }

        /// <summary>
        /// Stores the rotation for the next airborne pass of ProcessAirEffectsLoop, which scales,
        /// caps and adds it once. A second call before that pass replaces the first.
        /// </summary>
        public void SendRotation(SimStructs.RotationStruct rotationCommand, bool wakeTurbulence)
        {
            activeRotationStruct = rotationCommand;
        }

        /// <summary>
        /// Forwards the six offsets unchanged and needs a live connection.
        /// </summary>
        public void SendCameraMovement(SimStructs.CameraMoveStruct cameraMove)
        {
            simConnect.CameraSetRelative6DOF(
                cameraMove.DeltaX,
                cameraMove.DeltaY,
                cameraMove.DeltaZ,
                cameraMove.RotationX,
                cameraMove.RotationY,
                cameraMove.RotationZ);
        }

        /// <summary>
        /// Shows the text as blue scrolling text for 60 seconds.
        /// </summary>
        public void SendScrollMessage(string value)
        {
            if (simConnect != null)
                simConnect.Text(SIMCONNECT_TEXT_TYPE.SCROLL_BLUE, 60, SimEnums.EventID.EventText, value);
        }

        /// <summary>
        /// Shows menu text with no timeout. The chosen entry returns as EventMenupress and is
        /// raised as MenuPress.
        /// </summary>
        public void SendTextMenu(string menuText)
        {
            if (simConnect != null)
                simConnect.Text(SIMCONNECT_TEXT_TYPE.MENU, 0, SimEnums.EventID.EventMenupress, menuText);
        }

        /// <summary>
        /// Passes the rate straight to SimConnect and needs a live connection.
        /// </summary>
        public void SetDynamicRate(int dynrate)
        {
            simConnect.WeatherSetDynamicUpdateRate((uint)dynrate);
        }

        public void SetMode(SimEnums.FSMode mode)
        {
            SetMode(mode, string.Empty);
        }

        /// <summary>
        /// Server mode uses port 0 and 60 seconds. themeName matters only for Theme mode, and any
        /// other mode value does nothing.
        /// </summary>
        public void SetMode(SimEnums.FSMode mode, string themeName)
        {
            if (simConnect != null)
            {
                switch (mode)
                {
                    case SimEnums.FSMode.Custom:
                        simConnect.WeatherSetModeCustom();
                        break;

                    case SimEnums.FSMode.Global:
                        simConnect.WeatherSetModeGlobal();
                        break;

                    case SimEnums.FSMode.Server:
                        {
                            simConnect.WeatherSetModeServer( 0, 60);
                        }
                        break;

                    case SimEnums.FSMode.Theme:
                        simConnect.WeatherSetModeTheme(themeName);
                        break;
                }
            }
        }

        /// <summary>
        /// Only releases the connection, so the same instance can connect again through
        /// ConnectToSim.
        /// </summary>
        public void Dispose()
        {
            DisposeConnection();
        }
    }
}
