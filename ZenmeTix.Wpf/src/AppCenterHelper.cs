/*
 * Wires the app into App Center crash reporting, and keeps a trace file of the last unhandled
 * exception from an observable pipeline so it can go out with the next crash report.
 * StartAppCenter must run first: it creates the shared Instance that every other member reads,
 * registers the crash callbacks, starts the SDK and then asks whether the previous session
 * crashed. On a crash the user is asked for consent, and on Yes the held report is released and an
 * email is opened with the stack trace and trace text. With no crash the old trace file is
 * deleted.
 */
using ZenmeTix.Extensions;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;

namespace ZenmeTix.Wpf
{
    public class AppCenterHelper
    {
        /// <summary>
        /// Name of the single trace file under DataDirectoryPath; each write replaces it, so only
        /// the most recent exception is kept.
        /// </summary>
        public const string UnhandledObervableThrownExceptionFileName = "observable-thrown-exception.trace";
        /// <summary>
        /// Guards both reads and writes of _Instance.
        /// </summary>
        static readonly object _instanceLock = new object();
        static AppCenterHelper _Instance;
        string _LocalZenmetixAppData;

        /// <summary>
        /// Throws until StartAppCenter has assigned an instance, so every helper below depends on
        /// StartAppCenter having run first.
        /// </summary>
        internal static AppCenterHelper Instance
        {
            get
            {
                lock (_instanceLock)
                {
                    if (_Instance is null)
                    {
                        throw new ArgumentNullException(nameof(_Instance));
                    }
                    return _Instance;
                }
            }
            set
            {
                lock (_instanceLock)
                {
                    _Instance = value;
                }
            }
        }

        public string AppIdentity { get; private set; }
        /// <summary>
        /// Built on first read as LocalApplicationData\ZenmeTix\AppIdentity, e.g. appId "abc" gives
        /// ...\ZenmeTix\abc, and then cached, so changing AppIdentity afterwards does not change
        /// the path.
        /// </summary>
        public string DataDirectoryPath
        {
            get
            {
                if (_LocalZenmetixAppData is null)
                {
                    var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    _LocalZenmetixAppData = Path.Combine(localAppDataPath, "ZenmeTix", Instance.AppIdentity);
                }

                return _LocalZenmetixAppData;
            }
        }

        public static void StartAppCenter(string appSecret, string appId, LogLevel logLevel = LogLevel.Error )
        {
            // The instance must exist before the callbacks below run, since they resolve the trace
            // path through Instance.
            Instance = new AppCenterHelper();
            Instance.AppIdentity = appId;

            //App center crash reporting
            Crashes.SetEnabledAsync(true);
			// Makes the SDK hold pending crash reports until NotifyUserConfirmation is called from
			// askForPermissionToReportCrash.
			Crashes.ShouldAwaitUserConfirmation = () => true;
            // The callbacks are set before AppCenter.Start so they are already in place when Start
            // begins handling reports.
            Crashes.GetErrorAttachments = getTraceFileAttachments;

            AppCenter.LogLevel = logLevel;
            AppCenter.Start(appSecret, typeof(Analytics), typeof(Crashes));

            // Subscribe is what starts the async query; the Do callback then either asks the user
            // or deletes the old trace.
            getWasCrashInLastSession()
                .Do((bool didCrash) =>
                {
                    if (didCrash)
                    {
                        askForPermissionToReportCrash();
                    }
                    else
                    {
                        // With no crash, the trace from an earlier run has nothing to go with, and
                        // deleting it keeps it from being attached to a later, unrelated report.
                        cleanUpTraces();
                    }
                })
                .Subscribe();
        }

        public static void CreateTraceFileForUnhandledObervableThrownException(Exception ex)
        {
            // Null is ignored, and any IO failure below is swallowed, so recording a trace never
            // throws into the error handler that calls this.
            if (ex is null) { return; }

            try
            {
                Directory.CreateDirectory(Instance.DataDirectoryPath);
                File.WriteAllText(Path.Combine(Instance.DataDirectoryPath, UnhandledObervableThrownExceptionFileName), ex.ToStringDemystified());
            }
            catch (Exception) { }
        }

