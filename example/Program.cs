/*
 * Seeds one margin-shortfall row for firm 001 in Oracle and writes three stock rows, with their
 * schema, to a temporary XML file. It then calls poatobenmarginshortfall with the file path, a
 * library object holding an open connection and firm and user settings, a date and two zeros.
 * Finally it prints the error message and any returned rows.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

// Runs poatobenmarginshortfall as a calling program does, on a few seeded rows.
string lcConnection = Environment.GetEnvironmentVariable("POA_CONNECTION") ?? "User Id=poa;Password=poa;Data Source=127.0.0.1:5432/poa";

using (var loConn = new OracleConnection(lcConnection))
{
    loConn.Open();
    // Clearing firm 001 first means each run starts from the same single seeded row.
    new OracleCommand("DELETE FROM poa_trn.trnpoatobenmarginmsf WHERE firmnumber = '001'", loConn).ExecuteNonQuery();
    new OracleCommand("INSERT INTO poa_trn.trnpoatobenmarginmsf VALUES ('001', TO_DATE('10-12-2024','dd-mm-yyyy'), 'S', 'C1', 'A1', 1, 1000, 0)", loConn).ExecuteNonQuery();
}

var loFile = new DataTable("stock");
foreach (string lcColumn in new[] { "slno", "customerid" }) loFile.Columns.Add(lcColumn);
foreach (string lcColumn in new[] { "marketprice", "caplevel", "shortfallvalue", "stockvalue" }) loFile.Columns.Add(lcColumn, typeof(double));
loFile.Rows.Add("1", "C1", 100, 1, 5, 0);
loFile.Rows.Add("2", "C1", 100, 1, 10, 0);
loFile.Rows.Add("3", "C2", 100, 1, 3, 0);
string lcFile = Path.Combine(Path.GetTempPath(), "poa-example.xml");
// WriteSchema stores the double column types in the file, so reading the XML back gives numbers
// rather than strings.
loFile.WriteXml(lcFile, XmlWriteMode.WriteSchema);

// This connection is separate from the seeding one, which the using block closed.
var loLdcommon = new Ldcommon.ldclasslibrary { gcConn = new OracleConnection(lcConnection), gcFirmnumber = "001", gcUserid = "101", gcCmpprefix = "poa" };
loLdcommon.gcConn.Open();
DataTable loResult = new Poatoobligation.poainstructions().poatobenmarginshortfall(lcFile, loLdcommon, new DateTime(2024, 12, 10), 0, 0);
Console.WriteLine(loLdcommon.gcErrormessage);
// The result may be null, so the error message is printed before this check.
if (loResult != null)
{
    foreach (DataRow loRow in loResult.Rows)
        Console.WriteLine($"slno {loRow["slno"]}  customer {loRow["customerid"]}  stockvalue {loRow["stockvalue"]}");
}
