/*
 * Declares an abstract ColumnCommand subtype that has only a protected constructor and no members
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using Xceed.Wpf.DataGrid.Automation;

namespace Xceed.Wpf.DataGrid
{
  internal abstract class ColumnGroupCommand : ColumnCommand
  {
    protected ColumnGroupCommand()
    {
    }
  }
}
