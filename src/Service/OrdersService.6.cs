/*
 * Turns order records from the shared repository into paged or flat response lists, and in one
 * case writes status change logs. Collaborating services are resolved from _provider each time
 * their property is read. OrdersPage runs one paged query, then batch-loads scheduling, excess
 * replenishment, change logs and approval instances, and attaches them to each row in memory.
 * OrdersStatus derives a monthly reporting state from the month's orders and logs each order when
 * all are presented. GetConcretes and GetInventoryData compute remaining and returned quantities
 * per row after the load.
 */
using Furion.DynamicApiController;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.Workflow;

namespace RenneVik.CBP.Service
{
    /// <summary>
    /// 需求表Order服务类
    /// </summary>
    public partial class OrdersService : BaseService, IOrdersService, IDynamicApiController
    {
        /// <summary>
        /// Each read calls GetRequiredService on _provider again. That throws if the service is not
        /// registered, and no instance is kept in a field between reads.
        /// </summary>
        private IStatusChangeLogsService _statusChangeLogsService => _provider.GetRequiredService<IStatusChangeLogsService>();
        private ISchedulingService _schedulingService => _provider.GetRequiredService<ISchedulingService>();
        private IExcessReplenishService _excessReplenishService => _provider.GetRequiredService<IExcessReplenishService>();
        private ISumCapacityService _sumCapacityService => _provider.GetRequiredService<ISumCapacityService>();
        private IBackWarehouseService _backWarehouseService => _provider.GetRequiredService<IBackWarehouseService>();
        /// <summary>
        /// Simply aliases User. OrdersStatus reads the current user's id, name and organisation
        /// from it for every log entry it writes.
        /// </summary>
        private IUserManager _principal => User;

        /// <summary>
        /// 审批服务中订单在某审批编码下的审批实例
        /// </summary>
        private Task<IEnumerable<ApprovalInstance>> GetApprovalResult(string code, int businessType, List<long> orderIds, CancellationToken cancellationToken) =>
            _provider.GetRequiredService<IApprovalClient>().GetApprovalResultAsync(code, businessType, orderIds, cancellationToken);

        /// <summary>
        /// 订单最早的审批实例
        /// </summary>
        private static ApprovalInstance SetFirstInstance(IEnumerable<ApprovalInstance> instances, long orderId) =>
            instances?.Where(i => i.OrderId == orderId).OrderBy(i => i.CreateTime).FirstOrDefault();

        /// <summary>
        /// 首页分页查询
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<IPagedList<PageOrdersItemResponse>> PageIndex(PageInitiateReviewRequest request, CancellationToken cancellationToken)
        {
            // RefAsync lets ToPageListAsync write back the unpaged row count after the await. That
            // count becomes Total in the returned page.
            RefAsync<int> totalNumber = 0;
            // Only rows with TableState 0 and VerifyStatus 0 qualify. The CreateTime filter
            // compares yyyyMMdd strings, so any time of day on the requested calendar day matches.
            // Applicant and TableItemName are substring matches, applied only when the request
            // supplies a value. Ordering from OrderBuilder is applied before the page is cut.
            var query = await _repository.AsQueryable()
                .Where(u => u.TableState == 0)
                .Where(u => u.VerifyStatus == 0)
                .WhereIF(request.CreateTime != null, t => t.CreateTime.ToString("yyyyMMdd") == request.CreateTime.Value.ToString("yyyyMMdd"))
                .WhereIF(request.Applicant.HasVal(), t => t.Applicant.Contains(request.Applicant))
                .WhereIF(request.TableItemName.HasVal(), t => t.TableItemName.Contains(request.TableItemName))
                .OrderBuilder(request)
                .Select(order => new PageOrdersItemResponse()
                {
                    Id = order.Id,
                    CreateTime = order.CreateTime,
                    OrderCode = order.OrderCode,
                    TableItemCode = order.TableItemCode,
                    TableItemName = order.TableItemName,
                    OrderNumber = order.TableNumber,
                    TableUseLocation = order.TableUseLocation,
                    TableDeliveryTime = order.TableDeliveryTime,
                    ReceiverId = order.ReceiverId,
                    ReceiverName = order.ReceiverName,
                    Notes = order.Notes,
                    TableUsersId = order.TableUsersId,
                    TableUsersName = order.TableUsersName,
                    TeamName = $"{order.TeamName}",
                    Applicant = order.Applicant,
                    TableState = order.TableState,
                    ProjectName = order.ProjectName,
                    DeliveredNumber = order.DeliveredNumber,
                    VerifyStatus = order.VerifyStatus,
                    OverloadNumber = order.OverloadNumber,
                    TableItemUnit = order.TableItemUnit
                }).ToPageListAsync(request.Page, request.Size, totalNumber, cancellationToken);


            // Page and PageSize echo the request, while Total is the count filled in by the query,
            // not the number of items on this page.
            var data = new PagedList<PageOrdersItemResponse>
            {
                Items = query,
                Page = request.Page,
                PageSize = request.Size,
                Total = totalNumber

            };

            return data;
        }



