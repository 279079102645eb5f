/*
 * Turns an area-vs-depth model into rows of top area and depth, base area and depth, and volume.
 * The model is calculated once in the constructor, then its top and base reservoir points and its
 * integrated volumes are copied into rows by index. The number of rows equals the longest of the
 * three series, and fields of a shorter series stay 0 in the rows it does not reach.
 */
using ZenmeTix.Volumetrics.Models.Util;
using ZenmeTix.Volumetrics.Models.Volume;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public class MethodGRVViewModel : ReactiveObject
    {
        public List<MethodGRV> GRVs { get; set; } = new List<MethodGRV>();


        /// <summary>
        /// Constructor
        /// </summary>
        public MethodGRVViewModel(AreaVsDepthRockVolumeModel model)
        {
            Model = model;

            // The calculation runs before the volumes are read, and the calculated model stays
            // reachable through Model.
            Model.Calculate();

            var depths = Model.GetIntegratedReservoirVolumes();

            //Need to fill GRVs up to the proper number of grvs
            for (int i = 0; i < Math.Max(Model.TopReservoir.Count, Math.Max(Model.BaseReservoir.Count, depths.Count)); i++)
            {
                // Example: 2 top points, 4 base points and 3 volumes give 4 rows; rows 2 and 3
                // have zero top values and row 3 has GRV 0.
                GRVs.Add(new MethodGRV());
            }

            for (int i = 0; i < Model.TopReservoir.Count; i++)
            {
                GRVs[i].TopArea = Model.TopReservoir[i].Area;
                GRVs[i].TopDepth = Model.TopReservoir[i].Depth;
            }

            for (int i = 0; i < Model.BaseReservoir.Count; i++)
            {
                GRVs[i].BaseArea = Model.BaseReservoir[i].Area;
                GRVs[i].BaseDepth = Model.BaseReservoir[i].Depth;
            }

            for (int i = 0; i < depths.Count; i++)
            {
                GRVs[i].GRV = depths[i];
            }
        }

        public AreaVsDepthRockVolumeModel Model { get; set; }
    }

    public class MethodGRV
    {
        public double TopArea { get; set; }
        public double TopDepth { get; set; }
        public double BaseArea { get; set; }
        public double BaseDepth { get; set; }
        public double GRV { get; set; }
    }
}
