/*
 * Shows a window on its own STA thread with its own dispatcher loop. The factory runs on that
 * thread, so the window belongs to it, and the background flag keeps the thread from holding the
 * process open.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ZenmeTix.Wpf
{
    public static class WindowHelpers
    {
        public static void OpenOnNewThread(Func<Window> windowFactory)
        {
            var thread = new Thread(() =>
            {
                windowFactory().Show();
                Dispatcher.Run();
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
