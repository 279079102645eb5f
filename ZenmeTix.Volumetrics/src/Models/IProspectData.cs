/*
 * Input data for one prospect: its zones, metadata, date, text inputs, stratigraphic levels,
 * segments and wells, the shared chance tree, chance dependence settings and dependence-derived
 * values, plus portfolio and APPRA data. The data can be validated, carries notes and can be
 * copied by value as portfolio data.
 */
using System;
using System.Collections.Generic;
using ZenmeTix.Utility;
using ZenmeTix.Volumetrics.Models.Options;

namespace ZenmeTix.Volumetrics.Models
{
    public interface IProspectData : IPortfolioData<IZone>, IPortfolioData, IHasNotes, IValidatable, ICopiesByValue<IPortfolioData<IZone>>, IHasZones
    {
        /// <summary>
        /// Redeclares IHasZones.Zones with the same type, so one implementation property can serve
        /// both interface views.
        /// </summary>
        IZoneCollection Zones
        {
            get;
        }

        IProspectMetadata Metadata
        {
            get;
        }

        DateTime Date
        {
            get;
            set;
        }

        ProspectTextInputsModel ProspectTextInputs
        {
            get;
            set;
        }

        List<StratigraphicLevelModel> StratigraphicLevels
        {
            get;
            set;
        }

        List<ProspectSegmentModel> ProspectSegments
        {
            get;
            set;
        }

        List<WellModel> Wells
        {
            get;
            set;
        }

        /// <summary>
        /// SharedChance is a two-level aggregate of simple chances, the same shape as the chance
        /// templates in IAppConfig.
        /// </summary>
        AggregateChance<AggregateChance<SimpleChance>> SharedChance
        {
            get;
            set;
        }

        ProductTypes.ChanceDependence ProspectChanceDependence
        {
            get;
            set;
        }

        double ProspectVariableChanceDependence
        {
            get;
            set;
        }

        double DependenceValue
        {
            get;
            set;
        }

        List<double> ComponentDependenceValues
        {
            get;
            set;
        }

        /// <summary>
        /// Both component dependence lists are plain mutable lists, and nothing in this interface
        /// ties their lengths together.
        /// </summary>
        List<double> ComponentDependenceResults
        {
            get;
            set;
        }

        double ComponentImpliedSharedChance
        {
            get;
            set;
        }

        double ProspectAggregateChance
        {
            get;
            set;
        }

        double NumberOfGamblersRuinTrials
        {
            get;
            set;
        }

        ProspectPortfolioRAData PortfolioRAData
        {
            get;
            set;
        }

        ProspectAppraData AppraData
        {
            get;
            set;
        }
    }
}
