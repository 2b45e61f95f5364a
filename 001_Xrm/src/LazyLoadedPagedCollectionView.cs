/*
 * Presents one page of server results to a grid as an ICollectionView and IPagedCollectionView. It
 * keeps only that page in _items and the server's total in _totalItemCount. Paging calls and sort
 * changes all end in Refresh, which only starts SearchAsync with no arguments, so the service has
 * to learn the page and the sort order some other way. When SearchCompleted fires,
 * OnSearchCompleted swaps in the new items, resets currency to the first item and raises the
 * collection, page and property events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;

/// <summary>
/// A paged, sortable view that holds only the page on show. Changing the page or the sort order
/// asks the search service for that page; its SearchCompleted result replaces the items.
/// </summary>
public class LazyLoadedPagedCollectionView<T> : ICollectionView, IPagedCollectionView, INotifyPropertyChanged
{
    private readonly ILazyLoadSearchService _searchService;
    private readonly CustomSortDescriptionCollection _sortDescriptions = new CustomSortDescriptionCollection();
    /// <summary>
    /// OnSearchCompleted replaces this list with a new one and never edits it in place;
    /// SourceCollection and GetEnumerator hand it out directly.
    /// </summary>
    private List<T> _items = new List<T>();
    private int _pageIndex;
    private int _pageSize;
    private int _totalItemCount;
    private int _currentPosition = -1;
    private bool _isPageChanging;
    /// <summary>
    /// Set by DeferRefresh and cleared only by Refresh, so sort changes made after DeferRefresh
    /// wait until something calls Refresh.
    /// </summary>
    private bool _refreshDeferred;

    public LazyLoadedPagedCollectionView(int pageSize, ILazyLoadSearchService searchService)
    {
        _pageSize = pageSize;
        _searchService = searchService;
        // Every SearchCompleted the service raises lands in OnSearchCompleted, including searches
        // this view did not start.
        _searchService.SearchCompleted += OnSearchCompleted;
        // A sort change reloads at once, unless it is made inside DeferRefresh.
        _sortDescriptions.MyCollectionChanged += (s, e) =>
        {
            if (!_refreshDeferred)
            {
                Refresh();
            }
        };
    }

    public event NotifyCollectionChangedEventHandler CollectionChanged;
    public event EventHandler CurrentChanged;
    public event CurrentChangingEventHandler CurrentChanging;
    public event EventHandler<EventArgs> PageChanged;
    public event EventHandler<PageChangingEventArgs> PageChanging;
    public event PropertyChangedEventHandler PropertyChanged;

    public bool CanFilter { get { return false; } }
    public bool CanGroup { get { return false; } }
    public bool CanSort { get { return true; } }
    public bool CanChangePage { get { return true; } }
    public CultureInfo Culture { get; set; }
    /// <summary>
    /// Filtering is not supported: the getter reports no filter and the setter throws
    /// NotSupportedException.
    /// </summary>
    public Predicate<object> Filter { get { return null; } set { throw new NotSupportedException(); } }
    public ObservableCollection<GroupDescription> GroupDescriptions { get { return null; } }
    public ReadOnlyObservableCollection<object> Groups { get { return null; } }
    public SortDescriptionCollection SortDescriptions { get { return _sortDescriptions; } }
    public IEnumerable SourceCollection { get { return _items; } }
    public bool IsEmpty { get { return _items.Count == 0; } }
    /// <summary>
    /// Null when the position is -1 or at or past the end. That includes position 0 on an empty
    /// page.
    /// </summary>
    public object CurrentItem { get { return _currentPosition >= 0 && _currentPosition < _items.Count ? (object)_items[_currentPosition] : null; } }
    public int CurrentPosition { get { return _currentPosition; } }
    /// <summary>
    /// True on an empty page after a reload, because position 0 is not below a Count of 0.
    /// </summary>
    public bool IsCurrentAfterLast { get { return _currentPosition >= _items.Count; } }
    public bool IsCurrentBeforeFirst { get { return _currentPosition < 0; } }
    public bool IsPageChanging { get { return _isPageChanging; } }

    /// <summary>
    /// Both counts are the total across all pages, as the last result reported it.
    /// </summary>
    public int ItemCount { get { return _totalItemCount; } }
    public int TotalItemCount { get { return _totalItemCount; } }

    /// <summary>
    /// Setting the page index loads that page, even when it is the page already on show.
    /// </summary>
    public int PageIndex
    {
        get { return _pageIndex; }
        set { MoveToPage(value); }
    }

    public int PageSize
    {
        get { return _pageSize; }
        set
        {
            // The size is stored before the move to page 0, so the reload uses the new size. If a
            // PageChanging handler cancels, the new size stays but no reload happens.
            _pageSize = value;
            OnPropertyChanged("PageSize");
            MoveToPage(0);
        }
    }

    public bool MoveToPage(int pageIndex)
    {
        // Only negative indices are refused; an index beyond the last page is still stored and
        // loaded.
        if (pageIndex < 0)
        {
            return false;
        }

        var changing = new PageChangingEventArgs(pageIndex);
        if (PageChanging != null)
        {
            PageChanging(this, changing);
        }

        if (changing.Cancel)
        {
            return false;
        }

        // _pageIndex changes before the load finishes, so PageIndex already reports the new page
        // while IsPageChanging is true.
        _pageIndex = pageIndex;
        _isPageChanging = true;
        OnPropertyChanged("IsPageChanging");
        Refresh();
        return true;
    }

    public bool MoveToFirstPage()
    {
        return MoveToPage(0);
    }

    public bool MoveToLastPage()
    {
        // Integer division gives the last zero-based index: 101 items at page size 25 gives (101 -
        // 1) / 25 = 4. With no items at page size 1 the result is -1, which Max lifts to 0. A page
        // size of 0 throws DivideByZeroException.
        return MoveToPage(Math.Max(0, (_totalItemCount - 1) / _pageSize));
    }

    public bool MoveToNextPage()
    {
        return MoveToPage(_pageIndex + 1);
    }

    public bool MoveToPreviousPage()
    {
        // From page 0 this asks for -1, which MoveToPage refuses, returning false.
        return MoveToPage(_pageIndex - 1);
    }

    public IDisposable DeferRefresh()
    {
        _refreshDeferred = true;
        return new SortableCollectionDeferRefresh<T>(this);
    }

    /// <summary>
    /// Asks the search service for the current page in the current sort order.
    /// </summary>
    public void Refresh()
    {
        _refreshDeferred = false;
        // Returns at once; the page arrives later through OnSearchCompleted.
        _searchService.SearchAsync();
    }

    private void OnSearchCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
        // A failed search leaves the page on show as it was.
        if (e.Error != null)
        {
            _isPageChanging = false;
            OnPropertyChanged("IsPageChanging");
            return;
        }

        // Any result that is not a LoadResult<T> throws InvalidCastException here, inside the
        // service's completion callback.
        var result = (LoadResult<T>)e.Result;
        _items = new List<T>(result.Items);
        // The total comes from the service, not from counting _items, which holds one page.
        _totalItemCount = result.TotalRecords;
        _isPageChanging = false;
        // Clearing the position before the Reset keeps CurrentItem from indexing into the new list
        // with a position left over from the old page while Reset handlers run.
        _currentPosition = -1;
        if (CollectionChanged != null)
        {
            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        // On an empty page this sets position 0, which leaves CurrentItem null. If a
        // CurrentChanging handler cancels, the position stays at -1.
        MoveCurrentToFirst();
        if (PageChanged != null)
        {
            PageChanged(this, EventArgs.Empty);
        }

        // PageIndex is announced here, not in MoveToPage, so bound controls see the new index only
        // once its items have arrived.
        foreach (var property in new[] { "PageIndex", "ItemCount", "TotalItemCount", "IsPageChanging" })
        {
            OnPropertyChanged(property);
        }
    }

    public bool Contains(object item)
    {
        // Searches only the page on show, so an item on another page counts as absent.
        return item is T && _items.Contains((T)item);
    }

    public bool MoveCurrentTo(object item)
    {
        // An item not on the page gives -1, which moves before the first item and returns false.
        return MoveCurrentToPosition(item is T ? _items.IndexOf((T)item) : -1);
    }

    public bool MoveCurrentToFirst()
    {
        return MoveCurrentToPosition(0);
    }

    public bool MoveCurrentToLast()
    {
        return MoveCurrentToPosition(_items.Count - 1);
    }

    public bool MoveCurrentToNext()
    {
        return MoveCurrentToPosition(_currentPosition + 1);
    }

    public bool MoveCurrentToPrevious()
    {
        return MoveCurrentToPosition(_currentPosition - 1);
    }

    /// <summary>
    /// Moves to an item of the page on show; returns whether an item is current afterwards.
    /// </summary>
    public bool MoveCurrentToPosition(int position)
    {
        // Both -1 (before the first item) and Count (after the last item) are accepted as
        // positions; anything beyond them throws.
        if (position < -1 || position > _items.Count)
        {
            throw new ArgumentOutOfRangeException("position");
        }

        // The true argument makes the change cancelable; a handler that sets Cancel leaves the
        // position untouched.
        var changing = new CurrentChangingEventArgs(true);
        if (CurrentChanging != null)
        {
            CurrentChanging(this, changing);
        }

        if (!changing.Cancel)
        {
            _currentPosition = position;
            if (CurrentChanged != null)
            {
                CurrentChanged(this, EventArgs.Empty);
            }

            OnPropertyChanged("CurrentItem");
        }

        // Tests the item, not the move, so a canceled move still returns true if the old position
        // holds an item. A null element also reads as no current item.
        return CurrentItem != null;
    }

    public IEnumerator GetEnumerator()
    {
        return _items.GetEnumerator();
    }

    private void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
