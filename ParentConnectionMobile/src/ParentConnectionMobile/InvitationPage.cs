/*
 * Provides the text of an app invitation and a page offering ways to send it. InvitationMessages
 * builds a fixed subject and a body that greets the recipient, followed by the pitch and the
 * configured download URL. InvitationPage shows a loading view until its first OnShow. It then
 * builds a table with a contacts entry, plus email and text entries only where the device's
 * messaging says it can send them. The email and text entries send the nameless invitation body
 * with no recipient.
 */
using System;
using System.Text;

using Xamarin.Forms;

using XLabs.Forms.Controls;

using Telranix.Grades;

namespace ParentConnectionMobile
{
	#region InvitationMessages
	public static class InvitationMessages
	{
		public static string GetMessageSubject()
		{
			return "Check out E-notes for Northfield Academy";
		}

		public static string GetMessageBody()
		{
			return GetMessageBody( "" );
		}

		/// <summary>
		/// With a name, the greeting becomes "Hey", a space and the trimmed name. A null, empty or
		/// whitespace-only name gives just "Hey,", which is also what the parameterless overload
		/// produces by passing an empty string.
		/// </summary>
		public static string GetMessageBody( string firstName )
		{
			var stringBuilder	= new StringBuilder();
			stringBuilder.Append( "Hey" );
			if( !string.IsNullOrWhiteSpace( firstName ) )
			{
				stringBuilder.Append( " " );
				stringBuilder.Append( firstName.Trim() );
			}
			stringBuilder.Append( ",\n\n" );
			stringBuilder.Append( "You should check out E-notes for Northfield Academy. It's an app that lets you view grades and attendance from the school's parent portal, and it's WAY faster and easier than logging on to the site from your phone.\n\n" );
			stringBuilder.Append( "You can download the app here: " );
			stringBuilder.Append( Config.DownloadUrl );

			return stringBuilder.ToString();
		}
	}
	#endregion

	#region InvitationPage
	public class InvitationPage : ContentPage , IStudentPage
	{
		#region Constructor and Private Members
		private Messaging		p_messaging;
		/// <summary>
		/// Guards InitContent so the table is built once, on the first OnShow rather than at
		/// construction.
		/// </summary>
		private bool			p_initialized;

		public InvitationPage()
		{
			Title	= "Invite";
			Content	= new LoadingView();
		}
		#endregion

		#region IStudentPage Implementation
		public void OnShow()
		{
			if (!p_initialized)
			{
				p_initialized = true;
				InitContent();
			}
		}

		public bool IsCurrentPage { get; set; }

		public bool IsNextPage { get; set; }

		public bool IsPreviousPage { get; set; }

		public bool IsInitialized()
		{
			return p_initialized;
		}

		public void OnDefer()
		{
			// Nothing to do
		}

		/// <summary>
		/// Always reports not deferred, which matches OnDefer doing nothing.
		/// </summary>
		public bool IsDeferred()
		{
			return false;
		}
		#endregion

		#region Init page
		protected void InitContent()
		{
			// Created before the cells because its capability checks decide which cells appear.
			p_messaging			= new Messaging();

			// Set the content
			var tableView		= new TableView();
			tableView.HasUnevenRows	= true;

			// Set the table section
			var section			= new TableSection( "" );

			// Invite from contacts
			var contactCell		= ImageCell( "Contact.png" , "Contacts" , "Invite friends from your contacts." , true );
			// The contacts cell is the only one built with an accessory, and the only one that
			// pushes another page.
			contactCell.Tapped	+= ( source , args ) =>
				{
					Navigation.PushAsync( new InvitationContactsPage() );
				};
			section.Add( contactCell );

			// Invite from email
			if( p_messaging.CanSendEmail() )
			{
				var emailCell	= ImageCell( "Email.png" , "Email" , "Invite friends via email." , false );
				emailCell.Tapped	+= ( source , args ) =>
					{
						// Passes a null recipient and the body without a name.
						p_messaging.SendEmail( this , null , InvitationMessages.GetMessageSubject() , InvitationMessages.GetMessageBody() , false );
					};
				section.Add( emailCell );
			}

			// Invite from text
			if( p_messaging.CanSendText() )
			{
				var textCell	= ImageCell( "Chats.png" , "Message" , "Invite friends via text message." , false );
				textCell.Tapped	+= ( source , args ) =>
					{
						p_messaging.SendText( this , null , InvitationMessages.GetMessageBody() );
					};
				section.Add( textCell );
			}

			// Add the section
			tableView.Root.Add( section );

			// Set the page content
			Content				= tableView;
		}

		/// <summary>
		/// Builds a 52-high row: an image, then a stacked title in the medium font and a detail
		/// line in the small font with the app's detail text color. The accessory flag is passed
		/// through to the cell.
		/// </summary>
		public ExtendedViewCell ImageCell( string imageSource , string text , string detail , bool showAccessory )
		{
			// Create the main content
			var layout							= new StackLayout();
			layout.Orientation					= StackOrientation.Horizontal;

			// Set padding based upon os
			if( Device.OS == TargetPlatform.iOS )
				layout.Padding					= new Thickness( 16 , 5 , 5 , 5 );
			else
				layout.Padding					= new Thickness( 16 , 5 , 5 , 5 );

			layout.Spacing						= 8;

			// Create the image
			var image							= new Image();
			image.Source						= imageSource;
			layout.Children.Add( image );

			// Create the inner layout
			var innerLayout						= new StackLayout();
			innerLayout.Orientation				= StackOrientation.Vertical;
			innerLayout.HorizontalOptions		= LayoutOptions.FillAndExpand;

			// Create the label
			var label							= new Label();
			label.Text							= text;
			AppStyle.FontOfSize( NamedSize.Medium ).SetFont( label );
			innerLayout.Children.Add( label );

			// Create some detail text
			var detailLabel						= new Label();
			detailLabel.Text					= detail;
			AppStyle.FontOfSize( NamedSize.Small ).SetFont( detailLabel );
			detailLabel.TextColor				= Color.FromHex( AppStyle.DetailTextColor );
			innerLayout.Children.Add( detailLabel );

			// Set inner layout spacing
			innerLayout.Spacing					= 4;

			// Add inner layout
			layout.Children.Add( innerLayout );

			// Create the cell and return it
			return new ExtendedViewCell
				{
					View					= layout ,
					Height					= 52 ,
					ShowAccessory			= showAccessory
				};
		}
		#endregion
	}
	#endregion
}
