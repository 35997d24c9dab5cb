/*
 * Serves reads and writes of material ratio detail rows through a SqlSugar repository. Each detail
 * row points to a parent ratio through HostId. The single-row set and the sync path treat a
 * request as an update only when its positive Id already exists in the table; otherwise they
 * insert. Both paths go through the private AddAsync and UpdateAsync helpers, which map the
 * request onto the entity with Mapster. SyncAsync can also delete by BusinessId, and it publishes
 * a sync result event only after a successful operation. GetListByHostIdAsync joins each detail to
 * its parent ratio to return the parent's standard quantity with it.
 */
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
using RenneVik.Extensions;
using RenneVik.Request;
using RenneVik.Service;

namespace RenneVik.CBP.Service;

/// <summary>
/// 原材料配比明细服务类
/// </summary>
[Description("原材料配比明细服务类")]
[DisplayName("原材料配比明细服务类")]
[ApiDescriptionSettings("CBP", Module = "cbp")]
public class MaterialRatioDetailService : IDynamicApiController, IMaterialRatioDetailService
{
    private readonly IServiceProvider _provider;

    /// <summary>
    /// 原材料配比明细仓储
    /// </summary>
    private readonly ISqlSugarRepository<MaterialRatioDetail> _repository;

    public MaterialRatioDetailService(IServiceProvider provider
    , ISqlSugarRepository<MaterialRatioDetail> repository)
    {
        _provider = provider;
        _repository = repository;
    }

    /// <summary>
    /// 获取原材料配比明细分页列表
    /// </summary>
    [ApiDescriptionSettings(Name = "page"), HttpPost, DisplayName("获取原材料配比明细分页列表")]
    public virtual async Task<IPagedList<MaterialRatioDetailItemResponse>> PageAsync(PageMaterialRatioDetailRequest request, CancellationToken cancellationToken = default)
    {
        //新增更改请特别关注【Define】与【Reference】，避免分类特性不一样，或者关联对象造成的查询错误
        var query = _repository.AsQueryable()
                                .OrderBuilder(request, "", "Id", true);
        // The paging extension uses the request's paging settings and maps each
        // MaterialRatioDetail onto an item response.
        return await query.ToPagedListAsync<MaterialRatioDetail, MaterialRatioDetailItemResponse>(request, cancellationToken);
    }

    /// <summary>
    /// 获取原材料配比明细列表
    /// </summary>
    [ApiDescriptionSettings(Name = "list"), HttpPost, DisplayName("获取原材料配比明细列表")]
    public virtual async Task<IEnumerable<MaterialRatioDetailItemResponse>> GetListAsync(ListMaterialRatioDetailRequest request, CancellationToken cancellationToken = default)
    {
        //新增更改请特别关注【Define】与【Reference】，避免分类特性不一样，或者关联对象造成的查询错误
        var query = _repository.AsQueryable()
                                .OrderByDescending(g => g.ModifyTime)
                                .Select<MaterialRatioDetailItemResponse>();

        // The request's fields are not applied here, so every detail row comes back, most recently
        // modified first.
        return await query.ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 获取原材料配比明细列表
    /// </summary>
    [ApiDescriptionSettings(Name = "GetListByIds"), HttpPost, DisplayName("获取原材料配比明细列表")]
    public virtual async Task<IEnumerable<MaterialRatioDetailItemResponse>> GetListByIdsAsync(IEnumerable<long> ids, CancellationToken cancellationToken = default)
    {
        //新增更改请特别关注【Define】与【Reference】，避免分类特性不一样，或者关联对象造成的查询错误
        var query = _repository.AsQueryable()
                                .Where(x => ids.Contains(x.HostId))
                                .Select<MaterialRatioDetailItemResponse>();

        // The ids are matched against HostId, not Id, so this returns the details of the given
        // parent ratios; ids [5, 7] yield every detail of ratios 5 and 7.
        return await query.ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 根据材料比例主键值Id删除关联的原材料配比明细
    /// </summary>
    /// <param name="hostId">材料比例主键值Id</param>
    [NonAction]
    [DisplayName("删除原材料配比明细")]
    public virtual async Task<bool> DeleteByHostIdAsync(long hostId, CancellationToken cancellationToken = default)
    {
        // A non-positive host id counts as nothing to delete and reports success.
        if (hostId <= 0)
        {
            return true;
        }

        // When the host has no detail rows, this returns true without calling delete, so the
        // caller never sees the result of a zero-row delete.
        if (!(await _repository.IsAnyAsync(x => x.HostId == hostId, cancellationToken)))
        {
            return true;
        }

        return await _repository.DeleteAsync(x => x.HostId == hostId, cancellationToken);
    }

    /// <summary>
    /// 设置原材料配比明细
    /// </summary>
    [ApiDescriptionSettings(Name = "Set"), HttpPost, DisplayName("设置原材料配比明细")]
    public virtual async Task<bool> SetAsync(SetMaterialRatioDetailRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D9000);
        }

        var result = false;

        // A positive Id only makes the request a candidate for update; for example, Id 42 with no
        // stored row still falls through to AddAsync.
        var isUpdate = request.Id > 0;

        if (isUpdate)
        {
            isUpdate = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
        }

        if (isUpdate)
        {
            result = await UpdateAsync(request, cancellationToken);
        }
        else 
        {
            // Only the success flag of AddAsync is kept; the new Id is discarded here.
            result = (await AddAsync(request, cancellationToken)).Result;
        }

        return result;
    }

