/*
 * Manages material ratio records, which are header rows with child detail rows linked by HostId,
 * and exposes them as HTTP endpoints. The list and page queries are limited to the current user's
 * project. Writes go through the private AddAsync, UpdateAsync and UpdateItemAsync helpers.
 * IMaterialRatioDetailService and IOrdersService are resolved from the provider at call time. The
 * two concrete item methods bundle ratios with their details and pass them to the warehouse and
 * hard cost clients. SyncAsync applies an incoming delete, update or insert and publishes the
 * outcome only when it succeeds.
 */
using Furion;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenneVik.CBP.DataEntity;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Service;
using RenneVik.Warehouse;

namespace RenneVik.CBP.Service;

/// <summary>
/// 原材料配比 服务类
/// </summary>
[Description("原材料配比 服务类")]
[DisplayName("原材料配比 服务类")]
[ApiDescriptionSettings("CBP", Module = "cbp")]
public class MaterialRatioService : IMaterialRatioService
{

    /// <summary>
    /// Used to resolve the detail and orders services inside each call instead of taking them as
    /// constructor dependencies.
    /// </summary>
    private readonly IServiceProvider _provider;

    /// <summary>
    /// Repository for the header rows; every write path in this class runs through it.
    /// </summary>
    private readonly ISqlSugarRepository<MaterialRatio> _repository;

    /// <summary>
    /// Read in GetPageListAsync and written in SetAsync; the other detail changes go through
    /// IMaterialRatioDetailService.
    /// </summary>
    private readonly ISqlSugarRepository<MaterialRatioDetail> _detailRepository;

    /// <summary>
    /// Only ProjectId is read, to limit the list and page queries to the caller's project.
    /// </summary>
    private readonly IUserManager _userManager; //登录人信息

    #region CUSTOM
    [DisplayName("获取原材料配比列表")]
    [ApiDescriptionSettings(Name = "GetPageListAsync")]
    [HttpPost]
    public virtual async Task<IEnumerable<RenneVik.CBP.Response.PageMaterialRatioResponse>> GetPageListAsync(RenneVik.CBP.Request.ListMaterialRatioRequest request, CancellationToken cancellationToken = default)
    {
        // The Id filter is added only when the request is non-null and its Id has a value, so a
        // null request lists every ratio in the project.
        var _list = await _repository.AsQueryable()
               .Where(t => t.ProjectId == _userManager.ProjectId)
               .OrderByDescending(x => x.ModifyTime)
               .WhereIF(request.HasVal() && request.Id.HasVal(), x => x.Id == request.Id)
               .Select<RenneVik.CBP.Response.PageMaterialRatioResponse>()
              .ToListAsync(cancellationToken);

        // Returning early on an empty list avoids a detail query with an empty Contains set.
        if (!_list.HasVal())
        {
            return _list;
        }
        // Holds the header Ids, despite its name, and is used as the IN list for a single detail
        // query.
        var detaillist = _list.Select(x => x.Id).ToList();
        var details = await _detailRepository.AsQueryable()
              .Where(d => detaillist.Contains(d.HostId))
              .Select<RenneVik.CBP.Response.MaterialRatioDetailItemResponse>()
             .ToListAsync(cancellationToken);

        // With no details at all, each item keeps whatever detail value the projection gave it.
        if (!details.HasVal())
        {
            return _list;
        }
        foreach (var item in _list)
        {
            // Assigns a deferred filter over the shared details list, so it runs when the response
            // is enumerated. For example, 3 headers and 10 details give 30 HostId comparisons.
            item.detail = details.Where(t => t.HostId == item.Id);
        }
        return _list;
    }

