/*
 * Serves production batch records through a SqlSugar repository. It offers paged and plain
 * queries, a single-record lookup, insert-or-update, delete, and a sync entry point. The
 * claim-receipt page joins each batch to its scheduling, task, sales order and product material,
 * and limits rows to the current user's project. SetAsync and SyncAsync both pick between the
 * private AddAsync and UpdateAsync helpers. They update only when the Id is positive and that row
 * already exists; every other case is inserted.
 */
using System.ComponentModel;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using RenneVik.CAP;
using RenneVik.Models;
using RenneVik.Request;
using RenneVik.Enums;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;

namespace RenneVik.CBP.Service
{
    /// <param name="_provider">服务标识提供器</param>
    /// <param name="_repository">生产批次仓储器</param>
    /// <param name="_userManager">用户管理器</param>
    [Description("生产批次服务类")]
    [DisplayName("生产批次服务类")]
    [ApiDescriptionSettings(new[] { "CBP" }, Module = "cbp")]
    public class ProductionBatchService(IServiceProvider _provider,
                           ISqlSugarRepository<ProductionBatch> _repository, IUserManager _userManager) : IProductionBatchService
    {
        #region IApplicationService Method



        /// <summary>
        /// 获取生产物料申领流水分页列表
        /// </summary>
        /// <param name="request">分页请求参数</param>
        /// <param name="cancellationToken">取消任务令牌</param>
        /// <returns></returns>
        [DisplayName("获取生产物料申领流水分页列表")]
        [HttpPost, ApiDescriptionSettings(Name = "getPages")]
        public virtual async Task<IPagedList<PageRawMaterialRrequisitionLevelResponse>> GetProductionBatchPageListAsync(PageClaimReceiptRequest request, CancellationToken cancellationToken = default)
        {
            // The current user's project id limits results to batches whose sales order belongs to
            // that project.
            var _projectId = await _userManager.GetProjectIdAsync();
            // Inner joins drop any batch whose scheduling, task or sales order row is missing. The
            // left join on material keeps batches without a matching product, leaving product
            // code, name and specification null. SoCode and SchedulingNo are prefix filters,
            // skipped when null or whitespace. BatchNum is a substring filter, skipped only when
            // null.
            var result = await _repository.AsQueryable()
                                     .InnerJoin<ProductionScheduling>((pb, ps) => pb.SchedulingId == ps.Id)
                                     .InnerJoin<ProductionTask>((pb, ps, task) => ps.TaskId == task.Id)
                                     .InnerJoin<SalesOrder>((pb, ps, task, order) => task.SoId == order.Id)
                                     .LeftJoin<MaterialBasic>((pb, ps, task, order, material) => task.Goodid == material.Id)
                                     .Where((pb, ps, task, order, material) => order.ProjectId == _projectId)
                                     .Where((pb, ps, task, order, material) => string.IsNullOrWhiteSpace(request.SoCode) || order.SoCode.StartsWith(request.SoCode))
                                     .Where((pb, ps, task, order, material) => string.IsNullOrWhiteSpace(request.SchedulingNo) || ps.SchedulingNo.StartsWith(request.SchedulingNo))
                                     .Where(pb => request.BatchNum==null|| pb.BatchNum.Contains(request.BatchNum))
                                     .Select((pb, ps, task, order, material) => new PageRawMaterialRrequisitionLevelResponse
                                     {
                                         SchedulingNo = ps.SchedulingNo,                    // 调度单号
                                         BatchNum = pb.BatchNum,                            // 批次号
                                         WorkcenterId = ps.WorkcenterId,                    // 产线ID
                                         Number = pb.Number,                                // 批次数量
                                         SoCode = order.SoCode,                             // 销售订单号
                                         ProductCode = material.MaterialCode,               // 产品编码
                                         Productname = material.MaterialName,               // 产品名称
                                         ProductSpecification = material.Specification,     // 产品规格
                                         Materialname = pb.Materialname,                    // 物料名称
                                         Specification = pb.Specification,                  // 材料规格
                                         Color = pb.Color,                                  // 物料颜色
                                         MaterialNum = pb.MaterialNum,                      // 物料编码
                                         BatchQuantity = pb.BatchQuantity                     // 批次数量



                                     })
                                     .ToPagedListAsync(request, cancellationToken);

            // The request itself carries the paging values used by ToPagedListAsync.
            return result;
        }


        /// <summary>
        /// 添加生产批次
        /// </summary>
        /// <param name="schedulingId">调度单ID</param>
        /// <param name="batchNum">批次号</param>
        /// <param name="number">批次数量</param>
        /// <param name="cancellationToken">取消任务令牌</param>
        /// <returns></returns>
        [DisplayName("添加生产批次信息")]

        [NonAction]
        public async Task<bool> AddAsync(long schedulingId, string batchNum, decimal number, CancellationToken cancellationToken = default)
        {
            // Rejects the call without touching the database when the scheduling id or quantity is
            // not positive, or when IsEmpty reports the batch number as empty. For example, number
            // 0 or schedulingId -1 returns false.
            if (schedulingId <= 0 || number <= decimal.Zero || batchNum.IsEmpty())
            {
                return false;
            }

            // Only scheduling id, batch number and quantity are set, and the result is the
            // insert's own success flag.
            return await _repository.InsertAsync(new ProductionBatch()
            {
                SchedulingId = schedulingId,
                BatchNum = batchNum,
                Number = number
            }, cancellationToken);
        }

        /// <summary>
        /// 获取生产批次分页列表
        /// </summary>
        /// <param name="request">分页请求参数</param>
        /// <param name="cancellationToken">取消任务令牌</param>
        /// <returns></returns>
        [DisplayName("获取生产批次分页列表")]
        [HttpPost, ApiDescriptionSettings(Name = "page")]
        public virtual async Task<IPagedList<ProductionBatchItemResponse>> PageAsync(PageProductionBatchRequest request, CancellationToken cancellationToken = default)
        {
            // Sorting comes from the request through OrderBuilder, and each entity is mapped to
            // ProductionBatchItemResponse during paging.
            return await _repository.AsQueryable()
                                     .OrderBuilder(request)
                                     .ToPagedListAsync<ProductionBatch, ProductionBatchItemResponse>(request, cancellationToken);
        }

        /// <summary>
        /// 获取生产批次列表
        /// </summary>
        /// <param name="request">列表请求参数</param>
        /// <param name="cancellationToken">取消任务令牌</param>
        /// <returns></returns>
        [DisplayName("获取生产批次列表")]
        [HttpPost, ApiDescriptionSettings(Name = "list")]
        public virtual async Task<IEnumerable<RawMaterialRrequisitionResponse>> GetListAsync(ProductionBatchRequest request, CancellationToken cancellationToken = default)
        {
            // Returns every batch, most recently modified first, each projected into the response
            // shape.
            return await _repository.AsQueryable()
                                     .OrderByDescending(x => x.ModifyTime)
                                     .Select<RawMaterialRrequisitionResponse>()
                                     .ToListAsync(cancellationToken);
        }


        /// <summary>
        /// 获取单条生产批次对象实例
        /// </summary>
        /// <param name="request">主对象请求参数</param>
        /// <param name="cancellationToken">取消任务令牌</param>
        /// <returns></returns>
        [HttpGet, ApiDescriptionSettings(Name = "Get")]
        [DisplayName("获取单条生产批次对象实例")]
        public virtual Task<RawMaterialRrequisitionResponse> GetAsync(KeyProductionBatchRequest request, CancellationToken cancellationToken = default)
        {
            // A null request is turned into an InvalidParameters error rather than a null
            // dereference.
            if (request is null)
            {
                throw Oops.Oh(ErrorCode.InvalidParameters);
            }

            // Looks up by Id and projects the first match into the response type.
            return _repository.AsQueryable().Where(x => x.Id == request.Id)
                              .Select<RawMaterialRrequisitionResponse>()
                              .FirstAsync(cancellationToken);
        }


        /// <summary>
        /// 设置生产批次对象(Id为0/null时添加，不为0时修改)
        /// </summary>
        /// <param name="request">设置主对象参数</param>
        /// <param name="cancellationToken">取消任务令牌</param>
        /// <returns></returns>
        [HttpPost, ApiDescriptionSettings(Name = "Set")]
        [DisplayName("设置生产批次")]
        public virtual async Task<bool> SetAsync(SetProductionBatchRequest request, CancellationToken cancellationToken = default)
        {
            if (request is null)
            {
                throw Oops.Oh(ErrorCode.InvalidParameters);
            }

            bool result = false;
            // An update needs both a positive Id and an existing row. A positive Id with no row,
            // such as 42 after deletion, falls through to insert.
            if (request.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken))
            {
                result = await UpdateAsync(request, cancellationToken);
            }
            else
            {
                // Only the success flag of the add tuple is used here, and the new id is
                // discarded.
                result = (await AddAsync(request, cancellationToken)).Item1;
            }

            return result;
        }

