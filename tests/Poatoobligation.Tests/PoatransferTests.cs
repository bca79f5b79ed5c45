/*
 * Tests two transfer-posting routines of poainstructions: poatonbfcUpdation, fed by transfer
 * instruction files, and UpdatePoatoMarginPledge, fed by pledge files. The constructor clears
 * every table both touch and seeds matching holding and obligation rows, so each case starts from
 * the same quantities. The expected 7 and 3 in later assertions trace back to the toqty values
 * seeded for beneficiary and principal. Cases check the returned status string, the rows posted
 * and the session's gcErrormessage and gcConn afterwards.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.poatonbfcUpdation.cs and src/poainstructions.UpdatePoatoMarginPledge.cs
    public class PoatransferTests
    {
        public PoatransferTests()
        {
            // The pledge header with pledgeid 4 makes new pledges take ids 5 and 6. The obligation
            // row for ISIN INE001 must not be counted among the new pledge obligations checked
            // later.
            Db.Exec("DELETE FROM secbal", "DELETE FROM receipt", "DELETE FROM principal", "DELETE FROM beneficiary", "DELETE FROM poaprchged_file",
                "DELETE FROM obl_trans", "DELETE FROM product_settings", "DELETE FROM pr_pledge_xhdr", "DELETE FROM pr_pledge_xdtl", "DELETE FROM pr_pobligation_xdtl",
                "INSERT INTO secbal VALUES ('S1', 'SC1', 'C1', 'CM1')",
                "INSERT INTO beneficiary (toino, toqty, slipno, filname, scripcode, cltid, cmbpid) VALUES (NULL, 7, 'S1', 'DP', 'SC1', 'C1', 'CM1')",
                "INSERT INTO receipt VALUES ('S2', 'SC2', 'C2', 'CM2')",
                "INSERT INTO principal (toino, toqty, slipno, filname, scripcode, cltid, cmbpid) VALUES (NULL, 3, 'S2', 'DP', 'SC2', 'C2', 'CM2')",
                "INSERT INTO pr_pledge_xhdr (pledgeid) VALUES (4)",
                "INSERT INTO pr_pobligation_xdtl VALUES (900, '01', 'CL1', 'INE001', 'ACME', 100, 0, '2', 'IN300', TO_DATE('10-12-2024','dd-mm-yyyy'), NULL)");
        }

        /// <summary>
        /// Column order here must match the value order in each test row: flag, balance, batch,
        /// slip, scripcode, ISIN, NSDL number, unmcode, poaflag.
        /// </summary>
        private static string Transferfile(params object[][] taRows) =>
            Db.Xmlfile("Performtransferflag,currentbalance:Double,batchno,oblslipno,scripcode,isincode,nsdlintgnumbr,unmcode,poaflag", taRows);

        /// <summary>
        /// Only the file, session and transfer type vary between cases. The transfer type decides
        /// whether obligation rows are written.
        /// </summary>
        private static string Tonbfc(Ldcommon.ldclasslibrary loLdcommon, string tcFile, string tcTransfertype) =>
            new poainstructions().poatonbfcUpdation(tcFile, "", new DateTime(2024, 12, 10), "NSE", "BK", 3, new DateTime(2024, 12, 11), "IN300002", "10002222",
                0, "SF", tcTransfertype, "R1", loLdcommon, null, null);

        [Fact]
        public void Tonbfcupdation_posts_the_transfer_rows()
        {
            // Rows one and three carry Performtransferflag "Yes" and row two "No". Only the two
            // "Yes" rows are expected in the results, which is why 25 and 4 appear and 5 does not.
            string lcFile = Transferfile(new object[] { "Yes", 25, "B1", "OS1", "INE002A01018", "ISIN1", "N1", "12", "Y" },
                new object[] { "No", 5, "B2", "OS2", "SC2", "ISIN2", "N2", "13", "Y" },
                new object[] { "Yes", 4, "B3", "OS3", "SC3", "ISIN3", "N3", "14", "N" });
            var loLdcommon = Db.Session();

            Assert.Equal("valid", Tonbfc(loLdcommon, lcFile, "Part Dp Transfer"));

            // toino on the posted principal rows takes each transferred row's currentbalance, 25
            // and 4.
            Assert.Equal(new[] { "25", "4" }, Column("SELECT toino FROM principal WHERE toino IS NOT NULL ORDER BY toino DESC"));
            Assert.Equal(new[] { "99999999", "99999999" }, Column("SELECT cltid FROM beneficiary WHERE toino IS NOT NULL"));
            Assert.Equal(new[] { "7|3|90914118|90914118|1", "7|3|10914118|90914118|1" },
                Column("SELECT curbalqty || '|' || currtoqty || '|' || idtype || '|' || bsclid || '|' || ismapped FROM poaprchged_file ORDER BY trqty DESC"));
            // Each transferred row yields a Credit and a Debit, keyed by its unmcode 12 or 14.
            // That gives four rows, with toqty and prevtoqty taken from the seeded 7 and 3.
            Assert.Equal(new[] { "Credit|7|3|12", "Credit|7|3|14", "Debit|7|3|12", "Debit|7|3|14" },
                Column("SELECT transtype || '|' || toqty || '|' || prevtoqty || '|' || poacode FROM obl_trans ORDER BY transtype, poacode"));
        }

        [Fact]
        public void Tonbfcupdation_other_transfers_write_no_obligation_and_refusals()
        {
            string lcFile = Transferfile(new object[] { "Yes", 25, "B1", "OS1", "INE002A01018", "ISIN1", "N1", "12", "Y" });
            Assert.Equal("valid", Tonbfc(Db.Session(), lcFile, "Full Transfer"));
            // A "Full Transfer" marks the change row unmapped (0) and writes no obligation rows,
            // unlike "Part Dp Transfer".
            Assert.Equal(new[] { "0" }, Column("SELECT ismapped FROM poaprchged_file"));
            Assert.Empty(Column("SELECT transtype FROM obl_trans"));

            var loSession = Db.Session();
            lcFile = Transferfile(new object[] { "No", 5, "B2", "OS2", "SC2", "ISIN2", "N2", "13", "Y" });
            // The same file posted twice on one session must both return "valid", so a repeat call
            // on a used session is allowed.
            Assert.Equal("valid", Tonbfc(loSession, lcFile, "Full Transfer"));
            Assert.Equal("valid", Tonbfc(loSession, lcFile, "Full Transfer"));

            var loLdcommon = Db.Session();
            Assert.Null(Tonbfc(loLdcommon, "/tmp/no-such-transfer.xml", "Full Transfer"));
            Assert.StartsWith("Instruction XML file does not exist in the path", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            // A file with no rows is refused rather than returning "valid" with nothing posted.
            Assert.Null(Tonbfc(loLdcommon, Transferfile(), "Full Transfer"));
            Assert.Equal("No instructions found in XML file, Please check the file in path.", loLdcommon.gcErrormessage);

            // A closed session is checked before the file is read.
            loLdcommon = Db.ClosedSession();
            Assert.Null(Tonbfc(loLdcommon, lcFile, "Full Transfer"));
            Assert.Equal("Database connection is not in open state", loLdcommon.gcErrormessage);
        }

        /// <summary>
        /// Returns the first column of every row as strings, so assertions can concatenate fields
        /// with '|' in SQL and compare them as text.
        /// </summary>
        private static string[] Column(string tcSql) =>
            Db.Query(tcSql).Rows.Cast<DataRow>().Select(o => Convert.ToString(o[0])).ToArray();

        /// <summary>
        /// The :DateTime, :Double and :Int16 suffixes mark the typed columns: pledge date,
        /// quantity, haircut and rejecttype.
        /// </summary>
        private static string Marginfile(params object[][] taRows) =>
            Db.Xmlfile("RefNo,Pledgedate:DateTime,pledgeqty:Double,isin,cltdpid,clientcode,securitydesc,CurelateschemehairCut:Double,rejecttype:Int16", taRows);

        private static string Marginpledge(Ldcommon.ldclasslibrary loLdcommon, string tcFile) =>
            new poainstructions().UpdatePoatoMarginPledge(loLdcommon, "PDC", "IN301", tcFile, "10.0.0.1", "BO", true, new DateTime(2024, 12, 11), 0);

        [Fact]
        public void Marginpledge_books_the_pledges_and_their_obligations()
        {
            // Both rows are booked even though the second has rejecttype 1.
            string lcFile = Marginfile(new object[] { "1", new DateTime(2024, 12, 10), 100, "INE001", "IN300", "CL1", "ACME", 0.25, 0 },
                new object[] { "2", new DateTime(2024, 12, 10), 40, "INE002", "IN300", "CL1", "BETA", 0.5, 1 });
            var loLdcommon = Db.Session();
            loLdcommon.gcFirmnumber = "01";

            // gcFirmnumber is set first because the routine works per firm. "Y" is its success
            // value, and failures return null.
            Assert.Equal("Y", Marginpledge(loLdcommon, lcFile));

            Assert.Equal(new[] { "5|100|IN301", "6|40|IN301" }, Column("SELECT pledgeid || '|' || pledgeqty || '|' || pledgee_dpid FROM pr_pledge_xdtl ORDER BY pledgeid"));
            // executiondate comes from the call argument and pledgedate from the file row. The
            // 1900-01-01 expiry and media 4 are what the routine is expected to store for this
            // input.
            Assert.Equal(new[] { "2024-12-11|2024-12-10|1900-01-01|4|10.0.0.1" },
                Column("SELECT executiondate || '|' || pledgedate || '|' || expireddate || '|' || pledgerequestmedia || '|' || ip FROM pr_pledge_xhdr WHERE pledgeid = 5"));
            // A new obligation starts with its balance equal to its quantity.
            Assert.Equal(new[] { "INE001|100|100", "INE002|40|40" }, Column("SELECT isin || '|' || qty || '|' || qty_bal FROM pr_pobligation_xdtl ORDER BY isin"));
            // On success the routine releases the session connection by setting gcConn to null.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Marginpledge_refuses_week_off_missing_file_empty_file_and_closed_connection()
        {
            // The seeded product_settings row naming TUESDAY is what turns the otherwise valid
            // file into a refusal.
            Db.Exec("INSERT INTO product_settings VALUES ('01', '3000', 'TUESDAY', 15, 1)");
            string lcFile = Marginfile(new object[] { "1", new DateTime(2024, 12, 10), 100, "INE001", "IN300", "CL1", "ACME", 0.25, 0 });
            var loLdcommon = Db.Session();
            loLdcommon.gcFirmnumber = "01";
            Assert.Null(Marginpledge(loLdcommon, lcFile));
            Assert.Equal("Unable to perform Pledge Instruction. Can be perform on next working day.", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            Assert.Null(Marginpledge(loLdcommon, "/tmp/no-such-margin.xml"));
            Assert.Equal("File '/tmp/no-such-margin.xml' does not exist", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            Assert.Null(Marginpledge(loLdcommon, Marginfile()));
            Assert.Equal("No data found to confirm/reject", loLdcommon.gcErrormessage);
            // An empty file also leaves gcConn null, while the week-off and missing-file paths are
            // not checked for this.
            Assert.Null(loLdcommon.gcConn);

            loLdcommon = Db.ClosedSession();
            Assert.Null(Marginpledge(loLdcommon, lcFile));
            Assert.Equal("Backoffice connection is not available.", loLdcommon.gcErrormessage);
        }
    }
}
