/*
 * Exercises the beneficiary POA instruction listing against a database that is reset before each
 * test. The constructor clears the tables the call reads and seeds one firm, one year, one
 * account, one scrip, one depository code window and one pending instruction row. Each test builds
 * a head-office session and calls poatobeninstruction through the Instructions helper, with most
 * arguments fixed. It then checks the returned rows and the message the call leaves in
 * gcErrormessage. Refusals are expected as a null table plus a message, and successful calls are
 * expected to leave the session's connection closed.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.poatobeninstruction.cs
    public class BeninstructionTests
    {
        /// <summary>
        /// Expected ACTIVECODE of the seeded pending line, slash-joined from seeded values such as
        /// the ISIN, dppcode, custodian short name and can. The same value is expected whether the
        /// line comes from the table or from an import file.
        /// </summary>
        private const string Activecode = "INVHLD/INE002A01018/2100/DPP1/CUST/Y/CAN1/12";

        public BeninstructionTests()
        {
            // The depository code window runs from yesterday to tomorrow and the scrip date sits
            // 30 days ahead, both counted from SYSDATE, so the seed stays valid on any day. The
            // financial year is fixed at April 2024 to March 2025.
            Db.Exec("DELETE FROM sett_dp", "DELETE FROM setupparameters", "DELETE FROM tbaccounts", "DELETE FROM tbscripdetails", "DELETE FROM tbdepositorycodes",
                "DELETE FROM tbinstruction", "DELETE FROM temp_poainstruction",
                "INSERT INTO sett_dp (dpid) VALUES ('IN300001')",
                "INSERT INTO setupparameters VALUES ('001', '2024-2025', TO_DATE('01-04-2024','dd-mm-yyyy'), TO_DATE('31-03-2025','dd-mm-yyyy'))",
                "INSERT INTO tbaccounts (acctcode, mapallowed) VALUES ('B01C0001', 'A')",
                "INSERT INTO tbscripdetails VALUES ('INE002A01018', '001', '2024-2025', 'N', TRUNC(SYSDATE) + 30)",
                "INSERT INTO tbdepositorycodes VALUES (1, TRUNC(SYSDATE) - 1, TRUNC(SYSDATE) + 1, '001', '2024-2025')",
                "INSERT INTO tbinstruction (threetoseven, seven, eight, nineteen, sixteen, hodpid, seventeen, hoclientid, hosettdate, dateandtimestamp, apdpid, "
                    + "apclientid, exchange, currency, search, branchcode, branch, shareholderdescendingorder, offmktsales, offmktbuy, cdslrefnumber, scripname, "
                    + "shareholdercategory, a3, a11d4, a17, acctcode, dppcode, rowit, peakhigh, balrpt, cfiid, balshare, custodianshortname, panupdate, can) VALUES "
                    + "('1000', 'INE002A01018', 'INE002A01018', 'CPSTRD', 'IN300001', 'IN300001', '10001234', '10001234', TO_DATE('10-04-2024','dd-mm-yyyy'), "
                    + "TO_DATE('10-04-2024','dd-mm-yyyy'), 'IN301111', 'DELIVERY', 'NSE', 'CM', 'SRCH', 'B01', 'B01', '1', 100, 0, 'X1', 'RELIANCE', 'IND', 'NA', "
                    + "'0000', '001', 'B01C0001', 'DPP1', '001', NULL, 5, 'NA', 100, 'CUST', 'Y', 'CAN1')");
        }

        /// <summary>
        /// Lets each test vary only the layout flag, import path, depository, DP id, physical flag
        /// and how many years past 10 December 2024 the date moves. The default import path names a
        /// file that does not exist, so the lines come from the seeded table.
        /// </summary>
        private static DataTable Instructions(Ldcommon.ldclasslibrary loLdcommon, int tnAngle, string tcImportfile = "/tmp/no-such-import.xml",
            string tcDepository = "NSDL", string tcDpid = "IN300001", int tnYearsahead = 0, string tcPhysical = "P") =>
            new poainstructions().poatobeninstruction(1, new DateTime(2024, 4, 15), tcDpid, tcDepository, "", new DateTime(2024, 12, 10).AddYears(tnYearsahead), loLdcommon,
                new LdAddon.ldclasslibrary(), new Ldmasters.ldclasslibrary(), 0, 0, "IN309999", "12345678", new DateTime(2024, 4, 15), new DateTime(2024, 4, 15),
                "NSE", "CM", 0, 0, 0, tnAngle, tcImportfile, 0, "N,T", tcPhysical, "D", 0);

        /// <summary>
        /// Returns a session whose branch id is 000 in place of the HO that Db.Session sets.
        /// </summary>
        private static Ldcommon.ldclasslibrary Headoffice()
        {
            var loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "000";
            return loLdcommon;
        }

        [Fact]
        public void Beninstruction_lists_the_pending_lines_in_both_layouts()
        {
            // Both values of the layout flag must give the same single pending line. A fresh
            // session is made for each pass because the call closes the connection it was given.
            foreach (int lnAngle in new[] { 1, 0 })
            {
                var loLdcommon = Headoffice();
                DataTable loRows = Instructions(loLdcommon, lnAngle);

                Assert.Equal("OK! Records Found : 1", loLdcommon.gcErrormessage);
                Assert.Equal(Activecode, loRows.Rows[0]["ACTIVECODE"]);
                Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
            }

            var loSession = Headoffice();
            // An empty physical flag still lists the one pending line.
            Assert.Single(Instructions(loSession, 0, tcPhysical: "").Rows);
        }

        [Fact]
        public void Beninstruction_takes_the_lines_of_an_import_file()
        {
            // The account number is the DP id IN300001 followed by the client id 10001234. The
            // second assertion checks that the call split it back into those two parts in
            // temp_poainstruction.
            string lcFile = Db.Xmlfile("isin,benaccountnumber,backofficeid,balshare:Double", new object[] { "INE002A01018", "IN30000110001234", "C0001", 100 });
            var loLdcommon = Headoffice();
            DataTable loRows = Instructions(loLdcommon, 1, lcFile);

            Assert.Equal(Activecode, loRows.Rows[0]["ACTIVECODE"]);
            Assert.Equal("IN300001|10001234", Db.Query("SELECT hodpid || '|' || hoclientid FROM temp_poainstruction").Rows[0][0]);

            // A second run over the same file still returns one row, so the earlier import adds no
            // duplicate line.
            Assert.Single(Instructions(Headoffice(), 1, lcFile).Rows);
        }

        [Fact]
        public void Beninstruction_refuses_bad_depository_dp_date_and_missing_codes()
        {
            var loLdcommon = Headoffice();
            Assert.Null(Instructions(loLdcommon, 1, tcDepository: "XXX"));
            Assert.Equal("Invalid depository selection.", loLdcommon.gcErrormessage);

            loLdcommon = Headoffice();
            Assert.Null(Instructions(loLdcommon, 1, tcDpid: ""));
            Assert.Equal("Please select dp!", loLdcommon.gcErrormessage);

            loLdcommon = Headoffice();
            Assert.Null(Instructions(loLdcommon, 1, tcDpid: "IN309999"));
            Assert.Equal("Invalid instruction dp IN309999 selection, try again!", loLdcommon.gcErrormessage);

            loLdcommon = Headoffice();
            // One year ahead moves the date to 10 December 2025, past the seeded year end of 31
            // March 2025.
            Assert.Null(Instructions(loLdcommon, 1, tnYearsahead: 1));
            Assert.StartsWith("Date beyond financial year range, ensure ", loLdcommon.gcErrormessage);

            // The deletions below stay in place for the rest of the test, so the empty-scrip case
            // runs with both tables empty.
            Db.Exec("DELETE FROM tbdepositorycodes");
            loLdcommon = Headoffice();
            Assert.Null(Instructions(loLdcommon, 0));
            Assert.Equal("No data in tbdepositorycodes", loLdcommon.gcErrormessage);

            Db.Exec("DELETE FROM tbscripdetails");
            loLdcommon = Headoffice();
            Assert.Null(Instructions(loLdcommon, 0));
            Assert.Equal("No data!", loLdcommon.gcErrormessage);

            // A session whose connection was opened and then closed must be refused with the
            // connection message.
            loLdcommon = Db.ClosedSession();
            Assert.Null(Instructions(loLdcommon, 1));
            Assert.Equal("Error in opening backend connection, try again.", loLdcommon.gcErrormessage);
        }
    }
}
