using System.Globalization;

namespace RenviVik.Core.HelperClasses
{
    // parses a float written with the invariant culture, whatever the machine's locale
    internal static class InvariantFloat
    {
        internal static bool TryParse(string text, out float result)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
    }
}
