// Stand-in for the CRM platform's organization service: keeps records and option-set labels in
// memory, loaded from a data file, and answers the calls the plug-in and the activity make.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace CrmHost
{
    public class InMemoryOrganizationService : IOrganizationService
    {
        private readonly List<Entity> records = new List<Entity>();
        private readonly Dictionary<string, Dictionary<int, string>> optionSets = new Dictionary<string, Dictionary<int, string>>();

        /// <summary>
        /// Every record the calls created or updated, in order, as "Created" or "Updated" with the
        /// record as it was sent.
        /// </summary>
        public List<KeyValuePair<string, Entity>> Changes { get; } = new List<KeyValuePair<string, Entity>>();

        /// <summary>
        /// Reads a data file: &lt;optionset entity attribute&gt; with &lt;option value&gt;label
        /// items, and &lt;record entity id&gt; with one element per attribute, named by its type:
        /// text, number, date, option, bool, or lookup (entity, id; its text is the name).
        /// </summary>
        public static InMemoryOrganizationService Load(string dataFile)
        {
            var service = new InMemoryOrganizationService();
            XElement root = XElement.Load(dataFile);
            foreach (XElement set in root.Elements("optionset"))
            {
                service.optionSets[(string)set.Attribute("entity") + "." + (string)set.Attribute("attribute")] =
                    set.Elements("option").ToDictionary(o => (int)o.Attribute("value"), o => o.Value);
            }
            foreach (XElement element in root.Elements("record"))
            {
                var record = new Entity((string)element.Attribute("entity"), (Guid)element.Attribute("id"));
                foreach (XElement attribute in element.Elements())
                    record[(string)attribute.Attribute("name")] = ReadValue(attribute);
                service.records.Add(record);
            }
            return service;
        }

        private static object ReadValue(XElement attribute)
        {
            string text = attribute.Value;
            switch (attribute.Name.LocalName)
            {
                case "text": return text;
                case "number": return int.Parse(text, CultureInfo.InvariantCulture);
                case "date": return DateTime.Parse(text, CultureInfo.InvariantCulture);
                case "option": return new OptionSetValue(int.Parse(text, CultureInfo.InvariantCulture));
                case "bool": return bool.Parse(text);
                case "lookup": return new EntityReference((string)attribute.Attribute("entity"), (Guid)attribute.Attribute("id")) { Name = text };
                default: throw new FormatException("Unknown attribute type " + attribute.Name.LocalName);
            }
        }

        /// <summary>
        /// The label of an option-set value, or null when the data file names none.
        /// </summary>
        public string Label(string entityName, string attributeName, int value)
        {
            Dictionary<int, string> options;
            string label;
            return optionSets.TryGetValue(entityName + "." + attributeName, out options) && options.TryGetValue(value, out label) ? label : null;
        }

        public Guid Create(Entity entity)
        {
            CheckTypes(entity);
            // A second Create with an id already stored adds another record with that id here. CRM
            // refuses a duplicate id.
            var record = new Entity(entity.LogicalName, entity.Id == Guid.Empty ? Guid.NewGuid() : entity.Id);
            record.Attributes.AddRange(entity.Attributes);
            records.Add(record);
            Changes.Add(new KeyValuePair<string, Entity>("Created", record));
            return record.Id;
        }

        public void Update(Entity entity)
        {
            CheckTypes(entity);
            Entity record = Find(entity.LogicalName, entity.Id);
            foreach (var attribute in entity.Attributes)
                record[attribute.Key] = attribute.Value;
            Changes.Add(new KeyValuePair<string, Entity>("Updated", entity));
        }

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            return Copy(Find(entityName, id), columnSet);
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            string entityName;
            ColumnSet columns;
            var conditions = new List<KeyValuePair<string, object>>();
            var byAttribute = query as QueryByAttribute;
            var expression = query as QueryExpression;
            if (byAttribute != null)
            {
                entityName = byAttribute.EntityName;
                columns = byAttribute.ColumnSet;
                for (int i = 0; i < byAttribute.Attributes.Count; i++)
                    conditions.Add(new KeyValuePair<string, object>(byAttribute.Attributes[i], byAttribute.Values[i]));
            }
            else if (expression != null)
            {
                entityName = expression.EntityName;
                columns = expression.ColumnSet;
                foreach (ConditionExpression condition in expression.Criteria.Conditions)
                {
                    // Only Equal conditions of the top-level filter are read here. The filter's Or
                    // operator, nested filters, link entities, orders and paging are ignored,
                    // though CRM applies them all.
                    if (condition.Operator != ConditionOperator.Equal)
                        throw new NotSupportedException("Only Equal conditions are supported, not " + condition.Operator);
                    conditions.Add(new KeyValuePair<string, object>(condition.AttributeName, condition.Values[0]));
                }
            }
            else
            {
                throw new NotSupportedException("Query type " + query.GetType().Name + " is not supported.");
            }
            var result = new EntityCollection { EntityName = entityName };
            result.Entities.AddRange(records
                .Where(r => r.LogicalName == entityName && conditions.All(c => Matches(r.Contains(c.Key) ? r[c.Key] : null, c.Value)))
                .Select(r => Copy(r, columns)));
            return result;
        }

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            var attributeRequest = request as RetrieveAttributeRequest;
            Dictionary<int, string> options;
            // Only a RetrieveAttributeRequest for an option set in the data file is answered, and
            // its labels are given only in language 1033. CRM executes the other requests too.
            if (attributeRequest == null || !optionSets.TryGetValue(attributeRequest.EntityLogicalName + "." + attributeRequest.LogicalName, out options))
                throw new NotSupportedException("Request " + request.RequestName + " is not supported for these arguments.");
            var metadata = new PicklistAttributeMetadata(attributeRequest.LogicalName) { OptionSet = new OptionSetMetadata() };
            foreach (var option in options)
            {
                var label = new LocalizedLabel(option.Value, 1033);
                metadata.OptionSet.Options.Add(new OptionMetadata(new Label(label, new[] { label }), option.Key));
            }
            var response = new RetrieveAttributeResponse();
            response.Results["AttributeMetadata"] = metadata;
            return response;
        }

        public void Delete(string entityName, Guid id)
        {
            // Delete, Associate and Disassociate all throw in this stub, where CRM carries them
            // out.
            throw new NotSupportedException();
        }

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// As CRM does, refuses a bare Guid for any attribute but the record's own id: a lookup
        /// takes an EntityReference.
        /// </summary>
        private static void CheckTypes(Entity entity)
        {
            foreach (var attribute in entity.Attributes)
            {
                if (attribute.Value is Guid && attribute.Key != entity.LogicalName + "id")
                    throw new InvalidCastException("Incorrect type of attribute value System.Guid for " + entity.LogicalName + "." + attribute.Key);
            }
        }

        private Entity Find(string entityName, Guid id)
        {
            Entity record = records.FirstOrDefault(r => r.LogicalName == entityName && r.Id == id);
            if (record == null)
                throw new InvalidOperationException(entityName + " With Id = " + id + " Does Not Exist");
            return record;
        }

        /// <summary>
        /// A copy holding the column set's attributes (all when it says so), with the labels of
        /// its option-set values in FormattedValues, as CRM returns them.
        /// </summary>
        private Entity Copy(Entity record, ColumnSet columns)
        {
            var copy = new Entity(record.LogicalName, record.Id);
            foreach (var attribute in record.Attributes)
            {
                if (!columns.AllColumns && !columns.Columns.Contains(attribute.Key))
                    continue;
                copy[attribute.Key] = attribute.Value;
                var option = attribute.Value as OptionSetValue;
                // Only option-set values get a FormattedValues entry here. CRM also formats
                // lookups, booleans, dates and money.
                string label = option == null ? null : Label(record.LogicalName, attribute.Key, option.Value);
                if (label != null)
                    copy.FormattedValues[attribute.Key] = label;
            }
            return copy;
        }

        private static bool Matches(object stored, object wanted)
        {
            var reference = stored as EntityReference;
            var option = stored as OptionSetValue;
            if (reference != null && wanted is Guid)
                return reference.Id == (Guid)wanted;
            if (option != null && wanted is int)
                return option.Value == (int)wanted;
            return Equals(stored, wanted);
        }
    }
}
