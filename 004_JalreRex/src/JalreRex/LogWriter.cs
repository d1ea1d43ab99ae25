using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Forms;

namespace JalreRex
{
   internal class LogWriter
   {
      #region Attribute Variables
      private string _logPathname;
      private StreamWriter _logWriter;
      public string FileName
      {
         get { return _logPathname; }
         set { _logPathname = value; }
      }
      #endregion

      #region Methods
      // Constructors.
      /// <summary>
      /// Costructor
      /// </summary>
      /// <param name="pPathName">Complete path name for log file</param>
      public LogWriter(string pPathName)
      {
         try
         {
            if (pPathName != string.Empty)
            {
               // Creazione eventuale file vuoto
               if (!File.Exists(pPathName))
               {
                  System.IO.StreamWriter sw = File.CreateText(pPathName);
                  sw.Close();
               }
            }
            else
            {
               pPathName = Environment.CurrentDirectory + "\\" + System.Windows.Forms.Application.ProductName + ".err";
            }
         }
         catch (Exception)
         {
            pPathName = Environment.CurrentDirectory + "\\" + System.Windows.Forms.Application.ProductName + ".err";
         }
         
         
         if (pPathName != null && pPathName != String.Empty)
         {
            _logPathname = pPathName;
            if (File.Exists(pPathName))
            {
               File.Delete(pPathName);
            }
            _logWriter = File.CreateText(pPathName);
         }
         else
         {
            throw new Exception("Log file not specified.");
         }
      }

      /// <summary>
      /// Destructor
      /// </summary>
      ~LogWriter()
      {
         if (_logWriter != null)
         {
            this.Close();
         }
      }
      /// <summary>
      /// Close Log File
      /// </summary>
      public void Close()
      {
         try
         {
            if (_logWriter != null)
            {
               _logWriter.Flush();
               _logWriter.Close();
               _logWriter = null;
            }
         }
         catch (Exception)
         {
         }
      }

      /// <summary>
      /// Writes a message to the activity log (Without Day and Time)
      /// No type of error reported
      /// </summary>
      /// <param name="pMessage">The message to write into activity log</param>
      public void WriteOnlyMessage(string pMessage)
      {
         if (_logWriter != null)
         {
            try
            {
               pMessage = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(pMessage));
               pMessage = ReplaceChar(pMessage);
               _logWriter.WriteLine(pMessage);
               _logWriter.Flush();
            }
            catch (Exception)
            {
            }
         }
      }

      /// <summary>
      /// Writes a message to the activity log (With Day and Time)
      /// </summary>
      /// <param name="pMessage">The message to write into activity log</param>
      public void WriteMessage(string pMessage, string type)
      {
         if (_logWriter != null)
         {
            try
            {
               pMessage = "[" + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToShortTimeString() + ":" + type + "]  " + pMessage;
               pMessage = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(pMessage));

               pMessage = ReplaceChar(pMessage);

               _logWriter.WriteLine(pMessage);
               _logWriter.Flush();

            }
            catch (Exception)
            {
            }
         }
      }

      /// <summary>
      /// Sostituisce gli accenti
      /// </summary>
      /// <param name="pmess"></param>
      /// <returns></returns>
      private string ReplaceChar(string pmess)
      {
         return pmess.Replace("à", "a'").Replace("ò", "o'").Replace("ì", "i'").Replace("è", "e'").Replace("é", "e'").Replace("ù", "u'");
      }

      #endregion
   }
}
