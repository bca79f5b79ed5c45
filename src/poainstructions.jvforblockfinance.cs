/*
 * Builds journal voucher rows for a block of finance entries read from an XML file, producing both
 * a DataTable and a text file with matching lines. jvforblockfinance first checks the open
 * connection, process bitness, setup parameters, debit account, series master and input file. On
 * any failure it writes a message to loLdcommon.gcErrormessage and jumps to EndLine, returning
 * null. Input rows are sorted by X("012") and walked in order, summing a rounded amount per group.
 * Each time the key changes and the sum is non-zero, two rows sharing one voucher code are added
 * and two lines are written. The finally block disposes the shared adapter and connection on every
 * exit, so loLdcommon needs a fresh open connection before the next call.
 */
using System;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using BLL;
using Ldcommon;
using Ldmasters;
using System.IO;

namespace Poatoobligation
{
    public partial class poainstructions : BllDisposable
    {


        /// <summary>
        /// Returns the voucher table, or null on any failure, with the outcome text always left in
        /// loLdcommon.gcErrormessage. tcOutputfile gets the written file's path only on success and
        /// is null otherwise. The caller must pass loLdcommon with gcConn already open.
        /// </summary>
        public DataTable jvforblockfinance(Ldcommon.ldclasslibrary loLdcommon, string tcXmlfile, string tcFilepath, int tnDatasessionid, DateTime tdTransactiondate, string tcSeriescode, string tcSeriestag, string tcExchcode, string tcNarrationline1, string tcNarrationline2, string tcNarrationline3, string tcNarrationline4, string tcDebitac, out string tcOutputfile, string tcBackend, Ldmasters.ldclasslibrary loLdmasters)
        {

            // Return value. It stays null on every early exit and in the catch, and is set only
            // once all groups have been written.
            DataTable loOperation = null;
            DataTable loSetupparams = null;
            DataTable loSeriesmaster = null;
            string lcFilepath;
            DataTable tmpXml = null;
            StreamWriter loTmpfilestream = null;
            string lcTmpfile;
            string lssql;
            DataTable loSubquery;
            int lnserial;
            string lcSerial;

            lssql = string.Empty;
            tcOutputfile = null;
            // Doubles each single quote so the series code and tag can sit inside quoted SQL
            // literals. A null argument becomes an empty string here, but the raw tcSeriescode is
            // still used later when the voucher code is padded.
            string lcSeriescodesql = (tcSeriescode ?? string.Empty).Replace("'", "''");
            string lcSeriestagsql = (tcSeriestag ?? string.Empty).Replace("'", "''");
            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection is not open. Please restart application.";
                    loOperation = null;
                    // goto leaves the try block, so the finally block still runs and disposes the
                    // connection even on this path.
                    goto EndLine;
                }


