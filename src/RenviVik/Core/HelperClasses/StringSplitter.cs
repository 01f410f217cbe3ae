using System;
using System.Collections.Generic;

namespace RenviVik.Core.HelperClasses
{
    // splits the pipe requests and the structs' text forms into their parts
    internal static class StringSplitter
    {
        // empty parts are kept, so "SetMode,Theme," gives three parts, the last one empty
        internal static void SplitTo(string text, List<string> parts, string delimiter)
        {
            SplitTo(text, parts, delimiter, false);
        }

        internal static void SplitTo(string text, List<string> parts, string delimiter, bool removeEmptyParts)
        {
            parts.AddRange(text.Split(new[] { delimiter }, removeEmptyParts ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None));
        }
    }
}
