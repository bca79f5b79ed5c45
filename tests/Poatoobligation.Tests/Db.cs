/*
 * Shared helpers for every test class, all reaching the one database named by POA_CONNECTION. Exec
 * and Query use short-lived connections of their own, while Session hands the code under test a
 * connection that is already open. Xmlfile writes the input files the tested calls load.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Poatoobligation.Tests
{
    // Opens connections and makes sessions as a calling program does; seeds rows and input files.
    public static class Db
    {
        /// <summary>
        /// The POA_CONNECTION environment variable overrides the built-in fallback connection
        /// string.
        /// </summary>
        public static readonly string Connectionstring = Environment.GetEnvironmentVariable("POA_CONNECTION") ?? "User Id=poa;Password=poa;Data Source=127.0.0.1:5432/poa";

        public static Ldcommon.ldclasslibrary Session()
        {
            var loLdcommon = new Ldcommon.ldclasslibrary
            {
                gcConn = new OracleConnection(Connectionstring),
                gcFirmnumber = "001",
                gcFinancialyear = "2024-2025",
                gnFinancialyear = 2024,
                gcUserid = "101",
                gcCmpprefix = "poa",
                gcBranchid = "HO",
            };
            // The connection is opened here, and the successful tests expect the tested call to
            // leave it closed or cleared.
            loLdcommon.gcConn.Open();
            // Invariant culture keeps the dates and numbers the tested code formats or parses the
            // same on any machine.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            return loLdcommon;
        }

        public static Ldcommon.ldclasslibrary ClosedSession()
        {
            Ldcommon.ldclasslibrary loLdcommon = Session();
            // Closing right after opening leaves a fully filled session whose connection state is
            // Closed, which the refusal tests rely on.
            loLdcommon.gcConn.Close();
            return loLdcommon;
        }

        public static void Exec(params string[] taSql)
        {
            using var loConn = new OracleConnection(Connectionstring);
            loConn.Open();
            // Statements run in the given order on one connection, so a seed list can delete
            // before it inserts.
            foreach (string lcSql in taSql)
                new OracleCommand(lcSql, loConn).ExecuteNonQuery();
        }

        public static DataTable Query(string tcSql)
        {
            using var loConn = new OracleConnection(Connectionstring);
            var loTable = new DataTable();
            // The adapter opens and closes the connection itself around the fill.
            new OracleDataAdapter(tcSql, loConn).Fill(loTable);
            return loTable;
        }

        // An input file as the jobs read it: a DataTable written with its inline schema.
        public static string Xmlfile(string tcColumns, params object[][] taRows)
        {
            var loTable = new DataTable("row");
            foreach (string lcColumn in tcColumns.Split(','))
            {
                string[] laPart = lcColumn.Trim().Split(':');
                // A column written as name:Type gets the System type of that name, such as Double;
                // a column without a suffix is a string.
                loTable.Columns.Add(laPart[0], laPart.Length > 1 ? Type.GetType("System." + laPart[1]) : typeof(string));
            }
            foreach (object[] laRow in taRows) loTable.Rows.Add(laRow);
            // A fresh GUID in the name keeps every file distinct, so repeated calls never
            // overwrite one another.
            string lcFile = Path.Combine(Path.GetTempPath(), "poa-" + Guid.NewGuid().ToString("N") + ".xml");
            loTable.WriteXml(lcFile, XmlWriteMode.WriteSchema);
            return lcFile;
        }
    }
}
