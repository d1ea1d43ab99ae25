#!/usr/bin/env python3
"""
SOSTITUTO (stand-in) del servizio licenze CosmoNET (il server delle licenze, che qui non si puo' avere),
su 127.0.0.1: serve i due endpoint SOAP 1.1 (document/literal, namespace http://tempuri.org/) che leggono
i proxy JalreRex.webinfo.CosmoNET e JalreRex.webinfo_v2.CosmoNET_v2, e rifiuta SEMPRE, qualunque cosa riceva:
Logon54 e Logon54_CAC rispondono con un testo d'errore e nessun file licenza, StatusLicenza con uno stato
fuori da 11-13 (licenza inesistente), AttivaProtSW rifiuta. Non concede nulla.
Uso: cosmonet.py --port 0; stampa "pronto <porta>" quando ascolta. Gli URL vanno in endpointws.xml:
http://127.0.0.1:<porta>/cosmonet/cosmonet.asmx e .../cosmonet_v2.asmx.
"""
import argparse
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

NS = "http://tempuri.org/"
SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
RISPOSTE = {
    "Logon54": "10Nessuna licenza disponibile per la chiave indicata",
    "Logon54_CAC": "10Nessuna licenza disponibile per la chiave indicata",
    "StatusLicenza": "01Licenza inesistente",
    "AttivaProtSW": "02Attivazione rifiutata",
}
# Parametri ref restituiti come ricevuti (il file licenza, retstream, non viene mai restituito).
RIMANDATI = {"Logon54": ["Trademark"], "Logon54_CAC": ["Trademark", "cac"]}


class Gestore(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        corpo = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        try:
            chiamata = ET.fromstring(corpo).find("{%s}Body" % SOAP)[0]
            metodo = chiamata.tag.split("}")[-1]
            esito = RISPOSTE[metodo]
        except (ET.ParseError, TypeError, IndexError, KeyError):
            return self.invia(500, "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>Richiesta non valida</faultstring></soap:Fault>")
        parti = ["<%sResult>%s</%sResult>" % (metodo, escape(esito), metodo)]
        for nome in RIMANDATI.get(metodo, []):
            valore = chiamata.find("{%s}%s" % (NS, nome))
            if valore is not None:
                parti.append("<%s>%s</%s>" % (nome, escape(valore.text or ""), nome))
        self.invia(200, '<%sResponse xmlns="%s">%s</%sResponse>' % (metodo, NS, "".join(parti), metodo))

    def invia(self, codice, contenuto):
        xml = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>%s</soap:Body></soap:Envelope>'
               % (SOAP, contenuto)).encode("utf-8")
        self.send_response(codice)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(xml)))
        self.end_headers()
        self.wfile.write(xml)

    def log_message(self, *args):
        pass


def main():
    a = argparse.ArgumentParser()
    a.add_argument("--port", type=int, default=0)
    server = ThreadingHTTPServer(("127.0.0.1", a.parse_args().port), Gestore)
    print("pronto %d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
