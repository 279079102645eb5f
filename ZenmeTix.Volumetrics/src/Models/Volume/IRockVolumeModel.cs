/*
 * Rock volume contract holding an oil proportion with its P99 to P01 percentiles, mean and P10/P90
 * ratio, read-only net, net oil and net gas rock volumes, a complex trap model and a comparability
 * flag. It notifies property changes and can copy itself.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace ZenmeTix.Volumetrics.Models.Volume
{
    public interface IRockVolumeModel : INotifyPropertyChanged
    {
        double OilProportion
        {
            get;
            set;
        }

        double OilPropP99
        {
            get;
            set;
        }

        double OilPropP90
        {
            get;
            set;
        }

        double OilPropP50
        {
            get;
            set;
        }

        double OilPropP10
        {
            get;
            set;
        }

        double OilPropP01
        {
            get;
            set;
        }

        double OilPropMean
        {
            get;
            set;
        }

        double OilPropP10P90Ratio
        {
            get;
            set;
        }

        /// <summary>
        /// The three net volumes have no setters and are excluded from Json, so they are not
        /// persisted through this interface.
        /// </summary>
        [JsonIgnore]
        double NetRockVolume
        {
            get;
        }

        [JsonIgnore]
        double NetOilRockVolume
        {
            get;
        }

        [JsonIgnore]
        double NetGasRockVolume
        {
            get;
        }

        IRockVolumeModel Copy();

        ComplexTrapModel ComplexTrap
        {
            get;
        }

        bool IsComparable
        {
            get;
            set;
        }
    }
}
