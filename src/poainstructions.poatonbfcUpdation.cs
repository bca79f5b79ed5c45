/*
 * Reads an instruction XML file into a DataTable and, for each row flagged for transfer with a
 * positive current balance, writes matching rows into Oracle tables using array-bound INSERT ALL
 * statements. Values are first gathered into parallel lists, one entry per qualifying row. Each
 * list later becomes the bound array of one named parameter, so every list must stay the same
 * length and in the same order. Principal, Beneficiary and Poaprchged_file rows are written
 * whenever at least one row qualifies. Two Obl_Trans statements, a debit and then a credit, follow
 * only for a part DP transfer. Failures are reported through loLdcommon.gcErrormessage and a null
 * return, while "valid" signals that the method ran to its end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Poatoobligation
{
    public partial class poainstructions : BLL.BllDisposable
    {
        /// <summary>
        /// Returns "valid" in two cases: when rows were inserted and committed, and when no row
        /// qualified and the transaction was rolled back. Returns null on any failure, with the
        /// reason left in loLdcommon.gcErrormessage. The caller must pass loLdcommon with gcConn
        /// already open. Every failure return except the not-open check closes that connection, but
        /// a successful run leaves it open. tdPoadate, tdTranDate, tcExchCode, tcBookType,
        /// tnVallan, tcSecuritiesFirm, tcBendpid, tcBendpcode and tcReasonForTransfer are copied
        /// unchanged into every qualifying row.
        /// </summary>
        public string poatonbfcUpdation(string tcXmlfilename, string tcFilePath, System.DateTime tdPoadate, string tcExchCode, string tcBookType, int tnVallan, System.DateTime tdTranDate, string tcBendpid, string tcBendpcode, double tnToBeHold, string tcSecuritiesFirm, string tcTransferType, string tcReasonForTransfer, Ldcommon.ldclasslibrary loLdcommon, Ldmasters.ldclasslibrary loLdmasters, LdAddon.ldclasslibrary loLdAddon)
        {
            // Holds the last SQL text built, so the catch block can log the statement that was
            // being prepared or run when the failure happened.
            string lcSqlStatement = string.Empty;
            using OracleCommand loGCommand = loLdcommon.gcConn.CreateCommand();
            // Starts out null and is only begun once the XML file has been read and found
            // non-empty; the catch block checks it for null before rolling back.
            OracleTransaction lotrans = default(OracleTransaction);
            loGCommand.Transaction = lotrans;

            // A 32-bit process on a 64-bit OS is refused before any file or database work, closing
            // an open connection and returning null.
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                loLdcommon.gcErrormessage = "Please disable 'prefer 32-bit' option in build settings of project properties.";
                if ((loLdcommon.gcConn.State == ConnectionState.Open))
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }

            // Opening the connection is the caller's job; this path returns without closing since
            // there is nothing open to close.
            if ((loLdcommon.gcConn.State != ConnectionState.Open))
            {
                loLdcommon.gcErrormessage = "Database connection is not in open state";
                return null;
            }

            try
            {
                // Each XML row is one instruction. The columns read later are Performtransferflag,
                // currentbalance, batchno, oblslipno, scripcode, isincode, nsdlintgnumbr, unmcode
                // and poaflag. A missing column makes the DataRow indexer throw, which lands in
                // the catch block.
                DataTable loXmlDt = new DataTable();
                // The path is checked before ReadXml, so a missing file gives a readable message
                // instead of an exception.
                if (!File.Exists(tcXmlfilename))
                {
                    loLdcommon.gcErrormessage = "Instruction XML file does not exist in the path" + tcXmlfilename + ". Please send pickup slip again.";
                    if ((loLdcommon.gcConn.State == ConnectionState.Open))
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                loXmlDt.ReadXml(tcXmlfilename);
                // An empty file is treated as a failure rather than as nothing to do, so the
                // caller gets null instead of "valid".
                if (loXmlDt.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "No instructions found in XML file, Please check the file in path.";
                    if ((loLdcommon.gcConn.State == ConnectionState.Open))
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // Stored as 1 or 0 and later written to the Ismapped column of Poaprchged_file.
                // The comparison is exact and case-sensitive, so "part dp transfer" gives 0.
                int lcIsPartDmatChecked = (tcTransferType == "Part Dp Transfer" ? 1 : 0);
                // Parallel lists, one entry per qualifying XML row, all added in the same loop
                // iteration so that index i of every list describes the same instruction. Several
                // names do not match their contents. lnToid1 and tnSerial1 both hold
                // currentbalance, and lcFirmnumber1 holds batchno. lcBatchno1 holds oblslipno,
                // lcToid1 and lcToghnum1 hold scripcode, and lcScripcode1 and lcUnmcode1 hold
                // isincode. lcCltid1 and lcNotcode1 hold the With1 and With2 totals.
                List<double> lnToid1 = new System.Collections.Generic.List<double>();
                List<double> tnSerial1 = new System.Collections.Generic.List<double>();
                List<string> lcFirmnumber1 = new System.Collections.Generic.List<string>();
                List<System.DateTime> ldInstructionDate1 = new System.Collections.Generic.List<System.DateTime>();
                List<string> lcBatchno1 = new System.Collections.Generic.List<string>();
                List<string> lcToid1 = new System.Collections.Generic.List<string>();
                List<string> lcScripcode1 = new System.Collections.Generic.List<string>();
                List<string> lcCommonseries1 = new System.Collections.Generic.List<string>();
                List<string> lcScripname1 = new System.Collections.Generic.List<string>();
                List<string> lcDpcode1 = new System.Collections.Generic.List<string>();
                List<int> lnVallan1 = new System.Collections.Generic.List<int>();
                List<string> lcCmbpid1 = new System.Collections.Generic.List<string>();
                List<double> lcCltid1 = new System.Collections.Generic.List<double>();
                List<double> lcNotcode1 = new System.Collections.Generic.List<double>();
                List<System.DateTime> ldLupdate1 = new System.Collections.Generic.List<System.DateTime>();
                List<string> lcEsaionumb1 = new System.Collections.Generic.List<string>();
                List<string> lcUnmcode1 = new System.Collections.Generic.List<string>();
                List<string> lcCmbpidD = new System.Collections.Generic.List<string>();
                List<string> lcToghnum1 = new System.Collections.Generic.List<string>();
                List<string> lcCltidD = new System.Collections.Generic.List<string>();
                List<string> lcTransactiontype1 = new System.Collections.Generic.List<string>();
                List<System.DateTime> ldTrandate1 = new System.Collections.Generic.List<System.DateTime>();
                List<string> lcNeantToNsdlInteg1 = new System.Collections.Generic.List<string>();
                List<string> lcNeantToNsdlInteg2 = new System.Collections.Generic.List<string>();
                List<double> lcIntegnumb = new System.Collections.Generic.List<double>();
                List<string> lcSegDetail = new System.Collections.Generic.List<string>();
                List<string> lcReasonCode = new System.Collections.Generic.List<string>();
                List<int> lnPoaCode = new System.Collections.Generic.List<int>();
                List<string> lcPoaFlag = new System.Collections.Generic.List<string>();
                // lccheckamount2 and lcIno1 stay empty unless the part DP branch runs; they are
                // filled by the second loop, not by the main one.
                List<double> lccheckamount2 = new System.Collections.Generic.List<double>();
                List<double> lcIno1 = new System.Collections.Generic.List<double>();
                // Begun only after the input is validated, so the early returns above have no
                // transaction to roll back.
                lotrans = loLdcommon.gcConn.BeginTransaction();
                // Each parameter object is created once and reused across statements. Before each
                // ExecuteNonQuery its Value is reset to an array, and the collection is cleared
                // and refilled with just the parameters that statement uses. Because BindByName is
                // set, each ParameterName must match a :placeholder in the SQL, and the order of
                // adding does not matter. lcFirmnumberParam2 and lcNsdlcodeParam2 share names with
                // lcFirmnumberParam and lcNsdlcodeParam and are always given the same arrays.
                OracleParameter tnToidParam = new OracleParameter("tnToid", OracleDbType.Double, 10, ParameterDirection.Input);
                OracleParameter tnSerialParam = new OracleParameter("tnSerial", OracleDbType.Double, 10, ParameterDirection.Input);
                OracleParameter lcFirmnumberParam = new OracleParameter("lcFirmnumber", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter lcFirmnumberParam2 = new OracleParameter("lcFirmnumber", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter ldInstructionDateParam = new OracleParameter("ldInstructionDate", OracleDbType.Date, 10, ParameterDirection.Input);
                OracleParameter lcBatchnoParam = new OracleParameter("lcBatchno", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter lcToidParam = new OracleParameter("lcToid", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter lcScripcodeParam = new OracleParameter("lcScripcode", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter lcCommonseriesParam = new OracleParameter("lcCommonseries", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter lcScripnameParam = new OracleParameter("lcScripname", OracleDbType.Char, 4, ParameterDirection.Input);
                OracleParameter lcDpcodeParam = new OracleParameter("lcDpcode", OracleDbType.Char, 10, ParameterDirection.Input);
                // Carries the tnVallan values for the Vallan columns, typed Int32 to match the int
                // array built from lnVallan1.
                OracleParameter lcClidParam = new OracleParameter("lcClid", OracleDbType.Int32, 10, ParameterDirection.Input);
                OracleParameter lcCmbpidParam = new OracleParameter("lcCmbpid", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter lcCltidParam = new OracleParameter("lcCltid", OracleDbType.Double, 10, ParameterDirection.Input);
                OracleParameter lcNotcodeParam = new OracleParameter("lcNotcode", OracleDbType.Double, 10, ParameterDirection.Input);
                OracleParameter ldLupdateParam = new OracleParameter("ldLupdate", OracleDbType.Date, 10, ParameterDirection.Input);
                OracleParameter lcEsaionumbParam = new OracleParameter("lcEsaionumb", OracleDbType.Char, 12, ParameterDirection.Input);
                OracleParameter lcUnmcodeParam = new OracleParameter("lcUnmcode", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter lcCmbpidDParam = new OracleParameter("lcCmbpidD", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter lcToghnumParam = new OracleParameter("lcToghnum", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter lcCltidDParam = new OracleParameter("lcCltidD", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter lcTransactiontypeParam = new OracleParameter("lcTransactiontype", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter tdTrandateParam = new OracleParameter("tdTrandate", OracleDbType.Date, 10, ParameterDirection.Input);
                OracleParameter lcNeantToNsdlIntegParam = new OracleParameter("lcNeantToNsdlInteg", OracleDbType.Char, 8, ParameterDirection.Input);
                OracleParameter lcNeantToNsdlInteg2Param = new OracleParameter("lcNeantToNsdlInteg2", OracleDbType.Char, 8, ParameterDirection.Input);
                OracleParameter tnIntegnumbParam = new OracleParameter("tnIntegnumb", OracleDbType.Double, 10, ParameterDirection.Input);
                OracleParameter lcSegDetailParam = new OracleParameter("lcSegDetail", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter lcReasonCodeParam = new OracleParameter("lcReasonCode", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter tnPoacodeParam = new OracleParameter("tnPoacode", OracleDbType.Int32, 10, ParameterDirection.Input);
                OracleParameter tcPoaFlagParam = new OracleParameter("tcPoaFlag", OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter lcNsdlcodeParam = new OracleParameter("lcNsdlcode", OracleDbType.Double, 10, ParameterDirection.Input);
                OracleParameter lcNsdlcodeParam2 = new OracleParameter("lcNsdlcode", OracleDbType.Double, 10, ParameterDirection.Input);
                OracleParameter lnToqtyParam = new OracleParameter("lnToqty", OracleDbType.Double, 10, ParameterDirection.Input);
                // Reused for each summary query; the Clear below empties it so Rows[0] is always
                // the single row of the latest query.
                DataTable loDt = new System.Data.DataTable();
                // Only rows whose Performtransferflag is exactly "Yes" and whose currentbalance is
                // above zero add entries; others are skipped without error. Example: rows (Yes,
                // 100), (No, 50) and (Yes, 0) give one entry in every list.
                for (int introw = 0; introw < loXmlDt.Rows.Count; introw++)
                {
                    if (Convert.ToString(loXmlDt.Rows[introw]["Performtransferflag"]) == "Yes")
                    {

                        if (Convert.ToDouble(loXmlDt.Rows[introw]["currentbalance"]) > 0)
                        {
                            loDt.Clear();
                            lcSqlStatement = string.Empty;
                            // Returns one row from Dual with two totals. With1 sums
                            // Beneficiary.Toqty over rows joined to Secbal, and With2 sums nonzero
                            // Principal.Toqty over rows joined to Receipt. Both sums are limited
                            // to Filname 'DP' rows with a null ToIno that match on slip number and
                            // script code. Nvl turns an empty sum into 0, so Rows[0] always exists
                            // and never holds null. The text uses no values from the current XML
                            // row.
                            lcSqlStatement = " Select (Select Nvl(Sum(b.Toqty),0) From Secbal a, Beneficiary b Where a.Slipno=b.Slipno " +
                                    "And b.Filname='DP' And a.Scripcode = b.Scripcode And a.BENCLID = b.Cltid(+) " +
                                    "  And a.BenCmbCode = b.CmbpId(+) And b.ToIno Is Null) With1," +
                                    " (Select Nvl(Sum(b.Toqty),0) From Receipt a, Principal b Where a.Slipno=b.Slipno " +
                                    "And b.Filname='DP' And b.Toqty<>0 And a.Scripcode = b.Scripcode " +
                                    "  And a.PBENCLID = b.Cltid(+) And a.PBENCMBCODE = b.CmbpId(+) " +
                                    "  And b.ToIno Is Null) With2 From Dual";

                            // The adapter field on loLdcommon is replaced and disposed on every
                            // pass, so after this method it refers to a disposed adapter.
                            loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                            loLdcommon.moDataadapter.Fill(loDt);
                            loLdcommon.moDataadapter.Dispose();
                            // With1 later fills CurbalQty and With2 fills CurrToQty in
                            // Poaprchged_file; in this loop they are not compared with the row's
                            // balance.
                            double lcWith1 = Convert.ToDouble(loDt.Rows[0]["With1"]);
                            double lcWith2 = Convert.ToDouble(loDt.Rows[0]["With2"]);

                            // Convert.ToInt32 works on the same value that passed the double check
                            // above. If the cell holds text, a fractional value such as "12.5"
                            // passes that check but throws here. If the cell holds a number, it is
                            // rounded to an integer. The result is stored twice: lnToid1 feeds
                            // ToIno, Trqty and Tno, and tnSerial1 feeds Toqty in Principal and
                            // Beneficiary.
                            lnToid1.Add(Convert.ToInt32(loXmlDt.Rows[introw]["currentbalance"]));
                            tnSerial1.Add(Convert.ToInt32(loXmlDt.Rows[introw]["currentbalance"]));
                            lcFirmnumber1.Add(Convert.ToString(loXmlDt.Rows[introw]["batchno"]));
                            // tdPoadate is used only as ToDate in the Principal and Beneficiary
                            // rows.
                            ldInstructionDate1.Add(tdPoadate);
                            lcBatchno1.Add(Convert.ToString(loXmlDt.Rows[introw]["oblslipno"]));
                            lcToid1.Add(Convert.ToString(loXmlDt.Rows[introw]["scripcode"]));
                            lcScripcode1.Add(Convert.ToString(loXmlDt.Rows[introw]["isincode"]));
                            lcCommonseries1.Add(tcSecuritiesFirm);
                            lcScripname1.Add(tcExchCode);
                            lcDpcode1.Add(tcBookType);
                            lnVallan1.Add(tnVallan);
                            // The firm number held on loLdcommon, written as Compcode in
                            // Poaprchged_file and Obl_Trans. Principal and Beneficiary instead get
                            // batchno as Compcode, through lcFirmnumber1.
                            lcCmbpid1.Add(loLdcommon.gcFirmnumber);
                            lcCltid1.Add(lcWith1);
                            lcNotcode1.Add(lcWith2);
                            ldLupdate1.Add(tdTranDate);
                            lcEsaionumb1.Add(Convert.ToString(loXmlDt.Rows[introw]["nsdlintgnumbr"]));
                            lcUnmcode1.Add(Convert.ToString(loXmlDt.Rows[introw]["isincode"]));
                            lcToghnum1.Add(Convert.ToString(loXmlDt.Rows[introw]["scripcode"]));
                            // tcBendpcode goes to the Cltid column and tcBendpid to the Cmbpid
                            // column, both in Poaprchged_file and in the Obl_Trans credit row.
                            lcCmbpidD.Add(tcBendpcode);
                            lcCltidD.Add(tcBendpid);
                            // The constant "Yes" becomes Performtransferflag in Poaprchged_file;
                            // only rows that passed the "Yes" check reach here anyway.
                            lcTransactiontype1.Add("Yes");
                            ldTrandate1.Add(tdTranDate);
                            // The 1 or 0 part DP flag, stored in a double list to match the Double
                            // type of tnIntegnumbParam.
                            lcIntegnumb.Add(lcIsPartDmatChecked);
                            lcSegDetail.Add("POA-PR");
                            lcReasonCode.Add(tcReasonForTransfer);
                            // unmcode must convert to an integer; it becomes PoaCode in Obl_Trans.
                            // It is collected, and can throw, even when the part DP branch later
                            // does not run.
                            lnPoaCode.Add(Convert.ToInt32(loXmlDt.Rows[introw]["unmcode"]));
                            lcPoaFlag.Add(Convert.ToString(loXmlDt.Rows[introw]["poaflag"]));

                            // One of two fixed codes is chosen by whether the XML scripcode starts
                            // with "IN"; any other prefix, including lowercase "in", selects the
                            // second. The result goes to Idtype in Poaprchged_file and Dpcode in
                            // Obl_Trans.
                            if (Convert.ToString(loXmlDt.Rows[introw]["scripcode"]).StartsWith("IN"))
                            {
                                lcNeantToNsdlInteg1.Add("90914118");
                            }
                            else
                            {
                                lcNeantToNsdlInteg1.Add("10914118");
                            }

                            // The same choice, made on tcBendpid. Since that argument is the same
                            // for every row, all entries in this list are equal; they go to Bsclid
                            // and PartDpid.
                            if (tcBendpid.StartsWith("IN"))
                            {
                                lcNeantToNsdlInteg2.Add("90914118");
                            }
                            else
                            {
                                lcNeantToNsdlInteg2.Add("10914118");
                            }
                        }
                    }
                }
                // If nothing qualified, there is nothing to write. The transaction is rolled back
                // and the method still returns "valid".
                if (lcFirmnumber1.Count != 0)
                {
                    lcSqlStatement = string.Empty;
                    // Oracle's multi-table INSERT ALL needs a trailing subquery. Selecting from
                    // Dual yields one row, so each array element inserts exactly one Principal row
                    // and one Beneficiary row that share slip, quantity, date and segment. The
                    // Beneficiary row carries fixed literals for Cltid and CmbpId.
                    lcSqlStatement = " INSERT ALL INTO Principal";
                    lcSqlStatement = lcSqlStatement + " (ToIno, Toqty, Compcode, Slipno, ToDate, Filname, Cltid, LUpdate, LUserid, CmbpId, Segment)";
                    lcSqlStatement = lcSqlStatement + " Values (:tnToid, :tnSerial, :lcFirmnumber, :lcBatchno, :ldInstructionDate, 'DP', :lcToid, " +
                            "SYSDATE, 'SYSTEM', :lcScripcode, :lcCommonseries)";
                    lcSqlStatement = lcSqlStatement + " INTO Beneficiary";
                    lcSqlStatement = lcSqlStatement + " (ToIno, Toqty, Compcode, Slipno, ToDate, Filname, Cltid, LUpdate, LUserid, CmbpId, Segment)";
                    lcSqlStatement = lcSqlStatement + " Values (:tnToid, :tnSerial, :lcFirmnumber, :lcBatchno, :ldInstructionDate, 'DP', '99999999', " +
                            "SYSDATE, 'SYSTEM', '99999999', :lcCommonseries)";
                    lcSqlStatement = lcSqlStatement + " SELECT * FROM Dual";

                    // With ArrayBindCount set, the single ExecuteNonQuery runs the statement once
                    // per array element, taking element i of every bound array together. Every
                    // bound array must have exactly that many elements.
                    loGCommand.CommandText = lcSqlStatement;
                    loGCommand.CommandType = CommandType.Text;
                    loGCommand.BindByName = true;
                    loGCommand.ArrayBindCount = lcToid1.Count;

                    tnToidParam.Value = lnToid1.ToArray();
                    lcCommonseriesParam.Value = lcCommonseries1.ToArray();
                    lcFirmnumberParam.Value = lcFirmnumber1.ToArray();
                    ldInstructionDateParam.Value = ldInstructionDate1.ToArray();
                    lcBatchnoParam.Value = lcBatchno1.ToArray();
                    lcToidParam.Value = lcToid1.ToArray();
                    lcScripcodeParam.Value = lcScripcode1.ToArray();
                    tnSerialParam.Value = tnSerial1.ToArray();

                    // Clearing first ensures only the eight parameters named in this statement are
                    // bound.
                    loGCommand.Parameters.Clear();
                    loGCommand.Parameters.Add(tnToidParam);
                    loGCommand.Parameters.Add(lcCommonseriesParam);
                    loGCommand.Parameters.Add(lcFirmnumberParam);
                    loGCommand.Parameters.Add(lcBatchnoParam);
                    loGCommand.Parameters.Add(ldInstructionDateParam);
                    loGCommand.Parameters.Add(lcToidParam);
                    loGCommand.Parameters.Add(lcScripcodeParam);
                    loGCommand.Parameters.Add(tnSerialParam);
                    loGCommand.ExecuteNonQuery();

                    // One Poaprchged_file row per instruction, combining XML values, method
                    // arguments and the With1 and With2 totals. Lupdate and Luserid come from
                    // SYSDATE and the literal 'SYSTEM', not from parameters.
                    lcSqlStatement = string.Empty;
                    lcSqlStatement = " INSERT ALL";
                    lcSqlStatement = lcSqlStatement + " INTO Poaprchged_file (Compcode, Exchange, BookType, Vallan, CurbalQty, CurrToQty, Transdate, Slipno, " +
                            "Batchno, Nsdlintgnumbr, Trqty, Isin, Scripcode, Cltid, Cmbpid, Performtransferflag, Bdate, Idtype, Bsclid, Ismapped, Purpose, " +
                            "Reasoncode, Lupdate, Luserid)";
                    lcSqlStatement = lcSqlStatement + " Values (:lcCmbpid, :lcScripname, :lcDpcode, :lcClid, :lcCltid, :lcNotcode, :ldLupdate, :lcBatchno, " +
                            ":lcFirmnumber, :lcEsaionumb, :tnToid, :lcUnmcode, :lcToghnum, :lcCmbpidD, :lcCltidD, :lcTransactiontype, :tdTrandate, " +
                            ":lcNeantToNsdlInteg, :lcNeantToNsdlInteg2, :tnIntegnumb, :lcSegDetail, :lcReasonCode, SYSDATE, 'SYSTEM')";
                    lcSqlStatement = lcSqlStatement + " SELECT * FROM Dual";

                    loGCommand.CommandText = lcSqlStatement;
                    loGCommand.CommandType = CommandType.Text;
                    loGCommand.BindByName = true;
                    // lcScripname1 grows in step with lcToid1, so this count equals the one used
                    // for the first insert.
                    loGCommand.ArrayBindCount = lcScripname1.Count;

                    // Values are reassigned even for parameters already set for the previous
                    // statement, such as lcBatchno and tnToid, so this binding does not depend on
                    // what ran before.
                    lcCmbpidParam.Value = lcCmbpid1.ToArray();
                    lcScripnameParam.Value = lcScripname1.ToArray();
                    lcDpcodeParam.Value = lcDpcode1.ToArray();
                    lcClidParam.Value = lnVallan1.ToArray();
                    lcCltidParam.Value = lcCltid1.ToArray();
                    lcNotcodeParam.Value = lcNotcode1.ToArray();
                    ldLupdateParam.Value = ldLupdate1.ToArray();
                    lcBatchnoParam.Value = lcBatchno1.ToArray();
                    lcFirmnumberParam.Value = lcFirmnumber1.ToArray();
                    lcEsaionumbParam.Value = lcEsaionumb1.ToArray();
                    tnToidParam.Value = lnToid1.ToArray();
                    lcUnmcodeParam.Value = lcUnmcode1.ToArray();
                    lcToghnumParam.Value = lcToghnum1.ToArray();
                    lcCmbpidDParam.Value = lcCmbpidD.ToArray();
                    lcCltidDParam.Value = lcCltidD.ToArray();
                    lcTransactiontypeParam.Value = lcTransactiontype1.ToArray();
                    tdTrandateParam.Value = ldTrandate1.ToArray();
                    lcNeantToNsdlIntegParam.Value = lcNeantToNsdlInteg1.ToArray();
                    lcNeantToNsdlInteg2Param.Value = lcNeantToNsdlInteg2.ToArray();
                    tnIntegnumbParam.Value = lcIntegnumb.ToArray();
                    lcSegDetailParam.Value = lcSegDetail.ToArray();
                    lcReasonCodeParam.Value = lcReasonCode.ToArray();

                    // Twenty-two parameters are added, one for each placeholder in the statement
                    // above.
                    loGCommand.Parameters.Clear();
                    loGCommand.Parameters.Add(lcCmbpidParam);
                    loGCommand.Parameters.Add(lcScripnameParam);
                    loGCommand.Parameters.Add(lcDpcodeParam);
                    loGCommand.Parameters.Add(lcClidParam);
                    loGCommand.Parameters.Add(lcCltidParam);
                    loGCommand.Parameters.Add(lcNotcodeParam);
                    loGCommand.Parameters.Add(ldLupdateParam);
                    loGCommand.Parameters.Add(lcBatchnoParam);
                    loGCommand.Parameters.Add(lcFirmnumberParam);
                    loGCommand.Parameters.Add(lcEsaionumbParam);
                    loGCommand.Parameters.Add(tnToidParam);
                    loGCommand.Parameters.Add(lcUnmcodeParam);
                    loGCommand.Parameters.Add(lcToghnumParam);
                    loGCommand.Parameters.Add(lcCmbpidDParam);
                    loGCommand.Parameters.Add(lcCltidDParam);
                    loGCommand.Parameters.Add(lcTransactiontypeParam);
                    loGCommand.Parameters.Add(tdTrandateParam);
                    loGCommand.Parameters.Add(lcNeantToNsdlIntegParam);
                    loGCommand.Parameters.Add(lcNeantToNsdlInteg2Param);
                    loGCommand.Parameters.Add(tnIntegnumbParam);
                    loGCommand.Parameters.Add(lcSegDetailParam);
                    loGCommand.Parameters.Add(lcReasonCodeParam);
                    loGCommand.ExecuteNonQuery();

                    // Only a part DP transfer writes the Obl_Trans debit and credit rows; other
                    // transfer types go straight to Commit.
                    if (tcTransferType.Trim() == "Part Dp Transfer")
                    {
                        DataTable loDt1 = new DataTable();
                        lcSqlStatement = string.Empty;
                        // Runs the same summary query once per XML row, with no
                        // Performtransferflag or balance filter. It appends With1 to
                        // lccheckamount2 and With2 to lcIno1. It runs after the Principal and
                        // Beneficiary inserts above, on the same connection.
                        for (int introw = 0; introw < loXmlDt.Rows.Count; introw++)
                        {
                            loDt1.Clear();
                            lcSqlStatement = " Select (Select Nvl(Sum(b.Toqty),0) From Secbal a, Beneficiary b Where a.Slipno=b.Slipno " +
                                    "And b.Filname='DP' And a.Scripcode = b.Scripcode And a.BENCLID = b.Cltid(+) " +
                                    "  And a.BenCmbCode = b.CmbpId(+) And b.ToIno Is Null) With1," +
                                    " (Select Nvl(Sum(b.Toqty),0) From Receipt a, Principal b Where a.Slipno=b.Slipno " +
                                    "And b.Filname='DP' And b.Toqty<>0 And a.Scripcode = b.Scripcode " +
                                    "  And a.PBENCLID = b.Cltid(+) And a.PBENCMBCODE = b.CmbpId(+) " +
                                    "  And b.ToIno Is Null) With2 From Dual";
                            loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                            loLdcommon.moDataadapter.Fill(loDt1);
                            loLdcommon.moDataadapter.Dispose();
                            double lcWith1 = Convert.ToDouble(loDt1.Rows[0]["With1"]);
                            double lcWith2 = Convert.ToDouble(loDt1.Rows[0]["With2"]);

                            lccheckamount2.Add(lcWith1);
                            lcIno1.Add(lcWith2);
                        }

                        // The debit row. Toqty and Transqty both take With1 from lccheckamount2,
                        // and PrevToqty takes With2 from lcIno1. Tno takes the current balance,
                        // Scripcode the XML scripcode and Scripshortname the isincode.
                        // Particularsofslipno takes batchno, and Dpcode and PartDpid take the two
                        // chosen codes.
                        lcSqlStatement = string.Empty;
                        lcSqlStatement += " INSERT ALL ";
                        lcSqlStatement += " INTO Obl_Trans (Compcode, ExchangeCode, BookType, Vallan, Toqty, PrevToqty, StatementDate, Slipno, Batchno, ";
                        lcSqlStatement += " Nseqno, Tno, Scripcode, Scripshortname, Transqty, TransDate, Dpcode, PartDpid, Particularsofslipno, ";
                        lcSqlStatement += " PoaCode, PoaFlag, TransType, LUserid, LUpdate)";
                        lcSqlStatement += " Values (:lcCmbpid, :lcScripname, :lcDpcode, :lcClid, :lcNsdlcode, :lnToqty, :ldLupdate, :lcBatchno, :lcFirmnumber, ";
                        lcSqlStatement += " :lcEsaionumb, :tnToid, :lcToghnum, :lcUnmcode, :lcNsdlcode, :tdTrandate, :lcNeantToNsdlInteg, :lcNeantToNsdlInteg2, ";
                        lcSqlStatement += " :lcFirmnumber, :tnPoacode, :tcPoaFlag, 'Debit', 'SYSTEM', SYSDATE)";
                        lcSqlStatement += " SELECT * FROM Dual";
                        loGCommand.CommandText = lcSqlStatement;
                        loGCommand.CommandType = CommandType.Text;
                        loGCommand.BindByName = true;
                        // Array elements are matched by index, so element i of lccheckamount2 and
                        // lcIno1 is written with element i of the other lists.
                        loGCommand.ArrayBindCount = lcScripname1.Count;

                        lcCmbpidParam.Value = lcCmbpid1.ToArray();
                        lcScripnameParam.Value = lcScripname1.ToArray();
                        lcDpcodeParam.Value = lcDpcode1.ToArray();
                        lcClidParam.Value = lnVallan1.ToArray();
                        lcNsdlcodeParam.Value = lccheckamount2.ToArray();
                        lnToqtyParam.Value = lcIno1.ToArray();
                        ldLupdateParam.Value = ldLupdate1.ToArray();
                        lcBatchnoParam.Value = lcBatchno1.ToArray();
                        lcFirmnumberParam.Value = lcFirmnumber1.ToArray();
                        lcEsaionumbParam.Value = lcEsaionumb1.ToArray();
                        tnToidParam.Value = lnToid1.ToArray();
                        lcUnmcodeParam.Value = lcUnmcode1.ToArray();
                        lcToghnumParam.Value = lcToghnum1.ToArray();
                        lcNsdlcodeParam2.Value = lccheckamount2.ToArray();
                        tdTrandateParam.Value = ldTrandate1.ToArray();
                        lcNeantToNsdlIntegParam.Value = lcNeantToNsdlInteg1.ToArray();
                        lcNeantToNsdlInteg2Param.Value = lcNeantToNsdlInteg2.ToArray();
                        lcFirmnumberParam2.Value = lcFirmnumber1.ToArray();
                        tnPoacodeParam.Value = lnPoaCode.ToArray();
                        tcPoaFlagParam.Value = lcPoaFlag.ToArray();

                        loGCommand.Parameters.Clear();
                        loGCommand.Parameters.Add(lcCmbpidParam);
                        loGCommand.Parameters.Add(lcScripnameParam);
                        loGCommand.Parameters.Add(lcDpcodeParam);
                        loGCommand.Parameters.Add(lcClidParam);
                        loGCommand.Parameters.Add(lcNsdlcodeParam);
                        loGCommand.Parameters.Add(lnToqtyParam);
                        loGCommand.Parameters.Add(ldLupdateParam);
                        loGCommand.Parameters.Add(lcBatchnoParam);
                        loGCommand.Parameters.Add(lcFirmnumberParam);
                        loGCommand.Parameters.Add(lcEsaionumbParam);
                        loGCommand.Parameters.Add(tnToidParam);
                        loGCommand.Parameters.Add(lcUnmcodeParam);
                        loGCommand.Parameters.Add(lcToghnumParam);
                        loGCommand.Parameters.Add(lcNsdlcodeParam2);
                        loGCommand.Parameters.Add(tdTrandateParam);
                        loGCommand.Parameters.Add(lcNeantToNsdlIntegParam);
                        loGCommand.Parameters.Add(lcNeantToNsdlInteg2Param);
                        loGCommand.Parameters.Add(lcFirmnumberParam2);
                        loGCommand.Parameters.Add(tnPoacodeParam);
                        loGCommand.Parameters.Add(tcPoaFlagParam);
                        loGCommand.ExecuteNonQuery();

                        // The credit row mirrors the debit row with the same quantities and codes.
                        // The differences are that Cltid and Cmbpid take tcBendpcode and tcBendpid
                        // in place of Scripcode and Scripshortname, and TransType is 'Credit'.
                        lcSqlStatement = string.Empty;
                        lcSqlStatement += " INSERT ALL ";
                        lcSqlStatement += " INTO Obl_Trans (Compcode, ExchangeCode, BookType, Vallan, Toqty, PrevToqty, StatementDate, Slipno, Batchno, ";
                        lcSqlStatement += " Nseqno, Tno, Cltid, Cmbpid, Transqty, TransDate, Dpcode, PartDpid, Particularsofslipno, ";
                        lcSqlStatement += " PoaCode, PoaFlag, TransType, LUserid, LUpdate)";
                        lcSqlStatement += " Values (:lcCmbpid, :lcScripname, :lcDpcode, :lcClid, :lcNsdlcode, :lnToqty, :ldLupdate, :lcBatchno, :lcFirmnumber, ";
                        lcSqlStatement += " :lcEsaionumb, :tnToid, :lcCmbpidD, :lcCltidD, :lcNsdlcode, :tdTrandate, :lcNeantToNsdlInteg, :lcNeantToNsdlInteg2, ";
                        lcSqlStatement += " :lcFirmnumber, :tnPoacode, :tcPoaFlag, 'Credit', 'SYSTEM', SYSDATE)";
                        lcSqlStatement += " SELECT * FROM Dual";
                        loGCommand.CommandText = lcSqlStatement;
                        loGCommand.CommandType = CommandType.Text;
                        loGCommand.BindByName = true;
                        loGCommand.ArrayBindCount = lcScripname1.Count;

                        lcCmbpidParam.Value = lcCmbpid1.ToArray();
                        lcScripnameParam.Value = lcScripname1.ToArray();
                        lcDpcodeParam.Value = lcDpcode1.ToArray();
                        lcClidParam.Value = lnVallan1.ToArray();
                        lcNsdlcodeParam.Value = lccheckamount2.ToArray();
                        lnToqtyParam.Value = lcIno1.ToArray();
                        ldLupdateParam.Value = ldLupdate1.ToArray();
                        lcBatchnoParam.Value = lcBatchno1.ToArray();
                        lcFirmnumberParam.Value = lcFirmnumber1.ToArray();
                        lcEsaionumbParam.Value = lcEsaionumb1.ToArray();
                        tnToidParam.Value = lnToid1.ToArray();
                        lcCmbpidDParam.Value = lcCmbpidD.ToArray();
                        lcCltidDParam.Value = lcCltidD.ToArray();
                        lcNsdlcodeParam2.Value = lccheckamount2.ToArray();
                        tdTrandateParam.Value = ldTrandate1.ToArray();
                        lcNeantToNsdlIntegParam.Value = lcNeantToNsdlInteg1.ToArray();
                        lcNeantToNsdlInteg2Param.Value = lcNeantToNsdlInteg2.ToArray();
                        lcFirmnumberParam2.Value = lcFirmnumber1.ToArray();
                        tnPoacodeParam.Value = lnPoaCode.ToArray();
                        tcPoaFlagParam.Value = lcPoaFlag.ToArray();

                        loGCommand.Parameters.Clear();
                        loGCommand.Parameters.Add(lcCmbpidParam);
                        loGCommand.Parameters.Add(lcScripnameParam);
                        loGCommand.Parameters.Add(lcDpcodeParam);
                        loGCommand.Parameters.Add(lcClidParam);
                        loGCommand.Parameters.Add(lcNsdlcodeParam);
                        loGCommand.Parameters.Add(lnToqtyParam);
                        loGCommand.Parameters.Add(ldLupdateParam);
                        loGCommand.Parameters.Add(lcBatchnoParam);
                        loGCommand.Parameters.Add(lcFirmnumberParam);
                        loGCommand.Parameters.Add(lcEsaionumbParam);
                        loGCommand.Parameters.Add(tnToidParam);
                        loGCommand.Parameters.Add(lcCmbpidDParam);
                        loGCommand.Parameters.Add(lcCltidDParam);
                        loGCommand.Parameters.Add(lcNsdlcodeParam2);
                        loGCommand.Parameters.Add(tdTrandateParam);
                        loGCommand.Parameters.Add(lcNeantToNsdlIntegParam);
                        loGCommand.Parameters.Add(lcNeantToNsdlInteg2Param);
                        loGCommand.Parameters.Add(lcFirmnumberParam2);
                        loGCommand.Parameters.Add(tnPoacodeParam);
                        loGCommand.Parameters.Add(tcPoaFlagParam);
                        loGCommand.ExecuteNonQuery();
                    }
                    // Reached only after every statement above ran without an exception; any
                    // exception jumps to the catch block, which rolls back instead.
                    lotrans.Commit();
                }
                else
                {
                    lotrans.Rollback();
                }
                // Returned both after a commit and after the rollback for zero qualifying rows, so
                // the return value alone does not tell the two apart.
                return "valid";
            }

            catch (Exception ex)
            {
                int currentLineNumber = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line \d+"))
                {
                    if (Regex.Match(ex.StackTrace, @":line \d+").Index > 0)
                    {
                        currentLineNumber = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line \d+").Value.Substring(6));
                    }
                }

                // Stored in gcErrormessage, where the caller reads it after the null return; the
                // method name comes from reflection at runtime.
                loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Method: " + MethodBase.GetCurrentMethod().Name + " Line: " + currentLineNumber.ToString();
                // lcSqlStatement is logged as XmlString. The log therefore holds the last
                // statement text built, which may be a summary query or one of the INSERT ALL
                // statements.
                loLdcommon.WriteToErrorLog("J40.39: Creditransferfile() ", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, XmlString: lcSqlStatement);
                // lotrans is still null if the exception came before BeginTransaction, for example
                // from ReadXml, so the check prevents a second exception here.
                if (lotrans != null)
                {
                    lotrans.Rollback();
                }
                // The connection is closed on failure, so a caller that retries must reopen gcConn
                // first.
                if ((loLdcommon.gcConn.State == ConnectionState.Open))
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
        }
    }
}
