/*
 * Segmented selector that picks its native control by platform at construction and sets it as the
 * view's content: a SegmentedControlView on iOS, a cross-platform SegmentControl elsewhere.
 * Exactly one of the two fields is non-null afterwards, and SelectedIndex and TintColor forward to
 * whichever exists. The Segments list is the source of labels, and its change handler copies each
 * change into the active control. Selection changes from either control are re-raised as
 * ItemSelected with the new index.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using SegmentedControls;
using System.Linq;
using SegmentedControls.iOS;
using ParentConnectionMobile;

namespace Xamarin.Forms
{
	public class SegmentView : ContentView
	{
		SegmentedControlView p_segmentedControlView;
		SegmentedControls.MultiPlatform.SegmentControl p_segmentControl;
		View Content { get { return base.Content; } set { base.Content = value; } }
		public event EventHandler<int> ItemSelected;
		ObservableCollectionFast<string> p_segments;

		public int SelectedIndex
		{
			get
			{
				if(p_segmentedControlView != null)
				{
					return p_segmentedControlView.SelectedItem;
				}
				return p_segmentControl.SelectedSegment;
			}
			set
			{
				if(p_segmentedControlView != null)
				{
					p_segmentedControlView.SelectedItem = value;
				}
				else
				{
					p_segmentControl.SelectedSegment = value;
				}
			}
		}

		/// <summary>
		/// Looks up the label for the current index; -1 or any index outside Segments gives null.
		/// </summary>
		public string SelectedItem
		{
			get
			{
				int selectedIndex = SelectedIndex;
				if(selectedIndex >= 0 && selectedIndex < p_segments.Count)
				{
					return p_segments[selectedIndex];
				}
				return null;
			}
		}

		public Color TintColor
		{
			get
			{
				if(p_segmentedControlView != null)
				{
					return p_segmentedControlView.TintColor;
				}
				return p_segmentControl.TintColor;
			}
			set
			{
				if(p_segmentedControlView != null)
				{
					p_segmentedControlView.TintColor = value;
				}
				else
				{
					p_segmentControl.TintColor = value;
				}
			}
		}

		

		public SegmentView()
		{
			switch(PlatformInfo.OS)
			{
				case RuntimePlatform.iOS:
					p_segmentedControlView = new SegmentedControlView();

					p_segmentedControlView.HeightRequest = 30;
					p_segmentedControlView.PropertyChanged += (sender, args) =>
					{
						// The iOS control's selection is observed through its PropertyChanged
						// event, filtered to the SelectedItem property.
						if (args.PropertyName == "SelectedItem")
						{
							SelectSegmentItem(p_segmentedControlView.SelectedItem);
						}

					};

					Content = p_segmentedControlView;
					break;
				default:
					p_segmentControl = new SegmentedControls.MultiPlatform.SegmentControl();
					p_segmentControl.HeightRequest = 35;
					p_segmentControl.SelectedSegmentChanged += (sender, e) =>
					{
						SelectSegmentItem(e);
					};
					Content = p_segmentControl;
					break;
			}
			Padding = new Thickness(12, 5, 12, 5);
			p_segments = new ObservableCollectionFast<string>();
			p_segments.CollectionChanged += (sender, e) =>
			{

				switch(e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						// On iOS any change rebuilds the whole item array; on other platforms each
						// added label is appended to the control in turn.
						if(p_segmentedControlView != null)
						{
							ResetSegmentControlViewItems();
						}
						else
						{
							foreach(string value in e.NewItems)
							{
								p_segmentControl.AddSegment(value);
							}
						}
						break;
					case NotifyCollectionChangedAction.Remove:

						if(p_segmentedControlView != null)
						{
							ResetSegmentControlViewItems();
						}
						else
						{
							// Removes the single entry at the old starting index.
							p_segmentControl.RemoveAt(e.OldStartingIndex);
						}
						break;
					default:
						if(p_segmentedControlView != null)
						{
							ResetSegmentControlViewItems();
						}
						else
						{
							// Replace, Move, Reset and any other action clear the control and
							// re-add every label in order.
							p_segmentControl.Clear();
							foreach(string item in p_segments)
							{
								p_segmentControl.AddSegment(item);
							}
						}
						break;

				}
				
			};
			// Must stay after the platform switch: the TintColor setter writes to whichever
			// control was created, and before the switch both are null.
			TintColor = Color.FromHex("#007aff");
		}


		/// <summary>
		/// Copies the current labels into a new array and assigns it in one step.
		/// </summary>
		void ResetSegmentControlViewItems()
		{
			List<string> items = new List<string>();
			foreach(string item in p_segments)
			{
				items.Add(item);
			}
			p_segmentedControlView.SegmentItems = items.ToArray();
		}

		public IList<string> Segments
		{
			get
			{
				return p_segments;
			}

		}

		void SelectSegmentItem(int index)
		{
			if(ItemSelected != null)
			{
				this.ItemSelected(this, index);
			}
		}
	}
}
