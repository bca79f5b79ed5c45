/*
 * Runs one Oracle query that totals holding and pledge quantities per branch, demat account and
 * ISIN, and returns the rows as a DataTable. The rows are limited to ISINs of scrips with an
 * ISIN_CHANGE corporate action effective on or after the finance date. The connection, branch
 * settings, firm number and user come from the shared loLdcommon object, and results are reported
 * back through its gcErrormessage. The caller must open the connection first. Once the query stage
 * is reached, the finally block disposes both the connection and the adapter and sets them to
 * null, so every later call needs a fresh connection on loLdcommon.
 */
using System;
using System.Data;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;

namespace Poatoobligation
{
    public partial class poainstructions : BLL.BllDisposable
    {
        #region property declaration 
        #endregion


        #region constructor

        #endregion


        #region generic methods
        /// <summary>
        /// Returns the filled table, or null on a 32-bit process, a closed connection, an empty
        /// result or any exception, with gcErrormessage set in every case. tcScripfilter is pasted
        /// into the SQL text as it stands, so it must be empty or begin with its own " and ".
        /// </summary>
        public DataTable Offerforbuymarketinstruction(DateTime tdPoadate, string tcScripfilter, Ldcommon.ldclasslibrary loLdcommon,DateTime tdFinancedate,int tnIncludePledgestocks)
        {
            //To ensure only 64 bit execution and avoid memory leaks in execution when run under 32 bit environment or other problematic setting of PC.
            if (Environment.Is64BitOperatingSystem == true) // If the operating system is 64 bit
            {
                // This test is reached only on a 64-bit OS; on a 32-bit OS the method carries on.
                if (Environment.Is64BitProcess == false) // If 32 bit
                {
                    loLdcommon.gcErrormessage = "Error: Cannot run with 32 bit platform." + "<br>" + new ErrorMessage().messagedetails(1);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            
            // The two early returns come before the try block, so the finally cleanup does not run
            // for them and loLdcommon.gcConn keeps its object.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Error: Can't generate work sheet.Connection is closed.";
                return null;
            }

            string lcBranchfilter = string.Empty;
            string lcSubBranchfilter = string.Empty;
            DataTable loDt = new DataTable();


            string lcSqlstatement = string.Empty;
            
            try
            {
                // Branch restriction applies only to ids starting with "2" other than "2H0"; every
                // other id leaves both filters empty and returns all branches. An empty gcBranchid
                // makes Substring throw, which the catch below reports.
                if (loLdcommon.gcBranchid.Substring(0, 1)  == "2")
                {
                    if (loLdcommon.gcBranchid != "2H0")
                    {
                        // Sub-HO users get an IN list of their sub-branches; the rest are bound to
                        // their single branch code at 188.
                        if (loLdcommon.gnSubho == 1)
                        {

                            int m = 1;

                            lcBranchfilter = @" and B.pr_ng in ( ";

                            // Each code is quoted and followed by a comma, and the loop stops at
                            // the first blank entry after it. For {"A","B",""} the loop ends with
                            // "in ( 'A' , 'B' , )" after the break.
                            for (m = 0; m <= loLdcommon.gaSubbranchho.Length - 1; m++)
                            {
                                lcBranchfilter = lcBranchfilter + "'" + loLdcommon.gaSubbranchho[m] + "'" + " ,";

                                if (m + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if ((loLdcommon.gaSubbranchho[m + 1]).Trim() != string.Empty)
                                    {
                                        lcBranchfilter += " ";
                                    }
                                    else
                                    {
                                        lcBranchfilter += " )";
                                        break;
                                    }
                                }
                            }
                            // Trimming spaces and ')', then the comma, and adding " )" gives the
                            // same ending whether the loop broke or ran out. In the example above
                            // the result is "in ( 'A' , 'B'  )".
                            lcBranchfilter = lcBranchfilter.TrimEnd(' ', ')').TrimEnd(',') + " )";

                            // The first flag set, in the order tested below, picks the literal
                            // that is paired with every sub-branch code. For the family flag and
                            // {"X","Y"} the list becomes "in ( 'P0', 'X' , 'P0', 'Y'  )". This
                            // filter is inserted where alias B is client_master, not Pa_Master.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                lcSubBranchfilter += @" and B.pr_ng in ( ";

                                for (m = 0; m <= loLdcommon.gaSubbranchcode.Length - 1; m++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcSubBranchfilter = lcSubBranchfilter + " 'P0'," + " '" + loLdcommon.gaSubbranchcode[m] + "'" + " ,";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSubBranchfilter = lcSubBranchfilter + " 'P1'," + " '" + loLdcommon.gaSubbranchcode[m] + "'" + " ,";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSubBranchfilter = lcSubBranchfilter + " 'P2'," + " '" + loLdcommon.gaSubbranchcode[m] + "'" + " ,";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcSubBranchfilter = lcSubBranchfilter + " 'DM'," + " '" + loLdcommon.gaSubbranchcode[m] + "'" + " ,";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSubBranchfilter = lcSubBranchfilter + " 'TL'," + " '" + loLdcommon.gaSubbranchcode[m] + "'" + " ,";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSubBranchfilter = lcSubBranchfilter + " 'IN'," + " '" + loLdcommon.gaSubbranchcode[m] + "'" + " ,";
                                    }
                                    else
                                    {
                                        lcSubBranchfilter = lcSubBranchfilter + " 'RM'," + " '" + loLdcommon.gaSubbranchcode[m] + "'" + " ,";
                                    }

                                    if (m + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if ((loLdcommon.gaSubbranchcode[m + 1]).Trim() != string.Empty)
                                        {
                                            lcSubBranchfilter += " ";
                                        }
                                        else
                                        {
                                            lcSubBranchfilter += " )";
                                            break;
                                        }
                                    }
                                }
                                lcSubBranchfilter = lcSubBranchfilter.TrimEnd(' ', ')').TrimEnd(',') + " )";
                            }
                        }
                        else
                        {
                            // The :branchcode placeholder is detected at 186 so that its parameter
                            // is added only here.
                            lcBranchfilter = @" and B.pr_ng = :branchcode";
                        }
                    }
                }

                // The CTE sums quantities per account, set and transaction code for rows with a
                // null POA_FLAG. Holdquantity counts only '+' rows of the three hold codes.
                // Holdpledgevalue nets '990C' rows, adding '+' and subtracting '-'. The middle
                // level regroups by branch, DP id, account and ISIN, and the outer where keeps the
                // ISINs linked to ISIN_CHANGE actions.
                lcSqlstatement = @"select *  from  "
                        + " (select B.br_nch , A.Bp_id BL_DPID, A.Bpac_id BL_CLTDPID,a.isin_entitlement   Bl_isin,sum(Holdquantity) BL_HQTY,Sum(Holdpledgevalue) PLEDGEQTY "
                        + " from "
                        + " (With Maintablelatest as ( "
                        + " SELECT SUBSTR( trim(c.bp_id), 1, 16)  Bp_id"
                        + " ,  c.set_id"
                        + " ,SUBSTR( trim (c.bp_id), 1, 8)  Bpac_id          "
                        + " , c.txn_codex "
						+ " ,  c.scrip_cd , C.ISIN isin_entitlement"
                        + " ,  Sum   (CASE WHEN ( c.TXN_CODEX Like  '9900' or C.TXN_CODEX Like  '990A' Or C.TXN_CODEX Like '9123') And c.tr_ind  = '+' THEN (c.quantity) ELSE 0 END) Holdquantity"
                        + " ,  Sum (CASE WHEN (C.TXN_CODEX Like '990C') And c.tr_ind = '+' THEN c.quantity  "
                        + " WHEN (C.TXN_CODEX Like '990C') And c.tr_ind = '-'  THEN -1 * c.quantity ELSE 0 END) Holdpledgevalue "
                        + " FROM hpasys_dmat_rep c    "
                        + " Where c.POA_FLAG is null    "
                        + " and ( (c.TXN_CODEX Like  '9900' or C.TXN_CODEX Like  '990A' Or C.TXN_CODEX Like '9123') or   (C.TXN_CODEX Like '990C')) "; 
                
                // Both choices drop INVOC sets unless the second condition holds. Excluding pledge
                // stocks also drops '990C' rows whose set_id contains PLEDGE0002, and it tests the
                // 9900 case against 'PLEDGE0002A' instead.
                if (tnIncludePledgestocks == 1)
                {
                    lcSqlstatement += " and (c.set_id NOT LIKE '%INVOC%' OR (c.set_id NOT LIKE '%PLEDGE0002%' AND c.TXN_CODEX Like  '9900'))";
                }
                else
                {

                    lcSqlstatement += " and (c.set_id NOT LIKE '%INVOC%' OR (c.set_id NOT LIKE '%PLEDGE0002A%' AND c.TXN_CODEX Like  '9900') ) and (c.set_id NOT LIKE  '%PLEDGE0002%' or  c.TXN_CODEX Not Like  '990C' ) ";
                }

                // :firmnumber appears twice. The finance date is embedded as text in dd-MM-yyyy to
                // match the to_date mask, so 5 March 2024 becomes '05-03-2024'.
                lcSqlstatement += " and c.firm_nu = :firmnumber "
                               + " Group by SUBSTR( trim(c.bp_id), 1, 16), c.bpclass, c.set_id, SUBSTR( trim (c.bp_id), 1, 8), C.ISIN, c.txn_codex "
                               + " , c.scrip_cd  "
                               + " ) "
                               + " select a.*,c.cltdpno detbpid,(Case When b.cltCategory like '%PMS%' then 'Y' else 'N' End) as clientPmsflag From maintablelatest a,client_master b,beneficiary c  where a.scrip_cd=b.scripcode(+) and a.bpac_id=c.cltdpno and c.firm_nu = :firmnumber and a.bp_id=c.dpid  and c.deactive_date is null "
                               + tcScripfilter + lcSubBranchfilter
                               + " )A,Pa_Master B "
                               + " Where a.bpac_id = b.a1_ag(+) And A.bp_id = B.ben_id(+) " + lcBranchfilter
                               + " Group by Br_nch , A.Bp_id , A.Bpac_id,a.isin_entitlement) L "
                               + " where L.bl_isin in "
                               + " (Select Isin from hpasys_dmat_rep where scrip_cd in  "
                               + " (select distinct scrip_cd  from HPASYS_CORPORATE_ACTN_MST where Transaction_code='ISIN_CHANGE' and corp_eff_date>=to_date('" + tdFinancedate.ToString("dd-MM-yyyy") + "','dd-MM-yyyy')  "
                               + " Union "
                               + " select distinct a.scrip_cd  from hpasys_dmat_rep a inner join HPASYS_LIVE_CORPORATE_ACTN_MST b on a.scrip_cd = b.isin_cd_ctd where A.Isin = b.scrip_cd and b.Transaction_code='ISIN_CHANGE' and b.corp_eff_date>=to_date('" + tdFinancedate.ToString("dd-MM-yyyy") + "','dd-MM-yyyy') )) ";

                using OracleCommand loCommand = new OracleCommand(lcSqlstatement, loLdcommon.gcConn);
                // Named binding lets the single firmnumber parameter fill both placeholders;
                // positional binding would need one parameter per occurrence.
                loCommand.BindByName = true;
                loCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                // Adds branchcode only when the text uses it, keeping the parameter list in step
                // with the placeholders.
                if (lcBranchfilter.Contains(":branchcode"))
                {
                    loCommand.Parameters.Add(new OracleParameter("branchcode", loLdcommon.gcBranchcode));
                }
                // The adapter is kept on loLdcommon so the finally block can dispose it whatever
                // path is taken.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDt);

                // An empty result counts as a failure: the table is disposed and the caller gets
                // null rather than an empty table.
                if (loDt.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = "Error: Can not Continue. No instructions found!!";

                    if (loDt != null)
                    {
                        loDt.Dispose();
                    }


                    lcSqlstatement = null;

                    return null;

                }

                // On success the message carries the row count instead of an error.
                loLdcommon.gcErrormessage = "Instructions Found: " + loDt.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }


                lcSqlstatement = null;

                return loDt;
            }
            catch (Exception ex)
            {
                // The line number is parsed from the first ":line N" in the stack trace and stays
                // 0 when the trace has no line information. A match at index 0 is also ignored.
                Int32 lnLinenumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line \b(\d+)\b"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \b(\d+)\b").Index > 0)
                        lnLinenumber = Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line \b(\d+)\b").Groups[1].Value);
                }

                loLdcommon.gcErrormessage = new ErrorMessage().messagedetails(33) + ": " + ex.Message + System.Environment.NewLine + "Source: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Linenumber: " + lnLinenumber.ToString();

                // The logged SQL is whatever text was built so far, so it may be partial or empty
                // if the failure came early.
                loLdcommon.WriteToErrorLog(new ErrorMessage().messagedetails(80), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlstatement);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return null;
            }
            finally
            {
                // This block runs after the returns inside the try as well as after the catch, so
                // success, empty result and exception all leave loLdcommon without an adapter or a
                // connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        
        }

        #endregion
    }
}
