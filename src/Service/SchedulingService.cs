/*
 * Exposes scheduling (排产) operations as a Furion dynamic API over SqlSugar. The read side offers
 * paged and per-order queries that join scheduling rows with orders, workshops and material
 * ratios. The write side splits an order across workshops, marks deliveries finished, and adds,
 * updates, deletes or syncs single rows. Queries project in SQL, then post-process each row in
 * memory, clamping the remaining quantity at zero and attaching ship lots fetched through
 * IShipLotsTableService. SetSchedulingAsync updates the order, inserts the scheduling rows, writes
 * two status logs and publishes a CAP message, and it stops at the first step that reports
 * failure.
 */
using DocumentFormat.OpenXml.Office2016.Excel;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using MiniExcelLibs;
using SqlSugar;
using SqlSugar.Extensions;
using System.Linq.Expressions;
using RenneVik.Attributes;
using RenneVik.CAP;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Enums;
using RenneVik.Request;
using RenneVik.Service;
namespace RenneVik.CBP.Service;
/// <summary>
/// 生产服务类
/// </summary>
[Description("生产服务类")]
[DisplayName("生产服务类")]
[ApiDescriptionSettings("CBP",
    Module = "cbp")]
public class SchedulingService :
IDynamicApiController,
ISchedulingService
{
    /// <summary>
    /// Resolves the ship-lot, shop-floor, status-log and order services inside individual methods,
    /// at call time.
    /// </summary>
    private readonly IServiceProvider _provider;

    private readonly ISqlSugarRepository<Scheduling> _repository;
    /// <summary>
    /// Repository for status change logs; the log writes in this class go through
    /// IStatusChangeLogsService instead.
    /// </summary>
    private readonly ISqlSugarRepository<StatusChangeLogs> _screpository;
    private readonly ISqlSugarRepository<Orders> _orderRepository;
    /// <summary>
    /// Supplies ProjectId for the stir-plant filter and RealName, which is written into status
    /// logs.
    /// </summary>
    private readonly IUserManager _userManager;
    /// <summary>
    /// Publishes the scheduled-order event once SetSchedulingAsync has succeeded.
    /// </summary>
    private readonly DotNetCore.CAP.ICapPublisher _capPublisher;
    public SchedulingService(IServiceProvider provider,
        ISqlSugarRepository<Scheduling> repository,
        ISqlSugarRepository<StatusChangeLogs> screpository,
        IUserManager userManager,
        ISqlSugarRepository<Orders> orderRepository,
        DotNetCore.CAP.ICapPublisher capPublisher)
    {
        _provider = provider;
        _repository = repository;
        _userManager = userManager;
        _screpository = screpository;
        _orderRepository = orderRepository;
        _capPublisher = capPublisher;
    }

    /// <summary>
    /// 获取已排产ShipLotsTable分页列表
    /// </summary>
    /// <returns></returns>
    [DisplayName("获取已排产ShipLotsTable分页列表")]
    [ApiDescriptionSettings(Name = "GetPageList"), HttpPost]
    public virtual async Task<IPagedList<PageSchedulingItemResponse>> GetPageListAsync(
    OrderItemsParamRequest request,
    CancellationToken cancellationToken = default)
    {
        // ToPageListAsync fills this with the unpaged row count, which becomes the result's Total
        // after the await.
        RefAsync<int> total = 0;
        // The inner joins drop schedulings that have no matching order or workshop. The material
        // ratio is a left join, so the ratio fields can be null. ClearFilter removes global query
        // filters, leaving only the explicit Where clauses. A row is kept when its status is at
        // least 1 and either something has been delivered or not everything has been converted.
        // For example, Number 10, ConvertingNumber 10 and DeliveredNumber 0 is excluded.
        var query = _repository
            .AsQueryable()
            .InnerJoin<Orders>((sch, order) => sch.OrderId == order.Id)
            .InnerJoin<ShopFloorInformation>((sch, order, sinfo) => sch.ProductionWorkShopId == sinfo.Id)
            .LeftJoin<MaterialRatio>((sch, order, sinfo, mr) => order.RatioPlan == mr.Id).ClearFilter()
            .Where((sch, order, sinfo, mr) => order.StirPlantId == _userManager.ProjectId && sch.Status >= 1)
            .Where((sch, order, sinfo, mr) => sch.DeliveredNumber > 0 || sch.Number > sch.ConvertingNumber)
            .WhereIF(request.OrderType > 0, (sch, order) => order.ProjectId == request.OrderType)//工程项目ID   存在为外部订单
            .WhereIF(request.ConcreteLabelId > 0, (sch, order) => order.ConcreteLabelId == request.ConcreteLabelId)
            .WhereIF(request.TeamId > 0, (sch, order) => order.TeamId == request.TeamId)//生产班组ID
            .WhereIF(request.ApplyDate != null, (sch, order) => order.CreateTime.ToString("yyyyMMdd") == request.ApplyDate.Value.ToString("yyyyMMdd"))
            .WhereIF(!request.ApplyUserName.IsEmpty(), (sch, order) => SqlFunc.Contains(order.Applicant, request.ApplyUserName))
            .WhereIF(request.OrderCode.HasVal(), (sch, order) => order.OrderCode.Contains(request.OrderCode))
            .Select((sch, order, sinfo, mr) => new PageSchedulingItemResponse()
            {
                Id = sch.Id,
                CreateTime = order.CreateTime,
                BatchNum = order.OrderCode,
                OrderId = order.Id,
                TableItemCode = order.TableItemCode,
                TableItemName = order.TableItemName,
                ProjectName = order.ProjectName,
                TableItemUnit = order.TableItemUnit,
                OrderNumber = order.TableNumber,
                TableUseLocation = order.TableUseLocation,
                TableDeliveryTime = order.TableDeliveryTime,
                TableUsersName = order.TableUsersName,
                TeamName = string.Format("{0}-{1}", order.TableUsersName, order.TeamName),
                OrderSgipLotsNumber = order.DeliveredNumber,
                Applicant = order.Applicant,
                Status = sch.Status,
                DeliveredNumber = sch.DeliveredNumber,
                ProductionWorkShopId = sch.ProductionWorkShopId,
                ProductionWorkShop = sinfo.Name,
                RatioPlan = mr.Id,
                RatioPlanName = mr.Name,
                ConcreteLabel = mr.ConcreteLabel,
                Trainnumber = 0,
                TableState = order.TableState,
                TransferNumber = sch.ConvertingNumber,
                SclNumber = sch.SclNumber,
                PcNumber = sch.Number,
                TransferId = sch.SourceId,
                ProjectId = order.ProjectId,
                StirPlantId = order.StirPlantId,
                Remainingumber = sch.Number - sch.ConvertingNumber - sch.DeliveredNumber
            }).OrderBuilder(request, "", "Id", true).ToPageListAsync(request.Page, request.Size, total, cancellationToken);
        // Awaiting here runs the paged query, so _list holds a single page only.
        var _list = await query;
        // Looks up the workshop name of each row's transfer source scheduling (TransferId). The
        // query is only built here, and each ToList call in the loop below runs it again.
        var transferQuery = _repository.AsQueryable()
            .LeftJoin<Orders>((sch, order) => sch.OrderId == order.Id)
            .LeftJoin<ShopFloorInformation>((sch, order, sinfo) => sch.ProductionWorkShopId == sinfo.Id)
            .Where(st => _list.Select(t => t.TransferId).Contains(st.Id))
            .Select((sch, order, sinfo) => new PageSchedulingItemResponse() { Id = sch.Id, ProductionWorkShop = sinfo.Name });
        // An empty page returns early with the total and skips the ship-lot service call.
        if (!_list.HasVal())
            return new PagedList<PageSchedulingItemResponse>()
            {
                Items = _list,
                Page = request.Page,
                PageSize = request.Size,
                Total = total,
            };
        var ids = _list.Select(t => t.Id);
        // A single call fetches ship lots for every scheduling on the page, and Trainnumber is
        // counted from that list per row.
        var shipList = await _provider.GetService<IShipLotsTableService>().GetListBySchId(ids, cancellationToken);
        foreach (var item in _list)
        {
            // TableState is cast to CbpOrdersStatus to read its description text.
            if (item.TableState.HasVal())
                item.TableStateName = EnumExtension.GetDescription((CbpOrdersStatus)item.TableState);
            // Number - ConvertingNumber - DeliveredNumber goes negative when deliveries exceed the
            // plan. For example, 10 - 4 - 8 = -2, which is shown as 0.
            if (item.Remainingumber < 0)
                item.Remainingumber = 0;
            if (item.TransferId.HasVal())
                item.TransferInWorkShop = transferQuery.ToList().FirstOrDefault(t => t.Id == item.TransferId)?.ProductionWorkShop;
            // An order whose project is the stir plant itself is labelled internal (内部订单); any
            // other order shows its project name as the order type.
            if (item.ProjectId == item.StirPlantId)
            {
                item.OrderType = "内部订单";
            }
            else
                item.OrderType = item.ProjectName;
            // Counts the ship lots tied to this scheduling, giving 0 when the page's ship-lot list
            // is empty.
            item.Trainnumber = shipList.HasVal() ? shipList.Count(x => x.SchedulingId == item.Id) : 0;
        }

        return new PagedList<PageSchedulingItemResponse>()
        {
            Items = _list,
            Page = request.Page,
            PageSize = request.Size,
            Total = total,
        };
    }

    /// <summary>
    /// 获取排产列表
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    [DisplayName("获取排产列表")]
    [ApiDescriptionSettings(Name = "list"), HttpPost]
    public virtual async Task<IEnumerable<SchedulingItemResponse>> GetListAsync(
        ListSchedulingRequest request,
        CancellationToken cancellationToken = default)
    {
        // Returns the scheduling rows whose OrderId equals request.Id, newest modification first,
        // mapped to SchedulingItemResponse by matching property names.
        return await _repository.AsQueryable()
            .Where(t => !string.IsNullOrEmpty(request.Id.ToString()) && t.OrderId == request.Id)

            .OrderByDescending(x => x.ModifyTime)
            .Select<SchedulingItemResponse>()
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 获取排产列表
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    [DisplayName("获取排产列表")]
    [ApiDescriptionSettings(Name = "GetSchedulingListByOrderId"), HttpPost]
    public virtual async Task<IEnumerable<SchedulingList>> GetSchedulingListAsync(
        ListSchedulingRequest request,
        CancellationToken cancellationToken = default)
    {
        // An order id is required; without one, the call fails with D1001.
        if (!request.Id.HasVal())
            throw Oops.Oh(ErrorCode.D1001);
        // All three joins are inner. A scheduling is therefore left out when its order has no
        // matching material ratio or its workshop is missing. The remaining quantity is computed
        // in SQL and clamped below.
        var _list = await _repository.AsQueryable()
            .InnerJoin<Orders>((scl, order) => scl.OrderId == order.Id)
            .InnerJoin<ShopFloorInformation>((scl, order, sInfo) => scl.ProductionWorkShopId == sInfo.Id)
            .InnerJoin<MaterialRatio>((scl, order, sInfo, mr) => order.RatioPlan == mr.Id)
            .WhereIF(request.Id.HasVal(), (scl, order, sInfo, mr) => scl.OrderId == request.Id)
            .OrderByDescending((scl, order, sInfo, mr) => scl.ModifyTime)
            .Select((scl, order, sInfo, mr) => new SchedulingList()
            {
                Id = scl.Id,
                OrderId = scl.OrderId,
                SourceId = scl.SourceId,
                OrderCode = order.OrderCode,
                ProductionWorkShop = sInfo.Name,
                PcNumber = scl.Number,
                ProjectId = order.ProjectId,
                ratioPlan = mr.Name,
                SclNumber = scl.SclNumber,
                OrderNumber = order.TableNumber,
                Status = scl.Status,
                TeamName = order.TeamName,
                ProductionWorkShopId = scl.ProductionWorkShopId,
                Leader = sInfo.Leader,
                DeliveredNumber = scl.DeliveredNumber,
                TransferNumber = scl.ConvertingNumber,
                Remainingumber = scl.Number - scl.ConvertingNumber - scl.DeliveredNumber,
                TransferShop = "",
            })
            .OrderByDescending(scl => scl.SclNumber)
            .ToListAsync(cancellationToken);

        if (_list.HasVal())
        {
            // SourceId points at the scheduling that a quantity was transferred from, and that
            // row's workshop name becomes TransferShop.
            var ids = _list.Select(t => t.SourceId);
            var data = await _repository.AsQueryable()
                .LeftJoin<ShopFloorInformation>((sch, shop) => sch.ProductionWorkShopId == shop.Id)
                .Where(sch => ids.Contains(sch.Id))
                .Select((sch, shop) => new SchedulingList() { Id = sch.Id, ProductionWorkShop = shop.Name }).ToListAsync();
            var shipService = _provider.GetService<IShipLotsTableService>();
            // Every row was filtered by request.Id, so this distinct set holds that single order
            // id.
            ids = _list.Select(x => x.OrderId).Distinct();
            var shipList = await shipService.GetShipLotsTableBashByOrderIdsAsync(
            ids, cancellationToken);
            foreach (var item in _list)
            {
                if (item.SourceId.HasVal())
                    item.TransferShop = data?.FirstOrDefault(t => t.Id == item.SourceId)?.ProductionWorkShop;
                if (item.Remainingumber < 0)
                    item.Remainingumber = 0;
                // Attaches only this scheduling's ship lots out of the order-wide batch.
                item.ShipLotsTables = shipList?.Where(t => t.SchedulingId == item.Id);
            }
        }
        return _list;
    }




    /// <summary>
    /// 获取生产
    /// </summary>
    /// <returns></returns>
    [DisplayName("获取订单详情数据🔖")]
    [ApiDescriptionSettings(Name = "GetSclhehulingDetail"), HttpPost]
    public virtual async Task<IEnumerable<SchedulingResponse>> GetSclhehulingDetailAsync(
    long orderId,
    CancellationToken cancellationToken = default)
    {
        // Non-positive order ids are rejected with D1001.
        if (orderId <= 0)
            throw Oops.Oh(ErrorCode.D1001);
        // The left join keeps schedulings whose workshop has no matching row, with a null workshop
        // name. OrderCode here carries the scheduling's own SclNumber, not the order code.
        var _list = await _repository.AsQueryable().LeftJoin<ShopFloorInformation>((scl, shop) => scl.ProductionWorkShopId == shop.Id)
          .Where((scl, shop) => scl.OrderId == orderId)
          .Select((scl, shop) => new SchedulingResponse()
          {
              Id = scl.Id,
              ProductionWorkShop = shop.Name,
              ProductionWorkShopId = scl.ProductionWorkShopId,
              Number = scl.Number,
              OrderCode = scl.SclNumber,
              Status = scl.Status,
              DeliveredNumber = scl.DeliveredNumber,
              ConvertingNumber = scl.ConvertingNumber,
          }).ToListAsync(cancellationToken);

        // An order with no schedulings yields null rather than an empty list.
        if (!_list.HasVal())
            return null;
        var shipService = _provider.GetService<IShipLotsTableService>();

        foreach (var item in _list)
        {
            // Ship lots are loaded one scheduling at a time, with one service call per row.
            item.ShipLotsTable = await shipService.GetListBySchId(new[] { item.Id }, cancellationToken);
        }

        return _list;
    }

    /// <summary>
    /// 设置排产
    /// </summary>
    /// <param name="requestList"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "SetScheduling"),
        HttpPost, DisplayName("设置排产"),
    UnitOfWork]
    public virtual async Task<bool> SetSchedulingAsync(List<SetSchedulingPCRequest> requestList, CancellationToken cancellationToken = default)
    {
        bool result = false;

        // Every entry needs a positive OrderId and Number and a non-negative workshop id. A single
        // bad entry rejects the whole batch with D1001.
        if (!requestList.HasVal() || requestList.Any(g => g.OrderId <= 0 || g.Number <= 0 || g.ProductionWorkShopId < 0))
        {
            throw Oops.Oh(ErrorCode.D1001);
        }

        // Total scheduled quantity across all requested workshops, compared with the order
        // quantity below.
        decimal pcNumber = requestList.Sum(t => t.Number);

        // The order is loaded from the first entry's OrderId. The other entries' OrderId values
        // are used only when they are mapped into their Scheduling rows.
        var orderEntity = await _orderRepository.GetByIdAsync(requestList.First().OrderId, cancellationToken);
        // Refuses an order that is missing, or one that has left state 0 and has a VerifyStatus of
        // 1 or more. An order in state 0 passes whatever its VerifyStatus.
        if (!orderEntity.HasVal() || (orderEntity.TableState != 0 && orderEntity.VerifyStatus >= 1))
        {
            throw Oops.Oh("失败");
        }

        // The split must add up exactly. For example, TableNumber 30 accepts 20 + 10 but rejects
        // 20 + 5.
        if (pcNumber != orderEntity.TableNumber)
        {
            throw Oops.Oh(L.Get("order_Schedulingprogress_Quantity_tip", "排产数量需要和需求单数量一致"));
        }

        // The order moves to state 1 and gets its scheduling time before any scheduling row
        // exists. Rows are inserted only if this order update reports success.
        orderEntity.TableState = 1;
        orderEntity.SchedulingTime = DateTime.Now;
        // Loads the workshop list with a null request, so each workshop's Code can be read when
        // building SclNumber.
        var shopList = await _provider.GetService<IShopFloorInformationService>().GetListAsync((ListShopFloorInformationRequest)null, cancellationToken);
        if (await _orderRepository.UpdateAsync(orderEntity, cancellationToken))
        {
            List<Scheduling> model = requestList.Adapt<List<Scheduling>>();
            // Finds existing schedulings created today in any of the requested workshops. Dates
            // are compared as yyyyMMdd strings, so only the calendar day counts.
            var info = await _repository.AsQueryable().Where(t => requestList.Select(st => st.ProductionWorkShopId).Contains(t.ProductionWorkShopId) && t.CreateTime.ToString("yyyyMMdd") == DateTime.Now.ToString("yyyyMMdd")).ToListAsync(cancellationToken);
            foreach (var subItem in model)
            {
                // SclNumber is the workshop code + "sc" + today's yyyyMMdd + "00" + (today's count
                // for that workshop + 1). With 2 rows already today, the new number ends in 003.
                // With 9 it ends in 0010, because the count is appended, not padded.
                var shopCode = shopList.FirstOrDefault(x => x.Id == subItem.ProductionWorkShopId)?.Code + "sc" + DateTime.Now.ToString("yyyyMMdd");
                var num = info.Where(t => t.ProductionWorkShopId == subItem.ProductionWorkShopId).Count();
                subItem.SclNumber = shopCode + $"00{num + 1}";
                // Adding the new row to info gives a second entry for the same workshop in this
                // batch the next sequence number.
                info.Add(subItem);
            }
            // Every new row starts as Scheduled.
            model.ForEach(x => x.Status = (int)CbpSchedulingStatus.Scheduled);
            result = await _repository.InsertRangeAsync(model, cancellationToken);
        }

        if (result)
        {
            int statusId = (int)CbpOrdersStatus.InProduction;
            var scService = _provider.GetService<IStatusChangeLogsService>();
            // The first log is a regular-operation entry marking the order as in production,
            // formatted with the order's delivered quantity.
            result = await scService.AddStatusChangeLogs(new SetStatusChangeRequest()
            {
                Id = orderEntity.Id,
                Status = statusId,
                StatusName = L.Get("order_InProduction", "生产中").ToString(),
                MessageStr = string.Format(L.Get("order_InProductionStr", "搅拌站生产中，已生产0m³").ToString(), orderEntity.DeliveredNumber),
                CreateName = _userManager.RealName,
                SourceType = (int)SourceType.常规操作,
            }, false, cancellationToken);
            if (result)
            {
                result = await scService.AddStatusChangeLogs(new SetStatusChangeRequest()
                {
                    Id = orderEntity.Id,
                    Status = statusId,
                    StatusName = L.Get("order_InProduction", "生产中").ToString(),
                    MessageStr = string.Format(L.Get("order_SchedulingStr", "{0}进行了排产,车间排产{1}{2}混凝土").ToString(), _userManager.RealName, orderEntity.TableNumber, orderEntity.TableItemUnit),
                    SourceType = (int)SourceType.自动生成,
                    CreateName = _userManager.RealName,
                }, false, cancellationToken);
            }
        }



        // A failure at any earlier step returns false here, and no message is published.
        if (!result)
            return result;
        // Publishes the order id on the scheduled-message topic with no callback name.
        await _capPublisher.PublishAsync<long>("RenneVik.CBP.Orders:SendScheduledMessage", orderEntity.Id, (string)null, cancellationToken).ConfigureAwait(false);
        return true;
    }


    /// <summary>
    /// 获取单条生产对象实例
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Get"), HttpGet, DisplayName("获取单条生产对象实例")]
    public virtual async Task<SchedulingResponse> GetAsync(
        [FromQuery] KeySchedulingRequest request,
        CancellationToken cancellationToken = default)
    {
        // A null query model is rejected with D1001.
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1001);
        }
        // Passing true to Select lets SqlSugar auto-fill the remaining SchedulingResponse
        // properties from same-named columns, so only the workshop name is mapped by hand.
        return await _repository.AsQueryable()
            .LeftJoin<Orders>((scheduling, o) => o.Id == scheduling.OrderId)
            .LeftJoin<ShopFloorInformation>((scheduling, o, oritem) => scheduling.ProductionWorkShopId == oritem.Id)
            .Where((scheduling, o, oritem) => scheduling.Id == request.Id)
            .Select((scheduling, o, oritem) => new SchedulingResponse { ProductionWorkShop = oritem.Name }, true)
            .FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 设置成品料为已完成配送
    /// </summary>
    /// <param name="id"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "SetEndDispatch"), HttpPost, DisplayName("设置成品料为已完成配送")]
    [UnitOfWork]
    public virtual async Task<bool> SetEndDispatchAsync(
        long id,
        CancellationToken cancellationToken = default)
    {
        if (id <= 0)
        {
            throw Oops.Oh(ErrorCode.D1001);
        }
        // The row is loaded to learn its order, and a missing row fails with D1001.
        var model = await _repository.GetByIdAsync(id, cancellationToken);
        if (!model.HasVal())
        {
            throw Oops.Oh(ErrorCode.D1001);
        }
        // This assignment changes only the loaded object; the database write is the statement
        // below.
        model.Status = (int)CbpSchedulingStatus.OverCompleted;
        // Marks every not-yet-completed scheduling of the same order as OverCompleted, not just
        // the one given by id. If all were already OverCompleted, zero rows change and the method
        // returns false.
        var res = await _repository.AsUpdateable().SetColumns(it => new Scheduling { Status = (int)CbpSchedulingStatus.OverCompleted }).Where(it => it.Status != (int)CbpSchedulingStatus.OverCompleted && it.OrderId == model.OrderId).ExecuteCommandAsync(cancellationToken);
        if (res > 0)
        {
            var orService = _provider.GetService<IOrdersService>();
            var result = true;
            var orderModel = await orService.GetAsync(new KeyOrdersRequest() { Id = model.OrderId }, cancellationToken);
            // The order is closed through IOrdersService only when it is not already Completed. An
            // order that was already completed still gets the log entry.
            if (orderModel.TableState != (int)CbpOrdersStatus.Completed)
            {
                result = await orService
                 .UpdateEndOrder(
                 model.OrderId, cancellationToken);
            }

            if (!result)
                return result;
            var scService = _provider.GetService<IStatusChangeLogsService>();
            // The method's result is the success of this log write, which records the user and the
            // order's total delivered quantity.
            return await scService.AddStatusChangeLogs(new SetStatusChangeRequest()
            {
                Id = model.OrderId,
                Status = (int)CbpOrdersStatus.Completed,
                StatusName = L.Get("order_Inprogress_End", "配送完成").ToString(),
                MessageStr = string.Format(L.Get("order_transportationStr", "{0}选择了配送完成，订单共派送{1}m³").ToString(), _userManager.RealName, orderModel.DeliveredNumber),
                SourceType = (int)SourceType.自动生成,
                CreateName = _userManager.RealName,
            }, false, cancellationToken);
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// 获取订单的排产
    /// </summary>
    [NonAction]
    public async Task<IEnumerable<SchedulingItemResponse>> GetSchedulingPlanned(List<long> orderIds, CancellationToken cancellationToken = default) =>
        await _repository.AsQueryable().Where(t => orderIds.Contains(t.OrderId)).Select<SchedulingItemResponse>().ToListAsync(cancellationToken);

    /// <summary>
    /// 排产查询
    /// </summary>
    [NonAction]
    public SugarQueryable<Scheduling> AsQueryable() => _repository.AsQueryable();

    #region 数据同步

    /// <summary>
    /// 获取单条生产对象实例
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "GetByOrderIdAsync"), HttpGet, DisplayName("获取单条生产对象实例")]
    public virtual Task<SearchProductionOrderResponse> GetByOrderIdAsync(
        [FromQuery] KeySchedulingRequest request,
        CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1001);
        }

        // The filter is on the scheduling Id from the request. The order, material ratio and
        // workshop are left-joined to fill the response.
        return _repository.AsQueryable()
            .LeftJoin<Orders>((scheduling, o) => o.Id == scheduling.OrderId)
            .LeftJoin<MaterialRatio>((scheduling, o, oritem) => o.RatioPlan == oritem.Id)
            .LeftJoin<ShopFloorInformation>((scheduling, o, oritem, shop) => scheduling.ProductionWorkShopId == shop.Id)
            .Where(x => x.Id == request.Id)
            .Select((scheduling, o, oritem, shop) => new SearchProductionOrderResponse()
            {
                Id = scheduling.Id,
                Number = scheduling.Number,
                RatioPlanName = oritem.Name,
                Leader = shop.Leader,
                OrderCode = o.OrderCode,
                ProjectId = o.ProjectId,
                ShopName = shop.Name,
            })
            .FirstAsync(cancellationToken);
    }



    /// <summary>
    /// 设置生产
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Set"), HttpPost, DisplayName("设置生产")]
    public virtual async Task<bool> SetAsync(SetSchedulingRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1001);
        }

        var isSetSucceded = false;
        // Updates only when Id is positive and the row exists. An Id such as 5 with no stored row
        // falls through to an insert.
        var isUpdate = request.Id > 0;
        if (isUpdate)
        {
            isUpdate = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
        }

        if (isUpdate)
        {
            isSetSucceded = await UpdateAsync(request, cancellationToken);
        }
        else
        {
            (isSetSucceded, _) = await AddAsync(request, cancellationToken);
        }

        return isSetSucceded;
    }

    /// <summary>
    /// 同步生产
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [NonAction, DisplayName("同步生产")]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetSchedulingRequest> request, CancellationToken cancellationToken = default)
    {
        // Starts as a failure, so a payload with neither a delete nor data ends as false.
        var syncResult = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        // Delete path. DeleteAsync throws D1002 when the row is gone, so that case raises an
        // exception here rather than producing a Fail result.
        if (request.IsDeleted && request.BusinessId > 0)
        {
            syncResult = await DeleteAsync(
                new KeySchedulingRequest() { Id = request.BusinessId }, cancellationToken) ?
                SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            if (request.BusinessId > 0)
            {
                // A positive BusinessId overrides the payload's own Id, so the sync targets that
                // stored row.
                request.Data.Id = request.BusinessId;
            }

            // isAdd ends true only when the Id is positive and the row exists; that case updates,
            // and every other case inserts.
            var isAdd = request.Data.Id > 0;
            if (isAdd)
            {
                isAdd = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
            }

            if (isAdd)
            {
                request.BusinessId = request.Data.Id;
                syncResult = await UpdateAsync(request.Data, cancellationToken) ?
                   SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                   SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                var (isSucceed, businessId) = await AddAsync(request.Data, cancellationToken);
                if (isSucceed)
                {
                    // The new row's Id becomes the BusinessId reported back in the result.
                    request.BusinessId = businessId;
                }

                syncResult = isSucceed ?
                    SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                    SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }

        // Returns true only for a successful sync that has a result event id. Failures, and
        // successes without an event id, return false and publish nothing.
        if (syncResult != null && syncResult.SyncStatus == SyncStatus.Success &&
            !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, syncResult, cancellationToken);
            return true;
        }

        return false;
    }

    /// <summary>
    /// 删除生产
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Delete"), HttpDelete, DisplayName("删除生产")]
    public virtual async Task<bool> DeleteAsync(
        [FromQuery] KeySchedulingRequest request,
        CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1001);
        }

        // A missing row raises D1002 instead of returning false.
        if (!await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken))
        {
            throw Oops.Oh(ErrorCode.D1002);
        }

        return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
    }

    /// <summary>
    /// Maps the request to a new Scheduling and inserts it. Returns (true, Id) only when the insert
    /// succeeds and model.Id is positive afterwards; otherwise it returns (false, 0).
    /// </summary>
    private async Task<(bool, long)> AddAsync(SetSchedulingRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1001);
        }

        var model = request.Adapt<Scheduling>();
        var result = false;
        if (model.HasVal())
        {
            if (await _repository.InsertAsync(model, cancellationToken))
            {
                result = model.Id > 0;
            }
        }
        return (result, result ? model.Id : 0);
    }

    /// <summary>
    /// 修改生产
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<bool> UpdateAsync(SetSchedulingRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1001);
        }

        var model = request.Adapt<Scheduling>();
        var isSupported = false;
        if (model.HasVal())
        {
            // Null properties are left out of the UPDATE, so a partial request keeps the stored
            // values of any fields it leaves null. Success means at least one row changed.
            isSupported =
                await _repository.AsUpdateable(model)
                .IgnoreColumns(ignoreAllNullColumns: true)
                .ExecuteCommandAsync(cancellationToken) > 0;
        }

        return isSupported;
    }

    /// <summary>
    /// Loads the order of request.OrderId and sets its TableState to the Scheduled value, its
    /// RatioPlan from the request and its SchedulingTime to now. Returns false only when the order
    /// is not found; the order update's own return value is not read.
    /// </summary>
    private async Task<bool> UpdateOrderAsync(SetSchedulingRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(ErrorCode.D1001);
        }

        var result = false;

        long orderId = request.OrderId;
        Orders model = await _orderRepository.GetByIdAsync(orderId, cancellationToken);
        if (model != null)
        {
            model.TableState = (int)CbpSchedulingStatus.Scheduled;
            model.RatioPlan = request.RatioPlan;
            model.SchedulingTime = DateTime.Now;
            await _orderRepository.UpdateAsync(model, cancellationToken);
            result = true;
        }

        return result;
    }
    #endregion
}
