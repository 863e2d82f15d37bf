/*
 * Parses a search query into terms and tests whether text contains all of them. Terms come from
 * GetSearchTerms, and both SearchTermsMatch overloads require every term to appear as a
 * case-insensitive substring.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ParentConnectionMobile
{
  public class SearchUtility
  {
    #region Search Items

    /// <summary>
    /// Whitespace splits terms except inside double quotes, and the quote marks themselves are
    /// dropped, so math "field trip" 5 gives math, field trip and 5. An unclosed quote keeps the
    /// rest of the query as one term. Null or blank input gives an empty list.
    /// </summary>
    public static List<string> GetSearchTerms(string query)
    {
      List<string> items = new List<string>();
      if (!String.IsNullOrWhiteSpace(query))
      {
        bool bQuote = false;
        StringBuilder builder = new StringBuilder();
        char[] chars = query.ToCharArray();
        foreach (char c in chars)
        {
          if (Char.IsWhiteSpace(c))
          {
            if (bQuote)
            {
              builder.Append(c);
            }
            else if (builder.Length > 0)
            {
              items.Add(builder.ToString());
              builder.Clear();
            }
          }
          else if (c == '"')
          {
            bQuote = !bQuote;
          }
          else
          {
            builder.Append(c);
          }
        }
        if (builder.Length > 0)
        {
          items.Add(builder.ToString());
          builder.Clear();
        }
      }
      return items;
    }

    /// <summary>
    /// Each term must occur in at least one non-empty item. Null items or an empty term list return
    /// false.
    /// </summary>
    public static bool SearchTermsMatch(IEnumerable<string> items, IEnumerable<string> searchTerms)
    {
      bool match = false;
      if (items != null)
      {
        foreach (string searchTerm in searchTerms)
        {
          bool bMatch = false;
          foreach (string item in items)
          {
            if (!String.IsNullOrEmpty(item) && item.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) > -1)
            {
              bMatch = true;
              break;
            }
          }
          if (bMatch)
          {
            match = true;
          }
          else
          {
            return false;
          }
        }
      }
      return match;
    }

    /// <summary>
    /// Unlike the overload above, an empty term list returns true for non-empty text; empty text
    /// always returns false.
    /// </summary>
    public static bool SearchTermsMatch(string text, IEnumerable<string> searchTerms)
    {
      if (!String.IsNullOrEmpty(text))
      {
        foreach (string searchTerm in searchTerms)
        {
          if (text.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) < 0)
          {
            return false;
          }
        }
        return true;
      }
      return false;
    }

    #endregion
  }
}
