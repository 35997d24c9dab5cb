// Stand-in for the SqlSugar ORM (not served here): only the members this project calls; rows live in PostgreSQL through Npgsql, queries are evaluated in memory.
using System.Linq.Expressions;

namespace SqlSugar;

/// <summary>A query over one table, or over the results of a Select. Chained calls change and return this same queryable.</summary>
public class SugarQueryable<T>
{
    internal readonly QueryCore Core;
    internal SugarQueryable(QueryCore core) => Core = core;

    public SugarQueryable<T> Where(Expression<Func<T, bool>> expression) { Core.Where(expression); return this; }
    public SugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression) => isWhere ? Where(expression) : this;
    public SugarQueryable<T> OrderBy(string orderByFields) { Core.OrderBy(orderByFields); return this; }
    public SugarQueryable<T> OrderByDescending(Expression<Func<T, object>> expression) { Core.Order(expression, true); return this; }
    public SugarQueryable<T> GroupBy(Expression<Func<T, object>> expression) { Core.GroupBy(expression); return this; }
    /// <summary>
    /// Returns the queryable unchanged, so no filter is removed here, unlike SqlSugar, whose
    /// ClearFilter takes the configured global query filters off this query.
    /// </summary>
    public SugarQueryable<T> ClearFilter() => this;
    /// <summary>Locks the rows read until the transaction ends, so a read-modify-write is not interleaved.</summary>
    public SugarQueryable<T> TranLock() { Core.Lock = true; return this; }

    public SugarQueryable<T, T2> InnerJoin<T2>(Expression<Func<T, T2, bool>> joinExpression) where T2 : class, new() => new(Core.Join(typeof(T2), joinExpression, false));
    public SugarQueryable<T, T2> LeftJoin<T2>(Expression<Func<T, T2, bool>> joinExpression) where T2 : class, new() => new(Core.Join(typeof(T2), joinExpression, true));

    public SugarQueryable<TResult> Select<TResult>() => new(Core.AutoMap(typeof(TResult)));
    public SugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression) => new(Core.Select(typeof(TResult), expression));

    public Task<T> FirstAsync(CancellationToken ct = default) => Core.ExecAsync(l => l.Count > 0 ? (T)l[0] : default, ct);
    public Task<T> FirstAsync(Expression<Func<T, bool>> expression, CancellationToken ct) => new SugarQueryable<T>(Core.Clone()).Where(expression).FirstAsync(ct);
    public T First(Expression<Func<T, bool>> expression) => FirstAsync(expression, default).GetAwaiter().GetResult();
    public Task<List<T>> ToListAsync(CancellationToken ct = default) => Core.ExecAsync(l => l.Cast<T>().ToList(), ct);
    public List<T> ToList() => ToListAsync().GetAwaiter().GetResult();
    public Task<int> CountAsync(CancellationToken ct = default) => Core.ExecAsync(l => l.Count, ct);
    public Task<int> CountAsync(Expression<Func<T, bool>> expression) => new SugarQueryable<T>(Core.Clone()).Where(expression).CountAsync();

    /// <summary>Sum over the results; 0 when there are none.</summary>
    public Task<decimal> SumAsync(Expression<Func<T, decimal>> expression)
    {
        var value = Core.Compile<decimal>(expression);
        return Core.ExecAsync(l => l.Sum(x => value(new[] { x })), default);
    }

    /// <summary>One 1-based page of the results; total receives the unpaged count.</summary>
    public Task<List<T>> ToPageListAsync(int pageNumber, int pageSize, RefAsync<int> total, CancellationToken ct = default) =>
        Core.ExecAsync(l =>
        {
            total.Value = l.Count;
            return l.Skip((Math.Max(pageNumber, 1) - 1) * pageSize).Take(pageSize).Cast<T>().ToList();
        }, ct);
}

/// <summary>Two joined tables. Lambdas may take fewer parameters than there are tables (the first ones).</summary>
public class SugarQueryable<T, T2>
{
    internal readonly QueryCore Core;
    internal SugarQueryable(QueryCore core) => Core = core;

    public SugarQueryable<T, T2> Where(Expression<Func<T, bool>> expression) { Core.Where(expression); return this; }
    public SugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression) { Core.Where(expression); return this; }
    public SugarQueryable<T, T2> WhereIF(bool isWhere, Expression<Func<T, bool>> expression) => isWhere ? Where(expression) : this;
    public SugarQueryable<T, T2> WhereIF(bool isWhere, Expression<Func<T, T2, bool>> expression) => isWhere ? Where(expression) : this;
    public SugarQueryable<T, T2> OrderByDescending(Expression<Func<T, object>> expression) { Core.Order(expression, true); return this; }
    public SugarQueryable<T, T2> GroupBy(Expression<Func<T, T2, object>> expression) { Core.GroupBy(expression); return this; }
    public SugarQueryable<T, T2> ClearFilter() => this;

    public SugarQueryable<T, T2, T3> InnerJoin<T3>(Expression<Func<T, T2, T3, bool>> joinExpression) where T3 : class, new() => new(Core.Join(typeof(T3), joinExpression, false));
    public SugarQueryable<T, T2, T3> LeftJoin<T3>(Expression<Func<T, T2, T3, bool>> joinExpression) where T3 : class, new() => new(Core.Join(typeof(T3), joinExpression, true));

    public SugarQueryable<TResult> Select<TResult>() => new(Core.AutoMap(typeof(TResult)));
    public SugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression) => new(Core.Select(typeof(TResult), expression));
}

