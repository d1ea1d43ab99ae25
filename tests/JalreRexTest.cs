using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JalreRex;
using WKServiceExecutor;
using Xunit;

namespace Security.Tests
{
    /// <summary>I lavori di JalreRexClass chiamati come li chiama l'applicativo ospite, dietro la chiave rifiutata.</summary>
    public class JalreRexTest
    {
        /// <summary>Risponde a CredenzialiWeb come l'utente: scrive il proxy e conferma; chiude i messaggi.</summary>
        private static Action<Form> Utente(string proxy)
        {
            // Returns the handler for every form that opens during the call. Only CredenzialiWeb
            // is filled in. Any other form is closed so that its modal loop ends and the call
            // under test can return.
            return f =>
            {
                if (f is CredenzialiWeb)
                {
                    Aiuti.Controllo<TextBox>(f, "txtProxy").Text = proxy;
                    Aiuti.Controllo<TextBox>(f, "txtPorta").Text = "3128";
                    // Confirming is what the later assertions read back from Credenziali.txt:
                    // today's date on line one, then the proxy, then the port "3128".
                    Aiuti.Controllo<Button>(f, "btnConferma").PerformClick();
                }
                else
                    f.Close();
            };
        }

        [Fact]
        public void Controllo_protezioneExt_ComeLOspite_Demo()
        {
            // The second argument is what the first line of Credenziali.txt reads back as. With
            // today's date and a licence file present, nothing is downloaded.
            AmbienteProdotto amb = new AmbienteProdotto("TESEO", AmbienteProdotto.Oggi);
            File.WriteAllText(amb.Licenza, "licenza");
            iInterface protezione = new JalreRexClass();
            string azienda = string.Empty;

            // The product name is passed in lower case here and in upper case below; both calls
            // return 0.
            Assert.Equal(0, protezione.Controllo_protezioneExt("teseo", ref azienda));
            Assert.Equal(string.Empty, azienda);
            Assert.True(protezione.Demo);
            Assert.Equal(string.Empty, protezione.NChiave ?? string.Empty);
            Assert.Contains("Warning chiave demo", File.ReadAllText(Path.Combine(amb.Cartella, "LogProtezione.txt")));
            // La prova di TLS 1.2 fallita (qui non c'e' il server) non toglie TLS 1.2 al processo.
            Assert.True(System.Net.ServicePointManager.SecurityProtocol.HasFlag(System.Net.SecurityProtocolType.Tls12));

            // Protezione Gallevex: il controllo passa a Controllo_Protezione, gli oggetti COM mancano.
            amb.Ini("[Protezione]\nTipo Protezione=2\n");
            // The company is a ref argument, so it is reset to check only what this call writes.
            azienda = string.Empty;
            Assert.Equal(0, protezione.Controllo_protezioneExt("TESEO", ref azienda));
            Assert.Equal("GALLEVEX", azienda);
        }

        [Fact]
        public void Controllo_protezioneExt_SenzaCredenziali_ScaricoFallito_ApreCredenzialiWeb()
        {
            // No date is given, so the first call has to ask for credentials through
            // CredenzialiWeb.
            AmbienteProdotto amb = new AmbienteProdotto("TUTTOMODELLI");
            iInterface protezione = new JalreRexClass();
            string azienda = string.Empty;
            int risultato = 0;

            // Without ConFinestre the CredenzialiWeb form would block the call. The handler
            // answers it as the user would.
            Aiuti.ConFinestre(() => risultato = protezione.Controllo_protezioneExt("TUTTOMODELLI", ref azienda), Utente("proxy.locale"));

            Assert.Equal(0, risultato);
            Assert.True(protezione.Demo);
            string[] credenziali = File.ReadAllLines(Path.Combine(amb.Cartella, "Credenziali.txt"));
            Assert.Equal(AmbienteProdotto.Oggi, credenziali[0]);
            Assert.Equal("proxy.locale", credenziali[1]);
            Assert.Equal("3128", credenziali[2]);
            // The download fails here, so no licence file is left behind, even though the
            // credentials were saved.
            Assert.False(File.Exists(amb.Licenza));
        }