        /// <summary>
        /// 获取当前的所有订单
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<OrdersResponse>> Orders(long userId, CancellationToken cancellationToken)
        {
            //订单的还在可变更阶段，且需求量大于0的
            var twentyFourHoursAgo = DateTime.Now.AddHours(-24).ToDateTime();
            // Keeps the user's non-standby orders in TableState 3 with a positive OverloadNumber
            // and an OverloadTime between two years ago and 24 hours ago. For example, an order
            // overloaded 10 hours ago is excluded, while one overloaded 30 hours ago is included.
            return await _repository.AsQueryable()
                .Where(t => t.TableState == 3
                && t.IsStandby == false
                && t.OverloadNumber > 0
                && t.ApplicantId == userId
                && t.OverloadTime >= DateTime.Now.AddYears(-2).ToDateTime()
                && t.OverloadTime.ToDateTime() < twentyFourHoursAgo
                )
                .Select<OrdersResponse>()
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// 获取月度计划列表
        /// </summary>
        /// <param name="orderMonth"></param>
        /// <returns></returns>
        public async Task<OrdersStatusResponse> OrdersStatus(DateTime? orderMonth, CancellationToken cancellationToken)
        {
            // A missing or default month falls back to now, so the month filter below always has a
            // value to format.
            if (orderMonth == null || orderMonth == default(DateTime))
            {
                orderMonth = DateTime.Now;
            }
            //拿到订单只有两种状态：呈报中，已呈报
            var orders = await _repository
                .AsQueryable()
                .Where(t => t.TableState == TableState.ReportDisplay || t.TableState == TableState.Presented)
                .Where(t => t.OverloadTime.ToString("yyyyMM") == orderMonth.Value.ToString("yyyyMM"))
                .Select<PageOrdersItemResponse>()
                .ToListAsync(cancellationToken);
            //拿到的订单列表中，有一个状态不为已呈报的订单，证明该为呈报中，反之，为已呈报
            var returnResult = new OrdersStatusResponse();

            // Any on an empty list is false, so a month with no qualifying orders also yields
            // state 4. In that case the logging loop below runs zero times.
            if (!orders.Any(t => t.TableState != 4))
            {
                returnResult.TableState = 4;
            }
            else
            {
                returnResult.TableState = 2;
            }

            //当前状态为呈报中
            if (returnResult.TableState.ToString() == "2")
            {
                // While any order in the month is still in another state, the result returns with
                // no logs written.
                return returnResult;
            }
            //当前状态为已呈报


            foreach (var item in orders)
            {
                // Writes one log per fetched order, recording TableState.Submitted with the
                // current user's identity. Each write is awaited before the next begins.
                await _statusChangeLogsService.CreateAsync(new CreateStatusChangeLogs
                {
                    OrderId = item.Id,
                    OrderCode = item.OrderCode,
                    OrderTableState = TableState.Submitted,
                    Title = "继续呈报操作",
                    Remake = "从月度呈报页面进行的继续呈报操作",

                    UserId = _principal.UserId,
                    UserName = _principal.RealName,
                    OrgId = _principal.OrgId,
                    OrgName = _principal.OrgName,
                }, cancellationToken);
                // Adds a 20 ms pause after each write. For 50 orders the loop therefore waits
                // about one second on top of the writes.
                await Task.Delay(20);
            }

            return returnResult;

        }


        /// <summary>
        /// 获取需求呈报列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<IPagedList<PageOrdersItemResponse>> OrdersPage(PageOrdersRequest request, CancellationToken cancellationToken)
        {

            // Date filters are collected here and applied together through Where(exps). Because
            // the month is always defaulted below, this list ends up holding two bounds.
            var exps = new List<Expression<Func<Orders, bool>>>();
            RefAsync<int> totalNumber = 0;

            //获取是呈报日期为当月的订单
            if (request.OrderMonth == null || request.OrderMonth == default(DateTime))
            {
                // A missing month defaults to the current moment, from which the current month's
                // bounds are taken.
                request.OrderMonth = DateTime.Now.ToDateTime();
            }
            if (request.OrderMonth != null && request.OrderMonth != default(DateTime))
            {
                // Re-normalises the month through the ToDateTime extension before its string form
                // is parsed below.
                request.OrderMonth = request.OrderMonth.ToDateTime().Value.ToDateTime();
            }

            if (request.OrderMonth != null && request.OrderMonth.ToString().IsNotEmptySpace())
            {
                // Both bounds come from parsing the month's string form and then taking the
                // FirstDayOfMonth and LastDayOfMonth extensions.
                var orderMonthStart = DateTime.Parse(request.OrderMonth.ToString()).ToDateTime().FirstDayOfMonth();
                var orderMonthEnd = DateTime.Parse(request.OrderMonth.ToString()).ToDateTime().LastDayOfMonth();

                // Rows with a null RaisedTime are excluded. Both bounds are inclusive.
                exps.Add((t => t.RaisedTime != null && t.RaisedTime >= orderMonthStart));
                exps.Add((t => t.RaisedTime != null && t.RaisedTime <= orderMonthEnd));

            }

            //如果排序不存在则添加一个默认的排序
            var query = await _repository.AsQueryable()
                .Where(exps)
                .WhereIF(request.Status != null, t => t.VerifyStatus == request.Status)
                .WhereIF(request.TableItemName.HasVal(), t => t.TableItemName.Contains(request.TableItemName))
                .InitializeDefaultOrderBy(request)
                .Select(order => new PageOrdersItemResponse()
                {
                    Id = order.Id,
                    CreateTime = order.CreateTime,
                    OrderCode = order.OrderCode,
                    TableItemCode = order.TableItemCode,
                    TableItemName = order.TableItemName,
                    OrderNumber = order.TableNumber,
                    TableUseLocation = order.TableUseLocation,
                    TableDeliveryTime = order.TableDeliveryTime,
                    ReceiverId = order.ReceiverId,
                    ReceiverName = order.ReceiverName,
                    Notes = order.Notes,
                    TableUsersId = order.TableUsersId,
                    TableUsersName = order.TableUsersName,
                    TeamName = $"{order.TeamName}",
                    Applicant = order.Applicant,
                    TableState = order.TableState,
                    ProjectName = order.ProjectName,
                    DeliveredNumber = order.DeliveredNumber,
                    VerifyStatus = order.VerifyStatus,
                    OverloadNumber = order.OverloadNumber,
                    RaisedTime = order.RaisedTime,
                    TableUseReason = order.TableUseReason,
                    ProducePlanInfo = order.ProducePlanInfo,
                    OtherNoDeliveryReasons = order.OtherNoDeliveryReasons,
                    ApplicantNumber = order.ApplicantNumber,
                    ApplicantDate = order.ApplicantDate,
                    ContactNumber = order.ContactNumber,
                    TableItemUnit = order.TableItemUnit,
                    OverloadTime = order.OverloadTime,
                    PlanNumber = order.PlanNumber,
                    PlanedNumber = order.PlanedNumber,
                    NotbackNumber = order.NotbackNumber,
                    AlreadyBackNumer = order.AlreadyBackNumer,
                    WarehouseId = order.WarehouseId,
                    WarehouseName = order.WarehouseName,
                    Remark = order.Remark,
                    IsFirstClass = order.IsFirstClass,
                    QualityId = order.QualityId,
                    ExportTableId = order.ExportTableId,
                    ExportTableCode = order.ExportTableCode,
                    ExportTableName = order.ExportTableName,
                    PartsOfUse = order.PartsOfUse_name

                })
                .ToPageListAsync(request.Page, request.Size, totalNumber, cancellationToken);

            // Only the current page's ids are used, so the batch lookups below cover just the rows
            // being returned.
            var ordersIds = query.Select(t => t.Id).ToList();


            //批量查询物料信息
            var allScheduling = await _schedulingService.GetSchedulingPlanned(ordersIds, cancellationToken);
            // When the page is empty, excess replenishment is not queried and stays null. The
            // null-conditional lookups in the loop then handle it.
            var allExcessReplenish = ordersIds.HasVal() ? await _excessReplenishService.GetListByOrderIdSAsync(ordersIds, cancellationToken) : null;

            //批量获取变更记录（指定字段）
            var allStatusChangeLogs = await _statusChangeLogsService.GetChangeRecord(ordersIds, "最新变更记录,现场变更物料", cancellationToken);

            //单线程获取数据，避免DbTrans报错
            var wms001 = await GetApprovalResult("WMS-004", 25, null, cancellationToken);
            // Every approval lookup uses business type 25 and passes null for the ids, so results
            // are not narrowed to this page here. Matching to rows happens in SetFirstInstance.
            // Each variable is assigned to the item property of the same name, so the WMS-005
            // results land in WMS002.
            var wms002 = await GetApprovalResult("WMS-005", 25, null, cancellationToken);
            var wms003 = await GetApprovalResult("WMS-006", 25, null, cancellationToken);
            var wms010 = await GetApprovalResult("WMS-013", 25, null, cancellationToken);
            var wms011 = await GetApprovalResult("WMS-014", 25, null, cancellationToken);
            var bil005 = await GetApprovalResult("BIL-008", 25, null, cancellationToken);
            var bil001 = await GetApprovalResult("BIL-004", 25, null, cancellationToken);
            var bil002 = await GetApprovalResult("BIL-005", 25, null, cancellationToken);


            // Attaches related data row by row using in-memory filtering over the batch lists. The
            // work grows with page size times the size of each list.
            query.ForEach(item =>
            {
                // Each slot gets the order's earliest instance by CreateTime, or null when the
                // order has none in that set.
                item.BIL001 = SetFirstInstance(bil001, item.Id);
                item.BIL002 = SetFirstInstance(bil002, item.Id);
                item.BIL005 = SetFirstInstance(bil005, item.Id);
                item.WMS001 = SetFirstInstance(wms001, item.Id);
                item.WMS002 = SetFirstInstance(wms002, item.Id);
                item.WMS003 = SetFirstInstance(wms003, item.Id);
                item.WMS010 = SetFirstInstance(wms010, item.Id);
                item.WMS011 = SetFirstInstance(wms011, item.Id);

                // These assignments are deferred Where sequences over lists already loaded. They
                // are evaluated when the item is enumerated, without further database calls.
                item.Schedulings = allScheduling?.Where(t => t.OrderId == item.Id);
                item.ExcessReplenish = allExcessReplenish?.Where(t => t.OrderId == item.Id);
                item.StatusChangeLogs = allStatusChangeLogs?.Where(t => t.OrderId == item.Id);
                // Where never returns null, so the check only guards against allScheduling itself
                // being null, and an order with no schedulings sums to 0. For example, schedulings
                // with DispatchNumber 5 and 3 give Total 8.
                item.Total = allScheduling?.Where(t => t.OrderId == item.Id) != null ? allScheduling.Where(t => t.OrderId == item.Id).Sum(t => t.DispatchNumber) : 0;
                // Same pattern for excess replenishment. An empty page leaves allExcessReplenish
                // null, which gives 0.
                item.ExcessNumber = allExcessReplenish?.Where(t => t.OrderId == item.Id) != null ? allExcessReplenish.Where(t => t.OrderId == item.Id).Sum(t => t.DispatchNumber) : 0;
            });


            var data = new PagedList<PageOrdersItemResponse>
            {
                Items = query,
                Page = request.Page,
                PageSize = request.Size,
                Total = totalNumber

            };

            return data;
        }



        /// <summary>
        /// 获取领料收货列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IPagedList<PageRawMaterialRrequisitionLevelResponse>> PageList(PageClaimReceiptRequest request, CancellationToken cancellationToken)
        {

            RefAsync<int> totalNumber = 0;
            // No request filter or ordering is applied here, only paging. Every order is projected
            // to its id, material name, code, spec and material code.
            var query = await _repository.AsQueryable()
                .Select(order => new PageRawMaterialRrequisitionLevelResponse()
                {
                    Id = order.Id,
                    Name = order.MaterialName,
                    Code = order.OrderCode,
                    MaterialSpec = order.MaterialSpec,
                    MaterialCode = order.MaterialCode
                })
                .ToPageListAsync(request.Page, request.Size, totalNumber, cancellationToken);


            // Total is the unpaged count written back through totalNumber.
            var data = new PagedList<PageRawMaterialRrequisitionLevelResponse>
            {
                Items = query,
                Page = request.Page,
                PageSize = request.Size,
                Total = totalNumber

            };

            return data;
        }





        /// <summary>
        /// 根据筛选条件获取订单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<IEnumerable<OrdersItemResponse>> Orders(ListOrdersRequest request, CancellationToken cancellationToken)
        {

            // Reads from Entities, with all filtering delegated to a Where overload that takes the
            // request object itself.
            return await _repository.Entities
                .Where(request)
                .Select<OrdersItemResponse>()
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// 领料收货的详情
        /// </summary>
        /// <param name="partsOfUseId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<ConcretesItemResponse>> GetConcretes(long partsOfUseId, CancellationToken cancellationToken)
        {
            // Loads every non-standby order. Narrowing by partsOfUseId happens in memory after the
            // quantities are computed.
            var data = await _repository.AsQueryable()
                .Where(t => t.IsStandby == false)
                .Select<ConcretesItemResponse>()
                .ToListAsync();

            var capacities = await _sumCapacityService.GetCapacityAsync(data.Select(t => t.Id).ToList());

            // Loads every back-warehouse record's order id and quantity, not just those for the
            // loaded orders. Each row's share is summed in memory below.
            var dataBackNumber = await _backWarehouseService.AsQueryable()
                .Select(t => new
                {
                    t.OrderId,
                    t.OrderNumber
                })
                .ToListAsync();

            // Computes the remaining and returned quantities for each loaded row.
            foreach (var item in data)
            {

                // A missing apply number counts as 0, as in GetInventoryData.
                item.SurplusGenerationNumber
                    = item.TableNumber - (item.ApplyNumber ?? default(int));

                if (item != null)
                {
                    // Sum over no matches is 0, so orders without returns get BackNumber 0. For
                    // example, returns of 2 and 3 give 5.
                    item.BackNumber =
                        dataBackNumber.Where(t => t.OrderId == item.Id).Sum(t => t.OrderNumber);
                }
            }

            // 如果传递有一个领用指标ID,那么就只返回数据里关联了这个指标的数据
            if (partsOfUseId != 0)
            {
                // A partsOfUseId of 0 means no narrowing. Any other value keeps only the rows
                // linked to that id.
                data = data.Where(t => t.PartsOfUseId == partsOfUseId).ToList();
            }

            // Returns a fresh list of the possibly narrowed rows.
            return data.ToList();

        }

        /// <summary>
        /// 领料收货的详情
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IEnumerable<ConcretesItemResponse>> GetInventoryData(PageInventoryDataRequest request, CancellationToken cancellationToken)
        {

            // Collects ids of orders already scheduled for this warehouse and material code, and
            // those orders are left out of the result. This query runs synchronously through
            // ToList.
            var noExitqQuery = _schedulingService.AsQueryable().Where(t => t.WarehouseId == request.WarehouseId && t.MaterialCode == request.MaterialCode).Select(t => t.OrderId).ToList();

            // Limits results to non-standby orders for the requested warehouse and material. The
            // exclusion filter is added only when at least one scheduled id was found.
            var data = await _repository.AsQueryable()
                .Where(t => t.IsStandby == false)
                .Where(t => t.WarehouseId == request.WarehouseId && t.MaterialCode == request.MaterialCode)
                .WhereIF(noExitqQuery.Count() > 0, t => !noExitqQuery.Contains(t.Id))
                .Select<ConcretesItemResponse>()
                .ToListAsync();

            var capacities = await _sumCapacityService.GetCapacityAsync(data.Select(t => t.Id).ToList());

            // Unlike GetConcretes, back-warehouse rows are limited to the order ids just loaded.
            var dataBackNumber = await _backWarehouseService.AsQueryable().Where(t => data.Select(t => t.Id).Contains(t.OrderId))
                .Select(t => new
                {
                    t.OrderId,
                    t.OrderNumber
                })
                .ToListAsync();

            foreach (var item in data)
            {

                // A null on either side counts as 0. For example, TableNumber 10 with ApplyNumber
                // null gives 10, and TableNumber null with ApplyNumber 4 gives -4.
                item.SurplusGenerationNumber
                    = (item.TableNumber ?? default(int)) - (item.ApplyNumber ?? default(int));

                if (item != null)
                {
                    // Sums every return quantity recorded against the order, giving 0 when there
                    // are none.
                    item.BackNumber =
                        dataBackNumber.Where(t => t.OrderId == item.Id).Sum(t => t.OrderNumber);
                }
            }

            // Returns a new list holding the computed rows.
            return data.ToList();

        }
    }
}
