/*
 * Holds a dotted version as a list of integers, with the first three exposed as Major, Minor and
 * Revision. Versions are ordered by comparing those integers position by position. Every
 * comparison path, including the operators, Equals, CompareTo and Compare, goes through
 * CompareVersion.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ParentConnectionMobile
{
  public class VersionInfo : IComparer<VersionInfo>, IComparable<VersionInfo>
  {
    #region Private Members

    private int p_major;
    private int p_minor;
    private int p_revision;
    /// <summary>
    /// All parts in order; Major, Minor and Revision copy the first three and stay 0 when there are
    /// fewer parts.
    /// </summary>
    private List<int> p_items;

    #endregion

    #region Public Properties

    public int Major
    {
      get { return p_major; }
    }

    public int Minor
    {
      get { return p_minor; }
    }

    public int Revision
    {
      get { return p_revision; }
    }

    public IReadOnlyList<int> Items
    {
      get { return p_items; }
    }

    #endregion

    #region Constructors

    public VersionInfo(params int[] version)
    {
      p_items = new List<int>();
      foreach (int v in version)
      {
        p_items.Add(v);
        switch (p_items.Count)
        {
          case 1:
            p_major = v;
            break;
          case 2:
            p_minor = v;
            break;
          case 3:
            p_revision = v;
            break; ;
        }
      }
    }

    public VersionInfo(string version)
    {
      p_items = new List<int>();
      if (!String.IsNullOrEmpty(version))
      {
        // Parts that do not parse become 0, so "2.x.5" gives 2, 0, 5; null or empty input gives no
        // parts and reads as 0.0.0.
        string[] vItems = version.Split('.');
        foreach (string v in vItems)
        {
          int iV = 0;
          Int32.TryParse(v, out iV);
          p_items.Add(iV);
          switch (p_items.Count)
          {
            case 1:
              p_major = iV;
              break;
            case 2:
              p_minor = iV;
              break;
            case 3:
              p_revision = iV;
              break; ;
          }
        }
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// True when this version is at least the given one: 2.1 checked against 2, 0 passes, and
    /// against 2, 2 fails.
    /// </summary>
    public bool CheckVersion(params int[] version)
    {
      VersionInfo tstVersion = new VersionInfo(version);
      return CheckVersion(tstVersion);
    }

    public bool CheckVersion(VersionInfo versionInfo)
    {
      return this >= versionInfo;
    }

    public int CompareTo(VersionInfo other)
    {
      return CompareVersion(this, other);
    }

    public int Compare(VersionInfo x, VersionInfo y)
    {
      return CompareVersion(x, y);
    }

    #endregion

    #region Protected Methods

    protected static int CompareInt(int x, int y)
    {
      if (x < y)
      {
        return -1;
      }
      else if (x > y)
      {
        return 1;
      }
      return 0;
    }

    protected static int CompareVersion(VersionInfo x, VersionInfo y)
    {
      // Casting to object makes these reference null tests rather than calls to the overloaded ==,
      // which would call back into this method.
      bool nullX = ((object)x == null);
      bool nullY = ((object)y == null);
      if (!nullX && !nullY)
      {
        // Only the positions both versions have are compared, so 1.2 and 1.2.5 compare as equal.
        // Parts compare numerically, so 1.10 is above 1.9.
        int count = Math.Min(x.Items.Count, y.Items.Count);
        for (int i = 0; i < count; i++)
        {
          int iResult = CompareInt(x.Items[i], y.Items[i]);
          if (iResult != 0)
          {
            return iResult;
          }
        }
        return 0;
      }
      else
      {
        if (nullX && nullY)
        {
          return 0;
        }
        else if (nullX)
        {
          // A null version sorts below any non-null one.
          return -1;
        }
        return 1;
      }
    }

    #endregion

    #region Operators

    public static bool operator >(VersionInfo x, VersionInfo y)
    {
      // Testing for exactly 1 works because CompareInt and CompareVersion only ever return -1, 0
      // or 1.
      return CompareVersion(x, y) == 1;
    }

    public static bool operator >=(VersionInfo x, VersionInfo y)
    {
      return CompareVersion(x, y) >= 0;
    }

    public static bool operator <(VersionInfo x, VersionInfo y)
    {
      return CompareVersion(x, y) == -1;
    }

    public static bool operator <=(VersionInfo x, VersionInfo y)
    {
      return CompareVersion(x, y) <= 0;
    }

    public static bool operator ==(VersionInfo x, VersionInfo y)
    {
      return CompareVersion(x, y) == 0;
    }

    public static bool operator !=(VersionInfo x, VersionInfo y)
    {
      return CompareVersion(x, y) != 0;
    }

    public override int GetHashCode()
    {
      return p_items.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      if (obj != null)
      {
        if (obj is VersionInfo)
        {
          VersionInfo v = (VersionInfo)obj;
          // Equality follows CompareTo, so the same rule of comparing only shared positions
          // applies.
          return this.CompareTo(v) == 0;
        }
        else
        {
          return false;
        }
      }
      else
      {
        return false;
      }
    }

    #endregion
  }
}
