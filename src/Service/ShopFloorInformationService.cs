/*
 * Serves the current project's shop-floor records as HTTP endpoints over a SqlSugar repository:
 * paging and listing filtered by the user's ProjectId, single fetch, upsert, delete, bulk
 * enable/disable, and a sync entry point that is not exposed as an action. SetAsync and SyncAsync
 * both pick between the private UpdateAsync and AddAsync by checking whether the Id already
 * exists. AddAsync assigns the generated Code, and UpdateAsync leaves it untouched.
 * GetShopFloorItemsAsync joins the enabled shop floors with ratio data from IShopFloorRatioService
 * to compute each shop floor's applicable volume as a four-decimal string.
 */
using DocumentFormat.OpenXml.Spreadsheet;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using System.ComponentModel;
using System.Threading;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.CBP.Response.Information;
using RenneVik.Enums;
using RenneVik.Warehouse.Abstraction.Service;

namespace RenneVik.CBP.Service;

/// <summary>
/// 车间基础信息维护服务类
/// </summary>
[Description("车间基础信息维护服务类(搅拌站配置)")]
[DisplayName("车间基础信息维护服务类(搅拌站配置)")]
[ApiDescriptionSettings("CBP", Module = "cbp")]
public class ShopFloorInformationService(IServiceProvider provider, IUserManager userManager, ISqlSugarRepository<ShopFloorInformation> repository) : IShopFloorInformationService
{
    /// <summary>
    /// Used to resolve IShopFloorRatioService on demand inside GetShopFloorItemsAsync instead of
    /// taking it through the constructor.
    /// </summary>
    private readonly IServiceProvider _provider = provider;
    private readonly ISqlSugarRepository<ShopFloorInformation> _repository = repository;
    /// <summary>
    /// Supplies the ProjectId that scopes the page and list queries.
    /// </summary>
    private readonly IUserManager _userManager = userManager;
    /// <summary>
    /// 根据 车间ID 和 启用状态 更改状态
    /// </summary>
    /// <param name="request">车间ID集合-状态</param>
    /// <param name="cancellationToken">消息线程</param>
    /// <returns>结果</returns>
    /// <exception cref="AppFriendlyException"></exception>
    [DisplayName("设置车间状态")]
    [ApiDescriptionSettings(Name = "SetDisabled"), HttpPost]
    public async Task<bool> SetDisabledAsync(KeyValue<IEnumerable<long>, bool> request, CancellationToken cancellationToken = default)
    {
        // One negative Id rejects the whole batch, while an Id of 0 passes this check.
        if (!request.HasVal() || request.Key.Any(o => o < 0))
            throw Oops.Oh(ErrorCode.D1000);
        //构建所有数据
        var updateEntity = request.Key.Select(s => new ShopFloorInformation { Id = s, IsDisabled = request.Value }).ToList();
        // Each Id becomes a stub entity carrying only Id and IsDisabled. UpdateColumns limits the
        // statement to IsDisabled, so the default values in the stubs' other properties are not
        // written. The result is true when at least one row changed, so a batch where only some
        // Ids exist still returns true.
        return await _repository.AsUpdateable(updateEntity).
        UpdateColumns(s => new { s.IsDisabled }).
        ExecuteCommandAsync(cancellationToken) > 0;
    }

