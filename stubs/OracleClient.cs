// Stand-in for ODP.NET (Oracle.ManagedDataAccess.Client) and the Oracle server, which can't
// run here. Only the members the project calls. The project's Oracle SQL runs on PostgreSQL 15
// with orafce through Npgsql: OracleSql rewrites the Oracle constructs PostgreSQL lacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// OracleConnection wraps one NpgsqlConnection and records the transaction that is open on it.
    /// OracleCommand.Prepare sends the command text through OracleSql and binds each :name
    /// placeholder, by name or by position, to a PostgreSQL $n parameter; inside a block it writes
    /// the value in as a literal instead. ExecuteNonQuery and OracleDataAdapter.Fill run the
    /// prepared command, and Fill loads the result rows into a DataTable. For a block, FillBlock
    /// fetches the block's returned cursor within a transaction. Fill opens the connection itself
    /// if it is closed.
    /// </summary>
    public enum OracleDbType { Char, Date, Decimal, Double, Int32, NChar, NVarchar2, Varchar2 }

    public sealed class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection PgConnection;
        internal OracleTransaction CurrentTransaction;
        private HashSet<string> maProcedures;

        // Names of the server's procedures (CALL in a block; functions get PERFORM).
        internal HashSet<string> Procedures
        {
            get
            {
                if (maProcedures != null) return maProcedures;
                var laNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using var loQuery = new NpgsqlCommand("SELECT n.nspname || '.' || p.proname, p.proname FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace WHERE p.prokind = 'p'", PgConnection);
                using NpgsqlDataReader loReader = loQuery.ExecuteReader();
                while (loReader.Read())
                {
                    laNames.Add(loReader.GetString(0));
                    laNames.Add(loReader.GetString(1));
                }
                return maProcedures = laNames;
            }
        }

        public OracleConnection(string connectionString)
        {
            PgConnection = new NpgsqlConnection(MapConnectionString(connectionString));
        }

        // "User Id=u;Password=p;Data Source=host[:port]/database" as Npgsql's keywords.
        private static string MapConnectionString(string tcOracle)
        {
            var loBuilder = new NpgsqlConnectionStringBuilder();
            foreach (string lcPart in tcOracle.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int lnEq = lcPart.IndexOf('=');
                if (lnEq < 0) continue;
                string lcKey = lcPart.Substring(0, lnEq).Trim().ToLowerInvariant();
                string lcValue = lcPart.Substring(lnEq + 1).Trim();
                if (lcKey == "user id") loBuilder.Username = lcValue;
                else if (lcKey == "password") loBuilder.Password = lcValue;
                else if (lcKey == "data source")
                {
                    Match loMatch = Regex.Match(lcValue, @"^([^:/]+)(?::(\d+))?/(\w+)$");
                    if (!loMatch.Success) throw new ArgumentException("Data Source must be host[:port]/database: " + lcValue);
                    loBuilder.Host = loMatch.Groups[1].Value;
                    if (loMatch.Groups[2].Success) loBuilder.Port = int.Parse(loMatch.Groups[2].Value);
                    loBuilder.Database = loMatch.Groups[3].Value;
                }
            }
            return loBuilder.ConnectionString;
        }

        public ConnectionState State => PgConnection.State == ConnectionState.Open ? ConnectionState.Open : ConnectionState.Closed;

        public void Open()
        {
            PgConnection.Open();
            using var loSet = new NpgsqlCommand("SET search_path = oracle, pg_catalog, public; SET DateStyle = 'ISO, DMY'", PgConnection);
            loSet.ExecuteNonQuery();
        }

        public void Close()
        {
            CurrentTransaction = null;
            PgConnection.Close();
        }

        public void Dispose()
        {
            CurrentTransaction = null;
            PgConnection.Dispose();
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand(null, this);
        }

        public OracleTransaction BeginTransaction()
        {
            CurrentTransaction = new OracleTransaction(this, PgConnection.BeginTransaction());
            return CurrentTransaction;
        }
    }

    public sealed class OracleTransaction : IDisposable
    {
        private readonly OracleConnection moConnection;
        private readonly NpgsqlTransaction moTransaction;

        internal OracleTransaction(OracleConnection toConnection, NpgsqlTransaction toTransaction)
        {
            moConnection = toConnection;
            moTransaction = toTransaction;
        }

        public void Commit()
        {
            moTransaction.Commit();
            moConnection.CurrentTransaction = null;
        }

        // As Oracle's, a rollback of a finished transaction throws.
        public void Rollback()
        {
            moTransaction.Rollback();
            moConnection.CurrentTransaction = null;
        }

        public void Dispose()
        {
            moTransaction.Dispose();
            if (moConnection.CurrentTransaction == this) moConnection.CurrentTransaction = null;
        }
    }

    public sealed class OracleParameter : IDisposable
    {
        private string mcName = "";
        internal bool TypeGiven;
        private OracleDbType mnType;

        public OracleParameter() { }
        public OracleParameter(string tcName, object toValue) { ParameterName = tcName; Value = toValue; }
        public OracleParameter(string tcName, OracleDbType tnType) { ParameterName = tcName; OracleDbType = tnType; }
        public OracleParameter(string tcName, OracleDbType tnType, int tnSize) : this(tcName, tnType) { Size = tnSize; }
        public OracleParameter(string tcName, OracleDbType tnType, int tnSize, ParameterDirection tnDirection) : this(tcName, tnType, tnSize) { Direction = tnDirection; }

        public string ParameterName { get => mcName; set => mcName = (value ?? "").TrimStart(':'); }
        public OracleDbType OracleDbType { get => mnType; set { mnType = value; TypeGiven = true; } }
        public int Size { get; set; }   // never truncates
        /// <summary>
        /// Output and ReturnValue directions are stored but never read, so such a parameter's Value
        /// is not set after execution in this stub, unlike ODP.NET, which writes the returned value
        /// into it.
        /// </summary>
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public object Value { get; set; }

        public void Dispose() { }

        // The value of one execution: element tnIndex of an array-bound value.
        internal object ValueAt(int tnIndex)
        {
            if (tnIndex >= 0 && Value is Array laValues && !(Value is byte[])) return laValues.GetValue(tnIndex);
            return Value;
        }

        // Strings (and values declared as character types) go untyped so that PostgreSQL
        // converts them from their context as Oracle does; "" and null are NULL.
        internal static void SetPgValue(NpgsqlParameter toPg, object toValue, bool tlDeclaredText)
        {
            if (toValue == null || toValue is DBNull || (toValue is string lcText && lcText.Length == 0))
            {
                toPg.NpgsqlDbType = NpgsqlDbType.Unknown;
                toPg.Value = DBNull.Value;
            }
            else if (toValue is string || toValue is char || (tlDeclaredText && !(toValue is DateTime)))
            {
                toPg.NpgsqlDbType = NpgsqlDbType.Unknown;
                toPg.Value = Convert.ToString(toValue, CultureInfo.InvariantCulture);
            }
            else if (toValue is DateTime ldValue)
            {
                toPg.NpgsqlDbType = NpgsqlDbType.Timestamp;
                toPg.Value = DateTime.SpecifyKind(ldValue, DateTimeKind.Unspecified);
            }
            else
            {
                toPg.NpgsqlDbType = NpgsqlDbType.Numeric;
                toPg.Value = Convert.ToDecimal(toValue, CultureInfo.InvariantCulture);
            }
        }

        internal bool DeclaredText => TypeGiven && (mnType == OracleDbType.Char || mnType == OracleDbType.NChar || mnType == OracleDbType.Varchar2 || mnType == OracleDbType.NVarchar2);
    }

    public sealed class OracleParameterCollection : IEnumerable<OracleParameter>
    {
        private readonly List<OracleParameter> maItems = new List<OracleParameter>();

        public int Count => maItems.Count;
        public OracleParameter this[int tnIndex] => maItems[tnIndex];

        public OracleParameter Add(OracleParameter toParameter) { maItems.Add(toParameter); return toParameter; }
        public OracleParameter Add(string tcName, object toValue) => Add(new OracleParameter(tcName, toValue));
        public OracleParameter Add(string tcName, OracleDbType tnType) => Add(new OracleParameter(tcName, tnType));
        public void AddRange(OracleParameter[] taParameters) => maItems.AddRange(taParameters);
        public void Clear() => maItems.Clear();

        internal OracleParameter Find(string tcName)
        {
            string lcName = tcName.TrimStart(':');
            return maItems.Find(o => string.Equals(o.ParameterName, lcName, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<OracleParameter> GetEnumerator() => maItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => maItems.GetEnumerator();
    }

    public sealed class OracleCommand : IDisposable
    {
        public OracleCommand() { }
        public OracleCommand(string tcText, OracleConnection toConnection) { CommandText = tcText; Connection = toConnection; }

        public string CommandText { get; set; }
        /// <summary>
        /// CommandType is stored but never read here: StoredProcedure still sends CommandText as
        /// SQL text. ODP.NET instead treats the text as the name of a procedure to call with the
        /// parameters.
        /// </summary>
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OracleConnection Connection { get; set; }
        // A command takes part in its connection's open transaction, as in ODP.NET.
        public OracleTransaction Transaction { get; set; }
        public bool BindByName { get; set; }
        public int ArrayBindCount { get; set; }
        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public void Dispose() { }

        // Translates the text and maps each :name placeholder to a PostgreSQL $n parameter. An anonymous
        // PL/SQL block (a DO block on PostgreSQL takes no parameters) gets the values of element
        // tnBlockIndex written in as literals instead.
        internal NpgsqlCommand Prepare(out List<OracleParameter> taBound, int tnBlockIndex = -1)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Connection must be open for this operation");
            bool llBlock = OracleSql.IsBlock(CommandText);
            var laBound = new List<OracleParameter>();
            var laByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            string lcSql = OracleSql.Translate(CommandText, llBlock ? Connection.Procedures : null, tcName =>
            {
                OracleParameter loParameter;
                if (BindByName)
                {
                    if (laByName.TryGetValue(tcName, out int lnSlot)) return llBlock ? OracleSql.Literal(laBound[lnSlot - 1].ValueAt(tnBlockIndex)) : "$" + lnSlot;
                    loParameter = Parameters.Find(tcName) ?? throw new InvalidOperationException("ORA-01008: not all variables bound (" + tcName + ")");
                    laBound.Add(loParameter);
                    laByName[tcName] = laBound.Count;
                }
                else
                {
                    if (laBound.Count >= Parameters.Count) throw new InvalidOperationException("ORA-01008: not all variables bound (" + tcName + ")");
                    loParameter = Parameters[laBound.Count];
                    laBound.Add(loParameter);
                }
                return llBlock ? OracleSql.Literal(loParameter.ValueAt(tnBlockIndex)) : "$" + laBound.Count;
            });
            if (!BindByName && laBound.Count < Parameters.Count)
                throw new InvalidOperationException("ORA-01036: illegal variable name/number");
            var loCommand = new NpgsqlCommand(lcSql, Connection.PgConnection);
            if (llBlock) laBound.Clear();
            foreach (OracleParameter loParameter in laBound) loCommand.Parameters.Add(new NpgsqlParameter());
            taBound = laBound;
            return loCommand;
        }

        internal static void SetValues(NpgsqlCommand toCommand, List<OracleParameter> taBound, int tnIndex)
        {
            for (int i = 0; i < taBound.Count; i++)
                OracleParameter.SetPgValue(toCommand.Parameters[i], taBound[i].ValueAt(tnIndex), taBound[i].DeclaredText);
        }

        // With ArrayBindCount = n the statement runs once per array element; the counts are summed.
        public int ExecuteNonQuery()
        {
            if (OracleSql.IsBlock(CommandText))
            {
                for (int i = 0; i < Math.Max(ArrayBindCount, 1); i++)
                {
                    using NpgsqlCommand loBlock = Prepare(out _, ArrayBindCount > 0 ? i : -1);
                    loBlock.ExecuteNonQuery();
                }
                return -1;
            }
            using NpgsqlCommand loCommand = Prepare(out List<OracleParameter> laBound);
            if (ArrayBindCount <= 0)
            {
                SetValues(loCommand, laBound, -1);
                return loCommand.ExecuteNonQuery();
            }
            int lnTotal = 0;
            for (int i = 0; i < ArrayBindCount; i++)
            {
                SetValues(loCommand, laBound, i);
                lnTotal += Math.Max(loCommand.ExecuteNonQuery(), 0);
            }
            return lnTotal;
        }
    }

    public sealed class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter() { }
        public OracleDataAdapter(OracleCommand toCommand) { SelectCommand = toCommand; }
        public OracleDataAdapter(string tcText, OracleConnection toConnection) { SelectCommand = new OracleCommand(tcText, toConnection); }

        public OracleCommand SelectCommand { get; set; }

        public void Dispose() { }

        // Columns come back writable, named in upper case as Oracle names unquoted columns,
        // integers as decimal (Oracle NUMBER), dates as DateTime. A closed connection is opened for the call.
        public int Fill(DataTable toTable)
        {
            OracleConnection loConnection = SelectCommand.Connection;
            bool llOpened = loConnection.State != ConnectionState.Open;
            if (llOpened) loConnection.Open();
            try
            {
                if (OracleSql.IsBlock(SelectCommand.CommandText)) return FillBlock(toTable);
                using NpgsqlCommand loCommand = SelectCommand.Prepare(out List<OracleParameter> laBound);
                OracleCommand.SetValues(loCommand, laBound, -1);
                using NpgsqlDataReader loReader = loCommand.ExecuteReader();
                return Load(toTable, loReader);
            }
            finally
            {
                if (llOpened) loConnection.Close();
            }
        }

        // A block's result (dbms_sql.return_result) is the cursor it opened, fetched within the
        // transaction that ran the block.
        private int FillBlock(DataTable toTable)
        {
            NpgsqlConnection loPg = SelectCommand.Connection.PgConnection;
            NpgsqlTransaction loOwn = SelectCommand.Connection.CurrentTransaction == null ? loPg.BeginTransaction() : null;
            try
            {
                using (NpgsqlCommand loBlock = SelectCommand.Prepare(out _)) loBlock.ExecuteNonQuery();
                int lnRows = 0;
                foreach (string lcCursor in OracleSql.ReturnedCursors(SelectCommand.CommandText))
                {
                    using var loFetch = new NpgsqlCommand("FETCH ALL FROM " + lcCursor, loPg);
                    using NpgsqlDataReader loReader = loFetch.ExecuteReader();
                    lnRows = Load(toTable, loReader);
                    break;
                }
                loOwn?.Commit();
                return lnRows;
            }
            catch
            {
                loOwn?.Rollback();
                throw;
            }
        }

        private static int Load(DataTable toTable, NpgsqlDataReader toReader)
        {
            var laColumns = new DataColumn[toReader.FieldCount];
            var laSeen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < toReader.FieldCount; i++)
            {
                string lcName = toReader.GetName(i);
                if (lcName == lcName.ToLowerInvariant()) lcName = lcName.ToUpperInvariant();
                string lcUnique = lcName;
                for (int n = 1; !laSeen.Add(lcUnique); n++) lcUnique = lcName + n;
                Type loType = toReader.GetFieldType(i);
                if (loType == typeof(short) || loType == typeof(int) || loType == typeof(long)) loType = typeof(decimal);
                if (loType == typeof(DateOnly)) loType = typeof(DateTime);
                laColumns[i] = toTable.Columns.Contains(lcUnique) ? toTable.Columns[lcUnique] : toTable.Columns.Add(lcUnique, loType);
            }
            int lnRows = 0;
            while (toReader.Read())
            {
                DataRow loRow = toTable.NewRow();
                for (int i = 0; i < laColumns.Length; i++)
                {
                    object loValue = toReader.GetValue(i);
                    if (loValue is DBNull) continue;
                    if (loValue is DateOnly ldDate) loValue = ldDate.ToDateTime(TimeOnly.MinValue);
                    if (laColumns[i].DataType == typeof(decimal) && !(loValue is decimal)) loValue = Convert.ToDecimal(loValue, CultureInfo.InvariantCulture);
                    loRow[laColumns[i]] = loValue;
                }
                toTable.Rows.Add(loRow);
                loRow.AcceptChanges();
                lnRows++;
            }
            return lnRows;
        }
    }
}
