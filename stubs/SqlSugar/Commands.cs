// Stand-in for the SqlSugar ORM (not served here): only the members this project calls; rows live in PostgreSQL through Npgsql, queries are evaluated in memory.
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar;

/// <summary>INSERT of entities, one statement each; a zero key gets a new id first.</summary>
public sealed class SugarInsertable<T> where T : class, new()
{
    readonly SqlSugarClient _db;
    readonly List<T> _entities;
    bool _ignoreNull;

    internal SugarInsertable(SqlSugarClient db, List<T> entities) { _db = db; _entities = entities; }

    public SugarInsertable<T> IgnoreColumns(bool ignoreNullColumn, bool isOffIdentity = false) { _ignoreNull = ignoreNullColumn; return this; }

    public async Task<int> ExecuteCommandAsync(CancellationToken ct = default)
    {
        var m = Meta.Of(typeof(T));
        var count = 0;
        foreach (var e in _entities)
        {
            if (m.Key != null && Convert.ToInt64(m.Key.GetValue(e)) == 0) m.Key.SetValue(e, IdGen.Next());
            var cols = m.Columns.Select(p => (p.Name, Value: p.GetValue(e))).Where(c => !(_ignoreNull && c.Value == null)).ToList();
            var sql = $"INSERT INTO {SqlSugarClient.Q(m.Table)} ({string.Join(", ", cols.Select(c => SqlSugarClient.Q(c.Name)))}) "
                + $"VALUES ({string.Join(", ", cols.Select((_, i) => "@p" + i))})";
            count += await _db.ExecuteAsync(sql, cols.Select(c => c.Value).ToList(), ct);
        }
        return count;
    }
}

/// <summary>
/// UPDATE of entities by key (one statement each), or with SetColumns + Where of the matching rows.
/// The key and IsOnlyIgnoreUpdate columns are never written.
/// </summary>
public sealed class SugarUpdateable<T> where T : class, new()
{
    readonly SqlSugarClient _db;
    readonly List<T> _entities;            // null: SetColumns + Where
    bool _ignoreNull, _ignoreDefault;
    HashSet<string> _only;
    readonly HashSet<string> _ignored = new();
    readonly Dictionary<string, object> _set = new();
    Expression<Func<T, bool>> _where;

    internal SugarUpdateable(SqlSugarClient db, List<T> entities) { _db = db; _entities = entities; }

    public SugarUpdateable<T> IgnoreColumns(bool ignoreAllNullColumns, bool isOffIdentity = false, bool ignoreAllDefaultValue = false)
    {
        _ignoreNull = ignoreAllNullColumns;
        _ignoreDefault = ignoreAllDefaultValue;
        return this;
    }

    public SugarUpdateable<T> IgnoreColumns(Expression<Func<T, object>> columns) { _ignored.UnionWith(QueryCore.MemberNames(columns)); return this; }

    public SugarUpdateable<T> UpdateColumns(Expression<Func<T, object>> columns) { (_only ??= new()).UnionWith(QueryCore.MemberNames(columns)); return this; }

    /// <summary>it => new T { A = value, … }: the values are evaluated once, here.</summary>
    public SugarUpdateable<T> SetColumns(Expression<Func<T, T>> columns)
    {
        // Each value is compiled and run with no row bound, so a value that reads the lambda
        // parameter cannot be evaluated in this stub. SqlSugar instead turns such a value, for
        // example it.Count + 1, into SQL over the current column value.
        foreach (var b in ((MemberInitExpression)columns.Body).Bindings.Cast<MemberAssignment>())
            _set[b.Member.Name] = Expression.Lambda<Func<object>>(Expression.Convert(b.Expression, typeof(object))).Compile()();
        return this;
    }

    public SugarUpdateable<T> Where(Expression<Func<T, bool>> expression) { _where = expression; return this; }

    public async Task<int> ExecuteCommandAsync(CancellationToken ct = default)
    {
        var m = Meta.Of(typeof(T));
        var cols = m.Updatable.Where(p => (_only == null || _only.Contains(p.Name)) && !_ignored.Contains(p.Name)).ToList();
        if (_entities == null)
        {
            var set = cols.Where(p => _set.ContainsKey(p.Name)).Select(p => (p.Name, Value: _set[p.Name])).ToList();
            var query = _db.Queryable<T>();
            var ids = await SqlSugarClient.KeysAsync(_where == null ? query : query.Where(_where), ct);
            return set.Count == 0 || ids.Length == 0 ? 0 : await UpdateAsync(m, set, ids, "= ANY", ct);
        }
        var count = 0;
        foreach (var e in _entities)
        {
            var set = cols.Select(p => (p, Value: p.GetValue(e))).Where(c => Keep(c.Value, c.p)).Select(c => (c.p.Name, c.Value)).ToList();
            if (set.Count > 0) count += await UpdateAsync(m, set, m.Key.GetValue(e), "=", ct);
        }
        return count;
    }

    bool Keep(object value, PropertyInfo p) =>
        !(_ignoreNull && value == null) && !(_ignoreDefault && p.PropertyType.IsValueType && Equals(value, Conv.Default(p.PropertyType)));

    Task<int> UpdateAsync(Meta m, List<(string Name, object Value)> set, object key, string keyOp, CancellationToken ct)
    {
        var sql = $"UPDATE {SqlSugarClient.Q(m.Table)} SET {string.Join(", ", set.Select((c, i) => $"{SqlSugarClient.Q(c.Name)} = @p{i}"))} "
            + $"WHERE {SqlSugarClient.Q(m.Key.Name)} {keyOp}(@p{set.Count})";
        return _db.ExecuteAsync(sql, set.Select(c => c.Value).Append(key).ToList(), ct);
    }
}
