/*
 * Builds grid rows from an area-vs-depth model. The constructor runs the model's calculation, then
 * copies the top and base reservoir points and the integrated volumes into rows by shared index.
 * The row count is the largest of the three counts, and row i pairs the i-th top point, i-th base
 * point and i-th volume without checking that their depths line up.
 */
using ZenmeTix.Volumetrics.Models.Volume;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace ZenmeTix.Volumetrics.Wpf.Views.RockVolume.AvD
{
    public class IntegratedGRVsViewModel : ReactiveObject
    {
        public List<IntegratedGRV> GRVs { get; set; } = new List<IntegratedGRV>();


        /// <summary>
        /// Constructor
        /// </summary>
        public IntegratedGRVsViewModel(AreaVsDepthRockVolumeModel model)
        {
            Model = model;

            // The calculation runs before the volumes are read, on the same model instance kept in
            // Model.
            Model.Calculate();

            var depths = Model.GetIntegratedReservoirVolumes();

            //Need to fill GRVs up to the proper number of grvs
            for (int i = 0; i < Math.Max(Model.TopReservoir.Count, Math.Max(Model.BaseReservoir.Count, depths.Count)); i++)
            {
                // Example: 5 top points, 3 base points and 4 volumes give 5 rows; rows 3 and 4
                // keep zero base area and depth, and row 4 keeps GRV 0.
                GRVs.Add(new IntegratedGRV());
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

    public class IntegratedGRV
    {
        public double TopArea { get; set; }
        public double TopDepth { get; set; }
        public double BaseArea { get; set; }
        public double BaseDepth { get; set; }
        public double GRV { get; set; }
    }
}
