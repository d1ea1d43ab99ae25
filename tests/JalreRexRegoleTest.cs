using System;
using System.Collections;
using System.IO;
using System.Text;
using JalreRex;
using vallarex.storm.BLL;
using vallarex.storm.utility;
using Ini;
using Xunit;

namespace Security.Tests
{
    /// <summary>Le regole sotto i lavori di JalreRex: tabelle su file, decodifica dei codici della chiave, utilita'.</summary>
    public class JalreRexRegoleTest
    {
        [Fact]
        public void AggiornamentoDB_TabellaCredenziali_Modalita0E1()
        {
            AmbienteProdotto amb = new AmbienteProdotto("TUTTOMODELLI");
            File.WriteAllText(Path.Combine(amb.Cartella, "Credenziali.txt"), "20261201\nproxy\n8080\nDOM\nmario\nsegreta\n");
            AggiornamentoDB db = new AggiornamentoDB();

            Assert.True(db.EsisteTabella("Credenziali"));
            Assert.Equal(new object[] { "20261201", "proxy", "8080", "DOM", "mario", "segreta" }, db.LeggiDatiTabella().ToArray());
            db.AggiornaDatiTabella(new ArrayList { new DateTime(2026, 1, 2), "ignorato" }, 0);
            Assert.Equal(new object[] { "20260102", "proxy", "8080", "DOM", "mario", "segreta" }, db.LeggiDatiTabella().ToArray());
            db.AggiornaDatiTabella(new ArrayList { "20260103", "altro.proxy", "3128" }, 1);
            Assert.Equal(new[] { "20260103", "altro.proxy", "3128", "DOM", "mario", "segreta" }, File.ReadAllLines(Path.Combine(amb.Cartella, "Credenziali.txt")));
            // Piu' campi del solito (attivazione accettata: 12): su file si tengono tutti.
            db.AggiornaDatiTabella(new ArrayList { "20260104", "", "", "", "", "", "W123", "IT0123", "", "", "", "1" }, 1);
            Assert.Equal(12, db.LeggiDatiTabella().Count);
            Assert.Equal("1", db.LeggiDatiTabella()[11]);

            Assert.False(db.EsisteTabella("wkidatisw"));
            Assert.Empty(db.LeggiDatiTabella());
        }

        [Fact]
        public void AggiornamentoDB_WkidatiswCifratoConCAC()
        {
            AmbienteProdotto amb = new AmbienteProdotto("TUTTOMODELLI");
            AggiornamentoDB db = new AggiornamentoDB();
            Assert.Equal(string.Empty, db.LeggiCACDaFile());

            db.ScriviCACNelFile("CAC-42");
            Assert.Equal("CAC-42", db.LeggiCACDaFile());
            Assert.True(db.EsisteTabella("wkidatisw"));
            db.AggiornaDatiTabella(new ArrayList { "20261210", "proxy", "", "", "", "", "W123", "IT0123" }, 1);

            ArrayList dati = db.LeggiDatiTabella();
            Assert.Equal(12, dati.Count);
            Assert.Equal("W123", dati[6]);
            Assert.Equal("CAC-42", dati[10]);
            byte[] cifrato = File.ReadAllBytes(Path.Combine(amb.Cartella, "wkidatisw.dat"));
            Assert.DoesNotContain("W123", Encoding.UTF8.GetString(cifrato));
            using (CryptoFile cf = new CryptoFile())
                Assert.StartsWith("20261210\nproxy\n", Encoding.UTF8.GetString(cf.FileDecryptHidden(cifrato)));
        }

        /// <summary>Libreria della chiave di prova (solo per il test): WGetModule2 restituisce il codice dato.</summary>
        private sealed class CodiceModulo : DllLinux
        {
            private readonly int codice;
            public CodiceModulo(int codice) { this.codice = codice; }
            public override int WGetModule2(StringBuilder sSistInfo, StringBuilder sModulo, StringBuilder sPathRoot, StringBuilder sLicenza)
            {
                return codice;
            }
        }

