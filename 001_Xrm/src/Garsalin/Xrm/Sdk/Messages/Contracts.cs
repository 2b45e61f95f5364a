/*
 * Wraps the FetchXmlToQueryExpression message in typed classes. The request keeps its FetchXml in
 * the inherited Parameters under the key "FetchXml", and the response reads the converted query
 * from the inherited Results under "Query".
 */
using System.Runtime.Serialization;
using Garsalin.Xrm.Sdk.Query;

namespace Garsalin.Xrm.Sdk.Messages
{
    /// <summary>
    /// Asks the server to turn a FetchXML query into a QueryExpression.
    /// </summary>
    [DataContract(Name = "FetchXmlToQueryExpressionRequest", Namespace = "http://schemas.microsoft.com/crm/2011/Contracts")]
    public class FetchXmlToQueryExpressionRequest : OrganizationRequest
    {
        public FetchXmlToQueryExpressionRequest()
        {
            // The parameterless constructor is the only place the message name is set.
            this.RequestName = "FetchXmlToQueryExpression";
        }

        public string FetchXml
        {
            // Returns null until FetchXml has been set, so reading a fresh request does not throw.
            get { return this.Parameters.ContainsKey("FetchXml") ? (string)this.Parameters["FetchXml"] : null; }
            set { this.Parameters["FetchXml"] = value; }
        }
    }

    [DataContract(Name = "FetchXmlToQueryExpressionResponse", Namespace = "http://schemas.microsoft.com/crm/2011/Contracts")]
    public class FetchXmlToQueryExpressionResponse : OrganizationResponse
    {
        public QueryExpression Query
        {
            // Reads Results directly, so Results must be filled and hold "Query"; otherwise the
            // dictionary indexer throws KeyNotFoundException.
            get { return (QueryExpression)this.Results["Query"]; }
        }
    }
}
