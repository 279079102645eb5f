namespace ZenmeTix.Wpf
{
    public partial struct ParameterInfo
    {
        /// <summary>
        /// dataPathPattern holds a {0} placeholder for the book's index, filled in by the
        /// parameter service; without a unit the parameter has the empty unit.
        /// </summary>
        public ParameterInfo(string codeName, string displayName, string shortDisplayName, string description,
                             string dataPathPattern, string numberFormat = null, UnitOfMeasurement? unitOfMeasurement = null)
        {
            CodeName = codeName;
            DisplayName = displayName;
            ShortDisplayName = shortDisplayName;
            Description = description;
            DataPathPattern = dataPathPattern;
            NumberFormat = numberFormat;
            UnitOfMeasurement = unitOfMeasurement ?? UnitOfMeasurement.Empty;
        }
    }
}
