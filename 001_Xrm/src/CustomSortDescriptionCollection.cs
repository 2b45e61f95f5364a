/*
 * Exposes the base collection's CollectionChanged event publicly under another name, forwarding
 * subscriptions directly.
 */
using System.Collections.Specialized;
using System.ComponentModel;

public class CustomSortDescriptionCollection : SortDescriptionCollection
{
    public event NotifyCollectionChangedEventHandler MyCollectionChanged
    {
        add { this.CollectionChanged += value; }

        remove { this.CollectionChanged -= value; }
    }
}
