/*
 * Records raw material requisition rows for orders and serves them through paged reports, status
 * changes, and create, update and delete endpoints. The order-driven AddAsync reads one order and
 * the ratio details of its colour card. It scales each detail by the order's remaining quantity,
 * inserts one requisition row per detail, and can publish warehouse use-apply requests over CAP.
 * UpdateApply receives the warehouse audit result, finds the row by the OuterId carried in those
 * requests, and writes back the status. SetAsync and SyncAsync choose between the private AddAsync
 * and UpdateAsync by checking whether the id already exists in the table.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using DotNetCore.CAP;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenneVik.CAP;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Enums;
using RenneVik.Request;
using RenneVik.Warehouse.Abstraction;
using RenneVik.Warehouse.Request;

namespace RenneVik.CBP.Service
{
    /// <summary>
    /// 原材料申领批次服务类
    /// </summary>
    [Description("原材料申领批次服务类")]
    [DisplayName("原材料申领批次服务类")]
    [ApiDescriptionSettings("CBP", Module = "cbp")]
    public class RawMaterialRrequisitionService : IDynamicApiController, IRawMaterialRrequisitionService
    {
        private readonly IServiceProvider _provider;

        private readonly ICapPublisher _capPublisher;
        private readonly IUserManager _userManager;

        /// <inheritdoc cref="RawMaterialRrequisition" />
        private readonly ISqlSugarRepository<RawMaterialRrequisition> _repository;
        private readonly ISqlSugarRepository<ProductionBatch> _productionBatchrepository;
        private readonly ISqlSugarRepository<Orders> _ordersRepository;
        private readonly ISqlSugarRepository<Scheduling> _schedulingRepository;
        private readonly ISqlSugarRepository<MaterialRatioDetail> _materialRatioDetailRepository;

        [DisplayName("获取生产物料使用报表")]
        [ApiDescriptionSettings(Name = "getPages"), HttpPost]
        public virtual async Task<IPagedList<PageUseRawMaterialResponse>> GetClaimReceiptPageListAsync(PageUseRawMaterialRequest request, CancellationToken cancellationToken = default)
        {
            // 获取当前登录人的项目ID
            var _projectId = _userManager.ProjectId;
            // Receives the total row count that ToPageListAsync fills in, so one call yields both
            // the page and the count.
            var _total = (RefAsync<int>)0;
            // ClearFilter removes the repository's global query filters, so only the conditions
            // written here apply: the order belongs to the current user's project and has
            // TableState 3. The date range applies only when both dates are given and includes the
            // whole end day. For example, StartDate 1 March and EndDate 3 March keep rows whose
            // CreateTime date is at least 1 March and before 4 March.
            var list = await _repository.AsQueryable().InnerJoin<Orders>((r, o) => o.Id == r.OrderId)
                .ClearFilter()
                .Where((r, o) => o.StirPlantId == _projectId && o.TableState == 3)
                .WhereIF(!request.Name.IsEmpty(), r => r.RawMaterialName.Contains(request.Name))
                .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, r => r.CreateTime.Date >= request.StartDate.Value && r.CreateTime.Date < request.EndDate.Value.AddDays(1).Date)
                .Select((r, o) => new PageUseRawMaterialResponse
                {
                    Id = r.Id,
                    RawMaterialCode = r.RawMaterialCode,
                    RawMaterialName = r.RawMaterialName,
                    RawMaterialNumber = r.RawMaterialNumber,
                    RawMaterialUnit = r.RawMaterialUnit,
                    ApplicationStatus = r.ApplicationStatus,
                    MaterialApplicant = r.Applicant,
                    CreateTime = r.CreateTime,
                    TableItemCode = o.TableItemCode,
                    TableItemName = o.TableItemName,
                    TableNumber = o.TableNumber,
                    TableItemUnit = o.TableItemUnit,
                    TableUseLocation = o.TableUseLocation,
                    TableDeliveryTime = o.TableDeliveryTime,
                    Applicant = o.Applicant,
                    ApplyTime = o.CreateTime
                })
                .OrderBuilder(request)
                .ToPageListAsync(request.Page, request.Size, _total, cancellationToken);
            // The total comes from the RefAsync filled by the query, not from the size of this
            // page.
            return new PagedList<PageUseRawMaterialResponse>
            {
                Items = list,
                Page = request.Page,
                PageSize = request.Size,
                Total = _total,
            };
        }
        /// <inheritdoc />
        [DisplayName("新增生成物料申领流水-NEW")]
        [NonAction]
        public async Task<bool> AddAsync(long orderId, CancellationToken cancellationToken = default)
        {
            // Loads the order whose remaining quantity and colour card drive all the rows built
            // below.
            var _order = await _ordersRepository.GetFirstAsync(e => e.Id == orderId, cancellationToken);
            // Takes only the ratio details of the order's colour card, projected to the fields
            // used for quantities and item identity.
            var _materialRatioDetails = await _materialRatioDetailRepository.AsQueryable().Where(e => e.ColorCardId == _order.ColorNumberId)
                .Select(e => new { e.TableItemId, e.TableItemCode, e.TableItemName, e.Type, e.Number, e.Unit, e.StandardQuantitiy }).ToListAsync(cancellationToken);
            // For each of the types 1, 3, 4 and 5, sums the detail Numbers and multiplies the sum
            // by the remaining quantity (Number - OutNumber). For example, Number 10 and OutNumber
            // 4 give 6, and type-1 details with Numbers 2 and 3 give 6 × 5 = 30. A type with no
            // details gets 0 through DefaultIfEmpty.
            var type = new List<int>() { 1, 3, 4, 5 }.Select(type =>
            {
                var _total = _materialRatioDetails.Where(e => e.Type == type).Select(s => s.Number).DefaultIfEmpty(0).Sum();
                var _number = _order.Number - _order.OutNumber;
                return new
                {
                    type,
                    number = _number * _total
                };

            }).ToList();
            // Only types that have details produce rows, and details of any type other than 0, 1,
            // 3, 4 and 5 produce none. Each row's quantity is the type total divided by
            // StandardQuantitiy, then multiplied by the detail's Number. Continuing the example, a
            // type-1 detail with StandardQuantitiy 5 and Number 2 gets 30 / 5 × 2 = 12. Rows are
            // created with status Completed and with the current user as applicant.
            var list = type.Where(type => _materialRatioDetails.Any(e => e.Type == type.type)).SelectMany(type =>
            {
                var _materialRatioDetails1 = _materialRatioDetails.Where(e => e.Type == type.type).ToList();
                return _materialRatioDetails1.Select(s => new RawMaterialRrequisition
                {
                    OrderId = _order.Id,
                    RawMaterialId = s.TableItemId,
                    RawMaterialCode = s.TableItemCode,
                    RawMaterialName = s.TableItemName,
                    RawMaterialNumber = type.number / s.StandardQuantitiy * s.Number,
                    RawMaterialUnit = s.Unit,
                    ApplicationStatus = ApplyStatus.Completed,
                    Applicant = _userManager.RealName,
                    Notes = _order.Notes,
                    TableDeliveryTime = _order.TableDeliveryTime
                });

            }).ToList();
            // Type-0 details are scaled by the sum of all four type totals rather than by a single
            // type. For example, totals of 30, 0, 12 and 0 give 42, so a type-0 detail with
            // StandardQuantitiy 6 and Number 1 gets 7.
            if (_materialRatioDetails.Any(e => e.Type == 0))
            {
                var _totalNumber = type.Sum(s => s.number);
                list.AddRange(_materialRatioDetails.Where(e => e.Type == 0).Select(s => new RawMaterialRrequisition
                {
                    OrderId = _order.Id,
                    RawMaterialId = s.TableItemId,
                    RawMaterialCode = s.TableItemCode,
                    RawMaterialName = s.TableItemName,
                    RawMaterialNumber = _totalNumber / s.StandardQuantitiy * s.Number,
                    RawMaterialUnit = s.Unit,
                    ApplicationStatus = ApplyStatus.Completed,
                    Applicant = _userManager.RealName,
                    Notes = _order.Notes,
                    TableDeliveryTime = _order.TableDeliveryTime
                }));
            }

            // Inserts every built row in one statement; an empty list still reaches this call.
            var result = await _repository.AsInsertable(list).ExecuteCommandAsync(cancellationToken);
            // Publishing happens only when some detail has a positive type. The message then
            // carries every row in the list, type-0 rows included, each marked AutoPass. The row
            // Id is sent as OuterId, and UpdateApply uses it to find the row when the audit result
            // comes back.
            if (_materialRatioDetails.Any(p => p.Type > 0))
            {
                await _capPublisher.PublishAsync(CAPConfig.Topic_Warehouse_UseApply, list.Select(s => new AddApplyRequest()
                {
                    MaterialNameListId = s.RawMaterialId,
                    AutoPass = true,
                    IsCollect = false,
                    ApplyNum = s.RawMaterialNumber,
                    HopeArriveTime = s.TableDeliveryTime,
                    TakeUserTeamId = _order.TeamId.ToString(),
                    TakeUserTeamName = _order.TeamName,
                    OuterId = s.Id.ToString(),
                    UseById = _order.TableUseLocationId.ToString(),
                    Usage = s.Notes
                }).ToList(), cancellationToken: cancellationToken);
            }
            // Returns true on every path that does not throw, so failures surface only as
            // exceptions.
            return true;
        }

        /// <inheritdoc />
        [DisplayName("变更审批结果状态（0、待审核 ,1、同意,2不同意）")]
        [ApiDescriptionSettings(Name = "ChangeStatus"), HttpPost]
        public virtual async Task<bool> ChangeStatusAsync(ChangeStatusRequest request, CancellationToken cancellationToken = default)
        {
            // Both the request and its production batch id are required.
            if (!request.HasVal() || !request.productionBatchId.HasVal())
                throw Oops.Oh(ErrorCode.D0000);
            // Accepts only 0, 1 and 2; any other status is rejected before the database is read.
            if (!new List<long> { 0, 1, 2 }.Any(s => s == request.ApplicationStatus))
                throw Oops.Oh(ErrorCode.D2004);
            // Takes the first row of the batch, so only one row is updated even when several rows
            // share the batch id.
            var _result = await _repository.AsQueryable().FirstAsync(t => t.ProductionBatchId == request.productionBatchId, cancellationToken);
            if (!_result.HasVal())
                throw Oops.Oh(ErrorCode.D2004);
            // The copy keeps the key of the loaded row. UpdateColumns then writes only
            // ApplicationStatus for that key, and the method returns true when at least one row
            // changed.
            var model = _result.Adapt<RawMaterialRrequisition>();
            // 0, 1 and 2 are the values of ApplyStatus: pending, approved and refused.
            model.ApplicationStatus = (ApplyStatus)request.ApplicationStatus;
            return await _repository.AsUpdateable(model).UpdateColumns(t => t.ApplicationStatus).ExecuteCommandAsync(cancellationToken) > 0;
        }

        /// <inheritdoc />
        [DisplayName("获取已审核通过项目id的数量统计🔖")]
        [ApiDescriptionSettings(Name = "GetSumItemNumber")]
        [HttpPost]
        public virtual async Task<IEnumerable<SumResponse>> GetSumItemNumberAsync(KeyShopFloorInformationRequest request, CancellationToken cancellationToken = default)
        {
            // A null tableItemTypeId matches only rows whose type is null, not all rows. A null
            // status matches rows with status null, 0 or 1. The aggregate without grouping yields
            // a one-element list holding the sum of TableNumber.
            return await _repository.AsQueryable().Where(e => e.StirPlantId == request.id)
                 .WhereIF(request.tableItemTypeId != null, e => e.TableItemTypeId == request.tableItemTypeId)
                 .WhereIF(request.tableItemTypeId == null, e => e.TableItemTypeId == null)
                 .WhereIF(!request.tableItemName.IsEmpty(), e => e.TableItemName == request.tableItemName)
                 .WhereIF(request.status != null, e => e.Status == request.status)
                 .WhereIF(request.status == null, e => e.Status == null || SqlFunc.ContainsArray(new List<int>() { 0, 1 }, e.Status))
                 .WhereIF(request.tableItemId != null, e => e.TableItemId == request.tableItemId).Select(e => new SumResponse
                 {
                     sum = SqlFunc.AggregateSum(e.TableNumber)
                 }).ToListAsync(cancellationToken);
        }

        /// <inheritdoc />
        public async Task<bool> UpdateApply(ApplyAuditRequest request, CancellationToken cancellationToken)
        {
            // Returns true on every path, including a missing request, an empty OuterId and an
            // unknown id, none of which change any row.
            if (!request.HasVal() || request.OuterId.IsEmpty()) return true;
            var model = await _repository.GetByIdAsync(request.OuterId);
            if (!model.HasVal())
            {
                return true;
            }
            // An approved audit sets Completed; any other result sets Review_Failed. Only that
            // column is written.
            model.ApplicationStatus = request.IsApproved ? ApplyStatus.Completed : ApplyStatus.Review_Failed;
            await _repository.AsUpdateable(model).UpdateColumns(it => new { it.ApplicationStatus }).ExecuteCommandAsync(cancellationToken);
            return true;
        }

        /// <inheritdoc cref="RawMaterialRrequisitionService" />
        public RawMaterialRrequisitionService(
            IServiceProvider provider,
            ISqlSugarRepository<ProductionBatch> productionBatchrepository,
            ICapPublisher capPublisher, IUserManager userManager,
            ISqlSugarRepository<RawMaterialRrequisition> repository,
            ISqlSugarRepository<Orders> ordersRepository,
            ISqlSugarRepository<Scheduling> schedulingRepository,
            ISqlSugarRepository<MaterialRatioDetail> materialRatioDetailRepository)
        {
            _provider = provider;
            _userManager = userManager;
            _capPublisher = capPublisher;
            _productionBatchrepository = productionBatchrepository;
            _repository = repository;
            _ordersRepository = ordersRepository;
            _schedulingRepository = schedulingRepository;
            _materialRatioDetailRepository = materialRatioDetailRepository;
        }
        /// <inheritdoc />
        [DisplayName("获取申领批次分页列表")]
        [ApiDescriptionSettings(Name = "page"), HttpPost]
        public virtual async Task<IPagedList<PageRawMaterialRrequisitionItemResponse>> PageAsync(PageRawMaterialRrequisitionRequest request, CancellationToken cancellationToken = default)
        {
            // Applies only the request's ordering and paging; no filter conditions are added.
            return await _repository.AsQueryable().OrderBuilder(request).ToPagedListAsync<RawMaterialRrequisition, PageRawMaterialRrequisitionItemResponse>(request, cancellationToken);
        }

        /// <inheritdoc />
        [DisplayName("获取原材料申领批次列表")]
        [ApiDescriptionSettings(Name = "list"), HttpPost]
        public virtual async Task<IEnumerable<RawMaterialRrequisitionResponse>> GetListAsync(RawMaterialRrequisitionRequest request, CancellationToken cancellationToken = default)
        {
            // Returns all rows mapped to the response type, most recently modified first.
            return await _repository.AsQueryable().OrderByDescending(x => x.ModifyTime).Select<RawMaterialRrequisitionResponse>().ToListAsync(cancellationToken);
        }

        /// <inheritdoc />
        [ApiDescriptionSettings(Name = "Get"), HttpGet, DisplayName("获取单条原材料申领批次对象实例")]
        public virtual Task<RawMaterialRrequisitionResponse> GetAsync(KeyRawMaterialRrequisitionRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw Oops.Oh(ErrorCode.D0000);
            // Matches only on Id and maps the row straight to the response type.
            return _repository.AsQueryable().Where(x => x.Id == request.Id).Select<RawMaterialRrequisitionResponse>().FirstAsync(cancellationToken);
        }

        /// <summary>
        /// 设置申领批次
        /// </summary>
        /// <param name="request">添加或更新申领批次请求</param>
        /// <param name="cancellationToken">取消任务</param>
        /// <returns></returns>
        [ApiDescriptionSettings(Name = "Set"), HttpPost, DisplayName("设置申领批次")]
        public virtual async Task<bool> SetAsync(SetRawMaterialRrequisitionRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw Oops.Oh(ErrorCode.D0000);

            var result = false;

            // A non-positive id is treated as new without querying; a positive id that is not in
            // the table is also inserted.
            var isExist = request.Id > 0;
            if (isExist)
                isExist = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);

            if (isExist) result = await UpdateAsync(request, cancellationToken);
            else (result, _) = await AddAsync(request, cancellationToken);

            return result;
        }

        /// <inheritdoc />
        [NonAction, DisplayName("同步申领批次")]
        public virtual async Task<bool> SyncAsync(SyncRequest<SetRawMaterialRrequisitionRequest> request, CancellationToken cancellationToken = default)
        {
            // Starts as a failure, so a request that is neither a delete nor carries data ends as
            // Fail.
            var syncResult = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);

            // 删除申领批次
            if (request.IsDeleted && request.BusinessId > 0)
            {
                // DeleteAsync throws D1011 when the row does not exist, so a delete of a missing
                // id raises an exception rather than producing Fail.
                syncResult = await DeleteAsync(new KeyRawMaterialRrequisitionRequest { Id = request.BusinessId }, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else if (request.Data.HasVal())
            {
                // A positive BusinessId overrides the id inside the data, so the sync targets the
                // already-known row.
                if (request.BusinessId > 0) request.Data.Id = request.BusinessId;

                var isExist = request.Data.Id > 0;
                if (isExist)
                {
                    isExist = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
                }
                if (isExist)
                {
                    // Keeps BusinessId aligned with the row that was actually updated.
                    request.BusinessId = request.Data.Id;
                    syncResult = await UpdateAsync(request.Data, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }

                // 新增数据处理
                else
                {
                    var (isSuccess, insertedId) = await AddAsync(request.Data, cancellationToken);
                    // After an insert, BusinessId becomes the new row's id, so the published
                    // result links the source record to the local row.
                    if (isSuccess) request.BusinessId = insertedId;
                    syncResult = isSuccess ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
            }

            // 发布同步结果
            if (syncResult is { SyncStatus: Enums.SyncStatus.Success } && !string.IsNullOrWhiteSpace(request.ResultEventId))
            {
                await MessageCenter.PublishSyncResultAsync(request.ResultEventId, syncResult, cancellationToken);
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        [ApiDescriptionSettings(Name = "Delete"), HttpDelete, DisplayName("删除原材料申领批次")]
        public virtual async Task<bool> DeleteAsync([FromQuery] KeyRawMaterialRrequisitionRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw Oops.Oh(ErrorCode.D0000);

            // Checks existence first so that a missing id fails with D1011 instead of a silent
            // zero-row delete.
            if (!await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken)) throw Oops.Oh(ErrorCode.D1011);
            return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
        }

        /// <summary>
        /// 新增申领批次
        /// </summary>
        /// <param name="request">新增申领批次请求</param>
        /// <param name="cancellationToken">取消任务</param>
        /// <returns>申领批次实体 <see cref="RawMaterialRrequisition"/>、Id</returns>
        private async Task<(bool, long)> AddAsync(SetRawMaterialRrequisitionRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw Oops.Oh(ErrorCode.D0000);

            // Maps the request onto a new entity, and the insert fills its Id.
            var entity = request.Adapt<RawMaterialRrequisition>();
            var result = false;
            if (entity.HasVal())
            {
                result = await _repository.InsertAsync(entity, cancellationToken);

                // 返回结果
                if (result)
                {
                    // Success requires both a true insert and a positive Id, so an insert that
                    // leaves Id at 0 counts as failed.
                    result = entity.Id > 0;
                }
            }

            // The id is 0 whenever the insert did not succeed.
            return (result, result ? entity.Id : 0);
        }

        /// <summary>
        /// 更新申领批次
        /// </summary>
        /// <param name="request">更新申领批次请求</param>
        /// <param name="cancellationToken">取消任务</param>
        /// <returns>申领批次实体 <see cref="RawMaterialRrequisition"/></returns>
        private async Task<bool> UpdateAsync(SetRawMaterialRrequisitionRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw Oops.Oh(ErrorCode.D0000);

            var entity = request.Adapt<RawMaterialRrequisition>();
            var result = false;
            if (entity.HasVal())
            {
                // With ignoreAllNullColumns, null properties in the request leave the stored
                // columns unchanged, so partial updates keep existing values; true means at least
                // one row changed.
                result = await _repository.AsUpdateable(entity).IgnoreColumns(ignoreAllNullColumns: true).ExecuteCommandAsync(cancellationToken) > 0;
            }

            return result;
        }
    }
}
