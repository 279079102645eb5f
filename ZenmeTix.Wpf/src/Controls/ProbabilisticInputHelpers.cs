/*
 * Connects a ProbabilisticInput control on a view to a double property of some object. Every
 * overload ends in the string-path overload with TDontCare, which locates the control through the
 * view, gives it a fresh ProbabilisticInputViewModel, applies the optional settings and keeps the
 * control's current value and the object's property in step. The overloads taking an observable
 * data path rebuild that whole binding each time a non-blank path arrives and tear down the
 * previous one first. Overloads without propagateToSourceSignal pass null for it with Unit as the
 * type argument.
 */
namespace ZenmeTix.Wpf.Controls {
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using ReactiveUI;
    using static ZenmeTix.Extensions.DisposableExtensions;
    using static ZenmeTix.Extensions.ExpressionExtensions;
    using static ZenmeTix.Helpers.Reflection;
    using ZenmeTix.Utility;
    using ZenmeTix.MonteCarlo;

    public static class ProbabilisticInputHelpers {
        ///<summary>
        /// Binding <see cref="Distribution"/> instances provided from the given
        /// <paramref name="dataPathObservable"/> to a 
        /// <see cref="ProbabilisticInputViewModel"/> and setting the
        /// <paramref name="instance"/>'s property to the input's current value.
        ///</summary>
        public static IDisposable BindProbabilisticInput<TView, TInstance>(this TView view, string variableId, TInstance instance, Expression<Func<TInstance, double>> propertySelector, Expression<Func<TView, ProbabilisticInput>> inputSelector, IObservable<string> dataPathObservable, IObservable<bool> blockViewUpdatesSignal = null, object conversionHint = null, IBindingTypeConverter vmToViewConverterOverride = null, IBindingTypeConverter viewToVmConverterOverride = null, IObservable<DistributionParameterViewType> viewTypeSignal = null, IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null, IObservable<CurrentInputAutoUpdateOptions> currentInputAutoUpdateOption = null, Validator<double> validator = null, IMonteCarloPortfolio portfolio = null) where TView : class, IViewFor where TInstance : class {
            // Holds only the binding for the latest data path; assigning a new disposable disposes
            // the one it replaces.
            var probabilisticInputBinding = new System.Reactive.Disposables.SerialDisposable();

            // Blank paths are ignored and keep the existing binding. The Do step clears the serial
            // holder before Select builds the new binding, so the old bindings on the same control
            // are gone before it receives its new view model.
            var dataPathSubscription = dataPathObservable
                .Where(dataPath => !string.IsNullOrWhiteSpace(dataPath))
                .Do(_ => probabilisticInputBinding.Disposable = null)
                .Select(dataPath =>
                    view.BindProbabilisticInput<TView, TInstance, Unit>(
                        variableId,
                        instance,
                        propertySelector,
                        inputSelector,
                        dataPath,
                        null,
                        blockViewUpdatesSignal,
                        conversionHint,
                        vmToViewConverterOverride,
                        viewToVmConverterOverride,
                        viewTypeSignal,
                        limitAutoCalculationOptionSignal,
                        currentInputAutoUpdateOption,
                        validator,
                        portfolio))
                .Subscribe(disp => {
                    probabilisticInputBinding.Disposable = disp;
                });

            // Disposing the result stops listening for new paths and tears down the current
            // binding.
            return new CompositeDisposable { probabilisticInputBinding, dataPathSubscription };
        }


        ///<summary>
        /// Binding <see cref="Distribution"/> instances provided from the given
        /// <paramref name="dataPathObservable"/> to a 
        /// <see cref="ProbabilisticInputViewModel"/> and setting the
        /// <paramref name="instance"/>'s property to the input's current value.
        ///</summary>
        public static IDisposable BindProbabilisticInput<TView, TInstance, TDontCare>(this TView view, string variableId, TInstance instance, Expression<Func<TInstance, double>> propertySelector, Expression<Func<TView, ProbabilisticInput>> inputSelector, IObservable<string> dataPathObservable, IObservable<TDontCare> propagateToSourceSignal, IObservable<bool> blockViewUpdatesSignal = null, object conversionHint = null, IBindingTypeConverter vmToViewConverterOverride = null, IBindingTypeConverter viewToVmConverterOverride = null, IObservable<DistributionParameterViewType> viewTypeSignal = null, IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null, IObservable<CurrentInputAutoUpdateOptions> currentInputAutoUpdateOption = null, Validator<double> validator = null, IMonteCarloPortfolio portfolio = null) where TView : class, IViewFor where TInstance : class {
            // Same rebinding scheme as the overload above, except that propagateToSourceSignal is
            // passed through to every rebuilt binding.
            var probabilisticInputBinding = new System.Reactive.Disposables.SerialDisposable();

            var dataPathSubscription = dataPathObservable
                .Where(dataPath => !string.IsNullOrWhiteSpace(dataPath))
                .Do(_ => probabilisticInputBinding.Disposable = null)
                .Select(dataPath =>
                    view.BindProbabilisticInput<TView, TInstance, TDontCare>(
                        variableId,
                        instance,
                        propertySelector,
                        inputSelector,
                        dataPath,
                        propagateToSourceSignal,
                        blockViewUpdatesSignal,
                        conversionHint,
                        vmToViewConverterOverride,
                        viewToVmConverterOverride,
                        viewTypeSignal,
                        limitAutoCalculationOptionSignal,
                        currentInputAutoUpdateOption,
                        validator,
                        portfolio))
                .Subscribe(disp => {
                    probabilisticInputBinding.Disposable = disp;
                });

            return new CompositeDisposable { probabilisticInputBinding, dataPathSubscription };
        }
        
