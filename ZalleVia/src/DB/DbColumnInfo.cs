using System;

namespace ZalleVia.DB
{
  /// <summary>
  /// One result column as the provider's schema table describes it (see Db.GetSQLSchema).
  /// </summary>
  public class DbColumnInfo {
    public string? ColumnName;
    public int ColumnOrdinal;
    public int ColumnSize;
    public int NumericPrecision;
    public int NumericScale;
    public Type? DataType;
    public int ProviderType;
    public bool IsLong;
    public bool AllowDBNull;
    public bool IsReadOnly;
    public bool IsRowVersion;
    public bool IsUnique;
    public bool IsKey;
    public bool IsAutoIncrement;
    public bool IsAliased;
    public bool IsExpression;
    public string? BaseSchemaName;
    public string? BaseCatalogName;
    public string? BaseTableName;
    public string? BaseColumnName;
  }

  /// <summary>
  /// Binds a related entity's query parameter ParamName to the value of the owner's property PropertyName.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
  public class DynamicParamAttribute : Attribute {
    public string ParamName { get; }
    public string PropertyName { get; }
    public DynamicParamAttribute(string ParamName, string PropertyName) {
      this.ParamName = ParamName;
      this.PropertyName = PropertyName;
    }
  }

  /// <summary>
  /// Binds a related entity's query parameter ParamName to a fixed value.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
  public class StaticParamAttribute : Attribute {
    public string ParamName { get; }
    public object? ParamValue { get; }
    public StaticParamAttribute(string ParamName, object? ParamValue) {
      this.ParamName = ParamName;
      this.ParamValue = ParamValue;
    }
  }
}
