/*
 * Static shortcuts over UserPreferences that create a fresh instance for each call and commit
 * after each write.
 */
namespace ParentConnectionMobile
{
  public static class UserPrefs
  {
    public static string GetValue(string key)
    {
      return GetValue(key, null);
    }

    public static string GetValue(string key, string defaultValue)
    {
      UserPreferences prefs = new UserPreferences();
      return prefs.GetValue(key, defaultValue);
    }

    public static bool SetValue(string key, string value)
    {
      UserPreferences prefs = new UserPreferences();
      return prefs.SetValueCommit(key, value);
    }

    /// <summary>
    /// All values are set first, and then a single Commit is made if at least one set succeeded.
    /// The result is false if any item is null, any set fails or the commit fails. No items gives
    /// true with no commit.
    /// </summary>
    public static bool SetValues(params NameValue[] items)
    {
      UserPreferences prefs = new UserPreferences();
      int iCommits = 0;
      bool bReturn = true;
      foreach (NameValue item in items)
      {
        if (item != null)
        {
          if (!prefs.SetValue(item.Name, item.Value))
          {
            bReturn = false;
          }
          else
          {
            iCommits++;
          }
        }
        else
        {
          bReturn = false;
        }
      }
      if (iCommits > 0)
      {
        if (!prefs.Commit())
        {
          bReturn = false;
        }
      }
      return bReturn;
    }
  }
}
