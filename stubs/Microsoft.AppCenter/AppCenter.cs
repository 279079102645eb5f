// Stand-in for Microsoft.AppCenter (not served by the registry): keeps the settings it is given,
// starts no service, records nothing and sends nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Error
    }

    public static class AppCenter
    {
        public static LogLevel LogLevel { get; set; }

        /// <summary>Nothing is started: this stand-in has no service to send to.</summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>Named as a service to start; tracks nothing.</summary>
    public static class Analytics
    {
    }
}
