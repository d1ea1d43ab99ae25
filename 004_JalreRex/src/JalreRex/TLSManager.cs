/*
 * Chooses the TLS setting for later HttpWebRequest traffic in the process by setting
 * ServicePointManager.SecurityProtocol and probing a fixed HTTPS endpoint. SetTLSType tries TLS
 * 1.2 alone, then TLS 1.2 combined with TLS 1.0, and writes each step to a text log that it tries
 * to recreate on every call. The outcome goes back through the ref label and the bool result. A
 * failed probe does not restore the previous protocol setting.
 */
using System;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Mail;

namespace JalreRex
{
   public class TLSManager
   {
      private enum SecurityProtocolType
      {
            Ssl3=  0x00000030,
            Tls10= 0x000000C0,
            Tls11= 0x00000300,
            Tls12= 0x00000C00, 
      }
       
      /// <summary>
      /// Returns true only when a probe answered; protocolused ends as "TLS12", "TLS" or "NOTLS".
      /// </summary>
      public static bool SetTLSType(ref string protocolused)
      {
        bool ret = false;
        string mypath = GestioneCifrato.DeterminaPathProdotto(JalreRexClass.captionApplicativo);
        mypath += "\\" + "LogTls.txt";

        // Deleting first keeps only this call's trace; if the delete fails, lines are appended
        // after the old content.
        if (File.Exists(mypath))
        {
            try
            {
                File.Delete(mypath);
            }
            catch
            {

            }
        }
                
        try
        {
            File.AppendAllText(mypath, System.DateTime.Now.ToShortDateString() + " (" + DateTime.Now.ToLongTimeString() + ") > SetTLSType - TLS 1.2 TRYING" + "\n");
            // The setting is global to the application domain, so the probe that follows uses it.
            ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            ret = TestSecurityProtocol();
        }
        catch
        {
            File.AppendAllText(mypath, System.DateTime.Now.ToShortDateString() + " (" + DateTime.Now.ToLongTimeString() + ") > SetTLSType - TLS 1.2 EXCEPTION" + "\n");
            ret = false;
        }

        if (ret == true)
        {
            File.AppendAllText(mypath, System.DateTime.Now.ToShortDateString() + " (" + DateTime.Now.ToLongTimeString() + ") > SetTLSType - TLS 1.2 OK" + "\n");
            protocolused = "TLS12";
        }
        else
        {
            try
            {
                File.AppendAllText(mypath, System.DateTime.Now.ToShortDateString() + " (" + DateTime.Now.ToLongTimeString() + ") > SetTLSType - TLS 1.2 FAILED" + "\n");
                File.AppendAllText(mypath, System.DateTime.Now.ToShortDateString() + " (" + DateTime.Now.ToLongTimeString() + ") > SetTLSType - TLS 1.0 TRYING" + "\n");
                // The fallback keeps TLS 1.2 and adds TLS 1.0, so the handshake can settle on
                // either one.
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls;
                ret = TestSecurityProtocol();
            }
            catch
            {
                File.AppendAllText(mypath, System.DateTime.Now.ToShortDateString() + " (" + DateTime.Now.ToLongTimeString() + ") > SetTLSType - TLS 1.0 EXCEPTION" + "\n");
                ret = false;
            }

            if (ret == true)
            {
                File.AppendAllText(mypath, System.DateTime.Now.ToShortDateString() + " (" + DateTime.Now.ToLongTimeString() + ") > SetTLSType - TLS 1.0 OK" + "\n");
                protocolused = "TLS";
            }
            else
            {
                File.AppendAllText(mypath, System.DateTime.Now.ToShortDateString() + " (" + DateTime.Now.ToLongTimeString() + ") > SetTLSType - TLS 1.0 FAILED" + "\n");
                File.AppendAllText(mypath, System.DateTime.Now.ToShortDateString() + " (" + DateTime.Now.ToLongTimeString() + ") > SetTLSType - TLS X.X UNAVAILABLE" + "\n");
                protocolused = "NOTLS";
            }
        }

        File.AppendAllText(mypath, System.DateTime.Now.ToShortDateString() + " (" + DateTime.Now.ToLongTimeString() + ") > SetTLSType - UPDATING SecurityProtocol successed to " + protocolused + "\n");

        return ret;
      }

        /// <summary>
        /// GetResponse throws on connection, handshake or HTTP error status, so any of these gives
        /// false; a completed response gives true.
        /// </summary>
        private static bool TestSecurityProtocol()
        {
            try
            {
                string strUrl = "https://secure.license-service.example/xyamministrazione/cosmonet/cosmonet_v2.asmx";
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strUrl);
                // A null proxy sends the request directly, and a timeout of -1 means the probe
                // waits with no time limit.
                req.Proxy = null;
                req.PreAuthenticate = true;
                req.KeepAlive = false;
                req.Timeout = -1;
                req.ContentType = "text/xml";
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                // Closing the response releases its connection; only reaching this point matters,
                // not the response body.
                res.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
