/*
 * Serves order data scoped to the current user's plant: pages of plant orders with their
 * scheduling rows attached, pages of selectable order items, and batch updates to conversion
 * quantities, status and attribute flags, and lock state. The paging methods filter `_repository`
 * on `StirPlantId == User.ProjectId` and `TableState == -1`. `FactoryPageAsync` then loads the
 * matching `_schedulingRepository` rows for the returned page. The batch methods load orders by
 * request id, change them in memory and write them back with one `UpdateRangeAsync` call. That
 * method's row count decides the result or raises an error.
 */
using Furion;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using SqlSugar;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.Enums;

namespace RenneVik.CBP.Service
{
    /// <summary>
    /// 需求表Order服务类
    /// </summary>
    public partial class OrdersService : BaseService, IDynamicApiController, IOrdersService, ITransient
    {
        /// <summary>
        /// Resolved from `_provider` on each access; supplies the texts passed to `Oops.Bah` and to
        /// the status change log.
        /// </summary>
        private IStringLocalizer Localizer => _provider.GetRequiredService<IStringLocalizer<OrdersService>>();

        /// <summary>
        /// 获取工厂生产订单列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IPagedList<PageOrdersItemResponse>> FactoryPageAsync(PageOrdersRequest request, CancellationToken cancellationToken)
        {
            // `ToPageListAsync` writes the total row count across all pages into this `RefAsync`,
            // and every return path reports it as `Total`.
            RefAsync<int> total = 0;
            IEnumerable<long> IdList;

            // The date filter compares `yyyyMMdd` strings, so any time on the requested day
            // matches. `TableUsersName` matches either the user's name or the string form of
            // `TableUsersId`. `Id` descending is passed to `OrderBuilder` as the default sort.
            // `TeamName` joins the user name and team with a hyphen, so "A" and "B" give "A-B".
            var items = await _repository.AsQueryable()
                .Where(g => g.StirPlantId == User.ProjectId && g.TableState == -1)
                .WhereIF(request.OrderType > 0, t => t.ProjectId == request.OrderType)
                .WhereIF(request.CreateTime.HasVal(), t => t.CreateTime.ToString("yyyyMMdd") == request.CreateTime.Value.ToString("yyyyMMdd"))
                .WhereIF(request.ApplicantId > 0, t => t.ApplicantId == request.ApplicantId)
                .WhereIF(request.TableUsersName.HasVal(),
                    t => t.TableUsersName == request.TableUsersName || t.TableUsersId.ToString() == request.TableUsersName
                ).OrderBuilder(request, orderBy: "Id", isDESC: true)
                .Select(order => new PageOrdersItemResponse
                {
                    Id = order.Id,
                    CreateTime = order.CreateTime,
                    OrderCode = order.OrderCode,
                    ProjectId = order.ProjectId,
                    StirPlantId = order.StirPlantId,
                    ProjectName = order.ProjectName,
                    TableItemCode = order.TableItemCode,
                    TableItemName = order.TableItemName,
                    OrderNumber = order.TableNumber,
                    TableUseLocation = order.TableUseLocation,
                    TableDeliveryTime = order.TableDeliveryTime,
                    TableUsersId = order.TableUsersId,
                    TableUsersName = order.TableUsersName,
                    TeamName = $"{order.TableUsersName}-{order.TeamName}",
                    Applicant = order.Applicant,
                    TableState = order.TableState,
                    DeliveredNumber = order.DeliveredNumber,
                    VerifyStatus = order.VerifyStatus,
                    OverloadNumber = order.OverloadNumber,
                    TableItemUnit = order.TableItemUnit
                }).ToPageListAsync(request.Page, request.Size, total, cancellationToken);
            // An empty page returns `Items` as null rather than an empty list, while `Total` still
            // carries the counted value.
            if (!items.HasVal())
                return new PagedList<PageOrdersItemResponse>
                {
                    Items = null,
                    Page = request.Page,
                    PageSize = request.Size,
                    Total = total
                };
            // Only this page's ids are collected, so the scheduling query below is limited to the
            // orders actually returned.
            IdList = items.Select(t => t.Id);
            if (!IdList.HasVal())
            {
                return new PagedList<PageOrdersItemResponse>
                {
                    Items = items,
                    Page = request.Page,
                    PageSize = request.Size,
                    Total = total
                };
            }
            // The left join keeps scheduling rows that have no matching workshop; their workshop
            // id and name then come from the empty join side. `ConvertingNumber` is exposed as
            // `TransferNumber`.
            var SchedulingList = await _schedulingRepository.AsQueryable()
                .LeftJoin<ShopFloorInformation>((scl, shop) => shop.Id == scl.ProductionWorkShopId)
                .Where((scl, shop) => IdList.Contains(scl.OrderId))
                .Select((scl, shop) => new PageSchedulingItemResponse
                {
                    Id = scl.Id,
                    OrderId = scl.OrderId,
                    ProductionWorkShopId = shop.Id,
                    ProductionWorkShop = shop.Name,
                    TransferNumber = scl.ConvertingNumber,
                    DeliveredNumber = scl.DeliveredNumber,
                }).ToListAsync(cancellationToken);
            foreach (var item in items)
            {
                // An order whose `ProjectId` equals its `StirPlantId` belongs to the plant itself
                // and is labelled as an internal order. Other orders take the project name as
                // their type.
                if (item.ProjectId == item.StirPlantId)
                    item.OrderType = "内部订单";
                else
                    item.OrderType = item.ProjectName;
                // Each order gets the scheduling rows whose `OrderId` matches its `Id`. An order
                // without any gets an empty list.
                item.SchedulingDetals = SchedulingList?.Where(t => t.OrderId == item.Id)?.ToList();
            }
            return new PagedList<PageOrdersItemResponse>
            {
                Items = items,
                Page = request.Page,
                PageSize = request.Size,
                Total = total
            };
        }

