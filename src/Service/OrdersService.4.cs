using Furion.DataValidation;
using Furion.DynamicApiController;
using Furion.FriendlyException;

using Mapster;

using Microsoft.Extensions.DependencyInjection;

using SqlSugar;

using System.ComponentModel;
using System.Linq.Expressions;

using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.Event;
using RenneVik.Event.Warehouse;
using RenneVik.Message.Abstraction.Request;
using RenneVik.Message.Abstraction.Response;
using RenneVik.Request;
using RenneVik.Warehouse.Abstraction;
using RenneVik.Warehouse.Abstraction.Request;

namespace RenneVik.CBP.Service;

/// <summary>
/// 需求Order服务类
/// </summary>
[ApiDescriptionSettings("CBP", Module = "cbp")]
[Description("需求表Order服务类")]
[DisplayName("需求表Order服务类")]
public partial class OrdersService : BaseService, IOrdersService
{
    /// <summary>
    /// 分页查询需求列表
    /// </summary>
    /// <param name="request">PageOrdersRequest</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<IPagedList<PageOrdersItemResponse>> PageAsync(PageOrdersRequest request, CancellationToken cancellationToken = default)
    {
        var _ProjectId = User.ProjectId;

        // Global query filters are cleared, so the only scoping is the stir plant of the current
        // user's project. OrderType filters on ProjectId, and zero or below means any.
        var result = await _repository
            .AsQueryable()
            .LeftJoin<MaterialRatio>((o, m) => m.Id == o.RatioPlan)
            .ClearFilter()
            .Where(o => o.StirPlantId == _ProjectId)
            .WhereIF(request.OrderType > 0, o => o.ProjectId == request.OrderType)
            .WhereIF(request.ApplicantId > 0, o => o.ApplicantId == request.ApplicantId)
            .WhereIF(request.TableUsersName.HasVal(), o => o.TableUsersName == request.TableUsersName || o.TableUsersId.ToString() == request.TableUsersName)
            .WhereIF(request.TableState >= -1 && request.TableState != 1, o => o.TableState == request.TableState)
            .WhereIF(request.TableState >= -1 && request.TableState == 1, o => o.TableState == request.TableState || o.TableState == 2)
            .WhereIF(request.OrderCode.HasVal(), o => o.OrderCode == request.OrderCode)
            .WhereIF(request.CreateTime != null, o => o.CreateTime.ToString("yyyyMMdd") == request.CreateTime.Value.ToString("yyyyMMdd"))
            .WhereIF(request.OrderMonth != null, o => o.CreateTime.ToString("yyyy-MM") == request.OrderMonth.Value.ToString("yyyy-MM"))
            .Select((o, m) => new Response.PageOrdersItemResponse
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
                TeamName = $"{o.TableUsersName}-{o.TeamName}",
                Applicant = o.Applicant,
                TableState = o.TableState,
                ProjectName = o.ProjectName,
                DeliveredNumber = o.DeliveredNumber,
                VerifyStatus = o.VerifyStatus,
                OverloadNumber = o.OverloadNumber,
                TableItemUnit = o.TableItemUnit,
                TableProduced = o.DeliveredNumber,
                RatioPlanId = o.RatioPlan,
                RatioPlanName = m.Name
            })
            .OrderBuilder(request, "", "Id", true)
            .ToPagedListAsync(request, cancellationToken);

        // This holds the ids of the current page only. Schedules and replenishments are loaded for
        // these ids in one batch each.
        var IdList = result?.Items?.Select(t => t.Id);


        // An empty page skips both follow-up queries and is returned as it is.
        if (IdList.HasVal())
        {
            var sqlSchedulingList = await _schedulingRepository
                .AsQueryable()
                .LeftJoin<ShopFloorInformation>((scl, shop) => shop.Id == scl.ProductionWorkShopId)
                .Where((scl, shop) => IdList.Contains(scl.OrderId))
                .Select((scl, shop) => new PageSchedulingItemResponse
                {
                    Id = scl.Id,
                    OrderId = scl.OrderId,
                    ProductionWorkShopId = shop.Id,
                    ProductionWorkShop = shop.Name,
                    OrderNumber = scl.Number,
                    SclNumber = scl.SclNumber,
                    TransferNumber = scl.ConvertingNumber,
                    DeliveredNumber = scl.DeliveredNumber,
                    Remainingumber = scl.Number - scl.ConvertingNumber - scl.DeliveredNumber < 0 ? 0 : scl.Number - scl.ConvertingNumber - scl.DeliveredNumber,
                })
                .OrderByDescending(scl => scl.CreateTime)
                .ToListAsync(cancellationToken);

            // Replenishments for the whole page are fetched once here, then split per order below.
            var replenish = await _provider.GetService<IExcessReplenishService>().GetListByOrderIdSAsync(IdList, cancellationToken);

            foreach (var item in result.Items)
            {
                if (item.ProjectId == item.StirPlantId)
                {
                    item.OrderType = "内部订单";
                }
                else
                {
                    item.OrderType = item.ProjectName;
                }
                if (sqlSchedulingList.HasVal())
                {
                    // Workshop names are joined with commas, ordered by workshop id, with
                    // duplicates removed.
                    item.WorkShopName = string.Join(",", sqlSchedulingList.Where(t => t.OrderId == item.Id).OrderBy(o => o.ProductionWorkShopId).Select(s => s.ProductionWorkShop).Distinct());
                }

                item.SchedulingDetals = sqlSchedulingList?.Where(t => t.OrderId == item.Id).ToList();

                item.ExcessReplenishDetals = replenish?.Where(t => t.OrderId == item.Id).ToList();

                // With no replenishment records the total is 0.
                var ReplenishTotal = !item.ExcessReplenishDetals.HasVal() ? 0 : item.ExcessReplenishDetals.Sum(t => t.OrderNumber); ;

                // Overload is reduced only when it exceeds the replenished total. For example,
                // overload 10 with 4 replenished becomes 6. Overload 3 or 4 with 4 replenished
                // stays as it is, so the result never goes to zero or below.
                if (item.OverloadNumber > ReplenishTotal)
                {
                    item.OverloadNumber -= ReplenishTotal;
                }
            }
        }
        return result;
    }
}
