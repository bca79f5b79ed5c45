/*
 * Both methods read an XML file into a DataTable, query the Oracle connection held by the
 * ldclasslibrary argument, and return the updated table, or null with the reason in
 * gcErrormessage. poatobenSms reads one row of dpdpminformation to choose a one-letter system
 * code, then writes an SMS advisory text into each row that has a mobile number.
 * poatobenmarginshortfall sums each customer's shortfall with one of three queries chosen by its
 * two int flags. It then walks the file rows grouped by customer and records how many units of
 * each holding cover that total. Both expect gcConn to be open on entry and close it, if open,
 * before they return.
 */
#region Imports
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;
using System.Data.SqlClient;
using Ldcommon;
using System.Data.Common;
#endregion

namespace Poatoobligation
{
    public partial class poainstructions : BLL.BllDisposable
    {
        #region "Function to build POA beneficiary sms advisories"
        /// <summary>
        /// The file's rows must carry mobileno, advisories, pledgedvalue, stockvalue, securityname,
        /// isin, dpid, customerid and laspoa columns; a missing column throws inside the try and is
        /// reported by the catch block.
        /// </summary>
        public DataTable poatobenSms(ldclasslibrary loLdcommon, String tcPoabenXmlfile)
        {

            // Only a 32-bit process on a 64-bit OS is refused; on a 32-bit OS this check is
            // skipped entirely.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = $"This is 32 bit process. Cant execute this utility, change compilation mode to 64 bit and re-build the application.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }
            }
            // The caller must open gcConn beforehand; this path returns without closing, since
            // nothing is open.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection to database failed.";
                return null;
            }

