/*
 * Represents one slot of a virtual page: it keeps its position in the page and its item data, and
 * relies on the owning page for locking and global position.
 */
using System;
namespace Xceed.Wpf.DataGrid
{
  internal sealed class VirtualPageEntry
  {
    internal VirtualPageEntry( VirtualPage owner, int index )
    {
      // A null owner is rejected because AcquireLock and GetGlobalIndex dereference it.
      if( owner == null )
        throw new ArgumentNullException( "owner" );

      m_owner = owner;
      m_index = index;
    }

    internal VirtualPage Owner
    {
      get
      {
        return m_owner;
      }
    }

    internal int Index
    {
      get
      {
        return m_index;
      }
    }

    internal VirtualizedItemInfo Data
    {
      get
      {
        return m_data;
      }
      set
      {
        m_data = value;
      }
    }

    internal IDisposable AcquireLock()
    {
      return m_owner.AcquireLock();
    }
    internal int GetGlobalIndex()
    {
      int ownerIndex = m_owner.GetGlobalIndex();
      // A negative owner index is returned unchanged; otherwise the offsets add, e.g. 200 + 5 =
      // 205.
      if( ownerIndex < 0 )
      {
        return ownerIndex;
      }
      return ownerIndex + m_index;
    }

    #region Private Fields

    private readonly VirtualPage m_owner;
    private readonly int m_index;
    private VirtualizedItemInfo m_data;

    #endregion
  }
}
