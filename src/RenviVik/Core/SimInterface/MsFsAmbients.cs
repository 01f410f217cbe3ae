/*
 * Carries eight fixed wind and wake-turbulence values and converts them to and from one text form.
 * ToString joins six integers and two doubles with "::" in a fixed order, and the string
 * constructor splits on the same delimiter and reads the fields back in that same order. Any field
 * that is added or reordered must change in both places.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using RenviVik.Core.HelperClasses;

namespace RenviVik.Core.SimInterface
{
    internal class MsFsAmbients
    {
        public MsFsAmbients(int windDirection, int windSpeed, int draft, int turbulence, int scaleSetting,
            int rotationalSetting, double wakeTurbulenceStrength, double wakeTurbulenceVortexHeading)
        {
            WindDirection = windDirection;
            WindSpeed = windSpeed;
            Draft = draft;
            Turbulence = turbulence;
            ScaleSetting = scaleSetting;
            RotationalSetting = rotationalSetting;
            WakeTurbulenceStrength = wakeTurbulenceStrength;
            WakeTurbulenceVortexHeading = wakeTurbulenceVortexHeading;
        }

        /// <summary>
        /// Separator used both to write and to split the text form, so the two sides share one
        /// value.
        /// </summary>
        private const string delimeter = "::";

        /// <summary>
        /// Parsing is best-effort. Every value starts at zero, and fields are filled in order until
        /// the first one that fails to parse, after which the rest stay zero. For example,
        /// "90::15::x::1::1::1::1::1" yields WindDirection 90 and WindSpeed 15, with everything
        /// else zero.
        /// </summary>
        public MsFsAmbients(string s)
        {
            WindDirection = 0;
            WindSpeed = 0;
            Draft = 0;
            Turbulence = 0;
            ScaleSetting = 0;
            RotationalSetting = 0;
            WakeTurbulenceStrength = 0.0;
            WakeTurbulenceVortexHeading = 0.0;

            List<string> parsed = new List<string>();
            StringSplitter.SplitTo(s, parsed, delimeter, false);

            // With fewer than eight parts, every value stays zero; any parts beyond the eighth are
            // ignored.
            if (parsed.Count < 8)
                return;

            if (!int.TryParse(parsed[0], out int windDirection))
                return;
            WindDirection = windDirection;

            if (!int.TryParse(parsed[1], out int windSpeed))
                return;
            WindSpeed = windSpeed;

            if (!int.TryParse(parsed[2], out int draft))
                return;
            Draft = draft;

            if (!int.TryParse(parsed[3], out int turbulence))
                return;
            Turbulence = turbulence;

            if (!int.TryParse(parsed[4], out int scaleSetting))
                return;
            ScaleSetting = scaleSetting;

            if (!int.TryParse(parsed[5], out int rotationalSetting))
                return;
            RotationalSetting = rotationalSetting;

            // The last two fields are doubles and go through InvariantDouble, to pair with the
            // invariant-culture formatting in ToString.
            if (!InvariantDouble.TryParse(parsed[6], out double wakeTurbulenceStrength))
                return;
            WakeTurbulenceStrength = wakeTurbulenceStrength;

            if (!InvariantDouble.TryParse(parsed[7], out double wakeTurbulenceVortexHeading))
                return;
            WakeTurbulenceVortexHeading = wakeTurbulenceVortexHeading;
        }

        /// <summary>
        /// Writes the fields in constructor order, for example 270::12::0::3::1::0::0.5::180, so
        /// the string constructor can read them back.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append(WindDirection.ToString());
            strBuilder.Append(delimeter);
            strBuilder.Append(WindSpeed.ToString());
            strBuilder.Append(delimeter);
            strBuilder.Append(Draft.ToString());
            strBuilder.Append(delimeter);
            strBuilder.Append(Turbulence.ToString());
            strBuilder.Append(delimeter);
            strBuilder.Append(ScaleSetting.ToString());
            strBuilder.Append(delimeter);
            strBuilder.Append(RotationalSetting.ToString());
            strBuilder.Append(delimeter);
            strBuilder.Append(WakeTurbulenceStrength.ToString(CultureInfo.InvariantCulture));
            strBuilder.Append(delimeter);
            strBuilder.Append(WakeTurbulenceVortexHeading.ToString(CultureInfo.InvariantCulture));

            return strBuilder.ToString();
        }

        public int WindDirection { get; }
        public int WindSpeed { get; }
        public int Draft { get; }
        public int Turbulence { get; }
        public int ScaleSetting { get; }
        public int RotationalSetting { get; }
        public double WakeTurbulenceStrength { get; }
        public double WakeTurbulenceVortexHeading { get; }
    }
}
