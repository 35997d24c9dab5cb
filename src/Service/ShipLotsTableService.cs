/*
 * Serves the dynamic API for delivery batches (ship lots). It pages and lists them, dispatches
 * finished material, creates, updates, syncs and deletes rows, marks them delivered, and renders
 * delivery receipts as PDF or Word. DispatchAsync is the central path and runs as one unit of
 * work. It locks the scheduling row, records production batches, inserts the ship lot, raises the
 * delivered amounts on the scheduling and its order, writes status logs and publishes CAP
 * messages, in that order. Other services are resolved from the provider at call time. Set and
 * Sync share private add and update helpers, which choose between them by whether the row already
 * exists.
 */
using DotNetCore.CAP;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Net;
using RenneVik.CAP;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Enums;
using RenneVik.Extensions;
using RenneVik.Request;
using RenneVik.Service;
using RenneVik.Warehouse.Abstraction;
using RenneVik.Warehouse.Request;

namespace RenneVik.CBP.Service
{
    /// <summary>配送批次服务类</summary>
    [Description("配送批次服务类")]
    [DisplayName("配送批次服务类")]
    [ApiDescriptionSettings("CBP", Module = "cbp")]
    public class ShipLotsTableService : BaseService, IShipLotsTableService
    {
        /// <summary>
        /// Used to resolve collaborating services such as the production batch, workshop,
        /// scheduling and status log services on each call, rather than injecting them.
        /// </summary>
        private readonly IServiceProvider _provider;
        private readonly ISqlSugarRepository<Orders> _orderRepository;
        private readonly ISqlSugarRepository<ShipLotsTable> _repository;
        private readonly ISqlSugarRepository<Scheduling> _schedulingrepository;
        private readonly ISqlSugarRepository<StatusChangeLogs> _scLogrepository;
        private readonly ISqlSugarRepository<ProductionBatch> _productionBatchrepository;
        /// <summary>
        /// Supplies the current ProjectId, which scopes receipt queries, and RealName, which is
        /// recorded as the author of status logs.
        /// </summary>
        private readonly IUserManager _userManager;
        /// <summary>
        /// Its WebRootPath locates the receipt template used by GetFilePathAsync.
        /// </summary>
        private readonly IWebHostEnvironment _env;
        /// <summary>
        /// Publishes the material-sync and delivery-message events after a successful dispatch.
        /// </summary>
        private readonly ICapPublisher _capPublisher;
        /// <summary>
        /// Initializes a new instance of the <see cref="ShipLotsTableService"/> class.
        /// </summary>
        /// <param name="repository">The repository.</param>
        public ShipLotsTableService(IServiceProvider provider,
            ISqlSugarRepository<Scheduling> schedulingrepository,
            ISqlSugarRepository<ProductionBatch> productionBatchrepository,
            ISqlSugarRepository<StatusChangeLogs> scLogsrepository,
            ISqlSugarRepository<Orders> orderrepository,
            IWebHostEnvironment env,
            ISqlSugarRepository<ShipLotsTable> repository,
            IUserManager userManager,
            ICapPublisher capPublisher)
            : base(provider)
        {
            _provider = provider;
            _env = env;
            _repository = repository;
            _schedulingrepository = schedulingrepository;
            _scLogrepository = scLogsrepository;
            _orderRepository = orderrepository;
            _productionBatchrepository = productionBatchrepository;
            _userManager = userManager;
            _capPublisher = capPublisher;
        }


        #region 分页列表

        /// <summary>
        /// 获取配送批次分页列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("获取配送批次分页列表")]
        [ApiDescriptionSettings(Name = "page")]
        [HttpPost]
        public virtual async Task<IPagedList<ShipLotsTableItemResponse>> PageAsync(PageShipLotsTableRequest request, CancellationToken cancellationToken = default)
        {
            // The sort comes from the request through OrderBuilder, which is given "Id" and true
            // as its default-sort arguments; ToPagedListAsync then maps each ShipLotsTable row to
            // the item response.
            return await _repository.AsQueryable()
                .OrderBuilder(request, "", "Id", true)
                .ToPagedListAsync<ShipLotsTable, ShipLotsTableItemResponse>(request, cancellationToken)
                ;
        }

