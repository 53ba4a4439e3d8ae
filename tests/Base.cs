/*
 * Builds the rule engine's input tables row by row, then runs it. Row appends one ';'-joined line
 * to a table's buffer and returns the Base, and Stay, Invoice, B and Tariffs chain Row calls. Run
 * writes every buffer to a text file with one schema.ini for all of them, imports each file into a
 * new database in Dir and runs MCOPriRules.ApplyRules, whose two logs Result then reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using QUATEVIA.API.PP.MCO.AGRAF;
using QUATEVIA.API.PP.UTILS.BD;

namespace QUATEVIA.API.PP.MCO.AGRAF.Tests
{
    // The tables of ../shared/tables.md, written as ';'-delimited files and loaded by
    // BDLib.ImporterFichier, then MCOPriRules.ApplyRules and what its two logs say.
    class Base
    {
        /// <summary>
        /// Each entry is a table name and its columns in field order; a column marked :DOUBLE is
        /// imported as a number, any other as text.
        /// </summary>
        static readonly string[][] Tables =
        {
            new[] { "INFO_RSA", "NOSEQ FINESS GHM GHS TYPSEJ ANNEESOR MOISOR SEJXINF NBEXB" },
            new[] { "INFO_FACT", "NOINDEX NUMFACT NUMIMMA CLEIMMA RANG" },
            new[] { "INFO_RSFA", "NOINDEX NOSEQ NOFACT NATOP TOTAL_BR_PH TOTAL_MR_PH TOTAL_HON_FACT TOTAL_HON_MR TOTAL_PART_ASS_AVT_OC TOTAL_MR_OC_PH TOTAL_MR_OC_HON TOTAL_FACT_PH" },
            new[] { "INFO_RSFB", "NOINDEX NATOP NOSEQ NOFACT ANNEESOR MOISOR CODE QTE COEF COEF_MCO PU MNT_BR GHS" },
            new[] { "INFO_RSFC", "NOINDEX NATOP NOSEQ NOFACT ANNEESOR MOISOR CODE QTE COEF PU MNT_BR" },
            new[] { "INFO_RSFI", "NOINDEX NOSEQ NOFACT FIN_SEJOUR" },
            new[] { "INFO_TRA", "NOSEQ NUMRSS ADMNOSEJ" },
            new[] { "TarifAnneeN_1", "GHS TARIF:DOUBLE" },
            new[] { "TarifAnneeN", "GHS TARIF:DOUBLE" },
            new[] { "TarifACEAnneeN_1", "GHS TARIF:DOUBLE" },
            new[] { "TarifACEAnneeN", "GHS TARIF:DOUBLE" },
            new[] { "TarifEXB", "GHS TARIF:DOUBLE FORFAITEXB:DOUBLE TARIFEXB:DOUBLE" },
            new[] { "TarifEXBN", "GHS TARIF:DOUBLE FORFAITEXB:DOUBLE TARIFEXB:DOUBLE" },
            new[] { "TarifEXBN_1", "GHS TARIF:DOUBLE FORFAITEXB:DOUBLE TARIFEXB:DOUBLE" },
        };

        /// <summary>
        /// A new folder for each Base, so each test gets its own files, schema.ini, database and
        /// logs.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "agraf" + Guid.NewGuid().ToString("N"));
        readonly Dictionary<string, StringBuilder> rows = new Dictionary<string, StringBuilder>();
        /// <summary>
        /// Stay reads this when it is called, so Finess must come before the stays it is meant for.
        /// </summary>
        string finess = "350000001";

        public Base()
        {
            Directory.CreateDirectory(Dir);
            foreach (string[] t in Tables) rows[t[0]] = new StringBuilder();
        }

        /// <summary>
        /// OleDbConnection reads only the Data Source part, and turns '\' into '/' where that is
        /// the folder separator.
        /// </summary>
        public string Cnx { get { return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Dir + "\\base.mdb"; } }

        public Base Row(string table, params string[] fields)
        {
            rows[table].AppendLine(string.Join(";", fields));
            return this;
        }

        public Base Finess(string f) { finess = f; return this; }

        // A stay: its RSA (discharged yyyymm), one invoice (NATOP 1, the A lines of RSF-A and RSF), its TRA
        public Base Stay(string seq, string ghm, string ghs, string yyyymm = "200905", string sejxinf = "0", string nbexb = "0")
        {
            // The discharge month is split into ANNEESOR and MOISOR, e.g. 200905 gives 2009 and
            // 05; TYPSEJ is always 0.
            Row("INFO_RSA", seq, finess, ghm, ghs, "0", yyyymm.Substring(0, 4), yyyymm.Substring(4), sejxinf, nbexb);
            Row("INFO_TRA", seq, "RSS" + seq, "ADM" + seq);
            return Invoice(seq, seq, "1", "100000");
        }

        public Base Invoice(string index, string seq, string natop, string totalBr)
        {
            // NUMFACT is F followed by the index; these fields are the ones the asserts find in
            // invoice-level detail lines.
            Row("INFO_FACT", index, "F" + index, "1234567890123", "12", "001");
            return Row("INFO_RSFA", index, seq, "001", natop, totalBr, "0", "0", "0", "0", "0", "0", "0");
        }

        // An RSF-B line: PU and MNT_BR in hundredths, COEF in hundredths, COEF_MCO in ten-thousandths
        public Base B(string seq, string code, string pu, string mntBr, string ghs = "", string qte = "1",
            string coefMco = "10000", string yyyymm = "200905", string natop = "1", string index = null)
        {
            // NOINDEX defaults to the stay number, the index Stay gives its invoice, so without
            // index the line goes with that invoice; COEF is always 100, i.e. 1,00.
            return Row("INFO_RSFB", index ?? seq, natop, seq, "001", yyyymm.Substring(0, 4), yyyymm.Substring(4),
                code, qte, "100", coefMco, pu, mntBr, ghs);
        }

        // The tariffs: GHS 1234 at 1000,00 (before March 2010) and 1100,00 (after), the EXB
        // tariffs of GHS 1234, and the ACE tariffs (FFM 25,00, ATU 25,00, FSD 30,00)
        public Base Tariffs()
        {
            Row("TarifAnneeN_1", "1234", "1000,00").Row("TarifAnneeN", "1234", "1100,00");
            foreach (string t in new[] { "TarifEXBN_1", "TarifEXBN", "TarifEXB" }) Row(t, "1234", "1000,00", "200,00", "40,00");
            foreach (string t in new[] { "TarifACEAnneeN_1", "TarifACEAnneeN" })
                Row(t, "FFM", "25,00").Row(t, "ATU", "25,00").Row(t, "FSD", "30,00");
            return this;
        }

        public Result Run()
        {
            // One schema.ini serves every table, because the import reads dir/schema.ini and keeps
            // only the section named after the file.
            StringBuilder ini = new StringBuilder();
            BDLib bd = new BDLib(Cnx);
            foreach (string[] t in Tables)
            {
                // A table with no rows still gets an empty file, so it is created empty rather
                // than missing.
                File.WriteAllText(Path.Combine(Dir, t[0] + ".txt"), rows[t[0]].ToString());
                ini.AppendLine("[" + t[0] + ".txt]").AppendLine("ColNameHeader=False").AppendLine("Format=Delimited(;)").AppendLine("DecimalSymbol=,");
                string[] cols = t[1].Split(' ');
                for (int i = 0; i < cols.Length; i++)
                    ini.AppendLine("col" + (i + 1) + "=" + cols[i].Replace(":", " ") + (cols[i].Contains(":") ? "" : " Text"));
            }
            File.WriteAllText(Path.Combine(Dir, "schema.ini"), ini.ToString());
            // Each import creates its table, so a Base is run once: a second Run would create the
            // tables again in the same database.
            foreach (string[] t in Tables)
                bd.ImporterFichier(Dir + "\\" + t[0] + ".txt", t[0], 1);

            MCOPriRules rules = new MCOPriRules();
            rules.ConnectionString = Cnx;
            rules.LogDirectory = Dir + "\\log";
            rules.ApplyRules();
            return new Result(Dir + "\\log");
        }
    }

    // The counts of ctl_mt2a.synth.log.txt and the rows of ctl_mt2a.detail.log.csv
    class Result
    {
        /// <summary>
        /// Test number to detected-stay count, sorted, so Flagged lists tests in ascending order;
        /// indexing a test absent from the log throws.
        /// </summary>
        public readonly SortedDictionary<int, int> Count = new SortedDictionary<int, int>();
        public readonly string Synth;
        public readonly List<string> Detail;

        public Result(string logDir)
        {
            Synth = File.ReadAllText(logDir + "/ctl_mt2a.synth.log.txt");
            // A test's count comes from the '=> Nb de séjours détectés' line directly after its
            // 'Test n°' line.
            foreach (Match m in Regex.Matches(Synth, @"Test n°(\d+) .*\r?\n=> Nb de séjours détectés : (\d+)"))
                Count[int.Parse(m.Groups[1].Value)] = int.Parse(m.Groups[2].Value);
            // Kept as lines, so Assert.Contains with a string on Detail needs a whole line equal
            // to it.
            Detail = new List<string>(File.ReadAllLines(logDir + "/ctl_mt2a.detail.log.csv"));
        }

        // The tests whose count isn't 0
        public string Flagged()
        {
            List<string> l = new List<string>();
            foreach (KeyValuePair<int, int> kv in Count)
                if (kv.Value != 0) l.Add(kv.Key + ":" + kv.Value);
            return string.Join(" ", l);
        }
    }
}
