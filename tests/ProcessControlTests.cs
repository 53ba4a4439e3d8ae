/*
 * Runs the whole control over small extracts that Extract writes to a fresh temporary folder, and
 * reads the logs back through Result. Each test crafts stays so that a chosen set of test numbers
 * fires, then checks three things: the flagged counts, the detail lines (RSS and admission numbers
 * from the TRA, or invoice fields from the RSF), and the synthesis. The theory deletes one input
 * file and expects ProcessControl to stop with its message before the synthesis log exists.
 */
using System;
using System.IO;
using Xunit;
using static QUATEVIA.API.PP.MCO.AGRAF.Tests.Extract;

namespace QUATEVIA.API.PP.MCO.AGRAF.Tests
{
    public class ProcessControlTests
    {
        /// <summary>
        /// Both stays use GHS 1234, the only GHS priced in the tariff files Extract writes.
        /// </summary>
        static Extract TwoStays()
        {
            return new Extract(
                Rsa("0000000001", "05M09Z", "1234") + Rsa("0000000002", "05M09Z", "1234"),
                Fact("FACT00001") + Fact("FACT00002"),
                // stay 1: its GHS billed at 1100,00 where the tariff is 1000,00 (test 12);
                // stay 2: ATU at 25,00 with a base of 50,00 (test 116)
                A("0000000001", "1", "110000") + B("0000000001", "GHS", "110000", "110000", "1234")
                    + A("0000000002", "1", "5000") + B("0000000002", "ATU", "2500", "5000"),
                Tra("0000000001", "RSS1") + Tra("0000000002", "RSS2"));
        }

        [Fact]
        public void ProcessControl_ReportsTheFlaggedStaysWithTheirRssAndInvoiceNumbers()
        {
            Extract e = TwoStays();
            Result r = e.Run();

            // Only tests 12 and 116 may fire, once each, as the two stays are built for.
            Assert.Equal("12:1 116:1", r.Flagged());
            // The admission number is "ADM" plus the RSS number, as Tra builds it.
            Assert.Contains("12;\"RSS1\";\"ADMRSS1\";05M09Z", r.Detail);
            // The number 1234567890123, key 12 and rank 001 are what Fact writes for every
            // invoice, so only the invoice number identifies the second stay.
            Assert.Contains("116;\"FACT00002\";\"1234567890123\";12;\"001\"", r.Detail);
            // no intermediate file is left in the working folder
            Assert.Empty(Directory.GetFiles(e.Dir + "/wks", "*.txt"));
        }

        [Fact]
        public void GetRSF_A_B_I_RoutesEachLine_WithTheNatopOfItsInvoiceOnBAndCLines()
        {
            // GHS 9999 has no tariff line, so stay 2 relies on its FSD line to escape test 11.
            Result r = new Extract(
                Rsa("0000000001", "05M09Z", "1234") + Rsa("0000000002", "05M09Z", "9999") + Rsa("0000000003", "05M09Z", "1234"),
                Fact("FACT00001") + Fact("FACT00002") + Fact("FACT00003") + Fact("FACT00004") + Fact("FACT00005"),
                // stay 1: invoice, credit and invoice again, a GHS line each: balanced (not test 8)
                A("0000000001", "1", "100000") + B("0000000001", "GHS", "100000", "100000", "1234")
                    + A("0000000001", "5", "100000") + B("0000000001", "GHS", "100000", "100000", "1234")
                    + A("0000000001", "1", "100000") + B("0000000001", "GHS", "100000", "100000", "1234")
                    // stay 2: a GHS with no tariff, ACE through its RSF-C FSD line (not test 11)
                    + A("0000000002", "1", "100000") + B("0000000002", "GHS", "100000", "100000", "9999") + C("0000000002", "FSD", "3000", "3000", "200906")
                    // stay 3: end of stay B with no EXB in the RSA (test 20)
                    + A("0000000003", "1", "100000") + B("0000000003", "GHS", "100000", "100000", "1234") + I("0000000003", "B"),
                Tra("0000000001", "RSS1") + Tra("0000000002", "RSS2") + Tra("0000000003", "RSS3")).Run();

            Assert.Equal("20:1", r.Flagged());
            Assert.Contains("20;\"RSS3\";\"ADMRSS3\";05M09Z", r.Detail);
            // The one FSD line is stay 2's C line.
            Assert.Contains("Nombre FSD : 1", r.Synth);
        }

        [Theory]
        [InlineData("rsf.txt", "Fichier de RSF inexistant !")]
        [InlineData("rsa.txt", "Fichier de RSA inexistant !")]
        [InlineData("rsfa.txt", "Fichier RSF A inexistant !")]
        [InlineData("tra.txt", "Fichier de correspondance TRA inexistant !")]
        [InlineData("ref/tarif2010ACE.txt", "Fichier de tarifs inexistant !")]
        public void ProcessControl_StopsOnAMissingFile(string file, string message)
        {
            Extract e = TwoStays();
            // The path joins with '/', which also reaches the ref subfolder.
            File.Delete(e.Dir + "/" + file);

            Exception ex = Assert.Throws<Exception>(() => e.Ctl.ProcessControl());
            Assert.Equal(message, ex.Message);
            Assert.False(File.Exists(e.Dir + "/log/ctl_mt2a.synth.log.txt"));
        }
    }
}
