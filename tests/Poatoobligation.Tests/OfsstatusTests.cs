/*
 * Tests poainstructions.setOFSstatusupdate, which reads one XML file written by Db.Xmlfile and
 * updates the matching intlive.poasetup row. Option 1 and option 2 write different columns. The
 * constructor resets the table to one row keyed by firm 001 and sub-instruction S1. Tests check
 * the bool result and gcErrormessage, and query the row again.
 */
using System;
using System.Data;
using Xunit;

namespace Poatoobligation.Tests
{
    // src/poainstructions.setOFSstatusupdate.cs
    public class OfsstatusTests
    {
        public OfsstatusTests()
        {
            Db.Exec("DELETE FROM intlive.poasetup", "INSERT INTO intlive.poasetup (firmnumber, subinstructionid, poaregnumb, poanumb, ofsauth) VALUES ('001', 'S1', 'R1', 'N1', 'A1')");
        }

        [Fact]
        public void Ofsstatus_option1_posts_the_authorisation()
        {
            // Db.Xmlfile takes a comma list of column names, where a ":Double" suffix types the
            // column, plus one object array per row.
            string lcFile = Db.Xmlfile("firmnumber,subinstructionid,ofsauth,poaregnumb,poanumb", new object[] { "001", "S1", "A9", "R9", "N9" });
            var loLdcommon = Db.Session();

            Assert.True(new poainstructions().setOFSstatusupdate(lcFile, loLdcommon, new DateTime(2024, 12, 10), 1));

            DataRow loRow = Db.Query("SELECT * FROM intlive.poasetup").Rows[0];
            // Option 1 copies ofsauth, poaregnumb and poanumb from the file. It sets ofsposted to
            // SH, ofsauthdate to the passed date and ofsposteddate to today's date.
            Assert.Equal(new object[] { "R9", "N9", "A9", "SH", new DateTime(2024, 12, 10), DateTime.Today },
                new[] { loRow["poaregnumb"], loRow["poanumb"], loRow["ofsauth"], loRow["ofsposted"], loRow["ofsauthdate"], loRow["ofsposteddate"] });
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void Ofsstatus_option2_posts_the_outstanding_obligation()
        {
            string lcFile = Db.Xmlfile("firmnumber,subinstructionid,ofsauth,poaregnumb,poanumb,poaoutsobl:Double,poaamnt:Double",
                new object[] { "001", "S1", "A1", "R1", "N1", 40, 100 });
            var loLdcommon = Db.Session();

            // Option 2 uses the typed poaoutsobl and poaamnt columns.
            Assert.True(new poainstructions().setOFSstatusupdate(lcFile, loLdcommon, new DateTime(2024, 12, 10), 2));

            DataRow loRow = Db.Query("SELECT * FROM intlive.poasetup").Rows[0];
            // The outstanding 40 is stored against an amount of 100. With 40 below 100 the row is
            // marked OP with a partial-outstanding status.
            Assert.Equal(40m, loRow["poaoutsobl"]);
            Assert.Equal("OP", loRow["ofsposted"]);
            Assert.Equal("PARTIAL OUTSTANDING POSTED", loRow["poastatus"]);
        }

        [Fact]
        public void Ofsstatus_refuses_a_missing_file_a_closed_connection_and_reports_a_bad_value()
        {
            var loLdcommon = Db.Session();
            Assert.False(new poainstructions().setOFSstatusupdate("/tmp/no-such-ofs.xml", loLdcommon, DateTime.Today, 1));
            Assert.Equal("File /tmp/no-such-ofs.xml is not found.", loLdcommon.gcErrormessage);

            loLdcommon = Db.ClosedSession();
            // A closed session with a missing file reports "DB is not open", so the connection is
            // checked before the file.
            Assert.False(new poainstructions().setOFSstatusupdate("/tmp/no-such-ofs.xml", loLdcommon, DateTime.Today, 1));
            Assert.Equal("DB is not open", loLdcommon.gcErrormessage);

            // Untyped columns carry "abc" for poaoutsobl. The failure message ends with a positive
            // #Line: number, and ofsposted stays null, so the row is not updated.
            string lcFile = Db.Xmlfile("firmnumber,subinstructionid,ofsauth,poaregnumb,poanumb,poaoutsobl,poaamnt", new object[] { "001", "S1", "A1", "R1", "N1", "abc", "100" });
            loLdcommon = Db.Session();
            Assert.False(new poainstructions().setOFSstatusupdate(lcFile, loLdcommon, DateTime.Today, 2));
            Assert.StartsWith("Error occurred while processing SWIFT.", loLdcommon.gcErrormessage);
            Assert.Matches(@"#Line:[1-9]\d*$", loLdcommon.gcErrormessage);
            Assert.Equal(DBNull.Value, Db.Query("SELECT * FROM intlive.poasetup").Rows[0]["ofsposted"]);
        }
    }
}
