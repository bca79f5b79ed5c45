/*
 * Tests the two journal voucher jobs of poainstructions against reseeded trailer, series counter
 * and series master tables. Reversal reads trailer rows between a start and end JV number, and
 * Blockfinance reads an XML file of service charges. Both take their instruction number from an
 * adjust_near_series counter and are refused when the seriesmst lock settings do not fit the date.
 * Both write a pipe-separated file under a per-instance temporary folder and return its path
 * through an out parameter. Tests check the returned rows, the file's lines, the message in
 * gcErrormessage and that the session's connection field is null afterwards.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.jvforreversalfinance.cs and src/poainstructions.jvforblockfinance.cs
    public class JournalvoucherTests
    {
        /// <summary>
        /// Each test instance gets its own folder name ending in a separator, so runs never share
        /// output files.
        /// </summary>
        private readonly string mcFolder = Path.Combine(Path.GetTempPath(), "poa-jv-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public JournalvoucherTests()
        {
            // The two adjust_near_series counters start at 42 for S1/T1 and 7 for JV001/BLK. The
            // seeded seriesmst row suits the December reversal date, but not the January block
            // date until a test sets lockmonth to 1.
            Db.Exec("DELETE FROM vm$to_instruction_trailer", "DELETE FROM adjust_near_series", "DELETE FROM seriesmst", "DELETE FROM setupparameters",
                "INSERT INTO setupparameters VALUES ('01', '2024-2025', TO_DATE('01-04-2024','dd-mm-yyyy'), TO_DATE('31-03-2025','dd-mm-yyyy'))",
                "INSERT INTO vm$to_instruction_trailer VALUES ('OR1', 'JV002', 'JV001', 'T', '01', 2024, 'Default', 'A', 'C', 'W', 'G', 'G2', 'T', 'TW', 12.5, 99, 1, 0)",
                "INSERT INTO adjust_near_series VALUES ('01', '2024-2025', 'S1', 'T1', 42)",
                "INSERT INTO adjust_near_series VALUES ('01', '2024-2025', 'JV001', 'BLK', 7)",
                "INSERT INTO seriesmst VALUES ('S1', 'JV001', 1, 'M', 12, NULL)");
        }

        /// <summary>
        /// Switches the firm to 01 so the seeded rows, which all use that firm, are found.
        /// </summary>
        private static Ldcommon.ldclasslibrary Session()
        {
            var loLdcommon = Db.Session();
            loLdcommon.gcFirmnumber = "01";
            return loLdcommon;
        }

        /// <summary>
        /// Fixes the date at 10 December 2024 and the series at S1/T1, so numbering starts from the
        /// counter seeded at 42.
        /// </summary>
        private DataTable Reversal(Ldcommon.ldclasslibrary loLdcommon, out string tcFile, string tcStart = "JV001", string tcEnd = "JV002") =>
            new poainstructions().jvforreversalfinance(tcStart, tcEnd, loLdcommon, mcFolder, 1, new DateTime(2024, 12, 10), "S1", "T1", "NSE",
                "N1", "N2", "N3", "N4", out tcFile, "", new Ldmasters.ldclasslibrary());

        [Fact]
        public void Reversal_writes_a_jv_line_per_trailer_row()
        {
            // A second trailer row for firm 02 with quantity 1, so two rows are selected though
            // only one belongs to the session's firm.
            Db.Exec("INSERT INTO vm$to_instruction_trailer VALUES ('OR1', 'JV002', 'JV001', 'T', '02', 2024, 'Default', 'A', 'C', 'W', 'G', 'G2', 'T', 'TW', 1, 1, 1, 0)");
            var loLdcommon = Session();
            DataTable loRows = Reversal(loLdcommon, out string lcFile, "JV000", "JV005");

            Assert.Equal("0128665 Records Selected for processing - 2", loLdcommon.gcErrormessage);
            // Row 1 is the firm 01 row; its number joins the series name with the counter 42,
            // zero-padded to seven digits.
            DataRow loRow = loRows.Rows[1];
            Assert.Equal(new object[] { "RS1   0000042", 12.5m, "Custom", new DateTime(2024, 12, 10), "NSE" },
                new[] { loRow["INSTRUCTION_NUMBER"], loRow["QUANTITY"], loRow["CALL_EXPIRY"], loRow["ENTRY_DATE"], loRow["EXCHANGE_CODE"] });
            Assert.StartsWith(mcFolder + "POATONSE_", lcFile);
            // The file holds a single line, for the firm 01 row only, with the date as dd-MMM-yyyy
            // and the four narration arguments in order.
            Assert.Equal(new[] { "RS1   0000042|10-Dec-2024|NSE|5002|OR1 |||01|12.5|Custom|N1|N2|N3|N4|||||" }, File.ReadAllLines(lcFile));
            Assert.Null(loLdcommon.gcConn);

            // A second run over the default range JV001 to JV002 gets 43, so the first run
            // advanced and saved the counter.
            Reversal(Session(), out lcFile);
            Assert.StartsWith("RS1   0000043|", File.ReadAllText(lcFile));
        }

        [Fact]
        public void Reversal_refuses_bad_ranges_locked_series_and_missing_rows()
        {
            var loLdcommon = Session();
            // An end number below the start is refused and the out file path stays null.
            Assert.Null(Reversal(loLdcommon, out string lcFile, "JV002", "JV001"));
            Assert.Equal("0303410 End JV Number cannot be less than Start JV Number ", loLdcommon.gcErrormessage);
            Assert.Null(lcFile);

            loLdcommon = Session();
            Assert.Null(Reversal(loLdcommon, out _, "JV003", "JV009"));
            Assert.Equal("0275056 No JV's found in the given criteria", loLdcommon.gcErrormessage);

            // Each change below stays in place for the remaining cases, so the lock cases also run
            // with no adjust_near_series rows.
            Db.Exec("DELETE FROM adjust_near_series");
            loLdcommon = Session();
            Assert.Null(Reversal(loLdcommon, out _));
            Assert.Equal("0277266 No JV's Were found in the given criteria ", loLdcommon.gcErrormessage);

            // With lock month 11, the December date falls in a locked series.
            Db.Exec("UPDATE seriesmst SET lockmonth = 11");
            loLdcommon = Session();
            Assert.Null(Reversal(loLdcommon, out _));
            Assert.Equal("0274837 Cannot pass a JV in a locked series ", loLdcommon.gcErrormessage);

            // A date lock of 9 December lies before the 10 December date and is reported under its
            // own message code.
            Db.Exec("UPDATE seriesmst SET datelock = 'D', lockdate = TO_DATE('09-12-2024','dd-mm-yyyy')");
            loLdcommon = Session();
            Assert.Null(Reversal(loLdcommon, out _));
            Assert.Equal("0274951 Cannot pass a JV in a locked series ", loLdcommon.gcErrormessage);

            loLdcommon = Db.ClosedSession();
            Assert.Null(Reversal(loLdcommon, out _));
            Assert.Equal("0122 Connection Not Open", loLdcommon.gcErrormessage);
        }

        /// <summary>
        /// Three rows: two for party P1 and one for P2, all with the same service amount, service
        /// tax and narration code N1.
        /// </summary>
        private static string Blockfile(double tnService) =>
            Db.Xmlfile("origin,service_amount:Double,service_tax:Double,block_quantity:Double,narrow_code",
                new object[] { "P1", tnService, 18, 100, "N1" }, new object[] { "P1", tnService, 18, 100, "N1" }, new object[] { "P2", tnService, 18, 100, "N1" });

        /// <summary>
        /// Uses 15 January 2024, series JV001 and type BLK, so numbering comes from the counter
        /// seeded at 7. The debit account and output folder can be swapped per case.
        /// </summary>
        private DataTable Blockfinance(Ldcommon.ldclasslibrary loLdcommon, string tcFile, out string tcOutput, string tcDebitac = "D001", string tcFolder = null) =>
            new poainstructions().jvforblockfinance(loLdcommon, tcFile, tcFolder ?? mcFolder, 1, new DateTime(2024, 1, 15), "JV001", "BLK", "NSE",
                "", "", "", "", tcDebitac, out tcOutput, "", new Ldmasters.ldclasslibrary());

        [Fact]
        public void Blockfinance_writes_a_debit_and_a_credit_per_party()
        {
            // The January date is accepted only once the series lock month is set to 1.
            Db.Exec("UPDATE seriesmst SET lockmonth = 1");
            var loLdcommon = Session();
            DataTable loRows = Blockfinance(loLdcommon, Blockfile(2), out string lcFile);

            Assert.EndsWith("No. of vouchers 4", loLdcommon.gcErrormessage);
            Assert.Equal(4, loRows.Rows.Count);
            Assert.All(loRows.Rows.Cast<DataRow>(), o => Assert.Equal("RJV0010000007", o["INSTRUCTION_NUMBER"]));
            // Each file row is worth 36 here, so P1's two rows merge into one pair of 72 and P2's
            // single row gives 36. Each pair is a line on D001 followed by one for the party.
            Assert.Equal(new[] { 72m, 72m, 36m, 36m }, loRows.Rows.Cast<DataRow>().Select(o => (decimal)o["QUANTITY"]));
            Assert.Equal(new[] { "D001", "P1", "D001", "P2" }, loRows.Rows.Cast<DataRow>().Select(o => (string)o["FIRM_NUMBER"]));
            Assert.Equal(new[] { "Default", "Custom", "Default", "Custom" }, loRows.Rows.Cast<DataRow>().Select(o => (string)o["CALL_EXPIRY"]));
            string[] laLines = File.ReadAllLines(lcFile);
            Assert.Equal(4, laLines.Length);
            // All four lines share the one number taken from counter 7, and the first file line is
            // the D001 line with narration code N1.
            Assert.Equal("RJV0010000007|15-Jan-2024|NSE|5002|N1 |||D001|72|Default|||||||||", laLines[0]);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Blockfinance_refuses_locked_series_missing_file_zero_service_and_no_debit_account()
        {
            var loLdcommon = Session();
            // The seeded lock month does not match January, so the call is refused.
            Assert.Null(Blockfinance(loLdcommon, Blockfile(2), out _));
            Assert.Equal("Series Month and Selected month should be same.", loLdcommon.gcErrormessage);

            Db.Exec("UPDATE seriesmst SET lockmonth = 1");
            loLdcommon = Session();
            Assert.Null(Blockfinance(loLdcommon, "/tmp/no-such-block.xml", out _));
            Assert.Equal("Please select valid Xml file (/tmp/no-such-block.xml)", loLdcommon.gcErrormessage);

            loLdcommon = Session();
            // A folder under /dev/null cannot be created, so the directory step fails.
            Assert.Null(Blockfinance(loLdcommon, Blockfile(2), out _, tcFolder: "/dev/null/poa/"));
            Assert.StartsWith("Unable to create directory /dev/null/poa/", loLdcommon.gcErrormessage);

            loLdcommon = Session();
            // A zero service amount is refused, and the connection field is still cleared
            // afterwards.
            Assert.Null(Blockfinance(loLdcommon, Blockfile(0), out _));
            Assert.Equal("Invalid Service Amount.", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            loLdcommon = Session();
            // An empty debit account is reported with the bank type message.
            Assert.Null(Blockfinance(loLdcommon, Blockfile(2), out _, ""));
            Assert.Equal("Debit Account should not be bank type.", loLdcommon.gcErrormessage);
        }
    }
}