            DataTable dtrfile = new DataTable();
            String lcstatement = string.Empty;
            try
            {

                if (!File.Exists(tcPoabenXmlfile))
                {
                    loLdcommon.gcErrormessage = "File " + tcPoabenXmlfile.Trim() + " doesnt exist.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }
                // DataTable.ReadXml does not infer a schema, so the file must carry its schema
                // inline; otherwise this call throws and the catch block reports it.
                dtrfile.ReadXml(tcPoabenXmlfile);
                if (dtrfile.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    loLdcommon.gcErrormessage = "No data found in uploaded file based on selected filters. Please check..";
                    return null;
                }

                // Only the first returned row is used below, so when a firm and year have several
                // rows, the system code comes from whichever row Oracle returns first.
                DataTable dminfo = new DataTable();
                lcstatement = " ";
                lcstatement += "SELECT dminfo.acctcode, dminfo.conname, dminfo.custodyacctid, dminfo.idmobile, dminfo.isactive, dminfo.accounttableid";
                lcstatement += " FROM dpdpminformation dminfo ";
                lcstatement += " WHERE dminfo.firmnumber = :firmnumber";
                lcstatement += " AND dminfo.financialyear = :financialyear";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcstatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("financialyear", loLdcommon.gcFinancialyear));
                loLdcommon.moDataadapter.Fill(dminfo);
                if (dminfo.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No Bank maintained in database to process.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }
                String lcdpsystemcode = String.Empty;
                // Convert.ToUInt32 throws on a negative or DBNull accounttableid. For example, 5
                // gives "D", 2, 6, 7, 10 and 11 give "C", and 3 falls to the default "T".
                switch (Convert.ToUInt32(dminfo.Rows[0]["accounttableid"]))
                {
                    case 5:
                        lcdpsystemcode = "D";
                        break;
                    case 6:
                    case 10:
                    case 11:
                        lcdpsystemcode = "C";
                        break;
                    case 2:
                        lcdpsystemcode = "C";
                        break;
                    case 7:
                        lcdpsystemcode = "C";
                        break;
                    default:
                        lcdpsystemcode = "T";
                        break;
                }


                // Rows whose mobileno is null or empty are left untouched, so their advisories
                // value stays as read from the file.
                for (int lnsb = 0; (lnsb <= (dtrfile.Rows.Count - 1)); lnsb++)
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(dtrfile.Rows[lnsb]["mobileno"])))
                    {
                        dtrfile.Rows[lnsb]["advisories"] = "Dear client, Pledge of shares worth Rs." + Convert.ToString(dtrfile.Rows[lnsb]["pledgedvalue"]).Trim() + " for " + Convert.ToString(Convert.ToDouble(dtrfile.Rows[lnsb]["stockvalue"])).Trim() + " Unit(s) of " + Convert.ToString(dtrfile.Rows[lnsb]["securityname"]).Trim() + "(" + Convert.ToString(dtrfile.Rows[lnsb]["isin"]).Trim() + " for " + Convert.ToString(dtrfile.Rows[lnsb]["dpid"]).Trim() + " with " + Convert.ToString(dtrfile.Rows[lnsb]["customerid"]) + " for " + Convert.ToString(dtrfile.Rows[lnsb]["laspoa"]).Trim() + lcdpsystemcode;
                        // The ampersand is replaced first so that the entities produced by the
                        // later replacements are not escaped again; "A&B<C" becomes
                        // "A&amp;B&lt;C".
                        dtrfile.Rows[lnsb]["advisories"] = dtrfile.Rows[lnsb]["advisories"].ToString().Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
                    }
                }
                // On success, gcErrormessage still carries a status, the file's row count, such as
                // "Data of 12".
                loLdcommon.gcErrormessage = "Data of " + dtrfile.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                return dtrfile;
            }
            catch (Exception ex)
            {
                // step stays 0 unless the stack trace matches the pattern at an index above zero.
                // Then the text from six characters after the first "step" to the end of the trace
                // is converted to an int.
                int step = 0;
                if (Regex.IsMatch(ex.StackTrace, @"\s\w+[(]\w+.\w+[:]\s(\w+[)]+\s:\s)step(\d+)"))
                {
                    if (Regex.Match(ex.StackTrace, @"\s\w+[(]\w+.\w+[:]\s(\w+[)]+\s:\s)step(\d+)").Index > 0)
                    {
                        step = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf("step", 0) + 6).ToString());
                    }
                }
                loLdcommon.gcErrormessage = "Stage 0:" + ex.Message + Environment.NewLine + "Class Name : ApplicationBLL  " + " " + "Method Name : " + (MethodBase.GetCurrentMethod().Name) + " " + "Step : " + step.ToString();
                // lcstatement is logged, so the entry shows the SQL being run when the failure
                // occurred, or a blank or empty string if it came before the query was built.
                loLdcommon.WriteToErrorLog("GetPOAOderdetails", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcstatement);
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

            }
            // Reached only after the catch block has recorded and logged the exception.
            return null;
        }
        #endregion


        #region "Function to Process poatobenmarginshortfall xml file"
        /// <summary>
        /// Returns the file's rows ordered by slno, with stockvalue rewritten to the units needed
        /// to cover the customer's shortfall for tdPoadate. tnSpanshortfall and tnPeakshortage
        /// select the source of that shortfall.
        /// </summary>
        public DataTable poatobenmarginshortfall(String tcPoaxmlfile, ldclasslibrary loLdcommon, DateTime tdPoadate, int tnSpanshortfall, int tnPeakshortage )
        {
            
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = $"This is 32 bit process. Cant execute this utility, change compilation mode to 64 bit and re-build the application.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }
            }
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection to database failed.";
                return null;
            }

            DataTable dtporesults = new DataTable();
            DataTable dtrfile = new DataTable();
            String lcstatement = string.Empty;
            try
            {
                // A null or empty path is rejected here, before File.Exists is asked about it.
                if (String.IsNullOrEmpty(tcPoaxmlfile))
                {
                    loLdcommon.gcErrormessage = "Path to POA beneficiary margin xml file not found.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }

                if (!File.Exists(tcPoaxmlfile))
                {
                    loLdcommon.gcErrormessage = "File " + tcPoaxmlfile + " doesnt exist.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    return null;
                }
                dtrfile.ReadXml(tcPoaxmlfile);
                // Sorting by customerid makes each customer's rows contiguous; the allocation loop
                // relies on this because it resets its running total only when customerid changes.
                dtrfile.DefaultView.Sort = "customerid asc";
                dtrfile = dtrfile.DefaultView.ToTable();

                // Every stockvalue starts at 0, so any row the allocation never reaches reports
                // zero units.
                for (int lnsb = 0; (lnsb <= (dtrfile.Rows.Count - 1)); lnsb++)
                {
                    dtrfile.Rows[lnsb]["stockvalue"] = 0; 
                }

                // tnSpanshortfall 0 sums shortfall over updatetype 'S' rows. A nonzero
                // tnSpanshortfall with tnPeakshortage 1 sums instructedvalue from the
                // instruction-limit table. Any other combination sums stockvalue over updatetype
                // 'P' rows.
                if (tnSpanshortfall == 0)
                {
                    lcstatement = " SELECT pamm.customerid, pamm.acctcode, MAX(pamm.uploadid) AS maxuploadid, SUM(pamm.shortfall) AS shortfallvalue";
                    lcstatement += " FROM " + loLdcommon.gcCmpprefix + "_trn.trnpoatobenmarginmsf pamm";
                    lcstatement += " WHERE pamm.firmnumber = :firmnumber";
                    lcstatement += " AND pamm.rundate = TO_DATE (:rundate, 'dd-mm-yyyy')";
                    lcstatement += " AND pamm.updatetype = 'S'";
                    lcstatement += " GROUP BY pamm.customerid, pamm.acctcode ";
                }
                else if (tnPeakshortage == 1)
                {
                    // The outer query keeps only rows whose yiuploadid equals the largest
                    // yiuploadid among this firm's 'P' rows for the run date. The outer query
                    // itself does not filter on updatetype.
                    lcstatement = " SELECT pamm.customerid, pamm.accountcode AS acctcode, MAX(pamm.uploadid) AS maxuploadid, SUM(pamm.instructedvalue) AS shortfallvalue";
                    lcstatement += " FROM " + loLdcommon.gcCmpprefix + "_trn.trnpoatobeninstrolimit pamm";
                    lcstatement += " WHERE pamm.firmnumber = :firmnumber";
                    lcstatement += " AND pamm.rundate = TO_DATE(:rundate, 'dd-mm-yyyy')";
                    lcstatement += " AND pamm.yiuploadid = ( SELECT MAX(pamm.yiuploadid) ";
                    lcstatement += "                          FROM " + loLdcommon.gcCmpprefix + "_trn.trnpoatobeninstrolimit pamm";
                    lcstatement += "                          WHERE pamm.firmnumber = :subfirmnumber";
                    lcstatement += "                          AND pamm.rundate = TO_DATE(:subrundate, 'dd-mm-yyyy')";
                    lcstatement += "                          AND pamm.updatetype = 'P')";
                    lcstatement += " GROUP BY pamm.customerid, pamm.accountcode ";
                }
                else
                {
                    lcstatement = " SELECT pamm.customerid, pamm.acctcode AS acctcode, MAX(pamm.uploadid) AS maxuploadid,";
                    lcstatement += " SUM(pamm.stockvalue) AS shortfallvalue";
                    lcstatement += " FROM " + loLdcommon.gcCmpprefix + "_trn.trnpoatobenmarginmsf pamm";
                    lcstatement += " WHERE pamm.firmnumber = :firmnumber";
                    lcstatement += " AND pamm.rundate = TO_DATE(:rundate, 'dd-mm-yyyy')";
                    lcstatement += " AND pamm.updatetype = 'P'";
                    lcstatement += " GROUP BY pamm.customerid, pamm.acctcode";
                }
                // ODP.NET binds parameters by position unless BindByName is set, so the Add calls
                // must follow the order of the placeholders in lcstatement.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcstatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                // Both sides use a day-month-four-digit-year layout; "dd-MM-yyyy" here matches
                // TO_DATE's 'dd-mm-yyyy' pattern in the SQL.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("rundate", tdPoadate.ToString("dd-MM-yyyy")));
                // This condition is true exactly when the instruction-limit branch was chosen,
                // which is the only statement with the two sub-query placeholders.
                if (tnSpanshortfall != 0 && tnPeakshortage == 1)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("subfirmnumber", loLdcommon.gcFirmnumber));
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("subrundate", tdPoadate.ToString("dd-MM-yyyy")));
                }
                loLdcommon.moDataadapter.Fill(dtporesults);
                // Rows are grouped by customerid and account code, so a customer with two account
                // codes yields duplicate keys. Setting the key then throws, and the catch block
                // reports it.
                dtporesults.PrimaryKey = new DataColumn[] { dtporesults.Columns["customerid"] };
                String lccustomerid = string.Empty;
                DataRow lrdtrfile = null;
                double lndformarginvalue = 0;
                // lrdtrfile holds the current customer's summed row and lndformarginvalue the
                // value allocated to that customer so far; both are reset on each change of
                // customerid.
                for (int lnsb = 0; (lnsb <= (dtrfile.Rows.Count - 1)); lnsb++)
                {
                    if (lccustomerid != Convert.ToString(dtrfile.Rows[lnsb]["customerid"]))
                    {
                        lccustomerid = Convert.ToString(dtrfile.Rows[lnsb]["customerid"]);
                        lrdtrfile = dtporesults.Rows.Find(lccustomerid);
                        lndformarginvalue = 0;
                    }

                    // Customers with no summed row get no allocation, and their rows keep
                    // stockvalue 0.
                    if (lrdtrfile != null)
                    {
                        // Once the running value reaches the customer's total, the remaining rows
                        // for that customer stay at 0.
                        if (lndformarginvalue < Convert.ToDouble(lrdtrfile["shortfallvalue"]))
                        {
                            // Rows with a zero marketprice or caplevel are skipped and keep
                            // stockvalue 0.
                            if (Convert.ToDouble(dtrfile.Rows[lnsb]["marketprice"]) != 0)
                            {
                                if (Convert.ToDouble(dtrfile.Rows[lnsb]["caplevel"]) != 0)
                                {
                                    // A row's value is its units (shortfallvalue) times
                                    // marketprice times caplevel. For example, with a total of
                                    // 1000 and a row of 10 units at price 50 and cap 1, the row is
                                    // worth 500, which fits, so all 10 units are taken and the
                                    // running value becomes 500.
                                    if (Convert.ToDouble(dtrfile.Rows[lnsb]["shortfallvalue"]) * Convert.ToDouble(dtrfile.Rows[lnsb]["marketprice"]) * Convert.ToDouble(dtrfile.Rows[lnsb]["caplevel"]) + lndformarginvalue <= Convert.ToDouble(lrdtrfile["shortfallvalue"]))
                                    {
                                        lndformarginvalue = lndformarginvalue + Convert.ToDouble(dtrfile.Rows[lnsb]["shortfallvalue"]) * Convert.ToDouble(dtrfile.Rows[lnsb]["marketprice"]) * Convert.ToDouble(dtrfile.Rows[lnsb]["caplevel"]);
                                        dtrfile.Rows[lnsb]["stockvalue"] = dtrfile.Rows[lnsb]["shortfallvalue"];
                                    }
                                    else
                                    {
                                        // Continuing the example, a row of 20 units at price 40
                                        // and cap 1 is worth 800, which exceeds the residual of
                                        // 500. It gets floor(500/40)+1 = 13 units, and the running
                                        // value is set to the total, so later rows for the
                                        // customer are skipped.
                                        double lnresidual = Convert.ToDouble(lrdtrfile["shortfallvalue"]) - lndformarginvalue;
                                        // If the product is negative, stockvalue stays 0, yet the
                                        // running value is still set to the total on the next
                                        // line.
                                        if (Convert.ToDouble(dtrfile.Rows[lnsb]["marketprice"]) * Convert.ToDouble(dtrfile.Rows[lnsb]["caplevel"]) > 0)
                                            dtrfile.Rows[lnsb]["stockvalue"] = (Math.Floor(lnresidual / (Convert.ToDouble(dtrfile.Rows[lnsb]["marketprice"]) * Convert.ToDouble(dtrfile.Rows[lnsb]["caplevel"]))) + 1);
                                        lndformarginvalue = Convert.ToDouble(lrdtrfile["shortfallvalue"]);
                                    }
                                }
                            }
                        }
                    }
                }
                // This status counts the summed customer rows from the query, not the rows of the
                // file.
                loLdcommon.gcErrormessage = "Data of " + dtporesults.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

                // The file must contain an slno column, since it restores the rows to slno order
                // after the customerid sort.
                dtrfile.DefaultView.Sort = "slno";
                dtrfile = dtrfile.DefaultView.ToTable();

                return dtrfile;
            }
            catch (Exception ex)
            {
                int step = 0;
                if (Regex.IsMatch(ex.StackTrace, @"\s\w+[(]\w+.\w+[:]\s(\w+[)]+\s:\s)step(\d+)"))
                {
                    if (Regex.Match(ex.StackTrace, @"\s\w+[(]\w+.\w+[:]\s(\w+[)]+\s:\s)step(\d+)").Index > 0)
                    {
                        step = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.IndexOf("step", 0) + 6).ToString());
                    }
                }
                loLdcommon.gcErrormessage = "Stage 0:" + ex.Message + Environment.NewLine + "Class Name : ApplicationBLL  " + " " + "Method Name : " + (MethodBase.GetCurrentMethod().Name) + " " + "Step : " + step.ToString();
                // The log label is the same as in poatobenSms, so only the method name inside
                // gcErrormessage tells the two methods apart.
                loLdcommon.WriteToErrorLog("GetPOAOderdetails", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcstatement);
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();

            }
            return null;
        }
        #endregion



    }
}
