/*
 * Turns a POA benefits XML export into one or more text instruction outputs and returns a table
 * listing each output it created with EXECUTED set to 0. The layout is chosen by testing the spice
 * flag, the depository pair, the POA pocket id and the direct-export flag in a fixed order, and
 * the first test that matches wins. Before writing, it checks the shared Oracle connection, the
 * process bitness, the XML and its rows, and an optional Chilkat certificate, then loads the slip
 * book through getslipbook and totals the non-zero volumes. Several layouts take their instruction
 * number from a General DP Book row and commit an advanced lastdot before any line is written.
 * Status and errors go back through loLdcommon.gcErrormessage and gcWarningmessage. Any failure
 * returns null and closes the shared connection.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Chilkat;
using Oracle.ManagedDataAccess.Client;

namespace Poatoobligation
{
    public partial class poainstructions: BLL.BllDisposable
    {

        /// <summary>
        /// Builds the POA benefits outputs for one settlement and returns loGenbenbook (NAMEOFFILE,
        /// EXECUTED) on success, or null on failure with the reason in loLdcommon.gcErrormessage.
        /// The integer flags tnSpicePoa, tnDirectexport, tnNsdledpm, tnPrefixformat and
        /// tnPhysicaltransfer are only ever compared with 1 or 0. tcPoadepository, tcDepository and
        /// tcPoadpid pick the branch. If every XML row has a zero actualvolume, no output is
        /// created and an empty table is returned, and gcErrormessage still holds the text
        /// getslipbook left there. On success the connection is not closed here.
        /// </summary>
        public DataTable Poatobenexport(String tcCertificateSubject, Ldcommon.ldclasslibrary loLdcommon, LdAddon.ldclasslibrary loLdAddon, String tcDpid, String tcDepository, String tcPoadepository, string tcPoaXmlfile, DateTime tdExecutiondate, string tcExchangecode, string tcBooktype, string tcBooktypecode, int tnSettlement, string tcExchangeOperation, int tnSpicePoa, long tnChequeno, string tcPoadpid, int tnDirectexport, int tnNsdledpm, string tcDpcode, int tnSettlementPocket, string tcFilepath, string tcReasoncode, string tcReasondesc, int tnPhysicaltransfer, int tnPrefixformat, string tcPrefix, string tcPoadpcode)
        {
            // One command object serves every branch that advances lastdot; each use sets
            // CommandText afresh and clears Parameters, so nothing carries over between uses.
            OracleCommand moCommand = loLdcommon.gcConn.CreateCommand();
            // Holds a transaction only between BeginTransaction and Commit, and is set back to
            // null right after Commit, so the catch block rolls back only a counter update that
            // has not yet been committed.
            OracleTransaction moTrans = null;
            // Filled from the POA XML. Each row is one security line, and the branches read
            // columns such as actualvolume, pendingholding, benpocket, accode, scripcode and boid
            // from it.
            DataTable loTable = new DataTable();
            // The result table. Every branch appends one row per output it opens, with EXECUTED
            // set to 0, and an early failure after an output is opened still returns null rather
            // than this table.
            DataTable loGenbenbook = new DataTable();
            // loStream is the main output writer. loStream1 is used only by the
            // unknown-share-pocket layout for its second output, and the catch block closes
            // whichever of the two is set.
            StreamWriter loStream = default(StreamWriter);
            StreamWriter loStream1 = default(StreamWriter);
            // Serial number of the next detail line in most layouts. It starts at 1, so a value
            // still equal to 1 after the row loop means no detail line was written and the trailer
            // is skipped.
            int lnFilecounter;
            string lcSql;
            string lcPath;
            string lcPlanpath;
            string lcDepository;
            string lcPct;
            string lcFile;
            string lcFile1;
            DataRow loRow;
            int lnRecordserial;
            string lcDirect;
            // Carries tnChequeno into each detail reference. The early-payin and
            // unknown-share-pocket layouts add one to it every 99 detail lines, so each group of
            // 99 gets its own number.
            long lnCounter;
            string lcQuantity;
            int lnPocounter;
            int lnTempcounter;
            // Instruction number stamped into headers and details. Most DP-book branches compute
            // it as lastupdateno plus lastdot read from the slip book row.
            long lnInstructno;
            long lnTransac;
            // Running total of non-zero actualvolume values, multiplied by crilotsize for one
            // exchange operation. Trailers and headers use it as the batch quantity.
            double lnComposedqty;
            string date;
            string tcExecutionDate;
            string lcDimatdate;
            string lcReasondesc;
            DataTable loExchangebook;
            DataTable loBenbook;
            string lcFinyear;
            string lcTransdate;
            string lcEreqno;
            string lcErecord;
            string lcSerial;
            string lcVCounter;
            string lcDpbenpocket;
            string temfilename;
            DataRow AddRows;
            // Line index within the current unknown-share-pocket pair. It feeds the per-line EXC
            // request number and restarts at 1 whenever a new pair is opened.
            int lnLinecounter;

            // All work runs inside one try. Any exception, including argument errors from
            // Substring on short inputs, ends in the catch block, which logs the error, closes
            // writers and the connection, and returns null.
            try
            {
                // The connection is expected to be open on entry. Here it is not closed, because
                // it is not in the Open state.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database Connection problem.";
                    return null;
                }
                // On a 64-bit OS the process must also be 64-bit. A 32-bit OS passes this check
                // unchanged.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "The Execution of this option , Require a 64 Bit Oracle Client ";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // The XML path must exist before ReadXml is called; otherwise the method stops
                // here with a message that includes the path.
                if (!File.Exists(tcPoaXmlfile))
                {
                    loLdcommon.gcErrormessage = "POA Xml file is Does not exist, or does not Contains executable instructions. File Path : " + tcPoaXmlfile + " Unable to process the file........";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // ReadXml infers the columns from the XML content, so every column name read later
                // must appear in the export or the access throws and the catch block handles it.
                loTable.ReadXml(tcPoaXmlfile);
                // An XML with no rows is treated as an empty or invalid poll, and no output is
                // produced.
                if (loTable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Polling completed but unable to find any exchange Benefits records, or POA Xml file Contains invalid data. ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                lcSql = string.Empty;

                lcSql = "Select instructno, lastdot, receipt_pctexchangecode, receipt_pctyear, lastpocket ";
                lcSql += "  from fw2_gencertbook ";
                lcSql += "  where type='E' ";
                lcSql += " and stock_code='N' ";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(new DataTable());
                // Only these two columns make up the result. Callers get the full path of each
                // output and an EXECUTED flag that this method always sets to 0.
                loGenbenbook.Columns.Add("NAMEOFFILE", typeof(string));
                loGenbenbook.Columns.Add("EXECUTED", typeof(int));
                lcPath = string.Empty;
                // The base folder is created from tcFilepath as given. A blank tcFilepath falls
                // back to the user's temp folder as the root of all output paths.
                loLdcommon.Createdirectory(tcFilepath);
                if ((tcFilepath.Trim() == ""))
                {

                    lcPath = Path.GetTempPath();
                }
                else
                {
                    lcPath = tcFilepath.Trim();
                }
                lcDepository = string.Empty;
                lcPct = string.Empty;
                tcExecutionDate = string.Empty;
                date = string.Empty;
                lcDimatdate = string.Empty;
                lnRecordserial = 0;
                lnComposedqty = 0;
                lnFilecounter = 0;
                loRow = null;
                lnInstructno = 0;
                lcDpbenpocket = string.Empty;
                lcFile1 = string.Empty;
                lnCounter = 0;
                lcQuantity = string.Empty;
                temfilename = string.Empty;
                lcFile = string.Empty;
                lnPocounter = 0;
                lnTempcounter = 0;
                lnTransac = 0;
                lcEreqno = string.Empty;
                lcErecord = string.Empty;
                lcSerial = string.Empty;
                loBenbook = null;
                lcFinyear = string.Empty;
                lcTransdate = string.Empty;
                lcPlanpath = string.Empty;
                lcVCounter = string.Empty;
                lcDirect = string.Empty;
                lcReasondesc = string.Empty;

                // lcDirect is used only in the wide CDSL detail lines, where it is one of two
                // book-type codes depending on whether tnPhysicaltransfer is 1.
                lcDirect = tnPhysicaltransfer == 1 ? Constants.BookType_demat : Constants.BookType_Demat_NSDL;
                // PadRight only lengthens, so a reason text over 22 characters is written at its
                // full length and shifts every later field of the wide CDSL detail line.
                lcReasondesc = tcReasondesc.PadRight(22, ' ');
                // The certificate checks run only when a subject is supplied. A blank subject
                // skips all of them and export continues without certificate validation.
                if (!string.IsNullOrWhiteSpace(tcCertificateSubject))
                {
                    if (string.IsNullOrWhiteSpace(tcCertificateSubject.Trim()))
                    {
                        loLdcommon.gcErrormessage = "Certificate Subject Name Not Found...Unable to proceed further...";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    // The Chilkat component must be unlocked with loLdcommon.gcChilkatkey before
                    // its certificate calls are used here.
                    Crypt2 loCrypt = new Crypt2();
                    if (loCrypt.UnlockComponent(loLdcommon.gcChilkatkey) == false)
                    {
                        loLdcommon.gcErrormessage = "Chilkat Failed to Browse the certificate....";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    Cert loCert;
                    loCert = new Cert();
                    // Looks up the certificate by its common name. If no matching certificate can
                    // be loaded, the method stops.
                    if (loCert.LoadByCommonName(tcCertificateSubject) == false)
                    {
                        loLdcommon.gcErrormessage = "Failed to load the Digital Certificate... Pls check your Digital Signature Certificate, " + tcCertificateSubject;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    // An already expired certificate stops the export.
                    if (loCert.Expired == true)
                    {
                        loLdcommon.gcErrormessage = "Certificate Expired....";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                    // A certificate within 60 days of its valid-to date only sets a warning and
                    // the export continues. For example, a certificate valid to day D starts
                    // warning on day D minus 60.
                    DateTime expirydate = Convert.ToDateTime(loCert.GetValidToDt());
                    if (expirydate.AddDays(-60) <= DateTime.Now)
                    {
                        loLdcommon.gcWarningmessage = "Your Certificate is expiring  on  " + expirydate.ToString("dd/MM/yyyy");
                    }

                }

                lcDepository = tcDepository;
                lcPct = tcPoadepository;
                // A zero cheque or payout number is accepted; only negatives are rejected. The
                // number is written into the reference fields of the detail lines.
                if (tnChequeno < 0)
                {
                    loLdcommon.gcErrormessage = "Cheque/Payout number Is invalid.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // Three renderings of the execution date are used: tcExecutionDate as dd/MM/yyyy,
                // date as dd-MMM-yyyy and lcDimatdate as ddMMM. MMM takes the month abbreviation
                // from the current culture.
                tcExecutionDate = tdExecutiondate.ToString("dd/MM/yyyy");
                date = tdExecutiondate.ToString("dd-MMM-yyyy");
                lcDimatdate = tdExecutiondate.ToString("ddMMM");
                // Loads the slip book whose row supplies lastupdateno and lastdot for the DP-book
                // branches. getslipbook also reports its outcome through gcErrormessage.
                loExchangebook = loLdAddon.getslipbook(1, 1, "", Constants.BookType_Demand_Draft, Constants.BookType_Demand_Draft, loLdcommon);
                // The method goes on only if gcErrormessage starts with "73" after getslipbook.
                // Any other text returns null and keeps getslipbook's message. A message shorter
                // than two characters makes Substring throw, which the catch block handles.
                if ((loLdcommon.gcErrormessage.Substring(0, 2) !="73"))
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // The four key columns are set so that Rows.Find below can look up a row by
                // expcode, character, exchange_pctyear and exchange_pctexchangecode, in that
                // order.
                loExchangebook.PrimaryKey = new DataColumn[] { loExchangebook.Columns["expcode"], loExchangebook.Columns["character"], loExchangebook.Columns["exchange_pctyear"], loExchangebook.Columns["exchange_pctexchangecode"] };
                lnRecordserial = 0;
                lnComposedqty = 0;
                // First pass over the rows: counts the lines with a non-zero volume into
                // lnRecordserial and sums their quantities. Negative volumes are counted here too;
                // each branch's row loop rejects them later.
                for (int i = 0; i <= loTable.Rows.Count - 1; i++)
                {
                    double lnVolume = Convert.ToDouble(loTable.Rows[i]["actualvolume"]);
                    if ((lnVolume != 0))
                    {
                        // For this exchange operation the quantity is volume times lot size. For
                        // example, rows with volumes 10 and 5 and a crilotsize of 100 add up to
                        // 1500. For any other operation they add up to 15.
                        if ((Convert.ToString(tcExchangeOperation) == Constants.BookType_demat_NSDL))
                        {
                            lnComposedqty = lnComposedqty + (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) * Convert.ToDouble(loTable.Rows[i]["crilotsize"]));
                        }
                        else
                        {
                            lnComposedqty = lnComposedqty + Convert.ToDouble(loTable.Rows[i]["actualvolume"]);
                        }
                        lnRecordserial += 1;
                    }
                }
                // With no non-zero rows, no branch runs and the empty loGenbenbook is returned.
                if ((lnRecordserial != 0))
                {
                    // Spice POA layout: a header starting with "*", one BEN line per non-zero row,
                    // then a TRP trailer and a closing "*". This test comes first, so it applies
                    // whatever the depository flags are.
                    if ((tnSpicePoa == 1))
                    {
                        lnInstructno = 1;
                        // Looks up the slip book row for this exchange code with character CDSL,
                        // an empty pct year and pct exchange code 1. If no such row exists, no
                        // number can be issued and the method stops.
                        loRow = loExchangebook.Rows.Find(new object[] { tcExchangecode, Constants.CDSL, "", 1 });
                        if ((loRow == null))
                        {
                            loLdcommon.gcErrormessage = "Problem occurred while writing POA benefits. Unable to get a lastupdatedot from General DP Book..";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                        // The new instruction number is lastupdateno plus the current lastdot, and
                        // lastdot is then advanced by one. For example, lastupdateno 5000 and
                        // lastdot 12 give instruction 5012 and store 13.
                        lnInstructno = Convert.ToInt32(loRow["lastupdateno"]) + Convert.ToInt32(loRow["lastdot"]);
                        loRow["lastdot"] = Convert.ToInt32(loRow["lastdot"]) + 1;
                        // The advanced lastdot is written back under its own short transaction,
                        // and the row is matched by pct exchange code, expcode and pct year. The
                        // coalesce lets a null pct year match an empty one.
                        moCommand.CommandType = CommandType.Text;
                        moTrans = loLdcommon.gcConn.BeginTransaction();
                        moCommand.Transaction = moTrans;
                        moCommand.CommandText = "Update RSCORPORATION.SFS_EXCHANGEBOOK set ";
                        moCommand.CommandText += " lastdot = :LASTDOT, lastupdatedon=:FIRMNUMBER ";
                        moCommand.CommandText += "  Where exchange_pctexchangecode = :CODE and coalesce(exchange_pctyear, ' ') = coalesce(:EXCHCODE, ' ') and expcode = :EXPCODE";
                        // OracleCommand binds parameters by position unless BindByName is set.
                        // These Add calls therefore have to stay in the same order as the
                        // placeholders in the text.
                        moCommand.Parameters.Clear();
                        moCommand.Parameters.Add(":LASTDOT", Convert.ToDouble(loRow["lastdot"]));
                        moCommand.Parameters.Add(":FIRMNUMBER", loLdcommon.gcFirmnumber);
                        moCommand.Parameters.Add(":CODE", Convert.ToDouble(loRow["exchange_pctexchangecode"]));
                        moCommand.Parameters.Add(":EXCHCODE", Convert.ToString(loRow["exchange_pctyear"]));
                        moCommand.Parameters.Add(":EXPCODE", Convert.ToString(loRow["expcode"]));
                        moCommand.ExecuteNonQuery();
                        // The counter is committed before any output line is written, so a later
                        // failure in this run still leaves lastdot advanced and the next run uses
                        // the following number.
                        moTrans.Commit(); moTrans = null;
                        // Output goes under root, exchange code, book type and settlement, with a
                        // random name. StreamWriter does not create missing folders, so an absent
                        // folder throws here.
                        lcFile1 = lcPath + "\\" + tcExchangecode.Trim() + "\\" + tcBooktype.Trim() + "\\" + tnSettlement.ToString().Trim() + "\\" + System.IO.Path.GetRandomFileName() + ".txt";
                        loStream = new StreamWriter(lcFile1);
                        // The output is registered as soon as it is opened, so it is listed even
                        // if only the header ends up in it.
                        AddRows = loGenbenbook.NewRow();
                        AddRows["NAMEOFFILE"] = lcFile1;
                        AddRows["EXECUTED"] = 0;
                        loGenbenbook.Rows.Add(AddRows);
                        lnFilecounter = 1;
                        loStream.WriteLine("*");
                        // Header layout: instruction number zero-padded to 7, "BEN", the first
                        // row's exchange code in upper case, and the record count zero-padded to
                        // 5. For example, instruction 5012 with 3 records gives 0005012BEN…00003.
                        loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(7, '0') + "BEN" + Convert.ToString(loTable.Rows[0]["exchangecode"]).Trim().ToUpper() + lnRecordserial.ToString().Trim().PadLeft(5, '0') + "                                     ");

                        for (int i = 0; i <= loTable.Rows.Count - 1; i++)
                        {
                            // A negative volume aborts the run. The output written so far stays on
                            // disk and is not returned, and in this branch the lastdot update has
                            // already been committed.
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) < 0)
                            {
                                loLdcommon.gcErrormessage = "POA Benefits File Cannot contain -ve quantity. unable to proceed further";
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            // The requested volume may not exceed the absolute pending holding.
                            // For example, a volume of 50 against a pendingholding of -40 fails
                            // because 50 > 40. The message quotes the pendingvolume column, not
                            // pendingholding.
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) > Math.Abs(Convert.ToDouble(loTable.Rows[i]["pendingholding"])))
                            {
                                loLdcommon.gcErrormessage = "As per our records Pending volume for a security " + Convert.ToString(loTable.Rows[i]["dpexchangecode"]).Trim() + ", is " + Convert.ToString(loTable.Rows[i]["pendingvolume"]).Trim();
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if ((Convert.ToDouble(loTable.Rows[i]["actualvolume"]) != 0))
                            {
                                lcDpbenpocket = Convert.ToString(loTable.Rows[i]["benpocket"]);
                                // Only this layout insists on a beneficiary pocket. A blank
                                // benpocket aborts the run and names the security from scripname.
                                if (string.IsNullOrWhiteSpace(lcDpbenpocket))
                                {
                                    loLdcommon.gcErrormessage = "Transfer charges / bearer information not found " + Convert.ToString(loTable.Rows[i]["scripname"]).Trim();
                                    loStream.Close();
                                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                                    {
                                        loLdcommon.gcConn.Close();
                                    }
                                    return null;
                                }
                                lnCounter = tnChequeno;
                                // Quantities are written in thousandths with no decimal point: a
                                // volume of 12.5 becomes 12500, left-padded with zeros to 15
                                // characters. A volume with more than three decimals keeps a
                                // fractional part in the text.
                                lcQuantity = (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) * 1000).ToString().Trim();
                                lcQuantity = lcQuantity.PadLeft(15, '0');
                                // The detail line carries the per-line serial lnFilecounter, so
                                // the first non-zero row is 00001. The cheque number goes into the
                                // 20-character reference field, left-aligned.
                                loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(7, '0') + "BEN" + lnFilecounter.ToString().Trim().PadLeft(5, '0') + "        " + Constants.BookType_Demand_Draft.PadLeft(7, ' ') + lcDpbenpocket.Trim().PadRight(12, ' ') + lcQuantity + Convert.ToString(0).PadLeft(2, '0') + Convert.ToString(0).PadLeft(7, '0') + date + tcPoadpid.Trim().ToUpper() + Convert.ToString(loTable.Rows[i]["accode"]).Trim() + Constants.BookType_Demand_Draft.PadLeft(8, ' ') + Constants.BookType_Demand_Draft.PadLeft(1, ' ') + lnCounter.ToString().Trim().PadRight(20, ' ') + Constants.BookType_Demand_Draft.PadLeft(30, ' '));
                                lnFilecounter += 1;
                            }
                        }
                        // A trailer is written only if at least one detail line was written. Its
                        // quantity is lnComposedqty in thousandths, placed after 120 zeros and
                        // repeated at the end.
                        if ((lnFilecounter != 1))
                        {
                            lcQuantity = (lnComposedqty * 1000).ToString().Trim();
                            lcQuantity = lcQuantity.PadLeft(15, '0');
                            loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(7, '0') + "TRP" + Convert.ToString(0).PadLeft(120, '0') + lcQuantity + Convert.ToString(0).PadLeft(90, '0') + Constants.BookType_Demand_Draft.PadLeft(7, ' ') + lcQuantity);
                            loStream.WriteLine("*");
                            loStream.Close();
                            // This message is replaced by the common "Polling completed." status
                            // further down once the branch finishes.
                            loLdcommon.gcErrormessage = "POA Benefits file UC_BEN.txt written, but The Lastdot value has already been updated in CORP's General DP Book... SO NEXT TIME WHEN YOU WILL TRY TO CREATE THE File, IT WILL CREATE THE INSTRUCTIONS WITH NEXT LASTDOT SERIALS...";
                        }
                    }
                    else if ((lcPct == Constants.CDSL) & (lcDepository == Constants.CDSL) & (tnDirectexport == 1))
                    {
                        // CDSL-to-CDSL direct layout: a BENDP header, one BEN detail per non-zero
                        // row and a TRPDP trailer. The instruction number comes from the slip book
                        // in the same way as in the spice layout.
                        lnInstructno = 1;
                        loRow = loExchangebook.Rows.Find(new object[] { tcExchangecode, Constants.CDSL, "", 1 });
                        if ((loRow == null))
                        {
                            loLdcommon.gcErrormessage = "Problem occurred while writing POA benefits. Unable to get a lastupdatedot from General DP Book..";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                        lnInstructno = Convert.ToInt32(loRow["lastupdateno"]) + Convert.ToInt32(loRow["lastdot"]);
                        loRow["lastdot"] = Convert.ToInt32(loRow["lastdot"]) + 1;
                        moCommand.CommandType = CommandType.Text;
                        moTrans = loLdcommon.gcConn.BeginTransaction();
                        moCommand.Transaction = moTrans;
                        moCommand.CommandText = "Update RSCORPORATION.SFS_EXCHANGEBOOK set ";
                        moCommand.CommandText += " lastdot = :LASTDOT, lastupdatedon=:FIRMNUMBER ";
                        moCommand.CommandText += "  Where exchange_pctexchangecode = :CODE and coalesce(exchange_pctyear, ' ') = coalesce(:EXCHCODE, ' ') and expcode = :EXPCODE";
                        moCommand.Parameters.Clear();
                        moCommand.Parameters.Add(":LASTDOT", Convert.ToDouble(loRow["lastdot"]));
                        moCommand.Parameters.Add(":FIRMNUMBER", loLdcommon.gcFirmnumber);
                        moCommand.Parameters.Add(":CODE", Convert.ToDouble(loRow["exchange_pctexchangecode"]));
                        moCommand.Parameters.Add(":EXCHCODE", Convert.ToString(loRow["exchange_pctyear"]));
                        moCommand.Parameters.Add(":EXPCODE", Convert.ToString(loRow["expcode"]));
                        moCommand.ExecuteNonQuery();
                        moTrans.Commit(); moTrans = null;
                        lcFile1 = lcPath + "\\" + tcExchangecode.Trim() + "\\" + tcBooktype.Trim() + "\\" + Convert.ToString(tnSettlement) + "\\" + System.IO.Path.GetRandomFileName() + ".txt";
                        loStream = new StreamWriter(lcFile1);
                        AddRows = loGenbenbook.NewRow();
                        AddRows["NAMEOFFILE"] = lcFile1;
                        AddRows["EXECUTED"] = 0;
                        loGenbenbook.Rows.Add(AddRows);
                        lnFilecounter = 1;
                        // tnNsdledpm selects the wider variant, which has 8-digit instruction
                        // numbers, 6-digit counts and a Slipbookending marker in place of the
                        // literal 00001. The narrow variant uses 7 and 5 digits.
                        if ((tnNsdledpm == 1))
                        {
                            loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(8, '0') + "BENDP" + tcDpid.Trim().ToUpper() + Constants.Slipbookending + lnRecordserial.ToString().Trim().PadLeft(6, '0') + date + Constants.BookType_Demand_Draft.PadLeft(10, ' '));
                        }
                        else
                        {
                            loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(7, '0') + "BENDP" + tcDpid.Trim().ToUpper() + "00001" + lnRecordserial.ToString().Trim().PadLeft(5, '0') + date + Constants.BookType_Demand_Draft.PadLeft(10, ' '));
                        }
                        for (int i = 0; i <= loTable.Rows.Count - 1; i++)
                        {
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) < 0)
                            {
                                loLdcommon.gcErrormessage = "POA Benefits File Cannot contain -ve quantity. unable to proceed further";
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) > Math.Abs(Convert.ToDouble(loTable.Rows[i]["pendingholding"])))
                            {
                                loLdcommon.gcErrormessage = "As per our records Pending volume for a security " + Convert.ToString(loTable.Rows[i]["dpexchangecode"]).Trim() + ", is " + Convert.ToString(loTable.Rows[i]["pendingvolume"]).Trim();
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if ((Convert.ToDouble(loTable.Rows[i]["actualvolume"]) != 0))
                            {
                                lcDpbenpocket = Convert.ToString(loTable.Rows[i]["benpocket"]);
                                // The wide detail and trailer widths follow tnNsdledpm here as
                                // well: quantities are padded to 18 instead of 15.
                                if ((tnNsdledpm == 1))
                                {
                                    lnCounter = tnChequeno;
                                    lcQuantity = (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) * 1000).ToString().Trim();
                                    lcQuantity = lcQuantity.PadLeft(18, '0');
                                    // Wide detail line. It carries the cheque number padded to 8
                                    // after a 4-character prefix, old or new prefix format by
                                    // tnPrefixformat, lcDirect, the account code padded to 8, and
                                    // the row's transfercharges or, when those are blank,
                                    // tcPoadpcode padded to 8. When tcPrefix is not blank, the
                                    // record count padded to 6 is added.
                                    loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(8, '0') + "BEN" + lnFilecounter.ToString().Trim().PadLeft(6, '0') + " " + tcPrefix.Trim().PadRight(4, ' ') + tnChequeno.ToString().Trim().PadLeft(8, '0') + (tnPrefixformat == 0 ? Constants.Prefixformat_old : Constants.Prefixformat_new) + lcDirect + Convert.ToString(loTable.Rows[i]["accode"]).Trim().PadLeft(8, '0') + lcDpbenpocket.Trim().PadRight(12, ' ') + lcQuantity + Constants.BookType_Physical + (String.IsNullOrEmpty(Convert.ToString(loTable.Rows[i]["transfercharges"]).Trim()) ? tcPoadpcode.Trim().PadRight(8, ' ') : Convert.ToString(loTable.Rows[i]["transfercharges"]).Trim()) + Convert.ToString(0) + Convert.ToString(0).PadLeft(2, '0') + Convert.ToString(0).PadLeft(7, '0') + (!String.IsNullOrWhiteSpace(tcPrefix) ? Convert.ToString(lnRecordserial).Trim().PadLeft(6, '0') + Constants.BookType_Demand_Draft : Constants.BookType_Demand_Draft.PadLeft(7, ' ')) + date + Constants.BookType_Demand_Draft.PadLeft(4, ' ') + tcReasoncode.PadLeft(2, '0') + tcDpid.Trim().ToUpper() + tcDpcode.Trim().ToUpper() + "BENPC" + Constants.BookType_Demand_Draft.PadLeft(8, ' ') + Constants.BookType_Demand_Draft.PadLeft(17, ' ') + (tcPrefix.Trim().PadRight(4, ' ') + lnCounter.ToString().Trim()).PadRight(35, ' ') + Convert.ToString(0).PadLeft(50, '0') + Constants.BookType_Demand_Draft.PadLeft(50, ' ') + lcReasondesc + Constants.BookType_Demand_Draft.PadLeft(12, ' ') + Constants.BookType_Unused + Constants.BookType_Demand_Draft.PadLeft(24, ' ') + Constants.BookType_Demand_Draft.PadLeft(400, ' '));
                                }
                                else
                                {
                                    lnCounter = tnChequeno;
                                    lcQuantity = (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) * 1000).ToString().Trim();
                                    lcQuantity = lcQuantity.PadLeft(15, '0');
                                    // Narrow detail line. It has the same serial and quantity
                                    // fields, and the cheque number goes into a 20-character
                                    // reference field followed by 35 zeros.
                                    loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(7, '0') + "BEN" + lnFilecounter.ToString().Trim().PadLeft(5, '0') + " " + Constants.BookType_Demand_Draft.PadLeft(7, ' ') + Convert.ToString(loTable.Rows[i]["accode"]).Trim().PadLeft(8, '0') + lcDpbenpocket.Trim().PadRight(12, ' ') + lcQuantity + Constants.BookType_Demand_Draft.PadLeft(10, ' ') + Convert.ToString(0).PadLeft(2, '0') + Convert.ToString(0).PadLeft(7, '0') + date + Constants.BookType_Demand_Draft.PadLeft(6, ' ') + tcDpid.Trim().ToUpper() + tcDpcode.Trim().ToUpper() + "BENPC" + Constants.BookType_Demand_Draft.PadLeft(8, ' ') + Constants.BookType_Demand_Draft.PadLeft(9, ' ') + lnCounter.ToString().Trim().PadRight(20, ' ') + Convert.ToString(0).PadLeft(35, '0') + Constants.BookType_Demand_Draft.PadLeft(73, ' '));
                                }
                                lnFilecounter += 1;
                            }
                        }
                        // The trailer quantity sits in the fourth numeric block here: three zero
                        // blocks come before it, and it is repeated at the end of the line.
                        if ((lnFilecounter != 1))
                        {
                            if ((tnNsdledpm == 1))
                            {
                                lcQuantity = (lnComposedqty * 1000).ToString().Trim();
                                lcQuantity = lcQuantity.PadLeft(18, '0');
                                loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(8, '0') + "TRPDP" + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(15, '0') + lcQuantity + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(90, '0') + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(36, '0') + Convert.ToString(0).PadLeft(90, '0') + Convert.ToString(0).PadLeft(54, '0') + Constants.BookType_Demand_Draft.PadLeft(30, ' ') + lcQuantity);
                            }
                            else
                            {
                                lcQuantity = (lnComposedqty * 1000).ToString().Trim();
                                lcQuantity = lcQuantity.PadLeft(15, '0');
                                loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(7, '0') + "TRPDP" + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(15, '0') + lcQuantity + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(75, '0') + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(120, '0') + Convert.ToString(0).PadLeft(270, '0') + Constants.BookType_Demand_Draft.PadLeft(30, ' ') + lcQuantity);
                            }
                        }
                        // This branch closes its own writer. The common close further down closes
                        // the same writer again, and StreamWriter allows that.
                        if ((loStream != null))
                        {
                            loStream.Close();
                        }
                        loLdcommon.gcErrormessage = "Polling completed";
                    }
                    else if ((lcPct == Constants.CDSL) & (lcDepository == Constants.NSDL))
                    {
                        // CDSL POA over an NSDL depository. It has the same numbering and header
                        // and detail shapes as the CDSL direct layout, but tcPoadpid replaces
                        // tcDpid in the header, and the details add the record count and tcPoadpid
                        // after BENPC.
                        lnInstructno = 1;
                        loRow = loExchangebook.Rows.Find(new object[] { tcExchangecode, Constants.CDSL, "", 1 });
                        if ((loRow == null))
                        {
                            loLdcommon.gcErrormessage = "Problem occurred while writing POA benefits. Unable to get a lastupdatedot from General DP Book..";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                        lnInstructno = Convert.ToInt32(loRow["lastupdateno"]) + Convert.ToInt32(loRow["lastdot"]);
                        loRow["lastdot"] = Convert.ToInt32(loRow["lastdot"]) + 1;
                        moCommand.CommandType = CommandType.Text;
                        moTrans = loLdcommon.gcConn.BeginTransaction();
                        moCommand.Transaction = moTrans;
                        moCommand.CommandText = "Update RSCORPORATION.SFS_EXCHANGEBOOK set ";
                        moCommand.CommandText += " lastdot = :LASTDOT, lastupdatedon=:FIRMNUMBER ";
                        moCommand.CommandText += "  Where exchange_pctexchangecode = :CODE and coalesce(exchange_pctyear, ' ') = coalesce(:EXCHCODE, ' ') and expcode = :EXPCODE";
                        moCommand.Parameters.Clear();
                        moCommand.Parameters.Add(":LASTDOT", Convert.ToDouble(loRow["lastdot"]));
                        moCommand.Parameters.Add(":FIRMNUMBER", loLdcommon.gcFirmnumber);
                        moCommand.Parameters.Add(":CODE", Convert.ToDouble(loRow["exchange_pctexchangecode"]));
                        moCommand.Parameters.Add(":EXCHCODE", Convert.ToString(loRow["exchange_pctyear"]));
                        moCommand.Parameters.Add(":EXPCODE", Convert.ToString(loRow["expcode"]));
                        moCommand.ExecuteNonQuery();
                        moTrans.Commit(); moTrans = null;
                        lcFile1 = lcPath + "\\" + tcExchangecode.Trim() + "\\" + tcBooktype.Trim() + "\\" + tnSettlement.ToString() + "\\" + System.IO.Path.GetRandomFileName() + ".txt";
                        loStream = new StreamWriter(lcFile1);
                        AddRows = loGenbenbook.NewRow();
                        AddRows["NAMEOFFILE"] = lcFile1;
                        AddRows["EXECUTED"] = 0;
                        loGenbenbook.Rows.Add(AddRows);
                        lnFilecounter = 1;
                        if ((tnNsdledpm == 1))
                        {
                            // The header names the POA DP id (tcPoadpid) rather than the client DP
                            // id.
                            loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(8, '0') + "BENDP" + tcPoadpid.Trim().ToUpper() + Constants.Slipbookending + lnRecordserial.ToString().Trim().PadLeft(6, '0') + date + Constants.BookType_Demand_Draft.PadLeft(10, ' '));
                        }
                        else
                        {
                            loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(7, '0') + "BENDP" + tcPoadpid.Trim().ToUpper() + "00001" + lnRecordserial.ToString().Trim().PadLeft(5, '0') + date + Constants.BookType_Demand_Draft.PadLeft(10, ' '));
                        }
                        for (int i = 0; i <= loTable.Rows.Count - 1; i++)
                        {
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) < 0)
                            {
                                loLdcommon.gcErrormessage = "POA Benefits File Cannot contain -ve quantity. unable to proceed further";
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) > Math.Abs(Convert.ToDouble(loTable.Rows[i]["pendingholding"])))
                            {
                                loLdcommon.gcErrormessage = "As per our records Pending volume for a security " + Convert.ToString(loTable.Rows[i]["dpexchangecode"]).Trim() + ", is " + Convert.ToString(loTable.Rows[i]["pendingvolume"]).Trim();
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if ((Convert.ToDouble(loTable.Rows[i]["actualvolume"]) != 0))
                            {
                                lcDpbenpocket = Convert.ToString(loTable.Rows[i]["benpocket"]);
                                if ((tnNsdledpm == 1))
                                {
                                    lnCounter = tnChequeno;
                                    lcQuantity = (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) * 1000).ToString().Trim();
                                    lcQuantity = lcQuantity.PadLeft(18, '0');
                                    // Wide detail for this pair. After the quantity it writes the
                                    // BookType_demat code with a blank 8-character field rather
                                    // than transfer charges, and it puts the record count padded
                                    // to 6 before the date.
                                    loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(8, '0') + "BEN" + lnFilecounter.ToString().Trim().PadLeft(6, '0') + " " + tcPrefix.Trim().PadRight(4, ' ') + tnChequeno.ToString().Trim().PadLeft(8, '0') + (tnPrefixformat == 0 ? Constants.Prefixformat_old : Constants.Prefixformat_new) + lcDirect + Convert.ToString(loTable.Rows[i]["accode"]).Trim().PadLeft(8, '0') + lcDpbenpocket.Trim().PadRight(12, ' ') + lcQuantity + Constants.BookType_demat + Constants.BookType_Demand_Draft.PadLeft(8, ' ') + Convert.ToString(0) + Convert.ToString(0).PadLeft(2, '0') + Convert.ToString(0).PadLeft(7, '0') + lnRecordserial.ToString().PadLeft(6, '0') + Constants.BookType_Demand_Draft + date + tcReasoncode.Trim().PadLeft(2, '0') + Constants.BookType_Demand_Draft.PadLeft(4, ' ') + tcDpid.Trim().ToUpper() + tcDpcode.Trim().ToUpper() + "BENPC" + tcPoadpid.Trim().ToUpper() + Constants.BookType_Demand_Draft.PadLeft(17, ' ') + lnCounter.ToString().Trim().PadRight(35, ' ') + Convert.ToString(0).PadLeft(50, '0') + Constants.BookType_Demand_Draft.PadLeft(84, ' ') + Constants.BookType_Unused + Constants.BookType_Demand_Draft.PadLeft(24, ' '));
                                }
                                else
                                {
                                    lnCounter = tnChequeno;
                                    lcQuantity = (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) * 1000).ToString().Trim();
                                    lcQuantity = lcQuantity.PadLeft(15, '0');
                                    loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(7, '0') + "BEN" + lnFilecounter.ToString().Trim().PadLeft(5, '0') + " " + Constants.BookType_Demand_Draft.PadLeft(7, ' ') + Convert.ToString(loTable.Rows[i]["accode"]).Trim().PadLeft(8, '0') + lcDpbenpocket.Trim().PadRight(12, ' ') + lcQuantity + Constants.BookType_Demand_Draft.PadLeft(10, ' ') + Convert.ToString(0).PadLeft(2, '0') + Convert.ToString(0).PadLeft(7, '0') + lnRecordserial.ToString().PadLeft(6, '0') + Constants.BookType_Demand_Draft + date + Constants.BookType_Demand_Draft.PadLeft(6, ' ') + tcDpid.Trim().ToUpper() + tcDpcode.Trim().ToUpper() + "BENPC" + tcPoadpid.Trim().ToUpper() + Constants.BookType_Demand_Draft.PadLeft(9, ' ') + lnCounter.ToString().Trim().PadRight(20, ' ') + Convert.ToString(0).PadLeft(35, '0') + Constants.BookType_Demand_Draft.PadLeft(73, ' '));
                                }
                                lnFilecounter += 1;
                            }
                        }
                        if ((lnFilecounter != 1))
                        {
                            if ((tnNsdledpm == 1))
                            {
                                lcQuantity = (lnComposedqty * 1000).ToString().Trim();
                                lcQuantity = lcQuantity.PadLeft(18, '0');
                                // Unlike the CDSL direct trailer, the total quantity sits in the
                                // tenth block here, after nine zero blocks, and is repeated at the
                                // end of the line.
                                loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(8, '0') + "TRPDP" + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(18, '0') + Convert.ToString(0).PadLeft(90, '0') + Convert.ToString(0).PadLeft(18, '0') + lcQuantity + Convert.ToString(0).PadLeft(36, '0') + Convert.ToString(0).PadLeft(90, '0') + Convert.ToString(0).PadLeft(54, '0') + Convert.ToString(0).PadLeft(30, ' ') + lcQuantity);
                            }
                            else
                            {
                                lcQuantity = (lnComposedqty * 1000).ToString().Trim();
                                lcQuantity = lcQuantity.PadLeft(15, '0');
                                loStream.WriteLine(lnInstructno.ToString().Trim().PadLeft(7, '0') + "TRPDP" + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(15, '0') + Convert.ToString(0).PadLeft(75, '0') + Convert.ToString(0).PadLeft(15, '0') + lcQuantity + Convert.ToString(0).PadLeft(120, '0') + Convert.ToString(0).PadLeft(270, '0') + Convert.ToString(0).PadLeft(30, ' ') + lcQuantity);
                            }
                        }
                        if ((loStream != null))
                        {
                            loStream.Close();
                        }
                        loLdcommon.gcErrormessage = "Polling completed";
                    }
                    else if (tcPoadpid.Trim() == Constants.pocketid_EARLYPAYIN)
                    {
                        // Early pay-in layout: no slip book lookup or database update. It writes
                        // one header, then one line per non-zero row, grouped in lots of 99 under
                        // successive reference numbers.
                        lcFile1 = lcPath + "\\" + tcExchangecode.Trim() + "\\" + tcBooktype.Trim() + "\\" + tnSettlement.ToString().Trim() + "\\" + System.IO.Path.GetRandomFileName() + ".txt";
                        loStream = new StreamWriter(lcFile1);
                        AddRows = loGenbenbook.NewRow();
                        AddRows["NAMEOFFILE"] = lcFile1;
                        AddRows["EXECUTED"] = 0;
                        loGenbenbook.Rows.Add(AddRows);
                        lnFilecounter = 1;
                        // This layout uses the date as ddMMyyyy in both its header and its
                        // details, overwriting the dd/MM/yyyy form set earlier.
                        tcExecutionDate = tdExecutiondate.ToString("ddMMyyyy");
                        // Header: "00", the DP id, the record count padded to 8 and the date.
                        loStream.WriteLine(Convert.ToString(0).PadLeft(2, '0') + tcDpid.Trim() + lnRecordserial.ToString().Trim().PadLeft(8, '0') + tcExecutionDate);
                        lnCounter = tnChequeno;
                        for (int i = 0; i <= loTable.Rows.Count - 1; i++)
                        {
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) < 0)
                            {
                                loLdcommon.gcErrormessage = "POA Benefits File Cannot contain -ve quantity. unable to proceed further";
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) > Math.Abs(Convert.ToDouble(loTable.Rows[i]["pendingholding"])))
                            {
                                loLdcommon.gcErrormessage = "As per our records Pending volume for a security " + Convert.ToString(loTable.Rows[i]["dpexchangecode"]).Trim() + ", is " + Convert.ToString(loTable.Rows[i]["pendingvolume"]).Trim();
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if ((Convert.ToDouble(loTable.Rows[i]["actualvolume"]) != 0))
                            {
                                lcDpbenpocket = Convert.ToString(loTable.Rows[i]["benpocket"]);
                                lcQuantity = (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) * 1000).ToString().Trim();
                                lcQuantity = lcQuantity.PadLeft(15, '0');
                                // Each line starts with Slipbookending, then the current reference
                                // number in 12 characters and the two-digit line serial within
                                // that reference.
                                loStream.WriteLine(Constants.Slipbookending + lnCounter.ToString().Trim().PadRight(12, ' ') + lnFilecounter.ToString().Trim().PadLeft(2, '0') + Convert.ToString(0).PadLeft(7, '0') + Constants.BookType_Demand_Draft + Convert.ToString(0).PadLeft(2, '0') + Convert.ToString(loTable.Rows[i]["accode"]).Trim().PadLeft(8, '0') + tcPoadpid.Trim().ToUpper() + lcDpbenpocket.Trim().PadRight(12, ' ') + lcQuantity + tcExecutionDate);
                                lnFilecounter += 1;
                                // After 99 lines the serial wraps to 1 and the reference number
                                // goes up by one. For example, cheque 700 with 150 rows gives 99
                                // lines under 700 and 51 lines under 701.
                                if ((lnFilecounter == 100))
                                {
                                    lnFilecounter = 1;
                                    lnCounter = lnCounter + 1;
                                }
                            }
                        }
                        if ((loStream != null))
                        {
                            loStream.Close();
                        }
                        loLdcommon.gcErrormessage = "Polling completed";
                    }
                    else if ((tcPoadpid.Trim() == Constants.pocketid_UNKNOWNSHAREPOCKET1) | (tcPoadpid.Trim() == Constants.pocketid_UNKNOWNSHAREPOCKET2))
                    {
                        // Unknown share pocket layout: writes paired outputs, an ORG detail output
                        // (loStream) and an EXC summary output (loStream1), opening a new pair
                        // after every 99 detail lines.
                        lnInstructno = 1;
                        loRow = loExchangebook.Rows.Find(new object[] { tcExchangecode, Constants.CDSL, "", 1 });
                        if ((loRow == null))
                        {
                            loLdcommon.gcErrormessage = "Problem occurred while writing POA benefits. Unable to get a lastupdatedot from General DP Book..";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                        lnInstructno = Convert.ToInt32(loRow["lastupdateno"]) + Convert.ToInt32(loRow["lastdot"]);
                        // lastdot is advanced by one for each pair this run will open, using (n +
                        // 98) / 99 with integer division as a ceiling. For example, 150 records
                        // give 248 / 99 = 2, and 99 records give 1.
                        loRow["lastdot"] = Convert.ToInt32(loRow["lastdot"]) + (lnRecordserial + 98) / 99;
                        moCommand.CommandType = CommandType.Text;
                        moTrans = loLdcommon.gcConn.BeginTransaction();
                        moCommand.Transaction = moTrans;
                        moCommand.CommandText = "Update RSCORPORATION.SFS_EXCHANGEBOOK set ";
                        moCommand.CommandText += " lastdot = :LASTDOT, lastupdatedon=:FIRMNUMBER ";
                        moCommand.CommandText += "  Where exchange_pctexchangecode = :CODE and coalesce(exchange_pctyear, ' ') = coalesce(:EXCHCODE, ' ') and expcode = :EXPCODE";
                        moCommand.Parameters.Clear();
                        moCommand.Parameters.Add(":LASTDOT", Convert.ToDouble(loRow["lastdot"]));
                        moCommand.Parameters.Add(":FIRMNUMBER", loLdcommon.gcFirmnumber);
                        moCommand.Parameters.Add(":CODE", Convert.ToDouble(loRow["exchange_pctexchangecode"]));
                        moCommand.Parameters.Add(":EXCHCODE", Convert.ToString(loRow["exchange_pctyear"]));
                        moCommand.Parameters.Add(":EXPCODE", Convert.ToString(loRow["expcode"]));
                        moCommand.ExecuteNonQuery();
                        moTrans.Commit(); moTrans = null;
                        // The EXC output is opened and registered before the ORG output, so in
                        // loGenbenbook each pair appears summary first.
                        lcFile = lcPath + "\\" + tcExchangecode.Trim() + "\\" + tcBooktype.Trim() + "\\" + tnSettlement.ToString() + "\\" + System.IO.Path.GetRandomFileName() + ".txt";
                        loStream1 = new StreamWriter(lcFile);
                        AddRows = loGenbenbook.NewRow();
                        AddRows["NAMEOFFILE"] = lcFile;
                        AddRows["EXECUTED"] = 0;
                        loGenbenbook.Rows.Add(AddRows);
                        lnLinecounter = 1;
                        lcFile1 = lcPath + "\\" + tcExchangecode.Trim() + "\\" + tcBooktype.Trim() + "\\" + tnSettlement.ToString() + "\\" + System.IO.Path.GetRandomFileName() + ".txt";
                        loStream = new StreamWriter(lcFile1);
                        AddRows = loGenbenbook.NewRow();
                        AddRows["NAMEOFFILE"] = lcFile1;
                        AddRows["EXECUTED"] = 0;
                        loGenbenbook.Rows.Add(AddRows);
                        lnFilecounter = 1;
                        lnPocounter = 0;
                        // The count in each pair's headers is the number of records left, capped
                        // at 99. For 150 records the first pair says 99 and the second says 51.
                        lnTempcounter = lnRecordserial - lnPocounter;
                        lnTempcounter = lnTempcounter > 99 ? 99 : lnTempcounter;
                        // The headers of both outputs are dated with the current clock, not with
                        // the execution date.
                        loStream.WriteLine("01" + tcPoadpid.Trim().ToUpper() + tcDpid.Trim() + DateTime.Now.ToString("dd-MMM-yyyy") + lnInstructno.ToString().Trim().PadLeft(7, '0') + lnTempcounter.ToString().Trim().PadLeft(9, '0'));
                        // When tcPoadpid equals pocketid_UNKNOWNSHAREPOCKET2, the summary header
                        // carries BENU1 and U1; for the other pocket id it carries BENU2 and U2.
                        if (tcPoadpid.Trim() == Constants.pocketid_UNKNOWNSHAREPOCKET2)
                        {
                            loStream1.WriteLine(Constants.Slipbookending + DateTime.Now.ToString("dd-MMM-yyyy") + "BENU1" + lnTempcounter.ToString().Trim().PadLeft(9, '0') + "U1" + lnInstructno.ToString().Trim().PadLeft(7, '0'));
                        }
                        else
                        {
                            loStream1.WriteLine(Constants.Slipbookending + DateTime.Now.ToString("dd-MMM-yyyy") + "BENU2" + lnTempcounter.ToString().Trim().PadLeft(9, '0') + "U2" + lnInstructno.ToString().Trim().PadLeft(7, '0'));
                        }
                        lnCounter = tnChequeno;
                        for (int i = 0; i <= loTable.Rows.Count - 1; i++)
                        {
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) < 0)
                            {
                                loLdcommon.gcErrormessage = "POA Benefits File Cannot contain -ve quantity. unable to proceed further";
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                loStream1.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) > Math.Abs(Convert.ToDouble(loTable.Rows[i]["pendingholding"])))
                            {
                                loLdcommon.gcErrormessage = "As per our records Pending volume for a security " + Convert.ToString(loTable.Rows[i]["dpexchangecode"]).Trim() + ", is " + Convert.ToString(loTable.Rows[i]["pendingvolume"]).Trim();
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                loStream1.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) != 0)
                            {
                                lcDpbenpocket = Convert.ToString(loTable.Rows[i]["benpocket"]);
                                // Bank reference: the reference number followed by the line
                                // serial, padded to 20. For example, counter 4512 and serial 3
                                // give "45123" followed by 15 spaces.
                                string lcBankref = lnCounter.ToString().Trim() + lnFilecounter.ToString().PadRight(20, ' ');
                                // The operation letter is D for the BookType_demat_NSDL operation
                                // and P for any other. It appears twice in each ORG line.
                                string lcOperation = tcExchangeOperation.Trim() == Constants.BookType_demat_NSDL ? "D" : "P";
                                lcQuantity = (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) * 1000).ToString().Trim();
                                lcQuantity = lcQuantity.PadLeft(15, '0');
                                loStream.WriteLine("BEN" + lnInstructno.ToString().Trim().PadLeft(7, '0') + "ORG" + date + lcOperation + Convert.ToString(loTable.Rows[i]["scripcode"]).Trim() + Convert.ToString(loTable.Rows[i]["accode"]).Trim() + lcDpbenpocket.Trim().PadRight(12, ' ') + lcQuantity + Convert.ToString(0).PadLeft(2, '0') + Convert.ToString(0).PadLeft(7, '0') + Constants.BookType_Demand_Draft.PadLeft(20, ' ') + lcBankref + date + Convert.ToString(0).PadLeft(2, '0') + Constants.BookType_Demand_Draft.PadLeft(7, ' ') + lcOperation + tcPoadpid.Trim() + tcDpcode.Trim() + Constants.Prefixformat_old + Constants.BookType_Demand_Draft.PadLeft(30, ' ') + lnCounter.ToString().Trim().PadRight(9, ' ') + lnFilecounter.ToString().Trim().PadLeft(2, '0'));
                                // The EXC request number is the reference number times the line
                                // index within the pair. For example, 4512 × 3 = 13536, padded
                                // right to 20.
                                lnTransac = lnCounter * lnLinecounter;
                                lnLinecounter++;
                                lcEreqno = lnTransac.ToString().Trim().PadRight(20, ' ');
                                loStream1.WriteLine("BEN" + lnInstructno.ToString().Trim().PadLeft(7, '0') + "EXC" + Convert.ToString(tcExchangecode.Trim()) + Convert.ToString(loTable.Rows[i]["scripcode"]).Trim() + Convert.ToString(loTable.Rows[i]["accode"]) + Convert.ToString(0).PadLeft(2, '0') + Convert.ToString(0).PadLeft(7, '0') + lcDpbenpocket.Trim().PadRight(12, ' ') + lcQuantity + date + lcEreqno + lnCounter.ToString().Trim().PadRight(9, ' ') + lnFilecounter.ToString().Trim().PadLeft(2, '0'));
                                lnFilecounter += 1;
                                // After 99 lines both outputs are closed, and the serial,
                                // reference number and instruction number each move on by one, so
                                // the next pair matches the lastdot slots reserved above.
                                if (lnFilecounter > 99)
                                {
                                    loStream.Close();
                                    loStream1.Close();
                                    lnFilecounter = 1;
                                    lnCounter = lnCounter + 1;
                                    lnInstructno = lnInstructno + 1;
                                    // A new pair is opened only if records remain after this
                                    // block. With exactly 99 records, 0 + 99 < 99 is false, so no
                                    // empty pair is created.
                                    if (lnPocounter + 99 < lnRecordserial)
                                    {
                                        lcFile = lcPath + "\\" + tcExchangecode.Trim() + "\\" + tcBooktype.Trim() + "\\" + tnSettlement.ToString() + "\\" + System.IO.Path.GetRandomFileName() + ".txt";
                                        loStream1 = new StreamWriter(lcFile);
                                        AddRows = loGenbenbook.NewRow();
                                        AddRows["NAMEOFFILE"] = lcFile;
                                        AddRows["EXECUTED"] = 0;
                                        loGenbenbook.Rows.Add(AddRows);
                                        lnLinecounter = 1;
                                        lcFile1 = lcPath + "\\" + tcExchangecode.Trim() + "\\" + tcBooktype.Trim() + "\\" + tnSettlement.ToString() + "\\" + System.IO.Path.GetRandomFileName() + ".txt";
                                        loStream = new StreamWriter(lcFile1);
                                        // lnPocounter counts the records already placed in closed
                                        // pairs. It is updated before the next header's count is
                                        // worked out.
                                        lnPocounter += 99;
                                        lnTempcounter = lnRecordserial - lnPocounter;
                                        lnTempcounter = lnTempcounter > 99 ? 99 : lnTempcounter;
                                        AddRows = loGenbenbook.NewRow();
                                        AddRows["NAMEOFFILE"] = lcFile1;
                                        AddRows["EXECUTED"] = 0;
                                        loGenbenbook.Rows.Add(AddRows);
                                        loStream.WriteLine("01" + tcPoadpid.Trim().ToUpper() + tcDpid.Trim() + DateTime.Now.ToString("dd-MMM-yyyy") + lnInstructno.ToString().Trim().PadLeft(7, '0') + lnTempcounter.ToString().Trim().PadLeft(9, '0'));
                                        loStream1.WriteLine(Constants.Slipbookending + DateTime.Now.ToString("dd-MMM-yyyy") + (tcPoadpid.Trim() == Constants.pocketid_UNKNOWNSHAREPOCKET2 ? "BENU1" : "BENU2") + lnTempcounter.ToString().Trim().PadLeft(9, '0') + (tcPoadpid.Trim() == Constants.pocketid_UNKNOWNSHAREPOCKET2 ? "U1" : "U2") + lnInstructno.ToString().Trim().PadLeft(7, '0'));
                                    }
                                }
                            }
                        }
                        // Closes the current pair. If the last pair was already closed at a
                        // 99-line boundary, these calls close writers that are already closed,
                        // which StreamWriter accepts.
                        if ((loStream != null))
                        {
                            loStream.Close();
                        }
                        if ((loStream1 != null))
                        {
                            loStream1.Close();
                        }
                        loLdcommon.gcErrormessage = "Polling completed";
                    }
                    else if ((tcPoadpid == Constants.receipt_POAbenefits) & (tnDirectexport != 1))
                    {
                        // Receipt POA benefits export (not direct): one .INM output holding an
                        // ELECTENT header and one detail line per non-zero row, numbered from the
                        // slip book like the other DP-book layouts.
                        lnInstructno = 1;
                        loRow = loExchangebook.Rows.Find(new object[] { tcExchangecode, Constants.CDSL, "", 1 });
                        if ((loRow == null))
                        {
                            loLdcommon.gcErrormessage = "Problem occurred while writing POA benefits. Unable to get a lastupdatedot from General DP Book..";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                        lnInstructno = Convert.ToInt32(loRow["lastupdateno"]) + Convert.ToInt32(loRow["lastdot"]);
                        loRow["lastdot"] = Convert.ToInt32(loRow["lastdot"]) + 1;
                        moCommand.CommandType = CommandType.Text;
                        moTrans = loLdcommon.gcConn.BeginTransaction();
                        moCommand.Transaction = moTrans;
                        moCommand.CommandText = "Update RSCORPORATION.SFS_EXCHANGEBOOK set ";
                        moCommand.CommandText += " lastdot = :LASTDOT, lastupdatedon=:FIRMNUMBER ";
                        moCommand.CommandText += "  Where exchange_pctexchangecode = :CODE and coalesce(exchange_pctyear, ' ') = coalesce(:EXCHCODE, ' ') and expcode = :EXPCODE";
                        moCommand.Parameters.Clear();
                        moCommand.Parameters.Add(":LASTDOT", Convert.ToDouble(loRow["lastdot"]));
                        moCommand.Parameters.Add(":FIRMNUMBER", loLdcommon.gcFirmnumber);
                        moCommand.Parameters.Add(":CODE", Convert.ToDouble(loRow["exchange_pctexchangecode"]));
                        moCommand.Parameters.Add(":EXCHCODE", Convert.ToString(loRow["exchange_pctyear"]));
                        moCommand.Parameters.Add(":EXPCODE", Convert.ToString(loRow["expcode"]));
                        moCommand.ExecuteNonQuery();
                        moTrans.Commit(); moTrans = null;
                        // In this branch tcExecutionDate takes the dd-MMM-yyyy form, which serves
                        // as both the folder name and the date in the header.
                        tcExecutionDate = date;
                        // The instruction number is zero-padded to 6 and used as both the record
                        // key and part of the output name. PadLeft does not shorten numbers longer
                        // than 6 digits.
                        lcErecord = lnInstructno.ToString().Trim().PadLeft(6, '0');
                        string lcUserid = loLdcommon.gcUserid.Trim().PadRight(20, ' ');
                        // The output name is the execution date folder plus one of two prefixes,
                        // chosen by comparing the exchange operation with Prefixformat_old, then
                        // the padded number and ".INM".
                        temfilename = lcPath + "\\" + tcExecutionDate + "\\" + (tcExchangeOperation.Trim() == Constants.Prefixformat_old ? Constants.Slipbookending : "BEN") + lcErecord + ".INM";
                        // An existing output of the same name is deleted first. A failed delete
                        // only sets a warning, and the StreamWriter constructor then creates or
                        // overwrites the file itself, or throws into the catch block.
                        if (!(System.IO.File.Exists(temfilename)))
                        {
                            loStream = new StreamWriter(temfilename);
                        }
                        else
                        {
                            try
                            {
                                if ((System.IO.File.Exists(temfilename) == true))
                                {
                                    System.IO.File.Delete(temfilename);
                                }
                            }
                            catch (Exception)
                            {
                                loLdcommon.gcWarningmessage = "Some problem occurred while creating the last settlement benefits file " + temfilename + ",Pls help the technical team...";
                            }
                            loStream = new StreamWriter(temfilename);
                        }
                        AddRows = loGenbenbook.NewRow();
                        AddRows["NAMEOFFILE"] = temfilename;
                        AddRows["EXECUTED"] = 0;
                        loGenbenbook.Rows.Add(AddRows);
                        // Header: record key, ELECTENT, operation letter, date, the cheque number
                        // padded to 9, the raw total quantity padded to 15 (not scaled by 1000
                        // here), the record count padded to 5, and the relative output path.
                        loStream.WriteLine(lcErecord + "ELECTENT" + (tcExchangeOperation.Trim() == Constants.BookType_demat_NSDL ? "D" : "P") + tcExecutionDate + Convert.ToString(0).PadLeft(7, '0') + Convert.ToString(0).PadLeft(2, '0') + tcDpcode.Trim() + tcPoadpid.Trim() + "NC" + tnChequeno.ToString().Trim().PadLeft(9, '0') + lnComposedqty.ToString().Trim().PadLeft(15, '0') + lnRecordserial.ToString().Trim().PadLeft(5, '0') + tcExecutionDate + "\\" + (tcExchangeOperation.Trim() == Constants.Prefixformat_old ? Constants.Slipbookending : "BEN") + lcErecord + ".INM");
                        lnFilecounter = 1;
                        for (int i = 0; i <= loTable.Rows.Count - 1; i++)
                        {
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) < 0)
                            {
                                loLdcommon.gcErrormessage = "POA Benefits File Cannot contain -ve quantity. unable to proceed further";
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) > Math.Abs(Convert.ToDouble(loTable.Rows[i]["pendingholding"])))
                            {
                                loLdcommon.gcErrormessage = "As per our records Pending volume for a security " + Convert.ToString(loTable.Rows[i]["dpexchangecode"]).Trim() + ", is " + Convert.ToString(loTable.Rows[i]["pendingvolume"]).Trim();
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) != 0)
                            {
                                lcDpbenpocket = Convert.ToString(loTable.Rows[i]["benpocket"]);
                                // The security description is fixed at 25 characters: shorter text
                                // is padded with spaces and longer text is cut. For example, "ABC"
                                // becomes ABC followed by 22 spaces.
                                string lcScripdesc = Convert.ToString(loTable.Rows[i]["scripdesc"]).PadRight(25, ' ').Substring(0, 25);
                                // The serial counts only written lines, starting at 000001, so
                                // zero-volume rows leave no gap.
                                lcSerial = lnFilecounter.ToString().Trim().PadLeft(6, '0');
                                lnFilecounter += 1;
                                lcQuantity = (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) * 1000).ToString().Trim();
                                lcQuantity = lcQuantity.PadLeft(15, '0');
                                // Each line ends with two user-and-timestamp blocks: the user id
                                // padded to 20 and the current date as dd/MM/yyyy.
                                loStream.WriteLine(Convert.ToString(loTable.Rows[i]["scripcode"]).Trim() + Convert.ToString(loTable.Rows[i]["accode"]).Trim() + lcDpbenpocket + lcQuantity + Convert.ToString(0).PadLeft(7, '0') + Convert.ToString(0).PadLeft(2, '0') + lcSerial + lcScripdesc + Constants.BookType_Demand_Draft.PadLeft(35, ' ') + Convert.ToString(loTable.Rows[i]["isin"]) + Constants.BookType_Demand_Draft.PadLeft(15, ' ') + Constants.BookType_Demand_Draft.PadLeft(25, ' ') + Convert.ToString(loTable.Rows[i]["scripname"]) + Constants.BookType_Demand_Draft.PadLeft(10, ' ') + lcUserid + DateTime.Now.ToString("dd/MM/yyyy") + Constants.BookType_Demand_Draft.PadLeft(13, ' ') + lcUserid + DateTime.Now.ToString("dd/MM/yyyy") + Constants.BookType_Demand_Draft.PadLeft(13, ' '));
                            }
                        }
                        if ((loStream != null))
                        {
                            loStream.Close();
                        }
                        loLdcommon.gcErrormessage = "Polling completed,temporary file created " + temfilename;
                    }
                    else if ((lcPct == Constants.NSDL) & (lcDepository == Constants.NSDL) & (tnDirectexport == 1))
                    {
                        // NSDL-to-NSDL direct export: one tagged record stream named by the
                        // benefits book's instruction number. This path reads the number but does
                        // not advance or write it back.
                        loBenbook = new DataTable();
                        lcSql = string.Empty;
                        lcSql = "Select instructno, lastdot, receipt_pctexchangecode, receipt_pctyear, lastpocket from fw2_gencertbook where type='E' and stock_code='N' ";
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loBenbook);
                        if ((loBenbook.Rows.Count == 0))
                        {
                            loLdcommon.gcErrormessage = "Unable to find a General Benefits Book. Pls contact Head Office immediately...";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                        // Only the first row returned by the fw2_gencertbook query is used. Its
                        // instructno, zero-padded to 5, becomes the output name; for example 42
                        // gives 00042.
                        int name = Convert.ToInt32(loBenbook.Rows[0]["instructno"]);
                        string einstructno = name.ToString().Trim();
                        einstructno = einstructno.PadLeft(5, '0');
                        // The folder is characters 3 to 8 of tcDpid followed by the ddMMM date.
                        // For example, a DP id of AB123456 gives 123456. A DP id shorter than 8
                        // characters throws.
                        temfilename = lcPath + "\\" + tcDpid.Substring(2, 6) + "\\" + lcDimatdate + "\\" + einstructno;
                        if (!(System.IO.File.Exists(temfilename)))
                        {
                            loStream = new StreamWriter(temfilename);
                        }
                        else
                        {
                            try
                            {
                                if ((System.IO.File.Exists(temfilename) == true))
                                {
                                    System.IO.File.Delete(temfilename);
                                }
                            }
                            catch (Exception)
                            {
                                loLdcommon.gcWarningmessage = "Some problem occurred while creating the last settlement benefits file " + temfilename + ",Pls help the technical team...";
                            }
                            loStream = new StreamWriter(temfilename);
                        }
                        AddRows = loGenbenbook.NewRow();
                        AddRows["NAMEOFFILE"] = temfilename;
                        AddRows["EXECUTED"] = 0;
                        loGenbenbook.Rows.Add(AddRows);
                        // The trimmed value of this filler is what follows the NC tag in each
                        // detail.
                        lcFinyear = Constants.BookType_Demand_Draft.PadLeft(13, ' ');
                        lcTransdate = lcDimatdate;
                        lcPlanpath = lnRecordserial.ToString().Trim().PadLeft(6, '0');
                        string lcUser = "SYSTEM".PadRight(6, ' ');
                        // This layout uses Write, not WriteLine, so the header and every detail
                        // record run together on one line, separated only by their two-letter
                        // tags.
                        loStream.Write(tcDpid.Substring(2, 6) + lcUser + lcPlanpath + einstructno + lcTransdate + "ORG");
                        for (int i = 0; i <= loTable.Rows.Count - 1; i++)
                        {
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) < 0)
                            {
                                loLdcommon.gcErrormessage = "POA Benefits File Cannot contain -ve quantity. unable to proceed further";
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) > Math.Abs(Convert.ToDouble(loTable.Rows[i]["pendingholding"])))
                            {
                                loLdcommon.gcErrormessage = "As per our records Pending volume for a security " + Convert.ToString(loTable.Rows[i]["dpexchangecode"]).Trim() + ", is " + Convert.ToString(loTable.Rows[i]["pendingvolume"]).Trim();
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) != 0)
                            {

                                lcDpbenpocket = Convert.ToString(loTable.Rows[i]["benpocket"]);

                                // The quantity is the plain volume as text, neither multiplied by
                                // 1000 nor padded, unlike the fixed-width layouts.
                                lcQuantity = Convert.ToDouble(loTable.Rows[i]["actualvolume"]).ToString().Trim();
                                // tnPrefixformat 0 gives the short tagged record, which ends with
                                // the cheque number after MS. Any other value gives the extended
                                // record with reason, serial, transfer and bank reference tags.
                                if ((tnPrefixformat == 0))
                                {
                                    loStream.Write("03" + Convert.ToString(loTable.Rows[i]["boid"]).Trim() + "ORG" + lcTransdate + "02" + Convert.ToString(loTable.Rows[i]["scripcode"]).Trim() + Convert.ToString(loTable.Rows[i]["accode"]).Trim() + "NC" + tcDpid.Trim() + tcDpcode.Trim() + "NC" + lcDpbenpocket + "NC" + lcQuantity + "MS" + tnChequeno.ToString().Trim() + "NC" + lcFinyear.Trim() + "FN");

                                }
                                else
                                {
                                    string prefix = tcPrefix.Trim();
                                    string bankref = prefix.PadRight(4, ' ') + tnChequeno.ToString().PadLeft(12, '0');
                                    // The SR serial is the row's position in the XML table plus
                                    // one, so zero-volume rows leave gaps. The user id is cut to
                                    // its first 12 characters and trimmed. For example,
                                    // "operator_account" becomes operator_acc.
                                    loStream.Write("03" + Convert.ToString(loTable.Rows[i]["boid"]).Trim() + "ORG" + lcTransdate + "02" + Convert.ToString(loTable.Rows[i]["scripcode"]).Trim() + Convert.ToString(loTable.Rows[i]["accode"]).Trim() + "NC" + tcDpid.Trim() + tcDpcode.Trim() + "NC" + lcDpbenpocket + "NC" + lcQuantity + "NC" + tcReasoncode.PadLeft(2, '0') + "SR" + (i + 1).ToString() + "NC" + lcFinyear.Trim() + "PT" + (tnPhysicaltransfer == 1 ? Constants.Prefixformat_old : Constants.Prefixformat_new) + "BO" + (String.IsNullOrEmpty(Convert.ToString(loTable.Rows[i]["transfercharges"])) ? "CDSL" + (String.IsNullOrEmpty(tcPoadpid) ? Convert.ToString(loTable.Rows[i]["poadpid"]).Trim() : tcPoadpid) + tcPoadpcode.Trim() + "NC" : "CDSL" + Convert.ToString(loTable.Rows[i]["poadpid"]) + Convert.ToString(loTable.Rows[i]["transfercharges"]) + "NC") + "DI" + bankref + "NC" + loLdcommon.gcUserid.PadRight(30, ' ').Substring(0, 12).Trim() + "UN" + (tcReasoncode == Constants.BookType_Rematdemat ? "RIJM" : tcReasondesc) + "FN");
                                }
                            }
                        }
                        if ((loStream != null))
                        {
                            loStream.Close();
                        }
                        loLdcommon.gcErrormessage = "Polling completed,temporary file created " + temfilename;
                    }
                    else if (((lcPct == Constants.NSDL) & ((lcDepository == Constants.NSDL) & (tnDirectexport == 0))) | ((lcPct == Constants.NSDL) & ((lcDepository == Constants.CDSL) & (tnDirectexport == 0))))
                    {
                        // NSDL non-direct layout, for an NSDL or a CDSL depository: a fixed name,
                        // awe.txt, under the exchange operation, book type code, settlement and
                        // date folders. A rerun for the same folder replaces the earlier output.
                        temfilename = lcPath + "\\" + tcExchangeOperation.Trim() + "\\" + tcBooktypecode.Trim() + "\\" + Convert.ToString(tnSettlement) + "\\" + date + "\\awe.txt";
                        // Here the output is registered before it is opened, so a failure while
                        // opening still leaves its name in the table, although the method then
                        // returns null.
                        AddRows = loGenbenbook.NewRow();
                        AddRows["NAMEOFFILE"] = temfilename;
                        AddRows["EXECUTED"] = 0;
                        loGenbenbook.Rows.Add(AddRows);
                        if (!(System.IO.File.Exists(temfilename)))
                        {
                            loStream = new StreamWriter(temfilename);
                        }
                        else
                        {
                            try
                            {
                                if ((System.IO.File.Exists(temfilename) == true))
                                {
                                    System.IO.File.Delete(temfilename);
                                }
                            }
                            catch (Exception)
                            {
                                loLdcommon.gcWarningmessage = "Some problem occurred while creating the last settlement benefits file " + temfilename + ",Pls help the technical team...";
                            }
                            loStream = new StreamWriter(temfilename);
                        }
                        lcPlanpath = lnRecordserial.ToString().Trim().PadLeft(6, '0');
                        lcVCounter = lnComposedqty.ToString().Trim().PadLeft(13, '0');
                        string lcdpExchangecode;
                        // For the BookType_demat_NSDL operation, the settlement code is made from
                        // characters 3–4 and 8–9 of gcFinancialyear plus the last three digits of
                        // the settlement padded to 7. For example, ABCDEFGHI with settlement 1234
                        // gives CDHI234.
                        if (tcExchangeOperation.Trim() == Constants.BookType_demat_NSDL)
                        {
                            string loDateDay = loLdcommon.gcFinancialyear.Substring(2, 2);
                            string loDateMonth = loLdcommon.gcFinancialyear.Substring(7, 2);
                            string loBalanceserial = Convert.ToString(tnSettlement).PadLeft(7, '0').Substring(4, 3);
                            lcdpExchangecode = loDateDay + loDateMonth + loBalanceserial.Trim().PadLeft(3, '0');
                        }
                        else
                        {
                            lcdpExchangecode = Convert.ToString(tnSettlement);
                        }
                        // The header fields come from the first XML row only: the prefix exchange
                        // code, DP id number, client id, settlement number and type.
                        string lcPrexchlagcode = Convert.ToString(loTable.Rows[0]["ex_prexchangecode"]);
                        string lcDpid = Convert.ToString(loTable.Rows[0]["dpidno"]);
                        lcFinyear = lcPrexchlagcode + lcDpid + Convert.ToString(loTable.Rows[0]["dpclientid"]) + lcdpExchangecode;
                        // The header fields are separated by NC. The depository field is
                        // Prefixformat_old when tcDepository starts with N, and "N" otherwise.
                        loStream.WriteLine("02" + Convert.ToString(loTable.Rows[0]["settlementno"]) + "NC" + tcExchangeOperation.Trim() + "NC" + lnRecordserial.ToString().Trim() + "NC" + (tcDepository.Substring(0, 1) == "N" ? Constants.Prefixformat_old : "N") + "NC" + date + "NC" + Convert.ToString(loTable.Rows[0]["settlementno"]) + "NC" + Convert.ToString(loTable.Rows[0]["settlementtype"]) + "NC" + lcFinyear + "NC" + tnChequeno.ToString().Trim() + "NC");
                        lnFilecounter = 1;
                        for (int i = 0; i <= loTable.Rows.Count - 1; i++)
                        {
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) < 0)
                            {
                                loLdcommon.gcErrormessage = "POA Benefits File Cannot contain -ve quantity. unable to proceed further";
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) > Math.Abs(Convert.ToDouble(loTable.Rows[i]["pendingholding"])))
                            {
                                loLdcommon.gcErrormessage = "As per our records Pending volume for a security " + Convert.ToString(loTable.Rows[i]["dpexchangecode"]).Trim() + ", is " + Convert.ToString(loTable.Rows[i]["pendingvolume"]).Trim();
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) != 0)
                            {
                                // Quantities here keep three decimals with the current culture's
                                // separator. For example, 12.5 becomes 12.500.
                                lcQuantity = string.Format("{0:0.000}", Convert.ToDouble(loTable.Rows[i]["actualvolume"]));
                                lcDpbenpocket = Convert.ToString(loTable.Rows[i]["benpocket"]);
                                // Each BEN line carries a running serial without padding, the
                                // pocket, the security and account codes, and the quantity.
                                loStream.WriteLine("BEN" + lnFilecounter.ToString().Trim() + "NC" + lcDpbenpocket + "NC" + Convert.ToString(loTable.Rows[i]["scripcode"]).Trim() + Convert.ToString(loTable.Rows[i]["accode"]).Trim() + "NC" + lcQuantity);
                                lnFilecounter += 1;
                            }
                        }
                        if ((loStream != null))
                        {
                            loStream.Close();
                        }
                        loLdcommon.gcErrormessage = "Polling completed,temporary file created " + temfilename;
                    }
                    else if ((lcPct == Constants.NSDL) & (lcDepository == Constants.CDSL) & (tnDirectexport == 1))
                    {
                        // NSDL POA over a CDSL depository, direct export. Naming and header follow
                        // the NSDL direct layout, but the header user is ADMIN and the details
                        // start with BEN and use the 78 tag before the pocket.
                        loBenbook = new DataTable();
                        lcSql = string.Empty;
                        lcSql = "Select instructno, lastdot, receipt_pctexchangecode, receipt_pctyear, lastpocket from fw2_gencertbook where type='E' and stock_code='N' ";
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loBenbook);
                        if ((loBenbook.Rows.Count == 0))
                        {
                            loLdcommon.gcErrormessage = "Unable to find a General Benefits Book. Pls contact Head Office immediately...";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                        int j = Convert.ToInt32(loBenbook.Rows[0]["instructno"]);
                        string poainstructno = j.ToString().Trim();
                        poainstructno = poainstructno.PadLeft(5, '0');
                        temfilename = lcPath + "\\" + tcDpid.Substring(2, 6) + "\\" + lcDimatdate + "\\" + poainstructno;
                        if ((System.IO.File.Exists(temfilename) == false))
                        {
                            loStream = new StreamWriter(temfilename);
                        }
                        else
                        {
                            try
                            {
                                if ((System.IO.File.Exists(temfilename) == true))
                                {
                                    System.IO.File.Delete(temfilename);
                                }
                            }
                            catch (Exception)
                            {
                                loLdcommon.gcWarningmessage = "Some problem occurred while creating the last settlement benefits file " + temfilename + ",Pls help the technical team...";
                            }
                            loStream = new StreamWriter(temfilename);
                        }
                        AddRows = loGenbenbook.NewRow();
                        AddRows["NAMEOFFILE"] = temfilename;
                        AddRows["EXECUTED"] = 0;
                        loGenbenbook.Rows.Add(AddRows);
                        lcTransdate = lcDimatdate;
                        lcPlanpath = lnRecordserial.ToString().Trim().PadLeft(6, '0');
                        // The header here ends with a line break while the details that follow are
                        // written with Write, so all details share the second line.
                        loStream.WriteLine(tcDpid.Substring(2, 6) + "ADMIN" + lcPlanpath + poainstructno + lcTransdate + "ORG");
                        for (int i = 0; i <= loTable.Rows.Count - 1; i++)
                        {
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) < 0)
                            {
                                loLdcommon.gcErrormessage = "POA Benefits File Cannot contain -ve quantity. unable to proceed further";
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) > Math.Abs(Convert.ToDouble(loTable.Rows[i]["pendingholding"])))
                            {
                                loLdcommon.gcErrormessage = "As per our records Pending volume for a security " + Convert.ToString(loTable.Rows[i]["dpexchangecode"]).Trim() + ", is " + Convert.ToString(loTable.Rows[i]["pendingvolume"]).Trim();
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if ((Convert.ToDouble(loTable.Rows[i]["actualvolume"]) != 0))
                            {
                                lcDpbenpocket = Convert.ToString(loTable.Rows[i]["benpocket"]);
                                lcQuantity = Convert.ToDouble(loTable.Rows[i]["actualvolume"]).ToString().Trim();
                                if ((tnPrefixformat == 0))
                                {
                                    // In the short form the record ends with NC00000 after the
                                    // cheque number. The reason code and serial tags of the NSDL
                                    // direct record are not written.
                                    loStream.Write("BEN" + Convert.ToString(loTable.Rows[i]["boid"]).Trim() + "ORG" + lcTransdate + "02" + Convert.ToString(loTable.Rows[i]["scripcode"]).Trim() + Convert.ToString(loTable.Rows[i]["accode"]) + "78" + lcDpbenpocket + "NC" + lcQuantity + "NC" + tcDpcode.Trim() + "NC" + tcDpid.Trim() + "MS" + tnChequeno.ToString().Trim() + "NC00000");
                                }
                                else
                                {
                                    string prefix = tcPrefix.Trim().PadRight(4, ' ');
                                    string bankref = prefix + tnChequeno.ToString().PadLeft(12, '0');
                                    // The extended form matches the NSDL direct record but has no
                                    // reason code or serial. Its UN tag gets RIJM for the remat
                                    // code and otherwise nothing.
                                    loStream.Write("BEN" + Convert.ToString(loTable.Rows[i]["boid"]).Trim() + "ORG" + lcTransdate + "02" + Convert.ToString(loTable.Rows[i]["scripcode"]).Trim() + Convert.ToString(loTable.Rows[i]["accode"]) + "78" + lcDpbenpocket + "NC" + lcQuantity + "NC" + tcDpcode.Trim() + "NC" + tcDpid.Trim() + "MS" + tnChequeno.ToString().Trim() + "NC" + (tnPhysicaltransfer == 1 ? Constants.Prefixformat_old : Constants.Prefixformat_new) + "BO" + (String.IsNullOrEmpty(Convert.ToString(loTable.Rows[i]["transfercharges"])) ? "CDSL" + (String.IsNullOrEmpty(tcPoadpid) ? Convert.ToString(loTable.Rows[i]["poadpid"]).Trim() : tcPoadpid) + tcPoadpcode.Trim() + "NC" : "CDSL" + Convert.ToString(loTable.Rows[i]["poadpid"]) + Convert.ToString(loTable.Rows[i]["transfercharges"]) + "NC") + "DI" + bankref + "NC" + loLdcommon.gcUserid.PadRight(30, ' ').Substring(0, 12).Trim() + "UN" + (tcReasoncode == Constants.BookType_Rematdemat ? "RIJM" : "") + "FN");
                                }
                            }
                        }
                        if ((loStream != null))
                        {
                            loStream.Close();
                        }
                        loLdcommon.gcErrormessage = "Polling completed,temporary file created " + temfilename;
                    }
                    else if ((lcPct == Constants.NSDL) & (lcDepository == Constants.CDSL))
                    {
                        // The last CDSL-depository case under an NSDL POA. The folder is prefixed
                        // with the last six characters of tcPoadpid; for example, AB12345678 gives
                        // 345678. A shorter id is used whole.
                        string lcPoapocket = tcPoadpid.Length > 6 ? tcPoadpid.Substring(tcPoadpid.Length - 6, 6) : tcPoadpid;
                        temfilename = lcPath + "\\" + lcPoapocket.Trim() + tcExchangecode.Trim() + "\\" + tcBooktype.Trim() + "\\" + tnSettlement.ToString().Trim() + "\\" + System.IO.Path.GetRandomFileName() + ".txt";
                        if ((System.IO.File.Exists(temfilename) == false))
                        {
                            loStream = new StreamWriter(temfilename);
                        }
                        else
                        {
                            try
                            {
                                if ((System.IO.File.Exists(temfilename) == true))
                                {
                                    System.IO.File.Delete(temfilename);
                                }
                            }
                            catch (Exception)
                            {
                                loLdcommon.gcWarningmessage = "Some problem occurred while creating the last settlement benefits file " + temfilename + ",Pls help the technical team...";
                            }
                            loStream = new StreamWriter(temfilename);
                        }
                        AddRows = loGenbenbook.NewRow();
                        AddRows["NAMEOFFILE"] = temfilename;
                        AddRows["EXECUTED"] = 0;
                        loGenbenbook.Rows.Add(AddRows);
                        lcTransdate = lcDimatdate;
                        lcPlanpath = lnRecordserial.ToString().Trim().PadLeft(6, '0');
                        lcVCounter = lnComposedqty.ToString().Trim().PadLeft(13, '0');
                        // With tnDirectexport 0 the header and details each take their own line.
                        // Otherwise every record is written without breaks, and each detail ends
                        // with ORG.
                        if ((tnDirectexport == 0))
                        {
                            loStream.WriteLine(lcPlanpath + lcVCounter + "ORG");

                        }
                        else
                        {
                            string write = lcPlanpath + lcVCounter + "ORG";
                            loStream.Write(write);
                        }
                        for (int i = 0; i <= loTable.Rows.Count - 1; i++)
                        {
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) < 0)
                            {
                                loLdcommon.gcErrormessage = "POA Benefits File Cannot contain -ve quantity. unable to proceed further";
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) > Math.Abs(Convert.ToDouble(loTable.Rows[i]["pendingholding"])))
                            {
                                loLdcommon.gcErrormessage = "As per our records Pending volume for a security " + Convert.ToString(loTable.Rows[i]["dpexchangecode"]).Trim() + ", is " + Convert.ToString(loTable.Rows[i]["pendingvolume"]).Trim();
                                if (loLdcommon.gcConn.State == ConnectionState.Open)
                                {
                                    loLdcommon.gcConn.Close();
                                }
                                loStream.Close();
                                return null;
                            }
                            if ((Convert.ToDouble(loTable.Rows[i]["actualvolume"]) != 0))
                            {
                                lcDpbenpocket = Convert.ToString(loTable.Rows[i]["benpocket"]);
                                lcQuantity = (Convert.ToDouble(loTable.Rows[i]["actualvolume"]) * 1000).ToString().Trim();
                                lcQuantity = lcQuantity.PadLeft(15, '0');
                                if ((tnDirectexport == 0))
                                {
                                    loStream.WriteLine(lcTransdate + Convert.ToString(loTable.Rows[i]["scripcode"]).Trim() + Convert.ToString(loTable.Rows[i]["accode"]).Trim() + lcDpbenpocket + lcQuantity + "NC" + tcDpid.Trim() + tcDpcode.Trim() + Constants.BookType_Demand_Draft.PadLeft(13, ' ') + Constants.BookType_Demand_Draft.PadLeft(16, ' ') + Constants.BookType_Demand_Draft.PadLeft(13, ' '));
                                }
                                else
                                {
                                    string write = lcTransdate + Convert.ToString(loTable.Rows[i]["scripcode"]).Trim() + Convert.ToString(loTable.Rows[i]["accode"]).Trim() + lcDpbenpocket + lcQuantity + "NC" + tcDpid.Trim() + tcDpcode.Trim() + Constants.BookType_Demand_Draft.PadLeft(13, ' ') + Constants.BookType_Demand_Draft.PadLeft(16, ' ') + Constants.BookType_Demand_Draft.PadLeft(13, ' ') + "ORG";
                                    loStream.Write(write);
                                }
                            }
                        }
                    }
                    // Common close for whichever branch ran. It also closes this last branch's
                    // writer, which is not closed inside the branch itself.
                    if ((loStream != null))
                    {
                        loStream.Close();
                    }
                    // Whichever branch ran, this status replaces the text the branch set,
                    // including the spice warning and the "temporary file created" messages. If no
                    // branch matched, the status is still set and an empty table is returned.
                    loLdcommon.gcErrormessage = "Polling completed.";
                }
                // Success returns the list of outputs, and the connection stays open.
                return loGenbenbook;
            }
            catch (Exception loExc)
            {
                // The line number is taken from the stack trace when one is present and stays 0
                // otherwise, for example when no debug symbols are deployed.
                int lnLinenumber = 0;
                if (Regex.IsMatch(loExc.StackTrace, ":line "))
                {
                    if (Regex.Match(loExc.StackTrace, ":line ").Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(Regex.Match(loExc.StackTrace, @":line \d+").Value.Substring(6));
                    }
                }
                loLdcommon.gcErrormessage = " Err!Desc:= " + loExc.Message + Environment.NewLine + " At Frm/Cls/Mth :" + MethodBase.GetCurrentMethod().Name + " At Line No:" + lnLinenumber;
                // Both writers are closed before returning. Outputs already written stay on disk.
                if (loStream != null)
                {
                    loStream.Close();
                }
                if (loStream1 != null)
                {
                    loStream1.Close();
                }
                // Only an uncommitted lastdot update is rolled back. A counter committed earlier
                // in this run stays advanced.
                if (moTrans != null)
                {
                    moTrans.Rollback();
                }
                if ((loLdcommon.gcConn.State == ConnectionState.Open))
                {
                    loLdcommon.gcConn.Close();
                }
                // The log entry records the method name, stack trace, formatted message, firm
                // number, and the user id joined with the login IP address.
                loLdcommon.WriteToErrorLog("POAInstructions-" + MethodBase.GetCurrentMethod().Name, loExc.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, "");
                return null;
            }
        }
    }


}
