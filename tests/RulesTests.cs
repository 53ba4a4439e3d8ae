/*
 * Each fact builds stays with Base, runs the rules once and compares the synthesis counts, and
 * some detail lines, with the tests the stays are built to trip. PU and MNT_BR are in hundredths,
 * so 0110000 is 1100,00. Flagged lists only non-zero counts, so asserting it also asserts that
 * every other test found nothing.
 */
using Xunit;

namespace QUATEVIA.API.PP.MCO.AGRAF.Tests
{
    // The rules of MCOPriRules, through ApplyRules on tables loaded as the ApplyRules job test does
    public class RulesTests
    {
        [Fact]
        public void PreprocessACE_MovesAceStaysOutOfTheInpatientTests_ButNotAnFsdStayBeforeJune2009()
        {
            Result r = new Base().Tariffs()
                .Stay("0000000001", "05M09Z", "1234").B("0000000001", "ATU", "0002500", "00002500").B("0000000001", "PJ", "0", "0")
                .Stay("0000000002", "05M09Z", "1234").B("0000000002", "FSD", "0003000", "00003000", yyyymm: "200905").B("0000000002", "PJ", "0", "0")
                .Stay("0000000003", "05M09Z", "1234").B("0000000003", "FSD", "0003000", "00003000", yyyymm: "200906").B("0000000003", "PJ", "0", "0")
                .Run();

            // the PJ line is seen by test 5 only on the inpatient stay, by test 105 on the two ACE stays
            Assert.Equal("5:1 105:2", r.Flagged());
            // Joining the lines turns this into a substring check over the whole log, where the
            // list form needs an equal line.
            Assert.Contains("5;\"RSS0000000002\"", string.Join("\n", r.Detail));
            // Only stay 3's FSD, dated 200906, is expected in this count; stay 2's, dated 200905,
            // leaves that stay among the inpatient ones.
            Assert.Contains("Nombre FSD : 1", r.Synth);
        }

        [Fact]
        public void Test8_FlagsACreditWithNoInvoiceOfTheSameAmount()
        {
            Base b = new Base().Tariffs();
            // Each stay gets its first invoice of 100000, a credit (NATOP 5) and a new invoice of
            // 100000; stay 1's credit of 100000 matches an invoice, stay 2's 90000 matches none,
            // so only stay 2 is expected in test 8.
            foreach (string seq in new[] { "0000000001", "0000000002" })
                b.Stay(seq, "05M09Z", "1234").B(seq, "GHS", "0100000", "00100000", "1234")
                    .Invoice(seq + "c", seq, "5", seq == "0000000001" ? "100000" : "90000").B(seq, "GHS", "0100000", "00100000", "1234", natop: "5", index: seq + "c")
                    .Invoice(seq + "r", seq, "1", "100000").B(seq, "GHS", "0100000", "00100000", "1234", index: seq + "r");

            Result r = b.Run();

            Assert.Equal("8:1", r.Flagged());
            Assert.Contains("8;\"RSS0000000002\";\"ADM0000000002\";05M09Z", r.Detail);
        }

        [Fact]
        public void Tests11To13_UseTheTariffOfTheDischargeDate_AndKeepALowerTestFirst()
        {
            Result r = new Base().Tariffs()
                // before March 2010 the tariff is 1000,00, from March 2010 1100,00
                .Stay("0000000001", "05M09Z", "1234", "201002").B("0000000001", "GHS", "0110000", "00110000", "1234")
                .Stay("0000000002", "05M09Z", "1234", "201003").B("0000000002", "GHS", "0110000", "00110000", "1234")
                .Stay("0000000003", "05M09Z", "1234", "201003").B("0000000003", "GHS", "0100000", "00100000", "1234")
                // base 1200,00 for 1000,00 x 1,07 (test 13), and 1070,00 that passes
                .Stay("0000000004", "05M09Z", "1234", "200912").B("0000000004", "GHS", "0100000", "00120000", "1234", coefMco: "10700")
                .Stay("0000000005", "05M09Z", "1234", "200912").B("0000000005", "GHS", "0100000", "00107000", "1234", coefMco: "10700")
                // a GHS with no tariff (test 11)
                .Stay("0000000006", "05M09Z", "9999", "201004").B("0000000006", "GHS", "0100000", "00100000", "9999")
                // test 5 before 11, test 12 before 13
                .Stay("0000000007", "05M09Z", "9999").B("0000000007", "GHS", "0100000", "00100000", "9999").B("0000000007", "PJ", "0", "0")
                .Stay("0000000008", "05M09Z", "1234").B("0000000008", "GHS", "0110000", "00200000", "1234")
                .Run();

            // 12:3 is stays 1 (1100,00 against 1000,00 before March 2010), 3 (1000,00 against
            // 1100,00 from March 2010) and 8, whose base of 2000,00 would also fail test 13 but is
            // counted only in 12; stay 2 passes at 1100,00, stay 4's 1200,00 against 1000,00 x
            // 1,07 = 1070,00 gives 13, stay 6 gives 11, and stay 7's PJ line puts it in test 5
            // instead of 11.
            Assert.Equal("5:1 11:1 12:3 13:1", r.Flagged());
            Assert.Contains("13;\"RSS0000000004\";\"ADM0000000004\";05M09Z", r.Detail);
            Assert.Contains("5;\"RSS0000000007\";\"ADM0000000007\";05M09Z", r.Detail);
        }

