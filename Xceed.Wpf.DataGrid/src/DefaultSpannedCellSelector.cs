/*
 * Decides whether adjacent spanned-cell fragments merge and which content the merged cell shows.
 * Two fragments merge only when both are non-null, they share a DataGridContext or the constructor
 * allowed mixing contexts, and their contents are equal under the default comparer, so 3 and 3
 * merge but "3" and 3 don't.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.DataGrid
{
	internal sealed class DefaultSpannedCellSelector : SpannedCellSelector 
	{
		private readonly bool m_canMergeMultipleContexts;

		internal DefaultSpannedCellSelector( bool canMergeMultipleContexts )
		{
			m_canMergeMultipleContexts = canMergeMultipleContexts;
		}

		protected internal override bool CanMergeMultipleContexts
		{
			get
			{
				return m_canMergeMultipleContexts;
			}
		}

    public override bool CanMerge( SpannedCellFragment x, SpannedCellFragment y )
    {
		  if( x == null || y == null )
		  {
		    return false;
		  }
		  if( x.DataGridContext != y.DataGridContext && ! CanMergeMultipleContexts )
		  {
		    return false;
		  }
		  return EqualityComparer<object>.Default.Equals( x.Content, y.Content );
		}

    public override object SelectContent( IEnumerable<SpannedCellFragment> fragments )
    {
	    // A null or empty sequence yields null content.
	    var first = ( fragments != null ) ? fragments.FirstOrDefault() : null;

	    if( first != null )
      {
        return first.Content;
      }

      return null;
    }
  }
}
