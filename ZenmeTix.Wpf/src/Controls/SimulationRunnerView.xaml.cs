/*
 * Connects a SimulationRunnerViewModel to its view once activated: a validated trial-count input,
 * the run, reset, pause and single-step buttons, the correlation toggle and the progress display.
 * It starts, stops and resets an elapsed-time control from the view model's churning and
 * change-permission flags, and it shows the aggregation message that matches the configured
 * option. Calculation errors, other simulator errors and invalid distributions are merged into one
 * text. That text is shown in an error callout and copied to the clipboard on request, with data
 * paths formatted by DataPathPrettifier.
 */
using System;
using System.Windows;
using System.Linq;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using System.Text;
using System.Collections.Generic;

namespace ZenmeTix.Wpf.Controls
{
    public partial class SimulationRunnerView : SimulationRunnerViewBase
    {
        public static readonly DependencyProperty BookNameProperty =
            DependencyProperty.Register("BookName", typeof(string), typeof(SimulationRunnerView), new PropertyMetadata("***BOOK***"));

        public string BookName
        {
            get { return (string)GetValue(BookNameProperty); }
            set { SetValue(BookNameProperty, value); }
        }


        public static readonly DependencyProperty AggregateStringProperty =
            DependencyProperty.Register("AggregateString", typeof(string), typeof(SimulationRunnerView), new PropertyMetadata("***PORTFOLIO AGGREGATE***"));

        public string AggregateString
        {
            get { return (string)GetValue(AggregateStringProperty); }
            set { SetValue(AggregateStringProperty, value); }
        }


        /// <summary>
        /// Inclusive upper bound for the trials input; the validator reads it on each check, so a
        /// later change affects the next validation.
        /// </summary>
        public static readonly DependencyProperty TrialCountLimitProperty =
            DependencyProperty.Register("TrialCountLimit", typeof(int), typeof(SimulationRunnerView), new PropertyMetadata(1000));

        public int TrialCountLimit
        {
            get { return (int)GetValue(TrialCountLimitProperty); }
            set { SetValue(TrialCountLimitProperty, value); }
        }


        public static readonly DependencyProperty ExtraContentProperty =
            DependencyProperty.Register("ExtraContent",
                                typeof(object),
                                typeof(SimulationRunnerView),
                                new PropertyMetadata(null));

        public object ExtraContent
        {
            get { return GetValue(ExtraContentProperty); }
            set { SetValue(ExtraContentProperty, value); }
        }

        /// <summary>
        /// Formats data paths in the error text. The constructor sets it to return each path
        /// unchanged, and it must not be null when invalid entries are reported.
        /// </summary>
        public Func<string, string> DataPathPrettifier
        {
            get;
            set;
        }


