/*
 * Contract for a simulator link: it raises events for connection, running, pause, crash, location,
 * flight-plan, menu and data updates, and takes commands for weather, stations, flights, camera,
 * text and mode. Disposal is available both through IDisposable and through a separate
 * DisposeConnection method.
 */
using System;
using System.Windows.Forms;

namespace RenviVik.Core.SimInterface
{
    internal interface ISimInterface : IDisposable
    {
        event LocationChangedEventHandler LocationChanged;

        event SendCommsDataEventHandler SendCommsData;

        event SendEnvironmentDataEventHandler SendEnvironmentData;

        event SendCloudDataEventHandler SendCloudData;

        event SendGeneralDataEventHandler SendGeneralData;

        event SendGeneralMessageEventHandler SendGeneralMessage;

        event SendLocalACDataEventHandler SendLocalAcData;

        event SimConnectedEventHandler SimConnected;

        event SimCrashedEventHandler SimCrashed;

        event SimIsRunningEventHandler SimIsRunning;

        /// <summary>
        /// Pause state reuses the running-state delegate type, so its handlers also receive a bool.
        /// </summary>
        event SimIsRunningEventHandler SimIsPaused;

        event FlightPlanLoadedEventHandler FlightPlanLoaded;

        event MenuRequestEventHandler MenuRequest;

        event MenuPressEventHandler MenuPress;

        void ClearWeather();

        void FlightLoad(string flightFileName);

        void FlightSave(string flightFileName, string name, string desc);

        void CreateStation(string icaoid, string name, float lat, float lon, float alt);

        void DeleteStation(string icaoid);

        void DisposeConnection();

        void ConnectToSim(ConnectionParameters connectionParameters);

        void GetAircraft();

        void ReceiveEvents();

        /// <summary>
        /// Message is the Windows Forms window-message struct; passing it by ref lets an
        /// implementation change it, such as setting its Result.
        /// </summary>
        bool HandleSimConnectEvents(ref Message m);

        void SendExternalData(int dir, int speed, int pws);

        void SendRotation(SimStructs.RotationStruct rotationCommand, bool wakeTurbulence);

        void SendMsFsAmbients(MsFsAmbients ambients);

        /// <summary>
        /// The date is passed as separate year, day and hour integers rather than as a DateTime.
        /// </summary>
        void SetLocation(double latitude, double longitude, double altitude, double heading, double speed, int year, int day, int hour);

        void SendCameraMovement(SimStructs.CameraMoveStruct cameraMove);

        void SendScrollMessage(string value);

        void SetDynamicRate(int dynrate);

        void SetMode(SimEnums.FSMode mode);

        /// <summary>
        /// This overload additionally takes a theme name.
        /// </summary>
        void SetMode(SimEnums.FSMode mode, string themeName);

        void SendTextMenu(string menuText);
    }
}
