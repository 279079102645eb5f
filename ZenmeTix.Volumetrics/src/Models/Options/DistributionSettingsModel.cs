/*
 * Holds the Monte Carlo distribution options as a bindable settings object. Every property setter
 * hands its backing field by reference, the new value and the RaisePropertyChanged delegate to
 * MutateAndNotify, and that delegate forwards the arguments to the PropertyChanged event. The five
 * enum-typed properties carry StringEnumConverter, so Json.NET writes them by member name. Copy
 * rebuilds an instance through the same setters, and because every field is a bool or an enum, the
 * copy shares no state with the source.
 */
using System;
using System.ComponentModel;
using ZenmeTix.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ZenmeTix.Wpf.Controls;

namespace ZenmeTix.Volumetrics.Models.Options
{
  public class DistributionSettingsModel : INotifyPropertyChanged, ICopiesByValue<DistributionSettingsModel>
  {
    private ClippingType _ClippingType;
    /// <summary>
    /// Initialized fields set a new instance's defaults, and the rest start at false or at the
    /// enum's zero value.
    /// </summary>
    private DistributionLimitOptions _DistributionLimitOption = DistributionLimitOptions.ReadWriteMinMaxAndLimitToP99andP01;
    private bool _AllowNumericalClipping = false;
    private DistributionMeanType _DistributionMean = DistributionMeanType.AverageBetweenP99_P01;
    private bool _IsViewTypeExpanded;
    private bool _CorrelationsAreEnabled = false;
    private RandomNumberSequenceGenerationOptions _RandomNumberSequenceOption;
    private CurrentInputAutoUpdateOptions _CurrentInputAutoUpdateOption = CurrentInputAutoUpdateOptions.UpdateToMeanOnStatisticsChange;
    private bool _ShowStandardDeviation;

    /// <summary>
    /// This is serialized as the member name, so renaming an enum member changes the JSON text, and
    /// older text naming the old member no longer matches.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public ClippingType ClippingType
    {
      get => _ClippingType;
      set => this.MutateAndNotify(ref _ClippingType, value, RaisePropertyChanged);
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public DistributionLimitOptions DistributionLimitOption
    {
      get => _DistributionLimitOption;
      set => this.MutateAndNotify(ref _DistributionLimitOption, value, RaisePropertyChanged);
    }

    public bool AllowNumericalClipping
    {
      get => _AllowNumericalClipping;
      set => this.MutateAndNotify(ref _AllowNumericalClipping, value, RaisePropertyChanged);
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public DistributionMeanType DistributionMean
    {
      get => _DistributionMean;
      set => this.MutateAndNotify(ref _DistributionMean, value, RaisePropertyChanged);
    }

    public bool IsViewTypeExpanded
    {
      get => _IsViewTypeExpanded;
      set => this.MutateAndNotify(ref _IsViewTypeExpanded, value, RaisePropertyChanged);
    }

    public bool CorrelationsAreEnabled
    {
      get => _CorrelationsAreEnabled;
      set => this.MutateAndNotify(ref _CorrelationsAreEnabled, value, RaisePropertyChanged);
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public RandomNumberSequenceGenerationOptions RandomNumberSequenceOption
    {
      get => _RandomNumberSequenceOption;
      set => this.MutateAndNotify(ref _RandomNumberSequenceOption, value, RaisePropertyChanged);
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public CurrentInputAutoUpdateOptions CurrentInputAutoUpdateOption
    {
      get => _CurrentInputAutoUpdateOption;
      set => this.MutateAndNotify(ref _CurrentInputAutoUpdateOption, value, RaisePropertyChanged);
    }

    public bool ShowStandardDeviation
    {
      get => _ShowStandardDeviation;
      set => this.MutateAndNotify(ref _ShowStandardDeviation, value, RaisePropertyChanged);
    }

    /// <summary>
    /// The new instance has no PropertyChanged subscribers yet, so the setters below notify nobody.
    /// A property added to the class must also be added here, or the copy keeps its default.
    /// </summary>
    public DistributionSettingsModel Copy()
    {
      return new DistributionSettingsModel
      {
        ClippingType = ClippingType,
        DistributionLimitOption = DistributionLimitOption,
        AllowNumericalClipping = AllowNumericalClipping,
        DistributionMean = DistributionMean,
        IsViewTypeExpanded = IsViewTypeExpanded,
        CorrelationsAreEnabled = CorrelationsAreEnabled,
        RandomNumberSequenceOption = RandomNumberSequenceOption,
        CurrentInputAutoUpdateOption = CurrentInputAutoUpdateOption,
        ShowStandardDeviation = ShowStandardDeviation
      };
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Each read of this property yields a fresh delegate that captures this. The null-conditional
    /// call makes raising with no subscribers a no-op.
    /// </summary>
    protected Action<PropertyChangedEventArgs> RaisePropertyChanged => args =>
    {
      PropertyChanged?.Invoke(this, args);
    };
  }
}
