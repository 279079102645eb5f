/*
 * Disposal helpers: one disposes an object unless it is null, the other adds it to a
 * CompositeDisposable and returns that composite so several DisposeWith calls can be chained.
 */
using System;
using System.Reactive.Disposables;

namespace ZenmeTix.Extensions {
    public static class DisposableExtensions {
		public static void SafeDispose(this IDisposable disposable)
        {
            if (disposable == null)
                return;

			disposable.Dispose();
        }

		public static CompositeDisposable DisposeWith(this IDisposable disposable, CompositeDisposable composite)
        {
            composite.Add(disposable);

            return composite;
        }
	}
}
