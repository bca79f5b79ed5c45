/*
 * Tests Poastocksreco, which compares summed holdings per family parent against what the subfamily
 * allocation accounts for. The constructor seeds two holdings under the same family and subfamily:
 * C1 in branch B1 with nominal 1000 and price 50 on DK0001 at 60, and C2 in B2 with 500 and 20 on
 * DK0002 at 100. B2's parent is BC1, which is B1's code. Cases vary only the session's branch
 * fields, then check the figures, the message and that gcConn is released.
 */
using System;
using System.Data;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/Programs/poastocksreco.cs
    public class StockrecoTests
    {
        public StockrecoTests()
        {
            Db.Exec("DELETE FROM asyst.res_classification", "DELETE FROM asyst.res_instruments", "DELETE FROM asyst.subfamily_inst",
                "DELETE FROM asyst.family_subfamily_definition_angle", "DELETE FROM asyst.family_definition_angle", "DELETE FROM asyst.branchinfo",
                "DELETE FROM asyst.admaccess", "DELETE FROM custacc", "DELETE FROM custaccc", "DELETE FROM holding_parent",
                "INSERT INTO asyst.res_classification VALUES (1)",
                "INSERT INTO asyst.res_instruments (isin_seccode, class_id) VALUES ('DK0001', 1)",
                "INSERT INTO asyst.res_instruments (isin_seccode, class_id) VALUES ('DK0002', 1)",
                "INSERT INTO asyst.subfamily_inst VALUES ('DK0001', 'SF1', 60, NULL)", "INSERT INTO asyst.subfamily_inst VALUES ('DK0002', 'SF1', 100, NULL)",
                "INSERT INTO asyst.family_subfamily_definition_angle (firm_number, family_code, subfamily_code) VALUES ('01', 'FAM', 'SF1')",
                "INSERT INTO asyst.family_definition_angle VALUES ('01', 'TOP')",
                "INSERT INTO asyst.branchinfo VALUES ('01', 'B1', 'BC1', NULL, 'Y')", "INSERT INTO asyst.branchinfo VALUES ('01', 'B2', 'BC2', 'BC1', 'Y')",
                "INSERT INTO custacc VALUES ('C1')", "INSERT INTO custacc VALUES ('C2')",
                "INSERT INTO custaccc VALUES ('C1', '01', NULL, NULL)", "INSERT INTO custaccc VALUES ('C2', '01', NULL, NULL)",
                "INSERT INTO holding_parent (branch_id, firm_number, custacc_id, isin_seccode, family_code, subfamily_code, fint_family_parent, nominal_principal, "
                    + "market_price, streamdate_from, streamdate_to) VALUES ('B1', '01', 'C1', 'DK0001', 'FAM', 'SF1', 'TOP', 1000, 50, "
                    + "TO_DATE('01-01-2024','dd-mm-yyyy'), TO_DATE('31-12-2024','dd-mm-yyyy'))",
                "INSERT INTO holding_parent (branch_id, firm_number, custacc_id, isin_seccode, family_code, subfamily_code, fint_family_parent, nominal_principal, "
                    + "market_price, streamdate_from, streamdate_to) VALUES ('B2', '01', 'C2', 'DK0002', 'FAM', 'SF1', 'TOP', 500, 20, "
                    + "TO_DATE('01-01-2024','dd-mm-yyyy'), TO_DATE('31-12-2024','dd-mm-yyyy'))");
        }

        /// <summary>
        /// Every case needs firm 01 to match the seeded rows, so only the branch id varies.
        /// </summary>
        private static Ldcommon.ldclasslibrary Session(string tcBranchid)
        {
            var loLdcommon = Db.Session();
            loLdcommon.gcFirmnumber = "01";
            loLdcommon.gcBranchid = tcBranchid;
            return loLdcommon;
        }

        private static DataTable Reco(Ldcommon.ldclasslibrary loLdcommon) =>
            new poainstructions().Poastocksreco(new DateTime(2024, 12, 10), 0, loLdcommon, new LdAddon.ldclasslibrary(), 1);

        [Fact]
        public void Stockreco_sums_holdings_against_the_family_allocation()
        {
            var loLdcommon = Session("H9999");
            DataRow loRow = Reco(loLdcommon).Rows[0];

            // On success the row count is reported through gcErrormessage, in Danish like the
            // other messages.
            Assert.Equal("Antal rækker (hentet): 1", loLdcommon.gcErrormessage);
            // The expected figures fit a 60 and 100 percent allocation. Nominal is 1000 plus 500,
            // giving 1500, with found 600 plus 500, giving 1100, and a difference of 400. Market
            // is 50 plus 20, giving 70, with found 30 plus 20, giving 50, and a difference of 20.
            // Branch H9999 sees both holdings.
            Assert.Equal(new object[] { "TOP", 1500m, 70m, 1100m, 50m, 400m, 20m },
                new[] { loRow["FINT_FAMILY_PARENT"], loRow["NOMINAL_PRINCIPAL"], loRow["MARKET_PRICE"], loRow["FOUNDNOMVALUE"], loRow["FOUNDMKTVALUE"], loRow["DIFF_NOM"], loRow["DIFF_MKT"] });
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Stockreco_keeps_a_branch_user_to_its_branches()
        {
            var loLdcommon = Session("H0001");
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "B1", "" };
            DataRow loRow = Reco(loLdcommon).Rows[0];
            // Limited to B1, only C1 counts: nominal 1000 and found 60 percent of it, which is
            // 600.
            Assert.Equal(new object[] { 1000m, 600m }, new[] { loRow["NOMINAL_PRINCIPAL"], loRow["FOUNDNOMVALUE"] });

            loLdcommon = Session("H0001");
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "B1" };
            // The result is the same whether the sub-branch list has a trailing empty entry or
            // not.
            Assert.Equal(1000m, Reco(loLdcommon).Rows[0]["NOMINAL_PRINCIPAL"]);

            loLdcommon = Session("H0001");
            // Setting gcBranchcode alone, without gnSubho, also limits H0001 to B1.
            loLdcommon.gcBranchcode = "B1";
            Assert.Equal(1000m, Reco(loLdcommon).Rows[0]["NOMINAL_PRINCIPAL"]);

            Db.Exec("INSERT INTO asyst.admaccess (firm_number, user_id, angle_access) VALUES ('01', 'USR', 'BC1')");
            loLdcommon = Session("H0001");
            loLdcommon.gcUserid = "USR";
            loLdcommon.gnSubho = 1;
            // A 100-slot list filled with empty strings except B1, together with an admaccess
            // angle of BC1, still yields only B1's 1000.
            loLdcommon.gaSubbranchho = new string[100];
            Array.Fill(loLdcommon.gaSubbranchho, "");
            loLdcommon.gaSubbranchho[0] = "B1";
            Assert.Equal(1000m, Reco(loLdcommon).Rows[0]["NOMINAL_PRINCIPAL"]);
        }

        [Fact]
        public void Stockreco_refuses_a_closed_connection()
        {
            var loLdcommon = Db.ClosedSession();
            Assert.Null(Reco(loLdcommon));
            Assert.Equal("Forbindelse til database ikke åben", loLdcommon.gcErrormessage);
            // Even the refusal path leaves gcConn null.
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
