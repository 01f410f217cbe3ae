/*
 * Section-and-key settings store that is read through indexers or Get methods and written through
 * Write overloads. Reads come in string, int, double and bool forms, with or without a fallback
 * value.
 */
namespace RenviVik.Core.HelperClasses
{
    interface IPersistenceService
    {
        /// <summary>
        /// Only this two-key indexer has a setter; the indexers that take a default value are
        /// read-only.
        /// </summary>
        string this[string section, string key] { get; set; }
        string this[string section, string key, string defaultValue] { get; }
        int this[string section, string key, int defaultValue] { get; }
        double this[string section, string key, double defaultValue] { get; }
        bool this[string section, string key, bool defaultValue] { get; }
        string Get(string section, string key);
        string Get(string section, string key, string defaultValue);
        /// <summary>
        /// These overloads differ only by the default's type, so Get(s, k, 5) picks the int form
        /// and Get(s, k, "5") the string form.
        /// </summary>
        int Get(string section, string key, int defaultValue);
        bool Get(string section, string key, bool defaultValue);
        double Get(string section, string key, double defaultValue);
        string GetString(string section, string key);
        string GetString(string section, string key, string defaultValue);
        int GetInt(string section, string key);
        int GetInt(string section, string key, int defaultValue);
        double GetDouble(string section, string key, double defaultValue);
        double GetDouble(string section, string key);
        bool GetBoolean(string section, string key);
        bool GetBoolean(string section, string key, bool defaultValue);
        bool Write(string section, string key, string val);
        bool Write(string section, string key, int val);
        bool Write(string section, string key, bool val);
        bool Write(string section, string key, double val);
    }
}
