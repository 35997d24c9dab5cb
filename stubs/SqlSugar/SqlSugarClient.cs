// Stand-in for the SqlSugar ORM (not served here): only the members this project calls; rows live in PostgreSQL through Npgsql, queries are evaluated in memory.
using System.Data;
using System.Linq.Expressions;
using DotNetCore.CAP;
using Npgsql;

namespace SqlSugar;

/// <summary>One database session (one per request scope): a lazily opened connection and an optional transaction.</summary>
public sealed class SqlSugarClient : IDisposable
{
    readonly NpgsqlConnection _conn;
    readonly SemaphoreSlim _gate = new(1, 1);   // one command at a time on the connection
    ICapTransaction _capTran;                   // the open transaction, as CAP sees it: its messages wait for the commit

    public SqlSugarClient(string connectionString)
    {
        _conn = new NpgsqlConnection(connectionString);
        CodeFirst = new CodeFirstProvider(this);
    }

    public CodeFirstProvider CodeFirst { get; }

    public SugarQueryable<T> Queryable<T>() where T : class, new() => new(new QueryCore(this, typeof(T)));

    public SugarInsertable<T> Insertable<T>(T entity) where T : class, new() => new(this, new List<T> { entity });
    public SugarInsertable<T> Insertable<T>(List<T> entities) where T : class, new() => new(this, entities);

    public SugarUpdateable<T> Updateable<T>(T entity) where T : class, new() => new(this, new List<T> { entity });
    public SugarUpdateable<T> Updateable<T>(List<T> entities) where T : class, new() => new(this, entities);
    public SugarUpdateable<T> Updateable<T>() where T : class, new() => new(this, null);

    /// <summary>Deletes the rows matching the predicate; returns how many were deleted.</summary>
    public async Task<int> DeleteAsync<T>(Expression<Func<T, bool>> where, CancellationToken ct) where T : class, new()
    {
        var m = Meta.Of(typeof(T));
        var ids = await KeysAsync(Queryable<T>().Where(where), ct);
        return ids.Length == 0 ? 0 : await ExecuteAsync($"DELETE FROM {Q(m.Table)} WHERE {Q(m.Key.Name)} = ANY(@p0)", new object[] { ids }, ct);
    }

    /// <summary>Begins the transaction; what the publisher publishes meanwhile is stored in it and sent once it commits.</summary>
    public void BeginTran(ICapPublisher publisher)
    {
        _gate.Wait();
        try
        {
            if (_conn.State != ConnectionState.Open) _conn.Open();
            _capTran ??= _conn.BeginTransaction(publisher, autoCommit: false);
        }
        finally { _gate.Release(); }
    }

    public void CommitTran() => EndTran(true);
    public void RollbackTran() => EndTran(false);

    void EndTran(bool commit)
    {
        if (_capTran == null) return;
        _gate.Wait();
        try
        {
            if (commit) _capTran.Commit(); else _capTran.Rollback();
        }
        finally
        {
            _capTran.Dispose();
            _capTran = null;
            _gate.Release();
        }
    }

    public void Dispose()
    {
        _capTran?.Dispose();
        _conn.Dispose();
        _gate.Dispose();
    }

    internal static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    /// <summary>The keys of the rows a query returns, as a typed array for `= ANY(@p)`.</summary>
    internal static async Task<Array> KeysAsync<T>(SugarQueryable<T> query, CancellationToken ct)
    {
        var key = Meta.Of(typeof(T)).Key;
        var rows = await query.ToListAsync(ct);
        var ids = Array.CreateInstance(key.PropertyType, rows.Count);
        for (var i = 0; i < rows.Count; i++) ids.SetValue(key.GetValue(rows[i]), i);
        return ids;
    }

    /// <summary>Runs a statement whose parameters are @p0, @p1, …; returns the affected row count.</summary>
    internal async Task<int> ExecuteAsync(string sql, IReadOnlyList<object> args, CancellationToken ct)
    {
        await _gate.WaitAsync(ct);
        try
        {
            await using var cmd = await CommandAsync(sql, args, ct);
            return await cmd.ExecuteNonQueryAsync(ct);
        }
        finally { _gate.Release(); }
    }

    /// <summary>All rows of an entity's table; locked until the transaction ends when forUpdate is set.</summary>
    internal async Task<List<object>> LoadAsync(Type type, CancellationToken ct, bool forUpdate = false)
    {
        var m = Meta.Of(type);
        var list = new List<object>();
        await _gate.WaitAsync(ct);
        try
        {
            await using var cmd = await CommandAsync($"SELECT * FROM {Q(m.Table)}" + (forUpdate ? " FOR UPDATE" : ""), Array.Empty<object>(), ct);
            await using var rd = await cmd.ExecuteReaderAsync(ct);
            var props = Enumerable.Range(0, rd.FieldCount)
                .Select(i => m.Columns.FirstOrDefault(p => p.Name.Equals(rd.GetName(i), StringComparison.OrdinalIgnoreCase))).ToArray();
            while (await rd.ReadAsync(ct))
            {
                var row = Activator.CreateInstance(type);
                for (var i = 0; i < props.Length; i++)
                    props[i]?.SetValue(row, Conv.To(rd.GetValue(i), props[i].PropertyType));
                list.Add(row);
            }
        }
        finally { _gate.Release(); }
        return list;
    }

    async Task<NpgsqlCommand> CommandAsync(string sql, IReadOnlyList<object> args, CancellationToken ct)
    {
        if (_conn.State != ConnectionState.Open) await _conn.OpenAsync(ct);
        var cmd = new NpgsqlCommand(sql, _conn, (NpgsqlTransaction)_capTran?.DbTransaction);
        for (var i = 0; i < args.Count; i++) cmd.Parameters.AddWithValue("p" + i, Conv.ToDb(args[i]));
        return cmd;
    }
}

/// <summary>Creates the tables of entity classes and adds the columns they gained since.</summary>
public sealed class CodeFirstProvider
{
    readonly SqlSugarClient _db;
    internal CodeFirstProvider(SqlSugarClient db) => _db = db;

    public void InitTables(params Type[] entityTypes)
    {
        foreach (var t in entityTypes)
        {
            var m = Meta.Of(t);
            string Def(System.Reflection.PropertyInfo p) => $"{SqlSugarClient.Q(p.Name)} {Meta.SqlType(p.PropertyType)}" + (p == m.Key ? " PRIMARY KEY" : "");
            var table = SqlSugarClient.Q(m.Table);
            var sql = $"CREATE TABLE IF NOT EXISTS {table} ({string.Join(", ", m.Columns.Select(Def))});"
                + string.Concat(m.Columns.Where(p => p != m.Key).Select(p => $"ALTER TABLE {table} ADD COLUMN IF NOT EXISTS {Def(p)};"));
            _db.ExecuteAsync(sql, Array.Empty<object>(), default).GetAwaiter().GetResult();
        }
    }
}
