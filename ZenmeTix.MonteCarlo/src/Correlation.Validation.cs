namespace ZenmeTix.MonteCarlo
{
    using System.Collections.Generic;
    using ZenmeTix.Utility;

    public partial class Correlation
    {
        /// <summary>
        /// The matrix must be square, hold one row per correlated parameter and form a valid
        /// correlation matrix (see <see cref="IsInternallyConsistent"/>).
        /// </summary>
        public ValidationResult Validate()
        {
            var messages = new List<string>();

            if (CorrelationMatrix == null)
            {
                messages.Add("The correlation matrix is missing.");
                return messages.ToValidationResult();
            }

            if (CorrelationMatrix.RowCount != CorrelationMatrix.ColumnCount
                || CorrelationMatrix.RowCount != (Parameters?.Count ?? 0))
            {
                messages.Add("The correlation matrix does not match the correlated parameters.");
            }
            else if (!IsInternallyConsistent)
            {
                messages.Add("Correlation is not internally consistent");
            }

            return messages.ToValidationResult();
        }
    }
}
