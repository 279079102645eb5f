/*
 * Converts header and footer DataTemplate lists to serializable XmlHeaderFooter records and back.
 * Saving classifies each template by the exact type of the control it instantiates. For stat rows,
 * saving also reads the cell configuration through StatRowTemplateBuilder into an XmlStatRow.
 * Loading rebuilds a template list in the saved order: it reuses existing templates of the same
 * row type, regenerates stat rows from their saved content, and creates default templates for the
 * other known types. The Load* wrappers only choose which collection of the grid view or detail
 * configuration is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.DataGrid.Stats;

namespace Xceed.Wpf.DataGrid.Settings
{
  internal static class HeadersFootersSettingsHelper
  {

    /// <summary>
    /// A null context or a source that is not a DataGridCollectionView gives null stat functions or
    /// columns, so stat rows are then saved with their type only.
    /// </summary>
    internal static XmlHeaderFooter[] SaveHeadersFooters( DataGridContext dataGridContext, IEnumerable<DataTemplate> templates )
    {
      var dataGridCollectionView = dataGridContext != null ? dataGridContext.ItemsSourceCollection as DataGridCollectionView : null;

      var statFunctions = dataGridCollectionView != null ? dataGridCollectionView.StatFunctions : null;

      var columns = dataGridContext != null ? dataGridContext.Columns : null;

      return SaveHeadersFooters( statFunctions, columns, templates );
    }

    internal static XmlHeaderFooter[] SaveHeadersFooters( DetailConfiguration detailConfiguration, IEnumerable<DataTemplate> templates )
    {
      var detailDescription = detailConfiguration != null ? detailConfiguration.DetailDescription : null;

      var statFunctions = detailDescription != null ? detailDescription.StatFunctions : null;

      var columns = detailConfiguration != null ? detailConfiguration.Columns : null;

      return SaveHeadersFooters( statFunctions, columns, templates );
    }

    /// <summary>
    /// Returns null for null templates. Otherwise it returns one record per template, in the same
    /// order, each carrying its row type; Content is set only for stat rows whose cells could be
    /// read.
    /// </summary>
    internal static XmlHeaderFooter[] SaveHeadersFooters( StatFunctionCollection statFunctions, ColumnCollection columns, IEnumerable<DataTemplate> templates )
    {
      if( templates == null )
        return null;

      var xmlHeadersFooters = new List<XmlHeaderFooter>();

      foreach( var template in templates )
      {
        // GetRowType calls LoadContent, which builds the template's content once per template
        // here.
        var rowType = GetRowType( template );

        var xmlHeaderFooter = new XmlHeaderFooter( rowType );

        if( ( rowType == RowType.StatRow ) && ( statFunctions != null ) && ( columns != null ) )
        {
          // The builder may be null; SaveStatRow then returns null and the record keeps no
          // content.
          var builder = StatRowTemplateBuilder.Create( statFunctions, columns, template );

          var statRow = SaveStatRow( builder );

          if( statRow != null )
          {
            xmlHeaderFooter.Content = statRow.Value;
          }
        }

        xmlHeadersFooters.Add( xmlHeaderFooter );
      }

      return xmlHeadersFooters.ToArray();
    }

    /// <summary>
    /// Returns null only for a null builder. A row with no qualifying cells still yields an
    /// XmlStatRow with an empty cell array.
    /// </summary>
    private static XmlStatRow? SaveStatRow( StatRowTemplateBuilder builder )
    {
      if( builder == null )
        return null;


      var xmlStatRow = new XmlStatRow( builder.AutoCreateCells );

      var xmlStatCells = new List<XmlStatCell>();

      foreach( var statRowConfigItem in builder.StatCells )
      {
        // Only cells that name a result property and were not auto-created are stored; the row
        // itself keeps the AutoCreateCells flag.
        if( !string.IsNullOrEmpty( statRowConfigItem.ResultPropertyName ) && !statRowConfigItem.IsAutoCreated )
        {
          string labelText = string.Empty;
          CellLabelPlacement labelPlacement = CellLabelPlacement.Left;
          string format = string.Empty;

          if( !string.IsNullOrEmpty( statRowConfigItem.ResultConverterParameter ) )
          {
            format = statRowConfigItem.ResultConverterParameter;
          }

          // The placement is copied only together with a label; without a label the text stays
          // empty and the placement Left.
          if( !string.IsNullOrEmpty( statRowConfigItem.Label ) )
          {
            labelText = statRowConfigItem.Label;
            labelPlacement = statRowConfigItem.LabelPlacement;
          }

          xmlStatCells.Add(
                  new XmlStatCell( statRowConfigItem.DisplayFieldName, statRowConfigItem.ResultPropertyName,
                                   format, labelText, labelPlacement ) );
        }
      }

      xmlStatRow.StatCells = xmlStatCells.ToArray();

      return xmlStatRow;
    }

    /// <summary>
    /// The Load* methods differ only in which template collection they pass on; the grid's View or
    /// the detail configuration must not be null.
    /// </summary>
    internal static void LoadFixedHeaders( DataGridControl dataGridControl, IEnumerable<XmlHeaderFooter> newValues )
    {
      HeadersFootersSettingsHelper.LoadHeadersFooters( dataGridControl.View.FixedHeaders, newValues );
    }

    internal static void LoadFixedFooters( DataGridControl dataGridControl, IEnumerable<XmlHeaderFooter> newValues )
    {
      HeadersFootersSettingsHelper.LoadHeadersFooters( dataGridControl.View.FixedFooters, newValues );
    }

    internal static void LoadHeaders( DataGridControl dataGridControl,IEnumerable<XmlHeaderFooter> newValues )
    {
      HeadersFootersSettingsHelper.LoadHeadersFooters( dataGridControl.View.Headers, newValues );
    }

    internal static void LoadHeaders( DetailConfiguration detailConfiguration, IEnumerable<XmlHeaderFooter> newValues )
    {
      HeadersFootersSettingsHelper.LoadHeadersFooters( detailConfiguration.Headers, newValues );
    }

    internal static void LoadFooters( DataGridControl dataGridControl, IEnumerable<XmlHeaderFooter> newValues )
    {
      HeadersFootersSettingsHelper.LoadHeadersFooters( dataGridControl.View.Footers, newValues );
    }

    internal static void LoadFooters( DetailConfiguration detailConfiguration, IEnumerable<XmlHeaderFooter> newValues )
    {
      HeadersFootersSettingsHelper.LoadHeadersFooters( detailConfiguration.Footers, newValues );
    }
    
    /// <summary>
    /// A null newValues leaves the collection untouched. Any other value clears it and refills it
    /// with the rebuilt list, so an empty newValues empties it.
    /// </summary>
    internal static void LoadHeadersFooters( IList<DataTemplate> templates, IEnumerable<XmlHeaderFooter> newValues )
    {
      if( newValues == null )
        return;

      // Computed before Clear because UpdateHeadersFooters reads the current templates in order to
      // reuse them.
      var updateResult = HeadersFootersSettingsHelper.UpdateHeadersFooters( templates, newValues );

      templates.Clear();

      if( updateResult != null )
      {
        foreach( var item in updateResult )
        {
          templates.Add( item );
        }
      }
    }

    /// <summary>
    /// The result follows the order of newValues. Existing templates that no saved record claims
    /// are dropped, and a null newValues returns an empty list.
    /// </summary>
    internal static IList<DataTemplate> UpdateHeadersFooters( IList<DataTemplate> templates, IEnumerable<XmlHeaderFooter> newValues )
    {
      var result = new List<DataTemplate>();

      if( newValues == null )
        return result;

      // Each template's row type is computed once up front, so the lookups below do not call
      // LoadContent again.
      var tupleList = templates.Select( template => new { template, rowType = HeadersFootersSettingsHelper.GetRowType( template ) } )
        .Select( a => new Tuple<DataTemplate, RowType>( a.template, a.rowType ) ).ToList();

      foreach( var newItem in newValues )
      {
        // The first remaining template of the wanted type is taken and then removed, so duplicate
        // types pair up in order. With existing [ColumnManagerRow A, ColumnManagerRow B] and two
        // saved ColumnManagerRow records, the result is [A, B].
        var index = tupleList.FindIndex( item => item.Item2 == newItem.Type );
        if( index >= 0 )
        {
          DataTemplate dataTemplate = tupleList[index].Item1;

          if( ( newItem.Type == RowType.StatRow ) && ( newItem.Content is XmlStatRow ) )
          {
            // When generation returns null, the existing stat row template is kept.
            dataTemplate = StatisticsSettingsHelper.GenerateStatRowDataTemplate( (XmlStatRow)newItem.Content ) ?? dataTemplate;
          }

          result.Add( dataTemplate );

          tupleList.RemoveAt( index );
        }
        else
        {
          if( ( newItem.Type == RowType.StatRow ) )
          {
            // we only add a StatRow if its content is present
            if( newItem.Content is XmlStatRow )
            {
              var dataTemplate = StatisticsSettingsHelper.GenerateStatRowDataTemplate( (XmlStatRow)newItem.Content );
              if( dataTemplate != null )
              {
                result.Add( dataTemplate );
              }
            }
          }
          else
          {
            // A known type with no template left to reuse gets a default template. RowType.Other
            // yields null and is not added.
            var dataTemplate = GetDefaultTemplate( newItem.Type );

            if( dataTemplate != null )
            {
              result.Add( dataTemplate );
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Compares exact runtime types, so a subclass of any listed control maps to Other. LoadContent
    /// creates a new instance of the template's content on every call.
    /// </summary>
    internal static RowType GetRowType( DataTemplate dataTemplate )
    {
      var type = dataTemplate.LoadContent().GetType();

      if( typeof( GroupHeaderControl ) == type )
        return RowType.GroupHeaderRow;

      if( typeof( FilterRow ) == type )
        return RowType.FilterRow;

      if( typeof( InsertionRow ) == type )
        return RowType.InsertionRow;

      if( typeof( HierarchicalGroupByControl ) == type )
        return RowType.HierarchicalGroupByRow;

      if( typeof( GroupByControl ) == type )
        return RowType.GroupByRow;

      if( typeof( MergedColumnManagerRow ) == type )
        return RowType.MergedColumnManagerRow;

      if( typeof( ColumnManagerRow ) == type )
        return RowType.ColumnManagerRow;

      if( typeof( StatRow ) == type )
        return RowType.StatRow;

      return RowType.Other;
    }

    /// <summary>
    /// Each listed row type gets a template whose visual tree is a single control of that type, so
    /// GetRowType maps the template back to the same RowType. Other and any unlisted value return
    /// null.
    /// </summary>
    internal static DataTemplate GetDefaultTemplate( RowType rowType )
    {
      var template = new DataTemplate();
      switch( rowType )
      {
        case RowType.HierarchicalGroupByRow:
          template.DataType = typeof( HierarchicalGroupByControl );
          template.VisualTree = new FrameworkElementFactory( typeof( HierarchicalGroupByControl ) ) { Name = "myHierarchicalGroupByControl" };
          return template;
        case RowType.GroupByRow:
          template.DataType = typeof( GroupByControl );
          template.VisualTree = new FrameworkElementFactory( typeof( GroupByControl ) ) { Name = "myGroupByControl" };
          return template;
        case RowType.MergedColumnManagerRow:
          template.DataType = typeof( MergedColumnManagerRow );
          template.VisualTree = new FrameworkElementFactory( typeof( MergedColumnManagerRow ) ) { Name = "myMergedColumnManagerRow" };
          return template;
        case RowType.ColumnManagerRow:
          template.DataType = typeof( ColumnManagerRow );
          template.VisualTree = new FrameworkElementFactory( typeof( ColumnManagerRow ) ) { Name = "myColumnManagerRow" };
          return template;
        case RowType.GroupHeaderRow:
          template.DataType = typeof( GroupHeaderControl );
          template.VisualTree = new FrameworkElementFactory( typeof( GroupHeaderControl ) ) { Name = "myGroupHeaderControl" };
          return template;
        case RowType.InsertionRow:
          template.DataType = typeof( InsertionRow );
          template.VisualTree = new FrameworkElementFactory( typeof( InsertionRow ) ) { Name = "myInsertionRow" };
          return template;
        case RowType.FilterRow:
          template.DataType = typeof( FilterRow );
          template.VisualTree = new FrameworkElementFactory( typeof( FilterRow ) ) { Name = "myFilterRow" };
          return template;
        case RowType.StatRow:
          template.DataType = typeof( StatRow );
          template.VisualTree = new FrameworkElementFactory( typeof( StatRow ) ) { Name = "myStatRow" };
          return template;
      }

      return null;
    }
  }
}
