/*
 * Builds and runs Oracle queries for offer-for-sell market instructions and records the
 * instructions a user submits. Offerforsellmarketinstruction returns the pending broker
 * transactions of one ISIN on one exchange for the firm's active ELC/SLA beneficiaries, narrowed
 * by the caller's branch and sub-branch settings. setOfferforsellupdate reads rows from an XML
 * file and copies each matching row of td_rmks_tmp into torrelia_poa_sent_details in one
 * array-bound statement inside a transaction. Both methods take the open connection, adapter,
 * filter settings and error text from the ldclasslibrary object and report results through
 * gcErrormessage. Each disposes gcConn and sets it to null once it enters its try block, so the
 * caller must assign a new open connection before every call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Poatoobligation
{
    public partial class poainstructions : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the rows, or null when the platform or connection check fails, when the query
        /// finds nothing, or on an exception; callers can tell these apart only by gcErrormessage,
        /// which holds "Total N" after a success.
        /// </summary>
        public System.Data.DataTable Offerforsellmarketinstruction (System.DateTime tdPoadate, string tcScripfilter, ldclasslibrary loLdcommon, string tcExchangecode)
        {
            // A 32-bit process on a 64-bit OS is rejected before the try block, so on this path
            // the finally block does not run and gcConn is closed but not disposed.
            if (Environment.Is64BitOperatingSystem) {
                if (!Environment.Is64BitProcess) {
                    loLdcommon.gcErrormessage =("This module is only for 64-bit platform. Please\nuse Console program to execute operation\n(D:\\ZalveRen\\RALNOMEX\\Poatoobligation\\bin\\Console\\Release\\Poatoobligation.exe).");
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open) {
                loLdcommon.gcErrormessage =("Connection with server is not established");
                return null;
            }

            // Declared outside the try so the catch block can write the SQL built so far to the
            // error log.
            string lcParameter = string.Empty;
            try
            {
                string lcBranchfilter = string.Empty;
                string lcSubBranchfilter = string.Empty;

                // Branch filters apply only when gcBranchid starts with "4" and is not "44"; any
                // other branch id leaves both filters empty, and the query is then limited only by
                // gcFirmnumber.
                if ((loLdcommon.gcBranchid.Substring(0, 1)) == ("4"))
                {
                    if ((loLdcommon.gcBranchid) != ("44"))
                    {
                        // With gnSubho == 1 the firm_number IN list is built from gaSubbranchho,
                        // otherwise from the single gcBranchcode value.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnCount = 1;
                            // The values are added without quotes. For {"101","102",""} the loop
                            // yields " and customer_account.firm_number in ( 101 ,  102  ) ".
                            lcBranchfilter = " and customer_account.firm_number in (";
                            for (lnCount = 0; lnCount <= (loLdcommon.gaSubbranchho.Length - 1); lnCount++)
                            {
                                lcBranchfilter = (lcBranchfilter + " ") + loLdcommon.gaSubbranchho[lnCount] + "";
                                // The list closes at the first blank entry after the current one,
                                // or after the last element, so trailing blanks in the array are
                                // ignored. The first element is added even when it is blank.
                                if ((lnCount + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                                {
                                    if (loLdcommon.gaSubbranchho[(lnCount + 1)].Trim() != string.Empty)
                                    {
                                        lcBranchfilter = (lcBranchfilter + " ") + ", ";
                                    }
                                    else
                                    {
                                        lcBranchfilter = (lcBranchfilter + " ") + ") ";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcBranchfilter = (lcBranchfilter + " ") + ") ";
                                }
                            }
                            // If any one of the seven filter flags is set, an OR group over
                            // gaSubbranchcode is added. The column comes from the if chain below,
                            // which checks CurDealer before Teamleader and falls back to
                            // relationship_mgr.
                            if (((((((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1)) 
                            || (loLdcommon.gnDealerfilter == 1)) || (loLdcommon.gnTeamleaderfilter == 1)) 
                            || (loLdcommon.gnIntroducerfilter == 1)) || (loLdcommon.gnRelationshipfilter == 1)) 
                            || (loLdcommon.gnCurDealerfilter == 1))
                            {
                                lnCount = 0;
                                lcSubBranchfilter = lcSubBranchfilter + " and (";
                                for (lnCount = 0; lnCount <= (loLdcommon.gaSubbranchcode.Length - 1); lnCount++)
                                {
                                    // The flags do not change inside the loop, so every value in
                                    // the group is compared against the same column. For
                                    // {"F1","F2"} with gnFamilyfilter set, the result is " and (
                                    // family_code = 'F1'  or  family_code = 'F2' ) ".
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcSubBranchfilter = (lcSubBranchfilter + " family_code = '") + loLdcommon.gaSubbranchcode[lnCount] + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSubBranchfilter = (lcSubBranchfilter + " sub_broker_code = '") + loLdcommon.gaSubbranchcode[lnCount] + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSubBranchfilter = (lcSubBranchfilter + " dealer_code = '") + loLdcommon.gaSubbranchcode[lnCount] + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcSubBranchfilter = (lcSubBranchfilter + " cur_dealer_code = '") + loLdcommon.gaSubbranchcode[lnCount] + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSubBranchfilter = (lcSubBranchfilter + " team_leader_code = '") + loLdcommon.gaSubbranchcode[lnCount] + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSubBranchfilter = (lcSubBranchfilter + " introducer_code = '") + loLdcommon.gaSubbranchcode[lnCount] + "'";
                                    }
                                    else
                                    {
                                        lcSubBranchfilter = (lcSubBranchfilter + " relationship_mgr = '") + loLdcommon.gaSubbranchcode[lnCount] + "'";
                                    }

                                    // This uses the same closing rule as the firm list: " or "
                                    // goes between non-blank neighbours, and ") " is added at the
                                    // first following blank or after the last element.
                                    if ((lnCount + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchcode[(lnCount + 1)].Trim() != string.Empty)
                                        {
                                            lcSubBranchfilter = (lcSubBranchfilter + " ") + " or ";
                                        }
                                        else
                                        {
                                            lcSubBranchfilter = (lcSubBranchfilter + " ") + ") ";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcSubBranchfilter = (lcSubBranchfilter + " ") + ") ";
                                    }
                                }
                            }
                        }
                        else
                        {
                            lcBranchfilter = " and customer_account.firm_number in (" + loLdcommon.gcBranchcode + " ) ";
                        }
                    }
                }

                lcParameter = string.Empty;

                // In Oracle an empty string literal is NULL, so prof_inst_id and prof_seq_no come
                // back as NULL columns that the caller fills in.
                lcParameter = lcParameter + " select '' as prof_inst_id, '' as prof_seq_no, bopendingtrans.firm_number, bopendingtrans.bo_id,";
                lcParameter = lcParameter + "        bopendingtrans.order_no, bopendingtrans.order_seq_no, bopendingtrans.settlement_no,";
                lcParameter = lcParameter + "        bopendingtrans.offer_or_obligation, bopendingtrans.order_qty, bopendingtrans.exec_qty,";
                lcParameter = lcParameter + "        bopendingtrans.isin_code, bopendingtrans.exchange_code, ";
                // instruction_date is the database server's current date, not tdPoadate. tdPoadate
                // only limits beneficiary_det.from_date.
                lcParameter = lcParameter + "        trunc(sysdate) as instruction_date, bopendingtrans.security_hold_qty, bopendingtrans.market_rate,";
                lcParameter = lcParameter + "        bopendingtrans.remarks as instruction_remarks, bopendingtrans.order_date, bopendingtrans.trade_date,bo_account_details.beneficiary_name";
                lcParameter = lcParameter + "   from (select beneficiary.firm_number, beneficiary.beneficiary_acc_no as bo_id, broker_transaction.order_no, broker_transaction.order_dtls_seqno as order_seq_no,";
                // obligation_yn '1' maps to 'O' and every other value, including NULL, maps to
                // 'S'. order_qty and exec_qty both take net_qty, and security_hold_qty is fixed at
                // 0.
                lcParameter = lcParameter + "         broker_transaction.trade_no as settlement_no, decode(obligation_yn,'1','O','S') as offer_or_obligation, broker_transaction.net_qty as order_qty,";
                lcParameter = lcParameter + "         broker_transaction.net_qty as exec_qty, broker_transaction.isin_code, broker_transaction.exchange_code, 0 as security_hold_qty,broker_transaction.remarks,";
                lcParameter = lcParameter + "         broker_transaction.order_date, broker_transaction.trade_date, broker_transaction.trade_rate as market_rate";
                lcParameter = lcParameter + "   from broker_transaction inner join";
                lcParameter = lcParameter + "    (select beneficiary_det.filler_2 as beneciary_type, beneficiary.family_code as cp_code, beneficiary_det.folio_no as beneficiary_acc_no,";
                lcParameter = lcParameter + "    beneficiary.firm_number, beneficiary.customer_code as beneficiary_client_code";
                lcParameter = lcParameter + "    from beneficiary_det inner join";
                lcParameter = lcParameter + "      (select customer_account.firm_number, customer_account.family_code, customer_account.customer_code, customer_account.account_no as beneficiary_code from customer_account";
                // Only live customer accounts are kept: record_status NULL or '0', both ownership
                // types NULL or '99', and firm_number equal to gcFirmnumber. The branch and
                // sub-branch filters are appended after these conditions.
                lcParameter = lcParameter + "       where nvl(record_status,'0')='0' and customer_account.firm_number = '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "'";
                lcParameter = lcParameter + "       and nvl(customer_account.customer_acc_owtype2, '99')='99' and nvl(customer_account.customer_acc_owtype, '99')='99'";
                lcParameter = lcParameter + "       and customer_account.firm_number = '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "'" + lcBranchfilter + lcSubBranchfilter;
                // Beneficiary details must be live, of type ELC or SLA (held in filler_2), and
                // effective on or before tdPoadate. The .NET pattern "dd-MM-yyyy" matches the
                // Oracle mask 'dd-mm-yyyy'.
                lcParameter = lcParameter + "      ) beneficiary on (beneficiary.beneficiary_code = beneficiary_det.beneficiary_code) where nvl(beneficiary_det.record_status,'0')='0' and nvl(beneficiary_det.filler_2,'0') in ('ELC','SLA') and beneficiary_det.from_date <= to_date('" + tdPoadate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy')";
                // Transactions match a beneficiary on all three of family code, customer code and
                // folio number. Rows flagged opening/closing 'Y' are left out, and quotes in the
                // ISIN and exchange code are doubled before they go into the SQL.
                lcParameter = lcParameter + "     ) beneficiary on broker_transaction.cp_code = beneficiary.cp_code and broker_transaction.beneficiary_client_code = beneficiary.beneficiary_client_code and broker_transaction.beneficiary_acc_no = beneficiary.beneficiary_acc_no and nvl(opening_closing_yn,'N')<>'Y' and isin_code = '" + tcScripfilter.Replace("'","''") + "'";
                lcParameter = lcParameter + "     and exchange_code = '" + tcExchangecode.Replace("'", "''") + "'";
                // The left joins pick the bo_account_details row with the highest seqid for each
                // firm and BO id to supply beneficiary_name. A transaction without such a row is
                // still returned, with a NULL name.
                lcParameter = lcParameter + "     ) bopendingtrans left outer join (select max(bo_acc_dtls_seqid) as max_acc_dtls_seqid, firm_number, bo_acc_no from bo_account_details group by firm_number, bo_acc_no) max_bo_account_details";
                lcParameter = lcParameter + "        on (max_bo_account_details.firm_number = bopendingtrans.firm_number and bopendingtrans.bo_id = max_bo_account_details.bo_acc_no) left outer join bo_account_details on (bo_account_details.bo_acc_dtls_seqid = max_bo_account_details.max_acc_dtls_seqid)";

                DataTable ldt;
                ldt = new System.Data.DataTable();
                // The adapter is kept on loLdcommon, so the finally block can dispose it. Fill
                // leaves the connection open because the connection was already open.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcParameter, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(ldt);
                // An empty result is reported as null with "No Record Found" rather than as an
                // empty table.
                if (ldt.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = "No Record Found";
                    ldt?.Dispose();
                    ldt = null;
                    return null;
                }
                // On success gcErrormessage carries the row count, not an error.
                loLdcommon.gcErrormessage = "Total " + ldt.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) {
                    loLdcommon.gcConn.Close();
                }

                lcParameter = null;

                return ldt;
            }
            catch (Exception ex)
            {
                int lnErrorLine = 0;
                // Without RegexOptions.Multiline, $ matches only at the end of the trace, so this
                // reads the line number of the last frame, which is this method. It stays 0 when
                // the trace has no line information.
                if (Regex.IsMatch(ex.StackTrace, @":line (\d+)$")) {
                    if (Regex.Match(ex.StackTrace, @":line (\d+)$").Index > 0) {
                        lnErrorLine = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)$").Groups[1].Value);
                    }
                }
                loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Procedure Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "\n" + "Line Number : " + lnErrorLine.ToString();
                // The SQL text is logged along with the trace so the failing statement can be
                // inspected.
                loLdcommon.WriteToErrorLog("ERR-Offerforsellmarketinstruction",ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcParameter);
                if (loLdcommon.gcConn.State == ConnectionState.Open) {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally {
                // This runs after every return inside the try, including the empty-result and
                // error paths. The connection is disposed and gcConn is set to null, so a later
                // call needs a new connection object assigned first.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
         }
      
        /// <summary>
        /// Returns true after the insert is committed, and also when the XML file has no rows, in
        /// which case nothing is executed. Returns false on a bad connection, a 32-bit process, a
        /// missing file, a negative quantity or an exception, with the reason in gcErrormessage.
        /// </summary>
        public bool setOfferforsellupdate(string tcPoaxmlfile, ldclasslibrary loLdcommon, System.DateTime tdPoadate, string tcIsincode)
        {
            string lcParameter = string.Empty;
            // The command is created before the try, so gcConn must not be null on entry.
            // Otherwise the exception escapes the method without reaching the catch or finally
            // blocks.
            OracleCommand cmd = loLdcommon.gcConn.CreateCommand();
            OracleTransaction trans = null;
            DataTable poadt;
            bool lbsuccess;
            List<string> lstExchangecode, lstBoid, lstOrderno, lstIsincode;
            List<double> lstOrderQty, lstOrderseqno;
            List<string> lstTradedate, lstRemarks;
            try
            {
                // These early returns sit inside the try, so unlike in the read method the finally
                // block also disposes the connection on these paths.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection with server is not established";
                    return false;
                }

                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "This module is only for 64-bit platform. Please\nuse Console program to execute operation\n(D:\\ZalveRen\\RALNOMEX\\Poatoobligation\\bin\\Console\\Release\\Poatoobligation.exe).";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return false;
                    }
                }

                // If the file is missing, nothing has been read and no transaction has been
                // started.
                if (!File.Exists(tcPoaxmlfile))
                {
                    loLdcommon.gcErrormessage = "File not found :\n" + tcPoaxmlfile.Trim() + ".";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return false;
                }

                poadt = new DataTable();
                // The rows must provide order_qty, bo_id, order_no, order_seq_no, trade_date and
                // remarks, because the loop reads each of them by name.
                poadt.ReadXml(tcPoaxmlfile);

                lbsuccess = false;

                cmd.CommandType = System.Data.CommandType.Text;
                // The transaction is started before validation, so a rejected file can be rolled
                // back without any statement having run.
                trans = loLdcommon.gcConn.BeginTransaction();
                cmd.Transaction = trans;
                lstExchangecode = new List<string>();
                lstBoid = new List<string>();
                lstOrderno = new List<string>();
                lstIsincode = new List<string>();
                lstOrderQty = new List<double>();
                lstOrderseqno = new List<double>();
                lstTradedate = new List<string>();
                lstRemarks = new List<string>();
                // Validation runs over the whole file before anything is inserted. A single
                // negative order_qty rejects every row, and a quantity that cannot be converted
                // throws into the catch block.
                for (int i = 0; i <= poadt.Rows.Count -1; i++)
                {
                    if ((Convert.ToDouble(poadt.Rows[i]["order_qty"])<0))
                    {
                        loLdcommon.gcErrormessage = "Quantity is incorrect. Please check DPID with Negative Qty.";
                        trans.Rollback();
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        poadt?.Rows?.Clear();
                        poadt?.Dispose();
                        return false;
                    }
                    lbsuccess = true;
                    lstBoid.Add(Convert.ToString(poadt.Rows[i]["bo_id"]));
                    lstOrderno.Add(Convert.ToString(poadt.Rows[i]["order_no"]));
                    // Every row is matched against the same caller-supplied ISIN, not an ISIN
                    // taken from the XML.
                    lstIsincode.Add(tcIsincode);
                    lstOrderQty.Add(Convert.ToDouble(poadt.Rows[i]["order_qty"]));
                    lstOrderseqno.Add(Convert.ToDouble(poadt.Rows[i]["order_seq_no"]));
                    lstTradedate.Add(Convert.ToString(poadt.Rows[i]["trade_date"]));
                    lstRemarks.Add(Convert.ToString(poadt.Rows[i]["remarks"]));
                }

                // lbsuccess is true only when the file had at least one row, because the
                // array-bound statement needs ArrayBindCount of one or more.
                if (lbsuccess)
                {
                    // Each sent row gets prof_seq_no made from its BO id followed by the next
                    // kms_seq value. prof_inst_id is an empty string, which Oracle stores as NULL.
                    cmd.CommandText = "INSERT INTO torrelia_poa_sent_details (prof_inst_id, prof_seq_no, firm_number, bo_id, order_no, order_seq_no,"
                        + " settlement_no, offer_or_obligation, order_qty, exec_qty, isin_code, exchange_code, instruction_date, security_hold_qty,"
                        + " market_rate, instruction_remarks, order_date, trade_date)"
                        + " SELECT '' as prof_inst_id, bo_id || to_char(kms_seq.nextval),";
                    // The scalar subquery replaces offer_or_obligation with
                    // ft_t_ob.obligation_marking when a matching order row exists. It must match
                    // at most one row, or Oracle raises an error and the transaction is rolled
                    // back.
                    cmd.CommandText = cmd.CommandText + " '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "' as firm_number, bo_id, order_no, order_seq_no, settlement_no, nvl((select obligation_marking from ft_t_ob where ft_t_ob.order_no = td.order_no and ft_t_ob.order_seq_no = td.order_seq_no), offer_or_obligation) as offer_or_obligation,";
                    cmd.CommandText = cmd.CommandText + " order_qty, exec_qty, isin_code, exchange_code, to_date('" + tdPoadate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy') as instruction_date, security_hold_qty, market_rate, remarks, order_date, trade_date";
                    // Rows are copied from td_rmks_tmp, not from the XML. An XML row with no exact
                    // match on ISIN, BO id, order number, sequence number and quantity inserts
                    // nothing and raises no error. instruction_date is tdPoadate.
                    cmd.CommandText += " FROM td_rmks_tmp td where isin_code = :isin_code and bo_id = :bo_id and order_no = :order_no and order_seq_no = :order_seq_no and order_qty = :order_qty and (order_no, order_seq_no) not in ";
                    // Order lines already listed in obpending_trans_check for this firm and BO id,
                    // with bride_number1 set and observation_yn1 'N', are skipped.
                    cmd.CommandText += " (select order_no1, order_seq_no1 from obpending_trans_check where";
                    cmd.CommandText = cmd.CommandText + "  firm_number = '" + loLdcommon.gcFirmnumber.Replace("'", "''") + "' and bride_number1 is not null and observation_yn1 = 'N' and";
                    cmd.CommandText += "  bo_id1 = :bo_id )";
                    cmd.CommandType = CommandType.Text;
                    // With binding by name, both :bo_id placeholders take the same bo_id value for
                    // each row, and the order in which parameters are added does not matter.
                    cmd.BindByName = true;
                    // With array binding, ExecuteNonQuery runs the INSERT … SELECT once for each
                    // array index. Every bound parameter's Value array must therefore hold exactly
                    // lstBoid.Count elements, which holds here because all five lists grow once
                    // per XML row.
                    cmd.ArrayBindCount = lstBoid.Count;
                    var lpExchangecode = new OracleParameter("exchange_code", OracleDbType.Varchar2);
                    var lpIsincode = new OracleParameter("isin_code", OracleDbType.NVarchar2, 12);
                    var lpBoid = new OracleParameter("bo_id", OracleDbType.NVarchar2, 10);
                    var lpOrderno = new OracleParameter("order_no", OracleDbType.NVarchar2, 10);
                    var lpOrderQty = new OracleParameter("order_qty", OracleDbType.Double);
                    var lpOrderseqno = new OracleParameter("order_seq_no", OracleDbType.Double);

                    lpBoid.Value = lstBoid.ToArray();
                    lpOrderno.Value = lstOrderno.ToArray();
                    lpIsincode.Value = lstIsincode.ToArray();
                    lpOrderQty.Value = lstOrderQty.ToArray();
                    lpOrderseqno.Value = lstOrderseqno.ToArray();

                    // The parameter collection is cleared first, so the five parameters bound for
                    // this statement are the only ones the command carries.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(lpBoid);
                    cmd.Parameters.Add(lpOrderno);
                    cmd.Parameters.Add(lpIsincode);
                    cmd.Parameters.Add(lpOrderQty);
                    cmd.Parameters.Add(lpOrderseqno);
                    // All array elements run under the same transaction, and the single commit
                    // keeps or discards them together. If any element fails, the catch block rolls
                    // the whole batch back.
                    cmd.ExecuteNonQuery();
                    trans.Commit();

                    lpExchangecode?.Dispose();
                    lpIsincode?.Dispose();
                    lpBoid?.Dispose();
                    lpOrderno?.Dispose();
                    lpOrderQty?.Dispose();
                    lpOrderseqno?.Dispose();
                    lpExchangecode = null;
                    lpIsincode = null;
                    lpBoid = null;
                    lpOrderno = null;
                    lpOrderQty = null;
                    lpOrderseqno = null;
                }
                // On this path the transaction has been committed, or was never used when the file
                // had no rows. The temporary objects are released before true is returned.
                poadt?.Rows?.Clear();
                poadt?.Dispose();
                poadt = null;
                trans?.Dispose();
                trans = null;
                cmd?.Parameters?.Clear();
                cmd?.Dispose();
                cmd = null;
                lstExchangecode?.Clear();
                lstBoid?.Clear();
                lstOrderno?.Clear();
                lstIsincode?.Clear();
                lstOrderQty?.Clear();
                lstOrderseqno?.Clear();
                lstTradedate?.Clear();
                lstRemarks?.Clear();
                lstExchangecode = null;
                lstBoid = null;
                lstOrderno = null;
                lstIsincode = null;
                lstOrderQty = null;
                lstOrderseqno = null;
                lstTradedate = null;
                lstRemarks = null;
                return true;
            }
            catch (Exception ex)
            {
                int lnErrorLine = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line (\d+)$")) {
                    if (Regex.Match(ex.StackTrace, @":line (\d+)$").Index > 0) {
                        lnErrorLine = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)$").Groups[1].Value);
                    }
                }
                loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Procedure Name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "\n" + "Line Number : " + lnErrorLine.ToString();
                // trans is null when the failure happens before BeginTransaction, for example
                // while reading the XML, so in that case there is nothing to roll back.
                if (trans != null) {
                    trans.Rollback();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open) {
                    loLdcommon.gcConn.Close();
                }
                // The user id and login IP address are concatenated into one value for the log
                // entry.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcParameter);
                return false;
            }
            finally {
                // Whichever path leaves the try block, the connection is disposed and gcConn is
                // set to null. Only the exception thrown by CreateCommand above the try skips this
                // step.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