    /// <summary>
    /// 批量设置原材料配比明细
    /// </summary>
    [ApiDescriptionSettings(Name = "SetBashAsync"), HttpPost, DisplayName("批量设置原材料配比明细")]
    public async Task<bool> SetBashAsync(List<SetMaterialRatioDetailRequest> request, CancellationToken cancellationToken = default)
    {
        // The batch is rejected unless HasVal accepts the list and at least one item has a
        // positive Number; items with Number zero or less are still inserted alongside that item.
        if(!request.HasVal() || !request.Any(t => t.Number > 0))
        {
            throw Oops.Oh(ErrorCode.D9000);
        }

        var result = false;

        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D9000);
        }
        // Every item is mapped and inserted in one call, with no update check, so an existing Id
        // in a request is not looked up first.
        var entities = request.Adapt<List<MaterialRatioDetail>>();
       
        if (entities.HasVal())
        {
            if (await _repository.InsertRangeAsync(entities, cancellationToken))
            {
                // The result becomes true only when the range insert reports success.
                result =  entities.Count > 0;
            }
        }
        return result;
    }

    /// <summary>
    /// 同步原材料配比明细
    /// </summary>
    [NonAction, DisplayName("同步原材料配比明细")]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetMaterialRatioDetailRequest> request, CancellationToken cancellationToken = default)
    {
        // The result starts as Fail, so a request with neither a usable delete nor data ends as
        // Fail and publishes nothing.
        var result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);

        // The delete path needs both IsDeleted and a positive BusinessId. DeleteAsync throws D9005
        // when the row is absent rather than returning false.
        if (request.IsDeleted && request.BusinessId > 0)
        {
            result = await DeleteAsync(new KeyMaterialRatioDetailRequest { Id = request.BusinessId }, cancellationToken)?
                        SyncResult.Success(request.TableName, request.Id, request.BusinessId):
                        SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            if (request.BusinessId > 0)
            {
                // A positive BusinessId overrides the Id carried in the data, so the row known to
                // the business side is the one that gets written.
                request.Data.Id = request.BusinessId;
            }

            var isUpdate = request.Data.Id > 0;

            if (isUpdate)
            {
                isUpdate = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
            }

            if (isUpdate)
            {
                // The id that was actually updated is stored in BusinessId so that the published
                // result carries it.
                request.BusinessId = request.Data.Id;

                result = await UpdateAsync(request.Data, cancellationToken) 
                                ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) 
                                : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                var (added, id) = await AddAsync(request.Data, cancellationToken);

                if (added)
                {
                    // The new id is written back only on success; a failed add leaves BusinessId
                    // at its prior value.
                    request.BusinessId = id;
                }

                result = added ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) 
                                : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }

        // Only successful results are published, and only when ResultEventId is not blank. A
        // successful sync without an event id therefore still returns false.
        if (result != null && result.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);

            return true;
        }

        return false;
    }

    /// <summary>
    /// 删除原材料配比明细
    /// </summary>
    [ApiDescriptionSettings(Name = "Delete"), HttpDelete, DisplayName("删除原材料配比明细")]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyMaterialRatioDetailRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D9000);
        }

        // A missing row raises D9005 instead of returning false.
        if (!(await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken)))
        {
            throw Oops.Oh(ErrorCode.D9005);
        }

        return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
    }

    /// <summary>
    /// 获取单条原材料配比明细对象实例
    /// </summary>
    [ApiDescriptionSettings(Name = "Get"), HttpGet, DisplayName("获取单条原材料配比明细对象实例")]
    public virtual Task<MaterialRatioDetailResponse> GetAsync([FromQuery] KeyMaterialRatioDetailRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D9000);
        }

        // This projects the row with the requested Id onto the full response type.
        return _repository.AsQueryable().Where(x => x.Id == request.Id).Select<MaterialRatioDetailResponse>().FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 根据材料比例获取关联的原材料信息
    /// </summary>
    /// <param name="hostId">材料比例主键值Id</param>
    [ApiDescriptionSettings(Name = "ListByHostId"), HttpGet, DisplayName("根据材料比例获取关联的原材料信息")]
    public async Task<IEnumerable<MaterialRatioDetailItemResponse>> GetListByHostIdAsync(long hostId, CancellationToken cancellationToken = default)
    {
        // A non-positive host id returns an empty list without querying.
        if (hostId <= 0)
        {
            return new List<MaterialRatioDetailItemResponse>();
        }

        //新增更改请特别关注【Define】与【Reference】，避免分类特性不一样，或者关联对象造成的查询错误
        var query = _repository.AsQueryable()                            
                                .InnerJoin<MaterialRatio>((g, m) => m.Id == g.HostId)
                                .Where(g => g.HostId == hostId)
                                .OrderByDescending(g => g.ModifyTime)
                                .Select((g, m) => new MaterialRatioDetailItemResponse
                                {
                                    Id = g.Id,
                                    HostId = g.HostId,
                                    TableItemId = g.TableItemId,
                                    TableItemCode = g.TableItemCode,
                                    TableItemName = g.TableItemName,
                                    Unit = g.Unit,
                                    Number = g.Number,
                                    StandardQuantitiy = m.StandardQuantitiy
                                });

        // Because of the inner join, detail rows whose parent ratio row is missing are left out.
        // Each returned row takes StandardQuantitiy from its parent.
        return await query.ToListAsync(cancellationToken);
    }

    /// <summary>
    /// This returns (true, new id) only when the insert succeeds and entity.Id, read after the
    /// insert, is positive; otherwise it returns (false, 0).
    /// </summary>
    private async Task<(bool Result, long Id)> AddAsync(SetMaterialRatioDetailRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D9000);
        }

        var entity = request.Adapt<MaterialRatioDetail>();

        var result = false;

        if (entity.HasVal())
        {
            if (await _repository.InsertAsync(entity, cancellationToken))
            {
                result = entity.Id > 0;
            }
        }

        return (result, result ? entity.Id : 0);
    }

    /// <summary>
    /// The update writes the mapped entity by its key. IgnoreColumns(true) skips null columns, so
    /// fields left null in the request keep their stored values. Success means more than zero rows
    /// were affected.
    /// </summary>
    private async Task<bool> UpdateAsync(SetMaterialRatioDetailRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D9000);
        }

        var entity = request.Adapt<MaterialRatioDetail>();

        var result = false;

        if (entity.HasVal())
        {
            result = (await _repository.AsUpdateable(entity).IgnoreColumns(true).ExecuteCommandAsync(cancellationToken)) > 0;
        }

        return result;
    }

}
