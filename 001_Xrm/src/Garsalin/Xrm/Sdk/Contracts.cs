using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Garsalin.Xrm.Sdk
{
    /// <summary>
    /// A CRM record: its logical name, id, attributes and the display labels of its values.
    /// </summary>
    [DataContract(Name = "Entity", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    [KnownType(typeof(OptionSetValue))]
    public class Entity
    {
        public Entity()
        {
            this.Attributes = new AttributeCollection();
            this.FormattedValues = new FormattedValueCollection();
        }

        [DataMember]
        public AttributeCollection Attributes { get; set; }

        [DataMember]
        public FormattedValueCollection FormattedValues { get; set; }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string LogicalName { get; set; }

        /// <summary>
        /// Reading an attribute the record does not hold throws KeyNotFoundException.
        /// </summary>
        public object this[string attributeName]
        {
            get { return this.Attributes[attributeName]; }
            set { this.Attributes[attributeName] = value; }
        }
    }

    [CollectionDataContract(Name = "AttributeCollection", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts", ItemName = "KeyValuePairOfstringanyType", KeyName = "key", ValueName = "value")]
    public class AttributeCollection : Dictionary<string, object>
    {
    }

    [CollectionDataContract(Name = "FormattedValueCollection", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts", ItemName = "KeyValuePairOfstringstring", KeyName = "key", ValueName = "value")]
    public class FormattedValueCollection : Dictionary<string, string>
    {
    }

    [CollectionDataContract(Name = "ParameterCollection", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts", ItemName = "KeyValuePairOfstringanyType", KeyName = "key", ValueName = "value")]
    public class ParameterCollection : Dictionary<string, object>
    {
    }

    [DataContract(Name = "OptionSetValue", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    public class OptionSetValue
    {
        [DataMember]
        public int Value { get; set; }
    }

    /// <summary>
    /// One page of records; TotalRecordCount is -1 unless the query asked for the total.
    /// </summary>
    [DataContract(Name = "EntityCollection", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    public class EntityCollection
    {
        [DataMember]
        public ObservableCollection<Entity> Entities { get; set; }

        [DataMember]
        public int TotalRecordCount { get; set; }
    }

    /// <summary>
    /// A message for Execute, named by RequestName, with its inputs in Parameters.
    /// </summary>
    [DataContract(Name = "OrganizationRequest", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    [KnownType(typeof(Messages.FetchXmlToQueryExpressionRequest))]
    public class OrganizationRequest
    {
        public OrganizationRequest()
        {
            this.Parameters = new ParameterCollection();
        }

        [DataMember]
        public ParameterCollection Parameters { get; set; }

        [DataMember]
        public string RequestName { get; set; }
    }

    /// <summary>
    /// What Execute answers, with its outputs in Results.
    /// </summary>
    [DataContract(Name = "OrganizationResponse", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts")]
    [KnownType(typeof(Messages.FetchXmlToQueryExpressionResponse))]
    [KnownType(typeof(Query.QueryExpression))]
    public class OrganizationResponse
    {
        [DataMember]
        public ParameterCollection Results { get; set; }

        [DataMember]
        public string ResponseName { get; set; }
    }

    /// <summary>
    /// The CRM organization service as Silverlight calls it, asynchronously. The library's caller
    /// hands in the implementation (a channel or client for the organization service endpoint).
    /// </summary>
    [ServiceContract(Name = "IOrganizationService", Namespace = "http://schemas.microsoft.com/xrm/2011/Contracts/Services")]
    public interface IOrganizationService
    {
        [OperationContract(AsyncPattern = true, Action = "http://schemas.microsoft.com/xrm/2011/Contracts/Services/IOrganizationService/Execute", ReplyAction = "http://schemas.microsoft.com/xrm/2011/Contracts/Services/IOrganizationService/ExecuteResponse")]
        IAsyncResult BeginExecute(OrganizationRequest request, AsyncCallback callback, object asyncState);

        OrganizationResponse EndExecute(IAsyncResult result);

        [OperationContract(AsyncPattern = true, Action = "http://schemas.microsoft.com/xrm/2011/Contracts/Services/IOrganizationService/RetrieveMultiple", ReplyAction = "http://schemas.microsoft.com/xrm/2011/Contracts/Services/IOrganizationService/RetrieveMultipleResponse")]
        IAsyncResult BeginRetrieveMultiple(Query.QueryBase query, AsyncCallback callback, object asyncState);

        EntityCollection EndRetrieveMultiple(IAsyncResult result);
    }

    /// <summary>
    /// Names the CRM attribute that a property of a typed entity reads and writes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AttributeLogicalNameAttribute : Attribute
    {
        public AttributeLogicalNameAttribute(string logicalName)
        {
            this.LogicalName = logicalName;
        }

        public string LogicalName { get; private set; }
    }

    public static class EntityExtensions
    {
        /// <summary>
        /// Fills every attribute-mapped property of a typed entity with a sample value for design
        /// time: text properties get their own name, value types their default.
        /// </summary>
        public static void SetSampleValues(this Entity entity)
        {
            foreach (var property in entity.GetType().GetProperties())
            {
                var attributes = property.GetCustomAttributes(typeof(AttributeLogicalNameAttribute), true);
                if (attributes.Length == 0)
                {
                    continue;
                }

                Type type = property.PropertyType;
                entity[((AttributeLogicalNameAttribute)attributes[0]).LogicalName] =
                    type == typeof(string) ? property.Name : (type.IsValueType ? Activator.CreateInstance(type) : null);
            }
        }

        /// <summary>
        /// Turns each record of the collection into the typed entity T, sharing its attributes and
        /// labels.
        /// </summary>
        public static ObservableCollection<T> ConvertTo<T>(this EntityCollection collection)
            where T : Entity, new()
        {
            var typed = new ObservableCollection<T>();
            foreach (var entity in collection.Entities)
            {
                typed.Add(new T { Id = entity.Id, LogicalName = entity.LogicalName, Attributes = entity.Attributes, FormattedValues = entity.FormattedValues });
            }

            return typed;
        }
    }
}