    /// <summary>
    /// 获取有效车间的可生产数据
    /// </summary>
    /// <param name="ratioPlanId">配比批次Id</param>
    /// <param name="cancellationToken">消息线程</param>
    /// <returns></returns>
    [DisplayName("获取有效车间的可生产数据")]
    [ApiDescriptionSettings(Name = "ShopFloorItems"), HttpGet]
    public async Task<IEnumerable<CanApplyVolumeResponse>> GetShopFloorItemsAsync(long ratioPlanId,CancellationToken cancellationToken = default)
    {
        // Reuses the list endpoint, which does not read its request argument, so all shop floors
        // of the current project are considered, newest ModifyTime first.
        var shopFloorInfos = await GetListAsync(new() { });
        shopFloorInfos = shopFloorInfos.Where(o => o.IsDisabled == false);
        var _shopFloorRatioService = _provider.GetRequiredService<IShopFloorRatioService>();
        // Each entry pairs a shop-floor Id in Key with its ratio rows in Value, and those rows
        // supply the Type, Dosage and ConsumedQuantity used below.
        var shopFloorRatio = await _shopFloorRatioService.GetShopFloorUselessInfoAsync(new(ratioPlanId));
        
        List<CanApplyVolumeResponse> returnData = [];
        
        foreach (var item in shopFloorInfos)
        {
            // A shop floor with no entry in the ratio data adds nothing to the result.
            var shopFloor = shopFloorRatio.FirstOrDefault(o => o.Key == item.Id);
            if(shopFloor is null)
                continue;
            //检查已经配置的,如果有配置跳过
            var rd = shopFloor.Value.ToList();
            // The ratio row whose Type equals this shop floor's Type supplies the Dosage for the
            // aggregate calculation.
            var selectAggregateFactor = rd.FirstOrDefault(o => o.Type == item.Type);
            // For example, ratio rows of Types 2 and 3 with a shop floor of Type 5 yield a 0.0000
            // entry. If every row has Type 0 or less, this check is skipped and the shop floor
            // falls through to the category branches.
            if (rd.Any(o => o.Type > 0) && selectAggregateFactor == null)
            {
                //如果此车间已经生成了配比数据，首次出现此材料时，返回0
                returnData.Add(new CanApplyVolumeResponse()
                {
                    Id = item.Id,
                    Code = item.Code,
                    Type = item.Type,
                    MaterialCategory = item.MaterialCategory,
                    DisplayName = item.DisplayName,
                    CanApplyVolume = 0.ToString("F4")
                });
                continue;
            }
            //计算骨料配比数据
            if (MaterialCategory.AggregateCategory == (MaterialCategory)item.MaterialCategory)
            {
                // The matching entry's Value is compared with the shop floor's Type, and its
                // AggregateFactor is a ratio that still has to be divided by 100.
                var aggregateFactors = await _shopFloorRatioService.GetMaterialCategoryAsync((int)MaterialCategory.AggregateCategory, 0, 1);
                var aggregateFactor = aggregateFactors.FirstOrDefault(o => o.Value == item.Type);
                // A null selectAggregateFactor reaches this point only when no ratio row has a
                // positive Type. Both that case and a missing factor entry give 0.0000.
                if (aggregateFactor == null || selectAggregateFactor == null)
                {
                    returnData.Add(new CanApplyVolumeResponse()
                    {
                        Id = item.Id,
                        Code = item.Code,
                        Type = item.Type,
                        MaterialCategory = item.MaterialCategory,
                        DisplayName = item.DisplayName,
                        CanApplyVolume = 0.ToString("F4")
                    });
                    continue;
                }
                //AggregateFactor为比例数据，需要除以100
                returnData.Add(new CanApplyVolumeResponse()
                {
                    Id = item.Id,
                    Code = item.Code,
                    Type = item.Type,
                    MaterialCategory = item.MaterialCategory,
                    DisplayName = item.DisplayName,
                    CanApplyVolume = ((selectAggregateFactor.Dosage * aggregateFactor.AggregateFactor) / (100 * 1000)).ToString("F4")
                });
                // The aggregate volume is Dosage times AggregateFactor divided by 100000. For
                // example, a Dosage of 1200 and a factor of 65 give 78000 / 100000, formatted as
                // 0.7800.
                continue;
            }

            //计算非骨料配比数据
            if(MaterialCategory.AggregateCategory != (MaterialCategory)item.MaterialCategory)
            {
                // Sums ConsumedQuantity over every ratio row of this shop floor, not only the row
                // matching its Type, then divides by 1000. For example, 2500 and 1500 give 4.0000.
                var canApply = shopFloor.Value.Sum(o => o.ConsumedQuantity);
                returnData.Add(new CanApplyVolumeResponse()
                {
                    Id = item.Id,
                    Code = item.Code,
                    Type = item.Type,
                    MaterialCategory = item.MaterialCategory,
                    DisplayName = item.DisplayName,
                    CanApplyVolume = (canApply / 1000.0m).ToString("F4")
                });
                // Every branch ends with continue, so each shop floor adds at most one entry.
                continue;
            }
        }
        // Entries keep the order of the list query, newest ModifyTime first.
        return returnData;
    }

