/*
 * Reads and writes order status change records in the StatusChangeLogs table through a SqlSugar
 * repository. The two query methods that lack NonAction are also published as POST endpoints.
 * AddStatusChangeLogs and AddBachStatusChangeLogs treat OrderId, Status and SourceType together as
 * a key: a matching row only has its MessageStr rewritten, and an unmatched entry is inserted,
 * unless ischange forces an insert. Most writers take CreateName from the current user, but
 * CreateAsync takes it from the request and fixes SourceType at 2. AddAsync logs a transition as
 * "text: old -> new" and keeps the old value when the new one is null; for example, text "x", old
 * 2 and new null gives Status 2 and "x: 2 -> 2".
 */
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Enums;

namespace RenneVik.CBP.Service;

/// <summary>
///     需求表Order服务类
/// </summary>
[Description("需求表Order服务类")]
[DisplayName("需求表Order服务类")]
[ApiDescriptionSettings("CBP", Module = "cbp")]
public class StatusChangeLogsService : IStatusChangeLogsService, IDynamicApiController, ITransient
{
    private readonly IServiceProvider _provider;
    /// <summary>
    /// All reads and writes in this class go through this repository for the StatusChangeLogs
    /// entity.
    /// </summary>
    private readonly ISqlSugarRepository<StatusChangeLogs> _repository;
    /// <summary>
    /// Supplies RealName, which most insert paths stamp into CreateName.
    /// </summary>
    private readonly IUserManager _userManager;

    /// <summary>
    ///     构造函数
    /// </summary>
    /// <param name="provider">服务提供器</param>
    /// <param name="repository">仓储接口</param>
    public StatusChangeLogsService(IServiceProvider provider, ISqlSugarRepository<StatusChangeLogs> repository, IUserManager userManager)
    {
        _userManager = userManager;
        _provider = provider;
        _repository = repository;
    }

    /// <summary>
    /// 获取指定订单状态变更列表🔖
    /// </summary>
    /// <param name="request">查询参数</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns></returns>
    /// <exception cref="AppFriendlyException"></exception>
    [DisplayName("获取指定订单状态变更列表🔖")]
    [ApiDescriptionSettings(Name = "ListByOrderId")]
    [HttpPost]
    public virtual async Task<IEnumerable<StatusChangeLogsResponse>> GetListByOrderIdAsync(ValueText<long,int> request, CancellationToken cancellationToken = default)
    {
        // A missing request or an id of zero or less fails with ErrorCode D1000 before any query
        // runs. Text carries the source type on to GetListAsync.
        if (!request.HasVal() || request.Value <= 0) throw Oops.Oh(ErrorCode.D1000);
        // The single id is wrapped in a one-element collection so that the shared list query can
        // be reused.
        return await GetListAsync([request.Value], request.Text, cancellationToken);
    }

