using System.Linq;
using ZenmeTix.Utility;

namespace ZenmeTix.MonteCarlo
{
    public partial class CorrelationList
    {
        /// <summary>
        /// A new list holding a copy of each correlation, enabled as this one is.
        /// </summary>
        public CorrelationList Copy()
        {
            return new CorrelationList(this.Select(x => x?.Copy())) { IsEnabled = IsEnabled };
        }
    }
}
