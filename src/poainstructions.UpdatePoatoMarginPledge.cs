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
		public string UpdatePoatoMarginPledge(Ldcommon.ldclasslibrary loLdcommon, string tcPledgeeDpcode, string tcPledgeeDpid, string tcMarginreqfile, string tcMachineIP, string tcEntryDoneAt, bool tlPoatomargin, DateTime tdExecutiondate, int tnProductcode)
		{
			DataTable dataTable = new DataTable();
			string text = string.Empty;
			OracleTransaction oracleTransaction = null;
			OracleCommand oracleCommand = loLdcommon.gcConn.CreateCommand();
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
				dataTable.DefaultView.Sort = "RefNo";
				dataTable = dataTable.DefaultView.ToTable();
				string text2 = "3000";
				string text3 = string.Empty;
				if (tcPledgeeDpid.Substring(0, 2) == "08")
				{
					text2 = "8000";
				}
				DateTime dateTime = Convert.ToDateTime(dataTable.Rows[0]["Pledgedate"]);
				DataTable dataTable2 = new DataTable();
				text3 = "select pledge_confirm_cutoff_h, pledge_confirm_cutoff_m from product_settings ";
				text3 = text3 + " where firmnumber=:pa_firmnumber";
				text3 = text3 + " and trim(to_char(to_date('" + dateTime.ToString("dd-MM-yyyy") + "','DD-MM-YYYY'), 'DAY')) in week_off ";
				text3 = text3 + " and product_category='" + text2 + "'";
				using OracleCommand oracleCommand2 = new OracleCommand(text3, loLdcommon.gcConn);
				oracleCommand2.Parameters.Add("pa_firmnumber", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
				loLdcommon.moDataadapter = new OracleDataAdapter(oracleCommand2);
				loLdcommon.moDataadapter.Fill(dataTable2);
				if (dataTable2.Rows.Count != 0 && Convert.ToInt16(dataTable2.Rows[0]["pledge_confirm_cutoff_m"]) == 1)
				{
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					loLdcommon.gcErrormessage = "Unable to perform Pledge Instruction. Can be perform on next working day.";
					dataTable2?.Dispose();
					dataTable?.Dispose();
					return null;
				}
				DataTable dataTable3 = new DataTable();
				DataTable dataTable4 = new DataTable();
				string text4 = string.Empty;
				string text5 = string.Empty;
				string text6 = string.Empty;
				long num = 0L;
				List<string> list = new List<string>();
				List<string> list2 = new List<string>();
				List<string> list3 = new List<string>();
				List<DateTime> list4 = new List<DateTime>();
				List<DateTime> list5 = new List<DateTime>();
				List<double> list6 = new List<double>();
				new List<int>();
				new List<double>();
				new List<double>();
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
				for (int i = 0; i <= dataTable.Rows.Count - 1; i++)
				{
					if (Convert.ToDouble(dataTable.Rows[i]["pledgeqty"]) <= 0.0)
					{
						continue;
					}
					if (string.IsNullOrWhiteSpace(text4) || text4 != Convert.ToString(dataTable.Rows[i]["isin"]) || text5 != Convert.ToString(dataTable.Rows[i]["cltdpid"]) || text6 != Convert.ToString(dataTable.Rows[i]["clientcode"]))
					{
						dataTable3 = new DataTable();
						text = "select nvl(max(pledgeid),0)+1 as pledgeid from pr_pledge_xhdr";
						loLdcommon.moDataadapter = new OracleDataAdapter(text, loLdcommon.gcConn);
						loLdcommon.moDataadapter.Fill(dataTable3);
						num = Math.Max(num + 1, Convert.ToInt64(dataTable3.Rows[0]["pledgeid"]));
					}
					list.Add(Convert.ToString(dataTable.Rows[i]["isin"]));
					list2.Add(Convert.ToString(dataTable.Rows[i]["securitydesc"]));
					list3.Add(Convert.ToString(dataTable.Rows[i]["pledgeqty"]));
					list4.Add(Convert.ToDateTime(dataTable.Rows[i]["Pledgedate"]));
					list5.Add(tdExecutiondate);
					list6.Add(Convert.ToDouble(dataTable.Rows[i]["CurelateschemehairCut"]));
					list7.Add(num);
					list8.Add(Convert.ToString(dataTable.Rows[i]["clientcode"]));
					list9.Add(Convert.ToString(dataTable.Rows[i]["cltdpid"]));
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
					text4 = Convert.ToString(dataTable.Rows[i]["isin"]);
					text5 = Convert.ToString(dataTable.Rows[i]["cltdpid"]);
					text6 = Convert.ToString(dataTable.Rows[i]["clientcode"]);
				}
				OracleParameter value = new OracleParameter("pa_pledgescripname", OracleDbType.Char);
				OracleParameter value2 = new OracleParameter("pa_pledgeisin", OracleDbType.Char);
				OracleParameter value3 = new OracleParameter("pn_qty", OracleDbType.Char);
				OracleParameter value4 = new OracleParameter("pa_pledgeclientcode", OracleDbType.Char);
				OracleParameter value5 = new OracleParameter("pa_dpid", OracleDbType.Char);
				OracleParameter value6 = new OracleParameter("pn_curelateschemehaircut", OracleDbType.Double);
				OracleParameter value7 = new OracleParameter("pn_oblqty", OracleDbType.Double);
				OracleParameter value8 = new OracleParameter("pt_executiondate", OracleDbType.Date);
				OracleParameter value9 = new OracleParameter("pn_h_pledgeid", OracleDbType.NChar);
				OracleParameter value10 = new OracleParameter("pt_requestdate", OracleDbType.Date);
				OracleParameter value11 = new OracleParameter("pa_firmnumber", OracleDbType.Varchar2);
				OracleParameter value12 = new OracleParameter("pa_pledgeedpcode", OracleDbType.Varchar2);
				OracleParameter value13 = new OracleParameter("pa_pledgeedpid", OracleDbType.Varchar2);
				OracleParameter value14 = new OracleParameter("pa_entrydoneat", OracleDbType.Varchar2);
				OracleParameter value15 = new OracleParameter("pa_userid", OracleDbType.Varchar2);
				OracleParameter value16 = new OracleParameter("pa_machineip", OracleDbType.Varchar2);
				oracleTransaction = loLdcommon.gcConn.BeginTransaction();
				oracleCommand.Transaction = oracleTransaction;
				DateTime dateTime2 = DateTime.ParseExact("01-Jan-1900", "dd-MMM-yyyy", new CultureInfo("en-GB"));
				if (list.Count() > 0)
				{
					text = "insert all";
					text += " into pr_pledge_xdtl (pledgeid, pledgeclientcode, pledgeisin, pledgescripname, pledgeqty, bo_confirm, lastupdated, dpid,";
					text += " firmnumber, pledgee_dpcode, pledgee_dpid)";
					text += " values (:pn_h_pledgeid, :pa_pledgeclientcode, :pa_pledgeisin, :pa_pledgescripname, :pn_qty, '2',";
					text += " sysdate, :pa_dpid,";
					text += " :pa_firmnumber,";
					text += " :pa_pledgeedpcode, :pa_pledgeedpid)";
					text += " into pr_pledge_xhdr(pledgeid, firmnumber, pledgeclientcode, pledgeisin, pledgescripname, pledgedate, executiondate, curelateschemehaircut, nonvardays, pledgetype, exchange, bo_confirm, expireddate, entrydoneat, entrydoneby, ip, pledgerequestmedia)";
					text = text + " values (:pn_h_pledgeid, :pa_firmnumber, :pa_pledgeclientcode, :pa_pledgeisin, :pa_pledgescripname, :pt_requestdate, :pt_executiondate, :pn_curelateschemehaircut, 0, 'P', 'C', '2', '" + dateTime2.ToString("dd-MMM-yyyy") + "',";
					text = text + " :pa_entrydoneat, :pa_userid, :pa_machineip, '" + (tlPoatomargin ? 4 : 0).ToString() + "')";
					text += " select 1 from dual";
					oracleCommand.CommandType = CommandType.Text;
					oracleCommand.CommandText = text;
					oracleCommand.BindByName = true;
					oracleCommand.ArrayBindCount = list.Count();
					oracleCommand.Parameters.Clear();
					value.Value = list2.ToArray();
					value8.Value = list5.ToArray();
					value2.Value = list.ToArray();
					value3.Value = list3.ToArray();
					value4.Value = list8.ToArray();
					value5.Value = list9.ToArray();
					value6.Value = list6.ToArray();
					value9.Value = list7.ToArray();
					value10.Value = list4.ToArray();
					value11.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, list.Count()).ToArray();
					value12.Value = Enumerable.Repeat(tcPledgeeDpcode, list.Count()).ToArray();
					value13.Value = Enumerable.Repeat(tcPledgeeDpid, list.Count()).ToArray();
					value14.Value = Enumerable.Repeat(tcEntryDoneAt, list.Count()).ToArray();
					value15.Value = Enumerable.Repeat(loLdcommon.gcUserid, list.Count()).ToArray();
					value16.Value = Enumerable.Repeat(tcMachineIP, list.Count()).ToArray();
					OracleParameter oracleParameter = oracleCommand.Parameters.Add(value10);
					OracleParameter oracleParameter2 = oracleCommand.Parameters.Add(value2);
					OracleParameter oracleParameter3 = oracleCommand.Parameters.Add(value);
					OracleParameter oracleParameter4 = oracleCommand.Parameters.Add(value3);
					OracleParameter oracleParameter5 = oracleCommand.Parameters.Add(value4);
					oracleCommand.Parameters.Add(value5);
					OracleParameter oracleParameter6 = oracleCommand.Parameters.Add(value8);
					OracleParameter oracleParameter7 = oracleCommand.Parameters.Add(value6);
					OracleParameter oracleParameter8 = oracleCommand.Parameters.Add(value9);
					oracleCommand.Parameters.Add(value11);
					oracleCommand.Parameters.Add(value12);
					oracleCommand.Parameters.Add(value13);
					oracleCommand.Parameters.Add(value14);
					oracleCommand.Parameters.Add(value15);
					oracleCommand.Parameters.Add(value16);
					int num2 = oracleCommand.ExecuteNonQuery();
				}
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
					oracleCommand.ArrayBindCount = list10.Count();
					oracleCommand.Parameters.Clear();
					value.Value = list11.ToArray();
					value8.Value = list15.ToArray();
					value2.Value = list10.ToArray();
					value4.Value = list13.ToArray();
					value5.Value = list14.ToArray();
					value3.Value = list12.ToArray();
					value7.Value = list16.ToArray();
					value11.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, list10.Count()).ToArray();
					OracleParameter oracleParameter9 = oracleCommand.Parameters.Add(value7);
					OracleParameter oracleParameter10 = oracleCommand.Parameters.Add(value8);
					OracleParameter oracleParameter11 = oracleCommand.Parameters.Add(value2);
					oracleCommand.Parameters.Add(value);
					OracleParameter oracleParameter12 = oracleCommand.Parameters.Add(value3);
					OracleParameter oracleParameter13 = oracleCommand.Parameters.Add(value4);
					OracleParameter oracleParameter14 = oracleCommand.Parameters.Add(value5);
					oracleCommand.Parameters.Add(value11);
					int num3 = oracleCommand.ExecuteNonQuery();
				}
				if (list17.Count > 0)
				{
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
					oracleCommand.ArrayBindCount = list17.Count();
					oracleCommand.Parameters.Clear();
					value.Value = list18.ToArray();
					value8.Value = list22.ToArray();
					value2.Value = list17.ToArray();
					value4.Value = list20.ToArray();
					value5.Value = list21.ToArray();
					value3.Value = list19.ToArray();
					value7.Value = list23.ToArray();
					value11.Value = Enumerable.Repeat(loLdcommon.gcFirmnumber, list17.Count()).ToArray();
					OracleParameter oracleParameter15 = oracleCommand.Parameters.Add(value7);
					OracleParameter oracleParameter16 = oracleCommand.Parameters.Add(value8);
					oracleCommand.Parameters.Add(value2);
					OracleParameter oracleParameter17 = oracleCommand.Parameters.Add(value);
					oracleCommand.Parameters.Add(value3);
					OracleParameter oracleParameter18 = oracleCommand.Parameters.Add(value4);
					OracleParameter oracleParameter19 = oracleCommand.Parameters.Add(value5);
					oracleCommand.Parameters.Add(value11);
					oracleCommand.ExecuteNonQuery();
				}
				oracleTransaction.Commit();
				oracleTransaction?.Dispose();
				oracleTransaction = null;
				oracleCommand?.Parameters?.Clear();
				oracleCommand?.Dispose();
				oracleCommand = null;
				dataTable?.Rows?.Clear();
				dataTable?.Dispose();
				dataTable2?.Rows?.Clear();
				dataTable2?.Dispose();
				dataTable4?.Rows?.Clear();
				dataTable4?.Dispose();
				dataTable3?.Rows?.Clear();
				dataTable3?.Dispose();
				text = null;
				value?.Dispose();
				value2?.Dispose();
				value3?.Dispose();
				value4?.Dispose();
				value5?.Dispose();
				value6?.Dispose();
				value7?.Dispose();
				value8?.Dispose();
				value9?.Dispose();
				value10?.Dispose();
				value11?.Dispose();
				value12?.Dispose();
				value13?.Dispose();
				value14?.Dispose();
				value15?.Dispose();
				value16?.Dispose();
				value = null;
				value2 = null;
				value3 = null;
				value4 = null;
				value5 = null;
				value6 = null;
				value7 = null;
				value8 = null;
				value9 = null;
				value10 = null;
				value11 = null;
				value12 = null;
				value13 = null;
				value14 = null;
				value15 = null;
				value16 = null;
				return "Y";
			}
			catch (Exception ex)
			{
				int num4 = 0;
				if (Regex.IsMatch(ex.StackTrace, "line\\s+(\\d+)"))
				{
					if (Regex.Match(ex.StackTrace, "line\\s+(\\d+)").Index > 0)
					{
						num4 = Convert.ToInt32(Regex.Match(ex.StackTrace, "line\\s+(\\d+)").Groups[1].Value);
					}
				}
				loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Function name: " + MethodBase.GetCurrentMethod().Name + " Line no: " + num4.ToString();
				loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, text);
				if (oracleTransaction != null)
				{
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
