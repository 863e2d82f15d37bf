/*
 * Page indicator made of a horizontal row of bullet-glyph labels, one per item, where the dot at
 * SelectedIndex gets the active color and opacity and every other dot the inactive ones. Each
 * style property's change handler reapplies the whole style to every dot, using its new value with
 * the current values of the rest. ItemCount grows or trims the row to match, and tapping a dot
 * moves the selection one step toward it, which raises SelectedIndexChanged through the
 * SelectedIndex handler. PageIndicatorDotButton is the dot itself, a Label sized by its font size
 * that forwards taps.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;

namespace ParentConnectionMobile
{
	/// <summary>
	/// A page indicator that allows children to be the dots (using the sublcasss PageIndicatorCustomDot)
	/// </summary>
	public class PagerIndicatorDots : ContentView
	{
		/// <summary>
		/// Raised with the new index after the dots are restyled, whether SelectedIndex was set by
		/// code, a binding or a tap.
		/// </summary>
		public event Action<int> SelectedIndexChanged;

		/// <summary>
		/// What the opacity should be when it's the active dot
		/// </summary>
		public static readonly BindableProperty ActiveDotOpacityProperty = BindableProperty.Create(propertyName: "ActiveDotOpacity", returnType: typeof(double), declaringType: typeof(PagerIndicatorDots), defaultValue: 0.666666, defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: (bindable, oldValue, newValue) => {
			var indicator = (PagerIndicatorDots)bindable;
			var iNewValue = (double)newValue;
			// newValue is used for the active opacity and the current properties for the other
			// four settings, so only this aspect of the styling changes; the other style handlers
			// follow the same pattern.
			indicator.SetDotSelected(indicator.SelectedIndex, iNewValue, indicator.InactiveDotOpacity, indicator.ActiveDotColor, indicator.InactiveDotColor);
		}, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
		public double ActiveDotOpacity
		{
			get { return (double)GetValue(ActiveDotOpacityProperty); }
			set { SetValue(ActiveDotOpacityProperty, value); }
		}

		/// <summary>
		/// What the opacity should be when it's not the active dot
		/// </summary>
		public static readonly BindableProperty InactiveDotOpacityProperty = BindableProperty.Create(propertyName: "InactiveDotOpacity", returnType: typeof(double), declaringType: typeof(PagerIndicatorDots), defaultValue: 0.333333, defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: (bindable, oldValue, newValue) => {
			var indicator = (PagerIndicatorDots)bindable;
			var iNewValue = (double)newValue;
			indicator.SetDotSelected(indicator.SelectedIndex, indicator.ActiveDotOpacity, iNewValue, indicator.ActiveDotColor, indicator.InactiveDotColor);
		}, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
		public double InactiveDotOpacity
		{
			get { return (double)GetValue(InactiveDotOpacityProperty); }
			set { SetValue(InactiveDotOpacityProperty, value); }
		}

		/// <summary>
		/// The color of the active dots
		/// </summary>
		public static readonly BindableProperty ActiveDotColorProperty = BindableProperty.Create(propertyName: "ActiveDotColor", returnType: typeof(Color), declaringType: typeof(PagerIndicatorDots), defaultValue: Color.Black, defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: (bindable, oldValue, newValue) => {
			var indicator = (PagerIndicatorDots)bindable;
			var iNewValue = (Color)newValue;
			indicator.SetDotSelected(indicator.SelectedIndex, indicator.ActiveDotOpacity, indicator.InactiveDotOpacity, iNewValue, indicator.InactiveDotColor);
		}, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
		public Color ActiveDotColor
		{
			get { return (Color)GetValue(ActiveDotColorProperty); }
			set { SetValue(ActiveDotColorProperty, value); }
		}

		/// <summary>
		/// The color of the inactvie dots
		/// </summary>
		public static readonly BindableProperty InactiveDotColorProperty = BindableProperty.Create(propertyName: "InactiveDotColor", returnType: typeof(Color), declaringType: typeof(PagerIndicatorDots), defaultValue: Color.Black, defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: (bindable, oldValue, newValue) => {
			var indicator = (PagerIndicatorDots)bindable;
			var iNewValue = (Color)newValue;
			indicator.SetDotSelected(indicator.SelectedIndex, indicator.ActiveDotOpacity, indicator.InactiveDotOpacity, indicator.ActiveDotColor, iNewValue);
		}, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
		public Color InactiveDotColor
		{
			get { return (Color)GetValue(InactiveDotColorProperty); }
			set { SetValue(InactiveDotColorProperty, value); }
		}

		/// <summary>
		/// The size of the dots
		/// </summary>
		public static readonly BindableProperty DotSizeProperty = BindableProperty.Create(propertyName: "DotSize", returnType: typeof(double), declaringType: typeof(PagerIndicatorDots), defaultValue: 23.0, defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: (bindable, oldValue, newValue) =>
		{
			var indicator = (PagerIndicatorDots)bindable;
			var iNewValue = (double)newValue;
			// Only existing dots are resized; dots created later read DotSize in SetItemCount.
			indicator.SetDotSizes(iNewValue);
		}, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
		public double DotSize
		{
			get { return (double)GetValue(DotSizeProperty); }
			set { SetValue(DotSizeProperty, value); }
		}
		/// <summary>
		/// The glyph size follows each label's FontSize.
		/// </summary>
		protected void SetDotSizes(double dotSize) {
			foreach (var button in this.Buttons()) {
				button.SetSize(dotSize);
			}
		}

		/// <summary>
		/// The selected index
		/// </summary>
		public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(propertyName: "SelectedIndex", returnType: typeof(int), declaringType: typeof(PagerIndicatorDots), defaultValue: default(int), defaultBindingMode: BindingMode.TwoWay, validateValue: null, propertyChanged: (bindable, oldValue, newValue) => {
			var indicator = (PagerIndicatorDots)bindable;
			var iNewValue = (int)newValue;
			// The TwoWay binding mode lets a tap-driven change flow back to the bound source.
			indicator.SetDotSelected(iNewValue, indicator.ActiveDotOpacity, indicator.InactiveDotOpacity, indicator.ActiveDotColor, indicator.InactiveDotColor);
			if(indicator.SelectedIndexChanged != null) {
				indicator.SelectedIndexChanged(iNewValue);
			}
		}, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
		public int SelectedIndex
		{
			get { return (int)GetValue(SelectedIndexProperty); }
			set { SetValue(SelectedIndexProperty, value); }
		}
		/// <summary>
		/// An index that matches no dot, such as -1 or one past the last dot, leaves every dot in
		/// the inactive style.
		/// </summary>
		protected void SetDotSelected(int selectedIndex, double activeOpacity, double inactiveOpacity, Color activeColor, Color inactiveColor) {
			foreach (var button in this.Buttons()) {
				button.SetSelected(selectedIndex, activeOpacity, inactiveOpacity, activeColor, inactiveColor);
			}
		}

		/// <summary>
		/// The item count
		/// </summary>
		public static readonly BindableProperty ItemCountProperty = BindableProperty.Create(propertyName: "ItemCount", returnType: typeof(int), declaringType: typeof(PagerIndicatorDots), defaultValue: default(int), defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: (bindable, oldValue, newValue) => {
			var aView = (PagerIndicatorDots)bindable;
			aView.SetItemCount((int)newValue);
		}, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
		public int ItemCount
		{
			get { return (int)GetValue(ItemCountProperty); }
			set { SetValue(ItemCountProperty, value); }
		}
		/// <summary>
		/// New dots are created from the current count upward with the current style and selection
		/// and get the tap handler; excess dots are removed from the end. Going from 2 to 5 adds
		/// dots 2, 3 and 4; going from 5 to 3 removes 4 then 3. The row is hidden for zero or one
		/// item.
		/// </summary>
		protected void SetItemCount(int count) {
			var current = this.p_dots.Children.Count;
			if (count > current) {
				var size = DotSize;
				var activeColor = ActiveDotColor;
				var inactiveColor = InactiveDotColor;
				var activeOpacity = ActiveDotOpacity;
				var inactiveOpacity = InactiveDotOpacity;
				var sIndex = SelectedIndex;

				for(int x = current; x < count; ++x) {
					var dot = new PageIndicatorDotButton(x, sIndex, size, activeOpacity, inactiveOpacity, activeColor, inactiveColor);
					dot.Tapped += DotTapped;
					p_dots.Children.Add(dot);
				}
			} else if (count < current) {
				// Removing from the highest index down keeps each remaining dot's stored Index
				// equal to its position.
				for(int x = current-1; x >= count; --x) {
					p_dots.Children.RemoveAt(x);
				}
			}

			p_dots.IsVisible = count > 1;
		}

		/// <summary>
		/// Holds only PageIndicatorDotButton children, since Buttons casts every child to that
		/// type.
		/// </summary>
		protected StackLayout p_dots;

		public PagerIndicatorDots()
		{
			this.p_dots = new StackLayout();
			this.p_dots.HorizontalOptions = LayoutOptions.CenterAndExpand;
			this.p_dots.VerticalOptions = LayoutOptions.Center;
			this.p_dots.Orientation = StackOrientation.Horizontal;
			this.p_dots.Padding = new Thickness(0,-10,0,0);
			this.Content = p_dots;
		}

		/// <summary>
		/// A tap steps one toward the tapped dot instead of jumping: with dot 1 selected, tapping
		/// dot 4 selects 2, and tapping the selected dot does nothing.
		/// </summary>
		protected void DotTapped(object sender, EventArgs e) {
			if (sender != null && sender is PageIndicatorDotButton)
			{
				var index = ((PageIndicatorDotButton)sender).Index;
				var sIndex = SelectedIndex;
				if (index > sIndex)
					SetIndexByTap(sIndex + 1);
				else if (index < sIndex)
					SetIndexByTap(sIndex - 1);
			}
		}
		/// <summary>
		/// Indexes outside 0 to the dot count minus one are ignored, so stepping past either end
		/// has no effect.
		/// </summary>
		protected void SetIndexByTap(int index) {
			if (index >= 0 && index < this.p_dots.Children.Count)
				this.SelectedIndex = index;
		}
		/// <summary>
		/// Each child is cast as it is yielded, so a child of another type would throw
		/// InvalidCastException mid-enumeration.
		/// </summary>
		protected IEnumerable<PageIndicatorDotButton> Buttons() {
			for (int i = 0; i < this.p_dots.Children.Count; ++i)
				yield return (PageIndicatorDotButton)this.p_dots.Children[i];
		}
	}

	/// <summary>
	/// A single dot: a centered bullet glyph whose Index is fixed at construction and compared with
	/// the selected index to pick its style.
	/// </summary>
	public class PageIndicatorDotButton : Label
	{
		public int Index { get { return p_index; } }
		private int p_index;

		public event EventHandler Tapped;
		private TapGestureRecognizer p_recognizer;
		public PageIndicatorDotButton(int index, int selectedIndex, double dotSize, double activeOpacity, double inactiveOpacity, Color activeColor, Color inactiveColor) : base()
		{
			this.p_index = index;
			this.Text = "•";
			this.VerticalTextAlignment = TextAlignment.Center;
			this.HorizontalTextAlignment = TextAlignment.Center;
			this.SetSize(dotSize);
			this.SetSelected(selectedIndex, activeOpacity, inactiveOpacity, activeColor, inactiveColor);

			this.p_recognizer = new TapGestureRecognizer();
			// Each tap re-raises Tapped with this dot as sender, which DotTapped uses to read
			// Index.
			this.p_recognizer.Tapped += (sender, e) =>
			{
				if(this.Tapped != null)
				{
					Tapped(this, e);
				}
			};
			this.GestureRecognizers.Add(this.p_recognizer);
		}
		public void SetSize(double dotSize) {
			this.FontSize = dotSize;
		}
		public void SetSelected(int selectedIndex, double activeOpacity, double inactiveOpacity, Color activeColor, Color inactiveColor) {
			if (this.p_index == selectedIndex) {
				this.SetOpacity(activeOpacity);
				this.SetColor(activeColor);
			} else {
				this.SetOpacity(inactiveOpacity);
				this.SetColor(inactiveColor);
			}
		}
		protected void SetColor(Color color) {
			this.TextColor = color;
		}
		protected void SetOpacity(double opacity) {
			if(this.Opacity != opacity)
				this.Opacity = opacity;
		}
	}
}
