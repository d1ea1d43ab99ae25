/*
 * Shows a dialog for proxy settings (proxy, port, domain, user, password) and saves them. Load
 * asks iDll whether software protection is active, then uses that answer, the upper-cased caption
 * and JalreRexClass.FileSblocco to pick a table through AggiornamentoDB, reads one row from it and
 * fills the boxes. Confirm builds an ArrayList in the same order (date first, then the five
 * fields) and writes it back with AggiornaDatiTabella. The vista argument chooses the layout: 0
 * gives a warning view, and any other value gives a management view with date and close button.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Data.OleDb;
using System.Windows.Forms;
using System.ComponentModel;

using vallarex.storm.BLL;

namespace JalreRex
{
	public class CredenzialiWeb : System.Windows.Forms.Form
	{
		private IDll iDll;
		private bool ProtSoftware;
		private string strApp;
		private int iVista;
		private AggiornamentoDB aggDb = new AggiornamentoDB();
		private GestioneCifrato gcifr = new GestioneCifrato();
		/// <summary>
		/// Table name read instead of "Credenziali" when software protection is active.
		/// </summary>
		private string NfileSW = "wkidatisw";
		private System.Windows.Forms.TextBox txtProxy;
		private System.Windows.Forms.TextBox txtPorta;
		private System.Windows.Forms.TextBox txtDominio;
		private System.Windows.Forms.TextBox txtUser;
		private System.Windows.Forms.Label lblProxy;
		private System.Windows.Forms.Label lblPorta;
		private System.Windows.Forms.Label lblDominio;
		private System.Windows.Forms.Label lblUtente;
		private System.Windows.Forms.TextBox txtPwd;
		private System.Windows.Forms.Label lblPwd;
		private System.Windows.Forms.Button btnConferma;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label lblAvviso;
		private System.Windows.Forms.Button btnEsci;
		private System.Windows.Forms.TextBox txtData;
		private System.Windows.Forms.Label lblData;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		
		public CredenzialiWeb(string captionApplicativo, int vista)
		{
			InitializeComponent();
			iDll	= IDll.Crea();
			// Upper-cased so it can be compared with "TUTTOMODELLI" in both Load and confirm.
			strApp	= captionApplicativo.ToUpper();
			iVista	= vista;
		}

		private void CredenzialiWeb_Load(object sender, System.EventArgs e)
		{
			//***
			//*** lettura dati da file documento per test (sincronizzazione programma)
			//***
			bool bOk = JalreRexClass.FileSblocco;
			//***

			ArrayList dati = new ArrayList();

			txtPwd.MaxLength         = 16;
			txtPwd.PasswordChar      = '*';
			txtPwd.UseSystemPasswordChar = true;

			txtProxy.Focus();
			
			// In the warning view the title-bar close box is removed, and btnEsci stays hidden as
			// the designer sets it, so the visible way out is the confirm button.
			if (iVista==0)
			{// caricamento diretto da conto.ita
				this.ControlBox = false;
				lblAvviso.Font  = new Font(lblAvviso.Font, FontStyle.Regular);
				lblAvviso.Text  = "Attenzione! Impossibile connettersi ad Internet. Accertarsi che i parametri di\nconnessione siano corretti od inserire le credenziali qualora si disponga di un proxy.";
			}
			else
			{// caricamento da menu lista applicativi ita
				this.Text			     = "Gestione Credenziali Proxy";
				lblAvviso.Size			 = new Size(420, 25);
 				lblAvviso.Location       = new Point(5, 35);
				lblAvviso.Text			 = "Credenziali Proxy";
				lblAvviso.ForeColor      = Color.FromName("blue");
				lblAvviso.Font			 = new Font(lblAvviso.Font, FontStyle.Bold);
				lblData.Visible          = true;
				txtData.Visible          = true;
				btnEsci.Visible          = true;
				btnConferma.Text         = "Conferma";
				this.txtData.Focus();
			}
			
			// Any nonzero result from WIsProtezioneSW is taken as protection active.
			ProtSoftware    = Convert.ToBoolean(iDll.WIsProtezioneSW(gcifr.DeterminaPathCifrato(strApp)));
			if (!ProtSoftware)
			{
				// Only this path calls ConnessioneDatabase and opens an OleDb connection before
				// checking the table. Here the first entry was saved as a DateTime.
				if (strApp.ToUpper()!="TUTTOMODELLI" && !bOk)
				{
					OleDbConnection cn;
					
					cn				= aggDb.ConnessioneDatabase(strApp);
					cn.Open();
										
					if (aggDb.EsisteTabella("Credenziali")==true)
					{
						cn.Close();
						dati			= aggDb.LeggiDatiTabella();
						// Keeps the first 10 characters of the DateTime's string form, for example
						// the date part of "dd/MM/yyyy hh:mm:ss". A shorter string throws.
						if (iVista==1) txtData.Text  = Convert.ToString(dati[0]).Substring(0, 10);
						// A row with only the date leaves the fields empty. Otherwise indexes 1 to
						// 5 expect all six entries.
						if (dati.Count>1)
						{
							txtProxy.Text    = Convert.ToString(dati[1]);
							txtPorta.Text    = Convert.ToString(dati[2]);
							txtDominio.Text  = Convert.ToString(dati[3]);
							txtUser.Text     = Convert.ToString(dati[4]);
							txtPwd.Text	     = Convert.ToString(dati[5]);
						}
					}
					cn.Close();
				}
				else
				{
					// No ConnessioneDatabase call comes before this check in this branch.
					if (aggDb.EsisteTabella("Credenziali")==true)
					{
						dati			 = aggDb.LeggiDatiTabella();
						// The stored date is a yyyyMMdd string. Characters 6-7 give the day, 4-5
						// the month and 0-3 the year, so it is shown as dd/MM/yyyy.
						if (iVista==1) txtData.Text = Convert.ToString(dati[0]).Substring(6, 2) + "/" + Convert.ToString(dati[0]).Substring(4, 2) + "/" + Convert.ToString(dati[0]).Substring(0, 4);
						if (dati.Count>1)
						{
							txtProxy.Text    = Convert.ToString(dati[1]);
							txtPorta.Text    = Convert.ToString(dati[2]);
							txtDominio.Text  = Convert.ToString(dati[3]);
							txtUser.Text     = Convert.ToString(dati[4]);
							txtPwd.Text	     = Convert.ToString(dati[5]);
						}
					}
				}
			}
			else
			{
				//Protezione software
				if (aggDb.EsisteTabella(NfileSW)==true)
				{
					// Same six-entry layout as the "Credenziali" table.
					dati			     = aggDb.LeggiDatiTabella();
					if (iVista==1) txtData.Text = Convert.ToString(dati[0]).Substring(6, 2) + "/" + Convert.ToString(dati[0]).Substring(4, 2) + "/" + Convert.ToString(dati[0]).Substring(0, 4);
					if (dati.Count>1)
					{
						txtProxy.Text    = Convert.ToString(dati[1]);
						txtPorta.Text    = Convert.ToString(dati[2]);
						txtDominio.Text  = Convert.ToString(dati[3]);
						txtUser.Text     = Convert.ToString(dati[4]);
						txtPwd.Text	     = Convert.ToString(dati[5]);
					}
				}
			}
		}
		private void btnConferma_Click(object sender, System.EventArgs e)
		{
			ArrayList dati = new ArrayList();
			
			//***
			//*** lettura dati da file documento per test (sincronizzazione programma)
			//***
			bool bOk = JalreRexClass.FileSblocco;
			//***
			ProtSoftware    = Convert.ToBoolean(iDll.WIsProtezioneSW(gcifr.DeterminaPathCifrato(strApp)));
			// Same test as Load's direct-database branch. That path stores a DateTime, and every
			// other path stores a yyyyMMdd string, which matches how Load parses each case.
			if (strApp.ToUpper()!="TUTTOMODELLI" && !bOk && !ProtSoftware)
			{
				dati.Add(DateTime.Now);
			}
			else
			{
				// Zero-padded year, month and day joined into eight digits, for example 2 March
				// becomes "...0302".
				dati.Add(DateTime.Now.Year.ToString("0000") + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00"));
			}

			// This order must match the indexes 1 to 5 that Load reads back.
			dati.Add(this.txtProxy.Text.Trim());
			dati.Add(this.txtPorta.Text.Trim());
			dati.Add(this.txtDominio.Text.Trim());
			dati.Add(this.txtUser.Text.Trim());
			dati.Add(this.txtPwd.Text.Trim());
			
			// This test leaves out ProtSoftware, so the connection is opened for any caption other
			// than TUTTOMODELLI when the flag is not set.
			if (strApp.ToUpper()!="TUTTOMODELLI" && !bOk) aggDb.ConnessioneDatabase(strApp);
			aggDb.AggiornaDatiTabella(dati, 1);
			
			// Closes with no validation. Empty fields are saved as empty strings.
			this.Close();
		}
		private void btnEsci_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( this.components != null ) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Designer layout. lblData, txtData and btnEsci start hidden, and Load shows them only in
        /// the management view.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CredenzialiWeb));
            this.txtProxy = new System.Windows.Forms.TextBox();
            this.txtPorta = new System.Windows.Forms.TextBox();
            this.txtDominio = new System.Windows.Forms.TextBox();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.lblProxy = new System.Windows.Forms.Label();
            this.lblPorta = new System.Windows.Forms.Label();
            this.lblDominio = new System.Windows.Forms.Label();
            this.lblUtente = new System.Windows.Forms.Label();
            this.txtPwd = new System.Windows.Forms.TextBox();
            this.lblPwd = new System.Windows.Forms.Label();
            this.btnConferma = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtData = new System.Windows.Forms.TextBox();
            this.lblData = new System.Windows.Forms.Label();
            this.lblAvviso = new System.Windows.Forms.Label();
            this.btnEsci = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtProxy
            // 
            this.txtProxy.Location = new System.Drawing.Point(93, 35);
            this.txtProxy.Name = "txtProxy";
            this.txtProxy.Size = new System.Drawing.Size(315, 20);
            this.txtProxy.TabIndex = 1;
            // 
            // txtPorta
            // 
            this.txtPorta.Location = new System.Drawing.Point(93, 60);
            this.txtPorta.Name = "txtPorta";
            this.txtPorta.Size = new System.Drawing.Size(315, 20);
            this.txtPorta.TabIndex = 2;
            // 
            // txtDominio
            // 
            this.txtDominio.Location = new System.Drawing.Point(93, 86);
            this.txtDominio.Name = "txtDominio";
            this.txtDominio.Size = new System.Drawing.Size(315, 20);
            this.txtDominio.TabIndex = 3;
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(93, 112);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(315, 20);
            this.txtUser.TabIndex = 4;
            // 
            // lblProxy
            // 
            this.lblProxy.AutoSize = true;
            this.lblProxy.Location = new System.Drawing.Point(9, 38);
            this.lblProxy.Name = "lblProxy";
            this.lblProxy.Size = new System.Drawing.Size(33, 13);
            this.lblProxy.TabIndex = 11;
            this.lblProxy.Text = "Proxy";
            // 
            // lblPorta
            // 
            this.lblPorta.AutoSize = true;
            this.lblPorta.Location = new System.Drawing.Point(10, 64);
            this.lblPorta.Name = "lblPorta";
            this.lblPorta.Size = new System.Drawing.Size(32, 13);
            this.lblPorta.TabIndex = 12;
            this.lblPorta.Text = "Porta";
            // 
            // lblDominio
            // 
            this.lblDominio.AutoSize = true;
            this.lblDominio.Location = new System.Drawing.Point(11, 90);
            this.lblDominio.Name = "lblDominio";
            this.lblDominio.Size = new System.Drawing.Size(45, 13);
            this.lblDominio.TabIndex = 13;
            this.lblDominio.Text = "Dominio";
            // 
            // lblUtente
            // 
            this.lblUtente.AutoSize = true;
            this.lblUtente.Location = new System.Drawing.Point(10, 116);
            this.lblUtente.Name = "lblUtente";
            this.lblUtente.Size = new System.Drawing.Size(39, 13);
            this.lblUtente.TabIndex = 14;
            this.lblUtente.Text = "Utente";
            // 
            // txtPwd
            // 
            this.txtPwd.Location = new System.Drawing.Point(93, 138);
            this.txtPwd.Name = "txtPwd";
            this.txtPwd.Size = new System.Drawing.Size(315, 20);
            this.txtPwd.TabIndex = 5;
            // 
            // lblPwd
            // 
            this.lblPwd.AutoSize = true;
            this.lblPwd.Location = new System.Drawing.Point(9, 142);
            this.lblPwd.Name = "lblPwd";
            this.lblPwd.Size = new System.Drawing.Size(53, 13);
            this.lblPwd.TabIndex = 15;
            this.lblPwd.Text = "Password";
            // 
            // btnConferma
            // 
            this.btnConferma.Location = new System.Drawing.Point(328, 243);
            this.btnConferma.Name = "btnConferma";
            this.btnConferma.Size = new System.Drawing.Size(69, 29);
            this.btnConferma.TabIndex = 6;
            this.btnConferma.Text = "Prosegui";
            this.btnConferma.UseVisualStyleBackColor = true;
            this.btnConferma.Click += new System.EventHandler(this.btnConferma_Click);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.txtData);
            this.panel1.Controls.Add(this.lblData);
            this.panel1.Controls.Add(this.lblPwd);
            this.panel1.Controls.Add(this.txtPwd);
            this.panel1.Controls.Add(this.lblUtente);
            this.panel1.Controls.Add(this.lblDominio);
            this.panel1.Controls.Add(this.lblPorta);
            this.panel1.Controls.Add(this.lblProxy);
            this.panel1.Controls.Add(this.txtUser);
            this.panel1.Controls.Add(this.txtDominio);
            this.panel1.Controls.Add(this.txtPorta);
            this.panel1.Controls.Add(this.txtProxy);
            this.panel1.Location = new System.Drawing.Point(6, 60);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(415, 172);
            this.panel1.TabIndex = 8;
            this.panel1.TabStop = true;
            // 
            // txtData
            // 
            this.txtData.Location = new System.Drawing.Point(93, 10);
            this.txtData.MaxLength = 30;
            this.txtData.Name = "txtData";
            this.txtData.Size = new System.Drawing.Size(110, 20);
            this.txtData.TabIndex = 0;
            this.txtData.Visible = false;
            // 
            // lblData
            // 
            this.lblData.AutoSize = true;
            this.lblData.Location = new System.Drawing.Point(9, 12);
            this.lblData.Name = "lblData";
            this.lblData.Size = new System.Drawing.Size(30, 13);
            this.lblData.TabIndex = 10;
            this.lblData.Text = "Data";
            this.lblData.Visible = false;
            // 
            // lblAvviso
            // 
            this.lblAvviso.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAvviso.ForeColor = System.Drawing.Color.Red;
            this.lblAvviso.Location = new System.Drawing.Point(3, 10);
            this.lblAvviso.Name = "lblAvviso";
            this.lblAvviso.Size = new System.Drawing.Size(420, 45);
            this.lblAvviso.TabIndex = 9;
            // 
            // btnEsci
            // 
            this.btnEsci.Location = new System.Drawing.Point(227, 243);
            this.btnEsci.Name = "btnEsci";
            this.btnEsci.Size = new System.Drawing.Size(69, 29);
            this.btnEsci.TabIndex = 7;
            this.btnEsci.Text = "Chiudi";
            this.btnEsci.UseVisualStyleBackColor = true;
            this.btnEsci.Visible = false;
            this.btnEsci.Click += new System.EventHandler(this.btnEsci_Click);
            // 
            // CredenzialiWeb
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(428, 277);
            this.Controls.Add(this.btnEsci);
            this.Controls.Add(this.lblAvviso);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnConferma);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CredenzialiWeb";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Credenziali Proxy";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.CredenzialiWeb_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
