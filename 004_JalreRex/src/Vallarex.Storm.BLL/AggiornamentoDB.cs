using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using JalreRex;
using vallarex.storm.utility;

namespace vallarex.storm.BLL
{
    /// <summary>
    /// Archivio della data dell'ultimo aggiornamento da web e delle credenziali del proxy.
    /// Di norma e' il database Access del prodotto (tabella Credenziali, solo Windows).
    /// Per TUTTOMODELLI, con Credenziali.txt nella cartella licenza oppure, con protezione software, con wkidatisw.dat,
    /// le tabelle sono file della cartella licenza, un campo per riga: Credenziali in Credenziali.txt,
    /// wkidatisw in wkidatisw.dat (cifrato con la chiave nascosta di CryptoFile).
    /// Campi: data, proxy, porta, dominio, utente, password e, per wkidatisw, chiave, partita IVA,
    /// device info, device id, CAC e flag.
    /// </summary>
    public class AggiornamentoDB
    {
        #region Costanti
        private const string C_CREDENZIALI = "Credenziali";
        private const string C_DATISW = "wkidatisw";
        /// <summary>
        /// Credenziali holds six fields: data, proxy, porta, dominio, utente, password.
        /// </summary>
        private const int C_NUMCAMPICREDENZIALI = 6;
        /// <summary>
        /// wkidatisw has those six plus chiave, partita IVA, device info, device id, CAC and flag,
        /// for twelve in all.
        /// </summary>
        private const int C_NUMCAMPIDATISW = 12;
        /// <summary>
        /// Zero-based CAC position: 6 Credenziali fields + chiave, partita IVA, device info, device
        /// id = 10.
        /// </summary>
        private const int C_POSCAC = 10;
        #endregion

        #region Variabili
        private string _prodotto;
        private string _tabella = string.Empty;
        private OleDbConnection _connessione;
        #endregion

        #region Metodi pubblici
        /// <summary>
        /// Connessione al database Access del prodotto (cartella del prodotto, file [prodotto].mdb).
        /// </summary>
        public OleDbConnection ConnessioneDatabase(string prodotto)
        {
            // The name is upper-cased once, so "storm" opens STORM.mdb, and the TUTTOMODELLI test
            // does not depend on case.
            _prodotto = prodotto.ToUpper();
            _connessione = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" +
                GestioneCifrato.DeterminaPathProdotto(_prodotto) + "\\" + _prodotto + ".mdb");
            // This connection is kept and reused by every later database access of this instance.
            return _connessione;
        }

