using System;

/// <summary>
/// Refreshes the view once when disposed, so changes made inside a using block cause a single
/// refresh.
/// </summary>
public class SortableCollectionDeferRefresh<T> : IDisposable
{
    private readonly LazyLoadedPagedCollectionView<T> _collectionView;

    internal SortableCollectionDeferRefresh(LazyLoadedPagedCollectionView<T> collectionView)
    {
        // The collection we'll manage
        _collectionView = collectionView;
    }

    public void Dispose()
    {
        // When our code is done using the collection, refresh it
        _collectionView.Refresh();
    }
}
