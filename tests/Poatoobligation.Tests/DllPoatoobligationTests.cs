/*
 * Tests the SMS advisory and margin shortfall jobs of poainstructions, each of which reads an XML
 * file written by Db.Xmlfile and uses the session connection. The constructor empties the
 * shortfall, peak limit and DP information tables, and each test seeds only what its case needs.
 * Results are checked on the returned table, on the message left in gcErrormessage and, for
 * successful runs, on the connection being closed afterwards.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.BenSmsAndMarginshortfall.cs
    public class DllPoatoobligationTests
    {
        private const string Marginfile = "slno,customerid,marketprice:Double,caplevel:Double,shortfallvalue:Double,stockvalue:Double";

        public DllPoatoobligationTests()
        {
            Db.Exec("DELETE FROM poa_trn.trnpoatobenmarginmsf", "DELETE FROM poa_trn.trnpoatobeninstrolimit", "DELETE FROM dpdpminformation");
        }

        /// <summary>
        /// Two rows: the first has a mobile number and an empty advisory, the second has no number
        /// and the advisory keep. The success test expects the first to be filled and the second
        /// left as it was.
        /// </summary>
        private static string Smsfile() =>
            Db.Xmlfile("mobileno,customerid,stockvalue:Double,securityname,isin,dpid,pledgedvalue,laspoa,advisories",
                new object[] { "9999999999", "C1", 5, "A&B Ltd", "INE000A01010", "IN300000", "500", "L1", "" },
                new object[] { "", "C2", 7, "X Ltd", "INE000X01010", "IN300000", "700", "L2", "keep" });

        [Fact]
        public void Sms_builds_an_advisory_for_each_row_with_a_mobile_number()
        {
            // Without this DP information row for the firm and year, the call reports that no bank
            // is maintained.
            Db.Exec("INSERT INTO dpdpminformation VALUES ('001', '2024-2025', 'AC1', 'Bank', 'CU1', '999', 1, 5)");
            var loLdcommon = Db.Session();

            DataTable loResult = new poainstructions().poatobenSms(loLdcommon, Smsfile());

            // The expected text carries A&amp;B, so the ampersand in the security name comes out
            // escaped in the advisory.
            Assert.Equal("Dear client, Pledge of shares worth Rs.500 for 5 Unit(s) of A&amp;B Ltd(INE000A01010 for IN300000 with C1 for L1D", loResult.Rows[0]["advisories"]);
            Assert.Equal("keep", loResult.Rows[1]["advisories"]);
            Assert.Equal("Data of 2", loLdcommon.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }

        [Fact]
        public void Sms_refuses_a_missing_file_a_firm_without_bank_and_a_closed_connection()
        {
            var loLdcommon = Db.Session();
            Assert.Null(new poainstructions().poatobenSms(loLdcommon, "/tmp/no-such-sms.xml"));
            Assert.Equal("File /tmp/no-such-sms.xml doesnt exist.", loLdcommon.gcErrormessage);

            loLdcommon = Db.Session();
            // This is the same file as the success case, but with no DP information row, since the
            // constructor removed it.
            Assert.Null(new poainstructions().poatobenSms(loLdcommon, Smsfile()));
            Assert.Equal("No Bank maintained in database to process.", loLdcommon.gcErrormessage);

            loLdcommon = Db.ClosedSession();
            Assert.Null(new poainstructions().poatobenSms(loLdcommon, Smsfile()));
            Assert.Equal("Connection to database failed.", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void Marginshortfall_spreads_the_shortfall_over_the_customers_stocks()
        {
            // Seeds one shortfall row for customer C1 on 10 December 2024 carrying 1000; C2 gets
            // no such row.
            Db.Exec("INSERT INTO poa_trn.trnpoatobenmarginmsf VALUES ('001', TO_DATE('10-12-2024','dd-mm-yyyy'), 'S', 'C1', 'A1', 1, 1000, 0)");
            string lcFile = Db.Xmlfile(Marginfile,
                new object[] { "1", "C1", 100, 1, 5, 0 }, new object[] { "2", "C1", 100, 1, 10, 0 },
                new object[] { "3", "C1", 100, 1, 4, 0 }, new object[] { "4", "C2", 100, 1, 3, 0 });
            var loLdcommon = Db.Session();

            DataTable loResult = new poainstructions().poatobenmarginshortfall(lcFile, loLdcommon, new DateTime(2024, 12, 10), 0, 0);

            Assert.Equal("Data of 1", loLdcommon.gcErrormessage);
            // C1's rows of 5, 10 and 4 come back as 5, 6 and 0, so C1 is allotted 11 in file
            // order. C2, with no seeded shortfall, stays at 0.
            Assert.Equal(new[] { 5.0, 6.0, 0.0, 0.0 }, new[] { 0, 1, 2, 3 }.Select(i => Convert.ToDouble(loResult.Rows[i]["stockvalue"])));
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }

        [Fact]
        public void Marginshortfall_peak_takes_the_latest_upload_only()
        {
            // Two uploads for the same day and customer; the second has the higher upload number
            // and the smaller value, 300 against 5000.
            Db.Exec("INSERT INTO poa_trn.trnpoatobeninstrolimit VALUES ('001', TO_DATE('10-12-2024','dd-mm-yyyy'), 'P', 'C1', 'A1', 1, 1, 5000)",
                "INSERT INTO poa_trn.trnpoatobeninstrolimit VALUES ('001', TO_DATE('10-12-2024','dd-mm-yyyy'), 'P', 'C1', 'A1', 2, 2, 300)");
            string lcFile = Db.Xmlfile(Marginfile, new object[] { "1", "C1", 100, 1, 10, 0 });
            var loLdcommon = Db.Session();

            DataTable loResult = new poainstructions().poatobenmarginshortfall(lcFile, loLdcommon, new DateTime(2024, 12, 10), 1, 1);

            // The row's 10 is cut to 4, far below what the 5000 upload would allow, so only the
            // later upload is used.
            Assert.Equal(4.0, Convert.ToDouble(loResult.Rows[0]["stockvalue"]));
        }

        [Fact]
        public void Marginshortfall_refuses_an_empty_path_and_a_closed_connection()
        {
            var loLdcommon = Db.Session();
            Assert.Null(new poainstructions().poatobenmarginshortfall("", loLdcommon, DateTime.Today, 0, 0));
            Assert.Equal("Path to POA beneficiary margin xml file not found.", loLdcommon.gcErrormessage);

            loLdcommon = Db.ClosedSession();
            // The path is non-empty here, so the empty-path message does not apply and the closed
            // connection is what gets reported.
            Assert.Null(new poainstructions().poatobenmarginshortfall("x.xml", loLdcommon, DateTime.Today, 0, 0));
            Assert.Equal("Connection to database failed.", loLdcommon.gcErrormessage);
        }
    }
}
