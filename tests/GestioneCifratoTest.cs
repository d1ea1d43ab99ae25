using System;
using System.IO;
using JalreRex;
using Xunit;

namespace Security.Tests
{
    /// <summary>Il sostituto del servizio licenze CosmoNET (stubs/jalrerex/cosmonet.py), che rifiuta sempre.</summary>
    public sealed class ServizioLicenze : IDisposable
    {
        private readonly System.Diagnostics.Process processo;
        public readonly int Porta;

        public ServizioLicenze()
        {
            processo = Aiuti.AvviaSostituto("jalrerex/cosmonet.py", string.Empty, out Porta);
        }

        public void Dispose()
        {
            processo.Kill();
        }
    }

    /// <summary>Scarico e attivazione della licenza tramite GestioneCifrato, come lo crea JalreRexClass.</summary>
    public class GestioneCifratoTest : IClassFixture<ServizioLicenze>
    {
        private readonly ServizioLicenze servizio;

        public GestioneCifratoTest(ServizioLicenze servizio)
        {
            this.servizio = servizio;
        }

        [Fact]
        public void AttivaProtezioneSW_RestituisceIlRifiutoDelServer()
        {
            // TUTTOMODELLI: endpointws.xml nella cartella PathModelli/P.
            AmbienteProdotto amb = new AmbienteProdotto("TUTTOMODELLI", AmbienteProdotto.Oggi);
            amb.EndPoint(servizio.Porta);
            using (GestioneCifrato gc = new GestioneCifrato())
                Assert.Equal("01Licenza inesistente", gc.AttivaProtezioneSW("W0000-1234", "01234567890"));
            Assert.False(File.Exists(amb.Licenza));
        }

        [Fact]
        public void CheckStatusSW_SenzaProtezioneSoftwareAttivabile()
        {
            AmbienteProdotto amb = new AmbienteProdotto("TESEO", AmbienteProdotto.Oggi);
            amb.EndPoint(servizio.Porta);
            using (GestioneCifrato gc = new GestioneCifrato())
                Assert.Equal("11La licenza può essere attivata", gc.CheckStatusSW());
        }

        [Fact]
        public void GetCifrato_SiFermaAllaChiaveAssente()
        {
            AmbienteProdotto amb = new AmbienteProdotto("SIAR", AmbienteProdotto.Oggi);
            string endpoint = Path.Combine(amb.Cartella, "endpointws.xml");
            using (GestioneCifrato gc = new GestioneCifrato())
            {
                Assert.False(gc.GetCifrato());
                Assert.Contains("Nome=SIAR", File.ReadAllText(Path.Combine(amb.Cartella, "Prodotto.ini")));
                // Senza endpointws.xml GetParamEndPoint scrive l'indirizzo predefinito.
                Assert.Contains("<wkinfocifrato>https://licenze.example/", File.ReadAllText(endpoint));
                amb.EndPoint(servizio.Porta);
                Assert.False(gc.GetCifrato());
                Assert.Equal("Chiave assente", gc.DescrizioneErrore);
            }
            Assert.False(File.Exists(amb.Licenza));
        }

        [Fact]
        public void StatoLicenzaDatiLicenzaEModulo_ComeLiDaLaChiave()
        {
            new AmbienteProdotto("TUTTOMODELLI");
            string licenza = string.Empty;
            int quantita = 0;
            LicStatus stato = null;
            using (GestioneCifrato gc = new GestioneCifrato())
            {
                Assert.False(gc.GetStatoLicenza(ref stato));
                Assert.True(stato.LicenzaDemo);
                Assert.Equal(StatoLicCli.Unknown, stato.StatoLicenza);

                LicenseInfo dati = gc.GetDatiLicenza();
                Assert.Equal(KeyReturns.WarningChiaveDemo, dati.ReturnKey);
                Assert.True(dati.Demo);
                Assert.Empty(dati.LicArrModules);

                Assert.Equal(KeyReturns.WarningChiaveDemo, gc.CheckModulo("WKCOMPL1", "TUTMOD", ref licenza, ref quantita));
                Assert.Equal(999999, gc.NumeroGiorniAllaScadenza);
            }
        }
    }
}
