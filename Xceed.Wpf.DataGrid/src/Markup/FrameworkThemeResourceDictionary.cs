/*
 * Theme resource dictionary variant whose base URI override always returns null, so it supplies no
 * assembly-derived base address.
 */
using System;
using System.ComponentModel;
using Xceed.Wpf.Controls.Markup;

namespace Xceed.Wpf.DataGrid.Markup
{
  [Browsable( false )]
  [EditorBrowsable( EditorBrowsableState.Never )]
  public sealed class FrameworkThemeResourceDictionary : SharedThemeResourceDictionary
  {
    protected override Uri GetBaseUri()
    {
      return null;
    }
  }
}
