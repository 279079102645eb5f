/*
 * Holds a row's optional level, an integer that may or may not be set. Both kinds of level are
 * nested classes, and the private constructor keeps out any other subclass. The shared Default
 * instance never holds a value and ignores writes. Numbered instances come from Create; they store
 * a nullable int and raise PropertyChanged for HasValue and Value whenever it changes. Default
 * equals only itself, while two numbered levels are equal when their stored values match,
 * including when both are unset.
 */
using System;
using System.ComponentModel;
using Xceed.Utils.Collections;

namespace Xceed.Wpf.DataGrid
{
  internal abstract class RowLevel
  {
    internal static readonly RowLevel Default = new DefaultLevel();

    private RowLevel()
    {
    }

    internal bool HasValue
    {
      get
      {
        int value;
        return this.TryGetValue( out value );
      }
    }

    internal int Value
    {
      get
      {
        int value;
        if( this.TryGetValue( out value ) )
          return value;

        // Value throws when no level is set, so callers check HasValue or use TryGetValue first.
        throw new InvalidOperationException();
      }
    }

    /// <summary>
    /// Two nulls are equal, and a null left side is unequal to any instance. Otherwise the left
    /// side's Equals decides, so a numbered level compared with Default is unequal in either order.
    /// </summary>
    public static Boolean operator ==( RowLevel x, RowLevel y )
    {
      if( ( object )x == null )
        return ( object )y == null;

      return x.Equals( y );
    }

    public static Boolean operator !=( RowLevel x, RowLevel y )
    {
      return ( x == y ) == false;
    }

    /// <summary>
    /// A constant hash stays consistent with the reference equality below; NumberedLevel overrides
    /// both.
    /// </summary>
    public override Int32 GetHashCode()
    {
      return 0;
    }

    public override Boolean Equals( Object obj )
    {
      // Because obj is typed as Object, this compares references instead of calling the RowLevel
      // operator, so Default equals only itself.
      return this == obj;
    }

    internal static readonly String HasValuePropertyName = Xceed.Utils.PropertyHelper.GetPropertyName<RowLevel, Boolean>( s => s.HasValue );
    internal static readonly String ValuePropertyName = Xceed.Utils.PropertyHelper.GetPropertyName<RowLevel, Int32>( s => s.Value );

    internal abstract Boolean TryGetValue( out Int32 value );
    internal abstract void SetValue( Int32 value );
    internal abstract void ClearValue();

    private sealed class DefaultLevel : RowLevel
    {
      internal override Boolean TryGetValue( out Int32 value )
      {
        value = 0;
        return false;
      }

      internal override void SetValue( Int32 value )
      {
      }

      internal override void ClearValue()
      {
      }
    }

    internal static RowLevel Create()
    {
      return new NumberedLevel();
    }
    /// <summary>
    /// A negative level leaves the result unset: Create(-1) has HasValue false, while Create(2) has
    /// Value 2.
    /// </summary>
    internal static RowLevel Create( int level )
    {
      RowLevel value = Create();
      if( level >= 0 )
        value.SetValue( level );

      return value;
    }
    private sealed class NumberedLevel : RowLevel, INotifyPropertyChanged
    {
      public event PropertyChangedEventHandler PropertyChanged;

      public override Int32 GetHashCode()
      {
        return m_level.GetHashCode();
      }

      public override Boolean Equals( Object obj )
      {
        var other = obj as NumberedLevel;
        if( other == null )
          return false;

        return m_level.Equals( other.m_level );
      }

      internal override Boolean TryGetValue( out Int32 value )
      {
        if( m_level.HasValue )
        {
          value = m_level.Value;
          return true;
        }

        value = 0;
        return false;
      }

      internal override void SetValue( Int32 value )
      {
        // Comparing an int with the nullable field is true while it is unset, so the first set
        // always notifies. Setting the same number again raises nothing.
        if( value != m_level )
        {
          m_level = value;
          OnPropertyChanged( HasValuePropertyName );
          OnPropertyChanged( ValuePropertyName );
        }
      }

      internal override void ClearValue()
      {
        // Only notifies when a value was actually removed, so clearing an unset level is silent.
        if( m_level.HasValue )
        {
          m_level = null;
          OnPropertyChanged( HasValuePropertyName );
          OnPropertyChanged( ValuePropertyName );
        }
      }

      private Int32? m_level;

      private void OnPropertyChanged( String propertyName )
      {
        PropertyChangedEventHandler handler = this.PropertyChanged;
        if( handler != null )
          handler( this, new PropertyChangedEventArgs( propertyName ) );
      }
    }
  }
}
