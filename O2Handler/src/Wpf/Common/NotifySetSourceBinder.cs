using System.Collections.ObjectModel;
using FrozenLib;
using FrozenLib.Collections;

namespace O2Handler.Wpf.Common
{
	public class NotifySetSourceBinder
	{
		/// <summary>
		/// The Impl instance is kept alive only through the event handlers it attaches to the
		/// source.
		/// </summary>
		public static void Bind<T>(INotifySet<T> source, ObservableCollection<T> items) { new Impl<T>(source, items); }
		public static ObservableCollection<T> Bind<T>(INotifySet<T> source)
		{
			var items = new ObservableCollection<T>();
			new Impl<T>(source, items);
			return items;
		}

		private class Impl<T>
		{
			private readonly ObservableCollection<T> items;
			private readonly NotifySetRef<T>         source = new NotifySetRef<T>();

			/// <summary>
			/// The handlers go on the ref before its source is set, so items already in the source
			/// are copied as well as later Added and Removed events.
			/// </summary>
			public Impl(INotifySet<T> source, ObservableCollection<T> items)
			{
				this.source.Added   += source_Added;
				this.source.Removed += source_Removed;

				this.items    = items;
				this.source.Source = source;
			}

			private void source_Added(object sender, ValueEventArgs<T> e)
			{
				items.Add(e.Value);
			}

			private void source_Removed(object sender, ValueEventArgs<T> e)
			{
				// Remove drops the first equal item; a value that is not present is ignored.
				items.Remove(e.Value);
			}
		}
	}
}
