/*
 * Converts statistical function collections to serializable records and back, and builds stat-row
 * templates from saved cell descriptions. Saving maps each function's exact runtime type to a
 * StatFunctionType value and records its source and result property names. Loading goes the other
 * way through CreateStatFuntion and adds a function only when the target collection does not
 * already report its result name. Collection views are handled only when their runtime type is
 * exactly DataGridCollectionView; other view types save null and load nothing. GetFunctionName
 * supplies a display text for each type value, and GenerateStatRowDataTemplate turns a saved row
 * into a DataTemplate.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Xceed.Wpf.DataGrid.Stats;

namespace Xceed.Wpf.DataGrid.Settings
{
  internal static class StatisticsSettingsHelper
  {
    internal static XmlStatFunction[] SaveStatFunctions( DataGridCollectionViewBase collectionView )
    {
      // This is an exact type comparison, not an is test, so a class derived from
      // DataGridCollectionView falls in this branch and saves null.
      if( collectionView.GetType() != typeof( DataGridCollectionView ) )
      {
        return null;
      }

      // The cast cannot fail here because the type was just matched exactly.
      DataGridCollectionView dataGridCollectionView = ( DataGridCollectionView )collectionView;
      return SaveStatFunctions( dataGridCollectionView.StatFunctions );
    }

    internal static XmlStatFunction[] SaveStatFunctions( DataGridDetailDescription detailDescription )
    {
      return SaveStatFunctions( detailDescription.StatFunctions );
    }

    /// <summary>
    /// A null collection gives null, and an empty one gives an empty array. Every function is
    /// written, including ones whose type is not recognized and is recorded as Other.
    /// </summary>
    internal static XmlStatFunction[] SaveStatFunctions( StatFunctionCollection statFunctions )
    {
      if( statFunctions == null )
      {
        return null;
      }

      List<XmlStatFunction> xmlStatFunctions = new List<XmlStatFunction>();

      foreach( StatFunction sf in statFunctions )
      {
        // Arguments go in the order type, source, result to match the XmlStatFunction constructor;
        // CreateStatFuntion takes result before source, so the two orders must not be swapped when
        // editing either side.
        xmlStatFunctions.Add( new XmlStatFunction(
                                GetStatFunctionType( sf ),
                                sf.SourcePropertyName,
                                sf.ResultPropertyName ) );
      }

      return xmlStatFunctions.ToArray();
    }

    internal static void LoadStatFunctions( DataGridCollectionViewBase collectionView, IEnumerable<XmlStatFunction> newValues )
    {
      // Same exact-type rule as saving: for any other view type the saved functions are ignored.
      if( collectionView.GetType() != typeof( DataGridCollectionView ) )
      {
        return;
      }

      DataGridCollectionView dataGridCollectionView = ( DataGridCollectionView )collectionView;
      LoadStatFunctions( dataGridCollectionView.StatFunctions, newValues );
    }

    internal static void LoadStatFunctions( DataGridDetailDescription detailDescription, IEnumerable<XmlStatFunction> newValues )
    {
      LoadStatFunctions( detailDescription.StatFunctions, newValues );
    }

    /// <summary>
    /// Loading merges rather than replaces: existing functions are kept, and nothing is removed.
    /// For a collection already holding a function whose result name is "Total", saved records for
    /// "Total" and "Avg" add only the "Avg" function.
    /// </summary>
    internal static void LoadStatFunctions( StatFunctionCollection statFunctions, IEnumerable<XmlStatFunction> newValues )
    {
      if( newValues == null )
      {
        return;
      }

      foreach( XmlStatFunction statFunctionValue in newValues )
      {
        // The check is made with the result property name, so an existing function is never
        // replaced by a saved one.
        if( !statFunctions.Contains( statFunctionValue.ResultPropertyName ) )
        {
          StatFunction statFunction = CreateStatFuntion( statFunctionValue );

          // CreateStatFuntion returns null for types it has no case for, such as Other, and those
          // records are skipped without error.
          if( statFunction != null )
          {
            statFunctions.Add( statFunction );
          }
        }
      }
    }

    /// <summary>
    /// Each branch is an equality test on the runtime type, so a type derived from a listed class,
    /// or a null function, falls through to Other. The order of the checks does not change the
    /// result.
    /// </summary>
    internal static StatFunctionType GetStatFunctionType( StatFunction statFunction )
    {
      if( statFunction != null )
      {
        Type statFunctionType = statFunction.GetType();

        if( statFunctionType == typeof( AverageFunction ) )
        {
          return StatFunctionType.AverageFunction;
        }
        else if( statFunctionType == typeof( CorrelationCoefficientFunction ) )
        {
          return StatFunctionType.CorrelationCoefficientFunction;
        }
        else if( statFunctionType == typeof( CountFunction ) )
        {
          return StatFunctionType.CountFunction;
        }
        else if( statFunctionType == typeof( CovarianceFunction ) )
        {
          return StatFunctionType.CovarianceFunction;
        }
        else if( statFunctionType == typeof( CumulativeStatFunction ) )
        {
          return StatFunctionType.CumulativeStatFunction;
        }
        else if( statFunctionType == typeof( GeometricMeanFunction ) )
        {
          return StatFunctionType.GeometricMeanFunction;
        }
        else if( statFunctionType == typeof( HarmonicMeanFunction ) )
        {
          return StatFunctionType.HarmonicMeanFunction;
        }
        else if( statFunctionType == typeof( MaximumFunction ) )
        {
          return StatFunctionType.MaximumFunction;
        }
        else if( statFunctionType == typeof( MedianFunction ) )
        {
          return StatFunctionType.MedianFunction;
        }
        else if( statFunctionType == typeof( MinimumFunction ) )
        {
          return StatFunctionType.MinimumFunction;
        }
        else if( statFunctionType == typeof( ModeFunction ) )
        {
          return StatFunctionType.ModeFunction;
        }
        else if( statFunctionType == typeof( PreCovarianceFunction ) )
        {
          return StatFunctionType.PreCovarianceFunction;
        }
        else if( statFunctionType == typeof( RootMeanSquareFunction ) )
        {
          return StatFunctionType.RootMeanSquareFunction;
        }
        else if( statFunctionType == typeof( StandardDeviationFunction ) )
        {
          return StatFunctionType.StandardDeviationFunction;
        }
        else if( statFunctionType == typeof( SumFunction ) )
        {
          return StatFunctionType.SumFunction;
        }
        else if( statFunctionType == typeof( VarianceFunction ) )
        {
          return StatFunctionType.VarianceFunction;
        }
      }

      // Reached for a null function and for every type not matched above.
      return StatFunctionType.Other;
    }

    /// <summary>
    /// Display text for a type value; Other and any value outside the listed cases both give
    /// "Other".
    /// </summary>
    internal static String GetFunctionName( StatFunctionType type )
    {
      switch( type )
      {
        case ( StatFunctionType.AverageFunction ):
          return "Average";
        case ( StatFunctionType.CorrelationCoefficientFunction ):
          return "Correlation Coefficient";
        case ( StatFunctionType.CountFunction ):
          return "Count";
        case ( StatFunctionType.CovarianceFunction ):
          return "Covariance";
        case ( StatFunctionType.CumulativeStatFunction ):
          return "Cumulative Stat";
        case ( StatFunctionType.GeometricMeanFunction ):
          return "Geometric Mean";
        case ( StatFunctionType.HarmonicMeanFunction ):
          return "Harmonic Mean";
        case ( StatFunctionType.MaximumFunction ):
          return "Maximum";
        case ( StatFunctionType.MedianFunction ):
          return "Median";
        case ( StatFunctionType.MinimumFunction ):
          return "Minimum";
        case ( StatFunctionType.ModeFunction ):
          return "Mode";
        case ( StatFunctionType.PreCovarianceFunction ):
          return "Pre Covariance";
        case ( StatFunctionType.RootMeanSquareFunction ):
          return "Root Mean Square";
        case ( StatFunctionType.StandardDeviationFunction ):
          return "Standard Deviation";
        case ( StatFunctionType.SumFunction ):
          return "Sum";
        case ( StatFunctionType.VarianceFunction ):
          return "Variance";
        case ( StatFunctionType.Other ):
        default:
          return "Other";
      }
    }

    /// <summary>
    /// Unpacks the record for the overload below, passing the result name before the source name.
    /// </summary>
    internal static StatFunction CreateStatFuntion( XmlStatFunction value )
    {
      return CreateStatFuntion( value.Type, value.ResultPropertyName, value.SourcePropertyName );
    }

    /// <summary>
    /// Builds a new function for each type that has a case here, passing the result name first and
    /// the source name second. Any other type, including Other, returns null, which
    /// LoadStatFunctions treats as nothing to add.
    /// </summary>
    internal static StatFunction CreateStatFuntion( StatFunctionType type, string resultPropertyName, string sourcePropertyName )
    {
      switch( type )
      {
        case ( StatFunctionType.AverageFunction ):
          return new AverageFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.CorrelationCoefficientFunction ):
          return new CorrelationCoefficientFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.CountFunction ):
          return new CountFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.CovarianceFunction ):
          return new CovarianceFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.GeometricMeanFunction ):
          return new GeometricMeanFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.HarmonicMeanFunction ):
          return new HarmonicMeanFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.MaximumFunction ):
          return new MaximumFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.MedianFunction ):
          return new MedianFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.MinimumFunction ):
          return new MinimumFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.ModeFunction ):
          return new ModeFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.PreCovarianceFunction ):
          return new PreCovarianceFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.RootMeanSquareFunction ):
          return new RootMeanSquareFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.StandardDeviationFunction ):
          return new StandardDeviationFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.SumFunction ):
          return new SumFunction( resultPropertyName, sourcePropertyName );
        case ( StatFunctionType.VarianceFunction ):
          return new VarianceFunction( resultPropertyName, sourcePropertyName );
        default:
          return null;
      }
    }

    /// <summary>
    /// Builds one StatRowConfigItem per saved cell in array order; a null cell array gives an empty
    /// list, and the row's AutoCreateCells flag is passed to the template builder unchanged.
    /// </summary>
    internal static DataTemplate GenerateStatRowDataTemplate( XmlStatRow statRow )
    {
      List<StatRowConfigItem> statRowConfigItemsList = new List<StatRowConfigItem>();

      XmlStatCell[] statCells = statRow.StatCells;
      if( statCells != null )
      {
        foreach( XmlStatCell statCell in statCells )
        {
          // StatRowConfigItem takes the label and placement before the converter parameter, unlike
          // the XmlStatCell constructor, and the last two arguments are always null and false
          // here.
          statRowConfigItemsList.Add( new StatRowConfigItem( statCell.FieldName, statCell.ResultPropertyName, statCell.Label, statCell.LabelPlacement, statCell.ResultConverterParameter, null, false ) );
        }
      }

      return StatRowTemplateBuilder.CreateTemplate( statRowConfigItemsList, statRow.AutoCreateCells );
    }
  }

  /// <summary>
  /// Serializable row type with arbitrary content; the constructor leaves Content null, so it must
  /// be set through the property.
  /// </summary>
  public struct XmlHeaderFooter
  {
    private RowType m_rowType;
    private object m_content;

    public XmlHeaderFooter( RowType rowType )
    {
      m_rowType = rowType;
      m_content = null;
    }

    public RowType Type
    {
      get
      {
        return m_rowType;
      }
      set
      {
        m_rowType = value;
      }
    }

    public object Content
    {
      get
      {
        return m_content;
      }
      set
      {
        m_content = value;
      }
    }
  }

  /// <summary>
  /// Serializable description of one stat cell, which GenerateStatRowDataTemplate reads field by
  /// field.
  /// </summary>
  public struct XmlStatCell
  {
    private string m_fieldName;
    private string m_resultPropertyName;
    private string m_resultConverterParameter;
    private string m_label;
    private CellLabelPlacement m_labelPlacement;

    /// <summary>
    /// The parameter order here puts the converter parameter before the label, which differs from
    /// how the fields are passed to StatRowConfigItem.
    /// </summary>
    public XmlStatCell( string fieldName, string resultPropertyName, string resultConverterParameter, string label, CellLabelPlacement labelPlacement )
    {
      m_fieldName = fieldName;
      m_resultPropertyName = resultPropertyName;
      m_resultConverterParameter = resultConverterParameter;
      m_label = label;
      m_labelPlacement = labelPlacement;
    }

    public string FieldName
    {
      get
      {
        return m_fieldName;
      }
      set
      {
        m_fieldName = value;
      }
    }

    public string ResultPropertyName
    {
      get
      {
        return m_resultPropertyName;
      }
      set
      {
        m_resultPropertyName = value;
      }
    }

    public string ResultConverterParameter
    {
      get
      {
        return m_resultConverterParameter;
      }
      set
      {
        m_resultConverterParameter = value;
      }
    }

    public string Label
    {
      get
      {
        return m_label;
      }
      set
      {
        m_label = value;
      }
    }

    public CellLabelPlacement LabelPlacement
    {
      get
      {
        return m_labelPlacement;
      }
      set
      {
        m_labelPlacement = value;
      }
    }
  }

  /// <summary>
  /// Serializable record of one stat function: the type value from GetStatFunctionType and the two
  /// names that CreateStatFuntion passes to the new function's constructor.
  /// </summary>
  public struct XmlStatFunction
  {
    private StatFunctionType m_statFunctionType;
    private string m_sourcePropertyName;
    private string m_resultPropertyName;

    /// <summary>
    /// The source name comes before the result name here, matching the call in SaveStatFunctions.
    /// </summary>
    public XmlStatFunction( StatFunctionType statFunctionType, string sourcePropertyName, string resultPropertyName )
    {
      m_statFunctionType = statFunctionType;
      m_sourcePropertyName = sourcePropertyName;
      m_resultPropertyName = resultPropertyName;
    }

    public StatFunctionType Type
    {
      get
      {
        return m_statFunctionType;
      }
      set
      {
        m_statFunctionType = value;
      }
    }

    public string SourcePropertyName
    {
      get
      {
        return m_sourcePropertyName;
      }
      set
      {
        m_sourcePropertyName = value;
      }
    }

    public string ResultPropertyName
    {
      get
      {
        return m_resultPropertyName;
      }
      set
      {
        m_resultPropertyName = value;
      }
    }
  }

  /// <summary>
  /// Serializable stat row holding the AutoCreateCells flag and its cells.
  /// </summary>
  public struct XmlStatRow
  {
    private bool m_autoCreateCells;
    private XmlStatCell[] m_statCells;

    /// <summary>
    /// StatCells starts null after this constructor, which GenerateStatRowDataTemplate treats as a
    /// row with no saved cells.
    /// </summary>
    public XmlStatRow( bool autoCreateCells )
    {
      m_autoCreateCells = autoCreateCells;
      m_statCells = null;
    }

    public bool AutoCreateCells
    {
      get
      {
        return m_autoCreateCells;
      }
      set
      {
        m_autoCreateCells = value;
      }
    }

    public XmlStatCell[] StatCells
    {
      get
      {
        return m_statCells;
      }
      set
      {
        m_statCells = value;
      }
    }
  }
}
