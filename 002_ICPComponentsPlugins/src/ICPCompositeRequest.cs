/*
 * Handles a custom request for an icp_icp record in one of two directions, chosen by the
 * RequestType input. The send path reads the record, its client contact, its care team members and
 * its goals with their notes and activities. It packs them into an ICP_PLAN and posts the plan to
 * the SOAP proxy, whose URL comes from a key-value configuration record. The get path asks the
 * same service for a plan by the client's EDIPI and the record id. When a case id comes back, it
 * updates the record and creates client, goal, activity, care team, point-of-contact and transfer
 * records from the reply. Every helper uses the per-thread organization service that Execute sets
 * first, so the helpers only work after Execute has started. Each outcome writes an icp_log record
 * and sets the Status (0 or 1) and StatusDescription outputs; the Set helpers add their own log
 * records when they fail.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using ICP_Components.Plugins.ZALTELIO_ICP_WS;
using System.Xml;
using System.IO;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using System.Xml.Serialization;

namespace ICP_Components.Plugins
{
    /// <summary>
    /// Plugin entry type. The only state shared between Execute and the helpers is the
    /// thread-static organization service below; every other value is passed as an argument.
    /// </summary>
    public class ICPCompositeRequest : Microsoft.Xrm.Sdk.IPlugin
    {
        /// <summary>
        /// The organization service is held in a field so the private helpers can reach it without
        /// passing it around. It is set at the start of every Execute call and kept per thread, so
        /// concurrent calls on one cached plugin instance each keep their own service.
        /// </summary>
        [ThreadStatic]
        private static IOrganizationService service = null;

        /// <summary>
        /// Reads the request inputs, sets the shared service, then runs the send branch or the get
        /// branch for icp_icp references. Results go back only through the Status and
        /// StatusDescription output parameters and the icp_log records it creates.
        /// </summary>
        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            ITracingService trace = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
            // The service acts as the calling user (context.UserId), so every retrieve, update and
            // create below runs with that user's privileges.
            service = factory.CreateOrganizationService(context.UserId);
            // Both inputs are read by direct cast from the input parameter collection. A missing
            // or wrongly typed parameter throws here, before any log record is built.
            string RequestType = (string)context.InputParameters["RequestType"];
            EntityReference MyICPEntity = (EntityReference)context.InputParameters["EntityID"];
            // Status is preset to 0. If the reference is not icp_icp, if RequestType matches
            // neither branch, or if the get branch finds no client lookup, the plugin returns with
            // Status 0 and no StatusDescription.
            context.OutputParameters["Status"] = 0;            

            if (MyICPEntity.LogicalName == "icp_icp")
            {

                // One log entity per run. Fields are added to it step by step and it is created
                // once at the end of whichever outcome is reached. The Set helpers copy its xml
                // and time fields into their own failure logs.
                Entity icp_log = new Entity("icp_log");
                icp_log["icp_recordsource"] = new OptionSetValue(802460000);
                ZALTELIO_ICP_Exchange icp = new ZALTELIO_ICP_Exchange();
                // The URL lookup runs for every icp_icp request, even when RequestType matches
                // neither branch. An unconfigured key gives an empty URL, and the proxy call later
                // fails inside the try blocks.
                icp.Url = GetServiceUrl();

                if (RequestType == "SendICPComposite")
                {

                    // Only these columns are read for the outgoing core section.
                    // GetICPPlanCoreInfo reads formatted labels for the option sets and loads the
                    // client separately through the va_fcmtclientid lookup.
                    ColumnSet ICPDetails = new ColumnSet(new string[] { "icp_dodcaseid", "createdon", "icp_status", "icp_anticipatedtransferdate", "va_fcmtclientid" });
                    Entity FCMTEntity = service.Retrieve("icp_icp", MyICPEntity.Id, ICPDetails);
                    // The log type starts at the value that every failure path also writes. Only a
                    // 202 acknowledgement later switches it to 802460000.
                    icp_log["icp_logtype"] = new OptionSetValue(802460001);
                    // In this branch the record id stored on the log is the icp_icp GUID as text.
                    // The get branch stores the client EDIPI in the same field instead.
                    icp_log["icp_recordid"] = MyICPEntity.Id.ToString();
                    icp_log["icp_icpid"] = new EntityReference("icp_icp", MyICPEntity.Id);
                    icp_log["icp_recordtype"] = new OptionSetValue(802460000);
                    icp_log["icp_xmlsource"] = new OptionSetValue(802460000);
                    icp_log["icp_recordsource"] = new OptionSetValue(802460000);
                    icp_log["icp_startdatetime"] = DateTime.Now;
                    icp_log["icp_webservicename"] = "SendICPComposite";
                    // The plan is built outside the try block. A failing retrieve in these three
                    // helpers propagates out of Execute with no log record and no Status change.
                    ICP_PLAN RequestPlan = GetICPPlanCoreInfo(FCMTEntity);
                    // Care team and goals are attached after the core, because GetICPPlanCoreInfo
                    // creates the ICP_PLAN instance these assignments fill in.
                    RequestPlan.CARE_MANAGEMENT_TEAM = GetCMTInfo(MyICPEntity.Id);
                    RequestPlan.ICP_GOALS = GetGoalInfo(MyICPEntity.Id);
                    // The request XML is captured before the call, so the logged request is kept
                    // even when the send fails. GetXMLFromObject swallows serializer errors, so
                    // this line cannot throw; at worst it yields an empty or partial string.
                    string requestXML = GetXMLFromObject(RequestPlan);
                    icp_log["icp_xml"] = requestXML;
                    try
                    {
                        // The default is Success and is changed only by a non-202 acknowledgement.
                        // An exception skips the rest of the block, so the catch handlers set
                        // their own wording.
                        string RequestStatus = "Success";
                        Acknowledgement[] acknowledgements = icp.SendICPComposite(RequestPlan);
                        // Only the first acknowledgement in the returned array is read. Code 202
                        // is the sole value treated as success; any other code is logged and
                        // reported to the caller as a failure. An empty array throws here and is
                        // handled by the general catch.
                        if (acknowledgements[0].System.Event.Code == 202)
                        {
                            icp_log["icp_logtype"] = new OptionSetValue(802460000);
                        }
                        else
                        {
                            RequestStatus = "Failure";
                            icp_log["icp_logtype"] = new OptionSetValue(802460001);
                        }

                        // The whole acknowledgement array is stored as details, not just the first
                        // element that decided success.
                        icp_log["icp_details"] = GetXMLFromObject(acknowledgements);
                        icp_log["icp_enddatetime"] = DateTime.Now;
                        // The start time is added by string concatenation, so it appears in the
                        // server's current culture format.
                        icp_log["icp_name"] = "SendICPComposite : " + RequestStatus + ", VA Case Id:" + icp_log["icp_recordid"] + ", StartDate:" + icp_log["icp_startdatetime"];
                        // The log is created inside the try. If this create throws, the general
                        // catch below tries once more to create the same log with the exception
                        // message as details.
                        service.Create(icp_log);

                        // Status 0 goes with a success description and 1 with a failure
                        // description. The caller can test either output.
                        context.OutputParameters["Status"] = RequestStatus == "Success" ? 0 : 1;
                        context.OutputParameters["StatusDescription"] = RequestStatus;

                    }
                    catch (System.Web.Services.Protocols.SoapException ex)
                    {
                        // A SOAP fault from the proxy is handled before the general catch, so its
                        // detail element can be recorded.
                        icp_log["icp_logtype"] = new OptionSetValue(802460001);
                        icp_log["icp_enddatetime"] = DateTime.Now;
                        // The SOAP fault detail's inner text is recorded as the failure details;
                        // the message stands in when the fault has no detail.
                        icp_log["icp_details"] = ex.Detail != null ? ex.Detail.InnerText : ex.Message;
                        icp_log["icp_enddatetime"] = DateTime.Now;
                        icp_log["icp_name"] = "SendICPComposite : Failure, VA Case Id:" + icp_log["icp_recordid"] + ", StartDate:" + icp_log["icp_startdatetime"];
                        service.Create(icp_log);

                        context.OutputParameters["Status"] = 1;
                        // The caller gets only a pointer to the log. The fault text itself is
                        // stored on the log record, not returned.
                        context.OutputParameters["StatusDescription"] = "Failed, You can find details in Log entry";

                    }
                    catch (Exception ex)
                    {
                        // This catches everything else raised inside the try, such as an empty
                        // acknowledgement array, a transport error or a failed log create. Only
                        // the exception message is stored, without a stack trace.
                        icp_log["icp_logtype"] = new OptionSetValue(802460001);
                        icp_log["icp_enddatetime"] = DateTime.Now;
                        icp_log["icp_details"] = ex.Message;
                        icp_log["icp_enddatetime"] = DateTime.Now;
                        icp_log["icp_name"] = "SendICPComposite : Failure, VA Case Id:" + icp_log["icp_recordid"] + ", StartDate:" + icp_log["icp_startdatetime"];
                        service.Create(icp_log);

                        context.OutputParameters["Status"] = 1;
                        // The description points at the service URL because an empty or wrong URL
                        // from GetServiceUrl shows up here as a general exception rather than a
                        // SOAP fault.
                        context.OutputParameters["StatusDescription"] = "Failed, verify Webservice Url , also can find details in Log entry";

                    }
                }
                // This is a separate test, not an else. Both tests compare the same string, so at
                // most one branch runs per request.
                if (RequestType == "GetICPComposite")
                {
                    // ownerid and icp_case are read here because SetTransfer later copies them.
                    // The same entity object is updated and then passed on, so its attributes
                    // travel with it.
                    ColumnSet _ICPDetails = new ColumnSet(new string[] { "icp_dodcaseid", "icp_dodcaseid", "icp_status", "icp_anticipatedtransferdate", "va_fcmtclientid", "ownerid", "icp_case" });
                    Entity ICPEntity = service.Retrieve("icp_icp", MyICPEntity.Id, _ICPDetails);
                    // Without a client lookup nothing is sent or logged, and the outputs keep the
                    // preset Status 0.
                    if (ICPEntity.Contains("va_fcmtclientid"))
                    {
                        EntityReference va_fcmtclientid = (EntityReference)ICPEntity["va_fcmtclientid"];
                        ColumnSet _ICPclientDetails = new ColumnSet(new string[] { "va_dodedipnid" });
                        Entity icpClientContactEntity = service.Retrieve("contact", va_fcmtclientid.Id, _ICPclientDetails);

                        // A client contact without va_dodedipnid gives a null EDIPI. The request
                        // is still sent, and the log record id and log names then show an empty
                        // value.
                        String strZalteLio_EDPIN_id = icpClientContactEntity.Contains("va_dodedipnid") ? (String)icpClientContactEntity["va_dodedipnid"] : null;

                        // From here on, the log's record id holds the EDIPI. Every log name built
                        // in this branch and in the Set helpers embeds it.
                        icp_log["icp_recordid"] = strZalteLio_EDPIN_id;

                        icp_log["icp_icpid"] = new EntityReference("icp_icp", MyICPEntity.Id);
                        icp_log["icp_xmlsource"] = new OptionSetValue(802460001);
                        icp_log["icp_startdatetime"] = DateTime.Now;

                        TRANSFER_RESPONSE transferResponse = new TRANSFER_RESPONSE();
                        // The service is queried with two keys: the client EDIPI and the icp_icp
                        // GUID as text.
                        CHECK_CASE checkCase = new CHECK_CASE();
                        checkCase.EDIPI = strZalteLio_EDPIN_id;
                        checkCase.ICP_ICPID = ICPEntity.Id.ToString();
                        icp_log["icp_webservicename"] = "GetICPComposite";

                        try
                        {
                            transferResponse = icp.GetICPComposite(checkCase);

                            // Three levels must be present: the response, its plan and the plan
                            // core. Any missing level routes to the empty-response else block,
                            // which still marks the record as not found.
                            if (transferResponse != null && transferResponse.ICP_PLAN != null && transferResponse.ICP_PLAN.ICP_CORE != null)
                            {
                                // The received response is serialized before any record change, so
                                // the Set helpers' failure logs can copy it from icp_log.
                                icp_log["icp_xml"] = GetXMLFromObject(transferResponse);

                                ZALTELIO_ICP_WS.ICP_PLAN Plan = transferResponse.ICP_PLAN;
                                // A core with an empty or null case id counts as "case not found",
                                // even if goals or care team data came back.
                                if (transferResponse.ICP_PLAN.ICP_CORE != null && !string.IsNullOrEmpty(transferResponse.ICP_PLAN.ICP_CORE.ZALTELIO_CASE_ID))
                                {
                                    icp_log["icp_logtype"] = new OptionSetValue(802460000);

                                    icp_log["icp_name"] = "GetICPComposite: Success, EDIPI: " + icp_log["icp_recordid"];
                                    ICP_CORE ICPCORE = Plan.ICP_CORE;
                                    // The received case id is written onto the same entity object
                                    // that SetTransfer receives later. The transfer therefore
                                    // copies the new case id, not the one originally read.
                                    ICPEntity["icp_dodcaseid"] = ICPCORE.ZALTELIO_CASE_ID;
                                    ICPEntity["icp_status"] = new OptionSetValue(802460003);
                                    ICPEntity["icp_vaordodindicator"] = new OptionSetValue(802460001);
                                    ICPEntity["icp_departmentupdatedate"] = DateTime.Now;
                                    // The date string is parsed in the server culture and moved
                                    // forward 8 hours. For example, a date-only value that parses
                                    // as midnight is stored as 08:00 on the same day. The same
                                    // shift is used for goal and activity dates in SetGoals.
                                    if (!string.IsNullOrEmpty(ICPCORE.ICP_ANTICIPATED_TRANSFER_DATE))
                                        ICPEntity["icp_anticipatedtransferdate"] = Convert.ToDateTime(ICPCORE.ICP_ANTICIPATED_TRANSFER_DATE).AddHours(8);

                                    ICPEntity["icp_geticpcompositedate"] = DateTime.Now;
                                    // The status is compared case-insensitively, so "Active" and
                                    // "ACTIVE" both match. Any other or null status gives
                                    // 802460001. The not-found paths use a third value, 802460002.
                                    ICPEntity["icp_dodcasefound"] = ICPCORE.ICP_STATUS != null && ICPCORE.ICP_STATUS.ToLower() == "active" ? new OptionSetValue(802460000) : new OptionSetValue(802460001);

                                    // The end time is stamped before the update and the helper
                                    // calls. The logged duration therefore covers only the service
                                    // call, not the records created afterwards.
                                    icp_log["icp_enddatetime"] = DateTime.Now;
                                    // Update sends every attribute this entity object holds,
                                    // including the unchanged ones that were read at the start of
                                    // the branch.
                                    service.Update(ICPEntity);

                                    // The helpers run in a fixed order: client, goals, care team,
                                    // transfer. Each one catches its own exceptions and writes its
                                    // own log, so a failure in one does not stop the ones after
                                    // it.
                                    if (transferResponse.ICP_PLAN.ICP_CORE.CLIENT != null)
                                        SetClientInfo(context, Plan, strZalteLio_EDPIN_id, icp_log, MyICPEntity.Id);

                                    if (transferResponse.ICP_PLAN.ICP_GOALS != null)
                                        SetGoals(context, Plan, strZalteLio_EDPIN_id, icp_log, MyICPEntity.Id);

                                    if (transferResponse.ICP_PLAN.CARE_MANAGEMENT_TEAM != null)
                                        SetCMT(context, Plan, strZalteLio_EDPIN_id, icp_log, MyICPEntity.Id);

                                    // The transfer is created on every successful lookup, whatever
                                    // the optional sections contained. It reads ownerid and the
                                    // updated case id from ICPEntity.
                                    SetTransfer(context, Plan, strZalteLio_EDPIN_id, icp_log, ICPEntity);

                                    // SetGoals is the only helper that can set Status to 1, and
                                    // only when a domain or category is missing. In that case its
                                    // own description is kept instead of being overwritten with
                                    // Success.
                                    if ((int)context.OutputParameters["Status"] == 0)
                                        context.OutputParameters["StatusDescription"] = "Success";
                                }
                                else
                                {
                                    // The record is still updated when no case is found, so the
                                    // caller can see the lookup time and the not-found marker.
                                    ICPEntity["icp_dodcasefound"] = new OptionSetValue(802460002);
                                    ICPEntity["icp_geticpcompositedate"] = DateTime.Now;
                                    service.Update(ICPEntity);

                                    icp_log["icp_logtype"] = new OptionSetValue(802460001);
                                    if (Plan == null)
                                        icp_log["icp_details"] = "Recieved ICP XML is empty/ZALTELIO CaseID is null";
                                    else if (Plan.ICP_GOALS == null)
                                        icp_log["icp_details"] = "Recieved Goals are empty";

                                    icp_log["icp_name"] = "GetICPComposite: Failure, EDIPI: " + icp_log["icp_recordid"];

                                    icp_log["icp_enddatetime"] = DateTime.Now;
                                    // When the reply carries an acknowledgement, its XML replaces
                                    // any details text set just above.
                                    if (transferResponse.Acknowledgement != null)
                                    {
                                        icp_log["icp_details"] = GetXMLFromObject(transferResponse.Acknowledgement);
                                    }

                                    context.OutputParameters["Status"] = 1;
                                    context.OutputParameters["StatusDescription"] = "ZalteLio Case not found. You can find more info on Log record.";
                                }
                                // A single log record is created for both the found and not-found
                                // outcomes. On success it comes after the records and logs the
                                // helpers created.
                                service.Create(icp_log);
                            }
                            else
                            {
                                // Serializing the response and updating the record are attempted
                                // together, and any error from either is swallowed. The log below
                                // is still written and the caller still gets the not-found status.
                                try
                                {
                                    icp_log["icp_xml"] = GetXMLFromObject(transferResponse);

                                    ICPEntity["icp_dodcasefound"] = new OptionSetValue(802460002);
                                    ICPEntity["icp_geticpcompositedate"] = DateTime.Now;
                                    service.Update(ICPEntity);
                                }
                                catch
                                {
                                }

                                if (icp_log["icp_xml"] == null)
                                    icp_log["icp_xml"] = transferResponse.ToString();
                                icp_log["icp_logtype"] = new OptionSetValue(802460001);
                                // The details text is fixed here, whatever part of the response
                                // was missing.
                                icp_log["icp_details"] = "Recieved ICP Plan/Acknowledgement is empty";
                                icp_log["icp_name"] = "GetICPComposite: Failure, EDIPI: " + icp_log["icp_recordid"];

                                icp_log["icp_enddatetime"] = DateTime.Now;
                                context.OutputParameters["Status"] = 1;
                                context.OutputParameters["StatusDescription"] = "ZalteLio Case not found. You can find more info on Log record.";

                                service.Create(icp_log);
                            }

                        }
                        catch (System.Web.Services.Protocols.SoapException ex)
                        {
                            // If the SOAP call itself threw, transferResponse still holds the empty
                            // TRANSFER_RESPONSE created before the call. What gets logged is that
                            // placeholder, not a partner reply.
                            try
                            {
                                icp_log["icp_xml"] = GetXMLFromObject(transferResponse);
                            }
                            catch { }
                            if (icp_log["icp_xml"] == null)
                                icp_log["icp_xml"] = transferResponse.ToString();
                            icp_log["icp_logtype"] = new OptionSetValue(802460001);
                            // ToString includes the exception type and stack trace, unlike the
                            // send branch, which stores only the message.
                            icp_log["icp_details"] = ex.ToString();
                            icp_log["icp_name"] = "GetICPComposite: Failure, EDIPI: " + icp_log["icp_recordid"];
                            icp_log["icp_enddatetime"] = DateTime.Now;
                            context.OutputParameters["Status"] = 1;
                            // Every SOAP fault in the get branch reports a missing URL in CRM
                            // configuration, whatever the fault said. The actual fault text is
                            // kept in the log details.
                            context.OutputParameters["StatusDescription"] = "Failed Due to Webservice Url not set in CRM configuaration. You can find more info on Log record";

                            service.Create(icp_log);
                        }
                        catch (Exception ex)
                        {
                            // This catches any other exception from the block, including a failed
                            // update or a failed log create. The helpers are not included because
                            // they catch their own exceptions. The full exception text is also
                            // returned to the caller in StatusDescription.
                            icp_log["icp_logtype"] = new OptionSetValue(802460001);
                            icp_log["icp_details"] = ex.ToString();
                            icp_log["icp_name"] = "GetICPComposite:Failure, EDIPI: " + icp_log["icp_recordid"];
                            icp_log["icp_enddatetime"] = DateTime.Now;
                            context.OutputParameters["Status"] = 1;
                            context.OutputParameters["StatusDescription"] = "Failed, " + ex.ToString();

                            service.Create(icp_log);
                        }
                    }
                }
            }
        }

        #region Local methods

        /// <summary>
        /// Looks up bah_keyvaluepair records whose bah_name_text equals "EMIServiceUrl" and returns
        /// the string value of the first one returned. If no record matches, it returns an empty
        /// string. The query has no ordering, so with several matches the chosen one is not fixed.
        /// </summary>
        private string GetServiceUrl()
        {
            string Url = string.Empty;
            QueryByAttribute querybyConfA = new QueryByAttribute("bah_keyvaluepair");
            querybyConfA.ColumnSet = new ColumnSet(new string[] { "bah_stringvalue_text" });
            querybyConfA.Attributes.AddRange(new string[] { "bah_name_text" });
            querybyConfA.Values.AddRange(new string[] { "EMIServiceUrl" });
            EntityCollection ecKeycofigA = service.RetrieveMultiple(querybyConfA);

            if (ecKeycofigA.Entities.Count > 0 && ecKeycofigA[0]["bah_stringvalue_text"] != null)
            {
                Url = ecKeycofigA[0]["bah_stringvalue_text"].ToString();
            }
            return Url;

        }


        /// <summary>
        /// Resolves a picklist label to its numeric value by a case-insensitive match against the
        /// user-localized label. It returns 0 when nothing matches or the label is null, and callers
        /// treat 0 as "do not set".
        /// </summary>
        private int getOptionSetValue(string entityName, string attributeName, string optionsetText)
        {
            int value = 0;
            if (optionsetText == null)
                return value;
            RetrieveAttributeRequest retrieveAttributeRequest = new RetrieveAttributeRequest();
            retrieveAttributeRequest.EntityLogicalName = entityName;
            retrieveAttributeRequest.LogicalName = attributeName;
            // Reading as if published means label changes that are not yet published are matched
            // as well.
            retrieveAttributeRequest.RetrieveAsIfPublished = true;

            RetrieveAttributeResponse retrieveAttributeResponse = (RetrieveAttributeResponse)service.Execute(retrieveAttributeRequest);
            // The cast assumes the attribute is a picklist. Any other attribute type throws
            // InvalidCastException here, and the calling Set helper's catch logs it.
            PicklistAttributeMetadata retrievedAttributeEntityPropertyValues = (PicklistAttributeMetadata)retrieveAttributeResponse.AttributeMetadata;
            OptionSetMetadata options = retrievedAttributeEntityPropertyValues.OptionSet;
            foreach (OptionMetadata oMD in options.Options)
            {
                // Labels are compared in the user's own language. The first option whose label
                // matches wins; for example, the text "completed" matches an option labelled
                // "Completed".
                if (oMD.Label.UserLocalizedLabel.Label.ToLower() == optionsetText.ToLower())
                {
                    value = oMD.Value.Value;
                    return value;
                }

            }
            return value;
        }
        /// <summary>
        /// Finds a record by an exact attribute match and returns the id of the first result, or
        /// Guid.Empty when none match. The requested column assumes the primary key is named entity
        /// name plus "id", for example icp_icpdomain gives icp_icpdomainid.
        /// </summary>
        private Guid GetKeyfromtext(string entityName, string attributeName, string attributeValue)
        {
            QueryByAttribute querybyConfA = new QueryByAttribute(entityName);
            querybyConfA.ColumnSet = new ColumnSet(new string[] { entityName + "id" });
            querybyConfA.Attributes.AddRange(new string[] { attributeName });
            querybyConfA.Values.AddRange(new string[] { attributeValue });
            EntityCollection ecKeycofigA = service.RetrieveMultiple(querybyConfA);

            if (ecKeycofigA.Entities.Count > 0)
            {
                return ecKeycofigA[0].Id;
            }
            else
                return Guid.Empty;
        }
        /// <summary>
        /// Builds the outgoing core from the retrieved ICP record. Option sets are sent as their
        /// display labels and dates as yyyy-MM-dd text. The client section is added only when the
        /// record has a client lookup, using one extra contact retrieve.
        /// </summary>
        private ZALTELIO_ICP_WS.ICP_PLAN GetICPPlanCoreInfo(Entity ICPEntity)
        {
            ZALTELIO_ICP_WS.ICP_PLAN RequestPlan = new ZALTELIO_ICP_WS.ICP_PLAN();
            ZALTELIO_ICP_WS.ICP_CORE Core = new ICP_CORE();
            // The core id is the record GUID as text. GetICPComposite sends the same value as
            // ICP_ICPID, so both directions use one key.
            Core.ICP_ICPID = ICPEntity.Id.ToString();
            Core.ZALTELIO_CASE_ID = ICPEntity.Contains("icp_dodcaseid") ? (String)ICPEntity["icp_dodcaseid"] : null;
            // Formatted values are used, so the service receives the label text. The get direction
            // maps labels back to numbers with getOptionSetValue.
            Core.ICP_STATUS = ICPEntity.Contains("icp_status") ? ICPEntity.FormattedValues["icp_status"] : null;
            Core.ICP_OWNER = ICPEntity.Contains("icp_vaordodindicator") ? ICPEntity.FormattedValues["icp_vaordodindicator"] : null;
            // Ten-character date text; for example, a date of the third day of the first month is
            // written as yyyy-01-03.
            if (ICPEntity.Contains("icp_anticipatedtransferdate"))
                Core.ICP_ANTICIPATED_TRANSFER_DATE = Convert.ToDateTime(ICPEntity["icp_anticipatedtransferdate"]).ToString("yyyy-MM-dd");
            RequestPlan.ICP_CORE = Core;

            if (ICPEntity.Contains("va_fcmtclientid"))
            {
                // Only the columns listed here are loaded. Any attribute not in this list is
                // absent from ClientEntity and leaves its field unset.
                ColumnSet ClientInfo = new ColumnSet(new string[] { "firstname", "lastname", "middlename", "birthdate", "gendercode", "familystatuscode", "va_ethnicity", "emailaddress1", "va_dodedipnid", "va_branchofservice", "va_component" });
                Entity ClientEntity = service.Retrieve("contact", ((EntityReference)ICPEntity["va_fcmtclientid"]).Id, ClientInfo);
                ZALTELIO_ICP_WS.CLIENT CoreClientObj = new ZALTELIO_ICP_WS.CLIENT();
                if (ClientEntity.Contains("firstname"))
                    CoreClientObj.FIRST_NAME = (string)ClientEntity["firstname"];

                if (ClientEntity.Contains("lastname"))
                    CoreClientObj.LAST_NAME = (string)ClientEntity["lastname"];

                if (ClientEntity.Contains("gendercode"))
                    CoreClientObj.GENDER = ClientEntity.FormattedValues["gendercode"];

                if (ClientEntity.Contains("familystatuscode"))
                    CoreClientObj.MARITAL_STATUS = ClientEntity.FormattedValues["familystatuscode"];

                if (ClientEntity.Contains("va_ethnicity"))
                    CoreClientObj.ETHINICITY_RACE = ClientEntity.FormattedValues["va_ethnicity"];

                if (ClientEntity.Contains("emailaddress1"))
                    CoreClientObj.EMAIL1 = (string)ClientEntity["emailaddress1"];

                if (ClientEntity.Contains("emailaddress2"))
                    CoreClientObj.EMAIL2 = (string)ClientEntity["emailaddress2"];

                if (ClientEntity.Contains("va_dodedipnid"))
                    CoreClientObj.EDIPI = (string)ClientEntity["va_dodedipnid"];

                if (ClientEntity.Contains("va_branchofservice"))
                    CoreClientObj.BRANCH_OF_SERVICE = ClientEntity.FormattedValues["va_branchofservice"];

                if (ClientEntity.Contains("va_component"))
                    CoreClientObj.SERVICE_COMPONENT = ClientEntity.FormattedValues["va_component"];

                RequestPlan.ICP_CORE.CLIENT = CoreClientObj;

            }


            return RequestPlan;
        }

        /// <summary>
        /// Only members matching the role filter are queried, and each match fills its own entry.
        /// </summary>
        private ZALTELIO_ICP_WS.CMT_MEMBER[] GetCMTInfo(Guid icpid)
        {
            QueryExpression Query = new QueryExpression();
            Query.EntityName = "icp_caremanagementteammember";
            Query.ColumnSet = new ColumnSet(true);
            Query.Criteria = new FilterExpression();
            Query.Criteria.AddCondition("icp_icprecord", ConditionOperator.Equal, icpid);
            // Only members with this role are sent. SetCMT creates received members with role
            // 802460002, so members taken from a reply are not sent back on a later send.
            Query.Criteria.AddCondition("icp_cmtrole", ConditionOperator.Equal, 802460000);

            DataCollection<Entity> CMTEntities = service.RetrieveMultiple(Query).Entities;
            // The array has one slot per returned member. No matches gives an empty array, not
            // null.
            ZALTELIO_ICP_WS.CMT_MEMBER[] CMTMembers = new ZALTELIO_ICP_WS.CMT_MEMBER[CMTEntities.Count];
            for (int i = 0; i < CMTEntities.Count; i++)
            {
                Entity CMTEntity = CMTEntities[i];
                CMTMembers[i] = new ZALTELIO_ICP_WS.CMT_MEMBER();
                if (CMTEntity.Contains("icp_cmtrole"))
                    CMTMembers[i].ROLE_TITLE = CMTEntity.FormattedValues["icp_cmtrole"];

                if (CMTEntity.Contains("icp_phone"))
                    CMTMembers[i].PHONE = (string)CMTEntity["icp_phone"];

                if (CMTEntity.Contains("icp_email"))
                    CMTMembers[i].EMAIL = (string)CMTEntity["icp_email"];

                // The member type is compared by its display label. Renaming a label in CRM would
                // silently skip the name lookup, and a member without a type gets no name.
                string memberType = CMTEntity.FormattedValues.Contains("icp_membertype") ? CMTEntity.FormattedValues["icp_membertype"] : null;
                // Each member type reads its name from a different entity with its own field
                // names: systemuser and contact use firstname and lastname, va_poc uses
                // va_firstname and va_lastname. Only one of the three labels can match.
                if (memberType == "FCMT User")
                {
                    Entity UserEntity = service.Retrieve("systemuser", ((EntityReference)CMTEntity["icp_employee"]).Id, new ColumnSet(new string[] { "firstname", "lastname" }));
                    if (UserEntity.Contains("firstname"))
                        CMTMembers[i].FIRST_NAME = (string)UserEntity["firstname"];

                    if (UserEntity.Contains("lastname"))
                        CMTMembers[i].LAST_NAME = (string)UserEntity["lastname"];
                }

                if (memberType == "Case Contact")
                {
                    Entity CasecontactEntity = service.Retrieve("contact", ((EntityReference)CMTEntity["icp_casecontact"]).Id, new ColumnSet(new string[] { "firstname", "lastname" }));
                    if (CasecontactEntity.Contains("firstname"))
                        CMTMembers[i].FIRST_NAME = (string)CasecontactEntity["firstname"];

                    if (CasecontactEntity.Contains("lastname"))
                        CMTMembers[i].LAST_NAME = (string)CasecontactEntity["lastname"];

                }

                if (memberType == "POC")
                {
                    Entity POCEntity = service.Retrieve("va_poc", ((EntityReference)CMTEntity["icp_poc"]).Id, new ColumnSet(new string[] { "va_firstname", "va_lastname" }));
                    if (POCEntity.Contains("va_firstname"))
                        CMTMembers[i].FIRST_NAME = (string)POCEntity["va_firstname"];

                    if (POCEntity.Contains("va_lastname"))
                        CMTMembers[i].LAST_NAME = (string)POCEntity["va_lastname"];
                }



            }
            return CMTMembers;

        }

        /// <summary>
        /// Builds one ICP_GOAL per goal of the record that has indicator 802460000, with its notes
        /// and its activities. Each goal needs two more queries, plus one contact retrieve per
        /// activity that has a case contact. For example, three goals cost seven RetrieveMultiple
        /// calls.
        /// </summary>
        private ZALTELIO_ICP_WS.ICP_GOAL[] GetGoalInfo(Guid IcpId)
        {
            QueryExpression Query1 = new QueryExpression();
            Query1.EntityName = "icp_icpgoal";
            Query1.ColumnSet = new ColumnSet(true);
            Query1.Criteria = new FilterExpression();
            Query1.Criteria.AddCondition("icp_icp", ConditionOperator.Equal, IcpId);
            // SetGoals creates received goals and activities with indicator 802460001. This filter
            // therefore keeps goals that came from a reply out of a later send.
            Query1.Criteria.AddCondition("icp_vaordodindicator", ConditionOperator.Equal, 802460000);

            DataCollection<Entity> icpgoal = service.RetrieveMultiple(Query1).Entities;

            ZALTELIO_ICP_WS.ICP_GOAL[] Goals = new ZALTELIO_ICP_WS.ICP_GOAL[icpgoal.Count];
            for (int i = 0; i < icpgoal.Count; i++)
            {
                Entity ICPGoalsEntity = icpgoal[i];

                Goals[i] = new ZALTELIO_ICP_WS.ICP_GOAL();
                Goals[i].GOAL_ID = ICPGoalsEntity.Id.ToString();
                Goals[i].NAME = (string)ICPGoalsEntity["icp_name"];
                // A missing domain is sent as an empty string, while a missing category is sent as
                // null.
                Goals[i].DOMAIN = ICPGoalsEntity.Contains("icp_icpdomain") ? ((EntityReference)ICPGoalsEntity["icp_icpdomain"]).Name : "";
                Goals[i].CATEGORY = ICPGoalsEntity.Contains("icp_icpcategory") ? ((EntityReference)ICPGoalsEntity["icp_icpcategory"]).Name : null;
                if (ICPGoalsEntity.Contains("icp_targetdate"))
                    Goals[i].TARGET_DATE = Convert.ToDateTime(ICPGoalsEntity["icp_targetdate"]).ToString("yyyy-MM-dd");

                if (ICPGoalsEntity.Contains("icp_status"))
                    Goals[i].GOAL_STATUS = ICPGoalsEntity.FormattedValues["icp_status"];

                if (ICPGoalsEntity.Contains("icp_identifieddate"))
                    Goals[i].IDENTIFIED_DATE = Convert.ToDateTime(ICPGoalsEntity["icp_identifieddate"]).ToString("yyyy-MM-dd");

                if (ICPGoalsEntity.Contains("icp_outcome"))
                    Goals[i].GOAL_OUTCOME = ICPGoalsEntity.FormattedValues["icp_outcome"];

                if (ICPGoalsEntity.Contains("createdon"))
                    Goals[i].CREATED_ON = Convert.ToDateTime(ICPGoalsEntity["createdon"]).ToString("yyyy-MM-dd");

                if (ICPGoalsEntity.Contains("modifiedon"))
                    Goals[i].MODIFIED_ON = Convert.ToDateTime(ICPGoalsEntity["modifiedon"]).ToString("yyyy-MM-dd");

                if (ICPGoalsEntity.Contains("icp_responsiblecontacttype"))
                    Goals[i].RESPONSIBLE_CONTACT = ICPGoalsEntity.FormattedValues["icp_responsiblecontacttype"];

                // The notes for a goal are found through their icp_icpgoal lookup. No indicator
                // filter is applied here.
                QueryExpression Query2 = new QueryExpression();
                Query2.EntityName = "va_summarynote";
                Query2.ColumnSet = new ColumnSet(true);
                Query2.Criteria = new FilterExpression();
                Query2.Criteria.AddCondition("icp_icpgoal", ConditionOperator.Equal, ICPGoalsEntity.Id);
                DataCollection<Entity> summarynote = service.RetrieveMultiple(Query2).Entities;

                ZALTELIO_ICP_WS.ICP_NOTE[] Notes = new ZALTELIO_ICP_WS.ICP_NOTE[summarynote.Count];
                for (int j = 0; j < summarynote.Count; j++)
                {
                    Entity ICPNoteEntity = summarynote[j];
                    Notes[j] = new ZALTELIO_ICP_WS.ICP_NOTE();
                    Notes[j].NOTE_ID = ICPNoteEntity.Id.ToString();
                    if (ICPNoteEntity.Contains("va_name"))
                        Notes[j].TITLE = (string)ICPNoteEntity["va_name"];
                    if (ICPNoteEntity.Contains("va_description"))
                        Notes[j].DESCRIPTION = (string)ICPNoteEntity["va_description"];

                }
                // The notes array is attached only when there is at least one note. A goal without
                // notes keeps a null GOAL_NOTES.
                if (summarynote.Count > 0)
                    Goals[i].GOAL_NOTES = Notes;
                QueryExpression Query3 = new QueryExpression();
                Query3.EntityName = "icp_icpactivity";
                Query3.ColumnSet = new ColumnSet(true);
                Query3.Criteria = new FilterExpression();
                // Activities are tied to their goal through the icp_icpactivitiesid lookup.
                // SetGoals sets this same lookup when it creates activities from a reply.
                Query3.Criteria.AddCondition("icp_icpactivitiesid", ConditionOperator.Equal, ICPGoalsEntity.Id);
                Query3.Criteria.AddCondition("icp_vaordodindicator", ConditionOperator.Equal, 802460000);
                DataCollection<Entity> icpactivity = service.RetrieveMultiple(Query3).Entities;

                ZALTELIO_ICP_WS.ICP_ACTIVITY[] Activities = new ZALTELIO_ICP_WS.ICP_ACTIVITY[icpactivity.Count];
                for (int j = 0; j < icpactivity.Count; j++)
                {
                    Entity ICPActivityEntity = icpactivity[j];
                    Activities[j] = new ZALTELIO_ICP_WS.ICP_ACTIVITY();
                    Activities[j].ACTIVITY_ID = ICPActivityEntity.Id.ToString();
                    if (ICPActivityEntity.Contains("icp_name"))
                        Activities[j].DESCRIPTION = (string)ICPActivityEntity["icp_name"];

                    if (ICPActivityEntity.Contains("icp_targetdate"))
                        Activities[j].TARGET_DATE = Convert.ToDateTime(ICPActivityEntity["icp_targetdate"]).ToString("yyyy-MM-dd");
                    if (ICPActivityEntity.Contains("icp_startdate"))
                        Activities[j].START_DATE = Convert.ToDateTime(ICPActivityEntity["icp_startdate"]).ToString("yyyy-MM-dd");
                    if (ICPActivityEntity.Contains("icp_outcome"))
                        Activities[j].OUTCOME = ICPActivityEntity.FormattedValues["icp_outcome"];
                    // A case contact gives "first last" from the contact record, with one extra
                    // retrieve per activity.
                    if (ICPActivityEntity.Contains("icp_casecontact"))
                    {
                        ColumnSet _ICPDetails = new ColumnSet(new string[] { "firstname", "lastname" });
                        Entity icpClientContactEntity = service.Retrieve("contact", ((EntityReference)ICPActivityEntity["icp_casecontact"]).Id, _ICPDetails);
                        Activities[j].RESPONSIBLE_CONTACT = (string)icpClientContactEntity["firstname"] + " " + (string)icpClientContactEntity["lastname"];

                    }
                    // This assignment comes after the case contact one. When an activity has both
                    // lookups, the employee lookup name is the one sent.
                    if (ICPActivityEntity.Contains("icp_fcmtemployee"))
                    {
                        Activities[j].RESPONSIBLE_CONTACT = ((EntityReference)ICPActivityEntity["icp_fcmtemployee"]).Name;
                    }

                }
                // Like notes, activities are attached only when at least one exists.
                if (icpactivity.Count > 0)
                    Goals[i].ICP_ACTIVITIES = Activities;
            }
            return Goals;
        }
        /// <summary>
        /// Creates a new icp_dodcontactinformation record from the received client and links it to
        /// the ICP. No existing record is looked up, so each successful get request adds another
        /// one. Any failure is logged as a separate record and is not passed up.
        /// </summary>
        private void SetClientInfo(IPluginExecutionContext context, ZALTELIO_ICP_WS.ICP_PLAN RecievedICPPlan, string Edipid, Entity icp_log, Guid entityid)
        {


            try
            {
                Entity dodcontactinformation = new Entity("icp_dodcontactinformation");
                dodcontactinformation["icp_edipi_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.EDIPI;
                dodcontactinformation["icp_dodcontactinformation"] = new EntityReference("icp_icp", entityid);

                dodcontactinformation["icp_edipi_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.EDIPI;
                dodcontactinformation["icp_firstname_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.FIRST_NAME;
                dodcontactinformation["icp_lastname_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.LAST_NAME;
                dodcontactinformation["icp_maritalstatus_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.MARITAL_STATUS;
                // The birthdate is handled unlike the other dates: it is parsed as local time,
                // converted to UTC, then moved forward 8 hours. For example, on a server at UTC-5,
                // midnight local becomes 05:00 UTC and is stored as 13:00.
                if (!string.IsNullOrEmpty(RecievedICPPlan.ICP_CORE.CLIENT.BIRTHDATE))
                    dodcontactinformation["icp_birthdate_zaltelio"] = Convert.ToDateTime(RecievedICPPlan.ICP_CORE.CLIENT.BIRTHDATE).ToUniversalTime().AddHours(8);
                dodcontactinformation["icp_gender_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.GENDER;
                dodcontactinformation["icp_ethnicity_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.ETHINICITY_RACE;
                dodcontactinformation["icp_branchofservice_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.BRANCH_OF_SERVICE;
                dodcontactinformation["icp_servicecomponent_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.SERVICE_COMPONENT;
                dodcontactinformation["icp_email_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.EMAIL1;
                dodcontactinformation["icp_personalemail_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.EMAIL2;
                dodcontactinformation["icp_primaryphone_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.PRIMARY_PHONE;
                dodcontactinformation["icp_secondaryphone_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.SECONDARY_PHONE;
                dodcontactinformation["icp_preferredlanguage_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.PREFERRED_LANGUAGE;
                dodcontactinformation["icp_education_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.EDUCATION;
                dodcontactinformation["icp_highestdegree_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.HIGHEST_DEGREE;
                dodcontactinformation["icp_degreemajor_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.DEGREE_MAJOR;
                dodcontactinformation["icp_familypreferredlanguage_zaltelio"] = RecievedICPPlan.ICP_CORE.CLIENT.FAMILY_PREFERRED_LANGUAGE;
                // Null name parts are joined as empty strings. A missing first name therefore
                // gives a name that starts with a space.
                dodcontactinformation["icp_name"] = RecievedICPPlan.ICP_CORE.CLIENT.FIRST_NAME + " " + RecievedICPPlan.ICP_CORE.CLIENT.LAST_NAME;
                if (RecievedICPPlan.ICP_CORE.CLIENT.ADDRESSES != null)
                {
                    ZALTELIO_ICP_WS.ADDRESS[] Clientadress = RecievedICPPlan.ICP_CORE.CLIENT.ADDRESSES;

                    // Address types are compared case-insensitively, and only "mailing" and
                    // "current" are kept. When several entries share a type, the later entry
                    // overwrites the earlier one's fields.
                    for (int j = 0; j < Clientadress.Length; j++)
                    {
                        ZALTELIO_ICP_WS.ADDRESS SingleClientadress = Clientadress[j];
                        if (SingleClientadress.ADDRESS_TYPE != null && SingleClientadress.ADDRESS_TYPE.ToLower() == "mailing")
                        {
                            dodcontactinformation["icp_mailingaddress_zaltelio"] = SingleClientadress.ADDRESS_LINE_1;
                            dodcontactinformation["icp_mailingaddresscity_zaltelio"] = SingleClientadress.CITY;
                            dodcontactinformation["icp_mailingaddressstate_zaltelio"] = SingleClientadress.STATE_PROVINCE;
                            dodcontactinformation["icp_mailingaddresszipcode_zaltelio"] = SingleClientadress.POSTAL_CODE;
                        }
                        if (SingleClientadress.ADDRESS_TYPE != null && SingleClientadress.ADDRESS_TYPE.ToLower() == "current")
                        {
                            dodcontactinformation["icp_currentaddress_zaltelio"] = SingleClientadress.ADDRESS_LINE_1;
                            dodcontactinformation["icp_currentaddresscity_zaltelio"] = SingleClientadress.CITY;
                            dodcontactinformation["icp_currentaddressstate_zaltelio"] = SingleClientadress.STATE_PROVINCE;
                            dodcontactinformation["icp_currentaddresszipcode_zaltelio"] = SingleClientadress.POSTAL_CODE;
                        }
                    }
                }
                service.Create(dodcontactinformation);


            }
            catch (Exception ex)
            {
                // The failure log copies xml, start and end times from the main log. Execute sets
                // these before any helper runs, which is why the indexer reads here find them.
                Entity log = new Entity("icp_log");
                log["icp_logtype"] = new OptionSetValue(802460001);
                log["icp_recordid"] = Edipid;
                log["icp_icpid"] = new EntityReference("icp_icp", entityid);
                log["icp_recordtype"] = new OptionSetValue(802460002);
                log["icp_xmlsource"] = new OptionSetValue(802460001);
                log["icp_recordsource"] = new OptionSetValue(802460000);
                log["icp_logtype"] = new OptionSetValue(802460001);
                log["icp_xml"] = icp_log["icp_xml"];
                log["icp_startdatetime"] = icp_log["icp_startdatetime"];
                log["icp_webservicename"] = "GetICPComposite";
                log["icp_enddatetime"] = icp_log["icp_enddatetime"];
                log["icp_details"] = "Failed due to  " + ex.Message;
                log["icp_name"] = "GetICPComposite: Failure, EDIPI: " + icp_log["icp_recordid"];
                service.Create(log);
            }
        }

        /// <summary>
        /// For each received goal, it resolves the domain and category names to records. If either
        /// is missing, the goal is skipped and the failure is logged. Otherwise it creates the goal
        /// and then its activities. One try surrounds the whole loop, so an exception stops all
        /// remaining goals and activities and leaves behind the ones already created.
        /// </summary>
        private void SetGoals(IPluginExecutionContext context, ZALTELIO_ICP_WS.ICP_PLAN RecievedICPPlan, string Edipid, Entity icp_log, Guid entityid)
        {


            try
            {

                if (RecievedICPPlan.ICP_GOALS != null)
                {
                    ZALTELIO_ICP_WS.ICP_GOAL[] GoalsArray = RecievedICPPlan.ICP_GOALS;
                    foreach (ZALTELIO_ICP_WS.ICP_GOAL SingleGoal in GoalsArray)
                    {
                        Entity goal = new Entity("icp_icpgoal");

                        goal["icp_icp"] = new EntityReference("icp_icp", entityid);
                        goal["icp_name"] = SingleGoal.NAME;

                        Guid icp_icpdomain_id = GetKeyfromtext("icp_icpdomain", "icp_name", SingleGoal.DOMAIN);
                        Guid icp_icpcategory_id = GetKeyfromtext("icp_icpcategory", "icp_name", SingleGoal.CATEGORY);
                        // A missing domain or category skips only this goal; the loop goes on.
                        // Status 1 set here lasts to the end of Execute, because Execute only
                        // writes Success when Status is still 0.
                        if (icp_icpdomain_id == Guid.Empty || icp_icpcategory_id == Guid.Empty)
                        {
                            Entity log = new Entity("icp_log");
                            log["icp_logtype"] = new OptionSetValue(802460001);
                            log["icp_recordid"] = Edipid;
                            log["icp_icpid"] = new EntityReference("icp_icp", entityid);
                            log["icp_recordtype"] = new OptionSetValue(802460002);
                            log["icp_xmlsource"] = new OptionSetValue(802460001);
                            log["icp_recordsource"] = new OptionSetValue(802460000);
                            log["icp_logtype"] = new OptionSetValue(802460001);
                            log["icp_xml"] = icp_log["icp_xml"];
                            log["icp_startdatetime"] = icp_log["icp_startdatetime"];
                            log["icp_webservicename"] = "GetICPComposite";
                            log["icp_enddatetime"] = icp_log["icp_enddatetime"];
                            log["icp_details"] = "Failed due to  VA does not have related Domain " + SingleGoal.DOMAIN + " OR  Category " + SingleGoal.CATEGORY;
                            log["icp_name"] = "GetICPComposite: Failure, EDIPI: " + icp_log["icp_recordid"];
                            context.OutputParameters["Status"] = 1;
                            context.OutputParameters["StatusDescription"] = "Failed due to VA does not have related Domain " + SingleGoal.DOMAIN + " OR  Category " + SingleGoal.CATEGORY + ", also you can find details in Log entry";
                            service.Create(log);
                        }
                        else
                        {
                            // Each label needs its own metadata request. A null label returns 0
                            // without calling the service.
                            int icp_status = getOptionSetValue("icp_icpgoal", "icp_status", SingleGoal.GOAL_STATUS);
                            int icp_outcome = getOptionSetValue("icp_icpgoal", "icp_outcome", SingleGoal.GOAL_OUTCOME);
                            goal["icp_icpdomain"] = new EntityReference("icp_icpdomain", icp_icpdomain_id);


                            goal["icp_icpcategory"] = new EntityReference("icp_icpcategory", icp_icpcategory_id);
                            if (!string.IsNullOrEmpty(SingleGoal.TARGET_DATE))
                                goal["icp_targetdate"] = Convert.ToDateTime(SingleGoal.TARGET_DATE).AddHours(8);

                            // A return of 0 means no matching option, and the field is then left
                            // unset rather than failing the create.
                            if (!string.IsNullOrEmpty(SingleGoal.GOAL_STATUS) && icp_status != 0)
                                goal["icp_status"] = new OptionSetValue(icp_status);
                            if (!string.IsNullOrEmpty(SingleGoal.IDENTIFIED_DATE))
                                goal["icp_startdate"] = Convert.ToDateTime(SingleGoal.IDENTIFIED_DATE).AddHours(8);
                            if (!string.IsNullOrEmpty(SingleGoal.GOAL_OUTCOME) && icp_outcome != 0)
                                goal["icp_outcome"] = new OptionSetValue(icp_outcome);
                            goal["icp_membertype"] = new OptionSetValue(802460003);
                            goal["icp_vaordodindicator"] = new OptionSetValue(802460001);
                            // The responsible contact arrives as text and is stored as text, not
                            // resolved to a record.
                            goal["icp_other"] = SingleGoal.RESPONSIBLE_CONTACT;
                            ZALTELIO_ICP_WS.ICP_NOTE[] Notes = SingleGoal.GOAL_NOTES;
                            if (Notes != null && Notes.Length > 0)
                            {
                                // Only the first note's description is kept. Any other notes on
                                // the goal are dropped.
                                goal["icp_dodnotes"] = Notes[0].DESCRIPTION;
                            }
                            // The goal must be created before its activities, because each
                            // activity's lookup needs this new goal id.
                            Guid goalId = service.Create(goal);


                            ZALTELIO_ICP_WS.ICP_ACTIVITY[] Activitiesarry = SingleGoal.ICP_ACTIVITIES;
                            if (Activitiesarry == null)
                                continue;
                            foreach (ZALTELIO_ICP_WS.ICP_ACTIVITY singleActivity in Activitiesarry)
                            {
                                // Activity outcome labels are resolved against the activity
                                // entity's own icp_outcome option set, not the goal's.
                                int icp_activityoutcome = getOptionSetValue("icp_icpactivity", "icp_outcome", singleActivity.OUTCOME);

                                Entity activity = new Entity("icp_icpactivity");
                                activity["icp_name"] = singleActivity.DESCRIPTION;
                                if (!string.IsNullOrEmpty(singleActivity.TARGET_DATE))
                                    activity["icp_targetdate"] = Convert.ToDateTime(singleActivity.TARGET_DATE).AddHours(8);

                                if (!string.IsNullOrEmpty(singleActivity.START_DATE))
                                    activity["icp_startdate"] = Convert.ToDateTime(singleActivity.START_DATE).AddHours(8);

                                if (!string.IsNullOrEmpty(singleActivity.OUTCOME) && icp_activityoutcome != 0)
                                    activity["icp_outcome"] = new OptionSetValue(icp_activityoutcome);
                                activity["icp_icp"] = new EntityReference("icp_icp", entityid);

                                activity["icp_icpactivitiesid"] = new EntityReference("icp_icpgoal", goalId);
                                // Received activities get indicator 802460001, so GetGoalInfo's
                                // 802460000 filter keeps them out of a later send.
                                activity["icp_vaordodindicator"] = new OptionSetValue(802460001);


                                service.Create(activity);
                            }

                        }

                    }
                }



            }
            catch (Exception ex)
            {
                Entity log = new Entity("icp_log");
                log["icp_logtype"] = new OptionSetValue(802460001);
                log["icp_recordid"] = Edipid;
                log["icp_icpid"] = new EntityReference("icp_icp", entityid);
                log["icp_recordtype"] = new OptionSetValue(802460002);
                log["icp_xmlsource"] = new OptionSetValue(802460001);
                log["icp_recordsource"] = new OptionSetValue(802460000);
                log["icp_logtype"] = new OptionSetValue(802460001);
                log["icp_xml"] = icp_log["icp_xml"];
                log["icp_startdatetime"] = icp_log["icp_startdatetime"];
                log["icp_webservicename"] = "GetICPComposite";
                log["icp_enddatetime"] = icp_log["icp_enddatetime"];
                log["icp_details"] = "Failed due to  " + ex.Message;
                log["icp_name"] = "GetICPComposite : Failure, EDIPI:" + icp_log["icp_recordid"];
                service.Create(log);

            }
        }
        /// <summary>
        /// Adds a care team member for each received member that has an email. It reuses the first
        /// va_poc whose va_email matches exactly, or creates a new va_poc when none matches.
        /// Members without an email are skipped. Existing team members are not checked, so repeated
        /// get requests add duplicates.
        /// </summary>
        private void SetCMT(IPluginExecutionContext context, ZALTELIO_ICP_WS.ICP_PLAN RecievedICPPlan, string Edipid, Entity icp_log, Guid entityid)
        {


            try
            {
                if (RecievedICPPlan.CARE_MANAGEMENT_TEAM != null)
                {
                    ZALTELIO_ICP_WS.CMT_MEMBER[] CMTArray = RecievedICPPlan.CARE_MANAGEMENT_TEAM;

                    foreach (ZALTELIO_ICP_WS.CMT_MEMBER SingleCMTMember in CMTArray)
                    {
                        if (!string.IsNullOrEmpty(SingleCMTMember.EMAIL))
                        {
                            Entity CMTMemeber = new Entity("icp_caremanagementteammember");
                            CMTMemeber["icp_membertype"] = new OptionSetValue(802460002);
                            // Received members get role 802460002. GetCMTInfo sends only role
                            // 802460000, so these members are not sent back.
                            CMTMemeber["icp_cmtrole"] = new OptionSetValue(802460002);
                            CMTMemeber["icp_jobtitle"] = new OptionSetValue(802460016);
                            CMTMemeber["icp_caremanagementteamid"] = new EntityReference("icp_icp", entityid);
                            QueryByAttribute querybyConfA = new QueryByAttribute("va_poc");
                            querybyConfA.ColumnSet = new ColumnSet(true);
                            querybyConfA.Attributes.AddRange(new string[] { "va_email" });
                            querybyConfA.Values.AddRange(new string[] { SingleCMTMember.EMAIL });
                            // Matching is by exact email value. The first match is used when
                            // several point-of-contact records share the address.
                            EntityCollection ecKeycofigA = service.RetrieveMultiple(querybyConfA);
                            if (ecKeycofigA.Entities.Count > 0)
                            {
                                CMTMemeber["icp_poc"] = new EntityReference("va_poc", ecKeycofigA[0].Id);
                                CMTMemeber["icp_name"] = ecKeycofigA[0]["va_firstname"] + " " + ecKeycofigA[0]["va_lastname"];
                            }
                            else
                            {

                                Entity POC = new Entity("va_poc");
                                POC["va_firstname"] = SingleCMTMember.FIRST_NAME;
                                POC["va_lastname"] = SingleCMTMember.LAST_NAME;
                                POC["va_workphone"] = SingleCMTMember.PHONE;
                                // The display name joins first and last name with a space. Null
                                // parts become empty strings.
                                POC["va_name"] = POC["va_firstname"] + " " + POC["va_lastname"];
                                POC["va_email"] = SingleCMTMember.EMAIL;
                                Guid newpocid = service.Create(POC);
                                CMTMemeber["icp_poc"] = new EntityReference("va_poc", newpocid);
                                CMTMemeber["icp_name"] = POC["va_firstname"] + " " + POC["va_lastname"];
                            }

                            service.Create(CMTMemeber);
                        }


                    }
                }


            }
            catch (Exception ex)
            {
                Entity log = new Entity("icp_log");
                log["icp_logtype"] = new OptionSetValue(802460001);
                log["icp_recordid"] = Edipid;
                log["icp_icpid"] = new EntityReference("icp_icp", entityid);
                log["icp_recordtype"] = new OptionSetValue(802460002);
                log["icp_xmlsource"] = new OptionSetValue(802460001);
                log["icp_recordsource"] = new OptionSetValue(802460000);
                log["icp_logtype"] = new OptionSetValue(802460001);
                log["icp_xml"] = icp_log["icp_xml"];
                log["icp_startdatetime"] = icp_log["icp_startdatetime"];
                log["icp_webservicename"] = "GetICPComposite";
                log["icp_enddatetime"] = icp_log["icp_enddatetime"];
                log["icp_details"] = "Failed due to  " + ex.Message;
                log["icp_name"] = "GetICPComposite : Failure, EDIPI:" + icp_log["icp_recordid"];
                service.Create(log);
            }
        }
        /// <summary>
        /// Creates one icp_transfer record from the received core and the updated ICP entity. The
        /// receiving facility and its VISN come from the owner's user record. The name is set only
        /// when that facility is found. Any failure is logged as a separate record.
        /// </summary>
        private void SetTransfer(IPluginExecutionContext context, ZALTELIO_ICP_WS.ICP_PLAN RecievedICPPlan, string Edipid, Entity icp_log, Entity ICPEntity)
        {


            try
            {
                Entity icp_transfer = new Entity("icp_transfer");
                icp_transfer["icp_caseowner"] = new OptionSetValue(802460001);
                icp_transfer["icp_transferpath"] = new OptionSetValue(802460002);
                icp_transfer["icp_leadcoordinator"] = ICPEntity["ownerid"];
                // The case id was written onto this object by Execute before the call, so the
                // transfer carries the received case id.
                icp_transfer["icp_dodcaseid"] = ICPEntity["icp_dodcaseid"];
                // An empty facility name is stored as null. The transfer name built below then
                // ends right after its dash.
                icp_transfer["icp_dodfacilityname"] = !string.IsNullOrEmpty(RecievedICPPlan.ICP_CORE.FACILITY_NAME) ? RecievedICPPlan.ICP_CORE.FACILITY_NAME : null;
                icp_transfer["icp_transfersid"] = new EntityReference(ICPEntity.LogicalName, ICPEntity.Id);

                // Program manager names are joined with a space. Null parts become empty strings.
                icp_transfer["icp_dodlcname"] = RecievedICPPlan.ICP_CORE.PROGRAM_MANAGER_FIRST_NAME + " " + RecievedICPPlan.ICP_CORE.PROGRAM_MANAGER_LAST_NAME;
                icp_transfer["icp_dodphonenumber"] = RecievedICPPlan.ICP_CORE.PROGRAM_MANAGER_PHONE;

                icp_transfer["icp_datevalcassigned"] = DateTime.Now;

                icp_transfer["icp_datereceived"] = DateTime.Now;
                if (ICPEntity.Contains("va_fcmtclientid"))
                    icp_transfer["icp_client_transfer"] = new EntityReference("contact", ((EntityReference)ICPEntity["va_fcmtclientid"]).Id);
                if (ICPEntity.Contains("icp_case"))
                    icp_transfer["icp_frcpcase"] = new EntityReference("va_fcmtcase", ((EntityReference)ICPEntity["icp_case"]).Id);

                if (!string.IsNullOrEmpty(RecievedICPPlan.ICP_CORE.ICP_ANTICIPATED_TRANSFER_DATE))
                    icp_transfer["icp_anticipatedtransferdate_transfer"] = Convert.ToDateTime(RecievedICPPlan.ICP_CORE.ICP_ANTICIPATED_TRANSFER_DATE).AddHours(8);



                // The owner id is read as a systemuser. An owner of any other type makes this
                // retrieve throw, and the transfer is then not created; the failure is logged.
                Entity facility = service.Retrieve("systemuser", ((EntityReference)ICPEntity["ownerid"]).Id, new ColumnSet(new string[] { "va_facilityid" }));

                if (facility != null && facility.Contains("va_facilityid") && facility["va_facilityid"] != null)
                {
                    icp_transfer["icp_receivingfacility_transfer"] = new EntityReference("va_facility", ((EntityReference)facility["va_facilityid"]).Id);
                    icp_transfer["icp_name"] = "ZALTELIO to VA : Transfer Facility-" + icp_transfer["icp_dodfacilityname"];
                    // The VISN comes from a second retrieve, this time of the owner's facility.
                    Entity visnfacility = service.Retrieve("va_facility", ((EntityReference)facility["va_facilityid"]).Id, new ColumnSet(new string[] { "va_visnid" }));
                    if (visnfacility != null && visnfacility.Contains("va_visnid") && visnfacility["va_visnid"] != null)
                    {
                        icp_transfer["icp_visn_lookup"] = new EntityReference("va_visn", ((EntityReference)visnfacility["va_visnid"]).Id);
                    }

                }


                service.Create(icp_transfer);



            }
            catch (Exception ex)
            {
                Entity log = new Entity("icp_log");
                log["icp_logtype"] = new OptionSetValue(802460001);
                log["icp_recordid"] = Edipid;
                log["icp_icpid"] = new EntityReference("icp_icp", ICPEntity.Id);
                log["icp_recordtype"] = new OptionSetValue(802460002);
                log["icp_xmlsource"] = new OptionSetValue(802460001);
                log["icp_recordsource"] = new OptionSetValue(802460000);
                log["icp_logtype"] = new OptionSetValue(802460001);
                log["icp_xml"] = icp_log["icp_xml"];
                log["icp_startdatetime"] = icp_log["icp_startdatetime"];
                log["icp_webservicename"] = "GetICPComposite";
                log["icp_enddatetime"] = icp_log["icp_enddatetime"];
                log["icp_details"] = "Failed due to  " + ex.Message;
                log["icp_name"] = "GetICPComposite : Failure, EDIPI:" + icp_log["icp_recordid"];
                service.Create(log);
            }
        }

        /// <summary>
        /// Serializes any object with XmlSerializer and returns the XML text. Every exception is
        /// swallowed. For example, a null argument fails at GetType and returns an empty string,
        /// and a type the serializer rejects returns whatever was written before the failure.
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
                // The writers are closed in finally whether serialization worked or not. The text
                // is read from the StringWriter afterwards.
                sw.Close();
                if (tw != null)
                {
                    tw.Close();
                }
            }
            return sw.ToString();
        }
        #endregion
    }
}
