/*
 * Tests poainstructions.Offerforbuynonpoamarketinstruction over thirteen tables, cleared and
 * reseeded per test around client 1001, whose BOID holds ISIN INE002A01018. The helper fixes the
 * 1–30 April 2024 period and an ISIN condition passed as an SQL fragment. It leaves open the
 * client filter, also a fragment such as "= 'boid'", and the JV flag. Headoffice gives a session
 * with branch id H001 for tests that don't exercise branch limits. Each test reads the returned
 * table and gcErrormessage.
 */
using System;
using System.Data;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.Offerforbuynonpoamarketinstruction.cs
    public class OfferforbuynonpoaTests
    {
        /// <summary>
        /// The BOID fills both BO columns of csmdpbac and csmsysctrl2. Its first eight characters
        /// equal the DP id seeded in csmsysctrl2.
        /// </summary>
        private const string Boid = "1201090000012345";

        public OfferforbuynonpoaTests()
        {
            Db.Exec("DELETE FROM csmdpbac", "DELETE FROM csmsysctrl2", "DELETE FROM csmsysctrl3", "DELETE FROM tscripsegment", "DELETE FROM tnssctrl",
                "DELETE FROM tnseiscrip", "DELETE FROM tnsepoatrnmrg", "DELETE FROM tnsepoatrn", "DELETE FROM api_isinscripmap",
                "DELETE FROM api_poarunhouserate", "DELETE FROM csmsyscode", "DELETE FROM startrekinstruments", "DELETE FROM spmslogs",
                "INSERT INTO csmdpbac VALUES ('1001', '001', '" + Boid + "', '001', NULL, '" + Boid + "', 500, 'Unblock')",
                "INSERT INTO csmsysctrl2 VALUES ('1001', '12010900', '" + Boid + "', 'a@b.c')",
                "INSERT INTO csmsysctrl3 VALUES ('1001', 'ABCDE1234F', NULL, 1001, TO_DATE('01-01-1980','dd-mm-yyyy'), 'Client One', 'I', 'C1', 'NSDL', 'I', 'B01')",
                "INSERT INTO tscripsegment VALUES ('NSECA', 'A', 77, 'EQ', 'E', 'N')",
                "INSERT INTO tnssctrl VALUES ('Reliance', 'Y', '0.05', 500, '00')",
                "INSERT INTO tnseiscrip VALUES ('INE002A01018', 1, 'CAT-A', 500, 77, 'EQ')",
                "INSERT INTO tnsepoatrnmrg VALUES (1001, 500)",
                "INSERT INTO tnsepoatrn VALUES (1001, 2024, TO_DATE('10-04-2024','dd-mm-yyyy'), 500, 100, 10, NULL)",
                "INSERT INTO api_isinscripmap VALUES ('INE002A01018', TO_DATE('01-01-2020','dd-mm-yyyy'), 'RELIANCE', 1)",
                "INSERT INTO api_poarunhouserate VALUES (2500, 500, TO_DATE('01-01-1970','dd-mm-yyyy'))",
                "INSERT INTO csmsyscode VALUES ('Category One', 'CSMSYSCTRL3', 'CCMS017', 'C1')",
                "INSERT INTO spmslogs VALUES (17)");
        }

        /// <summary>
        /// The ISIN and client arguments are SQL condition fragments, not bare values: callers pass
        /// "in ('…')" or "= '…'".
        /// </summary>
        private static DataTable Instructions(Ldcommon.ldclasslibrary loLdcommon, string tcClientfilter, bool tlJvFilter) =>
            new poainstructions().Offerforbuynonpoamarketinstruction(new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), "in ('INE002A01018')",
                loLdcommon, new DateTime(2024, 4, 30), tcClientfilter, tlJvFilter);

        /// <summary>
        /// Builds a session whose gcBranchid is H001, with no sub-branch lists set.
        /// </summary>
        private static Ldcommon.ldclasslibrary Headoffice()
        {
            var loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "H001";
            return loLdcommon;
        }

        [Fact]
        public void Offerforbuynonpoa_lists_the_open_pledge_lines_of_a_client()
        {
            // A mapping for a second ISIN outside the ISIN condition; the result still has one
            // row, so the condition excludes it.
            Db.Exec("INSERT INTO api_isinscripmap VALUES ('INE003A01018', TO_DATE('01-01-2020','dd-mm-yyyy'), 'TCS', 1)");
            var loLdcommon = Headoffice();
            DataTable loRows = Instructions(loLdcommon, "= '" + Boid + "'", false);

            Assert.Equal("Valid Client Records Loaded... 1", loLdcommon.gcErrormessage);
            DataRow loRow = loRows.Rows[0];
            // CLIENTCODE is the numeric 1001 and RATE is 2500 from api_poarunhouserate. TACODE is
            // the client code padded to eight digits. SETUPDETAILS is the csmsyscode description
            // for category C1.
            Assert.Equal(new object[] { 1001m, "INE002A01018", 2500m, "00001001", "Category One" },
                new[] { loRow["CLIENTCODE"], loRow["CRIP_ISIN"], loRow["RATE"], loRow["TACODE"], loRow["SETUPDETAILS"] });
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Offerforbuynonpoa_jv_variant_takes_the_poa_dates_without_a_client()
        {
            // The JV variant runs with an empty client filter and still returns the client's
            // single line.
            Assert.Single(Instructions(Headoffice(), "", true).Rows);

            // Once spmslogs is empty the JV variant finds nothing, so that path depends on the
            // spmslogs row.
            Db.Exec("DELETE FROM spmslogs");
            var loLdcommon = Headoffice();
            Assert.Null(Instructions(loLdcommon, "", true));
            Assert.Equal("No records found to create obligation", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Offerforbuynonpoa_keeps_a_branch_user_to_its_branches()
        {
            var loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "H02";
            loLdcommon.gnSubho = 1;
            // The client's branch in csmsysctrl3 is B01; a sub-branch list holding B01 keeps the
            // row.
            loLdcommon.gaSubbranchho = new[] { "B02", "B01", "" };
            Assert.Single(Instructions(loLdcommon, "= '" + Boid + "'", false).Rows);

            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "H02";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "B02", "B01" };
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "B01" };
            Assert.Single(Instructions(loLdcommon, "= '" + Boid + "'", false).Rows);

            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "H02";
            // A branch code of only B0 still returns the row.
            loLdcommon.gcBranchcode = "B0";
            Assert.Single(Instructions(loLdcommon, "= '" + Boid + "'", false).Rows);

            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "H02";
            loLdcommon.gnSubho = 1;
            // A list without B01 hides the client, and the call returns null.
            loLdcommon.gaSubbranchho = new[] { "B02", "" };
            Assert.Null(Instructions(loLdcommon, "= '" + Boid + "'", false));
        }

        [Fact]
        public void Offerforbuynonpoa_refuses_without_client_and_on_a_closed_connection()
        {
            var loLdcommon = Headoffice();
            // The non-JV path needs a client filter and refuses an empty one.
            Assert.Null(Instructions(loLdcommon, "", false));
            Assert.Equal("Please select Client...", loLdcommon.gcErrormessage);

            // A closed session is refused with a connection message before the client is checked.
            loLdcommon = Db.ClosedSession();
            Assert.Null(Instructions(loLdcommon, "= '" + Boid + "'", false));
            Assert.Equal("Connection To Database Failed", loLdcommon.gcErrormessage);
        }
    }
}
