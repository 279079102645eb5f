/*
 * Reports print progress as a page number, a percentage and a free-form description, raising
 * PropertyChanged only when a value actually changes. Page number and percentage change only
 * through internal setters, so outside code can read them but not set them; the description is
 * publicly settable.
 */
using System;
using System.ComponentModel;

namespace Xceed.Wpf.DataGrid.Print
{
  public class ProgressInfo : INotifyPropertyChanged
  {
    internal ProgressInfo()
      : this( null )
    {
    }

    internal ProgressInfo( object description )
    {
      m_description = description;
    }

    public int CurrentPageNumber
    {
      get
      {
        return m_currentPageNumber;
      }
    }

    internal void SetCurrentPageNumber( int pageNumber )
    {
      if( m_currentPageNumber == pageNumber )
        return;

      m_currentPageNumber = pageNumber;
      this.OnPropertyChanged( new PropertyChangedEventArgs( "CurrentPageNumber" ) );
    }

    public double PercentCompleted
    {
      get
      {
        return m_percentCompleted;
      }
    }

    internal void SetPercentCompleted( double percentCompleted )
    {
      if( m_percentCompleted == percentCompleted )
        return;

      m_percentCompleted = percentCompleted;
      this.OnPropertyChanged( new PropertyChangedEventArgs( "PercentCompleted" ) );
    }

    public object Description
    {
      get
      {
        return m_description;
      }
      set
      {
        // Null is compared against null, and any other value with its own Equals, so assigning an
        // equal description raises no event.
        if( value == null )
        {
          if( m_description == null )
            return;
        }
        else if( value.Equals( m_description ) )
          return;

        m_description = value;
        this.OnPropertyChanged( new PropertyChangedEventArgs( "Description" ) );
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Handlers run synchronously on whichever thread changed the value.
    /// </summary>
    protected virtual void OnPropertyChanged( PropertyChangedEventArgs e )
    {
      if( this.PropertyChanged != null )
        this.PropertyChanged( this, e );
    }

    private int m_currentPageNumber;
    private double m_percentCompleted;
    private object m_description;
  }
}
