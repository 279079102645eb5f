using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Xceed.Utils;
using Xceed.Wpf.DataGrid.Stats;

namespace Xceed.Wpf.DataGrid
{
  //This class is currently internal to the framework and the name and content MIGHT change in the future.
  internal static class StatRowHelper
  {
    /// <summary>
    /// Matches stat functions to stat cells. First, cells that name a ResultPropertyName are bound
    /// to it directly; auto-created cells are bound only when autoMatch is set and the function
    /// exists. Then, only when autoMatch is set, unclaimed functions reading a single source
    /// property are mapped by that property name in AutoDetectMapping. A null input gives an empty
    /// mapping.
    /// </summary>
    internal static IStatFunctionsMapping<T> GetStatFunctionsMapping<T>( StatFunctionCollection statFunctions, IEnumerable<T> statCells, bool autoMatch ) where T : IStatCell
    {
      StatFunctionsMapping<T> mapping = new StatFunctionsMapping<T>();

      if( ( statFunctions == null ) || ( statCells == null ) )
        return mapping;

      // ToDictionary throws on a duplicate or null FieldName, so every cell must have a distinct,
      // non-null field.
      Dictionary<string, T> fieldToCellDict = statCells.ToDictionary( item => item.FieldName );
      HashSet<string> alreadyBoundFunctions = new HashSet<string>();
      HashSet<string> alreadyBoundCells = new HashSet<string>();

      //Bind the StatFunctions and StatCells based on the ResultPropertyName
      foreach( var cell in fieldToCellDict.Values )
      {
        string resultProperty = cell.ResultPropertyName;
        bool autodetect;
        bool bindFunction;

        if( string.IsNullOrEmpty( resultProperty ) )
        {
          autodetect = cell.IsAutoCreated;
          bindFunction = false;
        }
        else
        {
          //If the cell has a resultProperty, if it's an autoCreatedCell and it's not in the statFunctions, do autodetect.
          //if it's manual, add the statFunctions to the collection manually.
          if( cell.IsAutoCreated )
          {
            if( autoMatch && statFunctions.Contains( resultProperty ) )
            {
              autodetect = false;
              bindFunction = true;
            }
            else
            {
              autodetect = true;
              bindFunction = false;
            }
          }
          else
          {
            autodetect = false;
            bindFunction = true;
          }
        }

        // Every cell not left for autodetection claims its field, including a manual cell without
        // a ResultPropertyName, so no function is auto-mapped to that field later.
        if( !autodetect )
        {
          alreadyBoundCells.Add( cell.FieldName );
        }

        if( bindFunction )
        {
          alreadyBoundFunctions.Add( resultProperty );
          mapping.BindStatCell( cell, resultProperty );
        }
      }

      // Without autoMatch, auto-created cells stay unbound and only explicit bindings are
      // returned.
      if( !autoMatch )
        return mapping;

      Dictionary<string, StatFunction> singleFunctions = new Dictionary<string, StatFunction>();
      Dictionary<string, Dictionary<string, StatFunction>> chainedFunctions = new Dictionary<string, Dictionary<string, StatFunction>>();

      //Go over the other stat cells and look for gettable functions that use a single property as a source.
      foreach( var source in statFunctions )
      {
        string resultProperty = source.ResultPropertyName;

        if( string.IsNullOrEmpty( resultProperty ) )
          continue;

        if( alreadyBoundFunctions.Contains( resultProperty ) )
          continue;

        //Only add the fields for which we do not have a function already
        var sourceProperties = source.SourcePropertyNames;

        //sourceProperties is the property on the original item (the one used to create the stat function)
        //As a result it is useless when used with the FieldName that we use to identify the cells. We will back map it later.
        //The FieldName may be in the original items ( a real property path ) or in the result items ( a renamed source )
        //So if we find a function that gets the FieldName that we have, its a good function.
        //If we dont find a function, we cant create an AutoCreated cell for it.

        if( sourceProperties == null )
          continue;

        //An AggregateFunction without Source properties can only be "Count".
        //Right now, "Count" does not requires more info.

        if( sourceProperties.Length != 1 )
          continue;

        var firstSourceProperty = sourceProperties.First();

        if( string.IsNullOrEmpty( firstSourceProperty ) )
          continue;

        // A field already claimed by a cell gets no automatic function.
        if( alreadyBoundCells.Contains( firstSourceProperty ) )
          continue;

        Dictionary<string, StatFunction> chainDictionary = null;
        // Functions are grouped by their source field. The first one waits in singleFunctions, and
        // a second moves both into a chain dictionary keyed by result property.
        if( chainedFunctions.TryGetValue( firstSourceProperty, out chainDictionary ) )
        {
          //We have more than 1 functions that depends on this source (This is a prerequisite). Add it to the chain Dictionary
          chainDictionary.Add( resultProperty, source );
        }
        else
        {
          StatFunction sfToMove = null;
          if( singleFunctions.TryGetValue( firstSourceProperty, out sfToMove ) )
          {
            //Dont remove the stat function we need to move, store it for later
            singleFunctions.Remove( firstSourceProperty );

            //We have 2 independant functions that depends on this source. Create the chainDictionary and move the previous
            //stat function in it.
            chainDictionary = new Dictionary<string, StatFunction>();
            chainDictionary.Add( sfToMove.ResultPropertyName, sfToMove );
            chainDictionary.Add( resultProperty, source );

            chainedFunctions.Add( firstSourceProperty, chainDictionary );
          }
          else
          {
            //This looks like a function that we should try to re-use...
            singleFunctions.Add( firstSourceProperty, source );
          }
        }
      }

      //Go over all the chain function and follow the chain down
      foreach( KeyValuePair<string, Dictionary<string, StatFunction>> kvp in chainedFunctions )
      {
        var chainDictionary = kvp.Value;

        // ToList takes a snapshot because the loop below removes entries from chainDictionary.
        foreach( var sfToCheck in chainDictionary.Values.ToList() )
        {
          var statFunctions1 = sfToCheck.PrerequisiteFunctions;
          if( statFunctions1 == null || statFunctions1.Length == 0 )
            continue;

          Queue<StatFunction> chainedFunctions1 = new Queue<StatFunction>( statFunctions1 );

          // Every function reachable through PrerequisiteFunctions is removed from the group,
          // breadth first. If A and B both read field X and A lists B as a prerequisite, B is
          // removed and A remains. Removing a prerequisite that is not in the group does nothing.
          while( chainedFunctions1.Count > 0 )
          {
            StatFunction deqeuedFunction = chainedFunctions1.Dequeue();

            var prerequisiteFunctions = deqeuedFunction.PrerequisiteFunctions;
            if( prerequisiteFunctions != null && prerequisiteFunctions.Length != 0 )
            {
              foreach( var f in prerequisiteFunctions )
              {
                chainedFunctions1.Enqueue( f );
              }
            }
            //Remove the prerequisite from the chain
            chainDictionary.Remove( deqeuedFunction.ResultPropertyName );
          }
        }

        //Select only the functions that still have a chain that depend on them
        if( chainDictionary.Count == 1 )
        {
          //If we have only one actual function
          //then pick it as the top most function and insert it...
          singleFunctions.Add( kvp.Key, chainDictionary.First().Value );
        }
      }

      //We finally only have the root List that we need to create.
      foreach( var singleFunction in singleFunctions )
      {
        // The key is the source property, which becomes the field name of the auto-mapped cell.
        var fieldname = singleFunction.Key;
        var resultProperty = singleFunction.Value.ResultPropertyName;
        mapping.BindFieldName( fieldname, resultProperty );
      }

      return mapping;
    }

