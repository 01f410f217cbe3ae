namespace RenviVik.Core.SimInterface.SimEnums
{
    // the client's ids for the simulator events it maps, subscribes to and transmits
    internal enum EventID
    {
        EventPauseOn,
        EventPaused,
        EventUnpaused,
        EventSim,
        EventSimstart,
        EventSimstop,
        EventCrashreset,
        EventLocationchanged,
        EventFlightloaded,
        EventFlightplanloaded,
        EventFlightplanCleared,
        EventMenurequest,
        EventMenupress,
        EventMenuhotkey,
        EventText,
        EventTimeYearSet,
        EventTimeDaySet,
        EventTimeHourSet,
        EventTimeMinuteSet
    }

    internal enum GroupID
    {
        Group0,
        PauseOnGroup,
        SimTimeGroup
    }

    internal enum InputID
    {
        Input0
    }

    // the id each data request's replies come back under
    internal enum DataRequests
    {
        RequestGeneral,
        RequestInstruments,
        RequestControls,
        RequestEnvironment,
        RequestComms,
        RequestAmbientReadOnly,
        RequestAmbient,
        RequestCloudStatus,
        RequestAircraft,
        RequestPs
    }

    // one data definition for each struct of SimStructs that the simulator fills or is written from
    internal enum Definitions
    {
        GeneralStruct,
        LocationStruct,
        InstrumentsStruct,
        SimpleControls,
        EnvironmentStruct,
        CommsStruct,
        CloudStatusStruct,
        AmbientsStructReadOnly,
        AmbientsStruct,
        LocalACStruct,
        RotationStruct
    }

    // the weather modes; the pipe's SetMode request names them
    internal enum FSMode
    {
        Custom,
        Global,
        Server,
        Theme
    }

    // the simulator's "SURFACE TYPE" numbers start at 0, so Unknown lies outside them
    internal enum SurfaceType
    {
        Unknown = -1
    }
}