        /// <summary>
        /// 获取配送批次列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("获取配送批次列表")]
        [ApiDescriptionSettings(Name = "list")]
        [HttpPost]
        public virtual async Task<IEnumerable<ShipLotsTableItemResponse>> GetListAsync(ShipLotsTableRequest request, CancellationToken cancellationToken = default)
        {
            // Returns every ship-lot row, newest ModifyTime first, mapped by property name with no
            // paging.
            return await _repository.AsQueryable()
                .OrderByDescending(x => x.ModifyTime)
                .Select<ShipLotsTableItemResponse>()
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// 获取单条配送批次对象实例
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [ApiDescriptionSettings(Name = "Get")]
        [HttpGet]
        [DisplayName("获取单条配送批次对象实例")]
        public virtual Task<ShipLotsTableResponse> GetAsync([FromQuery] KeyShipLotsTableRequest request, CancellationToken cancellationToken = default)
        {
            // A missing query object is rejected with D1400 before any database access.
            if (request == null)
            {
                throw Oops.Oh(ErrorCode.D1400);
            }

            // Looks the row up by Id and maps only the first match to the single-record response.
            return _repository.AsQueryable()
                .Where(x => x.Id == request.Id)
                .Select<ShipLotsTableResponse>()
                .FirstAsync(cancellationToken);
        }

        /// <summary>
        /// 获取生产物料配送流水分页列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("获取生产物料配送流水分页列表")]
        [ApiDescriptionSettings(Name = "PageHistoryList")]
        [HttpPost]
        public virtual async Task<IPagedList<PageDeliveryReceiptItemResponse>> GetDeliveryReceiptPageListAsync(PageDeliveryReceiptRequest request, CancellationToken cancellationToken = default)
        {
            // RefAsync lets ToPageListAsync write the total match count back after the query, and
            // that count becomes the page total.
            RefAsync<int> total = 0;

            // Receipts are limited to orders of the current user's project through StirPlantId
            // below.
            long projectId = _userManager.ProjectId;

            // The inner joins drop any ship lot that lacks a scheduling, order or workshop, while
            // the left join keeps rows with no mix ratio, leaving ConcreteLabel null. ClearFilter
            // removes the repository's global query filters, so only the explicit project and
            // TableState >= 0 conditions restrict the rows. Each optional filter applies only when
            // its value is set. The date range needs both dates and includes both ends: a start of
            // 1 March and an end of 31 March keep runs on either boundary.
            var data = await this._repository.AsQueryable()
                                           .InnerJoin<Scheduling>((slt, s) => s.Id == slt.SchedulingId)
                                           .InnerJoin<Orders>((slt, s, o) => o.Id == s.OrderId)
                                           .InnerJoin<ShopFloorInformation>((slt, s, o, sf) => sf.Id == s.ProductionWorkShopId)
                                           .LeftJoin<MaterialRatio>((slt, s, o, sf, mr) => o.RatioPlan == mr.Id)
                                           .ClearFilter()
                                           .Where((slt, s, o, sf, mr) => o.StirPlantId == projectId && o.TableState >= 0)
                                           .WhereIF(request.Id > 0, slt => slt.Id == request.Id)
                                           .WhereIF(request.OrderId > 0, (slt, s, o) => o.Id == request.OrderId)
                                           .WhereIF(request.SchedulingId > 0, slt => slt.SchedulingId == request.SchedulingId)
                                           .WhereIF(request.SclNumber.HasVal(), (slt, s, o) => s.SclNumber == request.SclNumber)
                                           .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, slt => slt.RunTime >= request.StartDate.Value && slt.RunTime <= request.EndDate.Value)
                                           .OrderByDescending(slt => slt.CreateTime)
                                           .Select((slt, s, o, sf, mr) => new PageDeliveryReceiptItemResponse
                                           {
                                               Id = slt.Id,
                                               OrderId = o.OrderCode, //订单号
                                               SclNumber = s.SclNumber,//排程单号
                                               BatchNum = slt.DeliveryTrains,//搅拌批次
                                               DeliveryTrains = slt.DeliveryTrains,//配送车次
                                               CarMessage = slt.CarMessage,//配送车
                                               ConcreteLabel = mr.ConcreteLabel,//工程配比
                                               PcNumber = s.Number,//排程单编号
                                               DistributeItem = o.TableItemName,//配送物料名称
                                               Unit = o.TableItemUnit, //配送单位
                                               DistributeNumber = slt.DistributeNumber, //配送方量
                                               DistributeCount = o.DeliveredNumber, //配送累计方量
                                               OrderNumber = o.TableNumber,//工单方量
                                               RunTime = slt.RunTime, //搅拌时间
                                               Slump = slt.Slump, //坍落度
                                               Status = slt.Status, //状态(1.添加到配送工单 2.顺序完成配送 3.完成配送)
                                               DriverName = slt.DriverName,//司机姓名
                                               TableUseLocation = o.TableUseLocation, //工单使用位置
                                               PouringMethod = slt.PouringMethod, //浇筑方式
                                               TableUsersName = o.TableUsersName, //配送单位
                                               Applicant = o.Applicant,//开单人
                                               DateOfCasting = o.TableDeliveryTime,//浇筑日期
                                               ProjectName = o.ProjectName,//工程名称
                                               ShopFloorName = sf.Name,//车间名称
                                           })
                                           .ToPageListAsync(request.Page, request.Size, total, cancellationToken)
                                           .ConfigureAwait(false);

            // Wraps the page with the request's page number and size and the total filled in by
            // the query.
            return new PagedList<PageDeliveryReceiptItemResponse>() { Items = data, Page = request.Page, PageSize = request.Size, Total = total.Value };
        }

