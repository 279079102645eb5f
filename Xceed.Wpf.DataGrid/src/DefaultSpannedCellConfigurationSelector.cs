/*
 * Chooses the display settings for a cell that spans several fragments. SelectConfiguration walks
 * the fragments' cells and checks whether every cell shares the same content template, template
 * selector and string format, and holds content compatible in type with the spanned content. If
 * so, it copies those three values into a new configuration. If they differ, or all three are
 * null, it falls back to the template GenericContentTemplateSelector picks for the content against
 * the container given to the constructor, and returns null when that gives nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.DataGrid
{
  internal sealed class DefaultSpannedCellConfigurationSelector : SpannedCellConfigurationSelector
	{
		private readonly DependencyObject m_container;

    internal DefaultSpannedCellConfigurationSelector(DependencyObject container)
		{
			m_container = container;
		}

    public override ISpannedCellConfiguration SelectConfiguration( object content, IEnumerable<SpannedCellFragment> fragments )
		{
			SpannedCellConfiguration config = null;

      if( fragments != null )
      {
        using( var e = fragments.GetEnumerator() )
        {
          if( e.MoveNext() )
          {
            Cell cell = e.Current.Cell;
            DataTemplate contentTemplate = null;
            DataTemplateSelector contentTemplateSelector = null;
            string stringFormat = null;

            // The first cell supplies the reference values; if its content type doesn't match,
            // nothing is copied and only the fallback can apply.
            if( IsSameContentType( content, cell.Content ) )
            {
              contentTemplate = cell.CoercedContentTemplate;
              contentTemplateSelector = cell.ContentTemplateSelector;
              stringFormat = cell.ContentStringFormat;

              while( e.MoveNext() )
              {
                cell = e.Current.Cell;
                DataTemplate cellContentTemplate = cell.CoercedContentTemplate;
                DataTemplateSelector cellContentTemplateSelector = cell.ContentTemplateSelector;
                string cellStringFormat = cell.ContentStringFormat;

                // Any single difference clears all three, so no setting is applied in part; e.g.
                // two cells sharing template T but with formats "{0:N2}" and null drop T as well.
                if( contentTemplate != cellContentTemplate || contentTemplateSelector != cellContentTemplateSelector || stringFormat != cellStringFormat || !IsSameContentType( content, cell.Content ) )
                {
                  contentTemplate = null;
                  contentTemplateSelector = null;
                  stringFormat = null;
                  break;
                }
              }

              // Shared values that are all null produce no configuration, so the fallback below
              // still runs.
              if( ( contentTemplate != null ) || ( contentTemplateSelector != null ) || ( stringFormat != null ) )
              {
                config = new SpannedCellConfiguration();
                config.ContentTemplate = contentTemplate;
                config.ContentTemplateSelector = contentTemplateSelector;
                config.ContentStringFormat = stringFormat;
              }
            }
          }
        }
      }

			if( ( config == null ) && ( m_container != null ) )
			{
				DataTemplate defaultTemplate = GenericContentTemplateSelector.Instance.SelectTemplate( content, m_container );

				if( defaultTemplate != null )
				{
					config = new SpannedCellConfiguration();
					config.ContentTemplate = defaultTemplate;
				}
			}

			return config;
		}

		/// <summary>
		/// True for equal runtime types (including both null), for null against a reference or
		/// Nullable&lt;&gt; type (null vs "a" is true, null vs 5 is false), and when either type is
		/// assignable from the other.
		/// </summary>
		private static bool IsSameContentType( object x, object y )
		{
			Type typeX = !( x == null ) ? x.GetType() : null;
      Type typeY = !( y == null ) ? y.GetType() : null;

			if( typeX == typeY )
			{
				return true;
			}

			if( typeX == null )
			{
				return IsNullableType( typeY );
			}

			if( typeY == null )
			{
				return IsNullableType( typeX );
			}

			return typeX.IsAssignableFrom( typeY ) || typeY.IsAssignableFrom( typeX );
		}

		private static bool IsNullableType( Type type )
		{
			return !type.IsValueType || ( type.IsGenericType && ( type.GetGenericTypeDefinition() == typeof( Nullable<> ) ) );
		}
	}
}
