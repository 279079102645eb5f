/*
 * Supplies this theme dictionary's base URI, built from the assembly that declares it. The URI is
 * computed once and cached in a static field shared by every instance.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Xceed.Wpf.Controls.Markup;

namespace Xceed.Wpf.DataGrid.Markup
{
  [Browsable( false )]
  [EditorBrowsable( EditorBrowsableState.Never )]
  public sealed class DataGridThemeResourceDictionary : SharedThemeResourceDictionary
  {
    protected override Uri GetBaseUri()
    {
      if( s_baseUri == null )
      {
        Uri computedBaseUri = base.CreateBaseUri( this.GetType().Assembly );
        // CompareExchange stores the computed Uri only if no thread has stored one first. A racing
        // thread's duplicate is discarded, so every caller returns the same stored instance.
        Interlocked.CompareExchange( ref s_baseUri, computedBaseUri, null );
      }

      return s_baseUri;
    }

    private static Uri s_baseUri;
  }
}
