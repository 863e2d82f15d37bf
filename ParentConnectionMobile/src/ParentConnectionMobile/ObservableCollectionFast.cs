/*
 * Extends ObservableCollection so that loading a batch of items raises one Count, one indexer and
 * one Reset notification instead of a set of events for each item.
 */
namespace ParentConnectionMobile
{
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	public class ObservableCollectionFast<T> : ObservableCollection<T>
	{
		public ObservableCollectionFast() : base()
		{
		}

		public ObservableCollectionFast(IEnumerable<T> collection) : base(collection)
		{
		}

		public ObservableCollectionFast(List<T> list) : base(list)
		{
		}

		public void AddRange(IEnumerable<T> range)
		{
			foreach (var item in range)
			{
				// Writing to Items directly skips InsertItem, so no per-item events fire during
				// the loop.
				base.Items.Add(item);
			}
			OnPropertyChanged(new PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public void Reset(IEnumerable<T> range)
		{
			base.Items.Clear();
			AddRange(range);
		}
	}
}
