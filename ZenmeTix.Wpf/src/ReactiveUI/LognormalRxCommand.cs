/*
 * Builds ReactiveUI commands whose work runs off the calling thread. Each public Create overload
 * turns its delegate into a factory through an asyncExecute helper, then passes it to
 * ReactiveCommand.CreateFromObservable along with canExecute and the event scheduler. Defer makes
 * the delegate run once per execution, at subscription, rather than when the factory is built.
 * SubscribeOn moves that run onto the given scheduler, or onto RxApp.TaskpoolScheduler when none
 * is given.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace ReactiveUI
{
	public static class LognormalRxCommand
	{
		public static ReactiveCommand<Unit, Unit> Create(IObservable<bool> canExecute = null,
			IScheduler actionScheduler = null, IScheduler eventScheduler = null)
		{
			// RxUiHelpers.NoOp is the work here, and it is scheduled the same way as in the other
			// overloads.
			return ReactiveCommand.CreateFromObservable(asyncExecute(RxUiHelpers.NoOp, actionScheduler), canExecute,
				eventScheduler);
		}

		public static ReactiveCommand<Unit, T> Create<T>(Func<T> func, IObservable<bool> canExecute = null,
			IScheduler calculationsScheduler = null, IScheduler eventScheduler = null)
		{
			return ReactiveCommand.CreateFromObservable(asyncExecute(func, calculationsScheduler), canExecute,
				eventScheduler);
		}

		private static Func<IObservable<T>> asyncExecute<T>(Func<T> func, IScheduler scheduler = null)
		{
			return () => Observable.Defer(() =>
			{
				return Observable.Return(func());
			}).SubscribeOn(scheduler ?? RxApp.TaskpoolScheduler);
		}

		public static ReactiveCommand<Unit, Unit> Create(Action action, IObservable<bool> canExecute = null,
			IScheduler actionScheduler = null, IScheduler eventScheduler = null)
		{
			return ReactiveCommand.CreateFromObservable(asyncExecute(action, actionScheduler), canExecute,
				eventScheduler);
		}

		private static Func<IObservable<Unit>> asyncExecute(Action action, IScheduler scheduler = null)
		{
			return () => Observable.Defer(() =>
			{
				// An exception thrown here happens inside Defer, so it reaches the command as an
				// observable error instead of reaching the caller.
				action();
				return Observable.Return(Unit.Default);
			}).SubscribeOn(scheduler ?? RxApp.TaskpoolScheduler);
		}

		public static ReactiveCommand<TParam, TResult> Create<TParam, TResult>(Func<TParam, TResult> func,
			IObservable<bool> canExecute = null, IScheduler calculationsScheduler = null, IScheduler eventScheduler = null)
		{
			return ReactiveCommand.CreateFromObservable(asyncExecute(func, calculationsScheduler), canExecute,
				eventScheduler);
		}

		/// <summary>
		/// The action is wrapped in a Func that returns Unit so it can reuse the parameterised
		/// helper. calculationsScheduler becomes its outputScheduler.
		/// </summary>
		public static ReactiveCommand<TParam, Unit> Create<TParam>(Action<TParam> action, IObservable<bool> canExecute = null,
			IScheduler calculationsScheduler = null, IScheduler eventScheduler = null)
		{
			return ReactiveCommand.CreateFromObservable(
				asyncExecute<TParam, Unit>(x =>
				{
					action(x);
					return Unit.Default;
				}, calculationsScheduler), canExecute,
				eventScheduler);
		}

		/// <summary>
		/// Each execution captures its own argument x, and the delegate's result is emitted as a
		/// single value.
		/// </summary>
		private static Func<TParam, IObservable<TResult>> asyncExecute<TParam, TResult>(Func<TParam, TResult> func,
			IScheduler outputScheduler = null)
		{
			return (x) => Observable.Defer(() =>
			{
				return Observable.Return(func(x));
			}).SubscribeOn(outputScheduler ?? RxApp.TaskpoolScheduler);
		}
	}
}