        [Fact]
        public void ExbTests16To20_CheckTheBaseOfEachSejxinfFormula()
        {
            // EXB tariff of GHS 1234: 1000,00, flat 200,00, 40,00 a day
            Result r = new Base().Tariffs()
                // SEJXINF 1: 1000 - 200 = 800 expected, 900 billed; end of stay B (16), A (18)
                .Stay("0000000001", "05M09Z", "1234", sejxinf: "1").B("0000000001", "GHS", "0100000", "00090000", "1234").Row("INFO_RSFI", "0000000001", "0000000001", "001", "B")
                .Stay("0000000002", "05M09Z", "1234", sejxinf: "1").B("0000000002", "GHS", "0100000", "00090000", "1234").Row("INFO_RSFI", "0000000002", "0000000002", "001", "A")
                // SEJXINF 2: 1000 - 25/10 x 40 = 900 expected and billed
                .Stay("0000000003", "05M09Z", "1234", sejxinf: "2", nbexb: "25").B("0000000003", "GHS", "0100000", "00090000", "1234").Row("INFO_RSFI", "0000000003", "0000000003", "001", "A")
                // no EXB in the RSA, end of stay B (20)
                .Stay("0000000004", "05M09Z", "1234").B("0000000004", "GHS", "0100000", "00100000", "1234").Row("INFO_RSFI", "0000000004", "0000000004", "001", "B")
                .Run();

            // Stay 3 passes because its 900,00 billed equals its expected base; each INFO_RSFI row
            // takes the stay number as NOINDEX, the index of the invoice Stay creates.
            Assert.Equal("16:1 18:1 20:1", r.Flagged());
            Assert.Contains("16;\"RSS0000000001\";\"ADM0000000001\";05M09Z", r.Detail);
            Assert.Contains("18;\"RSS0000000002\";\"ADM0000000002\";05M09Z", r.Detail);
        }

        [Fact]
        public void Test911_FlagsSeveralGhsLinesAnd14Z08ZStays_ButNotAStayWithACreditNorTheGhmOfChiresth()
        {
            Base b = new Base().Tariffs();
            foreach (string seq in new[] { "0000000001", "0000000002", "0000000003" })
                b.Stay(seq, seq == "0000000003" ? "09Z02Z" : "05M09Z", "5301")
                    .B(seq, "GHS", "0100000", "00100000", "5301").B(seq, "GHS", "0100000", "00100000", "5302");
            // Stay 2's extra invoice is a credit (NATOP 5) with no RSF-B line, and stay 3 has GHM
            // 09Z02Z; these are the two stays the test name leaves out, so the count of 2 is stays
            // 1 and 4.
            b.Invoice("0000000002c", "0000000002", "5", "100000");
            // a 14Z08Z stay with a single GHS line
            b.Stay("0000000004", "14Z08Z", "5301").B("0000000004", "GHS", "0100000", "00100000", "5301");

            Result r = b.Run();

            // Only test 911's count is checked, so other tests these stays trip leave the result
            // unchanged.
            Assert.Equal(2, r.Count[911]);
            Assert.Contains("911;\"F0000000001\";\"1234567890123\";12;\"001\"", r.Detail);
        }

