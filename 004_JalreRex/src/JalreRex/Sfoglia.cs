/*
 * Dialog that lets the user pick a file and copies it into the application's encrypted-file folder
 * under the name wkibusark.dat, overwriting any file already there. The constructor upper-cases
 * the caption. On Conferma, DeterminaPathCifrato reads the target folder from that application's
 * ini file, and if IDll.WIsProtezioneSW reports true for that folder, a non-empty integration Path
 * read through Navigate replaces it with Path\ELDETEC. Sfoglia only fills the read-only text box,
 * and Annulla just closes the form.
 */
using System;
using Ini;
using System.Windows.Forms;
using System.IO;
using vallarex.storm.BLL;
using JalreRex;


namespace JalreRex
{
   /// <summary>
   /// Summary description for Sfoglia.
   /// </summary>
   public class Sfoglia : Form
   {
      private IDll iDll;
      private System.Windows.Forms.Button btnSfoglia;
      private System.Windows.Forms.TextBox txtPathFile;
      private System.Windows.Forms.Button btnConferma;
      private System.Windows.Forms.Button btnAnnulla;

      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;
      private string strApp;
      
      #region "Procedure"
      /// <summary>
      /// Form load
      /// </summary>
      /// <param name="captionApplicativo"></param>
      public Sfoglia(string captionApplicativo)
      {
         iDll = IDll.Crea();
          this.InitializeComponent();
          // Upper-cased so the TUTTOMODELLI comparison and the ini file name built from it use one
          // casing; a null caption throws here.
          this.strApp = captionApplicativo.ToUpper();
      }

      /// <summary>
      /// Individua il percorso del file criptato dello specifico applicativo
      /// </summary>
      /// <param name="Applicativo"></param>
      /// <returns></returns>
      private string DeterminaPathCifrato(string Applicativo)
      {
         string returnvalue;
         IniFile iniapp = new IniFile(Applicativo + ".ini");

         // Percorso del file cifrato 
         returnvalue = string.Empty;
         // For TUTTOMODELLI the folder is the PathModelli value with \P appended; every other
         // application uses HomeDir, both read from the application's ini file.
         if(Applicativo.ToUpper() == "TUTTOMODELLI")
         {
            returnvalue = iniapp.IniReadValue("Parametri" ,"PathModelli");
            returnvalue += "\\P";
         }	
         else
         {
            returnvalue = iniapp.IniReadValue("Pathnames" ,"HomeDir");
         }	

         return returnvalue;
      }

      #endregion

      #region "Eventi"

      private void btnSfoglia_Click(object sender, System.EventArgs e)
		{
			using(OpenFileDialog openFileDlg = new	OpenFileDialog()	)
			{
				openFileDlg.Filter			= "All files (*.*)|*.*";
				openFileDlg.FilterIndex		=	1;
				openFileDlg.RestoreDirectory=	true;
				openFileDlg.CheckFileExists	=	true;
				openFileDlg.CheckPathExists	=	true;

				if (openFileDlg.ShowDialog() ==	DialogResult.OK)
				{
					txtPathFile.Text  = openFileDlg.FileName;
				}
			}

		}

		private void btnAnnulla_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void btnConferma_Click(object sender, System.EventArgs e)
		{
            if (!string.IsNullOrEmpty(txtPathFile.Text.Trim()))
            {
               Ini.IniFile iniApp;
               string value = string.Empty;
               string href = string.Empty;

               iniApp = new IniFile(string.Empty);

               // cerco il file cifrato nelle sottocartelle del 2000/xp/7
               href = this.DeterminaPathCifrato(strApp);
               // The folder is replaced with the integration Path plus ELDETEC only when the check
               // is true and that Path value is non-empty; otherwise the ini folder is kept.
               if (Convert.ToBoolean(iDll.WIsProtezioneSW(href)))
               {
                  //read WK4 PATH
                  iniApp.Navigate(0, "SYSTEM", "Complementary_Products", "Integration", "Path", ref value);
                  if (!String.IsNullOrEmpty(value))
                  {
                     href = value + "\\" + "ELDETEC";
                  }
               }
               
               // The copy overwrites any existing file. An IO error here leaves the handler before
               // Close, so the form stays open; with an empty path nothing is copied and the form
               // simply closes.
               File.Copy(txtPathFile.Text.Trim(), href + "\\" + "wkibusark.dat", true);
               MessageBox.Show("Per rendere effettivo l'aggiornamento riavviare l'applicativo.",
                               "Gestione Licenza", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

			Close();
		}
		#endregion

		#region "Codice autogenerato dal Form Designer"
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
            this.btnSfoglia = new System.Windows.Forms.Button();
            this.txtPathFile = new System.Windows.Forms.TextBox();
            this.btnConferma = new System.Windows.Forms.Button();
            this.btnAnnulla = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnSfoglia
            // 
            this.btnSfoglia.Location = new System.Drawing.Point(485, 62);
            this.btnSfoglia.Name = "btnSfoglia";
            this.btnSfoglia.Size = new System.Drawing.Size(63, 20);
            this.btnSfoglia.TabIndex = 0;
            this.btnSfoglia.Text = "Sfoglia";
            this.btnSfoglia.UseVisualStyleBackColor = true;
            this.btnSfoglia.Click += new System.EventHandler(this.btnSfoglia_Click);
            // 
            // txtPathFile
            // 
            this.txtPathFile.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPathFile.Location = new System.Drawing.Point(12, 63);
            this.txtPathFile.Name = "txtPathFile";
            this.txtPathFile.ReadOnly = true;
            this.txtPathFile.Size = new System.Drawing.Size(465, 22);
            this.txtPathFile.TabIndex = 1;
            // 
            // btnConferma
            // 
            this.btnConferma.Location = new System.Drawing.Point(34, 12);
            this.btnConferma.Name = "btnConferma";
            this.btnConferma.Size = new System.Drawing.Size(80, 34);
            this.btnConferma.TabIndex = 2;
            this.btnConferma.Text = "Conferma";
            this.btnConferma.UseVisualStyleBackColor = true;
            this.btnConferma.Click += new System.EventHandler(this.btnConferma_Click);
            // 
            // btnAnnulla
            // 
            this.btnAnnulla.Location = new System.Drawing.Point(137, 12);
            this.btnAnnulla.Name = "btnAnnulla";
            this.btnAnnulla.Size = new System.Drawing.Size(80, 34);
            this.btnAnnulla.TabIndex = 3;
            this.btnAnnulla.Text = "Annulla";
            this.btnAnnulla.UseVisualStyleBackColor = true;
            this.btnAnnulla.Click += new System.EventHandler(this.btnAnnulla_Click);
            // 
            // Sfoglia
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 104);
            this.ControlBox = false;
            this.Controls.Add(this.btnAnnulla);
            this.Controls.Add(this.btnConferma);
            this.Controls.Add(this.txtPathFile);
            this.Controls.Add(this.btnSfoglia);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Sfoglia";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Selezione file criptato";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
    }
}
