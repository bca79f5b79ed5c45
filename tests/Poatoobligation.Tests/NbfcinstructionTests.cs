/*
 * Tests two instruction listings of poainstructions on one shared seed. The off-market to
 * beneficiary listing picks 548 instructions from instrmaster for a DP and beneficiary account.
 * The NBFC listing picks beneficiaries from benmaster and primaryholdermaster that have free
 * balance. Each test makes a firm 01 session with a chosen branch id, sometimes adds sub-branch,
 * dealer or family filters, and checks the rows or the null result and the message in
 * gcErrormessage. The financial year runs from 400 days before to 30 days after SYSDATE, so today
 * always falls inside it.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.poaofftobeninstruction.cs and src/poainstructions.poatonbfcinstruction.cs
    public class NbfcinstructionTests
    {
        public NbfcinstructionTests()
        {
            // benmaster gets two rows. One matches the BEN1/BACC1 beneficiary for the off-market
            // listing; the other is applicant 10000001 on DP IN300001 with boid H2X and family F1,
            // linked by REF1 to a holder row with balance 100 for the NBFC listing.
            Db.Exec("DELETE FROM instrmaster", "DELETE FROM clmaster", "DELETE FROM dpmaster", "DELETE FROM famaster", "DELETE FROM ldparameterrange",
                "DELETE FROM sett_dp", "DELETE FROM benmaster", "DELETE FROM primaryholdermaster", "DELETE FROM settlementmaster", "DELETE FROM setupparameters",
                "INSERT INTO setupparameters VALUES ('01', '2024-2025', TRUNC(SYSDATE) - 400, TRUNC(SYSDATE) + 30)",
                "INSERT INTO instrmaster (firmnumber, stdcode, campi, campl, campp, dpid, dpcode, campr, campv, campk, securdesc, bencode, benid, benaccno, "
                    + "cdslsecu, clientid, campa, campb, exchange, depository, branchid) VALUES ('01', '548', 'INE001', 'L1', 150, 'IN300', 'DPC1', 7, 10, 'K1', "
                    + "'ACME LTD', 'BC', 'BEN1', 'BACC1', 'SF01', 'CL1', 'FAM1', SYSDATE, '01', 'NSDL', 'BR01')",
                "INSERT INTO clmaster VALUES ('01', 'CL1', 'IN300')", "INSERT INTO dpmaster VALUES ('01', 'IN300')",
                "INSERT INTO famaster VALUES ('01', 'FAM1')", "INSERT INTO ldparameterrange VALUES ('01', '2024-2025', '1223', '5')",
                "INSERT INTO sett_dp (dpid) VALUES ('IN300')",
                "INSERT INTO benmaster (benficiaryid, benficiaryaccno) VALUES ('BEN1', 'BACC1')",
                "INSERT INTO benmaster (firmno, dpnumber, applicantid, applicant, address1, city, dpcbirefno, active, stopdebit, insttype, boboid, boid, family) "
                    + "VALUES (1, 'IN300001', '10000001', 'A ONE', 'STREET', 'PUNE', 'REF1', 1, 0, 'NSDL', 'H2X', 'H2X', 'F1')",
                "INSERT INTO primaryholdermaster VALUES (1, 'REF1', 100, 10, 'AC', 'NSDL', 0, 1, '02', TO_DATE('31-12-2024','dd-mm-yyyy'))",
                "INSERT INTO settlementmaster VALUES ('01', 'NSE', 'BK', 1)");
        }

        /// <summary>
        /// Defaults to branch id B0000000000, which the unrestricted cases use.
        /// </summary>
        private static Ldcommon.ldclasslibrary Session(string tcBranchid = "B0000000000")
        {
            var loLdcommon = Db.Session();
            loLdcommon.gcFirmnumber = "01";
            loLdcommon.gcBranchid = tcBranchid;
            return loLdcommon;
        }

        /// <summary>
        /// Fixes beneficiary BEN1, account BACC1 and security code SF01, and moves only the
        /// instruction date back by the given days.
        /// </summary>
        private static DataTable Offtoben(Ldcommon.ldclasslibrary loLdcommon, string tcDpid = "IN300", string tcDepository = "NSDL", int tnDaysback = 0) =>
            new poainstructions().poaofftobeninstruction(1, DateTime.Today.AddDays(-tnDaysback), tcDpid, tcDepository, "", DateTime.Today, loLdcommon,
                new LdAddon.ldclasslibrary(), new Ldmasters.ldclasslibrary(), "BEN1", "BACC1", "SF01");

        [Fact]
        public void Offtoben_lists_the_548_instructions_with_their_narration()
        {
            // A second 548 row for account BACC2 on the same day. The expected count of 1 shows it
            // is left out, as it is not the BACC1 account.
            Db.Exec("INSERT INTO instrmaster (firmnumber, stdcode, campi, campp, dpid, dpcode, campr, campv, benid, benaccno, cdslsecu, clientid, campa, campb, "
                + "exchange, depository, branchid) VALUES ('01', '548', 'INE002', 150, 'IN300', 'DPC1', 7, 10, 'BEN1', 'BACC2', 'SF01', 'CL1', 'FAM1', SYSDATE, '01', 'NSDL', 'BR01')");
            var loLdcommon = Session();
            DataTable loRows = Offtoben(loLdcommon);

            Assert.Equal("OK:1", loLdcommon.gcErrormessage);
            // The CAMPO narration is built from the seeded description, the 150 value, bencode,
            // beneficiary id, the K1 code and the ISIN.
            Assert.Equal("'ACME LTD Invoice150T01 BC BEN1 Ins#K1 INE001Invoice", loRows.Rows[0]["CAMPO"]);
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }

        [Fact]
        public void Offtoben_keeps_a_branch_user_to_its_branches()
        {
            // A branch user whose branch code equals the row's BR01 sees it.
            var loLdcommon = Session("B0000000001");
            loLdcommon.gcBranchcode = "BR01";
            Assert.Single(Offtoben(loLdcommon).Rows);

            loLdcommon = Session("B0000000001");
            // With the dealer filter on and D1 in the list, nothing gets through even though BR01
            // is among the sub-branches.
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "BR02", "BR01", "" };
            loLdcommon.gnDealerfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "D1", "" };
            Assert.Null(Offtoben(loLdcommon));
            Assert.Equal("No Rows to Process", loLdcommon.gcErrormessage);

            loLdcommon = Session("B0000000001");
            loLdcommon.gnSubho = 1;
            // Without the dealer filter, a sub-branch list containing BR01 lets the row through.
            loLdcommon.gaSubbranchho = new[] { "BR02", "BR01" };
            Assert.Single(Offtoben(loLdcommon).Rows);

            loLdcommon = Session("B0000000001");
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "BR01" };
            // Dealer codes D1 and D2 with the dealer filter on still find no rows.
            loLdcommon.gnDealerfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "D1", "D2" };
            Assert.Null(Offtoben(loLdcommon));
            Assert.Equal("No Rows to Process", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Offtoben_refuses_bad_depository_unknown_dp_other_day_and_missing_setup()
        {
            var loLdcommon = Session();
            Assert.Null(Offtoben(loLdcommon, tcDepository: "XYZ"));
            Assert.Equal("Campo non valido per il deposito", loLdcommon.gcErrormessage);

            loLdcommon = Session();
            // IN999 is in neither dpmaster nor sett_dp.
            Assert.Null(Offtoben(loLdcommon, tcDpid: "IN999"));
            Assert.Equal("Depository Participant IN999 doesn't exist", loLdcommon.gcErrormessage);

            loLdcommon = Session();
            // The seeded row is dated SYSDATE, so asking for yesterday finds nothing.
            Assert.Null(Offtoben(loLdcommon, tnDaysback: 1));
            Assert.Equal("No Rows to Process", loLdcommon.gcErrormessage);

            Db.Exec("DELETE FROM benmaster");
            loLdcommon = Session();
            Assert.Null(Offtoben(loLdcommon));
            Assert.Equal("Beneficiary Id: BEN1 And BACC1 Doesn't Exist", loLdcommon.gcErrormessage);

            // Restores a matching beneficiary but removes the contract number format row, which
            // gives the setup message.
            Db.Exec("INSERT INTO benmaster (benficiaryid, benficiaryaccno) VALUES ('BEN1', 'BACC1')", "DELETE FROM ldparameterrange");
            loLdcommon = Session();
            Assert.Null(Offtoben(loLdcommon));
            Assert.Equal("Pleae Setup Contract Number Printing Format in LD Parameter", loLdcommon.gcErrormessage);

            loLdcommon = Db.ClosedSession();
            // A closed connection is refused with its own message.
            Assert.Null(Offtoben(loLdcommon));
            Assert.Equal("DataBase Connection is Closed", loLdcommon.gcErrormessage);
        }

        /// <summary>
        /// Passes today plus the given days as execution date, exchange NSE, settlement type BK
        /// with the given number, and the market cap percentage. 10000001, IN300001 and 02 match
        /// the seeded applicant, DP and holder row.
        /// </summary>
        private static DataTable Tonbfc(Ldcommon.ldclasslibrary loLdcommon, double tnMarketcap = 50, int tnSettlement = 1, int tnDaysahead = 0) =>
            new poainstructions().poatonbfcinstruction(1, new DateTime(2024, 1, 15), "", DateTime.Today.AddDays(tnDaysahead), "NSE", "BK", tnSettlement,
                loLdcommon, new LdAddon.ldclasslibrary(), new Ldmasters.ldclasslibrary(), 0, "10000001", "IN300001", "02", tnMarketcap);

        [Fact]
        public void Tonbfc_lists_the_beneficiaries_with_free_balance()
        {
            var loLdcommon = Session("H");
            DataTable loRows = Tonbfc(loLdcommon);

            Assert.Equal("NO OF BENEFICIARY POA UPLOADED IS : 1", loLdcommon.gcErrormessage);
            DataRow loRow = loRows.Rows[0];
            // MARKETCAP_QTY is 50 percent of the balance of 100. The address joins address1 and
            // city with padding, and POATYPE stays null.
            Assert.Equal(new object[] { 100m, 50m, " 00000", " STREET   PUNE", DBNull.Value },
                new[] { loRow["BALANCE"], loRow["MARKETCAP_QTY"], loRow["POANO"], loRow["BENADDRESS"], loRow["POATYPE"] });
        }

        [Fact]
        public void Tonbfc_keeps_a_branch_user_to_its_branches_and_the_closing_date()
        {
            // A branch user with H2 among its sub-branches and F1 in its family filter still gets
            // the one beneficiary.
            var loLdcommon = Session("H1");
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "H3", "H2", "" };
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "F1", "" };
            Assert.Single(Tonbfc(loLdcommon).Rows);

            loLdcommon = Session("H1");
            // A branch code of IN3 also lets the beneficiary through.
            loLdcommon.gcBranchcode = "IN3";
            Assert.Single(Tonbfc(loLdcommon).Rows);

            // A closing date of 1 January 2024 removes the only beneficiary.
            Db.Exec("UPDATE primaryholdermaster SET approvedscrips_closing_dt = TO_DATE('01-01-2024','dd-mm-yyyy')");
            loLdcommon = Session("H");
            Assert.Null(Tonbfc(loLdcommon));
            Assert.Equal("No BENEFICIARY AVAILABLE TO INSERT THE POA", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Tonbfc_refuses_bad_cap_unknown_beneficiary_settlement_date_and_balance()
        {
            var loLdcommon = Session("H");
            // A cap of 101 is over 100 percent and refused.
            Assert.Null(Tonbfc(loLdcommon, tnMarketcap: 101));
            Assert.Equal("PLEASE SELECT VALID MARKETCAP %", loLdcommon.gcErrormessage);

            loLdcommon = Session("H");
            // No settlement setup row has number 9.
            Assert.Null(Tonbfc(loLdcommon, tnSettlement: 9));
            Assert.Equal("Please Add the Settlment setup", loLdcommon.gcErrormessage);

            loLdcommon = Session("H");
            // Sixty days ahead passes the seeded year end of SYSDATE plus 30.
            Assert.Null(Tonbfc(loLdcommon, tnDaysahead: 60));
            Assert.StartsWith("PLEASE SELECT VALID EXECUTION DATE BETWEEN", loLdcommon.gcErrormessage);

            // With minbal equal to balance, no free balance is left.
            Db.Exec("UPDATE primaryholdermaster SET minbal = balance");
            loLdcommon = Session("H");
            Assert.Null(Tonbfc(loLdcommon));
            Assert.Equal("No BENEFICIARY AVAILABLE TO INSERT THE POA", loLdcommon.gcErrormessage);

            // Deleting the applicant row leaves only the BEN1 row, so applicant 10000001 is not
            // found.
            Db.Exec("DELETE FROM benmaster WHERE dpnumber IS NOT NULL");
            loLdcommon = Session("H");
            Assert.Null(Tonbfc(loLdcommon));
            Assert.StartsWith("Verify the 10000001", loLdcommon.gcErrormessage);

            loLdcommon = Db.ClosedSession();
            // A closed connection is refused with the server message.
            Assert.Null(Tonbfc(loLdcommon));
            Assert.Equal("Establish a connection with the Server", loLdcommon.gcErrormessage);
        }
    }
}
