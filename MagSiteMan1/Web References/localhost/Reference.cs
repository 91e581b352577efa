//------------------------------------------------------------------------------
// The SOAP client proxy of the web reference "localhost": the MagSiteDist web service.
//------------------------------------------------------------------------------
namespace MagSiteMan1.localhost {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Web.Services.Description;

    /// <summary>
    /// Ties the proxy to the service's MagSiteDistSoap binding. Each operation below writes its
    /// request elements and reads its response elements in the namespace given here.
    /// </summary>
    [System.Web.Services.WebServiceBindingAttribute(Name="MagSiteDistSoap", Namespace="http://tempuri.org/")]
    public class MagSiteDist : System.Web.Services.Protocols.SoapHttpClientProtocol {

        public MagSiteDist() {
            // The endpoint defaults to the local server. Url is a settable property of
            // SoapHttpClientProtocol, so a caller can point an instance at another host before its
            // first call.
            this.Url = "http://localhost/MagSiteDist/MagSiteDist.asmx";
        }

        /// <summary>
        /// Document/literal wrapped: the request is one element named after the operation, and the
        /// first argument is sent as the SOAPAction header.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetVersionList", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string[] GetVersionList() {
            // Invoke sends the request and blocks until the reply arrives. The returned array
            // holds the return value at index 0, which is cast here to the declared type. A fault
            // reported by the server surfaces as a SoapException.
            object[] results = this.Invoke("GetVersionList", new object[0]);
            return ((string[])(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetNewestVersion", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GetNewestVersion() {
            object[] results = this.Invoke("GetNewestVersion", new object[0]);
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetArchiveUrl", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GetArchiveUrl(string version) {
            // The version is the only wrapped parameter, and the array must list arguments in the
            // method's parameter order.
            object[] results = this.Invoke("GetArchiveUrl", new object[] {
                        version});
            return ((string)(results[0]));
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/GetReadmeUrl", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public string GetReadmeUrl(string version) {
            object[] results = this.Invoke("GetReadmeUrl", new object[] {
                        version});
            return ((string)(results[0]));
        }
    }
}