        [Fact]
        public void Controllo_Pragma_EControllo_GraficiJaldarel_ConLicenzaDiOggi()
        {
            AmbienteProdotto amb = new AmbienteProdotto("TESEO", AmbienteProdotto.Oggi);
            File.WriteAllText(amb.Licenza, "licenza");
            JalreRexClass protezione = new JalreRexClass();

            Assert.Equal(0, protezione.Controllo_Pragma());
            Assert.True(protezione.Demo);
            // Data di oggi e file licenza presente: niente da scaricare.
            Assert.Equal(2, protezione.Controllo_GraficiJaldarel("TESEO"));
        }

        [Fact]
        public void AggiornareCifrato_DataVecchia_ScaricoRifiutato()
        {
            // An old date forces a download attempt. On rejection the date stays unchanged, unlike
            // mode 2 below, which rewrites it to today.
            AmbienteProdotto amb = new AmbienteProdotto("TUTTOMODELLI", "20200101");
            JalreRexClass protezione = new JalreRexClass();

            Assert.Equal(-1, protezione.AggiornareCifrato("TUTTOMODELLI"));
            Assert.Equal("20200101", File.ReadAllLines(Path.Combine(amb.Cartella, "Credenziali.txt"))[0]);
            Assert.False(File.Exists(amb.Licenza));
        }

        [Fact]
        public void AggiornaDatiDaWeb_Modalita1E2()
        {
            AmbienteProdotto amb = new AmbienteProdotto("TESEO", "20200101");
            JalreRexClass protezione = new JalreRexClass();
            // The count spans both calls. Going from 1 to 2 means each call opened exactly one
            // form.
            int finestre = 0;
            Action<Form> utente = Utente("proxy.locale");

            Aiuti.ConFinestre(() => Assert.False(protezione.AggiornaDatiDaWeb("TESEO", 1)), f => { finestre++; utente(f); });
            Assert.Equal(1, finestre);

            // Modalita 2, data vecchia: tenta lo scarico, aggiorna la data, chiede le credenziali.
            File.WriteAllText(Path.Combine(amb.Cartella, "Credenziali.txt"), "20200101\n\n\n\n\n\n");
            Aiuti.ConFinestre(() => Assert.False(protezione.AggiornaDatiDaWeb("TESEO", 2)), f => { finestre++; utente(f); });
            Assert.Equal(2, finestre);
            Assert.Equal(AmbienteProdotto.Oggi, File.ReadAllLines(Path.Combine(amb.Cartella, "Credenziali.txt"))[0]);

            // Modalita 2, data di sistema antecedente all'ultimo aggiornamento: demo, nessuno scarico.
            File.WriteAllText(Path.Combine(amb.Cartella, "Credenziali.txt"), DateTime.Now.AddDays(3).ToString("yyyyMMdd") + "\n\n\n\n\n\n");
            // The licence file is present, so only the future date in Credenziali.txt can lead to
            // demo mode.
            File.WriteAllText(amb.Licenza, "licenza");
            Assert.False(protezione.AggiornaDatiDaWeb("TESEO", 2));
            Assert.True(protezione.Demo);
            Assert.Contains("Data di sistema antecedente", File.ReadAllText(Path.Combine(amb.Cartella, "LogProtezione.txt")));
        }

