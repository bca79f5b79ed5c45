/*
 * Reads pledge rows from an XML file and records them in the Oracle backoffice tables in one
 * transaction. It first checks the connection, the file and a cutoff setting for the pledge date.
 * Then it groups the rows into pledge ids and buffers their columns into parallel lists. Three
 * array-bound statements follow: one writes pledge header and detail rows, one raises balances on
 * existing obligation rows, and one inserts new obligation rows. The shared connection on
 * loLdcommon is disposed and nulled once the try block is entered, whether the method succeeds or
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using Oracle.ManagedDataAccess.Client;

namespace Poatoobligation
{
	public partial class poainstructions : BllDisposable
	{
		/// <summary>
		/// Returns "Y" after commit, or null with loLdcommon.gcErrormessage set. The two checks
		/// before the try close the connection at most and do not dispose it. Every exit from the
		/// try leaves loLdcommon.gcConn null, so the caller must supply a fresh connection before
		/// calling again.
		/// </summary>
		public string UpdatePoatoMarginPledge(Ldcommon.ldclasslibrary loLdcommon, string tcPledgeeDpcode, string tcPledgeeDpid, string tcMarginreqfile, string tcMachineIP, string tcEntryDoneAt, bool tlPoatomargin, DateTime tdExecutiondate, int tnProductcode)
		{
			DataTable dataTable = new DataTable();
			string text = string.Empty;
			OracleTransaction oracleTransaction = null;
			// One command object is reused for all three write statements and is joined to the
			// transaction once it begins.
			OracleCommand oracleCommand = loLdcommon.gcConn.CreateCommand();
			// A 32-bit process on a 64-bit OS is refused before any database work.
			if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
			{
				loLdcommon.gcErrormessage = "64-Bit application. Please use 64-Bit Kitty RMS Base Software.";
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				return null;
			}
			if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "Backoffice connection is not available.";
				return null;
			}
			try
			{
				// A blank path and a missing file give the same message, so the caller cannot tell
				// them apart.
				if (string.IsNullOrWhiteSpace(tcMarginreqfile))
				{
					loLdcommon.gcErrormessage = "File '" + tcMarginreqfile + "' does not exist";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
				if (!File.Exists(tcMarginreqfile))
				{
					loLdcommon.gcErrormessage = "File '" + tcMarginreqfile + "' does not exist";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					return null;
				}
				// Columns read later are RefNo, Pledgedate, pledgeqty, isin, securitydesc,
				// CurelateschemehairCut, clientcode, cltdpid and rejecttype. If any is absent, the
				// access throws and the catch returns null.
				dataTable.ReadXml(tcMarginreqfile);
				if (dataTable.Rows.Count == 0)
				{
					loLdcommon.gcErrormessage = "No data found to confirm/reject";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					dataTable?.Dispose();
					dataTable = null;
					return null;
				}
				// ToTable materialises the RefNo order. The grouping loop depends on rows of one
				// pledge lying next to each other.
				dataTable.DefaultView.Sort = "RefNo";
				dataTable = dataTable.DefaultView.ToTable();
				string lcProductcategory = "3000";
				string lcCutoffquery = string.Empty;
				// A pledgee DP id starting with "08" selects category 8000, and anything else
				// selects 3000. An id shorter than two characters throws inside the try and yields
				// null.
				if (tcPledgeeDpid.Substring(0, 2) == "08")
				{
					lcProductcategory = "8000";
				}
				// Only the first row's pledge date, after sorting, is used for the cutoff check.
				DateTime ldPledgedate = Convert.ToDateTime(dataTable.Rows[0]["Pledgedate"]);
				DataTable loCutoff = new DataTable();
				lcCutoffquery = "select pledge_confirm_cutoff_h, pledge_confirm_cutoff_m from product_settings ";
				lcCutoffquery = lcCutoffquery + " where firmnumber=:pa_firmnumber";
				// Oracle pads the 'DAY' format to a fixed width, so trim is needed before
				// comparing the weekday name with week_off. The date is inlined as dd-MM-yyyy, and
				// to_date reads it back with the matching mask.
				lcCutoffquery = lcCutoffquery + " and trim(to_char(to_date('" + ldPledgedate.ToString("dd-MM-yyyy") + "','DD-MM-YYYY'), 'DAY')) in week_off ";
				lcCutoffquery = lcCutoffquery + " and product_category='" + lcProductcategory + "'";
				using OracleCommand loCutoffcommand = new OracleCommand(lcCutoffquery, loLdcommon.gcConn);
				loCutoffcommand.Parameters.Add("pa_firmnumber", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
				loLdcommon.moDataadapter = new OracleDataAdapter(loCutoffcommand);
				loLdcommon.moDataadapter.Fill(loCutoff);
				// Only the first matching settings row is checked. When no row matches, the pledge
				// goes ahead.
				if (loCutoff.Rows.Count != 0 && Convert.ToInt16(loCutoff.Rows[0]["pledge_confirm_cutoff_m"]) == 1)
				{
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					loLdcommon.gcErrormessage = "Unable to perform Pledge Instruction. Can be perform on next working day.";
					loCutoff?.Dispose();
					dataTable?.Dispose();
					return null;
				}
				DataTable loNextpledgeid = new DataTable();
				string lcPrevisin = string.Empty;
				string lcPrevcltdpid = string.Empty;
				string lcPrevclientcode = string.Empty;
				long lnPledgeid = 0L;
				List<string> list = new List<string>();
				List<string> list2 = new List<string>();
				List<string> list3 = new List<string>();
				List<DateTime> list4 = new List<DateTime>();
				List<DateTime> list5 = new List<DateTime>();
				List<double> list6 = new List<double>();
				List<long> list7 = new List<long>();
				List<string> list8 = new List<string>();
				List<string> list9 = new List<string>();
				List<string> list10 = new List<string>();
				List<string> list11 = new List<string>();
				List<string> list12 = new List<string>();
				List<string> list13 = new List<string>();
				List<string> list14 = new List<string>();
				List<DateTime> list15 = new List<DateTime>();
				List<double> list16 = new List<double>();
				List<string> list17 = new List<string>();
				List<string> list18 = new List<string>();
				List<string> list19 = new List<string>();
				List<string> list20 = new List<string>();
				List<string> list21 = new List<string>();
				List<DateTime> list22 = new List<DateTime>();
				List<double> list23 = new List<double>();
				// Rows with pledgeqty of zero or less are skipped entirely. They take no pledge id
				// and change neither the grouping state nor the lists.
				for (int i = 0; i <= dataTable.Rows.Count - 1; i++)
				{
					if (Convert.ToDouble(dataTable.Rows[i]["pledgeqty"]) <= 0.0)
					{
						continue;
					}
					// A new pledge id starts whenever isin, cltdpid or clientcode differs from the
					// previous kept row. The empty lcPrevisin forces a new id for the first kept
					// row.
					if (string.IsNullOrWhiteSpace(lcPrevisin) || lcPrevisin != Convert.ToString(dataTable.Rows[i]["isin"]) || lcPrevcltdpid != Convert.ToString(dataTable.Rows[i]["cltdpid"]) || lcPrevclientcode != Convert.ToString(dataTable.Rows[i]["clientcode"]))
					{
						loNextpledgeid = new DataTable();
						text = "select nvl(max(pledgeid),0)+1 as pledgeid from pr_pledge_xhdr";
						loLdcommon.moDataadapter = new OracleDataAdapter(text, loLdcommon.gcConn);
						loLdcommon.moDataadapter.Fill(loNextpledgeid);
						// Nothing is inserted until after the loop, so the table maximum stays the
						// same throughout it. The local counter keeps ids distinct. If the stored
						// max is 40, the groups get Max(1,41)=41, Max(42,41)=42 and then 43.
						lnPledgeid = Math.Max(lnPledgeid + 1, Convert.ToInt64(loNextpledgeid.Rows[0]["pledgeid"]));
					}
					// The lists list through list9 hold one entry per kept row, in the same order,
					// and feed the header/detail insert.
					list.Add(Convert.ToString(dataTable.Rows[i]["isin"]));
					list2.Add(Convert.ToString(dataTable.Rows[i]["securitydesc"]));
					list3.Add(Convert.ToString(dataTable.Rows[i]["pledgeqty"]));
					list4.Add(Convert.ToDateTime(dataTable.Rows[i]["Pledgedate"]));
					list5.Add(tdExecutiondate);
					list6.Add(Convert.ToDouble(dataTable.Rows[i]["CurelateschemehairCut"]));
					list7.Add(lnPledgeid);
					list8.Add(Convert.ToString(dataTable.Rows[i]["clientcode"]));
					list9.Add(Convert.ToString(dataTable.Rows[i]["cltdpid"]));
					// A rejecttype of 0 sends the row to the balance update (list10 to list16),
					// and any other value sends it to the new-obligation insert (list17 to
					// list23). Quantity is kept both as a string for pn_qty and as a double for
					// pn_oblqty.
					if (Convert.ToInt16(dataTable.Rows[i]["rejecttype"]) == 0)
					{
						list10.Add(Convert.ToString(dataTable.Rows[i]["isin"]));
						list11.Add(Convert.ToString(dataTable.Rows[i]["securitydesc"]));
						list12.Add(Convert.ToString(dataTable.Rows[i]["pledgeqty"]));
						list13.Add(Convert.ToString(dataTable.Rows[i]["clientcode"]));
						list14.Add(Convert.ToString(dataTable.Rows[i]["cltdpid"]));
						list15.Add(Convert.ToDateTime(dataTable.Rows[i]["Pledgedate"]));
						list16.Add(Convert.ToDouble(dataTable.Rows[i]["pledgeqty"]));
					}
					else
					{
						list17.Add(Convert.ToString(dataTable.Rows[i]["isin"]));
						list18.Add(Convert.ToString(dataTable.Rows[i]["securitydesc"]));
						list19.Add(Convert.ToString(dataTable.Rows[i]["pledgeqty"]));
						list20.Add(Convert.ToString(dataTable.Rows[i]["clientcode"]));
						list21.Add(Convert.ToString(dataTable.Rows[i]["cltdpid"]));
						list22.Add(Convert.ToDateTime(dataTable.Rows[i]["Pledgedate"]));
						list23.Add(Convert.ToDouble(dataTable.Rows[i]["pledgeqty"]));
					}
					lcPrevisin = Convert.ToString(dataTable.Rows[i]["isin"]);
					lcPrevcltdpid = Convert.ToString(dataTable.Rows[i]["cltdpid"]);
					lcPrevclientcode = Convert.ToString(dataTable.Rows[i]["clientcode"]);
				}
				// Each parameter object is created once and reused by the three statements. Only
				// its Value array changes between them, and Parameters.Clear detaches it before it
				// is added again.
				OracleParameter loPledgescripname = new OracleParameter("pa_pledgescripname", OracleDbType.Char);
				OracleParameter loPledgeisin = new OracleParameter("pa_pledgeisin", OracleDbType.Char);
				OracleParameter loQty = new OracleParameter("pn_qty", OracleDbType.Char);
				OracleParameter loPledgeclientcode = new OracleParameter("pa_pledgeclientcode", OracleDbType.Char);
				OracleParameter loDpid = new OracleParameter("pa_dpid", OracleDbType.Char);
				OracleParameter loHaircut = new OracleParameter("pn_curelateschemehaircut", OracleDbType.Double);
				OracleParameter loOblqty = new OracleParameter("pn_oblqty", OracleDbType.Double);
				OracleParameter loExecutiondate = new OracleParameter("pt_executiondate", OracleDbType.Date);
				OracleParameter loPledgeid = new OracleParameter("pn_h_pledgeid", OracleDbType.NChar);
				OracleParameter loRequestdate = new OracleParameter("pt_requestdate", OracleDbType.Date);
				OracleParameter loFirmnumber = new OracleParameter("pa_firmnumber", OracleDbType.Varchar2);
				OracleParameter loPledgeedpcode = new OracleParameter("pa_pledgeedpcode", OracleDbType.Varchar2);
				OracleParameter loPledgeedpid = new OracleParameter("pa_pledgeedpid", OracleDbType.Varchar2);
				OracleParameter loEntrydoneat = new OracleParameter("pa_entrydoneat", OracleDbType.Varchar2);
				OracleParameter loUserid = new OracleParameter("pa_userid", OracleDbType.Varchar2);
				OracleParameter loMachineip = new OracleParameter("pa_machineip", OracleDbType.Varchar2);
				// The transaction starts only after all reads, so the three writes commit or roll
				// back together.
				oracleTransaction = loLdcommon.gcConn.BeginTransaction();
				oracleCommand.Transaction = oracleTransaction;
				// Parsing with en-GB makes the month name readable whatever the machine culture
				// is.
				DateTime ldExpirydate = DateTime.ParseExact("01-Jan-1900", "dd-MMM-yyyy", new CultureInfo("en-GB"));
				if (list.Count() > 0)
				{
					// Each kept row produces one pr_pledge_xdtl row and one pr_pledge_xhdr row.
					// Rows in the same group share a pledgeid.
					text = "insert all";
					text += " into pr_pledge_xdtl (pledgeid, pledgeclientcode, pledgeisin, pledgescripname, pledgeqty, bo_confirm, lastupdated, dpid,";
					text += " firmnumber, pledgee_dpcode, pledgee_dpid)";
					text += " values (:pn_h_pledgeid, :pa_pledgeclientcode, :pa_pledgeisin, :pa_pledgescripname, :pn_qty, '2',";
					text += " sysdate, :pa_dpid,";
					text += " :pa_firmnumber,";
					text += " :pa_pledgeedpcode, :pa_pledgeedpid)";
					text += " into pr_pledge_xhdr(pledgeid, firmnumber, pledgeclientcode, pledgeisin, pledgescripname, pledgedate, executiondate, curelateschemehaircut, nonvardays, pledgetype, exchange, bo_confirm, expireddate, entrydoneat, entrydoneby, ip, pledgerequestmedia)";
					text = text + " values (:pn_h_pledgeid, :pa_firmnumber, :pa_pledgeclientcode, :pa_pledgeisin, :pa_pledgescripname, :pt_requestdate, :pt_executiondate, :pn_curelateschemehaircut, 0, 'P', 'C', '2', '" + ldExpirydate.ToString("dd-MMM-yyyy") + "',";
					// pledgerequestmedia is written as '4' when tlPoatomargin is true and '0'
					// otherwise.
					text = text + " :pa_entrydoneat, :pa_userid, :pa_machineip, '" + (tlPoatomargin ? 4 : 0).ToString() + "')";
					// Oracle INSERT ALL requires a subquery, and selecting from dual supplies a
					// single row.
					text += " select 1 from dual";
					oracleCommand.CommandType = CommandType.Text;
					oracleCommand.CommandText = text;
					// Binding by name makes add order irrelevant. It also lets a name used in both
					// INTO clauses, such as :pa_firmnumber, bind once.
					oracleCommand.BindByName = true;
					// Every array bound below must have exactly list.Count elements. Shared values
					// are repeated to that length.
					oracleCommand.ArrayBindCount = list.Count();
					oracleCommand.Parameters.Clear();
					loPledgescripname.Value = list2.ToArray();
					loExecutiondate.Value = list5.ToArray();
					loPledgeisin.Value = list.ToArray();
					loQty.Value = list3.ToArray();
					loPledgeclientcode.Value = list8.ToArray();
					loDpid.Value = list9.ToArray();
					loHaircut.Value = list6.ToArray();
					loPledgeid.Value = list7.ToArray();
					loRequestdate.Value = list4.ToArray();
					loFirmnumber.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, list.Count()).ToArray();
					loPledgeedpcode.Value = Enumerable.Repeat(tcPledgeeDpcode, list.Count()).ToArray();
					loPledgeedpid.Value = Enumerable.Repeat(tcPledgeeDpid, list.Count()).ToArray();
					loEntrydoneat.Value = Enumerable.Repeat(tcEntryDoneAt, list.Count()).ToArray();
					loUserid.Value = Enumerable.Repeat(loLdcommon.gcUserid, list.Count()).ToArray();
					loMachineip.Value = Enumerable.Repeat(tcMachineIP, list.Count()).ToArray();
					oracleCommand.Parameters.Add(loRequestdate);
					oracleCommand.Parameters.Add(loPledgeisin);
					oracleCommand.Parameters.Add(loPledgescripname);
					oracleCommand.Parameters.Add(loQty);
					oracleCommand.Parameters.Add(loPledgeclientcode);
					oracleCommand.Parameters.Add(loDpid);
					oracleCommand.Parameters.Add(loExecutiondate);
					oracleCommand.Parameters.Add(loHaircut);
					oracleCommand.Parameters.Add(loPledgeid);
					oracleCommand.Parameters.Add(loFirmnumber);
					oracleCommand.Parameters.Add(loPledgeedpcode);
					oracleCommand.Parameters.Add(loPledgeedpid);
					oracleCommand.Parameters.Add(loEntrydoneat);
					oracleCommand.Parameters.Add(loUserid);
					oracleCommand.Parameters.Add(loMachineip);
					oracleCommand.ExecuteNonQuery();
				}
				// This adds the row's pledge quantity to qty_bal of an existing obligation row
				// with isstype '2', matching on the same quantity and on exe_date equal to the
				// row's Pledgedate. When no row matches, nothing changes and no error is raised.
				if (list10.Count > 0)
				{
					text = "update PR_POBLIGATION_XDTL set qty_bal= qty_bal+:pn_oblqty, lastupdated=sysdate";
					text = text + " where firmnumber=:pa_firmnumber";
					text += " and  clientcode= :pa_pledgeclientcode and isin=:pa_pledgeisin";
					text += " and dpid=:pa_dpid";
					text += " and pledgescripname=:pa_pledgescripname";
					text += " and qty=:pn_qty";
					text += " and isstype in ('2')";
					text += " and exe_date=:pt_executiondate";
					oracleCommand.CommandType = CommandType.Text;
					oracleCommand.CommandText = text;
					oracleCommand.BindByName = true;
					// The count comes from list10, and all eight arrays bound below come from the
					// same rejecttype-0 rows, so their lengths agree.
					oracleCommand.ArrayBindCount = list10.Count();
					oracleCommand.Parameters.Clear();
					loPledgescripname.Value = list11.ToArray();
					loExecutiondate.Value = list15.ToArray();
					loPledgeisin.Value = list10.ToArray();
					loPledgeclientcode.Value = list13.ToArray();
					loDpid.Value = list14.ToArray();
					loQty.Value = list12.ToArray();
					loOblqty.Value = list16.ToArray();
					loFirmnumber.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, list10.Count()).ToArray();
					oracleCommand.Parameters.Add(loOblqty);
					oracleCommand.Parameters.Add(loExecutiondate);
					oracleCommand.Parameters.Add(loPledgeisin);
					oracleCommand.Parameters.Add(loPledgescripname);
					oracleCommand.Parameters.Add(loQty);
					oracleCommand.Parameters.Add(loPledgeclientcode);
					oracleCommand.Parameters.Add(loDpid);
					oracleCommand.Parameters.Add(loFirmnumber);
					oracleCommand.ExecuteNonQuery();
				}
				if (list17.Count > 0)
				{
					// Each remaining row becomes a new obligation row. Its id comes from the
					// PN_POBLID sequence, and both qty and qty_bal are set from pledgeqty.
					text = "insert all into PR_POBLIGATION_XDTL (poblid, firmnumber, clientcode, isin, pledgescripname, qty, qty_bal, isstype, dpid, exe_date)";
					text = text + " values (PN_POBLID.nextval, :pa_firmnumber";
					text += ", :pa_pledgeclientcode";
					text += ", :pa_pledgeisin";
					text += ", :pa_pledgescripname";
					text += ", :pn_qty, :pn_oblqty";
					text += ", '2', :pa_dpid, :pt_executiondate)";
					text += " SELECT 1 FROM DUAL";
					oracleCommand.CommandType = CommandType.Text;
					oracleCommand.CommandText = text;
					oracleCommand.BindByName = true;
					// Parameters left over from the update are cleared below, so only the eight
					// names in this statement are bound.
					oracleCommand.ArrayBindCount = list17.Count();
					oracleCommand.Parameters.Clear();
					loPledgescripname.Value = list18.ToArray();
					loExecutiondate.Value = list22.ToArray();
					loPledgeisin.Value = list17.ToArray();
					loPledgeclientcode.Value = list20.ToArray();
					loDpid.Value = list21.ToArray();
					loQty.Value = list19.ToArray();
					loOblqty.Value = list23.ToArray();
					loFirmnumber.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, list17.Count()).ToArray();
					oracleCommand.Parameters.Add(loOblqty);
					oracleCommand.Parameters.Add(loExecutiondate);
					oracleCommand.Parameters.Add(loPledgeisin);
					oracleCommand.Parameters.Add(loPledgescripname);
					oracleCommand.Parameters.Add(loQty);
					oracleCommand.Parameters.Add(loPledgeclientcode);
					oracleCommand.Parameters.Add(loDpid);
					oracleCommand.Parameters.Add(loFirmnumber);
					oracleCommand.ExecuteNonQuery();
				}
				// Commit happens only after all three statements succeed. The disposals that
				// follow release the command, tables and parameters before the finally block runs.
				oracleTransaction.Commit();
				oracleTransaction?.Dispose();
				oracleTransaction = null;
				oracleCommand?.Parameters?.Clear();
				oracleCommand?.Dispose();
				oracleCommand = null;
				dataTable?.Rows?.Clear();
				dataTable?.Dispose();
				loCutoff?.Rows?.Clear();
				loCutoff?.Dispose();
				loNextpledgeid?.Rows?.Clear();
				loNextpledgeid?.Dispose();
				text = null;
				loPledgescripname?.Dispose();
				loPledgeisin?.Dispose();
				loQty?.Dispose();
				loPledgeclientcode?.Dispose();
				loDpid?.Dispose();
				loHaircut?.Dispose();
				loOblqty?.Dispose();
				loExecutiondate?.Dispose();
				loPledgeid?.Dispose();
				loRequestdate?.Dispose();
				loFirmnumber?.Dispose();
				loPledgeedpcode?.Dispose();
				loPledgeedpid?.Dispose();
				loEntrydoneat?.Dispose();
				loUserid?.Dispose();
				loMachineip?.Dispose();
				loPledgescripname = null;
				loPledgeisin = null;
				loQty = null;
				loPledgeclientcode = null;
				loDpid = null;
				loHaircut = null;
				loOblqty = null;
				loExecutiondate = null;
				loPledgeid = null;
				loRequestdate = null;
				loFirmnumber = null;
				loPledgeedpcode = null;
				loPledgeedpid = null;
				loEntrydoneat = null;
				loUserid = null;
				loMachineip = null;
				// "Y" is the only non-null result.
				return "Y";
			}
			catch (Exception ex)
			{
				// The line number is taken from the first "line N" in the stack trace. It stays 0
				// when the trace has no line information.
				int lnErrorLine = 0;
				if (Regex.IsMatch(ex.StackTrace, "line\\s+(\\d+)"))
				{
					if (Regex.Match(ex.StackTrace, "line\\s+(\\d+)").Index > 0)
					{
						lnErrorLine = Convert.ToInt32(Regex.Match(ex.StackTrace, "line\\s+(\\d+)").Groups[1].Value);
					}
				}
				loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Function name: " + MethodBase.GetCurrentMethod().Name + " Line no: " + lnErrorLine.ToString();
				// text holds the last SQL assigned to it, so the log records the most recently
				// built statement.
				loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, text);
				if (oracleTransaction != null)
				{
					// oracleTransaction is null when the failure came before BeginTransaction, and
					// then there is nothing to roll back.
					oracleTransaction.Rollback();
				}
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				return null;
			}
			finally
			{
				// This runs on every exit from the try, including the early null returns and the
				// success path. It disposes and nulls the shared connection and data adapter.
				oracleTransaction?.Dispose();
				oracleCommand?.Dispose();
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
		}
	}
}
