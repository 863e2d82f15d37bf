/*
 * Normalizes phone numbers by keeping only their digits, either into a form with a leading 1 for
 * the API or into a punctuated form for display.
 */
using System;
using System.Text;

namespace ParentConnectionMobile
{
  public class PhoneNumberUtility
  {
    /// <summary>
    /// Example: "(555) 123-4567" gives 5551234567, which has ten digits and no leading 1, so
    /// 15551234567 is returned. Other lengths are returned as plain digits, and null or empty input
    /// gives an empty string.
    /// </summary>
    public static string APIFormat(string phoneNumber)
    {
      if (!String.IsNullOrEmpty(phoneNumber))
      {
        StringBuilder builder = new StringBuilder();
        char[] items = phoneNumber.ToCharArray();
        bool startOne = false;
        foreach (char item in items)
        {
          if (Char.IsNumber(item))
          {
            builder.Append(item);
            if (builder.Length == 1 && item == '1')
            {
              startOne = true;
            }
          }
        }
        if (!startOne && builder.Length == 10)
        {
          builder.Insert(0, '1');
        }
        return builder.ToString();
      }
      return "";
    }

    public static string FriendlyFormat(string phoneNumber)
    {
      if (!String.IsNullOrEmpty(phoneNumber))
      {
        StringBuilder builder = new StringBuilder();
        char[] items = phoneNumber.ToCharArray();
        foreach (char item in items)
        {
          if (Char.IsNumber(item))
          {
            // Every 1 that comes before the first kept digit is dropped, so 1-555-123-4567 becomes
            // 5551234567 and then (555) 123-4567.
            if (item != '1' || builder.Length > 0)
            {
              builder.Append(item);
            }
          }
        }
        string number = builder.ToString();
        // Only the first ten digits are shown; any further digits are left out.
        if (number.Length >= 10)
        {
          return "(" + number.Substring(0, 3) + ") " + number.Substring(3, 3) + "-" + number.Substring(6, 4);
        }
        else if (number.Length == 7)
        {
          return number.Substring(0, 3) + "-" + number.Substring(3, 4);
        }
        return number;
      }
      return "";
    }

  }
}