        /// <summary>
        /// 获取剂量校验可选择的订单列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IPagedList<OrderItemsPageResponse>> OrderItemsPageAsync(OrderItemsParamRequest request,
            CancellationToken cancellationToken)
        {
            RefAsync<int> total = 0;
            // Uses the same plant and state filter as `FactoryPageAsync`, but with no request
            // filters and no explicit sort.
            var items = await _repository.AsQueryable()
                .Where(g => g.StirPlantId == User.ProjectId && g.TableState == -1).Select(p => new OrderItemsPageResponse()
                {
                    Id = p.Id,
                    OrderId = p.OrderId,
                    OrderCode = p.OrderCode,
                    ArtId = p.ArtId,
                    ArtCode = p.ArtCode,
                    ArtName = p.ArtName,
                    TableItemId = p.TableItemId,
                    TableItemCode = p.TableItemCode,
                    TableItemName = p.TableItemName,
                    TableItemUnit = p.TableItemUnit
                })
                .ToPageListAsync(request.Page, request.Size, total, cancellationToken);
            return new PagedList<OrderItemsPageResponse>
            {
                Items = items,
                Page = request.Page,
                PageSize = request.Size,
                Total = total
            };
        }

        /// <summary>
        /// 批量转换生产订单批次（拆分批次）
        /// 拆分后的所在方案状态改为待生产，他对应的生产主批次号+Cuid等于他的编码（增加方法校验）
        /// 如果该订单下的转储计划全部完成且满足安全份数需求 将该订单状态改变对应生产任务生产完成，如果转储完成单安全份数不足，将该
        /// 订单生产属性改为提前生产
        /// 由于减产全部转储任务完成，订单改为生产完成，那么需要将普通物料的方案使用数量相应减少
        /// </summary>
        /// <param name="requestList"></param>
        /// <param name="cancellationToken"></param>
        public async Task<bool> SetProductionChangeNumberAsync(List<SetProductionChangeNumberRequest> requestList,
            CancellationToken cancellationToken)
        {
            // 条件判断
            // 查询此次转换对应的生产任务，如果存在生产任务已获的预警单的，禁
            var requestIds = requestList.Select(p => p.Id).ToList();
            // Ids that match no order are simply absent from `orders`. The count check after the
            // update then turns that into an exception.
            var orders = await _repository.AsQueryable().Where(p => requestIds.Contains(p.Id)).ToListAsync();
            foreach (var item in orders)
            {
                // Each loaded order is paired with its request by `Id`. If an id repeats in
                // `requestList`, only the first request with it is applied.
                var request = requestList.FirstOrDefault(p => p.Id == item.Id);
                // A zero or negative `ZanStorageNumber` is seeded from `FactoryInventory` before
                // the quantities are checked.
                if (item.ZanStorageNumber <= 0)
                {
                    item.ZanStorageNumber = item.FactoryInventory;
                }

                // 计算库存不足数量 订单需求数量 - 转储计划数量
                var shortageNumber = item.TableNumber - item.OverloadNumber;
                // 订单状态判断
                // 当转换数量大于库存不足数量，禁止转换（如果绑定了该订单预警单）
                if (request.DilutionLoad > shortageNumber)
                {
                    // The throw happens inside the loop, before `UpdateRangeAsync`, so one
                    // over-limit request stops the whole batch from being written. For example,
                    // `TableNumber` 100 and `OverloadNumber` 60 give a shortage of 40. A
                    // `DilutionLoad` of 50 throws here, while 40 passes.
                    throw Oops.Bah(Localizer["OverloadGT"], Localizer["ShortageNumber"]);
                }

                // `DilutionLoad` keeps only the latest converted amount, while `OverloadNumber`
                // accumulates it. In the example above, 60 plus 40 makes 100, so the shortage
                // falls to zero and any further conversion is refused.
                item.Productive = 1;
                item.DilutionLoad = request.DilutionLoad;
                item.OverloadNumber += request.DilutionLoad;
            }

            var result = await _repository.UpdateRangeAsync(orders, cancellationToken);
            // The expected count is the number of requests, not the number of loaded orders.
            // Unknown or repeated ids therefore raise this error even though the update was
            // already issued.
            if (result != requestList.Count)
                throw Oops.Bah(Localizer["SetProductionChangeNumberException"]);

            return true;
        }

