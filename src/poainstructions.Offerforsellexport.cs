/*
 * Exports the DP POA holdings flagged for one exchange and one file date to a delimited text file,
 * and returns the rows it wrote. Offerforsellexport first checks process bitness and the open
 * connection held in loLdcommon. It then builds an Oracle query whose branch and hierarchy filters
 * come from loLdcommon's settings, binds the scrip codes as named parameters, and fills a
 * DataTable. It writes one line per row in a layout chosen by the exchange operation. Status and
 * error text go to loLdcommon.gcErrormessage, and once the try block is entered the finally block
 * disposes and clears both the adapter and the connection, so each call needs a freshly opened
 * gcConn.
 */
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data;
using System.IO;
using System.Security.Principal;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using BLL;
using Ldcommon;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Globalization;
namespace Poatoobligation
{
    public partial class poainstructions : BllDisposable
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. O'NEIL
        /// becomes O''NEIL; a null value converts to an empty string first.
        /// </summary>
        private static string Sqlescape(object toValue)
        {
            return Convert.ToString(toValue).Replace("'", "''");
        }

        /// <summary>
        /// Returns the filled DataTable and sets tcOutputfile to the written path on success; on
        /// any failure it returns null, leaves tcOutputfile null and puts the reason in
        /// gcErrormessage. tdPoadate is matched by date only, tcScripfilter is a comma-separated
        /// list of numbers, and a blank tcFilepath means the temp folder.
        /// </summary>
        public System.Data.DataTable Offerforsellexport(DateTime tdPoadate, string tcScripfilter, ldclasslibrary loLdcommon, String tcExchangecode, String tcExchangeoperation, String tcFilepath, out String tcOutputfile)
        {
            // Set first so every early return and the catch path leave the out parameter null.
            tcOutputfile = null;
            // On a 64-bit OS a 32-bit process is refused; on a 32-bit OS this check is skipped.
            // These returns come before the try, so the connection is closed here but not
            // disposed.
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess != true)
                {
                    loLdcommon.gcErrormessage = "Can not run untill the sanri is a 64bit application!";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            // A closed connection is only reported and left in place, because the finally block
            // below does not cover this return.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connnection to database lost!";
                return null;
            }
            DataTable loTemp = new DataTable();
            String lcSqlcommand = string.Empty;
            String lcSubbranchho = string.Empty;
            String lcSubbranchcode = string.Empty;
            try
            {
                string lcpath = null;
                // A null tcFilepath throws here inside the try, so it ends in the catch with a
                // null result rather than escaping the method.
                if (tcFilepath.Trim() == "")
                    lcpath = Path.GetTempPath();
                else
                    lcpath = tcFilepath.Trim();
                // If the folder cannot be made the method returns null, and the finally block
                // still disposes the connection.
                if (!loLdcommon.Createdirectory(lcpath))
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }


                lcSubbranchho = String.Empty;
                lcSubbranchcode = String.Empty;
                int lnSubbranchcount = 0;
                // Branch limits apply only when the first character of gcBranchid equals the
                // string form of ldEnumbrokertype.Partnerbranch and the id is not that string
                // followed by the firm number; otherwise both fragments stay empty and the query
                // spans the whole firm.
                if (Convert.ToString(loLdcommon.gcBranchid).Substring(0, 1) == Convert.ToString(Enum.ldEnumbrokertype.Partnerbranch))
                {
                    if (loLdcommon.gcBranchid != Convert.ToString(Enum.ldEnumbrokertype.Partnerbranch) + loLdcommon.gcFirmnumber)
                    {
                        // With gnSubho set to 1 the query ORs over the listed sub-branch heads;
                        // otherwise it is limited to gcBranchcode alone.
                        if (loLdcommon.gnSubho == 1)
                        {
                            lnSubbranchcount = 1;
                            lcSubbranchho = (@" and (");
                            lnSubbranchcount = 0;
                            // A blank entry stops the list. For ["A","B",""] the loop builds " and
                            // ((n_partnerhosubbranch.Partnerbranchid='A') or
                            // (n_partnerhosubbranch.Partnerbranchid='B') " and the closing line
                            // adds the final ")".
                            for (lnSubbranchcount = 0; lnSubbranchcount <= loLdcommon.gaSubbranchho.Length - 1; lnSubbranchcount++)
                            {
                                lcSubbranchho = lcSubbranchho + "(n_partnerhosubbranch.Partnerbranchid='" + Sqlescape(loLdcommon.gaSubbranchho[lnSubbranchcount]) + "'";
                                if (lnSubbranchcount + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnSubbranchcount + 1].Trim() != string.Empty)
                                        lcSubbranchho = lcSubbranchho + ") or ";
                                    else
                                    {
                                        lcSubbranchho = lcSubbranchho + ") ";
                                        break;
                                    }
                                }
                            }
                            lcSubbranchho = lcSubbranchho + ")";
                            // Only one hierarchy column is used, picked in this order: family,
                            // sub-family, dealer, current dealer, team leader, introducer, and
                            // relationship as the fallback.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                lnSubbranchcount = 0;
                                lcSubbranchcode = lcSubbranchcode + (@" and (");
                                lnSubbranchcount = 0;
                                // Same stop-at-blank rule as above; with the family filter and
                                // ["F1","F2",""] the result is " and (n_partner.Familycode='F1' or
                                // n_partner.Familycode='F2' )".
                                for (lnSubbranchcount = 0; lnSubbranchcount <= loLdcommon.gaSubbranchcode.Length - 1; lnSubbranchcount++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                        lcSubbranchcode = lcSubbranchcode + (@"n_partner.Familycode='") + Sqlescape(loLdcommon.gaSubbranchcode[lnSubbranchcount]) + (@"'");
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                        lcSubbranchcode = lcSubbranchcode + (@"n_partner.Subfamilycode='") + Sqlescape(loLdcommon.gaSubbranchcode[lnSubbranchcount]) + (@"'");
                                    else if (loLdcommon.gnDealerfilter == 1)
                                        lcSubbranchcode = lcSubbranchcode + (@"n_partner.Dealercode='") + Sqlescape(loLdcommon.gaSubbranchcode[lnSubbranchcount]) + (@"'");
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                        lcSubbranchcode = lcSubbranchcode + (@"n_partner.Currdealercode='") + Sqlescape(loLdcommon.gaSubbranchcode[lnSubbranchcount]) + (@"'");
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                        lcSubbranchcode = lcSubbranchcode + (@"n_partner.Teamleadercode='") + Sqlescape(loLdcommon.gaSubbranchcode[lnSubbranchcount]) + (@"'");
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                        lcSubbranchcode = lcSubbranchcode + (@"n_partner.Introducercode='") + Sqlescape(loLdcommon.gaSubbranchcode[lnSubbranchcount]) + (@"'");
                                    else
                                        lcSubbranchcode = lcSubbranchcode + (@"n_partner.Relationshipcode='") + Sqlescape(loLdcommon.gaSubbranchcode[lnSubbranchcount]) + (@"'");
                                    if (lnSubbranchcount + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnSubbranchcount + 1].Trim() != string.Empty)
                                            lcSubbranchcode = lcSubbranchcode + (@" or ");
                                        else
                                        {
                                            lcSubbranchcode = lcSubbranchcode + (@" ");
                                            break;
                                        }
                                    }
                                }
                                lcSubbranchcode = lcSubbranchcode + ")";
                            }
                        }
                        else
                        {
                            lcSubbranchho = (@" and n_partnerhosubbranch.Partnerbranchid='") + Sqlescape(loLdcommon.gcBranchcode) + (@"'");
                        }
                    }
                }

                lcSqlcommand = string.Empty;
                // Five tables are joined through the where clause on firm number, partner code,
                // scrip code and trading partner code; Clientname joins the four trimmed name
                // parts with single spaces.
                lcSqlcommand = lcSqlcommand + @"    select n_scripmaster.Symbol ";
                lcSqlcommand = lcSqlcommand + @"  ,n_scripmaster.Scripname ";
                lcSqlcommand = lcSqlcommand + @"  ,n_partner.Clientcode ";
                lcSqlcommand = lcSqlcommand + @"  ,(Trim(n_partner.Title)||' '||Trim(n_partner.Partnername)||' '||Trim(n_partner.Middlename)||' '||Trim(n_partner.Lastname)) Clientname ";
                lcSqlcommand = lcSqlcommand + @"  ,n_partner.Dpid ";
                lcSqlcommand = lcSqlcommand + @"  ,n_partner.Dpvariable ";
                lcSqlcommand = lcSqlcommand + @"  ,n_partner.Bomaccno ";
                lcSqlcommand = lcSqlcommand + @"  ,n_dppoavl.Transactionqty ";
                lcSqlcommand = lcSqlcommand + @"  ,n_dppoavl.Transactionvariable ";
                lcSqlcommand = lcSqlcommand + @"  ,n_dppoavl.Isin ";
                lcSqlcommand = lcSqlcommand + @"  ,n_partner.Panno ";
                lcSqlcommand = lcSqlcommand + @"  ,n_partner.Demat ";
                lcSqlcommand = lcSqlcommand + @"  ,n_partner.Utinumber ";
                lcSqlcommand = lcSqlcommand + @"  ,n_dppoavl.Transactiontype ";
                lcSqlcommand = lcSqlcommand + @"  from n_dppo,n_partner,n_scripmaster,n_partnerhosubbranch,n_dppoavl ";
                lcSqlcommand = lcSqlcommand + @" where n_dppo.firmnumber=n_partner.firmnumber ";
                lcSqlcommand = lcSqlcommand + @"      and n_scripmaster.firmnumber=n_dppo.firmnumber ";
                lcSqlcommand = lcSqlcommand + @"      and n_partner.firmnumber=n_partnerhosubbranch.firmnumber ";
                lcSqlcommand = lcSqlcommand + @"      and n_dppo.firmnumber='" + Sqlescape(loLdcommon.gcFirmnumber) + @"'";
                lcSqlcommand = lcSqlcommand + @"      and n_partner.partnercode=n_dppo.partnercode ";
                lcSqlcommand = lcSqlcommand + @"      and n_partner.partnercode=n_dppoavl.partnercode ";
                lcSqlcommand = lcSqlcommand + @"      and n_dppoavl.firmnumber='" + Sqlescape(loLdcommon.gcFirmnumber) + @"'";
                lcSqlcommand = lcSqlcommand + @"      and n_partner.tradingpartnercode=n_partnerhosubbranch.tradingpartnercode ";
                lcSqlcommand = lcSqlcommand + @"      and n_scripmaster.scripcode=n_dppo.scripcode ";
                lcSqlcommand = lcSqlcommand + @"      and n_dppoavl.scripcode=n_scripmaster.scripcode ";
                // Both branch fragments already start with " and ", so they can be appended
                // straight after this condition, or add nothing when empty.
                lcSqlcommand = lcSqlcommand + @"      and n_partnerhosubbranch.firmnumber='" + Sqlescape(loLdcommon.gcFirmnumber) + @"'" + lcSubbranchho + lcSubbranchcode;
                // trunc drops the time part of the stored date, and the date is sent in the same
                // dd/mm/yyyy mask that to_date reads, so any time of day on tdPoadate matches.
                lcSqlcommand = lcSqlcommand + @"      and trunc(n_dppoavl.poatitraxmlfiledate)=to_date('" + tdPoadate.ToString("dd/MM/yyyy") + @"','dd/mm/yyyy') ";
                // Quotes are stripped, then each piece must parse as an invariant-culture number.
                // For "101, 205" this gives 101 and 205 bound as :pScrip0,:pScrip1. A blank or
                // non-numeric piece throws and ends in the catch.
                string[] laScripfilter = tcScripfilter.Replace("'", "").Split(',');
                decimal[] laScripvalues = new decimal[laScripfilter.Length];
                String lcScripparams = string.Empty;
                for (int lnScrip = 0; lnScrip <= laScripfilter.Length - 1; lnScrip++)
                {
                    laScripvalues[lnScrip] = decimal.Parse(laScripfilter[lnScrip].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                    if (lnScrip > 0)
                        lcScripparams = lcScripparams + ",";
                    lcScripparams = lcScripparams + ":pScrip" + lnScrip.ToString();
                }
                // The scrip code is compared from its third character onward against the bound
                // numeric values.
                lcSqlcommand = lcSqlcommand + @"      and substr(n_dppo.scripcode,3) in (" + lcScripparams + ") ";
                lcSqlcommand = lcSqlcommand + @"      and n_dppoavl.poatitraxmlexchange='" + Sqlescape(tcExchangecode) + @"'";
                // Only rows flagged for the POA exchange file and sub-branches enabled for POA
                // selection are taken.
                lcSqlcommand = lcSqlcommand + @"      and n_dppoavl.poatitraxml=1 ";
                lcSqlcommand = lcSqlcommand + @"      and n_partnerhosubbranch.poasel=1 ";

                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                // Parameters are matched by name, so their order in the collection does not have
                // to follow their order in the SQL text.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                for (int lnScrip = 0; lnScrip <= laScripvalues.Length - 1; lnScrip++)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add("pScrip" + lnScrip.ToString(), OracleDbType.Decimal).Value = laScripvalues[lnScrip];
                }
                loLdcommon.moDataadapter.Fill(loTemp);
                // No matching rows counts as a failure: the table is dropped and null returned
                // with a not-found message.
                if (loTemp.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    loLdcommon.gcErrormessage = "DP POA AVL not found!";
                    if (loTemp != null) loTemp.Dispose();
                    loTemp = null;
                    return null;
                }
                System.IO.StreamWriter loFile = null;
                String lcInputfilepath;
                lcInputfilepath = String.Empty;

                // The name is the operation with slashes removed, an underscore, the local time in
                // sortable form with colons removed (yyyy-MM-ddTHHmmss), then "S" for CM/OFFF or
                // "FFI" for any other operation.
                if (tcExchangeoperation.Trim() == "CM/OFFF")
                {
                    lcInputfilepath = Path.Combine(lcpath, tcExchangeoperation.Trim().Replace("/", "") + "_" + System.DateTime.Now.ToString(@"s").Replace(":", "") + "S");
                }
                else
                {
                    lcInputfilepath = Path.Combine(lcpath, tcExchangeoperation.Trim().Replace("/", "") + "_" + System.DateTime.Now.ToString(@"s").Replace(":", "") + "FFI");
                }


                // StreamWriter creates or overwrites the file at this path.
                loFile = new System.IO.StreamWriter(lcInputfilepath);
                for (int lnrowvalue = 0; lnrowvalue <= loTemp.Rows.Count - 1; lnrowvalue++)
                {
                    if (tcExchangeoperation.Trim() == "CM/OFFF")
                    {
                        // CM/OFFF layout: client code, symbol and ISIN trimmed, then DP id and
                        // quantity as stored, each followed by a semicolon, including the last.
                        loFile.WriteLine((Convert.ToString(loTemp.Rows[lnrowvalue]["Clientcode"])).Trim() + ";" + (Convert.ToString(loTemp.Rows[lnrowvalue]["Symbol"])).Trim() + ";" + (Convert.ToString(loTemp.Rows[lnrowvalue]["Isin"])).Trim() + ";" + Convert.ToString(loTemp.Rows[lnrowvalue]["Dpid"]) + ";" + Convert.ToString(loTemp.Rows[lnrowvalue]["Transactionqty"]) + ";");
                    }
                    else
                    {
                        // Any other operation writes a literal label directly before the client
                        // code, then the fields separated by apostrophes, and ends the line with a
                        // semicolon.
                        loFile.WriteLine("Client Code" + Convert.ToString(loTemp.Rows[lnrowvalue]["Clientcode"]) + "'" + Convert.ToString(loTemp.Rows[lnrowvalue]["Bomaccno"]) + "'" + Convert.ToString(loTemp.Rows[lnrowvalue]["Dpid"]) + "'" + Convert.ToString(loTemp.Rows[lnrowvalue]["Transactionqty"]) + "'" + Convert.ToString(loTemp.Rows[lnrowvalue]["Symbol"]) + "'" + Convert.ToString(loTemp.Rows[lnrowvalue]["Isin"]) + ";");
                    }
                }
                if (loFile != null)
                    loFile.Close();
                // The path is only handed back after the writer is closed, so the file is complete
                // when the caller sees it.
                tcOutputfile = lcInputfilepath;


                // On success gcErrormessage carries the row count, so callers should test the
                // return value, not the message, for failure.
                loLdcommon.gcErrormessage = "Output here. Total Lines found " + loTemp.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                if (loFile != null) loFile.Dispose();
                loFile = null;
                lcSqlcommand = null;
                return loTemp;
            }
            catch (Exception e)
            {
                int lnlineno = 0;
                if (Regex.IsMatch(e.StackTrace, @":line\s\d+"))
                {
                    if (Regex.Match(e.StackTrace, @":line\s\d+").Index > 0)
                        lnlineno = Convert.ToInt32(Regex.Match(e.StackTrace, @":line\s\d+").Value.Substring(6));
                }
                loLdcommon.gcErrormessage = @"Error! Message :" + e.Message + Environment.NewLine + @"Function Name:" + MethodBase.GetCurrentMethod().Name + @" Line No:" + lnlineno.ToString();
                // The SQL text is logged with the error; it is empty when the failure came before
                // the query was built.
                loLdcommon.WriteToErrorLog(loLdcommon.gcModuleName, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlcommand);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return null;
            }
            finally
            {
                // Runs after every path inside the try, so the caller's gcConn is always null
                // afterwards and must be recreated before the next call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }

    }
}
