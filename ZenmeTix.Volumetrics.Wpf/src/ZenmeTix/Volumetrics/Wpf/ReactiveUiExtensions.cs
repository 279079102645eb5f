/*
 * Extends ReactiveUI commands with two helpers: once its result is subscribed, one reads the first
 * CanExecute value and, only if it is true, executes the command while ignoring its results and
 * errors; the other blocks until that first value arrives.
 */
using System;
using System.Reactive.Linq;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf
{
    public static class ReactiveUiExtensions
    {
        public static IObservable<bool> ExecuteIfPossible<TParam, TResult>(
            this ReactiveCommand<TParam, TResult> cmd)
        {
            return cmd.CanExecute
                .FirstAsync()
                .Where(can => can)
                .Do<bool>(_ =>
                    cmd.Execute().Subscribe(r => { }, ex => { }));
        }

        public static bool GetCanExecute<TParam, TResult>(
            this ReactiveCommand<TParam, TResult> cmd)
        {
            return cmd.CanExecute.FirstAsync().Wait();
        }
    }
}
