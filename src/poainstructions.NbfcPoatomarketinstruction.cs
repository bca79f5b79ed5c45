/*
 * Builds the instruction rows that send POA holdings to market for one DP. It first checks the
 * process bitness, the open connection in loLdcommon.gcConn, the depository, the DP master row,
 * the execution-date window and the three settlement filters. It can then total quantities from a
 * pipe-delimited response file. Next it runs one anonymous PL/SQL block that writes fixed-width
 * records into a temporary CLOB and returns an instruction cursor. The cursor rows are capped
 * against the response totals and given a files_records text. Status goes back through
 * loLdcommon.gcErrormessage, and the shared connection is closed before each return once it is
 * known to be open.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using Oracle.ManagedDataAccess.Client;

namespace Poatoobligation
{
    public partial class poainstructions : BllDisposable
    {
        /// <summary>
        /// Returns the instruction table, or null with the reason left in
        /// loLdcommon.gcErrormessage. The integer flags act only when equal to 1. tnCheckholding
        /// adds the holding-report records and tnProductpickup adds Header/Footer records.
        /// tnMultidp widens DP matching to the first two characters of tcDpid, and tnSpicepoa adds
        /// a '77' trade record and extra filler. tnOnlylasclient limits the POA client loop to
        /// lasclient='Y', and tnPoainNbfc chooses which firm number binds to :firmnumber. The
        /// caller must open loLdcommon.gcConn first, and the method closes it on the way out.
        /// </summary>
        public DataTable NbfcPoatomarketinstruction(int tnDatasessionid, string tcCashsettlementfilter,
            string tcPhysicalsettlementfilter, string tcDematsettlementfilter, DateTime tdPoadate, string tcDpid,
            int tnProductpickup, string tcDepository, string tcTransfercritieria, string tcBackend,
            DateTime tdExecutiondate, Ldcommon.ldclasslibrary loLdcommon, int tnPoainNbfc, string tcSecuritiesFirmnumber,
            int tnOnlylasclient, int tnSpicepoa, LdAddon.ldclasslibrary loLdAddon, Ldmasters.ldclasslibrary loLdmasters,
            int tnCheckholding, int tnMultidp, string tcResponseFile)
        {
            // Only a 32-bit process on a 64-bit OS is rejected here. On a 32-bit OS the whole
            // check is skipped and execution continues.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage =
                        "Please run software in 64 bit operating system. 64 bit version required for using Oracle drivers.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            // The method never opens the connection itself and relies on the caller's open
            // loLdcommon.gcConn, so nothing needs closing on this path.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Database connection failed.";
                return null;
            }

            // Only these two exact, case-sensitive values pass. The value is later spliced into
            // the PL/SQL text as a literal, so past this check that literal is always CDSL or
            // NSDL.
            if ((tcDepository != "CDSL") && (tcDepository != "NSDL"))
            {
                loLdcommon.gcErrormessage = "Depository type should be CDSL or NSDL";
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }

            // Filled from the PL/SQL cursor near the end; this is the table handed back on
            // success.
            DataTable dtInstruction = new DataTable();

            // Declared outside the try so the catch block can pass the last command text built to
            // the error log.
            string tcCommand = string.Empty;

            try
            {
                // A null or empty DP id stops processing before any query runs. A DP id made only
                // of spaces passes this test.
                if (string.IsNullOrEmpty(tcDpid))
                {
                    loLdcommon.gcErrormessage = "DPID is Blank.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Single quotes are doubled because tcDpid is concatenated into SQL literals here
                // and again in the PL/SQL block, so O'1 becomes O''1. The not-found message
                // further down shows this doubled form.
                tcDpid = tcDpid.Replace("'", "''");

                // getdpmaster receives the column list and the where clause as separate strings.
                // Only the row count of its result is used below, as an existence check for the
                // DP.
                DataTable loDatatable = loLdmasters.getdpmaster(1, tnDatasessionid,
                    " Select DpId, BoId, DpName, Address1, Address2, Address3, City, Pin, Tel, Fax, EmailId , Contactperson , Designation , Usertype, Usercode, " +
                    " Bankname as Bank_Name , Bankbranch as Branch_Name , DpBankBacnum as Bacnum , Ifsccode , Micrcode , Dpperbankname as Personalname , Bankcrd as Card , Bankatm as Atm , " +
                    " Bankcustid as Customerid , Bankaddress as Bank_Address , Bankemailid as Bankemail , Dptaxid , Dpitapan , Bankphone as Bankphone , Typeofaccount , Cmbpid As DPFirmCmbPid " +
                    " From sett_dp ", " where dpid='" + tcDpid + "'", "", tcBackend, loLdcommon);

                // getdpmaster signals success by leaving gcErrormessage starting with OK. Any
                // other prefix keeps the message it set and ends the method. A message shorter
                // than two characters makes Substring throw, which lands in the catch block.
                if (!(loLdcommon.gcErrormessage.Substring(0, 2) == "OK"))
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Zero rows means the DP id is not in sett_dp for this data session.
                if (loDatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "DPid record not found. DPID : " + tcDpid + "";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // The setup parameters fetched with code 5 supply the allowed execution window.
                // Only the first row's Fromdate and Todate are read.
                DataTable dtSettdays = loLdcommon.getsetupparameters(tnDatasessionid, 5);

                if (!(loLdcommon.gcErrormessage.Substring(0, 2) == "OK"))
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }


                // Both bounds are inclusive: an execution date equal to Fromdate or Todate passes,
                // and one a day before Fromdate fails. Whole DateTime values are compared, so a
                // time part on either side takes part.
                if ((tdExecutiondate < Convert.ToDateTime(dtSettdays.Rows[0]["Fromdate"])) ||
                    (tdExecutiondate > Convert.ToDateTime(dtSettdays.Rows[0]["Todate"])))
                {
                    loLdcommon.gcErrormessage = "Execution date is not in(" +
                                                Convert.ToString(Convert.ToDateTime(dtSettdays.Rows[0]["Fromdate"])) +
                                                " : " + Convert.ToString(Convert.ToDateTime(dtSettdays.Rows[0]["Todate"]));
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Each of the three settlement filters is required. Each is bound as a parameter
                // in the PL/SQL block and appears in the final cursor's settno list.
                if (string.IsNullOrEmpty(tcCashsettlementfilter))
                {
                    loLdcommon.gcErrormessage = "Cash settlement transaction data is not available";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                if (string.IsNullOrEmpty(tcPhysicalsettlementfilter))
                {
                    loLdcommon.gcErrormessage = "Physical settlement transaction data is not available";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                if (string.IsNullOrEmpty(tcDematsettlementfilter))
                {
                    loLdcommon.gcErrormessage = "Dematerlised settlement transaction data is not available";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }


                // Set true only when a response file path is given; it switches on the quantity
                // capping in the final loop.
                bool blnresponsefile = false;
                DataTable loRecorddetails = new DataTable();


                tcCommand = string.Empty;

                // The 1=2 predicate returns no rows, so the fill only creates the column schema,
                // leaving an empty table to hold the response-file totals. Its columns are
                // filtertype, billrefno, trdqty, trdrate, isin_code, isin_name, party_code and
                // party_name.
                tcCommand = " Select setmast.tran_cat As filtertype, setmast.billrefno, settrn.trdqty, settrn.trdrate, settrn.isin_code, isin.name As isin_name, " +
                            " setmast.party_code, party.name As party_name " +
                            " From Sett_trn settrn, Sett_mast setmast, Sett_party party, Sett_isin isin " +
                            " Where setmast.slipprefix=settrn.slipprefix(+) and setmast.slipno=settrn.slipno(+) and setmast.party_code=settrn.party_code(+) " +
                            " and setmast.party_code=party.party_code(+) and settrn.isin_code=isin.isin_code(+) and 1=2 ";

                tcCommand += " Order By setmast.tran_cat, setmast.billrefno, settrn.trdqty ";

                // The adapter held in loLdcommon.moDataadapter is replaced for each query in this
                // method rather than kept per query.
                loLdcommon.moDataadapter = new OracleDataAdapter(tcCommand, loLdcommon.gcConn);

                loLdcommon.moDataadapter.Fill(loRecorddetails);

                // The three-column key lets Rows.Find locate a total by type, reference and ISIN,
                // and makes Rows.Add reject a second row with the same key.
                loRecorddetails.PrimaryKey = new DataColumn[]
                {
                    loRecorddetails.Columns["filtertype"], loRecorddetails.Columns["billrefno"],
                    loRecorddetails.Columns["isin_code"]
                };


                // An empty path skips the file entirely, while a path that does not exist ends the
                // method.
                if (!string.IsNullOrEmpty(tcResponseFile))
                {
                    blnresponsefile = true;
                    if (!File.Exists(tcResponseFile))
                    {
                        loLdcommon.gcErrormessage = "File does not exists , File : " + tcResponseFile.Trim() + ".";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }

                    DataRow dRow;

                    using StreamReader loReader = File.OpenText(tcResponseFile);
                    // The first line is read and discarded as a header, so a file holding only
                    // that line adds no totals.
                    string ln = loReader.ReadLine();

                    // Peek returns -1 at end of stream, so reading stops after the last line.
                    while (loReader.Peek() != -1)
                    {
                        string[] lcFileValues = loReader.ReadLine().Split('|');

                        // Every data line must split into exactly 10 pipe-separated fields. A
                        // single line of any other shape rejects the whole file, even after
                        // earlier lines were already totalled.
                        if (lcFileValues.Length != 10)
                        {
                            loReader.Close();
                            loLdcommon.gcErrormessage =
                                "File transaction data length is changed, please check with your service provider.";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }

                        // Field positions used: 2 is the ISIN, 4 goes to filtertype, 5 to
                        // billrefno, 6 is the quantity and 8 is tested against zero. Fields 0, 1,
                        // 3, 7 and 9 are not read.
                        string lcInsttype = lcFileValues[4];
                        string lcDpstype = lcFileValues[5];
                        string lcIsin = lcFileValues[2];
                        double lcDpsqty = Convert.ToDouble(lcFileValues[6]);
                        // Only lines whose field 8 parses to zero are totalled; all other lines
                        // are skipped without a message.
                        if (Convert.ToInt32(lcFileValues[8]) == 0)
                        {
                            // Lines sharing the same type, reference and ISIN are summed. Two
                            // lines of 100 and 50 for one key leave a single row with trdqty 150.
                            dRow = loRecorddetails.Rows.Find(new object[] { lcInsttype, lcDpstype, lcIsin });

                            if (dRow == null)
                            {
                                DataRow dr = loRecorddetails.NewRow();
                                dr["filtertype"] = lcInsttype;
                                dr["billrefno"] = lcDpstype;
                                dr["isin_code"] = lcIsin;
                                dr["trdqty"] = lcDpsqty;

                                loRecorddetails.Rows.Add(dr);
                            }
                            else
                            {
                                dRow["trdqty"] = (Convert.ToDouble(dRow["trdqty"]) + lcDpsqty);
                            }
                        }
                    }

                    // This explicit Close releases the file before the branch filters are built;
                    // the using declaration disposes the reader again at scope end.
                    if (loReader != null)
                    {
                        loReader.Close();
                    }
                }

                // These four fragments are appended to SQL text later. Each stays empty when no
                // branch restriction applies, and the queries then cover all branches.
                string lcFamilycondition = string.Empty;
                string lcBranchcondition = string.Empty;
                string lcOnlybranch = string.Empty;
                string lcaccbalftr = string.Empty;

                // Restrictions apply only when the login branch id starts with C and is not
                // exactly CON.
                if ((((loLdcommon.gcBranchid.Substring(0, 1) == "C") && loLdcommon.gcBranchid != "CON")))
                {
                    // With gnSubho equal to 1 the user covers a list of branches; otherwise only
                    // the single gcBranchcode is used.
                    if ((loLdcommon.gnSubho == 1))
                    {
                        lcBranchcondition = " And (";
                        lcOnlybranch = " And (";
                        lcFamilycondition = " And (";
                        // Builds three parallel OR lists from gaSubbranchho, one per column name
                        // used by different queries: Party.Branch, Branch and Branch_cd. For
                        // entries B1, B2 and a blank, the Party.Branch list becomes And (
                        // Party.Branch='B1' Or  Party.Branch='B2').
                        for (int loCnt = 0; loCnt <= (loLdcommon.gaSubbranchho.Length - 1); loCnt++)
                        {
                            lcBranchcondition = lcBranchcondition + " Party.Branch='" + loLdcommon.gaSubbranchho[loCnt] +
                                                "'";
                            lcOnlybranch = lcOnlybranch + " Branch='" + loLdcommon.gaSubbranchho[loCnt] + "'";
                            lcFamilycondition = lcFamilycondition + " Branch_cd='" + loLdcommon.gaSubbranchho[loCnt] + "'";

                            // The closing parenthesis and the break are added only when the next
                            // entry is blank; a non-blank next entry adds Or instead.
                            if (((loCnt + 1) <= (loLdcommon.gaSubbranchho.Length - 1)))
                            {
                                if (!(loLdcommon.gaSubbranchho[loCnt + 1].Trim() == string.Empty))
                                {
                                    lcBranchcondition = lcBranchcondition + " Or ";
                                    lcOnlybranch = lcOnlybranch + " Or ";
                                    lcFamilycondition = lcFamilycondition + " Or ";
                                }
                                else
                                {
                                    lcBranchcondition = lcBranchcondition + ")";
                                    lcOnlybranch = lcOnlybranch + ")";
                                    lcFamilycondition = lcFamilycondition + ")";
                                    break;
                                }
                            }
                        }

                        // A second OR list is built only when at least one hierarchy filter flag
                        // is set. It reads gaSubbranchcode, not gaSubbranchho.
                        if ((((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1) ||
                              (loLdcommon.gnDealerfilter == 1) || (loLdcommon.gnTeamleaderfilter == 1) ||
                              (loLdcommon.gnIntroducerfilter == 1) || (loLdcommon.gnRelationshipfilter == 1) ||
                              (loLdcommon.gnCurDealerfilter == 1))))
                        {
                            lcaccbalftr = lcaccbalftr + " And (";
                            for (int loCnt = 0; loCnt <= (loLdcommon.gaSubbranchcode.Length - 1); loCnt++)
                            {
                                // The first set flag wins in this order: family, sub-family,
                                // dealer, current dealer, team leader, introducer. When none of
                                // these is set, the relationship column is used, since that flag
                                // is then the one that passed the outer test.
                                if ((loLdcommon.gnFamilyfilter == 1))
                                {
                                    lcaccbalftr = lcaccbalftr + "Party.Family='" + loLdcommon.gaSubbranchcode[loCnt] +
                                                  "'";
                                }
                                else if ((loLdcommon.gnSubFamilyfilter == 1))
                                {
                                    lcaccbalftr = lcaccbalftr + "Party.SubFamily='" + loLdcommon.gaSubbranchcode[loCnt] +
                                                  "'";
                                }
                                else if ((loLdcommon.gnDealerfilter == 1))
                                {
                                    lcaccbalftr = lcaccbalftr + "Party.Dealer='" + loLdcommon.gaSubbranchcode[loCnt] +
                                                  "'";
                                }
                                else if ((loLdcommon.gnCurDealerfilter == 1))
                                {
                                    lcaccbalftr = lcaccbalftr + "Party.CurrentDealer='" +
                                                  loLdcommon.gaSubbranchcode[loCnt] + "'";
                                }
                                else if ((loLdcommon.gnTeamleaderfilter == 1))
                                {
                                    lcaccbalftr = lcaccbalftr + "Party.TeamLeader='" + loLdcommon.gaSubbranchcode[loCnt] +
                                                  "'";
                                }
                                else if ((loLdcommon.gnIntroducerfilter == 1))
                                {
                                    lcaccbalftr = lcaccbalftr + "Party.Introducer='" + loLdcommon.gaSubbranchcode[loCnt] +
                                                  "'";
                                }
                                else
                                {
                                    lcaccbalftr = lcaccbalftr + "Party.Relationship='" + loLdcommon.gaSubbranchcode[loCnt] +
                                                  "'";
                                }
                                // Same closing rule as the branch lists: a blank next entry adds
                                // the parenthesis and stops the loop.
                                if (((loCnt + 1) <= (loLdcommon.gaSubbranchcode.Length - 1)))
                                {
                                    if (!(loLdcommon.gaSubbranchcode[loCnt + 1].Trim() == string.Empty))
                                    {
                                        lcaccbalftr = lcaccbalftr + " Or ";
                                    }
                                    else
                                    {
                                        lcaccbalftr = lcaccbalftr + ")";
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Single-branch users get plain equality conditions with no parentheses.
                        lcOnlybranch = " And Branch='" + loLdcommon.gcBranchcode + "'";
                        lcBranchcondition = " And Party.Branch='" + loLdcommon.gcBranchcode + "'";
                        lcFamilycondition = " And Branch_cd='" + loLdcommon.gcBranchcode + "'";
                    }
                }

                // This value feeds :firmnumber, while :securitiesfirmnumber always receives
                // tcSecuritiesFirmnumber. With tnPoainNbfc equal to 1 the two can differ;
                // otherwise both bind the same securities firm number.
                string lcFirmnumber = (tnPoainNbfc == 1) ? loLdcommon.gcFirmnumber : tcSecuritiesFirmnumber;


                // Starts an anonymous PL/SQL block. lbpdata is a temporary CLOB that collects
                // newline-ended fixed-width records, and lcinst is the ref cursor whose rows
                // become dtInstruction.
                tcCommand =
                    " Declare " +
                    " lbpdata clob; lcinst sys_refcursor; " +
                    " Begin " +
                    " dbms_lob.createtemporary(lbpdata,True); ";

                // The holding section writes report, header and profile records, then runs one
                // loop over matching parties.
                if (tnCheckholding == 1)
                {
                    // rpad pads with the given character or truncates to the exact width, so every
                    // field takes a fixed number of characters. For example, rpad('Report',12,' ')
                    // gives Report followed by six spaces, and lpad('0',10,'0') gives ten zeros.
                    // Each appended record ends with chr(10), so there is one line per record.
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Report',12,' ')||rpad('1.0',5,' ')||rpad(' ',51,' ') " +
                                " ||rpad('CDSL',20,' ')||rpad('ISSLCV1',20,' ')||rpad(' ',156,' ')||rpad(' ',20,' ')||rpad(' ',20,' ') " +
                                " ||rpad(' ',80,' ')||chr(10)); ";

                    // With product pickup the header record carries Balance and an H marker;
                    // without it a blank '00' record is written instead.
                    if (tnProductpickup == 1)
                    {
                        tcCommand = tcCommand +
                                    " dbms_lob.append(lbpdata,'00'||rpad('Header',12,' ') " +
                                    " ||rpad('Balance',20,' ')||rpad(' ',27,' ')||rpad(' ',3,' ') " +
                                    " ||lpad('0',10,'0')||rpad(' ',10,' ')||rpad(' ',20,' ')||rpad('H',1,' ') " +
                                    " ||rpad(' ',33,' ')||chr(10)); ";
                    }
                    else
                    {
                        tcCommand = tcCommand +
                                    " dbms_lob.append(lbpdata,'00'||rpad(' ',12,' ')||rpad(' ',1488,' ')||chr(10)); ";
                    }

                    // The party loop opened here filters by :firmnumber and by the family and
                    // hierarchy fragments.
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'10'||rpad('PRFDTLS',12,' ')||rpad(' ',1500,' ')||chr(10)); " +
                                " For lrec In (Select Party.party_code From Sett_party Party Where Party.firmnumber=:firmnumber" +
                                lcFamilycondition + lcaccbalftr;

                    // The date is written as MMddyyyy and parsed back with the same mask, so the
                    // comparison does not depend on the session's date format. Parties qualify
                    // when trade_date is on or before tdPoadate.
                    tcCommand = tcCommand +
                                " and Party.trade_date<=to_date('" + tdPoadate.ToString("MMddyyyy") + "','MMddyyyy') ";

                    // With tnMultidp the party DP is matched on its first two characters only.
                    // Substring(0, 2) throws when the trimmed DP id is shorter than two
                    // characters, ending in the catch block.
                    if (tnMultidp == 1)
                    {
                        tcCommand = tcCommand +
                                    " and substr(Party.dpid,1,2)='" +
                                    tcDpid.Trim().Substring(0, 2) + "') Loop ";
                    }
                    else
                    {
                        tcCommand = tcCommand +
                                    " and Party.dpid='" + tcDpid.Trim() + "') Loop ";
                    }

                    // rpad('1',1,'0') leaves 1 unchanged, and rpad('TransList',300,' ') pads the
                    // label out to 300 characters.
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'11'||rpad('CC',2,' ')||rpad(' ',1500,' ')||chr(10)); " +
                                " dbms_lob.append(lbpdata,'66'||rpad('TradeData',8,' ') " +
                                " ||rpad(' ',20,' ')||rpad('1',1,'0') " +
                                " ||rpad('TransList',300,' ')||rpad(' ',1180,' ')||chr(10)); ";

                    if (tnProductpickup == 1)
                    {
                        tcCommand = tcCommand +
                                    " dbms_lob.append(lbpdata,'00'||rpad('Footer',12,' ')||rpad(' ',1488,' ')||chr(10)); ";
                    }

                    // This report record closes each iteration of the holding loop, so it is
                    // written once per matching party.
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Report',12,' ')||rpad('1.0',5,' ')||rpad(' ',51,' ') " +
                                " ||rpad('NSDL',20,' ')||rpad('ISSLCV1',20,' ')||rpad(' ',156,' ')||rpad(' ',20,' ')||rpad(' ',20,' ') " +
                                " ||rpad(' ',80,' ')||chr(10)); End Loop; ";
                }


                // From here on, records are written whether or not tnCheckholding is set.
                tcCommand = tcCommand +
                            " dbms_lob.append(lbpdata,'00'||rpad('Report',12,' ')||rpad('1.0',5,' ')||rpad(' ',51,' ') " +
                            " ||rpad('NSDL',20,' ')||rpad('ISSLCV1',20,' ')||rpad(' ',156,' ')||rpad(' ',20,' ')||rpad(' ',20,' ') " +
                            " ||rpad(' ',80,' ')||chr(10)); ";


                // This header layout differs from the holding-section header: it puts an H right
                // after Balance's padding and adds 60 blank characters before the second H.
                if (tnProductpickup == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Header',12,' ') " +
                                " ||rpad('Balance',20,' ')||rpad(' ',27,' ')||rpad(' ',3,' ') " +
                                " ||rpad('H',1,' ')||lpad('0',10,'0')||rpad(' ',10,' ') " +
                                " ||rpad(' ',20,' ')||rpad(' ',40,' ')||rpad('H',1,' ') " +
                                " ||rpad(' ',33,' ')||chr(10)); ";
                }
                else
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad(' ',12,' ')||rpad(' ',2068,' ')||chr(10)); ";
                }

                tcCommand = tcCommand +
                            " dbms_lob.append(lbpdata,'10'||rpad('PRFDTLS',12,' ')||rpad(' ',2068,' ')||chr(10)); ";

                // This loop matches the party DP with LIKE on a prefix. With tnMultidp and tcDpid
                // X1234, every dpid beginning with X1 matches; without it, every dpid beginning
                // with X1234 matches.
                tcCommand = tcCommand +
                            " For lrec In (Select Party.party_code From Sett_party Party Where Party.firmnumber=:firmnumber";

                if (tnMultidp == 1)
                {
                    tcCommand = tcCommand +
                                " and Party.dpid like '" + tcDpid.Trim().Substring(0, 2) + "%' ";
                }
                else
                {
                    tcCommand = tcCommand +
                                " and Party.dpid like '" + tcDpid.Trim() + "%' ";
                }

                // Only parties with active='Y' take part here, unlike the holding loop above.
                tcCommand = tcCommand +
                            " and Party.active='Y' " + lcFamilycondition + lcaccbalftr + " ) Loop ";

                // rpad('SRDPDTLS',2,' ') truncates the label to SR, because the width is shorter
                // than the text.
                tcCommand = tcCommand +
                            " dbms_lob.append(lbpdata,'11'||rpad('CC',2,' ')||rpad(' ',2068,' ')||chr(10)); " +
                            " dbms_lob.append(lbpdata,'33'||rpad('SRDPDTLS',2,' ')||rpad(' ',20,' ')||rpad(' ',2012,' ')||chr(10)); ";

                // Each active party then gets '44' and '55' records; the '55' record carries
                // zero-filled numeric fields.
                tcCommand = tcCommand +
                            " dbms_lob.append(lbpdata,'44'||rpad('FRClient',8,' ') " +
                            " ||rpad(' ',20,' ')||rpad(' ',372,' ')||rpad(' ',1640,' ')||chr(10)); ";

                if (tnProductpickup == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Footer',12,' ') " +
                                " ||rpad(' ',2068,' ')||chr(10)); ";
                }

                // Zero-valued amounts are written as zero-filled fixed widths, so lpad('0',15,'0')
                // gives fifteen zeros.
                tcCommand = tcCommand +
                            " dbms_lob.append(lbpdata,'55'||rpad('FromFRClient',11,' ') " +
                            " ||rpad(' ',20,' ')||lpad('0',15,'0') " +
                            " ||rpad('R',1,' ')||lpad('0',15,'0') " +
                            " ||lpad('0',15,'0')||lpad('0',15,'0') " +
                            " ||lpad('0',10,'0') " +
                            " ||rpad(' ',600,' ')||rpad(' ',1000,' ')||chr(10)); " +
                            " dbms_lob.append(lbpdata,'66'||rpad('TradeData',8,' ') " +
                            " ||rpad(' ',20,' ')||rpad('1',1,'0') " +
                            " ||rpad('TransList',300,' ') " +
                            " ||rpad(' ',48,' ')||rpad(' ',396,' ')||rpad(' ',396,' ')||rpad(' ',396,' ') " +
                            " ||rpad(' ',48,' ')||chr(10)); ";

                // With tnSpicepoa a '77' trade record is added per party, carrying :firmnumber
                // padded or cut to 13 characters.
                if (tnSpicepoa == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'77'||rpad('Trade',5,' ') " +
                                " ||rpad(' ',50,' ')||rpad(' ',20,' ')||rpad(' ',20,' ') " +
                                " ||rpad('50',2,'0')||rpad(' ',50,' ')||rpad('-1',2,'0')||rpad(' ',10,' ') ";
                    // The bind variable is split across strings so that it sits inside the rpad
                    // call. BindByName later resolves every occurrence of :firmnumber to one
                    // value.
                    tcCommand = tcCommand +
                                " ||rpad(:firmnumber";
                    tcCommand = tcCommand +
                                ",13,' ')||rpad(' ',10,' ')||rpad(' ',1307,' ')||rpad(' ',50,' ')||chr(10)); " +
                                " dbms_lob.append(lbpdata,'66'||rpad('TradeData',8,' ') " +
                                " ||rpad(' ',48,' ')||rpad(' ',396,' ')||rpad(' ',396,' ')||rpad(' ',396,' ') " +
                                " ||rpad(' ',48,' ')||chr(10)); ";
                }

                // Closes the active-party loop and opens a loop over every party of :firmnumber,
                // with no branch, DP or date filter.
                tcCommand = tcCommand +
                            " dbms_lob.append(lbpdata,'00'||rpad('Report',12,' ')||rpad('1.0',5,' ')||rpad(' ',51,' ') " +
                            " ||rpad('NSDL',20,' ')||rpad('ISSLDV1',20,' ')||rpad(' ',156,' ')||rpad(' ',20,' ')||rpad(' ',20,' ') " +
                            " ||rpad(' ',80,' ')||chr(10)); End Loop; " +
                            " For lrec In (Select Party.party_code From Sett_party Party Where Party.firmnumber=:firmnumber";

                // Each party in that loop gets an MF profile record, a CC record and a '22' record
                // with GMCMN padded to 10 characters.
                tcCommand = tcCommand +
                            " ) Loop " +
                            " dbms_lob.append(lbpdata,'10'||rpad('PRFMF',12,' ')||rpad(' ',2068,' ')||chr(10)); " +
                            " dbms_lob.append(lbpdata,'11'||rpad('CC',2,' ')||rpad(' ',2068,' ')||chr(10)); " +
                            " dbms_lob.append(lbpdata,'22'||rpad('SR',5,' ')||rpad(' ',100,' ') " +
                            " ||rpad(' ',60,' ')||lpad('0',15,'0') " +
                            " ||rpad(' ',25,' ')||rpad('GMCMN',10,' ') " +
                            " ||rpad(' ',200,' ')||chr(10)); End Loop; ";

                // Selects parties of the securities firm using the unprefixed Branch list.
                tcCommand = tcCommand +
                            " For lrec In (Select Party.party_code From Sett_party Party Where Party.firmnumber=:securitiesfirmnumber" +
                            lcOnlybranch;

                // Same MMddyyyy cutoff as the holding loop: trade_date on or before tdPoadate.
                tcCommand = tcCommand +
                            " and Party.trade_date<=to_date('" + tdPoadate.ToString("MMddyyyy") + "','MMddyyyy') ";

                tcCommand = tcCommand +
                            " ) Loop " +
                            " dbms_lob.append(lbpdata,'44'||rpad('FRClient',8,' ') " +
                            " ||rpad(' ',20,' ')||rpad(' ',372,' ')||rpad(' ',1640,' ')||chr(10)); " +
                            " dbms_lob.append(lbpdata,'55'||rpad('FromFRClient',11,' ') " +
                            " ||rpad(' ',20,' ')||lpad('0',15,'0') " +
                            " ||rpad('R',1,' ')||lpad('0',15,'0') " +
                            " ||lpad('0',15,'0')||lpad('0',15,'0') " +
                            " ||lpad('0',10,'0') " +
                            " ||rpad(' ',600,' ')||rpad(' ',1000,' ')||chr(10)); ";

                if (tnProductpickup == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Footer',12,' ') " +
                                " ||rpad(' ',2068,' ')||chr(10)); ";
                }

                tcCommand = tcCommand +
                            " dbms_lob.append(lbpdata,'66'||rpad('TradeData',8,' ') " +
                            " ||rpad(' ',20,' ')||rpad('1',1,'0') " +
                            " ||rpad('TransList',300,' ')||rpad(' ',1740,' ')||chr(10)); End Loop; ";

                if (tnProductpickup == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Header',12,' ') " +
                                " ||rpad('Balance',20,' ')||rpad(' ',27,' ')||rpad(' ',3,' ') " +
                                " ||rpad(' ',33,' ')||chr(10)); ";
                }

                // A single '77' record is written before the next loop. rpad cuts the 13-character
                // INRXXXXXXXXXX text to its first 11 characters.
                tcCommand = tcCommand +
                            " dbms_lob.append(lbpdata,'77'||rpad('Trade',5,' ') " +
                            " ||rpad(' ',50,' ')||rpad(' ',20,' ')||rpad(' ',20,' ') " +
                            " ||rpad('50',2,'0')||rpad(' ',50,' ')||rpad('-1',2,'0')||rpad(' ',10,' ') " +
                            " ||rpad(' ',5,' ')||rpad(' ',20,' ') " +
                            " ||rpad(' ',20,' ')||rpad(' ',20,' ')||rpad(' ',70,' ')||rpad('INRXXXXXXXXXX',11,' ') " +
                            " ||rpad(' ',10,' ')||chr(10)); " +
                            " For lrec In (Select setmast.party_code From Sett_mast setmast Where setmast.firmnumber=:securitiesfirmnumber";

                // Loops over Sett_mast rows of the securities firm with tradebustype D and
                // sec_type D in the cash settlement whose party passes lcBranchcondition. One '88'
                // record is written per row.
                tcCommand = tcCommand +
                            " and setmast.tradebustype='D' and setmast.sec_type='D' " +
                            " and setmast.settno In (Select settno From Sett_settlement Where ";

                // settno is compared with = to a single bind value, so each filter carries one
                // settlement number, not a list.
                tcCommand = tcCommand +
                            " settno=:cashsettlementfilter";

                tcCommand = tcCommand +
                            ") ";

                tcCommand = tcCommand +
                            " and setmast.party_code In (Select party_code From Sett_party Party Where 1=1 " + lcBranchcondition;

                // The branch condition sits inside the party subquery, so these two closing
                // parentheses end both that subquery and the loop's select.
                tcCommand = tcCommand +
                            " )) Loop " +
                            " dbms_lob.append(lbpdata,'88'||rpad('UnderTrade',9,' ')||rpad(' ',10,' ')||rpad(' ',20,' ')||rpad(' ',20,' ')||rpad(' ',50,' ') " +
                            " ||rpad(' ',64,' ')||rpad(' ',5,' ')||rpad(' ',5,' ')||rpad(' ',5,' ')||rpad(' ',20,' ')||rpad(' ',20,' ')||rpad(' ',20,' ') " +
                            " ||rpad(' ',70,' ')||rpad(' ',10,' ')||rpad(' ',10,' ')||chr(10)); ";

                if (tnProductpickup == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Footer',12,' ') " +
                                " ||rpad(' ',2068,' ')||chr(10)); ";
                }

                tcCommand = tcCommand +
                            " dbms_lob.append(lbpdata,'66'||rpad('TradeData',8,' ') " +
                            " ||rpad(' ',20,' ')||rpad('1',1,'0') " +
                            " ||rpad('TransList',300,' ')||rpad(' ',1740,' ')||chr(10)); ";

                if (tnProductpickup == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Header',12,' ') " +
                                " ||rpad(' ',33,' ')||chr(10)); ";
                }

                // Next loop: sec_type P rows in the physical settlement, with no branch
                // restriction.
                tcCommand = tcCommand +
                            " End Loop; " +
                            " For lrec In (Select setmast.party_code From Sett_mast setmast Where setmast.firmnumber=:securitiesfirmnumber";

                tcCommand = tcCommand +
                            " and setmast.tradebustype='D' and setmast.sec_type='P' " +
                            " and setmast.settno In (Select settno From Sett_settlement Where ";

                tcCommand = tcCommand +
                            " settno=:physicalsettlementfilter";

                tcCommand = tcCommand +
                            ")) Loop " +
                            " dbms_lob.append(lbpdata,'88'||rpad('UnderTrade',9,' ')||rpad(' ',10,' ')||rpad(' ',20,' ')||rpad(' ',20,' ')||rpad(' ',50,' ') " +
                            " ||rpad(' ',70,' ')||rpad(' ',10,' ')||rpad(' ',10,' ')||chr(10)); ";

                if (tnProductpickup == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Footer',12,' ') " +
                                " ||rpad(' ',2068,' ')||chr(10)); ";
                }

                // Same selection and record layout as the loop above, so each matching row writes
                // an '88' record in both loops.
                tcCommand = tcCommand +
                            " End Loop; " +
                            " For lrec In (Select setmast.party_code From Sett_mast setmast Where setmast.firmnumber=:securitiesfirmnumber";

                tcCommand = tcCommand +
                            " and setmast.tradebustype='D' and setmast.sec_type='P' " +
                            " and setmast.settno In (Select settno From Sett_settlement Where ";

                tcCommand = tcCommand +
                            " settno=:physicalsettlementfilter";

                tcCommand = tcCommand +
                            ")) Loop " +
                            " dbms_lob.append(lbpdata,'88'||rpad('UnderTrade',9,' ')||rpad(' ',10,' ')||rpad(' ',20,' ')||rpad(' ',20,' ')||rpad(' ',50,' ') " +
                            " ||rpad(' ',70,' ')||rpad(' ',10,' ')||rpad(' ',10,' ')||chr(10)); ";

                if (tnProductpickup == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Footer',12,' ') " +
                                " ||rpad(' ',2068,' ')||chr(10)); ";
                }

                // Demat loop: sec_type D rows in the demat settlement whose party passes the
                // unprefixed Branch list.
                tcCommand = tcCommand +
                            " End Loop; " +
                            " For lrec In (Select setmast.party_code From Sett_mast setmast Where setmast.firmnumber=:securitiesfirmnumber";

                tcCommand = tcCommand +
                            " and setmast.tradebustype='D' and setmast.sec_type='D' ";

                tcCommand = tcCommand +
                            " and setmast.party_code In (Select party_code From Sett_party Where 1=1 " + lcOnlybranch;

                tcCommand = tcCommand +
                            " ) and setmast.settno In (Select settno From Sett_settlement Where ";

                tcCommand = tcCommand +
                            " settno=:dematsettlementfilter";

                tcCommand = tcCommand +
                            ")) Loop " +
                            " dbms_lob.append(lbpdata,'88'||rpad('UnderTrade',9,' ')||rpad(' ',10,' ')||rpad(' ',20,' ')||rpad(' ',20,' ')||rpad(' ',50,' ') " +
                            " ||rpad(' ',70,' ')||rpad(' ',10,' ')||rpad(' ',10,' ')||chr(10)); ";

                if (tnProductpickup == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Footer',12,' ') " +
                                " ||rpad(' ',2068,' ')||chr(10)); ";
                }

                // Report record without a depository field, followed by header, profile and CC
                // lines and a depository record.
                tcCommand = tcCommand +
                            " End Loop; " +
                            " dbms_lob.append(lbpdata,'00'||rpad('Report',12,' ')||rpad('1.0',5,' ')||rpad(' ',51,' ') " +
                            " ||rpad('ISSLDV1',20,' ')||rpad(' ',156,' ')||rpad(' ',20,' ')||rpad(' ',20,' ') " +
                            " ||rpad(' ',80,' ')||chr(10)); ";

                if (tnProductpickup == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Header',12,' ') " +
                                " ||rpad(' ',33,' ')||chr(10)); ";
                }

                tcCommand = tcCommand +
                            " dbms_lob.append(lbpdata,'10'||rpad('PRFDTLS',12,' ')||rpad(' ',2068,' ')||chr(10)); " +
                            " dbms_lob.append(lbpdata,'11'||rpad('CC',2,' ')||rpad(' ',2068,' ')||chr(10)); ";

                // tcDepository is spliced in as a literal; the check at the top limits it to CDSL
                // or NSDL.
                tcCommand = tcCommand +
                            " dbms_lob.append(lbpdata,'00'||rpad('" + tcDepository + "',20,' ') ";

                tcCommand = tcCommand +
                            " ||rpad(' ',1488,' ')||chr(10)); ";

                if (tnProductpickup == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata,'00'||rpad('Footer',12,' ') " +
                                " ||rpad(' ',2068,' ')||chr(10)); ";
                }

                // The '99' record is a single dbms_lob.append whose expression is assembled from
                // the following pieces up to its chr(10). The holding variant writes a
                // nine-character zero field and an I; the other variant writes blanks of the same
                // widths.
                if (tnCheckholding == 1)
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata, " +
                                " '99'||rpad('SetlInstruction',14,' ') " +
                                " ||rpad('0',9,'0')||rpad(' ',11,' ')||rpad(' ',12,' ')||rpad('I',1,' ') ";
                }
                else
                {
                    tcCommand = tcCommand +
                                " dbms_lob.append(lbpdata, " +
                                " '99'||rpad('SetlInstruction',14,' ') " +
                                " ||rpad(' ',9,' ')||rpad(' ',11,' ')||rpad(' ',12,' ')||rpad(' ',1,' ') ";
                }

                // Shared fixed-width middle part. rpad('0',1,'0') yields 0, and the 'N' literals
                // are written unpadded as single characters.
                tcCommand = tcCommand +
                            " ||'15' " +
                            " ||lpad('0',16,'0')||rpad(' ',182,' ')||rpad(' ',212,' ')||rpad(' ',212,' ') " +
                            " ||rpad(' ',212,' ') " +
                            " ||rpad(' ',212,' ')||rpad(' ',95,' ')||rpad(' ',250,' ')||rpad(' ',281,' ') " +
                            " ||rpad(' ',250,' ') " +
                            " ||rpad(' ',31,' ')||rpad(' ',7,' ')||rpad(' ',1,' ') " +
                            " ||rpad(' ',1,' ')||rpad(' ',1,' ')||rpad('0',1,'0')||'N'||rpad(' ',1,' ') " +
                            " ||rpad(' ',1,' ')||rpad(' ',1,' ')||rpad(' ',6,' ')||'N'||rpad(' ',1,' ') " +
                            " ||'N'||rpad(' ',1,' ') ";

                // Both variants add 15 characters here: 11 blanks plus IDEN, or 15 blanks.
                if (tnCheckholding == 1)
                {
                    tcCommand = tcCommand +
                                " ||rpad(' ',11,' ')||rpad('IDEN',4,' ') ";
                }
                else
                {
                    tcCommand = tcCommand +
                                " ||rpad(' ',15,' ') ";
                }

                // Both variants add 116 characters, 20+82+2+4+8 starting with BRK or 116 blanks,
                // so later fields stay at the same offsets.
                if (tnCheckholding == 1)
                {
                    tcCommand = tcCommand +
                                " ||rpad('BRK',20,' ')||rpad(' ',82,' ')||rpad(' ',2,' ')||rpad(' ',4,' ') " +
                                " ||rpad(' ',8,' ')";
                }
                else
                {
                    tcCommand = tcCommand +
                                " ||rpad(' ',116,' ')";
                }

                // rpad('9999',4,'0') leaves 9999 unchanged because it is already four characters
                // long.
                tcCommand = tcCommand +
                            " ||rpad(' ',3,' ')||rpad(' ',4,' ')||rpad('KGITSEC (P)LTD SLN',128,' ') " +
                            " ||rpad(' ',1,' ')||rpad(' ',1,' ')||rpad(' ',16,' ')||rpad(' ',212,' ') " +
                            " ||rpad(' ',212,' ')||rpad(' ',82,' ')||rpad(' ',20,' ')||rpad(' ',20,' ') " +
                            " ||rpad(' ',20,' ')||rpad(' ',3,' ')||rpad(' ',3,' ')||rpad('SELVAVO',10,' ') " +
                            " ||rpad(' ',10,' ')||rpad(' ',100,' ')||rpad(' ',60,' ')||rpad(' ',20,' ') " +
                            " ||rpad('9999',4,'0')||rpad(' ',312,' ')||rpad(' ',15,' ') ";

                // The DP id prefix picks the tail. Ids starting with 12 end in I, and other ids of
                // two or more characters end in N. Ids shorter than two characters take a
                // differently laid-out tail ending in P and five blanks.
                if ((tcDpid.Trim().Length >= 2))
                {
                    if ((tcDpid.Substring(0, 2) == "12"))
                    {
                        tcCommand = tcCommand +
                                    " ||'0' " +
                                    " ||rpad(' ',3,' ')||rpad(' ',3,' ')||'0' " +
                                    " ||'0'||'1'||rpad(' ',2,' ')||rpad(' ',1,' ') " +
                                    " ||rpad(' ',10,' ')||rpad(' ',2,' ')||rpad(' ',6,' ')||rpad(' ',6,' ')||rpad(' ',1,' ')||'I' ";
                    }
                    else
                    {
                        tcCommand = tcCommand +
                                    " ||'0' " +
                                    " ||rpad(' ',3,' ')||rpad(' ',3,' ')||'0' " +
                                    " ||'0'||'1'||rpad(' ',2,' ')||rpad(' ',1,' ') " +
                                    " ||rpad(' ',10,' ')||rpad(' ',2,' ')||rpad(' ',6,' ')||rpad(' ',6,' ')||rpad(' ',1,' ')||'N' ";
                    }
                }
                else
                {
                    tcCommand = tcCommand +
                                " ||'0' " +
                                " ||rpad(' ',3,' ')||rpad(' ',3,' ') " +
                                " ||'0'||'1'||rpad(' ',2,' ')||rpad(' ',1,' ') " +
                                " ||rpad(' ',10,' ')||rpad(' ',10,' ')||rpad(' ',6,' ')||rpad(' ',6,' ') " +
                                " ||'P'||rpad(' ',5,' ') ";
                }

                tcCommand = tcCommand +
                            " ||rpad(' ',1,' ')||rpad(' ',38,' ')||rpad(' ',10,' ')||rpad(' ',1,' ') " +
                            " ||rpad(' ',30,' ')||rpad(' ',95,' ')||rpad(' ',5,' ')||rpad(' ',1,' ') " +
                            " ||rpad(' ',2,' ')||rpad(' ',1,' ')||rpad(' ',5,' ')||rpad(' ',1,' ')||rpad(' ',2,' ') ";

                // Adds 555 blanks with tnCheckholding and 15 with tnSpicepoa, so the '99' record
                // length depends on both flags.
                if ((tnCheckholding == 1))
                {
                    tcCommand = tcCommand +
                                " ||rpad(' ',555,' ')";
                }

                if ((tnSpicepoa == 1))
                {
                    tcCommand = tcCommand +
                                " ||rpad(' ',10,' ')||rpad(' ',5,' ')";
                }

                // rpad(' ',1,'N') yields a single space, because the input already has width 1 and
                // nothing is padded.
                tcCommand = tcCommand +
                            " ||rpad(' ',20,' ')||rpad('0',1,'0')||rpad(' ',1,' ')||rpad(' ',1,' ')||rpad(' ',1,' ') " +
                            " ||rpad('00',2,'0')||rpad(' ',11,' ')||rpad(' ',20,' ')||rpad(' ',20,' ')||rpad(' ',1,' ') " +
                            " ||rpad(' ',4,' ')||rpad(' ',10,' ')||rpad(' ',1,' ')||rpad(' ',1,'N') ";

                // The firm number is appended unpadded here, so its length shifts the following
                // fields; its next use pads it to 10.
                tcCommand = tcCommand +
                            " ||:firmnumber";

                tcCommand = tcCommand +
                            " ||rpad(' ',26,' ')||rpad(' ',7,' ')||rpad(' ',15,' ') " +
                            " ||rpad(' ',10,' ')||rpad(' ',6,' ')||rpad(' ',3,' ')||rpad(' ',29,' ') ";

                tcCommand = tcCommand +
                            " ||rpad(:firmnumber";

                // Closes the '99' record and opens the POA client loop over parties matching the
                // family and hierarchy fragments. The loop also keeps only parties with telno
                // available for the record.
                tcCommand = tcCommand +
                            ",10,' ')||chr(10)); " +
                            " For lrec In (Select Party.party_code, Party.telno From Sett_party Party Where 1=1 " +
                            lcFamilycondition + lcaccbalftr;

                // Keeps only parties that have D trades in Sett_mast for the login firm and
                // financial year.
                tcCommand = tcCommand +
                            " and Party.party_code In (Select party_code From Sett_mast Where 1=1 ";

                tcCommand = tcCommand +
                            " and firmnumber='" + loLdcommon.gcFirmnumber + "'";

                tcCommand = tcCommand +
                            " and tradebustype='D' ";

                tcCommand = tcCommand +
                            " and finyear='" + loLdcommon.gcFinancialyear + "'";

                // Drops parties listed in Sett_poa with status C for the login firm; the remaining
                // parties must belong to :firmnumber and have poa='Y'.
                tcCommand = tcCommand +
                            " ) and Party.party_code Not In (Select party_code From Sett_poa Where 1=1 ";

                tcCommand = tcCommand +
                            " and firmnumber='" + loLdcommon.gcFirmnumber + "'";

                tcCommand = tcCommand +
                            " and status='C') ";

                tcCommand = tcCommand +
                            " and Party.firmnumber=:firmnumber";

                tcCommand = tcCommand +
                            " and Party.poa='Y' ";

                // With tnOnlylasclient the loop is further limited to lasclient='Y'.
                if (tnOnlylasclient == 1)
                {
                    tcCommand = tcCommand +
                                " and Party.lasclient='Y' ";
                }

                // Each qualifying client gets one '22' record.
                tcCommand = tcCommand +
                            " ) Loop " +
                            " dbms_lob.append(lbpdata,'22'||rpad('SR',5,' ')||rpad(' ',100,' ') ";

                // rpad(:firmnumber,3,'0') keeps exactly three characters, so firm 12345 gives 123
                // and AB gives AB0.
                tcCommand = tcCommand +
                            " ||rpad(:firmnumber";

                tcCommand = tcCommand +
                            ",3,'0')||rpad(' ',60,' ')||lpad('0',15,'0') ";

                // The login firm number is zero-padded or cut to 5 characters. The party's telno
                // is then appended with no padding, so a telno of a different length moves every
                // later field of that record.
                tcCommand = tcCommand +
                            " ||rpad('" + loLdcommon.gcFirmnumber + "'";

                tcCommand = tcCommand +
                            ",5,'0')||lrec.telno||rpad(' ',8,' ') " +
                            " ||rpad(' ',1,' ')||rpad('N',1,' ')||rpad(' ',2,' ')||rpad(' ',1,' ')||rpad(' ',1,' ') " +
                            " ||rpad(' ',3,' ')||rpad(' ',40,' ')||rpad('MANAGER',20,' ')||rpad(' ',10,' ') ";

                // Firm number padded to 15 here and to 40 in the next field.
                tcCommand = tcCommand +
                            " ||rpad(:firmnumber";

                tcCommand = tcCommand +
                            ",15,' ')||rpad(' ',50,' ')||rpad(' ',50,' ') ";

                tcCommand = tcCommand +
                            " ||rpad(:firmnumber";

                tcCommand = tcCommand +
                            ",40,' ')||rpad('Suspense',40,' ')||rpad(' ',10,' ')||rpad(' ',30,' ') " +
                            " ||rpad(' ',20,' ')||rpad(' ',4,' ')||rpad(' ',2,' ')||rpad(' ',20,' ')||rpad(' ',8,' ')||rpad(' ',3,' ')||rpad(' ',20,' ') " +
                            " ||rpad(' ',1,' ')||rpad(' ',3,' ')||rpad(' ',1,' ')||rpad(' ',1,' ')||rpad(' ',1,' ') " +
                            " ||rpad(' ',2,' ')||rpad(' ',1,' ')||rpad(' ',8,' ')||rpad(' ',1,' ')||rpad(' ',1,' ') ";

                // Product pickup inserts one extra H character, making this record one character
                // longer than without it.
                if (tnProductpickup == 1)
                {
                    tcCommand = tcCommand +
                                " ||rpad('H',1,' ') ";
                }

                tcCommand = tcCommand +
                            " ||rpad(' ',1,' ')||rpad(' ',4,' ')||rpad(' ',1,' ')||rpad(' ',1,' ')||rpad(' ',4,' ') " +
                            " ||rpad(' ',184,' ')||rpad(' ',15,' ') " +
                            " ||rpad(' ',1428,' ')||rpad(' ',50,' ')||rpad('INRXXXXXXXXXX',11,' ') " +
                            " ||rpad('EASENYSEAXXXX',13,' ') ";

                // Depository literal again, padded to 20 characters.
                tcCommand = tcCommand +
                            " ||rpad('" + tcDepository + "',20,' ') ";

                // Finishes the client record and loop, then appends the EOD record, where
                // lpad('999999',6,'0') stays 999999. It then opens lcinst with one row per
                // settlement transaction line, joining Sett_mast, Sett_trn and Sett_party. Rows
                // are limited to the securities firm, the three settlement numbers and the branch
                // condition, and sett_dp rows of tcDpid supply party_memcode and party_usercode.
                // Rows come ordered by settno, party_code and billrefno. dbms_sql.return_result
                // hands the cursor back as the block's result set, with files_records starting
                // empty.
                tcCommand = tcCommand +
                            " ||rpad(' ',20,' ')||rpad(' ',16,' ')||rpad(' ',10,' ')||rpad(' ',1,' ') " +
                            " ||rpad(' ',3,' ')||rpad(' ',13,' ')||rpad(' ',13,' ')||rpad(' ',120,' ') " +
                            " ||rpad(' ',128,' ')||rpad(' ',1,' ')||rpad(' ',11,' ')||rpad(' ',38,' ')||rpad(' ',39,' ')||chr(10)); " +
                            " End Loop; " +
                            " dbms_lob.append(lbpdata,'0'||rpad(' ',14,' ') " +
                            " ||rpad('EOD',3,' ')||lpad('999999',6,'0')||rpad(' ',2068,' ')||chr(10)); " +
                            " Open lcinst For Select Party.dpid As party_id, Party.acno As party_acno, setmast.billrefno, setmast.party_code, " +
                            " settrn.trdqty As instqty, dp.Cmbpid As party_memcode, settrn.isin_code, dp.Usercode As party_usercode, " +
                            " Party.panno As party_panno, Party.aaccno As party_aaccno, setmast.settno As setlno, '' As files_records " +
                            " From Sett_mast setmast, Sett_trn settrn, Sett_party Party, sett_dp dp " +
                            " Where setmast.slipprefix=settrn.slipprefix and setmast.slipno=settrn.slipno and setmast.party_code=settrn.party_code " +
                            " and setmast.party_code=Party.party_code and dp.dpid='" + tcDpid + "' and Party.dpid like '" + (tnMultidp == 1 ? tcDpid.Trim().Substring(0, 2) : tcDpid.Trim()) + "%' and setmast.firmnumber=:securitiesfirmnumber " +
                            " and setmast.tradebustype='D' and setmast.settno In (:cashsettlementfilter, :physicalsettlementfilter, :dematsettlementfilter) " +
                            lcBranchcondition + " Order By setmast.settno, setmast.party_code, setmast.billrefno; dbms_sql.return_result(lcinst); End; ";


                // The whole block runs as one command on the shared connection.
                OracleCommand loInstructioncommand = new OracleCommand(tcCommand, loLdcommon.gcConn);
                // BindByName is needed because :firmnumber and :securitiesfirmnumber occur many
                // times in the text while each parameter is added only once. Positional binding
                // would instead pair parameters with occurrences in order.
                loInstructioncommand.BindByName = true;
                // A null firm number binds as DBNull, so the firm equality filters then match no
                // rows.
                loInstructioncommand.Parameters.Add("firmnumber", OracleDbType.Varchar2).Value =
                    (object)lcFirmnumber ?? DBNull.Value;
                loInstructioncommand.Parameters.Add("securitiesfirmnumber", OracleDbType.Varchar2).Value =
                    (object)tcSecuritiesFirmnumber ?? DBNull.Value;
                // These three were checked non-empty above and are bound as Varchar2 text.
                loInstructioncommand.Parameters.Add("cashsettlementfilter", OracleDbType.Varchar2).Value =
                    tcCashsettlementfilter;
                loInstructioncommand.Parameters.Add("physicalsettlementfilter", OracleDbType.Varchar2).Value =
                    tcPhysicalsettlementfilter;
                loInstructioncommand.Parameters.Add("dematsettlementfilter", OracleDbType.Varchar2).Value =
                    tcDematsettlementfilter;

                // Filling runs the whole block, and the result set returned from lcinst supplies
                // dtInstruction's columns and rows.
                loLdcommon.moDataadapter = new OracleDataAdapter(loInstructioncommand);

                loLdcommon.moDataadapter.Fill(dtInstruction);

                // An empty cursor counts as failure, so null is returned rather than an empty
                // table.
                if (dtInstruction.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = "No Data Available";
                    return null;
                }


                // Only Productid from the first Typemaster row of the login firm and financial
                // year is used; the other selected columns are not read in this method.
                DataTable loResponseprocessmaster = new DataTable();

                tcCommand =
                    " Select Productid, '' As customer_id, firmnumber As pool_account, firmnumber As ca_setupsid, " +
                    " firmnumber As ca_setupname, sysdate As setup_time, sysdate As request_time, " +
                    " sysdate As fetch_time, '' As files_name, '' As files_records, '' As response_time, " +
                    " '' As response_status, '' As response_reference, '' As response_remarks " +
                    " From Typemaster Where firmnumber='" + loLdcommon.gcFirmnumber + "'" + " and finyear='" +
                    loLdcommon.gcFinancialyear + "'";

                loLdcommon.moDataadapter = new OracleDataAdapter(tcCommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loResponseprocessmaster);

                if (loResponseprocessmaster.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Response Process Master data is not available.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                string lcInternaldownloadid = string.Empty;

                // Maps the product id to a download id. 5 gives DPCORPORATEINSTRUCTIONS; 2, 6, 7,
                // 10 and 11 give NSDLCORPORATEINSTRUCTIONS; any other value gives
                // CDSLCORPORATEINSTRUCTIONS. Convert.ToUInt32 throws on a null or negative
                // Productid, which reaches the catch block.
                switch (Convert.ToUInt32(loResponseprocessmaster.Rows[0]["Productid"]))
                {
                    case 5:
                        lcInternaldownloadid = "DPCORPORATEINSTRUCTIONS";
                        break;
                    case 6:
                    case 10:
                    case 11:
                        lcInternaldownloadid = "NSDLCORPORATEINSTRUCTIONS";
                        break;
                    case 2:
                        lcInternaldownloadid = "NSDLCORPORATEINSTRUCTIONS";
                        break;
                    case 7:
                        lcInternaldownloadid = "NSDLCORPORATEINSTRUCTIONS";
                        break;
                    default:
                        lcInternaldownloadid = "CDSLCORPORATEINSTRUCTIONS";
                        break;
                }


                // Rows are processed in cursor order, which matters because the response totals
                // are consumed row by row.
                for (int loCnt = 0; loCnt <= (dtInstruction.Rows.Count - 1); loCnt++)
                {
                    if (blnresponsefile)
                    {
                        // The lookup key is party_id and party_acno joined without a separator,
                        // the trimmed billrefno, and the untrimmed isin_code. It is matched
                        // against the file-built key of filtertype, billrefno and isin_code.
                        DataRow drResponse = loRecorddetails.Rows.Find(new object[]
                        {
                            Convert.ToString(dtInstruction.Rows[loCnt]["party_id"]).Trim() +
                            Convert.ToString(dtInstruction.Rows[loCnt]["party_acno"]).Trim(),
                            Convert.ToString(dtInstruction.Rows[loCnt]["billrefno"]).Trim(),
                            Convert.ToString(dtInstruction.Rows[loCnt]["isin_code"])
                        });

                        if (drResponse != null)
                        {
                            // A response total is used up greedily. With a total of 150 and rows
                            // of 100 then 80, the first row keeps 100 and leaves 50. The second
                            // row is cut to 50 and the total drops to 0, and any later row with
                            // that key is cut to 0.
                            if (
                                (Convert.ToDouble(dtInstruction.Rows[loCnt]["instqty"]) >=
                                 Convert.ToDouble(drResponse["trdqty"])))
                            {
                                dtInstruction.Rows[loCnt]["instqty"] = Convert.ToDouble(drResponse["trdqty"]);
                                drResponse["trdqty"] = 0;
                            }
                            else
                            {
                                // When the row is smaller than the remaining total, the row keeps
                                // its quantity and that amount is subtracted from the total.
                                if ((Convert.ToDouble(drResponse["trdqty"]) != 0))
                                {
                                    drResponse["trdqty"] = (Convert.ToDouble(drResponse["trdqty"]) -
                                                            Convert.ToDouble(dtInstruction.Rows[loCnt]["instqty"]));
                                }
                            }
                        }
                        else
                        {
                            // A row with no file total for its key gets quantity 0, but it stays
                            // in the table.
                            dtInstruction.Rows[loCnt]["instqty"] = 0;
                        }
                    }


                    // files_records is filled only when the DP row gave a non-empty Cmbpid;
                    // otherwise it keeps the empty value from the cursor.
                    if (!(string.IsNullOrEmpty(Convert.ToString(dtInstruction.Rows[loCnt]["party_memcode"]))))
                    {
                        // Builds a single-quoted JSON-like text per row, where Brokercode carries
                        // party_panno and BankAccountNo carries party_aaccno. The quantity goes
                        // through double, so 100.0 prints as 100, and setlno goes through Int32.
                        dtInstruction.Rows[loCnt]["files_records"] =
                            ("{'Productdata':  [ {'CompanyISIN':'" +
                             Convert.ToString(dtInstruction.Rows[loCnt]["isin_code"]) + "','Quantity':'" +
                             Convert.ToString(Convert.ToDouble(dtInstruction.Rows[loCnt]["instqty"])).Trim() +
                             "', 'DpID':'" + Convert.ToString(dtInstruction.Rows[loCnt]["party_usercode"]).Trim() +
                             "', 'ClientID':'" + Convert.ToString(dtInstruction.Rows[loCnt]["party_id"]).Trim() + "','AccountNo':'" +
                             Convert.ToString(dtInstruction.Rows[loCnt]["party_acno"]).Trim() +
                             "', 'Brokercode':'" + Convert.ToString(dtInstruction.Rows[loCnt]["party_panno"]).Trim() + "','BankAccountNo':'" +
                             Convert.ToString(dtInstruction.Rows[loCnt]["party_aaccno"]).Trim() + "','SettlementNo':'" +
                             Convert.ToString(Convert.ToInt32(dtInstruction.Rows[loCnt]["setlno"])) + "','DownloadID':'" +
                             lcInternaldownloadid + "'} ] }");
                    }
                }

                // The success message is Ok plus the row count, for example Ok25 for 25 rows,
                // which includes rows whose quantity was set to 0.
                loLdcommon.gcErrormessage = "Ok" + dtInstruction.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return dtInstruction;
            }
            catch (Exception loException)
            {
                // The line number comes from the stack trace, which contains :line only when debug
                // symbols are available; otherwise it stays 0.
                int lnLineno = 0;
                if (Regex.IsMatch(loException.StackTrace, ":line"))
                {
                    if (Regex.Match(loException.StackTrace, ":line").Index > 0)
                    {
                        lnLineno = Convert.ToInt32(Regex.Match(loException.StackTrace, @":line \d+").Value.Substring(6));
                    }
                }
                loLdcommon.gcErrormessage = "Error : " + loException.Message + Environment.NewLine + "Method : " +
                                            MethodBase.GetCurrentMethod().Name + " Line No : " + lnLineno.ToString();
                // The log receives the stack trace, the message, the firm, the user and tcCommand,
                // which holds whichever SQL or PL/SQL text was built last before the failure.
                loLdcommon.WriteToErrorLog("poainstructions", loException.StackTrace, loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber, loLdcommon.gcUserid, tcCommand);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // As on every other failure path, the caller gets null and reads gcErrormessage
                // for the reason.
                return null;
            }
        }
    }
}
