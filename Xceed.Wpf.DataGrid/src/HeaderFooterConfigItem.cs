/*
 * Holds the settings for one header or footer row: its name, a hidden flag fixed from the name at
 * construction, a visible-when-collapsed flag and a template. Once a StatRowTemplateBuilder is
 * set, it takes precedence over the stored template and discards it.
 */
using System.Windows;

namespace Xceed.Wpf.DataGrid
{
  internal sealed class HeaderFooterConfigItem
  {
    private readonly string m_rowName;
    private readonly bool m_isHidden;
    private readonly bool m_visibleWhenCollapsed;
		private DataTemplate m_template;
    private StatRowTemplateBuilder m_statRowTemplateBuilder;

    internal HeaderFooterConfigItem( string rowName )
    {
			m_rowName = rowName;
      // The row is hidden only when its name equals this exact literal; the comparison is ordinal
      // and case-sensitive.
      m_isHidden = ( rowName == "FrameworkElementFactory" );
    }

	  internal HeaderFooterConfigItem( DataTemplate template, string rowName )
      : this( rowName )
	  {
	    m_template = template;
	  }

	  internal HeaderFooterConfigItem( DataTemplate template, string rowName, bool visibleWhenCollapsed )
      : this( template, rowName )
	  {
	    m_visibleWhenCollapsed = visibleWhenCollapsed;
	  }

		public string RowName
    {
			get
			{
				return m_rowName;
			}
		}

    public bool IsHidden
    {
      get 
      { 
        return m_isHidden; 
      }
    }

    public DataTemplate Template
    {
      get
      {
        // The builder is asked for a template on every read; the result is not cached here.
        if( m_statRowTemplateBuilder != null )
          return m_statRowTemplateBuilder.CreateTemplate();

        return m_template;
      }
    }

    public bool VisibleWhenCollapsed
    {
      get 
      { 
        return m_visibleWhenCollapsed; 
      }
    }

    internal StatRowTemplateBuilder StatRowTemplateBuilder
	  {
      get
      { 
        return m_statRowTemplateBuilder; 
      }
      set
      {
        if( value == m_statRowTemplateBuilder )
          return;
        m_statRowTemplateBuilder = value;
        // Because the stored template is dropped, setting the builder back to null afterwards
        // leaves Template returning null.
        m_template = null;
      }
	  }
  }
}