    /// <summary>
    ///     获取需求表状态变更列表
    /// </summary>
    /// <param name="orderIds">订单ID</param>
    /// <param name="SourceType">来源类型 1移动端 2PC</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取需求表状态变更列表")]
    [ApiDescriptionSettings(Name = "List")]
    [HttpPost]
    public virtual async Task<IEnumerable<StatusChangeLogsResponse>> GetListAsync(IEnumerable<long> orderIds, int SourceType = 1, CancellationToken cancellationToken = default)
    {
        // The query joins each log to its order and keeps only logs with the requested SourceType
        // whose order id is in the list. For source type 1, a log is kept only when its Status
        // equals the order's current Status; if that status is 1, the order's TaskStatus must also
        // be 1 or less. For example, an order in status 3 with logs in statuses 1, 2 and 3 returns
        // only the status-3 log. Other source types return every matching log.
        return await _repository
            .AsQueryable()
            .LeftJoin<Orders>((t, o) => t.OrderId == o.Id)
            .Where((t, o) => t.SourceType == SourceType && SqlFunc.ContainsArray(orderIds, t.OrderId) && (t.SourceType != 1 || (t.Status == o.Status && (t.Status != 1 || (o.Status == 1 && o.TaskStatus <= 1)))))
            .Select<StatusChangeLogsResponse>()
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 插入数据
    /// </summary>
    /// <param name="request"></param>
    /// <param name="ischange">如果存在登录的是否变更数据</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<bool> AddStatusChangeLogs(SetStatusChangeRequest request,bool ischange=false, CancellationToken cancellationToken = default)
    {
        // The method returns false unless the insert or update below reports success.
        var result = false;
        //修改时检查是否有当前这个状态的数据存在
        var data = await _repository.AsQueryable().Where(t => t.OrderId == request.Id && t.Status == request.Status&&t.SourceType==request.SourceType)?.FirstAsync(cancellationToken);
        // When ischange is true, a new row is inserted even if a row with the same order, status
        // and source type already exists, so that key can hold several rows.
        if (ischange) //对于排序可以变更状态信息
        {
            // The insert reports success through the repository's boolean result.
            result = await _repository.InsertAsync(new StatusChangeLogs
            {
                OrderId = request.Id,
                Status = request.Status,
                StatusName = request.StatusName,
                MessageStr = request.MessageStr,
                SourceType = request.SourceType,
                CreateName = _userManager.RealName 
            }, cancellationToken);
        }
        else if (data.HasVal()) //如果有数据那么只做修改
        {
            // An existing row keeps its status, name and creator; only the message text is
            // replaced.
            data!.MessageStr = request.MessageStr;
            // UpdateColumns limits the update to MessageStr. The result is true only when at least
            // one row was affected.
            result = await _repository.AsUpdateable(data).UpdateColumns(t => new
            {
                t.MessageStr
            }).IgnoreColumns(ignoreAllNullColumns: true, ignoreAllDefaultValue: false).ExecuteCommandAsync(cancellationToken) > 0;
        }
        else
        {
            // No row matches the key, so a new row is created with the current user as its
            // creator.
            result = await _repository.InsertAsync(new StatusChangeLogs
            {
                OrderId = request.Id,
                Status = request.Status,
                StatusName = request.StatusName,
                MessageStr = request.MessageStr,
                SourceType = request.SourceType,
                CreateName = _userManager.RealName
            }, cancellationToken);
        }

        // The result reflects whichever branch ran: an insert result or an update that affected
        // rows.
        return result;
    }

    /// <summary>
    /// 批量添加
    /// </summary>
    /// <param name="request">数据对象</param>
    /// <param name="ischange">如果存在登录的是否变更数据</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<bool> AddBachStatusChangeLogs(IEnumerable<SetStatusChangeRequest> request, bool ischange = false, CancellationToken cancellationToken = default)
    {
        // An empty input counts as success and never reaches the database.
        if (request.Count() == 0) return true;

        // Every incoming item is converted up front, with the current user's RealName as
        // CreateName. The update path then uses these entities only for matching and for their
        // message text.
        var items = request.Select(item => new StatusChangeLogs
        {
            OrderId = item.Id,
            Status = item.Status,
            StatusName = item.StatusName,
            MessageStr = item.MessageStr,
            SourceType = item.SourceType,
            CreateName = _userManager.RealName
        }).ToList();

        if (ischange)
        {
            // With ischange set, every item is inserted, even where a row with the same key
            // already exists.
            return await _repository.InsertRangeAsync(items, cancellationToken);//对于排序状态可以变更状态信息
        }
        else
        {
            // All existing logs for the requested orders are loaded in one query, so the key
            // matching below runs in memory.
            var orderids = request.Select(t => t.Id).ToList();
            //如果有订单数据需要修改; 否则添加数据
            var data  = await _repository.AsQueryable().Where(t => orderids.Contains(t.OrderId)).ToListAsync(cancellationToken);
           
            // This list collects existing rows whose MessageStr will be updated.
            var updateorder = new List<StatusChangeLogs>();
            // This list collects the new entities that have no stored match and will be inserted.
            var resultlist= new List<StatusChangeLogs>();
            foreach (var item in items)
            {
                // An item matches a stored row when OrderId, Status and SourceType are all equal,
                // which is the same key used in AddStatusChangeLogs.
                var l = data.Where(t => t.OrderId == item.OrderId&&t.Status==item.Status&&t.SourceType==item.SourceType);
                if (l!=null&&l.Any()) 
                {
                    // If several stored rows share the key, only the first one is updated. If two
                    // incoming items match the same stored row, that row is added twice and ends
                    // up with the later item's message.
                    var first = l.First();
                    first.MessageStr = item.MessageStr; //修改状态说明信息
                    updateorder.Add(first);
                }
                else resultlist.Add(item); //添加数据
            }

            // When both an insert and an update run, the update's outcome overwrites the insert's.
            // For example, a successful insert followed by an update that affects 0 rows returns
            // false.
            bool result = false;
            if (resultlist.Count>0) result= await _repository.InsertRangeAsync(resultlist, cancellationToken);
            // As in the single-item method, only MessageStr is written back for the matched rows.
            if (updateorder.Count > 0) result=await _repository.AsUpdateable(updateorder).UpdateColumns(t => new { t.MessageStr }).IgnoreColumns(ignoreAllNullColumns: true, ignoreAllDefaultValue: false).ExecuteCommandAsync(cancellationToken) > 0;
            return result;
        }
    }

    /// <summary>
    /// 写入月度呈报的订单记录
    /// </summary>
    [NonAction]
    public async Task<bool> CreateAsync(CreateStatusChangeLogs request, CancellationToken cancellationToken = default) =>
        await _repository.InsertAsync(new StatusChangeLogs
        {
            OrderId = request.OrderId,
            Status = request.OrderTableState,
            StatusName = request.Title,
            MessageStr = request.Remake,
            CreateName = request.UserName,
            CreateBy = request.UserId,
            SourceType = 2
        }, cancellationToken);

    /// <summary>
    /// 获取订单的指定标题（逗号分隔）的变更记录
    /// </summary>
    [NonAction]
    public async Task<IEnumerable<StatusChangeLogsResponse>> GetChangeRecord(List<long> orderIds, string titles, CancellationToken cancellationToken = default)
    {
        // Titles are split on commas and empty entries are dropped, so "a,,b" gives ["a", "b"].
        // Spaces are not trimmed, so "a, b" gives "a" and " b".
        var names = titles.Split(',', StringSplitOptions.RemoveEmptyEntries);
        // Only rows whose StatusName exactly equals one of the split titles are returned, newest
        // first by CreateTime, across all source types.
        return await _repository.AsQueryable().Where(t => orderIds.Contains(t.OrderId) && names.Contains(t.StatusName))
            .OrderByDescending(t => t.CreateTime).Select<StatusChangeLogsResponse>().ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 记录订单状态由旧值变为新值（新值为空时状态不变）
    /// </summary>
    [NonAction]
    public async Task<bool> AddAsync(long orderId, StatusCategoryEnum category, int oldState, int? newState, string text, CancellationToken cancellationToken = default) =>
        await _repository.InsertAsync(new StatusChangeLogs
        {
            OrderId = orderId,
            Status = newState ?? oldState,
            StatusName = text,
            MessageStr = $"{text}: {oldState} -> {newState ?? oldState}",
            CreateName = _userManager.RealName,
            SourceType = (int)category
        }, cancellationToken);
}
