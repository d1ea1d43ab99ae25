using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace JalreRex.webinfo
{
    /// <summary>
    /// Proxy client SOAP del servizio licenze CosmoNET (protezione hardware).
    /// </summary>
    [WebServiceBinding(Name = "CosmoNETSoap", Namespace = "http://tempuri.org/")]
    public class CosmoNET : SoapHttpClientProtocol
    {
        /// <summary>
        /// Scarica il file licenza (cifrato) per la chiave indicata.
        /// </summary>
        /// <returns>Stringa vuota se il cifrato e' stato restituito in retstream, altrimenti codice (2 cifre) e descrizione dell'errore</returns>
        [SoapDocumentMethod("http://tempuri.org/Logon54", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string Logon54(ref string Trademark, string licensekey, string licensedata, string idprodotto, [XmlElement(DataType = "base64Binary")] ref byte[] retstream, string codrelease, string macaddress, string virtuale)
        {
            // The argument order must match the service's parameter order. Trademark and retstream
            // are ref, so their current values are sent as well as replaced.
            object[] results = this.Invoke("Logon54", new object[] { Trademark, licensekey, licensedata, idprodotto, retstream, codrelease, macaddress, virtuale });
            // Invoke puts the return value at index 0, then the ref values in declaration order:
            // Trademark at 1, retstream at 2.
            Trademark = (string)results[1];
            retstream = (byte[])results[2];
            return (string)results[0];
        }
    }
}
