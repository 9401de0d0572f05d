// Stand-in for System.Web.Services.Protocols.SoapException (ASMX web services), which .NET 10 does
// not ship: only the members that 011 CalvinUtils (SoapExceptionHelper) calls.
using System.Xml;

namespace System.Web.Services.Protocols
{
    public class SoapException : SystemException
    {
        public static readonly XmlQualifiedName DetailElementName = new XmlQualifiedName("detail", "");

        public static readonly XmlQualifiedName ClientFaultCode =
            new XmlQualifiedName("Client", "http://schemas.xmlsoap.org/soap/envelope/");

        public SoapException(string message, XmlQualifiedName code, string actor, XmlNode detail)
            : base(message)
        {
            Code = code;
            Actor = actor;
            Detail = detail;
        }

        public XmlQualifiedName Code { get; }

        public string Actor { get; }

        public XmlNode Detail { get; }
    }
}
