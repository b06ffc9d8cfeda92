using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace InsightConnect.Common.Observable;

/// <summary>
/// An <see cref="ObservableCollection{T}"/> that adds many items with one change notification.
/// </summary>
public class ObservableRangeCollection<T> : ObservableCollection<T>
{
    public ObservableRangeCollection()
    {
    }

    public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
    {
    }

    /// <summary>
    /// Adds the items to the end of the collection. With <see cref="NotifyCollectionChangedAction.Reset"/>
    /// the collection is cleared first and one Reset is raised; with Add one Add of all new items is raised.
    /// </summary>
    public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
    {
        ArgumentNullException.ThrowIfNull(collection);
        if (notificationMode != NotifyCollectionChangedAction.Add && notificationMode != NotifyCollectionChangedAction.Reset)
            throw new ArgumentException("Mode must be Add or Reset.", nameof(notificationMode));

        CheckReentrancy();
        if (notificationMode == NotifyCollectionChangedAction.Reset)
            Items.Clear();

        var startIndex = Count;
        var added = new List<T>(collection);
        foreach (var item in added)
            Items.Add(item);

        if (notificationMode == NotifyCollectionChangedAction.Add && added.Count == 0)
            return;

        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(notificationMode == NotifyCollectionChangedAction.Reset
            ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
            : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, startIndex));
    }
}
