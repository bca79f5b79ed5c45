using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    // The session of the calling program: firm, user, branch rights, the open connection,
    // and the common calls. Every call reports in gcErrormessage; success begins with "OK".
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter = new OracleDataAdapter();
        public string gcErrormessage = "";
        public string gcWarningmessage = "";

        public string gcFirmnumber = "";
        public string gcFinancialyear = "";
        public int gnFinancialyear;
        public string gcUserid = "";
        public string gcLoginipaddress = "";
        public string gcCmpprefix = "";
        public string gcModuleName = "";
        public string gcChilkatkey = "";
        public int gnAccessControl;
        public int gnIndividuallogin;

        // Branch rights: a "" element ends the sub-branch lists.
        public string gcBranchid = "";
        public string gcBranchcode = "";
        public int gnSubho;
        public string[] gaSubbranchho = { "" };
        public string[] gaSubbranchcode = { "" };
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnCurDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;

        public bool Createdirectory(string tcPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(tcPath))
                {
                    gcErrormessage = "Directory path is empty.";
                    return false;
                }
                Directory.CreateDirectory(tcPath);
                return Directory.Exists(tcPath);
            }
            catch (Exception ex)
            {
                gcErrormessage = "Unable to create directory " + tcPath + ": " + ex.Message;
                return false;
            }
        }

        // Appends one entry to the error log in the temp folder. Never throws, needs no
        // connection, and leaves gcErrormessage as it is.
        public void WriteToErrorLog(string tcModule, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUserid, string XmlString)
        {
            try
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "poatoobligation-errors.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + tcModule + " | firm " + tcFirmnumber + " | user " + tcUserid + Environment.NewLine
                    + tcMessage + Environment.NewLine + tcStacktrace + Environment.NewLine + XmlString + Environment.NewLine + new string('-', 40) + Environment.NewLine);
            }
            catch
            {
            }
        }

        // The financial year's start and end dates of the session, under every name the callers read.
        public DataTable getsetupparameters(int tnDatasessionid, int tnOption)
        {
            string lcSql = "SELECT fromdate AS Fromdate, todate AS Todate, fromdate AS gdbookfrom, todate AS gdbookupto,"
                + " fromdate AS STARTDATE, todate AS ENDDATE, fromdate AS vlvalue1f, todate AS vlvalue2f, fromdate AS FINSTART, todate AS FINEND"
                + " FROM setupparameters WHERE firmnumber = :firmnumber AND financialyear = :financialyear";
            DataTable loTable = Filltable(lcSql, new OracleParameter("firmnumber", gcFirmnumber), new OracleParameter("financialyear", gcFinancialyear));
            if (loTable != null)
            {
                gcErrormessage = loTable.Rows.Count == 0 ? "Setup parameters are not maintained for financial year " + gcFinancialyear + "." : "OK";
            }
            return loTable;
        }

        // 0 when one of the modules (a quoted SQL list) is locked on tdDate, or on failure; else 1.
        public int checklockstatus(string tcModules, string tcBranchcode, string tcSeries, int tnOption, string tcUser, DateTime tdDate, bool tlMessage)
        {
            string lcSql = "SELECT modulecode, lockdate FROM modulelock WHERE firmnumber = :firmnumber AND modulecode IN (" + tcModules + ") AND lockdate >= :lockdate";
            DataTable loTable = Filltable(lcSql, new OracleParameter("firmnumber", gcFirmnumber), new OracleParameter("lockdate", tdDate.Date));
            if (loTable == null) return 0;
            if (loTable.Rows.Count > 0)
            {
                gcErrormessage = "Module " + Convert.ToString(loTable.Rows[0]["modulecode"]) + " is locked up to " + Convert.ToDateTime(loTable.Rows[0]["lockdate"]).ToString("dd-MM-yyyy") + ".";
                return 0;
            }
            gcErrormessage = "OK";
            return 1;
        }

        // Runs a query on gcConn, leaving the connection open. On failure: null and the message.
        internal DataTable Filltable(string tcSql, params OracleParameter[] taParameters)
        {
            try
            {
                DataTable loTable = new DataTable();
                using OracleDataAdapter loAdapter = new OracleDataAdapter(tcSql, gcConn);
                loAdapter.SelectCommand.Parameters.AddRange(taParameters);
                loAdapter.Fill(loTable);
                return loTable;
            }
            catch (Exception ex)
            {
                gcErrormessage = "Error: " + ex.Message;
                return null;
            }
        }

        // A caller's filter as a WHERE clause: "where ..." as it is, "and ..." after WHERE 1=1, bare after WHERE.
        internal static string Whereclause(string tcFilter)
        {
            string lcFilter = (tcFilter ?? "").Trim();
            if (lcFilter == "") return "";
            if (lcFilter.StartsWith("where ", StringComparison.OrdinalIgnoreCase)) return " " + lcFilter;
            if (lcFilter.StartsWith("and ", StringComparison.OrdinalIgnoreCase)) return " WHERE 1=1 " + lcFilter;
            return " WHERE " + lcFilter;
        }
    }
}