        public SimulationRunnerView()
        {
            InitializeComponent();
            DataPathPrettifier = x => x;

            this.WhenActivated(disposables =>
            {
                // Making the view model the DataContext lets XAML bindings inside the control
                // resolve against it.
                this.WhenAnyValue(v => v.ViewModel)
                    .BindTo(this, v => v.DataContext)
                    .DisposeWith(disposables);

                // WhenAnyValue emits the current ViewModel at once, so validation runs on
                // activation and again whenever a new view model is assigned.
                this.WhenAnyValue(v => v.ViewModel)
                    .ToUnit()
                    .InvokeCommand(this, v => v.ViewModel.Validate)
                    .DisposeWith(disposables);

                // Input is accepted only from 0 to TrialCountLimit inclusive; with the default
                // limit, 1000 passes and 1001 fails.
                this.BindTextInput(
                    ViewModel,
                    vm => vm.Trials,
                    v => v.TrialsInput.Text,
                    validator: x => ValidationHelper.Initialize(x)
                                            .IsGreaterThanOrEqualTo(0)
                                            .IsLessThanOrEqualTo(TrialCountLimit)
                                            .Validate())
                    .DisposeWith(disposables);

                // The input is disabled while AllowChanges is false; the tooltip below explains
                // why.
                this.OneWayBind(ViewModel, vm => vm.AllowChanges, v => v.TrialsInput.IsEnabled)
                   .DisposeWith(disposables);

                // Dynamically adjust the tooltip to explain why the user is not allowed
                // to change the number of trials.
                this.OneWayBind(ViewModel,
                                vm => vm.AllowChanges,
                                v => v.TrialsInput.ToolTip,
                                x => (x ? null
                                        : "You must reset the simulation to change the number of trials."))
                   .DisposeWith(disposables);

                this.BindCommand(ViewModel,
                                 vm => vm.ValidateThenRun,
                                 v => v.RunButton)
                   .DisposeWith(disposables);
                this.BindCommand(ViewModel,
                                 vm => vm.ScheduleReset,
                                 v => v.ResetButton)
                   .DisposeWith(disposables);
                this.BindCommand(ViewModel,
                                 vm => vm.SchedulePause,
                                 v => v.PauseButton)
                   .DisposeWith(disposables);
                this.BindCommand(ViewModel,
                                 vm => vm.ValidateThenSingleStep,
                                 v => v.SingleStepButton)
                   .DisposeWith(disposables);

                // This binding is two-way, so the toggle both shows and sets whether correlations
                // are enabled.
                this.Bind(ViewModel,
                          vm => vm.CorrelationsAreEnabled,
                          v => v.CorrelationGlobalToggle.IsChecked)
                   .DisposeWith(disposables);


                this.OneWayBind(ViewModel,
                                vm => vm.Progress,
                                v => v.SimulationProgress.Value)
                   .DisposeWith(disposables);

                // The trial counter stays collapsed while Progress is zero or less.
                this.OneWayBind(ViewModel,
                                vm => vm.Progress,
                                v => v.CurrentTrial.Visibility,
                                x => (x > 0 ? Visibility.Visible : Visibility.Collapsed))
                   .DisposeWith(disposables);

                this.OneWayBind(ViewModel,
                                vm => vm.CurrentTrialNumber,
                                v => v.CurrentTrial.Text)
                   .DisposeWith(disposables);

                // Only a change of the aggregation option triggers this, including its value at
                // activation; a change in the active portfolio's book count alone does not refresh
                // the messages.
                this.WhenAnyValue(x => x.ViewModel.Config.AggregationOption)
                    .Subscribe(x => adjustAggregationMessageVisibility(x))
                    .DisposeWith(disposables);


                // Run and pause the elapsed-time control based upon the simulation engine.
                this.WhenAnyValue(x => x.ViewModel.IsChurning)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(ElapsedTime, x => x.Start)
                    .DisposeWith(disposables);
                // Together with the start branch above, every value of IsChurning drives exactly
                // one of Start or Stop; an initial false on activation also calls Stop.
                this.WhenAnyValue(x => x.ViewModel.IsChurning)
                    .Where(x => !x)
                    .ToUnit()
                    .InvokeCommand(ElapsedTime, x => x.Stop)
                    .DisposeWith(disposables);
                // Reset is independent of Start and Stop. It fires when AllowChanges is true at
                // activation and each time it turns true again.
                this.WhenAnyValue(x => x.ViewModel.AllowChanges)
                    .Where(x => x)
                    .ToUnit()
                    .InvokeCommand(ElapsedTime, x => x.Reset)
                    .DisposeWith(disposables);


                // Each later subscription sees all three values together; Replay(1).RefCount()
                // shares one upstream subscription between the error text, callout visibility and
                // clipboard pipelines instead of opening one per subscriber.
                var messages = this.WhenAnyValue(x => x.ViewModel.CalculationException,
                                                 x => x.ViewModel.OtherSimulatorException,
                                                 x => x.ViewModel.InvalidDistributions,
                                                 (calcEx, otherEx, invalidDistribs) => new
                                                 {
                                                     calcEx, otherEx, invalidDistribs
                                                 })
                                   .Replay(1).RefCount();

                // The text is updated only while at least one error is present, so after errors
                // clear the block keeps the last message while the callout below collapses.
                messages.Where(x => x.calcEx != null || x.otherEx != null || (x.invalidDistribs?.Any() ?? false))
                        .Select(x => craftErrorText(x.calcEx, x.otherEx, x.invalidDistribs))
                        .BindTo(this, v => v.ErrorsTextBlock.Text)
                        .DisposeWith(disposables);

                // Uses the same test as the text filter, with a null distribution list counting as
                // no errors.
                messages.Select(x => x.calcEx != null || x.otherEx != null || (x.invalidDistribs?.Any() ?? false))
                        .Select(shouldBeVisible => shouldBeVisible ? Visibility.Visible : Visibility.Collapsed)
                        .BindTo(this, x => x.ErrorCallout.Visibility)
                        .DisposeWith(disposables);


                // Only the command is bound to the button here. The following subscription pairs
                // each result of the command with the latest message triple, which Replay(1) makes
                // available at once.
                this.BindCommand(ViewModel,
                                 vm => vm.CopyError,
                                 view => view.CopyErrorButton)
                   .DisposeWith(disposables);

                // Bind the copy error button to put data into the clipboard when invoked.
                this.WhenAnyObservable(x => x.ViewModel.CopyError)
                    .WithLatestFrom(messages, (_, x) => x)
                    .Subscribe(x => Clipboard.SetText(craftErrorText(x.calcEx, x.otherEx, x.invalidDistribs)))
                    .DisposeWith(disposables);
            });
        }