        // Applies one inbound change (delete, update or insert) and publishes the outcome. It
        // returns true only when the change succeeded and a ResultEventId is present. Failures, or
        // success without an event id, return false and publish nothing.
        [NonAction]
        [DisplayName("同步生产批次")]
        public virtual async Task<bool> SyncAsync(SyncRequest<SetProductionBatchRequest> request, CancellationToken cancellationToken = default)
        {
            // Starting as Fail means a request that neither deletes nor carries data ends as a
            // failure.
            SyncResult result = SyncResult.Fail(request.TableName,request.Id,request.BusinessId);
            // Deletion needs a positive BusinessId. A deleted flag with BusinessId 0 falls to the
            // data branch instead, if data is present. DeleteAsync throws DataNotExist for a
            // missing row, so that case leaves this method as an exception rather than a Fail
            // result.
            if (request.IsDeleted && request.BusinessId > 0)
            {
                result = await DeleteAsync(new KeyProductionBatchRequest() {
                    Id = request.BusinessId
                },cancellationToken) ? 
                    SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                    SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else if (request.Data.HasVal())
            {
                // A positive BusinessId overrides the Id inside the payload, so the local record
                // id decides which row is targeted.
                if(request.BusinessId>0)
                   request.Data.Id= request.BusinessId;
                // A positive Id only suggests an update, and the existence check below confirms
                // it.
                bool isUpdate = request.Data.Id > 0;
                if (isUpdate)
                {
                    // An Id that is not in the table turns the update into an insert.
                    isUpdate = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
                }

                if (isUpdate)
                {
                    // Keeps BusinessId equal to the updated row's Id, so the published result
                    // names that row.
                    request.BusinessId = request.Data.Id;
                    result = await UpdateAsync(request.Data, cancellationToken)? 
                        SyncResult.Success(request.TableName, request.Id, request.BusinessId) : 
                        SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
                else
                {
                    (bool added,long businessId) =await AddAsync(request.Data, cancellationToken);
                    // On a successful insert, the generated id becomes the BusinessId reported in
                    // the result. On failure, BusinessId keeps its incoming value.
                    if (added)
                    {
                        request.BusinessId=businessId;
                    }
                    result = added? 
                        SyncResult.Success(request.TableName, request.Id, request.BusinessId) : 
                        SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
               
            }

            // Only successful results are published, and only when an event id is given to publish
            // them under.
            if (result?.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
            {
                await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
                return true;
            }

            return false;
        }

        /// <summary>
        /// 删除生产批次
        /// </summary>
        /// <param name="request">主对象请求参数</param>
        /// <param name="cancellationToken">取消任务令牌</param>
        /// <returns></returns>
        [HttpDelete, ApiDescriptionSettings(Name = "Delete")]
        [DisplayName("删除生产批次")]
        public virtual async Task<bool> DeleteAsync([FromQuery] KeyProductionBatchRequest request, CancellationToken cancellationToken = default)
        {
            // A null request is rejected as InvalidParameters before any query runs.
            if (request is null)
            {
                throw Oops.Oh(ErrorCode.InvalidParameters);
            }

            // A missing row raises DataNotExist instead of returning false, so callers can tell
            // "not found" from a failed delete.
            if (!await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken))
            {
                throw Oops.Oh(ErrorCode.DataNotExist);
            }

            // Deletes by Id and returns the repository's boolean result.
            return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
        }


        /// <summary>
        /// 添加生产批次
        /// </summary>
        /// <param name="request">生产批次创建参数</param>
        /// <param name="cancellationToken">取消任务令牌</param>
        /// <returns></returns>
        private async Task<(bool,long)> AddAsync(SetProductionBatchRequest request, CancellationToken cancellationToken = default)
        {
            if (request is null)
            {
                throw Oops.Oh(ErrorCode.InvalidParameters);
            }

            // Mapster copies the request's matching properties onto a new entity.
            var item = request.Adapt<ProductionBatch>();

            bool result = false;
            // The insert is skipped when HasVal reports the mapped entity as having no value, and
            // the result then stays false.
            if (item.HasVal())
            {
                if (await _repository.InsertAsync(item, cancellationToken))
                {
                    // Success also requires a positive Id on the entity after the insert. An
                    // insert that leaves Id at 0 counts as a failure.
                    result = item.Id>0;
                }
            }

            // Pairs the flag with the new id, giving 0 on failure. For example, (true, 1001) after
            // a good insert and (false, 0) otherwise.
            return (result, result ? item.Id : 0);
        }


        /// <summary>
        /// 更新生产批次
        /// </summary>
        /// <param name="request">生产批次更新参数</param>
        /// <param name="cancellationToken">取消任务令牌</param>
        /// <returns></returns>
        private async Task<bool> UpdateAsync(SetProductionBatchRequest request, CancellationToken cancellationToken = default)
        {
            if (request is null)
            {
                throw Oops.Oh(ErrorCode.InvalidParameters);
            }

            // The request is mapped to an entity whose Id selects the row to update.
            var item = request.Adapt<ProductionBatch>();

            bool result = false;
            if (item.HasVal())
            {
                // Null-valued columns are left out of the UPDATE, so fields the request leaves
                // null keep their stored values. Success means at least one row was affected.
                result = await _repository.AsUpdateable(item)
                                           .IgnoreColumns(ignoreAllNullColumns: true)
                                           .ExecuteCommandAsync(cancellationToken) > 0;
            }

            // False here means the entity had no value, or no row matched the Id.
            return result;
        }
        #endregion
    }
}
