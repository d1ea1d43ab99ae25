#!/usr/bin/env python3
"""
SOSTITUTO (stand-in) dei servizi esterni usati da VelvoBex, su 127.0.0.1:
- la TSA di InfoCert (POST /cdie/HttpService, autenticazione Basic): la marca temporale RFC 3161 la fa
  davvero `openssl ts -reply` con un certificato TSA di prova emesso da una CA di prova; con ?frazioni l'orario
  ha le frazioni di secondo, con ?invio=pezzi la risposta arriva in due pezzi, con ?invio=chunked anche senza lunghezza;
- il contatore delle marche di InfoCert (POST /cdie/DtsService, fTIPO=CONTA-MARCA): le marche rimaste
  sul conto, che scendono a ogni marca emessa;
- la pagina del CNIPA (GET /cnipa/lista.html) con il link alla lista dei certificati: uno zip dei
  certificati delle CA di prova, firmato CMS con la chiave del sostituto UfficioSicurezzaDigitPA
  (stubs/velvobex/digitpa.key). GET /cnipa/altra.html porta a una lista firmata da un altro certificato,
  GET /cnipa/relativa.html alla stessa lista con un link relativo.
Uso: servizi.py --port 0 --account utente:password:marche [...]; stampa "pronto <porta>" quando ascolta.
"""
import argparse, base64, os, subprocess, sys, tempfile, threading, time, urllib.parse, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

QUI = os.path.dirname(os.path.abspath(__file__))
RADICE = os.path.dirname(os.path.dirname(QUI))
DIGITPA_CER = os.path.join(RADICE, "003_ConsoleApplication1/src/VelvoBex/Resources/UfficioSicurezzaDigitPA.cer")
POLICY = "1.3.6.1.4.1.99999.1.1"
RIFIUTO = bytes([0x30, 0x05, 0x30, 0x03, 0x02, 0x01, 0x02])  # TimeStampResp con PKIStatus rejection


def openssl(*args, dati=None):
    return subprocess.run(["openssl"] + list(args), input=dati, capture_output=True, check=True).stdout


