using ZenmeTix.Volumetrics.Models;
using ReactiveUI;
using ReactiveUI.Legacy;

namespace ZenmeTix.Volumetrics.Wpf.Views.Chance
{
    /// <summary>
    /// Immutable pair of a label and the line view model it shows.
    /// </summary>
    public class ChanceLineItem
    {
        public ChanceLineItem(string name, VariableChanceLineViewModel vm)
        {
            Name = name;
            ViewModel = vm;
        }

        /// <summary>
        /// The text for the label of the line.
        /// </summary>
        public string Name
        {
            get;
        }

        /// <summary>
        /// The view model that the viewer should use.
        /// </summary>
        public VariableChanceLineViewModel ViewModel
        {
            get;
        }

        

    }
}
