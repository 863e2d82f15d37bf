/*
 * Turns a page into an HTML-style form. It collects name/value pairs from its hidden fields and
 * from every IFormElement control found by walking its visual tree, URL-encodes them, and sends
 * them to the Action URL through the context's API client. Controls such as submit buttons find
 * their form through GetParentForm and call TrySubmit, which runs the OnSubmit script as a gate
 * before Submit. Submit sends either a POST body or, for GET, a query string, then passes the
 * response to PageUtilities to show the resulting page. Reset returns each control to its default.
 */
using System;

using Xamarin.Forms;
using System.Collections.Generic;
using Galmeza.WebAPIClient;
using ParentConnectionMobile;

using ParentConnectionMobile.MobileUI;

namespace Xamarin.Forms
{
	public class Form : ContentPage
    {
		/// <summary>
		/// Any Method other than GET, compared ignoring case, is sent as POST, so an empty or
		/// unknown value also posts.
		/// </summary>
		string p_method = "POST";


		/// <summary>
		/// Must be set before submitting: TrySubmit and Submit do nothing while it is null, and it
		/// supplies both the script engine and the API client.
		/// </summary>
		public Context Context;

		public string Method
		{
			get
			{
				return p_method;
			}
			set
			{
				p_method = value;
			}
		}
        public string OnSubmit
        {
            get;
            set;
        }

		string p_action;

		public string Action
		{
			get
			{
				return p_action;
			}
			set
			{
				p_action = value;
			}
		}

		/// <summary>
		/// Hidden fields are serialized before any control values and are not touched by Reset.
		/// </summary>
		HiddenFields p_hiddenFields = new HiddenFields();

		public HiddenFields HiddenFields
		{
			get
			{
				return p_hiddenFields;
			}
		}

		string p_contentType = "application/x-www-form-urlencoded";

		public string ContentType
		{
			get
			{
				return p_contentType;
			}
			set
			{
				p_contentType = value;
			}
		}
		/// <summary>
		/// Climbs Parent links recursively and returns the element itself or its nearest Form
		/// ancestor; returns null when the chain ends without one or reading a Parent throws.
		/// </summary>
		public static Form GetParentForm(Element element)
		{
			if(element != null)
			{

				if(element is Form)
				{
					return (Form)element;
				}

				try 
				{
					return GetParentForm(element.Parent);
				}
				catch
				{
					
				}
			}
			return null;
		}

		public List<IFormElement> GetFormElements()
		{
			return GetChildren<IFormElement>(this);
		}

		public static List<BindableObject> GetChildren(BindableObject element)
		{
			return GetChildren<BindableObject>(element);
		}

		public static List<T> GetChildren<T>(BindableObject element)
		{
			List<T> list = new List<T>();
			GetChildren(list, element);
			return list;
		}


		/// <summary>
		/// The foreach casts each item of the sequence to BindableObject, so every child collection
		/// passed here must hold only bindable objects.
		/// </summary>
		static void GetChildren<T>(List<T> elements, System.Collections.IEnumerable childElements)
		{
			foreach(BindableObject childElement in childElements)
			{
				GetChildren(elements, childElement);
			}
		}
		/// <summary>
		/// A plain cast; callers check the element with is T first, so the cast does not fail
		/// there.
		/// </summary>
		static T ChangeType<T>(object element)

		{
			return (T)element;
		}
		/// <summary>
		/// Depth-first walk: the element is added when it is a T, then only the container kinds
		/// listed below are entered. The first matching branch wins, so a type that matches two
		/// branches is searched once. Elements are collected in child order, which later fixes the
		/// order of pairs in Serialize.
		/// </summary>
		static void GetChildren<T>(List<T> elements, BindableObject element)
		{
			if(element != null)
			{
				if(element is T)
				{
					elements.Add(ChangeType<T>(element));
				}
				if(element is StackLayout)
				{
					StackLayout stackLayout = (StackLayout)element;
					GetChildren(elements, stackLayout.Children);
				}
				else if(element is ViewCell)
				{
					GetChildren<T>(elements, ((ViewCell)element).View);
				}
				else if(element is AbsoluteLayout)
				{
					GetChildren<T>(elements, ((AbsoluteLayout)element).Children);
				}
				else if(element is ContentView)
				{
					GetChildren(elements, ((ContentView)element).Content);
				}
				else if(element is Frame)
				{
					GetChildren(elements, ((Frame)element).Content);
				}
				else if(element is Grid)
				{
					GetChildren(elements, ((Grid)element).Children);
				}
				else if(element is ScrollView)
				{
					GetChildren(elements, ((ScrollView)element).Content);
				}
				else if(element is TableView)
				{

					// A table's root and sections are added when they are T themselves; cells are
					// recursed, so entry and switch cells are found and a ViewCell's View is
					// searched.
					var tableView = (TableView)element;
					TableRoot root = tableView.Root;

					if(root is T)
					{
						elements.Add(ChangeType<T>(root));
					}

					foreach(TableSection section in root)
					{
						if(section is T)
						{
							elements.Add(ChangeType<T>(section));
						}

						foreach(Cell cell in section)
						{
							GetChildren(elements, cell);
						}
					}
				}
				else if(element is ContentPage)
				{
					GetChildren(elements, ((ContentPage)element).Content);
				}
				else if(element is MasterDetailPage)
				{
					// Both halves of a master-detail page are searched, while a navigation page
					// contributes only its current page.
					var masterDetailPage = (MasterDetailPage)element;
					GetChildren(elements, masterDetailPage.Master);
					GetChildren(elements, masterDetailPage.Detail);
				}
				else if(element is MultiPage<Page>)
				{
					GetChildren(elements, ((MultiPage<Page>)element).Children);
				}
				else if(element is MultiPage<ContentPage>)
				{
					GetChildren(elements, ((MultiPage<ContentPage>)element).Children);
				}
				else if(element is NavigationPage)
				{
					GetChildren(elements, ((NavigationPage)element).CurrentPage);
				}
			}
		}