        /// <summary>
        /// 设置订单外掺/施工属性和订单状态（by orderId）
        /// <param name="requestList"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// </summary>
        public async Task<bool> SetOrdersCbpandStatusAsync(List<SetOrdersCbpandStatusRequest> requestList,
            CancellationToken cancellationToken)
        {
            var Ids = requestList.Select(p => p.Id).ToList();
            var orders = await _repository.AsQueryable().Where(p => Ids.Contains(p.Id)).ToListAsync(cancellationToken);
            // Only the first request's `TableState`, `IsFactory` and `IsConstruction` are used,
            // and they are applied to every loaded order.
            var tableState = requestList.FirstOrDefault().TableState;
            var isFactory = requestList.FirstOrDefault()?.IsFactory;
            var isConstruction = requestList.FirstOrDefault()?.IsConstruction;
            var orderCancel = false;
            // A cancel request runs the check in the loop but is not stored as a state. Clearing
            // `tableState` leaves each order's current `TableState` in place.
            if (tableState == TableState.OrderCancel)
            {
                orderCancel = true;
                tableState = null;
            }

            var _statusChangeLogsService = App.GetService<IStatusChangeLogsService>();
            foreach (var item in orders)
            {
                // Cancelling requires `ZanStorageNumber - OverloadNumber` to equal `TableNumber`.
                // For example, 100 - 0 with a `TableNumber` of 100 passes. After any conversion
                // has raised `OverloadNumber`, the check fails and the batch throws.
                if (orderCancel)
                {
                    //增加一次调度单取消判断，如果订单有一个以上调度单，就是不能取消的。
                    if (item.ZanStorageNumber - item.OverloadNumber != item.TableNumber)
                        throw Oops.Bah(Localizer["OrderCounteractFailure"]);
                }

                // The log entry is written before the order changes, so it records the old state.
                // The new state is null when the state is unchanged, as on cancel.
                await _statusChangeLogsService.AddAsync(item.Id, StatusCategoryEnum.Order, item.TableState,
                    tableState, Localizer["OrderTableStateChange"], cancellationToken);
                // A null value in the request keeps the stored value, so each of the three fields
                // can be left untouched independently.
                item.TableState = tableState == null ? item.TableState : (int)tableState;
                item.IsFactory = isFactory == null ? item.IsFactory : (int)isFactory;
                item.IsConstruction = isConstruction == null ? item.IsConstruction : (int)isConstruction;
            }

            var result = await _repository.UpdateRangeAsync(orders, cancellationToken);
            // A count mismatch returns false instead of throwing. Log entries added in the loop
            // are not undone here.
            return result == orders.Count;
        }

        /// <summary>
        /// 批量解锁施工属性和订单状态（by orderId）
        /// <param name="requestList"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// </summary>
        public async Task<bool> KeyOrdersAsync(List<KeyOrdersRequest> requestList, CancellationToken cancellationToken)
        {
            var Ids = requestList.Select(p => p.Id);
            var orders = await _repository.AsQueryable().Where(p => Ids.Contains(p.Id)).ToListAsync(cancellationToken);
            // The first request's `TableState` applies to all loaded orders; when it is null the
            // existing state is kept. `IsKey` is cleared on every loaded order regardless.
            var tableState = requestList.FirstOrDefault().TableState;
            foreach (var item in orders)
            {
                item.TableState = tableState == null ? item.TableState : (int)tableState;
                item.IsKey = 0;
            }

            var result = await _repository.UpdateRangeAsync(orders, cancellationToken);
            // Compares against the loaded orders, so ids that matched nothing do not make the
            // result false.
            return result == orders.Count;
        }
    }
}
