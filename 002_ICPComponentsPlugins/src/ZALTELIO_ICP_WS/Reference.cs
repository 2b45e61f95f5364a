//------------------------------------------------------------------------------
// Web reference ZALTELIO_ICP_WS: the SOAP client proxy for the partner agency's ICP exchange
// service, in the shape wsdl.exe generates, holding the operations and members this plug-in uses.
//------------------------------------------------------------------------------
namespace ICP_Components.Plugins.ZALTELIO_ICP_WS
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name = "ICP_ExchangeSoap", Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class ZALTELIO_ICP_Exchange : SoapHttpClientProtocol
    {
        /// <summary>
        /// The binding, both SOAP actions and every XML type below share this value, so all request
        /// and response elements go out in this one namespace. Changing it changes the wire format
        /// of all of them.
        /// </summary>
        public const string ServiceNamespace = "urn:icp-exchange";

        /// <summary>
        /// Document-literal and wrapped: ICP_PLAN travels as a child of a SendICPComposite wrapper
        /// element, and the SOAP action is the namespace followed by /SendICPComposite.
        /// </summary>
        [SoapDocumentMethodAttribute(ServiceNamespace + "/SendICPComposite", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Acknowledgement[] SendICPComposite(ICP_PLAN ICP_PLAN)
        {
            // Invoke serializes the argument, posts it to the proxy's Url and throws SoapException
            // when the reply is a SOAP fault. results[0] holds the deserialized return value.
            object[] results = this.Invoke("SendICPComposite", new object[] { ICP_PLAN });
            // Each acknowledgement in the array carries its numeric code under System.Event.
            return ((Acknowledgement[])(results[0]));
        }

        [SoapDocumentMethodAttribute(ServiceNamespace + "/GetICPComposite", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public TRANSFER_RESPONSE GetICPComposite(CHECK_CASE CHECK_CASE)
        {
            // CHECK_CASE carries EDIPI and ICP_ICPID. The reply pairs a plan with a single
            // Acknowledgement, whereas SendICPComposite answers with an array.
            object[] results = this.Invoke("GetICPComposite", new object[] { CHECK_CASE });
            return ((TRANSFER_RESPONSE)(results[0]));
        }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class ICP_PLAN
    {
        /// <summary>
        /// Root of the document that SendICPComposite sends and GetICPComposite returns: the core
        /// record, then the team and the goals as arrays.
        /// </summary>
        public ICP_CORE ICP_CORE { get; set; }
        /// <summary>
        /// XmlSerializer writes an array as a wrapper element named after the property, with one
        /// child per item, and leaves a null array out.
        /// </summary>
        public CMT_MEMBER[] CARE_MANAGEMENT_TEAM { get; set; }
        public ICP_GOAL[] ICP_GOALS { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class ICP_CORE
    {
        /// <summary>
        /// Every field of this type except CLIENT is a string, identifiers and dates alike. The
        /// proxy does no parsing or format checking on any of them.
        /// </summary>
        public string ICP_ICPID { get; set; }
        public string ZALTELIO_CASE_ID { get; set; }
        public string ICP_STATUS { get; set; }
        public string ICP_OWNER { get; set; }
        /// <summary>
        /// The date's format is whatever the caller writes into the string.
        /// </summary>
        public string ICP_ANTICIPATED_TRANSFER_DATE { get; set; }
        public string FACILITY_NAME { get; set; }
        public string PROGRAM_MANAGER_FIRST_NAME { get; set; }
        public string PROGRAM_MANAGER_LAST_NAME { get; set; }
        public string PROGRAM_MANAGER_PHONE { get; set; }
        /// <summary>
        /// A null CLIENT leaves the whole client element out of the XML.
        /// </summary>
        public CLIENT CLIENT { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class CLIENT
    {
        public string EDIPI { get; set; }
        public string FIRST_NAME { get; set; }
        public string LAST_NAME { get; set; }
        public string BIRTHDATE { get; set; }
        public string GENDER { get; set; }
        public string MARITAL_STATUS { get; set; }
        /// <summary>
        /// The property name, as spelled, is the XML element name, so renaming it changes what goes
        /// on the wire.
        /// </summary>
        public string ETHINICITY_RACE { get; set; }
        public string BRANCH_OF_SERVICE { get; set; }
        public string SERVICE_COMPONENT { get; set; }
        public string EMAIL1 { get; set; }
        public string EMAIL2 { get; set; }
        public string PRIMARY_PHONE { get; set; }
        public string SECONDARY_PHONE { get; set; }
        public string PREFERRED_LANGUAGE { get; set; }
        public string FAMILY_PREFERRED_LANGUAGE { get; set; }
        public string EDUCATION { get; set; }
        public string HIGHEST_DEGREE { get; set; }
        public string DEGREE_MAJOR { get; set; }
        /// <summary>
        /// Each ADDRESS is written inside an ADDRESSES wrapper element.
        /// </summary>
        public ADDRESS[] ADDRESSES { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class ADDRESS
    {
        public string ADDRESS_TYPE { get; set; }
        public string ADDRESS_LINE_1 { get; set; }
        public string CITY { get; set; }
        public string STATE_PROVINCE { get; set; }
        public string POSTAL_CODE { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class CMT_MEMBER
    {
        public string FIRST_NAME { get; set; }
        public string LAST_NAME { get; set; }
        public string ROLE_TITLE { get; set; }
        public string PHONE { get; set; }
        public string EMAIL { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class ICP_GOAL
    {
        /// <summary>
        /// Goals here carry GOAL_ID, and their notes and activities carry their own IDs; the
        /// matching DOD_Exchange types have none of these.
        /// </summary>
        public string GOAL_ID { get; set; }
        public string NAME { get; set; }
        public string DOMAIN { get; set; }
        public string CATEGORY { get; set; }
        public string GOAL_STATUS { get; set; }
        public string GOAL_OUTCOME { get; set; }
        public string IDENTIFIED_DATE { get; set; }
        public string TARGET_DATE { get; set; }
        public string CREATED_ON { get; set; }
        public string MODIFIED_ON { get; set; }
        public string RESPONSIBLE_CONTACT { get; set; }
        /// <summary>
        /// Notes and activities nest under each goal, so a plan forms a tree: plan, goals, then the
        /// notes and activities of each goal.
        /// </summary>
        public ICP_NOTE[] GOAL_NOTES { get; set; }
        public ICP_ACTIVITY[] ICP_ACTIVITIES { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class ICP_NOTE
    {
        public string NOTE_ID { get; set; }
        public string TITLE { get; set; }
        public string DESCRIPTION { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class ICP_ACTIVITY
    {
        public string ACTIVITY_ID { get; set; }
        public string DESCRIPTION { get; set; }
        public string START_DATE { get; set; }
        public string TARGET_DATE { get; set; }
        public string OUTCOME { get; set; }
        public string RESPONSIBLE_CONTACT { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class Acknowledgement
    {
        /// <summary>
        /// The outcome sits two levels down, at Acknowledgement.System.Event.Code.
        /// </summary>
        public AcknowledgementSystem System { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class AcknowledgementSystem
    {
        /// <summary>
        /// AnonymousType marks these classes as elements declared inline within Acknowledgement,
        /// with no named schema type of their own.
        /// </summary>
        public AcknowledgementSystemEvent Event { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class AcknowledgementSystemEvent
    {
        /// <summary>
        /// A missing Code element leaves the default 0, which reads the same as a reply that sent
        /// 0.
        /// </summary>
        public int Code { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class TRANSFER_RESPONSE
    {
        /// <summary>
        /// Either member may be absent from the reply and then stays null.
        /// </summary>
        public ICP_PLAN ICP_PLAN { get; set; }
        public Acknowledgement Acknowledgement { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = ZALTELIO_ICP_Exchange.ServiceNamespace)]
    public partial class CHECK_CASE
    {
        public string EDIPI { get; set; }
        public string ICP_ICPID { get; set; }
    }
}
