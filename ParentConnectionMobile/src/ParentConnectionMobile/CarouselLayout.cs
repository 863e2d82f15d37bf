/*
 * Horizontal carousel that places each child view side by side in an AbsoluteLayout, one full
 * viewport width per child, as the content of a PagedScrollView. Children come from direct adds to
 * Children or from ItemsSource, where each item gets a view from ItemTemplate with the item as its
 * BindingContext. Child add and remove events keep the base ItemCount equal to the child count,
 * except while ItemsSource rebuilds the list in bulk.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections;

namespace ParentConnectionMobile
{
	/// <summary>
	/// A layout for locational based carousels
	/// </summary>
	public class CarouselLayout : PagedScrollView
    {
		public CarouselLayout()
		{
			this.p_layout = new AbsoluteLayout();
			this.p_layout.ChildAdded += this.OnChildAdded;
			this.p_layout.ChildRemoved += this.OnChildRemoved;
			this.Content = this.p_layout;
		}
		private AbsoluteLayout p_layout;
		public IList<View> Children { get { return this.p_layout.Children; } }
		private bool _layingOutChildren = false;

		/// <summary>
		/// Child n starts at n times the width, so with a 320 wide viewport the third child sits at
		/// x 640; a child whose width differs from the viewport forces another layout, and the flag
		/// stops re-entry while this loop runs.
		/// </summary>
		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			base.LayoutChildren(x, y, width, height);
			if (this._layingOutChildren)
				return;

			this._layingOutChildren = true;
			var index = -1;
			var mustReforce = false;
			foreach (var child in this.Children) {
				++index;
				if (width < child.Width || width > child.Width)
					mustReforce = true;
				var rec = new Rectangle(index * width, 0, width, height);
				AbsoluteLayout.SetLayoutBounds(child, rec);
			}
			if (mustReforce)
				this.ForceLayout();
			this._layingOutChildren = false;
		}

		/// <summary>
		/// Bindable Property for the items source
		/// </summary>
		public static BindableProperty ItemsSourceProperty = BindableProperty.Create(propertyName: "ItemsSource", returnType: typeof(IList), declaringType: typeof(CarouselLayout), defaultValue: null, defaultBindingMode: BindingMode.OneWay, propertyChanged: (bindable, oldValue, newValue) => {
			var aView = (CarouselLayout)bindable;
			aView.ItemsSourceChanged();
		}, propertyChanging: (bindable, oldValue, newValue) => {
			var aView = (CarouselLayout)bindable;
			aView.ItemsSourceChanging();
		});
		public IList ItemsSource
		{
			get { return (IList)GetValue(ItemsSourceProperty); }
			set { SetValue(ItemsSourceProperty, value); }
		}
		private void ItemsSourceChanging() {
			var items = this.ItemsSource;
		}
		private void OnChildAdded(object sender, ElementEventArgs e) {
			// Flags are set to None so the bounds from LayoutChildren are read as absolute units,
			// not proportions.
			AbsoluteLayout.SetLayoutFlags(e.Element, AbsoluteLayoutFlags.None);
			if (!this.p_disableEvents) {
				this.ItemCount = this.p_layout.Children.Count;
			}
		}
		private void OnChildRemoved(object sender, ElementEventArgs e) {
			if (!this.p_disableEvents) {
				this.ItemCount = this.p_layout.Children.Count;
			}
		}
		private bool p_disableEvents = false;
		/// <summary>
		/// Left empty so the base version does not run; ItemCount here follows the child count.
		/// </summary>
		protected override void UpdateItemCountBySize()
		{
			return;
		}
		/// <summary>
		/// Events are suppressed so ItemCount is set once after all children are added, and a
		/// non-negative previous SelectedIndex is then restored. ItemTemplate must be set first,
		/// since CreateContent is called on it for each item.
		/// </summary>
		private void ItemsSourceChanged()
		{
			var index = this.SelectedIndex;
			this.p_disableEvents = true;
			this.p_layout.Children.Clear();
			foreach (var item in this.ItemsSource) {
				var newChild = (View)this.ItemTemplate.CreateContent();
				if (newChild != null) {
					newChild.BindingContext = item;
				}
				this.p_layout.Children.Add(newChild);
			}
			this.p_disableEvents = false;
			this.ItemCount = this.p_layout.Children.Count;
			if (index >= 0)
				this.SelectedIndex = index;
		}

		public DataTemplate ItemTemplate { get; set; }
	}
}