        [Fact]
        public void CheckModulo_DecodificaDelCodice()
        {
            new AmbienteProdotto("TESEO", AmbienteProdotto.Oggi);
            string licenza = string.Empty;
            int quantita = 0;
            using (GestioneCifrato gc = new GestioneCifrato())
            {
                // Quattro cifre: giorni alla scadenza, flag in scadenza, avviso.
                gc.iDll = new CodiceModulo(1513);
                Assert.Equal(KeyReturns.WarningModuloAbilitato, gc.CheckModulo("WKCOMPL1", "TESEO", ref licenza, ref quantita));
                Assert.Equal(15, gc.NumeroGiorniAllaScadenza);
                Assert.True(gc.InScadenza);
                // Tre cifre: si completa con uno zero davanti.
                gc.iDll = new CodiceModulo(904);
                Assert.Equal(KeyReturns.WarningModuloDisattivato, gc.CheckModulo("WKCOMPL1", "TESEO", ref licenza, ref quantita));
                Assert.Equal(9, gc.NumeroGiorniAllaScadenza);
                Assert.False(gc.InScadenza);
                // Licenza scaduta: zero giorni.
                gc.iDll = new CodiceModulo((int)KeyReturns.WarningLicenzaScaduta);
                Assert.Equal(KeyReturns.WarningLicenzaScaduta, gc.CheckModulo("WKCOMPL1", "TESEO", ref licenza, ref quantita));
                Assert.Equal(0, gc.NumeroGiorniAllaScadenza);
                Assert.True(gc.InScadenza);
                // Errori: restituiti come sono.
                gc.iDll = new CodiceModulo((int)KeyReturns.ErrModuloAssente);
                Assert.Equal(KeyReturns.ErrModuloAssente, gc.CheckModulo("WKCOMPL1", "TESEO", ref licenza, ref quantita));
            }
        }

        [Fact]
        public void DecodeKeyError_DescriveICodici()
        {
            using (GestioneCifrato gc = new GestioneCifrato())
            {
                Assert.Equal(string.Empty, gc.DecodeKeyError(KeyReturns.LetturaChiaveOK));
                Assert.Equal("Modalità Demo", gc.DecodeKeyError(KeyReturns.WarningChiaveDemo));
                Assert.Equal("Licenza Scaduta", gc.DecodeKeyError(KeyReturns.WarningLicenzaScaduta));
                Assert.Equal("File danneggiato: Scaricare il file Licenza", gc.DecodeKeyError(KeyReturns.ErrFileCorrotto));
                Assert.Equal("Errore Lettura Dati Chiave", gc.DecodeKeyError((KeyReturns)(-101)));
                Assert.Equal("Errore generico", gc.DecodeKeyError((KeyReturns)(-102)));
                Assert.Equal(string.Empty, gc.DecodeKeyError(KeyReturns.ErrChiaveNoJaldarel));
            }
        }

