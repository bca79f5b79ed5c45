/*
 * Validates a request and then queries the beneficiary accounts that qualify for a POA
 * instruction, returning them as a DataTable. The validation runs in a fixed order: process
 * bitness, an open connection, an active BENMASTER record for the given DP code and ID, a
 * settlement setup row, the execution date window from the setup parameters, and the market-cap
 * percentage. It then turns the session's branch and filter settings on loLdcommon into SQL
 * fragments and runs one UNION query. loLdcommon carries the connection, the branch settings and
 * the status text in gcErrormessage. Every return closes the connection if it is still open, and
 * any failure returns null with the reason in gcErrormessage.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using BLL;

namespace Poatoobligation
{
    public partial class poainstructions : BllDisposable
    {
        /// <summary>
        /// The result holds one row per qualifying beneficiary holding, or null on any failure. QTY
        /// and BALANCE_QTY start at zero, and MARKETCAP_QTY and MARKETCAP_BALANCE start at the
        /// given percentage of BALANCE.
        /// </summary>
        public DataTable poatonbfcinstruction(int tnDatasessionid, DateTime tdPoadate, string tcTransfercritieria, DateTime tdExecutiondate,string tcExchangecode,string tcBooktypecode, int tnSettlement,
                                                   Ldcommon.ldclasslibrary loLdcommon, LdAddon.ldclasslibrary loLdAddon, Ldmasters.ldclasslibrary loLdmasters,int tnBenapprovedscrips,string tcBendpid,string tcBendpcode,string tcSecuritiesFirmnumber,double tnMarketcap)
        {
            // Only a 32-bit process on a 64-bit OS is rejected. On a 32-bit OS this check is
            // skipped entirely.
            if (Environment.Is64BitOperatingSystem)//64
            {
                if (Environment.Is64BitProcess == false)//32
                {
                    loLdcommon.gcErrormessage = "Please define the application pool to use 64 bit";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }
            }
            // Every later query uses gcConn, so a closed connection stops the method before any
            // work. In that case there is nothing to close.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Establish a connection with the Server";
                return null;
            }

            DataTable ldtbl = new DataTable();
            DataTable ldtbl2 = new DataTable();
            DataTable ldtbl3 = new DataTable();
            DataTable ldtbl4 = new DataTable();
            string lcsqlcmd = string.Empty;

            try
            {
                int lnselect = 2;
                int lnbenmaster = 1;
                // Doubling each single quote keeps the value inside its quoted SQL literal, for
                // example O'Neil becomes O''Neil. A null value becomes an empty string.
                string lcBendpcodeSafe = (tcBendpcode ?? "").Replace("'", "''");
                string lcBendpidSafe = (tcBendpid ?? "").Replace("'", "''");
                // The lookup only checks that an active BENMASTER row matches both the DP number
                // and the applicant ID. The long column list is fetched, but ldtbl4 is used only
                // for its row count.
                ldtbl4 = loLdAddon.getBenmaster(lnselect, lnbenmaster, "", "AND DPNUMBER='" + lcBendpcodeSafe + "' AND APPLICANTID='" + lcBendpidSafe + "'  AND ACTIVE=1", "", "TO_CHAR(DPNUMBER) , APPLICANTID , APPLICANT , MAXBUYLIMIT , MAXSELLLIMIT , INTRODUCER , PHONE , FAX , STD , RESIDENT , EMAIL , FAMILY , PAN , RATES , COUNTRY , MAXENDELLIMIT , MAXSTLLIMIT , MAXBUYLIMITBY , MAXSELLLIMITBY , MAXENDELLIMITBY , MAXSTLLIMITBY , PROCSOURCE_AUTH , PROCSOURCE_PAY , PROCTARGET_DELVRY , PROCTARGET_RECVE , PRIMARYBANK , PRIMARYACCTNO , SECNDRYBANK , SECNDRYACCTNO , STOPDEBIT , FIRST_HOLDER_PAN , FIRST_HOLDER_NAME , SECOND_HOLDER_PAN , SECOND_HOLDER_NAME , THIRD_HOLDER_PAN , THIRD_HOLDER_NAME , APPLICANTCATEGORY , CATCODE , GROUPCODE , GROUPDESC , REGEXPIRY , GRPEXPIRY , MFUSERID , MFPASSWORD , MFWEBSITE , MFPLATFORM , MFTRADERID , MFTRADERNAME , PANCHANGE , POBOXNO , ADDRESS1 , ADDRESS2 , ADDRESS3 , CITY , PINCODE , ESCROW , DEMAT , TRADING , CLEARING , INSTTYPE , SETTLEMENTSTATUS , (PRIMARYBANK||' '||PRIMARYACCTNO) AS PRIMARYBANKNAME , (SECNDRYBANK||' '||SECNDRYACCTNO) AS SECNDRYBANKNAME , INS_EXCHANGE , FILLING_STATUS , RTA , FUND , DEPARTMENT , AMC , ONLYBENSTATUS , BENEFICIARY_CLASS_CODE , BENEFICIARY_CLASS_CODE_DESC , BENEFICIARY_HOLDER_SHIP_CODE , BENEFICIARY_RISK_CATEGORY_CODE , PLEDGEFLG , ENDELFLG , STLICERFLAG , BROKERAGE_FLAG , ROOTID , ROOTID_DESC , INSUBDEALER , RELATIONSHIP_MNGR , RELATIONSHIP_MNGR_DESC , CO_RM_CODE , CO_RM_NAME , CUR_DEALER_CODE , CUR_DEALER_NAME , TEAMLEADER_CODE , TEAMLEADER_NAME , BEN_BEN_ID , BEN_BEN_NAME , STTDFLAG , ICERFLAG , BENPCODE , BENPCODE||' '||STATUSCODE||'-'||TRIM(STATUSDESC)||'('||CHGFLAGCSDL||')' || 'ON'   ||TRIM(TO_CHAR(SETTLEMENTDATE,'DD-MM-YYYY')) AS CHGSTATUS , BEN_RM_CODE , BEN_RM_NAME , ALLOW_UPLOAD_PHOTO , FILLER2 , BENCUSTFLNAME , CONFIRMATIONTYPE , BENCOMPANY , BENCONADDLINE1 , BENCONADDLINE2 , BENCONADDLINE3 , CITY_OTHER_THAN_INDIA , BENPPFIRSTNAME , BENPPMIDNAME , BENPPLASTNAME , BENPANNO , BENNATIONALITY , BENCONTACTPHNO , BENMOBILENO , BENEMAILID , BENCOADDLINE1 , BENCOADDLINE2 , BENCOADDLINE3 , BENCOADDLINE4 , BENCOPINCODE , BENCOMOBILE , BENCOEMAIL , BENOCCUPATION , BENDOB , COMGIRNO , BENGENDER , BENPPTITLE , BENPREMITTYPE , BENBNKTRANRFRNCETY , BENBNKTRANRFRNCELN , BENPOBOX , BENGENDERDESC , BENPPMARITALCODE , BENPPMARITALDESC , BENPPOCCUPCODE , BENPPOCCUPDESC , BENPPEXMPCODE , BENCKYCFLAG , BENBSRDONEON , BENCONFILNO , BENDECLAREDINCOM , BENDECLAREDINCOMDT , BENDLOCTNCODE , BENDLOCTNDESC , ARNCODE , BENACNRFRCS , BENAREAOFOPTCODE , BENAREAOFOPTDESC , BENAREAOFEXPTCODE , BENAREAOFEXPTDESC , BENISADOCHEDCODE , BENISADOCHEDDESC , BENMIDDAYFLAG , BENDERFLAG , BENDERRELTDESC , BENBNKCODE , BENBRANCH_NAME , BENCITY , BENBRANCH_ADDRESS1 , BENBRANCH_ADDRESS2 , BENBRANCH_ADDRESS3 , BENACCNO , BENDEFAULTAC , BENACCTYPE , BENDPTYPE , BENTXN_OPTN , BDDPTYPE , BDBOCATEGORY , BDBOPOF , BDISYNCODE , BDREFBANKID , BDREFBANKNAME , BDREFBANKBRNID , BDREFBANKBRNNAME , BDCONFGIVENBY , BDBRNPRTDBOCODE , BDACTDATE , BDRELSEQNO , BDBENDSTCODE , BENDINCMIFUTFLG , BENDINCODE , BDREFDPIDCDSLCODE , BDREFDPIDID , BENINCTAX , BENDUPLEXTAX , BENADDL_PIN , BENFAX , BENFAX_STDCODE , BENFAX_COUNTRYCODE , BENFAX_ISDCODE , ENDELMODE , ENDELRECEIPEINEMAIL , ENDELRECEIPEINAUTH , ENDELRECEIPECONFIRM , ENDELRECEIPETRANS , ENDELEREPORT , ENDELCSV_EXCEL , ENDELCCP , ENDELREPORTONEMAILSAME , ENDELREPORTONEMAIL , ENDELEMAILCONFIRMONEMAILSAME , ENDELEMAILCONFIRM , ENDELEMAILTRANSFEROR , ENDELEMAILTRANSFEREE , ENDELTINNO , ENDELALLOWCONTRACTSCHANGE , ENDELACCESSTOTRADEDATA , ENDELEMAIL , STLACCCODE , STLACCTDESC , STLACCTTYPE , STLDELIVERYACCTYPESO , STLCOLLECTCHQYN , STLDELIVERYACCOUNT , STLDELIVERYACCTTYPE , STLDELIVERYACCTDESC , STLPAYINACCOUNT , STLPAYINACCTYPE , STLPAYINACCTDESC , STLFUNDACCTNOSFO , STLFUNDACCTTYPESFO , STLFUNDACCTDESCSFO , STLDELIVERYACCTNOSFO , STLDELIVERYACCTTYPESFO , STLDELIVERYACCTDESCSFO , STLCCPMARGINACCTDESC , STLMARGINACCTTYPE , STLMARGINACCTDESC , STLOTHERACCTDESC , STLOTHERACCTTYPE , STLPOOLACCTDESC , STLPOOLACCTTYPE , BENSUBCATEGORYDESC , DPCBIREFNO || ' ' || DPCBIREFNO1 || ' ' || DPCBIREFNO2 AS DPCBIREFNO , LEI_NO , LEI_EXPIRY_DATE , ACCOUNTCODE , ACCTDESC , REGNCODE , REGNAME ,PAN_EXPIRY_DT ", loLdcommon);
                // The helper reports success by leaving a message that starts with "OK" in
                // gcErrormessage. Any other prefix is treated as a failure, and that message is
                // passed back unchanged.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // A successful lookup that returns no rows is a separate failure from a query
                // error. In that case the message names the BEN ID that was checked.
                if (ldtbl4.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Verify the " + tcBendpid+" Is Valid or Not"+ tcBendpid + " BEN-ID Is Not Available in BENMASTER Check Once";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                lnselect = 5;
                // Mode 5 asks for the settlement setup of this exchange, book type and settlement
                // number. Only the presence of at least one row matters here.
                ldtbl3 = loLdAddon.getSettlementmaster(tnDatasessionid, lnselect, tcExchangecode, tcBooktypecode, tnSettlement, DateTime.Now, loLdcommon);
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                if (ldtbl3.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Please Add the Settlment setup";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                //GETING GEN PARA TABLE
                ldtbl2 = loLdcommon.getsetupparameters(tnDatasessionid, 5);
                // Setup parameter set 5 supplies the STARTDATE and ENDDATE columns that the date
                // check reads.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // Both bounds are inclusive, and only the first row of the setup table is
                // consulted. For example, with a window of 1-Apr to 31-Mar, an execution date of
                // 31-Mar passes and 1-Apr of the next year fails.
                if (tdExecutiondate < Convert.ToDateTime(ldtbl2.Rows[0]["STARTDATE"]) || tdExecutiondate > Convert.ToDateTime(ldtbl2.Rows[0]["ENDDATE"]))
                {
                    loLdcommon.gcErrormessage = "PLEASE SELECT VALID EXECUTION DATE BETWEEN  " + Convert.ToString(Convert.ToDateTime(ldtbl2.Rows[0]["STARTDATE"])) + " TO " + Convert.ToString(Convert.ToDateTime(ldtbl2.Rows[0]["ENDDATE"]));
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // 0 and 100 are both accepted. The value becomes a multiplier in the SQL below, so
                // 0 yields zero market-cap quantities.
                if (tnMarketcap < 0 || tnMarketcap > 100)
                {
                    loLdcommon.gcErrormessage = "PLEASE SELECT VALID MARKETCAP %";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // "1=1" is the no-restriction default, so "AND 1=1" keeps the WHERE clause valid
                // when no branch scope applies. lcSubbranchcode stays empty unless a filter flag
                // adds an AND group.
                string lcSubbranchho = "1=1";
                string lcSubbranchbo = "1=1";
                string lcSubbranchcode = "";
                // Scoping applies only when the branch ID starts with "H" but is not exactly "H".
                // A plain "H", or any ID not starting with "H", keeps both filters at "1=1" and
                // sees every branch.
                if (loLdcommon.gcBranchid.Substring(0,1) == "H")
                {
                    if (loLdcommon.gcBranchid != "H")
                    {
                        // With gnSubho set to 1, the scope is the list of prefixes in
                        // gaSubbranchho. Otherwise it is a single DPNUMBER prefix taken from
                        // gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnI = 1;
                            // Two parallel filters are built from the same prefixes: lcSubbranchho
                            // tests BOBOID for the first half of the UNION, and lcSubbranchbo
                            // tests BOID for the second half.
                            lcSubbranchho = "(";
                            lcSubbranchbo = "(";
                            for (lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                            {
                                lcSubbranchho = lcSubbranchho + "BOBOID LIKE '" + loLdcommon.gaSubbranchho[lnI] + "%'";
                                lcSubbranchbo = lcSubbranchbo + "BOID LIKE '" + loLdcommon.gaSubbranchho[lnI] + "%'";
                                // Each term is joined to the next with OR until the first blank
                                // entry, where the group is closed and the loop stops. For
                                // example, {"12","34",""} gives "(BOBOID LIKE '12%' OR BOBOID LIKE
                                // '34%') ".
                                if (lnI + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                    {
                                        lcSubbranchho = lcSubbranchho + " OR ";
                                        lcSubbranchbo = lcSubbranchbo + " OR ";
                                    }
                                    else
                                    {
                                        lcSubbranchho = lcSubbranchho + ") ";
                                        lcSubbranchbo = lcSubbranchbo + ") ";
                                        break;
                                    }
                                }
                            }

                            // Any one of these flags adds an AND group over gaSubbranchcode. Only
                            // one column is used per term, chosen by the else-if order below:
                            // family, then sub-family, dealer, current dealer, team leader,
                            // introducer, and finally relationship manager.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 ||
                                  loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                lnI = 0;
                                // The same group is appended to both halves of the UNION, so both
                                // halves see the same code restriction.
                                lcSubbranchcode = lcSubbranchcode + " AND (";
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "FAMILY LIKE '" + loLdcommon.gaSubbranchcode[lnI] + "%'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "INSUBDEALER LIKE '" + loLdcommon.gaSubbranchcode[lnI] + "%'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "BGTMMEMBERS LIKE '" + loLdcommon.gaSubbranchcode[lnI] + "%'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "CUR_DEALER_CODE LIKE '" + loLdcommon.gaSubbranchcode[lnI] + "%'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "TEAMLEADER_CODE LIKE '" + loLdcommon.gaSubbranchcode[lnI] + "%'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "INTRODUCER LIKE '" + loLdcommon.gaSubbranchcode[lnI] + "%'";
                                    }
                                    else
                                    {
                                        lcSubbranchcode = lcSubbranchcode + "RELATIONSHIP_MNGR LIKE '" + loLdcommon.gaSubbranchcode[lnI] + "%'";
                                    }
                                    // This follows the same joining rule as the prefix loop: OR
                                    // between entries, then a closing parenthesis and a stop at
                                    // the first blank entry.
                                    if (lnI + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchcode = lcSubbranchcode + " OR ";
                                        }
                                        else
                                        {
                                            lcSubbranchcode = lcSubbranchcode + ") ";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without sub-HO lists, both halves restrict on the same column,
                            // DPNUMBER, using the session branch code as a prefix.
                            lcSubbranchho = "(DPNUMBER LIKE '" + loLdcommon.gcBranchcode + "%')";
                            lcSubbranchbo = "(DPNUMBER LIKE '" + loLdcommon.gcBranchcode + "%')";
                        }
                    }
                }

                lcsqlcmd = string.Empty;
                // POANO, SETNO, QTY, BALANCE_QTY, POATYPE and DATESTAMP are placeholder columns
                // with fixed values, so the returned table already has every column the
                // instruction needs.
                lcsqlcmd = lcsqlcmd + " SELECT  DPNUMBER,APPLICANTID, APPLICANT,TO_CHAR(0,'00000') AS POANO , TO_CHAR(0,'00000') AS SETNO, ";
                lcsqlcmd = lcsqlcmd + " APPLICANTID AS SLAVENO , APPLICANT AS SLAVENAME , BENPCODE , BALANCE , TO_NUMBER(0) AS QTY , TO_NUMBER(0) AS BALANCE_QTY   ";
                lcsqlcmd = lcsqlcmd + " , POBOXNO||' '||ADDRESS1||' '||ADDRESS2||' '||ADDRESS3||' '||CITY BENADDRESS , PINCODE AS PIN , TO_CHAR('') AS POATYPE  ";
                lcsqlcmd = lcsqlcmd + " , DEPARTMENT , RELATIONSHIP_MNGR , CO_RM_CODE , CUR_DEALER_CODE,PHONE,EMAIL , PLEDGEFLG , DPCBIREFNO ,";
                lcsqlcmd = lcsqlcmd + " MAXENDELLIMIT , ENDELFLG,STLICERFLAG, ROOTID , INTRODUCER , TO_DATE('') AS DATESTAMP  ";
                // The invariant culture keeps a '.' decimal point in the SQL text, so 12.5 stays
                // 12.5 rather than 12,5. For example, a BALANCE of 1234 at 25 gives TRUNC(308.5) =
                // 308, and a null BALANCE gives 0.
                lcsqlcmd = lcsqlcmd + " , TRUNC(NVL(BALANCE,0) * " + tnMarketcap.ToString(System.Globalization.CultureInfo.InvariantCulture) + " / 100) AS MARKETCAP_QTY ";
                lcsqlcmd = lcsqlcmd + " , TRUNC(NVL(BALANCE,0) * " + tnMarketcap.ToString(System.Globalization.CultureInfo.InvariantCulture) + " / 100) AS MARKETCAP_BALANCE ";
                // BENMASTER and PRIMARYHOLDERMASTER are joined on firm number and DPCBIREFNO. Only
                // active, non-stopped NSDL records with PH.SETTLEMENTSTATUS 'AC' are kept.
                lcsqlcmd = lcsqlcmd + " FROM ( SELECT BENMASTER.* , PH.BALANCE , PH.MINBAL FROM BENMASTER , PRIMARYHOLDERMASTER PH ";
                lcsqlcmd = lcsqlcmd + " WHERE PH.FIRMNO = BENMASTER.FIRMNO AND PH.DPCBIREFNO = BENMASTER.DPCBIREFNO ";
                lcsqlcmd = lcsqlcmd + " AND BENMASTER.FIRMNO=" + loLdcommon.gcFirmnumber + " ";
                lcsqlcmd = lcsqlcmd + " AND BENMASTER.ACTIVE = 1 AND BENMASTER.STOPDEBIT = 0 AND BENMASTER.INSTTYPE='NSDL' ";
                lcsqlcmd = lcsqlcmd + " AND PH.SETTLEMENTSTATUS='AC' AND PH.INSTTYPE = 'NSDL' AND PH.STOPDEBIT = 0 AND PH.ACTIVE = 1 ";
                // With tnBenapprovedscrips = 1, the beneficiary's own approved-scrips fields must
                // both be set. The second condition is appended separately in the first half and
                // inline in the second half, but the resulting SQL is the same.
                lcsqlcmd = lcsqlcmd + " AND 1=1 " + (tnBenapprovedscrips == 1 ? " AND BENMASTER.APPROVEDSCRIPS IS NOT NULL " : "");
                if (tnBenapprovedscrips == 1)
                {
                    lcsqlcmd = lcsqlcmd + " AND BENMASTER.APPROVEDSCRIPS_CLOSING_DT IS NOT NULL ";
                }
                // The securities firm number is bound by name as :SECFIRMNO rather than placed in
                // the text. The same parameter serves both halves of the UNION.
                lcsqlcmd = lcsqlcmd + " AND PH.APPROVEDSCRIPS = :SECFIRMNO ";
                // The date is written in the same dd-mm-yyyy pattern the to_date mask expects. The
                // closing date must be strictly after the POA date, so a holding that closes on
                // the POA date itself is excluded.
                lcsqlcmd = lcsqlcmd + " AND PH.APPROVEDSCRIPS_CLOSING_DT > to_date('" + tdPoadate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy')";
                lcsqlcmd = lcsqlcmd + " AND PH.FIRMNO=" + loLdcommon.gcFirmnumber + " ";
                lcsqlcmd = lcsqlcmd + " AND " + lcSubbranchho + lcSubbranchcode;
                // Only holdings with a free balance are returned. For example, BALANCE 100 with
                // MINBAL 100 is dropped, and BALANCE 100 with a null MINBAL is kept.
                lcsqlcmd = lcsqlcmd + " ) WHERE (BALANCE - NVL(MINBAL,0)) > 0 ";
                // The two halves differ only in the branch column tested, BOBOID or BOID. UNION
                // also removes rows that are identical in every selected column.
                lcsqlcmd = lcsqlcmd + " UNION ";
                lcsqlcmd = lcsqlcmd + " SELECT  DPNUMBER,APPLICANTID, APPLICANT,TO_CHAR(0,'00000') AS POANO , TO_CHAR(0,'00000') AS SETNO, ";
                lcsqlcmd = lcsqlcmd + " APPLICANTID AS SLAVENO , APPLICANT AS SLAVENAME , BENPCODE , BALANCE , TO_NUMBER(0) AS QTY , TO_NUMBER(0) AS BALANCE_QTY   ";
                lcsqlcmd = lcsqlcmd + " , POBOXNO||' '||ADDRESS1||' '||ADDRESS2||' '||ADDRESS3||' '||CITY BENADDRESS , PINCODE AS PIN , TO_CHAR('') AS POATYPE  ";
                lcsqlcmd = lcsqlcmd + " , DEPARTMENT , RELATIONSHIP_MNGR , CO_RM_CODE , CUR_DEALER_CODE,PHONE,EMAIL , PLEDGEFLG , DPCBIREFNO ,";
                lcsqlcmd = lcsqlcmd + " MAXENDELLIMIT , ENDELFLG,STLICERFLAG, ROOTID , INTRODUCER , TO_DATE('') AS DATESTAMP  ";
                lcsqlcmd = lcsqlcmd + " , TRUNC(NVL(BALANCE,0) * " + tnMarketcap.ToString(System.Globalization.CultureInfo.InvariantCulture) + " / 100) AS MARKETCAP_QTY ";
                lcsqlcmd = lcsqlcmd + " , TRUNC(NVL(BALANCE,0) * " + tnMarketcap.ToString(System.Globalization.CultureInfo.InvariantCulture) + " / 100) AS MARKETCAP_BALANCE ";
                lcsqlcmd = lcsqlcmd + " FROM ( SELECT BENMASTER.* , PH.BALANCE , PH.MINBAL FROM BENMASTER , PRIMARYHOLDERMASTER PH ";
                lcsqlcmd = lcsqlcmd + " WHERE BENMASTER.FIRMNO=" + loLdcommon.gcFirmnumber + " ";
                lcsqlcmd = lcsqlcmd + " AND PH.FIRMNO = BENMASTER.FIRMNO AND PH.DPCBIREFNO = BENMASTER.DPCBIREFNO ";
                lcsqlcmd = lcsqlcmd + " AND BENMASTER.ACTIVE = 1 AND BENMASTER.STOPDEBIT = 0 AND BENMASTER.INSTTYPE='NSDL' ";
                lcsqlcmd = lcsqlcmd + " AND PH.SETTLEMENTSTATUS='AC' AND PH.INSTTYPE = 'NSDL' AND PH.STOPDEBIT = 0 AND PH.ACTIVE = 1 ";
                lcsqlcmd = lcsqlcmd + " AND 1=1 " + (tnBenapprovedscrips == 1 ? " AND BENMASTER.APPROVEDSCRIPS IS NOT NULL AND BENMASTER.APPROVEDSCRIPS_CLOSING_DT IS NOT NULL " : "");
                lcsqlcmd = lcsqlcmd + " AND PH.APPROVEDSCRIPS = :SECFIRMNO ";
                lcsqlcmd = lcsqlcmd + " AND PH.APPROVEDSCRIPS_CLOSING_DT > to_date('" + tdPoadate.ToString("dd-MM-yyyy") + "','dd-mm-yyyy')";
                lcsqlcmd = lcsqlcmd + " AND " + lcSubbranchbo + lcSubbranchcode;
                lcsqlcmd = lcsqlcmd + " ) WHERE (BALANCE - NVL(MINBAL,0)) > 0 ";

                using OracleCommand loCommand = new OracleCommand(lcsqlcmd, loLdcommon.gcConn);
                // Binding by name is needed because :SECFIRMNO appears twice in the text but is
                // added only once. A null firm number is sent as DBNull.
                loCommand.BindByName = true;
                loCommand.Parameters.Add(new OracleParameter("SECFIRMNO", (object)tcSecuritiesFirmnumber ?? DBNull.Value));
                // The adapter is kept on loLdcommon only for the duration of the fill and is
                // disposed right after. The connection stays open until the return paths below
                // close it.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(ldtbl);
                loLdcommon.moDataadapter.Dispose();

                // An empty result is treated as a failure and returns null, not an empty table.
                if (ldtbl.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    loLdcommon.gcErrormessage = "No BENEFICIARY AVAILABLE TO INSERT THE POA";
                    return null;
                }

                // On success, gcErrormessage carries the row count rather than an "OK" prefix. For
                // example, three rows give "NO OF BENEFICIARY POA UPLOADED IS : 3".
                loLdcommon.gcErrormessage = "NO OF BENEFICIARY POA UPLOADED IS : " + ldtbl.Rows.Count.ToString();


                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return ldtbl;
            }
            catch (Exception ex)
            {
                int i4 = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line ()[\d]+$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line ()[\d]+$").Index > 0)
                    {
                        i4 = System.Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line ()[\d]+$").Value.Substring(6));
                    }
                }
                loLdcommon.gcErrormessage = "Error : " + ex.Message + System.Environment.NewLine + " From : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "  Rt-Click and Fetch Error for Line : " + i4;

                // The SQL text built so far is logged with the error. It is empty if the failure
                // happened before the query was composed.
                loLdcommon.WriteToErrorLog("ERR_193", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcsqlcmd);

                // The catch path also closes the connection, so every exit leaves gcConn closed.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return null;

            }
        }
    }
}
