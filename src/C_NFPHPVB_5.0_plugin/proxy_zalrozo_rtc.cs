// Cliente SOAP do serviço NFEServices da prefeitura (Axis .jws, SOAP rpc/encoded, namespace http://DefaultNamespace):
// só a operação ConsultarNfsePorRps, a que o plug-in chama.
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace proxy_zalrozo_rtc
{
    [WebServiceBinding(Name = "NFEServicesSoapBinding", Namespace = "http://DefaultNamespace")]
    public class NFEServicesService : SoapHttpClientProtocol
    {
        [SoapRpcMethod("", RequestNamespace = "http://DefaultNamespace", ResponseNamespace = "http://DefaultNamespace")]
        [return: SoapElement("ConsultarNfsePorRpsReturn")]
        public string ConsultarNfsePorRps(string Nfsecabecmsg, string Nfsedadosmsg)
        {
            object[] results = this.Invoke("ConsultarNfsePorRps", new object[] { Nfsecabecmsg, Nfsedadosmsg });
            return (string)results[0];
        }
    }
}
