using System;

namespace ZenmeTix.MonteCarlo
{
    public static class TrialDataStorageRestore
    {
        /// <summary>
        /// Writes the value stored for the property at the given index (0: the state stored on
        /// reset) back into the property. False when the storage holds no such value or it cannot
        /// be written.
        /// </summary>
        public static bool TryRestoreState(this IReadOnlyTrialDataStorage storage, ITrackedProperty property, int index = 0)
        {
            if (storage == null || property == null || index < 0)
            {
                return false;
            }

            try
            {
                var states = storage.GetTrialData<object>(property.Instance, property.PropertyExpression);
                if (index >= states.Count)
                {
                    return false;
                }

                property.SetToValue(states[index]);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
