/*
 * Provides paging, listing, single-record reads, set, delete and sync operations for excess
 * replenishment records, all through the SqlSugar repository held in the shared _repository field.
 * The read methods turn entities directly into response types inside the query. SetAsync and
 * SyncAsync both choose between insert and update in the same way: they check whether a positive
 * Id already exists, then call the private AddAsync or UpdateAsync, which map the request onto an
 * ExcessReplenish entity with Mapster. SyncAsync also handles deletions and publishes a sync
 * result, and it returns true only when the sync succeeded and a result event id was supplied.
 */
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using MiniExcelLibs;
using SqlSugar;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using RenneVik.Attributes;
using RenneVik.CAP;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Enums;
using RenneVik.Request;

namespace RenneVik.CBP.Service
{
    /// <summary>
    /// 超量补单服务类
    /// </summary>
    public partial class ExcessReplenishService : IDynamicApiController, IExcessReplenishService
    {
        /// <summary>
        /// 获取超量补单分页列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPost]
        [DisplayName("获取超量补单分页列表")]
        [ApiDescriptionSettings(Name = "page")]
        public virtual async Task<IPagedList<ExcessReplenishItemResponse>> PageAsync(PageExcessReplenishRequest request, CancellationToken cancellationToken = default)
        {
            // Sort order comes from the request through OrderBuilder, and the paging extension
            // turns each ExcessReplenish row into an item response.
            return await _repository.AsQueryable().OrderBuilder(request).ToPagedListAsync<ExcessReplenish, ExcessReplenishItemResponse>(request,cancellationToken);
        }

        /// <summary>
        /// 获取超量补单列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPost]
        [DisplayName("获取超量补单列表")]
        [ApiDescriptionSettings(Name = "list")]
        public virtual async Task<IEnumerable<ExcessReplenishItemResponse>> GetListAsync(ListExcessReplenishRequest request, CancellationToken cancellationToken = default)
        {
            // No filter is applied here, and rows are ordered so the most recently modified record
            // comes first.
            return await _repository.AsQueryable()
                .OrderByDescending(x => x.ModifyTime)
                .Select<ExcessReplenishItemResponse>()
                .ToListAsync(cancellationToken);
        }

        /// <summary>
        /// 获取单条超量补单对象实例
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpGet]
        [DisplayName("获取单条超量补单对象实例")]
        [ApiDescriptionSettings(Name = "Get")]
        public virtual Task<ExcessReplenishResponse> GetAsync([FromQuery] KeyExcessReplenishRequest request, CancellationToken cancellationToken = default)
        {
            // A null request is rejected with D1000 before any query runs.
            if (request is null)
            {
                throw Oops.Oh(ErrorCode.D1000);
            }

            // The Id filter is applied before the mapping, so only the matching row is turned into
            // an ExcessReplenishResponse.
            return _repository.AsQueryable()
               .Where(x => x.Id == request.Id)
               .Select<ExcessReplenishResponse>()
               .FirstAsync(cancellationToken);
        }

