/*
 * Converts a grid's filter state to serializable structs and back. The internal overloads take a
 * collection view or a detail description and hand its item properties to private workers; for
 * auto-filter values they also pass its value dictionary and its list-lookup method. Filter
 * criteria are saved as name and expression pairs written in the invariant culture. On load, each
 * top-level item property re-parses its expression, and any property with no saved match has its
 * criterion cleared. Auto-filter values are saved by walking the item properties and their nested
 * detail properties, turning each value into an invariant string with the property type's
 * TypeConverter; loading clears the existing lists and refills them from those strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Xceed.Wpf.DataGrid.Settings
{
  /// <summary>
  /// Each internal overload only picks the members to forward, so changes to the persisted format
  /// belong in the private overloads below.
  /// </summary>
  internal static class FilteringSettingsHelper
  {
    internal static XmlFilterCriterion[] SaveFilterCriteria( DataGridCollectionViewBase collectionView )
    {
      return SaveFilterCriteria( collectionView.ItemProperties );
    }

    internal static XmlFilterCriterion[] SaveFilterCriteria( DataGridDetailDescription detailDescription )
    {
      return SaveFilterCriteria( detailDescription.ItemProperties );
    }

    internal static XmlAutoFilterValues[] SaveAutoFilterValues( DataGridCollectionViewBase collectionView )
    {
      return SaveAutoFilterValues( collectionView.ItemProperties, collectionView.AutoFilterValues );
    }

    internal static XmlAutoFilterValues[] SaveAutoFilterValues( DataGridDetailDescription detailDescription )
    {
      return SaveAutoFilterValues( detailDescription.ItemProperties, detailDescription.AutoFilterValues );
    }

    internal static void LoadFilterCriteria( DataGridCollectionViewBase collectionView, IEnumerable<XmlFilterCriterion> newValues )
    {
      LoadFilterCriteria( collectionView.ItemProperties, newValues );
    }

    internal static void LoadFilterCriteria( DataGridDetailDescription detailDescription, IEnumerable<XmlFilterCriterion> newValues )
    {
      LoadFilterCriteria( detailDescription.ItemProperties, newValues );
    }

    internal static void LoadAutoFilterValues( DataGridCollectionViewBase collectionView, IEnumerable<XmlAutoFilterValues> newValues )
    {
      // The view's GetAutoFilterValues method is passed as the delegate that supplies the list to
      // fill for a route; the loader only adds to the list it returns and skips a route when it
      // returns null.
      LoadAutoFilterValues( collectionView.AutoFilterValues, collectionView.GetAutoFilterValues, collectionView.ItemProperties, newValues );
    }

    internal static void LoadAutoFilterValues( DataGridDetailDescription detailDescription, IEnumerable<XmlAutoFilterValues> newValues )
    {
      LoadAutoFilterValues( detailDescription.AutoFilterValues, detailDescription.GetAutoFilterValues, detailDescription.ItemProperties, newValues );
    }

    private static XmlFilterCriterion[] SaveFilterCriteria( DataGridItemPropertyCollection itemProperties )
    {
      // Only properties with a criterion are saved, so a name missing from the result means no
      // filter; nested detail properties are not visited here, unlike in SaveAutoFilterValues. The
      // invariant culture keeps the expression text independent of the user's locale, matching the
      // invariant parse in LoadFilterCriteria.
      return ( from item in itemProperties
               where item.FilterCriterion != null
               select new XmlFilterCriterion( item.Name, item.FilterCriterion.ToExpression( CultureInfo.InvariantCulture ) ) ).ToArray();
    }

    private static XmlAutoFilterValues[] SaveAutoFilterValues( DataGridItemPropertyCollection itemProperties, IDictionary<string, IList> autoFilterValues )
    {
      // A missing dictionary yields null, while a dictionary with no usable values yields an empty
      // array.
      if( autoFilterValues == null )
        return null;

      List<XmlAutoFilterValues> xmlAutoFilterValues = new List<XmlAutoFilterValues>();

      // Breadth-first walk: a property that has its own item properties queues them, so values of
      // nested detail properties are saved too. For a root with A and B, where B holds C and D,
      // the visit order is A, B, C, D.
      Queue<DataGridItemPropertyCollection> itemPropertiesQueue = new Queue<DataGridItemPropertyCollection>();
      itemPropertiesQueue.Enqueue( itemProperties );
      while( itemPropertiesQueue.Count > 0 )
      {
        DataGridItemPropertyCollection itemPropertyCollection = itemPropertiesQueue.Dequeue();
        foreach( DataGridItemPropertyBase itemProperty in itemPropertyCollection )
        {
          DataGridItemPropertyCollection detailItemProperties = itemProperty.ItemPropertiesInternal;
          if( detailItemProperties != null )
          {
            itemPropertiesQueue.Enqueue( detailItemProperties );
          }

          //AutoFilterValues generally stored the values of the flattened collection.
          string propertyRoute = PropertyRouteParser.Parse( itemProperty );
          // The dictionary is keyed by the property's route rather than its plain name, and that
          // same route string becomes the saved Name that LoadAutoFilterValues resolves again.
          IList filterValues = null;

          if( autoFilterValues.TryGetValue( propertyRoute, out filterValues ) )
          {
            if( filterValues != null && filterValues.Count > 0 )
            {
              // Values the converter cannot write as a string are dropped, and a null DataType or
              // a converter that cannot produce strings yields nothing at all, so the length check
              // below keeps entries with empty arrays out of the result.
              object[] values = ConvertValuesToString( filterValues, itemProperty.DataType ).Cast<object>().ToArray();

              if( values.Length > 0 )
              {
                xmlAutoFilterValues.Add( new XmlAutoFilterValues( propertyRoute, values ) );
              }
            }
          }
        }
      }

      return xmlAutoFilterValues.ToArray();
    }

    private static void LoadFilterCriteria( DataGridItemPropertyCollection itemProperties, IEnumerable<XmlFilterCriterion> newValues )
    {
      if( newValues == null )
      {
        return;
      }

      // Entries with a null or empty name or expression are ignored; a name that appears twice
      // makes Add throw.
      Dictionary<string, string> newValuesLookup = new Dictionary<string, string>();
      foreach( XmlFilterCriterion value in newValues )
      {
        if( !string.IsNullOrEmpty( value.Name ) && !string.IsNullOrEmpty( value.Expression ) )
        {
          newValuesLookup.Add( value.Name, value.Expression );
        }
      }

      // Loading replaces the whole filter state rather than merging it: a top-level property with
      // a saved expression gets it re-parsed for its DataType, and every other property loses its
      // criterion.
      foreach( DataGridItemPropertyBase itemProperty in itemProperties )
      {
        string filterExpression = null;

        if( newValuesLookup.TryGetValue( itemProperty.Name, out filterExpression ) )
        {
          // Parsing uses the invariant culture to match how SaveFilterCriteria wrote the
          // expression.
          itemProperty.FilterCriterion = FilterParser.TryParse( filterExpression, itemProperty.DataType, CultureInfo.InvariantCulture );
        }
        else
        {
          itemProperty.FilterCriterion = null;
        }
      }
    }

    private static void LoadAutoFilterValues( IDictionary<string, IList> oldValues, Func<string, IList> getAutoFilterValuesCollection, DataGridItemPropertyCollection itemProperties, IEnumerable<XmlAutoFilterValues> newValues )
    {
      // A null sequence leaves the current auto-filter values untouched, whereas an empty sequence
      // still clears them below.
      if( newValues == null )
      {
        return;
      }

      if( oldValues != null )
      {
        // Lists are emptied in place rather than removed from the dictionary, so a route with no
        // new entry ends up with no values.
        foreach( IList values in oldValues.Values )
        {
          values.Clear();
        }
      }

      foreach( XmlAutoFilterValues value in newValues )
      {
        object[] values = value.Values;
        if( ( ( values != null ) && ( values.Length > 0 ) ) )
        {
          // The saved name is a property route; an entry with no values, or whose route no longer
          // resolves to an item property, is skipped.
          DataGridItemPropertyBase itemProperty = ItemsSourceHelper.GetItemPropertyFromProperty( itemProperties, value.Name );
          if( itemProperty != null )
          {
            IList autoFilterValuesCollection = getAutoFilterValuesCollection( value.Name );
            if( autoFilterValuesCollection != null )
            {
              // Strings that fail to convert to the property's DataType are dropped, so a list can
              // receive fewer values than were saved.
              foreach( object convertedValue in ConvertValuesFromString( values, itemProperty.DataType ) )
              {
                autoFilterValuesCollection.Add( convertedValue );
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Lazy iterator: nothing is converted until the caller enumerates it. A null input, a null
    /// type, or a converter that cannot read strings produces an empty sequence instead of an
    /// error.
    /// </summary>
    private static IEnumerable ConvertValuesFromString( IEnumerable values, Type dataType )
    {
      if( ( values != null ) && ( dataType != null ) )
      {
        TypeConverter typeConverter = TypeDescriptor.GetConverter( dataType );
        if( ( typeConverter != null ) && ( typeConverter.CanConvertFrom( typeof( string ) ) ) )
        {
          foreach( object value in values )
          {
            object convertedValue = null;

            //As ut only converts from string to object, a try/catch is OK for performance.
            bool success = true;
            // A failure is caught per value, so one bad entry does not stop the rest from
            // converting.
            try
            {
              convertedValue = typeConverter.ConvertFrom( null, CultureInfo.InvariantCulture, value );
            }
            catch
            {
              success = false;
            }

            if( success )
            {
              yield return convertedValue;
            }
          }
        }
      }
    }

    /// <summary>
    /// ConvertToInvariantString writes values in the invariant culture so ConvertValuesFromString
    /// reads them back the same on any locale; a double 1.5 becomes "1.5" even where the current
    /// culture uses a comma.
    /// </summary>
    private static IEnumerable ConvertValuesToString( IEnumerable values, Type dataType )
    {
      if( ( values != null ) && ( dataType != null ) )
      {
        TypeConverter typeConverter = TypeDescriptor.GetConverter( dataType );
        if( ( typeConverter != null ) && ( typeConverter.CanConvertTo( typeof( string ) ) ) )
        {
          foreach( object value in values )
          {
            object convertedValue = null;

            //As ut only converts from object to string, a try/catch is OK for performance.
            bool success = true;
            try
            {
              convertedValue = typeConverter.ConvertToInvariantString( value );
            }
            catch
            {
              success = false;
            }

            if( success )
            {
              yield return convertedValue;
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Serializable pair of a property route and its saved values; SaveAutoFilterValues fills Values
  /// with invariant strings even though it is typed object[].
  /// </summary>
  public struct XmlAutoFilterValues
  {
    private string m_name;
    private object[] m_values;

    public XmlAutoFilterValues( string name, object[] values )
    {
      m_name = name;
      m_values = values;
    }

    public string Name
    {
      get
      {
        return m_name;
      }
      set
      {
        m_name = value;
      }
    }

    public object[] Values
    {
      get
      {
        return m_values;
      }
      set
      {
        m_values = value;
      }
    }
  }

  /// <summary>
  /// Serializable pair of an item property name and its filter criterion written as an
  /// invariant-culture expression.
  /// </summary>
  public struct XmlFilterCriterion
  {
    private string m_name;
    private string m_expression;

    public XmlFilterCriterion( string name, string expression )
    {
      m_name = name;
      m_expression = expression;
    }

    public string Name
    {
      get
      {
        return m_name;
      }
      set
      {
        m_name = value;
      }
    }

    public string Expression
    {
      get
      {
        return m_expression;
      }
      set
      {
        m_expression = value;
      }
    }
  }
}
