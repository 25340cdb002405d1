/*
 * Wraps one ADO.NET connection per instance and runs every query inside a transaction, reading
 * results into tables, sets, dictionaries, rows, scalars, plain objects or DbEntity graphs.
 * Subclasses supply the provider factory and connection string. Connect must succeed before any
 * query, because StartTransaction and GetCommand call CheckConnection, which throws on a missing
 * or closed connection. Each query method takes an optional transaction: when none is passed it
 * starts its own and commits and disposes it in finally, and when one is passed the caller owns
 * commit and disposal. Entity loading recurses through SetDbEntity and reuses the same transaction
 * for every nested query down to the requested depth.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using System.Data.Common;
using System.Linq;

using FirebirdSql.Data.FirebirdClient;

using ZalleVia;
using ZalleVia.Interfaces;
using ZalleVia.DB;
using ZalleVia.Entities;

namespace ZalleVia.DB {

  public abstract class Db: IDisposable {

    public ILogger? Logger { get; set; }

    public string Host { get; set; } = String.Empty;
    public string Name { get; set; } = String.Empty;
    public string User { get; set; } = String.Empty;
    public string Pass { get; set; } = String.Empty;

    /// <summary>
    /// Null until Connect creates it, and reset to null by Disconnect; every command and
    /// transaction in the class is created on this one connection.
    /// </summary>
    protected DbConnection? connection;

    public abstract DbProviderFactory Factory();
    public abstract string GetConnectionString();
    public abstract string GetServerVersion();

    /// <summary>
    /// Host is included only when it is not blank: User "sys", Host "srv" and Name "base" give
    /// "sys@srv:base", while a blank Host gives "sys@base".
    /// </summary>
    public string DbName { get { return User + "@" + (String.IsNullOrWhiteSpace(Host) ? "" : Host + ":") + Name; } }

    /// <summary>
    /// Returns false instead of throwing. A failure while building the connection string or
    /// connection object, or while opening it, is logged and reported through the return value. Any
    /// earlier connection is closed first, so calling Connect again replaces it.
    /// </summary>
    public bool Connect() {
      Disconnect();
      string connString = String.Empty;
      try {
        connString = GetConnectionString();
        connection = this.Factory().CreateConnection();
      } catch (Exception e) {
        Logger?.Error($"Błąd tworzenia połączenia {this.Factory().ToString()}: {e.Message}!");
        return false;
      }
      connection!.ConnectionString = connString;
      try {
        connection.Open();
        AfterConnect();
        return true;
      } catch (Exception e) {
        Logger?.Error($"Błąd łączenia z {DbName}: {e.Message}!");
        return false;
      }
    }

    /// <summary>
    /// Override point called only after Open has succeeded; an exception thrown here is caught by
    /// Connect, logged, and makes Connect return false.
    /// </summary>
    public virtual void AfterConnect() {
      Logger?.Info("Połączono z bazą: " + this.DbName);
    }

    /// <summary>
    /// Does nothing when there is no connection; an error from Close is logged and not rethrown.
    /// </summary>
    public void Disconnect() {
      try {
        connection?.Close();
        connection = null;
      } catch (Exception e) {
        Logger?.Error("W czasie rozłączania z bazą danych wystąpił błąd: " + e.Message);
      }
    }

    /// <summary>
    /// Dispose only disconnects, so the same instance can be connected again later by calling
    /// Connect.
    /// </summary>
    public void Dispose() {
      this.Disconnect();
    }

    #region Transactions

    /// <summary>
    /// Any query attempted before a successful Connect, or after Disconnect, fails here with an
    /// explicit exception rather than a null reference.
    /// </summary>
    protected void CheckConnection() {
      if (connection is null || connection.State != ConnectionState.Open) {
        throw new Exception("Brak połączenia z bazą danych!");
      }
    }

    /// <summary>
    /// On Firebird, the readOnly flag picks one of two option sets from Consts.FirebirdDb. On every
    /// other provider the flag is ignored and the transaction is always ReadCommitted.
    /// </summary>
    public IDbTransaction StartTransaction(bool readOnly = false) {
      CheckConnection();
      if (connection is FbConnection fbConnection) {
        if (!readOnly) {
          return fbConnection.BeginTransaction(Consts.FirebirdDb.transactionOptions);
        }
        return fbConnection.BeginTransaction(Consts.FirebirdDb.readTransactionOptions);
      }
      return connection!.BeginTransaction(IsolationLevel.ReadCommitted);
    }

    #endregion
    #region DataTable

    /// <summary>
    /// Reads only column metadata: the SchemaOnly reader executes the statement without fetching
    /// rows, and the schema table, which can be null, is returned as is. The short read-only
    /// transaction is committed after the reader and command are disposed.
    /// </summary>
    public DataTable? GetSchema(string sql) {
      DataTable? result = null;
      using (var t = StartTransaction(true)) {
        using (var cmd = GetCommand(sql, t, [])) {
          using (var reader = GetDataReader(cmd, false, true)) {  // schemaOnly = true !
            result = reader.GetSchemaTable();
          }
        }
        t.Commit();
      }
      return result;
    }

    /// <summary>
    /// Same schema-only read as GetSchema, but each schema row becomes a DbColumnInfo, giving one
    /// entry per result column in the reader's column order.
    /// </summary>
    public List<DbColumnInfo> GetSQLSchema(string sql) {
      List<DbColumnInfo> result = new();
      using (var t = StartTransaction(true)) {
        using (var cmd = GetCommand(sql, t, [])) {
          using (var reader = GetDataReader(cmd, false, true)) {  // schemaOnly = true !
            // Fields are read by their standard schema-table column names; DataType uses
            // Field<Type> because that column holds a Type object rather than a simple value.
            foreach (DataRow row in reader.GetSchemaTable()!.Rows) {
              result.Add(new DbColumnInfo {
                ColumnName = row.Get<string>("ColumnName"),
                ColumnOrdinal = row.Get<int>("ColumnOrdinal"),
                ColumnSize = row.Get<int>("ColumnSize"),
                NumericPrecision = row.Get<int>("NumericPrecision"),
                NumericScale = row.Get<int>("NumericScale"),
                DataType = row.Field<Type>("DataType"),
                ProviderType = row.Get<int>("ProviderType"),
                IsLong = row.Get<bool>("IsLong"),
                AllowDBNull = row.Get<bool>("AllowDBNull"),
                IsReadOnly = row.Get<bool>("IsReadOnly"),
                IsRowVersion = row.Get<bool>("IsRowVersion"),
                IsUnique = row.Get<bool>("IsUnique"),
                IsKey = row.Get<bool>("IsKey"),
                IsAutoIncrement = row.Get<bool>("IsAutoIncrement"),
                IsAliased = row.Get<bool>("IsAliased"),
                IsExpression = row.Get<bool>("IsExpression"),
                BaseSchemaName = row.Get<string>("BaseSchemaName"),
                BaseCatalogName = row.Get<string>("BaseCatalogName"),
                BaseTableName = row.Get<string>("BaseTableName"),
                BaseColumnName = row.Get<string>("BaseColumnName"),
              });
            }
          }
        }
        t.Commit();
      }
      return result;
    }

    #endregion
    #region Funkcje wykonujące zapytania na bazie danych

    /// <summary>
    /// Builds a text command bound to the given transaction and attaches the parameters in order.
    /// The cast to DbTransaction requires a transaction created by a DbConnection, as the ones from
    /// StartTransaction are.
    /// </summary>
    private IDbCommand GetCommand(string sql, IDbTransaction t, params IDbDataParameter[] p) {
      CheckConnection();
      var cmd = connection!.CreateCommand();
      cmd.CommandText = sql;
      cmd.CommandType = CommandType.Text;
      cmd.Transaction = (DbTransaction)t;
      foreach(var param in p) {
        cmd.Parameters.Add(param);
      }
      return cmd;
    }

    private IDbDataAdapter GetDataAdapter(IDbCommand cmd) {
      var adapter = this.Factory().CreateDataAdapter();
      adapter!.SelectCommand = (DbCommand)cmd;
      return adapter;
    }

    /// <summary>
    /// Maps the two flags to CommandBehavior: singleRow and schemaOnly both true give SingleRow |
    /// SchemaOnly, and both false give Default.
    /// </summary>
    private DbDataReader GetDataReader(IDbCommand cmd, bool singleRow = false, bool schemaOnly = false) {
      return (DbDataReader)(singleRow ?
                            cmd.ExecuteReader(CommandBehavior.SingleRow | (schemaOnly ? CommandBehavior.SchemaOnly : CommandBehavior.Default)) :
                            cmd.ExecuteReader(schemaOnly ? CommandBehavior.SchemaOnly : CommandBehavior.Default)
                           );
    }

    /// <summary>
    /// Creates a parameter through the provider factory with the given name and value, leaving the
    /// direction at the factory default.
    /// </summary>
    public IDbDataParameter P(string name, object? value) {
      var param = this.Factory().CreateParameter()!;
      param.ParameterName = name;
      param.Value = value;
      return param;
    }

    /// <summary>
    /// Output parameter with no value set. After ExecuteNonQuery runs, its value is copied into the
    /// output dictionary under this name.
    /// </summary>
    public IDbDataParameter PO(string name) {
      var param = this.Factory().CreateParameter()!;
      param.ParameterName = name;
      param.Direction = ParameterDirection.Output;
      return param;
    }

    /// <summary>
    /// Turns (name, value) tuples into provider parameters in the same order; for example, ("ID",
    /// 5) becomes one parameter named ID with value 5, and an empty array gives no parameters.
    /// </summary>
    private IDbDataParameter[] DbParams(params (string, object? value)[] p) {
      IDbDataParameter[] dbParams = new IDbDataParameter[p.Length];
      for (int i = 0; i < dbParams.Length; i++) {
        dbParams[i] = this.P(p[i].Item1, p[i].Item2);
      }
      return dbParams;
    }

    /// <summary>
    /// Passes a null transaction, so the call runs in its own read-only transaction.
    /// </summary>
    public int GetDataTable(string sql, out DataTable? table, params IDbDataParameter[] p) {
      return GetDataTable(sql, out table, null, p);
    }

    /// <summary>
    /// When the reader reports a schema, builds the DataTable column by column from it and copies
    /// the values row by row; otherwise it falls back to DataTable.Load. Returns the row count. On
    /// failure it logs the SQL, the parameters and the first row error, if any, and then rethrows.
    /// </summary>
    public int GetDataTable(string sql, out DataTable? table, IDbTransaction? t = null, params IDbDataParameter[] p) {
      int result = -1;
      table = null;
      // Starts a read-only transaction when the caller gave none. Only a transaction started here
      // is committed and disposed in the finally block, on success and on exception alike.
      var trans = t ?? StartTransaction(true);
      try {
        using (var cmd = GetCommand(sql, trans, p)) {
          using (var reader = GetDataReader(cmd)) {
            table = new DataTable(); 
            var schemaTable = reader.GetSchemaTable();
            if (schemaTable != null) {
              if (schemaTable.Rows.Count > 0) {
                for(int i=0; i<schemaTable.Rows.Count; i++) {
                  // A repeated name, such as ID from two joined tables, gets its ordinal appended.
                  var nazwa = schemaTable.Rows[i]["ColumnName"].ToString()!;
                  var newColumn = new DataColumn(table.Columns.Contains(nazwa) ? nazwa + i : nazwa,
                                                 (Type)schemaTable.Rows[i]["DataType"]
                                                );
                  // Column constraints are relaxed, so nulls, repeated values and supplied values
                  // are accepted in every column whatever the source schema reports.
                  newColumn.AllowDBNull = true;
                  newColumn.Unique = false;
                  newColumn.AutoIncrement = false;
                  table.Columns.Add(newColumn);
                }
              }
              // Values are copied by ordinal, which lines up because the columns were added in
              // schema order. A schema table with no rows gives a table with no columns, so each
              // added row stays empty.
              while (reader.Read()) {
                var newRow = table.NewRow();
                for(int i=0; i<table.Columns.Count; i++) {
                  newRow[i] = reader[i];
                }
                table.Rows.Add(newRow);
              }
            } else {
              // Fallback for when the provider returns no schema table: DataTable.Load infers the
              // columns itself.
              table.Load(reader);
            }
            result = table.Rows.Count;
          }
        }
      } catch (Exception e) {
        Logger?.Error(sql ?? "");
        Logger?.Error(p.Dump() ?? "");
        Logger?.Error("GetDataTable: " + e.Message);
        if (table is not null) {
          if (table.HasErrors) {
            DataRow[] rows = table.GetErrors();
            Logger?.Error(rows[0].RowError);
          }
        }
        throw;
      } finally {
        if (t is null) {
          trans.Commit();
          trans.Dispose();
        }
      }
      return result;
    }

    public int GetHashSet<T>(string sql, out HashSet<T>? set, params IDbDataParameter[] p) {
      return GetHashSet(sql, out set, null, p);
    }

    /// <summary>
    /// Fills a set from the single column, so duplicate values collapse and the result counts
    /// distinct values: rows 3, 3 and 7 give the set {3, 7} and a result of 2. A query with no rows
    /// gives an empty set and 0.
    /// </summary>
    public int GetHashSet<T>(string sql, out HashSet<T>? set, IDbTransaction? t = null, params IDbDataParameter[] p) {
      int result = -1;
      set = null;
      var trans = t ?? StartTransaction(true);
      try {
        using (var cmd = GetCommand(sql, trans, p)) {
          using (var reader = GetDataReader(cmd)) {
            // Checked before any row is read, so a query with the wrong column count throws even
            // when it would return nothing; the catch below logs and rethrows.
            if (reader.FieldCount != 1) {
              throw new Exception("Zapytanie dla metody GetHashSet musi zwracać jedną kolumnę!");
            }
            set = new HashSet<T>();
            result = 0;
            if (reader.HasRows) {
              while (reader.Read()) {
                set.Add(reader.Get<T>(0)!);
              }
              result = set.Count;
            }
          }
        }
      } catch (Exception e) {
        Logger?.Error(sql ?? "");
        Logger?.Error(p.Dump() ?? "");
        Logger?.Error("GetHashSet: " + e.Message);
        throw;
      } finally {
        if (t is null) {
          trans.Commit();
          trans.Dispose();
        }
      }
      return result;
    }

    public int GetDictionary<K, V>(string sql, out Dictionary<K, V>? dict, params IDbDataParameter[] p) where K : notnull {
      return GetDictionary(sql, out dict, null, p);
    }

    /// <summary>
    /// Uses the first column as the key and the second as the value, and ignores any further
    /// columns. Returns the entry count, or 0 with an empty dictionary when there are no rows.
    /// </summary>
    public int GetDictionary<K, V>(string sql, out Dictionary<K, V>? dict, IDbTransaction? t = null, params IDbDataParameter[] p) where K : notnull {
      int result = -1;
      dict = null;
      var trans = t ?? StartTransaction(true);
      try {
        using (var cmd = GetCommand(sql, trans, p)) {
          using (var reader = GetDataReader(cmd)) {
            if (reader.FieldCount<2) {
              throw new Exception("Zapytanie dla metody GetDictionary musi zwracać minimum dwie kolumny!");
            }
            dict = new Dictionary<K, V>();
            result = 0;
            if(reader.HasRows) {
              while (reader.Read()) {
                // Dictionary.Add throws on a repeated key, so duplicate keys in the result make
                // the whole call fail after logging.
                dict.Add(reader.Get<K>(0)!, reader.Get<V>(1)!);
              }
              result = dict.Count;
            }
          }
        }
      } catch (Exception e) {
        Logger?.Error(sql ?? "");
        Logger?.Error(p.Dump() ?? "");
        Logger?.Error("GetDictionary: " + e.Message);
        throw;
      } finally {
        if (t is null) {
          trans.Commit();
          trans.Dispose();
        }
      }
      return result;
    }

    public bool GetFirstRow(string sql, out IDictionary<string, object?>? row, params IDbDataParameter[] p) {
      return GetFirstRow(sql, out row, null, p);
    }

    /// <summary>
    /// Returns true with the first row as a column-name map, or false with null when the query
    /// yields no rows. Unlike the table, set and dictionary readers, it starts its own transaction
    /// without the readOnly flag.
    /// </summary>
    public bool GetFirstRow(string sql, out IDictionary<string, object?>? row, IDbTransaction? t = null, params IDbDataParameter[] p) {
      bool result = false;
      row = null;
      var trans = t ?? StartTransaction(false);
      try {
        using (var cmd = GetCommand(sql, trans, p)) {
          using (var reader = GetDataReader(cmd, true)) {
            if (reader.Read()) {
              // Keys compare case-insensitively, so row["name"] and row["NAME"] return the same
              // value; when two columns share a name, the later one overwrites the earlier.
              row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
              for (int i = 0; i < reader.FieldCount; i++) {
                row[reader.GetName(i)] = reader[i];
              }
              result = true;
            }
          }
        }
      } catch (Exception e) {
        Logger?.Error(sql ?? "");
        Logger?.Error(p.Dump() ?? "");
        Logger?.Error("GetFirstRow: " + e.Message);
        throw;
      } finally {
        if (t is null) {
          trans.Commit();
          trans.Dispose();
        }
      }
      return result;
    }

    #endregion
    #region Pobranie obiektu klas

    /// <summary>
    /// Creates the target when it is null and then fills it; the ref parameter lets GetObjectList
    /// start from default(T) and receive the new instance.
    /// </summary>
    private void SetObjectProps<T>(DbDataReader reader, ref T obj) where T : new() {
      if (obj is null) {
        obj = new();
      }
      this.SetObjectProps(reader, obj);
    }

    /// <summary>
    /// Matches public instance properties to result columns by name through HasColumn. A property
    /// with no matching column keeps its current value, and a column with no matching property is
    /// ignored. Conversion to each property type is done by the reader's Get extension.
    /// </summary>
    private void SetObjectProps(DbDataReader reader, object obj) {
      try {
        var props = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
        foreach (var prop in props) {
          if (reader.HasColumn(prop.Name, out int colNumber)) {
            prop.SetValue(obj, reader.Get(colNumber, prop.PropertyType));
          }
        }
      } catch (Exception e) {
        Logger?.Error($"SetObjectProps<{obj.GetType()}>(): {e.Message}!");
        throw;
      }
    }

    private void SetObjectProps(DataRow row, object obj) {
      try {
        var props = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
        foreach (var prop in props) {
          if (row.Table.Columns.Contains(prop.Name)) {
            prop.SetValue(obj, row.Get(prop.Name, prop.PropertyType));
          }
        }
      } catch (Exception e) {
        Logger?.Error($"SetObjectProps<{obj.GetType()}>(): {e.Message}!");
        throw;
      }
    }

    public bool GetObject<T>(string sql, out T? obj, params IDbDataParameter[] p) where T : new() {
      return this.GetObject(sql, out obj, null, p);
    }

    /// <summary>
    /// Reads one row with SingleRow behaviour. True means a row was found and mapped; false leaves
    /// obj at default. The early return still passes through finally, so a transaction started here
    /// is committed in both cases.
    /// </summary>
    public bool GetObject<T>(string sql, out T? obj, IDbTransaction? t = null, params IDbDataParameter[] p) where T : new() {
      obj = default(T);
      var trans = t ?? StartTransaction(false);
      try {
        using (var cmd = GetCommand(sql, trans, p)) {
          using (var reader = GetDataReader(cmd, true)) {
            if (reader.Read()) {
              this.SetObjectProps(reader, ref obj);
              return true;
            }
          }
        }
      } finally {
        if (t is null) {
          trans.Commit();
          trans.Dispose();
        }
      }
      return false;
    }

    public int GetObjectList<T>(string sql, out List<T>? obj, params IDbDataParameter[] p) where T : new() {
      return this.GetObjectList(sql, out obj, null, p);
    }

    /// <summary>
    /// Maps every row to a new T. When the query returns no rows the result is -1 and the list
    /// stays null, unlike GetHashSet and GetDictionary, which give 0 and an empty collection.
    /// </summary>
    public int GetObjectList<T>(string sql, out List<T>? obj, IDbTransaction? t = null, params IDbDataParameter[] p) where T : new() {
      obj = null;
      int result = -1;
      var trans = t ?? StartTransaction(false);
      try {
        using (var cmd = GetCommand(sql, trans, p)) {
          using (var reader = GetDataReader(cmd, false)) {
            if (reader.HasRows) {
              obj = new();
              while (reader.Read()) {
                T row = default(T)!;
                this.SetObjectProps(reader, ref row);
                obj.Add(row);
              }
              result = obj.Count;
            }
          }
        }
      } finally {
        if (t is null) {
          trans.Commit();
          trans.Dispose();
        }
      }
      return result;
    }

    #endregion
    #region GetScalar

    /// <summary>
    /// The cast to IDbTransaction? makes the null select the transaction overload instead of being
    /// bound as def.
    /// </summary>
    public T? GetScalar<T>(string sql, T? def = default, params IDbDataParameter[] p) {
      return GetScalar<T>(sql, (IDbTransaction?)null, def, p);
    }

    /// <summary>
    /// Returns the first column of the first row, converted through Get&lt;T&gt;. It returns def
    /// when there is no row or the value is null or DBNull; for example, a query that returns no
    /// rows, called with def set to -1, gives -1.
    /// </summary>
    public T? GetScalar<T>(string sql, IDbTransaction? t, T? def = default, params IDbDataParameter[] p) {
      T? result = def;
      var trans = t ?? StartTransaction(false);
      try {
        using (var cmd = GetCommand(sql, trans, p)) {
          using (var reader = GetDataReader(cmd, true)) {
            try {
              object? val = null;
              if (reader.Read()) {
                val = reader.Get<T>(0);
              }
              if (val is not null && val.GetType() != typeof(DBNull)) {
                result = (T)val!;
              }
            } catch (Exception e) {
              Logger?.Error(sql ?? "");
              Logger?.Error(p.Dump() ?? "");
              Logger?.Error("GetScalar: " + e.Message + "!");
              throw;
            }
          }
        }
      } finally {
        if (t is null) {
          trans.Commit();
          trans.Dispose();
        }
      }
      return result;
    }

    #endregion
    #region ExecuteNonQuery

    /// <summary>
    /// The cast makes the null select the transaction overload rather than the one with an out
    /// dictionary.
    /// </summary>
    public int ExecuteNonQuery(string sql, params IDbDataParameter[] p) {
      return this.ExecuteNonQuery(sql, (IDbTransaction?)null, p);
    }

    /// <summary>
    /// Output parameter values are discarded here; use an overload with an out dictionary to read
    /// them.
    /// </summary>
    public int ExecuteNonQuery(string sql, IDbTransaction? t = null, params IDbDataParameter[] p) {
      return ExecuteNonQuery(sql, t, out Dictionary<string, object?>? noMatter, p);
    }

    public int ExecuteNonQuery(string sql, out Dictionary<string, object?>? output, params IDbDataParameter[] p) {
      return ExecuteNonQuery(sql, null, out output, p);
    }

    /// <summary>
    /// Returns the affected-row count reported by the provider. After execution, every parameter
    /// with Output direction is copied into output under its ParameterName. Output stays null when
    /// there is no output parameter, and two output parameters with the same name make Add throw.
    /// </summary>
    public int ExecuteNonQuery(string sql, IDbTransaction? t, out Dictionary<string, object?>? output, params IDbDataParameter[] p) {
      int result = -1;
      output = null;
      var trans = t ?? StartTransaction(false);
      try {
        using (var cmd = GetCommand(sql, trans, p)) {
          try {
            result = cmd.ExecuteNonQuery();
            foreach (var param in p) {
              if (param.Direction == ParameterDirection.Output) {
                if (output == null) {
                  output = new Dictionary<string, object?>();
                }
                output.Add(param.ParameterName, param.Value);
              }
            }
          } catch (Exception e) {
            Logger?.Error(sql ?? "");
            Logger?.Debug(p.Dump() ?? "");
            Logger?.Debug("ExecuteNonQuery: " + e.Message + "!");
            throw;
          }
        }
      } finally {
        if (t is null) {
          trans.Commit();
          trans.Dispose();
        }
      }
      return result;
    }

    #endregion
    #region Db Entities

    /// <summary>
    /// Lookup by the ID parameter: the id becomes the single tuple ("ID", id), which is passed both
    /// to SelectSQL and as the bound parameter.
    /// </summary>
    public T? GetDbEntity<T>(int id, int depth = 0) where T : DbEntity, new() {
      return GetDbEntity<T>(null, depth, ("ID", id));
    }

    public T? GetDbEntity<T>(IDbTransaction t, int id, int depth = 0) where T : DbEntity, new() {
      return GetDbEntity<T>(t, depth, ("ID", id));
    }

    public T? GetDbEntity<T>(params (string, object?)[] p) where T : DbEntity, new() {
      return GetDbEntity<T>(null, 0, p);
    }

    public T? GetDbEntity<T>(IDbTransaction? t = null, params (string, object?)[] p) where T : DbEntity, new() {
      return GetDbEntity<T>(t, 0, p);
    }

    public T? GetDbEntity<T>(int depth = 0, params (string, object?)[] p) where T : DbEntity, new() {
      return GetDbEntity<T>(null, depth, p);
    }

    /// <summary>
    /// Builds the SELECT through SelectSQL on a fresh T, binds the same tuples as parameters and
    /// fills the first row into that instance; returns null when no row matches. When depth is
    /// above 0, related entities are loaded as well, with depth reduced by one at each level.
    /// </summary>
    public T? GetDbEntity<T>(IDbTransaction? t = null, int depth = 0, params (string, object?)[] p) where T : DbEntity, new() {
      T? result = new T();
      var trans = t ?? StartTransaction(false);
      try {
        var sql = result.SelectSQL(p);
        using (var cmd = GetCommand(sql, trans, DbParams(p))) {
          using (var reader = GetDataReader(cmd, true)) {
            if (reader.Read()) {
              // The transaction actually in use is passed down, so nested loads join it and,
              // because they receive a non-null transaction, do not commit it themselves.
              this.SetDbEntity(trans, reader, result, depth);
              return result;
            } else {
              return null;
            }
          }
        }
      } finally {
        if(t is null) {
          trans.Commit();
          trans.Dispose();
        }
      }
    }

    public T[]? GetDbEntities<T>(params (string, object?)[] p) where T : DbEntity, new() {
      return GetDbEntities<T>(null, 0, p);
    }

    /// <summary>
    /// Same as GetDbEntity&lt;T&gt; but maps every row; when nothing matches, the result is an
    /// empty array.
    /// </summary>
    public T[]? GetDbEntities<T>(IDbTransaction? t = null, int depth = 0, params (string, object?)[] p) where T : DbEntity, new() {
      List<T> result = new();
      var trans = t ?? StartTransaction(false);
      try {
        var sql = new T().SelectSQL(p);
        using (var cmd = GetCommand(sql, trans, DbParams(p))) {
          using (var reader = GetDataReader(cmd, false)) {
            while (reader.Read()) {
              var row = new T();
              this.SetDbEntity(trans, reader, row, depth);
              result.Add(row);
            }
            return result.ToArray();
          }
        }
      } finally {
        if (t is null) {
          trans.Commit();
          trans.Dispose();
        }
      }
    }

    /// <summary>
    /// Runtime-type version of GetDbEntity&lt;T&gt;, used by SetDbEntity, which finds property
    /// types by reflection. Activator.CreateInstance requires the entity type to have a public
    /// parameterless constructor.
    /// </summary>
    private DbEntity? GetDbEntity(IDbTransaction? t, Type type, int depth = 0, params (string, object?)[] p) {
      DbEntity? result = (DbEntity)Activator.CreateInstance(type)!;
      var trans = t ?? StartTransaction(false);
      try {
        var sql = result.SelectSQL(p);
        using (var cmd = GetCommand(sql, trans, DbParams(p))) {
          using (var reader = GetDataReader(cmd, true)) {
            if (reader.Read()) {
              SetDbEntity(trans, reader, result, depth);
              return result;
            } else {
              return null;
            }
          }
        }
      } finally {
        if (t is null) {
          trans.Commit();
          trans.Dispose();
        }
      }
    }

    /// <summary>
    /// Runtime-type version of GetDbEntities&lt;T&gt;; returns a List&lt;DbEntity&gt; that
    /// SetDbEntity copies into a typed array.
    /// </summary>
    private List<DbEntity> GetDbEntities(IDbTransaction? t, Type type, int depth = 0, params (string, object?)[] p) {
      List<DbEntity> result = new();
      var trans = t ?? StartTransaction(false);
      try {
        var sql = ((DbEntity)Activator.CreateInstance(type)!).SelectSQL(p);
        using (var cmd = GetCommand(sql, trans, DbParams(p))) {
          using (var reader = GetDataReader(cmd, false)) {
            while (reader.Read()) {
              DbEntity row = (DbEntity)Activator.CreateInstance(type)!;
              SetDbEntity(trans, reader, row, depth);
              result.Add(row);
            }
            return result;
          }
        }
      } finally {
        if (t is null) {
          trans.Commit();
          trans.Dispose();
        }
      }
    }

    /// <summary>
    /// Fills the columns first. When depth is above 0, it then walks the public properties typed as
    /// a DbEntity subclass, or as an array of one, and loads them with parameters built from their
    /// attributes. For example, depth 1 loads direct children with depth 0, so the children's own
    /// entity properties are filled only from columns. A property whose attributes yield no
    /// parameters keeps whatever SetObjectProps left in it.
    /// </summary>
    private void SetDbEntity(IDbTransaction t, DbDataReader reader, object value, int depth = 0) {
      SetObjectProps(reader, value);
      if (depth > 0) {
        var props = value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
        foreach (var prop in props) {
          if (prop.PropertyType.IsSubclassOf(typeof(DbEntity)) ||
              (prop.PropertyType.IsArray && prop.PropertyType.GetElementType()!.IsSubclassOf(typeof(DbEntity)))
             ) {
            var dbParams = GetDbParams(value, prop);
            if (dbParams != null && dbParams.Length>0) {
              if (prop.PropertyType.IsArray) {
                var list = GetDbEntities(t, prop.PropertyType.GetElementType()!, depth - 1, dbParams);
                // A List<DbEntity> cannot be assigned to a property typed as an array of a
                // specific entity, so a typed array is created and filled element by element.
                var array = Array.CreateInstance(prop.PropertyType.GetElementType()!, list.Count);
                for (int i=0; i<list.Count; i++) {
                  array.SetValue(list[i], i);
                }
                prop.SetValue(value, array);
              } else {
                prop.SetValue(value, this.GetDbEntity(t, prop.PropertyType, depth-1, dbParams));
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds query parameters for a related-entity property from its attributes:
    /// DynamicParamAttribute takes the value of a named property of the owner, and
    /// StaticParamAttribute supplies a fixed value. Attribute types are compared exactly, so
    /// subclasses of these attributes are not recognised, and a dynamic property name that does not
    /// exist is skipped.
    /// </summary>
    private (string, object?)[] GetDbParams(object o, PropertyInfo prop) {
      List<(string, object?)> result = new();
      var attributes = prop.GetCustomAttributes();
      foreach(var attr in attributes) {
        if (attr.GetType()==typeof(DynamicParamAttribute)) {
          var refProp = o.GetType().GetProperty((attr as DynamicParamAttribute)!.PropertyName);
          if (refProp != null) {
            if (refProp.PropertyType == typeof(int)) {
              // An int source value is used only when it is positive, so an id of 0 adds no
              // parameter, and if the array ends up empty SetDbEntity skips the property. Values
              // of any other type are always added, including null.
              if (refProp.GetValue(o).As<int>() > 0) {
                result.Add(((attr as DynamicParamAttribute)!.ParamName, refProp.GetValue(o)));
              }
            } else {
              result.Add(((attr as DynamicParamAttribute)!.ParamName, refProp.GetValue(o)));
            }
          }
        }
        if(attr.GetType()==typeof(StaticParamAttribute)) {
          result.Add(((attr as StaticParamAttribute)!.ParamName, (attr as StaticParamAttribute)!.ParamValue));
        }
      }
      return result.ToArray();
    }

    #endregion
  }
}
