/*
 * Builds and runs one Oracle query that returns client, account and scrip rows for POA transaction
 * records that still have open quantity, for the obligation step named in its messages. It first
 * checks process bitness and that the shared connection on loLdcommon is open. It then turns the
 * branch fields on loLdcommon into optional branchcode conditions and assembles the SQL in one of
 * two forms chosen by tlJvFilter. Results and failures are reported through
 * loLdcommon.gcErrormessage, and every failure or empty result returns null. Once the try block is
 * entered, the connection is closed, disposed and left null, whatever the outcome.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using Ldcommon;

namespace Poatoobligation
{
    public partial class poainstructions:BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filtered rows, or null with the reason in loLdcommon.gcErrormessage.
        /// tdStartPoadate limits the ISIN map's entry date in default mode and opens the
        /// transaction date range in JV mode. tdEndPoadate is read only in JV mode, and
        /// tdFinancedate caps the transaction date in both modes. tcScripfilter and tcClientfilter
        /// are appended as raw SQL directly after a column name, so each must be a complete
        /// condition tail, such as an IN (...) list or an = comparison.
        /// </summary>
        public DataTable Offerforbuynonpoamarketinstruction(DateTime tdStartPoadate, DateTime tdEndPoadate, string tcScripfilter, ldclasslibrary loLdcommon, DateTime tdFinancedate, string tcClientfilter, bool tlJvFilter)
        {
            // On a 64-bit OS the process must also be 64-bit; a 32-bit process there closes the
            // connection and returns null. On a 32-bit OS no check is made. This return sits
            // before the try, so the finally block does not run: gcConn is closed but is neither
            // disposed nor cleared.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "You are using an Operating System that is 32-bit.Please contact your Administrator";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
            }

            // The caller must open gcConn beforehand, because this method never opens it. This
            // return also bypasses the finally, so the connection object is left on loLdcommon as
            // it was.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection To Database Failed";
                return null;
            }

            // The table is returned only when it holds rows; every other path returns null
            // instead.
            DataTable loDatatable = new DataTable();

            // Declared outside the try so that the catch can pass the statement text to the error
            // log. It is still empty if the failure happened before the SQL building began.
            String lcSqlcommand = string.Empty;

            try
            {                 
             
                // Outside JV mode a client filter is mandatory. In JV mode an empty filter is
                // allowed and simply drops the boid condition from the WHERE clause. This return
                // is inside the try, so the finally still disposes the connection.
                if (!tlJvFilter)
                {
                   

                    if (String.IsNullOrEmpty(tcClientfilter))
                    {
                        loLdcommon.gcErrormessage = "Please select Client...";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
             
                // Both strings stay empty unless the branch id starts with 'H' and is not 'H001'.
                // In that case they become extra AND conditions on branchcode, appended inside the
                // inner query. A null or empty gcBranchid makes Substring throw, and the catch
                // turns that into a null result.
                String loExternalBrachCode = string.Empty;
                String loExternalHead = string.Empty;
                if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                {
                    if (loLdcommon.gcBranchid != "H001")
                    {
                        // gnSubho equal to 1 builds explicit IN lists from the arrays; any other
                        // value falls through to the LIKE match further down.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = (int)loLdcommon.gaSubbranchho.GetUpperBound(0);
                            // Builds a quoted IN list from gaSubbranchho, stopping at the first
                            // blank entry. Each value is written with a trailing comma, and the
                            // list is closed with "' ')" so that comma is always followed by a
                            // value. Example: for {"B1","B2"," "}, i=0 adds 'B1' and the next
                            // entry is non-blank, so it continues. i=1 adds 'B2', finds the next
                            // entry blank, closes and breaks, giving "and branchcode in('B1',
                            // 'B2', ' ')".
                            loExternalBrachCode = "and branchcode in(";
                            for (i = 0; i <= loLdcommon.gaSubbranchho.GetUpperBound(0); i++)
                            {
                                loExternalBrachCode = loExternalBrachCode + "'" + loLdcommon.gaSubbranchho[i] + "'" + ", ";
                                if ((i + 1) <= loLdcommon.gaSubbranchho.GetUpperBound(0))
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != String.Empty)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        loExternalBrachCode = loExternalBrachCode + "' ')";
                                        break;
                                    }
                                }
                                else
                                {
                                    // Reached only on the last array element, so it closes the
                                    // list when no blank entry stopped the loop earlier. For
                                    // {"B1","B2"} this gives the same text as the blank-terminated
                                    // example.
                                    loExternalBrachCode = loExternalBrachCode + "' ')";
                                }
                            }

                            // The head filter is built only under the sub-HO branch and only when
                            // at least one of these seven flags is 1. Its values come from
                            // gaSubbranchcode, each with a one-letter prefix chosen by the
                            // if-chain below. Example: with gnDealerfilter = 1 and gaSubbranchcode
                            // = {"045"}, the result is "and branchcode in('D045', ' ')".
                            if ((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1) || (loLdcommon.gnDealerfilter == 1) || (loLdcommon.gnTeamleaderfilter == 1) || (loLdcommon.gnIntroducerfilter == 1) || (loLdcommon.gnRelationshipfilter == 1) || (loLdcommon.gnCurDealerfilter == 1))
                            {
                                i = 0;
                                loExternalHead = loExternalHead + "and branchcode in(";
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.GetUpperBound(0); i++)
                                {
                                    // The first flag equal to 1 in this chain wins, and the chain
                                    // checks flags in a different order from the condition above.
                                    // For example, if gnFamilyfilter and gnDealerfilter are both
                                    // 1, the codes go in without any prefix.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        loExternalHead = loExternalHead + "'" + loLdcommon.gaSubbranchcode[i] + "'" + ", ";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        loExternalHead = loExternalHead + "'S" + loLdcommon.gaSubbranchcode[i] + "'" + ", ";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        loExternalHead = loExternalHead + "'D" + loLdcommon.gaSubbranchcode[i] + "'" + ", ";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        loExternalHead = loExternalHead + "'U" + loLdcommon.gaSubbranchcode[i] + "'" + ", ";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        loExternalHead = loExternalHead + "'I" + loLdcommon.gaSubbranchcode[i] + "'" + ", ";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        loExternalHead = loExternalHead + "'T" + loLdcommon.gaSubbranchcode[i] + "'" + ", ";
                                    }
                                    else
                                    {
                                        // Reached only when gnRelationshipfilter is the flag that
                                        // is set. The outer condition guarantees that some flag is
                                        // 1, and every earlier flag in the chain was 0.
                                        loExternalHead = loExternalHead + "'R" + loLdcommon.gaSubbranchcode[i] + "'" + ", ";
                                    }
                                    // Same termination as the first list: stop at the first blank
                                    // code and close with "' ')", or close on the last element.
                                    if ((i + 1) <= loLdcommon.gaSubbranchcode.GetUpperBound(0))
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != String.Empty)
                                        {
                                            continue;
                                        }
                                        else
                                        {
                                            loExternalHead = loExternalHead + "' ')";
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        loExternalHead = loExternalHead + "' ')";
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without sub-HO lists, the restriction is a substring match on
                            // gcBranchcode. For example, code 'B1' also matches any branchcode
                            // containing it, such as 'B12'. loExternalHead stays empty on this
                            // path.
                            loExternalBrachCode = "and branchcode like '%" + loLdcommon.gcBranchcode + "%'";
                        }
                    }
                }   


                lcSqlcommand = String.Empty;


                // Default mode. Both modes share the select list, the joins and most conditions.
                // This mode limits the ISIN map by entry date and puts no lower bound on the
                // transaction date.
                if (!tlJvFilter)
                {
                    // The inner select is wrapped so that its aliases, such as typeofperson,
                    // restrictedcategory, rate and clientcode, can be used by the outer WHERE and
                    // ORDER BY. Oracle does not accept select-list aliases in the WHERE of the
                    // same query.
                    lcSqlcommand = lcSqlcommand + "select * from (";
                    lcSqlcommand = lcSqlcommand + "select csmsysctrl3.ccms005 Clientcode,csmsysctrl3.ccms002 Pannumber,csmsysctrl3.ccms007 Clientname,";
                    lcSqlcommand = lcSqlcommand + "csmdpbac.ccdp003 Boid,csmdpbac.boidblocked,";
                    lcSqlcommand = lcSqlcommand + "csmsysctrl2.ccms031 Mobileno,";
                    lcSqlcommand = lcSqlcommand + "csmsysctrl2.ccms048 Emailid,";
                    lcSqlcommand = lcSqlcommand + "csmsysctrl2.ccms030 Trddpid,";
                    lcSqlcommand = lcSqlcommand + "csmsysctrl2.ccms031 Trdboid,";
                    lcSqlcommand = lcSqlcommand + "tnseiscrip.ccisin crip_isin,";
                    lcSqlcommand = lcSqlcommand + "tnseiscrip.ncmprestrictedcat ncategoryid,";
                    lcSqlcommand = lcSqlcommand + "tnseiscrip.ccategory restrictedcategory,";
                    lcSqlcommand = lcSqlcommand + "tnseiscrip.ncmpcrisiliclosed ncrisiliclosed,";
                    lcSqlcommand = lcSqlcommand + "tnssctrl.ccompanyname crip_name,";
                    // minpriceGap carries the price range only when asminute_yn is 'Y'. Otherwise
                    // it is '', which Oracle treats as NULL.
                    lcSqlcommand = lcSqlcommand + "case when tnssctrl.asminute_yn = 'Y' then tnssctrl.aminute_pricerange else '' end as minpriceGap,";
                    // rate is the highest house rate stored for this company code on the fixed
                    // date literal, or 0 when no such row exists. The final ORDER BY uses it to
                    // rank rows.
                    lcSqlcommand = lcSqlcommand + "nvl((select max(tb1.npovrh2048shrrate) from api_poarunhouserate tb1 where tb1.npovrh0102cmpcode=tnseiscrip.ncmpcrisiliclosed and tb1.dpovrh2030distrategrate='01-jan-1970'),0) rate,";
                    // cltcategorycode and SetUpcode use the same test. The client's ccms017
                    // appears only when the segment's ccmexsg007 is 'E', or when it is 'I' with
                    // ccmexsg014 = 'Y'.
                    lcSqlcommand = lcSqlcommand + "case when (tscripsegment.ccmexsg007 = 'E') or (tscripsegment.ccmexsg007 = 'I' and tscripsegment.ccmexsg014 = 'Y') then  csmsysctrl3.ccms017 else '' end as cltcategorycode,";
                    // Tacode falls back to the client code padded to eight digits. to_char
                    // reserves a sign position that the inner trim removes, so 42 becomes
                    // '00000042'.
                    lcSqlcommand = lcSqlcommand + "trim(coalesce(csmsysctrl3.ccms003,trim(to_char(csmsysctrl3.ccms005,'00000000')))) Tacode,";
                    lcSqlcommand = lcSqlcommand + "case when (tscripsegment.ccmexsg007 = 'E') or (tscripsegment.ccmexsg007 = 'I' and tscripsegment.ccmexsg014 = 'Y') then  csmsysctrl3.ccms017 else '' end as SetUpcode, ";
                    // rownum<2 keeps this scalar subquery to at most one row, because Oracle
                    // raises an error when a scalar subquery returns several. Rows that fail the
                    // segment test read 'NOT APPLICABLE' instead.
                    lcSqlcommand = lcSqlcommand + "case when (tscripsegment.ccmexsg007 = 'E') or (tscripsegment.ccmexsg007 = 'I' and tscripsegment.ccmexsg014 = 'Y') then(select ccmsyscode from  csmsyscode where ccmstablename = 'CSMSYSCTRL3' and ccmscolumnname = 'CCMS017' and ccmstablecode = csmsysctrl3.ccms017 and rownum<2) else 'NOT APPLICABLE' end as SetUpDetails ,";

                    // From here to the FROM clause, every column except typeofperson, dobinc and
                    // firstname is a constant literal with the same value on each row. The ''
                    // literals come back as NULL.
                    lcSqlcommand = lcSqlcommand + "'01' reqtype, ";
                    lcSqlcommand = lcSqlcommand + "csmsysctrl3.ccms014 typeofperson, ";
                    lcSqlcommand = lcSqlcommand + "'XXXXXXXXX' pono, ";
                    lcSqlcommand = lcSqlcommand + "'XX' insttype, ";
                    lcSqlcommand = lcSqlcommand + "'XX' BASE_INSTRUCTION_TYPE, ";
                    lcSqlcommand = lcSqlcommand + "'XXX' buysell, ";
                    lcSqlcommand = lcSqlcommand + "'X' delvdel, ";                    
                    // dobinc is the ccms006 date rendered as YYYYMMDD text.
                    lcSqlcommand = lcSqlcommand + "to_char(csmsysctrl3.ccms006,'YYYYMMDD') dobinc , ";
                    lcSqlcommand = lcSqlcommand + "csmsysctrl3.ccms007 firstname , ";
                    lcSqlcommand = lcSqlcommand + "'ZZ' holdername2 , ";
                    lcSqlcommand = lcSqlcommand + "'ZZ' holdername3 , ";
                    lcSqlcommand = lcSqlcommand + "'AABBCCDDDD000'pos_counter_party , ";
                    lcSqlcommand = lcSqlcommand + "'AABBCCDD0'nsdl_Position_account , ";
                    lcSqlcommand = lcSqlcommand + "'AABBCCDDDDDDDDDD'cdsl_trd_id , ";
                    lcSqlcommand = lcSqlcommand + "'ZX' bank_instruction , ";
                    lcSqlcommand = lcSqlcommand + "'Z' demat_flag , ";
                    lcSqlcommand = lcSqlcommand + "'Z' rmat_flag , ";
                    lcSqlcommand = lcSqlcommand + "'XX' compositecurrency , ";
                    lcSqlcommand = lcSqlcommand + "'X' thershold , ";
                    lcSqlcommand = lcSqlcommand + "'XX' instructionstatus , ";
                    lcSqlcommand = lcSqlcommand + "'XXX' splinstructions , ";
                    lcSqlcommand = lcSqlcommand + "'XXX'reject_ack_code , ";
                    lcSqlcommand = lcSqlcommand + "'XXXXXXXXXXXXXXXXXXXXXXXXX' accid , ";
                    lcSqlcommand = lcSqlcommand + "'X' optionflag, ";
                    lcSqlcommand = lcSqlcommand + "'ABCXXXXXX' cltref , ";
                    lcSqlcommand = lcSqlcommand + "'DD' fillerdate , ";
                    lcSqlcommand = lcSqlcommand + "'The Rs' first_holder , ";
                    lcSqlcommand = lcSqlcommand + "'123' errors , ";
                    lcSqlcommand = lcSqlcommand + "'' DISPIDGM , ";
                    lcSqlcommand = lcSqlcommand + "'DUMMY' FIRSTHOLDER , ";
                    lcSqlcommand = lcSqlcommand + "'' UCCPANNO , ";
                    lcSqlcommand = lcSqlcommand + "'' GBO_CLASS , ";
                    lcSqlcommand = lcSqlcommand + "'' GBO_CATEGORY , ";
                    lcSqlcommand = lcSqlcommand + "'' NRI_TYPE , ";
                    lcSqlcommand = lcSqlcommand + "'' NRI_COUNTRY , ";
                    lcSqlcommand = lcSqlcommand + "'' VAL_STAT , ";
                    lcSqlcommand = lcSqlcommand + "'' VAM_STAT , ";

                    lcSqlcommand = lcSqlcommand + "'' nri_bank_name , ";
                    lcSqlcommand = lcSqlcommand + "'' nri_bank_acct_no , ";
                    lcSqlcommand = lcSqlcommand + "'' nri_bank_acct_type , ";
                    lcSqlcommand = lcSqlcommand + "'' ngo_type , ";
                    lcSqlcommand = lcSqlcommand + "'' ngo_reg_no , ";
                    lcSqlcommand = lcSqlcommand + "'' gbo_rgstn_no , ";
                    lcSqlcommand = lcSqlcommand + "'' ssi_code , ";
                    lcSqlcommand = lcSqlcommand + "'' ssi_flag , ";
                    lcSqlcommand = lcSqlcommand + "'' CLTCATEGORYCOD , ";

                    lcSqlcommand = lcSqlcommand + "'' INSTVAR , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKRMKS , ";
                    lcSqlcommand = lcSqlcommand + "'' MICRCODE , ";
                    lcSqlcommand = lcSqlcommand + "'' BRANCHNAM , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKADD1 , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKADD2 , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKADD3 , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKADD4 , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKACTTYP , ";
                    lcSqlcommand = lcSqlcommand + "'' POAREFNO , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKSTATUS , ";
                    lcSqlcommand = lcSqlcommand + "'' BENEACCTNO , ";
                    lcSqlcommand = lcSqlcommand + "'' HOLDCATEGORY , ";
                    lcSqlcommand = lcSqlcommand + "'' DIVBANKACTNO , ";
                    lcSqlcommand = lcSqlcommand + "'' BITFILLER2 , ";
                    lcSqlcommand = lcSqlcommand + "'' PANNO_STATUS , ";
                    lcSqlcommand = lcSqlcommand + "'' SEQCODE , ";
                    lcSqlcommand = lcSqlcommand + "'' CPSEACCTNO , ";
                    lcSqlcommand = lcSqlcommand + "'' CPSENAME , ";
                    // This last literal has no alias and no trailing comma, so the FROM clause
                    // appended next follows it directly.
                    lcSqlcommand = lcSqlcommand + "'' ";

                    // Tables are joined with commas, and every join condition lives in the WHERE
                    // clause built below. Removing one of those equalities turns that join into a
                    // cross product and multiplies the rows.
                    lcSqlcommand = lcSqlcommand + "from csmdpbac, csmsysctrl2, csmsysctrl3, tscripsegment tscripsegment,  tnssctrl tnssctrl, tnseiscrip tnseiscrip,";

                    lcSqlcommand = lcSqlcommand + "tnsepoatrnmrg tnsepoatrnmrg, ";
                    lcSqlcommand = lcSqlcommand + "tnsepoatrn tnsepoatrn, ";
                    // Only ISIN map entries dated on or before tdStartPoadate count in default
                    // mode. The date is sent as yyyyMMdd text parsed by the matching YYYYMMDD
                    // mask, so any time of day in the parameter is dropped.
                    lcSqlcommand = lcSqlcommand + "(select * from api_isinscripmap where ccmp002entdate <= to_date('" + tdStartPoadate.ToString("yyyyMMdd") + "','YYYYMMDD')) api_isinscripmap , ";
                    // rawisin holds the map rows selected by tcScripfilter. An empty filter leaves
                    // this condition incomplete, so Fill throws and the catch returns null.
                    lcSqlcommand = lcSqlcommand + "(select * from api_isinscripmap where ccmp001isin " + tcScripfilter + ") rawisin ";

                    // Either branch opens the WHERE clause, which is why every fragment that
                    // follows can begin with "and".
                    if (!string.IsNullOrEmpty(tcClientfilter))
                    {
                        lcSqlcommand = lcSqlcommand + "where csmdpbac.cdp_boid " + tcClientfilter;
                        lcSqlcommand = lcSqlcommand + " and to_char(tnsepoatrnmrg.repoaccid1) = csmdpbac.ccdp001ccid ";
                    }
                    else
                    {
                        lcSqlcommand = lcSqlcommand + "where to_char(tnsepoatrnmrg.repoaccid1) = csmdpbac.ccdp001ccid ";
                    }

                    
                    lcSqlcommand = lcSqlcommand + "and tnsepoatrnmrg.repoaccid1 = tnsepoatrn.repoaccid1 ";
                    lcSqlcommand = lcSqlcommand + "and to_char(tnsepoatrn.repoaccid1) = csmsysctrl2.ccms001accid ";
                    lcSqlcommand = lcSqlcommand + "and to_char(tnsepoatrn.repoaccid1) = csmsysctrl3.ccms001accid ";
                    // Rows need a value in ccms002, which is returned as Pannumber, and no value
                    // in csmdpbac.ccdp007.
                    lcSqlcommand = lcSqlcommand + "and csmsysctrl3.ccms002 is not null ";
                    lcSqlcommand = lcSqlcommand + "and csmdpbac.ccdp007 is null ";
                    // gnFinancialyear is inserted unquoted as a number. tdFinancedate caps the
                    // transaction date inclusively, with its time of day dropped by the yyyyMMdd
                    // text.
                    lcSqlcommand = lcSqlcommand + "and tnsepoatrn.npoafincode = " + loLdcommon.gnFinancialyear.ToString() + " ";
                    lcSqlcommand = lcSqlcommand + "and tnsepoatrn.dpoadate <= to_date('" + tdFinancedate.ToString("yyyyMMdd") + "','YYYYMMDD') ";
                    // Only the segment row with code 'NSECA' and comm segment 'A' is joined,
                    // matched to the scrip by company code and category code.
                    lcSqlcommand = lcSqlcommand + "and tscripsegment.tsg_seg_cd= 'NSECA' ";
                    lcSqlcommand = lcSqlcommand + "and tscripsegment.tsg_comm_seg='A' ";
                    lcSqlcommand = lcSqlcommand + "and tscripsegment.tsg_comp_cd=tnseiscrip.ncmpcode ";
                    lcSqlcommand = lcSqlcommand + "and tscripsegment.tsg_cate_cd=tnseiscrip.ccategorycode ";

                    // These ten equalities tie csmdpbac, tnseiscrip, tnssctrl, tnsepoatrn and
                    // tnsepoatrnmrg to one company code per row. Every pair of the five tables is
                    // listed.
                    lcSqlcommand = lcSqlcommand + "and csmdpbac.ncmpcrisiliclosed = tnseiscrip.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and csmdpbac.ncmpcrisiliclosed = tnssctrl.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and csmdpbac.ncmpcrisiliclosed = tnsepoatrn.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and csmdpbac.ncmpcrisiliclosed = tnsepoatrnmrg.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and tnseiscrip.ncmpcrisiliclosed = tnssctrl.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and tnseiscrip.ncmpcrisiliclosed = tnsepoatrn.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and tnseiscrip.ncmpcrisiliclosed = tnsepoatrnmrg.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and tnssctrl.ncmpcrisiliclosed = tnsepoatrn.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and tnssctrl.ncmpcrisiliclosed = tnsepoatrnmrg.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and tnsepoatrn.ncmpcrisiliclosed = tnsepoatrnmrg.ncmpcrisiliclosed ";
                    // The account must belong to the firm, with either its parent or its branch
                    // equal to gcFirmnumber.
                    lcSqlcommand = lcSqlcommand + "and (csmdpbac.ccdp004parent = '" + loLdcommon.gcFirmnumber + "' ";
                    lcSqlcommand = lcSqlcommand + "OR csmdpbac.ccdp002branch = '" + loLdcommon.gcFirmnumber + "') ";
                    // Requires an ISIN map entry that has a date and a non-blank scrip code.
                    // to_char of a NULL date is NULL, so this test behaves the same as testing the
                    // date itself.
                    lcSqlcommand = lcSqlcommand + "and to_char(api_isinscripmap.ccmp002entdate,'yyyymmdd') is not null ";
                    lcSqlcommand = lcSqlcommand + "and trim(api_isinscripmap.cscripcode) is not null ";
                    lcSqlcommand = lcSqlcommand + "and csmsysctrl3.ccms021 = 'NSDL' ";
                    lcSqlcommand = lcSqlcommand + "and rawisin.ccmp001isin is not null ";
                    // The scrip's ISIN must appear both in the date-limited map and in the
                    // filtered rawisin set. This is how tcScripfilter narrows the result to the
                    // chosen scrips.
                    lcSqlcommand = lcSqlcommand + "and api_isinscripmap.ccmp001isin = tnseiscrip.ccisin and rawisin.ccmp001isin = tnseiscrip.ccisin ";
                    lcSqlcommand = lcSqlcommand + "and csmsysctrl3.ccms036 = 'I' ";
                    lcSqlcommand = lcSqlcommand + "and csmdpbac.ccdp001ccid not like '30%'  ";

                    // Keeps only transactions with quantity still open. For example, npoaqty 100
                    // and npoasno 40 leave 60, so the row passes. A NULL npoasno counts as 0, and
                    // equal values drop the row.
                    lcSqlcommand = lcSqlcommand + "and tnsepoatrn.npoaqty - nvl(tnsepoatrn.npoasno,0)>0 ";
                    lcSqlcommand = lcSqlcommand + "and tnssctrl.cactivestatus='00' ";
                    lcSqlcommand = lcSqlcommand + "and tnsepoatrn.npoappo is null ";

                    // Rows with type code 3 need two things: their ISIN must be listed in
                    // startrekinstruments for this firm's category, and their company code must
                    // appear in startrekinstruments joined to tnseiscrip. Rows with any other type
                    // code pass. A NULL type code makes both sides unknown, so those rows are
                    // excluded.
                    lcSqlcommand = lcSqlcommand + "and ((rawisin.npmptypecode =3 and rawisin.ccmp001isin in (select startrekinstruments.ccmp001isin from startrekinstruments where category_of_instrument='" + loLdcommon.gcFirmnumber + "') and csmdpbac.ncmpcrisiliclosed in (select tnseiscrip.ncmpcrisiliclosed from startrekinstruments, tnseiscrip where tnseiscrip.ncmpcrisiliclosed  = startrekinstruments.ncmpcrisiliclosed)) or (rawisin.npmptypecode <> 3)) ";
                    // The branch restrictions go inside the inner query, before its closing
                    // parenthesis. When both strings are empty, only spaces are added.
                    lcSqlcommand = lcSqlcommand + " " + loExternalBrachCode + " " + loExternalHead;
                    // The outer filters work on the aliased columns: typeofperson must be 'I',
                    // restrictedcategory must be present, and boidblocked must be 'Unblock'.
                    lcSqlcommand = lcSqlcommand + ") where typeofperson = 'I' ";
                    lcSqlcommand = lcSqlcommand + "and restrictedcategory is not null ";
                    lcSqlcommand = lcSqlcommand + "and boidblocked = 'Unblock' ";
                    // Rows with a nonzero rate come first in ascending order, and rows with rate 0
                    // go last. For example, rates 0, 5.2 and 1.1 come out as 1.1, 5.2, 0. Ties
                    // sort by client code as eight-digit text.
                    lcSqlcommand = lcSqlcommand + "order by case when rate = 0 then 3 else 1 end asc,rate asc,trim(to_char(clientcode,'00000000'))";
                }
                else
                {
                    // JV mode uses the same select list and joins. The differences are that the
                    // ISIN map is unrestricted, tdStartPoadate and tdEndPoadate bound the
                    // transaction date, and a spmslogs condition is added.
                    lcSqlcommand = lcSqlcommand + "select * from (";
                    lcSqlcommand = lcSqlcommand + "select csmsysctrl3.ccms005 Clientcode,csmsysctrl3.ccms002 Pannumber,csmsysctrl3.ccms007 Clientname,";
                    lcSqlcommand = lcSqlcommand + "csmdpbac.ccdp003 Boid,csmdpbac.boidblocked,";
                    lcSqlcommand = lcSqlcommand + "csmsysctrl2.ccms031 Mobileno,";
                    lcSqlcommand = lcSqlcommand + "csmsysctrl2.ccms048 Emailid,";
                    lcSqlcommand = lcSqlcommand + "csmsysctrl2.ccms030 Trddpid,";
                    lcSqlcommand = lcSqlcommand + "csmsysctrl2.ccms031 Trdboid,";
                    lcSqlcommand = lcSqlcommand + "tnseiscrip.ccisin crip_isin,";
                    lcSqlcommand = lcSqlcommand + "tnseiscrip.ncmprestrictedcat ncategoryid,";
                    lcSqlcommand = lcSqlcommand + "tnseiscrip.ccategory restrictedcategory,";
                    lcSqlcommand = lcSqlcommand + "tnseiscrip.ncmpcrisiliclosed ncrisiliclosed,";
                    lcSqlcommand = lcSqlcommand + "tnssctrl.ccompanyname crip_name,";
                    lcSqlcommand = lcSqlcommand + "case when tnssctrl.asminute_yn = 'Y' then tnssctrl.aminute_pricerange else '' end as minpriceGap,";
                    lcSqlcommand = lcSqlcommand + "nvl((select max(tb1.npovrh2048shrrate) from api_poarunhouserate tb1 where tb1.npovrh0102cmpcode=tnseiscrip.ncmpcrisiliclosed and tb1.dpovrh2030distrategrate='01-jan-1970'),0) rate,";
                    lcSqlcommand = lcSqlcommand + "case when (tscripsegment.ccmexsg007 = 'E') or (tscripsegment.ccmexsg007 = 'I' and tscripsegment.ccmexsg014 = 'Y') then  csmsysctrl3.ccms017 else '' end as cltcategorycode,";
                    lcSqlcommand = lcSqlcommand + "trim(coalesce(csmsysctrl3.ccms003,trim(to_char(csmsysctrl3.ccms005,'00000000')))) Tacode ,";
                    lcSqlcommand = lcSqlcommand + "case when (tscripsegment.ccmexsg007 = 'E') or (tscripsegment.ccmexsg007 = 'I' and tscripsegment.ccmexsg014 = 'Y') then  csmsysctrl3.ccms017 else '' end as SetUpcode, ";
                    lcSqlcommand = lcSqlcommand + "case when (tscripsegment.ccmexsg007 = 'E') or (tscripsegment.ccmexsg007 = 'I' and tscripsegment.ccmexsg014 = 'Y') then(select ccmsyscode from  csmsyscode where ccmstablename = 'CSMSYSCTRL3' and ccmscolumnname = 'CCMS017' and ccmstablecode = csmsysctrl3.ccms017 and rownum<2) else 'NOT APPLICABLE' end as SetUpDetails,";
                    lcSqlcommand = lcSqlcommand + "'01' reqtype, ";
                    lcSqlcommand = lcSqlcommand + "csmsysctrl3.ccms014 typeofperson, ";
                    lcSqlcommand = lcSqlcommand + "'XXXXXXXXX' pono, ";
                    lcSqlcommand = lcSqlcommand + "'XX' insttype, ";
                    lcSqlcommand = lcSqlcommand + "'XX' BASE_INSTRUCTION_TYPE, ";
                    lcSqlcommand = lcSqlcommand + "'XXX' buysell, ";
                    lcSqlcommand = lcSqlcommand + "'X' delvdel, ";                  
                    lcSqlcommand = lcSqlcommand + "to_char(csmsysctrl3.ccms006,'YYYYMMDD') dobinc , ";
                    lcSqlcommand = lcSqlcommand + "csmsysctrl3.ccms007 firstname , ";
                    lcSqlcommand = lcSqlcommand + "'ZZ' holdername2 , ";
                    lcSqlcommand = lcSqlcommand + "'ZZ' holdername3 , ";
                    lcSqlcommand = lcSqlcommand + "'AABBCCDDDD000'pos_counter_party , ";
                    lcSqlcommand = lcSqlcommand + "'AABBCCDD0'nsdl_Position_account , ";
                    lcSqlcommand = lcSqlcommand + "'AABBCCDDDDDDDDDD'cdsl_trd_id , ";
                    lcSqlcommand = lcSqlcommand + "'ZX' bank_instruction , ";
                    lcSqlcommand = lcSqlcommand + "'Z' demat_flag , ";
                    lcSqlcommand = lcSqlcommand + "'Z' rmat_flag , ";
                    lcSqlcommand = lcSqlcommand + "'XX' compositecurrency , ";
                    lcSqlcommand = lcSqlcommand + "'X' thershold , ";
                    lcSqlcommand = lcSqlcommand + "'XX' instructionstatus , ";
                    lcSqlcommand = lcSqlcommand + "'XXX' splinstructions , ";
                    lcSqlcommand = lcSqlcommand + "'XXX'reject_ack_code , ";
                    lcSqlcommand = lcSqlcommand + "'XXXXXXXXXXXXXXXXXXXXXXXXX' accid , ";
                    lcSqlcommand = lcSqlcommand + "'X' optionflag, ";
                    lcSqlcommand = lcSqlcommand + "'ABCXXXXXX' cltref , ";
                    lcSqlcommand = lcSqlcommand + "'DD' fillerdate , ";
                    lcSqlcommand = lcSqlcommand + "'The Rs' first_holder , ";
                    lcSqlcommand = lcSqlcommand + "'123' errors , ";
                    lcSqlcommand = lcSqlcommand + "'' DISPIDGM , ";
                    lcSqlcommand = lcSqlcommand + "'DUMMY' FIRSTHOLDER , ";
                    lcSqlcommand = lcSqlcommand + "'' UCCPANNO , ";
                    lcSqlcommand = lcSqlcommand + "'' GBO_CLASS , ";
                    lcSqlcommand = lcSqlcommand + "'' GBO_CATEGORY , ";
                    lcSqlcommand = lcSqlcommand + "'' NRI_TYPE , ";
                    lcSqlcommand = lcSqlcommand + "'' NRI_COUNTRY , ";
                    lcSqlcommand = lcSqlcommand + "'' VAL_STAT , ";
                    lcSqlcommand = lcSqlcommand + "'' VAM_STAT , ";

                    lcSqlcommand = lcSqlcommand + "'' nri_bank_name , ";
                    lcSqlcommand = lcSqlcommand + "'' nri_bank_acct_no , ";
                    lcSqlcommand = lcSqlcommand + "'' nri_bank_acct_type , ";
                    lcSqlcommand = lcSqlcommand + "'' ngo_type , ";
                    lcSqlcommand = lcSqlcommand + "'' ngo_reg_no , ";
                    lcSqlcommand = lcSqlcommand + "'' gbo_rgstn_no , ";
                    lcSqlcommand = lcSqlcommand + "'' ssi_code , ";
                    lcSqlcommand = lcSqlcommand + "'' ssi_flag , ";
                    lcSqlcommand = lcSqlcommand + "'' CLTCATEGORYCOD , ";

                    lcSqlcommand = lcSqlcommand + "'' INSTVAR , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKRMKS , ";
                    lcSqlcommand = lcSqlcommand + "'' MICRCODE , ";
                    lcSqlcommand = lcSqlcommand + "'' BRANCHNAM , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKADD1 , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKADD2 , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKADD3 , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKADD4 , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKACTTYP , ";
                    lcSqlcommand = lcSqlcommand + "'' POAREFNO , ";
                    lcSqlcommand = lcSqlcommand + "'' BANKSTATUS , ";
                    lcSqlcommand = lcSqlcommand + "'' BENEACCTNO , ";
                    lcSqlcommand = lcSqlcommand + "'' HOLDCATEGORY , ";
                    lcSqlcommand = lcSqlcommand + "'' DIVBANKACTNO , ";
                    lcSqlcommand = lcSqlcommand + "'' BITFILLER2 , ";
                    lcSqlcommand = lcSqlcommand + "'' PANNO_STATUS , ";
                    lcSqlcommand = lcSqlcommand + "'' SEQCODE , ";
                    lcSqlcommand = lcSqlcommand + "'' CPSEACCTNO , ";
                    lcSqlcommand = lcSqlcommand + "'' CPSENAME , ";
                    lcSqlcommand = lcSqlcommand + "'' ";

                    lcSqlcommand = lcSqlcommand + "from csmdpbac, csmsysctrl2, csmsysctrl3, tscripsegment tscripsegment,  tnssctrl tnssctrl, tnseiscrip tnseiscrip,";

                    lcSqlcommand = lcSqlcommand + "tnsepoatrnmrg tnsepoatrnmrg, ";
                    lcSqlcommand = lcSqlcommand + "tnsepoatrn tnsepoatrn, ";
                    // Unlike default mode, every ISIN map row is eligible whatever its entry date.
                    lcSqlcommand = lcSqlcommand + "(select * from api_isinscripmap) api_isinscripmap , ";
                    lcSqlcommand = lcSqlcommand + "(select * from api_isinscripmap where ccmp001isin " + tcScripfilter + ") rawisin ";

                    if (!string.IsNullOrEmpty(tcClientfilter))
                    {
                        lcSqlcommand = lcSqlcommand + "where csmdpbac.cdp_boid " + tcClientfilter;
                        lcSqlcommand = lcSqlcommand + " and to_char(tnsepoatrnmrg.repoaccid1) = csmdpbac.ccdp001ccid ";
                    }
                    else
                    {
                        lcSqlcommand = lcSqlcommand + "where to_char(tnsepoatrnmrg.repoaccid1) = csmdpbac.ccdp001ccid ";
                    }


                    // From here the conditions match default mode, apart from the spmslogs check
                    // and the date range added below.
                    lcSqlcommand = lcSqlcommand + "and tnsepoatrnmrg.repoaccid1 = tnsepoatrn.repoaccid1 ";
                    lcSqlcommand = lcSqlcommand + "and to_char(tnsepoatrn.repoaccid1) = csmsysctrl2.ccms001accid ";
                    lcSqlcommand = lcSqlcommand + "and to_char(tnsepoatrn.repoaccid1) = csmsysctrl3.ccms001accid ";
                    lcSqlcommand = lcSqlcommand + "and csmsysctrl3.ccms002 is not null ";
                    lcSqlcommand = lcSqlcommand + "and csmdpbac.ccdp007 is null ";
                    lcSqlcommand = lcSqlcommand + "and tnsepoatrn.npoafincode = " + loLdcommon.gnFinancialyear.ToString() + " ";
                    lcSqlcommand = lcSqlcommand + "and tnsepoatrn.dpoadate <= to_date('" + tdFinancedate.ToString("yyyyMMdd") + "','YYYYMMDD') ";
                    lcSqlcommand = lcSqlcommand + "and tscripsegment.tsg_seg_cd= 'NSECA' ";
                    lcSqlcommand = lcSqlcommand + "and tscripsegment.tsg_comm_seg='A' ";
                    lcSqlcommand = lcSqlcommand + "and tscripsegment.tsg_comp_cd=tnseiscrip.ncmpcode ";
                    lcSqlcommand = lcSqlcommand + "and tscripsegment.tsg_cate_cd=tnseiscrip.ccategorycode ";

                    lcSqlcommand = lcSqlcommand + "and csmdpbac.ncmpcrisiliclosed = tnseiscrip.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and csmdpbac.ncmpcrisiliclosed = tnssctrl.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and csmdpbac.ncmpcrisiliclosed = tnsepoatrn.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and csmdpbac.ncmpcrisiliclosed = tnsepoatrnmrg.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and tnseiscrip.ncmpcrisiliclosed = tnssctrl.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and tnseiscrip.ncmpcrisiliclosed = tnsepoatrn.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and tnseiscrip.ncmpcrisiliclosed = tnsepoatrnmrg.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and tnssctrl.ncmpcrisiliclosed = tnsepoatrn.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and tnssctrl.ncmpcrisiliclosed = tnsepoatrnmrg.ncmpcrisiliclosed ";
                    lcSqlcommand = lcSqlcommand + "and tnsepoatrn.ncmpcrisiliclosed = tnsepoatrnmrg.ncmpcrisiliclosed ";

                    // This subquery refers only to spmslogs, so it gives the same answer for every
                    // row. All rows pass if any log row has process code 17, 18 or 19, and no rows
                    // pass otherwise.
                    lcSqlcommand = lcSqlcommand + "AND exists (select 1 from spmslogs where (spmslogs.cprocess_code = 17 ";
                    lcSqlcommand = lcSqlcommand + "OR spmslogs.cprocess_code = 18 ";
                    lcSqlcommand = lcSqlcommand + "OR spmslogs.cprocess_code = 19)) ";
                    
                    lcSqlcommand = lcSqlcommand + "and (csmdpbac.ccdp004parent = '" + loLdcommon.gcFirmnumber + "' ";
                    lcSqlcommand = lcSqlcommand + "OR csmdpbac.ccdp002branch = '" + loLdcommon.gcFirmnumber + "') ";
                    lcSqlcommand = lcSqlcommand + "and to_char(api_isinscripmap.ccmp002entdate,'yyyymmdd') is not null ";
                    lcSqlcommand = lcSqlcommand + "and trim(api_isinscripmap.cscripcode) is not null ";
                    lcSqlcommand = lcSqlcommand + "and csmsysctrl3.ccms021 = 'NSDL' ";
                    lcSqlcommand = lcSqlcommand + "and rawisin.ccmp001isin is not null ";
                    lcSqlcommand = lcSqlcommand + "and api_isinscripmap.ccmp001isin = tnseiscrip.ccisin and rawisin.ccmp001isin = tnseiscrip.ccisin ";
                    lcSqlcommand = lcSqlcommand + "and csmsysctrl3.ccms036 = 'I' ";
                    lcSqlcommand = lcSqlcommand + "and csmdpbac.ccdp001ccid not like '30%'  ";

                    lcSqlcommand = lcSqlcommand + "and tnsepoatrn.npoaqty  - nvl(tnsepoatrn.npoasno,0)>0 ";
                    lcSqlcommand = lcSqlcommand + "and tnssctrl.cactivestatus='00' ";
                    lcSqlcommand = lcSqlcommand + "and tnsepoatrn.npoappo is null ";

                    // Inclusive range on the transaction date. Combined with the tdFinancedate cap
                    // above, the effective upper bound is the earlier of the two dates. Both
                    // bounds lose their time of day through the yyyyMMdd text.
                    lcSqlcommand = lcSqlcommand + "and tnsepoatrn.dpoadate between to_date('" + tdStartPoadate.ToString("yyyyMMdd") + "','YYYYMMDD') and to_date('" + tdEndPoadate.ToString("yyyyMMdd") + "','YYYYMMDD') ";                   

                    // Same type-code-3 rule as default mode, split across string pieces that join
                    // into the same condition.
                    lcSqlcommand = lcSqlcommand + "and ((rawisin.npmptypecode =3 and rawisin.ccmp001isin in (select startrekinstruments.ccmp001isin from startrekinstruments where category_of_instrument='" + loLdcommon.gcFirmnumber +
                              "') and csmdpbac.ncmpcrisiliclosed in (select tnseiscrip.ncmpcrisiliclosed from startrekinstruments, tnseiscrip where tnseiscrip.ncmpcrisiliclosed  =" +
                              "startrekinstruments.ncmpcrisiliclosed)) or (rawisin.npmptypecode <> 3)) ";
                    lcSqlcommand = lcSqlcommand + " " + loExternalBrachCode + " " + loExternalHead;
                    lcSqlcommand = lcSqlcommand + ") where typeofperson = 'I' ";
                    lcSqlcommand = lcSqlcommand + "and restrictedcategory is not null ";
                    lcSqlcommand = lcSqlcommand + "and boidblocked = 'Unblock' ";
                    // Same ordering as default mode: nonzero rates ascending, zero rates last,
                    // then client code.
                    lcSqlcommand = lcSqlcommand + "order by case when rate = 0 then 3 else 1 end asc,rate asc, trim(to_char(clientcode,'00000000'))";
                }

                

                // The adapter is kept on loLdcommon so that the finally can dispose it. gcConn is
                // already open, so Fill uses it and leaves it open, which is why each later path
                // closes it explicitly.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcommand, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);

                // An empty result is reported as null, not as an empty table. Callers can tell
                // this apart from an error only through gcErrormessage.
                if (loDatatable.Rows.Count == 0)
                {
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    loLdcommon.gcErrormessage = "No records found to create obligation";
                    loDatatable?.Dispose();
                    loDatatable = null;
                    return null;
                }

                // gcErrormessage also carries the success status. For example, a 12-row result
                // gives "Valid Client Records Loaded... 12".
                loLdcommon.gcErrormessage = "Valid Client Records Loaded... " + loDatatable.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSqlcommand = null;
                return loDatatable;
            }

            catch (Exception loError)
            {
                int lnlinenumber = 0;
                if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, "line [0-9]*"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loError.StackTrace, "line [0-9]*").Index > 0)
                    {
                        int.TryParse(System.Text.RegularExpressions.Regex.Match(loError.StackTrace, "line [0-9]*").Value.Substring(4).Trim(), out lnlinenumber);
                    }
                }
                // The message names this method through reflection. The same text goes to
                // WriteToErrorLog, together with the trace, firm, user id and whatever SQL text
                // had been built so far.
                loLdcommon.gcErrormessage = "Error:" + loError.Message + Environment.NewLine + "Error in: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ".  Error Line No :" + lnlinenumber.ToString();
                loLdcommon.WriteToErrorLog("Poatoobligation", loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlcommand);
                

                // The connection is closed here and disposed again in the finally. The null return
                // is the only failure signal besides gcErrormessage.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;

            }


            finally
            {
                // Runs after every return inside the try, on success or failure. Any call that
                // gets past the two early checks therefore leaves gcConn disposed and null, and
                // loLdcommon needs a new connection before its next query. The early returns above
                // the try skip this block.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

        }
    }

}
