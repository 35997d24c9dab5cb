// Stand-in for the SqlSugar ORM (not served here): only the members this project calls; rows live in PostgreSQL through Npgsql, queries are evaluated in memory.
namespace SqlSugar;

/// <summary>Table name of an entity; a null name means the class name.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class SugarTable : Attribute
{
    public SugarTable(string tableName, string tableDescription = null) => TableName = tableName;
    internal string TableName { get; }
}

/// <summary>Column options. Only IsPrimaryKey, IsIgnore and IsOnlyIgnoreUpdate change behaviour here.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class SugarColumn : Attribute
{
    public string ColumnDescription { get; set; }
    public string DefaultValue { get; set; }
    public int Length { get; set; }
    public int DecimalDigits { get; set; }
    public bool IsPrimaryKey { get; set; }
    public bool IsNullable { get; set; }
    public bool IsIgnore { get; set; }
    public bool IsOnlyIgnoreUpdate { get; set; }
}

/// <summary>Index declaration; no index is created by this stand-in.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class SugarIndex : Attribute
{
    public SugarIndex(string indexName, string field1, OrderByType sortType1, string field2, OrderByType sortType2) { }
}

/// <summary>Tenant (connection) id; there is a single database here.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class Tenant : Attribute
{
    public Tenant(object configId) { }
}

public enum OrderByType { Asc, Desc }

public enum DateType { Hour }

/// <summary>A value filled in by an async call (the total of ToPageListAsync).</summary>
public class RefAsync<T>
{
    public T Value { get; set; }
    public static implicit operator RefAsync<T>(T value) => new() { Value = value };
    public static implicit operator T(RefAsync<T> r) => r.Value;
}