        #region Helpers
        static IObservable<bool> getWasCrashInLastSession()
        {
            return Observable.FromAsync<bool>(() => Crashes.HasCrashedInLastSessionAsync());
        }

        static void askForPermissionToReportCrash()
        {
            // A YesNo box only returns Yes or No, so both confirmation outcomes are covered.
            switch (MessageBox.Show(
                "It appears that the application crashed during its last session." +
                "\n\nWould you like to send a crash notification to the developer?",
                "Send Crash Notification?",
                MessageBoxButton.YesNo))
            {
                case MessageBoxResult.Yes:
                    Crashes.NotifyUserConfirmation(UserConfirmation.Send);
                    // Wait blocks until the report has been fetched and the mail client launch has
                    // returned.
                    sendAsEmail().Wait();
                    break;

                case MessageBoxResult.No:
                    // Tells the SDK to drop the report it has been holding.
                    Crashes.NotifyUserConfirmation(UserConfirmation.DontSend);
                    break;
            }
        }

        /// <summary>
        /// The SDK calls this while building a crash report; it returns one text attachment holding
        /// the trace, or null when the file is missing or blank, so nothing is attached.
        /// </summary>
        static List<ErrorAttachmentLog> getTraceFileAttachments(ErrorReport report)
        {
            var tracePath = Path.Combine(Instance.DataDirectoryPath, UnhandledObervableThrownExceptionFileName);
            var text = getTraceForUnhandledObervableThrownException();
            if (!string.IsNullOrWhiteSpace(text))
            {
                var attachment = ErrorAttachmentLog.AttachmentWithText(text, tracePath);
                return new List<ErrorAttachmentLog>() { attachment };
            }

            return null;
        }

        /// <summary>
        /// Returns null rather than throwing when no trace file exists.
        /// </summary>
        static string getTraceForUnhandledObervableThrownException()
        {
            var tracePath = Path.Combine(Instance.DataDirectoryPath, UnhandledObervableThrownExceptionFileName);
            if (File.Exists(tracePath))
            {
                return File.ReadAllText(tracePath);
            }

            return null;
        }

        static void cleanUpTraces()
        {
            try
            {
                var tracePath = Path.Combine(Instance.DataDirectoryPath, UnhandledObervableThrownExceptionFileName);
                if (File.Exists(tracePath))
                {
                    File.Delete(tracePath);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Fetches the last session's crash report, builds a mailto body from its stack trace and
        /// the trace file text, and opens it with the shell's default mail handler.
        /// </summary>
        static IObservable<Unit> sendAsEmail()
        {
            return Observable.FromAsync(() => Crashes.GetLastSessionCrashReportAsync())
                .Select((report) =>
                {
                    // URL-encoded line feed, so the mailto body shows line breaks.
                    var newLine = "%0A";
                    return "The information below will help the developers to troubleshoot the cause of the crash." + newLine + newLine
                    + "Any additional details about what you were doing when the crash occurred will aid in troubleshooting." + newLine + newLine
                    + "Please attach the save file, if it is shareable, since it will also provide important context to fix the bug." + newLine + newLine
                    + "CRASH NOTICE for " + ZenmeTixApp.Current.Name + " " + ZenmeTixApp.Current.AppVersion + ":" + newLine + newLine
                    + report.StackTrace + newLine + newLine
                    + newLine + newLine + getTraceForUnhandledObervableThrownException();
                })
                .Do((string notice) =>
                {
                    // UseShellExecute lets the OS send the mailto URI to the registered mail
                    // client instead of treating it as an executable.
                    Process.Start(new ProcessStartInfo("mailto://" + ZenmeTixApp.Current.SupportEmail + "?subject=" + ZenmeTixApp.Current.Name + "%20CRASH&body=" + notice) { UseShellExecute = true });
                })
                .ToUnit();
        }
        #endregion
    }
}