        // This method is responsible for dynamically changing the messaging criteria to include the proper
        // book or portfolio name when the user toggles between the two.
        private void adjustAggregationMessageVisibility(AggregationOptions option)
        {
            // If there is only 1 book in this portfolio, we won't even bother displaying the pertinent message.
            if (ZenmeTixApp.Current.Portfolios.Active?.Data.Books != null &&
                ZenmeTixApp.Current.Portfolios.Active.Data.Books.Count() < 2)
            {
                // Hidden rather than Collapsed keeps the layout space of the three messages.
                SimulatingAllTextBlock.Visibility = Visibility.Hidden;
                SimulatingAsChanceWeightedText.Visibility = Visibility.Hidden;
                SimulatingAsScenariosText.Visibility = Visibility.Hidden;
                return;
            }

            // Also reached when no portfolio is active or its book list is null. Exactly one
            // message is shown for the three listed options; any other value leaves the current
            // visibilities unchanged.
            switch (option)
            {
                case AggregationOptions.Both:
                    SimulatingAllTextBlock.Visibility = Visibility.Visible;
                    SimulatingAsChanceWeightedText.Visibility = Visibility.Hidden;
                    SimulatingAsScenariosText.Visibility = Visibility.Hidden;
                    break;
                case AggregationOptions.ChanceWeighted:
                    SimulatingAllTextBlock.Visibility = Visibility.Hidden;
                    SimulatingAsChanceWeightedText.Visibility = Visibility.Visible;
                    SimulatingAsScenariosText.Visibility = Visibility.Hidden;
                    break;
                case AggregationOptions.Scenarios:
                    SimulatingAllTextBlock.Visibility = Visibility.Hidden;
                    SimulatingAsChanceWeightedText.Visibility = Visibility.Hidden;
                    SimulatingAsScenariosText.Visibility = Visibility.Visible;
                    break;
            }
        }


        // Merely put the various error texts into a StringBuilder and aggregate them.
        private string craftErrorText(SimulationException calculationException,
                                      Exception otherSimulationException,
                                      IEnumerable<SimulationRunnerViewModel.ValidationWrapper> invalidDistributions)
        {
            var builder = new StringBuilder();

            if (calculationException != null)
            {
                // A calculation error reports the trial it failed in, its message, a blank line
                // and then the full exception text with its stack trace.
                builder.AppendLine($"Error in trial #{calculationException.StateWhenErrored.Trial}");
                builder.AppendLine(calculationException.Message);
                builder.AppendLine();
                builder.Append(calculationException.ToString());
            }

            if (otherSimulationException != null)
            {
                builder.AppendLine("Unrecoverable Simulation Error");
                builder.AppendLine(otherSimulationException.ToString());
            }

            if (invalidDistributions != null)
            {
                // Each wrapper with a Mapping gives one line: the prettified property and then the
                // validation message, such as "• Rate:  must be positive" with the default
                // prettifier. A wrapper with both Mapping and Correlation is listed in both
                // sections, and one with neither is listed in neither.
                if (invalidDistributions.Where(x => x.Mapping != null).Any())
                {
                    builder.AppendLine("There are invalid distributions:");

                    foreach (var wrapper in invalidDistributions.Where(x => x.Mapping != null))
                    {
                        builder.AppendLine("• " + DataPathPrettifier(wrapper.Mapping.Property) + ":  " +
                                           wrapper.ValidationResult.Message);
                    }
                }
            }

            if (invalidDistributions != null)
            {
                if (invalidDistributions.Where(x => x.Correlation != null).Any())
                {
                    builder.AppendLine("There are invalid correlations:");

                    foreach (var wrapper in invalidDistributions.Where(x => x.Correlation != null))
                    {
                        builder.AppendLine($"• {wrapper.ValidationResult.Message}. For the correlation that includes the following properties:");

                        // Each correlation line is followed by one indented line per parameter
                        // data path.
                        foreach (var correlation in wrapper.Correlation.Parameters)
                        {
                            builder.AppendLine("   - " + DataPathPrettifier(correlation.DataPath));
                        }
                    }
                }
            }

            // Empty when all three inputs are null or when the list has no wrapper with a Mapping
            // or Correlation.
            return builder.ToString();
        }
    }
}
