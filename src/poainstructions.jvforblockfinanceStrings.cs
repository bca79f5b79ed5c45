/*
 * Keeps the fixed texts of jvforblockfinance in one static table keyed by three-digit strings,
 * which X reads back. The table is built once, when the type is first used, and every instance of
 * poainstructions shares it. The code here only reads the table after that, so the same key always
 * yields the same text.
 */
using System.Collections.Generic;

namespace Poatoobligation
{
    public partial class poainstructions
    {
        // The strings of jvforblockfinance (column names, SQL fragments, formats and flags) by key;
        // an unknown key answers "". It never throws: it is also called inside the catch.
        private static readonly Dictionary<string, string> maStrings = new Dictionary<string, string>
        {
            ["001"] = "OK", ["002"] = "datelock", ["003"] = "M", ["004"] = "lockmonth", ["005"] = "00",
            ["006"] = "D", ["007"] = "lockdate", ["009"] = "service_amount", ["010"] = "service_tax",
            ["011"] = "table", ["012"] = "origin", ["013"] = "POATO", ["014"] = "_", ["015"] = "yyyyMMddHHmmss", ["016"] = ".txt",
            ["017"] = "select '' as instruction_number,", ["018"] = " sysdate as entry_date,",
            ["019"] = " '' as exchange_code,", ["020"] = " 0 as warehouse_tag,", ["021"] = " '' as narrow,",
            ["022"] = " '' as narrow_code,", ["023"] = " '' as instruction_status,", ["024"] = " '' as firm_number,",
            ["025"] = " 0 as quantity,", ["026"] = " '' as call_expiry,", ["027"] = " '' as narration_line1,",
            ["028"] = "exchange_code",
            ["029"] = " '' as narration_line2,", ["030"] = " '' as narration_line3,", ["031"] = " '' as narration_line4,",
            ["032"] = " 0 as control_account,", ["033"] = " 0 as position_number,", ["034"] = " 0 as target_account_type,",
            ["035"] = " 0 as target_Account_code,", ["036"] = " 0 as warehouse_code,", ["037"] = " 0 as grn_number,",
            ["038"] = " '' as entry_mode,", ["039"] = " '' as grn_number2,", ["040"] = " '' as to_number_code",
            ["041"] = " from dual", ["042"] = " where 1 = 2",
            ["051"] = "select serial_number from adjust_near_series where firm_number = '", ["052"] = "'",
            ["053"] = " and (financial_year, code, sub_code) in (('", ["054"] = "', '", ["057"] = "'))",
            ["058"] = "serial_number", ["059"] = "R",
            ["060"] = "instruction_number", ["061"] = "entry_date", ["062"] = "warehouse_tag", ["063"] = "narrow",
            ["064"] = "0K", ["065"] = "narrow_code", ["066"] = "instruction_status", ["067"] = "F",
            ["068"] = "firm_number", ["069"] = "quantity", ["070"] = "call_expiry", ["071"] = "Default",
            ["072"] = "narration_line1", ["073"] = "narration_line2", ["074"] = "narration_line3", ["075"] = "narration_line4",
            ["076"] = "control_account", ["077"] = "position_number", ["078"] = "target_account_type",
            ["079"] = "target_Account_code", ["080"] = "warehouse_code", ["081"] = "grn_number",
            ["082"] = "entry_mode", ["083"] = "grn_number2", ["084"] = "to_number_code", ["086"] = "Custom",
            ["087"] = "|", ["088"] = "dd-MMM-yyyy", ["090"] = "|5002|", ["091"] = " |||", ["092"] = "|Default|",
            ["093"] = "|||||", ["094"] = "|Custom|", ["095"] = "block_quantity",
            ["096"] = ":line", ["097"] = "Error: ", ["098"] = "Procedure Name : ", ["099"] = "\nLine Number : ",
            ["101"] = @":line (\d+)$",
        };

        /// <summary>
        /// Some numbers in the sequence are not keys, such as 008, 043 to 050 and 100. So X("008")
        /// gives "" just as an unknown key does, and SQL built from such a key gets an empty
        /// fragment instead of an error.
        /// </summary>
        private static string X(string tcKey)
        {
            // The null test comes first because Dictionary.TryGetValue throws
            // ArgumentNullException on a null key, so X(null) returns "" like any other miss. The
            // default string comparer is ordinal and case-sensitive, so "1" or " 001" does not
            // find "001".
            return tcKey != null && maStrings.TryGetValue(tcKey, out string lcValue) ? lcValue : "";
        }
    }
}
