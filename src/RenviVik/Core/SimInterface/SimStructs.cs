/*
 * Defines the fixed-layout structs through which SimConnect variables are read from the simulator,
 * and the text form that most of them can also be carried in. Each struct with an
 * AddToDataDefinition method registers one SimConnect data definition, keyed by a
 * SimEnums.Definitions value, one variable per field in declaration order. It then binds the
 * struct type to that definition, so this setup must run before data for the definition is
 * requested. Structs with a string constructor and a ToString override write their fields as
 * delimiter-joined text in a fixed order and rebuild them from it. Int fields that back SimConnect
 * booleans are exposed through properties that treat any nonzero value as true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using RenviVik.Core.HelperClasses;
using Microsoft.FlightSimulator.SimConnect;
using RenviVik.Core.SimInterface;

#nullable enable

namespace RenviVik.Core.SimInterface
{
    // Fixed-layout marshaled structs
    class SimStructs
    {
        #region Structs

        /// <summary>
        /// Mirrors the definition built in AddToDataDefinition below. Sequential layout with Pack =
        /// 1 places the fields back to back with no padding, so each field's type and position must
        /// match the SIMCONNECT_DATATYPE and order of its AddToDataDefinition call. Otherwise every
        /// later field is read from the wrong offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct GeneralStruct
        {
            /// <summary>
            /// Matches STRING256. ByValTStr with SizeConst 256 reserves a 256-byte inline buffer
            /// under the default ANSI character set, which gives the struct the fixed size the
            /// marshaler copies the received block into.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string title;

            /// <summary>
            /// Received as FLOAT32, so this is a four-byte float. Widening it to double would shift
            /// every field after it.
            /// </summary>
            public float gForce;

            /// <summary>
            /// Canopy opening in percent, delivered as a whole number because the definition
            /// requests INT32.
            /// </summary>
            public int exitPctOpen;

            /// <summary>
            /// Raw INT32 from the battery master switch variable. Read it through Electronics,
            /// which maps any nonzero value to true.
            /// </summary>
            public int _electronics;

            public int _avionics;

            /// <summary>
            /// Count of payload stations, requested as a plain INT32 number.
            /// </summary>
            public int numStations;

            /// <summary>
            /// Double to match the FLOAT64 total weight. With Pack = 1 and a 256-byte title, it
            /// starts at byte 276: 256 for the title, plus 4 for gForce, plus 4 each for the four
            /// ints before it.
            /// </summary>
            public double weight;         // pounds

            /// <summary>
            /// The Zulu day, month, year and time-of-day seconds arrive as four consecutive INT32
            /// values. These four fields must stay together and in the same order as the four Zulu
            /// definition calls.
            /// </summary>
            public int simdatetime_day;

            public int simdatetime_month;

            public int simdatetime_year;

            public int simdatetime_time;   // seconds

            /// <summary>
            /// Inline 32-byte buffer matching STRING32 for the ATC ID. It is the last field, so it
            /// ends the block SimConnect delivers.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string ATCID;

            // Extra methods not necessary for SimConnect
            // https://stackoverflow.com/questions/21191107/avoid-declaring-public-properties-for-properties-of-structures
            public bool Electronics => _electronics != 0;

            public bool Avionics => _avionics != 0;

            /// <summary>
            /// Separator that ToString writes between fields and that the string constructor splits
            /// on. Both sides must use the same value for the text to read back.
            /// </summary>
            const string delimeter = "::";

            /// <summary>
            /// Registers twelve variables under the GeneralStruct definition, one per field in
            /// field order. It then binds the struct type so that received data arrives as a
            /// GeneralStruct.
            /// </summary>
            public static void AddToDataDefinition(Microsoft.FlightSimulator.SimConnect.SimConnect simConnect)
            {
                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.GeneralStruct, "TITLE", null, SIMCONNECT_DATATYPE.STRING256, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Every call here passes the same 0.0f epsilon and SIMCONNECT_UNUSED datum id. The
                // unit string selects the unit SimConnect delivers in, and null is passed only for
                // the string variables.
                simConnect.AddToDataDefinition(SimEnums.Definitions.GeneralStruct, "G FORCE", "GForce", SIMCONNECT_DATATYPE.FLOAT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.GeneralStruct, "CANOPY OPEN", "Percent", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // Booleans are requested as INT32 with unit bool, so the value lands in a
                // four-byte int field. The Electronics and Avionics properties then test that
                // field for nonzero.
                simConnect.AddToDataDefinition(SimEnums.Definitions.GeneralStruct, "ELECTRICAL MASTER BATTERY", "bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.GeneralStruct, "AVIONICS MASTER SWITCH", "bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.GeneralStruct, "PAYLOAD STATION COUNT", "Number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.GeneralStruct, "Total Weight", "pounds", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // The Zulu date and time parts are requested as separate variables, matching the
                // four consecutive int fields.
                simConnect.AddToDataDefinition(SimEnums.Definitions.GeneralStruct, "Zulu Day of Month", "number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.GeneralStruct, "Zulu Month of Year", "number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.GeneralStruct, "Zulu Year", "number", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.GeneralStruct, "Zulu Time", "seconds", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // STRING32 here pairs with SizeConst 32 on ATCID, so the two sizes must change
                // together.
                simConnect.AddToDataDefinition(
                            SimEnums.Definitions.GeneralStruct,
                            "ATC ID",
                            null, // not needed for strings
                            SIMCONNECT_DATATYPE.STRING32,
                            0.0f,
                            SimConnect.SIMCONNECT_UNUSED);

                // IMPORTANT: Register it with the simconnect managed wrapper marshaller
                // If you skip this step, you will only receive a uint in the .dwData field.
                simConnect.RegisterDataDefineStruct<GeneralStruct>(SimEnums.Definitions.GeneralStruct);
            }


            /// <summary>
            /// Constructor from string
            /// </summary>
            /// <param name="s"></param>
            public GeneralStruct(string s)
            {
                // Every field gets a zero or empty default first. Input that is short or malformed
                // therefore yields a struct holding the leading fields that parsed, with defaults
                // after them.
                title = string.Empty;
                gForce = 0;
                exitPctOpen = 0;
                _electronics = 0;
                _avionics = 0;
                numStations = 0;
                weight = 0;
                simdatetime_day = 0;
                simdatetime_month = 0;
                simdatetime_year = 0;
                simdatetime_time = 0;
                ATCID = string.Empty;

                // Splits the input on the delimiter into a fresh list. The expected layout is what
                // ToString writes, for example
                // "Trainer::1.02::0::1::1::2::2300.5::14::6::1::43200::AB12".
                var list = new List<string>();
                StringSplitter.SplitTo(s, list, delimeter);
                // With fewer than twelve pieces, every field keeps its default, title included.
                // Any pieces after the twelfth are ignored.
                if (list.Count < 12) return;
                // The title and ATC ID are taken as raw text, so neither can cause an early
                // return.
                title = list[0];
                // Fields are parsed strictly in order, and the first failure returns at once. If
                // gForce parses but exitPctOpen does not, gForce keeps its value while exitPctOpen
                // and every field after it stay zero or empty. This includes ATCID, even though it
                // needs no parsing.
                if (!InvariantFloat.TryParse(list[1], out gForce)) return;
                if (!int.TryParse(list[2], out exitPctOpen)) return;
                if (!int.TryParse(list[3], out _electronics)) return;
                if (!int.TryParse(list[4], out _avionics)) return;
                if (!int.TryParse(list[5], out numStations)) return;
                if (!InvariantDouble.TryParse(list[6], out weight)) return;
                if (!int.TryParse(list[7], out simdatetime_day)) return;
                if (!int.TryParse(list[8], out simdatetime_month)) return;
                if (!int.TryParse(list[9], out simdatetime_year)) return;
                if (!int.TryParse(list[10], out simdatetime_time)) return;
                ATCID = list[11];
            }


            /// <summary>
            /// Writes the twelve fields in the order the string constructor reads them, joined by
            /// the delimiter with none after the last, so the result feeds back into
            /// GeneralStruct(string).
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                // The title can have commas, so to be safe
                title = title.Replace(",", "-");
                // The comma replacement is assigned back to title, so calling ToString changes
                // this struct's title as well as the output. For example, "Plane, Blue" becomes
                // "Plane- Blue" in both.
                sb.Append(title); sb.Append(delimeter);
                // Floating values use the invariant culture, so the decimal separator is always a
                // period, as the invariant parsers in the constructor read it. Integers use the
                // default ToString.
                sb.Append(gForce.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(exitPctOpen.ToString()); sb.Append(delimeter);
                sb.Append(_electronics.ToString()); sb.Append(delimeter);
                sb.Append(_avionics.ToString()); sb.Append(delimeter);
                sb.Append(numStations.ToString()); sb.Append(delimeter);
                sb.Append(weight.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);     // pounds
                sb.Append(simdatetime_day.ToString()); sb.Append(delimeter);
                sb.Append(simdatetime_month.ToString()); sb.Append(delimeter);
                sb.Append(simdatetime_year.ToString()); sb.Append(delimeter);
                sb.Append(simdatetime_time.ToString()); sb.Append(delimeter);
                // ATCID goes last with no trailing delimiter, so the text splits into exactly
                // twelve pieces.
                sb.Append(ATCID);

                return sb.ToString();
            }
        }


        /// <summary>
        /// Packed mirror of the nine-variable Instruments definition: three floats, one double, one
        /// float, then four ints, in the same order as the AddToDataDefinition calls. This struct
        /// has no text form.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct InstrumentsStruct
        {
            /// <summary>
            /// Ground speed in knots as a four-byte float.
            /// </summary>
            public float groundSpeed;

            public float airspeedTrue;

            public float airspeedIndicated;

            /// <summary>
            /// Eight bytes to match FLOAT64. With Pack = 1 it sits at byte offset 12, directly
            /// after the three floats.
            /// </summary>
            public double indicatedAltitude;

            /// <summary>
            /// Vertical speed in feet per second, as requested in the definition.
            /// </summary>
            public float verticalSpeed;

            /// <summary>
            /// Four raw INT32 flags follow: stall, overspeed, on-ground and parking brake. Each is
            /// exposed through a property below that treats nonzero as true.
            /// </summary>
            public int _stallWarning;

            public int _overspeedWarning;

            public int _simOnGround;

            public int _parkingBrake;
            public bool StallWarning => _stallWarning != 0;

            public bool OverspeedWarning => _overspeedWarning != 0;

            public bool SimOnGround => _simOnGround != 0;

            public bool ParkingBrake => _parkingBrake != 0;

            /// <summary>
            /// Registers the nine instrument variables in field order, then binds InstrumentsStruct
            /// to the definition ID so received data is marshaled into it.
            /// </summary>
            public static void AddToDataDefinition(Microsoft.FlightSimulator.SimConnect.SimConnect simConnect)
            {
                simConnect.AddToDataDefinition(SimEnums.Definitions.InstrumentsStruct, "Ground Velocity", "knots", SIMCONNECT_DATATYPE.FLOAT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.InstrumentsStruct, "AIRSPEED TRUE", "Knots", SIMCONNECT_DATATYPE.FLOAT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.InstrumentsStruct, "AIRSPEED INDICATED", "Knots", SIMCONNECT_DATATYPE.FLOAT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);


                // Do not register as int, as they then get clipped at the 32 bit value
                simConnect.AddToDataDefinition(SimEnums.Definitions.InstrumentsStruct, "INDICATED ALTITUDE", "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // The unit string decides the scaling. Asking for feet per second makes SimConnect
                // deliver that unit, so a climb of 600 feet per minute arrives as 10.
                simConnect.AddToDataDefinition(SimEnums.Definitions.InstrumentsStruct, "VERTICAL SPEED", "feet per second", SIMCONNECT_DATATYPE.FLOAT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.InstrumentsStruct, "STALL WARNING", "bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.InstrumentsStruct, "OVERSPEED WARNING", "bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.InstrumentsStruct, "SIM ON GROUND", "bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.InstrumentsStruct, "BRAKE PARKING INDICATOR", "bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // IMPORTANT: Register it with the simconnect managed wrapper marshaller
                // If you skip this step, you will only receive a uint in the .dwData field.
                simConnect.RegisterDataDefineStruct<InstrumentsStruct>(SimEnums.Definitions.InstrumentsStruct);
            }
        }


        /// <summary>
        /// Packed mirror of the twenty-three-variable Environment definition. It is also the
        /// longest text record here, and its string constructor needs at least twenty-three pieces
        /// in ToString order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct EnvironmentStruct
        {
            /// <summary>
            /// Four leading doubles: position in degrees, then altitude and height above ground in
            /// feet.
            /// </summary>
            public double latitude;

            public double longitude;

            public double altitude;

            public double altitudeAboveGround;

            /// <summary>
            /// Magnetic heading, pitch and bank as four-byte floats in degrees. The true heading is
            /// held separately, further down, as a double.
            /// </summary>
            public float heading;

            public float pitch;

            public float bank;

            /// <summary>
            /// Wind speed in knots, followed by wind direction in degrees.
            /// </summary>
            public float windSpeed;

            public float windDirection;

            // mag variation
            public float magVar;

            /// <summary>
            /// TIME OF DAY is requested as an Enum into a plain int and kept as the raw value.
            /// </summary>
            public int timeOfDay;

            // in meters
            public int groundaltitude;

            /// <summary>
            /// A double, unlike the float heading above, because it is requested as FLOAT64.
            /// </summary>
            public double trueheading;

            public double totalWeight;

            // Only used for Unicom ATIS with AI aircraft.
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string atcID;

            /// <summary>
            /// atcModel shares the 32-byte inline layout of atcID, and both must stay sized to
            /// STRING32.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string atcModel;

            public int _simOnGround;

            public float groundVelocity;

            /// <summary>
            /// An enum field filled by an INT32 request, so the enum's underlying type must be four
            /// bytes for the offsets after it to line up. In the text form it is written by name
            /// and parsed back with Enum.TryParse.
            /// </summary>
            public SimEnums.SurfaceType surfaceType;

            public int _slewActive;

            /// <summary>
            /// The engine type is kept as the raw enum integer, and engineNumber holds the value of
            /// NUMBER OF ENGINES.
            /// </summary>
            public int engineType;

            public int engineNumber;
            // End of Unicom AI ATIS details

            public int simulationRate;
            public bool SimOnGround => _simOnGround != 0;

            public bool SlewActive => _slewActive != 0;

            const string delimeter = "::";

            /// <summary>
            /// Run when the file is opened to setup what data is received
            /// </summary>
            /// <param name="simConnect"></param>
            public static void AddToDataDefinition(Microsoft.FlightSimulator.SimConnect.SimConnect simConnect)
            {
                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "PLANE LATITUDE",
                    "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "PLANE LONGITUDE",
                    "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "PLANE ALTITUDE",
                    "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "PLANE ALT ABOVE GROUND",
                    "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "PLANE HEADING DEGREES MAGNETIC",
                    "degrees", SIMCONNECT_DATATYPE.FLOAT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "PLANE PITCH DEGREES",
                    "degrees", SIMCONNECT_DATATYPE.FLOAT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "PLANE BANK DEGREES",
                    "degrees", SIMCONNECT_DATATYPE.FLOAT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                   "AMBIENT WIND VELOCITY",
                   "Knots", SIMCONNECT_DATATYPE.FLOAT32, 0.0f,
                   SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "AMBIENT WIND DIRECTION",
                    "Degrees", SIMCONNECT_DATATYPE.FLOAT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                "MAGVAR",
                "Degrees", SIMCONNECT_DATATYPE.FLOAT32, 0.0f,
                SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "TIME OF DAY",
                    "Enum", SIMCONNECT_DATATYPE.INT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                "GROUND ALTITUDE",
                "meters", SIMCONNECT_DATATYPE.INT32, 0.0f,
                SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "Plane Heading Degrees True",
                    "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                "Total Weight",
                "pounds", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                SimConnect.SIMCONNECT_UNUSED);

                // ATC ID and ATC MODEL are the fifteenth and sixteenth entries, matching atcID and
                // atcModel, each passing a null unit as string variables do.
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "ATC ID",
                    null, // not needed for strings
                    SIMCONNECT_DATATYPE.STRING32,
                    0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "ATC MODEL",
                    null, // not needed for strings
                    SIMCONNECT_DATATYPE.STRING32,
                    0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "SIM ON GROUND",
                    "bool", SIMCONNECT_DATATYPE.INT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "Ground Velocity",
                    "knots", SIMCONNECT_DATATYPE.FLOAT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // SURFACE TYPE is requested as INT32 and lands directly in the
                // SimEnums.SurfaceType field.
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "SURFACE TYPE",
                    "enum", SIMCONNECT_DATATYPE.INT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "IS SLEW ACTIVE",
                    "bool", SIMCONNECT_DATATYPE.INT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "ENGINE TYPE",
                    "enum", SIMCONNECT_DATATYPE.INT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "NUMBER OF ENGINES",
                    "Number", SIMCONNECT_DATATYPE.INT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // SIMULATION RATE is the last entry, matching simulationRate as the last field. A
                // new variable has to be added both here and as a field at the same position.
                simConnect.AddToDataDefinition(SimEnums.Definitions.EnvironmentStruct,
                    "SIMULATION RATE",
                    "Number", SIMCONNECT_DATATYPE.INT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // IMPORTANT: Register it with the simconnect managed wrapper marshaller
                // If you skip this step, you will only receive a uint in the .dwData field.
                simConnect.RegisterDataDefineStruct<EnvironmentStruct>(SimEnums.Definitions.EnvironmentStruct);
            }
            /// <summary>
            /// Rebuilds an EnvironmentStruct from its ToString text. Every field is set first, with
            /// surfaceType at SimEnums.SurfaceType.Unknown and the rest at zero or empty, so
            /// rejected input yields that state.
            /// </summary>
            public EnvironmentStruct(string s)
            {
                latitude = 0;
                longitude = 0;
                altitude = 0;
                altitudeAboveGround = 0;
                heading = 0;
                pitch = 0;
                bank = 0;
                windSpeed = 0;
                windDirection = 0;
                magVar = 0;
                timeOfDay = 0;
                groundaltitude = 0;
                trueheading = 0;
                totalWeight = 0;
                atcID = string.Empty;
                atcModel = string.Empty;
                _simOnGround = 0;
                groundVelocity = 0;
                surfaceType = SimEnums.SurfaceType.Unknown;
                _slewActive = 0;
                engineType = 0;
                engineNumber = 0;
                simulationRate = 0;

                var list = new List<string>();
                StringSplitter.SplitTo(s, list, delimeter);

                // Strings with fewer fields (older versions) are rejected
                if (list.Count < 23) return;
                // Parsing runs in ToString order and returns at the first failure. For example, a
                // bad piece at index 4 (heading) leaves pitch through simulationRate at their
                // defaults, while the four doubles before it keep their parsed values.
                if (!InvariantDouble.TryParse(list[0], out latitude)) return;
                if (!InvariantDouble.TryParse(list[1], out longitude)) return;
                if (!InvariantDouble.TryParse(list[2], out altitude)) return;
                if (!InvariantDouble.TryParse(list[3], out altitudeAboveGround)) return;
                if (!InvariantFloat.TryParse(list[4], out heading)) return;
                if (!InvariantFloat.TryParse(list[5], out pitch)) return;
                if (!InvariantFloat.TryParse(list[6], out bank)) return;
                if (!InvariantFloat.TryParse(list[7], out windSpeed)) return;
                if (!InvariantFloat.TryParse(list[8], out windDirection)) return;
                if (!InvariantFloat.TryParse(list[9], out magVar)) return;

                // Time of day and ground altitude are whole numbers in the text, since ToString
                // writes them from int fields.
                if (!int.TryParse(list[10], out timeOfDay)) return;
                if (!int.TryParse(list[11], out groundaltitude)) return;
                if (!InvariantDouble.TryParse(list[12], out trueheading)) return;
                if (!InvariantDouble.TryParse(list[13], out totalWeight)) return;
                // atcID and atcModel are copied as text and never stop the parse.
                atcID = list[14];
                atcModel = list[15];
                if (!int.TryParse(list[16], out _simOnGround)) return;
                if (!InvariantFloat.TryParse(list[17], out groundVelocity)) return;
                // Enum.TryParse accepts the name that ToString writes, and also a numeric string.
                // On failure it sets surfaceType to default(SimEnums.SurfaceType) before the
                // return.
                if (!Enum.TryParse(list[18], out surfaceType)) return;
                if (!int.TryParse(list[19], out _slewActive)) return;
                if (!int.TryParse(list[20], out engineType)) return;
                if (!int.TryParse(list[21], out engineNumber)) return;
                // The result of the last parse is not checked because no field follows. If it
                // fails, int.TryParse leaves simulationRate at 0.
                int.TryParse(list[22], out simulationRate);
            }
            /// <summary>
            /// Writes all twenty-three fields in constructor order. Floats and doubles use the
            /// invariant culture, and surfaceType is written by enum name.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();


                sb.Append(latitude.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(longitude.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(altitude.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(altitudeAboveGround.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(heading.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(pitch.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(bank.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(windSpeed.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(windDirection.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(magVar.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);

                sb.Append(timeOfDay.ToString()); sb.Append(delimeter);
                sb.Append(groundaltitude.ToString()); sb.Append(delimeter);
                sb.Append(trueheading.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(totalWeight.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                // The ATC strings are written unchanged. Unlike GeneralStruct.ToString, no
                // characters are replaced.
                sb.Append(atcID); sb.Append(delimeter);
                sb.Append(atcModel); sb.Append(delimeter);
                sb.Append(_simOnGround.ToString()); sb.Append(delimeter);
                sb.Append(groundVelocity.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(surfaceType.ToString()); sb.Append(delimeter);
                sb.Append(_slewActive.ToString()); sb.Append(delimeter);
                sb.Append(engineType.ToString()); sb.Append(delimeter);
                sb.Append(engineNumber.ToString()); sb.Append(delimeter);
                sb.Append(simulationRate.ToString());

                return sb.ToString();
            }
        }


        /// <summary>
        /// Packed mirror of the Comms definition: two doubles then five ints, 36 bytes in all with
        /// Pack = 1.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct CommsStruct
        {
            /// <summary>
            /// COM1 and COM2 active frequencies, requested with the frequency bcd16 unit into
            /// FLOAT64 doubles and stored as delivered.
            /// </summary>
            public double com1frequency;

            public double com2frequency;

            /// <summary>
            /// Raw flags for receive-all and the two transmit selections, read through the bool
            /// properties below.
            /// </summary>
            public int _comreceiveall;

            public int _com1transmit;

            public int _com2transmit;

            /// <summary>
            /// Radio status values, requested with unit enum and kept as raw ints.
            /// </summary>
            public int com1status;

            public int com2status;

            // Extra methods not necessary for SimConnect
            // https://stackoverflow.com/questions/21191107/avoid-declaring-public-properties-for-properties-of-structures
            public bool ComreceiveAll => _comreceiveall != 0;

            public bool Com1Transmit => _com1transmit != 0;

            public bool Com2Transmit => _com2transmit != 0;

            const string delimeter = "::";

            /// <summary>
            /// Registers seven variables in field order and binds CommsStruct to the definition.
            /// </summary>
            public static void AddToDataDefinition(Microsoft.FlightSimulator.SimConnect.SimConnect simConnect)
            {
                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.CommsStruct, "Com1 Active Frequency", "frequency bcd16", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.CommsStruct, "Com2 Active Frequency", "frequency bcd16", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.CommsStruct, "Com Receive All", "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.CommsStruct, "Com1 Transmit", "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.CommsStruct, "Com2 Transmit", "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.CommsStruct, "Com1 Status", "enum", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.CommsStruct, "Com2 Status", "enum", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);


                // IMPORTANT: Register it with the simconnect managed wrapper marshaller
                // If you skip this step, you will only receive a uint in the .dwData field.
                simConnect.RegisterDataDefineStruct<CommsStruct>(SimEnums.Definitions.CommsStruct);
            }

            /// <summary>
            /// Parses the seven pieces that ToString writes. Fewer than seven leaves every field at
            /// zero, and otherwise parsing stops at the first bad piece with later fields left at
            /// zero.
            /// </summary>
            public CommsStruct(string s)
            {
                com1frequency = 0;
                com2frequency = 0;
                _comreceiveall = 0;
                _com1transmit = 0;
                _com2transmit = 0;
                com1status = 0;
                com2status = 0;

                var list = new List<string>();
                StringSplitter.SplitTo(s, list, delimeter);
                if (list.Count < 7) return;
                if (!InvariantDouble.TryParse(list[0], out com1frequency)) return;
                if (!InvariantDouble.TryParse(list[1], out com2frequency)) return;
                if (!int.TryParse(list[2], out _comreceiveall)) return;
                if (!int.TryParse(list[3], out _com1transmit)) return;
                if (!int.TryParse(list[4], out _com2transmit)) return;
                if (!int.TryParse(list[5], out com1status)) return;
                // The result of the last parse is not checked because no field follows.
                int.TryParse(list[6], out com2status);

            }

            /// <summary>
            /// Writes seven pieces, with the frequencies in invariant formatting, so the output
            /// reads back through CommsStruct(string).
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();

                sb.Append(com1frequency.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(com2frequency.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(_comreceiveall.ToString()); sb.Append(delimeter);
                sb.Append(_com1transmit.ToString()); sb.Append(delimeter);
                sb.Append(_com2transmit.ToString()); sb.Append(delimeter);
                sb.Append(com1status.ToString()); sb.Append(delimeter);
                sb.Append(com2status.ToString());

                return sb.ToString();
            }
        }



        /// <summary>
        /// Packed mirror of the thirteen-variable LocalAC definition, with a matching text form.
        /// Here groundaltitude is a double in meters, while EnvironmentStruct stores it as an int.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct LocalACStruct
        {
            public double latitude;

            public double longitude;

            public double trueheading;

            public double groundaltitude;

            /// <summary>
            /// Plane altitude is in feet while the ground altitude before it is in meters, so the
            /// two are in different units.
            /// </summary>
            public double altitude;

            /// <summary>
            /// A single int between doubles. Pack = 1 inserts no padding, so weight starts right
            /// after these four bytes.
            /// </summary>
            public int _simonground;

            public double weight;

            /// <summary>
            /// Wing span in feet, requested as FLOAT64.
            /// </summary>
            public double wingSpan;

            // Only used for Unicom ATIS with AI aircraft.
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string atcId;

            /// <summary>
            /// atcId, atcType and atcModel are three consecutive 32-byte inline strings matching
            /// three STRING32 entries in the same order.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string atcType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string atcModel;

            /// <summary>
            /// Ground speed in knots as a float, filled by the FLOAT32 GROUND VELOCITY request.
            /// </summary>
            public float groundSpeed;

            public int engineType;
            // end Unicom

            public bool SimOnGround => _simonground != 0;

            const string delimeter = "::";

            /// <summary>
            /// Run when the file is opened to setup what data is received
            /// </summary>
            /// <param name="simConnect"></param>
            public static void AddToDataDefinition(Microsoft.FlightSimulator.SimConnect.SimConnect simConnect)
            {
                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "Plane Latitude",
                    "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);
                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "Plane Longitude",
                    "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);
                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "Plane Heading Degrees True",
                    "degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);
                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "Ground Altitude",
                    "meters", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);
                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "Plane Altitude",
                    "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);
                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "Sim on Ground",
                    "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "Total Weight",
                    "pounds", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // Define data structure
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "Wing Span",
                    "feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "ATC ID",
                    null, // not needed for strings
                    SIMCONNECT_DATATYPE.STRING32,
                    0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "ATC TYPE",
                    null, // not needed for strings
                    SIMCONNECT_DATATYPE.STRING32,
                    0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "ATC MODEL",
                    null, // not needed for strings
                    SIMCONNECT_DATATYPE.STRING32,
                    0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "GROUND VELOCITY",
                    "Knots", SIMCONNECT_DATATYPE.FLOAT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                simConnect.AddToDataDefinition(SimEnums.Definitions.LocalACStruct,
                    "ENGINE TYPE",
                    "enum", SIMCONNECT_DATATYPE.INT32, 0.0f,
                    SimConnect.SIMCONNECT_UNUSED);

                // IMPORTANT: Register it with the simconnect managed wrapper marshaller
                // If you skip this step, you will only receive a uint in the .dwData field.
                simConnect.RegisterDataDefineStruct<LocalACStruct>(SimEnums.Definitions.LocalACStruct);
            }
            /// <summary>
            /// Needs at least thirteen pieces. The three ATC strings at indexes 8 to 10 are copied
            /// without parsing, and the other fields stop at the first failure.
            /// </summary>
            public LocalACStruct(string s)
            {
                latitude = 0;
                longitude = 0;
                trueheading = 0;
                groundaltitude = 0;
                altitude = 0;
                _simonground = 0;
                weight = 0;
                wingSpan = 0;
                atcId = string.Empty;
                atcType = string.Empty;
                atcModel = string.Empty;
                groundSpeed = 0;
                engineType = 0;

                var list = new List<string>();
                StringSplitter.SplitTo(s, list, delimeter);
                if (list.Count < 13) return;
                if (!InvariantDouble.TryParse(list[0], out latitude)) return;
                if (!InvariantDouble.TryParse(list[1], out longitude)) return;
                if (!InvariantDouble.TryParse(list[2], out trueheading)) return;
                if (!InvariantDouble.TryParse(list[3], out groundaltitude)) return;
                if (!InvariantDouble.TryParse(list[4], out altitude)) return;
                if (!int.TryParse(list[5], out _simonground)) return;
                if (!InvariantDouble.TryParse(list[6], out weight)) return;
                if (!InvariantDouble.TryParse(list[7], out wingSpan)) return;
                atcId = list[8];
                atcType = list[9];
                atcModel = list[10];
                if (!InvariantFloat.TryParse(list[11], out groundSpeed)) return;
                int.TryParse(list[12], out engineType);
            }
            /// <summary>
            /// Writes thirteen pieces in constructor order, with the ATC strings unchanged.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();


                sb.Append(latitude.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(longitude.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(trueheading.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(groundaltitude.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(altitude.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(_simonground.ToString()); sb.Append(delimeter);
                sb.Append(weight.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(wingSpan.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(atcId); sb.Append(delimeter);
                sb.Append(atcType); sb.Append(delimeter);
                sb.Append(atcModel); sb.Append(delimeter);
                sb.Append(groundSpeed.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(engineType.ToString());

                return sb.ToString();
            }
        }


        /// <summary>
        /// Seven doubles, all requested as FLOAT64, so the packed layout is 56 bytes. No text form
        /// is defined.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct LocationStruct
        {
            public double Latitude;

            public double Longitude;

            public double Altitude;

            /// <summary>
            /// Heading here is the magnetic heading, while LocalACStruct holds the true heading.
            /// </summary>
            public double Heading;

            /// <summary>
            /// The velocity component along body Z, in knots. This is a different variable from the
            /// ground velocity used by other structs.
            /// </summary>
            public double Speed;

            public double Pitch;

            public double Bank;
            /// <summary>
            /// Registers the seven variables, all FLOAT64, in field order, then binds
            /// LocationStruct.
            /// </summary>
            public static void AddToDataDefinition(Microsoft.FlightSimulator.SimConnect.SimConnect simConnect)
            {
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocationStruct, "PLANE LATITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocationStruct, "PLANE LONGITUDE", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocationStruct, "PLANE ALTITUDE", "Feet", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocationStruct, "PLANE HEADING DEGREES MAGNETIC", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocationStruct, "VELOCITY BODY Z", "Knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocationStruct, "PLANE PITCH DEGREES", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.LocationStruct, "PLANE BANK DEGREES", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // IMPORTANT: Register it with the simconnect managed wrapper marshaller
                // If you skip this step, you will only receive a uint in the .dwData field.
                simConnect.RegisterDataDefineStruct<LocationStruct>(SimEnums.Definitions.LocationStruct);
            }
        }



        /// <summary>
        /// Six floats carried only through the text form. This struct has no AddToDataDefinition,
        /// so nothing here registers it with SimConnect.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct CameraMoveStruct
        {
            public float DeltaX;
            public float DeltaY;
            public float DeltaZ;
            public float RotationX;
            public float RotationY;
            public float RotationZ;

            const string delimeter = "::";

            /// <summary>
            /// Needs six pieces, and parsing stops at the first failure, with the last parse's
            /// result not checked. For "0.5::0::-1::0::90::0", DeltaX is 0.5, DeltaZ is -1 and
            /// RotationY is 90.
            /// </summary>
            public CameraMoveStruct(string s)
            {
                DeltaX = 0;
                DeltaY = 0;
                DeltaZ = 0;
                RotationX = 0;
                RotationY = 0;
                RotationZ = 0;

                var list = new List<string>();
                StringSplitter.SplitTo(s, list, delimeter);
                if (list.Count < 6) return;
                if (!InvariantFloat.TryParse(list[0], out DeltaX)) return;
                if (!InvariantFloat.TryParse(list[1], out DeltaY)) return;
                if (!InvariantFloat.TryParse(list[2], out DeltaZ)) return;
                if (!InvariantFloat.TryParse(list[3], out RotationX)) return;
                if (!InvariantFloat.TryParse(list[4], out RotationY)) return;
                InvariantFloat.TryParse(list[5], out RotationZ);
            }

            /// <summary>
            /// Writes the six floats with invariant formatting in constructor order.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.Append(DeltaX.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(DeltaY.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(DeltaZ.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(RotationX.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(RotationY.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(RotationZ.ToString(CultureInfo.InvariantCulture));
                return sb.ToString();
            }
        }



        /// <summary>
        /// Holds one INT32 flag from AMBIENT IN CLOUD, exposed through InCloud.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct CloudStatusStruct
        {
            public int inCloud;

            public bool InCloud => inCloud != 0;

            const string delimeter = "::";

            // IsInCloud
            public static void AddToDataDefinition(Microsoft.FlightSimulator.SimConnect.SimConnect simConnect)
            {
                simConnect.AddToDataDefinition(SimEnums.Definitions.CloudStatusStruct, "AMBIENT IN CLOUD", "bool", SIMCONNECT_DATATYPE.INT32, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                // IMPORTANT: Register it with the simconnect managed wrapper marshaller
                // If you skip this step, you will only receive a uint in the .dwData field.
                simConnect.RegisterDataDefineStruct<CloudStatusStruct>(SimEnums.Definitions.CloudStatusStruct);
            }
            /// <summary>
            /// Unlike the other string constructors, this one requires exactly one piece. Any input
            /// that splits into more or fewer pieces leaves inCloud at zero.
            /// </summary>
            public CloudStatusStruct(string s)
            {
                inCloud = 0;
                var list = new List<string>();
                StringSplitter.SplitTo(s, list, delimeter);
                if (list.Count != 1) return;
                int.TryParse(list[0], out inCloud);
            }
            /// <summary>
            /// With only one field, no delimiter is written and the output is just the integer.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();
                sb.Append(inCloud.ToString());
                return sb.ToString();
            }
        }


        /// <summary>
        /// Three doubles for body rotation velocity, plus an int duration with no definition entry
        /// of its own.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct RotationStruct
        {
            public double RotationX;
            public double RotationY;

            public double RotationZ;

            // Number of milliseconds rotate
            public int duration;

            const string delimeter = "::";

            /// <summary>
            /// Registers only the three rotation velocities, in X, Y, Z order with unit feet per
            /// second, then binds RotationStruct. duration is not part of the definition.
            /// </summary>
            public static void AddToDataDefinition(Microsoft.FlightSimulator.SimConnect.SimConnect simConnect)
            {
                simConnect.AddToDataDefinition(SimEnums.Definitions.RotationStruct, "Rotation Velocity Body X", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.RotationStruct, "Rotation Velocity Body Y", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.RotationStruct, "Rotation Velocity Body Z", "feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // IMPORTANT: Register it with the simconnect managed wrapper marshaller
                // If you skip this step, you will only receive a uint in the .dwData field.
                simConnect.RegisterDataDefineStruct<RotationStruct>(SimEnums.Definitions.RotationStruct);
            }
            /// <summary>
            /// Needs four pieces: three doubles, then the duration in milliseconds as an int. For
            /// example, "0::0.2::0::500" gives RotationY 0.2 and duration 500.
            /// </summary>
            public RotationStruct(string s)
            {
                RotationX = 0;
                RotationY = 0;
                RotationZ = 0;
                duration = 0;
                var list = new List<string>();
                StringSplitter.SplitTo(s, list, delimeter);
                if (list.Count < 4) return;
                if (!InvariantDouble.TryParse(list[0], out RotationX)) return;
                if (!InvariantDouble.TryParse(list[1], out RotationY)) return;
                if (!InvariantDouble.TryParse(list[2], out RotationZ)) return;
                int.TryParse(list[3], out duration);
            }
            /// <summary>
            /// Writes four pieces in constructor order, with duration last as an integer.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();

                sb.Append(RotationX.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(RotationY.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(RotationZ.ToString(CultureInfo.InvariantCulture)); sb.Append(delimeter);
                sb.Append(duration.ToString());

                return sb.ToString();
            }
        }

        /// <summary>
        /// Four doubles for aileron, rudder and elevator deflection in radians. This struct has no
        /// text form.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct SimpleControls
        {
            public double aileronRightDeflection;
            public double aileronLeftDeflection;
            public double rudderDeflection;
            public double elevatorDeflection;

            /// <summary>
            /// The right aileron is requested before the left, matching aileronRightDeflection as
            /// the first field.
            /// </summary>
            public static void AddToDataDefinition(Microsoft.FlightSimulator.SimConnect.SimConnect simConnect)
            {
                // Read-only endpoints
                // https://devsupport.flightsimulator.com/t/inner-aileron-natural-controls/6124/5
                simConnect.AddToDataDefinition(SimEnums.Definitions.SimpleControls, "AILERON RIGHT DEFLECTION", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.SimpleControls, "AILERON LEFT DEFLECTION", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.SimpleControls, "RUDDER DEFLECTION", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.SimpleControls, "ELEVATOR DEFLECTION", "Radians", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // IMPORTANT: Register it with the simconnect managed wrapper marshaller
                // If you skip this step, you will only receive a uint in the .dwData field.
                simConnect.RegisterDataDefineStruct<SimpleControls>(SimEnums.Definitions.SimpleControls);
            }
        }


        /// <summary>
        /// Six doubles then a SIMCONNECT_DATA_XYZ, which holds three doubles, so the packed block
        /// is nine doubles or 72 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct AmbientsStructReadOnly
        {
            // World-relative AMBIENT_WIND_x, in meters per second.
            // https://devsupport.flightsimulator.com/t/ambient-wind-and-wind-direction-of-airplane-facing/7036/4 

            public double AmbientWindX;
            public double AmbientWindY;
            public double AmbientWindZ;
            /// <summary>
            /// Relative wind is in feet per second, while the ambient wind above is in meters per
            /// second, so the two triples use different units.
            /// </summary>
            public double RelativeWindX;
            public double RelativeWindY;
            public double RelativeWindZ;
            /// <summary>
            /// Filled by the XYZ datatype request for STRUCT BODY VELOCITY, which delivers all
            /// three components into this one field.
            /// </summary>
            public SIMCONNECT_DATA_XYZ StructVelocityBody;

            /// <summary>
            /// Registers seven entries, the last as SIMCONNECT_DATATYPE.XYZ, then binds the struct.
            /// </summary>
            public static void AddToDataDefinition(Microsoft.FlightSimulator.SimConnect.SimConnect simConnect)
            {
                // Read-only endpoints
                // https://devsupport.flightsimulator.com/t/variable-ambient-wind-x-and-variable-ambient-wind-y/6816/11
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStructReadOnly, "AMBIENT WIND X", "Meters per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStructReadOnly, "AMBIENT WIND Y", "Meters per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStructReadOnly, "AMBIENT WIND Z", "Meters per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // https://devsupport.flightsimulator.com/t/variable-ambient-wind-x-and-variable-ambient-wind-y/6816/4
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStructReadOnly, "RELATIVE WIND VELOCITY BODY X", "Feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStructReadOnly, "RELATIVE WIND VELOCITY BODY Y", "Feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStructReadOnly, "RELATIVE WIND VELOCITY BODY Z", "Feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // https://devsupport.flightsimulator.com/t/variable-ambient-wind-x-and-variable-ambient-wind-y/6816/11
                // https://devsupport.flightsimulator.com/t/ambient-velocity/7198/5
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStructReadOnly, "STRUCT BODY VELOCITY", "Feet per second", SIMCONNECT_DATATYPE.XYZ, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                
                // IMPORTANT: Register it with the simconnect managed wrapper marshaller
                // If you skip this step, you will only receive a uint in the .dwData field.
                simConnect.RegisterDataDefineStruct<AmbientsStructReadOnly>(SimEnums.Definitions.AmbientsStructReadOnly);
            }
        }

        /// <summary>
        /// Body velocities in feet per second followed by rotation accelerations in radians per
        /// second squared, six doubles in all. This struct has no text form.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct AmbientsStruct
        {
            // Velocities in aircraft frame-of-reference, in feet per second.
            // https://devsupport.flightsimulator.com/t/ambient-velocity/7198/5

            public double VelocityBodyX;
            public double VelocityBodyY;
            public double VelocityBodyZ;

            /// <summary>
            /// The rotation accelerations follow the three velocities, in the same X, Y, Z order as
            /// their definition calls.
            /// </summary>
            public double RotationAccelerationBodyX;
            public double RotationAccelerationBodyY;
            public double RotationAccelerationBodyZ;

            const string delimeter = "::";

            /// <summary>
            /// Registers the six variables in field order, velocities first, then binds
            /// AmbientsStruct.
            /// </summary>
            public static void AddToDataDefinition(Microsoft.FlightSimulator.SimConnect.SimConnect simConnect)
            {
                // https://devsupport.flightsimulator.com/t/ambient-velocity/7198/10
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStruct, "VELOCITY BODY X", "Feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStruct, "VELOCITY BODY Y", "Feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStruct, "VELOCITY BODY Z", "Feet per second", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                //https://devsupport.flightsimulator.com/t/acceleration-and-torque/4368
                // rotation acceleration body X/Y/Z
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStruct, "ROTATION ACCELERATION BODY X", "Radians per second squared", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStruct, "ROTATION ACCELERATION BODY Y", "Radians per second squared", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);
                simConnect.AddToDataDefinition(SimEnums.Definitions.AmbientsStruct, "ROTATION ACCELERATION BODY Z", "Radians per second squared", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, SimConnect.SIMCONNECT_UNUSED);

                // IMPORTANT: Register it with the simconnect managed wrapper marshaller
                // If you skip this step, you will only receive a uint in the .dwData field.
                simConnect.RegisterDataDefineStruct<AmbientsStruct>(SimEnums.Definitions.AmbientsStruct);
            }
        }

        #endregion
    }
}
