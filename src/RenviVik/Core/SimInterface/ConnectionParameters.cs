/*
 * Holds a hot-key string and a window handle, both fixed at construction. ToString returns only
 * the hot-key string.
 */
using System;
using Microsoft.FlightSimulator.SimConnect;
using RenviVik.Core.HelperClasses;


namespace RenviVik.Core.SimInterface
{
    internal class ConnectionParameters
    {
        public string SimHotKey { get; }
        public IntPtr Handle { get; }
        public ConnectionParameters(string simHotKey, IntPtr handle)
        {
            SimHotKey = simHotKey;
            Handle = handle;
        }

        public override string ToString()
        {
            return SimHotKey;
        }
    }
}
