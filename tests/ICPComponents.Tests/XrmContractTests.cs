/*
 * Round-trips the Garsalin.Xrm.Sdk request, response, query and entity contracts through
 * DataContractSerializer. The tests check that derived types, nested queries, column sets and
 * formatted values come back intact.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Garsalin.Xrm.Sdk;
using Garsalin.Xrm.Sdk.Messages;
using Garsalin.Xrm.Sdk.Query;
using Xunit;

namespace ICPComponents.Tests
{
    /// <summary>
    /// A typed entity for ConvertTo to produce. Name reads the "name" attribute straight from the
    /// attribute bag.
    /// </summary>
    public class Account : Entity
    {
        [AttributeLogicalName("name")]
        public string Name
        {
            get { return (string)this["name"]; }
        }
    }

    /// <summary>
    /// The 001_Xrm CRM client contracts that CrmSearchService sends and takes back, compiled here
    /// from the library's own files.
    /// </summary>
    public class XrmContractTests
    {
        /// <summary>
        /// Serializes the value as T into memory, rewinds the stream, and reads it back. A value
        /// whose runtime type derives from T only comes back as that type if the serializer knows
        /// the derived contract.
        /// </summary>
        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void AFetchConversionAnswerComesBackAsItsResponseWithTheQuery()
        {
            // The request is serialized under its base type, so the cast below passes only if it
            // is read back as the derived request.
            var request = RoundTrip<OrganizationRequest>(new FetchXmlToQueryExpressionRequest { FetchXml = "<fetch/>" });
            Assert.Equal("FetchXmlToQueryExpression", request.RequestName);
            Assert.Equal("<fetch/>", ((FetchXmlToQueryExpressionRequest)request).FetchXml);

            var criteria = new FilterExpression(LogicalOperator.Or);
            criteria.AddFilter(new FilterExpression());
            var answer = new FetchXmlToQueryExpressionResponse { Results = new ParameterCollection() };
            // The response keeps the query in Results under "Query", and its typed Query property
            // reads it back from there.
            answer.Results["Query"] = new QueryExpression { EntityName = "account", ColumnSet = new ColumnSet("name"), Criteria = criteria };

            var query = ((FetchXmlToQueryExpressionResponse)RoundTrip<OrganizationResponse>(answer)).Query;

            Assert.Equal("account", query.EntityName);
            Assert.Equal(new[] { "name" }, query.ColumnSet.Columns);
            Assert.Equal(LogicalOperator.Or, query.Criteria.FilterOperator);
            // The nested filter must survive inside the Or filter.
            Assert.Single(query.Criteria.Filters);
        }

        [Fact]
        public void AnAllColumnsSetNamesNoColumn()
        {
            // An all-columns set carries no column names, and the round trip yields an empty list
            // rather than null.
            var columns = RoundTrip(new ColumnSet(true));

            Assert.True(columns.AllColumns);
            Assert.Empty(columns.Columns);
        }

        [Fact]
        public void RetrievedRecordsConvertToTheTypedEntityWithTheirLabels()
        {
            var record = new Entity { Id = Guid.NewGuid(), LogicalName = "account" };
            record["name"] = "Contoso";
            record["statuscode"] = new OptionSetValue { Value = 1 };
            record.FormattedValues["statuscode"] = "Active";
            var page = new EntityCollection { Entities = new System.Collections.ObjectModel.ObservableCollection<Entity> { record }, TotalRecordCount = 41 };

            // ConvertTo runs on the deserialized page, so the id, the option set attribute and its
            // "Active" label all have to survive serialization first.
            var typed = RoundTrip(page).ConvertTo<Account>();

            Account account = Assert.Single(typed);
            Assert.Equal(record.Id, account.Id);
            Assert.Equal("Contoso", account.Name);
            Assert.Equal(1, ((OptionSetValue)account["statuscode"]).Value);
            Assert.Equal("Active", account.FormattedValues["statuscode"]);
        }
    }
}
