using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace JalreRex.webinfo_v2
{
    /// <summary>
    /// Proxy client SOAP del servizio licenze CosmoNET_v2 (protezione software).
    /// </summary>
    [WebServiceBinding(Name = "CosmoNET_v2Soap", Namespace = "http://tempuri.org/")]
    public class CosmoNET_v2 : SoapHttpClientProtocol
    {
        /// <summary>
        /// This must be a const because attribute arguments have to be compile-time constants.
        /// Changing it changes the SOAP action and namespace of every operation below.
        /// </summary>
        private const string C_NS = "http://tempuri.org/";

        /// <summary>
        /// Scarica il file licenza (cifrato) per la chiave indicata, con il codice CAC.
        /// </summary>
        /// <returns>Stringa vuota se il cifrato e' stato restituito in retstream, altrimenti codice (2 cifre) e descrizione dell'errore</returns>
        [SoapDocumentMethod(C_NS + "Logon54_CAC", RequestNamespace = C_NS, ResponseNamespace = C_NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string Logon54_CAC(ref string Trademark, string licensekey, string licensedata, string idprodotto, [XmlElement(DataType = "base64Binary")] ref byte[] retstream, string codrelease, string macaddress, string virtuale, ref string cac)
        {
            // cac is ref, so the value passed in is sent to the service and then overwritten by
            // the one it returns.
            object[] results = this.Invoke("Logon54_CAC", new object[] { Trademark, licensekey, licensedata, idprodotto, retstream, codrelease, macaddress, virtuale, cac });
            Trademark = (string)results[1];
            retstream = (byte[])results[2];
            // Index 3 is the fourth result: the return value first, then Trademark, retstream and
            // cac in declaration order.
            cac = (string)results[3];
            return (string)results[0];
        }

        /// <summary>
        /// Stato della licenza software della chiave (11-13: attivabile).
        /// </summary>
        [SoapDocumentMethod(C_NS + "StatusLicenza", RequestNamespace = C_NS, ResponseNamespace = C_NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string StatusLicenza(string chiave)
        {
            object[] results = this.Invoke("StatusLicenza", new object[] { chiave });
            return (string)results[0];
        }

        /// <summary>
        /// Attiva la protezione software della chiave sulla macchina descritta da hwinfo.
        /// </summary>
        [SoapDocumentMethod(C_NS + "AttivaProtSW", RequestNamespace = C_NS, ResponseNamespace = C_NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string AttivaProtSW(string chiave, string partitaiva, string deviceinfo, string deviceid, Census[] hwinfo)
        {
            // hwinfo goes out as a sequence of field/value elements, in the order of the array.
            object[] results = this.Invoke("AttivaProtSW", new object[] { chiave, partitaiva, deviceinfo, deviceid, hwinfo });
            return (string)results[0];
        }
    }

    /// <summary>
    /// Coppia campo/valore delle caratteristiche della macchina inviate all'attivazione.
    /// </summary>
    [XmlType(Namespace = "http://tempuri.org/")]
    public class Census
    {
        /// <summary>
        /// These public field names become the XML element names, so renaming field or value
        /// changes what the service receives.
        /// </summary>
        public string field;
        public string value;
    }
}
