// Stand-in for the SqlSugar ORM (not served here): only the members this project calls; rows live in PostgreSQL through Npgsql, queries are evaluated in memory.
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar;

/// <summary>
/// The untyped state behind every queryable. A row is an object[] with one entity per joined table
/// (or the one projected value when _source is set); a lambda of k parameters is compiled into a
/// Func over that row, parameter i reading row[i].
/// </summary>
internal sealed class QueryCore
{
    readonly SqlSugarClient _db;
    QueryCore _source;                        // projected input: rows are its results
    List<Type> _types;                        // joined tables in join order, or the one projected type
    List<string> _aliases = new();            // parameter names of the last join lambda
    List<(Func<object[], bool> On, bool Left)> _joins = new();
    List<Func<object[], bool>> _filters = new();
    List<(Func<object[], object> Key, bool Desc)> _orders = new();
    Func<object[], object> _groupKey;
    Func<object[], List<object[]>, object> _selector;   // (first row, group or null) → result
    bool _aggregates;
    HashSet<Type> _subTables = new();         // tables read by SqlFunc.Subqueryable<T>() in lambdas
    internal bool Lock;                       // TranLock: the first table's rows are read FOR UPDATE (all of them, as filters run in memory)

    public QueryCore(SqlSugarClient db, Type table) { _db = db; _types = new() { table }; }
    QueryCore(SqlSugarClient db, QueryCore source, Type result) { _db = db; _source = source; _types = new() { result }; }

    public QueryCore Clone()
    {
        var c = (QueryCore)MemberwiseClone();
        c._types = new(_types); c._aliases = new(_aliases); c._joins = new(_joins);
        c._filters = new(_filters); c._orders = new(_orders); c._subTables = new(_subTables);
        return c;
    }

    public QueryCore Where(LambdaExpression where) { _filters.Add(Compile<bool>(where)); return this; }

    public QueryCore Order(LambdaExpression key, bool desc)
    {
        foreach (var part in Parts(key))   // new { a, b } orders by a, then b
            _orders.Add((Compile<object>(Expression.Lambda(part, key.Parameters)), desc));
        return this;
    }

    /// <summary>Orders by "Name [asc|desc], …", names of the first table's properties, ignoring unknown names.</summary>
    public QueryCore OrderBy(string fields)
    {
        foreach (var item in (fields ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var words = item.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var name = words[0].Split('.')[^1].Trim('"');
            var p = _types[0].GetProperties().FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (p != null) _orders.Add((r => p.GetValue(r[0]), words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase)));
        }
        return this;
    }

    public QueryCore GroupBy(LambdaExpression key) { _groupKey = Compile<object>(key); return this; }

    public QueryCore Join(Type table, LambdaExpression on, bool left)
    {
        var c = Clone();
        c._types.Add(table);
        c._aliases = on.Parameters.Select(p => p.Name).ToList();
        c._joins.Add((c.Compile<bool>(on), left));
        return c;
    }

    /// <summary>A queryable over the results of this one projected by the selector (grouped when GroupBy or aggregates ask for it).</summary>
    public QueryCore Select(Type result, LambdaExpression selector)
    {
        var src = Clone();
        var row = Expression.Parameter(typeof(object[]), "row");
        var group = Expression.Parameter(typeof(List<object[]>), "group");
        var rw = new Rewriter(src, row, group, selector.Parameters);
        var body = rw.Visit(selector.Body);
        src._selector = Expression.Lambda<Func<object[], List<object[]>, object>>(Box(body, typeof(object)), row, group).Compile();
        src._aggregates = rw.HasAggregate;
        return new QueryCore(_db, src, result);
    }

