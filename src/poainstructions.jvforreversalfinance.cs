/*
 * Builds a batch of reversal journal entries from instruction trailer rows whose instruction
 * numbers fall in a JV range, returning them as DataTable rows and writing them as pipe-delimited
 * lines to a text file. It first checks the connection, the process bitness, the setup parameters,
 * the JV range and the series date lock. It then reads the trailer rows for the firm and financial
 * year, and draws a serial number from adjust_near_series each time the origin changes, stamping
 * that number on the generated rows. Failures return null, and the checks here put a coded reason
 * in gcErrormessage. The shared connection and data adapter on loLdcommon are disposed and set to
 * null in finally on every path, so loLdcommon needs a new connection before the next call.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;
using System.Net.Mime;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using OracleDbType = Oracle.ManagedDataAccess.Client.OracleDbType;
using BLL;


namespace Poatoobligation
{
    public partial class poainstructions : BllDisposable
    {
        #region --> jvforreversalfinance

		/// <summary>
		/// On success this returns the consolidated table and sets tcOutputfile to the path of the
		/// written file; on failure it returns null and leaves tcOutputfile null.
		/// </summary>
		public System.Data.DataTable jvforreversalfinance(string tcStartJvnumber, string tcEndJvnumber, Ldcommon.ldclasslibrary loLdcommon,
						string tcFilepath, int tnDatasessionid, System.DateTime tdTransactiondate, string tcSeriescode, string tcSeriestag,
						string tcExchcode, string tcNarrationline1,string tcNarrationline2, string tcNarrationline3, string tcNarrationline4,
						out string tcOutputfile, string tcBackend, Ldmasters.ldclasslibrary loLdmasters)
		{
			string lcSqlcommand = string.Empty;
			System.Data.DataTable loSetupdt;
			System.Data.DataTable loSeriesdt;
			string lcFilepath;
			System.IO.StreamWriter lcWrite = null;
			string lcOutputtext;
			string lcSeries;
			System.Data.DataTable loAdjneariojvdt;
			int lnSerialnumber;
			string lcSerialnumber;
			string lcSeriesseries;
			System.Data.DataTable loLdconsolidateddt;
			Oracle.ManagedDataAccess.Client.OracleCommand loCommand;

			try
			{
				// An out parameter must be assigned before any return, so it starts as null and
				// only gets the file path once the file has been fully written and closed.
				tcOutputfile = null;
				if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = "0122 " + "Connection Not Open";
					return null;
				}
				// Only a 32-bit process on a 64-bit operating system is refused; on a 32-bit
				// operating system this check is skipped.
				if(System.Environment.Is64BitOperatingSystem)
				{
					if(!System.Environment.Is64BitProcess)
					{
						loLdcommon.gcErrormessage = "0001 " + "Please run program on an X64 platform" + System.Environment.NewLine + "as Oracle ODAC is on X64";
						if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						return null;
					}
				}
				loSetupdt = loLdcommon.getsetupparameters(tnDatasessionid, 5);
				// The helpers signal success with a message that starts with "OK". Any other
				// message counts as failure and is left in place for the caller.
				if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
				{
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
				if (string.IsNullOrEmpty(tcStartJvnumber))
				{
					loLdcommon.gcErrormessage = "0303252 " + "Start JV Number cannot be blank ";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					if(loSetupdt != null)
					{
						loSetupdt.Dispose();
						loSetupdt = null;
					}
					return null;
				}
				if (string.IsNullOrEmpty(tcEndJvnumber))
				{
					loLdcommon.gcErrormessage = "0303333 " + "End JV Number cannot be blank ";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					if(loSetupdt != null)
					{
						loSetupdt.Dispose();
						loSetupdt = null;
					}
					return null;
				}
				// The JV numbers are compared as text, not as numbers. For example, a start of "9"
				// and an end of "10" is rejected, because "9" sorts after "10".
				if (string.Compare(tcStartJvnumber, tcEndJvnumber) > 0)
				{
					loLdcommon.gcErrormessage = "0303410 " + "End JV Number cannot be less than Start JV Number ";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					if(loSetupdt != null)
					{
						loSetupdt.Dispose();
						loSetupdt = null;
					}
					return null;
				}
				loSeriesdt = new System.Data.DataTable();
				// The series code is quoted into the filter with its single quotes doubled, so a
				// code O'B becomes 'O''B'. Only authorised series are looked up.
				loSeriesdt = loLdmasters.getSeriesmaster(1, tnDatasessionid,
									"",
									"Authorise=1 and code ='" + (tcSeriescode ?? string.Empty).Replace("'", "''") + "'",
									"",
									tcBackend,
									loLdcommon);
				if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
				{
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					if(loSeriesdt != null)
					{
						loSeriesdt.Dispose();
						loSeriesdt = null;
					}
					if(loSetupdt != null)
					{
						loSetupdt.Dispose();
						loSetupdt = null;
					}
					return null;
				}
				// Rows[0] is the series found; an empty result throws here and ends in the catch
				// block. A lock of "M" admits only transaction dates whose month number equals
				// lockmonth, and the year is not compared.
				if (Convert.ToString(loSeriesdt.Rows[0]["datelock"]).Trim() == "M")
				{
					if (Convert.ToInt32(loSeriesdt.Rows[0]["lockmonth"]) != tdTransactiondate.Month)
					{
						loLdcommon.gcErrormessage = "0274837 " + "Cannot pass a JV in a locked series ";
						if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						if(loSeriesdt != null)
						{
							loSeriesdt.Dispose();
							loSeriesdt = null;
						}
						if(loSetupdt != null)
						{
							loSetupdt.Dispose();
							loSetupdt = null;
						}
						return null;
					}
				}
				else
				{
					if (Convert.ToString(loSeriesdt.Rows[0]["datelock"]).Trim() == "D")
					{
						// A lock of "D" admits only a transaction date exactly equal to lockdate,
						// time of day included. Any lock value other than "M" or "D" lets every
						// date pass.
						if (Convert.ToDateTime(loSeriesdt.Rows[0]["lockdate"]) != tdTransactiondate)
						{
							loLdcommon.gcErrormessage = "0274951 " + "Cannot pass a JV in a locked series ";
							if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
							{
								loLdcommon.gcConn.Close();
							}
							if(loSeriesdt != null)
							{
								loSeriesdt.Dispose();
								loSeriesdt = null;
							}
							if(loSetupdt != null)
							{
								loSetupdt.Dispose();
								loSetupdt = null;
							}
							return null;
						}
					}
				}

				// A blank path falls back to the system temp folder, which ends in a separator. A
				// supplied path is only trimmed, so it must end with a separator for the file name
				// built below to land inside that folder.
				if (tcFilepath.Trim() == "")
				{
					lcFilepath = System.IO.Path.GetTempPath();
				}
				else
				{
					lcFilepath = tcFilepath.Trim();
				}
				if (!loLdcommon.Createdirectory(lcFilepath))
				{
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
                // Selects trailer rows in the JV range for the current firm and financial year,
                // skipping rows whose narrations value is -1. The sequence_number order decides
                // where the origin changes in the loop below.
                lcSqlcommand = "select origin, instruction_number, origin as narrow_code, firm_number, financial_year, instruction_origin, origin_tag,";
                lcSqlcommand += "call_expiry, quantity, value, sequence_number,";
				lcSqlcommand += "applicant_code,counterparty_code,warehouse_code,grn_number,grn_number2,to_number_code,target_warehouse_code";

				lcSqlcommand += " from VM$TO_INSTRUCTION_TRAILER  where ";
				lcSqlcommand = lcSqlcommand + "firm_number = :firm_number ";
				lcSqlcommand = lcSqlcommand + "and instruction_number >= :start_jvnumber ";
				lcSqlcommand = lcSqlcommand + "and instruction_number <= :end_jvnumber ";
				lcSqlcommand = lcSqlcommand + "and financial_year = :financial_year ";
                lcSqlcommand += " AND narrations <> -1";
                lcSqlcommand += " order by sequence_number";

				// BindByName matches parameters by name, so the order of the Parameters.Add calls
				// need not follow their order in the SQL text.
				loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand(lcSqlcommand, loLdcommon.gcConn);
				loCommand.BindByName = true;
				loCommand.Parameters.Add("firm_number", loLdcommon.gcFirmnumber);
				loCommand.Parameters.Add("start_jvnumber", tcStartJvnumber);
				loCommand.Parameters.Add("end_jvnumber", tcEndJvnumber);
				loCommand.Parameters.Add("financial_year", loLdcommon.gnFinancialyear);
				loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
				loAdjneariojvdt = new System.Data.DataTable();
				loLdcommon.moDataadapter.Fill(loAdjneariojvdt);
				// An empty range ends the run before any output file is created.
				if (loAdjneariojvdt.Rows.Count == 0)
				{
					loLdcommon.gcErrormessage = "0275056 " + "No JV's found in the given criteria";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					if(loAdjneariojvdt != null)
					{
						loAdjneariojvdt.Dispose();
						loAdjneariojvdt = null;
					}
					if(loSeriesdt != null)
					{
						loSeriesdt.Dispose();
						loSeriesdt = null;
					}
					if(loSetupdt != null)
					{
						loSetupdt.Dispose();
						loSetupdt = null;
					}
					return null;
				}
				loAdjneariojvdt.TableName = "table";
				lcWrite = null;
                // The name joins the folder, "POATO", the trimmed exchange code, an underscore and
                // a 14-digit local timestamp to the second. Two runs in the same second for the
                // same exchange get the same name, and the StreamWriter overwrites the earlier
                // file.
                lcOutputtext = lcFilepath + "POATO" + tcExchcode.Trim() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
				lcWrite = new System.IO.StreamWriter(lcOutputtext);
                lcSeries = string.Empty;
                lcSqlcommand = string.Empty;
                // Builds the table that is returned. It holds one row per distinct origin and code
                // combination over the whole financial year, not just the JV range, and its
                // constant columns give the table its schema. The generated entries are added
                // after these rows, and both kinds are returned and counted.
                lcSqlcommand += "select origin as narrow_code, '' as instruction_number, sysdate as entry_date, '' as exchange_code,";
                lcSqlcommand += "0 as warehouse_tag, origin as narrow, 'F' as instruction_status, firm_number, financial_year,";
                lcSqlcommand += "0 as quantity, '' as call_expiry,";
                lcSqlcommand += "'" + "INTEREST ON FFA IN TONNES/LBS/BRLS/BUSHELS/MMBTUS" + "' as narration_line1, '' as narration_line2, '' as narration_line3, '' as narration_line4,";
                lcSqlcommand += "0 as position_number, 0 as target_account_type, 0 as target_Account_code, 0 as control_account, 'Q' as entry_mode,";
                lcSqlcommand += "applicant_code,counterparty_code,warehouse_code,grn_number,grn_number2,to_number_code,target_warehouse_code";

				lcSqlcommand += " from VM$TO_INSTRUCTION_TRAILER  where ";
                lcSqlcommand += " firm_number = :firm_number and financial_year = :financial_year and NARRATIONS <> -1 GROUP BY origin,firm_number,financial_year,applicant_code,counterparty_code,warehouse_code,grn_number,grn_number2,to_number_code,target_warehouse_code";
                lcSqlcommand += " ORDER BY ORIGIN ";
				// This adapter does not set BindByName, so its two parameters bind by position and
				// are added in the order they appear in the SQL.
				loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add("firm_number", loLdcommon.gcFirmnumber);
				loLdcommon.moDataadapter.SelectCommand.Parameters.Add("financial_year", loLdcommon.gnFinancialyear);
				loLdconsolidateddt = new System.Data.DataTable();
				loLdcommon.moDataadapter.Fill(loLdconsolidateddt);
				lnSerialnumber = 0;
				lcSerialnumber = string.Empty;
				lcSeriesseries = string.Empty;

				// Each trailer row adds one row to the returned table and one line to the file.
				for(int i=0;i<= loAdjneariojvdt.Rows.Count - 1;i++)
				{
					// lcSeriesseries holds the origin of the last numbered row, so a serial is
					// drawn only when the origin differs from the previous row's. Rows of one
					// origin that are not adjacent in sequence_number order each get a new number.
					if(lcSeriesseries != Convert.ToString(loAdjneariojvdt.Rows[i]["origin"]))
					{
						loSeriesdt.Clear();
						// Reads the serial of the series identified by tcSeriescode and
						// tcSeriestag for this firm and year. A missing series row stops the run;
						// the partly written file stays on disk and tcOutputfile stays null.
						lcSqlcommand = "Select serial_number from adjust_near_series where firm_number = :firm_number";
						lcSqlcommand = lcSqlcommand + " and financial_year = :financial_year and code = :series_code and sub_code = :series_tag for update";
						loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand(lcSqlcommand, loLdcommon.gcConn);
						loCommand.BindByName = true;
						loCommand.Parameters.Add("firm_number", loLdcommon.gcFirmnumber);
						loCommand.Parameters.Add("financial_year", loLdcommon.gcFinancialyear);
						loCommand.Parameters.Add("series_code", tcSeriescode);
						loCommand.Parameters.Add("series_tag", tcSeriestag);
						loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
						loLdcommon.moDataadapter.Fill(loSeriesdt);
						if (loSeriesdt.Rows.Count == 0)
						{
							if (lcWrite != null)
							{
								lcWrite.Close();
							}
							loLdcommon.gcErrormessage = "0277266 " + "No JV's Were found in the given criteria ";
							if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
							{
								loLdcommon.gcConn.Close();
							}
							if(lcWrite != null)
							{
								lcWrite.Dispose();
								lcWrite = null;
							}
							if(loAdjneariojvdt != null)
							{
								loAdjneariojvdt.Dispose();
								loAdjneariojvdt = null;
							}
							if(loSeriesdt != null)
							{
								loSeriesdt.Dispose();
								loSeriesdt = null;
							}
							if(loSetupdt != null)
							{
								loSetupdt.Dispose();
								loSetupdt = null;
							}
							return null;
						}

						lnSerialnumber = Convert.ToInt32(loSeriesdt.Rows[0]["serial_number"]);
						lcSerialnumber = lnSerialnumber.ToString().Trim();
						// Example: series code "AB" and serial 42 give "R" + "AB   " + "0000042" =
						// "RAB   0000042". PadRight does not cut codes longer than five
						// characters.
						lcSeries = "R" + tcSeriescode.PadRight(5, ' ') + lcSerialnumber.PadLeft(7, '0');
						loSeriesdt.Clear();
						// The serial is read a second time with the same filter, and this second
						// value is the one the update below advances. lcSeries keeps the text
						// built from the first read.
						lcSqlcommand = "Select serial_number from adjust_near_series where firm_number = :firm_number";
						lcSqlcommand = lcSqlcommand + " and financial_year = :financial_year and code = :series_code and sub_code = :series_tag for update";
						loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand(lcSqlcommand, loLdcommon.gcConn);
						loCommand.BindByName = true;
						loCommand.Parameters.Add("firm_number", loLdcommon.gcFirmnumber);
						loCommand.Parameters.Add("financial_year", loLdcommon.gcFinancialyear);
						loCommand.Parameters.Add("series_code", tcSeriescode);
						loCommand.Parameters.Add("series_tag", tcSeriestag);
						loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(loCommand);
						loLdcommon.moDataadapter.Fill(loSeriesdt);
						if (loSeriesdt.Rows.Count == 0)
						{
							if (lcWrite != null)
							{
								lcWrite.Close();
							}
							loLdcommon.gcErrormessage = "0277266 " + "No JV's Were found in the given criteria ";
							if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
							{
								loLdcommon.gcConn.Close();
							}
							if(lcWrite != null)
							{
								lcWrite.Dispose();
								lcWrite = null;
							}
							if(loAdjneariojvdt != null)
							{
								loAdjneariojvdt.Dispose();
								loAdjneariojvdt = null;
							}
							if(loSeriesdt != null)
							{
								loSeriesdt.Dispose();
								loSeriesdt = null;
							}
							if(loSetupdt != null)
							{
								loSetupdt.Dispose();
								loSetupdt = null;
							}
							return null;
						}

						lnSerialnumber = Convert.ToInt32(loSeriesdt.Rows[0]["serial_number"]);
						lcSerialnumber = lnSerialnumber.ToString().Trim();
						lcSeriesseries = Convert.ToString(loAdjneariojvdt.Rows[i]["origin"]);
						// the number given to this origin is taken: the series moves on to the next one
						lcSqlcommand = "update adjust_near_series set serial_number = :serial_number where firm_number = :firm_number";
						lcSqlcommand = lcSqlcommand + " and financial_year = :financial_year and code = :series_code and sub_code = :series_tag";
						loCommand = new Oracle.ManagedDataAccess.Client.OracleCommand(lcSqlcommand, loLdcommon.gcConn);
						loCommand.BindByName = true;
						// Example: a stored serial of 42 is written back as 43.
						loCommand.Parameters.Add("serial_number", lnSerialnumber + 1);
						loCommand.Parameters.Add("firm_number", loLdcommon.gcFirmnumber);
						loCommand.Parameters.Add("financial_year", loLdcommon.gcFinancialyear);
						loCommand.Parameters.Add("series_code", tcSeriescode);
						loCommand.Parameters.Add("series_tag", tcSeriestag);
						loCommand.ExecuteNonQuery();
					}

					System.Data.DataRow loNewrow = loLdconsolidateddt.NewRow();
					loNewrow = loLdconsolidateddt.NewRow();
					loNewrow["instruction_number"] = lcSeries;
					loNewrow["entry_date"] = tdTransactiondate;
					loNewrow["exchange_code"] = tcExchcode;
					loNewrow["warehouse_tag"] = 0;
					loNewrow["narrow"] = "";
					loNewrow["narrow_code"] = Convert.ToString(loAdjneariojvdt.Rows[i]["narrow_code"]);
					loNewrow["instruction_status"] = "F";
					loNewrow["firm_number"] = Convert.ToString(loAdjneariojvdt.Rows[i]["firm_number"]);
                    // The row's call_expiry is flipped. "Default" becomes "Custom" and takes its
                    // amount from quantity; any other value, including an empty one, becomes
                    // "Default" and takes its amount from value. Both amounts are made positive,
                    // so -150 becomes 150.
                    var lcCallexpiry = Convert.ToString(loAdjneariojvdt.Rows[i]["call_expiry"]);
                    if (lcCallexpiry == "Default")
                    {
                        loNewrow["quantity"] = Math.Abs(Convert.ToDouble(loAdjneariojvdt.Rows[i]["quantity"]));
                        loNewrow["call_expiry"] = "Custom";
                    }
                    else
                    {
                        loNewrow["quantity"] = Math.Abs(Convert.ToDouble(loAdjneariojvdt.Rows[i]["value"]));
                        loNewrow["call_expiry"] = "Default";
                    }
					// Every generated row carries the same four narration lines passed in by the
					// caller, not lines from its source row.
					loNewrow["narration_line1"] = tcNarrationline1;
					loNewrow["narration_line2"] = tcNarrationline2;
					loNewrow["narration_line3"] = tcNarrationline3;
					loNewrow["narration_line4"] = tcNarrationline4;
					loNewrow["control_account"] = 0;
					loNewrow["position_number"] = 0;
					loNewrow["target_account_type"] = 0;
					loNewrow["target_Account_code"] = 0;
					// warehouse_code and grn_number are set to 0, while applicant_code,
					// counterparty_code, grn_number2, to_number_code and target_warehouse_code are
					// not assigned in the new row.
					loNewrow["warehouse_code"] = 0;
					loNewrow["grn_number"] = 0;
					loNewrow["entry_mode"] = "Q";
					loLdconsolidateddt.Rows.Add(loNewrow);

                    // Writes one line that mirrors the row just added. Its fields are the series
                    // number, the date as dd-MMM-yyyy, the exchange code, a fixed 5002, the narrow
                    // code followed by a space, two empty fields, the firm, the amount, the
                    // flipped call expiry and the four narrations, then five empty fields. The
                    // month name and the amount use the current culture.
                    lcWrite.WriteLine(lcSeries + "|" + tdTransactiondate.ToString("dd-MMM-yyyy") + "|" + tcExchcode + "|5002|"
                                    + Convert.ToString(loAdjneariojvdt.Rows[i]["narrow_code"]) + " |||"
                                    + Convert.ToString(loAdjneariojvdt.Rows[i]["firm_number"]) + "|"
                                    + (lcCallexpiry == "Default" ? Math.Abs(Convert.ToDouble(loAdjneariojvdt.Rows[i]["quantity"])) : Math.Abs(Convert.ToDouble(loAdjneariojvdt.Rows[i]["value"]))).ToString() + "|"
                                    + (lcCallexpiry == "Default" ? "Custom" : "Default") + "|"
                                    + tcNarrationline1 + "|" + tcNarrationline2 + "|" + tcNarrationline3 + "|" + tcNarrationline4 + "|||||");
                } 

                // Closing the writer flushes the lines to disk; only after that is the path handed
                // back.
                if (lcWrite != null)
				{
					lcWrite.Close();
				}
				if(lcWrite != null)
				{
					lcWrite.Dispose();
					lcWrite = null;
				}
				if(loAdjneariojvdt != null)
				{
					loAdjneariojvdt.Dispose();
					loAdjneariojvdt = null;
				}
				if(loSeriesdt != null)
				{
					loSeriesdt.Dispose();
					loSeriesdt = null;
				}
				if(loSetupdt != null)
				{
					loSetupdt.Dispose();
					loSetupdt = null;
				}
                tcOutputfile = lcOutputtext;
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				// The count includes the grouped rows read before the loop as well as the
				// generated ones. A success message here starts with "0128665" rather than "OK".
				loLdcommon.gcErrormessage = "0128665 " + "Records Selected for processing - " + loLdconsolidateddt.Rows.Count.ToString();
			    // Returns a new table copied through the default view; no filter or sort is set on
			    // that view, so all rows come back in their current order.
			    return loLdconsolidateddt.DefaultView.ToTable();
			}
			catch (Exception ex)
			{
				// When the first " at " in the stack trace is not at its very start, the trace
				// text from six characters past that point onward is kept to go with the method
				// name.
				string lcMethodname = string.Empty;
				if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, " at "))
				{
					if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, " at ").Index > 0)
					{
						lcMethodname = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(" at ", 0) + 6));
					}
				}
				// The message and the last SQL text held in lcSqlcommand go to the error log.
				loLdcommon.gcErrormessage = "0128696 " + ex.Message + Environment.NewLine + "0128743 " + MethodBase.GetCurrentMethod().Name + " - " + lcMethodname;
				loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", "0K", lcSqlcommand);
				// The writer is only closed here, so a file from a failed run stays on disk while
				// tcOutputfile is set to null.
				if (lcWrite != null)
				{
					lcWrite.Close();
				}
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				tcOutputfile = null;
				return null;
			}
			finally
			{
				// This runs after every return and after the catch block. It disposes the shared
				// adapter and connection on loLdcommon and sets both to null, so a caller must
				// give loLdcommon a new connection before calling again.
				if (loLdcommon.moDataadapter != null)
				{
					loLdcommon.moDataadapter.Dispose();
				}
				loLdcommon.moDataadapter = null;
				if (loLdcommon.gcConn != null)
				{
					loLdcommon.gcConn.Dispose();
				}
				loLdcommon.gcConn = null;
			}
		}
		#endregion --> jvforreversalfinance
	}
}