        /// <summary>
        /// Indica se la tabella esiste; le letture e gli aggiornamenti successivi useranno questa tabella.
        /// </summary>
        public bool EsisteTabella(string nomeTabella)
        {
            // The name is stored even when the table is missing, so later reads and writes still
            // target it.
            _tabella = nomeTabella;
            if (!UsaDatabase())
                return File.Exists(PercorsoFile(nomeTabella));
            OleDbConnection cn = Connessione();
            // An already open connection is left open; only a connection opened here is closed
            // again.
            bool aperta = cn.State == ConnectionState.Open;
            if (!aperta)
                cn.Open();
            try
            {
                return cn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, nomeTabella, "TABLE" }).Rows.Count > 0;
            }
            finally
            {
                if (!aperta)
                    cn.Close();
            }
        }

        /// <summary>
        /// Campi della tabella (l'ultima indicata a EsisteTabella, altrimenti wkidatisw con protezione software, altrimenti Credenziali).
        /// </summary>
        public ArrayList LeggiDatiTabella()
        {
            string tabella = NomeTabella();
            ArrayList dati = new ArrayList();
            if (!UsaDatabase())
            {
                // The file gives one field per line, as strings. A missing or empty file gives an
                // empty list.
                dati.AddRange(LeggiFile(tabella));
                return dati;
            }
            DataTable dt = LeggiTabellaDatabase(tabella);
            // Only the first row is used; an empty table gives an empty list.
            if (dt.Rows.Count > 0)
                dati.AddRange(dt.Rows[0].ItemArray);
            return dati;
        }

        /// <summary>
        /// Aggiorna la tabella: modalita 0 cambia solo la data (campo 0), modalita 1 sostituisce i campi passati.
        /// Gli altri campi restano com'erano.
        /// </summary>
        public void AggiornaDatiTabella(ArrayList dati, int modalita)
        {
            string tabella = NomeTabella();
            // Any modalita other than 0 behaves as 1.
            int numeroDaAggiornare = modalita == 0 ? 1 : dati.Count;
            if (!UsaDatabase())
            {
                // Existing fields are read and padded first, so fields that are not passed are
                // written back unchanged.
                ArrayList campi = CampiCompleti(tabella, LeggiFile(tabella));
                // Un file non ha colonne fisse: si tengono tutti i campi passati.
                while (campi.Count < numeroDaAggiornare)
                    campi.Add(string.Empty);
                for (int i = 0; i < numeroDaAggiornare && i < dati.Count; i++)
                    campi[i] = dati[i] is DateTime ? ((DateTime)dati[i]).ToString("yyyyMMdd") : Convert.ToString(dati[i]);
                ScriviFile(tabella, campi);
                return;
            }
            DataTable dt = LeggiTabellaDatabase(tabella);
            // There is one value per column: extra fields passed are dropped, and missing ones
            // keep the old row's value, or stay null if the table was empty.
            object[] valori = new object[dt.Columns.Count];
            if (dt.Rows.Count > 0)
                dt.Rows[0].ItemArray.CopyTo(valori, 0);
            for (int i = 0; i < numeroDaAggiornare && i < dati.Count && i < valori.Length; i++)
                valori[i] = dati[i];
            OleDbConnection cn = Connessione();
            cn.Open();
            try
            {
                // The table holds a single row, so it is rewritten by deleting everything and
                // inserting the merged row.
                new OleDbCommand("DELETE FROM [" + tabella + "]", cn).ExecuteNonQuery();
                // OleDb parameters are positional: one "?" per column, bound in column order.
                OleDbCommand inserimento = new OleDbCommand("INSERT INTO [" + tabella + "] VALUES (" + string.Join(", ", Enumerable.Repeat("?", valori.Length)) + ")", cn);
                foreach (object valore in valori)
                    inserimento.Parameters.AddWithValue("?", valore ?? DBNull.Value);
                inserimento.ExecuteNonQuery();
            }
            finally
            {
                cn.Close();
            }
        }

        /// <summary>
        /// Codice CAC registrato in wkidatisw.dat.
        /// </summary>
        public string LeggiCACDaFile()
        {
            // This reads the file even when the database is in use. A file with fewer than eleven
            // lines gives an empty CAC.
            string[] campi = LeggiFile(C_DATISW);
            return campi.Length > C_POSCAC ? campi[C_POSCAC] : string.Empty;
        }

        /// <summary>
        /// Registra il codice CAC in wkidatisw.dat.
        /// </summary>
        public void ScriviCACNelFile(string cac)
        {
            // Padding to twelve fields guarantees that index 10 exists.
            ArrayList campi = CampiCompleti(C_DATISW, LeggiFile(C_DATISW));
            campi[C_POSCAC] = cac;
            ScriviFile(C_DATISW, campi);
        }
        #endregion

        #region Metodi privati
        private string Prodotto
        {
            // When ConnessioneDatabase has not been called, the application caption decides the
            // product.
            get { return (_prodotto ?? JalreRexClass.captionApplicativo).ToUpper(); }
        }

        private OleDbConnection Connessione()
        {
            return _connessione ?? ConnessioneDatabase(Prodotto);
        }

        private bool ProtezioneSoftware(out string cartella)
        {
            // A new GestioneCifrato is created on each call, and cartella is filled whether
            // protection is on or not.
            using (GestioneCifrato gc = new GestioneCifrato())
            {
                cartella = gc.DeterminaPathCifrato(Prodotto);
                return Convert.ToBoolean(gc.iDll.WIsProtezioneSW(cartella));
            }
        }

        /// <summary>
        /// Stessa condizione di JalreRexClass: database se il prodotto non e' TUTTOMODELLI e nella cartella licenza
        /// non ci sono Credenziali.txt ne', con protezione software, wkidatisw.dat.
        /// </summary>
        private bool UsaDatabase()
        {
            string cartella;
            bool protezioneSW = ProtezioneSoftware(out cartella);
            return Prodotto != "TUTTOMODELLI" && !File.Exists(cartella + "\\" + "Credenziali.txt") &&
                !(protezioneSW && File.Exists(cartella + "\\" + "wkidatisw.dat"));
        }

        private string NomeTabella()
        {
            string cartella;
            // A name set by EsisteTabella wins over the protection check.
            if (!string.IsNullOrEmpty(_tabella))
                return _tabella;
            return ProtezioneSoftware(out cartella) ? C_DATISW : C_CREDENZIALI;
        }

        private static bool IsDatiSW(string tabella)
        {
            return string.Compare(tabella, C_DATISW, true) == 0;
        }

        private string PercorsoFile(string tabella)
        {
            string cartella;
            ProtezioneSoftware(out cartella);
            // Only wkidatisw becomes a .dat file with encryption; any other table is a plain .txt
            // named after it.
            return cartella + "\\" + (IsDatiSW(tabella) ? C_DATISW + ".dat" : tabella + ".txt");
        }

        private string[] LeggiFile(string tabella)
        {
            string file = PercorsoFile(tabella);
            if (!File.Exists(file))
                return new string[0];
            byte[] contenuto;
            if (IsDatiSW(tabella))
            {
                using (CryptoFile cf = new CryptoFile())
                    contenuto = cf.FileDecryptHidden(file);
            }
            else
                contenuto = File.ReadAllBytes(file);
            // Carriage returns are removed, so CRLF files split the same way as LF files.
            string testo = Encoding.UTF8.GetString(contenuto).Replace("\r", string.Empty);
            // Only one trailing newline is dropped, undoing the one ScriviFile adds after the last
            // field: "a\n\n" gives "a" plus an empty last field.
            if (testo.EndsWith("\n"))
                testo = testo.Substring(0, testo.Length - 1);
            // Splitting an empty text would yield one empty field, so an empty text becomes no
            // fields at all.
            return testo.Length == 0 ? new string[0] : testo.Split('\n');
        }

        private void ScriviFile(string tabella, ArrayList campi)
        {
            StringBuilder testo = new StringBuilder();
            foreach (object campo in campi)
                testo.Append(campo).Append('\n');
            byte[] contenuto = Encoding.UTF8.GetBytes(testo.ToString());
            string file = PercorsoFile(tabella);
            if (IsDatiSW(tabella))
            {
                using (CryptoFile cf = new CryptoFile())
                    cf.FileCryptHidden(contenuto, file);
            }
            else
                File.WriteAllBytes(file, contenuto);
        }

        private static ArrayList CampiCompleti(string tabella, string[] campi)
        {
            ArrayList completi = new ArrayList(campi);
            // This only pads; a longer list is kept whole.
            while (completi.Count < (IsDatiSW(tabella) ? C_NUMCAMPIDATISW : C_NUMCAMPICREDENZIALI))
                completi.Add(string.Empty);
            return completi;
        }

        private DataTable LeggiTabellaDatabase(string tabella)
        {
            DataTable dt = new DataTable();
            // Fill opens and closes the connection itself when it is closed.
            using (OleDbDataAdapter adapter = new OleDbDataAdapter("SELECT * FROM [" + tabella + "]", Connessione()))
                adapter.Fill(dt);
            return dt;
        }
        #endregion
    }
}