        [Fact]
        public void Controllo_Protezione_TipiDiProtezione()
        {
            AmbienteProdotto amb = new AmbienteProdotto("TESEO", AmbienteProdotto.Oggi);
            // One instance is reused for every protection type. Each call overwrites the company
            // through ref.
            JalreRexClass protezione = new JalreRexClass();
            string azienda = string.Empty;

            // 0: nessun oggetto COM, nessun percorso.
            amb.Ini("[Protezione]\nTipo Protezione=0\n");
            Assert.False(protezione.Controllo_Protezione("TESEO", ref azienda));
            // 2: ripiego su Ipsoware.ini, Controllo_Gallevex senza oggetti COM.
            amb.Ini("[Protezione]\nTipo Protezione=2\n");
            Assert.False(protezione.Controllo_Protezione("TESEO", ref azienda));
            Assert.Equal("GALLEVEX", azienda);
            // Once this ini has a path under [archivi], the same type 2 check succeeds.
            amb.Ini("[archivi]\npath=/opt/ipsoa\n", JalreRexClass.GALLEVEX_INI);
            Assert.True(protezione.Controllo_Protezione("TESEO", ref azienda));
            // 3: ripiego su Pragmaw.ini.
            amb.Ini("[Protezione]\nTipo Protezione=3\n");
            Assert.False(protezione.Controllo_Protezione("TESEO", ref azienda));
            Assert.Equal("PRAGMA", azienda);
            amb.Ini("[archivi]\npath=/opt/pragma\n", JalreRexClass.PRAGMAS_INI);
            Assert.True(protezione.Controllo_Protezione("TESEO", ref azienda));
            // Altri tipi: protezione Jaldarel, in demo.
            amb.Ini("[Protezione]\nTipo Protezione=1\n");
            Assert.False(protezione.Controllo_Protezione("TESEO", ref azienda));
            Assert.Equal("JALDAREL", azienda);
            Assert.True(protezione.Demo);

            Assert.Equal(0, protezione.Controllo_Gallevex("/opt/ipsoa"));
        }

        [Fact]
        public void Controllo_Jaldarel_EControllo_Prot_Siar_NessunModulo()
        {
            // Only the SIAR environment exists. The loop still checks all four names, and only
            // "ALTRO" leaves Demo false.
            new AmbienteProdotto("SIAR", AmbienteProdotto.Oggi);
            JalreRexClass protezione = new JalreRexClass();
            foreach (string prodotto in new[] { "TESEO", "TUTTOMODELLI", "SIAR", "ALTRO" })
            {
                // Demo is reset so that a true left by the previous product cannot satisfy the
                // next assertion.
                protezione.Demo = false;
                Assert.Equal(1, protezione.Controllo_Jaldarel(prodotto));
                Assert.Equal(prodotto != "ALTRO", protezione.Demo);
            }
            Assert.False(protezione.Mod1attiv || protezione.Mod6attiv || protezione.bSiarStandard || protezione.bSiarProf);

            string azienda = string.Empty;
            Assert.Equal(0, protezione.Controllo_Prot_Siar("siar", ref azienda));
            Assert.Equal("JALDAREL", azienda);
        }

        [Fact]
        public void ControlloChiave_VerificaLicenza_VerificaAttivazioneModulo_ChiaveAssente()
        {
            new AmbienteProdotto("TESEO", AmbienteProdotto.Oggi);
            JalreRexClass protezione = new JalreRexClass();

            Assert.Equal("Chiave assente", protezione.ControlloChiave("TESEO"));
            Assert.Equal(-1, protezione.VerificaLicenza());
            Assert.Equal((int)KeyReturns.WarningChiaveDemo, protezione.VerificaAttivazioneModulo("WKCOMPL1", "TESEO"));
        }

        [Fact]
        public void Attiva_Protezione_MostraInfoLicenzaENessunModulo()
        {
            new AmbienteProdotto("TUTTOMODELLI");
            JalreRexClass protezione = new JalreRexClass();
            string azienda = string.Empty;
            // Starting at -1 and null means a 0 and a text can only come from the call and the
            // handler.
            int risultato = -1;
            string statoChiave = null;

            Aiuti.ConFinestre(() => risultato = protezione.Attiva_Protezione("TUTTOMODELLI", ref azienda), f =>
            {
                // The second row, second column of lvLicenza holds the key state.
                statoChiave = Aiuti.Controllo<ListView>(f, "lvLicenza").Items[1].SubItems[1].Text;
                Aiuti.Controllo<Button>(f, "btnChiudi").PerformClick();
            });

            Assert.Equal(0, risultato);
            Assert.Equal("JALDAREL", azienda);
            Assert.Equal("Modalità Demo", statoChiave);
        }