        #endregion

        #region 配送

        /// <summary>
        /// 成品料配送
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [ApiDescriptionSettings(Name = "DispatchAsync")]
        [HttpPost]
        [DisplayName("成品料配送")]
        [UnitOfWork]
        public virtual async Task<bool> DispatchAsync(ShipLotsTableRequest request, CancellationToken cancellationToken = default)
        {
            // Every dispatch needs a scheduling, a positive amount and a trip label, so a zero or
            // negative DistributeNumber fails here before anything is locked.
            if (request == null || request.SchedulingId <= 0 || request.DistributeNumber <= 0M || request.DeliveryTrains.IsEmpty())
            {
                throw Oops.Oh(ErrorCode.P0000001);
            }

            // Off-site deliveries must name the vehicle and run time; on-site ones have these
            // fields cleared so the stored row carries no vehicle data.
            if (request.IsOffSite)
            {
                if (request.CarMessageId <= 0 || !request.RunTime.HasVal())
                {
                    throw Oops.Oh(ErrorCode.P0000001);
                }
            }
            else
            {
                // SqlDateTime.MinValue is the earliest SQL Server datetime, so the non-nullable
                // RunTime column gets a storable placeholder instead of DateTime.MinValue.
                request.RunTime = SqlDateTime.MinValue.Value;
                request.CarMessageId = 0L;
                request.CarMessage = string.Empty;
                request.DriverName = string.Empty;
                request.Slump = string.Empty;
                request.PouringMethod = string.Empty;
            }

            // TranLock reads the scheduling under a row lock inside the unit of work, so
            // concurrent dispatches to the same scheduling take turns when adding to
            // DeliveredNumber.
            var scheduing = await _schedulingrepository.AsQueryable().TranLock().FirstAsync(t => t.Id == request.SchedulingId, cancellationToken);

            // A missing scheduling is rejected with the same error code as bad input.
            if (!scheduing.HasVal())
            {
                throw Oops.Oh(ErrorCode.P0000001);
            }

            // Dispatch is allowed only while the scheduling is produced or already in transit; any
            // other status fails.
            if (scheduing.Status != (short)DeliveryStatus.Transportation && scheduing.Status != (short)DeliveryStatus.Produced)
            {
                throw Oops.Oh("失败");
            }

            var result = false;

            // This change to the scheduling is made in memory only; it is saved by the update
            // below, after the first-delivery check may have replaced it.
            if (request.IsChangeStatus)
            {
                scheduing.Status = (short)SchedulingStatus.Processing3;
            }

            // The mixing batches are written to the scheduling before the ship lot exists; if that
            // step reports false, the method returns false without inserting anything.
            var batchPush = await _provider.GetRequiredService<IProductionBatchService>()//批次写入具体的排程料单
                                                                        .AddAsync(request.SchedulingId, request.ProductionBatches, request.DistributeNumber);

            if (!batchPush)
            {
                return false;
            }


            #region 配送批次

            // Clearing Id makes the insert always create a new row, even when the client sent an
            // existing Id.
            request.Id = 0;

            // Mapster copies matching property names from the request, including the vehicle
            // fields cleared above for on-site deliveries.
            var table = request.Adapt<ShipLotsTable>();

            table.SchedulingId = scheduing.Id;

            #endregion

            // All later bookkeeping runs only when this insert reports success.
            result = await _repository.InsertAsync(table, cancellationToken);

            if (result)
            {
                // Adds this trip to the scheduling's running total: 20 already delivered plus 8
                // now gives 28.
                scheduing.DeliveredNumber += request.DistributeNumber;

                //首车配送的时候更改排程数据状态 为配送中
                if (scheduing.Status != (short)DeliveryStatus.Transportation)
                {
                    // The first delivery moves the scheduling to in-transit; later deliveries find
                    // it there already.
                    scheduing.Status = (short)DeliveryStatus.Transportation;
                }

                // Only Status and DeliveredNumber are written, and IgnoreColumns(true) also skips
                // null-valued columns, so other scheduling fields remain as stored.
                await _schedulingrepository.AsUpdateable(scheduing).
                                UpdateColumns(t => new
                                {
                                    t.Status,
                                    t.DeliveredNumber,
                                })
                                .IgnoreColumns(true)
                                .ExecuteCommandAsync(cancellationToken);

                // The workshop name is used only in the factory status message; a missing workshop
                // leaves shopName null.
                var shopService = _provider.GetService<IShopFloorInformationService>();

                var shop = await shopService.GetAsync(new KeyShopFloorInformationRequest { Id = scheduing.ProductionWorkShopId }, cancellationToken);
                var shopName = shop?.Name;

                // The order is also read under a transaction lock so that its DeliveredNumber
                // increment does not race another dispatch.
                var order = _orderRepository.AsQueryable().TranLock().First(t => t.Id == scheduing.OrderId);

                order.DeliveredNumber += request.DistributeNumber;

                // An overload is recorded only when delivery passes the ordered amount: with
                // TableNumber 10 and delivered 8, a trip of 3 gives 11, so OverloadNumber becomes
                // 1 and OverloadTime becomes now.
                if (order.DeliveredNumber > order.TableNumber)
                {
                    // This is recomputed from the running total on each overloaded trip, so it
                    // always reflects the full excess rather than the excess of one trip.
                    order.OverloadNumber = order.DeliveredNumber - order.TableNumber;

                    order.OverloadTime = DateTime.Now;
                }

                // Any dispatch puts the order into Processing2.
                if (order.TableState != (short)OrderStatus.Processing2)
                {
                    order.TableState = (short)OrderStatus.Processing2;
                }

                // Writes only the order's state, delivered total and overload fields; the affected
                // row count decides whether dispatch continues.
                var id = await _orderRepository.AsUpdateable(order)
                        .UpdateColumns(t => new
                        {
                            t.TableState,
                            t.DeliveredNumber,
                            t.OverloadNumber,
                            t.OverloadTime,
                        }
                        ).IgnoreColumns(true).ExecuteCommandAsync(cancellationToken);

                // Success from here on depends on the order update changing at least one row.
                result = id > 0;

                #region 订单完成确认
                // Ending the scheduling's dispatch is requested only when the caller set
                // IsChangeStatus, and only after the order update succeeded.
                if (result && request.IsChangeStatus)
                {
                    if (!await _provider.GetService<ISchedulingService>().SetEndDispatchAsync(request.SchedulingId, cancellationToken))
                    {
                        return false;
                    }
                }
                #endregion


                // Follow-up steps: one material-sync event for the delivered amount, then three
                // status logs for the order and the factory.
                if (result)
                {
                    #region 生产物料变动

                    //生产物料变动
                    await _capPublisher.PublishAsync("RenneVik.Warehouse.MaterialNameList:SysncMaterial", new BaseSyncMaterialRequest { ProjectId = order.ProjectId, BMMId = order.TableUseLocationId, MaterialId = order.TableItemId, Quantity = request.DistributeNumber, StatDate = DateTime.Now }, cancellationToken: cancellationToken);

                    #endregion


                    //状态变更：订单
                    //先操作生产中
                    var scService = _provider.GetService<IStatusChangeLogsService>();

                    // The first log records the order as in production with its new cumulative
                    // amount; a false result throws instead of returning, so the caller sees an
                    // error.
                    var podR = await scService.AddStatusChangeLogs(
                       new SetStatusChangeRequest { Id = order.Id, Status = (short)OrderStatus.Production, StatusName = L.Get("order_InProduction", "生产中").ToString(), MessageStr = string.Format(L.Get("order_InProductionStr", "搅拌站生产中，已生产{0}m³").ToString(), order.DeliveredNumber), CreateName = _userManager.RealName, SourceType = (short)EnumSourceType.Orders }, false, cancellationToken);

                    if (!podR)
                    {
                        throw Oops.Oh("插入配送记录失败");
                    }

                    //再操作智慧工厂

                    var sookR = await scService.AddStatusChangeLogs(
                         new SetStatusChangeRequest { Id = order.Id, Status = (short)OrderStatus.Ongoing, StatusName = L.Get("order_Inprogress", "配送中").ToString(), MessageStr = string.Format(L.Get("order_InprogressStr", "已配送{0}m³").ToString(), order.DeliveredNumber), CreateName = _userManager.RealName, SourceType = (short)EnumSourceType.Orders }, false, cancellationToken);

                    if (!sookR)
                    {
                        throw Oops.Oh("插入配送记录失败");
                    }


                    // The factory log reports this trip's amount with the workshop name, and it
                    // passes true where the two order logs pass false.
                    var sookS = await scService.AddStatusChangeLogs(
                        new SetStatusChangeRequest { Id = order.Id, Status = (short)OrderStatus.Ongoing, StatusName = L.Get("order_transportation", "配送").ToString(), MessageStr = string.Format(L.Get("workshop_InprogressStr", "{0}本次配送{1}m³").ToString(), shopName, request.DistributeNumber), CreateName = _userManager.RealName, SourceType = (short)EnumSourceType.Factory }, true, cancellationToken);

                    if (!sookS)
                    {
                        throw Oops.Oh("插入配送记录失败");
                    }
                }
            }

            // When the insert or the order update did not succeed, the method returns false and
            // publishes no delivery message.
            if (!result)
            {
                return result;
            }


            #region 消息队列
            // Announces the delivery with the order Id and the vehicle text, which is empty for
            // on-site deliveries.
            await _capPublisher.PublishAsync("RenneVik.CBP.Orders:SendDeliveryMessage",
                new ValueText<long>
                {
                    Value = scheduing.OrderId,
                    Text = request.CarMessage
                },
                cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            #endregion

            return result;
        }
        #endregion


        #region 设置配送批次

        /// <summary>
        /// 设置配送批次
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("设置配送批次")]
        [ApiDescriptionSettings(Name = "Set")]
        [HttpPost]
        public virtual async Task<bool> SetAsync(SetShipLotsTableRequest request, CancellationToken cancellationToken = default)
        {
            // Rejects a missing request with D1400.
            if (request == null)
            {
                throw Oops.Oh(ErrorCode.D1400);
            }
            var result = false;
            // An Id counts as an update only if it is positive and a row with that Id exists; a
            // positive Id with no matching row falls through to an insert.
            var isUpdate = request.Id > 0L;

            if (isUpdate)
            {
                isUpdate = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
            }

            if (isUpdate)
            {
                // Updates go through UpdateAsync, which skips null columns; the insert path
                // discards the new Id that AddAsync returns.
                result = await this.UpdateAsync(request, cancellationToken);
            }
            else
            {
                (result, _) = await this.AddAsync(request, cancellationToken);
            }

            return result;
        }

