/*
 * Builds image addresses and image sources for the app's API and locates on-disk storage folders.
 * Image URIs are resolved through the API client and tagged with a display scale that is read once
 * and then cached. Image sources take their caching settings from the Context, or use a fixed
 * default when there is none. Reflection reads a non-public cache key from UriImageSource and a
 * Root path from an IsolatedStorageFile. Any failure along these paths yields null rather than an
 * exception.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Xamarin.Forms;

using Galmeza.WebParsing;
using ParentConnectionMobile.MobileUI;

namespace ParentConnectionMobile
{
  public static class PathUtilities
  {
    #region Images

    /// <summary>
    /// A negative value means the scale has not been read yet; GetImageScale fills it on first use.
    /// </summary>
    private static double p_imageScale = -1d;

    private static double GetImageScale()
    {
      if (p_imageScale < 0)
      {
        Display display = new Display();
        p_imageScale = display.ImageScale;
      }
      return p_imageScale;
    }

    public static Uri GetImageUri(Context context, string url)
    {
      try
      {
        if (!String.IsNullOrEmpty(url))
        {
          url = context.APIClient.RelativeUrl(url);
          // Invariant culture keeps a decimal point in the scale, so 1.5 is sent as 1.5 rather
          // than 1,5 under some locales.
          return UrlUtilities.ChangeQueryString(new Uri(url), "scale", Convert.ToString(GetImageScale(), CultureInfo.InvariantCulture));
        }
      }
      catch
      {
      }
      return null;
    }

    public static UriImageSource GetUriImageSource(Context context, string url)
    {
      try
      {
        return PathUtilities.GetUriImageSource(context, PathUtilities.GetImageUri(context, url));
      }
      catch
      {
      }
      return null;
    }

    public static UriImageSource GetUriImageSource(Context context, Uri uri)
    {
      try
      {
        if (uri != null)
        {
          UriImageSource source = new UriImageSource();
          source.Uri = uri;
          if (context != null)
          {
            source.CachingEnabled = context.ImageCachingEnabled;
            source.CacheValidity = context.ImageCacheValidity;
          }
          else
          {
            // Without a context, caching is on with a validity of 180 days.
            source.CachingEnabled = true;
            source.CacheValidity = new TimeSpan(180, 0, 0, 0);
          }
          return source;
        }
      }
      catch
      {
      }
      return null;
    }

    private static string GetImageCacheKey(Uri uri)
    {
      try
      {
        Type type = typeof(UriImageSource);
        // Looks up a non-public static GetCacheKey method on UriImageSource; returns null if the
        // method is absent or the call throws.
        MethodInfo method = type.GetMethod("GetCacheKey", BindingFlags.NonPublic | BindingFlags.Static);
        if (method != null)
        {
          return (string)method.Invoke(type, new object[] { uri });
        }
      }
      catch
      {
      }
      return null;
    }

    public static string ImageLoaderCacheFile(Uri uri)
    {
      try
      {
        string cacheKey = PathUtilities.GetImageCacheKey(uri);
        // Returns null when no cache key could be obtained.
        if (!String.IsNullOrEmpty(cacheKey))
        {
          return Path.Combine(ImageLoaderCachePath(), cacheKey);
        }
      }
      catch
      {
      }
      return null;
    }

    public static string ImageLoaderCachePath()
    {
      return Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
        ".isolated-storage",
        "ImageLoaderCache"
      );
    }

    public static string GetIsolatedStorageFilePath(IsolatedStorageFile storageFile)
    {
      try
      {
        if (storageFile != null)
        {
          // Root is read whether it is public or not; a missing or empty value gives null.
          PropertyInfo rootProperty = storageFile.GetType().GetProperty("Root", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
          string root = "";
          if (rootProperty != null)
          {
            root = (string)rootProperty.GetValue(storageFile);
            if (!String.IsNullOrEmpty(root))
            {
              return root;
            }
          }
        }
      }
      catch
      {
      }
      return null;
    }

    #endregion
  }
}
