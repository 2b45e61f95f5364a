//------------------------------------------------------------------------------
// Web reference DOD_Exchange: the SOAP client proxy for the partner agency's ICP exchange
// service, in the shape wsdl.exe generates, holding the operation and members this activity uses.
//------------------------------------------------------------------------------
namespace ICP_Components.Workflows.DOD_Exchange
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name = "ICP_ExchangeSoap", Namespace = DOD_ICP_Exchange.ServiceNamespace)]
    public partial class DOD_ICP_Exchange : SoapHttpClientProtocol
    {
        /// <summary>
        /// Same namespace and binding name as the ZALTELIO_ICP_WS proxy, and every type here is
        /// tagged with it, so both proxies write the same element names in one namespace.
        /// </summary>
        public const string ServiceNamespace = "urn:icp-exchange";

        /// <summary>
        /// This proxy declares only SendICPComposite and has no GetICPComposite.
        /// </summary>
        [SoapDocumentMethodAttribute(ServiceNamespace + "/SendICPComposite", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public Acknowledgement[] SendICPComposite(ICP_PLAN ICP_PLAN)
        {
            // Invoke serializes ICP_PLAN into the request body, posts it and deserializes the
            // reply; results[0] holds the acknowledgement array.
            object[] results = this.Invoke("SendICPComposite", new object[] { ICP_PLAN });
            return ((Acknowledgement[])(results[0]));
        }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = DOD_ICP_Exchange.ServiceNamespace)]
    public partial class ICP_PLAN
    {
        /// <summary>
        /// These are separate CLR types from the identically named ZALTELIO_ICP_WS ones, so a plan
        /// built for one proxy cannot be passed to the other and has to be copied field by field.
        /// </summary>
        public ICP_CORE ICP_CORE { get; set; }
        public CMT_MEMBER[] CARE_MANAGEMENT_TEAM { get; set; }
        public ICP_GOAL[] ICP_GOALS { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = DOD_ICP_Exchange.ServiceNamespace)]
    public partial class ICP_CORE
    {
        public string ICP_ICPID { get; set; }
        /// <summary>
        /// Written as a DOD_CASE_ID element where the ZALTELIO_ICP_WS proxy writes
        /// ZALTELIO_CASE_ID.
        /// </summary>
        public string DOD_CASE_ID { get; set; }
        public string ICP_STATUS { get; set; }
        /// <summary>
        /// Kept as a string, so the caller decides the date format.
        /// </summary>
        public string ICP_ANTICIPATED_TRANSFER_DATE { get; set; }
        public CLIENT CLIENT { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = DOD_ICP_Exchange.ServiceNamespace)]
    public partial class CLIENT
    {
        /// <summary>
        /// A reduced client with no birth date, email, phone, language, education or address
        /// members, so this proxy never sends those.
        /// </summary>
        public string EDIPI { get; set; }
        public string FIRST_NAME { get; set; }
        public string LAST_NAME { get; set; }
        public string GENDER { get; set; }
        public string MARITAL_STATUS { get; set; }
        /// <summary>
        /// The property name, as spelled, is the XML element name and has to stay as written to
        /// keep the same element on the wire.
        /// </summary>
        public string ETHINICITY_RACE { get; set; }
        public string BRANCH_OF_SERVICE { get; set; }
        public string SERVICE_COMPONENT { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = DOD_ICP_Exchange.ServiceNamespace)]
    public partial class CMT_MEMBER
    {
        public string FIRST_NAME { get; set; }
        public string LAST_NAME { get; set; }
        public string ROLE_TITLE { get; set; }
        public string PHONE { get; set; }
        public string EMAIL { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = DOD_ICP_Exchange.ServiceNamespace)]
    public partial class ICP_GOAL
    {
        /// <summary>
        /// Goals, notes and activities here carry no ID elements, so what this proxy sends names
        /// none of them by ID.
        /// </summary>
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
        /// Notes and activities nest under each goal, as in the other proxy.
        /// </summary>
        public ICP_NOTE[] GOAL_NOTES { get; set; }
        public ICP_ACTIVITY[] ICP_ACTIVITIES { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = DOD_ICP_Exchange.ServiceNamespace)]
    public partial class ICP_NOTE
    {
        public string TITLE { get; set; }
        public string DESCRIPTION { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = DOD_ICP_Exchange.ServiceNamespace)]
    public partial class ICP_ACTIVITY
    {
        public string DESCRIPTION { get; set; }
        public string START_DATE { get; set; }
        public string TARGET_DATE { get; set; }
        public string OUTCOME { get; set; }
        public string RESPONSIBLE_CONTACT { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace = DOD_ICP_Exchange.ServiceNamespace)]
    public partial class Acknowledgement
    {
        /// <summary>
        /// The outcome sits at Acknowledgement.System.Event.Code.
        /// </summary>
        public AcknowledgementSystem System { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = DOD_ICP_Exchange.ServiceNamespace)]
    public partial class AcknowledgementSystem
    {
        public AcknowledgementSystemEvent Event { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = DOD_ICP_Exchange.ServiceNamespace)]
    public partial class AcknowledgementSystemEvent
    {
        /// <summary>
        /// A missing Code element leaves the default 0, which reads the same as a reply that sent
        /// 0.
        /// </summary>
        public int Code { get; set; }
    }
}
