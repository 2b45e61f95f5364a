/*
 * Defines, as data contracts, the query shapes that BeginRetrieveMultiple accepts. QueryBase is
 * the declared parameter type, and its KnownType attributes let the serializer send either a
 * QueryExpression or a FetchExpression in its place. A QueryExpression is built from a column set,
 * criteria, sort orders and paging, while a FetchExpression holds FetchXML text. PagingInfo and
 * OrderExpression supply a QueryExpression's page and sort.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Garsalin.Xrm.Sdk.Query
{
    /// <summary>
    /// Without these KnownType attributes, the DataContractSerializer would reject a concrete
    /// subclass passed where QueryBase is declared.
    /// </summary>
    [DataContract(Name = "QueryBase", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    [KnownType(typeof(QueryExpression))]
    [KnownType(typeof(FetchExpression))]
    public abstract class QueryBase
    {
    }

    /// <summary>
    /// A query on one entity: its columns, filter, sort order and page.
    /// </summary>
    [DataContract(Name = "QueryExpression", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    public class QueryExpression : QueryBase
    {
        [DataMember]
        public ColumnSet ColumnSet { get; set; }

        [DataMember]
        public FilterExpression Criteria { get; set; }

        [DataMember]
        public string EntityName { get; set; }

        [DataMember]
        public ObservableCollection<OrderExpression> Orders { get; set; }

        [DataMember]
        public PagingInfo PageInfo { get; set; }
    }

    /// <summary>
    /// A query written in FetchXML.
    /// </summary>
    [DataContract(Name = "FetchExpression", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    public class FetchExpression : QueryBase
    {
        [DataMember]
        public string Query { get; set; }
    }

    /// <summary>
    /// The page to return: PageNumber counts from 1, Count is the page size.
    /// </summary>
    [DataContract(Name = "PagingInfo", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    public class PagingInfo
    {
        [DataMember]
        public int Count { get; set; }

        /// <summary>
        /// With Count 50, PageNumber 1 asks for records 1 to 50 and PageNumber 2 asks for records
        /// 51 to 100.
        /// </summary>
        [DataMember]
        public int PageNumber { get; set; }

        [DataMember]
        public bool ReturnTotalRecordCount { get; set; }
    }

    [DataContract(Name = "OrderExpression", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    public class OrderExpression
    {
        [DataMember]
        public string AttributeName { get; set; }

        [DataMember]
        public OrderType OrderType { get; set; }
    }

    /// <summary>
    /// With EnumMember, the serializer writes these members by name, so the explicit 0 and 1 matter
    /// only to code that converts the enum to or from int.
    /// </summary>
    [DataContract(Name = "OrderType", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    public enum OrderType
    {
        [EnumMember]
        Ascending = 0,

        [EnumMember]
        Descending = 1,
    }
}
