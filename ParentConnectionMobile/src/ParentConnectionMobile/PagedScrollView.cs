/*
 * Horizontal scroll view that works out how many whole view widths its content spans and reports
 * that count and its SelectedIndex through events. The count is recomputed whenever ContentSize or
 * Width changes.
 */
using System;

using Acr.UserDialogs;

using Xamarin.Forms;

namespace ParentConnectionMobile
{
	public class PagedScrollView : ScrollView
	{
		/// <summary>
		/// TwoWay by default; SelectedIndexChanged is raised from the change callback, so only when
		/// the value actually changes.
		/// </summary>
		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create ("SelectedIndex", typeof(int), typeof(CarouselLayout), 0,
			BindingMode.TwoWay, null,
			propertyChanged: (bindable, oldValue, newValue) => ((PagedScrollView)bindable).UpdateSelectedIndex ((int)newValue));

		public static readonly BindableProperty AnimatedProperty = BindableProperty.Create ( "Animated", typeof(bool), typeof(CarouselLayout), true,
			BindingMode.OneWay, null);

		int p_itemCount;

		public event Action<int> SelectedIndexChanged;
		public event Action<int> ItemCountChanged;

		public int ItemCount 
		{ 
			get {
				return p_itemCount;
			}
			// Every set raises ItemCountChanged, even when the value is unchanged.
			protected set {
				p_itemCount = value;
				UpdateItemCount ();
			}
		}

		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged (propertyName);

			if (propertyName == ScrollView.ContentSizeProperty.PropertyName)
				UpdateItemCountBySize ();
			else if (propertyName == VisualElement.WidthProperty.PropertyName)
				UpdateItemCountBySize ();
		}

		protected virtual void UpdateItemCountBySize()
		{
			if (this.Width > 0 && this.ContentSize.Width > 0)
			{
				// Content 1000 wide in a view 320 wide gives Floor(3.125) = 3; the check above
				// skips this while either width is zero.
				var itemCount = Convert.ToInt32( Math.Floor( this.ContentSize.Width / this.Width ) );

				ItemCount = itemCount;
			}
		}

		void UpdateItemCount()
		{
			if (null != ItemCountChanged)
				ItemCountChanged (ItemCount);
		}

		void UpdateSelectedIndex(int selectedIndex)
		{
			if (null != SelectedIndexChanged)
				SelectedIndexChanged (selectedIndex);
		}

		public PagedScrollView()
		{
			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			this.VerticalOptions = LayoutOptions.FillAndExpand;
			this.Orientation = ScrollOrientation.Horizontal;
		}

		public int SelectedIndex
		{
			get { return (int)GetValue (SelectedIndexProperty); }
			set { SetValue (SelectedIndexProperty, value); }
		}

		public bool Animated
		{
			get { return (bool)GetValue (AnimatedProperty); }
			set { SetValue (AnimatedProperty, value); }
		}
	}
}
