using ReactiveUI;
using System;
using System.Diagnostics;
using System.Reactive.Concurrency;

namespace ZenmeTix.Wpf
{
    /// <summary>
    /// Intended as the handler for errors reaching ReactiveUI's default exception path; any such
    /// error ends the application.
    /// </summary>
    public class ObservableExceptionHandler : IObserver<Exception>
    {
        public void OnNext(Exception ex)
        {
            if (Debugger.IsAttached) Debugger.Break();

            //Need to wrap the exception to record the stack trace
            //and then throw this wrapped exception on the main thread
            //since this loop was initiated on that thread
            var wrappedEx = new UnhandledErrorException("An object implementing IHandleObservableErrors (often a ReactiveCommand or ObservableAsPropertyHelper) has errored, thereby breaking its observable pipeline. To prevent this, ensure the pipeline does not error, or Subscribe to the ThrownExceptions property of the object in question to handle the erroneous case.", ex);

            // The trace is written before the rethrow and shutdown so the next session can attach
            // it to the crash report.
            AppCenterHelper.CreateTraceFileForUnhandledObervableThrownException(ex);
            // Rethrowing on the UI thread lets the crash reach the normal unhandled-exception
            // handling with the original error kept as the inner exception.
            RxApp.MainThreadScheduler.Schedule(() => { throw wrappedEx; });

            ZenmeTixApp.Shutdown();
        }

        public void OnError(Exception ex)
        {
            if (Debugger.IsAttached) Debugger.Break();
        }

        public void OnCompleted()
        {

        }
    }
}