public class SugarQueryable<T, T2, T3>
{
    internal readonly QueryCore Core;
    internal SugarQueryable(QueryCore core) => Core = core;

    public SugarQueryable<T, T2, T3> Where(Expression<Func<T, bool>> expression) { Core.Where(expression); return this; }
    public SugarQueryable<T, T2, T3> Where(Expression<Func<T, T2, bool>> expression) { Core.Where(expression); return this; }
    public SugarQueryable<T, T2, T3> Where(Expression<Func<T, T2, T3, bool>> expression) { Core.Where(expression); return this; }
    public SugarQueryable<T, T2, T3> WhereIF(bool isWhere, Expression<Func<T, bool>> expression) => isWhere ? Where(expression) : this;
    public SugarQueryable<T, T2, T3> OrderByDescending(Expression<Func<T, T2, T3, object>> expression) { Core.Order(expression, true); return this; }
    public SugarQueryable<T, T2, T3> ClearFilter() => this;

    public SugarQueryable<T, T2, T3, T4> InnerJoin<T4>(Expression<Func<T, T2, T3, T4, bool>> joinExpression) where T4 : class, new() => new(Core.Join(typeof(T4), joinExpression, false));
    public SugarQueryable<T, T2, T3, T4> LeftJoin<T4>(Expression<Func<T, T2, T3, T4, bool>> joinExpression) where T4 : class, new() => new(Core.Join(typeof(T4), joinExpression, true));

    public SugarQueryable<TResult> Select<TResult>() => new(Core.AutoMap(typeof(TResult)));
    public SugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, TResult>> expression) => new(Core.Select(typeof(TResult), expression));
    public SugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, TResult>> expression, bool isAutoFill) => new(isAutoFill ? Core.AutoFill(typeof(TResult), expression) : Core.Select(typeof(TResult), expression));
}

public class SugarQueryable<T, T2, T3, T4>
{
    internal readonly QueryCore Core;
    internal SugarQueryable(QueryCore core) => Core = core;

    public SugarQueryable<T, T2, T3, T4> Where(Expression<Func<T, bool>> expression) { Core.Where(expression); return this; }
    public SugarQueryable<T, T2, T3, T4> Where(Expression<Func<T, T2, T3, T4, bool>> expression) { Core.Where(expression); return this; }
    public SugarQueryable<T, T2, T3, T4> WhereIF(bool isWhere, Expression<Func<T, T2, bool>> expression) { if (isWhere) Core.Where(expression); return this; }
    public SugarQueryable<T, T2, T3, T4> WhereIF(bool isWhere, Expression<Func<T, T2, T3, T4, bool>> expression) => isWhere ? Where(expression) : this;
    public SugarQueryable<T, T2, T3, T4> OrderByDescending(Expression<Func<T, T2, T3, T4, object>> expression) { Core.Order(expression, true); return this; }
    public SugarQueryable<T, T2, T3, T4> ClearFilter() => this;

    public SugarQueryable<T, T2, T3, T4, T5> LeftJoin<T5>(Expression<Func<T, T2, T3, T4, T5, bool>> joinExpression) where T5 : class, new() => new(Core.Join(typeof(T5), joinExpression, true));

    public SugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, T4, TResult>> expression) => new(Core.Select(typeof(TResult), expression));
}

public class SugarQueryable<T, T2, T3, T4, T5>
{
    internal readonly QueryCore Core;
    internal SugarQueryable(QueryCore core) => Core = core;

    public SugarQueryable<T, T2, T3, T4, T5> Where(Expression<Func<T, bool>> expression) { Core.Where(expression); return this; }
    public SugarQueryable<T, T2, T3, T4, T5> Where(Expression<Func<T, T2, T3, T4, T5, bool>> expression) { Core.Where(expression); return this; }
    public SugarQueryable<T, T2, T3, T4, T5> WhereIF(bool isWhere, Expression<Func<T, bool>> expression) => isWhere ? Where(expression) : this;
    public SugarQueryable<T, T2, T3, T4, T5> WhereIF(bool isWhere, Expression<Func<T, T2, T3, bool>> expression) { if (isWhere) Core.Where(expression); return this; }
    public SugarQueryable<T, T2, T3, T4, T5> OrderByDescending(Expression<Func<T, object>> expression) { Core.Order(expression, true); return this; }
    public SugarQueryable<T, T2, T3, T4, T5> ClearFilter() => this;

    public SugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, T3, T4, T5, TResult>> expression) => new(Core.Select(typeof(TResult), expression));
}
