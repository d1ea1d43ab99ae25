using System;
using System.IO;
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
            return f =>
            {
                if (f is CredenzialiWeb)
                {
                    Aiuti.Controllo<TextBox>(f, "txtProxy").Text = proxy;
                    Aiuti.Controllo<TextBox>(f, "txtPorta").Text = "3128";
                    Aiuti.Controllo<Button>(f, "btnConferma").PerformClick();
                }
                else
                    f.Close();
            };
        }

        [Fact]
        public void Controllo_protezioneExt_ComeLOspite_Demo()
        {
            AmbienteProdotto amb = new AmbienteProdotto("TESEO", AmbienteProdotto.Oggi);
            File.WriteAllText(amb.Licenza, "licenza");
            iInterface protezione = new JalreRexClass();
            string azienda = string.Empty;

            Assert.Equal(0, protezione.Controllo_protezioneExt("teseo", ref azienda));
            Assert.Equal(string.Empty, azienda);
            Assert.True(protezione.Demo);
            Assert.Equal(string.Empty, protezione.NChiave ?? string.Empty);
            Assert.Contains("Warning chiave demo", File.ReadAllText(amb.Nome("LogProtezione.txt")));

            // Protezione Gallevex: il controllo passa a Controllo_Protezione, gli oggetti COM mancano.
            amb.Ini("[Protezione]\nTipo Protezione=2\n");
            azienda = string.Empty;
            Assert.Equal(0, protezione.Controllo_protezioneExt("TESEO", ref azienda));
            Assert.Equal("GALLEVEX", azienda);
        }

        [Fact]
        public void Controllo_protezioneExt_SenzaCredenziali_ScaricoFallito_ApreCredenzialiWeb()
        {
            AmbienteProdotto amb = new AmbienteProdotto("TUTTOMODELLI");
            iInterface protezione = new JalreRexClass();
            string azienda = string.Empty;
            int risultato = 0;

            Aiuti.ConFinestre(() => risultato = protezione.Controllo_protezioneExt("TUTTOMODELLI", ref azienda), Utente("proxy.locale"));

            Assert.Equal(0, risultato);
            Assert.True(protezione.Demo);
            string[] credenziali = File.ReadAllLines(amb.Nome("Credenziali.txt"));
            Assert.Equal(AmbienteProdotto.Oggi, credenziali[0]);
            Assert.Equal("proxy.locale", credenziali[1]);
            Assert.Equal("3128", credenziali[2]);
            Assert.False(File.Exists(amb.Licenza));
        }
    }
}
