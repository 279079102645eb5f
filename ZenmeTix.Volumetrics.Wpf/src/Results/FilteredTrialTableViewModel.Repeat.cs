/*
 * Declares two private fields, a ResultsSelectionItem and an integer, on the partial ReactiveUI
 * view model; nothing here reads or writes them.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZenmeTix.DataGrid;
using POCOClassGenerator;
using ReactiveUI;

namespace ZenmeTix.Volumetrics.Wpf.Views.Results;

public partial class FilteredTrialTableViewModel : ReactiveObject
{
    private ResultsSelectionItem _SelectedResult;
    private int _UpdateColumns;
}
