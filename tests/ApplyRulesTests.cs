/*
 * Runs the rules over three stays built with Base and checks both logs: the counts read from the
 * synthesis log and whole lines of the detail log.
 */
using Xunit;

namespace QUATEVIA.API.PP.MCO.AGRAF.Tests
{
    public class ApplyRulesTests
    {
        [Fact]
        public void ApplyRules_WritesTheCountsAndTheStaysOfBothSections()
        {
            Result r = new Base().Tariffs()
                // inpatient: GHS line billed at 1100,00 where the tariff is 1000,00 (test 12)
                .Stay("0000000001", "05M09Z", "1234").B("0000000001", "GHS", "0110000", "00110000", "1234")
                // clean
                .Stay("0000000002", "05M09Z", "1234").B("0000000002", "GHS", "0100000", "00100000", "1234")
                // ACE: ATU at 25,00 with a base of 50,00 (test 116)
                .Stay("0000000003", "05M09Z", "1234").B("0000000003", "ATU", "0002500", "00005000")
                .Run();

            // Stay 1 bills 1100,00 (PU 0110000, in hundredths) against the 1000,00 tariff of GHS
            // 1234 in May 2009, while stay 2 bills exactly 1000,00 and is expected in no test.
            Assert.Equal(1, r.Count[12]);
            Assert.Equal(0, r.Count[13]);
            Assert.Equal(1, r.Count[116]);
            Assert.Equal("12:1 116:1", r.Flagged());
            // The list form of Assert.Contains needs a detail line equal to this string, not one
            // that merely contains it.
            Assert.Contains("12;\"RSS0000000001\";\"ADM0000000001\";05M09Z", r.Detail);
            Assert.Contains("116;\"F0000000003\";\"1234567890123\";12;\"001\"", r.Detail);
        }
    }
}
