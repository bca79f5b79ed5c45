/*
 * Builds and runs one Oracle aggregate query that, for a firm and an end date, sums holding
 * nominal and market values per family-parent hierarchy and sets them against the share of those
 * values covered by subfamily allocation percentages. The shared loLdcommon object supplies the
 * open connection, firm number, branch and user context, and receives status or error text in
 * gcErrormessage. The SQL text is assembled piece by piece: an optional branch restriction (an IN
 * list or an access-table join), the holdings subquery, an allocation subquery, an active-account
 * subquery and the grouping, with values passed as named bind parameters except the end date,
 * which is written into the text. On success the filled DataTable is returned; on failure null is
 * returned with the message set. In every path the connection and adapter on loLdcommon are
 * disposed and set to null, so each call needs a fresh open connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;

namespace Poatoobligation
{
    public partial class poainstructions : BLL.BllDisposable
    {
        public DataTable Poastocksreco(DateTime tdEnddate, int tnAngleselection, Ldcommon.ldclasslibrary loLdcommon, LdAddon.ldclasslibrary loLdAddon, int tnOnlydifference)
        {
            string lcsqlcmd = string.Empty;

            try
            {
                // A closed connection ends the call before any SQL is built; the finally block
                // still disposes and nulls gcConn.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Forbindelse til database ikke åben";
                    return null;
                }

                // On a 64-bit operating system a 32-bit process is rejected with an error message
                // and the connection is closed; on a 32-bit system the check is skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Konfigurationsfejl: Kør som 64 bit!";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                string lcCollate = null;
                string lcPeriodfilter = null;

                lcsqlcmd = string.Empty;
                string lcSubBranchhoCmd = "";
                string lcSubBranchhoJoin = "";

                // FIRMNUMBER is always bound. The SQL refers to :FIRMNUMBER several times, which
                // works only because BindByName is set before execution.
                List<OracleParameter> laParameters = new List<OracleParameter>();
                laParameters.Add(new OracleParameter("FIRMNUMBER", loLdcommon.gcFirmnumber));

                DataTable ltHovalues = default(DataTable);

                // The branch restriction applies only to branch ids starting with H other than
                // H9999; any other id leaves both the condition and the join empty, so every
                // branch of the firm is read.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "H9999")
                    {
                        // gnSubho equal to 1 selects a multi-branch filter; any other value gives
                        // a single BRANCH_ID = :BRANCHCODE condition.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 0;
                            // A list of up to 75 entries, or a list of any length for an
                            // individual login, becomes an IN list of bind parameters; longer
                            // lists are replaced by a join against the user's access lists.
                            if (loLdcommon.gaSubbranchho.Length <= 75 || loLdcommon.gnIndividuallogin == 1)
                            {
                                lcSubBranchhoCmd = "AND A.BRANCH_ID IN (";

                                // Each entry gets its own parameter SUBBRANCH<i>. The list closes
                                // at the last element or just before the first blank entry that
                                // follows, so trailing blanks are not bound: for {"01","02",""}
                                // two parameters are bound and the text is AND A.BRANCH_ID IN
                                // (:SUBBRANCH0,:SUBBRANCH1).
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcSubBranchhoCmd = lcSubBranchhoCmd + ":SUBBRANCH" + i.ToString();
                                    laParameters.Add(new OracleParameter("SUBBRANCH" + i.ToString(), loLdcommon.gaSubbranchho[i]));
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcSubBranchhoCmd = lcSubBranchhoCmd + ",";
                                        }
                                        else
                                        {
                                            lcSubBranchhoCmd = lcSubBranchhoCmd + ") ";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        lcSubBranchhoCmd = lcSubBranchhoCmd + ") ";
                                    }

                                }
                            }
                            else
                            {
                                lcSubBranchhoJoin = "";

                                // The joined subquery yields the branch ids whose branch_code
                                // appears in any of the user's six comma-separated access columns.
                                // Wrapping both the list and the code in commas makes INSTR match
                                // whole codes only, so code 1 is not found in 12,13.
                                lcSubBranchhoJoin = lcSubBranchhoJoin + "    INNER JOIN (SELECT DISTINCT A.branch_id " + "                FROM asyst.admaccess A_FIRM_USER " + "                            INNER JOIN asyst.branchinfo A "
                                    + "                                    ON ( " + "                                        A_FIRM_USER.firm_number= A.firm_number AND " + "                                        ( INSTR(','||A_FIRM_USER.Angle_access||',',','||A.branch_code||',')<>0 OR " + "                                         INSTR(','||A_FIRM_USER.Family_access||',',','||A.branch_code||',')<>0 or " + "                                        INSTR(','||A_FIRM_USER.Dealer_access||',',','||A.branch_code||',')<>0 or " + "                                        INSTR(','||A_FIRM_USER.TeamLeader_access||',',','||A.branch_code||',')<>0 or " + "                                        INSTR(','||A_FIRM_USER.Introducer_access||',',','||A.branch_code||',')<>0 or " + "                                        INSTR(','||A_FIRM_USER.Relationship_access||',',','||A.branch_code||',')<>0) " + "                                    ) " + "                            WHERE A_FIRM_USER.Firm_number=:FIRMNUMBER AND A_FIRM_USER.User_id=:USERID";
                                laParameters.Add(new OracleParameter("USERID", loLdcommon.gcUserid));
                                lcSubBranchhoJoin += ") D ON (D.Branch_id=A.Branch_id) ";
                            }
                        }
                        else
                        {
                            lcSubBranchhoCmd = "AND A.BRANCH_ID = :BRANCHCODE ";
                            laParameters.Add(new OracleParameter("BRANCHCODE", loLdcommon.gcBranchcode));
                        }
                    }
                }

                ltHovalues = new DataTable();

                // lcCollate holds the firm condition for the holdings subquery; it is reused
                // further down with its table prefix swapped.
                lcCollate = " AND HOLDING_PARENT.FIRM_NUMBER = :FIRMNUMBER ";
                lcPeriodfilter = "";
                // A holding is read only if the end date falls within its STREAMDATE_FROM to
                // STREAMDATE_TO window. The date is formatted as dd-MM-yyyy and parsed back with
                // the matching Oracle mask, so its time of day is dropped.
                lcPeriodfilter = " AND TO_DATE('" + tdEnddate.ToString("dd-MM-yyyy") + "','DD-MM-YYYY') BETWEEN STREAMDATE_FROM AND STREAMDATE_TO ";

                // ROWTYPE is the constant NOM and the instrument columns come back as nulls.
                // FOUNDNOMVALUE and FOUNDMKTVALUE apply each holding's allocation percentage, and
                // the DIFF columns hold the unallocated remainder: nominal 1000 at 60 percent
                // gives 600 found and DIFF_NOM 400. A holding without an allocation row has a null
                // Percentage; SUM skips it in the nominal columns, while DIFF_Mkt counts it as 0
                // through NVL.
                lcsqlcmd += @"SELECT 'NOM' AS ROWTYPE, A.FINT_FAMILY_PARENT AS FINT_FAMILY_PARENT, A.FIR1_FAMILY_PARENT AS FIR1_FAMILY_PARENT,
                A.FIR2_FAMILY_PARENT AS FIR2_FAMILY_PARENT, A.FIR3_FAMILY_PARENT AS FIR3_FAMILY_PARENT, A.FIR4_FAMILY_PARENT AS FIR4_FAMILY_PARENT,
                NULL AS INSTRUMENT_CODE, NULL AS INSTRUMENT_NAME, NULL AS DIFFERENCE, 
                SUM(A.NOMINAL_PRINCIPAL) AS NOMINAL_PRINCIPAL, SUM(A.MARKET_PRICE) AS MARKET_PRICE, 
                SUM((A.NOMINAL_PRINCIPAL*D.Percentage/100)) AS FOUNDNOMVALUE, SUM((A.MARKET_PRICE*D.Percentage/100)) AS FOUNDMKTVALUE,
                SUM(A.NOMINAL_PRINCIPAL)-SUM((A.NOMINAL_PRINCIPAL*D.Percentage/100)) AS DIFF_NOM, SUM(A.MARKET_PRICE)-SUM(NVL((A.MARKET_PRICE*D.Percentage/100),0)) AS DIFF_Mkt " + " FROM (" + " SELECT HOLDING_PARENT.BRANCH_ID, HOLDING_PARENT.FIRM_NUMBER, HOLDING_PARENT.CUSTACC_ID, " + " HOLDING_PARENT.OPENING_DATE, HOLDING_PARENT.OPEN_QUANTITY, HOLDING_PARENT.NOMINAL_PRINCIPAL, HOLDING_PARENT.BOOKED_AMOUNT, " + " HOLDING_PARENT.AVERAGE_COST, HOLDING_PARENT.MARKET_VALUE, HOLDING_PARENT.HOLD_ID, HOLDING_PARENT.ISIN_SECCODE, " + " HOLDING_PARENT.FUND_ID, HOLDING_PARENT.CLOSING_ID, HOLDING_PARENT.CLOSING_QUANTITY, HOLDING_PARENT.CLOSING_DATE, " + " HOLDING_PARENT.CLOSING_PRICE, HOLDING_PARENT.CLOSING_TOTAL_COST, HOLDING_PARENT.PROFIT_AMOUNT, HOLDING_PARENT.COMMISSION_AMOUNT, " + " HOLDING_PARENT.EXCHANGERATE, HOLDING_PARENT.MARKET_PRICE, HOLDING_PARENT.EXPIRING_PRICE, HOLDING_PARENT.AMOUNT_QUANTITY, " + " HOLDING_PARENT.HOLD_CUR_CODE, HOLDING_PARENT.NET_MARKET_RATE, HOLDING_PARENT.NET_MARKET_VALUE, HOLDING_PARENT.CLOSING_CUR_CODE, " + " HOLDING_PARENT.PROFITSECURITY_NUMBER, HOLDING_PARENT.COMMISSIONSECURITY_NUMBER, HOLDING_PARENT.SECURITYIN_NUMBER, " + " HOLDING_PARENT.SECURITYOUT_NUMBER, HOLDING_PARENT.EXPIRING_DATE, HOLDING_PARENT.AVERAGE_MOVE_COST, HOLDING_PARENT.IN_DIALOG, " + " HOLDING_PARENT.INDIALOG_ID, HOLDING_PARENT.ERRORDESCRIPTION, HOLDING_PARENT.BOOKEDCOST_AMOUNT, HOLDING_PARENT.FAIRVALUE_RATE, " + " HOLDING_PARENT.FAIRVALUE_AMOUNT, HOLDING_PARENT.ESTIMATED_INTEREST_AMOUNT, HOLDING_PARENT.DATAVER, " + " HOLDING_PARENT.INFO4, HOLDING_PARENT.INFO5, HOLDING_PARENT.INFO6, HOLDING_PARENT.INFO7, HOLDING_PARENT.INFO8, " + " HOLDING_PARENT.INFO9, HOLDING_PARENT.INFO10, HOLDING_PARENT.FAMILY_CODE, HOLDING_PARENT.SUBFAMILY_CODE, HOLDING_PARENT.FINT_FAMILY_PARENT, HOLDING_PARENT.FIR1_FAMILY_PARENT, HOLDING_PARENT.FIR2_FAMILY_PARENT, HOLDING_PARENT.FIR3_FAMILY_PARENT, HOLDING_PARENT.FIR4_FAMILY_PARENT " + " FROM HOLDING_PARENT HOLDING_PARENT INNER JOIN CUSTACCC CUSTACCC ON (HOLDING_PARENT.CUSTACC_ID = CUSTACCC.CUSTACC_ID) INNER JOIN CUSTACC ON (CUSTACCC.CUSTACC_ID=CUSTACC.CUSTACC_ID)" + " INNER JOIN ASYST.res_instruments ON (HOLDING_PARENT.ISIN_SECCODE=res_instruments.ISIN_SECCODE) INNER JOIN ASYST.res_CLASSIFICATION ON (res_CLASSIFICATION.CLASS_ID = res_instruments.CLASS_ID) INNER JOIN asyst.subfamily_inst S ON (S.ISIN_SECCODE = HOLDING_PARENT.ISIN_SECCODE AND S.SUBFAMILY_CODE = HOLDING_PARENT.SUBFAMILY_CODE) " + " LEFT JOIN asyst.branchinfo A ON (A.branch_id = HOLDING_PARENT.BRANCH_ID AND A.firm_number = HOLDING_PARENT.FIRM_NUMBER) " + " LEFT JOIN (SELECT C.parent_branch_code FROM asyst.branchinfo C WHERE C.parent_branch_code IS NOT NULL AND C.branch_active = 'Y' AND C.firm_number = :FIRMNUMBER GROUP BY C.parent_branch_code) E ON(A.branch_code = E.parent_branch_code) ";

                // The optional access join follows the FROM joins, and the IN-list or
                // single-branch condition follows the firm condition; both refer to branchinfo
                // alias A of the inner query. Holdings whose nominal and market price are both
                // zero or null are excluded.
                lcsqlcmd = lcsqlcmd + lcSubBranchhoJoin + " WHERE ((HOLDING_PARENT.NOMINAL_PRINCIPAL <> 0 AND HOLDING_PARENT.NOMINAL_PRINCIPAL IS NOT NULL) OR (HOLDING_PARENT.MARKET_PRICE <> 0 AND HOLDING_PARENT.MARKET_PRICE IS NOT NULL)) " + lcCollate + lcSubBranchhoCmd;
                // Closes the holdings subquery as A and opens allocation subquery D, which is
                // left-joined on family code and ISIN so holdings without an allocation still
                // count in the totals.
                lcsqlcmd = lcsqlcmd + lcPeriodfilter + " ) A INNER JOIN ASYST.RES_INSTRUMENTS B ON (A.ISIN_SECCODE=B.ISIN_SECCODE) " + " INNER JOIN ASYST.RES_CLASSIFICATION RIC ON (B.CLASS_ID=RIC.CLASS_ID) LEFT JOIN ( ";

                // Percentage is percent_alloc1 plus percent_alloc2 when the instrument belongs to
                // exactly one distinct subfamily (foundcount set), otherwise only percent_alloc1;
                // missing values count as 0. With allocations 60 and 40 and a single subfamily,
                // 100 percent is applied. Subfamily OA is left out.
                lcsqlcmd += "SELECT fsda.family_code, fsda.subfamily_code, sfi.isin_seccode," + "( " + " CASE " + "      WHEN foundcount IS NULL THEN NVL(sfi.percent_alloc1, 0) " + "      ELSE NVL(sfi.percent_alloc1, 0) + NVL(sfi.percent_alloc2, 0) " + " END " + " ) AS Percentage" + " FROM asyst.family_subfamily_definition_angle fsda " + " INNER JOIN asyst.subfamily_inst sfi ON (fsda.subfamily_code = sfi.subfamily_code) " + " LEFT JOIN( SELECT sfi2.isin_seccode, COUNT(distinct sfi2.subfamily_code) foundcount FROM asyst.family_subfamily_definition_angle fsda2 " + " INNER JOIN asyst.subfamily_inst sfi2 ON (fsda2.subfamily_code = sfi2.subfamily_code) " + " WHERE firm_number = :FIRMNUMBER GROUP BY sfi2.isin_seccode HAVING COUNT(distinct sfi2.subfamily_code) = 1) subfamilyinstruments " + "   ON (subfamilyinstruments.isin_seccode = sfi.isin_seccode) " + " INNER JOIN asyst.res_instruments a_instruments ON (a_instruments.isin_seccode = sfi.isin_seccode) " + " WHERE firm_number = :FIRMNUMBER " + " AND fsda.subfamily_code <> 'OA' ";

                // The HAVING keeps every row of a single-subfamily instrument; for other
                // instruments a row stays only if at least one criterion matches: bond category
                // and coupon rules for class EUB, coupon or dividend type by family suffix A or B,
                // warning level for DPB, or any of the currency, country, class, product class,
                // subclass or underlying class lists. After D, subquery A2 collects distinct ISIN,
                // family and subfamily combinations of holdings whose account is active today by
                // START_DATE and END_DATE against SYSDATE.
                lcsqlcmd += " GROUP BY fsda.family_code, fsda.subfamily_code, sfi.isin_seccode, sfi.subfamily_code, sfi.percent_alloc1, sfi.percent_alloc2, fsda.percent_alloc, foundcount HAVING ( " +
                "      CASE " + "          WHEN " + "              foundcount IS NOT NULL  " + "          THEN 1 " + "          ELSE " + "          ( " + "              CASE WHEN SUM(CASE WHEN a_instruments.class_code='EUB' THEN " + "                      CASE WHEN fsda.bond_category IS NOT NULL" + "                      THEN CASE WHEN NVL(a_instruments.mortgage_type, 0) = 1 " + "                              THEN CASE WHEN fsda.bond_category||','||NVL(a_instruments.mortgage_type, 0) = 'F,1' " + "                                      THEN 1 " + "                                      WHEN fsda.bond_category||','||NVL(a_instruments.mortgage_type, 0) = 'S,1' THEN 1 ELSE 0 " + "                                      END " + "                              ELSE CASE WHEN fsda.bond_category LIKE '%S' AND a_instruments.coupon_rate>= fsda.low_coupon_rate THEN 1 " + "                                  ELSE CASE WHEN fsda.bond_category LIKE '%F' AND (a_instruments.coupon_rate<=fsda.low_coupon_rate AND a_instruments.coupon_type<>'Z') THEN 1 ELSE 0 END " + "                                  END " + "                              END " + "                      ELSE NULL END " + "                  ELSE CASE WHEN fsda.family_code LIKE '%A' THEN(CASE WHEN NVL(a_instruments.stairstep_type,0)=0 AND fsda.dividend_or_coupon='C' THEN 1 ELSE 0 END) " + "                          WHEN fsda.family_code LIKE '%B' THEN(CASE WHEN NVL(a_instruments.stairstep_type,0)=0 AND fsda.dividend_or_coupon='D' THEN 1 ELSE 0 END) " + "                          ELSE NULL END " + "                  END ) " + "              +SUM(CASE WHEN a_instruments.class_code='DPB' AND fsda.warning_level=a_instruments.warning_level THEN 1 ELSE 0 END) " + "              +SUM(CASE WHEN(fsda.currency_index LIKE '%,%' AND INSTR(','||fsda.currency_index||',',','|| a_instruments.currency_index||',')>0) OR(fsda.currency_index NOT LIKE '%,%' AND fsda.currency_index=a_instruments.currency_index) THEN 1 ELSE 0 END) " + "              +SUM(CASE WHEN(fsda.country_index LIKE '%,%' AND INSTR(','||fsda.country_index||',',','||a_instruments.country_index||',')>0)  OR(fsda.country_index NOT LIKE '%,%' AND fsda.country_index=a_instruments.country_index)  THEN 1 ELSE 0 END) " + "              +SUM(CASE WHEN(fsda.class_type NOT LIKE '%,%' AND fsda.class_type=a_instruments.class_type) OR(fsda.class_type   LIKE '%,%' AND INSTR(','||fsda.class_type||',',','||a_instruments.class_type||',')>0) THEN 1 ELSE 0 END) " + "              +SUM(CASE WHEN(fsda.product_class NOT LIKE '%,%' AND fsda.product_class=a_instruments.product_class) OR(fsda.product_class LIKE '%,%' AND INSTR(','||fsda.product_class||',',','||COALESCE(SUBSTR(a_instruments.product_class, 0, 2),SUBSTR(a_instruments.product_class, 0, 1))||',')>0) THEN 1 ELSE 0 END) " + "              +SUM(CASE WHEN(fsda.subclass_type NOT LIKE '%,%' AND fsda.subclass_type=a_instruments.subclass_type) OR(fsda.subclass_type LIKE '%,%' AND INSTR(','||fsda.subclass_type||',',','||a_instruments.subclass_type||',')>0) THEN 1 ELSE 0 END) " + "              +SUM(CASE WHEN(fsda.underlying_class_type NOT LIKE '%,%' AND fsda.underlying_class_type=a_instruments.underlying_class_type) OR(fsda.underlying_class_type LIKE '%,%' AND INSTR(','||fsda.underlying_class_type||',',','||a_instruments.underlying_class_type||',')>0) THEN 1 ELSE 0 END) " + "              +SUM(CASE WHEN(fsda.currency_index NOT LIKE '%,%' AND fsda.currency_index=a_instruments.currency_index)  OR(fsda.currency_index LIKE '%,%'  AND INSTR(','||fsda.currency_index||',',','||a_instruments.currency_index||',')>0) THEN 1 ELSE 0 END) " + "              +SUM(CASE WHEN(fsda.country_index NOT LIKE '%,%' AND fsda.country_index=a_instruments.country_index)  OR(fsda.country_index LIKE '%,%'   AND INSTR(','||fsda.country_index||',',','||a_instruments.country_index||',')>0) THEN 1 ELSE 0 END) " + "          > 0 THEN 1 ELSE 0 END ) " + "          END " + "      ) > 0 " + " ) D ON (A.FAMILY_CODE=D.FAMILY_CODE AND A.ISIN_SECCODE=D.ISIN_SECCODE) " + " INNER JOIN (SELECT DISTINCT HOLDING_PARENT.ISIN_SECCODE, HOLDING_PARENT.FAMILY_CODE,HOLDING_PARENT.SUBFAMILY_CODE " + " FROM " + " (SELECT DISTINCT BRANCH_ID, HOLDING_PARENT.FIRM_NUMBER, HOLDING_PARENT.FAMILY_CODE, HOLDING_PARENT.SUBFAMILY_CODE, CUSTACCC.CUSTACC_ID, OPENING_DATE, OPEN_QUANTITY, HOLDING_PARENT.NOMINAL_PRINCIPAL, " + " HOLDING_PARENT.BOOKED_AMOUNT, HOLDING_PARENT.AVERAGE_COST, MARKET_VALUE, HOLD_ID, HOLDING_PARENT.ISIN_SECCODE, " + " HOLDING_PARENT.FUND_ID, CLOSING_ID, CLOSING_QUANTITY, CLOSING_DATE, HOLDING_PARENT.CLOSING_PRICE, CLOSING_TOTAL_COST, " + " PROFIT_AMOUNT, COMMISSION_AMOUNT, HOLDING_PARENT.EXCHANGERATE, HOLDING_PARENT.MARKET_PRICE, HOLDING_PARENT.EXPIRING_PRICE, " + " HOLDING_PARENT.AMOUNT_QUANTITY, HOLD_CUR_CODE, HOLDING_PARENT.NET_MARKET_RATE, HOLDING_PARENT.NET_MARKET_VALUE, CLOSING_CUR_CODE, " + " PROFITSECURITY_NUMBER, COMMISSIONSECURITY_NUMBER, SECURITYIN_NUMBER, SECURITYOUT_NUMBER, HOLDING_PARENT.EXPIRING_DATE, " + " AVERAGE_MOVE_COST, IN_DIALOG, INDIALOG_ID, ERRORDESCRIPTION, BOOKEDCOST_AMOUNT, HOLDING_PARENT.FAIRVALUE_RATE, HOLDING_PARENT.FAIRVALUE_AMOUNT, " + " HOLDING_PARENT.ESTIMATED_INTEREST_AMOUNT, HOLDING_PARENT.DATAVER, HOLDING_PARENT.INFO4, HOLDING_PARENT.INFO5, HOLDING_PARENT.INFO6, " + " HOLDING_PARENT.INFO7, HOLDING_PARENT.INFO8, HOLDING_PARENT.INFO9, HOLDING_PARENT.INFO10 " + " FROM HOLDING_PARENT HOLDING_PARENT INNER JOIN CUSTACCC CUSTACCC ON (HOLDING_PARENT.CUSTACC_ID = CUSTACCC.CUSTACC_ID) INNER JOIN CUSTACC ON (CUSTACCC.CUSTACC_ID=CUSTACC.CUSTACC_ID)" + " WHERE (END_DATE IS NULL OR END_DATE >= SYSDATE) " + " AND (START_DATE IS NULL OR START_DATE <= SYSDATE) ";

                // A2 uses the same stream-date window as the holdings subquery.
                lcsqlcmd = lcsqlcmd + " AND TO_DATE('" + tdEnddate.ToString("dd-MM-yyyy") + "','DD-MM-YYYY') BETWEEN STREAMDATE_FROM AND STREAMDATE_TO ";
                // The firm condition is reused with CUSTACCC as prefix. The A2 join drops any
                // holding whose ISIN, family and subfamily combination has no active-account
                // holding in the period.
                lcsqlcmd = lcsqlcmd + " " + lcCollate.Replace("HOLDING_PARENT.", "CUSTACCC.") + ") HOLDING_PARENT ) A2 ON (A2.ISIN_SECCODE=A.ISIN_SECCODE AND A2.FAMILY_CODE=A.FAMILY_CODE AND A2.SUBFAMILY_CODE=A.SUBFAMILY_CODE)";

                // Only top family parents defined in family_definition_angle for the firm are
                // kept.
                lcsqlcmd = lcsqlcmd + "   " +
                " INNER JOIN asyst.family_definition_angle C ON (C.family_code=A.FINT_FAMILY_PARENT) AND C.firm_number=:FIRMNUMBER ";

                // One result row is produced per combination of the five family-parent levels.
                lcsqlcmd += " GROUP BY A.FINT_FAMILY_PARENT, A.FIR1_FAMILY_PARENT, A.FIR2_FAMILY_PARENT, A.FIR3_FAMILY_PARENT, A.FIR4_FAMILY_PARENT ";

                // With tnOnlydifference equal to 1 only groups whose total nominal or market price
                // exceeds the allocated share are returned, so fully allocated groups drop out;
                // any other value returns all groups.
                if (tnOnlydifference == 1)
                {
                    lcsqlcmd += "    HAVING SUM(A.NOMINAL_PRINCIPAL) > SUM((A.NOMINAL_PRINCIPAL*D.Percentage/100)) OR SUM(A.MARKET_PRICE) > SUM(NVL((A.MARKET_PRICE*D.Percentage/100),0)) ";
                }

                lcsqlcmd += "    ORDER BY FINT_FAMILY_PARENT NULLS FIRST ";

                OracleDataAdapter loDataadapter = new OracleDataAdapter(lcsqlcmd, loLdcommon.gcConn);
                // BindByName lets every :FIRMNUMBER occurrence use the single FIRMNUMBER
                // parameter; positional binding would need one entry per placeholder.
                loDataadapter.SelectCommand.BindByName = true;
                loDataadapter.SelectCommand.Parameters.AddRange(laParameters.ToArray());
                // The adapter is stored on loLdcommon so the finally block can dispose it on every
                // path.
                loLdcommon.moDataadapter = loDataadapter;
                loLdcommon.moDataadapter.Fill(ltHovalues);
                // On success gcErrormessage carries the fetched row count as status text rather
                // than an error.
                loLdcommon.gcErrormessage = "Antal rækker (hentet): " + ltHovalues.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcsqlcmd = null;
                return ltHovalues;
            }
            catch (Exception ex)
            {
                int lnErrorLine = 0;
                if (Regex.IsMatch(ex.StackTrace, "(line)[\\040](\\d)+"))
                {
                    if (Regex.Match(ex.StackTrace, "(line)[\\040](\\d)+").Index > 0)
                    {
                        lnErrorLine = Convert.ToInt32(Regex.Match(ex.StackTrace, "(line)[\\040](\\d)+").Value.Substring(5));
                    }
                }
                loLdcommon.gcErrormessage = "Programfejl!" + "\r\n" + ex.Message + Environment.NewLine + "FRA METODE: " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Linje: " + lnErrorLine.ToString();
                // The log entry holds the stack trace, the message, the firm number and the SQL
                // text built so far, which is still empty if the failure came before assembly
                // began.
                loLdcommon.WriteToErrorLog("Hent stockreconciliations (family structure)", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, " ", lcsqlcmd);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every return above, the early ones included, so the caller always
                // finds moDataadapter and gcConn set to null and must supply a new open connection
                // before the next call.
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
    }
}
