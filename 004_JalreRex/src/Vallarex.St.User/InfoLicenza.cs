/*
 * Modal-style Windows Forms dialog that shows the current product's licence. On Load it reads the
 * data once through GestioneCifrato.GetDatiLicenza and fills a two-column list of fields and a
 * four-column list of modules. The "Aggiorna licenza" button opens Sfoglia as an owned modal
 * dialog, and "Chiudi" closes the form.
 */
using System;
using System.Windows.Forms;
using JalreRex;

namespace vallarex.st.user
{
   /// <summary>
   /// Informazioni sulla licenza del prodotto corrente: chiave e suo stato, intestatario, stato, date e descrizione
   /// della licenza, elenco dei moduli. Da qui si apre Sfoglia per aggiornare il file licenza.
   /// </summary>
   public class InfoLicenza : Form
   {
      /// <summary>
      /// Has one row per field/value pair, and is filled only through AggiungiVoce.
      /// </summary>
      private System.Windows.Forms.ListView lvLicenza;
      private System.Windows.Forms.ColumnHeader colVoce;
      private System.Windows.Forms.ColumnHeader colValore;
      /// <summary>
      /// Has one row per LicModule, in the order LicArrModules returns them.
      /// </summary>
      private System.Windows.Forms.ListView lvModuli;
      private System.Windows.Forms.ColumnHeader colModulo;
      private System.Windows.Forms.ColumnHeader colDescrizione;
      private System.Windows.Forms.ColumnHeader colAttivazione;
      private System.Windows.Forms.ColumnHeader colDisattivazione;
      private System.Windows.Forms.Button btnAggiorna;
      private System.Windows.Forms.Button btnChiudi;

      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;

      #region "Procedure"
      public InfoLicenza()
      {
         this.InitializeComponent();
      }

      /// <summary>
      /// Each call appends one row, so rows appear in call order.
      /// </summary>
      private void AggiungiVoce(string voce, string valore)
      {
         lvLicenza.Items.Add(new ListViewItem(new string[] { voce, valore }));
      }
      #endregion

      #region "Eventi"
      private void InfoLicenza_Load(object sender, System.EventArgs e)
      {
         // This is declared outside the using block so its fields can still be read after the
         // GestioneCifrato instance is disposed.
         LicenseInfo lic;
         this.Text = "Informazioni licenza " + JalreRexClass.captionApplicativo;
         using (GestioneCifrato gc = new GestioneCifrato())
         {
            lic = gc.GetDatiLicenza();
            AggiungiVoce("Chiave", lic.Chiave);
            // DecodeKeyError needs the live GestioneCifrato, so this row is added inside the using
            // block; every other field only needs lic.
            AggiungiVoce("Stato chiave", lic.ReturnKey == KeyReturns.LetturaChiaveOK ? "Chiave valida" : gc.DecodeKeyError(lic.ReturnKey));
         }
         AggiungiVoce("Ragione sociale", lic.RagioneSociale);
         AggiungiVoce("Codice fiscale", lic.CodiceFiscale);
         AggiungiVoce("Partita IVA", lic.PartitaIva);
         AggiungiVoce("Indirizzo", lic.Indirizzo);
         AggiungiVoce("Stato licenza", lic.StatoLicenza.ToString());
         AggiungiVoce("Data attivazione", lic.DataAttivazioneLicenza);
         AggiungiVoce("Data disattivazione", lic.DataDisattivazioneLicenza);
         AggiungiVoce("Data sospensione", lic.DataSospensioneLicenza);
         AggiungiVoce("Licenza", lic.DecrizioneLicenza);
         // Each module becomes one row, in the column order set in InitializeComponent.
         foreach (LicModule modulo in lic.LicArrModules)
         {
            lvModuli.Items.Add(new ListViewItem(new string[] { modulo.Modulo, modulo.DescrizioneModulo, modulo.DataAttivazione, modulo.DataDisattivazione }));
         }
      }

      private void btnAggiorna_Click(object sender, System.EventArgs e)
      {
         // The using block disposes Sfoglia as soon as ShowDialog returns.
         using (Sfoglia sfoglia = new Sfoglia(JalreRexClass.captionApplicativo))
         {
            sfoglia.ShowDialog(this);
         }
      }

