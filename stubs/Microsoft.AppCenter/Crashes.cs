// Stand-in for Microsoft.AppCenter.Crashes (not served by the registry): records no crash, so there
// is never a crash of the last session to report, and sends nothing.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation
    {
        DontSend,
        Send
    }

    public class ErrorReport
    {
        public string StackTrace { get; }
    }

    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }
        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { Text = text, FileName = fileName };
    }

    public static class Crashes
    {
        public static Func<bool> ShouldAwaitUserConfirmation { get; set; }

        public static Func<ErrorReport, IEnumerable<ErrorAttachmentLog>> GetErrorAttachments { get; set; }

        /// <summary>Nothing is recorded either way.</summary>
        public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;

        /// <summary>No crash is ever recorded, so the answer is no.</summary>
        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(false);

        /// <summary>No crash is ever recorded, so there is no report.</summary>
        public static Task<ErrorReport> GetLastSessionCrashReportAsync() => Task.FromResult<ErrorReport>(null);

        /// <summary>Nothing is waiting to be sent, so the answer changes nothing.</summary>
        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
        }
    }
}
