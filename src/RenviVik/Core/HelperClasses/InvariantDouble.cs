using System.Globalization;

namespace RenviVik.Core.HelperClasses
{
    // parses a double written with the invariant culture, whatever the machine's locale
    internal static class InvariantDouble
    {
        internal static bool TryParse(string text, out double result)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        }
    }
}
