/*
 * Reads, writes, deletes and commits string settings through the platform IUserPreferences
 * service. Every call passes a context object that the service creates once, on first use, and
 * that this instance then reuses. Failures never reach the caller: reads fall back to the default
 * value or an empty key list, and writes, deletes and commits report false.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace ParentConnectionMobile
{
  public class UserPreferences
  {
    #region Private Members

    private IUserPreferences p_interface;
    private object p_context;
    /// <summary>
    /// Set after the first GetContext call even when no service exists, so the service's GetContext
    /// runs at most once.
    /// </summary>
    private bool p_contextInitialized;

    #endregion

    #region Constructors

    public UserPreferences()
    {
      p_interface = DependencyService.Get<IUserPreferences>();
    }

    #endregion

    public string GetValue(string key)
    {
      return GetValue(key, null);
    }

    public System.Collections.Generic.ICollection<string> AllKeys
    {
      get
      {
        System.Collections.Generic.ICollection<string> keys = null;
        try
        {
          // A missing service or a throwing call leaves keys null, and an empty list is returned
          // in its place, so callers never get null.
          keys = p_interface.GetAllKeys(GetContext());
        }
        catch { }
        if (keys == null)
        {
          keys = new List<string>();
        }
        return keys;
      }
    }

    public string GetValue(string key, string defaultValue)
    {
      try
      {
        if (p_interface != null)
        {
          return p_interface.GetValue(GetContext(), key, defaultValue);
        }
        else
        {
          return defaultValue;
        }
      }
      catch
      {
        return defaultValue;
      }
    }

    public bool SetValueCommit(string key, string value)
    {
      // Commit runs only if SetValue returned true, because && stops at the first false.
      return SetValue(key, value) && Commit();
    }

    public bool DeleteValueCommit(string key)
    {
      return DeleteValue(key) && Commit();
    }

    public bool DeleteValue(string key)
    {
      try
      {
        if (p_interface != null)
        {
          return p_interface.DeleteValue(GetContext(), key);
        }
        else
        {
          return false;
        }
      }
      catch
      {
        return false;
      }
    }

    public bool SetValue(string key, string value)
    {
      try
      {
        if (p_interface != null)
        {
          return p_interface.SetValue(GetContext(), key, value);
        }
        else
        {
          return false;
        }
      }
      catch
      {
        return false;
      }
    }

    public bool Commit()
    {
      try
      {
        if (p_interface != null)
        {
          return p_interface.Commit(GetContext());
        }
        else
        {
          return false;
        }
      }
      catch
      {
        return false;
      }
    }

    private object GetContext()
    {
      if (!p_contextInitialized)
      {
        if (p_interface != null)
        {
          p_context = p_interface.GetContext();
        }
        p_contextInitialized = true;
      }
      return p_context;
    }
  }
}