        [Fact]
        public void VisualizzaInfoLicenza_SfogliaCopiaIlFileLicenza()
        {
            AmbienteProdotto amb = new AmbienteProdotto("TESEO", AmbienteProdotto.Oggi);
            string scelto = Path.Combine(Aiuti.CartellaTemp(), "licenza_nuova.dat");
            File.WriteAllText(scelto, "nuova licenza");
            int messaggi = 0;
            // The flag moves the handler on: first InfoLicenza opens Aggiorna and Sfoglia opens
            // the file dialog; the second time they close and confirm.
            bool sfogliato = false;

            Aiuti.ConFinestre(() => new JalreRexClass().VisualizzaInfoLicenza(), f =>
            {
                if (f is vallarex.st.user.InfoLicenza)
                    Aiuti.Controllo<Button>(f, sfogliato ? "btnChiudi" : "btnAggiorna").PerformClick();
                else if (f is Sfoglia && !sfogliato)
                {
                    sfogliato = true;
                    Aiuti.Controllo<Button>(f, "btnSfoglia").PerformClick();
                }
                else if (f is Sfoglia)
                    Aiuti.Controllo<Button>(f, "btnConferma").PerformClick();
                else if (Aiuti.IsMessageBox(f))
                {
                    // Exactly one message box is expected over the whole sequence.
                    messaggi++;
                    f.Close();
                }
                else
                {
                    // La finestra di scelta del file: nome del file e Open.
                    foreach (Control c in f.Controls)
                    {
                        // The file name field is the editable ComboBox. DropDownList combos are
                        // skipped, and the exact type check excludes derived controls.
                        if (c.GetType() == typeof(ComboBox) && ((ComboBox)c).DropDownStyle != ComboBoxStyle.DropDownList)
                            c.Text = scelto;
                    }
                    foreach (Control c in f.Controls)
                    {
                        // The button is found by its "Open" text, so this depends on the dialog's
                        // caption language.
                        if (c is Button && c.Text == "Open")
                            ((Button)c).PerformClick();
                    }
                }
            });

            Assert.True(sfogliato);
            Assert.Equal(1, messaggi);
            // Conferma copia il file dove GestioneCifrato legge la licenza.
            Assert.Equal("nuova licenza", File.ReadAllText(amb.Licenza));
        }

        [Fact]
        public void VisualizzaInfoCredenziali_CaricaEConfermaLeCredenziali()
        {
            AmbienteProdotto amb = new AmbienteProdotto("TUTTOMODELLI");
            // The six lines are, in order: date as yyyyMMdd, proxy, port, domain, user, password.
            // The form shows the date as dd/MM/yyyy.
            File.WriteAllText(Path.Combine(amb.Cartella, "Credenziali.txt"), "20261201\nproxy.vecchio\n8080\nDOMINIO\nmario\nsegreta\n");
            string[] caricati = null;

            Aiuti.ConFinestre(() => new JalreRexClass().VisualizzaInfoCredenziali("TUTTOMODELLI", 1), f =>
            {
                caricati = new[] { "txtData", "txtProxy", "txtPorta", "txtDominio", "txtUser", "txtPwd" }.Select(n => Aiuti.Controllo<TextBox>(f, n).Text).ToArray();
                Aiuti.Controllo<TextBox>(f, "txtProxy").Text = "proxy.nuovo";
                Aiuti.Controllo<Button>(f, "btnConferma").PerformClick();
            });

            Assert.Equal(new[] { "01/12/2026", "proxy.vecchio", "8080", "DOMINIO", "mario", "segreta" }, caricati);
            // On confirm the date becomes today and the untouched fields are written back as they
            // were loaded.
            Assert.Equal(new[] { AmbienteProdotto.Oggi, "proxy.nuovo", "8080", "DOMINIO", "mario", "segreta" }, File.ReadAllLines(Path.Combine(amb.Cartella, "Credenziali.txt")));
        }
    }
}
