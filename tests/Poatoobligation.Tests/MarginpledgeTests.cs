/*
 * Tests the margin pledge listing of poainstructions for firm 101 and user 7 against seeded
 * margin, beneficiary, instrument, RMS and pledge rows. Calls use a fixed 10 December 2024 date
 * and the codes 00012345 and 12081600, which reappear as drf_no and dp_id in the written rows. An
 * optional stock file's DP_ID decides whether its stock is only marked for pledge or also booked
 * as a free benefit. Tests check the returned rows, what lands in mampledge, tmp_pledge_stk_excp
 * and pledge_freebnft, and branch limits taken from the session's sub-branch fields.
 */
using System;
using System.Data;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.PoatoMarginPledge.cs
    public class MarginpledgeTests
    {
        public MarginpledgeTests()
        {
            // Seeds one margin row for client C1, scrip 500010, series EQ, with matching
            // instrument, RMS and mampledge rows for the same DP and number.
            Db.Exec("DELETE FROM cdslhold.multimargin", "DELETE FROM boduser.benmst", "DELETE FROM instmast", "DELETE FROM rmsmain",
                "DELETE FROM cdslhold.ben_ac_dtls", "DELETE FROM mampledge", "DELETE FROM tmp_pledge_stk_excp", "DELETE FROM pledge_freebnft",
                "INSERT INTO cdslhold.multimargin VALUES ('101', 1, 'RB', 'S1', 'A1', 'C1', '500010', 'EQ', 100, 0.2, 10, '12081600', '00012345')",
                "INSERT INTO boduser.benmst VALUES ('101', 1, 'IN')",
                "INSERT INTO instmast (scrip_cd, series, rto_margin, product) VALUES ('500010', 'EQ', 'Y', 'CSH')",
                "INSERT INTO rmsmain VALUES ('101', 'C1', '500010', 'EQ', 'N', 'CSH', 5, 'A', '00012345', 'P')",
                "INSERT INTO mampledge VALUES (40, 0, 1, '500010', '12081600', '00012345')");
        }

        private static Ldcommon.ldclasslibrary Session(string tcBranchid = "HO")
        {
            var loLdcommon = Db.Session();
            loLdcommon.gcFirmnumber = "101";
            loLdcommon.gcUserid = "7";
            loLdcommon.gcBranchid = tcBranchid;
            return loLdcommon;
        }

        /// <summary>
        /// Only the stock file and the client and scrip filters vary; a filter takes several codes
        /// joined by ~.
        /// </summary>
        private static DataTable Pledge(Ldcommon.ldclasslibrary loLdcommon, string tcXmlfile = "", string tcClientfilter = "", string tcScripfilter = "") =>
            new poainstructions().PoatoMarginPledge(new DateTime(2024, 12, 10), tcScripfilter, tcClientfilter, loLdcommon, new DateTime(2024, 12, 10), "00012345", "12081600", 1, tcXmlfile);

        /// <summary>
        /// One stock line of 10 units of 500010 under the given DP_ID.
        /// </summary>
        private static string Stockfile(string tcDpid) => Db.Xmlfile("DP_ID,SCRIP_CD,TOT_QTY:Double", new object[] { tcDpid, "500010", 10 });

        [Fact]
        public void Marginpledge_lists_the_free_stock_and_marks_the_file_for_pledge()
        {
            var loLdcommon = Session();
            DataTable loRows = Pledge(loLdcommon, Stockfile(""));

            // On success the message is the count of listed rows, here 1.
            Assert.Equal("1", loLdcommon.gcErrormessage);
            Assert.Equal(new object[] { "C1", "500010", "EQ" }, new[] { loRows.Rows[0]["CLIENT_CD"], loRows.Rows[0]["SCRIP_CD"], loRows.Rows[0]["SERIES"] });
            Assert.Null(loLdcommon.gcConn);
            // After the run, mampledge shows free quantity 0 and new quantity 100.
            Assert.Equal("0|100", Db.Query("SELECT free_qty || '|' || new_qty FROM mampledge").Rows[0][0]);

            // A second run over an equal file still leaves a single marked row, so marking adds no
            // duplicate.
            Pledge(Session(), Stockfile(""));
            DataTable loMarked = Db.Query("SELECT cono || '|' || dp_id || '|' || drf_no || '|' || scrip_cd || '|' || tot_qty FROM tmp_pledge_stk_excp");
            Assert.Single(loMarked.Rows);
            Assert.Equal("101|12081600|00012345|500010|10", loMarked.Rows[0][0]);
        }

        [Fact]
        public void Marginpledge_rms_file_refills_the_free_benefits()
        {
            // A stock file carrying the seeded DP id also books a free-benefit row dated
            // 10/12/2024 with quantity 10, while still marking only one row.
            Pledge(Session(), Stockfile("12081600"));

            DataTable loRows = Db.Query("SELECT pdd_no || '|' || dp_id || '|' || scrip_cd || '|' || quantity FROM pledge_freebnft");
            Assert.Equal("10/12/2024|12081600|500010|10", loRows.Rows[0][0]);
            Assert.Single(Db.Query("SELECT * FROM tmp_pledge_stk_excp").Rows);
        }

        [Fact]
        public void Marginpledge_keeps_a_branch_login_to_its_clients()
        {
            var loLdcommon = Session("B1");
            // A branch login with a sub-branch list ending in an empty entry and access control on
            // still reaches C1, whose row is flagged Y for product control.
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "S2", "S1", "" };
            loLdcommon.gnAccessControl = 1;
            DataTable loRows = Pledge(loLdcommon, tcClientfilter: "C1~C2");
            Assert.Equal("Y", loRows.Rows[0]["PRODUCTCONTROL"]);

            Db.Exec("DELETE FROM cdslhold.userdef_mst", "INSERT INTO cdslhold.userdef_mst VALUES ('S1', '101', 7)");
            loLdcommon = Session("B1");
            loLdcommon.gnSubho = 1;
            // A 76-entry list of X, plus a userdef_mst row linking S1 to firm 101 and user 7,
            // still yields the one row.
            loLdcommon.gaSubbranchho = new string[76];
            Array.Fill(loLdcommon.gaSubbranchho, "X");
            Assert.Single(Pledge(loLdcommon).Rows);

            loLdcommon = Session();
            // Neither scrip code in the filter is seeded, which gives the no-data message.
            Assert.Null(Pledge(loLdcommon, tcScripfilter: "500020~500030"));
            Assert.Equal("Error : No Data Found", loLdcommon.gcErrormessage);

            loLdcommon = Session("B1");
            // With branch code S2, the B1 login finds nothing.
            loLdcommon.gcBranchcode = "S2";
            Assert.Null(Pledge(loLdcommon));
            Assert.Equal("Error : No Data Found", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Marginpledge_refuses_a_failed_breakup_and_a_closed_connection()
        {
            try
            {
                // Swaps the breakup function for one returning 1 so the call's result check fails.
                // The finally block restores the version returning 0 for the other tests.
                Db.Exec("CREATE OR REPLACE FUNCTION public.pro_bat_depmrgn_breakup(numeric, text, text, timestamp, text) RETURNS numeric LANGUAGE sql AS 'SELECT 1::numeric'");
                var loLdcommon = Session();
                Assert.Null(Pledge(loLdcommon));
                Assert.Equal("Error : Executing Pro_Bat_Depmrgn_Breakup Procedure", loLdcommon.gcErrormessage);
            }
            finally
            {
                Db.Exec("CREATE OR REPLACE FUNCTION public.pro_bat_depmrgn_breakup(numeric, text, text, timestamp, text) RETURNS numeric LANGUAGE sql AS 'SELECT 0::numeric'");
            }

            // A closed connection is refused with its own message.
            var loClosed = Db.ClosedSession();
            Assert.Null(Pledge(loClosed));
            Assert.Equal("ERROR:  Please Open Connection.", loClosed.gcErrormessage);
        }
    }
}
