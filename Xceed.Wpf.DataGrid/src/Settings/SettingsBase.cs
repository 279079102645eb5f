/*
 * Base class for settings snapshots that are copied to and from grid objects. The internal
 * ApplyTo, PersistFrom and Cleanup wrappers check their arguments, attach the DataGridControl for
 * the length of the call so subclasses can use IsFlatten and IsPersistedSettingEnabled, and detach
 * it in a finally block. The flags in effect at the last successful persist or cleanup are
 * recorded so that a later Cleanup can tell whether anything changed.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Xceed.Wpf.DataGrid.Settings
{
  public abstract class SettingsBase
  {
    #region SettingsKey Public Property
          
    /// <summary>
    /// Identifies the object this snapshot belongs to; a null or empty value throws
    /// ArgumentNullException.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public string SettingsKey
    {
      get
      {
        return m_settingsKey;
      }
      set
      {
        if (string.IsNullOrEmpty(value))
          throw new ArgumentNullException("SettingsKey");

        m_settingsKey = value;
      }
    }
    private string m_settingsKey;
    
    #endregion

    #region UserSettings Internal Property

    /// <summary>
    /// These are the recorded flags, not the grid's live ones; IsPersistedSettingEnabled reads the
    /// grid's current flags instead.
    /// </summary>
    internal UserSettings UserSettings
    {
      get
      {
        return m_userSettings;
      }
    }
    private UserSettings m_userSettings;

    #endregion

    #region IsFlatten Internal Property

    /// <summary>
    /// Always false outside the wrapper calls, because the grid reference is held only while they
    /// run.
    /// </summary>
    internal bool IsFlatten
    {
      get
      {
        return ( ( m_dataGridControl != null ) && m_dataGridControl.AreDetailsFlatten );
      }
    }

    #endregion
    
    #region Protected Methods

    protected abstract void ApplyTo(object obj);
    protected abstract void PersistFrom(object obj);
    protected abstract void Cleanup(UserSettings userSettings);

    #endregion
    
    #region Internal Constructors

    internal SettingsBase()
    {
    }

    #endregion
    
    #region Internal Methods

    internal void ApplyTo(DataGridControl dataGridControl, object obj)
    {
      if (dataGridControl == null)
        throw new ArgumentNullException("dataGridControl");

      if (obj == null)
        throw new ArgumentNullException("obj");

      m_dataGridControl = dataGridControl;

      try
      {
        this.ApplyTo(obj);
      }
      finally
      {
        m_dataGridControl = null;
      }
    }

    /// <summary>
    /// If the subclass throws, the previously recorded flags are restored, so the snapshot is not
    /// marked with flags it failed to capture.
    /// </summary>
    internal void PersistFrom(DataGridControl dataGridControl, object obj)
    {
      if (dataGridControl == null)
        throw new ArgumentNullException("dataGridControl");

      if (obj == null)
        throw new ArgumentNullException("obj");

      UserSettings oldUserSettings = m_userSettings;
      bool success = false;

      try
      {
        m_dataGridControl = dataGridControl;
        m_userSettings = dataGridControl.UserSettings;

        this.PersistFrom(obj);
        success = true;
      }
      finally
      {
        if(!success)
          m_userSettings = oldUserSettings;

        m_dataGridControl = null;
      }
    }
    
    /// <summary>
    /// The new flags are recorded only after the subclass cleanup returns without throwing.
    /// </summary>
    internal void Cleanup(DataGridControl dataGridControl, UserSettings userSettings)
    {
      if (dataGridControl == null)
        throw new ArgumentNullException("dataGridControl");

      if(userSettings == m_userSettings)
        return;

      m_dataGridControl = dataGridControl;

      try
      {
        this.Cleanup(userSettings);
        m_userSettings = userSettings;
      }
      finally
      {
        m_dataGridControl = null;
      }
    }

    #endregion
    
    #region Internal Helper Methods

    /// <summary>
    /// Returns false outside the wrapper calls, so a subclass method run without a wrapper sees
    /// every category as disabled.
    /// </summary>
    internal bool IsPersistedSettingEnabled(UserSettings userSetting)
    {
      DataGridControl dataGridControl = m_dataGridControl;
      if(dataGridControl == null)
        return false;

      return SettingsHelper.IsPersistedSettingEnabled(dataGridControl.UserSettings, userSetting);
    }

    #endregion

    /// <summary>
    /// Excluded from serialization and set only while a wrapper call is running.
    /// </summary>
    [NonSerialized]
    [XmlIgnore]
    private DataGridControl m_dataGridControl;
  }
}
