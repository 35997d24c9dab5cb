// Stand-in for the SqlSugar ORM (not served here): only the members this project calls; rows live in PostgreSQL through Npgsql, queries are evaluated in memory.
namespace SqlSugar;

/// <summary>SQL functions for query lambdas, run as plain C# over the loaded rows.</summary>
public static class SqlFunc
{
    /// <summary>Whole hours elapsed from a to b (negative when b is earlier).</summary>
    public static int SqlDateDiff(DateType type, DateTime a, DateTime b) => (int)Math.Floor((b - a).TotalHours);

    /// <summary>Same calendar day.</summary>
    public static bool DateIsSame(DateTime date1, DateTime date2) => date1.Date == date2.Date;

    /// <summary>LIKE '%value%'; false when either is null.</summary>
    public static bool Contains(string thisValue, string parameterValue) => thisValue != null && parameterValue != null && thisValue.Contains(parameterValue);

    /// <summary>field IN (array); the field is converted to the element type (an enum or int? against a List&lt;int&gt;).</summary>
    public static bool ContainsArray<T>(IEnumerable<T> thisValue, object inField) =>
        thisValue != null && inField != null && Conv.TryTo(inField, typeof(T), out var v) && thisValue.Contains((T)v);

    /// <summary>MAX over the group when used in a Select; otherwise the value itself.</summary>
    public static T AggregateMax<T>(T thisValue) => thisValue;

    /// <summary>SUM over the group when used in a Select; otherwise the value itself.</summary>
    public static T AggregateSum<T>(T thisValue) => thisValue;

    /// <summary>A correlated subquery over T's rows, usable inside a query's Select.</summary>
    public static Subqueryable<T> Subqueryable<T>() where T : class, new() =>
        new((ExecContext.Current ?? throw new InvalidOperationException("SqlFunc.Subqueryable is only usable inside a query lambda.")).Rows(typeof(T)).Cast<T>());
}

/// <summary>Rows of T filtered in memory; Sum gives null when no row is left (SQL SUM of nothing).</summary>
public sealed class Subqueryable<T> where T : class, new()
{
    readonly IEnumerable<T> _rows;
    internal Subqueryable(IEnumerable<T> rows) => _rows = rows;

    public Subqueryable<T> Where(Func<T, bool> expression) => new(_rows.Where(expression));

    public decimal? Sum(Func<T, decimal> expression)
    {
        var rows = _rows.ToList();
        return rows.Count == 0 ? null : rows.Sum(expression);
    }

    public decimal? Sum(Func<T, decimal?> expression)
    {
        var values = _rows.Select(expression).Where(v => v != null).ToList();
        return values.Count == 0 ? null : values.Sum();
    }
}
