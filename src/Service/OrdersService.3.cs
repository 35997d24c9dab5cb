/*
 * Manages order records for the current user's project: it creates, updates, deletes, syncs, pages
 * and finishes orders, marks orders for replenishment, and sends excess-quantity notifications.
 * Each write path clears the cached page list for the project through ClearCacheAsync once it
 * succeeds, and DeleteAsync clears it just before deleting. SetAsync and SyncAsync choose between
 * the private AddAsync and UpdateAsync by checking whether the target Id exists. SyncAsync first
 * lets BusinessId override the payload Id. UpdateEndOrder runs in sequence: a state update, a
 * raw-material requisition, a cache clear and, for orders with an overload, a CAP message that
 * carries the order id.
 */
using DotNetCore.CAP;
using Mapster;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using RenneVik.CBP.DataEntity;

namespace RenneVik.CBP.Service;

/// <summary>
/// 需求表Order服务类
/// </summary>
public partial class OrdersService : BaseService, IOrdersService
{
    /// <summary>
    /// Keeps the injected repositories, environment and CAP publisher for the methods below. The
    /// provider is also passed to the base class and is used at call time to resolve the
    /// notification, cache, status-log and requisition services.
    /// </summary>
    public OrdersService(IServiceProvider provider,
        ISqlSugarRepository<Orders> repository,
        ISqlSugarRepository<Scheduling> schedulingRepository,
        ISqlSugarRepository<ChangeNumberLogs> editLogrepository,
        ISqlSugarRepository<StatusChangeLogs> scLogrepository,
        IWebHostEnvironment env,
        ICapPublisher capPublisher) : base(provider)
    {
        _provider = provider;
        _editLogrepository = editLogrepository;
        _schedulingRepository = schedulingRepository;
        _scLogrepository = scLogrepository;
        _repository = repository;
        _env = env;
        _capPublisher = capPublisher;
    }