    /// <summary>
    /// 获取车间基础信息分页列表
    /// </summary>
    /// <param name="request">车间基础信息 分页查询条件</param>
    /// <returns></returns>
    [DisplayName("获取车间基础信息维护分页列表")]
    [ApiDescriptionSettings(Name = "page"), HttpPost]
    public virtual async Task<IPagedList<ShopFloorInformationItemResponse>> PageAsync(PageShopFloorInformationRequest request, CancellationToken cancellationToken = default)
    {
        // OrderBuilder applies the sort given in the request, and ToPagedListAsync then pages the
        // rows and maps them to the item response.
        return
            await _repository.AsQueryable().Where(g => g.ProjectId == _userManager.ProjectId)
            .OrderBuilder(request)
            .ToPagedListAsync<ShopFloorInformation, ShopFloorInformationItemResponse>(request, cancellationToken);
    }

    /// <summary>
    /// //获取车间基础信息列表
    /// </summary>
    /// <param name="request">车间基础信息 列表查询条件</param>
    /// <returns></returns>
    [DisplayName("获取车间基础信息维护列表")]
    [ApiDescriptionSettings(Name = "list"), HttpPost]
    public virtual async Task<IEnumerable<ShopFloorInformationItemResponse>> GetListAsync(ListShopFloorInformationRequest request, CancellationToken cancellationToken = default)
    {
        // The request is not read, so the whole project is returned, newest ModifyTime first,
        // mapped through Select<T>.
        return await _repository.AsQueryable().Where(g => g.ProjectId == _userManager.ProjectId).OrderByDescending(x => x.ModifyTime).Select<ShopFloorInformationItemResponse>().ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 获取单条车间基础信息实体对象
    /// </summary>
    /// <param name="request">RaatioId 键请求实体</param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Get"), HttpGet]
    [DisplayName("获取单条车间基础信息维护对象实例")]
    public virtual Task<ShopFloorInformationResponse> GetAsync([FromQuery] KeyShopFloorInformationRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.D1000);
        return _repository.AsQueryable().Where(x => x.Id == request.Id).Select<ShopFloorInformationResponse>().FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 设置车间基础信息
    /// </summary>
    /// <param name="request">设置车间基础信息 请求实体</param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Set"), HttpPost]
    [DisplayName("设置车间基础信息维护")]
    public virtual async Task<bool> SetAsync(SetShopFloorInformationRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.D1000);
        var result = false;
        // An Id of 0 or less, or an Id with no stored row, is treated as new and goes through
        // AddAsync.
        var exist = request.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
        if (exist)
        {
            result = await UpdateAsync(request, cancellationToken);
        }
        else
        {
            // Only the success flag is kept, and the Id assigned by AddAsync is discarded here.
            result = (await AddAsync(request, cancellationToken)).Item1;
        }
        return result;
    }

