/*
 * Sends one icp_icp record to an external SOAP service as a composite plan and records the outcome
 * in a new icp_log record and in the Status and StatusDescription outputs. Execute resolves the
 * record id and reads the endpoint from a bah_keyvaluepair row. It then builds a
 * DOD_Exchange.ICP_PLAN with GetICPPlanCoreInfo, attaches GetCMTInfo and GetGoalInfo results to
 * it, and calls SendICPComposite. Afterwards it serializes the sent plan with GetXMLFromObject for
 * the log. Every helper reads the thread-static organization service, so Execute must assign it on
 * the same thread before any helper runs. Exceptions from any step land in Execute's handlers,
 * which write a failure log.
 */
using System;
using System.Activities;
using System.Web.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Workflow;
using ICP_Components.Workflows.DOD_Exchange;
using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace ICP_Components.Workflows
{
    /// <summary>
    /// Workflow step whose outputs are the text "Pass" or "Fail" plus a description; when
    /// Entityname is not "icp_icp" it does nothing and both outputs keep their default empty
    /// string.
    /// </summary>
    public class SendICPCompositeActivity : CodeActivity
    {

        //Inputs
        #region Inputs

        [Input("Entity Name")]
        [RequiredArgument]
        public InArgument<string> Entityname { get; set; }

        /// <summary>
        /// Optional record id as GUID text, read only when the workflow has no primary entity;
        /// empty text means no id.
        /// </summary>
        [Input("ICPID")]
        public InArgument<string> icpid { get; set; }

        #endregion

        //Outputs
        #region Outputs


        [Output("Status")]
        [Default("")]
        public OutArgument<string> Status { get; set; }
        [Output("StatusDescription")]
        [Default("")]
        public OutArgument<string> StatusDescription { get; set; }

        // Kept per thread, so concurrent runs of one cached activity each keep their own service.
        [ThreadStatic]
        static IOrganizationService service = null;

        #endregion

        /// <summary>
        /// Results depend on the order of steps: the log entity is started before any lookup so
        /// every handler can fill and save it, and the service field is set before any helper is
        /// called. A log record is written on success, on a non-202 reply and on any exception, but
        /// not when no record id can be resolved.
        /// </summary>
        protected override void Execute(CodeActivityContext executionContext)
        {

            //Tracing Service
            ITracingService tracingService = executionContext.GetExtension<ITracingService>();
            IWorkflowContext context = executionContext.GetExtension<IWorkflowContext>();
            IOrganizationServiceFactory factory = executionContext.GetExtension<IOrganizationServiceFactory>();
            // Stored in the thread-static field rather than a local because the private helpers
            // take no service parameter.
            service = factory.CreateOrganizationService(context.UserId);

            Entity logEntity = new Entity("icp_log");
            logEntity["icp_recordsource"] = new OptionSetValue(802460001);


            // Exact, case-sensitive comparison of the input text.
            if (Entityname.Get<string>(executionContext) == "icp_icp")
            {
                string xml = "";
                try
                {
                    // The primary entity id wins when present; otherwise the icpid text is parsed.
                    // Empty text gives Guid.Empty, while text that is not a GUID, or a null input,
                    // throws in the Guid constructor and reaches the general handler below.
                    Guid recordID = context.PrimaryEntityId != Guid.Empty ? context.PrimaryEntityId : (icpid.Get<string>(executionContext) != "" ? new Guid(icpid.Get<string>(executionContext)) : Guid.Empty);

                    if (recordID != Guid.Empty)
                    {
                        var cols = new ColumnSet("icp_dodcaseid", "createdon", "icp_status", "icp_anticipatedtransferdate", "va_fcmtclientid");
                        // Retrieve throws if the record does not exist, and the general handler
                        // logs that message.
                        Entity record = service.Retrieve("icp_icp", recordID, cols);

                        //create log record

                        logEntity["icp_recordid"] = recordID.ToString();
                        logEntity["icp_icpid"] = new EntityReference("icp_icp", recordID);
                        logEntity["icp_recordtype"] = new OptionSetValue(802460000);
                        logEntity["icp_xmlsource"] = new OptionSetValue(802460000);

                        logEntity["icp_recordsource"] = new OptionSetValue(802460000);
                        logEntity["icp_startdatetime"] = DateTime.Now;
                        logEntity["icp_webservicename"] = "SendICPComposite";

                        // Same lookup as GetServiceUrl: the first bah_keyvaluepair named
                        // "EMIServiceUrl" supplies the URL. If no row matches, endpointUrl stays
                        // empty and the proxy is called with an empty Url.
                        string endpointUrl = string.Empty;
                        var keyValuePairQuery = new QueryByAttribute("bah_keyvaluepair");
                        keyValuePairQuery.ColumnSet = new ColumnSet("bah_stringvalue_text");
                        keyValuePairQuery.Attributes.AddRange("bah_name_text");
                        keyValuePairQuery.Values.AddRange("EMIServiceUrl");
                        var keyValuePairQueryCollection = service.RetrieveMultiple(keyValuePairQuery);
                        if ((keyValuePairQueryCollection.Entities.Count > 0) && (keyValuePairQueryCollection[0]["bah_stringvalue_text"] != null))
                        {
                            endpointUrl = keyValuePairQueryCollection[0]["bah_stringvalue_text"].ToString();

                        }


                        DOD_Exchange.DOD_ICP_Exchange objDODICPComp = new DOD_Exchange.DOD_ICP_Exchange();
                        objDODICPComp.Url = endpointUrl;
                        // The core object must be built first, because the team and goal arrays
                        // are assigned onto the plan it returns.
                        DOD_Exchange.ICP_PLAN objICPPlan = GetICPPlanCoreInfo(record);
                        objICPPlan.CARE_MANAGEMENT_TEAM = GetCMTInfo(recordID);
                        objICPPlan.ICP_GOALS = GetGoalInfo(recordID);

                        // Any SOAP fault raised by the service goes to the SoapException handler;
                        // other transport errors go to the general handler.
                        DOD_Exchange.Acknowledgement[] results = objDODICPComp.SendICPComposite(objICPPlan);

                        // Only event code 202 on the first acknowledgement counts as success; any
                        // other code selects 802460001. An empty results array throws here and is
                        // logged by the general handler.
                        logEntity["icp_logtype"] = (results[0].System.Event.Code == 202) ? new OptionSetValue(802460000) : new OptionSetValue(802460001);
                        logEntity["icp_enddatetime"] = DateTime.Now;
                        // The XML comes from the same object that was sent, so it matches the
                        // payload, but it is produced after the call; if the call throws, no XML
                        // is logged.
                        string xmlsource = GetXMLFromObject(objICPPlan);
                        // Caps the stored text at 6000 characters: a 7500-character payload keeps
                        // only its first 6000, a 4000-character one is stored whole.
                        xml = (xmlsource.Length > 6000) ? xmlsource.Substring(0, 6000) : xmlsource;

                        logEntity["icp_xml"] = xml;
                        // Same test as the log type above, so the outputs and the log always agree
                        // on pass or fail.
                        if (results[0].System.Event.Code == 202)
                        {
                            StatusDescription.Set(executionContext, "Successly sent ICP Info to DOD");
                            Status.Set(executionContext, "Pass");
                            logEntity["icp_name"] = "SendICPComposite :Success, VA Case Id:" + logEntity["icp_recordid"] + ", StartDate:" + logEntity["icp_startdatetime"];
                            logEntity["icp_details"] = "VA to DOD -Send ICP Composite is completed";
                           
                        }
                        else
                        {
                            StatusDescription.Set(executionContext, "Unable to send ICP data due to webservice returned False.");
                            Status.Set(executionContext, "Fail");

                            logEntity["icp_name"] = "SendICPComposite :Failure, VA Case Id:" + logEntity["icp_recordid"] + ", StartDate:" + logEntity["icp_startdatetime"];
                            logEntity["icp_details"] = "VA to DOD - Send ICP Composite is failed due to DOD webserice returned null.";


                            
                        }

                        // If Create itself throws, the general handler tries again to create the
                        // same entity with failure fields.
                        service.Create(logEntity);

                    }
                    else
                    {
                        // This path returns without writing a log record.
                        StatusDescription.Set(executionContext, "Input parameter: ICP Guid is Empty or Wrong.");
                        Status.Set(executionContext, "Fail");
                    }

                }
                catch (System.Web.Services.Protocols.SoapException web)
                {
                    logEntity["icp_logtype"] = new OptionSetValue(802460001);
                    logEntity["icp_enddatetime"] = DateTime.Now;
                    // The fault detail node's text is preferred because it usually carries the
                    // server's explanation; the message is the fallback when no detail was sent.
                    logEntity["icp_details"] = web.Detail != null ? web.Detail.InnerText : web.Message;
                    logEntity["icp_enddatetime"] = DateTime.Now;


                    // icp_recordid and icp_startdatetime read as empty when the failure came before
                    // they were set.
                    logEntity["icp_name"] = "SendICPComposite : Failure, VA Case Id:" + logEntity.GetAttributeValue<string>("icp_recordid") + ", StartDate:" + logEntity.GetAttributeValue<DateTime?>("icp_startdatetime");
                    service.Create(logEntity);

                    Status.Set(executionContext, "Fail");
                    StatusDescription.Set(executionContext, "Failed, You can find details in Log entry");
                }
                catch (Exception ex)
                {
                    logEntity["icp_logtype"] = new OptionSetValue(802460001);
                    logEntity["icp_enddatetime"] = DateTime.Now;
                    logEntity["icp_details"] = ex.Message;
                    logEntity["icp_enddatetime"] = DateTime.Now;
                    logEntity["icp_xml"] = xml;


                    logEntity["icp_name"] = "SendICPComposite : Failure, VA Case Id:" + logEntity.GetAttributeValue<string>("icp_recordid") + ", StartDate:" + logEntity.GetAttributeValue<DateTime?>("icp_startdatetime");
                    service.Create(logEntity);

                    StatusDescription.Set(executionContext, ex.Message);
                    Status.Set(executionContext, "Fail");


                }
            }
        }


        /// <summary>
        /// Reads the first bah_keyvaluepair row named "EMIServiceUrl" and returns its string value,
        /// or an empty string when no row matches.
        /// </summary>
        private string GetServiceUrl()
        {
            string endpointUrl = string.Empty;
            var keyValuePairQuery = new QueryByAttribute("bah_keyvaluepair");
            keyValuePairQuery.ColumnSet = new ColumnSet("bah_stringvalue_text");
            keyValuePairQuery.Attributes.AddRange("bah_name_text");
            keyValuePairQuery.Values.AddRange("EMIServiceUrl");
            var keyValuePairQueryCollection = service.RetrieveMultiple(keyValuePairQuery);
            if ((keyValuePairQueryCollection.Entities.Count > 0) && (keyValuePairQueryCollection[0]["bah_stringvalue_text"] != null))
            {
                endpointUrl = keyValuePairQueryCollection[0]["bah_stringvalue_text"].ToString();

            }

            return endpointUrl;

        }

        /// <summary>
        /// Looks up an option set attribute's metadata, including unpublished changes, and returns
        /// the numeric value of the first option whose user-language label equals optionsetText
        /// ignoring case. Example: with options "Open"=1 and "Closed"=2, the text "closed" returns
        /// 2. With no match it returns 0. The cast below throws if the attribute is not a picklist.
        /// </summary>
        private int getOptionSetValue(string entityName, string attributeName, string optionsetText)
        {
            int value = 0;
            RetrieveAttributeRequest retrieveAttributeRequest = new RetrieveAttributeRequest();
            retrieveAttributeRequest.EntityLogicalName = entityName;
            retrieveAttributeRequest.LogicalName = attributeName;
            retrieveAttributeRequest.RetrieveAsIfPublished = true;
            RetrieveAttributeResponse retrieveAttributeResponse = (RetrieveAttributeResponse)service.Execute(retrieveAttributeRequest);
            PicklistAttributeMetadata retrievedPicklistAttributeMetadata = (PicklistAttributeMetadata)(retrieveAttributeResponse.AttributeMetadata);
            OptionSetMetadata attSetMetadata = retrievedPicklistAttributeMetadata.OptionSet;
            foreach (OptionMetadata a in attSetMetadata.Options)
            {
                // ToLower on both sides makes "OPEN" and "open" match; the label used is the one
                // in the calling user's language.
                if (a.Label.UserLocalizedLabel.Label.ToLower() == optionsetText.ToLower())
                {
                    value = a.Value.Value;
                    return value;

                }


            }

            return value;




        }
        /// <summary>
        /// Returns the id of the first record of entityName whose attributeName equals
        /// attributeValue, or Guid.Empty when none matches. Only the primary key column is
        /// requested, and its name is assumed to be entityName + "id". With several matches, the
        /// query sets no ordering, so any one of them may be returned.
        /// </summary>
        private Guid GetKeyfromtext(string entityName, string attributeName, string attributeValue)
        {
            var keyValuePairQuery = new QueryByAttribute(entityName);
            keyValuePairQuery.ColumnSet = new ColumnSet(entityName + "id");
            keyValuePairQuery.Attributes.AddRange(attributeName);
            keyValuePairQuery.Values.AddRange(attributeValue);
            var keyValuePairQueryCollection = service.RetrieveMultiple(keyValuePairQuery);

            if (keyValuePairQueryCollection.Entities.Count > 0)
            {
                return keyValuePairQueryCollection[0].Id;


            }
            return Guid.Empty;
        }


        /// <summary>
        /// Fills the plan's core section from the already retrieved icp_icp columns, plus a CLIENT
        /// section taken from the linked contact when the client lookup is set. Absent attributes
        /// leave the matching fields null. Option set fields are sent as their display labels from
        /// FormattedValues, not as numbers.
        /// </summary>
        private DOD_Exchange.ICP_PLAN GetICPPlanCoreInfo(Entity ICPEntity)
        {
            DOD_Exchange.ICP_PLAN icpObject = new DOD_Exchange.ICP_PLAN();
            DOD_Exchange.ICP_CORE icpCoreObj = new ICP_CORE();
            icpCoreObj.ICP_ICPID = ICPEntity.Id.ToString();


            icpCoreObj.DOD_CASE_ID = ICPEntity.Contains("icp_dodcaseid") ? (string)ICPEntity["icp_dodcaseid"] : null;
            icpCoreObj.ICP_STATUS = ICPEntity.Contains("icp_status") ? ICPEntity.FormattedValues["icp_status"] : null;
            // Dates are sent as date-only text; 5 March 2024 becomes "2024-03-05", and the time of
            // day is dropped.
            if (ICPEntity.Contains("icp_anticipatedtransferdate"))
                icpCoreObj.ICP_ANTICIPATED_TRANSFER_DATE = Convert.ToDateTime(ICPEntity["icp_anticipatedtransferdate"]).ToString("yyyy-MM-dd");
            icpObject.ICP_CORE = icpCoreObj;
            // Without a client lookup, ICP_CORE.CLIENT is left unset.
            if (ICPEntity.Contains("va_fcmtclientid"))
            {
                ColumnSet objClientCol = new ColumnSet("firstname", "lastname", "middlename", "birthdate", "gendercode", "familystatuscode", "va_ethnicity", "emailaddress1", "va_dodedipnid", "va_branchofservice", "va_component");
                // The contact is fetched with more columns than are mapped below; only the names,
                // EDIPI and the option set labels reach the CLIENT object.
                Entity ebClientinfo = service.Retrieve("contact", ((EntityReference)ICPEntity["va_fcmtclientid"]).Id, objClientCol);
                DOD_Exchange.CLIENT objcoreclient = new DOD_Exchange.CLIENT();
                if (ebClientinfo.Contains("firstname"))
                    objcoreclient.FIRST_NAME = (string)ebClientinfo["firstname"];

                if (ebClientinfo.Contains("lastname"))
                    objcoreclient.LAST_NAME = (string)ebClientinfo["lastname"];

                if (ebClientinfo.Contains("gendercode"))
                    objcoreclient.GENDER = ebClientinfo.FormattedValues["gendercode"];

                if (ebClientinfo.Contains("familystatuscode"))
                    objcoreclient.MARITAL_STATUS = ebClientinfo.FormattedValues["familystatuscode"];
                if (ebClientinfo.Contains("va_ethnicity"))
                    objcoreclient.ETHINICITY_RACE = ebClientinfo.FormattedValues["va_ethnicity"];

                if (ebClientinfo.Contains("va_dodedipnid"))
                    objcoreclient.EDIPI = (string)ebClientinfo["va_dodedipnid"];

                if (ebClientinfo.Contains("va_branchofservice"))
                    objcoreclient.BRANCH_OF_SERVICE = ebClientinfo.FormattedValues["va_branchofservice"];
                if (ebClientinfo.Contains("va_component"))
                    objcoreclient.SERVICE_COMPONENT = ebClientinfo.FormattedValues["va_component"];
                icpObject.ICP_CORE.CLIENT = objcoreclient;

            }

            return icpObject;


        }

        /// <summary>
        /// The array is sized to every member matching the role, and each member fills its own
        /// entry.
        /// </summary>
        private DOD_Exchange.CMT_MEMBER[] GetCMTInfo(Guid icpid)
        {
            // Selects team members of this plan whose icp_cmtrole equals 802460000, with all
            // columns, so each member's role, phone, email and member type are available below.
            QueryExpression cmtQuery = new QueryExpression();
            cmtQuery.EntityName = "icp_caremanagementteammember";
            cmtQuery.ColumnSet = new ColumnSet(true);
            cmtQuery.Criteria = new FilterExpression();
            cmtQuery.Criteria.AddCondition("icp_icprecord", ConditionOperator.Equal, icpid);

            cmtQuery.Criteria.AddCondition("icp_cmtrole", ConditionOperator.Equal, 802460000);
            DataCollection<Entity> cmtColl = service.RetrieveMultiple(cmtQuery).Entities;
            // One entry per returned member; with no members this is a zero-length array, not
            // null.
            DOD_Exchange.CMT_MEMBER[] retObj = new DOD_Exchange.CMT_MEMBER[cmtColl.Count];

            for (int i = 0; i < cmtColl.Count; i++)
            {
                Entity cmtMember = cmtColl[i];
                retObj[i] = new DOD_Exchange.CMT_MEMBER();
                if (cmtMember.Contains("icp_cmtrole"))
                    retObj[i].ROLE_TITLE = cmtMember.FormattedValues["icp_cmtrole"];

                if (cmtMember.Contains("icp_phone"))
                    retObj[i].PHONE = (string)cmtMember["icp_phone"];
                if (cmtMember.Contains("icp_email"))
                    retObj[i].EMAIL = (string)cmtMember["icp_email"];
                // Member types are matched by display label, so renaming a label in the option set
                // changes which name source is used. A missing type, or one matching none of these,
                // leaves the name fields unset.
                string memberType = cmtMember.FormattedValues.Contains("icp_membertype") ? cmtMember.FormattedValues["icp_membertype"] : null;
                // Reads icp_employee directly, so an "FCMT User" member must have that lookup set;
                // the same holds for icp_casecontact and icp_poc in the branches below.
                if (memberType == "FCMT User")
                {
                    Entity operator_Ent = service.Retrieve("systemuser", ((EntityReference)cmtMember["icp_employee"]).Id, new ColumnSet("firstname", "lastname"));
                    if (operator_Ent.Contains("firstname"))
                        retObj[i].FIRST_NAME = (string)operator_Ent["firstname"];

                    if (operator_Ent.Contains("lastname"))
                        retObj[i].LAST_NAME = (string)operator_Ent["lastname"];
                }
                if (memberType == "Case Contact")
                {
                    Entity casecontactEnt = service.Retrieve("contact", ((EntityReference)cmtMember["icp_casecontact"]).Id, new ColumnSet("firstname", "lastname"));
                    if (casecontactEnt.Contains("firstname"))
                        retObj[i].FIRST_NAME = (string)casecontactEnt["firstname"];

                    if (casecontactEnt.Contains("lastname"))
                        retObj[i].LAST_NAME = (string)casecontactEnt["lastname"];
                }
                if (memberType == "POC")
                {
                    // POC records keep their names in va_firstname and va_lastname rather than
                    // firstname and lastname.
                    Entity pocEnt = service.Retrieve("va_poc", ((EntityReference)cmtMember["icp_poc"]).Id, new ColumnSet("va_firstname", "va_lastname"));
                    if (pocEnt.Contains("va_firstname"))
                        retObj[i].FIRST_NAME = (string)pocEnt["va_firstname"];

                    if (pocEnt.Contains("va_lastname"))
                        retObj[i].LAST_NAME = (string)pocEnt["va_lastname"];
                }


            }


            return retObj;

        }



        /// <summary>
        /// Builds one ICP_GOAL per goal of this plan whose icp_vaordodindicator equals 802460000,
        /// and for each goal runs two more queries, for its summary notes and its activities. With
        /// 3 goals that is 1 + 3 × 2 = 7 queries, plus one contact lookup per activity that has a
        /// case contact.
        /// </summary>
        private DOD_Exchange.ICP_GOAL[] GetGoalInfo(Guid IcpId)
        {

            QueryExpression goalQuery = new QueryExpression();
            goalQuery.EntityName = "icp_icpgoal";
            goalQuery.ColumnSet = new ColumnSet(true);
            goalQuery.Criteria = new FilterExpression();
            goalQuery.Criteria.AddCondition("icp_icp", ConditionOperator.Equal, IcpId);

            goalQuery.Criteria.AddCondition("icp_vaordodindicator", ConditionOperator.Equal, 802460000);
            DataCollection<Entity> goalColl = service.RetrieveMultiple(goalQuery).Entities;


            ICP_GOAL[] retObj = new DOD_Exchange.ICP_GOAL[goalColl.Count];
            for (int n_goals = 0; n_goals < goalColl.Count; n_goals++)
            {
                Entity goal = goalColl[n_goals];
                retObj[n_goals] = new DOD_Exchange.ICP_GOAL();
                // icp_name is read without a Contains check, unlike the other goal fields.
                retObj[n_goals].NAME = (string)goal["icp_name"];
                // A missing domain is sent as an empty string, while a missing category is sent as
                // null.
                retObj[n_goals].DOMAIN = goal.Contains("icp_icpdomain") ? ((EntityReference)goal["icp_icpdomain"]).Name : "";
                retObj[n_goals].CATEGORY = (goal.Contains("icp_icpcategory") ? ((EntityReference)goal["icp_icpcategory"]).Name : null);

                if (goal.Contains("icp_targetdate"))
                    retObj[n_goals].TARGET_DATE = Convert.ToDateTime(goal["icp_targetdate"]).ToString("yyyy-MM-dd");
                if (goal.Contains("icp_status"))
                    retObj[n_goals].GOAL_STATUS = goal.FormattedValues["icp_status"];
                if (goal.Contains("icp_identifieddate"))
                    retObj[n_goals].IDENTIFIED_DATE = Convert.ToDateTime(goal["icp_identifieddate"]).ToString("yyyy-MM-dd");
                if (goal.Contains("icp_outcome"))
                    retObj[n_goals].GOAL_OUTCOME = goal.FormattedValues["icp_outcome"];
                if (goal.Contains("createdon"))
                    retObj[n_goals].CREATED_ON = Convert.ToDateTime(goal["createdon"]).ToString("yyyy-MM-dd");
                if (goal.Contains("modifiedon"))
                    retObj[n_goals].MODIFIED_ON = Convert.ToDateTime(goal["modifiedon"]).ToString("yyyy-MM-dd");
                if (goal.Contains("icp_responsiblecontacttype"))
                    retObj[n_goals].RESPONSIBLE_CONTACT = goal.FormattedValues["icp_responsiblecontacttype"];

                // Notes are linked to the goal through icp_icpgoal and are not filtered further.
                var summaryNoteQuery = new QueryExpression();
                summaryNoteQuery.EntityName = "va_summarynote";
                summaryNoteQuery.ColumnSet = new ColumnSet(true);
                summaryNoteQuery.Criteria = new FilterExpression();
                summaryNoteQuery.Criteria.AddCondition("icp_icpgoal", ConditionOperator.Equal, goal.Id);
                var summaryNotes = service.RetrieveMultiple(summaryNoteQuery).Entities;

                var goalNotes = new DOD_Exchange.ICP_NOTE[summaryNotes.Count];

                for (int i = 0; i < summaryNotes.Count; i++)
                {
                    var noteInfo = summaryNotes[i];
                    goalNotes[i] = new ICP_NOTE();
                    if (noteInfo.Contains("va_name"))
                        goalNotes[i].TITLE = (string)noteInfo["va_name"];
                    if (noteInfo.Contains("va_description"))
                        goalNotes[i].DESCRIPTION = (string)noteInfo["va_description"];


                }

                // With no notes, GOAL_NOTES stays unset instead of holding an empty array.
                if (summaryNotes.Count > 0)
                    retObj[n_goals].GOAL_NOTES = goalNotes;

                var icpActivityQuery = new QueryExpression();
                icpActivityQuery.EntityName = "icp_icpactivity";
                icpActivityQuery.ColumnSet = new ColumnSet(true);
                icpActivityQuery.Criteria = new FilterExpression();
                // Activities are matched to the goal through icp_icpactivitiesid and, like goals,
                // only those with indicator 802460000 are kept.
                icpActivityQuery.Criteria.AddCondition("icp_icpactivitiesid", ConditionOperator.Equal, goal.Id);

                icpActivityQuery.Criteria.AddCondition("icp_vaordodindicator", ConditionOperator.Equal, 802460000);

                var icpActivity = service.RetrieveMultiple(icpActivityQuery).Entities;

                var goalActivity = new DOD_Exchange.ICP_ACTIVITY[icpActivity.Count];

                for (int i = 0; i < icpActivity.Count; i++)
                {
                    var icpActInfo = icpActivity[i];
                    goalActivity[i] = new ICP_ACTIVITY();
                    if (icpActInfo.Contains("icp_name"))
                        goalActivity[i].DESCRIPTION = (string)icpActInfo["icp_name"];
                    if (icpActInfo.Contains("icp_targetdate"))
                        goalActivity[i].TARGET_DATE = Convert.ToDateTime(icpActInfo["icp_targetdate"]).ToString("yyyy-MM-dd");
                    if (icpActInfo.Contains("icp_startdate"))
                        goalActivity[i].START_DATE = Convert.ToDateTime(icpActInfo["icp_startdate"]).ToString("yyyy-MM-dd");
                    if (icpActInfo.Contains("icp_outcome"))
                        goalActivity[i].OUTCOME = icpActInfo.FormattedValues["icp_outcome"];

                    if (icpActInfo.Contains("icp_casecontact"))
                    {
                        var coloumns = new ColumnSet("firstname", "lastname");
                        var casecontact = service.Retrieve("contact", ((EntityReference)icpActInfo["icp_casecontact"]).Id, coloumns);
                        // Joins first and last name with one space, for example "Ana" and "Ruiz"
                        // become "Ana Ruiz"; both attributes are read directly from the retrieved
                        // contact.
                        goalActivity[i].RESPONSIBLE_CONTACT = (string)casecontact["firstname"] + " " + (string)casecontact["lastname"];
                    }
                    // Checked after the case contact, so when both lookups are set the employee's
                    // name replaces the contact's name.
                    if (icpActInfo.Contains("icp_fcmtemployee"))
                        goalActivity[i].RESPONSIBLE_CONTACT = ((EntityReference)icpActInfo["icp_fcmtemployee"]).Name;

                }

                // As with notes, ICP_ACTIVITIES stays unset when the goal has no matching
                // activities.
                if (icpActivity.Count > 0)
                    retObj[n_goals].ICP_ACTIVITIES = goalActivity;
            }

            return retObj;

        }
        /// <summary>
        /// Serializes any object with an XmlSerializer built for its runtime type and returns the
        /// text. Any serialization error is swallowed, and the method returns whatever was written
        /// before the error, which may be an empty string.
        /// </summary>
        public static string GetXMLFromObject(object o)
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter tw = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(o.GetType());
                tw = new XmlTextWriter(sw);
                serializer.Serialize(tw, o);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closing the StringWriter does not discard its buffer, so ToString below still
                // returns the serialized text.
                sw.Close();
                if (tw != null)
                {
                    tw.Close();
                }
            }
            return sw.ToString();
        }


    }
}
