/*
 * Builds a list of distinct existing directories, each tagged with one or more labels that say
 * where it came from. AddBasePaths probes the isolated storage stores and every
 * Environment.SpecialFolder value. Each probe goes through Add(string, string), which drops
 * directories that do not exist. It also merges labels onto an entry whose path already matches,
 * ignoring case. PathData owns the label list for each directory and keeps empty and repeated
 * labels out of it, and ToString renders the result as an indented text listing.
 */
using System;
using System.Collections.Generic;
using System.Text;

using IsolatedStorageFile = System.IO.IsolatedStorage.IsolatedStorageFile;

namespace ParentConnectionMobile
{
  public class PathDataCollection : IReadOnlyList<PathData>
  {
    #region Private Members

    private List<PathData> p_items;

    #endregion

    #region Constructor

    public PathDataCollection()
    {
      p_items = new List<PathData>();
    }

    #endregion

    #region IReadOnlyList

    public IEnumerator<PathData> GetEnumerator()
    {
      return p_items.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return p_items.GetEnumerator();
    }

    #endregion

    #region Add Paths

    /// <summary>
    /// Each probe has its own try block, so a store or folder that throws on this platform is
    /// skipped and the remaining probes still run.
    /// </summary>
    public void AddBasePaths()
    {
      try
      {
        Add(IsolatedStorageFile.GetMachineStoreForApplication(), "IsolatedStorageFile.GetMachineStoreForApplication");
      }
      catch
      {
      }
      try
      {
        Add(IsolatedStorageFile.GetMachineStoreForAssembly(), "IsolatedStorageFile.GetMachineStoreForAssembly");
      }
      catch
      {
      }
      try
      {
        Add(IsolatedStorageFile.GetMachineStoreForDomain(), "IsolatedStorageFile.GetMachineStoreForDomain");
      }
      catch
      {
      }
      try
      {
        Add(IsolatedStorageFile.GetUserStoreForApplication(), "IsolatedStorageFile.GetUserStoreForApplication");
      }
      catch
      {
      }
      try
      {
        Add(IsolatedStorageFile.GetUserStoreForAssembly(), "IsolatedStorageFile.GetUserStoreForAssembly");
      }
      catch
      {
      }
      try
      {
        Add(IsolatedStorageFile.GetUserStoreForDomain(), "IsolatedStorageFile.GetUserStoreForDomain");
      }
      catch
      {
      }
      try
      {
        Add(IsolatedStorageFile.GetUserStoreForSite(), "IsolatedStorageFile.GetUserStoreForSite");
      }
      catch
      {
      }
      // Special folders that resolve to the same directory end up as one entry carrying several
      // labels.
      foreach (Environment.SpecialFolder sFolder in Enum.GetValues(typeof(Environment.SpecialFolder)))
      {
        try
        {
          Add(Environment.GetFolderPath(sFolder), "Environment.SpecialFolder." + sFolder.ToString());
        }
        catch
        {
        }
      }
    }

    public PathData Add(IsolatedStorageFile storageFile)
    {
      return Add(storageFile, "IsolatedStorageFile");
    }

    /// <summary>
    /// Resolves the store's directory through PathUtilities.GetIsolatedStorageFilePath, and the
    /// label is the store's text followed by its Scope. Returns null for a null store. It also
    /// returns null when the directory cannot be resolved, because Add then receives a null path.
    /// </summary>
    public PathData Add(IsolatedStorageFile storageFile, string storageType)
    {
      if (storageFile != null)
      {
        return Add(PathUtilities.GetIsolatedStorageFilePath(storageFile), storageFile.ToString() + ": " + storageFile.Scope.ToString());
      }
      return null;
    }

    /// <summary>
    /// Returns null without adding anything when either argument is null or empty, or when the
    /// directory does not exist. If an entry for the same path exists in any letter case, the label
    /// is added to it and that entry is returned. So adding "C:\A" and then "c:\a" keeps one entry
    /// with the first spelling.
    /// </summary>
    public PathData Add(string path, string pathType)
    {
      if (!String.IsNullOrEmpty(path) && !String.IsNullOrEmpty(pathType) && System.IO.Directory.Exists(path))
      {
        int iIndex = IndexOf(path);
        if (iIndex > -1)
        {
          p_items[iIndex].AddType(pathType);
          return p_items[iIndex];
        }
        else
        {
          PathData item = new PathData(path, pathType);
          p_items.Add(item);
          return item;
        }
      }
      return null;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Linear scan comparing paths ordinally and ignoring case; returns -1 when the path is absent.
    /// </summary>
    public int IndexOf(string path)
    {
      for (int i = 0; i < p_items.Count; i++)
      {
        if (String.Equals(p_items[i].Path, path, StringComparison.OrdinalIgnoreCase))
        {
          return i;
        }
      }
      return -1;
    }

    #endregion

    #region Public Properties

    public PathData this[int index]
    {
      get { return p_items[index]; }
    }

    public int Count
    {
      get { return p_items.Count; }
    }

    #endregion

    #region ToString

    /// <summary>
    /// The output starts and ends with an empty line, and each path is followed by its labels
    /// indented three spaces.
    /// </summary>
    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();
      builder.AppendLine("");
      foreach (PathData item in this)
      {
        builder.AppendLine(item.Path);
        foreach (string pathType in item.Types)
        {
          builder.AppendLine("   " + pathType);
        }
      }
      builder.AppendLine("");
      return builder.ToString();
    }

    #endregion
  }

  /// <summary>
  /// One directory path with its labels; the path is fixed at construction and the labels only
  /// grow.
  /// </summary>
  public class PathData
  {
    #region Private Members

    private string p_path;
    private List<string> p_types;

    #endregion

    #region Public Properties

    public string Path
    {
      get { return p_path; }
    }

    public IReadOnlyList<string> Types
    {
      get { return p_types; }
    }

    /// <summary>
    /// An empty type leaves the label list empty, because AddType rejects it.
    /// </summary>
    public PathData(string path, string type)
    {
      p_path = path;
      p_types = new List<string>();
      AddType(type);
    }

    #endregion

    public bool ContainsType(string type)
    {
      for (int i = 0; i < p_types.Count; i++)
      {
        if (String.Equals(p_types[i], type, StringComparison.OrdinalIgnoreCase))
        { 
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Returns true only when the label was actually added; empty labels and labels already present
    /// in any letter case return false.
    /// </summary>
    public bool AddType(string type)
    {
      if (!String.IsNullOrEmpty(type))
      {
        if (!ContainsType(type))
        {
          p_types.Add(type);
          return true;
        }
        return false;
      }
      return false;
    }
  }
}
