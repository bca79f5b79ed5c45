/*
 * Tests poainstructions.Offerforsellexport. The method returns the export rows, writes them to a
 * file in a given folder and passes the file path back through an out parameter. The constructor
 * seeds partner P1 with one available line of 10 units of scrip NS500325. The Export helper fixes
 * the date and exchange NSE, leaving open the operation, scrip list and folder. Tests check the
 * table, the file lines, gcErrormessage and gcConn.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.Offerforsellexport.cs
    public class OfferforsellexportTests
    {
        /// <summary>
        /// A fresh GUID per test instance gives each test its own folder. The folder is not created
        /// here; the method must create it.
        /// </summary>
        private readonly string mcFolder = Path.Combine(Path.GetTempPath(), "poa-ofs-" + Guid.NewGuid().ToString("N"));

        public OfferforsellexportTests()
        {
            Db.Exec("DELETE FROM n_dppo", "DELETE FROM n_partner", "DELETE FROM n_scripmaster", "DELETE FROM n_partnerhosubbranch", "DELETE FROM n_dppoavl",
                "INSERT INTO n_dppo VALUES ('001', 'P1', 'NS500325')",
                "INSERT INTO n_partner (firmnumber, partnercode, tradingpartnercode, clientcode, title, partnername, lastname, dpid, bomaccno, familycode) "
                    + "VALUES ('001', 'P1', 'T1', 'C1', 'Mr', 'John', 'Doe', 'IN300000', '10000001', 'F1')",
                "INSERT INTO n_scripmaster VALUES ('001', 'NS500325', 'RELI', 'Reliance')",
                "INSERT INTO n_partnerhosubbranch VALUES ('001', 'T1', 'BR01', 1)",
                "INSERT INTO n_dppoavl VALUES ('001', 'P1', 'NS500325', 10, 'V', 'INE002A01018', 'D', TO_DATE('10-12-2024 10:00','dd-mm-yyyy hh24:mi'), 'NSE', 1)");
        }

        /// <summary>
        /// A null tcFolder falls back to mcFolder. The default scrip list is the bare code 500325,
        /// without the NS prefix stored in n_dppo.
        /// </summary>
        private DataTable Export(Ldcommon.ldclasslibrary loLdcommon, string tcOperation, out string tcFile, string tcScrips = "500325", string tcFolder = null) =>
            new poainstructions().Offerforsellexport(new DateTime(2024, 12, 10), tcScrips, loLdcommon, "NSE", tcOperation, tcFolder ?? mcFolder, out tcFile);

        [Fact]
        public void Offerforsellexport_writes_the_export_file()
        {
            var loLdcommon = Db.Session();
            DataTable loRows = Export(loLdcommon, "FO", out string lcFile);

            Assert.Equal("Output here. Total Lines found 1", loLdcommon.gcErrormessage);
            // CLIENTNAME joins title, first name and last name; the expected value has two spaces
            // before Doe.
            Assert.Equal("Mr John  Doe", loRows.Rows[0]["CLIENTNAME"]);
            Assert.Equal(mcFolder, Path.GetDirectoryName(lcFile));
            // The FO layout writes one apostrophe-separated line ending in ';' with the quantity
            // in three decimals, 10 giving 10.000.
            Assert.Equal(new[] { "Client CodeC1'10000001'IN300000'10.000'RELI'INE002A01018;" }, File.ReadAllLines(lcFile));
            Assert.Null(loLdcommon.gcConn);

            // The CM/OFFF operation writes the same data in a semicolon layout with a different
            // field order.
            Export(Db.Session(), "CM/OFFF", out lcFile);
            Assert.Equal(new[] { "C1;RELI;INE002A01018;IN300000;10.000;" }, File.ReadAllLines(lcFile));
        }

        [Fact]
        public void Offerforsellexport_keeps_a_partner_branch_to_its_rights()
        {
            var loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "P9";
            // Branch code BR01 matches the partner's trading sub-branch in n_partnerhosubbranch.
            loLdcommon.gcBranchcode = "BR01";
            Assert.Single(Export(loLdcommon, "FO", out _).Rows);

            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "P9";
            loLdcommon.gnSubho = 1;
            // With BR01 in the sub-branch list and the partner's family F1 in the family list, the
            // row stays.
            loLdcommon.gaSubbranchho = new[] { "BR02", "BR01", "" };
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "F1", "F2", "" };
            Assert.Single(Export(loLdcommon, "FO", out _).Rows);

            loLdcommon = Db.Session();
            loLdcommon.gcBranchid = "P9";
            loLdcommon.gnSubho = 1;
            // The branch still matches but family F2 excludes F1, so the export finds no rows.
            loLdcommon.gaSubbranchho = new[] { "BR01", "" };
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "F2", "" };
            Assert.Null(Export(loLdcommon, "FO", out _));
            Assert.Equal("DP POA AVL not found!", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Offerforsellexport_refuses_a_closed_connection_and_a_bad_scrip_list()
        {
            // A closed connection is refused before any query or file work.
            var loLdcommon = Db.ClosedSession();
            Assert.Null(Export(loLdcommon, "FO", out _));
            Assert.Equal("Connnection to database lost!", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            // An empty scrip list fails inside the query; the error is reported with a prefix, and
            // gcConn is cleared.
            Assert.Null(Export(loLdcommon, "FO", out _, ""));
            Assert.StartsWith("Error! Message :", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // The failed call above left gcConn null, so a new open connection must be attached
            // before this session is reused.
            loLdcommon.gcConn = new Oracle.ManagedDataAccess.Client.OracleConnection(Db.Connectionstring);
            loLdcommon.gcConn.Open();
            // On Unix, /dev/null is a file, so a folder under it cannot be created, and the call
            // returns null with that message.
            Assert.Null(Export(loLdcommon, "FO", out _, tcFolder: "/dev/null/poa"));
            Assert.StartsWith("Unable to create directory /dev/null/poa", loLdcommon.gcErrormessage);
        }
    }
}