        /// <summary>
        /// 同步配送批次
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("同步配送批次")]
        [NonAction]
        public virtual async Task<bool> SyncAsync(SyncRequest<SetShipLotsTableRequest> request, CancellationToken cancellationToken = default)
        {
            // The result starts as a failure, so a request that neither deletes nor carries data
            // ends as a failed sync.
            var result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);

            // Deletion needs a positive BusinessId; DeleteAsync throws D1500 for a missing row
            // instead of returning false, so that error escapes this method.
            if (request.IsDeleted && request.BusinessId > 0)
            {
                result = await this.DeleteAsync(new KeyShipLotsTableRequest { Id = request.BusinessId }, cancellationToken)
                    ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                    : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else if (request.Data.HasVal())
            {
                if (request.BusinessId > 0)
                {
                    // A positive BusinessId overrides whatever Id the payload carries, so the sync
                    // targets the locally known row.
                    request.Data.Id = request.BusinessId;
                }

                // As in SetAsync, a positive Id that matches no row is treated as an insert.
                var isUpdate = request.Data.Id > 0L;

                if (isUpdate)
                {
                    isUpdate = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
                }

                if (isUpdate)
                {
                    // BusinessId is set to the updated row's Id so the published result names it.
                    request.BusinessId = request.Data.Id;
                    result = await this.UpdateAsync(request.Data, cancellationToken)
                        ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                        : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
                else
                {
                    // Item1 reports success and Item2 holds the new Id; BusinessId is replaced
                    // only when the insert succeeded.
                    var tuple = await this.AddAsync(request.Data, cancellationToken);
                    if (tuple.Item1)
                    {
                        request.BusinessId = tuple.Item2;
                    }
                    result = tuple.Item1
                        ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                        : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
            }

            // True comes back only when the sync succeeded and a result event Id was given; a
            // successful sync without an event Id still returns false.
            if (result != null && result.SyncStatus == Enums.SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
            {
                await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);

                return true;
            }

            return false;
        }

        /// <summary>
        /// 删除配送批次
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("删除配送批次")]
        [ApiDescriptionSettings(Name = "Delete")]
        [HttpDelete]
        public virtual async Task<bool> DeleteAsync([FromQuery] KeyShipLotsTableRequest request, CancellationToken cancellationToken = default)
        {
            // Rejects a missing request with D1400.
            if (request == null)
            {
                throw Oops.Oh(ErrorCode.D1400);
            }

            //判断是否存在
            var has = await this._repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
            if (!has)
            {
                throw Oops.Oh(ErrorCode.D1500);
            }

            // The existence check above means a missing row surfaces as D1500 rather than as a
            // false return.
            return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
        }


        /// <summary>
        /// 设置成品料为已完成配送
        /// </summary>
        /// <param name="id"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("设置成品料为已完成配送")]
        [ApiDescriptionSettings(Name = "SetEndShipLotsTable")]
        [HttpPost]
        public virtual async Task<bool> SetEndShipLotsTableAsync(long id, CancellationToken cancellationToken = default)
        {
            // Ids of zero or below, and Ids with no row, are rejected with P0000001.
            if (id <= 0)
            {
                throw Oops.Oh(ErrorCode.P0000001);
            }

            // Reads the whole row, but only Status is written back below.
            var data = await _repository.GetByIdAsync(id, cancellationToken);
            if (!data.HasVal())
            {
                throw Oops.Oh(ErrorCode.P0000001);
            }

            //改为完成配送

            data.Status = (short)SchedulingStatus.Processing3;

            // Saves only the Status column; the result is true when at least one row changed.
            var result = await _repository.AsUpdateable(data)
                         .UpdateColumns(it => new { it.Status }).IgnoreColumns(true).ExecuteCommandAsync(cancellationToken);

            var num = result > 0;

            return num;
        }


        /// <summary>
        /// 设置成品料为已完成配送
        /// </summary>
        /// <param name="SchedulingId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("根据生产表ID设置成品料为已完成配送")]
        [ApiDescriptionSettings(Name = "SetEndShipLotsTableByBatchSchId")]
        [HttpPost]
        public virtual async Task<bool> SetEndShipLotsTableByBatchSchIdAsync(long SchedulingId, CancellationToken cancellationToken = default)
        {
            // Marks every ship lot of one scheduling as delivered and logs completion on its
            // order.
            if (SchedulingId <= 0)
            {
                throw Oops.Oh(ErrorCode.P0000001);
            }


            // Loads all ship lots of the scheduling; with none the method returns true without
            // logging or updating.
            var _list = await _repository.AsQueryable().Where(t => t.SchedulingId == SchedulingId).ToListAsync(cancellationToken);

            if (!_list.HasVal<ShipLotsTable>())
            {
                return true;
            }

            // The status changes in memory here and reaches the database only in the batch update
            // at the end.
            _list.ForEach(t => t.Status = (short)SchedulingStatus.Processing3);

            ISchedulingService scheduling = _provider.GetService<ISchedulingService>();

            // A missing scheduling returns false before any log is written.
            var _scheduling = await scheduling.GetAsync(new KeySchedulingRequest { Id = SchedulingId }, cancellationToken);//生产配送中，已配送完成

            if (!_scheduling.HasVal())
            {
                return false;
            }
            var scService = _provider.GetService<IStatusChangeLogsService>();

            // The completion log is written before the ship-lot update, using the workshop name
            // and the scheduling's delivered total, such as 28 m³; a false result throws.
            var sooR = await scService.AddStatusChangeLogs(
               new SetStatusChangeRequest { Id = _scheduling.OrderId, Status = (short)OrderStatus.Processing3, StatusName = L.Get("order_Inprogress_End", "配送完成").ToString(), MessageStr = string.Format(L.Get("order_InprogressStr_End", "{0}配送完成，共配送{1}m³").ToString(), _scheduling.ProductionWorkShop, _scheduling.DeliveredNumber), CreateName = _userManager.RealName, SourceType = (short)EnumSourceType.Orders }, false, cancellationToken);

            if (!sooR)
            {
                throw Oops.Oh("插入配送记录失败");
            }



            // Writes only the Status column for the whole list in one call; true when at least one
            // row changed.
            var result = await _repository.AsUpdateable(_list)
                         .UpdateColumns(t => new { t.Status }).IgnoreColumns(true).ExecuteCommandAsync(cancellationToken);

            var num = result > 0;

            return num;
        }


        /// <summary>
        /// 根据生产单Id生成pdf文件并返回生成文件的路径
        /// </summary>
        /// <param name="request">配送批次Id</param>
        /// <param name="cancellationToken"></param>
        /// <returns>生成文件的路径</returns>
        [DisplayName("根据生产单Id生成pdf文件并返回生成文件的路径")]
        [ApiDescriptionSettings(Name = "GetFilePath")]
        [HttpGet]
        public virtual async Task<FileResult> GetFilePathAsync([FromQuery] KeyOrdersRequest request, CancellationToken cancellationToken)
        {
            long projectId = _userManager.ProjectId;

            // An absent Section becomes an empty string, which is copied into every receipt row.
            string section = "";

            if (request.Section.HasVal())
            {
                section = request.Section;
            }

            // An order Id of zero or below is passed through unchanged, and the helper then drops
            // the order filter and returns all receipts of the project.
            IEnumerable<DeliveryReceiptItemResponse> data = await GetShipLotsTableByOrderIdAsync(request.Id, section, cancellationToken);


            if (!data.HasVal())
            {
                // An empty result throws rather than rendering an empty document.
                throw Oops.Oh("not Data");
            }



            // Both formats render from the same Word template under the web root.
            var path = Path.Combine(_env.WebRootPath, "template", "DeliveryBatches.docx");




            // The template receives the rows under the name items.
            var user = new { items = data.ToList() };

            // Any format other than "docx", compared without regard to case, produces a PDF: null,
            // blank and "pdf" give a PDF, while "DOCX" gives Word.
            if (string.IsNullOrWhiteSpace(request.Format) || !string.Equals("docx", request.Format, StringComparison.OrdinalIgnoreCase))
            {
                return Pdf(user, path, $@"DeliveryBatches_{request.Id}.pdf");
            }
            else
            {
                return Word(user, path, $@"DeliveryBatches_{request.Id}.docx");
            }



        }

        /// <summary>
        /// 根据生产单Id获取配送明细数据
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="section"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("根据生产单Id获取配送明细数据")]
        [ApiDescriptionSettings(Name = "GetShipLotsTableByOrderId")]
        [HttpPost]
        private async Task<IEnumerable<DeliveryReceiptItemResponse>> GetShipLotsTableByOrderIdAsync(long orderId, string section, CancellationToken cancellationToken)
        {
            // Runs the same joins and project scope as the paged receipt query, with no date
            // filters and no ordering, and returns every match.
            long projectId = _userManager.ProjectId;

            // ClearFilter drops global filters here too, and the section text is copied into each
            // row because the query has no column for it.
            var data = await this._repository.AsQueryable()
                                           .InnerJoin<Scheduling>((slt, s) => s.Id == slt.SchedulingId)
                                           .InnerJoin<Orders>((slt, s, o) => o.Id == s.OrderId)
                                           .InnerJoin<ShopFloorInformation>((slt, s, o, sf) => sf.Id == s.ProductionWorkShopId)
                                           .LeftJoin<MaterialRatio>((slt, s, o, sf, mr) => o.RatioPlan == mr.Id)
                                           .ClearFilter()
                                           .Where((slt, s, o, sf, mr) => o.StirPlantId == projectId && o.TableState >= 0)
                                           .WhereIF(orderId > 0, (slt, s, o) => o.Id == orderId)
                                           .Select((slt, s, o, sf, mr) => new DeliveryReceiptItemResponse
                                           {
                                               Id = slt.Id,
                                               OrderId = o.OrderCode, //订单号
                                               Section = section, //部位
                                               SclNumber = s.SclNumber,//排程单号
                                               BatchNum = slt.DeliveryTrains,//搅拌批次
                                               DeliveryTrains = slt.DeliveryTrains,//配送车次
                                               CarMessage = slt.CarMessage,//配送车
                                               ConcreteLabel = mr.ConcreteLabel,//工程配比
                                               PcNumber = s.Number,//排程单编号
                                               DistributeItem = o.TableItemName,//配送物料名称
                                               Unit = o.TableItemUnit, //配送单位
                                               DistributeNumber = slt.DistributeNumber, //配送方量
                                               DistributeCount = o.DeliveredNumber, //配送累计方量                                               
                                               OrderNumber = o.TableNumber,//工单方量
                                               RunTime = slt.RunTime, //搅拌时间
                                               Slump = slt.Slump, //坍落度																												
                                               Status = slt.Status, //状态(1.添加到配送工单 2.顺序完成配送 3.完成配送)
                                               DriverName = slt.DriverName,//司机姓名
                                               TableUseLocation = o.TableUseLocation, //工单使用位置
                                               PouringMethod = slt.PouringMethod, //浇筑方式
                                               TableUsersName = o.TableUsersName, //配送单位
                                               Applicant = o.Applicant,//开单人
                                               DateOfCasting = o.TableDeliveryTime,//浇筑日期
                                               ProjectName = o.ProjectName,//工程名称
                                               ShopFloorName = sf.Name,//车间名称
                                           })
                                           .ToListAsync(cancellationToken);

            return data;
        }

