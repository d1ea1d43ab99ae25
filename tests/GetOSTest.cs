using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using GetOS;
using Xunit;

namespace Security.Tests
{
    public class GetOSTest
    {
        /// <summary>Le cifre major, minor e build del release di uname di questa macchina.</summary>
        private static int[] VersioneUname()
        {
            string release = Aiuti.Esegui("uname", "-r").Trim();
            int[] v = new int[3];
            string[] parti = release.Split('.', '-');
            for (int i = 0; i < 3 && i < parti.Length; i++)
                int.TryParse(parti[i], out v[i]);
            return v;
        }

        [Fact]
        public void Main_ScriveIlRecordDellaVersione()
        {
            string file = Path.Combine(Aiuti.CartellaTemp(), "out.txt");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GetOS.exe");
            Aiuti.Esegui("mono", "\"" + exe + "\" \"" + file + "\"");

            string[] righe = File.ReadAllLines(file);
            int[] v = VersioneUname();
            Assert.Equal(10, righe.Length);
            Assert.Equal(v[0].ToString(), righe[0]);
            Assert.Equal(v[1].ToString(), righe[1]);
            Assert.Equal(v[2].ToString(), righe[2]);
            Assert.Equal("2", righe[3]);
            Assert.Equal(Aiuti.Esegui("uname", "-r").Trim(), righe[0] + "." + righe[1] + "." + righe[2] + righe[4]);
            Assert.Equal(new[] { "0", "0", "0", "1", "0" }, new[] { righe[5], righe[6], righe[7], righe[8], righe[9] });
        }

        [Fact]
        public void GetOSValue_NomeDalleCifreDellaMacchina()
        {
            int[] v = VersioneUname();
            string atteso = "";
            if (v[0] == 5 && v[1] == 1) atteso = "XP";
            if (v[0] == 5 && v[1] > 1) atteso = "2003";
            if (v[0] == 6 && v[1] == 0) atteso = "VISTA";
            if (v[0] == 6 && v[1] == 1) atteso = "SEVEN";
            bool mostrato = v[0] == 6 || (v[0] == 5 && v[1] >= 1);

            List<string> messaggi = new List<string>();
            string nome = null;
            Aiuti.ConFinestre(() => nome = OsInfo.GetOSValue(), f => { messaggi.Add(f.Text + "|" + f.Controls.Count); f.Close(); });

            Assert.Equal(atteso, nome);
            Assert.Equal(mostrato ? 1 : 0, messaggi.Count);
        }
    }
}
