/*
 * Tests poainstructions.setPoastkupdate, which reads suggestion rows from XML and writes suggested
 * POA values to firm001.files rows matched on the seeded id, rmtrl and rmtrlmatch. The constructor
 * seeds two such rows before each test. A bad row makes the call return false, leave a message
 * from ldconstants and write nothing. The tests also show the connection is checked before the
 * file.
 */
using System;
using System.Data;
using System.IO;
using Ldcommon;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.setPoastkupdate.cs
    public class PoastkupdateTests
    {
        public PoastkupdateTests()
        {
            Db.Exec("DELETE FROM firm001.files", "INSERT INTO firm001.files (id, rmtrl, rmtrlmatch) VALUES ('1', 'T1', 'M1')",
                "INSERT INTO firm001.files (id, rmtrl, rmtrlmatch) VALUES ('2', 'T2', 'M2')");
        }

        /// <summary>
        /// Every suggestion file shares these seven columns; suggestamt, prab and
        /// netphyupackbillamt are typed as Double.
        /// </summary>
        private static string Suggestfile(params object[][] taRows) =>
            Db.Xmlfile("suggestamt:Double,rmtrl,rmtrlmatch,rmid,posaid1,prab:Double,netphyupackbillamt:Double", taRows);

        [Fact]
        public void Stkupdate_stores_the_suggested_amounts_in_one_transaction()
        {
            string lcFile = Suggestfile(new object[] { 100, "T1", "M1", "1", "RM9", 200, 0 }, new object[] { 50, "T2", "M2", "2", "RM8", 60, 0 });
            var loLdcommon = Db.Session();

            Assert.True(new poainstructions().setPoastkupdate(lcFile, loLdcommon, new DateTime(2024, 12, 10), 2));

            DataTable loRows = Db.Query("SELECT * FROM firm001.files ORDER BY id");
            // The percentage is the suggested amount over prab: 100 / 200 × 100 gives 50.
            Assert.Equal(50m, loRows.Rows[0]["sugpoapct"]);
            Assert.Equal(100m, loRows.Rows[0]["sugpoaamt"]);
            Assert.Equal(new DateTime(2024, 12, 10), loRows.Rows[0]["sugpoaupdt"]);
            // sugpoarmid1 takes the row's posaid1 value.
            Assert.Equal("RM9", loRows.Rows[0]["sugpoarmid1"]);
            Assert.Equal(50m, loRows.Rows[1]["sugpoaamt"]);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Stkupdate_refuses_a_bad_amount_and_rolls_back()
        {
            // The first row is valid, but the second has a negative amount, so the whole call
            // fails. The final check shows the first row was not kept either.
            string lcFile = Suggestfile(new object[] { 100, "T1", "M1", "1", "RM9", 200, 0 }, new object[] { -1, "T2", "M2", "2", "RM8", 60, 0 });
            var loLdcommon = Db.Session();
            Assert.False(new poainstructions().setPoastkupdate(lcFile, loLdcommon, DateTime.Today, 2));
            Assert.Equal(ldconstants.lcADVNegprefintamt, loLdcommon.gcErrormessage);

            // With option 1, a negative netphyupackbillamt of -50 gives a different message.
            lcFile = Suggestfile(new object[] { 60, "T1", "M1", "1", "RM9", 200, -50 });
            loLdcommon = Db.Session();
            Assert.False(new poainstructions().setPoastkupdate(lcFile, loLdcommon, DateTime.Today, 1));
            Assert.Equal(ldconstants.lcADVSugProfmt, loLdcommon.gcErrormessage);

            // A suggestion of 300 exceeds prab 200 and is refused.
            lcFile = Suggestfile(new object[] { 300, "T1", "M1", "1", "RM9", 200, 0 });
            loLdcommon = Db.Session();
            Assert.False(new poainstructions().setPoastkupdate(lcFile, loLdcommon, DateTime.Today, 2));
            Assert.Equal(ldconstants.lcADVSugPropcamt, loLdcommon.gcErrormessage);

            // After all three refusals no row holds a suggested amount, so nothing was committed.
            Assert.Equal(0, Db.Query("SELECT * FROM firm001.files WHERE sugpoaamt IS NOT NULL").Rows.Count);
        }

        [Fact]
        public void Stkupdate_refuses_a_missing_file_and_a_closed_connection()
        {
            var loLdcommon = Db.Session();
            string lcFile = Path.Combine(Path.GetTempPath(), "no-such-poa.xml");
            Assert.False(new poainstructions().setPoastkupdate(lcFile, loLdcommon, DateTime.Today, 2));
            Assert.StartsWith("Poa xml file - " + lcFile + " - Could not be found.", loLdcommon.gcErrormessage);

            loLdcommon = Db.ClosedSession();
            // A closed session gives the connection message even though the file is also missing,
            // so the connection is checked first.
            Assert.False(new poainstructions().setPoastkupdate(lcFile, loLdcommon, DateTime.Today, 2));
            Assert.Equal(ldconstants.lcADVULampcns, loLdcommon.gcErrormessage);
        }
    }
}