        #endregion


        #region 自定义方法

        /// <summary>
        /// 获取排产的配送批次
        /// </summary>
        [NonAction]
        public async Task<IEnumerable<ShipLotsTableItemResponse>> GetListBySchId(IEnumerable<long> schedulingIds, CancellationToken cancellationToken = default) =>
            await _repository.AsQueryable().Where(x => schedulingIds.Contains(x.SchedulingId)).Select<ShipLotsTableItemResponse>().ToListAsync(cancellationToken);

        /// <summary>
        /// 获取订单的排产的配送批次
        /// </summary>
        [NonAction]
        public async Task<IEnumerable<ShipLotsTableItemResponse>> GetShipLotsTableBashByOrderIdsAsync(IEnumerable<long> orderIds, CancellationToken cancellationToken = default) =>
            await _repository.AsQueryable().InnerJoin<Scheduling>((slt, s) => s.Id == slt.SchedulingId)
                .Where((slt, s) => orderIds.Contains(s.OrderId)).Select<ShipLotsTableItemResponse>().ToListAsync(cancellationToken);

        /// <summary>
        /// Returns whether the insert worked together with the new Id, which is 0 on failure.
        /// </summary>
        private async Task<(bool, long)> AddAsync(SetShipLotsTableRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null)
            {
                throw Oops.Oh(ErrorCode.D1400);
            }
            // The mapped entity keeps the request's Id, and rows are inserted only when HasVal
            // accepts the mapped entity.
            var entity = request.Adapt<ShipLotsTable>();
            var result = false;
            if (entity.HasVal<ShipLotsTable>())
            {
                if (await _repository.InsertAsync(entity, cancellationToken))
                {
                    // Success also needs the entity to hold a positive Id after the insert.
                    result = entity.Id > 0L;
                }
            }
            return (result, result ? entity.Id : 0L);
        }

        /// <summary>
        /// Updates the row matching the request's Id from the mapped entity.
        /// </summary>
        private async Task<bool> UpdateAsync(SetShipLotsTableRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null)
            {
                throw Oops.Oh(ErrorCode.D1400);
            }

            var entity = request.Adapt<ShipLotsTable>();

            var result = false;

            if (entity.HasVal<ShipLotsTable>())
            {
                // IgnoreColumns(true) leaves out null-valued properties, so a request can change
                // some fields without clearing the rest; true means at least one row changed.
                result = await _repository.AsUpdateable(entity)
                    .IgnoreColumns(true)
                    .ExecuteCommandAsync(cancellationToken) > 0;
            }

            return result;
        }




        /// <summary>
        /// 有效值处理
        /// </summary>
        /// <param name="exportName"></param>
        /// <returns></returns>
        private string ProcessExportName(string exportName)
        {
            // A blank name is replaced by the current time in yyyyMMdd-HH-mm-ss form, which has no
            // dot and so gets .docx appended below.
            if (string.IsNullOrWhiteSpace(exportName))
            {
                exportName = (DateTime.Now.ToString("yyyyMMdd-HH-mm-ss") ?? "");
            }

            // 获取文件扩展名  
            string extension = Path.GetExtension(exportName);

            // 如果没有扩展名或扩展名不是.docx，则处理exportName  
            if (string.IsNullOrWhiteSpace(extension))
            {
                // 如果没有扩展名，默认添加.docx  
                exportName += ".docx";
            }
            else if (!extension.Equals(".docx", StringComparison.OrdinalIgnoreCase))
            {
                // 如果扩展名不是.docx，则修改扩展名  
                exportName = Path.ChangeExtension(exportName, ".docx");
            }

            // The result always ends in .docx: "report" gives "report.docx", "report.pdf" gives
            // "report.docx", and "report.DOCX" stays as it is.
            return exportName;
        }

        /// <summary>
        /// 确保目录存在  
        /// </summary>
        /// <param name="directoryPath"></param>
        private void EnsureDirectoryExists(string directoryPath)
        {
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }
        /// <summary>
        /// Removes a file when present; an IOException is written to the console and swallowed,
        /// while other exceptions propagate.
        /// </summary>
        private void DeleteFileIfExists(string path)
        {
            if (System.IO.File.Exists(path))
            {
                try
                {
                    System.IO.File.Delete(path);
                }
                catch (IOException ex)
                {
                    // 处理文件删除异常  
                    Console.WriteLine($"删除文件失败 {path}: {ex.Message}");
                }
            }
        }


        #endregion
    }
}
