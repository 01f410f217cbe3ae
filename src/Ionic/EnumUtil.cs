using System;
using System.ComponentModel;

namespace Ionic
{
    internal static class EnumUtil
    {
        // the text of the member's Description attribute, or the member's name where it has none
        internal static string GetDescription(Enum value)
        {
            var attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
    }
}
