/*
 * Reads posting results for instructions from an XML file and writes them back to INTLIVE.POASETUP
 * in one array-bound Oracle MERGE inside a single transaction. Option 1 records the registration
 * number, POA number and authorisation for each sub-instruction. Option 2 records the outstanding
 * obligation and a status worked out from each row. Rows go into parallel lists, one per column,
 * which become the parameter arrays. The method always disposes the caller's connection and sets
 * it to null, so the caller must supply a new open connection before calling again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using Ldcommon;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace Poatoobligation
{

    public partial class poainstructions : BllDisposable
    {
        public bool setOFSstatusupdate(string tcPoaxmlfile, ldclasslibrary loLdcommon, DateTime tdPoadate,int tnOptionselected)
        {

            string lcDLTable = string.Empty;
            // The command is created before any checks so that the finally block can dispose it on
            // every exit path.
            OracleCommand loCmd = loLdcommon.gcConn.CreateCommand();

            OracleTransaction cmdTran = null;
            DataTable datatable = null;
            bool llUpdate;
            List<string> masterId;
            List<string> subinstructionId;
            List<string> firmnumber;
            List<string> poaregnumb;
            List<string> poanumb;
            List<string> ofsauth;
            List<double> outstandingobligation;
            List<string> status;

            try
            {

                // A closed connection is reported through gcErrormessage and returns false. The
                // finally block still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "DB is not open";
                    return false;

                }

                // On a 32-bit OS this check is skipped. On a 64-bit OS the process itself must be
                // 64-bit, or the method stops here.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess != true)
                    {
                        loLdcommon.gcErrormessage = "Plese Run On 64-Bit Process";

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();

                        }
                        return false;
                    }
                }

                if (!File.Exists(tcPoaxmlfile))
                {
                    loLdcommon.gcErrormessage = "File " + tcPoaxmlfile.Trim() + " is not found.";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return false;
                }

                // ReadXml fills the table from the file. If a column named in the loop below is
                // missing, the lookup throws and the catch block reports the error.
                datatable = new DataTable();

                datatable.ReadXml(tcPoaxmlfile);

                llUpdate = false;
                loCmd.CommandType = CommandType.Text;
                // The transaction starts only after the file has been checked, so the early
                // returns above have nothing to roll back.
                cmdTran = loLdcommon.gcConn.BeginTransaction();

                loCmd.Transaction = cmdTran;

                firmnumber = new List<string>();
                subinstructionId = new List<string>();
                masterId = new List<string>();
                poaregnumb = new List<string>();
                poanumb = new List<string>();
                ofsauth = new List<string>();
                outstandingobligation = new List<double>();
                status = new List<string>();

                // Each row adds one entry at the same index to every list. That keeps the lists
                // aligned, so index i of each parameter array describes the same XML row.
                for (int i = 0; i <= datatable.Rows.Count - 1; i++)
                {
                    firmnumber.Add(Convert.ToString(datatable.Rows[i]["firmnumber"]));
                    subinstructionId.Add(Convert.ToString(datatable.Rows[i]["subinstructionid"]));
                    ofsauth.Add(Convert.ToString(datatable.Rows[i]["ofsauth"]));
                    poaregnumb.Add(Convert.ToString(datatable.Rows[i]["poaregnumb"]));
                    poanumb.Add(Convert.ToString(datatable.Rows[i]["poanumb"]));
                    if(tnOptionselected == 2)
                    {
                        outstandingobligation.Add(Convert.ToDouble(datatable.Rows[i]["poaoutsobl"]));

                        // The equality test runs first, so 500 against 500, and also 0 against 0,
                        // both give OUTSTANDING POSTED.
                        if(Convert.ToDouble(datatable.Rows[i]["poaoutsobl"]) == Convert.ToDouble(datatable.Rows[i]["poaamnt"]))
                        {
                          status.Add("OUTSTANDING POSTED");
                        }

                        else if((Convert.ToDouble(datatable.Rows[i]["poaoutsobl"]) < Convert.ToDouble(datatable.Rows[i]["poaamnt"])) && (Convert.ToDouble(datatable.Rows[i]["poaoutsobl"]) != 0 && Convert.ToDouble(datatable.Rows[i]["poaamnt"]) != 0))
                        {
                            status.Add("PARTIAL OUTSTANDING POSTED");
                        }
                        else
                        {
                            // All other cases land here. For example, 0 against 500 or 600 against
                            // 500 gives FULLY POSTED.
                            status.Add("FULLY POSTED");
                        }
                    }
                   

                    // The flag only records that at least one row was read. An empty file skips
                    // the MERGE and still returns true.
                    llUpdate = true;

                }

                if (llUpdate)
                {
                    // Option 1 matches on firm and sub-instruction only, then overwrites the
                    // registration number, POA number and authorisation. It marks OFSPOSTED as SH.
                    // Both MERGE forms have only a WHEN MATCHED branch, so XML rows with no
                    // matching table row are ignored.
                    if(tnOptionselected == 1)
                    {
                        loCmd.CommandText = "MERGE INTO INTLIVE.POASETUP P ";
                        loCmd.CommandText = loCmd.CommandText + " USING (SELECT :subinstructionId subinstructionId, :firmnumber firmnumber, :poaregnumb poaregnumb, :poanumb poanumb,:ofsauth ofsauth FROM DUAL) B ";
                        // The login firm is compared as well, so only rows for the caller's own
                        // firm can be updated, whatever firm numbers the file contains.
                        loCmd.CommandText += " ON (P.FIRMNUMBER = :loginfirmnumber AND P.FIRMNUMBER = B.FIRMNUMBER AND P.SUBINSTRUCTIONID=B.SUBINSTRUCTIONID ) ";
                        loCmd.CommandText += " WHEN MATCHED THEN ";
                        loCmd.CommandText += " UPDATE SET P.POAREGNUMB =B.POAREGNUMB, P.POANUMB=B.POANUMB, P.OFSAUTH= B.OFSAUTH,P.OFSPOSTED='SH'";
                        // Only the calendar date of tdPoadate is kept. The time of day is dropped
                        // by formatting it to yyyy-MM-dd.
                        loCmd.CommandText = loCmd.CommandText + " ,P.OFSAUTHDATE =TO_DATE( '" + tdPoadate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd')";
                        loCmd.CommandText += " ,P.OFSPOSTEDDATE = SYSDATE";
                        loCmd.CommandText += " WHERE P.FIRMNUMBER = B.FIRMNUMBER AND P.SUBINSTRUCTIONID=B.SUBINSTRUCTIONID";
                    }
                    else
                    {
                        loCmd.CommandText = "MERGE INTO INTLIVE.POASETUP P ";
                        loCmd.CommandText += " USING (SELECT :outstandingobligation outstandingobligation,:status status,:subinstructionId subinstructionId, :firmnumber firmnumber, :poaregnumb poaregnumb, :poanumb poanumb,:ofsauth ofsauth FROM DUAL) B ";
                        // Option 2 also matches on registration number, POA number and
                        // authorisation. A row whose values in the file differ from the stored
                        // ones is left unchanged.
                        loCmd.CommandText = loCmd.CommandText + " ON (P.FIRMNUMBER = :loginfirmnumber AND P.FIRMNUMBER = B.FIRMNUMBER AND P.SUBINSTRUCTIONID=B.SUBINSTRUCTIONID AND P.POAREGNUMB =B.POAREGNUMB AND P.POANUMB = B.POANUMB AND P.OFSAUTH = B.OFSAUTH) ";
                        loCmd.CommandText += " WHEN MATCHED THEN ";
                        loCmd.CommandText += " UPDATE SET P.POAOUTSOBL =B.OUTSTANDINGOBLIGATION,P.OFSPOSTED='OP', P.POASTATUS=B.STATUS";
                        loCmd.CommandText = loCmd.CommandText + " ,P.OFSAUTHDATE =TO_DATE( '" + tdPoadate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd')";
                        loCmd.CommandText += " ,P.OFSPOSTEDDATE = SYSDATE";
                        loCmd.CommandText += " WHERE P.FIRMNUMBER = B.FIRMNUMBER AND P.SUBINSTRUCTIONID=B.SUBINSTRUCTIONID AND P.POAREGNUMB =B.POAREGNUMB AND P.POANUMB = B.POANUMB AND P.OFSAUTH = B.OFSAUTH";
                    }
                    

                    loCmd.CommandType = CommandType.Text;

                    // Binding by name is needed because parameters are added in a different order
                    // from their placeholders in the SQL. Status and obligation are added first.
                    loCmd.BindByName = true;
                    // With array binding, one ExecuteNonQuery runs the MERGE once per element.
                    // Every bound array must therefore have exactly this many entries.
                    loCmd.ArrayBindCount = firmnumber.Count;
                    OracleParameter loSubinstructionId = new OracleParameter("subinstructionId", OracleDbType.Char, 10);
                    OracleParameter loFirmnumber = new OracleParameter("firmnumber", OracleDbType.Char, 10);
                    OracleParameter loPoaregnumb = new OracleParameter("poaregnumb", OracleDbType.Char, 10);
                    OracleParameter loPoanumb = new OracleParameter("poanumb", OracleDbType.Char, 10);
                    OracleParameter loOfsauth = new OracleParameter("ofsauth", OracleDbType.Char, 12);
                    OracleParameter loPoaoutsobl = new OracleParameter("outstandingobligation", OracleDbType.Double);
                    OracleParameter loPoaStatus = new OracleParameter("status", OracleDbType.Char, 30);
                    OracleParameter loLoginfirmnumber = new OracleParameter("loginfirmnumber", OracleDbType.Char, 10);

                    loSubinstructionId.Value = subinstructionId.ToArray();
                    loFirmnumber.Value = firmnumber.ToArray();
                    loPoaregnumb.Value = poaregnumb.ToArray();
                    loPoanumb.Value = poanumb.ToArray();
                    loOfsauth.Value = ofsauth.ToArray();
                    loPoaoutsobl.Value = outstandingobligation.ToArray();
                    loPoaStatus.Value = status.ToArray();
                    // The login firm number is repeated once per row so that this array matches
                    // ArrayBindCount like the others.
                    loLoginfirmnumber.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, firmnumber.Count).ToArray();

                    //Outstanding obligation and status are only bound when updating outstanding obligations
                    if(tnOptionselected == 2)
                    {
                        loCmd.Parameters.Add(loPoaStatus);
                        loCmd.Parameters.Add(loPoaoutsobl);
                    }

                    loCmd.Parameters.Add(loSubinstructionId);
                    loCmd.Parameters.Add(loFirmnumber);
                    loCmd.Parameters.Add(loPoaregnumb);
                    loCmd.Parameters.Add(loPoanumb);
                    loCmd.Parameters.Add(loOfsauth);
                    loCmd.Parameters.Add(loLoginfirmnumber);
                    loCmd.ExecuteNonQuery();

                    // The commit comes before the parameters are disposed. All rows are applied
                    // together, or the catch block rolls back every one.
                    cmdTran.Commit();
                    loSubinstructionId?.Dispose();
                    loFirmnumber?.Dispose();
                    loPoaregnumb?.Dispose();
                    loPoanumb?.Dispose();
                    loOfsauth?.Dispose();
                    loPoaoutsobl?.Dispose();
                    loPoaStatus?.Dispose();
                    loLoginfirmnumber?.Dispose();

                    loSubinstructionId = null;
                    loFirmnumber = null;
                    loPoaregnumb = null;
                    loPoanumb = null;
                    loOfsauth = null;
                    loPoaoutsobl = null;
                    loPoaStatus = null;
                    loLoginfirmnumber = null;
                }
                // The table and lists are released on the success path only. On failure they are
                // simply dropped when the method returns.
                datatable?.Rows?.Clear();
                datatable?.Dispose();
                datatable = null;

                masterId?.Clear();
                subinstructionId?.Clear();
                firmnumber?.Clear();
                poaregnumb?.Clear();
                poanumb?.Clear();
                ofsauth?.Clear();
                outstandingobligation?.Clear();
                status?.Clear();

                masterId = null;
                subinstructionId = null;
                firmnumber = null;
                poaregnumb = null;
                poanumb = null;
                ofsauth = null;
                outstandingobligation = null;
                status = null;

                return true;
            }
            catch (Exception lo_Err)
            {
                Int32 lnStackTraceInt = 0;

                // Tries to pull the line number from the stack trace. It stays 0 when the trace
                // contains no "line" text.
                if (Regex.IsMatch(lo_Err.StackTrace, @"(?<=\bline\b)[^-]*"))
                {

                    if (Regex.Match(lo_Err.StackTrace, @"(?<=\bline\b)[^-]*").Index > 0)
                    {
                        lnStackTraceInt = Convert.ToInt32(Regex.Match(lo_Err.StackTrace, @":line (\d+)").Groups[1].Value);
                    }
                }

                // The message is stored on the shared object, so the caller reads it after getting
                // false.
                loLdcommon.gcErrormessage = "Error occurred while processing SWIFT. " + lo_Err.Message + Environment.NewLine + " Method@ " + MethodBase.GetCurrentMethod().Name + " #Line:" + lnStackTraceInt.ToString();

                // The transaction is non-null only if the failure came after BeginTransaction.
                // Before that point there is nothing to roll back.
                if (cmdTran != null)
                    cmdTran.Rollback();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();

                }

                // Logging runs after the rollback and close, using the error message built above.
                // lcDLTable is still empty here.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, lo_Err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcDLTable);

                return false;

            }
            finally
            {
                loCmd?.Dispose();
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                // The connection is disposed and cleared on both success and failure. The caller's
                // object loses its connection after every call.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;

            }
        }
    }
}
