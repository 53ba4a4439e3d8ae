using System;
using System.IO;

namespace QUATEVIA.API.PP.MCO.AGRAF.Tests
{
    // An extract in the fixed-width layouts of the shipped format descriptions (fmt/), its six
    // tariff files, and a CtlSejOqn set to them.
    class Extract
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "agraf" + Guid.NewGuid().ToString("N"));
        public readonly CtlSejOqn Ctl = new CtlSejOqn();

        public Extract(string rsa, string rsf, string rsfa, string tra)
        {
            Directory.CreateDirectory(Dir + "/ref");
            File.WriteAllText(Dir + "/rsa.txt", rsa);
            File.WriteAllText(Dir + "/rsf.txt", rsf);
            File.WriteAllText(Dir + "/rsfa.txt", rsfa);
            File.WriteAllText(Dir + "/tra.txt", tra);
            File.WriteAllText(Dir + "/ref/tarif_2009.txt", "1234;1000,00\n");
            File.WriteAllText(Dir + "/ref/tarif_2010.txt", "1234;1100,00\n");
            File.WriteAllText(Dir + "/ref/tarif2009ACE.txt", "FFM;25,00\nATU;25,00\n");
            File.WriteAllText(Dir + "/ref/tarif2010ACE.txt", "FFM;25,00\nATU;25,00\n");
            File.WriteAllText(Dir + "/ref/tarif_2009exb.txt", "1234;1000,00;200,00;40,00\n");
            File.WriteAllText(Dir + "/ref/tarif_2010exb.txt", "1234;1100,00;200,00;40,00\n");
            Ctl.RSA_FileName = Dir + "\\rsa.txt";
            Ctl.RSF_FileName = Dir + "\\rsf.txt";
            Ctl.RSFA_FileName = Dir + "\\rsfa.txt";
            Ctl.TRA_FileName = Dir + "\\tra.txt";
            Ctl.RefDir = Dir + "\\ref";
            Ctl.FormatDescDir = AppDomain.CurrentDomain.BaseDirectory + "\\fmt";
            Ctl.WorkingDirectory = Dir + "\\wks";
            Ctl.LogDirectory = Dir + "\\log";
            Ctl.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Dir + "\\wks\\base.mdb";
        }

        public Result Run()
        {
            Ctl.ProcessControl();
            return new Result(Dir + "/log");
        }

        // RSA: NOSEQ, FINESS, GHM, GHS, TYPSEJ, ANNEESOR, MOISOR, SEJXINF, NBEXB
        public static string Rsa(string seq, string ghm, string ghs, string yyyymm = "200905")
        {
            return seq + "350000001" + ghm + ghs + "0" + yyyymm + "0" + "0000\n";
        }

        // RSF-A, A line: NOSEQ, A, NOFACT, 18 other characters, NATOP at 32, the eight totals
        public static string A(string seq, string natop, string totalBr)
        {
            return seq + "A001" + new string(' ', 18) + natop + totalBr.PadLeft(8, '0') + new string('0', 56) + "\n";
        }

        // RSF-A, B line: NOSEQ, B, NOFACT, ANNEESOR, MOISOR, CODE, QTE, COEF, COEF_MCO, PU, MNT_BR, GHS
        public static string B(string seq, string code, string pu, string mntBr, string ghs = "    ", string yyyymm = "200905")
        {
            return seq + "B001" + yyyymm + code.PadRight(5) + "001" + "00100" + "10000" + pu.PadLeft(7, '0') + mntBr.PadLeft(8, '0') + ghs + "\n";
        }

        // RSF-A, C line: NOSEQ, C, NOFACT, ANNEESOR, MOISOR, CODE, QTE, COEF, PU, MNT_BR
        public static string C(string seq, string code, string pu, string mntBr, string yyyymm = "200905")
        {
            return seq + "C001" + yyyymm + code.PadRight(5) + "01" + "000100" + pu.PadLeft(7, '0') + mntBr.PadLeft(7, '0') + "\n";
        }

        // RSF-A, I line: NOSEQ, I, NOFACT, FIN_SEJOUR
        public static string I(string seq, string finSejour)
        {
            return seq + "I001" + finSejour + "\n";
        }

        // RSF, A line: A, NUMFACT, NUMIMMA, CLEIMMA, RANG
        public static string Fact(string numfact)
        {
            return "A" + numfact.PadRight(9) + "1234567890123" + "12" + "001\n";
        }

        // TRA: NOSEQ, NUMRSS, ADMNOSEJ
        public static string Tra(string seq, string numrss)
        {
            return seq + numrss.PadRight(20) + ("ADM" + numrss).PadRight(20) + "\n";
        }
    }
}
