/*
 * Declares the callback signatures ISimInterface raises for simulator state, flight plan loads,
 * data snapshots, messages and menu activity.
 */
using System.Windows.Forms;

namespace RenviVik.Core.SimInterface
{
    /// <summary>
    /// SimIsRunningEventHandler and SimConnectedEventHandler share one signature but are distinct
    /// types, so a delegate of one type cannot be stored in the other's event without wrapping.
    /// </summary>
    internal delegate void SimIsRunningEventHandler(bool value);

    internal delegate void SimConnectedEventHandler(bool value);

    internal delegate void SimCrashedEventHandler();

    internal delegate void FlightPlanLoadedEventHandler(string fpFileName);

    /// <summary>
    /// Each data handler receives one SimStructs value per raised event.
    /// </summary>
    internal delegate void SendLocalACDataEventHandler(SimStructs.LocalACStruct value);

    internal delegate void SendCloudDataEventHandler(SimStructs.CloudStatusStruct value);

    internal delegate void SendGeneralDataEventHandler(SimStructs.GeneralStruct value);

    internal delegate void SendEnvironmentDataEventHandler(SimStructs.EnvironmentStruct value);

    internal delegate void SendCommsDataEventHandler(SimStructs.CommsStruct value);

    internal delegate void SendInstrumentDataEventHandler(SimStructs.InstrumentsStruct value);

    internal delegate void SendGeneralMessageEventHandler(string value);

    internal delegate void LocationChangedEventHandler();

    internal delegate void MenuRequestEventHandler();

    internal delegate void MenuPressEventHandler(int value);
}
