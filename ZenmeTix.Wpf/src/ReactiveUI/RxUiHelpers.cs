/*
 * Provides a two-way binding between a view-model property and a WPF TextBox's text that writes
 * typed text back to the view model only on a commit signal, and can show validation errors.
 * BindTextInput finds the TextBox on the view, builds the commit signal and passes both to
 * bindImpl. The converter overload of bindImpl resolves type converters through the shared cache,
 * and the core overload merges view-model ticks and commit ticks into one stream of (value, isVm)
 * tuples and writes each tuple to the other side. When a validator is supplied, that stream is
 * converted back to the view-model type and each result is shown as an error on a self-binding of
 * the TextBox's Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ZenmeTix;
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using Splat;
using SWI = System.Windows.Input;

namespace ReactiveUI
{
	public static class RxUiHelpers
	{
		/// <summary>
		/// Holds up to 64 converters, keyed by the ordered (from, to) type pair. For each pair it
		/// keeps the registered converter with the highest affinity. A score must be above zero and
		/// must beat the current best outright, so on a tie the first one seen stays, and the entry
		/// is null when no converter scores above zero.
		/// </summary>
		static readonly MemoizingMRUCache<Tuple<Type, Type>, IBindingTypeConverter> typeConverterCache =
			new MemoizingMRUCache<Tuple<Type, Type>, IBindingTypeConverter>(
				(types, _) =>
					Locator.Current.GetServices<IBindingTypeConverter>()
						   .Aggregate(Tuple.Create(-1, (IBindingTypeConverter) null),
							(acc, x) =>
							{
								var score = x.GetAffinityForObjects(types.Item1, types.Item2);
								return score > acc.Item1 && score > 0
									? Tuple.Create(score, x)
									: acc;
							}).Item2, 64);

		private delegate bool OutFunc<in T1, T2>(T1 t1, out T2 t2);

		public static IDisposable BindTextInput<TView, TViewModel, TVMProp, TVProp>(
			this TView view,
			TViewModel instance,
			Expression<Func<TViewModel, TVMProp>> vmProperty,
			Expression<Func<TView, TVProp>> viewProperty,
			IObservable<bool> blockViewUpdatesSignal = null,
			object conversionHint = null,
			IBindingTypeConverter vmToViewConverterOverride = null,
			IBindingTypeConverter viewToVmConverterOverride = null,
			Validator<TVMProp> validator = null) where TView : class, IViewFor where TViewModel : class =>
			BindTextInput<TView, TViewModel, TVMProp, TVProp, Unit>(view, instance, vmProperty, viewProperty, null, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, validator);

		/// <summary>
		/// Returns a CompositeDisposable that owns the binding, the focus binding and the
		/// validation subscription, so disposing it tears all of them down.
		/// </summary>
		public static IDisposable BindTextInput<TView, TViewModel, TVMProp, TVProp, TDontCare>(
			this TView view,
			TViewModel instance,
			Expression<Func<TViewModel, TVMProp>> vmProperty,
			Expression<Func<TView, TVProp>> viewProperty,
			IObservable<TDontCare> propagateToSourceSignal,
			IObservable<bool> blockViewUpdatesSignal = null,
			object conversionHint = null,
			IBindingTypeConverter vmToViewConverterOverride = null,
			IBindingTypeConverter viewToVmConverterOverride = null,
			Validator<TVMProp> validator = null) where TView : class, IViewFor where TViewModel : class
		{
			var disposables = new CompositeDisposable();

			ZenmeTix.Helpers.Reflection.Rewrite(vmProperty);
			// The view expression must go through the TextBox, as in x => x.Box.Text; the TextBox
			// is what owns the focus, key and window events used as the commit signal.
			var textBox = getTextBoxOrThrow(view, viewProperty);
			var reactiveBinding =
				bindImpl(instance, view, vmProperty, viewProperty, calculateUpdateSignal(textBox, propagateToSourceSignal),
					blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride)
				.DisposeWith(disposables);
			if (blockViewUpdatesSignal != null)
			{
				// While blockViewUpdatesSignal is true the TextBox cannot take focus, so the user
				// cannot type while updates are blocked.
				blockViewUpdatesSignal.Select(x => !x)
					.BindTo(textBox, x => x.Focusable)
					.DisposeWith(disposables);
			}

			if (validator != null)
			{
				// Validation.MarkInvalid needs a binding expression to attach errors to, so the
				// Tag self-binding must exist before any result is shown.
				createValidationBinding(textBox);
				// Shared so that both filtered branches below use one subscription to the
				// binding's Changed stream.
				var change = reactiveBinding.Changed.Select(x => new { value = x.Item1, isVmChange = x.Item2 }).Publish().RefCount();

				// Tuples with isVm false carry the already-converted view-model value. The current
				// text is converted first so the initial content is validated straight away.
				var vmChanged = change.Where(x => !x.isVmChange).Select(x => x.value).OfType<TVMProp>()
					.StartWith(viewToVm<string, TVMProp>(textBox.Text, conversionHint, viewToVmConverterOverride));
				// Tuples with isVm true carry the string written to the TextBox, so it is
				// converted back to the view-model type before validation.
				var viewChanged = change.Where(x => x.isVmChange).Select(x => x.value).OfType<string>()
					.Select(x => viewToVm<string, TVMProp>(x, conversionHint, viewToVmConverterOverride));
				var enabled = textBox.Events().IsEnabledChanged
					.Select(x => Convert.ToBoolean(x.NewValue))
					.StartWith(textBox.IsEnabled);

				// CombineLatest re-runs the last result whenever IsEnabled changes, so an error is
				// cleared when the box is disabled and shown again when it is re-enabled.
				vmChanged.Merge(viewChanged).CombineLatest(enabled, (value, isEnabled) => new { isEnabled, value })
					.Subscribe(
						x => showValidationError(textBox, validator(x.value).Message)
					)
					.DisposeWith(disposables);
			}

			return disposables;
		}

		private static TextBox getTextBoxOrThrow<TView, TVProp>(TView view,
			Expression<Func<TView, TVProp>> viewProperty)
			where TView : class, IViewFor
		{
			// Drops the last link (the text property itself) to leave the chain that leads to the
			// TextBox. A bare x => x.Text leaves nothing, and that case throws.
			var expressionChainsForView =
				ZenmeTix.Extensions.ExpressionExtensions.GetExpressionChain(Reflection.Rewrite(viewProperty.Body))
					.SkipLast(1);
			if (expressionChainsForView.Count() < 1)
				throw new InvalidOperationException("Ensure that you're binding to the text property.");

			var success = Reflection.TryGetValueForPropertyChain(out TextBox textBox, view, expressionChainsForView);
			return textBox;
		}

		private static IObservable<Unit> calculateUpdateSignal<TDontCare>(TextBox textBox, IObservable<TDontCare> propagateToSourceSignal)
		{
			// Text is committed when the box loses focus, when Return is pressed, or when its
			// window is deactivated. GetWindow returns null if the box is not yet in a window at
			// bind time, and in that case the deactivation trigger never fires.
			var updateSignal =
				new[]
					{
						textBox.Events().LostFocus.ToUnit(),
						textBox.Events().KeyDown.Where(x => x.Key == Key.Return).ToUnit(),
						Window.GetWindow(textBox)?.Events().Deactivated.ToUnit() ?? Observable.Never<Unit>()
					}
					.Merge();

			if (propagateToSourceSignal != null)
				updateSignal = updateSignal.Merge(propagateToSourceSignal.ToUnit());

			return updateSignal;
		}

		/// <summary>
		/// Shows the message as an error when it is non-blank and the box is enabled; otherwise it
		/// clears any error. It does nothing if the Tag binding from createValidationBinding is
		/// absent.
		/// </summary>
		static void showValidationError(TextBox textBox, string validationMessage)
		{
			var bindingExpression = textBox.GetBindingExpression(FrameworkElement.TagProperty);
			if (bindingExpression == null)
				return;

			var binding = BindingOperations.GetBindingExpression(textBox, FrameworkElement.TagProperty);
			if (binding == null)
				return;

			var error = new ValidationError(new ExceptionValidationRule(), binding);
			if (!string.IsNullOrWhiteSpace(validationMessage) && textBox.IsEnabled)
			{
				error.ErrorContent = validationMessage;
				Validation.MarkInvalid(bindingExpression, error);
			}
			else
				Validation.ClearInvalid(bindingExpression);
		}

		static void createValidationBinding(TextBox textBox)
		{
			if (textBox == null)
				return;

			// Binds Tag to itself, so the value never changes; the binding only exists to carry
			// the validation state. NotifyOnValidationError makes WPF raise Validation.Error
			// events for the errors set here.
			var binding = new Binding()
			{
				Source = textBox,
				Path = new PropertyPath("Tag"),
				NotifyOnValidationError = true,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
			binding.ValidationRules.Add(new ExceptionValidationRule());
			textBox.SetBinding(FrameworkElement.TagProperty, binding);
		}

		private static TVMProp viewToVm<TVProp, TVMProp>(TVProp vValue, object conversionHint, IBindingTypeConverter viewToVMConverterOverride)
		{
			var converter = viewToVMConverterOverride ?? getConverterForTypes(typeof(TVProp), typeof(TVMProp));
			// A failed conversion yields default(TVMProp), for example 0 for an int property, and
			// that value is what gets validated.
			return converter.TryConvert(vValue, typeof(TVMProp), conversionHint, out object vmValue) ? (TVMProp)vmValue : default(TVMProp);
		}

		private static IReactiveBinding<TView, Tuple<object, bool>> bindImpl<TViewModel, TView, TVMProp, TVProp, TDontCare>(
			TViewModel viewModel,
			TView view,
			Expression<Func<TViewModel, TVMProp>> vmProperty,
			Expression<Func<TView, TVProp>> viewProperty,
			IObservable<TDontCare> signalViewUpdate,
			IObservable<bool> blockViewUpdatesSignal,
			object conversionHint,
			IBindingTypeConverter vmToViewConverterOverride,
			IBindingTypeConverter viewToVMConverterOverride)
			where TViewModel : class where TView : class, IViewFor
		{
			// Throws if either direction has no converter, because both directions are needed for
			// a two-way binding. Each delegate below turns a failed conversion into false plus the
			// default value.
			var vmToViewConverter = vmToViewConverterOverride ?? getConverterForTypes(typeof(TVMProp), typeof(TVProp));
			var viewToVMConverter = viewToVMConverterOverride ?? getConverterForTypes(typeof(TVProp), typeof(TVMProp));
			if (vmToViewConverter == null || viewToVMConverter == null)
			{
				throw new ArgumentException(string.Format(
					"Can't two-way convert between {0} and {1}. To fix this, register a IBindingTypeConverter or call the version with converter Funcs.",
					typeof(TVMProp), typeof(TVProp)));
			}

			OutFunc<TVMProp, TVProp> rawVMToViewConverter =
				delegate(TVMProp vmValue, out TVProp vValue)
				{
					var success = vmToViewConverter.TryConvert(vmValue, typeof(TVProp), conversionHint, out object rawValue);
					vValue = success ? (TVProp)rawValue : default(TVProp);
					return success;
				};

			OutFunc<TVProp, TVMProp> rawViewToVMConverter =
				delegate(TVProp vValue, out TVMProp vmValue)
				{
					var success = viewToVMConverter.TryConvert(vValue, typeof(TVMProp), conversionHint, out object rawValue);
					vmValue = success ? (TVMProp)rawValue : default(TVMProp);
					return success;
				};

			return bindImpl(viewModel, view, vmProperty, viewProperty, signalViewUpdate, blockViewUpdatesSignal, rawVMToViewConverter, rawViewToVMConverter);
		}

		/// <summary>
		/// Follows the ViewModel property and switches to the newest view model's property stream.
		/// Repeated values are dropped, and results are delivered on the main thread scheduler.
		/// </summary>
		internal static IObservable<TProp> viewModelWhenAnyValue<TView, TViewModel, TProp>(TView view, Expression<Func<TViewModel, TProp>> vmProperty) where TView : class, IViewFor where TViewModel : class => view.WhenAnyValue(x => x.ViewModel).OfType<TViewModel>().Select(x => x.WhenAnyValue(vmProperty)).Switch().DistinctUntilChanged().ObserveOn(RxApp.MainThreadScheduler);

		private static IReactiveBinding<TView, Tuple<object, bool>> bindImpl<TViewModel, TView, TVMProp, TVProp, TDontCare>(
			TViewModel viewModel,
			TView view,
			Expression<Func<TViewModel, TVMProp>> vmProperty,
			Expression<Func<TView, TVProp>> viewProperty,
			IObservable<TDontCare> signalViewUpdate,
			IObservable<bool> blockViewUpdatesSignal,
			OutFunc<TVMProp, TVProp> vmToViewConverter,
			OutFunc<TVProp, TVMProp> viewToVmConverter)
			where TViewModel : class where TView : class, IViewFor
		{
			var whenVmTickerChanges = new Subject<bool>();
			var vmExpression = Reflection.Rewrite(vmProperty.Body);
			var viewExpression = Reflection.Rewrite(viewProperty.Body);

			// Each tick says which side to read: true means copy the view model to the view, false
			// means commit the view to the view model. If no update signal is given, every change
			// of the view property commits.
			var isVmProperty = new[]
			{
				viewModelWhenAnyValue(view, vmProperty).Select(_ => true),
				whenVmTickerChanges.Select(_ => true),
				signalViewUpdate != null
					? signalViewUpdate.Select(_ => false)
					: view.WhenAnyDynamic(viewExpression, x => (TVProp) x.Value).Select(_ => false)
			}.Merge();

			// No tick passes until blockViewUpdatesSignal has produced a value. Ticks that arrive
			// while it is true are dropped, and when it turns false the last direction is emitted
			// again, which brings the two sides back in step.
			if (blockViewUpdatesSignal != null)
				isVmProperty = isVmProperty
					.CombineLatest(blockViewUpdatesSignal, (isVm, isBlocked) => new {isVm, isBlocked})
					.Where(x => !x.isBlocked)
					.Select(x => x.isVm);

			var changeSignal = isVmProperty.Select(
				isVm =>
				{
					// Returns null, meaning no write, when either property chain cannot be read,
					// when conversion fails, or when the converted value already equals the
					// target's value. This stops updates from bouncing back and forth.
					if (!Reflection.TryGetValueForPropertyChain(out TVMProp vmTickerValue, view.ViewModel, vmExpression.GetExpressionChain()) ||
					    !Reflection.TryGetValueForPropertyChain(out TVProp viewTickerValue, view, viewExpression.GetExpressionChain()))
						return null;

					if (isVm)
					{
						if (!vmToViewConverter(vmTickerValue, out TVProp vValue) || EqualityComparer<TVProp>.Default.Equals(viewTickerValue, vValue))
							return null;

						return Tuple.Create<object, bool>(vValue, isVm);
					}
					if (!viewToVmConverter(viewTickerValue, out TVMProp vmValue) || EqualityComparer<TVMProp>.Default.Equals(vmTickerValue, vmValue))
						return null;

					return Tuple.Create<object, bool>(vmValue, isVm);
				});


			// Any registered hook can veto the binding, in which case no subscription is made.
			if (!evalBindingHooks(viewModel, view, vmExpression, viewExpression, BindingDirection.TwoWay))
				return null;

			// Publish().RefCount() lets the writer subscription below and outside observers of
			// Changed share one evaluation per tick.
			var result = changeSignal.Where(tuple => tuple != null).Publish().RefCount();
			var latestValue = result.Subscribe(isVmWithLatestValue =>
			{
				if (isVmWithLatestValue.Item2)
				{
					Reflection.TrySetValueToPropertyChain(view, viewExpression.GetExpressionChain(), isVmWithLatestValue.Item1, false);
				}
				else
				{
					// After writing the view model, its stored value is read back and converted to
					// the view. If the setter changed the value, the box then shows what was
					// actually stored.
					Reflection.TrySetValueToPropertyChain(view.ViewModel, vmExpression.GetExpressionChain(), isVmWithLatestValue.Item1, false);
					var success = Reflection.TryGetValueForPropertyChain(out TVMProp vmValue, view.ViewModel, vmExpression.GetExpressionChain());
					if (vmToViewConverter(vmValue, out TVProp vValue))
						Reflection.TrySetValueToPropertyChain(view, viewExpression.GetExpressionChain(), vValue, false);
				}
			});

			// Sent after the subscription exists because a Subject does not replay, so this fills
			// the view with the current view-model value.
			whenVmTickerChanges.OnNext(true);
			return new TwoWayBinding<TView, Tuple<object, bool>>(view, viewExpression, vmExpression, result, BindingDirection.TwoWay,
				latestValue);
		}

		/// <summary>
		/// The binding handed back by bindImpl; disposing it ends the subscription that writes the values.
		/// </summary>
		private sealed class TwoWayBinding<TView, TValue> : IReactiveBinding<TView, TValue> where TView : IViewFor
		{
			private readonly IDisposable _bindingDisposable;

			public TwoWayBinding(TView view, System.Linq.Expressions.Expression viewExpression, System.Linq.Expressions.Expression viewModelExpression,
				IObservable<TValue> changed, BindingDirection direction, IDisposable bindingDisposable)
			{
				View = view;
				ViewExpression = viewExpression;
				ViewModelExpression = viewModelExpression;
				Changed = changed;
				Direction = direction;
				_bindingDisposable = bindingDisposable;
			}

			public System.Linq.Expressions.Expression ViewModelExpression { get; }
			public TView View { get; }
			public System.Linq.Expressions.Expression ViewExpression { get; }
			/// <summary>
			/// When Item2 is true, Item1 holds the view-typed value written to the view; when it is
			/// false, Item1 holds the view-model-typed value written to the view model.
			/// </summary>
			public IObservable<TValue> Changed { get; }
			public BindingDirection Direction { get; }

			public void Dispose() => _bindingDisposable?.Dispose();
		}

		private static bool evalBindingHooks<TViewModel, TView>(
			TViewModel viewModel,
			TView view,
			System.Linq.Expressions.Expression vmExpression,
			System.Linq.Expressions.Expression viewExpression,
			BindingDirection direction)
			where TViewModel : class
		{
			var hooks = Locator.Current.GetServices<IPropertyBindingHook>();
			// With no view-model expression, hooks receive a single change whose value is the view
			// model itself.
			Func<IObservedChange<object, object>[]> vmFetcher = null;

			if (vmExpression != null)
			{
				vmFetcher = () =>
				{
					Reflection.TryGetAllValuesForPropertyChain(out IObservedChange<object, object>[] result, viewModel, vmExpression.GetExpressionChain());
					return result;
				};
			}
			else
				vmFetcher = () => new[] {new ObservedChange<object, object>(null, null, viewModel)};

			Func<IObservedChange<object, object>[]> viewFetcher =
				() =>
				{
					Reflection.TryGetAllValuesForPropertyChain(out IObservedChange<object, object>[] result, view, viewExpression.GetExpressionChain());
					return result;
				};


			// Every hook must return true. Because of the && short-circuit, hooks after the first
			// rejection are not executed.
			var ret = hooks.Aggregate(true, (acc, x) => acc && x.ExecuteHook(viewModel, view, vmFetcher, viewFetcher, direction));
			if (!ret)
			{
				string.Format("{0}.{1}", typeof(TViewModel).Name, string.Join(".", vmExpression));
				string.Format("{0}.{1}", typeof(TView).Name, string.Join(".", viewExpression));
			}

			return ret;
		}

		internal static IBindingTypeConverter getConverterForTypes(Type lhs, Type rhs)
		{
			// Serialises access to the cache that all bindings share.
			lock (typeConverterCache)
			{
				return typeConverterCache.Get(Tuple.Create(lhs, rhs));
			}
		}

		public static void NoOp()
		{

		}

		public static void NoOp<TInput, TOutput>()
		{

		}

		/// <summary>
		/// Each read creates a new command whose execution does nothing.
		/// </summary>
		public static ReactiveCommand<Unit, Unit> NoOpCommand => ReactiveCommand.Create(NoOp);
		
		/// <summary>
		/// Emits a single Unit and then completes.
		/// </summary>
		public static IObservable<Unit> NoOp(Unit a) => Observable.Return(Unit.Default);
	}
}