        public static IDisposable BindProbabilisticInput<TView, TInstance>(this TView view, string variableId, TInstance instance, Expression<Func<TInstance, double>> propertySelector, Expression<Func<TView, ProbabilisticInput>> inputSelector, string dataPath, IObservable<bool> blockViewUpdatesSignal = null, object conversionHint = null, IBindingTypeConverter vmToViewConverterOverride = null, IBindingTypeConverter viewToVmConverterOverride = null, IObservable<DistributionParameterViewType> viewTypeSignal = null, IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null, IObservable<CurrentInputAutoUpdateOptions> currentInputAutoUpdateOption = null, Validator<double> validator = null, IMonteCarloPortfolio portfolio = null) where TView : class, IViewFor where TInstance : class {
            // A null signal with Unit as the type argument means no propagate-to-source signal is
            // supplied.
            return view.BindProbabilisticInput<TView, TInstance, Unit>(variableId, instance, propertySelector, inputSelector, dataPath, null, blockViewUpdatesSignal, conversionHint, vmToViewConverterOverride, viewToVmConverterOverride, viewTypeSignal, limitAutoCalculationOptionSignal, currentInputAutoUpdateOption, validator, portfolio);
        }

        public static IDisposable BindProbabilisticInput<TView, TInstance, TDontCare>(this TView view, string variableId, TInstance instance, Expression<Func<TInstance, double>> propertySelector, Expression<Func<TView, ProbabilisticInput>> inputSelector, string dataPath, IObservable<TDontCare> propagateToSourceSignal, IObservable<bool> blockViewUpdatesSignal = null, object conversionHint = null, IBindingTypeConverter vmToViewConverterOverride = null, IBindingTypeConverter viewToVmConverterOverride = null, IObservable<DistributionParameterViewType> viewTypeSignal = null, IObservable<DistributionLimitOptions> limitAutoCalculationOptionSignal = null, IObservable<CurrentInputAutoUpdateOptions> currentInputAutoUpdateOption = null, Validator<double> validator = null, IMonteCarloPortfolio portfolio = null) where TView : class, IViewFor where TInstance : class {
            var fodder = new CompositeDisposable();
            
            // Without an explicit portfolio, the active portfolio of the current Monte Carlo app
            // is used, and it is read once when the binding is built.
            portfolio = portfolio ?? (ZenmeTixApp.CurrentMonteCarlo as IApp).Portfolios.Active as IMonteCarloPortfolio;

            // The selector is turned into a chain of member accesses and walked from the view to
            // reach the ProbabilisticInput control instance.
            TryGetValueForPropertyChain(out ProbabilisticInput pdi, view, inputSelector.Body.Rewrite().GetExpressionChain());
            // A new view model replaces any the control already had; disposing the returned object
            // does not restore the old one.
            pdi.ViewModel = new ProbabilisticInputViewModel(variableId, dataPath, portfolio, null, null, validator);
            
            // All optional signals, converters and the validator are handed to the control; null
            // means that setting was not supplied.
            pdi.InitializeWithSettings(
                propagateToSourceSignal,
                blockViewUpdatesSignal,
                conversionHint,
                vmToViewConverterOverride,
                viewToVmConverterOverride,
                viewTypeSignal,
                limitAutoCalculationOptionSignal,
                currentInputAutoUpdateOption,
                validator);

            // WhenAnyValue emits the current value on subscription; Skip(1) drops that first value
            // so the new view model's starting value is not written into the instance before the
            // instance has seeded it.
            pdi
                .WhenAnyValue(x => x.ViewModel.CurrentValue)
                .Skip(1)
                .BindTo(instance, propertySelector)
                .DisposeWith(fodder);

            // This direction emits immediately, so the control starts out showing the instance's
            // present value and then follows later changes to it.
            instance
                .WhenAnyValue(propertySelector)
                .BindTo(pdi, x => x.ViewModel.CurrentValue)
                .DisposeWith(fodder);

            // Disposing this stops both directions of the value binding.
            return fodder;
        }
    }
}
