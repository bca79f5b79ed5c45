/*
 * Tests the POA benefit export for the CDSL and NSDL depositories. Every case goes through Export,
 * which pins all arguments except the file, depository and a few switches. Each case checks the
 * returned file table, gcErrormessage and the dot counter in rscorporation.sfs_exchangebook. The
 * constructor resets that book and fw2_gencertbook before each test, so a test may delete rows
 * without affecting the others. mcFolder gets a fresh GUID per test instance, so written files
 * never collide between tests.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.Poatobenexport.cs
    public class PoatobenexportTests
    {
        /// <summary>
        /// The trailing slash matters: the NSDL tests build expected paths by appending
        /// backslash-separated parts directly to this string.
        /// </summary>
        private readonly string mcFolder = Path.Combine(Path.GetTempPath(), "poa-ben-" + Guid.NewGuid().ToString("N")) + "/";

        public PoatobenexportTests()
        {
            Directory.CreateDirectory(mcFolder);
            // Seeds one exchange book row whose lastdot starts at 5, as the NSDL test's unchanged
            // 5 shows, and one benefits book row numbered 41, which reappears zero-padded as 00041
            // in the NSDL file name.
            Db.Exec("DELETE FROM rscorporation.sfs_exchangebook", "DELETE FROM fw2_gencertbook",
                "INSERT INTO rscorporation.sfs_exchangebook VALUES ('NSE', 'CDSL', NULL, 1, 1000, 5, 5, NULL)",
                "INSERT INTO fw2_gencertbook VALUES (41, 5, 1, '2024', 'P1', 'E', 'N')");
        }

        /// <summary>
        /// Builds two benefit rows, each with pendingholding and pendingvolume of 100. tnSecond
        /// sets only the second row's actualvolume, so the refusal cases can pass -1 or 500 through
        /// it.
        /// </summary>
        private static string Benefitfile(double tnSecond = 2.5) =>
            Db.Xmlfile("actualvolume:Double,pendingholding:Double,benpocket,accode,dpexchangecode,pendingvolume,scripname,scripcode,scripdesc,isin,boid,poadpid,transfercharges,ex_prexchangecode,dpidno,dpclientid,settlementno,settlementtype",
                new object[] { 10, 100, "1201090000012345", "12345678", "X1", "100", "ACME", "S1", "ACME LTD", "INE001A01010", "B1", "P1", "", "E", "D", "C", "S", "T" },
                new object[] { tnSecond, 100, "1201090000012346", "12345679", "X2", "100", "BETA", "S2", "BETA LTD", "INE002A01010", "B2", "P2", "", "E", "D", "C", "S", "T" });

        /// <summary>
        /// Repeats one identical record tnRows times, so the unknown-pocket test controls only the
        /// record count.
        /// </summary>
        private static string Pocketfile(int tnRows) =>
            Db.Xmlfile("actualvolume:Double,pendingholding:Double,benpocket,accode,scripcode",
                Enumerable.Range(1, tnRows).Select(i => new object[] { 1, 100, "1201090000012345", "12345678", "S1" }).ToArray());

        /// <summary>
        /// The fixed date 10 Dec 2024 and the DP id IN300123 reappear in the expected outputs as
        /// "10-Dec-2024", "10Dec" and "300123". Changing them here means changing those assertions
        /// too.
        /// </summary>
        private DataTable Export(Ldcommon.ldclasslibrary loLdcommon, string tcFile, string tcDepository = "CDSL", string tcSubject = "", long tnCheque = 123456, int tnSpicePoa = 0,
            string tcPoadpid = "", int tnDirectexport = 1) =>
            new poainstructions().Poatobenexport(tcSubject, loLdcommon, new LdAddon.ldclasslibrary(), "IN300123", tcDepository, tcDepository, tcFile,
                new DateTime(2024, 12, 10), "NSE", "BT", "BC", 2024123, "P", tnSpicePoa, tnCheque, tcPoadpid, tnDirectexport, 0, "DPC", 0, mcFolder, "01", "Reason", 0, 0, "", "PDC");

        [Fact]
        public void Benexport_cdsl_writes_the_instruction_file_and_advances_the_book()
        {
            var loLdcommon = Db.Session();
            DataTable loFiles = Export(loLdcommon, Benefitfile());

            // A successful CDSL run still reports through gcErrormessage, so the text is checked
            // as the success signal.
            Assert.Equal("Polling completed.", loLdcommon.gcErrormessage);
            Assert.Equal(0, loFiles.Rows[0]["EXECUTED"]);
            string[] laLines = File.ReadAllLines((string)loFiles.Rows[0]["NAMEOFFILE"]);
            // The header ends with the export date, then ten spaces. It is followed by one BEN
            // line per benefit row and a closing TRPDP line, which gives four lines for two rows.
            Assert.Equal("0001005BENDPIN3001230000100002" + "10-Dec-2024" + new string(' ', 10), laLines[0]);
            Assert.Equal(4, laLines.Length);
            Assert.StartsWith("0001005BEN00001 ", laLines[1]);
            Assert.StartsWith("0001005BEN00002 ", laLines[2]);
            Assert.StartsWith("0001005TRPDP", laLines[3]);
            // This expected tail depends on the volumes built by Benefitfile with its default
            // tnSecond. Changing that default breaks this assertion.
            Assert.EndsWith("000000000012500", laLines[3]);
            DataRow loBook = Db.Query("SELECT * FROM rscorporation.sfs_exchangebook").Rows[0];
            // A CDSL export uses one instruction number, so lastdot moves from the seeded 5 to 6.
            Assert.Equal(6m, loBook["lastdot"]);
            Assert.Equal("001", loBook["lastupdatedon"]);
        }

        [Fact]
        public void Benexport_nsdl_writes_one_line_named_by_the_benefits_book()
        {
            var loLdcommon = Db.Session();
            DataTable loFiles = Export(loLdcommon, Benefitfile(), "NSDL");

            string lcFile = (string)loFiles.Rows[0]["NAMEOFFILE"];
            Assert.Equal(mcFolder + "\\300123\\10Dec\\00041", lcFile);
            Assert.StartsWith("300123SYSTEM00000200041" + "10DecORG", File.ReadAllText(lcFile));
            // Unlike CDSL, a direct NSDL export leaves lastdot at 5. Its file is numbered from the
            // benefits book instead.
            Assert.Equal(5m, Db.Query("SELECT lastdot FROM rscorporation.sfs_exchangebook").Rows[0]["lastdot"]);

            loLdcommon = Db.Session();
            // With tnDirectexport 0, the path is built from the arguments "P", "BC" and 2024123
            // plus the date, not from the benefits book.
            loFiles = Export(loLdcommon, Benefitfile(), "NSDL", tnDirectexport: 0);
            Assert.Equal(mcFolder + "\\P\\BC\\2024123\\10-Dec-2024\\awe.txt", loFiles.Rows[0]["NAMEOFFILE"]);

            // Without a benefits book row, the NSDL export must stop and return null.
            Db.Exec("DELETE FROM fw2_gencertbook");
            loLdcommon = Db.Session();
            Assert.Null(Export(loLdcommon, Benefitfile(), "NSDL"));
            Assert.Equal("Unable to find a General Benefits Book. Pls contact Head Office immediately...", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Benexport_unknown_pocket_takes_a_new_instruction_number_every_99_records()
        {
            var loLdcommon = Db.Session();
            DataTable loFiles = Export(loLdcommon, Pocketfile(100), "NSDL", tcPoadpid: "UNKNOWNSP2");

            Assert.Equal(4, loFiles.Rows.Count);
            // 100 records exceed the 99 allowed per instruction number, so two numbers are taken
            // and lastdot goes from 5 to 7. The third file's first line ends with the
            // pocket-derived reference.
            Assert.EndsWith("BENU1000000001U10001006", File.ReadAllLines((string)loFiles.Rows[2]["NAMEOFFILE"])[0]);
            Assert.Equal(7m, Db.Query("SELECT lastdot FROM rscorporation.sfs_exchangebook").Rows[0]["lastdot"]);

            loLdcommon = Db.Session();
            // With exactly 99 records, only half as many file rows come back as with 100.
            Assert.Equal(2, Export(loLdcommon, Pocketfile(99), "NSDL", tcPoadpid: "UNKNOWNSP2").Rows.Count);
        }

        [Fact]
        public void Benexport_refuses_bad_input_certificate_and_missing_book()
        {
            var loLdcommon = Db.Session();
            // Any non-empty tcSubject makes the export attempt certificate signing, and that
            // attempt is expected to fail here.
            Assert.Null(Export(loLdcommon, Benefitfile(), tcSubject: "CN=Signer"));
            Assert.Equal("Chilkat Failed to Browse the certificate....", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            Assert.Null(Export(loLdcommon, Benefitfile(), tnCheque: -1));
            Assert.Equal("Cheque/Payout number Is invalid.", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            Assert.Null(Export(loLdcommon, Benefitfile(-1)));
            Assert.Equal("POA Benefits File Cannot contain -ve quantity. unable to proceed further", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            // 500 exceeds the 100 pending on the second row, and the message names that row by its
            // dpexchangecode X2.
            Assert.Null(Export(loLdcommon, Benefitfile(500)));
            Assert.Equal("As per our records Pending volume for a security X2, is 100", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            Assert.Null(Export(loLdcommon, "/tmp/no-such-benefit.xml"));
            Assert.StartsWith("POA Xml file is Does not exist", loLdcommon.gcErrormessage);
            // Failure paths are expected to close the connection on the session, not leave it
            // open.
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);

            loLdcommon = Db.Session();
            Assert.Null(Export(loLdcommon, Benefitfile(), tnSpicePoa: 1));
            // With tnSpicePoa set, the expected message names a column 'exchangecode', which
            // Benefitfile does not build. The connection must still end closed.
            Assert.StartsWith(" Err!Desc:= Column 'exchangecode' does not belong to table", loLdcommon.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);

            // Emptying the exchange book last keeps the earlier refusals in this test from hitting
            // the missing-book check first.
            Db.Exec("DELETE FROM rscorporation.sfs_exchangebook");
            loLdcommon = Db.Session();
            Assert.Null(Export(loLdcommon, Benefitfile()));
            Assert.Equal("No General DP Book maintained.", loLdcommon.gcErrormessage);
        }
    }
}
