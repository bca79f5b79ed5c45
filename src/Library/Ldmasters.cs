using System;
using System.Data;

namespace Ldmasters
{
    // Masters: depository participants and series.
    public class ldclasslibrary
    {
        // DP-master rows: tcFields is a column list of sett_dp or a whole SELECT. Success even with no rows.
        public DataTable getdpmaster(int tnOption, int tnDatasessionid, string tcFields, string tcFilter, string tcOrder, string tcBackend, Ldcommon.ldclasslibrary loLdcommon)
        {
            string lcSql = tcFields.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase) ? tcFields : "SELECT " + tcFields + " FROM sett_dp";
            lcSql += Ldcommon.ldclasslibrary.Whereclause(tcFilter);
            if (!string.IsNullOrWhiteSpace(tcOrder)) lcSql += " ORDER BY " + tcOrder;
            DataTable loTable = loLdcommon.Filltable(lcSql);
            if (loTable != null) loLdcommon.gcErrormessage = "OK";
            return loTable;
        }

        // Series-master rows (datelock, lockmonth, lockdate); no row is a failure.
        public DataTable getSeriesmaster(int tnOption, int tnDatasessionid, string tcFields, string tcFilter, string tcTable, string tcBackend, Ldcommon.ldclasslibrary loLdcommon)
        {
            string lcFields = string.IsNullOrWhiteSpace(tcFields) ? "*" : tcFields;
            string lcTable = string.IsNullOrWhiteSpace(tcTable) ? "seriesmst" : tcTable;
            DataTable loTable = loLdcommon.Filltable("SELECT " + lcFields + " FROM " + lcTable + Ldcommon.ldclasslibrary.Whereclause(tcFilter));
            if (loTable != null) loLdcommon.gcErrormessage = loTable.Rows.Count == 0 ? "Series not found: " + tcFilter : "OK";
            return loTable;
        }
    }
}
