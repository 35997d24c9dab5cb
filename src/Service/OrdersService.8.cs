/*
 * Returns one page of orders for the current user's project, with each row enriched by its
 * scheduling records and excess replenishment totals. Only the default first page (page 1, size
 * 10, no filters) goes through an optional ICache keyed by the project id: it is read before
 * querying and written after enrichment. Otherwise the order repository is queried with a join to
 * MaterialRatio. Scheduling rows and replenishment records for all of the page's order IDs are
 * then loaded in two batch calls, and each item is completed in memory.
 */
using Furion.DynamicApiController;
using Microsoft.Extensions.DependencyInjection;
using MiniExcelLibs;
using SqlSugar;
using RenneVik.Caching;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.Enums;
using RenneVik.Models;
using RenneVik.Utilities;

namespace RenneVik.CBP.Service;

/// <summary>
/// 需求表Order服务类
/// </summary>
public partial class OrdersService : BaseService, IOrdersService
{
    /// <summary>
    /// Each filter applies only when it is set: a positive id, a non-empty string, a TableState of
    /// -1 or above, or a non-null date. A TableState of 1 also matches orders whose state is 2.
    /// </summary>
    public async Task<IPagedList<PageOrdersItemResponse>> PageAsync(PageOrdersRequest request, CancellationToken cancellationToken)
    {
        // 缓存 Key
        var cacheKey = string.Format(PageList_CacheKey_Format, User.ProjectId);

        // 先查缓存（仅首页默认条件时）
        ICache cache = null;
        IPagedList<PageOrdersItemResponse> res = null;
        // A TableState below -1 means no state filter. A request with TableState -1 is therefore
        // filtered and never uses the cache.
        if (request.Page == 1
            && request.Size == 10
            && request.ApplicantId <= 0
            && request.TableUsersName.IsEmpty()
            && request.OrderType <= 0
            && request.TableState < -1
            && request.OrderCode.IsEmpty()
            && request.CreateTime.IsEmpty()
            && request.OrderMonth == null)
        {
            // The cache is resolved from the service provider and may be missing. When it is
            // missing, nothing is read from or written to any cache.
            cache = _provider.GetService<ICache>();
            if (cache is not null)
            {
                // A hit returns the stored page directly and skips enrichment, because the page
                // was already enriched when it was stored.
                res = await cache.RetrieveAsync<IPagedList<PageOrdersItemResponse>>(cacheKey, cancellationToken)
                                 .ConfigureAwait(false);
                if (res is not null)
                {
                    // 缓存命中直接返回
                    return res;
                }
            }
        }

        // 1. 先查需求分页
        res = await _repository.AsQueryable()
                               .LeftJoin<MaterialRatio>((o, m) => m.Id == o.RatioPlan)
                               .ClearFilter()
                               .Where(o => o.StirPlantId == User.ProjectId)
                               .WhereIF(request.ApplicantId > 0, o => o.ApplicantId == request.ApplicantId)
                               .WhereIF(request.TableUsersName.HasVal(), o => o.TableUsersName == request.TableUsersName || o.TableUsersId.ToString() == request.TableUsersName)
                               .WhereIF(request.OrderType > 0, o => o.ProjectId == request.OrderType)
                               .WhereIF(request.TableState >= -1, o => o.TableState == request.TableState || (request.TableState == 1 && o.TableState == 2))
                               .WhereIF(request.OrderCode.HasVal(), o => o.OrderCode == request.OrderCode)
                               .WhereIF(request.CreateTime.HasVal(), o => o.CreateTime.ToString("yyyyMMdd") == request.CreateTime.Value.ToString("yyyyMMdd"))
                               .WhereIF(request.OrderMonth != null, o => o.CreateTime.ToString("yyyy-MM") == request.OrderMonth.Value.ToString("yyyy-MM"))
                               .Select((o, m) => new PageOrdersItemResponse()
                               {
                                   Id = o.Id,
                                   CreateTime = o.CreateTime,
                                   OrderCode = o.OrderCode,
                                   TableItemId = o.TableItemId,
                                   TableItemCode = o.TableItemCode,
                                   TableItemName = o.TableItemName,
                                   OrderNumber = o.TableNumber,
                                   TableUseLocation = o.TableUseLocation,
                                   TableDeliveryTime = o.TableDeliveryTime,
                                   IsStandby = o.IsStandby,
                                   TableUsersId = o.TableUsersId,
                                   TableUsersName = o.TableUsersName,
                                   TeamName = String.Format("{0}-{1}", o.TableUsersName, o.TeamName),
                                   Applicant = o.Applicant,
                                   TableState = o.TableState,
                                   ProjectName = o.ProjectName,
                                   DeliveredNumber = o.DeliveredNumber,
                                   TableProduced = o.DeliveredNumber,
                                   ProjectId = o.ProjectId,
                                   StirPlantId = o.StirPlantId,
                                   VerifyStatus = o.VerifyStatus,
                                   OverloadNumber = o.OverloadNumber,
                                   TableItemUnit = o.TableItemUnit,
                                   RatioPlanId = o.RatioPlan,// 采购计划中调出来
                                   RatioPlanName = m.Name
                               })
                               .OrderBuilder(request, "", "Id", true)
                               .ToPagedListAsync(request, cancellationToken)
                               .ConfigureAwait(false);
        // When HasVal reports the page as empty, it is returned without enrichment and without
        // being cached.
        if (!res.HasVal())
        {
            return res;
        }

        // 2. 批量一次性子查，按 RequirementId 分组
        var IdList = res.Items?.Select(t => t.Id); // 本页所有需求 ID
        // IdList is a deferred projection over the page items. An empty page returns here before
        // any sub-query runs.
        if (!IdList.HasVal())
        {
            return res;
        }

        // One query loads the schedules for every order on the page, newest first. The remaining
        // quantity is Number minus ConvertingNumber minus DeliveredNumber, floored at zero. For
        // example, 10, 3 and 4 give 3, while 10, 3 and 9 give -2, which is clamped to 0.
        var schedules = await _schedulingRepository.AsQueryable()
                                                   .LeftJoin<ShopFloorInformation>((scl, shop) => shop.Id == scl.ProductionWorkShopId)
                                                   .Where((scl, shop) => IdList.Contains(scl.OrderId))
                                                   .Select((scl, shop) => new PageSchedulingItemResponse()
                                                   {
                                                       Id = scl.Id,
                                                       OrderId = scl.OrderId,
                                                       ProductionWorkShopId = shop.Id,
                                                       ProductionWorkShop = shop.Name,
                                                       OrderNumber = scl.Number,
                                                       SclNumber = scl.SclNumber, //  排产数量
                                                       TransferNumber = scl.ConvertingNumber, // 调拨数量
                                                       DeliveredNumber = scl.DeliveredNumber, // 已发数量
                                                       Remainingumber = (scl.Number - scl.ConvertingNumber) - scl.DeliveredNumber < 0 ? 0 : (scl.Number - scl.ConvertingNumber) - scl.DeliveredNumber, // 待发数量

                                                   })
                                                   .OrderByDescending(scl => scl.CreateTime)
                                                   .ToListAsync(cancellationToken)
                                                   .ConfigureAwait(false);
        // 3. 批量-回差
        var excessReplenishs = await _provider.GetService<IExcessReplenishService>()
                                              .GetListByOrderIdSAsync(IdList, cancellationToken)
                                              .ConfigureAwait(false);

        // 3. 拼给页面的 DTO
        foreach (var item in res.Items)
        {
            // An order whose ProjectId equals its StirPlantId is labelled as an internal order.
            // Any other order shows its project name instead.
            if (item.ProjectId == item.StirPlantId)
            {
                item.OrderType = $"内部订单";
            }
            else
            {
                item.OrderType = item.ProjectName;
            }

            // 排产详情
            if (schedules.HasVal())
            {
                // The names of this order's workshops are sorted by workshop id, deduplicated
                // keeping the first occurrence, and joined with commas. For example, workshops 2
                // "B", 1 "A" and 2 "B" become "A,B".
                item.WorkShopName = string.Join(",", schedules.Where(t => t.OrderId == item.Id).OrderBy(o => o.ProductionWorkShopId).Select(s => s.ProductionWorkShop).Distinct());
            }

            // The details keep the newest-first order from the schedule query. An order with no
            // schedules gets an empty list.
            item.SchedulingDetals = schedules?.Where(t => t.OrderId == item.Id)?.ToList();

            // 回差详情
            item.ExcessReplenishDetals = excessReplenishs?.Where(t => t.OrderId == item.Id).ToList();
            // The total is the sum of OrderNumber across this order's replenishment records, or 0
            // when it has none.
            decimal returnsDifferenceNumber = !item.ExcessReplenishDetals.HasVal() ? 0 : item.ExcessReplenishDetals.Sum(t => t.OrderNumber);
            // OverloadNumber is reduced only when it is strictly greater than the total. For
            // example, 8 with a total of 3 becomes 5, while 3 with a total of 5, or 5 with a total
            // of 5, stays unchanged.
            if (item.OverloadNumber > returnsDifferenceNumber)
            {
                item.OverloadNumber -= returnsDifferenceNumber;
            }
        }

        // 4. 回写缓存
        if (cache is not null)
        {
            // The cache is only non-null on the default first-page path, so only that page is
            // written. It is stored after enrichment, which is why a later hit can be returned
            // as-is.
            await cache.StoreAsync(cacheKey, res, cancellationToken)
                       .ConfigureAwait(false);
        }

        return res;
    }
}
