/*
 * Turns a licensing exception into a message for the user plus a short event tag, for three
 * license failures: not found, count exceeded and expired. Each message names the app, then adds
 * two blank lines, the exception's own message and its status code in parentheses. Any other
 * exception is thrown again, so callers get out values only for these three cases.
 */
using System;

using ZenmeTix.Licensing;

namespace ZenmeTix.Wpf
{
    public static class LicenseHelpers
    {
        public static void HandleExceptions(string appName, Exception e, out string errorMessage, out string eventMessage)
        {
            // Both out parameters must be assigned before the early returns, so they start as
            // null.
            errorMessage = null;
            eventMessage = null;

            if(e is LicenseNotFoundException notFound)
            {
                errorMessage = "There was a problem with the " + appName + " license. Contact ZenmeTix at support@vendor.example for more information."
                               + string.Format("\r\n\r\nRLM Error: {0} ({1})", notFound.Message, notFound.RLMStatusCode);
                eventMessage = "license-not-found";
                return;
            }

            if(e is LicenseCountExceededException countExceeded)
            {
                errorMessage = "All licenses for " + appName + " are currently checked out. Please wait for an available license."
                               + string.Format("\r\n\r\nRLM Error: {0} ({1})", countExceeded.Message, countExceeded.RLMStatusCode);
                eventMessage = "license-count-exceeded";
                return;
            }

            if(e is LicenseExpiredException expired)
            {
                errorMessage = "The current " + appName + " license has expired.  Contact ZenmeTix at support@vendor.example for more information."
                               + string.Format("\r\n\r\nRLM Error: {0} ({1})", expired.Message, expired.RLMStatusCode);
                eventMessage = "license-expired";
                return;
            }

            throw e;
        }

        public static readonly int WarningPeriod = 60;
    }
}
