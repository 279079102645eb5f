/*
 * Turns a variable, or its serialized data path, into a display label and a .NET numeric format
 * string. GetInfo serializes the variable's property expression, rooted at "Data", and reads the
 * zone id from the path. It then tries each function in infoFuncList in order. The first result
 * with a non-blank label and format wins. If none matches, the raw path is returned with format
 * "N0".
 */
using Humanizer;
using ZenmeTix.Extensions;
using ZenmeTix.MonteCarlo;
using ZenmeTix.Volumetrics.Models;
using ZenmeTix.Volumetrics.Models.Volume;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace ZenmeTix.Volumetrics.Wpf
{
    public static class VariablePresenter
    {
        public static VariablePresenterInfo GetInfo(IVariable variable, IProspect project)
        {
            string s = variable.PropertyExpression.ToSerializableString("Data");
            return GetInfo(s, project);
        }

        public static VariablePresenterInfo GetInfo(string dataPath, IProspect project)
        {
            Guid zoneId = DataPathHelper.GetZoneId(dataPath);
            IZone zone = project.Data.Zones[zoneId];
            // Order matters: an earlier function that claims a path hides any later one.
            foreach (Func<string, IZone, IProspect, VariablePresenterInfo> infoFunc in infoFuncList)
            {
                VariablePresenterInfo result = infoFunc(dataPath, zone, project);
                if (!string.IsNullOrWhiteSpace(result.Label)
                    && !string.IsNullOrWhiteSpace(result.DataFormatString))
                {
                    return result;
                }
            }
            // Fallback: the label is the raw data path and the value is formatted as a whole
            // number with group separators.
            return new VariablePresenterInfo(dataPath, "N0");
        }

        /// <summary>
        /// To support another kind of variable, append a function that returns
        /// VariablePresenterInfo.Null for paths it does not handle.
        /// </summary>
        private static List<Func<string, IZone, IProspect, VariablePresenterInfo>> infoFuncList
            = new List<Func<string, IZone, IProspect, VariablePresenterInfo>>()
            {
                GetRockVolumeInfo,
            };

        private static VariablePresenterInfo GetRockVolumeInfo(string dataPath, IZone playSegment, IProspect project)
        {
            // Only paths under this zone's NetRockVolume prefix are handled here. Any other path
            // returns Null, so GetInfo moves on to the next function.
            if (!dataPath.StartsWith(
                DataPathHelper.To<
                    NetRockVolumeModel>(
                    playSegment,
                    (x) => x.Volume.NetRockVolume)))
            {
                return VariablePresenterInfo.Null;
            }
            string propertyPath = DataPathHelper.GetPropertyName(dataPath);
            string propertyName = propertyPath;
            // Humanize with title casing splits PascalCase, so "PercentFill" becomes the label
            // "RockVolume", a newline, then "Percent Fill".
            string dataDisplayName = "RockVolume" + Environment.NewLine + propertyName.Humanize(Humanizer.LetterCasing.Title);
            // Ratio properties use "P2", which multiplies by 100 and keeps two decimals. For
            // example, 0.753 shows as about 75.30 %, with the exact form depending on culture.
            // Every other property uses "N0".
            if (propertyPath == ((Expression<Func<NetRockVolumeModel, double>>)(net => net.NetToGrossRatio)).PropertyName())
            {
                return new VariablePresenterInfo(dataDisplayName, "P2");
            }
            else if (propertyPath == ((Expression<Func<NetRockVolumeModel, double>>)(net => net.PercentFill)).PropertyName())
            {
                return new VariablePresenterInfo(dataDisplayName, "P2");
            }
            else if (propertyPath == ((Expression<Func<NetRockVolumeModel, double>>)(net => net.OilProportion)).PropertyName())
            {
                return new VariablePresenterInfo(dataDisplayName, "P2");
            }
            return new VariablePresenterInfo(dataDisplayName, "N0");
        }
    }

    public struct VariablePresenterInfo
    {
        public VariablePresenterInfo(string label, string dataFormatString)
        {
            Label = label;
            DataFormatString = dataFormatString;
        }

        /// <summary>
        /// GetInfo treats this null label and format as "no match" through its IsNullOrWhiteSpace
        /// checks.
        /// </summary>
        public static VariablePresenterInfo Null => new VariablePresenterInfo(null, null);

        public string Label { get; }

        public string DataFormatString { get; }
    }
}