    /// <summary>
    /// Select&lt;TResult&gt;(): each settable property of the result takes the first column, searching the tables in
    /// join order, named like it, or (with joins) named it after a prefix "{Entity}", "{Entity}_" or "{alias}".
    /// </summary>
    public QueryCore AutoMap(Type result)
    {
        var map = new List<(PropertyInfo To, int Table, PropertyInfo From)>();
        foreach (var p in result.GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
        {
            for (var i = 0; i < _types.Count; i++)
            {
                var t = _types[i];
                var cols = Meta.Of(t).Columns;
                PropertyInfo Find(string prefix) => cols.FirstOrDefault(c => (prefix + c.Name).Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                var from = Find("") ?? (_types.Count == 1 ? null : Find(t.Name) ?? Find(t.Name + "_") ?? (i < _aliases.Count ? Find(_aliases[i]) : null));
                if (from != null) { map.Add((p, i, from)); break; }
            }
        }
        var src = Clone();
        src._selector = (row, _) =>
        {
            var o = Activator.CreateInstance(result);
            foreach (var (to, i, from) in map) to.SetValue(o, Conv.To(from.GetValue(row[i]), to.PropertyType));
            return o;
        };
        return new QueryCore(_db, src, result);
    }

    /// <summary>Select(expression, true): the members the expression sets, the others as Select&lt;TResult&gt;() maps them.</summary>
    public QueryCore AutoFill(Type result, LambdaExpression selector)
    {
        var (auto, set) = (AutoMap(result)._source._selector, Select(result, selector));
        var members = ((MemberInitExpression)selector.Body).Bindings.Select(b => (PropertyInfo)b.Member).ToList();
        var given = set._source._selector;
        set._source._selector = (row, group) =>
        {
            var (o, s) = (auto(row, group), given(row, group));
            foreach (var p in members) p.SetValue(o, p.GetValue(s));
            return o;
        };
        return set;
    }

    /// <summary>Compiles a lambda over the row array, with SQL-like null handling.</summary>
    public Func<object[], TR> Compile<TR>(LambdaExpression lambda)
    {
        var row = Expression.Parameter(typeof(object[]), "row");
        var body = new Rewriter(this, row, null, lambda.Parameters).Visit(lambda.Body);
        return Expression.Lambda<Func<object[], TR>>(Box(body, typeof(TR)), row).Compile();
    }

    /// <summary>Loads every table the query reads, then runs it and hands the results to finish, with the tables available to Subqueryable.</summary>
    public async Task<TR> ExecAsync<TR>(Func<List<object>, TR> finish, CancellationToken ct)
    {
        var ctx = new ExecContext(_db);
        foreach (var t in Tables().Distinct()) await ctx.LoadAsync(t, ct, Lock && t == _types[0]);
        var outer = ExecContext.Current;
        ExecContext.Current = ctx;
        try { return finish(Run(ctx)); }
        finally { ExecContext.Current = outer; }
    }

    IEnumerable<Type> Tables() => _subTables.Concat(_source?.Tables() ?? _types);

    List<object> Run(ExecContext ctx)
    {
        var rows = Rows(ctx);
        if (_selector == null) return rows.Select(r => r[0]).ToList();
        var groups = _groupKey != null ? rows.GroupBy(_groupKey).Select(g => g.ToList()).ToList()
            : _aggregates ? new List<List<object[]>> { rows } : null;
        if (groups == null) return rows.Select(r => _selector(r, null)).ToList();
        return groups.Select(g => _selector(g.Count > 0 ? g[0] : _types.Select(NewRow).ToArray(), g)).ToList();
    }

    List<object[]> Rows(ExecContext ctx)
    {
        var rows = _source != null
            ? _source.Run(ctx).Select(x => new[] { x })
            : ctx.Rows(_types[0]).Select(x => new[] { x });
        for (var j = 0; j < _joins.Count; j++) rows = JoinRows(rows.ToList(), ctx.Rows(_types[j + 1]), _joins[j], _types[j + 1]);
        rows = rows.Where(r => _filters.All(f => f(r)));
        IOrderedEnumerable<object[]> sorted = null;
        foreach (var (key, desc) in _orders)
            sorted = sorted == null
                ? (desc ? rows.OrderByDescending(key, Cmp) : rows.OrderBy(key, Cmp))
                : (desc ? sorted.ThenByDescending(key, Cmp) : sorted.ThenBy(key, Cmp));
        return (sorted ?? rows).ToList();
    }

    /// <summary>A default-constructed row value (0/null members): a LeftJoin miss, or the row of an empty aggregate.</summary>
    static object NewRow(Type t) => t.IsValueType || t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : null;

    static IEnumerable<object[]> JoinRows(List<object[]> left, List<object> right, (Func<object[], bool> On, bool Left) join, Type type)
    {
        foreach (var l in left)
        {
            var buf = new object[l.Length + 1];
            l.CopyTo(buf, 0);
            var hit = false;
            foreach (var r in right)
            {
                buf[^1] = r;
                if (join.On(buf)) { hit = true; yield return (object[])buf.Clone(); }
            }
            if (!hit && join.Left) { buf[^1] = NewRow(type); yield return buf; }
        }
    }

    /// <summary>Ordering of column values: nulls first, strings ordinal.</summary>
    internal static readonly Comparer<object> Cmp = Comparer<object>.Create((a, b) =>
        a is string x && b is string y ? string.CompareOrdinal(x, y) : Comparer<object>.Default.Compare(a, b));

    static Expression StripConvert(Expression e) => e is UnaryExpression { NodeType: ExpressionType.Convert } u ? u.Operand : e;
    static Expression Box(Expression e, Type t) => e.Type == t ? e : Expression.Convert(e, t);

    /// <summary>The member names of `x => x.A` or `x => new { x.A, x.B }`.</summary>
    internal static IEnumerable<string> MemberNames(LambdaExpression lambda) =>
        Parts(lambda).Select(StripConvert).OfType<MemberExpression>().Select(m => m.Member.Name);

    /// <summary>The parts of `x => a` (one) or `x => new { a, b }` (each member).</summary>
    static IEnumerable<Expression> Parts(LambdaExpression lambda) =>
        StripConvert(lambda.Body) is NewExpression ne ? ne.Arguments : new[] { StripConvert(lambda.Body) };

    /// <summary>
    /// Rewrites a lambda body: lambda parameter i becomes (Ti)row[i]; string methods on values read from rows
    /// give false/null for a null receiver or null Contains/StartsWith/EndsWith argument; Nullable.Value of a
    /// row value gives its default when null; SqlFunc.AggregateMax/Sum over the group when a group is given.
    /// </summary>
    sealed class Rewriter : ExpressionVisitor
    {
        static readonly string[] NullArgFalse = { "Contains", "StartsWith", "EndsWith" };
        readonly QueryCore _q;
        readonly ParameterExpression _row, _group;
        readonly IList<ParameterExpression> _params;
        public bool HasAggregate;

        public Rewriter(QueryCore q, ParameterExpression row, ParameterExpression group, IList<ParameterExpression> parameters)
        { _q = q; _row = row; _group = group; _params = parameters; }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            var i = _params.IndexOf(node);
            return i < 0 ? node : Expression.Convert(Expression.ArrayIndex(_row, Expression.Constant(i)), node.Type);
        }

        protected override Expression VisitMember(MemberExpression node)
        {
            var e = base.VisitMember(node);
            return e is MemberExpression { Member.Name: "Value", Expression: { } target } && Nullable.GetUnderlyingType(target.Type) != null && UsesRow(target)
                ? Expression.Call(target, "GetValueOrDefault", null)
                : e;
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            var m = node.Method;
            if (m.DeclaringType == typeof(SqlFunc))
            {
                if (_group != null && m.Name is nameof(SqlFunc.AggregateMax) or nameof(SqlFunc.AggregateSum))
                {
                    HasAggregate = true;
                    var r = Expression.Parameter(typeof(object[]), "r");
                    var arg = new Rewriter(_q, r, null, _params).Visit(node.Arguments[0]);
                    var t = m.GetGenericArguments()[0];
                    var agg = typeof(Aggregates).GetMethod(m.Name, BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(t);
                    return Expression.Call(agg, _group, Expression.Lambda(typeof(Func<,>).MakeGenericType(typeof(object[]), t), arg, r));
                }
                if (m.Name == nameof(SqlFunc.Subqueryable)) _q._subTables.Add(m.GetGenericArguments()[0]);
            }
            var call = (MethodCallExpression)base.VisitMethodCall(node);
            if (call.Object?.Type != typeof(string) || !UsesRow(call.Object)) return call;
            var recv = Expression.Variable(typeof(string), "s");
            var args = call.Arguments.Select(a => Expression.Variable(a.Type)).ToList();
            Expression isNull = Expression.Equal(recv, Expression.Constant(null, typeof(string)));
            if (NullArgFalse.Contains(m.Name) && args.Count > 0 && args[0].Type == typeof(string))
                isNull = Expression.OrElse(isNull, Expression.Equal(args[0], Expression.Constant(null, typeof(string))));
            var steps = new List<Expression> { Expression.Assign(recv, call.Object) };
            steps.AddRange(args.Select((a, i) => Expression.Assign(a, call.Arguments[i])));
            steps.Add(Expression.Condition(isNull, Expression.Default(call.Type), Expression.Call(recv, m, args)));
            return Expression.Block(call.Type, args.Prepend(recv), steps);
        }

        /// <summary>Whether the value depends on the lambda's parameters (a row), not only on captured values.</summary>
        static bool UsesRow(Expression e)
        {
            var finder = new ParameterFinder();
            finder.Visit(e);
            return finder.Found;
        }

        sealed class ParameterFinder : ExpressionVisitor
        {
            public bool Found;
            protected override Expression VisitParameter(ParameterExpression node) { Found = true; return node; }
        }
    }

    /// <summary>SqlFunc aggregates evaluated over a group's rows.</summary>
    static class Aggregates
    {
        internal static T AggregateMax<T>(List<object[]> group, Func<object[], T> value) =>
            group.Select(value).Where(v => v != null).OrderByDescending(v => (object)v, Cmp).FirstOrDefault();

        internal static T AggregateSum<T>(List<object[]> group, Func<object[], T> value)
        {
            var values = group.Select(value).Where(v => v != null).ToList();
            return values.Count == 0 ? default : (T)Conv.To(values.Sum(v => Convert.ToDecimal(v)), typeof(T));
        }
    }
}

/// <summary>The tables loaded for one query execution; current while it runs, so SqlFunc.Subqueryable can read them.</summary>
internal sealed class ExecContext
{
    [ThreadStatic] internal static ExecContext Current;
    readonly SqlSugarClient _db;
    readonly Dictionary<Type, List<object>> _tables = new();

    public ExecContext(SqlSugarClient db) => _db = db;

    public async Task LoadAsync(Type t, CancellationToken ct, bool forUpdate = false)
    {
        if (!_tables.ContainsKey(t)) _tables[t] = await _db.LoadAsync(t, ct, forUpdate);
    }

    public List<object> Rows(Type t) =>
        _tables.TryGetValue(t, out var rows) ? rows : _tables[t] = _db.LoadAsync(t, default).GetAwaiter().GetResult();
}
