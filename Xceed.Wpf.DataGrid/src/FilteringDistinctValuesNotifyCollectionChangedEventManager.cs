/*
 * Lets listeners receive a column's NotifyFilteringDistinctValuesChanged event through WPF's weak
 * event pattern, so the column keeps no strong reference to them. AddListener and RemoveListener
 * route through the single manager instance returned by CurrentManager. WPF calls StartListening
 * when a column gets its first listener and StopListening when it loses its last one. Each raised
 * event is then handed to DeliverEvent, which forwards it to every listener still registered for
 * that column.
 */
using System;
using System.Windows;

namespace Xceed.Wpf.DataGrid
{
  internal class FilteringDistinctValuesNotifyCollectionChangedEventManager : WeakEventManager
  {
    internal static void AddListener( ColumnBase source, IWeakEventListener listener )
    {
      CurrentManager.ProtectedAddListener( source, listener );
    }

    internal static void RemoveListener( ColumnBase source, IWeakEventListener listener )
    {
      CurrentManager.ProtectedRemoveListener( source, listener );
    }

    protected override void StartListening( object source )
    {
      // The cast holds because AddListener only accepts ColumnBase sources.
      ColumnBase item = ( ColumnBase )source;
      item.NotifyFilteringDistinctValuesChanged += OnNotifiyDistinctValuesChanged;
    }

    protected override void StopListening( object source )
    {
      ColumnBase item = ( ColumnBase )source;
      item.NotifyFilteringDistinctValuesChanged -= OnNotifiyDistinctValuesChanged;
    }

    private static FilteringDistinctValuesNotifyCollectionChangedEventManager CurrentManager
    {
      get
      {
        Type managerType = typeof( FilteringDistinctValuesNotifyCollectionChangedEventManager );
        FilteringDistinctValuesNotifyCollectionChangedEventManager manager = ( FilteringDistinctValuesNotifyCollectionChangedEventManager )GetCurrentManager( managerType );

        // Created lazily on first use and stored with SetCurrentManager, so later calls get the
        // same instance.
        if( manager == null )
        {
          manager = new FilteringDistinctValuesNotifyCollectionChangedEventManager();
          SetCurrentManager( managerType, manager );
        }

        return manager;
      }
    }

    private void OnNotifiyDistinctValuesChanged( object sender, EventArgs args )
    {
      DeliverEvent( sender, args );
    }
  }
}