    [DisplayName("获取原材料配比列表")]
    [ApiDescriptionSettings(Name = "GetConcreteItems")]
    [HttpPost]
    public virtual async Task<IEnumerable<RenneVik.CBP.Response.ConcretesItemResponse>> GetConcreteItemsAsync(string label, long materialRatioId = 0, CancellationToken cancellationToken = default)
    {
        // Keeps only rows whose IsDisabled is true. An Id of 0 and an empty label each drop their
        // filter, so both unset returns every such row across all projects.
        var _list = await _repository.AsQueryable()
               .Where(t => t.IsDisabled)
                .WhereIF(materialRatioId > 0, t => t.Id == materialRatioId)
               .WhereIF(!label.IsEmpty(), t => t.ConcreteLabel == label)
               .Select(t => new RenneVik.Warehouse.Request.MaterialRatioRequeust
               {
                   Id = t.Id,
                   ConcreteLabelId = t.ConcreteLabelId,
                   StandardQuantitiy = t.StandardQuantitiy,
               })
              .ToListAsync(cancellationToken);

        if (_list.HasVal())
        {
            var _ratioDetailService = _provider.GetService<IMaterialRatioDetailService>();
            // Loads the details for all selected ratios in one call instead of one call per ratio.
            var detailMaterials = await _ratioDetailService.GetListByIdsAsync(_list?.Select(t => t.Id), cancellationToken);
            if (detailMaterials.HasVal())
            {
                foreach (var item in _list)
                {
                    // A ratio with no matching details keeps MaterialRatioDetails unset rather
                    // than getting an empty sequence.
                    if (detailMaterials.Any(g => g.HostId == item.Id))
                    {
                        // IsSummaryCalc is derived from the detail Type. For example, Type 2 gives
                        // true and Type 0 gives false.
                        item.MaterialRatioDetails = detailMaterials.Where(t => t.HostId == item.Id).Select(s => new RenneVik.Warehouse.Request.MaterialRatioDetailRequest
                        {
                            MaterialId = s.TableItemId,
                            Number = s.Number,
                            IsSummaryCalc = s.Type > 0
                        });
                    }
                }
            }

        }
        // Built even when no ratios matched, so the warehouse client still receives the label with
        // an empty or null item list.
        var request = new RenneVik.Warehouse.Request.ConcreteLabelRequest
        {
            Label = label,
            MaterialRatioItems = _list
        };
        // Resolved from the application root container, not from _provider.
        var items = await App.GetRequiredService<RenneVik.Warehouse.Client.IConcretesClient>().GetConcreteItemsAsync(request, cancellationToken);

        // A null or empty client result becomes an empty list; otherwise Mapster maps each item.
        return items.HasVal() ? items.Adapt<List<RenneVik.CBP.Response.ConcretesItemResponse>>() : new List<RenneVik.CBP.Response.ConcretesItemResponse>();
    }

