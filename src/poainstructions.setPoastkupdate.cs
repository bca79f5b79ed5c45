/*
 * Reads POA rows from an XML file into a DataTable, checks each row's suggested amount, and writes
 * the suggested amount, percentage, date and posaid1 value into the firm's Files table with one
 * array-bound Oracle UPDATE inside a transaction. The first row that fails a check rolls back the
 * transaction, sets gcErrormessage and returns false, so no row of that file is written. The
 * shared connection in loLdcommon must be open on entry. Once the try block is entered, the
 * finally block disposes that connection and sets gcConn to null, so a caller must supply a fresh
 * connection before the next call.
 */
using BLL;
using Ldcommon;
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.IO;
namespace Poatoobligation
{
    public partial class poainstructions : BllDisposable
    {
        /// <summary>
        /// tdPoadate is stored as sugpoaupdt on every updated row, and tnCalledfrom equal to 1
        /// selects the netphyupackbillamt limit while any other value selects prab.
        /// </summary>
        public bool setPoastkupdate(string tcPoaxmlfile, ldclasslibrary loLdcommon, DateTime tdPoadate, int tnCalledfrom)
        {
            string lcString = string.Empty;
            // Created before the try block, so gcConn must already be non-null here.
            Oracle.ManagedDataAccess.Client.OracleCommand loUpdCommand = loLdcommon.gcConn.CreateCommand();
            Oracle.ManagedDataAccess.Client.OracleTransaction loUpdTransaction = null;
            System.Data.DataTable loPoaTbl;
            bool llUpdate;
            List<string> lcRmtrl;
            List<string> lcRmids;
            List<string> lcRmtrlmatch;
            List<string> lcPosid;
            List<double> lnSuggestamt;
            List<double> lnSuggestpct;
            try {
                // Returns without closing the connection, but the finally block still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = ldconstants.lcADVULampcns;
                    return false;
                }
                // A 32-bit process on a 64-bit OS is rejected before any file or database work.
                if (System.Environment.Is64BitOperatingSystem == true)
                {
                    if (System.Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = ldconstants.lcADVBitsystem;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        return false;
                    }
                }
                // Checked before ReadXml so a missing file gives a readable message instead of an
                // exception.
                if (File.Exists(tcPoaxmlfile) == false) {
                    loLdcommon.gcErrormessage = "Poa xml file - " + tcPoaxmlfile.Trim() + " - Could not be found. Please contact IT Help Desk for further assistance.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return false;
                }
                
                loPoaTbl = new System.Data.DataTable();
                loPoaTbl.ReadXml(tcPoaxmlfile);
                llUpdate = false;
                loUpdCommand.CommandType = CommandType.Text;
                // The transaction starts before validation so every failure branch in the loop can
                // call Rollback on it.
                loUpdTransaction = loLdcommon.gcConn.BeginTransaction();
                loUpdCommand.Transaction = loUpdTransaction;
                lcRmids = new List<string>();
                lcPosid = new List<string>();
                lcRmtrl = new List<string>();
                lcRmtrlmatch = new List<string>();
                lnSuggestamt = new List<double>();
                lnSuggestpct = new List<double>();

                for (int i=0; i <= loPoaTbl.Rows.Count - 1; i++)
                {
                    if (Convert.ToDouble(loPoaTbl.Rows[i]["suggestamt"]) < 0)
                    {
                        loLdcommon.gcErrormessage = ldconstants.lcADVNegprefintamt;
                        loUpdTransaction.Rollback();
                      
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        // The first invalid row aborts the whole batch, because nothing has been
                        // sent to the database yet.
                        loPoaTbl?.Rows?.Clear(); loPoaTbl?.Dispose(); loPoaTbl = null; return false;
                    }
                    if (tnCalledfrom == 1)
                    {
                        // Suggested POA amount cannot be more than Absolute Value of Alloted BL amount.
                        if (Convert.ToDouble(loPoaTbl.Rows[i]["suggestamt"]) > Math.Abs(Convert.ToDouble(loPoaTbl.Rows[i]["netphyupackbillamt"])))
                        {
                           
                            loLdcommon.gcErrormessage = ldconstants.lcADVSugProfmt;
                            loUpdTransaction.Rollback();
                           
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            loPoaTbl?.Rows?.Clear(); loPoaTbl?.Dispose(); loPoaTbl = null; return false;
                        }
                    }
                    else
                    {
                        // prab is compared as read, without Math.Abs, so a negative prab rejects
                        // every positive suggestion.
                        if (Convert.ToDouble(loPoaTbl.Rows[i]["suggestamt"]) > Convert.ToDouble(loPoaTbl.Rows[i]["prab"]))
                        {
                           
                            loLdcommon.gcErrormessage = ldconstants.lcADVSugPropcamt;
                            loUpdTransaction.Rollback();
                            
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            loPoaTbl?.Rows?.Clear(); loPoaTbl?.Dispose(); loPoaTbl = null; return false;
                        }
                    }
                    
                    // Set once any row passes, so an empty file skips the UPDATE entirely.
                    llUpdate = true;
                    lcRmtrl.Add(Convert.ToString(loPoaTbl.Rows[i]["rmtrl"]));
                    lcRmtrlmatch.Add(Convert.ToString(loPoaTbl.Rows[i]["rmtrlmatch"]));
                    lcRmids.Add(Convert.ToString(loPoaTbl.Rows[i]["rmid"]));
                    lcPosid.Add(Convert.ToString(loPoaTbl.Rows[i]["posaid1"]));
                    lnSuggestamt.Add(Convert.ToDouble(loPoaTbl.Rows[i]["suggestamt"]));
                    // the percentage of the amount that the suggestion is checked against above
                    double lnBase = tnCalledfrom == 1 ? Math.Abs(Convert.ToDouble(loPoaTbl.Rows[i]["netphyupackbillamt"])) : Convert.ToDouble(loPoaTbl.Rows[i]["prab"]);
                    // For suggestamt 250 against a base of 1000 this stores 25.00, and a zero base
                    // stores 0 rather than dividing by zero.
                    lnSuggestpct.Add(lnBase == 0 ? 0 : Math.Round(Convert.ToDouble(loPoaTbl.Rows[i]["suggestamt"]) * 100 / lnBase, 2));

                }

                if (llUpdate == true)
                {
                    // UPDATE FILES.

                    loUpdCommand.CommandText = "Update Firm" + loLdcommon.gcFirmnumber + ".Files";
                    loUpdCommand.CommandText += " Set sugpoapct = :title1";
                    loUpdCommand.CommandText += ",sugpoaamt = :title2";
                    loUpdCommand.CommandText += ",sugpoaupdt = :title3";
                    loUpdCommand.CommandText += ",sugpoarmid1 = :title5";
                    // The placeholders are numbered out of order, and title4 carries rmid into the
                    // id match while title5 carries posaid1 into sugpoarmid1.
                    loUpdCommand.CommandText += "    WHERE rmtrl  = :title6 AND rmtrlmatch=:title7 AND id = :title4";

                    loUpdCommand.CommandType = CommandType.Text;
                    // With BindByName the parameters are matched by name, so the order in which
                    // they are added later does not matter.
                    loUpdCommand.BindByName = true;

                    // With ArrayBindCount set, each parameter Value must be an array of this
                    // length, and one ExecuteNonQuery runs the UPDATE once per row.
                    loUpdCommand.ArrayBindCount = lcRmtrl.Count;
                    Oracle.ManagedDataAccess.Client.OracleParameter loSuggestpct = new Oracle.ManagedDataAccess.Client.OracleParameter("title1", Oracle.ManagedDataAccess.Client.OracleDbType.Double);
                    // The key parameters are bound as fixed Char of size 10.
                    Oracle.ManagedDataAccess.Client.OracleParameter loRmtrl = new Oracle.ManagedDataAccess.Client.OracleParameter("title6", Oracle.ManagedDataAccess.Client.OracleDbType.Char, 10);
                    Oracle.ManagedDataAccess.Client.OracleParameter loRmtrlmatch = new Oracle.ManagedDataAccess.Client.OracleParameter("title7", Oracle.ManagedDataAccess.Client.OracleDbType.Char, 10);
                    Oracle.ManagedDataAccess.Client.OracleParameter loRmid = new Oracle.ManagedDataAccess.Client.OracleParameter("title4", Oracle.ManagedDataAccess.Client.OracleDbType.Char, 10);
                    Oracle.ManagedDataAccess.Client.OracleParameter loPosid = new Oracle.ManagedDataAccess.Client.OracleParameter("title5", Oracle.ManagedDataAccess.Client.OracleDbType.Char, 10);
                    Oracle.ManagedDataAccess.Client.OracleParameter loSuggestamt = new Oracle.ManagedDataAccess.Client.OracleParameter("title2", Oracle.ManagedDataAccess.Client.OracleDbType.Double);
                    Oracle.ManagedDataAccess.Client.OracleParameter loPoadate = new Oracle.ManagedDataAccess.Client.OracleParameter("title3", Oracle.ManagedDataAccess.Client.OracleDbType.Date);

                    loSuggestpct.Value = lnSuggestpct.ToArray();
                    loRmtrl.Value = lcRmtrl.ToArray();
                    loRmtrlmatch.Value = lcRmtrlmatch.ToArray();
                    loRmid.Value = lcRmids.ToArray();
                    loPosid.Value = lcPosid.ToArray();
                    loSuggestamt.Value = lnSuggestamt.ToArray();
                    // The single date is repeated so this array has the same length as the others.
                    loPoadate.Value = Enumerable.Repeat(tdPoadate, lcRmtrl.Count()).ToArray();

                    loUpdCommand.Parameters.Add(loSuggestpct);
                    loUpdCommand.Parameters.Add(loRmtrl);
                    loUpdCommand.Parameters.Add(loRmtrlmatch);
                    loUpdCommand.Parameters.Add(loRmid);
                    loUpdCommand.Parameters.Add(loPosid);
                    loUpdCommand.Parameters.Add(loSuggestamt);
                    loUpdCommand.Parameters.Add(loPoadate);

                    loUpdCommand.ExecuteNonQuery();
                    // All rows are committed together, and any exception before this point leaves
                    // them to the rollback in the catch block.
                    loUpdTransaction.Commit();
                    // Nulling the command makes the null-conditional Dispose in the finally block
                    // skip it.
                    loUpdCommand.Parameters.Clear(); loUpdCommand?.Dispose(); loUpdCommand = null; 
                    loUpdTransaction?.Dispose(); loUpdTransaction = null;
                    loSuggestpct?.Dispose(); loRmtrl?.Dispose(); loRmtrlmatch?.Dispose(); loRmid?.Dispose(); loPosid?.Dispose(); loSuggestamt?.Dispose(); loPoadate?.Dispose(); loSuggestpct = null; loRmtrl = null; loRmtrlmatch = null; 
                    loRmid = null; loPosid = null; loSuggestamt = null; loPoadate = null;
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                loPoaTbl?.Rows?.Clear(); loPoaTbl?.Dispose();loPoaTbl = null; lcRmtrl?.Clear(); lcRmtrlmatch?.Clear();
                lcRmids?.Clear(); lcPosid?.Clear(); lnSuggestamt?.Clear(); lcRmtrl = null; lcRmtrlmatch = null; lcRmids = null;
                lcPosid = null; lnSuggestamt = null;
                // Also returns true when the file had no rows and nothing was updated.
                return true;

            }
            catch (Exception ex)
            {
                int lnLineNumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \d+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
                    { lnLineNumber = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \d+$").Value.Substring(6)); }
                }
                loLdcommon.gcErrormessage = "" + ex.Message + Environment.NewLine + " Error occured at Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line number : " + lnLineNumber.ToString();
              

                // loUpdTransaction is null only when the exception happened before
                // BeginTransaction.
                if (loUpdTransaction != null) { loUpdTransaction.Rollback(); }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The user id and login IP are joined into one argument, and lcString is still
                // empty here.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcString);
                return false;


            }
            finally
            {
                // Runs on every exit from the try block, including the early returns and the catch
                // path.
                loUpdCommand?.Dispose();
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                // Callers get gcConn back as null and must assign a new connection before calling
                // any method that uses it.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
                

            }

        }
    }
}