        [Fact]
        public void CryptoFile_CifraturaEXor_AndataERitorno()
        {
            string dir = Aiuti.CartellaTemp();
            byte[] dati = Encoding.UTF8.GetBytes("Dati da cifrare, più lunghi di un blocco AES da sedici byte.");
            string chiaro = Path.Combine(dir, "chiaro.txt");
            File.WriteAllBytes(chiaro, dati);
            using (CryptoFile cf = new CryptoFile())
            {
                byte[] cifrati = cf.FileCryptHidden(dati);
                Assert.NotEqual(dati, cifrati);
                Assert.Equal(dati, cf.FileDecryptHidden(cifrati));

                Assert.True(cf.FileCrypt(chiaro, "altra-chiave", Path.Combine(dir, "c1")));
                Assert.True(cf.FileDecrypt(Path.Combine(dir, "c1"), "altra-chiave", Path.Combine(dir, "d1")));
                Assert.Equal(dati, File.ReadAllBytes(Path.Combine(dir, "d1")));
                Assert.ThrowsAny<Exception>(() => cf.FileDecrypt(Path.Combine(dir, "c1"), "chiave-sbagliata"));

                Assert.True(cf.FileCryptHidden(dati, Path.Combine(dir, "c2")));
                Assert.True(cf.FileDecryptHidden(File.ReadAllBytes(Path.Combine(dir, "c2")), Path.Combine(dir, "d2")));
                Assert.Equal(dati, File.ReadAllBytes(Path.Combine(dir, "d2")));

                byte[] xor = cf.FileXorHidden(chiaro);
                Assert.Equal((byte)(dati[0] ^ 23), xor[0]);
                Assert.True(cf.FileXorHidden(xor, Path.Combine(dir, "x")));
                Assert.Equal(dati, File.ReadAllBytes(Path.Combine(dir, "x")));
            }
        }

        [Fact]
        public void XmlFactory_GetSetSaveLoad()
        {
            string file = Path.Combine(Aiuti.CartellaTemp(), "endpointws.xml");
            File.WriteAllText(file, "<urlws><wkinfocifrato>http://vecchio</wkinfocifrato></urlws>");
            XmlFactory xml = new XmlFactory();
            xml.Load(file);
            Assert.Equal("http://vecchio", xml.Get("wkinfocifrato"));
            Assert.Null(xml.Get("wkinfocifratosoftware"));
            xml.Set("wkinfocifrato", "http://nuovo");
            xml.Save();

            XmlFactory riletto = new XmlFactory();
            riletto.Load(file);
            Assert.Equal("http://nuovo", riletto.Get("//urlws/wkinfocifrato"));
            XmlFactory assente = new XmlFactory();
            assente.Load(file + ".manca");
            Assert.Equal(string.Empty, assente.InnerXml);
        }

        [Fact]
        public void IniFile_LetturaScritturaENavigate()
        {
            AmbienteProdotto amb = new AmbienteProdotto("TESEO");
            // Un nome senza cartella si cerca nella cartella di Windows.
            IniFile ini = new IniFile("prova.ini");
            Assert.Equal(string.Empty, ini.IniReadValue("Pathnames", "HomeDir"));
            ini.IniWriteValue("Pathnames", "HomeDir", "/opt/teseo");
            ini.IniWriteValue("Protezione", "Tipo Protezione", "2");
            ini.IniWriteValue("pathnames", "homedir", "/opt/teseo2");
            ini.IniWriteValue("Pathnames", "Altro", "x");
            Assert.Equal(new[] { "[Pathnames]", "homedir=/opt/teseo2", "Altro=x", "[Protezione]", "Tipo Protezione=2" }, File.ReadAllLines(Path.Combine(amb.Windows, "prova.ini")));
            Assert.Equal("/opt/teseo2", ini.IniReadValue("PATHNAMES", "HomeDir"));
            Assert.Equal("2", new IniFile(Path.Combine(amb.Windows, "prova.ini")).IniReadValue("Protezione", "Tipo Protezione"));

            // Navigate legge wkisuite.config.xml sotto ProgramFiles (vuoto su Mono: /WKIQuatedor).
            string valore = string.Empty;
            Assert.False(ini.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref valore));
            Assert.Equal(string.Empty, valore);
            string config = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\WKIQuatedor\wkisuite.config.xml";
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            try
            {
                File.WriteAllText(config, "<VallarexConfig><Product name=\"System\"><Section name=\"Complementary_Products\"><Key name=\"Integration\">" +
                    "<Attribute name=\"Path\" value=\"/opt/bpoint\" /></Key></Section></Product></VallarexConfig>");
                Assert.True(ini.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref valore));
                Assert.Equal("/opt/bpoint", valore);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(config), true);
            }
        }
    }
}