    /// <summary>
    /// 超量补单提醒接口
    /// </summary>
    /// <returns></returns>
    [DisplayName("超量补单提醒接口")]
    [ApiDescriptionSettings(Name = "SendExcessiveMsg"), HttpPost]
    public virtual async Task<bool> SendExcessiveMsgAsync(long orderId, CancellationToken cancellationToken = default)
    {
        var result = false;
        // Rejects ids that fail HasVal or are negative before any query runs.
        if (!orderId.HasVal() || orderId < 0)
        {
            throw Oops.Oh("");
        }

        //2、查询订单与表送料信息
        var orderTimeModel = await _repository.AsQueryable()
            .InnerJoin<Scheduling>((order, sch) => order.Id == sch.OrderId)
            .InnerJoin<ShipLotsTable>((order, sch, ship) => sch.Id == ship.SchedulingId)
            .Where((order, sch, ship) => order.Id == orderId)
            .OrderByDescending((order, sch, ship) => ship.CreateTime)
            .Select((order, sch, ship) => new PageOrdersItemResponse()
            {
                OrderCode = order.OrderCode,
                Applicant = order.Applicant,
                TableDeliveryTime = order.CreateTime,
                OrderNumber = order.TableNumber,
                CreateTime = ship.CreateTime,
                DeliveredNumber = order.DeliveredNumber,
                ProjectId = order.ProjectId,
                ApplicantId = order.ApplicantId
            })?.FirstAsync(cancellationToken);
        // The inner joins need at least one scheduling row and one shipment row for the order.
        // Ordering by shipment CreateTime descending means the row taken carries the latest
        // shipment time. When the join yields no row, an error is raised.
        if (orderTimeModel == null)
        {
            throw Oops.Oh("");
        }

        //3 推送超量消息给经销商
        #region 发送超量消息

        var notify = _provider.GetService<INotificationClient>();
        // Template parameters come from the joined row. ApplicantTime uses the latest shipment's
        // CreateTime, DeliveryTime uses the order's own CreateTime, and Number is the order's
        // TableNumber. Dictionary keys are matched case-insensitively.
        await notify?.SendAsync(new SendTypeNotificationRequest()
        {
            UserId = orderTimeModel.ApplicantId,
            ProjectId = orderTimeModel.ProjectId,
            SendDate = DateTime.UtcNow,
            Type = (int)NotifyType.CBP_Excessive_Distributor_Reminder,
            Params =
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "Name", orderTimeModel.Applicant },
                    { "ApplicantTime", orderTimeModel.CreateTime.ToString("yyyy-MM-dd HH:mm:ss") },
                    { "Number", orderTimeModel.OrderNumber.ToString() },
                    { "OrderCode", orderTimeModel.OrderCode },
                    { "DeliveryTime", orderTimeModel.TableDeliveryTime.ToString("yyyy-MM-dd HH:mm:ss") },
                    { "DeliveredNumber", orderTimeModel.DeliveredNumber.ToString() },
                },
            TeamId = 0,
            CorpId = 0,
            OwnerId = 0,
        }, cancellationToken);

        #endregion 发送超量消息

        result = true;
        if (result)
        {
            // Drops the current project's cached page list after the notification call.
            _ = await ClearCacheAsync(cancellationToken).ConfigureAwait(false);
        }
        return result;
    }

    /// <summary>
    /// 修改补单状态需求表Order
    /// </summary>
    /// <returns></returns>
    [DisplayName("修改补单状态需求表Order")]
    [ApiDescriptionSettings(Name = "UpdateStandby"), HttpPost]
    public virtual async Task<bool> UpdateStandbyAsync(long orderid, CancellationToken cancellationToken = default)
    {
        // Only HasVal is checked here; an id with no stored record yields false below rather than
        // an exception.
        if (!orderid.HasVal())
        {
            throw Oops.Oh(ErrorCode.D111);
        }

        var result = false;
        var OrderEntity = await _repository.GetByIdAsync(orderid, cancellationToken);
        var scService = _provider.GetService<IStatusChangeLogsService>();
        if (OrderEntity.HasVal())
        {
            OrderEntity.IsStandby = true;
            // Writes only the IsStandby column, so other fields of the loaded entity are not saved
            // again.
            var isUpdated = await _repository.AsUpdateable(OrderEntity)
                .UpdateColumns(t => new { t.IsStandby })
                .ExecuteCommandAsync(cancellationToken) > 0;

            if (isUpdated)
            {
                // The method's result is the outcome of the status log. If the flag update
                // succeeds but the log insert fails, it still reports false and skips clearing the
                // cache. The log records the refill status and a message built from the current
                // user's name, the order's OverloadNumber and its TableItemUnit.
                result = await scService.AddStatusChangeLogs(new SetStatusChangeRequest()
                {
                    Id = OrderEntity.Id,
                    Status = (int)CbpOrdersStatus.CBP_REFELLED,
                    StatusName = L.Get("order_ComplementOrder", "补单").ToString(),
                    MessageStr = string.Format(L.Get("order_MaterialpickupStr", "{0}进行了提料操作,提料数量为{1}{2}").ToString(),
                        User.RealName,
                        OrderEntity.OverloadNumber,
                        OrderEntity.TableItemUnit),
                    SourceType = (int)CbpOrderSourceType.CBP_WebSite,
                    CreateName = User.RealName
                }, false, cancellationToken);
            }
        }

        if (result)
        {
            _ = await ClearCacheAsync(cancellationToken).ConfigureAwait(false);
        }
        return result;
    }

    /// <summary>
    /// 当前已结束返回true
    /// </summary>
    /// <param name="orderId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public virtual async Task<bool> UpdateEndOrder(long orderId, CancellationToken cancellationToken)
    {
        var orderEntity = await _repository.GetByIdAsync(orderId, cancellationToken).ConfigureAwait(false);
        if (!orderEntity.HasVal())
        {
            throw Oops.Oh(L.Get("order_id_tip", "无效的操作id或者记录不存在").ToString());
        }

        // Only TableState is written. A zero row count returns false before any requisition is
        // created.
        orderEntity.TableState = (int)CbpOrdersStatus.CBP_FINISHED;
        var rst = await _repository.AsUpdateable(orderEntity)
            .UpdateColumns(it => new { it.TableState })
            .ExecuteCommandAsync(cancellationToken);
        if (rst <= 0)
        {
            return false;
        }

        var material = _provider.GetService<IRawMaterialRrequisitionService>();
        // If the requisition fails, the method returns false, but the finished state has already
        // been written.
        var materialRst = await material.AddAsync(orderId, cancellationToken);
        if (!materialRst)
        {
            return false;
        }

        _ = await ClearCacheAsync(cancellationToken).ConfigureAwait(false);

        // 发送超量消息
        if (orderEntity.OverloadNumber <= 0)
        {
            return true;
        }

        // Only orders with a positive OverloadNumber reach this publish. The message carries just
        // the order id. A zero or negative overload returns true earlier without publishing.
        await _capPublisher.PublishAsync("RenneVik.CBP.Orders:SendOverageMessage", orderEntity.Id, cancellationToken: cancellationToken).ConfigureAwait(false); //超量消息

        return true;
    }

    /// <summary>
    /// 获取订单分类信息
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取订单分类信息")]
    [ApiDescriptionSettings(Name = "OrderTypes"), HttpGet]
    public async Task<IEnumerable<ValueText<long>>> GetOrderTypesAsync(CancellationToken cancellationToken)
    {
        // The current project is compared with StirPlantId, so the method lists the projects whose
        // orders were placed with this plant.
        var _projectId = User.ProjectId;
        string inner = L.Get("order_innerOrder", "内部订单").ToString();

        // ClearFilter removes the repository's configured query filters, so orders belonging to
        // other projects become visible, and rows with TableState below zero are excluded. Each
        // group yields one entry per project. The entry for the current project gets the localized
        // internal-order text; the others keep their ProjectName. Example: with current project 7
        // and orders from projects 7 and 9, the result is 7 labelled as internal and 9 labelled
        // with its name.
        var res = _repository
        .AsQueryable()
        .GroupBy(g => new { g.ProjectId, g.ProjectName })
        .ClearFilter()
        .Where(g => g.TableState >= 0 && g.StirPlantId == _projectId)
        .Select(s => new ValueText<long>()
        {
            Value = s.ProjectId,
            Text = s.ProjectId == _projectId ? inner : s.ProjectName,
        });

        return await res.ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Maps an order to a progress step. A null order gives 0. An expired verification returns the
    /// expired code itself, and a verification status at or below REVIEW gives 1. Otherwise
    /// TableState decides: refill passes its own code through, shutdown gives 0, order 2, loaded
    /// table 3, start 4, and any other state 5.
    /// </summary>
    private int GetStepId(PageOrdersItemResponse order, CancellationToken cancellationToken)
    {
        if (!order.HasVal())
        {
            return 0;
        }

        //判断审核状态
        if (order.VerifyStatus == (int)CbpOrderVerifyStatus.CBP_EXPIRE)
        {
            return (int)CbpOrderVerifyStatus.CBP_EXPIRE;
        }

        if (order.VerifyStatus <= (int)CbpOrderVerifyStatus.REVIEW)
        {
            return 1;
        }

        return order.TableState switch
        {
            (int)CbpOrdersStatus.CBP_REFELLED => (int)CbpOrdersStatus.CBP_REFELLED,
            (int)CbpOrdersStatus.CBP_SHUTDOWN => 0,
            (int)CbpOrdersStatus.CBP_ORDER => 2,
            (int)CbpOrdersStatus.CBP_LOADED_TABLE => 3,
            (int)CbpOrdersStatus.CBP_START => 4,
            _ => 5,
        };
    }

    /// <summary>
    /// Builds one change log per request entry. Entries whose OldTableNumber is -1 are skipped and
    /// produce no log. Each message records the current user's name and id with the old and new
    /// numbers. If every entry is skipped, an empty list goes to InsertRangeAsync.
    /// </summary>
    private async Task<bool> UpdateEditLog(List<SetProductionChangeNumberRequest> request, CancellationToken cancellationToken = default)
    {
        return await _editLogrepository.InsertRangeAsync(request
                    .Where(g => g.OldTableNumber != (-1))
                    .Select(s => new ChangeNumberLogs()
                    {
                        OrderId = s.Id,
                        MessageStr = $"姓名{User.RealName} 工号{User.UserId}将数据从{s.OldTableNumber}修改为{s.TableNumber}",
                        OldNumber = s.OldTableNumber,
                        SourceType = (int)CbpOrderSourceType.CBP_Directive
                    }).ToList(), cancellationToken);
    }

    /// <summary>
    /// The cache key is PageList_CacheKey_Format filled with the given stir plant id, or with the
    /// current user's project when none is passed. When no cache service is registered, the call
    /// completes with true, since there is nothing to remove.
    /// </summary>
    private Task<bool> ClearCacheAsync(CancellationToken cancellationToken = default, long? stirPlantId = null)
    {
        var projectId = stirPlantId ?? User.ProjectId;
        var pageListCacheKey = string.Format(PageList_CacheKey_Format, projectId);

        var cache = _provider.GetService<RenneVik.Caching.ICache>();
        return cache?.RemoveAsync(pageListCacheKey, cancellationToken) ?? Task.FromResult(true);
    }

    /// <summary>
    /// 获取需求表Order分页列表
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取需求表Order分页列表")]
    [ApiDescriptionSettings(Name = "OwnerPage"), HttpPost]
    public virtual async Task<IPagedList<OrdersItemResponse>> OwnerPageAsync(PageOrdersRequest request, CancellationToken cancellationToken = default)
    {
        // Base scope: only orders of the current user's project and owner.
        var query = _repository.AsQueryable()
            .Where(t => t.ProjectId == User.ProjectId && t.OwnerId == User.OwnerId);

        // Each WhereIF applies only when its condition holds. OrderType filters on ProjectId. Any
        // TableState of -1 or higher filters for that exact value, so only values below -1 turn
        // the filter off. TableUsersName matches either the stored name or TableUsersId rendered
        // as text. Paging maps Orders to OrdersItemResponse after OrderBuilder applies ordering,
        // with Id passed as its column.
        var response = await query.WhereIF(request.OrderType > 0 && request.OrderType != null, t => t.ProjectId == request.OrderType)
            .WhereIF(request.OrderCode.HasVal(), t => t.OrderCode == request.OrderCode)
            .WhereIF(request.CreateTime != null, t => SqlFunc.DateIsSame(t.CreateTime, request.CreateTime.Value))
            .WhereIF(request.TableState >= -1, t => t.TableState == request.TableState)
            .WhereIF(request.ApplicantId > 0 && request.ApplicantId != null, t => t.ApplicantId == request.ApplicantId)
            .WhereIF(request.TableUsersName.HasVal(), t => t.TableUsersName == request.TableUsersName || t.TableUsersId.ToString() == request.TableUsersName)
            .OrderBuilder(request, "", "Id", true)
            .ToPagedListAsync<Orders, OrdersItemResponse>(request, cancellationToken);

        //非外部订单提示
        foreach (var item in response.Items)
        {
            // Orders whose ProjectId equals StirPlantId are labelled with the display name of
            // CbpOrdersType value 0. All others show their TableUseLocation as the type.
            if (item.ProjectId == item.StirPlantId)
            {
                item.OrderType = ((CbpOrdersType)0).GetDisplayName();
            }
            else
            {
                item.OrderType = item.TableUseLocation;
            }
            // The state label is the description of the CbpOrdersStatus value matching TableState.
            item.TableStateName = ((CbpOrdersStatus)item.TableState).GetDescription();
        }

        return response;
    }

    /// <summary>
    /// 获取单条需求表Order对象实例
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取单条需求表Order对象实例")]
    [ApiDescriptionSettings(Name = "Get"), HttpGet]
    public virtual Task<OrdersResponse> GetAsync([FromQuery] KeyOrdersRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1000);
        }

        // The first row with the requested Id is projected straight into OrdersResponse. Apart
        // from the null check above, the request is not validated.
        return _repository.AsQueryable()
           .Where(x => x.Id == request.Id)
           .Select<OrdersResponse>()
           .FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 设置需求表Order对象实例
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("设置需求表Order")]
    [ApiDescriptionSettings(Name = "Set"), HttpPost]
    public virtual async Task<bool> SetAsync(SetOrdersRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1000);
        }

        var result = false;
        // An Id of zero or less always leads to an insert. A positive Id leads to an update only
        // when that row exists; otherwise it falls through to an insert, which gets a newly
        // generated code.
        var exist = request.Id > 0;
        if (exist)
        {
            exist = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
        }
        if (exist)
        {
            exist = await UpdateAsync(request, cancellationToken);
            result = exist;
        }
        else
        {
            // Only the success flag of AddAsync is used here; the new Id is discarded.
            result = (await AddAsync(request, cancellationToken)).Item1;
        }

        if (result)
        {
            _ = await ClearCacheAsync(cancellationToken).ConfigureAwait(false);
        }

        return result;
    }

    /// <summary>
    /// 同步需求表Order
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [NonAction, DisplayName("同步需求表Order")]
    public virtual async Task<bool> SyncAsync(RenneVik.Request.SyncRequest<SetOrdersRequest> request, CancellationToken cancellationToken = default)
    {
        // The result starts as a failure, so a request that is neither a delete nor carries Data
        // ends as false.
        RenneVik.SyncResult result = RenneVik.SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        if (request.IsDeleted && request.BusinessId > 0)
        {
            // A delete needs IsDeleted and a positive BusinessId. DeleteAsync throws when the row
            // is missing, so that case surfaces as an exception rather than a failed result.
            result = await DeleteAsync(new KeyOrdersRequest { Id = request.BusinessId }, cancellationToken) ?
                RenneVik.SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                RenneVik.SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            if (request.BusinessId > 0)
            {
                // A positive BusinessId replaces whatever Id the payload carries, so the existence
                // check and any update target that stored row.
                request.Data.Id = request.BusinessId;
            }

            var any = request.Data.Id > 0;
            if (any)
            {
                any = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
            }

            if (any)
            {
                request.BusinessId = request.Data.Id;
                result = await UpdateAsync(request.Data, cancellationToken) ?
                    RenneVik.SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                    RenneVik.SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                var added = await AddAsync(request.Data, cancellationToken);
                if (added.Item1)
                {
                    // After an insert, the new local Id becomes BusinessId, so the published
                    // result reports it.
                    request.BusinessId = added.Item2;
                }

                result = added.Item1 ?
                    RenneVik.SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                    RenneVik.SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }

        // Returns true only when the operation succeeded and a ResultEventId is present. In that
        // case the result is published on that event and the cache is cleared. A successful write
        // without a ResultEventId returns false and leaves the cache as it was.
        if (result != null && result.SyncStatus == RenneVik.Enums.SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            _ = await ClearCacheAsync(cancellationToken).ConfigureAwait(false);
            return true;
        }

        return false;
    }

    /// <summary>
    /// 删除需求表Order
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("删除需求表Order")]
    [ApiDescriptionSettings(Name = "Delete"), HttpDelete]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyOrdersRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1000);
        }

        // A missing row raises D5000 instead of returning false.
        if (!await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken))
        {
            throw Oops.Oh(ErrorCode.D5000);
        }

        // The page-list cache is removed before the delete executes.
        _ = await ClearCacheAsync(cancellationToken).ConfigureAwait(false);

        return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
    }

    #region ApiHelper

    /// <summary>
    /// 添加需求表Order
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<(bool, long)> AddAsync(SetOrdersRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1000);
        }
        // Maps the request onto a new entity, then overwrites owner, applicant, both statuses, the
        // standby flag and the code, so request values for those fields are ignored.
        var sampleMenu = request.Adapt<Orders>();
        // Order codes are today's date as yyyyMMdd followed by a two-digit counter that starts at
        // 01. When a code containing today's date string exists, the highest one by OrderCode
        // order is parsed as a number and incremented. For example, a highest code ending in 07
        // yields one ending in 08.
        var day = System.DateTime.Today.ToString("yyyyMMdd");
        var orderCode = day + "01";
        var entity = await _repository.AsQueryable().Where(order => order.OrderCode.ToString().Contains(day.ToString()) && !string.IsNullOrEmpty(order.OrderCode.ToString())).OrderByDescending(order => order.OrderCode).FirstAsync();
        if (entity != null)
        {
            orderCode = (long.Parse(entity.OrderCode) + 1).ToString();
        }
        sampleMenu.OwnerId = User.OwnerId;
        sampleMenu.TableState = CbpOrdersStatus.CBP_PENDING.ToInt();
        sampleMenu.VerifyStatus = CbpOrderVerifyStatus.CBP_PENDING.ToInt();
        sampleMenu.IsStandby = false;
        sampleMenu.ApplicantId = User.UserId;
        sampleMenu.Applicant = User.RealName;
        sampleMenu.OrderCode = orderCode;
        var result = false;
        if (sampleMenu.HasVal())
        {
            if (await _repository.InsertAsync(sampleMenu, cancellationToken))
            {
                // Success also requires the entity to hold a positive Id after the insert. The
                // tuple carries that Id, or 0 when the insert did not succeed.
                result = sampleMenu.Id > 0;
            }
        }

        return (result, result ? sampleMenu.Id : 0);
    }

    /// <summary>
    /// 更新需求表Order
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<bool> UpdateAsync(SetOrdersRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1000);
        }

        // Passing true as the first argument of IgnoreColumns leaves out columns whose mapped
        // value is null. A partial request therefore keeps the stored values for fields it leaves
        // empty.
        var menu = request.Adapt<Orders>();
        bool result = false;
        if (menu.HasVal())
        {
            result = await _repository.AsUpdateable(menu).IgnoreColumns(true, false, false).ExecuteCommandAsync(cancellationToken) > 0;
        }

        return result;
    }

    #endregion ApiHelper
}
