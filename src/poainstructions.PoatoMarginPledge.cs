/*
 * Builds, for one pledgee depository account and code, the table of client holdings that qualify
 * for margin pledge, after refreshing server-side breakup data and optionally writing quantities
 * from an XML file into pledge tables. PoatoMarginPledge first runs a batch database function,
 * then array-binds the XML file's distinct scrip rows into an anonymous PL/SQL block and follows
 * it with a separate pick-lock procedure call. It then assembles one large SELECT from the login
 * context kept on the shared ldclasslibrary object, fills a DataTable and returns it, or returns
 * null with gcErrormessage set. The connection on that object must already be open; once control
 * enters the try, the connection ends disposed and set to null on every path, and SqlText doubles
 * quotes in values spliced into SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using BLL;

namespace Poatoobligation
{
    public partial class poainstructions : BllDisposable
    {
        /// <summary>
        /// Doubles each single quote so a value can be placed between quotes in SQL text, for
        /// example O'Neil becomes O''Neil.
        /// </summary>
        private static string SqlText(string tcValue)
        {
            // A null input gives null back, and concatenating null in C# adds nothing, so a null
            // account or code becomes an empty literal ''.
            if (tcValue == null)
            {
                return null;
            }
            return tcValue.Replace("'", "''");
        }

        /// <summary>
        /// Returns the filled table, or null with loLdcommon.gcErrormessage explaining why.
        /// tcScripfilter and tcClientfilter are '~'-separated lists, tdMarketdate feeds only the
        /// ben_ac_dtls check, and tnAngleselection picks the query shape. tcPledgeedpid must be at
        /// least two characters long, because its first two characters choose several branches.
        /// </summary>
        public DataTable PoatoMarginPledge(DateTime tdPoadate, string tcScripfilter, string tcClientfilter, ldclasslibrary loLdcommon, DateTime tdMarketdate, string tcPledgeedpcode, string tcPledgeedpid, int tnAngleselection, string tcXmlfile)
        {
            // The condition is true only for a 32-bit process on a 64-bit OS. These two returns
            // sit outside the try, so the finally block does not run and the connection object is
            // left in place and is not disposed.
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                loLdcommon.gcErrormessage = "Please select 32-bit DE for Margin Pledge ";

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            // The method never opens the connection itself; the caller must open it first.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "ERROR:  Please Open Connection.";
                return null;
            }
            DataTable loMampledge = new DataTable();
            string lcSqlcmd = string.Empty;

            try
            {
                // The one-letter flag passed as the last argument of the batch function is chosen
                // only by the first two characters of the pledgee DP id.
                string filterRMSIN = "P";
                if (tcPledgeedpid.Substring(0, 2) == "91")
                {
                    filterRMSIN = "V";
                }
                
                // Runs the stored function through a SELECT FROM dual so that its return value
                // comes back as the single RETURNCODE column read below.
                lcSqlcmd = "Select Pro_Bat_Depmrgn_Breakup(2,'MAMBRK'" + ",'" + loLdcommon.gcFirmnumber + "'";
                lcSqlcmd = lcSqlcmd + ",To_date('" + tdPoadate.ToString("dd/MM/yyyy") + "','dd/mm/yyyy')";
                lcSqlcmd = lcSqlcmd + ",'" + filterRMSIN + "') As RETURNCODE From dual";
                
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loMampledge);
                if (loMampledge.Rows.Count != 0)
                {
                    // A RETURNCODE of 1 is treated as failure: the connection is closed and null
                    // is returned. The finally block still disposes the adapter and the
                    // connection.
                    if (Convert.ToInt16(loMampledge.Rows[0]["RETURNCODE"]) == 1)
                    {
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        loLdcommon.gcErrormessage = "Error : Executing Pro_Bat_Depmrgn_Breakup Procedure";
                        if (loMampledge!=null)
                        {
                            loMampledge.Dispose();
                            loMampledge = null;
                        }
                        return null;
                    }
                }
                // Becomes true when any XML row has a non-empty DP_ID. That choice decides whether
                // rows are deduplicated by scrip alone or by scrip plus DP id, and which PL/SQL
                // block runs.
                bool lnStkinRMS = false;
                // When no file exists at tcXmlfile, the whole push step is skipped and the method
                // goes straight to the eligibility query. lcSqlcmd is cleared first, so an error
                // raised while reading the file is logged with empty SQL text.
                if (File.Exists(tcXmlfile))
                {
                    lcSqlcmd = string.Empty;
                    DataTable loDbCfs = new DataTable();
                    // The file must yield columns named SCRIP_CD, TOT_QTY and DP_ID, since each
                    // row is indexed by those names below.
                    loDbCfs.ReadXml(tcXmlfile);

                    for (int lnI = 0; lnI <= loDbCfs.Rows.Count - 1; lnI++)
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(loDbCfs.Rows[lnI]["DP_ID"])))
                        {
                            lnStkinRMS = true;
                        }
                    }
                    // These are parallel lists: position i in lcScripcode, lcDpId and loFreebnft
                    // describes one array-bind row. lcMylist_key only serves to detect duplicates.
                    List<string> lcMylist_key = new List<string>();
                    List<string> lcScripcode = new List<string>();
                    List<string> lcDpId = new List<string>();
                    List<double> loFreebnft = new List<double>();
                    if (!lnStkinRMS)
                    {
                        // Keeps the first TOT_QTY seen for each scrip and ignores later rows for
                        // the same scrip; quantities are not added. For example, rows (A,100),
                        // (A,50), (B,20) give scrips [A,B] and quantities [100,20].
                        for (int lnI = 0; lnI <= loDbCfs.Rows.Count - 1; lnI++)
                        {
                            if (lcScripcode.IndexOf(Convert.ToString(loDbCfs.Rows[lnI]["SCRIP_CD"])) < 0)
                            {
                                lcScripcode.Add(Convert.ToString(loDbCfs.Rows[lnI]["SCRIP_CD"]));
                                loFreebnft.Add(Convert.ToDouble(loDbCfs.Rows[lnI]["TOT_QTY"]));
                            }
                        }
                    }
                    else
                    {
                        // The duplicate key is SCRIP_CD and DP_ID concatenated. For example,
                        // (A,X1,100) and (A,X2,30) stay as two entries, while a repeated (A,X1)
                        // keeps only its first quantity.
                        for (int lnI = 0; lnI <= loDbCfs.Rows.Count - 1; lnI++)
                        {
                            if (lcMylist_key.IndexOf(Convert.ToString(loDbCfs.Rows[lnI]["SCRIP_CD"]) + Convert.ToString(loDbCfs.Rows[lnI]["DP_ID"])) < 0)
                            {
                                lcMylist_key.Add(Convert.ToString(loDbCfs.Rows[lnI]["SCRIP_CD"]) + Convert.ToString(loDbCfs.Rows[lnI]["DP_ID"]));
                                lcScripcode.Add(Convert.ToString(loDbCfs.Rows[lnI]["SCRIP_CD"]));
                                lcDpId.Add(Convert.ToString(loDbCfs.Rows[lnI]["DP_ID"]));
                                loFreebnft.Add(Convert.ToDouble(loDbCfs.Rows[lnI]["TOT_QTY"]));
                            }
                        }
                    }
                    // With no usable rows, no DML runs. This also avoids an ArrayBindCount of zero
                    // on the array-bound command.
                    if (lcScripcode.Count != 0)
                    {
                        using OracleCommand loSqlcmd = loLdcommon.gcConn.CreateCommand();
                        // The size limits mean a scrip code longer than 10 characters, or a DP id
                        // longer than 12, will not fit these parameters.
                        OracleParameter loParascrip = new OracleParameter("tcScripcode", OracleDbType.NVarchar2, 10, ParameterDirection.Input);
                        OracleParameter loPardpid = new OracleParameter("tcDpId", OracleDbType.NVarchar2, 12, ParameterDirection.Input);
                        OracleParameter loParqty = new OracleParameter("tnQty", OracleDbType.Double);

                        if (!lnStkinRMS)
                        {
                            // When bound with arrays, this anonymous block runs once per scrip.
                            // Each run resets the MAMPLEDGE row for that scrip and account,
                            // deletes the scrip's TMP_PLEDGE_STK_EXCP row and inserts it again
                            // with the new quantity. The account match is DP id and client code
                            // concatenated.
                            lcSqlcmd = "BEGIN UPDATE MAMPLEDGE SET FREE_QTY=0,NEW_QTY=100 where scrip_cd=:tcScripcode and dp_id||clisubac='" + SqlText(tcPledgeedpid) + SqlText(tcPledgeedpcode) + "' and batch_no!=0;delete from TMP_PLEDGE_STK_EXCP where cono='" + loLdcommon.gcFirmnumber + "' and trim(Dp_id||Drf_No)='" + SqlText(tcPledgeedpid)  + SqlText(tcPledgeedpcode)  + "' AND SCRIP_CD=:tcScripcode; INSERT INTO TMP_PLEDGE_STK_EXCP(CONO, DP_ID, DRF_NO, SCRIP_CD, TOT_QTY) VALUES ('"+ loLdcommon.gcFirmnumber + "','" +SqlText(tcPledgeedpid) + "','" + SqlText(tcPledgeedpcode) + "',:tcScripcode,:tnQty); end;";
                            loSqlcmd.CommandText = lcSqlcmd;
                            loSqlcmd.CommandType = CommandType.Text;
                            // BindByName makes ODP.NET match :tcScripcode and :tnQty by name, so
                            // the order of Parameters.Add does not matter. Only parameters named
                            // in the block are added.
                            loSqlcmd.BindByName = true;
                            // ArrayBindCount tells ODP.NET that each parameter value is an array
                            // of this length. The Value arrays assigned below must therefore be
                            // exactly lcScripcode.Count long, which the parallel lists guarantee.
                            loSqlcmd.ArrayBindCount = lcScripcode.Count;
                            loParascrip.Value = lcScripcode.ToArray();
                            loParqty.Value = loFreebnft.ToArray();
                            loSqlcmd.Parameters.Clear();
                            loSqlcmd.Parameters.Add(loParascrip);
                            loSqlcmd.Parameters.Add(loParqty);

                            // One call runs the block for every array element.
                            loSqlcmd.ExecuteNonQuery();

                            //clear the batch....... very important
                            loSqlcmd.CommandText = "BEGIN pkg_sepg_rmsupload.Sp_upd_picklockqty(" + loLdcommon.gcFirmnumber + ",'" + SqlText(tcPledgeedpid) + SqlText(tcPledgeedpcode) + "','SEPG', 'BO'); DBMS_ALERT.SIGNAL('RealTimePledgeMarking','RealTimePledgeMarking'); End;";
                            // The follow-up block has no bind variables. Parameters are cleared
                            // and ArrayBindCount is reset to 0 so that it runs once as a plain
                            // statement and not as another array execution.
                            loSqlcmd.Parameters.Clear();

                            loSqlcmd.ArrayBindCount = 0;
                            loSqlcmd.CommandType = CommandType.Text;
                            loSqlcmd.ExecuteNonQuery();
                        }
                        else
                        {
                            // Same idea as the block above, but DP id and client code are matched
                            // separately, and the scrip's row in PLEDGE_FREEBNFT is also replaced,
                            // keyed on the POA date written as dd/MM/yyyy text. DBMS_ALERT.SIGNAL
                            // sits inside this array-bound block, so it runs once per array row;
                            // the other branch signals once, in its follow-up call.
                            lcSqlcmd = "BEGIN UPDATE MAMPLEDGE SET FREE_QTY=0,NEW_QTY=100 where scrip_cd=:tcScripcode and dp_id='" + SqlText(tcPledgeedpid) + "' and clisubac='" + SqlText(tcPledgeedpcode) + "' and batch_no!=0;delete from TMP_PLEDGE_STK_EXCP where cono='" + loLdcommon.gcFirmnumber + "' and dp_id='" + SqlText(tcPledgeedpid) + "' and Drf_No='" + SqlText(tcPledgeedpcode) + "' and scrip_cd=:tcScripcode and dp_id=:tcDpId; INSERT INTO TMP_PLEDGE_STK_EXCP(CONO, DP_ID, DRF_NO, SCRIP_CD, TOT_QTY) VALUES ('" + loLdcommon.gcFirmnumber + "' , '" + SqlText(tcPledgeedpid) + "' , '" + SqlText(tcPledgeedpcode) + "',:tcScripcode,:tnQty); DELETE FROM PLEDGE_FREEBNFT where pdd_no = '" + tdPoadate.ToString("dd/MM/yyyy") + "' and cmcode= '" + loLdcommon.gcFirmnumber + "' and action_typ = 'MA' and cl_type = 'BR' and scrip_cd = :tcScripcode and cl_acc = '" + SqlText(tcPledgeedpcode) + "' and dep_acc_no = :tcDpId; insert into PLEDGE_FREEBNFT(PDD_NO, CMCODE, DP_ID, CL_ACC, ACTION_TYP, CL_TYPE, SCRIP_CD, QUANTITY, REMARK) VALUES('" +tdPoadate.ToString("dd/MM/yyyy") + "', '" + loLdcommon.gcFirmnumber + "',:tcDpId, '" + SqlText(tcPledgeedpcode) + "','MA','BR',:tcScripcode,:tnQty,''); DBMS_ALERT.SIGNAL('RealTimePledgeMarking','RealTimePledgeMarking'); End;";
                            loSqlcmd.CommandText = lcSqlcmd;
                            loSqlcmd.CommandType = CommandType.Text;
                            loSqlcmd.BindByName = true;
                            loSqlcmd.ArrayBindCount = lcScripcode.Count;
                            loParascrip.Value = lcScripcode.ToArray();
                            // :tcDpId appears only in this block, so the DP id array is bound only
                            // here. It is used in the delete conditions and in the PLEDGE_FREEBNFT
                            // insert.
                            loPardpid.Value = lcDpId.ToArray();
                            loParqty.Value = loFreebnft.ToArray();
                            loSqlcmd.Parameters.Clear();
                            loSqlcmd.Parameters.Add(loParascrip);
                            loSqlcmd.Parameters.Add(loPardpid);
                            loSqlcmd.Parameters.Add(loParqty);

                            loSqlcmd.ExecuteNonQuery();

                            //clear the batch....... very important
                            loSqlcmd.CommandText = "BEGIN pkg_sepg_rmsupload.Sp_upd_picklockqty(" + loLdcommon.gcFirmnumber + ",'" + SqlText(tcPledgeedpid) + SqlText(tcPledgeedpcode) + "','SEPG', 'BO'); End;";
                            loSqlcmd.Parameters.Clear();

                            loSqlcmd.ArrayBindCount = 0;
                            loSqlcmd.CommandType = CommandType.Text;
                            loSqlcmd.ExecuteNonQuery();
                        }
                        // Releases all three parameter objects, including loPardpid in the branch
                        // that never added it to the command.
                        if (loParascrip != null)
                        {
                            loParascrip.Dispose();
                            loPardpid.Dispose();
                            loParqty.Dispose();
                            loParascrip = null;
                            loPardpid = null;
                            loParqty = null;
                        }
                        
                    }
                    // Empties the working lists and the table read from XML before the query
                    // phase; none of them are used afterwards.
                    if (lcMylist_key != null)
                    {
                        lcMylist_key.Clear();
                        lcScripcode.Clear();
                        lcDpId.Clear();
                        loFreebnft.Clear();
                        lcMylist_key = null;
                        lcScripcode = null;
                        lcDpId = null;
                        loFreebnft = null;
                    }
                    if (loDbCfs!=null)
                    {
                        loDbCfs.Rows.Clear();
                        loDbCfs.Dispose();
                        loDbCfs = null;
                    }
                }

                // Uses a new table so the eligibility query's columns do not merge with the
                // RETURNCODE column from the first Fill.
                loMampledge = new DataTable();
                string lcLoginexch = string.Empty;
                string lcSpecsettcriteria = string.Empty;

                // lcLoginexch stays empty, so no login_cl_type restriction is added to the query,
                // unless the branch id starts with "B" and is not exactly "BRANCH". The branch id
                // must be non-empty for Substring(0, 1) to succeed.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "B")
                {
                    if (loLdcommon.gcBranchid != "BRANCH")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int loI = 1;
                            // With 75 or fewer sub-branch entries, or an individual login, the
                            // names are spliced into the query as a literal IN list. Otherwise a
                            // subquery is used instead.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)// for 75 subbrokers Or for individual login
                            {
                                lcLoginexch = "'fin_clients'";
                                // Stops after appending an entry whose next entry is blank. For
                                // example, {"S1","S2"," "} gives 'fin_clients','S1','S2'.
                                for (loI = 0; loI <= loLdcommon.gaSubbranchho.Length - 1; loI++)
                                {
                                    lcLoginexch = lcLoginexch + ",'" + loLdcommon.gaSubbranchho[loI] + "'";

                                    if (loI + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[loI + 1].Trim() != string.Empty)
                                        {
                                            lcLoginexch = lcLoginexch + "";
                                        }
                                        else
                                        {
                                            lcLoginexch = lcLoginexch + "";
                                            break;
                                        }
                                    }
                                }
                                if (loLdcommon.gnFamilyfilter == 1 ||
                                    loLdcommon.gnSubFamilyfilter == 1 ||
                                    loLdcommon.gnDealerfilter == 1 ||
                                    loLdcommon.gnTeamleaderfilter == 1 ||
                                    loLdcommon.gnIntroducerfilter == 1 ||
                                    loLdcommon.gnRelationshipfilter == 1 ||
                                    loLdcommon.gnCurDealerfilter == 1)
                                {
                                    loI = 0;
                                    lcSpecsettcriteria = lcSpecsettcriteria + "'fin_clients'";
                                    
                                    for (loI = 0; loI <= loLdcommon.gaSubbranchcode.Length - 1; loI++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {

                                            lcSpecsettcriteria = lcSpecsettcriteria + ",'" + loLdcommon.gaSubbranchcode[loI] + "'";

                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {

                                            lcSpecsettcriteria = lcSpecsettcriteria + ",'" + loLdcommon.gaSubbranchcode[loI] + "'";

                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {

                                            lcSpecsettcriteria = lcSpecsettcriteria + ",'" + loLdcommon.gaSubbranchcode[loI] + "'";

                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                           
                                            lcSpecsettcriteria = lcSpecsettcriteria + ",'" + loLdcommon.gaSubbranchcode[loI] + "'";

                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {

                                            lcSpecsettcriteria = lcSpecsettcriteria + ",'" + loLdcommon.gaSubbranchcode[loI] + "'";

                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {

                                            lcSpecsettcriteria = lcSpecsettcriteria + ",'" + loLdcommon.gaSubbranchcode[loI] + "'";

                                        }
                                        else
                                        {

                                            lcSpecsettcriteria = lcSpecsettcriteria + ",'" + loLdcommon.gaSubbranchcode[loI] + "'";

                                        }

                                        if (loI + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[loI + 1].Trim() != string.Empty)
                                            {
                                                lcSpecsettcriteria = lcSpecsettcriteria + ",";
                                            }
                                            else
                                            {
                                                lcSpecsettcriteria = lcSpecsettcriteria + "";
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else// for more than 75 subbrokers
                            {
                                // This text is a subquery, so the later "login_cl_type in (" +
                                // lcLoginexch + ")" becomes an IN over the logins whose
                                // Head_Broker matches the user id.
                                lcLoginexch = "select trim(sb.login_name) from cdslhold.userdef_mst sb";
                                lcLoginexch = lcLoginexch + " where  sb.cmcode='" + loLdcommon.gcFirmnumber + "'  and Sb.Head_Broker =" + loLdcommon.gcUserid + " ";

                            }
                        }
                        else
                        {
                            // Without sub-HO access, only the user's own branch code is allowed.
                            lcLoginexch = "('" + loLdcommon.gcBranchcode + "')";
                        }
                    }
                }
                lcSqlcmd = string.Empty;
                // Selection 1 carries series through every level and filters on a.series. Any
                // other value leaves series out and filters on b.series from instmast. Both shapes
                // are otherwise built the same way.
                if (tnAngleselection == 1)
                {
                    lcSqlcmd += "select a.cmcode,";

                    lcSqlcmd += " CLIENT_CD, ";
                    lcSqlcmd += "a.scrip_cd, ";
                    lcSqlcmd += " a.series ";
                    // The extra output columns are added when a client filter is given or the
                    // login is a specific branch, using the same branch test as the lcLoginexch
                    // block.
                    if (!string.IsNullOrEmpty(tcClientfilter) || (loLdcommon.gcBranchid.Substring(0, 1) == "B" && loLdcommon.gcBranchid != "BRANCH"))
                    {
                        lcSqlcmd += " , login_cl_type";
                        lcSqlcmd += " , SETTLEMENT";
                        lcSqlcmd += " , ACTION_TYPE";
                    }
                    // When access control is on, each row gets four permission columns computed by
                    // database functions for this user and firm.
                    if (loLdcommon.gnAccessControl == 1)
                    {
                        lcSqlcmd += " , UserSegmentRights(" + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "',b.sg_code,B.Exchcode,'E')  user_Exc_rights";
                        lcSqlcmd += " , UserSegmentRights(" + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "',b.sg_code,'NSE', 'A')  user_seg_rights";
                        lcSqlcmd += " , ProductControl(" + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "',b.secu_type,'NSE') ProductControl";
                        lcSqlcmd += " , ExchangeControl('NSE', " + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "') ExchControl";
                    }

                    lcSqlcmd += " from (";

                    lcSqlcmd += " Select a.cmcode,CLIENT_CD, ";
                    lcSqlcmd += "scrip_cd, ";
                    lcSqlcmd += " series, ";

                    lcSqlcmd += " nvl(balance_qty,0) free_qty, 0 maxpledge, sum(balance_qty) totqty, 0 sett_qty, 0 dummy_qty ";
                    lcSqlcmd += " from ";
                    lcSqlcmd += " (Select a.cmcode,coalesce(cl_id, a.acno) CLIENT_CD, ";
                    lcSqlcmd += "scrip_cd, ";
                    lcSqlcmd += " series, ";

                    // A holding's balance counts only when its rounded mtom is below its margin;
                    // an mtom under .5 is treated as 0. For example, mtom 0.4 with margin 10 keeps
                    // the balance, while mtom 12.6 rounds to 13 and zeroes it. The outer
                    // free_qty>0 then drops the zeroed rows.
                    lcSqlcmd += " case when  (coalesce((case when a.mtom < .5 ";
                    lcSqlcmd += " then 0 else round(a.mtom) end), 0)) < a.margin then nvl(balance_qty,0) else 0 end  balance_qty " + "\n";
                    
                    // The optional login_cl_type IN clause is inserted here when lcLoginexch is
                    // not empty.
                    lcSqlcmd += " from cdslhold.multimargin a inner join boduser.benmst b on a.cmcode = b.cmcode and a.totalno = b.totalno and a.ben_type = 'RB' " + (lcLoginexch == string.Empty ? "" : "and a.login_cl_type in (" + lcLoginexch + ")") + " and b.trtype in ('IN') "  + "\n";

                    lcSqlcmd += " where a.cmcode='" + loLdcommon.gcFirmnumber + "' ";
                    lcSqlcmd += " and perent='" + SqlText(tcPledgeedpid) + "' ";
                    lcSqlcmd += " and perchild='" + SqlText(tcPledgeedpcode) + "') a  group by a.cmcode,nvl(balance_qty,0),scrip_cd,series,CLIENT_CD order by scrip_cd ";

                    lcSqlcmd += " ) a inner join instmast b on (a.scrip_cd=b.scrip_cd) ";
                    lcSqlcmd += " where free_qty>0 and a.series in('EQ','BE','BZ') ";
                    lcSqlcmd += " and rto_margin='Y' ";
                    lcSqlcmd += " and product!='FUTSTK' ";
                    lcSqlcmd += " and product!='OPTSTK' ";
                    if (!string.IsNullOrEmpty(tcClientfilter))
                    {
                        // Turns the '~'-separated filter into a quoted IN list after doubling
                        // quotes. For example, C1~C2 becomes ('C1','C2').
                        lcSqlcmd +=" and a.CLIENT_CD in ('" + SqlText(tcClientfilter).Replace("~", "','") + "')";
                    }
                    if (!string.IsNullOrEmpty(tcScripfilter))
                    {
                        lcSqlcmd += " and b.scrip_cd in ('" + SqlText(tcScripfilter).Replace("~", "','") + "')";
                    }

                    // The first two characters of the pledgee DP id decide how rmsmain is matched:
                    // by client id for "63", otherwise by mobile_no equal to the pledgee code. The
                    // same switch is repeated in every half of the query.
                    if (tcPledgeedpid.Substring(0, 2) == "63")
                    {
                        // This first half of the UNION keeps only holdings that have a matching
                        // rmsmain stock row.
                        lcSqlcmd += " and exists(select 1 from rmsmain R where a.cmcode=R.cmcode and a.CLIENT_CD=R.CL_ID and a.scrip_cd=R.scrip_cd and series='EQ' and R.exchcode = 'N' and R.product in ('CSH','BCAB','CMC','BID') and qty>0 and category_ind!='Z' and stktype='P'  group by R.scrip_cd,R.mobile_no)";
                    }
                    else
                    {
                        lcSqlcmd += " and exists(select 1 from rmsmain where cmcode='" + loLdcommon.gcFirmnumber + "' and mobile_no='" + SqlText(tcPledgeedpcode) + "' and scrip_cd=a.scrip_cd and series='EQ' and exchcode = 'N' and product in ('CSH','BCAB','CMC','BID') and qty>0 and category_ind!='Z' and stktype='P' group by scrip_cd,mobile_no)";
                    }

                    // The second half repeats the same base selection but keeps holdings with no
                    // matching rmsmain row. UNION then merges both halves and removes duplicate
                    // rows.
                    lcSqlcmd += " union select a.cmcode,";

                    lcSqlcmd += " CLIENT_CD, ";
                    lcSqlcmd += "a.scrip_cd, ";
                    lcSqlcmd += " a.series ";
                    if (!string.IsNullOrEmpty(tcClientfilter) || (loLdcommon.gcBranchid.Substring(0, 1) == "B" && loLdcommon.gcBranchid != "BRANCH"))
                    {
                        lcSqlcmd += " , login_cl_type";
                        lcSqlcmd += " , SETTLEMENT";
                        lcSqlcmd += " , ACTION_TYPE";
                    }
                    if (loLdcommon.gnAccessControl == 1)
                    {
                        lcSqlcmd += " , UserSegmentRights(" + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "',b.sg_code,B.Exchcode,'E')  user_Exc_rights";
                        lcSqlcmd += " , UserSegmentRights(" + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "',b.sg_code,'NSE', 'A')  user_seg_rights";
                        lcSqlcmd += " , ProductControl(" + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "',b.secu_type,'NSE') ProductControl";
                        lcSqlcmd += " , ExchangeControl('NSE', " + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "') ExchControl";
                    }

                    lcSqlcmd += " from (";


                    lcSqlcmd += " Select a.cmcode,CLIENT_CD, ";
                    lcSqlcmd += "scrip_cd, ";
                    lcSqlcmd += " series, ";

                    lcSqlcmd += " nvl(balance_qty,0) free_qty, 0 maxpledge, sum(balance_qty) totqty, 0 sett_qty, 0 dummy_qty ";
                    lcSqlcmd += " from ";
                    lcSqlcmd += " (Select a.cmcode,coalesce(cl_id, a.acno) CLIENT_CD, ";
                    lcSqlcmd += "scrip_cd, ";
                    lcSqlcmd += " series, ";

                    lcSqlcmd += " case when  (coalesce((case when a.mtom < .5 "; 
                    lcSqlcmd += " then 0 else round(a.mtom) end), 0)) < a.margin then nvl(balance_qty,0) else 0 end  balance_qty " + "\n";
                  
                    lcSqlcmd += " from cdslhold.multimargin a inner join boduser.benmst b on a.cmcode = b.cmcode and a.totalno = b.totalno and a.ben_type = 'RB' " + (lcLoginexch == string.Empty ? "" : "and a.login_cl_type in (" + lcLoginexch + ")") + " and b.trtype in ('IN') " + "\n";

                    lcSqlcmd += " where a.cmcode='" + loLdcommon.gcFirmnumber + "' ";

                    lcSqlcmd += " and perent='" + SqlText(tcPledgeedpid) + "' ";
                    lcSqlcmd += " and perchild='" + SqlText(tcPledgeedpcode) + "') a group by a.cmcode,nvl(balance_qty,0),scrip_cd,series,CLIENT_CD order by scrip_cd ";

                    lcSqlcmd += " ) a inner join instmast b on (a.scrip_cd=b.scrip_cd) ";
                    lcSqlcmd += " where free_qty>0 and a.series in('EQ','BE','BZ') ";
                    lcSqlcmd += " and rto_margin='Y' ";
                    lcSqlcmd += " and product!='FUTSTK' ";
                    lcSqlcmd += " and product!='OPTSTK' ";
                    if (!string.IsNullOrEmpty(tcClientfilter))
                    {
                        lcSqlcmd +=" and a.CLIENT_CD in ('" + SqlText(tcClientfilter).Replace("~", "','") + "')";
                    }
                    if (!string.IsNullOrEmpty(tcScripfilter))
                    {
                        lcSqlcmd += " and b.scrip_cd in ('" + SqlText(tcScripfilter).Replace("~", "','") + "')";
                    }
                    // Also drops scrips that have a nonzero ben_ac_dtls balance on the market date
                    // with the listed demat reasons for this account. This check appears only in
                    // the second half.
                    lcSqlcmd += " and not exists(select 1 from cdslhold.ben_ac_dtls where demat_date='" + tdMarketdate.ToString("dd/MM/yyyy") + "' and demat_reason in ('54','55','56') and cmcode='" + loLdcommon.gcFirmnumber + "' and Dp_id='" + SqlText(tcPledgeedpid) + "' and Drf_No='" + SqlText(tcPledgeedpcode) + "' and scrip_cd=a.scrip_cd and balqty!=0)";
                    if (tcPledgeedpid.Substring(0, 2) == "63")
                    {
                        lcSqlcmd += " and not exists(select 1 from rmsmain R where a.cmcode=R.cmcode and a.CLIENT_CD=R.CL_ID and a.scrip_cd=R.scrip_cd and series='EQ' and R.exchcode = 'N' and R.product in ('CSH','BCAB','CMC','BID') and qty>0 and category_ind!='Z' and stktype='P'  group by R.scrip_cd,R.mobile_no)";
                    }
                    else
                    {
                        lcSqlcmd += " and not exists(select 1 from rmsmain where cmcode='" + loLdcommon.gcFirmnumber + "' and mobile_no='" + SqlText(tcPledgeedpcode) + "' and scrip_cd=a.scrip_cd and series='EQ' and exchcode = 'N' and product in ('CSH','BCAB','CMC','BID') and qty>0 and category_ind!='Z' and stktype='P' group by scrip_cd,mobile_no)";
                    }
                    // This final ORDER BY applies to the whole UNION result.
                    lcSqlcmd += " order by scrip_cd";
                }
                else
                {
                    // Same structure as the selection-1 query, without the series column, and with
                    // the series filter applied to instmast.
                    lcSqlcmd += "select a.cmcode,";
                   
                    lcSqlcmd += " CLIENT_CD, ";
                    lcSqlcmd += "a.scrip_cd ";
                    if (!string.IsNullOrEmpty(tcClientfilter) || (loLdcommon.gcBranchid.Substring(0, 1) == "B" && loLdcommon.gcBranchid != "BRANCH"))
                    {
                        lcSqlcmd += " , login_cl_type";
                        lcSqlcmd += " , SETTLEMENT";
                        lcSqlcmd += " , ACTION_TYPE";
                    }
                    if (loLdcommon.gnAccessControl == 1)
                    {
                        lcSqlcmd += " , UserSegmentRights(" + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "',b.sg_code,B.Exchcode,'E')  user_Exc_rights";
                        lcSqlcmd += " , UserSegmentRights(" + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "',b.sg_code,'NSE', 'A')  user_seg_rights";
                        lcSqlcmd += " , ProductControl(" + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "',b.secu_type,'NSE') ProductControl";
                        lcSqlcmd += " , ExchangeControl('NSE', " + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "') ExchControl";
                    }
                    lcSqlcmd += " from (";

                    lcSqlcmd += " Select a.cmcode,CLIENT_CD, ";
                    lcSqlcmd += "scrip_cd, ";

                    lcSqlcmd += " nvl(balance_qty,0) free_qty, 0 maxpledge, sum(balance_qty) totqty, 0 sett_qty, 0 dummy_qty ";
                    lcSqlcmd += " from ";
                    lcSqlcmd += " (Select a.cmcode,coalesce(cl_id, a.acno) CLIENT_CD, ";
                    lcSqlcmd += "scrip_cd, ";

                    lcSqlcmd += " case when  (coalesce((case when a.mtom < .5 ";
                    lcSqlcmd += " then 0 else round(a.mtom) end), 0)) < a.margin then nvl(balance_qty,0) else 0 end  balance_qty " + "\n";
                   
                    lcSqlcmd += " from cdslhold.multimargin a inner join boduser.benmst b on a.cmcode = b.cmcode and a.totalno = b.totalno and a.ben_type = 'RB' " + (lcLoginexch == string.Empty ? "" : "and a.login_cl_type in (" + lcLoginexch + ")") + " and b.trtype in ('IN') " + "\n";

                    lcSqlcmd += " where a.cmcode='" + loLdcommon.gcFirmnumber + "' ";
                    lcSqlcmd += " and perent='" + SqlText(tcPledgeedpid) + "' ";
                    lcSqlcmd += " and perchild='" + SqlText(tcPledgeedpcode) + "') a group by a.cmcode,nvl(balance_qty,0),scrip_cd,CLIENT_CD order by scrip_cd ";

                    lcSqlcmd += " ) a inner join instmast b on (a.scrip_cd=b.scrip_cd) ";
                    lcSqlcmd += " where free_qty>0 and b.series in('EQ','BE','BZ') ";
                    lcSqlcmd += " and rto_margin='Y' ";
                    lcSqlcmd += " and product!='FUTSTK' ";
                    lcSqlcmd += " and product!='OPTSTK' ";
                    if (!string.IsNullOrEmpty(tcClientfilter))
                    {
                        lcSqlcmd +=" and a.CLIENT_CD in ('" + SqlText(tcClientfilter).Replace("~", "','") + "')";
                    }
                    if (!string.IsNullOrEmpty(tcScripfilter))
                    {
                        lcSqlcmd += " and b.scrip_cd in ('" + SqlText(tcScripfilter).Replace("~", "','") + "')";
                    }

                    if (tcPledgeedpid.Substring(0, 2) == "63")
                    {
                        lcSqlcmd += " and exists(select 1 from rmsmain R where a.cmcode=R.cmcode and a.CLIENT_CD=R.CL_ID and a.scrip_cd=R.scrip_cd and series='EQ' and R.exchcode = 'N' and R.product in ('CSH','BCAB','CMC','BID') and qty>0 and category_ind!='Z' and stktype='P'  group by R.scrip_cd,R.mobile_no)";
                    }
                    else
                    {
                        lcSqlcmd += " and exists(select 1 from rmsmain where cmcode='" + loLdcommon.gcFirmnumber + "' and mobile_no='" + SqlText(tcPledgeedpcode) + "' and scrip_cd=a.scrip_cd and series='EQ' and exchcode = 'N' and product in ('CSH','BCAB','CMC','BID') and qty>0 and category_ind!='Z' and stktype='P' group by scrip_cd,mobile_no)";
                    }

                    lcSqlcmd += " union select a.cmcode,";
                    
                    lcSqlcmd += " CLIENT_CD, ";
                    lcSqlcmd += "a.scrip_cd ";
                    if (!string.IsNullOrEmpty(tcClientfilter) || (loLdcommon.gcBranchid.Substring(0, 1) == "B" && loLdcommon.gcBranchid != "BRANCH"))
                    {
                        lcSqlcmd += " , login_cl_type";
                        lcSqlcmd += " , SETTLEMENT";
                        lcSqlcmd += " , ACTION_TYPE";
                    }
                    if (loLdcommon.gnAccessControl == 1)
                    {
                        lcSqlcmd += " , UserSegmentRights(" + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "',b.sg_code,B.Exchcode,'E')  user_Exc_rights";
                        lcSqlcmd += " , UserSegmentRights(" + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "',b.sg_code,'NSE', 'A')  user_seg_rights";
                        lcSqlcmd += " , ProductControl(" + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "',b.secu_type,'NSE') ProductControl";
                        lcSqlcmd += " , ExchangeControl('NSE', " + loLdcommon.gcUserid + ",'" + loLdcommon.gcFirmnumber + "') ExchControl";
                    }
                    lcSqlcmd += " from (";

                    lcSqlcmd += " Select a.cmcode,CLIENT_CD, ";
                    lcSqlcmd += "scrip_cd, ";

                    lcSqlcmd += " nvl(balance_qty,0) free_qty, 0 maxpledge, sum(balance_qty) totqty, 0 sett_qty, 0 dummy_qty ";
                    lcSqlcmd += " from ";
                    lcSqlcmd += " (Select a.cmcode,coalesce(cl_id, a.acno) CLIENT_CD, ";
                    lcSqlcmd += "scrip_cd, ";

                    lcSqlcmd += " case when  (coalesce((case when a.mtom < .5 ";
                    lcSqlcmd += " then 0 else round(a.mtom) end), 0)) < a.margin then nvl(balance_qty,0) else 0 end  balance_qty " + "\n";
                    
                    lcSqlcmd += " from cdslhold.multimargin a inner join boduser.benmst b on a.cmcode = b.cmcode and a.totalno = b.totalno and a.ben_type = 'RB' " + (lcLoginexch == string.Empty ? "" : "and a.login_cl_type in (" + lcLoginexch + ")") + " and b.trtype in ('IN') " + "\n";

                    lcSqlcmd += " where a.cmcode='" + loLdcommon.gcFirmnumber + "' ";
                    lcSqlcmd += " and perent='" + SqlText(tcPledgeedpid) + "' ";
                    lcSqlcmd += " and perchild='" + SqlText(tcPledgeedpcode) + "') a group by a.cmcode,nvl(balance_qty,0),scrip_cd,CLIENT_CD order by scrip_cd ";

                    lcSqlcmd += " ) a inner join instmast b on (a.scrip_cd=b.scrip_cd) ";
                    lcSqlcmd += " where free_qty>0 and b.series in('EQ','BE','BZ') ";
                    lcSqlcmd += " and rto_margin='Y' ";
                    lcSqlcmd += " and product!='FUTSTK' ";
                    lcSqlcmd += " and product!='OPTSTK' ";
                    if (!string.IsNullOrEmpty(tcClientfilter))
                    {
                        lcSqlcmd +=" and a.CLIENT_CD in ('" + SqlText(tcClientfilter).Replace("~", "','") + "')";
                    }
                    if (!string.IsNullOrEmpty(tcScripfilter))
                    {
                        lcSqlcmd += " and b.scrip_cd in ('" + SqlText(tcScripfilter).Replace("~", "','") + "')";
                    }
                    lcSqlcmd += " and not exists(select 1 from cdslhold.ben_ac_dtls where demat_date='" + tdMarketdate.ToString("dd/MM/yyyy") + "' and demat_reason in ('54','55','56') and cmcode='" + loLdcommon.gcFirmnumber + "' and Dp_id='" + SqlText(tcPledgeedpid) + "' and Drf_No='" + SqlText(tcPledgeedpcode) + "' and scrip_cd=a.scrip_cd and balqty!=0)";
                    if (tcPledgeedpid.Substring(0, 2) == "63")
                    {
                        lcSqlcmd += " and not exists(select 1 from rmsmain R where a.cmcode=R.cmcode and a.CLIENT_CD=R.CL_ID and a.scrip_cd=R.scrip_cd and series='EQ' and R.exchcode = 'N' and R.product in ('CSH','BCAB','CMC','BID') and qty>0 and category_ind!='Z' and stktype='P'  group by R.scrip_cd,R.mobile_no)";
                    }
                    else
                    {
                        lcSqlcmd += " and not exists(select 1 from rmsmain where cmcode='" + loLdcommon.gcFirmnumber + "' and mobile_no='" + SqlText(tcPledgeedpcode) + "' and scrip_cd=a.scrip_cd and series='EQ' and exchcode = 'N' and product in ('CSH','BCAB','CMC','BID') and qty>0 and category_ind!='Z' and stktype='P' group by scrip_cd,mobile_no)";
                    }
                    lcSqlcmd += " order by scrip_cd";
                }
                // The whole query is assembled in lcSqlcmd before this point, so the catch block
                // can log exactly the statement that failed.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loMampledge);

                // An empty result is reported as an error and returns null, not an empty table.
                if (loMampledge.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = "Error : No Data Found";

                    if (loMampledge!=null)
                    {
                        loMampledge.Dispose();
                        loMampledge = null;
                    }
                    return null;
                }
                
                // On success gcErrormessage holds the row count as text. Callers that check
                // gcErrormessage for errors need to tell a number from an "Error" message.
                loLdcommon.gcErrormessage = "" + loMampledge.Rows.Count;

                
                // Closing here is not the end of the connection's life: the finally block still
                // disposes it and sets it to null.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSqlcmd = null;
                return loMampledge;
            }
            catch (Exception loErr)
            {
                int lnLine = 0;
                // The pattern is anchored with $ and no Multiline option, so it only matches a
                // ":line N" at the very end of the stack trace, which is the last frame. Without
                // line information in the trace, lnLine stays 0.
                if (Regex.IsMatch(loErr.StackTrace, @":line (\d+)$"))
                {
                    if (Regex.Match(loErr.StackTrace, @":line (\d+)$").Index > 0)
                    {
                        lnLine = Convert.ToInt32(Regex.Match(loErr.StackTrace, @":line (\d+)$").Groups[1].Value);
                    }
                }
                loLdcommon.gcErrormessage = "Error : " + loErr.Message + Environment.NewLine +
                                            "Error in function/method : " + System.Reflection.MethodInfo.GetCurrentMethod().Name + "Error at Line No : " + lnLine.ToString();
                // Logs the message, the stack trace and the last SQL text built. That text may be
                // a PL/SQL block, the eligibility query or empty, depending on where the failure
                // happened.
                loLdcommon.WriteToErrorLog("", loErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlcmd);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs for every exit from the try, including success. The caller's ldclasslibrary
                // is left with gcConn set to null, so it needs a new connection before running
                // another query.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
