using System;
using System.Collections.Generic;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace LdAddon
{
    // Add-on master data: beneficiary master, settlement master and the General DP Book.
    public class ldclasslibrary
    {
        // Beneficiary-master rows; the filter may begin with WHERE or AND. Success even with no rows.
        public DataTable getBenmaster(int tnUserbranchtype, int tnBotype, string tcFields, string tcFilter, string tcOrder, string tcSelectlist, Ldcommon.ldclasslibrary loLdcommon)
        {
            string lcFields = string.IsNullOrWhiteSpace(tcFields) ? "*" : tcFields;
            DataTable loTable = loLdcommon.Filltable("SELECT " + lcFields + " FROM benmaster" + Ldcommon.ldclasslibrary.Whereclause(tcFilter));
            if (loTable != null) loLdcommon.gcErrormessage = "OK";
            return loTable;
        }

        // Settlement-master rows of the firm; an empty code or a 0 settlement applies no filter.
        public DataTable getSettlementmaster(int tnDatasessionid, int tnOption, string tcExchangecode, string tcBooktypecode, int tnSettlement, DateTime tdDate, Ldcommon.ldclasslibrary loLdcommon)
        {
            var laParameters = new List<OracleParameter> { new OracleParameter("firmnumber", loLdcommon.gcFirmnumber) };
            string lcSql = "SELECT * FROM settlementmaster WHERE firmnumber = :firmnumber";
            if (!string.IsNullOrWhiteSpace(tcExchangecode))
            {
                lcSql += " AND exchangecode = :exchangecode";
                laParameters.Add(new OracleParameter("exchangecode", tcExchangecode));
            }
            if (!string.IsNullOrWhiteSpace(tcBooktypecode))
            {
                lcSql += " AND booktypecode = :booktypecode";
                laParameters.Add(new OracleParameter("booktypecode", tcBooktypecode));
            }
            if (tnSettlement != 0)
            {
                lcSql += " AND settlementno = :settlementno";
                laParameters.Add(new OracleParameter("settlementno", tnSettlement));
            }
            DataTable loTable = loLdcommon.Filltable(lcSql, laParameters.ToArray());
            if (loTable != null) loLdcommon.gcErrormessage = "OK";
            return loTable;
        }

        // The General DP Book (RSCORPORATION.SFS_EXCHANGEBOOK), writable; a NULL exchange_pctyear
        // comes back as "" so that it can stand in the callers' key. Success is reported as "73".
        public DataTable getslipbook(int tnDatasessionid, int tnOption, string tcExchangecode, string tcBooktypefrom, string tcBooktypeto, Ldcommon.ldclasslibrary loLdcommon)
        {
            DataTable loTable = loLdcommon.Filltable("SELECT * FROM RSCORPORATION.SFS_EXCHANGEBOOK");
            if (loTable == null) return null;
            foreach (DataRow loRow in loTable.Rows)
            {
                if (loRow["exchange_pctyear"] == DBNull.Value) loRow["exchange_pctyear"] = "";
            }
            loTable.AcceptChanges();
            loLdcommon.gcErrormessage = loTable.Rows.Count == 0 ? "No General DP Book maintained." : "73";
            return loTable;
        }
    }
}
