/*
 * Works out, for each party in an XML file of pending beneficiary quantities, how much of each
 * quantity the party's available balance can cover. It first checks the process bitness, the open
 * connection, the settlement and setup parameters, the dates, the lock status and the file. It
 * then builds one Oracle query that nets ledger vouchers, deposits, opening balances, margins and
 * haircut holdings into one balance per party, limited by branch and group filters taken from
 * loLdcommon. The XML rows are then walked party by party, and quantity is granted greedily until
 * the balance runs out. The result is a DataSet of the updated XML table and the balance table, or
 * null with gcErrormessage set; every return after the connection check closes the connection if
 * it is open.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using BLL;

namespace Poatoobligation
{
    public partial class poainstructions : BllDisposable
    {
        /// <summary>
        /// On success, Tables[0] is the XML input with PENDINGQTY holding the granted quantity, and
        /// Tables[1] holds PARTYCODE and PARTYLEDGER per party. The caller must pass loLdcommon
        /// with its connection already open.
        /// </summary>
        public DataSet Poabenformula(int tnDatasessionid, int tnAngleselection, DateTime tdTransactiondate,
                                   DateTime tdEffectivedate, DateTime tdFinupto, int tnIgnoreamount,
                                   string tcDematsettlementfilter, string tcBackend, short tnClearbalance,
                                   short tnIgnorefirmnumber, short tnIncludefobal, Ldcommon.ldclasslibrary loLdcommon,
                                   string tcDematdetails, int tnIncludemargin, string tcCashsettlementfilter,
                                   LdAddon.ldclasslibrary loLdAddon, double tnHaircut, double tnIgnorevalfactor,
                                   string tcXmlFile, DateTime tdPoadate, int tnTransfermodeclearance, DateTime tdSpandate, int tnIgnoreSebimtf)
        {
            // Only a 32-bit process on a 64-bit OS is rejected; on a 32-bit OS this check passes.
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "Kindly ensure that antenna is running under 64 bit environment";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }
            }

            // Nothing is closed on this path because the connection is not open.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Please open connection";
                return null;
            }

            DataTable dtSpanrisk = new DataTable();
            DataSet dsBenActcalc = new DataSet();
            string lcSqlstr = string.Empty;
            DataTable dtAccountsettlementmaster, dtSetupParam;

            try
            {
                dtAccountsettlementmaster = new DataTable();
                dtSetupParam = new DataTable();
                int tnSegment = 7;

                // The segment value 7 is passed through as is, together with blank filters and the
                // transaction date.
                dtAccountsettlementmaster = loLdAddon.getSettlementmaster(tnDatasessionid, tnSegment, "", "", 0, tdTransactiondate, loLdcommon);

                // Helper calls report their status through gcErrormessage. Any text not starting
                // with "OK" aborts, and the helper's message is kept for the caller.
                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                // An empty settlement table counts as missing setup, even when the helper itself
                // reported OK.
                if (dtAccountsettlementmaster.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = "Accountsettlementmaster setup parameter is not set ";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                // An effective date equal to the fin-upto date is allowed; only a later one is
                // rejected.
                if (tdEffectivedate > tdFinupto)
                {
                    loLdcommon.gcErrormessage = "Effective date cannot be greater than fin upto date";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                dtSetupParam = loLdcommon.getsetupparameters(tnDatasessionid, 1);

                if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                // Row 0 of the setup table supplies the financial year bounds. Only the date part
                // of tdFinupto is compared, and both ends are inclusive.
                if (tdFinupto.Date < Convert.ToDateTime(dtSetupParam.Rows[0]["FINSTART"]) || tdFinupto.Date > Convert.ToDateTime(dtSetupParam.Rows[0]["FINEND"]))
                {
                    loLdcommon.gcErrormessage = "Fin upto date should be with in the financial year";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                // Zero is accepted; only negative amounts are refused.
                if (tnIgnoreamount < 0)
                {
                    loLdcommon.gcErrormessage = "Ignore Amount should be greater than or equal to zero";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                // A lock status of 0 aborts without setting a message here, so gcErrormessage
                // keeps whatever checklockstatus left in it.
                if (loLdcommon.checklockstatus("'SL','CH','BL','PO','SM','RD'", "", "", 0, "", tdTransactiondate, false) == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                // The file must exist before ReadXml, otherwise the user is asked to supply it
                // again.
                if (!File.Exists(tcXmlFile))
                {
                    loLdcommon.gcErrormessage = "File not found - " + tcXmlFile + " kindly input the file again";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }
                DataTable dtXmlInput = new DataTable();
                dtXmlInput.ReadXml(tcXmlFile);

                // PENDINGQTY is reused to store the granted quantity. Resetting it to 0 makes the
                // later BENFPENDINGQTY minus PENDINGQTY equal the full pending quantity, and
                // requires the XML to carry a PENDINGQTY column.
                for (int i = 0; i <= dtXmlInput.Rows.Count - 1; i++)
                {
                    dtXmlInput.Rows[i]["PENDINGQTY"] = 0;
                }

                // Sorting by party puts each party's rows next to each other. The allocation loop
                // depends on this because it resets its running totals only when the party code
                // changes.
                dtXmlInput.DefaultView.Sort = "PARTYCODE ASC, STKEXCTYPECODE ASC";
                dtXmlInput = dtXmlInput.DefaultView.ToTable();

                string lcClientfilter = string.Empty;
                string lcBranchfilter = string.Empty;
                string lcBranchfilterTrn = string.Empty;
                string lcFamilyfilter = string.Empty;
                string lcFobal = string.Empty;

                // Filters are built only for branch ids that start with "H" and are not "H1". For
                // every other branch id all five filter strings stay empty and the query is not
                // limited by branch.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H" && loLdcommon.gcBranchid != "H1")
                {
                    if (loLdcommon.gnSubho == 1)
                    {
                        int subcnt;
                        // Each IN list starts with an empty-string entry, so the list is never
                        // syntactically empty. The four strings differ only in the table alias
                        // they qualify, to match the subqueries they are appended to.
                        lcClientfilter = "AND B.BRANCH_CD IN (''";
                        lcBranchfilter = "AND A.BRANCH_CD IN (''";
                        lcBranchfilterTrn = "AND BRANCH_CD IN (''";
                        lcFamilyfilter = "AND BRANCH_CD IN (''";
                        subcnt = 0;
                        // Codes are added until the next entry is blank or the array ends, and the
                        // list is then closed. Example: {"B1","B2",""} gives "AND B.BRANCH_CD IN
                        // ('','B1' ,'B2')", breaking when it sees the blank third entry.
                        for (subcnt = 0; subcnt <= loLdcommon.gaSubbranchho.Length - 1; subcnt++)
                        {
                            lcClientfilter = lcClientfilter + ",'" + loLdcommon.gaSubbranchho[subcnt] + "'";
                            lcBranchfilter = lcBranchfilter + ",'" + loLdcommon.gaSubbranchho[subcnt] + "'";
                            lcBranchfilterTrn = lcBranchfilterTrn + ",'" + loLdcommon.gaSubbranchho[subcnt] + "'";
                            lcFamilyfilter = lcFamilyfilter + ",'" + loLdcommon.gaSubbranchho[subcnt] + "'";
                            if (subcnt + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                            {
                                if (loLdcommon.gaSubbranchho[subcnt + 1].Trim() != string.Empty)
                                {
                                    lcClientfilter += " ";
                                    lcBranchfilter += " ";
                                    lcBranchfilterTrn += " ";
                                    lcFamilyfilter += " ";
                                }
                                else
                                {
                                    lcClientfilter += ")";
                                    lcBranchfilter += ")";
                                    lcBranchfilterTrn += ")";
                                    lcFamilyfilter += ")";
                                    break;
                                }
                            }
                            else
                            {
                                lcClientfilter += ")";
                                lcBranchfilter += ")";
                                lcBranchfilterTrn += ")";
                                lcFamilyfilter += ")";
                            }
                        }

                        // The group filter is built only when at least one of these flags is set.
                        // The if-chain gives precedence to family, then sub-family, dealer,
                        // current dealer, team leader and introducer. The final else means
                        // relationship officer, or any flag combination that reaches it.
                        if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                        {
                            subcnt = 0;
                            lcFobal += "AND ( ";
                            // Each code adds "column IN ('code') OR", and the list ends with "
                            // 1=0)" so the trailing OR stays valid. Example: family codes
                            // {"F1",""} give "AND (  FAMILY_CD IN ('F1') OR 1=0)".
                            for (subcnt = 0; subcnt <= loLdcommon.gaSubbranchcode.Length - 1; subcnt++)
                            {
                                if (loLdcommon.gnFamilyfilter == 1)
                                {
                                    lcFobal = lcFobal + " FAMILY_CD IN ('" + loLdcommon.gaSubbranchcode[subcnt] + "')" + " OR";
                                }
                                else if (loLdcommon.gnSubFamilyfilter == 1)
                                {
                                    lcFobal = lcFobal + " SUB_FAMILY_CD IN ('" + loLdcommon.gaSubbranchcode[subcnt] + "')" + " OR";
                                }
                                else if (loLdcommon.gnDealerfilter == 1)
                                {
                                    lcFobal = lcFobal + " DEALER IN ('" + loLdcommon.gaSubbranchcode[subcnt] + "')" + " OR";
                                }
                                else if (loLdcommon.gnCurDealerfilter == 1)
                                {
                                    lcFobal = lcFobal + " FO_DEALER IN ('" + loLdcommon.gaSubbranchcode[subcnt] + "')" + " OR";
                                }
                                else if (loLdcommon.gnTeamleaderfilter == 1)
                                {
                                    lcFobal = lcFobal + " TEAM_LEADER IN ('" + loLdcommon.gaSubbranchcode[subcnt] + "')" + " OR";
                                }
                                else if (loLdcommon.gnIntroducerfilter == 1)
                                {
                                    lcFobal = lcFobal + " INTRODUCER IN ('" + loLdcommon.gaSubbranchcode[subcnt] + "')" + " OR";
                                }
                                else
                                {
                                    lcFobal = lcFobal + " RELATIONSHIP_OFFICER IN ('" + loLdcommon.gaSubbranchcode[subcnt] + "')" + " OR";
                                }
                                if (subcnt + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchcode[subcnt + 1].Trim() != string.Empty)
                                    {
                                        lcFobal += " ";
                                    }
                                    else
                                    {
                                        lcFobal += " 1=0)";
                                        break;
                                    }
                                }
                                else
                                {
                                    lcFobal += " 1=0)";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without sub-HO mode, all four filters point at the user's own branch
                        // code and no group filter is built.
                        lcClientfilter = "AND B.BRANCH_CD IN ('" + loLdcommon.gcBranchcode + "') ";
                        lcBranchfilter = "AND A.BRANCH_CD IN ('" + loLdcommon.gcBranchcode + "') ";
                        lcBranchfilterTrn = "AND BRANCH_CD IN ('" + loLdcommon.gcBranchcode + "') ";
                        lcFamilyfilter = "AND BRANCH_CD IN ('" + loLdcommon.gcBranchcode + "') ";
                    }
                }

                // The inner union T collects signed amounts per party from several sources. The
                // outer query sums them per party, and NVL turns a null sum into 0.
                lcSqlstr = "SELECT T.PARTYCODE, NVL(SUM(T.AMOUNT), 0) PARTYLEDGER FROM (";
                // Every active POA client with a POA date on or before tdPoadate gets a zero row.
                // This keeps such clients in the result even when they have no ledger movement.
                lcSqlstr = lcSqlstr + "SELECT P.PARTYCODE, 0 AMOUNT FROM POA_CLIENTMASTER P WHERE P.FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                lcSqlstr = lcSqlstr + " AND P.POA_DATE <= TO_DATE('" + tdPoadate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr += " AND P.ACTIVE = 1";
                if (tnIgnoreSebimtf == 1)
                {
                    lcSqlstr += " AND NVL(P.SEBI_MTF, 0) = 0";
                }
                // BETWEEN uses the same date at both ends, so only BILL vouchers dated exactly on
                // the transaction date are counted. The receipt, payment, journal, note and cheque
                // branches below follow the same pattern.
                lcSqlstr = lcSqlstr + " UNION ALL SELECT L.PARTYCODE, L.AMOUNT FROM POA_LEDGER L WHERE L.FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                lcSqlstr = lcSqlstr + " AND L.VOUCHER_DATE BETWEEN TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr = lcSqlstr + " AND TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr += " AND L.VOUCHER_TYPE = 'BILL'";
                if (tnIgnoreSebimtf == 1)
                {
                    lcSqlstr += " AND L.PARTYCODE NOT IN (SELECT S.PARTYCODE FROM POA_CLIENTMASTER S WHERE S.SEBI_MTF = 1)";
                }
                lcSqlstr = lcSqlstr + " UNION ALL SELECT L.PARTYCODE, L.AMOUNT FROM POA_LEDGER L WHERE L.FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                lcSqlstr = lcSqlstr + " AND L.VOUCHER_DATE BETWEEN TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr = lcSqlstr + " AND TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr += " AND L.VOUCHER_TYPE = 'RECEIPT'";
                if (tnIgnoreSebimtf == 1)
                {
                    lcSqlstr += " AND L.PARTYCODE NOT IN (SELECT S.PARTYCODE FROM POA_CLIENTMASTER S WHERE S.SEBI_MTF = 1)";
                }
                // The alias A lets the A-qualified branch filter apply to this PAYMENT branch.
                lcSqlstr = lcSqlstr + " UNION ALL SELECT A.PARTYCODE, A.AMOUNT FROM POA_LEDGER A WHERE A.FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                lcSqlstr = lcSqlstr + " AND A.VOUCHER_DATE BETWEEN TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr = lcSqlstr + " AND TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr += " AND A.VOUCHER_TYPE = 'PAYMENT'";
                lcSqlstr = lcSqlstr + " " + lcBranchfilter;
                lcSqlstr += " ";
                lcSqlstr = lcSqlstr + " UNION ALL SELECT L.PARTYCODE, L.AMOUNT FROM POA_LEDGER L WHERE L.FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                lcSqlstr = lcSqlstr + " AND L.VOUCHER_DATE BETWEEN TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr = lcSqlstr + " AND TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr += " AND L.VOUCHER_TYPE = 'JOURNAL'";
                // The debit and credit note branches have no alias, so the unqualified branch
                // filter is used for them.
                lcSqlstr = lcSqlstr + " UNION ALL SELECT PARTYCODE, AMOUNT FROM POA_LEDGER WHERE FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                lcSqlstr = lcSqlstr + " AND VOUCHER_DATE BETWEEN TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr = lcSqlstr + " AND TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr += " AND VOUCHER_TYPE = 'DEBITNOTE'";
                lcSqlstr = lcSqlstr + " " + lcBranchfilterTrn;
                lcSqlstr += " ";
                if (tnIgnoreSebimtf == 1)
                {
                    lcSqlstr += " AND PARTYCODE NOT IN (SELECT S.PARTYCODE FROM POA_CLIENTMASTER S WHERE S.SEBI_MTF = 1)";
                }
                lcSqlstr = lcSqlstr + " UNION ALL SELECT PARTYCODE, AMOUNT FROM POA_LEDGER WHERE FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                lcSqlstr = lcSqlstr + " AND VOUCHER_DATE BETWEEN TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr = lcSqlstr + " AND TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr += " AND VOUCHER_TYPE = 'CREDITNOTE'";
                lcSqlstr = lcSqlstr + " " + lcBranchfilterTrn;
                lcSqlstr += " ";
                if (tnIgnoreSebimtf == 1)
                {
                    lcSqlstr += " AND PARTYCODE NOT IN (SELECT S.PARTYCODE FROM POA_CLIENTMASTER S WHERE S.SEBI_MTF = 1)";
                }
                // Cheques on the transaction date count only once their value date has been
                // reached.
                lcSqlstr = lcSqlstr + " UNION ALL SELECT L.PARTYCODE, L.AMOUNT FROM POA_LEDGER L WHERE L.FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                lcSqlstr = lcSqlstr + " AND L.VOUCHER_DATE BETWEEN TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr = lcSqlstr + " AND TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr += " AND L.VOUCHER_TYPE = 'CHEQUE'";
                lcSqlstr = lcSqlstr + " AND L.VALUE_DATE <= TO_DATE('" + tdTransactiondate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr += "";
                if (tnIgnoreSebimtf == 1)
                {
                    lcSqlstr += " AND L.PARTYCODE NOT IN (SELECT S.PARTYCODE FROM POA_CLIENTMASTER S WHERE S.SEBI_MTF = 1)";
                }
                // Earlier vouchers of every type except OPENING and DEPOSIT are counted, if dated
                // before the effective date and with a null or earlier value date.
                lcSqlstr = lcSqlstr + " UNION ALL SELECT PARTYCODE, AMOUNT FROM POA_LEDGER WHERE FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                lcSqlstr = lcSqlstr + " AND VOUCHER_TYPE NOT IN ('OPENING', 'DEPOSIT') AND VOUCHER_DATE < TO_DATE('" + tdEffectivedate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr = lcSqlstr + " " + lcBranchfilterTrn;
                lcSqlstr += " ";
                lcSqlstr = lcSqlstr + " AND (VALUE_DATE IS NULL OR VALUE_DATE < TO_DATE('" + tdEffectivedate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY'))";
                lcSqlstr += "";
                // With tnClearbalance set to 1, only cleared entries count. If
                // tnTransfermodeclearance is also 1, transfer-mode entries count as well.
                if (tnClearbalance == 1)
                {
                    if (tnTransfermodeclearance == 0)
                    {
                        lcSqlstr += " AND CLEARED = 1";
                    }
                    else
                    {
                        lcSqlstr += " AND (CLEARED = 1 OR TRANSFER_MODE = 1)";
                    }
                }
                // Deposits are joined to the client master so the B-qualified client filter and
                // the SEBI_MTF test can apply. Deposits are taken up to the fin-upto date, and
                // zero amounts are skipped.
                lcSqlstr += " UNION ALL SELECT L.PARTYCODE, L.AMOUNT FROM POA_LEDGER L, POA_CLIENTMASTER B WHERE B.FIRM_NO = L.FIRM_NO AND B.PARTYCODE = L.PARTYCODE AND L.VOUCHER_TYPE = 'DEPOSIT'";
                lcSqlstr = lcSqlstr + " AND L.FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                if (tnClearbalance == 1)
                {
                    if (tnTransfermodeclearance == 0)
                    {
                        lcSqlstr += " AND L.CLEARED = 1";
                    }
                    else
                    {
                        lcSqlstr += " AND (L.CLEARED = 1 OR L.TRANSFER_MODE = 1)";
                    }
                }
                lcSqlstr += " AND L.AMOUNT <> 0";
                // With transfer-mode clearance on, only transfer-mode deposits count, in addition
                // to the clearance test above.
                if (tnTransfermodeclearance == 1)
                {
                    lcSqlstr += " AND NVL(L.TRANSFER_MODE, 0) = 1";
                }
                if (tnIgnoreSebimtf == 1)
                {
                    lcSqlstr += " AND NVL(B.SEBI_MTF, 0) = 0";
                }
                lcSqlstr = lcSqlstr + " AND L.VOUCHER_DATE <= TO_DATE('" + tdFinupto.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                // The client branch filter is applied to deposits only when FO balances are left
                // out.
                if (tnIncludefobal == 0)
                {
                    lcSqlstr = lcSqlstr + " " + lcClientfilter;
                }
                // Opening balances are taken only for the financial year held in loLdcommon.
                lcSqlstr = lcSqlstr + " UNION ALL SELECT PARTYCODE, AMOUNT FROM POA_LEDGER WHERE VOUCHER_TYPE = 'OPENING' AND FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                lcSqlstr = lcSqlstr + " AND FIN_YEAR = " + loLdcommon.gnFinancialyear.ToString() + "";
                lcSqlstr += " ";
                // Finance margin is subtracted. The condition "1 = tnIncludemargin" makes this
                // branch return rows only when tnIncludemargin is 1.
                lcSqlstr = lcSqlstr + " UNION ALL SELECT M.PARTYCODE, -M.MARGIN_AMOUNT FROM POA_MARGIN M WHERE M.MARGIN_TYPE = 'FINANCE' AND M.FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                lcSqlstr = lcSqlstr + " AND 1 = " + tnIncludemargin.ToString() + "";
                lcSqlstr += " ";
                // SPAN margin on the chosen span date is always subtracted.
                lcSqlstr = lcSqlstr + " UNION ALL SELECT M.PARTYCODE, -M.MARGIN_AMOUNT FROM POA_MARGIN M WHERE M.MARGIN_TYPE = 'SPAN' AND M.FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                lcSqlstr = lcSqlstr + " AND M.MARGIN_DATE = TO_DATE('" + tdSpandate.ToString("dd/MM/yyyy") + "', 'DD/MM/YYYY')";
                lcSqlstr += " ";
                // Each holding adds its FO balance when tnIncludefobal is 1, plus its value cut by
                // the haircut percent. Example: haircut 20 on a holding worth 1000 adds 1000 * 80
                // / 100 = 800. A haircut above 100 adds nothing.
                lcSqlstr = lcSqlstr + " UNION ALL SELECT H.PARTYCODE, CASE WHEN 1 = " + tnIncludefobal.ToString();
                lcSqlstr += " THEN H.FO_BALANCE ELSE 0 END";
                lcSqlstr = lcSqlstr + " + H.HOLDING_VALUE * (CASE WHEN " + tnHaircut.ToString() + " > 100";
                lcSqlstr = lcSqlstr + " THEN 0 ELSE 100 - " + tnHaircut.ToString() + " END) / 100";
                // Holdings worth no more than tnIgnorevalfactor are left out.
                lcSqlstr += " FROM POA_HOLDING H WHERE H.HOLDING_VALUE >";
                lcSqlstr = lcSqlstr + " " + tnIgnorevalfactor.ToString() + "";
                lcSqlstr += "";
                lcSqlstr = lcSqlstr + " AND H.FIRM_NO = '" + loLdcommon.gcFirmnumber + "'";
                // Only active clients of the firm are kept. Any party with a HOLD voucher is
                // dropped entirely.
                lcSqlstr += ") T INNER JOIN POA_CLIENTMASTER C ON (C.PARTYCODE = T.PARTYCODE)";
                lcSqlstr = lcSqlstr + " WHERE C.FIRM_NO = '" + loLdcommon.gcFirmnumber + "' AND C.ACTIVE = 1";
                lcSqlstr += " AND T.PARTYCODE NOT IN (SELECT PARTYCODE FROM POA_LEDGER WHERE VOUCHER_TYPE = 'HOLD'";
                lcSqlstr = lcSqlstr + " AND FIRM_NO = '" + loLdcommon.gcFirmnumber + "')";
                // The family filter and group filter limit the parties through a subquery on the
                // client master.
                lcSqlstr = lcSqlstr + " AND T.PARTYCODE IN (SELECT PARTYCODE FROM POA_CLIENTMASTER WHERE FIRM_NO = '" + loLdcommon.gcFirmnumber + "' " + lcFamilyfilter + lcFobal;
                lcSqlstr += ") GROUP BY T.PARTYCODE";

                // The adapter is stored on loLdcommon and runs on the connection the caller
                // already opened.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstr, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(dtSpanrisk);

                // An empty result means no party qualified, and nothing further is computed.
                if (dtSpanrisk.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    loLdcommon.gcErrormessage = "No Data returned";
                    return null;
                }

                // PARTYCODE is unique after GROUP BY, so it can serve as the key for Rows.Find
                // below.
                dtSpanrisk.PrimaryKey = new DataColumn[] { dtSpanrisk.Columns["PARTYCODE"] };
                string lcPartycode = string.Empty;
                Double ldLedger;
                Double ldFinancemargin;
                DataRow loDr;
                ldLedger = 0;
                ldFinancemargin = 0;

                // Rows with an empty exchange type or party code are skipped and keep PENDINGQTY
                // at 0.
                for (int i = 0; i <= dtXmlInput.Rows.Count - 1; i++)
                {
                    if (!string.IsNullOrEmpty(Convert.ToString(dtXmlInput.Rows[i]["STKEXCTYPECODE"])))
                    {
                        if (!string.IsNullOrEmpty(Convert.ToString(dtXmlInput.Rows[i]["PARTYCODE"])))
                        {
                            // On each new party, its balance is loaded and the amount used so far
                            // is reset. A party missing from the query result gets a balance of 0,
                            // so none of its rows receive any quantity.
                            if (lcPartycode != Convert.ToString(dtXmlInput.Rows[i]["PARTYCODE"]))
                            {
                                lcPartycode = Convert.ToString(dtXmlInput.Rows[i]["PARTYCODE"]);
                                loDr = dtSpanrisk.Rows.Find(new object[] { lcPartycode });

                                if (loDr != null)
                                {
                                    ldLedger = Convert.ToDouble(loDr["PARTYLEDGER"]);
                                }
                                else
                                {
                                    ldLedger = 0;
                                }
                                ldFinancemargin = 0;
                            }
                            // Because PENDINGQTY was reset to 0 and each row is visited once, this
                            // difference is the full pending quantity. Rows with none pending are
                            // skipped.
                            if (Convert.ToDouble(dtXmlInput.Rows[i]["BENFPENDINGQTY"]) - Convert.ToDouble(dtXmlInput.Rows[i]["PENDINGQTY"]) > 0)
                            {
                                Double ldTrnrate = Convert.ToDouble(dtXmlInput.Rows[i]["TRANSACTIONAMT"]);

                                // Nothing is granted once the used amount reaches the balance.
                                // Parties with a zero or negative balance get nothing.
                                if (ldFinancemargin < ldLedger)
                                {
                                    Double ldTrnrate1 = (Convert.ToDouble(dtXmlInput.Rows[i]["BENFPENDINGQTY"]) - Convert.ToDouble(dtXmlInput.Rows[i]["PENDINGQTY"])) * ldTrnrate;
                                    // If the whole row fits within the balance, compared at two
                                    // decimals, the full quantity is granted. Example: balance
                                    // 1000, used 0, quantity 5 at rate 150 gives 750, which fits,
                                    // so PENDINGQTY becomes 5 and used becomes 750.
                                    if (Math.Round(ldFinancemargin + ldTrnrate1, 2) <= Math.Round(ldLedger, 2))
                                    {
                                        ldFinancemargin = ldFinancemargin + ((Convert.ToDouble(dtXmlInput.Rows[i]["BENFPENDINGQTY"]) - Convert.ToDouble(dtXmlInput.Rows[i]["PENDINGQTY"])) * ldTrnrate);
                                        dtXmlInput.Rows[i]["PENDINGQTY"] = Convert.ToDouble(dtXmlInput.Rows[i]["BENFPENDINGQTY"]) - Convert.ToDouble(dtXmlInput.Rows[i]["PENDINGQTY"]);
                                    }
                                    else
                                    {
                                        // Otherwise only whole units that fit are granted.
                                        // Continuing the example, quantity 4 at rate 100 needs
                                        // 1150, which exceeds 1000, so floor(250 / 100) = 2 units
                                        // are granted and used is set to the full balance, leaving
                                        // later rows of this party nothing.
                                        Double ldTrnrate2 = Math.Floor((ldLedger - ldFinancemargin) / ldTrnrate);
                                        // When not even one unit fits, nothing is granted and the
                                        // used amount is left unchanged, so a later, cheaper row
                                        // of the same party can still get units.
                                        if (ldTrnrate2 != 0)
                                        {
                                            dtXmlInput.Rows[i]["PENDINGQTY"] = ldTrnrate2;
                                            ldFinancemargin = ldLedger;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The output is re-sorted by transaction date and then party. The party order was
                // needed only during allocation.
                dtXmlInput.DefaultView.Sort = "TRANSACTIONDATE ASC, PARTYCODE ASC";
                dtXmlInput = dtXmlInput.DefaultView.ToTable();

                // The order of tables sets the result layout: the updated XML rows first, then the
                // per-party balances.
                dsBenActcalc.Tables.Add(dtXmlInput);
                dsBenActcalc.Tables.Add(dtSpanrisk);
                // The success message carries the number of parties that have a balance row.
                loLdcommon.gcErrormessage = "Data returned" + " " + dtSpanrisk.Rows.Count;
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                return (dsBenActcalc);
            }
            catch (Exception ex)
            {
                int lnLinenumber = 0;


                // When the stack trace ends with ":line N", N is parsed from the text after the
                // last "line". Otherwise the reported line number stays 0.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":(line \d+)$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":(line \d+)$").Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(ex.StackTrace.Substring(ex.StackTrace.LastIndexOf("line", StringComparison.Ordinal) + 5));
                    }
                }

                loLdcommon.gcErrormessage = "Error while retreiving data" + ex.Message + Environment.NewLine + "method - " + MethodBase.GetCurrentMethod().Name + " Line Number - " + lnLinenumber.ToString();
                // The query text is logged with the error. It is still empty if the failure
                // happened before the query was built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlstr);
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                return null;
            }
        }
    }
}