def der_lunghezza(n):
    if n < 0x80:
        return bytes([n])
    b = n.to_bytes((n.bit_length() + 7) // 8, "big")
    return bytes([0x80 | len(b)]) + b


def con_cert_req(query):
    """Aggiunge certReq TRUE in fondo al TimeStampReq, perche' la TSA metta il suo certificato nella marca."""
    n = query[1]
    inizio = 2 if n < 0x80 else 2 + (n & 0x7F)
    corpo = query[inizio:] + bytes([0x01, 0x01, 0xFF])
    return bytes([0x30]) + der_lunghezza(len(corpo)) + corpo


class Servizi:
    def __init__(self, cartella, conti):
        self.dir = cartella
        self.conti = conti
        self.lock = threading.Lock()
        p = lambda nome: os.path.join(cartella, nome)
        with open(p("ext.cnf"), "w") as f:
            f.write("[tsa]\nkeyUsage=critical,digitalSignature\nextendedKeyUsage=critical,timeStamping\n"
                    "certificatePolicies=@pol\nsubjectKeyIdentifier=hash\nauthorityKeyIdentifier=keyid\n"
                    "[pol]\npolicyIdentifier=%s\nCPS.1=\"http://127.0.0.1/cps\"\n" % POLICY)
        openssl("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", p("ca.key"), "-out", p("ca.crt"),
                "-days", "3650", "-subj", "/C=IT/O=Sostituto CA/CN=Sostituto CA accreditata",
                "-addext", "keyUsage=critical,keyCertSign,cRLSign")
        openssl("req", "-new", "-newkey", "rsa:2048", "-nodes", "-keyout", p("tsa.key"), "-out", p("tsa.csr"),
                "-subj", "/C=IT/O=Sostituto InfoCert/CN=Sostituto TSA InfoCert")
        openssl("x509", "-req", "-in", p("tsa.csr"), "-CA", p("ca.crt"), "-CAkey", p("ca.key"), "-CAcreateserial",
                "-days", "3650", "-extfile", p("ext.cnf"), "-extensions", "tsa", "-out", p("tsa.crt"))
        with open(p("serial"), "w") as f:
            f.write("01\n")
        with open(p("ts.cnf"), "w") as f:
            tsa = ("dir=%s\nserial=$dir/serial\ncrypto_device=builtin\n"
                   "signer_cert=$dir/tsa.crt\ncerts=$dir/ca.crt\nsigner_key=$dir/tsa.key\nsigner_digest=sha256\n"
                   "default_policy=%s\ndigests=sha256\naccuracy=secs:1\nordering=yes\ntsa_name=yes\n"
                   "ess_cert_id_chain=no\ness_cert_id_alg=sha256\n" % (cartella, POLICY))
            f.write("[tsa]\ndefault_tsa=tsa1\n[tsa1]\n" + tsa + "[frazioni]\n" + tsa + "clock_precision_digits=6\n")
        # Lista CNIPA: zip dei certificati delle CA, firmato dal sostituto DigitPA e, per prova, da un altro.
        with zipfile.ZipFile(p("lista.zip"), "w") as z:
            z.writestr("SostitutoCA.cer", openssl("x509", "-in", p("ca.crt"), "-outform", "DER"))
        openssl("x509", "-inform", "DER", "-in", DIGITPA_CER, "-out", p("digitpa.crt"))
        openssl("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", p("altro.key"), "-out", p("altro.crt"),
                "-days", "3650", "-subj", "/C=IT/O=Altro/CN=Altro firmatario")
        for nome, cert, chiave in (("lista.p7m", p("digitpa.crt"), os.path.join(QUI, "digitpa.key")),
                                   ("altra_lista.p7m", p("altro.crt"), p("altro.key"))):
            openssl("cms", "-sign", "-binary", "-nodetach", "-in", p("lista.zip"), "-outform", "DER",
                    "-signer", cert, "-inkey", chiave, "-out", p(nome))

    def marca(self, query, frazioni=False):
        p = lambda nome: os.path.join(self.dir, nome)
        with self.lock:
            with open(p("query.tsq"), "wb") as f:
                f.write(con_cert_req(query))
            try:
                return openssl("ts", "-reply", "-config", p("ts.cnf"), "-queryfile", p("query.tsq"),
                               *(["-section", "frazioni"] if frazioni else []))
            except subprocess.CalledProcessError:
                return RIFIUTO


class Gestore(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def rispondi(self, codice, corpo, tipo, invio=""):
        """invio: "" tutto insieme; "pezzi" in due pezzi con Content-Length; "chunked" in due pezzi senza lunghezza."""
        self.send_response(codice)
        self.send_header("Content-Type", tipo)
        if invio == "chunked":
            self.send_header("Transfer-Encoding", "chunked")
        else:
            self.send_header("Content-Length", str(len(corpo)))
        self.end_headers()
        meta = len(corpo) // 2
        for i, pezzo in enumerate([corpo[:meta], corpo[meta:]] if invio else [corpo]):
            if i:
                time.sleep(0.2)
            self.wfile.write(b"%x\r\n%s\r\n" % (len(pezzo), pezzo) if invio == "chunked" else pezzo)
        if invio == "chunked":
            self.wfile.write(b"0\r\n\r\n")

    def conto(self, utente, password):
        s = self.server.servizi
        return utente if utente in s.conti and s.conti[utente][0] == password else None

    def do_POST(self):
        s = self.server.servizi
        corpo = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        percorso, _, query = self.path.partition("?")
        opzioni = urllib.parse.parse_qs(query, keep_blank_values=True)
        if percorso.endswith("/HttpService"):
            auth = self.headers.get("Authorization", "")
            utente, _, password = (base64.b64decode(auth[6:]).decode("latin-1") if auth.startswith("Basic ") else "").partition(":")
            if self.conto(utente, password) is None:
                return self.rispondi(401, b"Credenziali non valide", "text/plain")
            with s.lock:
                rimaste = s.conti[utente][1]
                if rimaste > 0:
                    s.conti[utente][1] -= 1
            risposta = s.marca(corpo, "frazioni" in opzioni) if rimaste > 0 else RIFIUTO
            return self.rispondi(200, risposta, "application/timestamp-reply", opzioni.get("invio", [""])[0])
        if percorso.endswith("/DtsService"):
            campi = urllib.parse.parse_qs(corpo.decode("ascii"))
            prendi = lambda k: campi.get(k, [""])[0]
            utente = self.conto(prendi("fUSER"), prendi("fPSW"))
            if prendi("fTIPO") == "CONTA-MARCA" and utente is not None:
                testo = "MSGNO = 100\nDESCR = %d\n" % s.conti[utente][1]
            else:
                testo = "MSGNO = 201\nDESCR = Utente o password non validi\n"
            return self.rispondi(200, testo.encode("ascii"), "text/plain")
        self.rispondi(404, b"", "text/plain")

    def do_GET(self):
        s = self.server.servizi
        base = "http://127.0.0.1:%d/cnipa/" % self.server.server_address[1]
        pagine = {"/cnipa/lista.html": base + "lista.p7m", "/cnipa/altra.html": base + "altra_lista.p7m",
                  "/cnipa/relativa.html": "lista.p7m"}
        if self.path in pagine:
            html = '<html><body><a href="%s">Lista dei certificati</a></body></html>' % pagine[self.path]
            return self.rispondi(200, html.encode("ascii"), "text/html")
        nome = self.path.rsplit("/", 1)[-1]
        if self.path.startswith("/cnipa/") and nome in ("lista.p7m", "altra_lista.p7m"):
            with open(os.path.join(s.dir, nome), "rb") as f:
                return self.rispondi(200, f.read(), "application/pkcs7-mime")
        self.rispondi(404, b"", "text/plain")

    def log_message(self, *args):
        pass


def main():
    a = argparse.ArgumentParser()
    a.add_argument("--port", type=int, default=0)
    a.add_argument("--account", action="append", default=[], help="utente:password:marche")
    args = a.parse_args()
    conti = {}
    for c in args.account:
        utente, password, marche = c.rsplit(":", 2)
        conti[utente] = [password, int(marche)]
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Gestore)
    server.servizi = Servizi(tempfile.mkdtemp(prefix="velvobex-servizi-"), conti)
    print("pronto %d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
