/*
 * Serves transfer-log records as a Furion dynamic API over SqlSugar repositories for transfer
 * logs, schedules and ship lots. The two set endpoints treat each request batch as quantities
 * moved out of the first item's schedule. They check the batch total against what that schedule
 * still has, insert one log per item and insert one new transfer-status schedule per item, copied
 * from a target schedule and linked back through SourceId. They then add the total to the source
 * schedule's ConvertingNumber. SetTransferProductionAsync also changes the source status and
 * writes status-change logs. SyncAsync sends sync messages to delete, update or add and publishes
 * successful results.
 */
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using System.ComponentModel;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Enums;
using RenneVik.Request;
using RenneVik.Response;
using RenneVik.Service;

namespace RenneVik.CBP.Service;

/// <summary>
/// TransferLog服务类（转产记录）
/// </summary>
/// <remarks>
/// 构造函数
/// </remarks>
[Description("TransferLog服务类（转产记录）")]
[DisplayName("TransferLog服务类（转产记录）")]
[ApiDescriptionSettings("CBP", Module = "cbp")]
public class TransferLogService(
    IServiceProvider provider,
    ISqlSugarRepository<Scheduling> schedulingRepository,
    ISqlSugarRepository<ShipLotsTable> shipLotsTableRepository,
    ISqlSugarRepository<ProductionBatch> productionBatchRepository,
    IUserManager userManager,
    ISqlSugarRepository<TransferLog> repository) : ITransferLogService
{
    /// <summary>
    /// Kept to resolve the workshop and status-log services only when SetTransferProductionAsync
    /// needs them, rather than injecting them here.
    /// </summary>
    private readonly IServiceProvider _provider = provider;
    private readonly ISqlSugarRepository<TransferLog> _repository = repository;
    private readonly ISqlSugarRepository<Scheduling> _schedulingRepository = schedulingRepository;
    private readonly ISqlSugarRepository<ShipLotsTable> _shipLotsTableRepository = shipLotsTableRepository;
    private readonly ISqlSugarRepository<ProductionBatch> _productionBatchRepository = productionBatchRepository;
    private readonly IUserManager _userManager = userManager;

    /// <summary>
    /// 获取TransferLog分页列表
    /// </summary>
    /// <param name="request">请求参数</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取TransferLog分页列表")]
    [ApiDescriptionSettings(Name = "page")]
    [HttpPost]
    public virtual async Task<IPagedList<TransferLogItemResponse>> PageAsync(PageTransferLogRequest request, CancellationToken cancellationToken = default)
    {
        // Ordering comes from the request through OrderBuilder, and the paging extension maps each
        // entity to the item response.
        return await _repository.AsQueryable()
               .OrderBuilder(request)
               .ToPagedListAsync<TransferLog, TransferLogItemResponse>(request, cancellationToken);
    }


    /// <summary>
    /// 获取TransferLog列表
    /// </summary>
    /// <param name="request">请求参数</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取TransferLog列表")]
    [ApiDescriptionSettings(Name = "list")]
    [HttpPost]
    public virtual async Task<IEnumerable<TransferLogItemResponse>> GetListAsync(ListTransferLogRequest request, CancellationToken cancellationToken = default)
    {
        // The query has no filter, so every transfer log is returned, newest modification first.
        return await _repository.AsQueryable().OrderByDescending(x => x.ModifyTime).Select<TransferLogItemResponse>().ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 获取单条TransferLog对象实例
    /// </summary>
    /// <param name="request">请求参数</param>
    /// <param name="cancellationToken"></param>
    [HttpGet]
    [DisplayName("获取单条TransferLog对象实例")]
    [ApiDescriptionSettings(Name = "Get")]
    public virtual async Task<TransferLogResponse> GetAsync([FromQuery] KeyTransferLogRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null) throw Oops.Oh(ErrorCode.Warn001);
        // Looks up a single log by the requested Id and maps it straight to the detail response in
        // the query.
        return await _repository.AsQueryable().Where(x => x.Id == request.Id).Select<TransferLogResponse>().FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 设置TransferLog
    /// </summary>
    /// <param name="requestList"></param>
    /// <param name="cancellationToken"></param>
    [HttpPost]
    [DisplayName("设置TransferLog")]
    [ApiDescriptionSettings(Name = "SetTransferProduction")]
    [UnitOfWork]
    public virtual async Task<bool> SetTransferProductionAsync(List<SetTransferLogRequest> requestList, CancellationToken cancellationToken = default)
    {
        if (!requestList.HasVal()) throw Oops.Oh(ErrorCode.Warn001);
        foreach (var requestItem in requestList)
        {
            // Every item needs a positive Id and Number before any data is read, so one bad item
            // rejects the whole batch and nothing is written.
            if (requestItem.Id<= 0 || requestItem.Number <= 0)
            {
                throw Oops.Bah(ErrorCode.D5001.SetErrorMessage("ID参数或生产数量异常"));
            }
        }
        bool result = false;
        var TransferOut = requestList.FirstOrDefault()?.TransferOut;
        // 当前生产单数量
        var _tranferId = requestList.FirstOrDefault()?.Id;
        // The batch is checked as a whole, so items of 50 and 30 give 80. Every item is assumed to
        // come from the same source schedule as the first one.
        var ConvertingNumber = requestList.Sum(t => t.Number);
        // Filters on the primary key, so this is the source schedule's own Number. The next query
        // subtracts only ship lots whose Status is 4.
        decimal _tranferNumber = await _schedulingRepository.AsQueryable()
            .Where(t => t.Id == _tranferId)
            .SumAsync(t => t.Number);
        // 计划表已经转产的数量
        decimal ConvertedNumber = await _shipLotsTableRepository.AsQueryable()
            .Where(t => t.SchedulingId == _tranferId && t.Status == 4)
            .SumAsync(t => t.DistributeNumber);

        // 当前
        var sitem = await _schedulingRepository.AsQueryable().Where(t => t.Id == _tranferId)
            .Select<SchedulingResponse>().FirstAsync(cancellationToken);

        // With a source Number of 500 and 200 already distributed in status-4 ship lots, 300 is
        // left: a batch of 350 throws, while 300 passes.
        if (ConvertingNumber > (_tranferNumber - ConvertedNumber))
        {
            throw Oops.Bah(ErrorCode.D5005);
        }

        // Second limit from the schedule's own figures, applied only while the remainder is
        // positive. With Expected 100, Production 20 and Arrival 90 the remainder is 30: a batch
        // of 40 throws, 25 passes. A remainder of zero or less skips this check.
        if ((sitem.ExpectedNumber + sitem.ProductionQunatity) - sitem.ArrivalQuantity > 0 && (sitem.ExpectedNumber + sitem.ProductionQunatity) - sitem.ArrivalQuantity < ConvertingNumber)
        {
            throw Oops.Bah(ErrorCode.D5005);
        }

        #region
        // Each request maps to a log row. The request Id holds the source schedule's Id, so it is
        // cleared to make every row a new insert instead of reusing that key.
        List<TransferLog> transferList = requestList.Adapt<List<TransferLog>>();
        transferList.ForEach(t => t.Id = 0);
        if (transferList.HasVal())
        {
            // 批量添加
            result = await _repository.InsertRangeAsync(transferList, cancellationToken);
            if (result)
            {
                result = transferList.Count > 0;
            }
        }
        #endregion

        #region 

        // For each item, the schedule with the item's SchedulingId in the receiving workshop
        // (TransferIn) is copied as a new row. The copy has its Id cleared, the moved quantity as
        // Number, nothing delivered, and SourceId pointing at the source schedule.
        foreach (var item in requestList)
        {
            // 当前单号
            var _schedulingItem = await _schedulingRepository.AsQueryable().Where(t => t.Id == item.SchedulingId && t.ProductionWorkShopId == item.TransferIn)
                       .Select<SchedulingResponse>().FirstAsync(cancellationToken);
            _schedulingItem.Id = 0;
            _schedulingItem.Number = item.Number;
            _schedulingItem.DeliveredNumber = 0;
            _schedulingItem.SourceId = item.Id;
            var _scheduling2Item = _schedulingItem.Adapt<Scheduling>();
            // Marks the copy as a transfer schedule, which tells it apart from ordinary schedules
            // that share the same data.
            _scheduling2Item.Status = CbpSchedulingStatus.转产单.ToInt();
            await _schedulingRepository.InsertAsync(_scheduling2Item, cancellationToken);
        }

        // 更新生产令单

        var _schedulingItem2 = await _schedulingRepository.AsQueryable().Where(t => t.Id == _tranferId)
            .Select<SchedulingResponse>().FirstAsync(cancellationToken);
        // Adds this batch to the source schedule's running transferred total, as SetAsync does.
        _schedulingItem2.ConvertingNumber = _schedulingItem2.ConvertingNumber + ConvertingNumber;

        // The incremented response is mapped back to the entity type, because the repository only
        // updates Scheduling entities.
        var _scheduling4Item = _schedulingItem2.Adapt<Scheduling>();
        await _schedulingRepository.UpdateAsync(_scheduling4Item, cancellationToken);
        #endregion
        //解决修改转产记录后生产工单状态没有发生改变的问题
        var _SchedulingItem = await _schedulingRepository.AsQueryable().Where(x => x.Id == _tranferId).FirstAsync(cancellationToken);
        // Reloads the entity after the update so the test sees the new total. With Number 500, an
        // earlier 300 and this batch of 200, the total is 500 and the status becomes 转产中. Any
        // other total leaves the status as it was.
        if (_SchedulingItem.ConvertingNumber == _SchedulingItem.Number)
        {
            _SchedulingItem.Status = (int)CbpSchedulingStatus.转产中;
            await _schedulingRepository.UpdateAsync(_SchedulingItem, cancellationToken);
        }
        //更新状态日志
        var _batchItem = await _schedulingRepository.AsQueryable().Where(t => t.Id == _tranferId).FirstAsync();

        //更新订单的
        string _transferStr = string.Empty;
        // Gathers every schedule on the same order as the source, the source included. One
        // status-change log is written per schedule found, all against the same order Id.
        var _list = await _schedulingRepository.AsQueryable().Where(t => t.OrderId == _batchItem.OrderId).ToListAsync();
        foreach (var _item in _list)
        {
            // The workshop list is fetched again on each pass, with a null request.
            var shopList = await _provider.GetRequiredService<IShopFloorInformationService>().GetListAsync(null, cancellationToken);
            // The log is tied to the order, not the schedule, and records the current user's real
            // name as its creator.
            SetStatusChangeRequest statusChangeRequest = new SetStatusChangeRequest() { Id = _item.OrderId, StatusName = "转产", Status = (int)SourceType.OrderForm, CreateName = _userManager.RealName, SourceType = 2 };
            // First throws if no workshop has the first request's TransferOut as its Id. The text
            // after "向" is always empty, because nothing is ever added to the string.
            statusChangeRequest.MessageStr = shopList.First(t => t.Id == requestList.FirstOrDefault()?.TransferOut).Name + "向" + _transferStr.TrimEnd(',');
            // Resolved on each pass from the request's service provider, so it is scoped the same
            // way as this action.
            IStatusChangeLogsService logsService = _provider.GetRequiredService<IStatusChangeLogsService>();
            await logsService.AddStatusChangeLogs(statusChangeRequest, false);
        }

        // Reports only whether the transfer logs were inserted. The follow-up schedules, the
        // updated totals and the logs are written in the action's one transaction.
        return result;
    }


    /// <summary>
    /// 设置TransferLog
    /// </summary>
    /// <param name="requestList"></param>
    /// <param name="cancellationToken">请求参数</param>
    [HttpPost]
    [DisplayName("设置TransferLog")]
    [ApiDescriptionSettings(Name = "Set")]
    [UnitOfWork]
    public virtual async Task<bool> SetAsync(List<SetTransferLogRequest> requestList, CancellationToken cancellationToken = default)
    {
        // An empty or null list is rejected here, as in SetTransferProductionAsync.
        if (!requestList.HasVal()) throw Oops.Oh(ErrorCode.Warn001);
        // Mirrors SetTransferProductionAsync up to the schedule update, but writes no status
        // change and no status logs.
        bool result = false;
        var TransferOut = requestList.FirstOrDefault()?.TransferOut;
        var _tranferId = requestList.FirstOrDefault()?.Id;
        var ConvertingNumber = requestList.Sum(t => t.Number);
        decimal _tranferNumber = await _schedulingRepository.AsQueryable()
            .Where(t => t.Id == _tranferId)
            .SumAsync(t => t.Number);
        decimal _tranferConvertingNumber = await _shipLotsTableRepository.AsQueryable()
            .Where(t => t.SchedulingId == _tranferId)
            .SumAsync(t => t.DistributeNumber);

        // Unlike SetTransferProductionAsync, this subtracts the distributed ship-lot quantities of
        // every status from the limit, and it has no per-item positivity check.
        if (ConvertingNumber > (_tranferNumber - _tranferConvertingNumber))
        {
            // Throws a plain message instead of an error code, so callers see different error
            // shapes from the two set endpoints.
            throw Oops.Oh("当前转出的数量总和不能比当前剩余生产的数量多");
        }
        // Ids are cleared for the same reason as in SetTransferProductionAsync, so the request's
        // source-schedule Id is not used as the log key.
        List<TransferLog> transferList = requestList.Adapt<List<TransferLog>>();
        transferList.ForEach(t => t.Id = 0);
        if (transferList.HasVal())
        {
            if (await _repository.InsertRangeAsync(transferList, cancellationToken))
            {
                result = transferList.Count > 0;
            }
        }

        // Creates the same per-item transfer schedules as SetTransferProductionAsync, so both
        // endpoints leave equal schedule rows for equal input.
        foreach (var item in requestList)
        {
            // 当前排程号
            var _schedulingItem = await _schedulingRepository.AsQueryable().Where(t => t.Id == item.SchedulingId && t.ProductionWorkShopId == item.TransferIn)
                .Select<SchedulingResponse>().FirstAsync(cancellationToken);
            _schedulingItem.Id = 0;
            _schedulingItem.Number = item.Number;
            _schedulingItem.DeliveredNumber = 0;
            _schedulingItem.SourceId = item.Id;

            var _scheduling2Item = _schedulingItem.Adapt<Scheduling>();
            _scheduling2Item.Status = CbpSchedulingStatus.转产单.ToInt();
            await _schedulingRepository.InsertAsync(_scheduling2Item, cancellationToken);
        }

        // 更新生产令单
        var _schedulingItem2 = await _schedulingRepository.AsQueryable().Where(t => t.Id == _tranferId)
            .Select<SchedulingResponse>().FirstAsync(cancellationToken);
        // Adds the batch total to the source schedule's transferred count.
        _schedulingItem2.ConvertingNumber = _schedulingItem2.ConvertingNumber + ConvertingNumber;

        var _scheduling4Item = _schedulingItem2.Adapt<Scheduling>();
        await _schedulingRepository.UpdateAsync(_scheduling4Item, cancellationToken);

        // True only when the log insert reported success. The schedule inserts and the update do
        // not change it.
        return result;
    }

    /// <summary>
    /// 同步TransferLog
    /// </summary>
    /// <returns></returns>
    [NonAction]
    [DisplayName("同步TransferLog")]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetTransferLogRequest> request, CancellationToken cancellationToken = default)
    {
        // Starts as a failure, so a request that is neither a delete with a key nor carries data
        // ends up returning false.
        var result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        // A delete flag with no positive BusinessId is not a delete. If Data is present, the
        // request falls through and is treated as an add or update.
        if (request.IsDeleted && request.BusinessId > 0)
        {
            // DeleteAsync throws when the row is missing instead of returning false, so that case
            // leaves this method as an exception.
            result = await DeleteAsync(new KeyTransferLogRequest() { Id = request.BusinessId }, cancellationToken) ?
                SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            // A positive BusinessId overrides any Id in the payload, which makes it the key for
            // the update check.
            if (request.BusinessId > 0)
            {
                request.Data.Id = request.BusinessId;
            }
            bool isUpdate = request.Data.Id > 0;
            if (isUpdate)
            {
                // An Id with no matching row is downgraded to an add, so syncing a deleted or
                // unknown record re-creates it.
                isUpdate = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
            }
            if (isUpdate)
            {
                // Copies the resolved key back so the success result reports the row actually
                // updated.
                request.BusinessId = request.Data.Id;
                result = await UpdateAsync(request.Data, cancellationToken) ?
                    SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                    SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                var (isAdd, newId) = await AddAsync(request.Data, cancellationToken);
                if (isAdd)
                {
                    // On a failed add BusinessId is left as it was and the result is a failure.
                    request.BusinessId = newId;
                }
                result = isAdd ?
                    SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                    SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }
        // Publishes only on success and only when the caller gave an event Id to reply on.
        // Failures publish nothing and simply return false.
        if (result?.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            await CAP.MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 删除TransferLog
    /// </summary>
    /// <param name="request">请求参数</param>
    /// <param name="cancellationToken"></param>
    [HttpDelete]
    [DisplayName("删除TransferLog")]
    [ApiDescriptionSettings(Name = "Delete")]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyTransferLogRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null) throw Oops.Oh(ErrorCode.Warn001);
        // A missing Id is reported as an error instead of as a delete that removed nothing.
        if (!await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken)) throw Oops.Oh(ErrorCode.Warn005);
        // Deletes by key, and the return value is the repository's report for that delete.
        return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
    }

    /// <summary>
    /// 新增TransferLog
    /// </summary>
    /// <param name="request">请求参数</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<(bool result, long newId)> AddAsync(SetTransferLogRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null) throw Oops.Oh(ErrorCode.Warn001);
        var entity = request.Adapt<TransferLog>();
        bool result = false;
        if (entity.HasVal())
        {
            // Success needs both the insert's result and a positive Id on the entity afterward,
            // and the new Id is read back from it.
            if (await _repository.InsertAsync(entity, cancellationToken))
            {
                result = entity.Id > 0;
            }
        }
        // Returns 0 as the Id whenever the add failed, so callers never see a partial key.
        return (result, result ? entity.Id : 0);
    }

    /// <summary>
    /// 更新TransferLog
    /// </summary>
    /// <param name="request">请求参数</param>
    /// <param name="cancellationToken"></param>
    private async Task<bool> UpdateAsync(SetTransferLogRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null) throw Oops.Oh(ErrorCode.Warn001);
        var entity = request.Adapt<TransferLog>();
        bool result = false;
        if (entity.HasVal())
        {
            // Null properties on the mapped entity are skipped, so a request updates only the
            // fields it sets. Non-null values such as zeros are still written. The result is true
            // when at least one row changed.
            result = await _repository.AsUpdateable(entity).IgnoreColumns(ignoreAllNullColumns: true).ExecuteCommandAsync(cancellationToken) > 0;
        }
        return result;
    }
}
