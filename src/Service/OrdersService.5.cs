/*
 * Lists one page of orders that the current user's plant produces and that have an overload
 * quantity above zero, leaving out standby orders. Optional request fields narrow that set. After
 * the page is read, a single query loads the scheduling lines for just those orders, with their
 * workshop names. Each order then gets an order-type label, a workshop-name summary and its own
 * scheduling lines. The page is returned with the total count of all matching rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Authentification;
using RenneVik.DataAccess;
using RenneVik.Warehouse.Abstraction;



namespace RenneVik.CBP.Service
{
    /// <summary>
    /// 需求表Order服务类
    /// </summary>
    public partial class OrdersService : BaseService, IOrdersService
    {
        /// <summary>
        /// 分页查询需求表Order
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [Description("分页查询需求表Order")]
        public async Task<IPagedList<PageOrdersItemResponse>> ExcessPageAsync(PageOrdersRequest request, CancellationToken cancellationToken = default)
        {
            // ToPageListAsync fills this with the count of every row matching the filters, not
            // only the rows on the requested page, so the pager can compute page counts.
            RefAsync<int> total = 0;
            // The order-type filter matches an order whose project or plant equals the given id.
            // The user filter matches either the user name or the user id written as text, so a
            // numeric id typed into the name field also finds the order.
            var list = await _repository.AsQueryable()
                .ClearFilter()  //减少过滤，比如租户，软删除，或都字段权限
                .Where(t => t.StirPlantId == User.ProjectId && t.OverloadNumber > 0 && !t.IsStandby)
                .WhereIF(request.OrderType.GetValueOrDefault() > 0, t => t.ProjectId == request.OrderType || t.StirPlantId == request.OrderType)
                .WhereIF(request.OrderCode.HasVal(), t => t.OrderCode == request.OrderCode)
                .WhereIF(request.ApplicantId.GetValueOrDefault() > 0, t => t.ApplicantId == request.ApplicantId)
                .WhereIF(request.TableUsersName.HasVal(), t => t.TableUsersName == request.TableUsersName || t.TableUsersId.ToString() == request.TableUsersName)
                .OrderBuilder(request, "", "Id", true)
                .Select(order => new PageOrdersItemResponse
                {
                    Id = order.Id,
                    CreateTime = order.CreateTime,
                    OrderCode = order.OrderCode,
                    ProjectId = order.ProjectId,
                    StirPlantId = order.StirPlantId,
                    ProjectName = order.ProjectName,
                    TableItemCode = order.TableItemCode,
                    TableItemName = order.TableItemName,
                    OrderNumber = order.TableNumber,
                    TableUseLocation = order.TableUseLocation,
                    TableDeliveryTime = order.TableDeliveryTime,
                    TableUsersId = order.TableUsersId,
                    TableUsersName = order.TableUsersName,
                    TeamName = string.Format("{0}-{1}", order.TableUsersName, order.TeamName),
                    Applicant = order.Applicant,
                    TableState = order.TableState,
                    DeliveredNumber = order.DeliveredNumber,
                    VerifyStatus = order.VerifyStatus,
                    OverloadNumber = order.OverloadNumber,
                    TableItemUnit = order.TableItemUnit
                })
                .ToPageListAsync(request.Page, request.Size, total, cancellationToken);

            #region  汇总排程维度
            // Only the ids of orders on the current page are collected, so the scheduling lookup
            // stays bounded by the page size.
            IEnumerable<long> IdList = list?.Select(t => t.Id);

            // When the page has no ids, the scheduling query is skipped and the page is returned
            // as read, without order-type labels or workshop data.
            if (IdList.HasVal())
            {
                // The left join keeps scheduling lines whose workshop id has no matching shop row.
                // All lines for the page are loaded once and then split per order in memory.
                var sds = await _schedulingRepository.AsQueryable()
                    .LeftJoin<ShopFloorInformation>((scl, shop) => shop.Id == scl.ProductionWorkShopId)
                    .Where((scl, shop) => IdList.Contains(scl.OrderId))
                    .Select((scl, shop) => new PageSchedulingItemResponse
                    {
                        Id = scl.Id,
                        OrderId = scl.OrderId,
                        ProductionWorkShopId = shop.Id,
                        ProductionWorkShop = shop.Name,
                        TransferNumber = scl.ConvertingNumber,
                        DeliveredNumber = scl.DeliveredNumber
                    }).ToListAsync(cancellationToken);

                // Each order is matched against the full scheduling list in memory, so the work
                // grows with page size times line count.
                foreach (var item in list)
                {
                    // An order whose project and plant are the same gets the internal-order label.
                    // Any other order is labelled with its project name.
                    if (item.ProjectId == item.StirPlantId) item.OrderType = "内部订单"; else item.OrderType = item.ProjectName;

                    // Workshop names are sorted by workshop id, deduplicated and joined with
                    // commas. For example, lines with workshops 3, 1 and 3 give the names of
                    // workshops 1 and 3. The names come from this order's own scheduling lines.
                    if (sds.HasVal()) item.WorkShopName = string.Join(",", sds.Where(t => t.OrderId == item.Id).OrderBy(o => o.ProductionWorkShopId).Select(s => s.ProductionWorkShop).Distinct());

                    // An order with no scheduling lines gets an empty list here rather than null.
                    item.SchedulingDetals = sds?.Where(t => t.OrderId == item.Id).ToList();
                }

                // Pagination values come straight from the request. The total is the count filled
                // in by the paging call.
                return new PagedList<PageOrdersItemResponse>
                {
                    Items = list,
                    Page = request.Page,
                    PageSize = request.Size,
                    Total = total
                };
            }
            #endregion

            return new PagedList<PageOrdersItemResponse>
            {
                Items = list,
                Page = request.Page,
                PageSize = request.Size,
                Total = total
            };
        }
    }
}
