// Stand-in for the SqlSugar ORM (not served here): only the members this project calls; rows live in PostgreSQL through Npgsql, queries are evaluated in memory.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;

namespace SqlSugar;

/// <summary>Table name, key and columns of a class: every public read/write property of a simple type, unless IsIgnore.</summary>
internal sealed class Meta
{
    static readonly ConcurrentDictionary<Type, Meta> Cache = new();
    public readonly string Table;
    public readonly PropertyInfo Key;
    public readonly PropertyInfo[] Columns;

    public static Meta Of(Type type) => Cache.GetOrAdd(type, t => new Meta(t));

    Meta(Type t)
    {
        Table = t.GetCustomAttribute<SugarTable>()?.TableName ?? t.Name;
        Columns = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && SqlType(p.PropertyType) != null && Attr(p)?.IsIgnore != true)
            .GroupBy(p => p.Name).Select(g => g.First()).ToArray();   // a `new` property hides the base one
        Key = Columns.FirstOrDefault(p => Attr(p)?.IsPrimaryKey == true) ?? Columns.FirstOrDefault(p => p.Name == "Id");
    }

    static SugarColumn Attr(PropertyInfo p) => p.GetCustomAttribute<SugarColumn>();

    /// <summary>Columns an UPDATE may write: neither the key nor IsOnlyIgnoreUpdate ones.</summary>
    public IEnumerable<PropertyInfo> Updatable => Columns.Where(p => p != Key && Attr(p)?.IsOnlyIgnoreUpdate != true);

    /// <summary>PostgreSQL type of a property type, or null when the type is not a column type.</summary>
    public static string SqlType(Type t)
    {
        t = Nullable.GetUnderlyingType(t) ?? t;
        if (t.IsEnum) return "integer";
        if (t == typeof(Guid)) return "uuid";
        return Type.GetTypeCode(t) switch
        {
            TypeCode.Int64 => "bigint", TypeCode.Int32 => "integer", TypeCode.Int16 or TypeCode.Byte => "smallint",
            TypeCode.Decimal => "numeric", TypeCode.Double => "double precision", TypeCode.Single => "real",
            TypeCode.Boolean => "boolean", TypeCode.DateTime => "timestamp", TypeCode.String => "text",
            _ => null,
        };
    }
}

/// <summary>Value conversion between column, parameter and property types.</summary>
internal static class Conv
{
    public static object Default(Type t) => t.IsValueType && Nullable.GetUnderlyingType(t) == null ? Activator.CreateInstance(t) : null;

    /// <summary>The value as type t; the default of t when it is null or cannot be converted.</summary>
    public static object To(object v, Type t) => TryTo(v, t, out var r) ? r : Default(t);

    public static bool TryTo(object v, Type t, out object r)
    {
        r = Default(t);
        if (v == null || v is DBNull) return true;
        var u = Nullable.GetUnderlyingType(t) ?? t;
        if (u.IsInstanceOfType(v)) { r = v; return true; }
        try
        {
            if (v is Enum) v = Convert.ChangeType(v, Enum.GetUnderlyingType(v.GetType()));
            r = u.IsEnum ? (v is string s ? Enum.Parse(u, s, true) : Enum.ToObject(u, Convert.ChangeType(v, Enum.GetUnderlyingType(u), CultureInfo.InvariantCulture)))
                : u == typeof(Guid) ? Guid.Parse(v.ToString())
                : u == typeof(string) ? Convert.ToString(v, CultureInfo.InvariantCulture)
                : Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            r = Default(t);
            return false;
        }
    }

    /// <summary>A value as an Npgsql parameter: enums as int, DateTime without kind (the columns are `timestamp`).</summary>
    public static object ToDb(object v) => v switch
    {
        null => DBNull.Value,
        Enum e => Convert.ToInt32(e, CultureInfo.InvariantCulture),
        DateTime d => DateTime.SpecifyKind(d, DateTimeKind.Unspecified),
        byte b => (short)b,
        _ => v,
    };
}

/// <summary>New keys: milliseconds since 2020 shifted left 12 bits, strictly increasing within the process.</summary>
internal static class IdGen
{
    static readonly DateTime Epoch = new(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    static readonly object Gate = new();
    static long _last;

    public static long Next()
    {
        lock (Gate)
        {
            var v = (long)(DateTime.UtcNow - Epoch).TotalMilliseconds << 12;
            return _last = v > _last ? v : _last + 1;
        }
    }
}
