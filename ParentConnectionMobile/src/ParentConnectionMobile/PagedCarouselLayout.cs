using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace ParentConnectionMobile
{
	/// <summary>
	/// Represents a not-really-carousel-at-all like control. This forms element
	/// allows us to break up a group of fields/views into a number of carousel pages/views.
	/// It even features a horizontal selection in the form of a page indicator dots UI.
	/// It sort of allows us to implement what Android does in the form of an ActionBar tab bar.
	/// This element only implements a subset of the features that the PagedScrollView Forms
	/// element currently implements, in particular ScrollView like features for a page/view.
	/// </summary>
	public class PagedCarouselLayout : ContentView
	{
		private RelativeLayout p_relativeLayout;
		private CarouselLayout p_carousel;
		private PagerIndicatorDots p_dots;

		/// <summary>
		/// Height adjustments read by the layout constraints. They start at the OverlayPager=true
		/// values, so keep them in step with that default.
		/// </summary>
		protected int p_parentHeightDelta = 0;
		protected int p_siblingHeightDelta = -18;

		/// <summary>
		/// Occurs when the selected page/item changes.
		/// </summary>
		public event Action<int> SelectedIndexChanged;

		/// <summary>
		/// Views added here go to the inner carousel, which reports its count to the dots.
		/// </summary>
		public IList<View> Children
		{
			get{
				return p_carousel.Children;
			}
		}

		public int SelectedIndex
		{
			get{
				return (int)GetValue(SelectedIndexProperty);
			}
			set{
				SetValue(SelectedIndexProperty, value);
			}
		}

		/// <summary>
		/// Control whether or not this property animates itself. If you are using a Button
		/// with the PagedScrollView, you should turn off Animated otherwise the RenderNative
		/// call will freak out.
		/// </summary>
		/// <value><c>true</c> if animated; otherwise, <c>false</c>.</value>
		public bool Animated
		{
			get{
				return (bool)GetValue(AnimatedProperty);
			}
			set{
				SetValue(AnimatedProperty, value);
			}
		}

		/// <summary>
		/// Proxy for the inner PagerIndicatorDots.ActiveDotOpacity property
		/// Gets or sets the Opacity of each PagerIndicatorDots dot (ellipse) object
		/// </summary>
		/// <value>The active pager dot opacity.</value>
		public double ActivePagerDotOpacity
		{
			get{
				return (double)GetValue(ActivePagerDotOpacityProperty);
			}
			set{
				SetValue(ActivePagerDotOpacityProperty, value);
			}
		}

		/// <summary>
		/// Proxy for the inner PagerIndicatorDots.InactiveDotOpacity
		/// Gets or sets the opacity of each PagerIndicatorDots ellipse object
		/// </summary>
		/// <value>The inactive pager dot opacity.</value>
		public double InactivePagerDotOpacity
		{
			get{
				return (double)GetValue(InactivePagerDotOpacityProperty);
			}
			set{
				SetValue(InactivePagerDotOpacityProperty, value);
			}
		}

		/// <summary>
		/// Proxy for the inner PagerIndicatorDots.ActiveDotColor
		/// Gets or sets the color of the PagerIndicatorDots object
		/// </summary>
		/// <value>The color of the active pager dot.</value>
		public Color ActivePagerDotColor
		{
			get{
				return (Color)GetValue(ActivePagerDotColorProperty);
			}
			set{
				SetValue(ActivePagerDotColorProperty, value);
			}
		}

		/// <summary>
		/// Proxy for the inner PagerIndicatorDots.InactiveDotColor
		/// Gets or sets the color the of the inactive PagerIndicatorDots ellipse objects
		/// </summary>
		/// <value>The color of the inactive pager dot.</value>
		public Color InactivePagerDotColor
		{
			get{
				return (Color)GetValue(InactivePagerDotColorProperty);
			}
			set{
				SetValue(InactivePagerDotColorProperty, value);
			}
		}

		/// <summary>
		/// Proxy for inner PagerIndicatorDots.DotSize
		/// Gets or sets the size of each PagerIndicatorDots inner ellipse object
		/// </summary>
		/// <value>The size of the pager dot.</value>
		public double PagerDotSize
		{
			get{
				return (double)GetValue(PagerDotSizeProperty);
			}
			set{
				SetValue(PagerDotSizeProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the child Pager 
		/// is overlayed on top of the child content/carousel view.
		/// </summary>
		/// <value><c>true</c> if overlay pager; otherwise, <c>false</c>.</value>
		public bool OverlayPager
		{
			get{
				return (bool)GetValue(OverlayPagerProperty);
			}
			set{
				SetValue(OverlayPagerProperty, value);
			}
		}

		/// <summary>
		/// Defaults come from the matching properties of related controls. propertyChanged does not
		/// run for a default, so the children keep their own values until a real change.
		/// </summary>
		public static readonly BindableProperty SelectedIndexProperty =
			BindableProperty.Create("SelectedIndex", typeof(int), typeof(PagedCarouselLayout), PagedScrollView.SelectedIndexProperty.DefaultValue, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => {
			// Both children are updated before SelectedIndexChanged fires, so handlers see them in
			// step. When a child echoes the index back, Forms skips propertyChanged for an equal
			// value, which ends the loop.
			PagedCarouselLayout control = (PagedCarouselLayout)bindable;
			int val = (int)newValue;
			control.p_carousel.SelectedIndex = val;
			control.p_dots.SelectedIndex = val;

			if(control.SelectedIndexChanged != null)
			{
				control.SelectedIndexChanged(val);
			}
		});

		/// <summary>
		/// Animated only reaches the carousel. The dots have no animation setting here.
		/// </summary>
		public static readonly BindableProperty AnimatedProperty =
			BindableProperty.Create("Animated", typeof(bool), typeof(PagedCarouselLayout), PagedScrollView.AnimatedProperty.DefaultValue, BindingMode.OneWay, null, (bindable, oldValue, newValue) => {
			PagedCarouselLayout control = (PagedCarouselLayout)bindable;
			bool val = (bool)newValue;
			control.p_carousel.Animated = val;
		});

		public static readonly BindableProperty ActivePagerDotOpacityProperty = 
			BindableProperty.Create("ActivePagerDotOpacity", typeof(double), typeof(PagedCarouselLayout), PagerIndicatorDots.ActiveDotOpacityProperty.DefaultValue, BindingMode.OneWay, null, (bindable, oldValue, newValue) => {
			PagedCarouselLayout control = (PagedCarouselLayout)bindable;
			double val = (double)newValue;
			control.p_dots.ActiveDotOpacity = val;
		});

		public static readonly BindableProperty InactivePagerDotOpacityProperty = 
			BindableProperty.Create("InactivePagerDotOpacity", typeof(double), typeof(PagedCarouselLayout), PagerIndicatorDots.InactiveDotOpacityProperty.DefaultValue, BindingMode.OneWay, null, (bindable, oldValue, newValue) => {
			PagedCarouselLayout control = (PagedCarouselLayout)bindable;
			double val = (double)newValue;
			control.p_dots.InactiveDotOpacity = val;
		});

		public static readonly BindableProperty ActivePagerDotColorProperty = 
			BindableProperty.Create("ActivePagerDotColor", typeof(Color), typeof(PagedCarouselLayout), PagerIndicatorDots.ActiveDotColorProperty.DefaultValue, BindingMode.OneWay, null, (bindable, oldValue, newValue) => {
			PagedCarouselLayout control = (PagedCarouselLayout)bindable;
			Color val = (Color)newValue;
			control.p_dots.ActiveDotColor = val;
		});

		public static readonly BindableProperty InactivePagerDotColorProperty = 
			BindableProperty.Create("InactivePagerDotColor", typeof(Color), typeof(PagedCarouselLayout), PagerIndicatorDots.InactiveDotColorProperty.DefaultValue, BindingMode.OneWay, null, (bindable, oldValue, newValue) => {
			PagedCarouselLayout control = (PagedCarouselLayout)bindable;
			Color val = (Color)newValue;
			control.p_dots.InactiveDotColor = val;
		});

		public static readonly BindableProperty PagerDotSizeProperty =
			BindableProperty.Create("PagerDotSize", typeof(double), typeof(PagedCarouselLayout), PagerIndicatorDots.DotSizeProperty.DefaultValue, BindingMode.OneWay, null, (bindable, oldValue, newValue) => {
			PagedCarouselLayout control = (PagedCarouselLayout)bindable;
			double val = (double)newValue;
			control.p_dots.DotSize = val;
		});

		/// <summary>
		/// Example with a parent height of 500: when overlaid, the carousel is 500 high and the
		/// dots start at 482, over its bottom 18. Otherwise the carousel is 482 high and the dots
		/// start at 485.
		/// </summary>
		public static readonly BindableProperty OverlayPagerProperty =
			BindableProperty.Create("OverlayPager", typeof(bool), typeof(PagedCarouselLayout), true, BindingMode.OneWay, null, (bindable, oldValue, newValue) => {
				PagedCarouselLayout control = (PagedCarouselLayout)bindable;
				bool val = (bool)newValue; 
				// Only the fields change here. The new sizes apply when the RelativeLayout next
				// evaluates its constraints.
				if(val)
				{
					control.p_parentHeightDelta = 0;
					control.p_siblingHeightDelta = -18;
				}
				else
				{
					control.p_parentHeightDelta = -18;
					control.p_siblingHeightDelta = 3;
				}
			});

		public PagedCarouselLayout() : base()
		{
			p_carousel = new CarouselLayout();
			p_dots = new PagerIndicatorDots();

			p_relativeLayout = new RelativeLayout();
			p_relativeLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
			p_relativeLayout.VerticalOptions = LayoutOptions.FillAndExpand;

			// The constraint lambdas read the delta fields on each layout pass rather than
			// capturing their values.
			p_relativeLayout.Children.Add(p_carousel, 
				Constraint.RelativeToParent((parent) => {
					return parent.X;
				}),
				Constraint.RelativeToParent((parent) => {
					return parent.Y;
				}),
				Constraint.RelativeToParent((parent) => {
					return parent.Width;
				}),
				Constraint.RelativeToParent((parent) => {
					return parent.Height+p_parentHeightDelta;
				})
			);

			// The dots span the full width at a fixed height of 18, the same figure used in the
			// height deltas.
			p_relativeLayout.Children.Add(p_dots, Constraint.Constant(0), 
				Constraint.RelativeToView(p_carousel, (parent, sibling) => {
					return sibling.Height+p_siblingHeightDelta;
				}),
				Constraint.RelativeToParent((parent) => {
					return parent.Width;
				}),
				Constraint.Constant(18)
			);

			// Index changes from either child go through SelectedIndex, so the other child and
			// subscribers follow.
			p_dots.SelectedIndexChanged += (index) => {
				SelectedIndex = index;
			};

			p_carousel.SelectedIndexChanged += (index) => {
				SelectedIndex = index;
			};

			// Keeps the dot count equal to the carousel's item count.
			p_carousel.ItemCountChanged += (itemCount) => {
				p_dots.ItemCount = itemCount;
			};

			this.Content = p_relativeLayout;
		}
	}// class PagedCarouselLayout : ContentView
}// namespace ParentConnectionMobile
