using System;
using System.IO;

using Xamarin.Forms;

using Galmeza.WebAPIClient;
using System.Collections.Specialized;
using System.Web;

namespace ParentConnectionMobile
{
	/// <summary>
	/// Uri like type to support reading out mobile + some app specific needs
	/// URI's are specified like: protocol:path?query.
	/// Offical System.Uri and System.UriBuilder lack the ability to parse out a query string
	/// so we're implementing a new type here.
	/// </summary>
	public class FormsUri
	{
		private string p_originalString;
		/// <summary>
		/// Gets the original string that was used to parse this uri instance.
		/// </summary>
		/// <value>The original string.</value>
		public string OriginalString
		{
			get{
				return p_originalString;
			}
		}

		private string p_protocol;
		public string Protocol
		{
			get{
				return p_protocol;
			}
		}

		private string p_path;
		public string Path
		{
			get{
				return p_path;
			}
		}

		private string p_query; //this value is expected to have a leading ?
		/// <summary>
		/// Gets the query portion
		/// </summary>
		/// <value>The string</value>
		public string Query
		{
			get{
				return p_query;
			}
		}

		private string p_pathAndQuery;
		public string PathAndQuery
		{
			get{
				return p_pathAndQuery;
			}
		}

		private ReadOnlyNameValueCollection p_queryString;
		/// <summary>
		/// Gets the query string as a read only NameValueCollection. This MUST
		/// be uri encoded (w3c spec) to avoid parsing issues.
		/// </summary>
		/// <value>The string.</value>
		public ReadOnlyNameValueCollection QueryString
		{
			get{
				return p_queryString;
			}
		}

		public FormsUri(string url)
		{
			p_originalString = url;

			//split the protocol from the rest on the "://" delimeter
			ParseInfo info = new ParseInfo(url, "://", true, false);

			if(info.DelimeterFound)
			{
				p_protocol = info.LeftPart;
				p_pathAndQuery = info.RightPart;
			}
			else
			{
				//no "://" delimeter, fall back to splitting on ":"
				ParseInfo info2 = new ParseInfo(url, ":", true, false, "", url);
				p_protocol = info2.LeftPart;
				p_pathAndQuery = info2.RightPart;
			}

			ParseInfo query = new ParseInfo(p_pathAndQuery, "?", false, true, p_pathAndQuery, "");
			p_path = query.LeftPart;
			p_query = query.RightPart;

			//now create the QueryString object
			NameValueCollection coll = new NameValueCollection();
			// A query without the leading ? stays in Query but is left out of QueryString.
			if (!string.IsNullOrEmpty(p_query) && p_query.StartsWith("?"))
			{
				//foo=1&bar=2
				foreach(string nv in p_query.Substring(1).Split('&'))
				{
					ParseInfo info1 = new ParseInfo(nv, "=");

					//the first occurence of = seperates name/value
					coll.Add(HttpUtility.UrlDecode(info1.LeftPart), 
						HttpUtility.UrlDecode(info1.RightPart));
				}
			}

			p_queryString = new ReadOnlyNameValueCollection(coll);
		}
	}
}