    /// <summary>
    /// FieldName must be unique among the cells given to GetStatFunctionsMapping.
    /// </summary>
    internal interface IStatCell
    {
      string FieldName { get; }
      string ResultPropertyName { get; }
      bool IsAutoCreated { get; }
    }

    internal interface IStatFunctionsMapping<T>
    {
      /// <summary>
      /// Maps each cell to the result property it is bound to explicitly.
      /// </summary>
      IDictionary<T, string> StatCellsMapping { get; }
      /// <summary>
      /// Maps field names that have no claiming cell to the result property of the function
      /// detected for them.
      /// </summary>
      IDictionary<string, string> AutoDetectMapping { get; }
    }

    private class StatFunctionsMapping<T> : IStatFunctionsMapping<T>
    {
      private readonly Dictionary<T, string> m_statCellsMapping = new Dictionary<T, string>();
      private readonly Dictionary<string, string> m_autoDetectMapping = new Dictionary<string, string>();

      public IDictionary<T, string> StatCellsMapping
      {
        get
        {
          return this.m_statCellsMapping;
        }
      }

      public IDictionary<string, string> AutoDetectMapping
      {
        get
        {
          return this.m_autoDetectMapping;
        }
      }

      internal void BindStatCell( T statCell, string resultPropertyName )
      {
        this.m_statCellsMapping.Add( statCell, resultPropertyName );
      }

      internal void BindFieldName( string fieldName, string resultPropertyName )
      {
        this.m_autoDetectMapping.Add( fieldName, resultPropertyName );
      }
    }
  }
}
