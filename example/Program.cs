using System;
using System.IO;
using QUATEVIA.API.PP.MCO.AGRAF;

namespace QUATEVIA.API.PP.MCO.AGRAF.Example
{
    /// <summary>
    ///  Exemple : contrôle de l'extrait du dossier data (RSA, RSF, RSF-A, TRA et les six fichiers de
    ///  tarifs de data\ref), lancé depuis le dossier example ; les journaux vont dans log.
    /// </summary>
    class Program
    {
        static int Main()
        {
            try
            {
                string dir = Directory.GetCurrentDirectory();
                CtlSejOqn ctl = new CtlSejOqn();
                ctl.RSA_FileName = Path.Combine(dir, "data", "rsa.txt");
                ctl.RSF_FileName = Path.Combine(dir, "data", "rsf.txt");
                ctl.RSFA_FileName = Path.Combine(dir, "data", "rsfa.txt");
                ctl.TRA_FileName = Path.Combine(dir, "data", "tra.txt");
                ctl.RefDir = Path.Combine(dir, "data", "ref");
                // les descriptions de formats livrées avec la bibliothèque
                ctl.FormatDescDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fmt");
                ctl.WorkingDirectory = Path.Combine(dir, "wks");
                ctl.LogDirectory = Path.Combine(dir, "log");
                ctl.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(dir, "wks", "base.mdb");
                ctl.ProcessControl();

                string synth = Path.Combine(dir, "log", "ctl_mt2a.synth.log.txt");
                Console.WriteLine(synth);
                Console.WriteLine(File.ReadAllText(synth));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