        /// <summary>
        /// 设置超量补单
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPost]
        [DisplayName("设置超量补单")]
        [ApiDescriptionSettings(Name = "Set")]
        public virtual async Task<bool> SetAsync(SetExcessReplenishRequest request, CancellationToken cancellationToken = default)
        {
            if (request is null)
            {
                throw Oops.Oh(ErrorCode.D1000);
            }

            // Only this success flag is returned to the caller.
            bool rel = false;
            // Despite its name, add ends up true when the record should be updated. It starts as
            // "has a positive Id" and is then narrowed to "that Id exists". For example, Id 0 goes
            // straight to AddAsync, Id 42 with no stored row also inserts, and Id 42 with a stored
            // row updates.
            bool add = request.Id > 0;
            if (add)
            {
                // The existence query runs only for positive Ids, so new records cost no extra
                // round trip.
                add = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
            }
            if (add)
            {
                rel = await UpdateAsync(request, cancellationToken);
            }
            else
            {
                (rel, var entity) = await AddAsync(request, cancellationToken);
            }
            // The new id returned by AddAsync is not passed on here; callers only learn whether
            // the write succeeded.
            return rel;
        }

        /// <summary>
        /// 同步超量补单
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [NonAction]
        [DisplayName("同步超量补单")]
        public virtual async Task<bool> SyncAsync(SyncRequest<SetExcessReplenishRequest> request, CancellationToken cancellationToken = default)
        {
            // The result starts as a failure, so a request that is neither a deletion with a
            // positive BusinessId nor carries Data falls through and returns false.
            var syncResult = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            if (request.IsDeleted && request.BusinessId > 0)
            {
                // DeleteAsync throws D0005 when the record is missing, so that case surfaces as an
                // exception rather than as a Fail result.
                syncResult = await DeleteAsync(new KeyExcessReplenishRequest() { Id = request.BusinessId }, cancellationToken)
                    ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                    : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else if (request.Data.HasVal())
            {
                if (request.BusinessId > 0)
                {
                    // A positive BusinessId overrides the Id in the incoming data, so the sync
                    // targets the local record already linked to this source row.
                    request.Data.Id = request.BusinessId;
                }

                bool add = request.Data.Id > 0;
                if (add)
                {
                    add = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
                }
                if (add)
                {
                    // BusinessId is set to the id that was updated, so the published result names
                    // the local record.
                    request.BusinessId = request.Data.Id;
                    syncResult = await UpdateAsync(request.Data, cancellationToken)
                         ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                         : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
                else
                {
                    (bool rel, long id) = await AddAsync(request.Data, cancellationToken);
                    if (rel)
                    {
                        // After an insert, the generated id becomes BusinessId; on failure
                        // BusinessId keeps its incoming value.
                        request.BusinessId = id;
                    }
                    syncResult = rel
                        ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                        : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
            }

            // Publishing needs both a succeeded status and a non-blank ResultEventId, so a
            // successful sync without an event id still returns false.
            if (syncResult?.SyncStatus == SyncStatus.Succeed && !string.IsNullOrWhiteSpace(request.ResultEventId))
            {
                await MessageCenter.PublishSyncResultAsync(request.ResultEventId, syncResult, cancellationToken);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 删除超量补单
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpDelete]
        [DisplayName("删除超量补单")]
        [ApiDescriptionSettings(Name = "Delete")]
        public virtual async Task<bool> DeleteAsync([FromQuery] KeyExcessReplenishRequest request, CancellationToken cancellationToken = default)
        {
            if (request is null)
            {
                throw Oops.Oh(ErrorCode.D1000);
            }

            // The existence check makes a missing id raise D0005 instead of quietly deleting
            // nothing.
            if (!await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken))
            {
                throw Oops.Oh(ErrorCode.D0005);
            }

            return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
        }

        /// <summary>
        /// Returns a success flag together with the new entity's Id, which is 0 whenever the insert
        /// does not succeed.
        /// </summary>
        private async Task<(bool, long)> AddAsync(SetExcessReplenishRequest request, CancellationToken cancellationToken = default)
        {
            if (request is null)
            {
                throw Oops.Oh(ErrorCode.D1000);
            }

            var entity = request.Adapt<ExcessReplenish>();
            bool rel = false;
            if (entity.HasVal())
            {
                if (await _repository.InsertAsync(entity, cancellationToken))
                {
                    // Success also needs the entity to carry a positive Id after InsertAsync
                    // reports true; otherwise the result is (false, 0).
                    rel = entity.Id > 0;
                }
            }

            return (rel, rel ? entity.Id : 0);
        }

        private async Task<bool> UpdateAsync(SetExcessReplenishRequest request, CancellationToken cancellationToken = default)
        {
            if (request is null)
            {
                throw Oops.Oh(ErrorCode.D1000);
            }

            var entity = request.Adapt<ExcessReplenish>();
            bool rel = false;
            if (entity.HasVal())
            {
                // In SqlSugar, IgnoreColumns(true) skips null-valued properties, so nulls in the
                // request leave the stored columns unchanged; success means at least one row was
                // affected.
                rel = await _repository.AsUpdateable(entity).IgnoreColumns(true).ExecuteCommandAsync(cancellationToken) > 0;
            }
            return rel;
        }
    }
}