      private void btnChiudi_Click(object sender, System.EventArgs e)
      {
         this.Close();
      }
      #endregion

      #region "Codice autogenerato dal Form Designer"
      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         // Designer components are released only on an explicit Dispose, not during finalization.
         if (disposing)
         {
            if (components != null)
            {
               components.Dispose();
            }
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// The Load handler is wired here, so InfoLicenza_Load runs the first time the form is shown.
      /// </summary>
      private void InitializeComponent()
      {
            this.lvLicenza = new System.Windows.Forms.ListView();
            this.colVoce = new System.Windows.Forms.ColumnHeader();
            this.colValore = new System.Windows.Forms.ColumnHeader();
            this.lvModuli = new System.Windows.Forms.ListView();
            this.colModulo = new System.Windows.Forms.ColumnHeader();
            this.colDescrizione = new System.Windows.Forms.ColumnHeader();
            this.colAttivazione = new System.Windows.Forms.ColumnHeader();
            this.colDisattivazione = new System.Windows.Forms.ColumnHeader();
            this.btnAggiorna = new System.Windows.Forms.Button();
            this.btnChiudi = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvLicenza
            // 
            this.lvLicenza.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colVoce, this.colValore });
            this.lvLicenza.FullRowSelect = true;
            this.lvLicenza.Location = new System.Drawing.Point(12, 12);
            this.lvLicenza.Name = "lvLicenza";
            this.lvLicenza.Size = new System.Drawing.Size(536, 220);
            this.lvLicenza.TabIndex = 0;
            this.lvLicenza.View = System.Windows.Forms.View.Details;
            this.colVoce.Text = "Voce";
            this.colVoce.Width = 150;
            this.colValore.Text = "Valore";
            this.colValore.Width = 380;
            // 
            // lvModuli
            // 
            this.lvModuli.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colModulo, this.colDescrizione, this.colAttivazione, this.colDisattivazione });
            this.lvModuli.FullRowSelect = true;
            this.lvModuli.Location = new System.Drawing.Point(12, 240);
            this.lvModuli.Name = "lvModuli";
            this.lvModuli.Size = new System.Drawing.Size(536, 140);
            this.lvModuli.TabIndex = 1;
            this.lvModuli.View = System.Windows.Forms.View.Details;
            this.colModulo.Text = "Modulo";
            this.colModulo.Width = 90;
            this.colDescrizione.Text = "Descrizione";
            this.colDescrizione.Width = 250;
            this.colAttivazione.Text = "Attivazione";
            this.colAttivazione.Width = 90;
            this.colDisattivazione.Text = "Disattivazione";
            this.colDisattivazione.Width = 90;
            // 
            // btnAggiorna
            // 
            this.btnAggiorna.Location = new System.Drawing.Point(12, 390);
            this.btnAggiorna.Name = "btnAggiorna";
            this.btnAggiorna.Size = new System.Drawing.Size(120, 30);
            this.btnAggiorna.TabIndex = 2;
            this.btnAggiorna.Text = "Aggiorna licenza";
            this.btnAggiorna.UseVisualStyleBackColor = true;
            this.btnAggiorna.Click += new System.EventHandler(this.btnAggiorna_Click);
            // 
            // btnChiudi
            // 
            this.btnChiudi.Location = new System.Drawing.Point(468, 390);
            this.btnChiudi.Name = "btnChiudi";
            this.btnChiudi.Size = new System.Drawing.Size(80, 30);
            this.btnChiudi.TabIndex = 3;
            this.btnChiudi.Text = "Chiudi";
            this.btnChiudi.UseVisualStyleBackColor = true;
            this.btnChiudi.Click += new System.EventHandler(this.btnChiudi_Click);
            // 
            // InfoLicenza
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 432);
            this.Controls.Add(this.lvLicenza);
            this.Controls.Add(this.lvModuli);
            this.Controls.Add(this.btnAggiorna);
            this.Controls.Add(this.btnChiudi);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InfoLicenza";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Informazioni licenza";
            this.Load += new System.EventHandler(this.InfoLicenza_Load);
            this.ResumeLayout(false);
      }
      #endregion
   }
}