		/// <summary>
		/// Each element is reset independently; an exception from one is swallowed so the rest
		/// still reset.
		/// </summary>
		public void Reset()
		{
			foreach(IFormElement formElement in GetFormElements())
			{
				try 
				{
					formElement.Reset();
				}
				catch 
				{
					
				}
			}
		}


		/// <summary>
		/// Returns true once Submit has been started; because Submit is async void, true says
		/// nothing about whether the request succeeds.
		/// </summary>
		public bool TrySubmit()
		{
			if(Context != null)
			{
				bool submit = false;
				if(!string.IsNullOrWhiteSpace(this.OnSubmit))
				{
					try
					{
						// Only a script result that is the boolean false cancels. A null or
						// non-boolean result, or a script that throws, counts as approval, so a
						// script returning the string "false" still submits.
						object result = Context.Scripting.EvaluateScript(this.OnSubmit, this, null);
						if(result != null && result is bool)
						{
							submit = (bool)result;
						}
						else
						{
							submit = true;
						}
					}
					catch
					{
						submit = true;
					}
				}
				else
				{
					submit = true;
				}

				if(submit)
				{
					Submit();
					return true;
				}
				return false;
			}
			return false;
		}

		public async void Submit()
		{
			if(Context != null)
			{
				string url = this.Action;

				if(!string.IsNullOrWhiteSpace(url))
				{
					// IsBusy stays true across the awaited request and is cleared after either the
					// response page is built or the error alert closes.
					this.IsBusy = true;
					string content = Serialize();

					bool postRequest = false;

					if(string.Equals(this.Method, "GET", StringComparison.OrdinalIgnoreCase))
					{
						postRequest = false;
					}
					else
					{
						postRequest = true;
					}

					CachedHttpResponse response = null;
					try
					{
						if(postRequest)
						{
						
							// The serialized pairs form the request body, labelled with
							// ContentType, which defaults to URL-encoded form data.
							response = await Context.APIClient.PostAsync(url, new BinaryHttpRequestData(this.ContentType, content));
						}
						else
						{
							// For GET, Action a/b?x=1 with content n=v becomes a/b?n=v; the
							// original query is replaced, not merged.
							int queryIndex = url.IndexOf("?", StringComparison.Ordinal);
							if(queryIndex > -1)
							{
								// strip off query
								url = url.Substring(0, queryIndex);
							}
							url = url + "?" + content;
							response = await Context.APIClient.GetAsync(url);
						}


						if(response != null)
						{
							// The final URL, including the query for GET, is handed on together
							// with the response to build the next page; a null response skips
							// this.
							await PageUtilities.GetPageAsync(Context, url, response);
						}
					}
					catch(Exception ex)
					{
						// A failed send is told to the user and leaves the form as it was.
						await DisplayAlert("", ex.Message, "OK");
					}

					this.IsBusy = false;
				}
			}
		}

		/// <summary>
		/// Hidden fields go first in insertion order, then controls in tree order. Nothing removes
		/// duplicates, so a name may appear more than once, and a field or control that throws is
		/// left out while the others are kept.
		/// </summary>
		public string Serialize()
		{
			System.Text.StringBuilder output = new System.Text.StringBuilder();
			foreach(HiddenField hiddenField in p_hiddenFields)
			{
				try
				{
					AppendValue(output, hiddenField.Name, hiddenField.Value);
				}
				catch
				{
					
				}
			}
			// go through controls
			foreach(IFormElement formElement in GetFormElements())
			{

				try 
				{
					AppendValue(output, formElement.Name, formElement.GetFormValue());
				}
				catch 
				{

				}
			}
			return output.ToString();
		}

		/// <summary>
		/// Skips pairs with an empty name or a null value, while an empty value still yields name=.
		/// Both parts are URL-encoded, so name "a b" with value "x&amp;y" becomes a+b=x%26y, and
		/// &amp; is written only before the second and later pairs.
		/// </summary>
		void AppendValue(System.Text.StringBuilder output, string name, string value)
		{
			if(!string.IsNullOrEmpty(name) && value != null)
			{
				if(output.Length > 0)
				{
					output.Append("&");
				}

				output.Append(System.Web.HttpUtility.UrlEncode(name));
				output.Append("=");
				output.Append(System.Web.HttpUtility.UrlEncode(value));
			}
		}

	}
}
