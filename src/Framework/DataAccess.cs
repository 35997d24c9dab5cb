/*
 * Backs each entity type with a SqlSugar repository and adds query helpers for filtering, sorting
 * and paging. The insert and update methods all go through the AsInsertable and AsUpdateable
 * overloads that take entities. Those overloads pass each entity through Stamp, which fills the
 * audit fields from the injected IUserManager before SqlSugar sees them. DeleteAsync and the
 * parameterless AsUpdateable call the client directly and stamp nothing. The extensions chain onto
 * a SugarQueryable: filter with Where, order with OrderBuilder or InitializeDefaultOrderBy, then
 * page with ToPagedListAsync.
 */
using System.Linq.Expressions;
using RenneVik.Attributes;
using RenneVik.Authentification;
using RenneVik.Models;
using RenneVik.Request;
using SqlSugar;

namespace RenneVik.DataAccess.SqlSugar;

/// <summary>The rows of one entity type.</summary>
public interface ISqlSugarRepository<T> where T : class, IBaseId, new()
{
    SqlSugarClient DbContext { get; }
    SugarQueryable<T> Entities { get; }
    SugarQueryable<T> AsQueryable();
    Task<T> GetByIdAsync(object id, CancellationToken cancellationToken = default);
    Task<T> GetFirstAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default);
    Task<bool> IsAnyAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default);
    Task<bool> InsertAsync(T entity, CancellationToken cancellationToken = default);
    Task<bool> InsertRangeAsync(List<T> entities, CancellationToken cancellationToken = default);
    Task<T> InsertReturnEntityAsync(T entity, CancellationToken cancellationToken = default);
    Task<bool> UpdateAsync(T entity, CancellationToken cancellationToken = default);
    /// <summary>Updates each entity by its key; gives the number of rows updated.</summary>
    Task<int> UpdateRangeAsync(List<T> entities, CancellationToken cancellationToken = default);
    Task<bool> DeleteAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default);
    SugarUpdateable<T> AsUpdateable(T entity);
    SugarUpdateable<T> AsUpdateable(List<T> entities);
    SugarUpdateable<T> AsUpdateable();
    SugarInsertable<T> AsInsertable(T entity);
    SugarInsertable<T> AsInsertable(List<T> entities);
}

/// <summary>Fills the creator and modifier columns from the signed-in user.</summary>
public class SqlSugarRepository<T>(SqlSugarClient db, IUserManager user) : ISqlSugarRepository<T> where T : class, IBaseId, new()
{
    public SqlSugarClient DbContext => db;
    public SugarQueryable<T> Entities => AsQueryable();
    public SugarQueryable<T> AsQueryable() => db.Queryable<T>();

    public Task<T> GetByIdAsync(object id, CancellationToken cancellationToken = default)
    {
        // Convert.ToInt64 accepts any convertible id, so the string "42" and the int 42 both look
        // up row 42. A null id becomes 0, and a non-numeric string throws.
        var key = Convert.ToInt64(id);
        return db.Queryable<T>().FirstAsync(x => x.Id == key, cancellationToken);
    }

