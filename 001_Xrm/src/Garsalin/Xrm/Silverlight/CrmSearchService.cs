/*
 * Runs paged, sorted entity searches against an IOrganizationService for a lazily loaded
 * collection view that it creates and exposes as Records. SearchAsync builds the query from that
 * view's page size, page index and sort descriptions, starts an asynchronous RetrieveMultiple, and
 * raises SearchCompleted on the UI dispatcher with a LoadResult of converted entities and a total
 * count. A FetchExpression query is first converted to a QueryExpression by a separate request,
 * and SearchAsync then runs again with the converted query stored in its place. In design mode
 * Records instead wraps a fixed list of sample entities.
 */
namespace Garsalin.Xrm.Silverlight
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Data;
    using Garsalin.Xrm.Sdk;
    using Garsalin.Xrm.Sdk.Messages;
    using Garsalin.Xrm.Sdk.Query;
    using System.Windows;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Globalization;

    public class CrmSearchService<T> : ObservableObjectBase, ILazyLoadSearchService
        where T : Entity, new()
    {
        private QueryBase _queryExpression;
        private bool _isBusy;
        private IOrganizationService _service;

        /// <summary>
        /// The view receives pageSize and this service, so the view decides its page size and calls
        /// back here to load its pages.
        /// </summary>
        public CrmSearchService(IOrganizationService service, int pageSize)
        {
            _service = service;

            if (!IsInDesignMode)
            {
                _records = new LazyLoadedPagedCollectionView<T>(pageSize, this);
            }
            else
            {
                // Dev time data
                var data = new ObservableCollection<T>();
                // Design-time data is one page of sample entities, for example 10 rows when
                // pageSize is 10.
                for (int i = 0; i < pageSize; i++)
                {
                    var entity = new T();
                    entity.SetSampleValues();
                    data.Add(entity);
                }
                _records = new PagedCollectionView(data);
            }
        }

        public QueryBase Query
        {
            set
            {
                // Storing the query and then moving the view back to its first page keeps a new
                // query from starting on the page number left by the old one.
                _queryExpression = value;
                ((LazyLoadedPagedCollectionView<T>)_records).PageIndex = 0;
            }
            get { return _queryExpression; }
        }

        private ICollectionView _records;
        public ICollectionView Records
        {
            get { return _records; }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                this.RaisePropertyChanged(() => this.IsBusy);
            }
        }

        private bool _noResultsFound;
        public bool NoResultsFound
        {
            get
            {
                return _noResultsFound;
            }
            set
            {
                _noResultsFound = value;
                this.RaisePropertyChanged(() => this.NoResultsFound);
            }
        }



        /// <summary>
        /// Paging and sort order are read from Records on every call. IsBusy stays true until
        /// results or an error arrive, including while a fetch conversion runs. A server error
        /// is reported through SearchCompleted as its Error.
        /// </summary>
        public void SearchAsync()
        {
            IsBusy = true;
            // Records must implement IPagedCollectionView. The page sent to the server is
            // PageIndex + 1 because the view counts pages from zero and PagingInfo counts from
            // one: PageIndex 2 with PageSize 25 asks for records 51 to 75.
            IPagedCollectionView pagedView = (IPagedCollectionView)_records;
            ICollectionView sortableView = _records;

            if (_queryExpression is FetchExpression)
            {
                var request = new FetchXmlToQueryExpressionRequest
                {
                    FetchXml = ((FetchExpression)_queryExpression).Query
                };
                _service.BeginExecute(request, delegate(IAsyncResult asyncResult)
                {
                    FetchXmlToQueryExpressionResponse response;
                    try
                    {
                        response = (FetchXmlToQueryExpressionResponse)_service.EndExecute(asyncResult);
                    }
                    catch (Exception ex)
                    {
                        ReportError(ex);
                        return;
                    }
                    // The converted query is applied and the search restarted on the dispatcher.
                    // Later calls skip the conversion because the stored query is now a
                    // QueryExpression.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            _queryExpression = response.Query;
                            this.SearchAsync();
                        });
                }, null);
                return;
            }
            else if (_queryExpression is QueryExpression)
            {
                ((QueryExpression)_queryExpression).PageInfo = new PagingInfo
                {
                    ReturnTotalRecordCount = true,
                    Count = pagedView.PageSize,
                    PageNumber = pagedView.PageIndex + 1
                };

                // Add OrderBy Query Expression
                if (sortableView != null)
                {
                    ((QueryExpression)_queryExpression).Orders = new ObservableCollection<OrderExpression>();

                    // Orders was just replaced with an empty collection, so each call sends only
                    // the view's current sort, in the view's order. A view that cannot sort sends
                    // no explicit order.
                    if (sortableView != null && sortableView.CanSort && sortableView.SortDescriptions != null)
                    {
                        foreach (SortDescription sortDescription in sortableView.SortDescriptions)
                        {
                            string crmName = null;

                            // Each sort property name is mapped to a server attribute name. If T
                            // has no such property, the path is lowercased and every ".name" is
                            // removed, so "ParentAccountId.Name" becomes "parentaccountid".
                            var property = typeof(T).GetProperty(sortDescription.PropertyName);
                            if (property == null)
                            {
                                crmName = sortDescription.PropertyName.ToLower(CultureInfo.InvariantCulture);
                                crmName = crmName.Replace(".name", "");
                            }
                            else
                            {
                                // For a real property, the logical name comes from its
                                // AttributeLogicalNameAttribute. A property without that attribute
                                // leaves crmName null, and its sort description is skipped.
                                object[] atts = property.GetCustomAttributes(typeof(AttributeLogicalNameAttribute), true);
                                if (atts != null && atts.Length > 0)
                                {
                                    var logicalName = atts[0] as AttributeLogicalNameAttribute;
                                    crmName = logicalName.LogicalName;
                                }
                            }
                            if (crmName != null)
                            {
                                var orderExpr = new OrderExpression
                                                    {
                                                        AttributeName =
                                                            crmName.ToLower(CultureInfo.InvariantCulture)
                                                    };
                                
                                orderExpr.OrderType = sortDescription.Direction == ListSortDirection.Ascending ? OrderType.Ascending : OrderType.Descending;
                                ((QueryExpression)_queryExpression).Orders.Add(orderExpr);
                            }

                        }
                    }



                }

            }
            // A QueryExpression with its paging and orders set, or any other QueryBase unchanged,
            // is sent here.
            _service.BeginRetrieveMultiple(_queryExpression, new AsyncCallback(delegate(IAsyncResult asyncResult)
            {
                EntityCollection crmResults;
                try
                {
                    // If retrieval fails, ReportError delivers the exception and no LoadResult is
                    // produced.
                    crmResults = _service.EndRetrieveMultiple(asyncResult);
                }
                catch (Exception ex)
                {
                    ReportError(ex);
                    return;
                }
                var records = new LoadResult<T>();
                // Entities are converted to T on the callback thread, before switching to the
                // dispatcher.
                records.Items = crmResults.ConvertTo<T>();
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        IsBusy = false;

                        // A TotalRecordCount of -1 or less falls back to the number of entities in
                        // this page, so 25 returned entities give TotalRecords 25.
                        if (crmResults.TotalRecordCount > -1)
                        {
                            records.TotalRecords = crmResults.TotalRecordCount;
                        }
                        else
                        {
                            records.TotalRecords = crmResults.Entities.Count;
                        }

                        // Listeners read the LoadResult from Result; Error is null and Cancelled
                        // is false here.
                        var result = new RunWorkerCompletedEventArgs(records, null, false);
                       
                        if (this.SearchCompleted != null)
                        {
                            this.SearchCompleted(this, result);
                        }
                    });
            }), null);
        }

        /// <summary>
        /// Marshals to the dispatcher, clears IsBusy and raises SearchCompleted with a null result
        /// and the exception as Error.
        /// </summary>
        private void ReportError(Exception error)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    IsBusy = false;
                    if (this.SearchCompleted != null)
                    {
                        this.SearchCompleted(this, new RunWorkerCompletedEventArgs(null, error, false));
                    }
                });
        }

        /// <summary>
        /// Does nothing, so a search that has started still completes and raises SearchCompleted.
        /// </summary>
        public void CancelAsync()
        {
        }

        /// <summary>
        /// Raised on the dispatcher thread with either a LoadResult&lt;T&gt; in Result or an
        /// exception in Error.
        /// </summary>
        public event RunWorkerCompletedEventHandler SearchCompleted;
    }

    
}
