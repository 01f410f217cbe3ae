// STAND-IN for the message classes, enums and structs of Microsoft Flight Simulator's managed SimConnect
// client library (Microsoft.FlightSimulator.SimConnect), which only runs on Windows beside the simulator.
// Only what BelroNor uses is here; the numbers are the stand-in's own.

namespace Microsoft.FlightSimulator.SimConnect
{
    public delegate void RecvOpenEventHandler(SimConnect sender, SIMCONNECT_RECV_OPEN data);

    public delegate void RecvQuitEventHandler(SimConnect sender, SIMCONNECT_RECV data);

    public delegate void RecvExceptionEventHandler(SimConnect sender, SIMCONNECT_RECV_EXCEPTION data);

    public delegate void RecvEventEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT data);

    public delegate void RecvEventFilenameEventHandler(SimConnect sender, SIMCONNECT_RECV_EVENT_FILENAME data);

    public delegate void RecvSimobjectDataEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data);

    public delegate void RecvSimobjectDataBytypeEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE data);

    /// <summary>
    /// Carries none of the header fields dwSize, dwVersion and dwID that the library's
    /// SIMCONNECT_RECV has.
    /// </summary>
    public class SIMCONNECT_RECV
    {
    }

    public class SIMCONNECT_RECV_OPEN : SIMCONNECT_RECV
    {
    }

    public class SIMCONNECT_RECV_EXCEPTION : SIMCONNECT_RECV
    {
        public uint dwException;
    }

    public class SIMCONNECT_RECV_EVENT : SIMCONNECT_RECV
    {
        public uint uEventID;
        public uint dwData;
    }

    public class SIMCONNECT_RECV_EVENT_FILENAME : SIMCONNECT_RECV_EVENT
    {
        public string szFileName;
    }

    /// <summary>
    /// Holds only the request id and data, without the library's object id, definition id and entry
    /// counts.
    /// </summary>
    public class SIMCONNECT_RECV_SIMOBJECT_DATA : SIMCONNECT_RECV
    {
        public uint dwRequestID;

        // one element: the registered struct of the request's data definition
        public object[] dwData;
    }

    public class SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE : SIMCONNECT_RECV_SIMOBJECT_DATA
    {
    }

    public struct SIMCONNECT_DATA_XYZ
    {
        public double x;
        public double y;
        public double z;
    }

    public enum SIMCONNECT_PERIOD
    {
        VISUAL_FRAME,
        SIM_FRAME,
        SECOND
    }

    public enum SIMCONNECT_DATATYPE
    {
        INT32,
        FLOAT32,
        FLOAT64,
        STRING32,
        STRING256,
        XYZ
    }

    public enum SIMCONNECT_DATA_REQUEST_FLAG
    {
        DEFAULT
    }

    public enum SIMCONNECT_DATA_SET_FLAG
    {
        DEFAULT
    }

    public enum SIMCONNECT_SIMOBJECT_TYPE
    {
        AIRCRAFT
    }

    public enum SIMCONNECT_EVENT_FLAG
    {
        GROUPID_IS_PRIORITY
    }

    public enum SIMCONNECT_TEXT_TYPE
    {
        SCROLL_BLUE,
        MENU
    }
}