    /// <summary>
    /// 同步车间基础信息
    /// </summary>
    /// <param name="request">同步车间基础信息请求实体</param>
    /// <returns></returns>
    [NonAction, DisplayName("同步车间基础信息维护")]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetShopFloorInformationRequest> request, CancellationToken cancellationToken = default)
    {
        // Starts as Fail, so a request that is neither a delete with a positive BusinessId nor a
        // request carrying Data stays failed.
        var result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        // A delete needs a positive BusinessId. DeleteAsync throws S5004 when the row is missing,
        // so that case ends in an exception rather than a Fail result.
        if (request.IsDeleted && request.BusinessId > 0)
        {
            result = await DeleteAsync(new() { Id = request.BusinessId }, cancellationToken)
                ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            if (request.BusinessId > 0)
            { 
                // A positive BusinessId replaces any Id in the payload, so the sync targets the
                // record already linked to it.
                request.Data.Id = request.BusinessId;
            }
          
            var exist = request.Data.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
            if (exist)
            {
                // Writes the matched Id back to BusinessId so that the Success result reports it.
                request.BusinessId = request.Data.Id;
                result = await UpdateAsync(request.Data, cancellationToken)
                    ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                    : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                var res = await AddAsync(request.Data, cancellationToken);
                if (res.Item1)
                {
                    // The newly assigned Id becomes the reported BusinessId. On failure,
                    // BusinessId stays as it was received.
                    request.BusinessId = res.Item2;
                }
                result = res.Item1
                    ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                    : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }
        // The result is published only when its status is Completed and ResultEventId is not
        // blank. Otherwise the method returns false, even after a successful write.
        if (result != null && result.SyncStatus == SyncStatus.Completed
            && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 删除车间基础信息
    /// </summary>
    /// <param name="request">RaatioId 键请求实体</param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Delete"), HttpDelete]
    [DisplayName("删除车间基础信息维护")]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyShopFloorInformationRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.D1000);
        // A missing Id raises S5004 instead of returning false.
        var exist = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
        if (!exist)
        {
            throw Oops.Oh(ErrorCode.S5004);
        }

        return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
    }

    /// <summary>
    /// Pairs ErrorCode.S5009 with the duplicate-name message for the exception thrown below.
    /// </summary>
    [IfException(ErrorCode.S5009, ErrorMessage = "车间名称已存在，无法重复添加")]
    private async Task<(bool, long)> AddAsync(SetShopFloorInformationRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.D1000);

        // Only Name is compared, and any existing match throws S5009.
        var isExist = await _repository.IsAnyAsync(g => g.Name == request.Name, cancellationToken);
        if (isExist)
          throw Oops.Oh(ErrorCode.S5009);
        var entity = request.Adapt<ShopFloorInformation>();
        if (!entity.HasVal())
            throw Oops.Oh("失败");
            // ClearFilter removes the repository's query filters, so the count includes rows those
            // filters would hide. The new Code is the count plus one, so 7 counted rows give CJ8.
            var count = await _repository.AsQueryable()
            .ClearFilter()
            .CountAsync(t => t.Id > 0);

        if (count.HasVal())
        {
            entity.Code = $"{"CJ"}" + (count + 1);
        }
        else
        {
            // The first code, CJ1, is used when the count fails the HasVal check.
            entity.Code = "CJ1";
        }

        bool result = false;
        // The result is true only when the insert reports success and the entity received a
        // positive Id. Otherwise the returned Id is 0.
        if (await _repository.InsertAsync(entity, cancellationToken))
        {
            result = entity.Id > 0;
        }
        return (result, result ? entity.Id : 0);
    }

    private async Task<bool> UpdateAsync(SetShopFloorInformationRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.D1000);
        // The loaded row only confirms that the record exists, and D1000 is thrown when it is
        // absent. The entity that gets written is a fresh mapping of the request.
        var entity = await _repository.GetByIdAsync(request.Id, cancellationToken);
        if (!entity.HasVal())
            throw Oops.Oh(ErrorCode.D1000);
        entity = request.Adapt<ShopFloorInformation>();
        // IgnoreColumns keeps the Code assigned by AddAsync. The method returns true when at least
        // one row was updated.
        return await _repository.AsUpdateable(entity).IgnoreColumns(it => it.Code).ExecuteCommandAsync(cancellationToken) > 0;
    }
}
