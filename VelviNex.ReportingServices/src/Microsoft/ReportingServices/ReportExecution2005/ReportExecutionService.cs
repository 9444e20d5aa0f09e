// The Reporting Services execution endpoint (reportexecution2005.asmx) as a WCF client: SOAP 1.1,
// XmlSerializer, with only the operations and data members this library calls. The execution
// header that ties a loaded report to its later calls travels as a SOAP header.
namespace Microsoft.ReportingServices.ReportExecution2005
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading.Tasks;
    using System.Xml.Serialization;

    /// <summary>
    /// Holds the XML namespace shared by every contract type below, and the prefix that the SOAP
    /// actions are built from.
    /// </summary>
    internal static class Namespaces
    {
        public const string ReportExecution = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";
        /// <summary>
        /// The trailing slash makes each action the namespace followed by the operation name, so
        /// LoadReport is sent with the action ".../reportingservices/LoadReport".
        /// </summary>
        public const string Action = ReportExecution + "/";
    }

    /// <summary>
    /// It has XmlRoot as well as XmlType because it is serialized as a SOAP header element of its
    /// own, not only inside a body.
    /// </summary>
    [XmlType(Namespace = Namespaces.ReportExecution)]
    [XmlRoot(Namespace = Namespaces.ReportExecution)]
    public class ExecutionHeader
    {
        /// <summary>
        /// The server's identifier for one loaded report. The value read from LoadReportResponse is
        /// the one that later requests carry back.
        /// </summary>
        public string ExecutionID { get; set; }
    }

    [XmlType(Namespace = Namespaces.ReportExecution)]
    public class TrustedUserHeader
    {
        public string UserName { get; set; }
    }

    [XmlType(Namespace = Namespaces.ReportExecution)]
    public class ExecutionInfo
    {
        public string ExecutionID { get; set; }

        public string ReportPath { get; set; }
    }

    [XmlType(Namespace = Namespaces.ReportExecution)]
    public class ParameterValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    [XmlType(Namespace = Namespaces.ReportExecution)]
    public class Warning
    {
        public string Code { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// This is a wrapped message. The body is a LoadReport element in the execution namespace, and
    /// it holds the members in their Order, which is the element order the serializer writes.
    /// </summary>
    [MessageContract(WrapperName = "LoadReport", WrapperNamespace = Namespaces.ReportExecution, IsWrapped = true)]
    public class LoadReportRequest
    {
        [MessageBodyMember(Namespace = Namespaces.ReportExecution, Order = 0)]
        public string Report;

        [MessageBodyMember(Namespace = Namespaces.ReportExecution, Order = 1)]
        public string HistoryID;
    }

    [MessageContract(WrapperName = "LoadReportResponse", WrapperNamespace = Namespaces.ReportExecution, IsWrapped = true)]
    public class LoadReportResponse
    {
        /// <summary>
        /// The execution identifier comes back as a SOAP header on this reply rather than in the
        /// body, so it is read from here.
        /// </summary>
        [MessageHeader(Namespace = Namespaces.ReportExecution)]
        public ExecutionHeader ExecutionHeader;

        /// <summary>
        /// No Name is given, so the element name is the field name, and this lower-case spelling is
        /// what the reply is matched against.
        /// </summary>
        [MessageBodyMember(Namespace = Namespaces.ReportExecution, Order = 0)]
        public ExecutionInfo executionInfo;
    }

    [MessageContract(WrapperName = "SetExecutionParameters", WrapperNamespace = Namespaces.ReportExecution, IsWrapped = true)]
    public class SetExecutionParametersRequest
    {
        /// <summary>
        /// It holds the header from LoadReportResponse so that the parameters are set on the
        /// execution that LoadReport opened.
        /// </summary>
        [MessageHeader(Namespace = Namespaces.ReportExecution)]
        public ExecutionHeader ExecutionHeader;

        [MessageBodyMember(Namespace = Namespaces.ReportExecution, Order = 0)]
        public ParameterValue[] Parameters;

        [MessageBodyMember(Namespace = Namespaces.ReportExecution, Order = 1)]
        public string ParameterLanguage;
    }

    [MessageContract(WrapperName = "SetExecutionParametersResponse", WrapperNamespace = Namespaces.ReportExecution, IsWrapped = true)]
    public class SetExecutionParametersResponse
    {
        [MessageBodyMember(Namespace = Namespaces.ReportExecution, Order = 0)]
        public ExecutionInfo executionInfo;
    }

    [MessageContract(WrapperName = "Render", WrapperNamespace = Namespaces.ReportExecution, IsWrapped = true)]
    public class RenderRequest
    {
        /// <summary>
        /// It carries the same execution header as SetExecutionParameters, so the render uses the
        /// report and parameters set earlier on that execution.
        /// </summary>
        [MessageHeader(Namespace = Namespaces.ReportExecution)]
        public ExecutionHeader ExecutionHeader;

        [MessageBodyMember(Namespace = Namespaces.ReportExecution, Order = 0)]
        public string Format;

        [MessageBodyMember(Namespace = Namespaces.ReportExecution, Order = 1)]
        public string DeviceInfo;

        /// <summary>
        /// A parameterless constructor for the serializer and for callers that set the fields
        /// themselves.
        /// </summary>
        public RenderRequest()
        {
        }

        /// <summary>
        /// Fills the header and the body fields in one step for callers of RenderAsync.
        /// </summary>
        public RenderRequest(ExecutionHeader executionHeader, TrustedUserHeader trustedUserHeader, string format, string deviceInfo)
        {
            ExecutionHeader = executionHeader;
            Format = format;
            DeviceInfo = deviceInfo;
        }
    }

    [MessageContract(WrapperName = "RenderResponse", WrapperNamespace = Namespaces.ReportExecution, IsWrapped = true)]
    public class RenderResponse
    {
        /// <summary>
        /// The rendered output as raw bytes. Extension and MimeType describe its format as the
        /// server reports it.
        /// </summary>
        [MessageBodyMember(Namespace = Namespaces.ReportExecution, Order = 0)]
        public byte[] Result;

        [MessageBodyMember(Namespace = Namespaces.ReportExecution, Order = 1)]
        public string Extension;

        [MessageBodyMember(Namespace = Namespaces.ReportExecution, Order = 2)]
        public string MimeType;

        [MessageBodyMember(Namespace = Namespaces.ReportExecution, Order = 3)]
        public Warning[] Warnings;
    }

    /// <summary>
    /// XmlSerializerFormat makes WCF use XmlSerializer, so the Xml attributes on the types above
    /// shape the messages. ConfigurationName is the name under which the contract is looked up in
    /// configuration.
    /// </summary>
    [ServiceContract(Namespace = Namespaces.ReportExecution, ConfigurationName = "ReportExecutionServiceSoap")]
    [XmlSerializerFormat]
    public interface ReportExecutionServiceSoap
    {
        /// <summary>
        /// Each operation takes and returns a message contract, so the headers and wrapper elements
        /// are taken from those classes rather than from parameter names.
        /// </summary>
        [OperationContract(Action = Namespaces.Action + "LoadReport")]
        LoadReportResponse LoadReport(LoadReportRequest request);

        [OperationContract(Action = Namespaces.Action + "SetExecutionParameters")]
        SetExecutionParametersResponse SetExecutionParameters(SetExecutionParametersRequest request);

        [OperationContract(Action = Namespaces.Action + "Render")]
        RenderResponse Render(RenderRequest request);
    }

    /// <summary>
    /// The client of the execution endpoint. The trusted user header is accepted for the callers'
    /// sake and not sent.
    /// </summary>
    public class ReportExecutionServiceSoapClient : ClientBase<ReportExecutionServiceSoap>
    {
        /// <summary>
        /// The caller supplies both the binding and the address, so this constructor reads no
        /// endpoint from configuration.
        /// </summary>
        public ReportExecutionServiceSoapClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Channel calls block, so each one runs on a thread-pool thread through Task.Run. The task
        /// completes with the reply, or faults with any exception the call throws, such as a SOAP
        /// fault.
        /// </summary>
        public Task<LoadReportResponse> LoadReportAsync(TrustedUserHeader trustedUserHeader, string report, string historyId) =>
            Task.Run(() => Channel.LoadReport(new LoadReportRequest { Report = report, HistoryID = historyId }));

        /// <summary>
        /// The execution header goes into the request header, so the parameters reach the execution
        /// opened by LoadReport.
        /// </summary>
        public Task<SetExecutionParametersResponse> SetExecutionParametersAsync(ExecutionHeader executionHeader, TrustedUserHeader trustedUserHeader, ParameterValue[] parameters, string parameterLanguage) =>
            Task.Run(() => Channel.SetExecutionParameters(new SetExecutionParametersRequest { ExecutionHeader = executionHeader, Parameters = parameters, ParameterLanguage = parameterLanguage }));

        /// <summary>
        /// The caller builds the RenderRequest, header included, and it is sent as it is.
        /// </summary>
        public Task<RenderResponse> RenderAsync(RenderRequest request) =>
            Task.Run(() => Channel.Render(request));
    }
}
