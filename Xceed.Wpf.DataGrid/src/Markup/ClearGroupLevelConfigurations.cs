/*
 * Placeholder type that markup can still name. Its Obsolete flag is set to error, so any code that
 * uses it fails to compile.
 */
using System;
using System.ComponentModel;

namespace Xceed.Wpf.DataGrid.Markup
{
  [EditorBrowsable( EditorBrowsableState.Never )]
  [Obsolete( "The ClearGroupLevelConfigurations class is obsolete.", true )]
  public sealed class ClearGroupLevelConfigurations : GroupLevelConfiguration
  {
    // Dummy class for markup compatibility
  }
}
