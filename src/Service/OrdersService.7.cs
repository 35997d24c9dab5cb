/*
 * Summarises the current project's orders into per-state totals. Run loads the matching rows into
 * memory, optionally limited to one calendar month. It then sums quantities and counts rows for
 * state 0, states 1–2 and state 3 into one OrdersStatusResponse.
 */
using System;
using System.Threading;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Response;

namespace RenneVik.CBP.Service;

/// <summary>
/// 需求表Order服务类
/// </summary>
public partial class OrdersService : BaseService, IOrdersService
{
    /// <summary>
    /// NonAction keeps this public method from being routed as an MVC controller action.
    /// </summary>
    [NonAction]
    public async Task<OrdersStatusResponse> Run(DateTime? orderMonth, CancellationToken cancellationToken = default)
    {
        // The month filter compares CreateTime and orderMonth as "yyyy-MM" strings, so any day
        // within that month matches; a null orderMonth skips the filter.
        var order = await _repository.AsQueryable().Where(g=>g.StirPlantId == User.ProjectId).WhereIF(orderMonth.HasValue, t => t.CreateTime.ToString("yyyy-MM") == orderMonth.Value.ToString("yyyy-MM")).Select(order => new PageOrdersItemResponse
        {
            Id = order.Id,
            CreateTime = order.CreateTime,
            OrderCode = order.OrderCode,
            TableItemCode = order.TableItemCode,
            TableItemName = order.TableItemName,
            OrderNumber = order.TableNumber,
            TableUseLocation = order.TableUseLocation,
            TableDeliveryTime = order.TableDeliveryTime,
            TableUsersId = order.TableUsersId,
            TableUsersName = order.TableUsersName,
            TeamName = $"{order.TableUsersName}-{order.TeamName}",
            Applicant = order.Applicant,
            TableState = order.TableState,
            ProjectName = order.ProjectName,
            DeliveredNumber = order.DeliveredNumber,
            PmReviewStatus = order.PmReviewStatus,
            VerifyStatus = order.VerifyStatus,   
            OverloadNumber = order.OverloadNumber,
            TableItemUnit = order.TableItemUnit  
        }).ToListAsync(cancellationToken);

        OrdersStatusResponse ordersStatusResponse = new OrdersStatusResponse();
        // When HasVal is false, the response keeps its default values.
        if (order.HasVal())
        {
            // Example: rows in state 0 (quantity 5), state 1 (quantity 3) and state 2 (quantity 4)
            // give NotOrder 5 with count 1 and RunOrder 7 with count 2.
            ordersStatusResponse.NotOrder = order.Where(t => t.TableState == 0).Sum(t => t.OrderNumber);
            ordersStatusResponse.NotOrderCount = order.Where(t => t.TableState == 0).Count();
            ordersStatusResponse.RunOrder = order.Where(t => t.TableState == 1 || t.TableState == 2).Sum(t => t.OrderNumber);
            ordersStatusResponse.RunOrderCount = order.Where(t => t.TableState == 1 || t.TableState == 2).Count();
            // Finished orders total DeliveredNumber rather than OrderNumber, so a state-3 row
            // ordering 10 but delivering 7 adds 7.
            ordersStatusResponse.EndOrder = order.Where(t => t.TableState == 3).Sum(t => t.DeliveredNumber);
            ordersStatusResponse.EndOrderCount = order.Where(t => t.TableState == 3).Count();
        }

        return ordersStatusResponse;
    }
}
