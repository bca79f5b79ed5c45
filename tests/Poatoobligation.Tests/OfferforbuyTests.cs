/*
 * Tests poainstructions.Offerforbuymarketinstruction against reseeded holdings for one beneficiary
 * account. The account has two hpasys_dmat_rep lines of ISIN INE000A01010: 100 units under 9900
 * and 30 under 990C. An ISIN_CHANGE row in hpasys_corporate_actn_mst goes with them. The helper
 * fixes the dates 10 Dec 2024 and 1 Apr 2024 and leaves open only the pledge-stock flag. Tests
 * check the returned table, gcErrormessage and gcConn.
 */
using System;
using System.Data;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.Offerforbuymarketinstruction.cs
    public class OfferforbuyTests
    {
        public OfferforbuyTests()
        {
            Db.Exec("DELETE FROM hpasys_dmat_rep", "DELETE FROM client_master", "DELETE FROM beneficiary", "DELETE FROM pa_master",
                "DELETE FROM hpasys_corporate_actn_mst", "DELETE FROM hpasys_live_corporate_actn_mst",
                "INSERT INTO hpasys_dmat_rep VALUES ('001', 'IN30000010000001', 'C', 'SET1', '9900', 'S1', 'INE000A01010', '+', 100, NULL)",
                "INSERT INTO hpasys_dmat_rep VALUES ('001', 'IN30000010000001', 'C', 'SET1', '990C', 'S1', 'INE000A01010', '+', 30, NULL)",
                "INSERT INTO client_master VALUES ('S1', 'RETAIL', 'P0')",
                "INSERT INTO beneficiary VALUES ('001', 'IN300000', 'IN30000010000001', NULL)",
                "INSERT INTO pa_master VALUES ('IN300000', 'IN30000010000001', 'BR1', 'R1')",
                "INSERT INTO hpasys_corporate_actn_mst VALUES ('S1', 'ISIN_CHANGE', TO_DATE('01-05-2024','dd-mm-yyyy'))");
        }

        /// <summary>
        /// tnIncludePledgestocks defaults to 1, so tests that omit it include pledge stocks.
        /// </summary>
        private static DataTable Instructions(Ldcommon.ldclasslibrary loLdcommon, int tnIncludePledgestocks = 1) =>
            new poainstructions().Offerforbuymarketinstruction(new DateTime(2024, 12, 10), "", loLdcommon, new DateTime(2024, 4, 1), tnIncludePledgestocks);

        [Fact]
        public void Offerforbuy_lists_the_holdings_of_changed_isins()
        {
            var loLdcommon = Db.Session();
            DataTable loRows = Instructions(loLdcommon);

            Assert.Equal("Instructions Found: 1", loLdcommon.gcErrormessage);
            // Both dmat lines fold into one row with branch, BOID, DP id and ISIN, then 100 and 30
            // side by side. The next test names those columns BL_HQTY and PLEDGEQTY. After the
            // call the method has released and cleared gcConn.
            Assert.Equal(new object[] { "BR1", "IN30000010000001", "IN300000", "INE000A01010", 100m, 30m }, loRows.Rows[0].ItemArray);
            Assert.Null(loLdcommon.gcConn);

            // Adds a 20-unit 990C line under settlement PLEDGE0002. With the flag at 0 the
            // quantities stay 100 and 30, so that line is left out.
            Db.Exec("INSERT INTO hpasys_dmat_rep VALUES ('001', 'IN30000010000001', 'C', 'PLEDGE0002', '990C', 'S1', 'INE000A01010', '+', 20, NULL)");
            loRows = Instructions(Db.Session(), 0);
            Assert.Equal(new object[] { 100m, 30m }, new[] { loRows.Rows[0]["BL_HQTY"], loRows.Rows[0]["PLEDGEQTY"] });
        }

        [Fact]
        public void Offerforbuy_keeps_a_branch_user_to_its_regions()
        {
            var loLdcommon = Db.Session();
            // Branch code R1 matches the region in pa_master, so the branch user still sees the
            // row.
            loLdcommon.gcBranchid = "21";
            loLdcommon.gcBranchcode = "R1";
            Assert.Single(Instructions(loLdcommon).Rows);

            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "21";
            // With R1 in the gnSubho list the row stays, even when the family filter is on and
            // gaSubbranchcode holds no seeded value.
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "R1", "R2", "" };
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "N1", "" };
            Assert.Single(Instructions(loLdcommon).Rows);

            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "21";
            loLdcommon.gnSubho = 1;
            // A list without R1 yields no row, and the same message as having no data.
            loLdcommon.gaSubbranchho = new[] { "R2", "" };
            Assert.Null(Instructions(loLdcommon));
            Assert.Equal("Error: Can not Continue. No instructions found!!", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Offerforbuy_refuses_without_isin_change_and_on_a_closed_connection()
        {
            // Without the ISIN_CHANGE row there is nothing to list, even though the holdings
            // remain.
            Db.Exec("DELETE FROM hpasys_corporate_actn_mst");
            var loLdcommon = Db.Session();
            Assert.Null(Instructions(loLdcommon));
            Assert.Equal("Error: Can not Continue. No instructions found!!", loLdcommon.gcErrormessage);

            // A closed connection is refused with its own message before any query.
            loLdcommon = Db.ClosedSession();
            Assert.Null(Instructions(loLdcommon));
            Assert.Equal("Error: Can't generate work sheet.Connection is closed.", loLdcommon.gcErrormessage);
        }
    }
}
