/*
 * Event data that carries a single SelectionInfo, set in the constructor and read-only outside the
 * class.
 */
using System;

namespace Xceed.Wpf.DataGrid
{
  internal class SelectionChangedInternalEventArgs : EventArgs
  {
    internal SelectionChangedInternalEventArgs( SelectionInfo selectionInfo )
    {
      this.SelectionInfo = selectionInfo;
    }

    internal SelectionInfo SelectionInfo { get; private set; }
  }
}
