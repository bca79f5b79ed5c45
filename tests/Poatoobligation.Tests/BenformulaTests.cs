/*
 * Tests poainstructions.Poabenformula end to end against the database behind Db. The constructor
 * reseeds the tables, Pendingfile writes the pending-quantity file, Formula runs the method with
 * everything fixed but the switch under test, and Ledger reads back the party's ledger total.
 * xUnit builds a new instance for each test, so every test starts from the same seed: firm 01,
 * party P1 in branch B1 and family F1, ledger amounts 1000 and 500, and no module lock.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.Poabenformula.cs
    public class BenformulaTests
    {
        /// <summary>
        /// One date serves as the from, to, transaction and file date. It matches the BILL row's
        /// 15-01-2025 and lies inside the seeded 2024-2025 year.
        /// </summary>
        private static readonly DateTime Tran = new DateTime(2025, 1, 15);

        public BenformulaTests()
        {
            // Deleting before inserting keeps rows added by one test, such as the extra ledger
            // rows, the sebi_mtf update and the module lock, from reaching the next test.
            Db.Exec("DELETE FROM poa_clientmaster", "DELETE FROM poa_ledger", "DELETE FROM poa_margin", "DELETE FROM poa_holding",
                "DELETE FROM settlementmaster", "DELETE FROM setupparameters", "DELETE FROM modulelock",
                "INSERT INTO settlementmaster VALUES ('01', 'NSE', 'BK', 1)",
                "INSERT INTO setupparameters VALUES ('01', '2024-2025', TO_DATE('01-04-2024','dd-mm-yyyy'), TO_DATE('31-03-2025','dd-mm-yyyy'))",
                "INSERT INTO poa_clientmaster VALUES ('01', 'P1', 'B1', 'F1', NULL, NULL, NULL, NULL, NULL, NULL, TO_DATE('01-01-2025','dd-mm-yyyy'), 1, 0)",
                "INSERT INTO poa_ledger VALUES ('01', 'P1', 'B1', 'OPENING', TO_DATE('01-04-2024','dd-mm-yyyy'), NULL, 1000, 1, 0, 2024)",
                "INSERT INTO poa_ledger VALUES ('01', 'P1', 'B1', 'BILL', TO_DATE('15-01-2025','dd-mm-yyyy'), NULL, 500, 1, 0, 2024)",
                "INSERT INTO poa_holding VALUES ('01', 'P1', 10, 300)");
        }

        /// <summary>
        /// Three rows in file order: A and B for P1, and C for P2, which has no client-master row.
        /// </summary>
        private static string Pendingfile() =>
            Db.Xmlfile("PENDINGQTY:Double,STKEXCTYPECODE,PARTYCODE,BENFPENDINGQTY:Double,TRANSACTIONAMT:Double,TRANSACTIONDATE",
                new object[] { 0, "A", "P1", 10, 100, "15/01/2025" }, new object[] { 0, "B", "P1", 10, 100, "15/01/2025" },
                new object[] { 0, "C", "P2", 5, 10, "15/01/2025" });

        /// <summary>
        /// Every test goes through here, so only the named switches vary. The other positional
        /// arguments stay at the values shown, including zero for the ignore amount.
        /// </summary>
        private static DataSet Formula(Ldcommon.ldclasslibrary loLdcommon, string tcFile, short tnClear = 0, short tnFobal = 0, int tnTransfer = 0,
            int tnSebi = 0, int tnIgnoreamount = 0) =>
            new poainstructions().Poabenformula(1, 0, Tran, Tran, new DateTime(2025, 1, 31), tnIgnoreamount, "", "", tnClear, 0, tnFobal, loLdcommon, "", 0, "",
                new LdAddon.ldclasslibrary(), 100, 0, tcFile, Tran, tnTransfer, Tran.AddDays(-1), tnSebi);

        /// <summary>
        /// Firm 01 matches every seeded row. H1 is only the default, and the branch test passes H2
        /// with its own sub-branch rights.
        /// </summary>
        private static Ldcommon.ldclasslibrary Session(string tcBranchid = "H1")
        {
            var loLdcommon = Db.Session();
            loLdcommon.gcFirmnumber = "01";
            loLdcommon.gcBranchid = tcBranchid;
            return loLdcommon;
        }

        /// <summary>
        /// Reads PARTYLEDGER from the first row of the second table. P1 is the only firm-01 client,
        /// so this is P1's total.
        /// </summary>
        private static decimal Ledger(DataSet toResult) => (decimal)toResult.Tables[1].Rows[0]["PARTYLEDGER"];

        [Fact]
        public void Benformula_spends_each_partys_ledger_on_its_pending_quantities()
        {
            var loLdcommon = Session();
            DataSet loResult = Formula(loLdcommon, Pendingfile());

            // The 1500 is OPENING 1000 plus BILL 500. Sorted by code, P1's first row A keeps its
            // full 10, P1's second row B gets 5, and P2's row C gets 0.
            Assert.Equal("Data returned 1", loLdcommon.gcErrormessage);
            Assert.Equal(1500m, Ledger(loResult));
            Assert.Equal("P1", loResult.Tables[1].Rows[0]["PARTYCODE"]);
            DataTable loRows = loResult.Tables[0];
            loRows.DefaultView.Sort = "STKEXCTYPECODE";
            Assert.Equal(new[] { 10.0, 5.0, 0.0 }, new[] { 0, 1, 2 }.Select(i => Convert.ToDouble(loRows.DefaultView[i]["PENDINGQTY"])));

            // Same rows with B and C swapped, so P1 now owns A and C, and C gets the 5. The split
            // follows the order of a party's rows in the file, not the code sort.
            loRows = Formula(Session(), Db.Xmlfile("PENDINGQTY:Double,STKEXCTYPECODE,PARTYCODE,BENFPENDINGQTY:Double,TRANSACTIONAMT:Double,TRANSACTIONDATE",
                new object[] { 0, "A", "P1", 10, 100, "15/01/2025" }, new object[] { 0, "B", "P2", 5, 10, "15/01/2025" },
                new object[] { 0, "C", "P1", 10, 100, "15/01/2025" })).Tables[0];
            loRows.DefaultView.Sort = "STKEXCTYPECODE";
            Assert.Equal(new[] { 10.0, 0.0, 5.0 }, new[] { 0, 1, 2 }.Select(i => Convert.ToDouble(loRows.DefaultView[i]["PENDINGQTY"])));
        }

        [Fact]
        public void Benformula_switches_change_what_the_ledger_counts()
        {
            Db.Exec("INSERT INTO poa_ledger VALUES ('01', 'P1', 'B1', 'RECEIPT', TO_DATE('10-01-2025','dd-mm-yyyy'), NULL, 200, 0, 1, 2024)",
                "INSERT INTO poa_clientmaster VALUES ('02', 'P1', 'B1', 'F1', NULL, NULL, NULL, NULL, NULL, NULL, TO_DATE('01-01-2025','dd-mm-yyyy'), 1, 0)",
                "INSERT INTO poa_ledger VALUES ('02', 'P1', 'B1', 'DEPOSIT', TO_DATE('10-01-2025','dd-mm-yyyy'), NULL, 300, 1, 0, 2024)");
            // 1700 is the three firm-01 amounts, 1000 + 500 + 200. tnClear drops the total to
            // 1500, the figure without the RECEIPT row, and adding tnTransfer restores 1700.
            // tnFobal gives 2000, which is 1700 plus firm 02's DEPOSIT 300.
            Assert.Equal(1700m, Ledger(Formula(Session(), Pendingfile())));
            Assert.Equal(1500m, Ledger(Formula(Session(), Pendingfile(), tnClear: 1)));
            Assert.Equal(1700m, Ledger(Formula(Session(), Pendingfile(), tnClear: 1, tnTransfer: 1)));
            Assert.Equal(2000m, Ledger(Formula(Session(), Pendingfile(), tnFobal: 1)));

            // The update covers the clients of both firms. With tnSebi set, the asserted total
            // falls to 1200.
            Db.Exec("UPDATE poa_clientmaster SET sebi_mtf = 1");
            Assert.Equal(1200m, Ledger(Formula(Session(), Pendingfile(), tnSebi: 1)));
        }

        [Fact]
        public void Benformula_keeps_a_branch_user_to_its_branches()
        {
            // A user of branch H2 reaches B1 only through the sub-branch list, where B1 is second
            // and F1 is the only family.
            var loLdcommon = Session("H2");
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "B2", "B1", "" };
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "F1", "" };
            Assert.Equal(1500m, Ledger(Formula(loLdcommon, Pendingfile())));

            // Same rights without the "" terminator: the lists must also work when they stop at
            // the array's end.
            loLdcommon = Session("H2");
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "B2", "B1" };
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "F1" };
            Assert.Equal(1500m, Ledger(Formula(loLdcommon, Pendingfile())));

            // Branch code B9 with no sub-branch rights reaches no client.
            loLdcommon = Session("H2");
            loLdcommon.gcBranchcode = "B9";
            Assert.Null(Formula(loLdcommon, Pendingfile()));
            Assert.Equal("No Data returned", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Benformula_refuses_bad_amount_locked_period_missing_file_and_closed_connection()
        {
            var loLdcommon = Session();
            // A negative ignore amount is refused. Zero, which every other call uses, is accepted.
            Assert.Null(Formula(loLdcommon, Pendingfile(), tnIgnoreamount: -1));
            Assert.Equal("Ignore Amount should be greater than or equal to zero", loLdcommon.gcErrormessage);

            loLdcommon = Session();
            // The missing path is echoed inside the message.
            Assert.Null(Formula(loLdcommon, "/tmp/no-such-pending.xml"));
            Assert.Equal("File not found - /tmp/no-such-pending.xml kindly input the file again", loLdcommon.gcErrormessage);

            // A BL lock up to 31-01-2025 covers every January date Formula passes, because
            // checklockstatus matches lockdate >= the date. The message prints the lock date as
            // dd-MM-yyyy.
            Db.Exec("INSERT INTO modulelock VALUES ('01', 'BL', TO_DATE('31-01-2025','dd-mm-yyyy'))");
            loLdcommon = Session();
            Assert.Null(Formula(loLdcommon, Pendingfile()));
            Assert.Equal("Module BL is locked up to 31-01-2025.", loLdcommon.gcErrormessage);

            // With a closed connection the method returns null and its own message, not a database
            // error.
            loLdcommon = Db.ClosedSession();
            Assert.Null(Formula(loLdcommon, Pendingfile()));
            Assert.Equal("Please open connection", loLdcommon.gcErrormessage);
        }
    }
}