    [DisplayName("获取分部分项原材料配比列表")]
    [ApiDescriptionSettings(Name = "GetPartsOfUseConcreteItems")]
    [HttpPost]
    public virtual async Task<IEnumerable<RenneVik.CBP.Response.ConcretesItemResponse>> GetPartsOfUseConcreteItemsAsync(long materialRatioId = 0, CancellationToken cancellationToken = default)
    {
        // Same row filter as GetConcreteItemsAsync, but there is no label filter and the result is
        // mapped into the hard cost request type.
        var _list = await _repository.AsQueryable()
               .Where(t => t.IsDisabled)
                .WhereIF(materialRatioId > 0, t => t.Id == materialRatioId)

               .Select(t => new RenneVik.HardCost.Request.BudgetMaterialRatioRequeust
               {
                   Id = t.Id,
                   ConcreteLabelId = t.ConcreteLabelId,
                   StandardQuantitiy = t.StandardQuantitiy,
               })
              .ToListAsync(cancellationToken);

        // Called even when no ratios matched, unlike GetConcreteItemsAsync.
        var _ratioDetailService = _provider.GetService<IMaterialRatioDetailService>();
        var detailMaterials = await _ratioDetailService.GetListByIdsAsync(_list?.Select(t => t.Id), cancellationToken);
        foreach (var item in _list)
        {
            // If detailMaterials is null, MaterialRatioDetails becomes null for every ratio.
            // Otherwise each ratio gets a deferred filter, which may be empty.
            item.MaterialRatioDetails = detailMaterials?.Where(t => t.HostId == item.Id).Select(t => new RenneVik.HardCost.Request.MaterialRatioDetailRequest
            {
                MaterialId = t.TableItemId,
                Number = t.Number,
            });
        }

        //查询用料表
        var items = await App.GetRequiredService<RenneVik.HardCost.Client.IBudgetTreesClient>().GetBudgetConcreteItems(_list, cancellationToken);

        // Field-by-field mapping, where the budget item's Id becomes MaterialId. The projection is
        // deferred and runs when the caller enumerates the result.
        return items.Select(t =>
        {
            var item = new RenneVik.CBP.Response.ConcretesItemResponse
            {
                MaterialId = t.Id,
                Code = t.Code,
                Name = t.Name,
                Label = t.Label,
                ObjId = t.ObjId,
                PhotoUrl = t.PhotoUrl,
                StockNum = t.StockNum,
                WarnLevel = t.WarnLevel,
                UnitName = t.UnitName,
                BudgetMaterials = t.BudgetMaterials
            };
            return item;
        });

    }

    #endregion CUSTOM