    public Task<T> GetFirstAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default) =>
        db.Queryable<T>().FirstAsync(where, cancellationToken);

    /// <summary>
    /// Counts every matching row and compares the count with zero, so the result is true when at
    /// least one row matches.
    /// </summary>
    public async Task<bool> IsAnyAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default) =>
        await db.Queryable<T>().Where(where).CountAsync(cancellationToken) > 0;

    /// <summary>
    /// Stamping happens inside AsInsertable; the result is true when at least one row was written.
    /// </summary>
    public async Task<bool> InsertAsync(T entity, CancellationToken cancellationToken = default) =>
        await AsInsertable(entity).ExecuteCommandAsync(cancellationToken) > 0;

    public async Task<bool> InsertRangeAsync(List<T> entities, CancellationToken cancellationToken = default) =>
        await AsInsertable(entities).ExecuteCommandAsync(cancellationToken) > 0;

    public async Task<T> InsertReturnEntityAsync(T entity, CancellationToken cancellationToken = default)
    {
        // The affected-row count is ignored and the same instance is returned. No generated key is
        // read back, so the entity keeps the Id it had before the call.
        await AsInsertable(entity).ExecuteCommandAsync(cancellationToken);
        return entity;
    }

    public async Task<bool> UpdateAsync(T entity, CancellationToken cancellationToken = default) =>
        await AsUpdateable(entity).ExecuteCommandAsync(cancellationToken) > 0;

    /// <summary>
    /// Returns the raw count rather than a bool, so a caller can compare it with entities.Count to
    /// detect missing rows.
    /// </summary>
    public Task<int> UpdateRangeAsync(List<T> entities, CancellationToken cancellationToken = default) =>
        AsUpdateable(entities).ExecuteCommandAsync(cancellationToken);

    public async Task<bool> DeleteAsync(Expression<Func<T, bool>> where, CancellationToken cancellationToken = default) =>
        await db.DeleteAsync(where, cancellationToken) > 0;

    /// <summary>
    /// Stamp changes the passed entity in place, so the caller's object shows the new modifier
    /// values even if the update is never executed.
    /// </summary>
    public SugarUpdateable<T> AsUpdateable(T entity) => db.Updateable(Stamp(entity, false));
    public SugarUpdateable<T> AsUpdateable(List<T> entities) => db.Updateable(entities.Select(e => Stamp(e, false)).ToList());
    /// <summary>
    /// No entity is passed, so nothing is stamped; modifier columns change only if the caller's
    /// SetColumns include them.
    /// </summary>
    public SugarUpdateable<T> AsUpdateable() => db.Updateable<T>();
    public SugarInsertable<T> AsInsertable(T entity) => db.Insertable(Stamp(entity, true));
    public SugarInsertable<T> AsInsertable(List<T> entities) => db.Insertable(entities.Select(e => Stamp(e, true)).ToList());

    /// <summary>
    /// Fills the audit fields through interface checks. Creator and creation time are set only on
    /// insert, and only while still at their default, so a value already set is kept: CreateBy 7
    /// stays 7, while CreateBy 0 becomes the user's id. Modifier fields are overwritten on every
    /// insert and update.
    /// </summary>
    private T Stamp(T entity, bool insert)
    {
        if (insert && entity is ICreateBy c && c.CreateBy == 0) c.CreateBy = user.UserId;
        // Uses DateTime.Now, the server's local time, not UTC.
        if (insert && entity is ICreateTime ct && ct.CreateTime == default) ct.CreateTime = DateTime.Now;
        if (entity is IModifyBy m) m.ModifyBy = user.UserId;
        if (entity is IModifyTime mt) mt.ModifyTime = DateTime.Now;
        return entity;
    }
}

/// <summary>Paging and sorting of queries.</summary>
public static class QueryableExtensions
{
    /// <summary>Sorts by the request's Sort property, else by orderBy (descending when isDESC).</summary>
    public static SugarQueryable<T> OrderBuilder<T>(this SugarQueryable<T> query, PageRequest request, string prefix = "", string orderBy = null, bool isDESC = false)
    {
        // Sort is used only when it names a public instance property of T, matched
        // case-insensitively. An unknown name falls back to orderBy and never reaches the SQL. The
        // name is used exactly as given, so "createtime" is passed on in lower case.
        var requested = request?.Sort != null && typeof(T).GetProperty(request.Sort, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance) != null;
        var field = requested ? request.Sort : orderBy;
        var desc = requested ? request.IsDesc : isDESC;
        // An empty field leaves the query unordered. The prefix qualifies the column, so prefix
        // "t.", field "Id" and desc true give "t.Id desc".
        return string.IsNullOrEmpty(field) ? query : query.OrderBy($"{prefix}{field} {(desc ? "desc" : "asc")}");
    }

    /// <summary>The given page of the query.</summary>
    public static async Task<IPagedList<T>> ToPagedListAsync<T>(this SugarQueryable<T> query, int page, int pageSize, CancellationToken cancellationToken = default)
    {
        // RefAsync carries the count out of the async paging call. It receives the number of all
        // rows matching the query, not just the rows on this page.
        RefAsync<int> total = 0;
        var items = await query.ToPageListAsync(page, pageSize, total, cancellationToken);
        return new PagedList<T> { Items = items, Page = page, PageSize = pageSize, Total = total };
    }

