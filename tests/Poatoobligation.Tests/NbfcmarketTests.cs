/*
 * Tests poainstructions.NbfcPoatomarketinstruction against a database that the constructor wipes
 * and reseeds before each test. Every fact starts from one active party P1 whose settlement line
 * holds 100 units of one ISIN. The private Instructions helper fixes most arguments and leaves
 * open only the response file, depository, DP id, cash settlement, a year offset on the execution
 * date and one switch value. Each test takes a fresh session from Db.Session and calls the helper.
 * It then checks the returned table, or null on refusal, and the text the method leaves in
 * gcErrormessage.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.NbfcPoatomarketinstruction.cs
    public class NbfcmarketTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so this reset runs before every test and rows
        /// added by one test cannot reach the next. The seeded rows share keys so that they join:
        /// DP 12345678, firm 001, cash settlement 2024123 and year 2024-2025.
        /// </summary>
        public NbfcmarketTests()
        {
            Db.Exec("DELETE FROM sett_dp", "DELETE FROM sett_party", "DELETE FROM sett_mast", "DELETE FROM sett_trn", "DELETE FROM sett_settlement",
                "DELETE FROM typemaster", "DELETE FROM setupparameters",
                "INSERT INTO sett_dp (dpid, usercode, cmbpid) VALUES ('12345678', 'U1', 'CM1')",
                "INSERT INTO sett_party (party_code, firmnumber, dpid, active, trade_date, poa, acno, panno, aaccno) "
                    + "VALUES ('P1', '001', '12345678', 'Y', TO_DATE('01-12-2024','dd-mm-yyyy'), 'Y', '00000001', 'ABCDE1234F', 'AA1')",
                "INSERT INTO sett_mast VALUES ('T', 'BR1', 'S', '1', 'P1', '001', 'D', 'D', '2024-2025', '2024123')",
                "INSERT INTO sett_trn VALUES ('S', '1', 'P1', 100, 10, 'INE002A01018')",
                "INSERT INTO sett_settlement VALUES ('2024123')",
                "INSERT INTO typemaster VALUES (6, '001', '2024-2025')",
                "INSERT INTO setupparameters VALUES ('001', '2024-2025', TO_DATE('01-04-2024','dd-mm-yyyy'), TO_DATE('31-03-2025','dd-mm-yyyy'))");
        }

        /// <summary>
        /// The execution date is 10 Dec 2024 plus tnYearsahead years. With 0 it falls inside the
        /// seeded 01-04-2024 to 31-03-2025 setup window; with 1 it becomes 10 Dec 2025 and falls
        /// outside. tnSwitches goes into four integer parameters at once, so a test can only flip
        /// them together. With the empty tcResponsefile default, the first test gets the full 100
        /// quantity.
        /// </summary>
        private static DataTable Instructions(Ldcommon.ldclasslibrary loLdcommon, string tcResponsefile = "", string tcDepository = "CDSL",
            string tcDpid = "12345678", string tcCash = "2024123", int tnYearsahead = 0, int tnSwitches = 0) =>
            new poainstructions().NbfcPoatomarketinstruction(1, tcCash, "2024124", "2024125", new DateTime(2024, 12, 10), tcDpid, tnSwitches, tcDepository, "", "",
                new DateTime(2024, 12, 10).AddYears(tnYearsahead), loLdcommon, 1, "001", tnSwitches, tnSwitches, new LdAddon.ldclasslibrary(), new Ldmasters.ldclasslibrary(),
                tnSwitches, 0, tcResponsefile);

        [Fact]
        public void Nbfcmarket_lists_the_instructions_of_the_settlements()
        {
            // Adds a second party on a DP with no sett_dp row, with its own 50-unit line in the
            // same settlement. The assertions only pin the first row, P1's 100-unit line.
            Db.Exec("INSERT INTO sett_party (party_code, firmnumber, dpid, active, trade_date, poa, acno) VALUES ('P2', '001', '99887766', 'Y', TO_DATE('01-12-2024','dd-mm-yyyy'), 'Y', '00000002')",
                "INSERT INTO sett_mast VALUES ('T', 'BR1', 'S', '2', 'P2', '001', 'D', 'D', '2024-2025', '2024123')",
                "INSERT INTO sett_trn VALUES ('S', '2', 'P2', 50, 10, 'INE002A01018')");
            var loLdcommon = Db.Session();
            DataTable loRows = Instructions(loLdcommon);

            // A successful run leaves "Ok1" in gcErrormessage rather than clearing it.
            Assert.Equal("Ok1", loLdcommon.gcErrormessage);
            Assert.Equal(100m, Convert.ToDecimal(loRows.Rows[0]["INSTQTY"]));
            // FILES_RECORDS is a single-quoted, JSON-like block built from the seed: ISIN,
            // quantity 100, DpID from the sett_dp usercode U1, ClientID from the DP id and
            // AccountNo from the party acno. Only its start and end are pinned, so the text from
            // Brokercode to DownloadID is left open.
            Assert.StartsWith("{'Productdata':  [ {'CompanyISIN':'INE002A01018','Quantity':'100', 'DpID':'U1', 'ClientID':'12345678','AccountNo':'00000001', 'Brokercode':",
                (string)loRows.Rows[0]["FILES_RECORDS"]);
            Assert.EndsWith("','DownloadID':'NSDLCORPORATEINSTRUCTIONS'} ] }", (string)loRows.Rows[0]["FILES_RECORDS"]);
            // This method must leave the session connection closed, while the other methods tested
            // here leave gcConn null.
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }

        [Fact]
        public void Nbfcmarket_layout_switches_and_branch_rights_keep_the_block_valid()
        {
            var loLdcommon = Db.Session();
            // Setting all four switches to 1 must still yield exactly one row for P1.
            Assert.Single(Instructions(loLdcommon, tnSwitches: 1).Rows);

            // The party now carries branch BR1. A session with gnSubho 1 and BR1 in gaSubbranchho,
            // which ends with an empty entry, still sees the row. A plain gcBranchcode of BR2
            // hides it, so the method returns null with "No Data Available".
            Db.Exec("UPDATE sett_party SET branch = 'BR1', branch_cd = 'BR1'");
            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "C1";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "BR2", "BR1", "" };
            Assert.Single(Instructions(loLdcommon).Rows);

            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "C1";
            loLdcommon.gcBranchcode = "BR2";
            Assert.Null(Instructions(loLdcommon));
            Assert.Equal("No Data Available", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Nbfcmarket_caps_quantities_by_the_response_file()
        {
            // A GUID in the name keeps concurrent runs from sharing a file. The response line has
            // ten pipe-separated fields. The third is the ISIN, the fifth is the seeded DP id
            // followed by the account number, and the seventh is the quantity 60.
            string lcFile = Path.Combine(Path.GetTempPath(), "poa-response-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(lcFile, new[] { "header", "x|x|INE002A01018|x|1234567800000001|BR1|60|x|0|x" });
            // A matching ISIN caps P1's 100 units down to the file's 60.
            Assert.Equal(60m, Convert.ToDecimal(Instructions(Db.Session(), lcFile).Rows[0]["INSTQTY"]));

            // When the file lists only another ISIN, the quantity drops to 0 instead of keeping
            // the full 100.
            File.WriteAllLines(lcFile, new[] { "header", "x|x|INE999Z01019|x|1234567800000001|BR1|60|x|0|x" });
            Assert.Equal(0m, Convert.ToDecimal(Instructions(Db.Session(), lcFile).Rows[0]["INSTQTY"]));

            // Only nine fields: the field count is checked, and the whole call is refused with the
            // service-provider message.
            File.WriteAllLines(lcFile, new[] { "header", "x|x|INE002A01018|x|1234567800000001|BR1|60|x|0" });
            var loLdcommon = Db.Session();
            Assert.Null(Instructions(loLdcommon, lcFile));
            Assert.Equal("File transaction data length is changed, please check with your service provider.", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Nbfcmarket_refuses_bad_depository_dp_date_and_settlement()
        {
            // Each refusal uses a new session, so a message left by one call cannot pass the next
            // assertion.
            var loLdcommon = Db.Session();
            Assert.Null(Instructions(loLdcommon, tcDepository: "XYZ"));
            Assert.Equal("Depository type should be CDSL or NSDL", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            Assert.Null(Instructions(loLdcommon, tcDpid: ""));
            Assert.Equal("DPID is Blank.", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            Assert.Null(Instructions(loLdcommon, tcDpid: "87654321"));
            Assert.Equal("DPid record not found. DPID : 87654321", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            // A one-year offset moves the execution date to 10 Dec 2025, outside the setup year.
            Assert.Null(Instructions(loLdcommon, tnYearsahead: 1));
            Assert.StartsWith("Execution date is not in(", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            Assert.Null(Instructions(loLdcommon, tcCash: ""));
            Assert.StartsWith("Cash settlement transaction data is not available", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            // A settlement with no matching rows gives "No Data Available", not the
            // blank-settlement message above.
            Assert.Null(Instructions(loLdcommon, tcCash: "2024999"));
            Assert.Equal("No Data Available", loLdcommon.gcErrormessage);
        }
    }
}
