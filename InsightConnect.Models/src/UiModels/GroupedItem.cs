/*
 * An observable collection tagged with a group Key, which is fixed once the constructor sets it.
 */
using InsightConnect.Common.Observable;

namespace InsightConnect.Models.UiModels
{
	public class GroupedItem<TKey, T> : ObservableRangeCollection<T>
	{
        public TKey Key { get; private set; }

        public GroupedItem(TKey key, ObservableRangeCollection<T> items) : base(items)
        {
            Key = key;
        }
    }
}