    /// <summary>The request's page of the query.</summary>
    public static Task<IPagedList<T>> ToPagedListAsync<T>(this SugarQueryable<T> query, PageRequest request, CancellationToken cancellationToken = default) =>
        query.ToPagedListAsync(request.Page, request.Size, cancellationToken);

    /// <summary>Sorts by the request's Sort property, else by Id descending.</summary>
    public static SugarQueryable<T> InitializeDefaultOrderBy<T>(this SugarQueryable<T> query, PageRequest request) => query.OrderBuilder(request, "", "Id", true);

    /// <summary>Keeps the rows that meet every condition.</summary>
    public static SugarQueryable<T> Where<T>(this SugarQueryable<T> query, List<Expression<Func<T, bool>>> conditions)
    {
        // Each call to Where adds its condition to the same queryable, so the conditions are
        // combined with AND and the discarded return values lose nothing.
        conditions.ForEach(c => query.Where(c));
        return query;
    }

    /// <summary>Keeps the rows whose columns equal the filter's non-null properties of the same name.</summary>
    public static SugarQueryable<T> Where<T>(this SugarQueryable<T> query, object filter)
    {
        // A single parameter is shared by every lambda built below.
        var row = Expression.Parameter(typeof(T), "t");
        foreach (var p in filter.GetType().GetProperties())
        {
            var value = p.GetValue(filter);
            // Property names are matched case-sensitively; filter properties that are null or have
            // no same-named property on T are skipped, so an all-null filter leaves the query
            // unchanged.
            var column = typeof(T).GetProperty(p.Name);
            if (value == null || column == null) continue;
            // Converts the value to the column's underlying type and then to the column type
            // itself. An int 5 compared with a long? column becomes (long?)5L; a value that cannot
            // be converted throws.
            var constant = Expression.Convert(Expression.Constant(Convert.ChangeType(value, Nullable.GetUnderlyingType(column.PropertyType) ?? column.PropertyType)), column.PropertyType);
            query.Where(Expression.Lambda<Func<T, bool>>(Expression.Equal(Expression.Property(row, column), constant), row));
        }
        return query;
    }

    /// <summary>The query without the global filters (this data access defines none).</summary>
    public static SugarQueryable<T> ClearFilter<T>(this SugarQueryable<T> query, bool clear) => query;

    /// <summary>The rows of the query; the flag asks for them without the global filters, which this data access does not have.</summary>
    public static Task<List<T>> ToListAsync<T>(this SugarQueryable<T> query, bool clearFilter, CancellationToken cancellationToken = default) =>
        query.ToListAsync(cancellationToken);

    /// <summary>Fills a computed property of each row from an expression over the row, so later filters and orders can use it.</summary>
    public static SugarQueryable<T> EntityProject<T, TValue>(this SugarQueryable<T> query, Expression<Func<T, TValue>> property, Expression<Func<T, TValue>> value)
    {
        // The property selector must be a plain member access such as x => x.Total; any other
        // shape fails these casts.
        var target = (System.Reflection.PropertyInfo)((MemberExpression)property.Body).Member;
        var set = typeof(QueryableExtensions).GetMethod(nameof(Project), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.MakeGenericMethod(typeof(T), typeof(TValue));
        var row = value.Parameters[0];
        // Builds row => Project(row, target, value body), so each selected row gets the computed
        // value written into the target property.
        return query.Select(Expression.Lambda<Func<T, T>>(Expression.Call(set, row, Expression.Constant(target), value.Body), row));
    }

    /// <summary>
    /// Sets the property by reflection and returns the same row, so the call fits inside a Select.
    /// </summary>
    private static T Project<T, TValue>(T row, System.Reflection.PropertyInfo target, TValue value)
    {
        target.SetValue(row, value);
        return row;
    }

    /// <summary>The request's page of the query, each row mapped to TResult.</summary>
    public static async Task<IPagedList<TResult>> ToPagedListAsync<TEntity, TResult>(this SugarQueryable<TEntity> query, PageRequest request, CancellationToken cancellationToken = default)
    {
        RefAsync<int> total = 0;
        // Select<TResult>() maps the result onto TResult's same-named members, and the paging call
        // fills total from the same query.
        var items = await query.Select<TResult>().ToPageListAsync(request.Page, request.Size, total, cancellationToken);
        return new PagedList<TResult> { Items = items, Page = request.Page, PageSize = request.Size, Total = total };
    }
}