                // A 32-bit process on a 64-bit OS is refused. A 32-bit OS skips this check
                // entirely.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Kindly install 64 bit application.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        loOperation = null;
                        goto EndLine;
                    }
                }



                loSetupparams = loLdcommon.getsetupparameters(tnDatasessionid, 5);
                // Callees report their status through the first two characters of gcErrormessage.
                // Any prefix other than X("001") stops the run and keeps the callee's own message
                // for the caller. A message shorter than two characters throws and is handled by
                // the catch.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != X("001"))
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    BllMethods.BllDispose(ref loSetupparams);
                    loOperation = null;
                    goto EndLine;
                }

                // A null or empty debit account stops the run here, before the series master is
                // read.
                if (string.IsNullOrEmpty(tcDebitac))
                {
                    loLdcommon.gcErrormessage = "Debit Account should not be bank type.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    BllMethods.BllDispose(ref loSetupparams);
                    loOperation = null;
                    goto EndLine;
                }

                loSeriesmaster = loLdmasters.getSeriesmaster(1, tnDatasessionid, X("100"), "series_code='" + lcSeriescodesql + "'", "seriesmst", tcBackend, loLdcommon);

                if (loLdcommon.gcErrormessage.Substring(0, 2) != X("001"))
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    BllMethods.BllDispose(ref loSeriesmaster);
                    BllMethods.BllDispose(ref loSetupparams);
                    loOperation = null;
                    goto EndLine;
                }


                // Only the first series-master row is consulted. Its X("002") value selects which
                // date rule applies; any other type skips both checks.
                string lcSeriestype = Convert.ToString(loSeriesmaster.Rows[0][X("002")]).Trim();
                if (lcSeriestype == X("003"))
                {
                    int lnserMonth;
                    lnserMonth = Convert.ToInt32(loSeriesmaster.Rows[0][X("004")]);
                    // The transaction month is formatted with X("005") and parsed back to an int,
                    // so the comparison is numeric. For example, series month 4 matches any April
                    // date.
                    if (lnserMonth != Convert.ToInt32(tdTransactiondate.Month.ToString(X("005"))))
                    {

                        loLdcommon.gcErrormessage = "Series Month and Selected month should be same.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        BllMethods.BllDispose(ref loSeriesmaster);
                        BllMethods.BllDispose(ref loSetupparams);
                        loOperation = null;
                        goto EndLine;
                    }
                }
                else if (lcSeriestype == X("006"))
                {
                    // This is a full DateTime equality, so a time-of-day part on either side makes
                    // otherwise equal dates differ.
                    if (Convert.ToDateTime(loSeriesmaster.Rows[0][X("007")]) != tdTransactiondate)
                    {
                        loLdcommon.gcErrormessage = "Select Entry date in Series month.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }

                        BllMethods.BllDispose(ref loSeriesmaster);
                        BllMethods.BllDispose(ref loSetupparams);
                        loOperation = null;
                        goto EndLine;
                    }
                }



                // A blank path falls back to the system temp folder. A null tcFilepath throws at
                // Trim and ends in the catch.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }
                // Createdirectory is expected to set its own message on failure, since none is
                // written here.
                if (!loLdcommon.Createdirectory(lcFilepath))
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    BllMethods.BllDispose(ref loSeriesmaster);
                    BllMethods.BllDispose(ref loSetupparams);
                    loOperation = null;
                    goto EndLine;
                }


                if (!File.Exists(tcXmlfile))
                {
                    loLdcommon.gcErrormessage = "Please select valid Xml file (" + tcXmlfile + ")";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    BllMethods.BllDispose(ref loSeriesmaster);
                    BllMethods.BllDispose(ref loSetupparams);
                    loOperation = null;
                    goto EndLine;
                }



                tmpXml = new DataTable();
                tmpXml.ReadXml(tcXmlfile);

                if (tmpXml.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Xml file has no records to process.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    BllMethods.BllDispose(ref tmpXml);
                    BllMethods.BllDispose(ref loSeriesmaster);
                    BllMethods.BllDispose(ref loSetupparams);
                    loOperation = null;
                    goto EndLine;
                }

                // Only the first XML row is checked for a zero X("009") and X("010"). Later rows
                // are used unchecked, and text that does not parse as a double throws into the
                // catch.
                if ((double.Parse(tmpXml.Rows[0][X("009")].ToString())) == 0)
                {
                    loLdcommon.gcErrormessage = "Invalid Service Amount.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    BllMethods.BllDispose(ref tmpXml);
                    BllMethods.BllDispose(ref loSeriesmaster);
                    BllMethods.BllDispose(ref loSetupparams);
                    loOperation = null;
                    goto EndLine;
                }

                if ((double.Parse(tmpXml.Rows[0][X("010")].ToString())) == 0)
                {
                    loLdcommon.gcErrormessage = "Invalid Service Tax parameter.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    BllMethods.BllDispose(ref tmpXml);
                    BllMethods.BllDispose(ref loSeriesmaster);
                    BllMethods.BllDispose(ref loSetupparams);
                    loOperation = null;
                    goto EndLine;

                }


                // Sorting by X("012") puts rows with the same key next to each other. The grouping
                // loop below depends on this, because it flushes a group only when the key differs
                // from the previous row's.
                tmpXml.TableName = X("011");
                tmpXml.DefaultView.Sort = X("012");
                tmpXml = tmpXml.DefaultView.ToTable();

                loTmpfilestream = null;
                // lcFilepath is concatenated directly, so its separator handling depends on
                // X("013"). The timestamp from X("015") varies the name between runs.
                lcTmpfile = lcFilepath + X("013") + tcExchcode.Trim() + X("014") + DateTime.Now.ToString(X("015")) + X("016");
                // StreamWriter creates the file or overwrites an existing one with the same name.
                loTmpfilestream = new System.IO.StreamWriter(lcTmpfile);
                String lcVouchercode = string.Empty;
                string lcPrevvoucher = string.Empty;
                Double lnDebitAmt = 0;
                lssql = string.Empty;

                // The query is assembled from fixed fragments with no user input. Filling it gives
                // loSubquery the columns that the voucher rows below are added into.
                lssql += X("017");

                lssql += X("018");

                lssql += X("019");

                lssql += X("020");

                lssql += X("021");

                lssql += X("022");

                lssql += X("023");

                lssql += X("024");

                lssql += X("025");

                lssql += X("026");

                lssql += X("027");

                lssql += X("029");

                lssql += X("030");

                lssql += X("031");

                lssql += X("032");

                lssql += X("033");

                lssql += X("034");

                lssql += X("035");

                lssql += X("036");

                lssql += X("037");

                lssql += X("038");

                lssql += X("039");

                lssql += X("040");

                lssql += X("041");

                lssql += X("042");

                loLdcommon.moDataadapter = new OracleDataAdapter(lssql, loLdcommon.gcConn);

                loSubquery = new DataTable();
                loLdcommon.moDataadapter.Fill(loSubquery);

                lnserial = 0;
                lcSerial = string.Empty;

                // For each row, the previous group is flushed first if the key changed, and then
                // this row's amount is added. A row therefore always lands in the group of its own
                // key.
                for (int i = 0; i < tmpXml.Rows.Count; i++)
                {

                    // This check is skipped on the first row because lcPrevvoucher is still empty.
                    // It is also skipped after any row whose X("012") is empty, so such a row does
                    // not close its group.
                    if (!string.IsNullOrEmpty(lcPrevvoucher))
                    {
                        if (!lcPrevvoucher.Equals(Convert.ToString(tmpXml.Rows[i][X("012")])))
                        {
                            // A group whose rounded total is exactly zero produces no voucher.
                            // lnDebitAmt is already zero, so the next group starts clean.
                            if (lnDebitAmt != 0)
                            {
                                // loSeriesmaster is reused as a scratch table. Clear drops its
                                // earlier rows so Rows[0] below comes from this query.
                                loSeriesmaster.Clear();

                                // Looks up the series record for the session's firm, financial
                                // year, series code and tag. Its X("058") value becomes the
                                // voucher serial.
                                lssql = X("051") + loLdcommon.gcFirmnumber + X("052");
                                lssql = lssql + X("053") + loLdcommon.gcFinancialyear + X("054") + lcSeriescodesql + X("054") + lcSeriestagsql + X("057");
                                loLdcommon.moDataadapter = new OracleDataAdapter(lssql, loLdcommon.gcConn);

                                loLdcommon.moDataadapter.Fill(loSeriesmaster);
                                if (loSeriesmaster.Rows.Count == 0)
                                {
                                    // This failure path closes the writer and connection but
                                    // leaves the partly written file on disk. tcOutputfile stays
                                    // null.
                                    if (loTmpfilestream != null)
                                    {
                                        loTmpfilestream.Close();
                                    }


                                    loLdcommon.gcErrormessage = "Not able to find invoice with specified search criteria.";
                                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                                    {
                                        loLdcommon.gcConn.Close();
                                    }
                                    BllMethods.BllDispose(ref loTmpfilestream);
                                    BllMethods.BllDispose(ref tmpXml);
                                    BllMethods.BllDispose(ref loSeriesmaster);
                                    BllMethods.BllDispose(ref loSetupparams);
                                    goto EndLine;
                                }
                                lnserial = Convert.ToInt32(loSeriesmaster.Rows[0][X("058")]);

                                lcVouchercode = lnserial.ToString().Trim();
                                // Example: serial 42 with series code "JV" gives X("059") + "JV
                                // " + "0000042". PadRight and PadLeft only lengthen the parts, so
                                // a longer code or serial is kept whole.
                                lcVouchercode = X("059") + tcSeriescode.PadRight(5, ' ') + lcVouchercode.PadLeft(7, '0');

                                loSeriesmaster.Clear();
                                // Runs the same lookup a second time and keeps its X("058") value
                                // in lcSerial, separately from the voucher code already built.
                                lssql = X("051") + loLdcommon.gcFirmnumber + X("052");
                                lssql = lssql + X("053") + loLdcommon.gcFinancialyear + X("054") + lcSeriescodesql + X("054") + lcSeriestagsql + X("057");
                                loLdcommon.moDataadapter = new OracleDataAdapter(lssql, loLdcommon.gcConn);
                                loLdcommon.moDataadapter.Fill(loSeriesmaster);
                                if (loSeriesmaster.Rows.Count == 0)
                                {
                                    if (loTmpfilestream != null)
                                    {
                                        loTmpfilestream.Close();
                                    }

                                    loLdcommon.gcErrormessage = "Not able to find invoice with specified search criteria.";
                                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                                    {
                                        loLdcommon.gcConn.Close();
                                    }
                                    BllMethods.BllDispose(ref loTmpfilestream);
                                    BllMethods.BllDispose(ref tmpXml);
                                    BllMethods.BllDispose(ref loSeriesmaster);
                                    BllMethods.BllDispose(ref loSetupparams);
                                    goto EndLine;
                                }
                                lnserial = Convert.ToInt32(loSeriesmaster.Rows[0][X("058")]);
                                lcSerial = lnserial.ToString().Trim();

                                //Add one row

                                DataRow loDrow = loSubquery.NewRow();
                                // The first row of the pair posts the group total to tcDebitac,
                                // marked with X("071"). The group's key and X("065") come from row
                                // i-1, the last row of the group just ended.
                                loDrow[X("060")] = lcVouchercode;
                                loDrow[X("061")] = tdTransactiondate;
                                loDrow[X("028")] = tcExchcode;
                                loDrow[X("062")] = 0;
                                loDrow[X("063")] = X("064");
                                loDrow[X("065")] = Convert.ToString(tmpXml.Rows[i - 1][X("065")]);
                                loDrow[X("066")] = X("067");
                                loDrow[X("068")] = Convert.ToString(tcDebitac);
                                // The stored amount is the absolute value, so a negative group
                                // total is written as a positive figure. The text-file lines keep
                                // the sign.
                                loDrow[X("069")] = Math.Abs(Convert.ToDouble(lnDebitAmt.ToString()));
                                loDrow[X("070")] = X("071");
                                loDrow[X("072")] = tcNarrationline1;
                                loDrow[X("073")] = tcNarrationline2;
                                loDrow[X("074")] = tcNarrationline3;
                                loDrow[X("075")] = tcNarrationline4;
                                loDrow[X("076")] = 0;
                                loDrow[X("077")] = 0;
                                loDrow[X("078")] = 0;
                                loDrow[X("079")] = 0;
                                loDrow[X("080")] = 0;
                                loDrow[X("081")] = 0;
                                loDrow[X("082")] = X("067");
                                loDrow[X("083")] = DBNull.Value;
                                loDrow[X("084")] = DBNull.Value;
                                loSubquery.Rows.Add(loDrow);

                                // The second row repeats the voucher code and total but posts to
                                // the group's own X("012") key, marked with X("086"). Each flushed
                                // group therefore adds exactly two rows.
                                loDrow = loSubquery.NewRow();
                                loDrow[X("060")] = lcVouchercode;
                                loDrow[X("061")] = tdTransactiondate;
                                loDrow[X("028")] = tcExchcode;
                                loDrow[X("062")] = 0;
                                loDrow[X("063")] = X("064");
                                loDrow[X("065")] = Convert.ToString(tmpXml.Rows[i - 1][X("065")]);
                                loDrow[X("066")] = X("067");
                                loDrow[X("068")] = Convert.ToString(tmpXml.Rows[i - 1][X("012")]);
                                loDrow[X("069")] = Math.Abs(Convert.ToDouble(lnDebitAmt.ToString()));
                                loDrow[X("070")] = X("086");
                                loDrow[X("072")] = tcNarrationline1;
                                loDrow[X("073")] = tcNarrationline2;
                                loDrow[X("074")] = tcNarrationline3;
                                loDrow[X("075")] = tcNarrationline4;
                                loDrow[X("076")] = 0;
                                loDrow[X("077")] = 0;
                                loDrow[X("078")] = 0;
                                loDrow[X("079")] = 0;
                                loDrow[X("080")] = 0;
                                loDrow[X("081")] = 0;
                                loDrow[X("082")] = X("067");
                                loDrow[X("083")] = DBNull.Value;
                                loDrow[X("084")] = DBNull.Value;
                                loSubquery.Rows.Add(loDrow);
                                // Writes two text lines that mirror the two table rows, joined by
                                // the X("087") separators. The date format comes from X("088"),
                                // and X("092") and X("094") sit between the amount and the
                                // narrations on the debit and key lines respectively.
                                loTmpfilestream.WriteLine(lcVouchercode + X("087") + tdTransactiondate.ToString(X("088")) + X("087") + tcExchcode + X("090") + Convert.ToString(tmpXml.Rows[i - 1][X("065")]) + X("091") + tcDebitac + X("087") + lnDebitAmt.ToString() + X("092") + tcNarrationline1 + X("087") + tcNarrationline2 + X("087") + tcNarrationline3 + X("087") + tcNarrationline4 + X("093"));
                                loTmpfilestream.WriteLine(lcVouchercode + X("087") + tdTransactiondate.ToString(X("088")) + X("087") + tcExchcode + X("090") + Convert.ToString(tmpXml.Rows[i - 1][X("065")]) + X("091") + Convert.ToString(tmpXml.Rows[i - 1][X("012")]) + X("087") + lnDebitAmt.ToString() + X("094") + tcNarrationline1 + X("087") + tcNarrationline2 + X("087") + tcNarrationline3 + X("087") + tcNarrationline4 + X("093"));

                                // Resets the total only after a voucher is written, ready for the
                                // group starting at row i.
                                lnDebitAmt = 0;
                            }

                        }
                    }

                    if (Convert.ToDouble(tmpXml.Rows[i][X("095")]) != 0)
                    {
                        // The row amount is X("095") × X("009") × X("010") / 100, rounded to two
                        // places before it is added. For example, 3 × 125.5 × 18 / 100 = 67.77.
                        // Rounding per row means a group's total is the sum of already rounded
                        // amounts.
                        lnDebitAmt = lnDebitAmt + (Math.Round(Convert.ToDouble(tmpXml.Rows[i][X("095")]) * Convert.ToDouble(tmpXml.Rows[i][X("009")]) * Convert.ToDouble(tmpXml.Rows[i][X("010")]) / 100, 2));
                    }
                    // Recorded after accumulation so the next iteration can tell whether this
                    // row's group has ended.
                    lcPrevvoucher = Convert.ToString(tmpXml.Rows[i][X("012")]);

                }

                // The loop flushes a group only when it sees the next key, so the last group is
                // written here. Its values come from the last row of the sorted table.
                if (lnDebitAmt != 0)
                {
                    loSeriesmaster.Clear();

                    lssql = X("051") + loLdcommon.gcFirmnumber + X("052");
                    lssql = lssql + X("053") + loLdcommon.gcFinancialyear + X("054") + lcSeriescodesql + X("054") + lcSeriestagsql + X("057");
                    loLdcommon.moDataadapter = new OracleDataAdapter(lssql, loLdcommon.gcConn);

                    loLdcommon.moDataadapter.Fill(loSeriesmaster);
                    if (loSeriesmaster.Rows.Count == 0)
                    {
                        // On this path only the writer and connection are closed before exiting
                        // with a null result. The finally block then disposes the adapter and
                        // connection.
                        loTmpfilestream.Close();
                        loLdcommon.gcErrormessage = "Not able to find invoice with specified search criteria.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        goto EndLine;
                    }

                    lnserial = Convert.ToInt32(loSeriesmaster.Rows[0][X("058")]);

                    lcVouchercode = lnserial.ToString().Trim();
                    lcVouchercode = X("059") + tcSeriescode.PadRight(5, ' ') + lcVouchercode.PadLeft(7, '0');

                    loSeriesmaster.Clear();

                    lssql = X("051") + loLdcommon.gcFirmnumber + X("052");
                    lssql = lssql + X("053") + loLdcommon.gcFinancialyear + X("054") + lcSeriescodesql + X("054") + lcSeriestagsql + X("057");
                    loLdcommon.moDataadapter = new OracleDataAdapter(lssql, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loSeriesmaster);

                    lnserial = Convert.ToInt32(loSeriesmaster.Rows[0][X("058")]);
                    lcSerial = lnserial.ToString().Trim();

                    //Add one row

                    DataRow loDrow = loSubquery.NewRow();
                    loDrow[X("060")] = lcVouchercode;
                    loDrow[X("061")] = tdTransactiondate;
                    loDrow[X("028")] = tcExchcode;
                    loDrow[X("062")] = 0;
                    loDrow[X("063")] = X("064");
                    loDrow[X("065")] = Convert.ToString(tmpXml.Rows[tmpXml.Rows.Count - 1][X("065")]);
                    loDrow[X("066")] = X("067");
                    loDrow[X("068")] = Convert.ToString(tcDebitac);
                    loDrow[X("069")] = Math.Abs(Convert.ToDouble(lnDebitAmt.ToString()));
                    loDrow[X("070")] = X("071");
                    loDrow[X("072")] = tcNarrationline1;
                    loDrow[X("073")] = tcNarrationline2;
                    loDrow[X("074")] = tcNarrationline3;
                    loDrow[X("075")] = tcNarrationline4;
                    loDrow[X("076")] = 0;
                    loDrow[X("077")] = 0;
                    loDrow[X("078")] = 0;
                    loDrow[X("079")] = 0;
                    loDrow[X("080")] = 0;
                    loDrow[X("081")] = 0;
                    loDrow[X("082")] = X("067");
                    loDrow[X("083")] = DBNull.Value;
                    loDrow[X("084")] = DBNull.Value;
                    loSubquery.Rows.Add(loDrow);

                    loDrow = loSubquery.NewRow();
                    loDrow[X("060")] = lcVouchercode;
                    loDrow[X("061")] = tdTransactiondate;
                    loDrow[X("028")] = tcExchcode;
                    loDrow[X("062")] = 0;
                    loDrow[X("063")] = X("064");
                    loDrow[X("065")] = Convert.ToString(tmpXml.Rows[tmpXml.Rows.Count - 1][X("065")]);
                    loDrow[X("066")] = X("067");
                    loDrow[X("068")] = Convert.ToString(tmpXml.Rows[tmpXml.Rows.Count - 1][X("012")]);
                    loDrow[X("069")] = Math.Abs(Convert.ToDouble(lnDebitAmt.ToString()));
                    loDrow[X("070")] = X("086");
                    loDrow[X("072")] = tcNarrationline1;
                    loDrow[X("073")] = tcNarrationline2;
                    loDrow[X("074")] = tcNarrationline3;
                    loDrow[X("075")] = tcNarrationline4;
                    loDrow[X("076")] = 0;
                    loDrow[X("077")] = 0;
                    loDrow[X("078")] = 0;
                    loDrow[X("079")] = 0;
                    loDrow[X("080")] = 0;
                    loDrow[X("081")] = 0;
                    loDrow[X("082")] = X("067");
                    loDrow[X("083")] = DBNull.Value;
                    loDrow[X("084")] = DBNull.Value;
                    loSubquery.Rows.Add(loDrow);
                    loTmpfilestream.WriteLine(lcVouchercode + X("087") + tdTransactiondate.ToString(X("088")) + X("087") + tcExchcode + X("090") + Convert.ToString(tmpXml.Rows[tmpXml.Rows.Count - 1][X("065")]) + X("091") + tcDebitac + X("087") + lnDebitAmt.ToString() + X("092") + tcNarrationline1 + X("087") + tcNarrationline2 + X("087") + tcNarrationline3 + X("087") + tcNarrationline4 + X("093"));
                    loTmpfilestream.WriteLine(lcVouchercode + X("087") + tdTransactiondate.ToString(X("088")) + X("087") + tcExchcode + X("090") + Convert.ToString(tmpXml.Rows[tmpXml.Rows.Count - 1][X("065")]) + X("091") + Convert.ToString(tmpXml.Rows[tmpXml.Rows.Count - 1][X("012")]) + X("087") + lnDebitAmt.ToString() + X("094") + tcNarrationline1 + X("087") + tcNarrationline2 + X("087") + tcNarrationline3 + X("087") + tcNarrationline4 + X("093"));
                }


                // The writer is closed before its path is handed out, so the file content is
                // flushed when the caller reads tcOutputfile.
                if (loTmpfilestream != null)
                {
                    loTmpfilestream.Close();
                }
                tcOutputfile = lcTmpfile;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                BllMethods.BllDispose(ref loTmpfilestream);

                BllMethods.BllDispose(ref tmpXml);

                BllMethods.BllDispose(ref loSeriesmaster);

                BllMethods.BllDispose(ref loSetupparams);
                // The reported count is loSubquery.Rows.Count. That is two rows per written
                // voucher plus any rows the initial fill returned.
                loLdcommon.gcErrormessage = "Transaction processed successfully. No. of " + "vouchers " + (loSubquery.Rows.Count);
                // Returns a copy made through DefaultView, so the caller's table is separate from
                // loSubquery.
                loOperation = loSubquery.DefaultView.ToTable();
                goto EndLine;
            }
            catch (Exception ex)
            {
                string lcErrorLinenumber = string.Empty;

                // When the stack trace matches X("101") past its first character, the text after
                // X("096"), skipping six more characters, is appended to the message as location
                // detail.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, X("101")))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, X("101")).Index > 0)
                    {
                        lcErrorLinenumber = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(X("096"), 0) + 6));
                    }
                }

                loLdcommon.gcErrormessage = X("097") + ex.Message + Environment.NewLine + X("098") + System.Reflection.MethodBase.GetCurrentMethod().Name + X("099") + lcErrorLinenumber;
                // lssql holds the last statement built before the failure, so the log shows which
                // query was in use.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", X("064"), lssql);
                if (loTmpfilestream != null)
                {
                    loTmpfilestream.Close();
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Any path already built is dropped, so a failed run never reports an output file
                // even if one was partly written.
                tcOutputfile = null;
                loOperation = null;
                goto EndLine;
            }
            finally
            {
                // Runs on every exit, including each goto. Both the adapter and the connection are
                // disposed and their fields nulled, so loLdcommon cannot be reused for another
                // call until gcConn is set again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
            EndLine:
            return loOperation;
        }
    }
}
