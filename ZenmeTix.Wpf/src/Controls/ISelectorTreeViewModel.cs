using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using ReactiveUI;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// The view for this VM must use a <see cref="Selector"/> as the presentational control, and should bind to 
    /// <see cref="ISelectorViewModel.ItemVMs"/>.
    /// </summary>
    public interface ISelectorTreeViewModel : ISelectorViewModel
    {
        /// <summary>
        /// Tree shown by the view, separate from the flat ItemVMs list.
        /// </summary>
        IEnumerable VisualTree { get; }
        /// <summary>
        /// When true, the view rebuilds its tree.
        /// </summary>
        bool ShouldResetVisualTree { get; set; }
        void ExpandSubTree();
        void CollapseSubTree();
        /// <summary>
        /// Selects or deselects this node and everything beneath it.
        /// </summary>
        void SelectSubTree();
        void DeselectSubTree();
    }
}
