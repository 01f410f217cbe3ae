/*
 * Base for file-selection tests: each subclass answers Evaluate for a path on disk or for a zip
 * entry.
 */
using System.Diagnostics;

namespace Ionic
{
    internal abstract class SelectionCriterion
    {
        internal abstract bool Evaluate(string filename);
        internal abstract bool Evaluate(Ionic.Zip.ZipEntry entry);

        internal virtual bool Verbose
        {
            get;
            set;
        }

        /// <summary>
        /// Calls compile away unless SelectorTrace is defined.
        /// </summary>
        [Conditional("SelectorTrace")]
        protected static void CriterionTrace(string format, params object[] args)
        {
        }
    }
}
