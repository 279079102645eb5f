/*
 * Holds a top area and depth plus a base area and depth as four observable values. Every setter
 * goes through MutateAndNotify with RaisePropertyChanged, so both constructors and Copy fill the
 * object through the same notifying path that later edits use.
 */
using ZenmeTix.Extensions;
using System;
using System.ComponentModel;

namespace ZenmeTix.Volumetrics.Models.Volume
{
    public class AvDAreaDepthPairSet : INotifyPropertyChanged
    {
    	private double _area1;
    	/// <summary>
    	/// Top area value of the pair.
    	/// </summary>
    	[DisplayName("Top Area")]
    	public double Area1
    	{
    		get => _area1; 
    		set => this.MutateAndNotify(ref _area1, value, RaisePropertyChanged);
    	}

    	private double _depth1;
    	/// <summary>
    	/// Top depth value of the pair.
    	/// </summary>
    	[DisplayName("Top Depth")]
    	public double Depth1
    	{
    		get => _depth1; 
    		set => this.MutateAndNotify(ref _depth1, value, RaisePropertyChanged);
    	}

    	private double _area2;
    	/// <summary>
    	/// Base area value of area-depth pair.
    	/// </summary>
    	[DisplayName("Base Area")]
    	public double Area2
    	{
    		get => _area2; 
    		set => this.MutateAndNotify(ref _area2, value, RaisePropertyChanged);
    	}

    	private double _depth2;
    	/// <summary>
    	/// Base depth value of area-depth pair.
    	/// </summary>
    	[DisplayName("Base Depth")]
    	public double Depth2
    	{
    		get => _depth2; 
    		set => this.MutateAndNotify(ref _depth2, value, RaisePropertyChanged);
    	}

        /// <summary>
        /// Parameters arrive as top area, top depth, base area, base depth, but are assigned in the
        /// order Area1, Area2, Depth1, Depth2, which is the order any notifications reach
        /// subscribers.
        /// </summary>
        public AvDAreaDepthPairSet(double area1, double depth1, double area2, double depth2)
        {
            Area1 = area1;
            Area2 = area2;
            Depth1 = depth1;
            Depth2 = depth2;
        }

        /// <summary>
        /// Sets all four values to zero through the setters, matching the defaults the fields
        /// already hold.
        /// </summary>
        public AvDAreaDepthPairSet()
        {
            Area1 = 0.0;
            Area2 = 0.0;
            Depth1 = 0.0;
            Depth2 = 0.0;
        }

        /// <summary>
        /// Starts from the parameterless constructor and then copies each of the four values; the
        /// copy has its own PropertyChanged event with no handlers attached.
        /// </summary>
        public AvDAreaDepthPairSet Copy()
        {
            AvDAreaDepthPairSet avdCopy = new AvDAreaDepthPairSet();

            avdCopy.Area1 = this.Area1;
            avdCopy.Depth1 = this.Depth1;
            avdCopy.Area2 = this.Area2;
            avdCopy.Depth2 = this.Depth2;

            return avdCopy;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => args => PropertyChanged?.Invoke(this, args);
    }

}
