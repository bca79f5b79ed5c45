/*
 * Builds the list of instructions for one beneficiary account on a given POA date, returning a
 * DataTable or null. It checks the process bitness, the open connection, the depository code, the
 * DP and beneficiary master rows, the execution date against the book period and a pre-check count
 * on instrmaster. It then runs the main instrmaster query, narrowed by a branch or family filter
 * built from the loLdcommon session arrays. Finally it rewrites CAMPO in each row using a
 * print-order word chosen from the LD parameter setup. Errors and success both go through
 * loLdcommon.gcErrormessage ("FAIL:…", a plain message, or "OK:n"), and the shared
 * loLdcommon.gcConn is closed before returning whenever it is still open.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using System.Diagnostics;

namespace Poatoobligation
{
    public partial class poainstructions:BLL.BllDisposable
    {
		/// <summary>
		/// Returns the instruction rows with CAMPO filled in, or null after setting
		/// loLdcommon.gcErrormessage. The caller must open loLdcommon.gcConn first. This method
		/// closes it on every return that finds it open, so the caller has to reopen it before the
		/// next call.
		/// </summary>
		public DataTable poaofftobeninstruction(Int32 tnDatasessionid, DateTime tdPoadate, String tcDpid, String tcDepository,
            String tcBackend, DateTime tdExecutiondate, Ldcommon.ldclasslibrary loLdcommon, LdAddon.ldclasslibrary loLdAddon,
            Ldmasters.ldclasslibrary loLdmasters,String tcBendpid,String tcBendpcode,String tcSecuritiesfirmno)
		{
			// This fails only for a 32-bit process on a 64-bit OS. On a 32-bit OS the check is
			// skipped entirely.
			if (Environment.Is64BitOperatingSystem)
			{
				if (Environment.Is64BitProcess == false)
				{
					loLdcommon.gcErrormessage = "64 BIT EXE Required to Run the process, You are Running 32 BIT EXE";

					if ((loLdcommon.gcConn).State == ConnectionState.Open)
					{
						(loLdcommon.gcConn).Close();
					}

					return null;
				}
			}

			// No Close is needed here because the connection is already not open.
			if ((loLdcommon.gcConn).State != ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "DataBase Connection is Closed";
				return null;
			}

			// Only "NSDL" or "CDSL" pass. The comparison is case-sensitive, so "nsdl" is rejected.
			if (tcDepository != "NSDL")
			{
				if (tcDepository != "CDSL")
				{
					loLdcommon.gcErrormessage = "Campo non valido per il deposito";
					if ((loLdcommon.gcConn).State == ConnectionState.Open)
					{
						(loLdcommon.gcConn).Close();
					}

					return null;
				}
			}

			DataTable larsQuery = new DataTable(); ;
			DataTable larsdpmaster = new DataTable();
			DataTable larsBenmaster = new DataTable();
			Int32 lnUserBranchType;
			Int32 lnBOType;
			String lcCommand = String.Empty;
			OracleCommand loCommand;

			// Both values are fixed at 1 and are only passed through to getBenmaster.
			lnUserBranchType = 1;
			lnBOType = 1;

			try
			{
				if (String.IsNullOrEmpty(tcDpid))
				{
					loLdcommon.gcErrormessage = "Campo Depositario non valido";

					if ((loLdcommon.gcConn).State == ConnectionState.Open)
					{
						(loLdcommon.gcConn).Close();
					}

					return null;
				}

				// Single quotes are doubled before the DP id goes into the where text, so O'K
				// becomes O''K.
				larsdpmaster = loLdmasters.getdpmaster(1, tnDatasessionid, "dpid", "where dpid='" + tcDpid.Replace("'", "''") + "'", "", tcBackend, loLdcommon);

				// The master calls report through the same gcErrormessage field; anything not
				// starting with "OK" is treated as their failure and passed back unchanged.
				if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
				{
					if ((loLdcommon.gcConn).State == ConnectionState.Open)
					{
						(loLdcommon.gcConn).Close();
					}

					return null;
				}

				if (larsdpmaster.Rows.Count == 0)
				{
					loLdcommon.gcErrormessage = "Depository Participant " + tcDpid + " doesn't exist";

					if ((loLdcommon.gcConn).State == ConnectionState.Open)
					{
						(loLdcommon.gcConn).Close();
					}

					return null;
				}

				// Null codes become empty strings, so a missing code searches for an empty value
				// instead of throwing.
				larsBenmaster = loLdAddon.getBenmaster(lnUserBranchType, lnBOType, "benficiaryid", "Where Benficiaryaccno='" + (tcBendpcode ?? String.Empty).Replace("'", "''") + "' and Benficiaryid='" + (tcBendpid ?? String.Empty).Replace("'", "''") + "'", "", tcBackend, loLdcommon);

				if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
				{
					if ((loLdcommon.gcConn).State == ConnectionState.Open)
					{
						(loLdcommon.gcConn).Close();
					}

					return null;
				}

				if (larsBenmaster.Rows.Count == 0)
				{
					loLdcommon.gcErrormessage = "Beneficiary Id: " + tcBendpid + " And " + tcBendpcode + " Doesn't Exist";

					if ((loLdcommon.gcConn).State == ConnectionState.Open)
					{
						(loLdcommon.gcConn).Close();
					}

					return null;
				}
				
				// The larsdpmaster variable is reused here for setup parameter set 5. Only row 0
				// is read below; if no row comes back, Rows[0] throws and the catch reports FAIL.
				larsdpmaster = loLdcommon.getsetupparameters(tnDatasessionid, 5);

				if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
				{
					if ((loLdcommon.gcConn).State == ConnectionState.Open)
					{
						(loLdcommon.gcConn).Close();
					}

					return null;
				}

				// Both bounds are inclusive. With gdbookfrom 01-04 and gdbookupto 31-03 of the
				// next year, both of those days are accepted and the day after the upper bound is
				// rejected.
				if (tdExecutiondate < Convert.ToDateTime((larsdpmaster).Rows[0]["gdbookfrom"])
                    || tdExecutiondate > Convert.ToDateTime((larsdpmaster).Rows[0]["gdbookupto"]))
				{
					loLdcommon.gcErrormessage = "Execution Date Should be Between " + Convert.ToString(Convert.ToDateTime((larsdpmaster).Rows[0]["gdbookfrom"])) + " And " + Convert.ToString(Convert.ToDateTime((larsdpmaster).Rows[0]["gdbookupto"]));

					if ((loLdcommon.gcConn).State == ConnectionState.Open)
					{
						(loLdcommon.gcConn).Close();
					}

					return null;
				}
				
                DataTable lar_querydp = new DataTable();
                // This counts this beneficiary's '548' rows whose trimmed cdslsecu differs from
                // the firm number passed in. A null cdslsecu is compared as '123', so it counts as
                // a mismatch unless the firm number passed is '123'. If tcSecuritiesfirmno is
                // null, every comparison is unknown and the count is 0.
                lcCommand = "select count(i.campi) ";
                lcCommand = lcCommand + "  from instrmaster i where stdcode = '548' ";
                lcCommand = lcCommand + " and nvl(trim(cdslsecu),'123') <> trim(:tcSecuritiesfirmno) ";
                lcCommand = lcCommand + " and benid = :tcBendpid and benaccno = :tcBendpcode ";

                loCommand = new OracleCommand(lcCommand, (loLdcommon.gcConn));
                loCommand.BindByName = true;
                loCommand.Parameters.Add("tcSecuritiesfirmno", OracleDbType.Varchar2).Value = (object)tcSecuritiesfirmno ?? DBNull.Value;
                loCommand.Parameters.Add("tcBendpid", OracleDbType.Varchar2).Value = (object)tcBendpid ?? DBNull.Value;
                loCommand.Parameters.Add("tcBendpcode", OracleDbType.Varchar2).Value = (object)tcBendpcode ?? DBNull.Value;

                (loLdcommon.moDataadapter) = new OracleDataAdapter(loCommand);
                (loLdcommon.moDataadapter).Fill(lar_querydp);
                // Any mismatching row, even one, stops the run before the main query.
                if (Convert.ToDouble(lar_querydp.Rows[0][0]) > 0)
                {
                    loLdcommon.gcErrormessage = "Tutti titoli non ancora in POA in Deposito dell'ordine 549";
                    if ((loLdcommon.gcConn).State == ConnectionState.Open)
                    {
                        (loLdcommon.gcConn).Close();
                    }
                    return null;
                }
                
				String FilterBranch, FilterFamily;
				FilterBranch = String.Empty;
				FilterFamily = String.Empty;

				int loopctr;

				// A filter is built only for branch ids starting with "B" other than
				// "B0000000000". Other users get no branch or family restriction.
				if ((loLdcommon.gcBranchid).Substring(0, 1) == "B")
				{
					if ((loLdcommon.gcBranchid) != "B0000000000")
					{
						if ((loLdcommon.gnSubho) == 1)
						{
							loopctr = 1;

							FilterBranch = "( ";

							// The list stops at the first blank entry. For {"B01","B02",""} this
							// gives "( Branchid='B01'  or Branchid='B02' )". When the last entry
							// is filled, ")" is added on the final pass instead.
							for (loopctr = 0; loopctr <= (loLdcommon.gaSubbranchho).Length - 1; loopctr++)
							{
								FilterBranch = FilterBranch + "Branchid='" + loLdcommon.gaSubbranchho[loopctr] + "'" + " ";

								if (((loopctr + 1) <= (loLdcommon.gaSubbranchho).Length - 1))
								{
									if ((loLdcommon.gaSubbranchho[loopctr + 1].Trim()) != string.Empty)
									{
										FilterBranch = FilterBranch + " or ";
									}
									else
									{
										FilterBranch = FilterBranch + ")";

										break;
									}
								}
								else
								{
									FilterBranch = FilterBranch + ")";
								}
							}

							// The family filter is built only in the sub-HO branch and walks
							// gaSubbranchcode, using the same stop-at-first-blank rule as the
							// branch list.
							if ((loLdcommon.gnFamilyfilter) == 1 || (loLdcommon.gnSubFamilyfilter) == 1
                                || (loLdcommon.gnDealerfilter) == 1
								|| (loLdcommon.gnTeamleaderfilter) == 1 || (loLdcommon.gnIntroducerfilter) == 1 || (loLdcommon.gnRelationshipfilter) == 1 || loLdcommon.gnCurDealerfilter == 1)
							{
								loopctr = 0;
								FilterFamily = FilterFamily + "( ";

								for (loopctr = 0; loopctr <= (loLdcommon.gaSubbranchcode).Length - 1; loopctr++)
								{

									// When several flags are set, the first match in this chain
									// decides the column: family, sub-family, dealer, current
									// dealer, team leader, introducer. Relationship manager is the
									// fallback.
									if ((loLdcommon.gnFamilyfilter) == 1)
									{
										FilterFamily = FilterFamily + "SUBBROKERCODE=" + "'" + loLdcommon.gaSubbranchcode[loopctr] + "'" + " ";
									}
                                    else if ((loLdcommon.gnSubFamilyfilter) == 1)
                                    {
                                        FilterFamily = FilterFamily + "SUBFAMILYID=" + "'" + loLdcommon.gaSubbranchcode[loopctr] + "'" + " ";
                                    }
									else if ((loLdcommon.gnDealerfilter) == 1)
									{
										FilterFamily = FilterFamily + "DEALERCODE=" + "'" + loLdcommon.gaSubbranchcode[loopctr] + "'" + " ";
									}
                                    else if ((loLdcommon.gnCurDealerfilter) == 1)
                                    {
                                        FilterFamily = FilterFamily + "BROKERCODE=" + "'" + loLdcommon.gaSubbranchcode[loopctr] + "'" + " ";
                                    }
									else if ((loLdcommon.gnTeamleaderfilter) == 1)
									{
										FilterFamily = FilterFamily + "TEAMLEADERID=" + "'" + loLdcommon.gaSubbranchcode[loopctr] + "'" + " ";
									}
									else if ((loLdcommon.gnIntroducerfilter) == 1)
									{
										FilterFamily = FilterFamily + "INTRODUCERID=" + "'" + loLdcommon.gaSubbranchcode[loopctr] + "'" + " ";
									}
									else
									{
										FilterFamily = FilterFamily + "RELATIONSHIPMANAGERID=" + "'" + loLdcommon.gaSubbranchcode[loopctr] + "'" + " ";
									}

									if (((loopctr + 1) <= (loLdcommon.gaSubbranchcode).Length - 1))
									{
										if ((loLdcommon.gaSubbranchcode[loopctr + 1].Trim()) != string.Empty)
										{
											FilterFamily = FilterFamily + " or ";
										}
										else
										{
											FilterFamily = FilterFamily + ")";

											break;
										}
									}
									else
									{
										FilterFamily = FilterFamily + ")";
									}
								}
							}
						}
						else
						{
							// Without sub-HO, a single branch is matched on gcBranchcode, not on
							// gcBranchid.
							FilterBranch = "branchid=" + "'" + loLdcommon.gcBranchcode + "'" + " ";
						}
					}
				}


				lcCommand = string.Empty;
                lcCommand = lcCommand + "select '0' tickbox, i.campo5 ,i.campi,i.benformname,i.campl,i.campp,i.dpid,i.dpcode, ";
				lcCommand = lcCommand + "       i.WARRANTNO,i.CAMPU,i.campq,i.campr,i.campv, ";
				lcCommand = lcCommand + "       i.campk,i.campo,i.securdesc,i.firmnumber,i.bencode,i.benid ";
                lcCommand = lcCommand + "  from instrmaster i,clmaster cl,dpmaster dp,famaster fam ";
                lcCommand = lcCommand + " where stdcode = '548' ";
                // BindByName is set, so the single firmnumber parameter fills all five :firmnumber
                // placeholders, including the one on i.exchange.
                lcCommand = lcCommand + " and i.firmnumber=:firmnumber ";
                lcCommand = lcCommand + " and cl.firmnumber=:firmnumber ";
                // This is an outer join on dpmaster, so a firm-number mismatch there does not drop
                // the row.
                lcCommand = lcCommand + " and dp.firmnumber(+)=:firmnumber";
                lcCommand = lcCommand + " and fam.firmnumber=:firmnumber ";
				lcCommand = lcCommand + " and i.clientid=cl.clientid ";
				lcCommand = lcCommand + " and cl.dpid=dp.dpid ";
                lcCommand = lcCommand + " and (i.campa=fam.familyid(+)) ";
				lcCommand = lcCommand + " and i.cdslsecu=:tcSecuritiesfirmno ";
                // The POA date is inlined as dd-MM-yyyy and compared with trunc(campb), so any
                // time of day on that date matches.
                lcCommand = lcCommand + " and trunc(i.campb) = to_date('" + tdPoadate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy') ";
                lcCommand = lcCommand + " and i.exchange=:firmnumber ";
                if (FilterBranch != String.Empty) lcCommand = lcCommand + " and (" + FilterBranch + ") ";
                if (FilterFamily != String.Empty) lcCommand = lcCommand + " and (" + FilterFamily + ") ";
                lcCommand = lcCommand + " and (i.benid=:tcBendpid and i.benaccno=:tcBendpcode ) ";
                // In Oracle '' is NULL, so the third test adds nothing beyond IS NULL.
                lcCommand = lcCommand + " and (i.schemecode='DELIVERY' OR i.schemecode IS NULL OR i.schemecode='' )";
				// This keeps only the row with the highest campr among rows sharing firm, '548',
				// dpcode, dpid, depository, campi and calendar day, with campb earlier than
				// tomorrow.
				lcCommand = lcCommand + " and i.campr = ( ";
				lcCommand = lcCommand + "                 select MAX (campr) ";
				lcCommand = lcCommand + "                  from instrmaster ";
                lcCommand = lcCommand + "                 where firmnumber= i.firmnumber ";
                lcCommand = lcCommand + "                     and stdcode = '548' ";
                lcCommand = lcCommand + "                     and i.dpcode = DPCODE";
                lcCommand = lcCommand + "                     and i.dpid = DPID";
                lcCommand = lcCommand + "                     AND CAMPB < TRUNC(SYSDATE) + 1";
                lcCommand = lcCommand + "                     and trunc (campb) = trunc (i.campb) ";
                lcCommand = lcCommand + "                     and depository = i.depository";
                lcCommand = lcCommand + "                     and campi = i.campi ";
                // The campv test sits inside the subquery but refers to the outer row. For campv ≤
                // 0 the subquery yields NULL from MAX, and the row drops out.
                lcCommand = lcCommand + " and i.campv > 0";
				lcCommand = lcCommand + "                     )";

                loCommand = new OracleCommand(lcCommand, (loLdcommon.gcConn));
                loCommand.BindByName = true;
                loCommand.Parameters.Add("firmnumber", OracleDbType.Varchar2).Value = (object)loLdcommon.gcFirmnumber ?? DBNull.Value;
                loCommand.Parameters.Add("tcSecuritiesfirmno", OracleDbType.Varchar2).Value = (object)tcSecuritiesfirmno ?? DBNull.Value;
                loCommand.Parameters.Add("tcBendpid", OracleDbType.Varchar2).Value = (object)tcBendpid ?? DBNull.Value;
                loCommand.Parameters.Add("tcBendpcode", OracleDbType.Varchar2).Value = (object)tcBendpcode ?? DBNull.Value;

                (loLdcommon.moDataadapter) = new OracleDataAdapter(loCommand);

				(loLdcommon.moDataadapter).Fill(larsQuery);

				// An empty result is reported as a message with null, not as an empty table.
				if (larsQuery.Rows.Count == 0)
				{
					if ((loLdcommon.gcConn).State == ConnectionState.Open)
					{
						(loLdcommon.gcConn).Close();
					}

					loLdcommon.gcErrormessage = "No Rows to Process";

					return null;
				}
				
				DataTable larsSetup = new DataTable();

				lcCommand = string.Empty;
				// Only the first coptionvalue row for parameter '1223' in the current firm and
				// financial year is used.
				lcCommand = lcCommand + "select coptionvalue";
				lcCommand = lcCommand + "  from ldparameterrange";
				lcCommand = lcCommand + " where firmnumber= :firmnumber";
				lcCommand = lcCommand + "   and cfinancialyear = :financialyear ";
				lcCommand = lcCommand + "   and cparmcode = '1223'";

				loCommand = new OracleCommand(lcCommand, (loLdcommon.gcConn));
				loCommand.BindByName = true;
				loCommand.Parameters.Add("firmnumber", OracleDbType.Varchar2).Value = (object)loLdcommon.gcFirmnumber ?? DBNull.Value;
				loCommand.Parameters.Add("financialyear", OracleDbType.Varchar2).Value = (object)loLdcommon.gcFinancialyear ?? DBNull.Value;

				(loLdcommon.moDataadapter) = new OracleDataAdapter(loCommand);

				(loLdcommon.moDataadapter).Fill(larsSetup);

				if (larsSetup.Rows.Count == 0)
				{
					loLdcommon.gcErrormessage = "Pleae Setup Contract Number Printing Format in LD Parameter";

					if ((loLdcommon.gcConn).State == ConnectionState.Open)
					{
						(loLdcommon.gcConn).Close();
					}

					return null;
				}

				String lcPrintorderflag;
				lcPrintorderflag = string.Empty;

				// A non-numeric or negative coptionvalue throws in Convert.ToUInt32 and ends in
				// the catch. Values 2, 6, 7, 10 and 11 map to "ExchangeOrderNo", 5 maps to
				// "Invoice", and anything else maps to "OrderNo".
				switch (Convert.ToUInt32(larsSetup.Rows[0]["coptionvalue"]))
				{
					case 5:

						lcPrintorderflag = "Invoice";
						break;

					case 2:
						lcPrintorderflag = "ExchangeOrderNo";
						break;
					case 6:
						lcPrintorderflag = "ExchangeOrderNo";
						break;

					case 7:
						lcPrintorderflag = "ExchangeOrderNo";
						break;

					case 10:
						lcPrintorderflag = "ExchangeOrderNo";
						break;

					case 11:
						lcPrintorderflag = "ExchangeOrderNo";
						break;

					default:
						lcPrintorderflag = "OrderNo";
						break;
				}


				for (int i = 0; i <= larsQuery.Rows.Count - 1; i++)
				{
					// Rows with empty or null CAMPL keep the CAMPO value from the query. With
					// SECURDESC "ABC", flag "OrderNo", CAMPP 12, FIRMNUMBER "F1", BENCODE "X",
					// BENID "Y", campk "7" and CAMPI "Z", CAMPO becomes "'ABC OrderNo12TF1 X Y
					// Ins#7 ZOrderNo".
					if (!(String.IsNullOrEmpty(Convert.ToString(larsQuery.Rows[i]["CAMPL"]))))
					{
						larsQuery.Rows[i]["CAMPO"] = "'" + Convert.ToString(larsQuery.Rows[i]["SECURDESC"]) + " " + lcPrintorderflag + Convert.ToString(Convert.ToDouble(larsQuery.Rows[i]["CAMPP"])).Trim() + "T" + Convert.ToString(larsQuery.Rows[i]["FIRMNUMBER"]).Trim() + " " + Convert.ToString(larsQuery.Rows[i]["BENCODE"]).Trim() + " " + Convert.ToString(larsQuery.Rows[i]["BENID"]).Trim() + " Ins#" + Convert.ToString(larsQuery.Rows[i]["campk"]).Trim() + " " + Convert.ToString(larsQuery.Rows[i]["CAMPI"]).Trim() + lcPrintorderflag;
					}
				}


				// The "OK:" prefix is what callers test, and the row count follows the colon, for
				// example "OK:3".
				loLdcommon.gcErrormessage = "OK:" + larsQuery.Rows.Count.ToString();
				
				
				if ((loLdcommon.gcConn).State == ConnectionState.Open)
				{
					(loLdcommon.gcConn).Close();
				}

				return larsQuery;

			}
			catch (Exception exc)
			{
				int lnfinal;
				lnfinal = 0;

				if (Regex.IsMatch(exc.StackTrace, @":line \d+"))
				{
					if (Regex.Match(exc.StackTrace, @":line \d+").Index > 0)
					{
						lnfinal = Convert.ToInt32(Regex.Match(exc.StackTrace, @":line \d+").Value.Substring(6));
					}
				}

				loLdcommon.gcErrormessage = "FAIL:" + exc.Message + System.Environment.NewLine + "Error in Method - " + MethodBase.GetCurrentMethod().Name + " At Line No: " + lnfinal.ToString();

				// lcCommand holds the last SQL text built before the failure, or an empty string
				// if it failed before any query was built.
				loLdcommon.WriteToErrorLog("Backend", exc.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcCommand);

				if ((loLdcommon.gcConn).State == ConnectionState.Open)
				{
					(loLdcommon.gcConn).Close();
				}
				return null;

			}
		}//Method poaofftobeninstruction
    }//Class poainstructions
}//Namespace
