/*
 * Adds or replaces many items through the inner list, then raises one Count change, one indexer
 * change and one Reset, so bound views refresh once, even for an empty range.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace GartaRio.Helpers;

/// <summary>
/// ObservableCollection that adds or replaces many items with a single Reset notification.
/// </summary>
public class ObservableRangeCollection<T> : ObservableCollection<T>
{
    public ObservableRangeCollection() { }

    public ObservableRangeCollection(IEnumerable<T> collection) : base(collection) { }

    public void AddRange(IEnumerable<T> items)
    {
        foreach (var item in items) Items.Add(item);
        OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public void ReplaceRange(IEnumerable<T> items)
    {
        // Taken before Clear, so passing this collection itself still refills it with its old
        // items.
        var list = items.ToList();
        Items.Clear();
        AddRange(list);
    }
}