        [Fact]
        public void Tests104To106_KeepTheFirstAceTestThatFlagsAStay()
        {
            Result r = new Base().Tariffs()
                .Stay("0000000001", "05M09Z", "1234").B("0000000001", "ATU", "0002500", "00002500").B("0000000001", "ATU", "0002500", "00002500")
                .Stay("0000000002", "05M09Z", "1234").B("0000000002", "ATU", "0002500", "00002500").B("0000000002", "PJ", "0", "0")
                .Stay("0000000003", "05M09Z", "1234").B("0000000003", "ATU", "0002500", "00002500").B("0000000003", "FFM", "0002500", "00002500")
                // duplicates (104) with a bad code (105) or with ATU and FFM (106)
                .Stay("0000000004", "05M09Z", "1234").B("0000000004", "ATU", "0002500", "00002500").B("0000000004", "ATU", "0002500", "00002500").B("0000000004", "PJ", "0", "0")
                .Stay("0000000005", "05M09Z", "1234").B("0000000005", "FFM", "0002500", "00002500").B("0000000005", "FFM", "0002500", "00002500").B("0000000005", "ATU", "0002500", "00002500")
                .Run();

            // 104:3 is stays 1, 4 and 5, whose duplicated lines are counted there rather than in
            // 105 or 106; 105 is stay 2's PJ line and 106 is stay 3's ATU with FFM.
            Assert.Equal("104:3 105:1 106:1", r.Flagged());
        }

        [Fact]
        public void Tests107_115_116_CheckTheFfmPriceBoundsAndTheBaseWithOrWithoutCoefMco()
        {
            Result r = new Base().Tariffs()
                // FFM at 25,00: 0,92 and 1,43 times the tariff are flagged, 0,93 and 1,428 pass
                .Stay("0000000001", "05M09Z", "1234").B("0000000001", "FFM", "0002300", "00002300")
                .Stay("0000000002", "05M09Z", "1234").B("0000000002", "FFM", "0002325", "00002325")
                .Stay("0000000003", "05M09Z", "1234", "201005").B("0000000003", "FFM", "0003575", "00003575", yyyymm: "201005")
                .Stay("0000000004", "05M09Z", "1234", "201005").B("0000000004", "FFM", "0003570", "00003570", yyyymm: "201005")
                // FFM base with COEF_MCO 1,07 (or 0, read as 1), ATU base without it
                .Stay("0000000005", "05M09Z", "1234").B("0000000005", "FFM", "0002500", "00002675", coefMco: "10700")
                .Stay("0000000006", "05M09Z", "1234").B("0000000006", "FFM", "0002500", "00002500", coefMco: "10700")
                .Stay("0000000007", "05M09Z", "1234").B("0000000007", "FFM", "0002500", "00002500", coefMco: "00000")
                .Stay("0000000008", "05M09Z", "1234").B("0000000008", "ATU", "0002500", "00002500", coefMco: "10700")
                .Stay("0000000009", "05M09Z", "1234").B("0000000009", "ATU", "0002500", "00002675", coefMco: "10700")
                .Run();

            // Against 25,00, 23,00 is 0,92 times and 35,75 is 1,43 times, flagged by 107 (stays 1
            // and 3), while 23,25 and 35,70 pass. Stay 6's FFM base of 25,00 lacks the 1,07 (26,75
            // expected) and gives 115, stay 7's COEF_MCO of 0 counts as 1, and stay 9's ATU base
            // of 26,75 applies a coefficient ATU doesn't take, giving 116.
            Assert.Equal("107:2 115:1 116:1", r.Flagged());
            Assert.Contains("115;\"F0000000006\";\"1234567890123\";12;\"001\"", r.Detail);
            Assert.Contains("116;\"F0000000009\";\"1234567890123\";12;\"001\"", r.Detail);
        }

        [Theory]
        [InlineData("750000001", "0002675")]   // 25,00 x 1,07
        [InlineData("970400001", "0003250")]   // 25,00 x 1,3
        public void Test108_TakesTheGeographicCoefficientFromTheFinessPrefix(string finess, string atuPrice)
        {
            // Finess comes before Stay, which reads it. Stay 1 is priced at 25,00 times the
            // coefficient of that FINESS prefix, and stay 2's 26,00 matches neither 26,75 nor
            // 32,50, so it is the only stay flagged for both values.
            Result r = new Base().Finess(finess).Tariffs()
                .Stay("0000000001", "05M09Z", "1234").B("0000000001", "ATU", atuPrice, "0" + atuPrice)
                .Stay("0000000002", "05M09Z", "1234").B("0000000002", "ATU", "0002600", "00002600")
                .Run();

            Assert.Equal("108:1", r.Flagged());
            Assert.Contains("108;\"F0000000002\";\"1234567890123\";12;\"001\"", r.Detail);
        }
    }
}
