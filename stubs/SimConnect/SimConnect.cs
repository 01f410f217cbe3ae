// STAND-IN for the SimConnect class of Microsoft Flight Simulator's managed SimConnect client library
// (Microsoft.FlightSimulator.SimConnect). The real library only runs on Windows beside a running simulator,
// so this one plays the simulator in the plainest way that lets BelroNor's code run:
// - the simulator's variables are NAME=value pairs, read at the start from the file named by the
//   environment variable SIMCONNECT_STANDIN_VARS (unset: every variable is zero or empty);
// - a data definition's struct is built field by field, in order, from the variables that
//   AddToDataDefinition named; SetDataOnSimObject writes the fields back into those variables;
// - ReceiveMessage delivers what is queued (the open message, events, exceptions, aircraft), then one
//   OnRecvSimobjectData for each RequestDataOnSimObject request; it posts no window messages;
// - every call but ReceiveMessage and the data definition calls prints one line to standard output,
//   the simulator's side of the conversation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Microsoft.FlightSimulator.SimConnect
{
    public class SimConnect : IDisposable
    {
        public const uint SIMCONNECT_OBJECT_ID_USER = 0;
        public const uint SIMCONNECT_UNUSED = uint.MaxValue;
        public const uint SIMCONNECT_GROUP_PRIORITY_HIGHEST = 1;
        public const uint SIMCONNECT_GROUP_PRIORITY_STANDARD = 1900000000;

        public event RecvOpenEventHandler OnRecvOpen;
        public event RecvQuitEventHandler OnRecvQuit;
        public event RecvExceptionEventHandler OnRecvException;
        public event RecvEventEventHandler OnRecvEvent;
        public event RecvEventFilenameEventHandler OnRecvEventFilename;
        public event RecvSimobjectDataEventHandler OnRecvSimobjectData;
        public event RecvSimobjectDataBytypeEventHandler OnRecvSimobjectDataBytype;

        readonly object locker = new object();
        readonly Dictionary<string, object> variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<uint, List<string>> definitionNames = new Dictionary<uint, List<string>>();
        readonly Dictionary<uint, Type> definitionStructs = new Dictionary<uint, Type>();
        readonly Dictionary<uint, uint> dataRequests = new Dictionary<uint, uint>();
        readonly Dictionary<uint, string> mappedEvents = new Dictionary<uint, string>();
        readonly Dictionary<string, uint> subscribedEvents = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase);
        readonly List<Action> queuedMessages = new List<Action>();

        public SimConnect(string szName, IntPtr hWnd, uint UserEventWin32, WaitHandle hEventHandle, uint ConfigIndex)
        {
            Print("Open", szName, hWnd, UserEventWin32, ConfigIndex);
            string variablesFile = Environment.GetEnvironmentVariable("SIMCONNECT_STANDIN_VARS");
            if (!string.IsNullOrEmpty(variablesFile))
            {
                ReadVariables(variablesFile);
            }
            Queue(() => OnRecvOpen?.Invoke(this, new SIMCONNECT_RECV_OPEN()));
        }

        /// <summary>
        /// Only prints the call; the library's Dispose closes the connection to the simulator.
        /// </summary>
        public void Dispose()
        {
            Print("Dispose");
        }

        public void ReceiveMessage()
        {
            List<Action> messages;
            KeyValuePair<uint, uint>[] requests;
            lock (locker)
            {
                messages = new List<Action>(queuedMessages);
                queuedMessages.Clear();
                requests = dataRequests.ToArray();
            }

            foreach (Action message in messages)
            {
                message();
            }

            foreach (KeyValuePair<uint, uint> request in requests)
            {
                var data = new SIMCONNECT_RECV_SIMOBJECT_DATA { dwRequestID = request.Key, dwData = new[] { BuildStruct(request.Value) } };
                OnRecvSimobjectData?.Invoke(this, data);
            }
        }

        /// <summary>
        /// UnitsName, DatumType, fEpsilon and DatumID are ignored, so a value reaches the struct as
        /// stored, without the unit conversion the library applies.
        /// </summary>
        public void AddToDataDefinition(Enum DefineID, string DatumName, string UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon, uint DatumID)
        {
            lock (locker)
            {
                uint id = Convert.ToUInt32(DefineID);
                if (!definitionNames.ContainsKey(id))
                {
                    definitionNames[id] = new List<string>();
                }
                definitionNames[id].Add(DatumName);
            }
        }

        public void RegisterDataDefineStruct<T>(Enum dwID)
        {
            lock (locker)
            {
                definitionStructs[Convert.ToUInt32(dwID)] = typeof(T);
            }
        }

        /// <summary>
        /// Period, Flags, origin, interval and limit are ignored: every later ReceiveMessage
        /// answers the request once, unlike the library, which sends data at the period asked for
        /// and can limit it.
        /// </summary>
        public void RequestDataOnSimObject(Enum RequestID, Enum DefineID, uint ObjectID, SIMCONNECT_PERIOD Period, SIMCONNECT_DATA_REQUEST_FLAG Flags, uint origin, uint interval, uint limit)
        {
            Print("RequestDataOnSimObject", RequestID, DefineID, ObjectID, Period, interval);
            lock (locker)
            {
                dataRequests[Convert.ToUInt32(RequestID)] = Convert.ToUInt32(DefineID);
            }
        }

        // the user's aircraft is the only one within any radius
        public void RequestDataOnSimObjectType(Enum RequestID, Enum DefineID, uint dwRadiusMeters, SIMCONNECT_SIMOBJECT_TYPE type)
        {
            Print("RequestDataOnSimObjectType", RequestID, DefineID, dwRadiusMeters, type);
            var data = new SIMCONNECT_RECV_SIMOBJECT_DATA_BYTYPE { dwRequestID = Convert.ToUInt32(RequestID), dwData = new[] { BuildStruct(Convert.ToUInt32(DefineID)) } };
            Queue(() => OnRecvSimobjectDataBytype?.Invoke(this, data));
        }

        /// <summary>
        /// ObjectID and Flags are ignored; the fields always go into the one shared set of
        /// variables, whichever object the library would set.
        /// </summary>
        public void SetDataOnSimObject(Enum DefineID, uint ObjectID, SIMCONNECT_DATA_SET_FLAG Flags, object pDataSet)
        {
            var written = new List<object>();
            lock (locker)
            {
                List<string> names = definitionNames[Convert.ToUInt32(DefineID)];
                FieldInfo[] fields = StructFields(pDataSet.GetType());
                for (int i = 0; i < fields.Length && i < names.Count; i++)
                {
                    object value = fields[i].GetValue(pDataSet);
                    variables[names[i]] = value;
                    written.Add(names[i] + "=" + Format(value));
                }
            }
            Print("SetDataOnSimObject", new object[] { DefineID, ObjectID }.Concat(written).ToArray());
        }

        public void MapClientEventToSimEvent(Enum EventID, string EventName)
        {
            Print("MapClientEventToSimEvent", EventID, EventName);
            lock (locker)
            {
                mappedEvents[Convert.ToUInt32(EventID)] = EventName;
            }
        }

        public void SubscribeToSystemEvent(Enum EventID, string SystemEventName)
        {
            Print("SubscribeToSystemEvent", EventID, SystemEventName);
            lock (locker)
            {
                subscribedEvents[SystemEventName] = Convert.ToUInt32(EventID);
            }
        }

        // the event mapped to PAUSE_ON pauses the simulator, which raises its "Paused" system event; an event that
        // was never mapped is refused with the exception UNRECOGNIZED_ID (3)
        public void TransmitClientEvent(uint ObjectID, Enum EventID, uint dwData, Enum GroupID, SIMCONNECT_EVENT_FLAG Flags)
        {
            Print("TransmitClientEvent", ObjectID, EventID, dwData, GroupID, Flags);
            string simEvent;
            lock (locker)
            {
                mappedEvents.TryGetValue(Convert.ToUInt32(EventID), out simEvent);
            }
            // Any mapped event other than PAUSE_ON changes nothing here, where the library passes
            // it on to the simulator.
            if (simEvent == null)
            {
                Queue(() => OnRecvException?.Invoke(this, new SIMCONNECT_RECV_EXCEPTION { dwException = 3 }));
            }
            else if (simEvent == "PAUSE_ON")
            {
                RaiseSystemEvent("Paused", id => OnRecvEvent?.Invoke(this, new SIMCONNECT_RECV_EVENT { uEventID = id, dwData = 1 }));
            }
        }

        /// <summary>
        /// This call and the next four only print; no group, priority or input mapping is kept, so
        /// no key press or input event ever reaches the client, as it can in the library.
        /// </summary>
        public void AddClientEventToNotificationGroup(Enum GroupID, Enum EventID, bool bMaskable)
        {
            Print("AddClientEventToNotificationGroup", GroupID, EventID, bMaskable);
        }

        public void SetNotificationGroupPriority(Enum GroupID, uint uPriority)
        {
            Print("SetNotificationGroupPriority", GroupID, uPriority);
        }

        public void MapInputEventToClientEvent(Enum GroupID, string szInputDefinition, Enum DownEventID, uint DownValue, Enum UpEventID, uint UpValue, bool bMaskable)
        {
            Print("MapInputEventToClientEvent", GroupID, szInputDefinition, DownEventID, DownValue, UpEventID, UpValue, bMaskable);
        }

        public void SetInputGroupState(Enum GroupID, uint dwState)
        {
            Print("SetInputGroupState", GroupID, dwState);
        }

        public void SetInputGroupPriority(Enum GroupID, uint uPriority)
        {
            Print("SetInputGroupPriority", GroupID, uPriority);
        }

        /// <summary>
        /// The item is not added anywhere, and choosing it never raises MenuEventID, as the
        /// library's menu would.
        /// </summary>
        public void MenuAddItem(string szMenuItem, Enum MenuEventID, uint dwData)
        {
            Print("MenuAddItem", szMenuItem, MenuEventID, dwData);
        }

        // a flight file holds the variables, then the flight's title and description, as NAME=value lines
        public void FlightSave(string szFileName, string szTitle, string szDescription, uint Flags)
        {
            Print("FlightSave", szFileName, szTitle, szDescription, Flags);
            var lines = new List<string>();
            lock (locker)
            {
                foreach (KeyValuePair<string, object> variable in variables)
                {
                    lines.Add(variable.Key + "=" + Format(variable.Value));
                }
            }
            lines.Add("FLIGHT TITLE=" + szTitle);
            lines.Add("FLIGHT DESCRIPTION=" + szDescription);
            File.WriteAllLines(szFileName, lines);
        }

        /// <summary>
        /// Only the variables named in the file change, and the others keep their values, where the
        /// library loads a whole flight.
        /// </summary>
        public void FlightLoad(string szFileName)
        {
            Print("FlightLoad", szFileName);
            ReadVariables(szFileName);
            RaiseSystemEvent("FlightLoaded", id => OnRecvEventFilename?.Invoke(this, new SIMCONNECT_RECV_EVENT_FILENAME { uEventID = id, szFileName = szFileName }));
        }

        /// <summary>
        /// This call, Text and the Weather calls only print: camera, on-screen text and weather
        /// stay as they were, unlike in the library.
        /// </summary>
        public void CameraSetRelative6DOF(float fDeltaX, float fDeltaY, float fDeltaZ, float fPitchDeg, float fBankDeg, float fHeadingDeg)
        {
            Print("CameraSetRelative6DOF", fDeltaX, fDeltaY, fDeltaZ, fPitchDeg, fBankDeg, fHeadingDeg);
        }

        public void Text(SIMCONNECT_TEXT_TYPE type, float fTimeSeconds, Enum EventID, object pDataSet)
        {
            Print("Text", type, fTimeSeconds, EventID, pDataSet);
        }

        public void WeatherSetModeCustom()
        {
            Print("WeatherSetModeCustom");
        }

        public void WeatherSetModeGlobal()
        {
            Print("WeatherSetModeGlobal");
        }

        public void WeatherSetModeServer(uint dwPort, uint dwSeconds)
        {
            Print("WeatherSetModeServer", dwPort, dwSeconds);
        }

        public void WeatherSetModeTheme(string szThemeName)
        {
            Print("WeatherSetModeTheme", szThemeName);
        }

        public void WeatherSetDynamicUpdateRate(uint dwRate)
        {
            Print("WeatherSetDynamicUpdateRate", dwRate);
        }

        public void WeatherCreateStation(Enum RequestID, string szICAO, string szName, float lat, float lon, float alt)
        {
            Print("WeatherCreateStation", RequestID, szICAO, szName, lat, lon, alt);
        }

        public void WeatherRemoveStation(Enum RequestID, string szICAO)
        {
            Print("WeatherRemoveStation", RequestID, szICAO);
        }

        void Queue(Action message)
        {
            lock (locker)
            {
                queuedMessages.Add(message);
            }
        }

        // a system event reaches the client only when it subscribed to it, under the client's own id
        void RaiseSystemEvent(string systemEventName, Action<uint> raise)
        {
            uint id;
            bool subscribed;
            lock (locker)
            {
                subscribed = subscribedEvents.TryGetValue(systemEventName, out id);
            }
            if (subscribed)
            {
                Queue(() => raise(id));
            }
        }

        void ReadVariables(string fileName)
        {
            foreach (string line in File.ReadAllLines(fileName))
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    lock (locker)
                    {
                        variables[line.Substring(0, equals)] = line.Substring(equals + 1);
                    }
                }
            }
        }

        object BuildStruct(uint defineId)
        {
            lock (locker)
            {
                Type structType = definitionStructs[defineId];
                List<string> names = definitionNames[defineId];
                object result = Activator.CreateInstance(structType);
                FieldInfo[] fields = StructFields(structType);
                for (int i = 0; i < fields.Length && i < names.Count; i++)
                {
                    object value;
                    if (variables.TryGetValue(names[i], out value))
                    {
                        fields[i].SetValue(result, ConvertTo(value, fields[i].FieldType));
                    }
                    else if (fields[i].FieldType == typeof(string))
                    {
                        fields[i].SetValue(result, string.Empty);
                    }
                }
                return result;
            }
        }

        static FieldInfo[] StructFields(Type structType)
        {
            return structType.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken).ToArray();
        }

        static object ConvertTo(object value, Type type)
        {
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, Convert.ToInt32(value, CultureInfo.InvariantCulture));
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static string Format(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        static void Print(string call, params object[] args)
        {
            Console.WriteLine("SimConnect." + call + "(" + string.Join(", ", args.Select(Format)) + ")");
        }
    }
}