    /// <summary>
    /// 设置需求表MaterialRatio
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "AddMaterialRatio")]
    [HttpPost]
    [DisplayName("设置需求表MaterialRatio")]
    public async Task<bool> AddMaterialRatioAsync(RenneVik.CBP.Request.SetMaterialRatioRequest request, CancellationToken cancellationToken = default)
    {
        // A null or valueless request throws error D1000 before any database access.
        if (request is null || !request.HasVal())
        {
            throw Oops.Oh(Enums.ErrorCode.D1000);
        }

        //判断是否存在名称重复
        if (await _repository.IsAnyAsync(t => t.Id != request.Id && (t.Name == request.Name || t.ConcreteLabelId == request.ConcreteLabelId)))
        {
            throw Oops.Oh(Enums.ErrorCode.D3014);
        }

        // A single resolved instance is shared by the delete and the batch insert below, which
        // replace the detail set.
        var _detailService = _provider.GetService<IMaterialRatioDetailService>();
        //判断Id
        if (request.Id > 0 && await _repository.IsAnyAsync(g => g.Id == request.Id, cancellationToken))
        {
            //修改
            if (!await UpdateItemAsync(request, cancellationToken))
            {
                return false;
            }

            //删除
            if (!await _detailService.DeleteByHostIdAsync(request.Id, cancellationToken))
            {
                return false;
            }

        }
        else
        {
            // Insert path: AddAsync returns Id 0 on failure, which the check below turns into
            // false.
            var result = await AddAsync(request, cancellationToken);
            if (result.Id <= 0)
            {
                return false;
            }
            // Written back so the detail rows below get the new host Id.
            request.Id = result.Id;
            //添加关联配比中
            await _provider.GetService<IOrdersService>().SetRatioPlanIdAsync(request.Id, request.ConcreteLabelId, cancellationToken);
        }

        // On the update path the old details are already deleted, so an empty list leaves the
        // ratio with no details.
        if (!request.SetMaterialRatioDetailRequestList.HasVal())
        {
            return true;
        }

        request.SetMaterialRatioDetailRequestList.ForEach(t => t.HostId = request.Id);

        //初始化Id
        request.SetMaterialRatioDetailRequestList.ForEach(t => t.Id = 0);
        if (!await _detailService.SetBashAsync(request.SetMaterialRatioDetailRequestList, cancellationToken))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 设置修改
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<bool> UpdateItemAsync(RenneVik.CBP.Request.SetMaterialRatioRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            throw Oops.Oh(Enums.ErrorCode.D1000);
        }
        // Mapster copies the request onto a fresh entity, which keeps the request's Id as the
        // update key.
        var item = request.Adapt<MaterialRatio>();
        var result = false;
        if (item.HasVal())
        {
            // Only Name, StandardQuantitiy and Notes can change here. Null values among them are
            // skipped, and success means at least one row was affected.
            result = await _repository.AsUpdateable(item)
                  .UpdateColumns(it =>
                                 new
                                 {
                                     //原材料配比 拌合料使用名称
                                     it.Name,

                                     // 标准数量,计算用量时方量 例如10方混凝土中的水泥1000kg/立方 那么为10*1000=10000kg
                                     it.StandardQuantitiy,

                                     // 备注
                                     it.Notes,
                                 })
                    .IgnoreColumns(ignoreAllNullColumns: true)
                    .ExecuteCommandAsync(cancellationToken) > 0;
        }

        return result;
    }

    /// <summary>
    /// 设置启用状态
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "SetStatusAsync")]
    [HttpPost]
    [DisplayName("设置配合比表MaterialRatio")]
    public async Task<bool> SetStatusAsync(RenneVik.CBP.Request.SetMaterialRatioStatusRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null || !request.HasVal())
        {
            throw Oops.Oh(Enums.ErrorCode.D1000);
        }
        var result = false;
        // Reads the current row so the method can skip no-op writes and find its ConcreteLabelId.
        var _entity = await _repository.GetByIdAsync(request.Id, cancellationToken);
        // A missing row returns false instead of throwing, unlike DeleteAsync.
        if (!_entity.HasVal())
        {
            return false;
        }

        // Asking for the state the row already has reports success without writing.
        if (_entity.IsDisabled == request.IsDisabled)
        {
            return true;
        }

        _entity.IsDisabled = request.IsDisabled;

        // Writes only the IsDisabled column, so other entity fields are not changed.
        var temp = await _repository.AsUpdateable(_entity)
                                    .UpdateColumns(t => new { t.IsDisabled })
                                    .ExecuteCommandAsync(cancellationToken);

        result = temp > 0;

        // The orders service is called only after a successful write that sets IsDisabled to true
        // on a ratio with a positive ConcreteLabelId. For example, enabling ratio 8 with label 5
        // calls SetRatioPlanIdAsync(8, 5); setting IsDisabled to false never calls it.
        if (!result || !request.IsDisabled || _entity.ConcreteLabelId <= 0)
        {
            return result;
        }

        //添加关联配比中
        await _provider.GetService<IOrdersService>().SetRatioPlanIdAsync(request.Id, _entity.ConcreteLabelId, cancellationToken);

        return result;
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="provider"></param>
    /// <param name="repository"></param>
    /// <param name="userManager"></param>
    public MaterialRatioService(
        IServiceProvider provider
        , ISqlSugarRepository<MaterialRatio> repository
        , ISqlSugarRepository<MaterialRatioDetail> detailRepository
        , IUserManager userManager
        )
    {
        _provider = provider;
        _repository = repository;
        _userManager = userManager;
        _detailRepository = detailRepository;
    }

    /// <summary>
    /// 获取原材料配比 分页列表
    /// </summary>
    /// <param name="request">分页查询</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns>原材料配比分页列表</returns>
    [DisplayName("获取原材料配比 分页列表")]
    [ApiDescriptionSettings(Name = "page")]
    [HttpPost]
    public virtual async Task<IPagedList<RenneVik.CBP.Response.MaterialRatioItemResponse>> PageAsync(RenneVik.CBP.Request.PageMaterialRatioRequest request, CancellationToken cancellationToken = default)
    {
        // The project Id is copied into a local before the query is built.
        var proiectId = _userManager.ProjectId;
        //按Id倒序
        return await _repository.AsQueryable()
               .Where(t => t.ProjectId == proiectId)
               .OrderBuilder(request, "", "Id", true)
               .ToPagedListAsync<MaterialRatio, RenneVik.CBP.Response.MaterialRatioItemResponse>(request, cancellationToken);
    }

    /// <summary>
    /// 获取原材料配比 列表
    /// </summary>
    /// <param name="request">列表查询</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>原材料配比列表</returns>
    [DisplayName("获取原材料配比 列表")]
    [ApiDescriptionSettings(Name = "list")]
    [HttpPost]
    public virtual async Task<IEnumerable<RenneVik.CBP.Response.MaterialRatioItemResponse>> GetListAsync(RenneVik.CBP.Request.ListMaterialRatioRequest request, CancellationToken cancellationToken = default)
    {
        // Same filter and order as GetPageListAsync, but without attaching details.
        return await _repository.AsQueryable().Where(t => t.ProjectId == _userManager.ProjectId)
            .WhereIF(request.HasVal() && request.Id.HasVal(), x => x.Id == request.Id)
            .OrderByDescending(x => x.ModifyTime).Select<RenneVik.CBP.Response.MaterialRatioItemResponse>().ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 获取单条原材料配比 对象实例
    /// </summary>
    /// <param name="request">查询原材料配比单条对象</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>原材料配比响应对象</returns>
    [ApiDescriptionSettings(Name = "Get")]
    [HttpGet]
    [DisplayName("获取单条原材料配比 对象实例")]
    public virtual Task<RenneVik.CBP.Response.MaterialRatioResponse> GetAsync([FromQuery] RenneVik.CBP.Request.KeyMaterialRatioRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null) throw Oops.Oh(Enums.ErrorCode.D1000);

        // Looks up by Id only, with no project filter.
        return _repository.AsQueryable().Where(x => x.Id == request.Id).Select<RenneVik.CBP.Response.MaterialRatioResponse>().FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 设置原材料配比 
    /// </summary>
    /// <param name="request">新增或更新原材料配比输入参数</param>
    /// <param name="cancellationToken"></param>
    /// <returns>是否成功</returns>
    [ApiDescriptionSettings(Name = "Set")]
    [HttpPost]
    [DisplayName("设置原材料配比 ")]
    public virtual async Task<bool> SetAsync(RenneVik.CBP.Request.SetMaterialRatioRequest request, CancellationToken cancellationToken = default)
    {
        // Unlike AddMaterialRatioAsync, this method has no duplicate name or label check.
        if (request is null) throw Oops.Oh(Enums.ErrorCode.D1000);

        var result = false;
        //判断Id
        if (request.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken))
        {
            //修改
            result = await UpdateAsync(request, cancellationToken);
        }
        else
        {
            //添加
            var temp = await AddAsync(request, cancellationToken);
            // Item1 is the success flag from the tuple that AddAsync returns.
            result = temp.Item1;
            if (!result) return result;
            //原材料配比 详细组成关联添加

            //设置添加Id
            request.SetMaterialRatioDetailRequestList
                .ForEach(itm => itm.HostId = temp.Id);

            //实例化新增对象
            var addDetailItems = request.SetMaterialRatioDetailRequestList.ToList()
                .FindAll(t => t.TableItemCode != 0 && t.TableItemName != "")
                .Adapt<List<MaterialRatioDetail>>();


            // The insert result is not checked, so the method returns true once the header insert
            // succeeded.
            await _detailRepository.InsertRangeAsync(addDetailItems); ;

        }
        return result;
    }

    /// <summary>
    /// 同步原材料配比 
    /// </summary>
    /// <param name="request">同步原材料配比请求对象</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns></returns>
    [NonAction]
    [DisplayName("同步原材料配比 ")]
    public virtual async Task<bool> SyncAsync(RenneVik.Request.SyncRequest<RenneVik.CBP.Request.SetMaterialRatioRequest> request, CancellationToken cancellationToken = default)
    {
        // Starts as a failure result, so a request with no delete flag and no data ends as a
        // failure.
        var result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        // A delete runs only for a positive BusinessId. DeleteAsync throws D1002 when the row is
        // absent, and that exception propagates out of this method.
        if (request.IsDeleted && request.BusinessId > 0)
        {
            result = await DeleteAsync(new Request.KeyMaterialRatioRequest { Id = request.BusinessId }, cancellationToken) ?
               SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
               SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            //更新业务Id
            if (request.BusinessId > 0)
            {
                // A positive BusinessId overrides whatever Id the payload carried.
                request.Data.Id = request.BusinessId;
            }

            // When the row exists, its Id becomes the BusinessId reported back in the result.
            if (request.Data.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken))
            {
                // 更新业务Id
                request.BusinessId = request.Data.Id;
                //修改
                result = await UpdateAsync(request.Data, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                //添加
                var temp = await AddAsync(request.Data, cancellationToken);
                //更新业务Id
                if (temp.Item1)
                {
                    // On a failed insert BusinessId keeps its incoming value, which may be 0.
                    request.BusinessId = temp.Id;
                }
                result = temp.Item1 ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }

        //当前客户端标识 发送 非空
        if (result is not null && result.SyncStatus == Enums.SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            await CAP.MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 删除原材料配比 
    /// </summary>
    /// <param name="request">删除单条原材料配比对象参数</param>
    /// <param name="cancellationToken"></param>
    /// <returns>是否成功</returns>
    [ApiDescriptionSettings(Name = "Delete")]
    [HttpDelete]
    [DisplayName("删除原材料配比 ")]
    public virtual async Task<bool> DeleteAsync([FromQuery] RenneVik.CBP.Request.KeyMaterialRatioRequest request, CancellationToken cancellationToken = default)
    {
        // A null request throws D1000 before any database access.
        if (request is null) throw Oops.Oh(Enums.ErrorCode.D1000);

        // A missing Id throws D1002 instead of returning false.
        if (!await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken)) throw Oops.Oh(Enums.ErrorCode.D1002);

        // Deletes the header row only; its detail rows are not removed here.
        return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
    }

    #region 私有方法
    /// <summary>
    /// 添加 原材料配比
    /// </summary>
    /// <param name="request">新增原材料配比输入参数</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>是否成功</returns>
    private async Task<(bool, long Id)> AddAsync(RenneVik.CBP.Request.SetMaterialRatioRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null) throw Oops.Oh(Enums.ErrorCode.D1000);

        // A failed or valueless mapping skips the insert and reports failure.
        var entity = request.Adapt<RenneVik.CBP.DataEntity.MaterialRatio>();
        var result = false;
        if (entity.HasVal())
        {
            // 插入不返回自增Id 需要手动设置
            if (await _repository.InsertAsync(entity, cancellationToken))
            {
                // Success depends on the entity carrying a positive Id after the insert, as the
                // existing comment notes.
                result = entity.Id > 0;
            }
        }

        // Returns (false, 0) on any failure, so callers can test either the flag or the Id.
        return (result, result ? entity.Id : 0);
    }

    /// <summary>
    /// 更新 原材料配比
    /// </summary>
    /// <param name="request">更新原材料配比输入参数</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>是否成功</returns>
    private async Task<bool> UpdateAsync(RenneVik.CBP.Request.SetMaterialRatioRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null) throw Oops.Oh(Enums.ErrorCode.D1000);
        // Unlike UpdateItemAsync, this overwrites every column whose mapped value is non-null, not
        // only Name, StandardQuantitiy and Notes.
        var item = request.Adapt<MaterialRatio>();
        var result = false;
        if (item.HasVal())
        {
            result = await _repository.AsUpdateable(item)
                    .IgnoreColumns(ignoreAllNullColumns: true)
                    .ExecuteCommandAsync(cancellationToken) > 0;
        }

        return result;
    }

    #endregion
}
