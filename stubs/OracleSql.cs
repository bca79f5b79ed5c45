// Part of the ODP.NET / Oracle-server stand-in: rewrites the Oracle constructs that the project's
// SQL uses and PostgreSQL (with orafce) lacks. Every rule is a generic pattern. String literals
// and comments are masked first, so no rule reaches into them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleSql
    {
        private const char Mark = '\u0001';

        internal static string Translate(string tcSql, ISet<string> taProcedures, Func<string, string> toBind)
        {
            var laLiterals = new List<string>();
            string lcSql = Mask(tcSql ?? "", laLiterals);

            // (+) outer-join markers are dropped: such joins run as inner joins (the stand-in's limit).
            lcSql = Regex.Replace(lcSql, @"\(\s*\+\s*\)", "");
            // seq.NEXTVAL / seq.CURRVAL
            lcSql = Regex.Replace(lcSql, @"\b((?:\w+\.)?\w+)\.(nextval|currval)\b", "$2('$1')", RegexOptions.IgnoreCase);
            // bare SYSDATE
            lcSql = Regex.Replace(lcSql, @"(?<![\w.])sysdate\b(?!\s*\()", "sysdate()", RegexOptions.IgnoreCase);

            lcSql = MergeUpdate(lcSql);
            lcSql = InsertAll(lcSql);
            // IN followed by one expression without parentheses is an equality
            lcSql = Regex.Replace(lcSql, @"\bIN\s+(?!(?:reverse|loop|select)\b)((?>[A-Za-z_][\w.$]*))(?!\s*(?:\(|\.\.|loop\b))", "IN ($1)", RegexOptions.IgnoreCase);
            lcSql = Rownum(lcSql);
            lcSql = FromAlias(lcSql);

            if (IsBlock(tcSql)) lcSql = Block(lcSql, taProcedures);

            // :name placeholders become $n (or the values themselves in a block)
            lcSql = Regex.Replace(lcSql, @"(?<![:\w]):(\w+)", m => toBind(m.Groups[1].Value));
            return Unmask(lcSql, laLiterals);
        }

        // MERGE ... WHEN MATCHED THEN UPDATE SET alias.col = ... WHERE c
        //   -> WHEN MATCHED AND (c) THEN UPDATE SET col = ...
        private static string MergeUpdate(string tcSql)
        {
            Match loMerge = Regex.Match(tcSql, @"^\s*MERGE\s+INTO\s+[\w.]+\s+(\w+)\s", RegexOptions.IgnoreCase);
            if (!loMerge.Success) return tcSql;
            string lcAlias = loMerge.Groups[1].Value;
            return Regex.Replace(tcSql, @"\bWHEN\s+MATCHED\s+THEN\s+UPDATE\s+SET\s+(.*?)(?:\s+WHERE\s+(.*?))?(?=\s+WHEN\s+NOT\s+MATCHED\b|\s*;?\s*$)", m =>
            {
                string lcSet = Regex.Replace(m.Groups[1].Value, @"(^|,)\s*" + lcAlias + @"\.(\w+)\s*=", "$1 $2 =", RegexOptions.IgnoreCase);
                string lcWhen = m.Groups[2].Success ? "WHEN MATCHED AND (" + m.Groups[2].Value + ") THEN" : "WHEN MATCHED THEN";
                return lcWhen + " UPDATE SET " + lcSet;
            }, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        internal static bool IsBlock(string tcSql) => Regex.IsMatch(tcSql ?? "", @"^\s*(begin|declare)\b", RegexOptions.IgnoreCase);

        // Anonymous block -> DO block: a procedure-call statement gets CALL (a function PERFORM), a FOR loop
        // variable is declared as a record, a SYS_REFCURSOR is named after its variable and the
        // dbms_sql.return_result call is left to the caller, who fetches that cursor after the block.
        private static readonly Regex moCall = new Regex(@"(^|;|\bbegin\b|\bthen\b|\belse\b|\bloop\b)(\s*)(?!(?:insert|update|delete|select|merge|with|if|elsif|for|while|return|raise|null|exit|open|close|fetch|execute|perform|call|commit|rollback|end|begin|declare|loop)\b)([A-Za-z_][\w$]*(?:\.[A-Za-z_][\w$]*)?)(\s*\()", RegexOptions.IgnoreCase);
        private static readonly Regex moReturn = new Regex(@"\bdbms_sql\.return_result\s*\(\s*(\w+)\s*\)\s*;", RegexOptions.IgnoreCase);

        private static string Block(string tcSql, ISet<string> taProcedures)
        {
            string lcSql = moReturn.Replace(tcSql.Trim(), "");
            lcSql = Regex.Replace(lcSql, @"\b(\w+)\s+sys_refcursor\s*;", "$1 refcursor := '$1';", RegexOptions.IgnoreCase);
            lcSql = moCall.Replace(lcSql, m => m.Groups[1].Value + m.Groups[2].Value
                + (taProcedures != null && taProcedures.Contains(m.Groups[3].Value) ? "CALL " : "PERFORM ") + m.Groups[3].Value + m.Groups[4].Value);
            var laRecords = new List<string>();
            foreach (Match loFor in Regex.Matches(lcSql, @"\bfor\s+(\w+)\s+in\s*\(", RegexOptions.IgnoreCase))
                if (!laRecords.Contains(loFor.Groups[1].Value.ToLowerInvariant())) laRecords.Add(loFor.Groups[1].Value.ToLowerInvariant());
            if (laRecords.Count > 0)
            {
                string lcRecords = " " + string.Join(" ", laRecords.ConvertAll(o => o + " record;")) + " ";
                lcSql = Regex.IsMatch(lcSql, @"^declare\b", RegexOptions.IgnoreCase) ? "DECLARE" + lcRecords + lcSql.Substring(7) : "DECLARE" + lcRecords + lcSql;
            }
            return "DO $do$ " + lcSql + " $do$";
        }

        // The cursors a block hands back with dbms_sql.return_result.
        internal static List<string> ReturnedCursors(string tcSql)
        {
            var laCursors = new List<string>();
            foreach (Match loMatch in moReturn.Matches(Mask(tcSql ?? "", new List<string>()))) laCursors.Add(loMatch.Groups[1].Value);
            return laCursors;
        }

        // A bound value written into a block as a literal, as Oracle would convert it.
        internal static string Literal(object toValue)
        {
            if (toValue == null || toValue is DBNull || (toValue is string lcText && lcText.Length == 0)) return "NULL";
            if (toValue is DateTime ldValue) return "TIMESTAMP '" + ldValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            if (toValue is string || toValue is char) return "'" + Convert.ToString(toValue).Replace("'", "''") + "'";
            return Convert.ToString(toValue, CultureInfo.InvariantCulture);
        }

        // INSERT ALL INTO t1 (..) VALUES (..) INTO t2 (..) VALUES (..) SELECT .. FROM dual
        //   -> WITH q_ins1_ AS (INSERT INTO t1 (..) VALUES (..)) INSERT INTO t2 (..) VALUES (..)
        // Against another SELECT each INTO becomes INSERT INTO t (..) SELECT <values> FROM (<select>) q_src_.
        private static string InsertAll(string tcSql)
        {
            Match loMatch = Regex.Match(tcSql, @"^\s*INSERT\s+ALL\s+", RegexOptions.IgnoreCase);
            if (!loMatch.Success) return tcSql;
            var laInserts = new List<string[]>();
            int lnPos = loMatch.Length;
            Match loInto;
            while ((loInto = Regex.Match(tcSql.Substring(lnPos), @"^\s*INTO\s+([\w.$]+)\s*(\([^()]*\))?\s*VALUES\s*\(", RegexOptions.IgnoreCase)).Success)
            {
                int lnOpen = lnPos + loInto.Length;
                int lnClose = Closing(tcSql, lnOpen);
                laInserts.Add(new[] { "INSERT INTO " + loInto.Groups[1].Value + " " + loInto.Groups[2].Value, tcSql.Substring(lnOpen, lnClose - lnOpen) });
                lnPos = lnClose + 1;
            }
            string lcSelect = tcSql.Substring(lnPos).Trim().TrimEnd(';');
            bool llDual = Regex.IsMatch(lcSelect, @"^SELECT\s+(\*|\d+)\s+FROM\s+dual$", RegexOptions.IgnoreCase);
            var loOut = new StringBuilder();
            for (int i = 0; i < laInserts.Count; i++)
            {
                string lcInsert = laInserts[i][0] + (llDual ? " VALUES (" + laInserts[i][1] + ")" : " SELECT " + laInserts[i][1] + " FROM (" + lcSelect + ") q_src_");
                if (i < laInserts.Count - 1) loOut.Append(i == 0 ? "WITH " : ", ").Append("q_ins" + (i + 1) + "_ AS (" + lcInsert + ")");
                else loOut.Append(" ").Append(lcInsert);
            }
            return loOut.ToString();
        }

        // ROWNUM < n / <= n: the condition becomes 1=1 and its SELECT gets LIMIT.
        private static string Rownum(string tcSql)
        {
            Match loMatch;
            while ((loMatch = Regex.Match(tcSql, @"\brownum\s*(<=?)\s*(\d+)", RegexOptions.IgnoreCase)).Success)
            {
                int lnLimit = int.Parse(loMatch.Groups[2].Value) - (loMatch.Groups[1].Value == "<" ? 1 : 0);
                int lnEnd = Closing(tcSql, loMatch.Index);
                tcSql = tcSql.Substring(0, loMatch.Index) + "1=1" + tcSql.Substring(loMatch.Index + loMatch.Length, lnEnd - loMatch.Index - loMatch.Length)
                    + " LIMIT " + lnLimit + tcSql.Substring(lnEnd);
            }
            return tcSql;
        }

        // FROM (subquery) without an alias gets one.
        private static string FromAlias(string tcSql)
        {
            for (int lnAlias = 1; ; lnAlias++)
            {
                Match loBare = null;
                foreach (Match loMatch in Regex.Matches(tcSql, @"\bfrom\s*\(\s*select\b", RegexOptions.IgnoreCase))
                {
                    int lnClose = Closing(tcSql, tcSql.IndexOf('(', loMatch.Index) + 1);
                    if (lnClose < tcSql.Length && Regex.IsMatch(tcSql.Substring(lnClose + 1), @"^\s*(where|order|group|union|minus|intersect|having|\)|;|$)", RegexOptions.IgnoreCase))
                    {
                        tcSql = tcSql.Insert(lnClose + 1, " q_" + lnAlias + "_");
                        loBare = loMatch;
                        break;
                    }
                }
                if (loBare == null) return tcSql;
            }
        }

        // Index of the ')' that closes the parenthesis enclosing position tnFrom (or the text's end).
        private static int Closing(string tcSql, int tnFrom)
        {
            int lnDepth = 0;
            for (int i = tnFrom; i < tcSql.Length; i++)
            {
                if (tcSql[i] == '(') lnDepth++;
                else if (tcSql[i] == ')' && lnDepth-- == 0) return i;
            }
            return tcSql.Length;
        }

        // Replaces each 'literal' and comment with a numbered mark.
        private static string Mask(string tcSql, List<string> taLiterals)
        {
            var loOut = new StringBuilder();
            int i = 0;
            while (i < tcSql.Length)
            {
                int lnEnd = -1;
                if (tcSql[i] == '\'')
                {
                    lnEnd = i + 1;
                    while (lnEnd < tcSql.Length && !(tcSql[lnEnd] == '\'' && (lnEnd + 1 >= tcSql.Length || tcSql[lnEnd + 1] != '\'')))
                        lnEnd += tcSql[lnEnd] == '\'' ? 2 : 1;
                    lnEnd = Math.Min(lnEnd + 1, tcSql.Length);
                }
                else if (tcSql[i] == '-' && i + 1 < tcSql.Length && tcSql[i + 1] == '-')
                {
                    lnEnd = tcSql.IndexOf('\n', i);
                    if (lnEnd < 0) lnEnd = tcSql.Length;
                }
                else if (tcSql[i] == '/' && i + 1 < tcSql.Length && tcSql[i + 1] == '*')
                {
                    lnEnd = tcSql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    lnEnd = lnEnd < 0 ? tcSql.Length : lnEnd + 2;
                }
                if (lnEnd < 0)
                {
                    loOut.Append(tcSql[i++]);
                    continue;
                }
                loOut.Append(Mark).Append(taLiterals.Count).Append(Mark);
                taLiterals.Add(tcSql.Substring(i, lnEnd - i));
                i = lnEnd;
            }
            return loOut.ToString();
        }

        private static string Unmask(string tcSql, List<string> taLiterals)
        {
            return Regex.Replace(tcSql, Mark + @"(\d+)" + Mark, m => taLiterals[int.Parse(m.Groups[1].Value)]);
        }
    }
}
