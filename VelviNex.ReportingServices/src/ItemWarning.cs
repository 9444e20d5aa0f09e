/*
 * Holds a warning's code, message and severity, plus the name and type of the object it relates
 * to, all set once in the constructor and stored as given, nulls included.
 */
namespace VelviNex.ReportingServices
{
    public class ItemWarning
    {
        public ItemWarning(string code, string message, string severity, string relatedObjectName, string relatedObjectType)
        {
            Code = code;
            Message = message;
            Severity = severity;
            RelatedObjectName = relatedObjectName;
            RelatedObjectType = relatedObjectType;
        }

        public string Code { get; }
        public string Message { get; }
        public string Severity { get; }
        public string RelatedObjectName { get; }
        public string RelatedObjectType { get; }
    }
}
