/*
 * Builds the list of holdings that a power-of-attorney instruction run should act on for one DP,
 * and returns it as a DataTable whose activecode column holds a composed instruction string.
 * poatobeninstruction first checks the process bitness, the open connection, the depository name,
 * the DP record and the execution date against the setup parameters. It then builds branch filter
 * fragments from the session settings on loLdcommon. If an import file exists, its rows are loaded
 * into temp_poainstruction so the main query can be limited to them. One of two Oracle queries is
 * then assembled by string concatenation, with Sqlvalue and Sqllist escaping the string arguments
 * that enter the SQL, and filled through loLdcommon.moDataadapter. Status goes back through
 * loLdcommon.gcErrormessage, and the shared connection is closed before every return that finds it
 * open.
 */
using BLL;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using LdAddon;
using Ldcommon;
using Ldmasters;
using Oracle.ManagedDataAccess.Client;

namespace Poatoobligation
{
	public partial class poainstructions : BllDisposable
	{
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal; for example
        /// AB'C becomes AB''C. A null input returns null, which the later string concatenation
        /// treats as empty, so the literal becomes ''.
        /// </summary>
        private static string Sqlvalue(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list into quoted SQL literals for an IN clause. Each item is
        /// trimmed of spaces, then of surrounding single quotes, then escaped; for example "CASH,
        /// 'T2T'" becomes 'CASH','T2T'.
        /// </summary>
        private static string Sqllist(string tcList)
        {
            // An empty or null list yields the bare token NULL, so "period in (NULL)" matches no
            // row, because an IN comparison against NULL is never true in SQL.
            if (string.IsNullOrEmpty(tcList))
            {
                return "NULL";
            }

            return string.Join(",", tcList.Split(',').Select(lcItem => "'" + Sqlvalue(lcItem.Trim().Trim('\'')) + "'"));
        }

        /// <summary>
        /// Returns null on every failure and leaves the reason in loLdcommon.gcErrormessage. On
        /// success it returns the filled table with the message "OK! Records Found : n". Most int
        /// arguments are switches tested against 1 (tnIlliquidscrips also against 0), while
        /// tnPeakshortage is a threshold compared in SQL.
        /// </summary>
        public DataTable poatobeninstruction(int tnDatasessionid, DateTime tdPoadate, string tcDpid, string tcDepository, string tcBackend, DateTime tdExecutiondate, 
            Ldcommon.ldclasslibrary loLdcommon, LdAddon.ldclasslibrary loLdAddon, Ldmasters.ldclasslibrary loLdmasters, int tnBenapprovedscrips, int tnIlliquidscrips, 
            string tcBendpid, string tcBendpcode, DateTime tdMarketdate, DateTime tdIlldate,
            string tcExchangecode, string tcBooktypecode, int tnSebimtfapprovedscrips, int tnOnlySebimtfclients, int tnOnlyapprovedscrip, int tnAngleselection, 
            string tcImportfile, int tnProductpickup, string tcCashsettlementfilter, string tcPhysicalsettlementfilter, string tcDematsettlementfilter, int tnPeakshortage)
		{
			// Only a 32-bit process running on a 64-bit OS is rejected; on a 32-bit OS this check
			// passes.
			if (Environment.Is64BitOperatingSystem == true)
			{
				if (Environment.Is64BitProcess == false)
				{
					loLdcommon.gcErrormessage = "Please use 64-bit application.";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
			}

			// The caller must already have opened loLdcommon.gcConn; this method never opens it,
			// and it returns here without touching the connection.
			if (loLdcommon.gcConn.State != ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "Error in opening backend connection, try again.";
				return null;
			}

			// Only the exact, case-sensitive strings CDSL and NSDL get past these nested checks.
			if (tcDepository != "CDSL")
			{
				if (tcDepository != "NSDL")
				{
					loLdcommon.gcErrormessage = "Invalid depository selection.";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
			}

			// lcCommand is declared outside the try so the catch block can log the SQL text that
			// was being built or run when the failure happened.
			DataTable loPoabenefdata = new DataTable();
			DataTable loBenefdata = new DataTable();
			string lcCommand = string.Empty;

            try
			{
				if (string.IsNullOrEmpty(tcDpid) == true)
				{
					loLdcommon.gcErrormessage = "Please select dp!";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}

				// The getdpmaster call reports its status through gcErrormessage rather than by
				// throwing, so the message is checked before the returned table is used.
				DataTable loDptable = loLdmasters.getdpmaster(1, tnDatasessionid, " * ", "and dpid = " + "'" + Sqlvalue(tcDpid) + "'", "", tcBackend, loLdcommon);

				// The check reads the first two characters, so the message left by the call must
				// be at least two characters long.
				if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
				{
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}

				if (loDptable.Rows.Count == 0)
				{
					loLdcommon.gcErrormessage = "Invalid instruction dp " + tcDpid + " selection, try again!";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}

				// Only the first row of parameter group 5 is read: vlvalue1f and vlvalue2f bound
				// the allowed execution date.
				loBenefdata = loLdcommon.getsetupparameters(tnDatasessionid, 5);

				if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
				{
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}

				// Both bounds are inclusive, so an execution date equal to either stored date
				// passes.
				if (tdExecutiondate < Convert.ToDateTime(loBenefdata.Rows[0]["vlvalue1f"]) || tdExecutiondate > Convert.ToDateTime(loBenefdata.Rows[0]["vlvalue2f"]))
				{
					loLdcommon.gcErrormessage = "Date beyond financial year range, ensure " + Convert.ToString(Convert.ToDateTime(loBenefdata.Rows[0]["vlvalue1f"])) + " <= " + Convert.ToString(Convert.ToDateTime(loBenefdata.Rows[0]["vlvalue2f"]));
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}

				// All four fragments stay empty, and so add nothing to the query, unless the
				// branch id starts with 0 and is not 000.
				string lcBranchhofilter = string.Empty;
				string lcBranchapfilter = string.Empty;
				string lcBranchaplist = string.Empty;
				string lcBranchholist = string.Empty;

				if (loLdcommon.gcBranchid.Substring(0, 1) == "0")
				{
					if (loLdcommon.gcBranchid != "000")
					{
						// With gnSubho set, OR groups are built from the gaSubbranchho array;
						// otherwise each fragment is a single equality on gcBranchcode.
						if (loLdcommon.gnSubho == 1)
						{
							int i = 1;
							lcBranchhofilter = " and ( ";
							lcBranchaplist = " and ( ";
							lcBranchholist = " and ( ";

							// Example: gaSubbranchho {"001","002",""} gives " and (
							// substr(acctinfo.branchcode,1,3) = '001' or
							// substr(acctinfo.branchcode,1,3) = '002' ) ". At i=0 the next entry
							// is non-blank, so " or " is added. At i=1 the next entry is blank, so
							// " ) " is added and the loop stops.
							for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
							{
								lcBranchhofilter = lcBranchhofilter + "substr(acctinfo.branchcode,1,3) = '" + loLdcommon.gaSubbranchho[i] + "'";
								lcBranchaplist = lcBranchaplist + "trim(branch) = '" + loLdcommon.gaSubbranchho[i] + "'";
								lcBranchholist = lcBranchholist + "trim(branch) = '" + loLdcommon.gaSubbranchho[i] + "'";

								// The group is closed only when a blank entry follows. The three
								// fragments are built in step, so they always get the same
								// separators.
								if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
								{
									if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
									{
										lcBranchhofilter += " or ";
										lcBranchaplist += " or ";
										lcBranchholist += " or ";
									}
									else
									{
										lcBranchhofilter += " ) ";
										lcBranchaplist += " ) ";
										lcBranchholist += " ) ";
										break;
									}
								}
							}

							// The second group is built only when at least one of the seven filter
							// flags is set. The first set flag in the if/else chain below decides
							// which account column is compared with each gaSubbranchcode entry.
							if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1
								|| loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
							{
								i = 0;

								lcBranchapfilter += " and ( ";

								// The same closing rule applies here. Example: gnDealerfilter 1
								// with entries A1, A2, "" gives " and ( substr(acctinfo.a5 , 1, 8)
								// = 'A1' or substr(acctinfo.a5 , 1, 8) = 'A2' ) ".
								for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
								{
									if (loLdcommon.gnFamilyfilter == 1)
									{
										lcBranchapfilter += "substr(acctinfo.acctcode, 1, 8) = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									else if (loLdcommon.gnSubFamilyfilter == 1)
									{
										lcBranchapfilter += "substr(acctinfo.acctcode, 1, 8) || substr(acctinfo.acctcode , 17 , 8) = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									else if (loLdcommon.gnDealerfilter == 1)
									{
										lcBranchapfilter += "substr(acctinfo.a5 , 1, 8) = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									else if (loLdcommon.gnCurDealerfilter == 1)
									{
										lcBranchapfilter += "substr(acctinfo.boiaddate16, 1, 8) = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									else if (loLdcommon.gnTeamleaderfilter == 1)
									{
										lcBranchapfilter += "substr(acctinfo.a8 , 1, 8) = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									else if (loLdcommon.gnIntroducerfilter == 1)
									{
										lcBranchapfilter += "substr(acctinfo.dppcode , 1, 8) = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}
									else
									{
										// Reached only when gnRelationshipfilter is the flag that
										// opened the group, so the comparison falls back to the
										// three-character branch code.
										lcBranchapfilter += "substr(acctinfo.branchcode , 1, 3) = '" + loLdcommon.gaSubbranchcode[i] + "'";
									}

									if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
									{
										if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
										{
											lcBranchapfilter += " or ";
										}
										else
										{
											lcBranchapfilter += " ) ";
											break;
										}
									}
								}
							}
						}
						else
						{
							// A branch user without sub-HO rights is limited to the single branch
							// in gcBranchcode.
							lcBranchhofilter = " and substr(acctinfo.branchcode,1,3) = '" + loLdcommon.gcBranchcode + "'";
							lcBranchaplist = " and trim(branch) = '" + loLdcommon.gcBranchcode + "'";
							lcBranchholist = " and trim(branch) = '" + loLdcommon.gcBranchcode + "'";
						}
					}
				}

                // When the path names an existing file, it is read as XML into a DataTable. Each
                // row must carry isin, benaccountnumber, backofficeid and balshare; a missing
                // column or a non-numeric balshare throws and ends in the catch block.
                if (File.Exists(tcImportfile) == true)
                {
                    DataTable loImportedata = new DataTable();
                    loImportedata.ReadXml(tcImportfile);

                    List<string> laIsin = new List<string>();
                    List<string> laAn = new List<string>();
                    List<string> laClientcd = new List<string>();
                    List<double> laBalshare = new List<double>();

                    for (int i = 0; i <= loImportedata.Rows.Count - 1; i++)
                    {
                        laIsin.Add(Convert.ToString(loImportedata.Rows[i]["isin"]));
                        laAn.Add(Convert.ToString(loImportedata.Rows[i]["benaccountnumber"]));
                        laClientcd.Add(Convert.ToString(loImportedata.Rows[i]["backofficeid"]));
                        laBalshare.Add(Convert.ToDouble(loImportedata.Rows[i]["balshare"]));
                    }

                    // With zero imported rows nothing is written, and temp_poainstruction keeps
                    // whatever it held before.
                    if (laIsin.Count != 0)
                    {
                        OracleCommand loCmd = loLdcommon.gcConn.CreateCommand();
                        loCmd.CommandType = CommandType.Text;
                        // The delete, the array insert and the update run in one transaction and
                        // are committed together below. An exception before the commit skips it,
                        // so none of the three statements is committed.
                        OracleTransaction loDtrx = loLdcommon.gcConn.BeginTransaction();
                        loCmd.Transaction = loDtrx;

                        loCmd.CommandText = "delete from temp_poainstruction";
                        loCmd.ExecuteNonQuery();

                        // The sizes 12, 16 and 20 are the maximum lengths bound for each array
                        // element of these parameters.
                        var lpIsin = new OracleParameter("isin", OracleDbType.Varchar2, 12, ParameterDirection.Input);
                        var lpAn = new OracleParameter("benaccountnumber", OracleDbType.Varchar2, 16, ParameterDirection.Input);
                        var lpClientcd = new OracleParameter("backofficeid", OracleDbType.Varchar2, 20, ParameterDirection.Input);
                        var lpBalanceshare = new OracleParameter("balshare", OracleDbType.Double);

                        lcCommand = "insert into temp_poainstruction (isin, benaccountnumber, backofficeid, balshare) values (:isin, :benaccountnumber, :backofficeid, :balshare)";

                        loCmd.CommandText = lcCommand;
                        loCmd.CommandType = CommandType.Text;
                        loCmd.BindByName = true;
                        // With ArrayBindCount set, the single INSERT runs once per array element
                        // in one round trip. Every bound Value must be an array of that length;
                        // the four lists are filled in the same loop, so their lengths always
                        // match.
                        loCmd.ArrayBindCount = laIsin.Count;

                        lpIsin.Value = laIsin.ToArray();
                        lpAn.Value = laAn.ToArray();
                        lpClientcd.Value = laClientcd.ToArray();
                        lpBalanceshare.Value = laBalshare.ToArray();

                        loCmd.Parameters.Clear();

                        loCmd.Parameters.Add(lpIsin);
                        loCmd.Parameters.Add(lpAn);
                        loCmd.Parameters.Add(lpClientcd);
                        loCmd.Parameters.Add(lpBalanceshare);

                        loCmd.ExecuteNonQuery();

                        // The update splits each imported account number: the first 8 characters
                        // become hodpid and the rest become hoclientid. For example,
                        // 1234567800001111 gives 12345678 and 00001111.
                        loCmd.CommandText = "update temp_poainstruction set hodpid = substr(benaccountnumber, 1, 8), hoclientid = substr(benaccountnumber, 9)";

                        // Parameters are cleared and ArrayBindCount is reset so the update runs
                        // once as a plain statement. Otherwise the driver would still expect
                        // array-bound values.
                        loCmd.Parameters.Clear();
                        loCmd.ArrayBindCount = 0;
                        loCmd.CommandType = CommandType.Text;
                        loCmd.ExecuteNonQuery();

                        loDtrx.Commit();
                    }
                }

                lcCommand = string.Empty;

                // Two query variants follow. With tnAngleselection 1, anname comes from column
                // nine and the Peakhigh rule is "ROWit <= firm||Peakhigh". The other variant uses
                // the unmasked name, adds apname and apmaster, and applies the balance, product,
                // settlement-period, peak-shortage and branch-list filters.
                if (tnAngleselection == 1)
                {
                    lcCommand = "select trim(threetoseven) hotrntype, trim(seven) isin, trim(nine) anname, hodpid, hoclientid, hosettdate, apdpid, apclientid, hosettid, exchange, currency, dummy hosetttype, search, dummy hoexechgfiller, ";
                    lcCommand = lcCommand + "dummy bencash, securited, dummy rebroker, acctinfo.serviceid, acctinfo.branchcode, dummy cobid, ";
                    lcCommand = lcCommand + "dummy coerid, shareholderdescendingorder, dateandtimestamp, ";
                    lcCommand = lcCommand + "dummy1, dummy2, dummy3, dummy4, dummy5, dummy6, dummy7, dummy8, dummy9, dummy10, ";
                    lcCommand = lcCommand + "dummy11, dummy12, dummy13, shareholderadd1, shareholderadd2, shareholderadd3, shareholderadd4, shareholderadd5, shareholderpin, shareholderexpusername, dummy14, dummy15, dummy16, dummy17, dummy18, dummy19, dummy20, dummy21, dummy22, dummy23, dummy24, dummy25, dummy26, dummy27, balshare, dppcode, custodianshortname, panupdate, can, activecode ";
                    lcCommand = lcCommand + "from (select tbinstruction.* from tbinstruction ";

                    if (System.IO.File.Exists(tcImportfile) == true)
                    {
                        // This join keeps only instructions whose ISIN, DP and client match an
                        // imported row. It is added whenever the file exists, whether or not rows
                        // were inserted on this call.
                        lcCommand = lcCommand + "join temp_poainstruction on (tbinstruction.eight = temp_poainstruction.isin) and (tbinstruction.sixteen = temp_poainstruction.hodpid) and (tbinstruction.seventeen = temp_poainstruction.hoclientid) ";
                    }

                    lcCommand = lcCommand + "where threetoseven < '3022' ";
                    lcCommand = lcCommand + "and apdpid <> '" + Sqlvalue(tcBendpid) + "' ";
                    lcCommand = lcCommand + "and apdpid <> '" + Sqlvalue(tcBendpcode) + "' ";
                    // The opening quote here, together with the trailing "','" from either branch,
                    // forms the first list item. For example, tnIlliquidscrips 0 yields nineteen
                    // in ('BROKER','CPSTRD',...).
                    lcCommand = lcCommand + "and nineteen in ('";

                    if (tnIlliquidscrips == 0)
                    {
                        lcCommand = lcCommand + "BROKER','";
                    }
                    else
                    {
                        lcCommand = lcCommand + "OFFMKT','";
                    }

                    lcCommand = lcCommand + "CPSTRD','CPEXEC','SECBGT','BONPAID','BONTRD','BONEXEC','GIFTPAID','GIFTTRD','GIFTEXEC','RIGHTSPAID','RIGHTAPPLICATION','RIGHTTRD','RIGHTEXEC','COINPAID','COINTRD','COINEXEC') and exchange in ('CM' , 'FO' , 'BSE' , 'NSE' , 'REAL')";
                    lcCommand = lcCommand + ") acctinfo ";

                    // This inner join drops instructions whose branch has no tbaccounts row with
                    // mapallowed 'A'.
                    lcCommand = lcCommand + "join (select substr(acctcode, 1, 3) branchcode, trim(nametypecode1) cityname ";
                    lcCommand = lcCommand + "from tbaccounts where mapallowed = 'A') cty on (acctinfo.branchcode = cty.branchcode) ";
                    // Dates are formatted as dd-MM-yyyy to match the 'dd-mm-yyyy' mask in to_date,
                    // so parsing does not depend on session date settings. Being a left join, it
                    // never removes rows.
                    lcCommand = lcCommand + "left join (select trim(isin) illisin from tbilliquidscrips where executiondate = to_date('" + tdIlldate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy')) ill on (acctinfo.seven = ill.illisin) ";

                    if (tnOnlyapprovedscrip == 1)
                    {
                        lcCommand = lcCommand + "join (select trim(isin) isin from tbscripmaster where approved = 1) sec on (acctinfo.seven = sec.isin) ";
                    }

                    // With illiquid scrips on, the ISIN must be an approved T2T scrip and must
                    // appear among the approved illiquid scrips for tdMarketdate.
                    if (tnIlliquidscrips == 1)
                    {
                        lcCommand = lcCommand + "join (select trim(isin) isin, period from tbscripmaster where approved = 1 and period = 'T2T') sec2 on (acctinfo.seven = sec2.isin) ";
                        lcCommand = lcCommand + "join (select trim(isin) isin, executiondate from tbilliquidscrips where approved = 1 and executiondate = to_date('" + tdMarketdate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy')) bse  on (acctinfo.seven = bse.isin) ";
                    }

                    if (tnBenapprovedscrips == 1)
                    {
                        lcCommand = lcCommand + "join (select substr(acctcode, 1, 3) branchcode, substr(acctcode, 4, 5) benaccntnumber, trim(nametypecode2) pan ";
                        lcCommand = lcCommand + "from tbaccounts where mapallowed = 'H') onlupld on (acctinfo.branchcode = onlupld.branchcode) and (acctinfo.benaccntnumber || '" + Sqlvalue(tcBendpcode) + "' = onlupld.benaccntnumber || '" + Sqlvalue(tcBendpid) + "') ";
                    }

                    // decode maps a null or empty mftabranch1 to 'NA', so accounts without a
                    // partner code join on the value 'NA'. The tnOnlySebimtfclients switch below
                    // removes those rows.
                    if (tnSebimtfapprovedscrips == 1)
                    {
                        lcCommand = lcCommand + "join (select decode(mftabranch1, null, 'NA', '', 'NA', mftabranch1) partnercode, trim(backofficeid) bnf ";
                        lcCommand = lcCommand + "from tbaccounts ";
                        lcCommand = lcCommand + "where firmnumber = '" + loLdcommon.gcFirmnumber + "' and exchange = '" + Sqlvalue(tcExchangecode) + "') lk ";
                        lcCommand = lcCommand + "on (acctinfo.a3 = lk.partnercode) and (hoclientid = lk.bnf) ";
                    }

                    lcCommand = lcCommand + " where trim(exchange) = '" + Sqlvalue(tcExchangecode) + "' and trim(currency) = '" + Sqlvalue(tcBooktypecode) + "' and offmktsales <= 640000000000 and cdslrefnumber not like 'L%' ";

                    lcCommand = lcCommand + "and offmktbuy = 0 and offmktsales > 0 and scripname is not null and trim(scripname) <> '*** UNPROCESSED DP SETTLEMENT ***' and shareholdercategory is not null and hodpid is not null ";
                    // The branch fragments are appended here; when they are empty they add
                    // nothing.
                    lcCommand = lcCommand + "and a17 = '" + loLdcommon.gcFirmnumber + "' and dateandtimestamp <= to_date('" + tdPoadate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy') and hoclientid <> '00000000' and search <> '**REMAT' and sixteen = '" + Sqlvalue(tcDpid) + "'" + lcBranchhofilter + lcBranchapfilter;

                    if (tnOnlySebimtfclients == 1)
                    {
                        lcCommand = lcCommand + " and trim(a3) <> 'NA'";
                    }

                    lcCommand = lcCommand + " and apclientid not in ('MTFSEBI','MTFBSE','MTFNSE' , 'DEMAT','OFFMRKT' , 'NSEELEC','BSEELEC','SAHII','BONUS','WFRONT','WBACK' ,'WHBHBI','HHBHB' ,'HBHBI' ,'MUICPT') ";
                    lcCommand = lcCommand + " and apclientid not in ('RECLAIM' , 'POAICPT','HAPOAT' , 'PAYPROUT','PAYPRBILATER','DECLAIM' , 'PAYPR' , 'REVOKEPO' ,'CHKPRBILATER','MUBILL','NSDLINT','MUBILLUNPRO','MURCLM','GRTPOA','SEBIMTF')";
                    lcCommand = lcCommand + " and substr(scripname , 1, 4) <> '*** ' ";
                    lcCommand = lcCommand + " and ( (search not like 'MOB%' AND acctinfo.a11d4 <> '1419') or ( search like 'MOB%' and search not in ('MOBMF','MOBNCN','MOBCN','MOBDCN','MOBNDPN','MOBLCN'))) ";
                    // Whatever the two NOT IN lists above exclude, only these six apclientid
                    // values can reach the result.
                    lcCommand = lcCommand + " and apclientid in ('DELIVERY','MUPLDG','PGPLDG','BSEPLDG','POLMRGPLG','MUBILLPLDG') ";

                    // Keeps only ISINs that have a tbscripdetails row for the session firm and
                    // financial year whose fifteenf is later than today.
                    lcCommand = lcCommand + " and seven in ( select trim(isin) isin from tbscripdetails where fourteen=trim('" + loLdcommon.gcFirmnumber + "') and financialyear = '" + loLdcommon.gcFinancialyear + "' and fifteenf > trim(to_date(to_char(Sysdate,'dd-Mm-yyyy'))) ) ";

                    lcCommand = lcCommand + " and ROWit <='" + loLdcommon.gcFirmnumber + "'||Peakhigh  ";
                    // The ordering keeps each account's rows together, sorted by CAN, ISIN,
                    // transaction type and settlement id.
                    lcCommand = lcCommand + " order by acctcode , can , isin , hotrntype , hosettid";
                }
                else
                {
                    // This variant selects the unmasked shareholder name and two extra name
                    // columns, apname and apmaster, which the first variant does not return.
                    lcCommand = lcCommand + "select trim(threetoseven) hotrntype, trim(seven) isin, trim(nameofshareholdernotmasked) anname, hodpid, hoclientid, hosettdate, apdpid, apclientid, hosettid, exchange, currency, dummy hosetttype, search, dummy hoexechgfiller, ";
                    lcCommand = lcCommand + "dummy bencash, securited, dummy rebroker, acctinfo.serviceid, acctinfo.branchcode, dummy cobid, ";
                    lcCommand = lcCommand + "dummy coerid, shareholderdescendingorder, dateandtimestamp, dummy1, dummy2, dummy3, dummy4, dummy5, dummy6, dummy7, dummy8, dummy9, dummy10, dummy11, nametypecode5 apname, nametypecode1 apmaster, ";
                    lcCommand = lcCommand + "dummy12, dummy13, shareholderadd1, shareholderadd2, shareholderadd3, shareholderadd4, shareholderadd5, shareholderpin, shareholderexpusername, dummy14, dummy15, dummy16, dummy17, dummy18, dummy19, dummy20, dummy21, dummy22, dummy23, dummy24, dummy25, dummy26, dummy27, balshare, dppcode, custodianshortname, panupdate, can, activecode  ";
                    lcCommand = lcCommand + "from (select tbinstruction.* from tbinstruction ";

                    if (System.IO.File.Exists(tcImportfile) == true)
                    {
                        lcCommand = lcCommand + "join temp_poainstruction on (tbinstruction.eight = temp_poainstruction.isin) and (tbinstruction.sixteen = temp_poainstruction.hodpid) and (tbinstruction.seventeen = temp_poainstruction.hoclientid) ";
                    }

                    lcCommand = lcCommand + " where threetoseven < '3022' ";
                    lcCommand = lcCommand + "and apdpid <> '" + Sqlvalue(tcBendpid) + "' ";
                    lcCommand = lcCommand + "and apdpid <> '" + Sqlvalue(tcBendpcode) + "' ";
                    lcCommand = lcCommand + "and nineteen in ('";

                    if (tnIlliquidscrips == 0)
                    {
                        lcCommand = lcCommand + "BROKER','";
                    }
                    else
                    {
                        lcCommand = lcCommand + "OFFMKT','";
                    }

                    lcCommand = lcCommand + "CPSTRD','CPEXEC','SECBGT','BONPAID','BONTRD','BONEXEC','GIFTPAID','GIFTTRD','GIFTEXEC','RIGHTSPAID','RIGHTAPPLICATION','RIGHTTRD','RIGHTEXEC','COINPAID','COINTRD','COINEXEC') and exchange in ('CM' , 'FO' , 'BSE' , 'NSE' , 'REAL')";
                    lcCommand = lcCommand + ") acctinfo ";

                    lcCommand = lcCommand + "join (select substr(acctcode, 1, 3) branchcode, trim(nametypecode1) cityname ";
                    lcCommand = lcCommand + "from tbaccounts where mapallowed = 'A') cty on (acctinfo.branchcode = cty.branchcode) ";
                    lcCommand = lcCommand + "left join (select isin illisin from tbilliquidscrips where executiondate = to_date('" + tdIlldate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy')) ill on (acctinfo.seven = ill.illisin) ";

                    if (tnOnlyapprovedscrip == 1)
                    {
                        lcCommand = lcCommand + "join (select isin from tbscripmaster where approved = 1) sec on (acctinfo.seven = sec.isin) ";
                    }

                    if (tnIlliquidscrips == 1)
                    {
                        lcCommand = lcCommand + "join (select isin, period from tbscripmaster where approved = 1 and period = 'T2T') sec2 on (acctinfo.seven = sec2.isin) ";
                        lcCommand = lcCommand + "join (select isin, executiondate from tbilliquidscrips where approved = 1 and executiondate = to_date('" + tdMarketdate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy')) bse  on (acctinfo.seven = bse.isin) ";
                    }

                    if (tnBenapprovedscrips == 1)
                    {
                        lcCommand = lcCommand + "join (select substr(acctcode, 1, 3) branchcode, substr(acctcode, 4, 5) benaccntnumber, trim(nametypecode2) pan ";
                        lcCommand = lcCommand + "from tbaccounts where mapallowed = 'H') onlupld on (acctinfo.branchcode = onlupld.branchcode) and (acctinfo.benaccntnumber || '" + Sqlvalue(tcBendpcode) + "' = onlupld.benaccntnumber || '" + Sqlvalue(tcBendpid) + "') ";
                    }

                    if (tnSebimtfapprovedscrips == 1)
                    {
                        lcCommand = lcCommand + "join (select decode(mftabranch1, null, 'NA', '', 'NA', mftabranch1) partnercode, trim(backofficeid) bnf ";
                        lcCommand = lcCommand + "from tbaccounts ";
                        lcCommand = lcCommand + "where firmnumber = '" + loLdcommon.gcFirmnumber + "' and exchange = '" + Sqlvalue(tcExchangecode) + "') lk ";
                        lcCommand = lcCommand + "on (acctinfo.a3 = lk.partnercode) and (hoclientid = lk.bnf) ";
                    }

                    lcCommand = lcCommand + " where trim(exchange) = '" + Sqlvalue(tcExchangecode) + "' and trim(currency) = '" + Sqlvalue(tcBooktypecode) + "' and offmktsales <= 640000000000 and cdslrefnumber not like 'L%' ";

                    // Compared with the first variant, this condition also excludes one fixed ISIN
                    // and requires balrpt above zero.
                    lcCommand = lcCommand + "and offmktbuy = 0 and offmktsales > 0 and acctinfo.seven <> 'IN61480016991' and balrpt > 0 and scripname is not null and trim(scripname) <> '*** UNPROCESSED DP SETTLEMENT ***' and shareholdercategory is not null and hodpid is not null ";
                    lcCommand = lcCommand + "and a17 = '" + loLdcommon.gcFirmnumber + "' and dateandtimestamp <= to_date('" + tdPoadate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy') and hoclientid <> '00000000' and search <> '**REMAT' and sixteen = '" + Sqlvalue(tcDpid) + "'" + lcBranchhofilter + lcBranchapfilter;

                    if (tnOnlySebimtfclients == 1)
                    {
                        lcCommand = lcCommand + " and trim(a3) <> 'NA'";
                    }

                    lcCommand = lcCommand + " and apclientid not in ('MTFSEBI','MTFBSE','MTFNSE' , 'DEMAT','OFFMRKT' , 'NSEELEC','BSEELEC','SAHII','BONUS','WFRONT','WBACK' ,'WHBHBI','HHBHB' ,'HBHBI' ,'MUICPT') ";
                    lcCommand = lcCommand + " and apclientid not in ('RECLAIM' , 'POAICPT','HAPOAT' , 'PAYPROUT','PAYPRBILATER','DECLAIM' , 'PAYPR' , 'REVOKEPO' ,'CHKPRBILATER','MUBILL','NSDLINT','MUBILLUNPRO','MURCLM','GRTPOA','SEBIMTF')";
                    lcCommand = lcCommand + " and substr(scripname , 1, 4) <> '*** ' ";
                    lcCommand = lcCommand + " and ( (search not like 'MOB%' AND acctinfo.a11d4 <> '1419') or ( search like 'MOB%' and search not in ('MOBMF','MOBNCN','MOBCN','MOBDCN','MOBNDPN','MOBLCN'))) ";
                    lcCommand = lcCommand + " and apclientid in ('DELIVERY','MUPLDG','PGPLDG','BSEPLDG','POLMRGPLG','MUBILLPLDG') ";

                    // For the one ISIN named here, only rows whose productcode contains 1H are
                    // kept; rows for every other ISIN are unaffected.
                    if (tnProductpickup == 1) { lcCommand = lcCommand + "and ( ( eight = 'INE228A01035' and productcode like '%1H%') or ( eight <> 'INE228A01035' ) ) "; }

                    lcCommand = lcCommand + " and seven in ( select trim(isin) isin from tbscripdetails where fourteen=trim('" + loLdcommon.gcFirmnumber + "') and financialyear = '" + loLdcommon.gcFinancialyear + "' and fifteenf > trim(to_date(to_char(Sysdate,'dd-Mm-yyyy'))) ";

                    // The ISIN's period must appear in one of three caller lists; the final ") )
                    // )" closes the OR group and the subquery. Example: cash "CASH" with the other
                    // two empty gives (period in ('CASH') or period in (NULL) or period in
                    // (NULL)).
                    lcCommand = lcCommand + "and (period in (" + Sqllist(tcCashsettlementfilter);
                    lcCommand = lcCommand + ") ";
                    lcCommand = lcCommand + "or period in (" + Sqllist(tcPhysicalsettlementfilter);
                    lcCommand = lcCommand + ") ";
                    lcCommand = lcCommand + "or period in (" + Sqllist(tcDematsettlementfilter);
                    lcCommand = lcCommand + ") ) ) ";

                    // decode gives 1 when Peakhigh is present and 0 otherwise. With tnPeakshortage
                    // 0 every row passes, with 1 only rows with a Peakhigh value pass, and any
                    // higher value removes all rows.
                    lcCommand = lcCommand + "and decode(Peakhigh, null, 0, 1) >= " + tnPeakshortage.ToString() + " ";
                    // In this variant the trim(branch) lists are appended as well, after the
                    // branch fragments already added in the main condition.
                    lcCommand = lcCommand + lcBranchaplist + lcBranchholist;

                    lcCommand = lcCommand + " and ROWit ='" + loLdcommon.gcFirmnumber + "' and acctinfo.cfiid = 'NA' ";
                    lcCommand = lcCommand + " order by acctinfo.acctcode , can , isin , hotrntype , hosettid";
                }

                // The adapter stored on loLdcommon is replaced, so any earlier adapter held there
                // is no longer referenced by it.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcCommand, loLdcommon.gcConn);
				loLdcommon.moDataadapter.Fill(loPoabenefdata);

				// An empty result is reported as "No data!" rather than returned as an empty
				// table.
				if (loPoabenefdata.Rows.Count == 0)
				{
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					loLdcommon.gcErrormessage = "No data!";
					return null;
				}

				// Reads the depository codes active today for the session firm and financial year;
				// only the first row's activecode is used below.
				DataTable depository = new DataTable();
				lcCommand = " select * from tbdepositorycodes ";
				lcCommand = lcCommand + " where activecode = 1 ";
				lcCommand = lcCommand + " and startdate <= to_date(to_char(sysdate,'dd-Mon-rrrr'),'dd-Mon-rrrr') and enddate >= to_date( to_char(sysdate,'dd-Mon-rrrr'),'dd-Mon-rrrr') ";
				lcCommand = lcCommand + " and a18 = '" + loLdcommon.gcFirmnumber + "'";
				lcCommand = lcCommand + " and financialyear = '" + loLdcommon.gcFinancialyear + "'";
				loLdcommon.moDataadapter = new OracleDataAdapter(lcCommand, loLdcommon.gcConn);
				loLdcommon.moDataadapter.Fill(depository);

				if (depository.Rows.Count == 0)
				{
					loLdcommon.gcErrormessage = "No data in tbdepositorycodes";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}

				string lcActivecodevalue = string.Empty;
				// Convert.ToUInt32 throws on a null or negative value, which sends control to the
				// catch block.
				uint lnActivecode = Convert.ToUInt32(depository.Rows[0]["activecode"]);

				// Maps the stored code to the one-character code written into each instruction: 5
				// becomes "7", codes 2, 6, 7, 10 and 11 become "6", and any other code becomes
				// "2".
				switch (lnActivecode)
				{
					case 5:
						lcActivecodevalue = "7";
						break;

					case 6:
					case 10:
					case 11:
						lcActivecodevalue = "6";
						break;

					case 2:
						lcActivecodevalue = "6";
						break;

					case 7:
						lcActivecodevalue = "6";
						break;

					default:
						lcActivecodevalue = "2";
						break;
				}

				// Example: isin X, balshare 150 and code "6" give "INVHLD/X/6150/" followed by
				// dppcode, custodianshortname, panupdate, can and shareholderdescendingorder
				// separated by slashes, with "6" appended at the end. The code sits directly
				// before the quantity, with no separator.
				for (int i = 0; i <= loPoabenefdata.Rows.Count - 1; i++)
				{
					// Rows with a null or empty hosettdate keep the activecode value returned by
					// the query.
					if (string.IsNullOrEmpty(Convert.ToString(loPoabenefdata.Rows[i]["hosettdate"])) == false)
					{
						if (tnAngleselection == 1)
                            loPoabenefdata.Rows[i]["activecode"] = "INVHLD/" + Convert.ToString(loPoabenefdata.Rows[i]["isin"]) + "/" + lcActivecodevalue + Convert.ToString(Convert.ToDouble(loPoabenefdata.Rows[i]["balshare"])).Trim() + "/" + Convert.ToString(loPoabenefdata.Rows[i]["dppcode"]).Trim() + "/" + Convert.ToString(loPoabenefdata.Rows[i]["custodianshortname"]).Trim() + "/" + Convert.ToString(loPoabenefdata.Rows[i]["panupdate"]).Trim() + "/" + Convert.ToString(loPoabenefdata.Rows[i]["can"]).Trim() + "/" + Convert.ToString(loPoabenefdata.Rows[i]["shareholderdescendingorder"]).Trim() + lcActivecodevalue;
						else
                            loPoabenefdata.Rows[i]["activecode"] = "INVHLD/" + Convert.ToString(loPoabenefdata.Rows[i]["isin"]) + "/" + lcActivecodevalue + Convert.ToString(Convert.ToDouble(loPoabenefdata.Rows[i]["balshare"])).Trim() + "/" + Convert.ToString(loPoabenefdata.Rows[i]["dppcode"]).Trim() + "/" + Convert.ToString(loPoabenefdata.Rows[i]["custodianshortname"]).Trim() + "/" + Convert.ToString(loPoabenefdata.Rows[i]["panupdate"]).Trim() + "/" + Convert.ToString(loPoabenefdata.Rows[i]["can"]).Trim() + "/" + Convert.ToString(loPoabenefdata.Rows[i]["shareholderdescendingorder"]).Trim() + lcActivecodevalue;
					}
				}

				// The "OK" prefix follows the same convention that the earlier checks use when
				// they test the first two characters of gcErrormessage.
				loLdcommon.gcErrormessage = "OK! Records Found : " + loPoabenefdata.Rows.Count.ToString();
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				return loPoabenefdata;
			}
			catch (Exception ex)
			{
				// Without Multiline, the $ in the pattern matches only at the end of the trace, so
				// the number is taken from the last frame. When the trace carries no line
				// information, lnLinenumber stays 0.
				int lnLinenumber = 0;

				if ((Regex.IsMatch(ex.StackTrace, @":line (\d+)$")) == true)
				{
					if (Regex.Match(ex.StackTrace, @":line (\d+)$").Index > 0)
					{
						lnLinenumber = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)$").Groups[1].Value);
					}
				}
				loLdcommon.gcErrormessage = "Error ==> " + ex.Message + Environment.NewLine + "Procedure : " + MethodBase.GetCurrentMethod().Name + " Line : " + lnLinenumber.ToString();
				// The log receives lcCommand, so it holds the SQL text last built; it is empty if
				// the failure came before any command was built.
				loLdcommon.WriteToErrorLog("ERROR", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcCommand);
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				return null;
			}
		}
	}
}
