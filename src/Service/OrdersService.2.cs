
/*
 * Handles the order lifecycle in the order repository. It raises an order from a pickup request,
 * revokes an order while it is still pending, reads order details, links unassigned orders to a
 * ratio plan, and notifies users when the delivered quantity exceeds the requested quantity. In
 * PickUp and SetRevoke, a successful write is followed by status change log entries through
 * IStatusChangeLogsService and then a cache clear keyed by the order's StirPlantId. PickUp also
 * publishes a CAP event whose topic depends on IsNotAudit. The overage reminder fans out one
 * notification per user through SendMessageAsync, and collaborating services are resolved from
 * _provider at call time.
 */
namespace RenneVik.CBP.Service;

/// <summary>
/// 需求表Order服务类
/// </summary>
public partial class OrdersService
{
    /// <summary>
    ///  混凝土超量补单提醒
    /// </summary>
    /// <param name="id"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "OverageMessage"), HttpGet, DisplayName("混凝土超量补单提醒")]
    public async Task<bool> SendOverageMessageAsync(long id, CancellationToken cancellationToken = default)
    {
        var item = await GetOrderMessageDataAsync(id, cancellationToken).ConfigureAwait(false);

        // Returns true without sending anything when the order is empty, it has no users to
        // notify, or delivery has not exceeded the request. For example, TableNumber 10 with
        // DeliveredNumber 10 sends nothing, while DeliveredNumber 12 notifies every user.
        if (!item.HasVal() || !item.Users.HasVal() || item.DeliveredNumber <= item.TableNumber)
        {
            return true;
        }

        // The timestamp is taken once, so every recipient's message carries the same delivery
        // time.
        string _deliveryTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");

        // Each user entry becomes one request, with Value used as the recipient id and Text as the
        // Name parameter. The parameter dictionary compares keys without regard to case.
        return await SendMessageAsync(7005, item.Users.Select(s => new SendMessageVoRequest
        {
            UserId = s.Value,
            Params = new(StringComparer.OrdinalIgnoreCase)
                {
                    { "Name", s.Text},
                    { "Number", item.TableNumber.ToString()},
                    { "ApplicantTime", item.CreateTime.ToString("yyyy-MM-dd HH:mm")},
                    { "OrderCode",item.OrderCode},
                    { "DeliveryTime",_deliveryTime},
                    { "DeliveredNumber", item.DeliveredNumber.ToString()},
                }
        }), item.ProjectId, cancellationToken);
    }

    private async Task<OrderMessageDataResponse> GetOrderMessageDataAsync(long id, CancellationToken cancellationToken = default)
    {
        // The inner join on RatioPlan means an order whose RatioPlan matches no MaterialRatio row
        // yields no result. The reminder above then treats that as nothing to send.
        return await _repository.AsQueryable()
            .InnerJoin<RenneVik.CBP.DataEntity.MaterialRatio>((o, m) => m.Id == o.RatioPlan)
            .Where(o => o.Id == id)
            .Select((o, m) => new OrderMessageDataResponse
            {
                ProjectId = o.ProjectId,
                StirPlantId = o.StirPlantId,
                OrderCode = o.OrderCode,
                TableNumber = o.TableNumber,
                TableUsersId = o.TableUsersId,
                TableUsersName = o.TableUsersName,
                ApplicantId = o.ApplicantId,
                Applicant = o.Applicant,
                DeliveredNumber = o.DeliveredNumber,
                CreateTime = o.CreateTime,
                ConcreteLabel=m.ConcreteLabel
            }).FirstAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// 发送消息
    /// </summary>
    /// <param name="type"></param>
    /// <param name="items"></param>
    /// <param name="projectId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<bool> SendMessageAsync(int type, IEnumerable<SendMessageVoRequest> items, long projectId, CancellationToken cancellationToken = default)
    {
        // The client is resolved on each call rather than held by the service.
        var _msgClient = _provider.GetRequiredService<RenneVik.Message.Client.INotificationClient>();
        // Sends run one after another. An exception from any send stops the remaining ones and
        // propagates, so true is returned only after every send completes, or at once for an empty
        // sequence.
        foreach (var item in items)
        {
            await _msgClient.SendAsync(new RenneVik.Message.Request.SendTypeNotificationRequest
            {
                UserId = item.UserId,
                ProjectId = projectId,
                Type = type,
                SendDate = DateTime.Now,
                Params = item.Params,
                Query = item.Query,
            }, cancellationToken).ConfigureAwait(false);

        }

        return true;
    }

    /// <summary>
    /// 获取订单详情数据🔖
    /// </summary>
    /// <param name="orderId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "GetDetailByOrderId"), HttpGet]
    [DisplayName("获取订单详情数据🔖")]
    public virtual async Task<OrdersItemResponse> GetDetailByOrderIdAsync(long orderId, CancellationToken cancellationToken = default)
    {
        // A non-positive id is rejected with the same error as an order that is not found.
        if (orderId <= 0)
        {
            throw Oops.Oh(ErrorCode.D1002);
        }
        var _entity = await _repository.GetByIdAsync(orderId, cancellationToken);
        if (!_entity.HasVal())
        {
            throw Oops.Oh(ErrorCode.D1002);
        }
        // When the project id equals the stir plant id, the order is labelled an internal order;
        // otherwise the project name is used as its type.
        var projectName = _entity.ProjectId == _entity.StirPlantId ? "内部订单" : _entity.ProjectName;

        // TableUsersName in the response joins the user name and team name with a hyphen.
        var orderResponse = new OrdersItemResponse
        {
            Id = _entity.Id,
            TableItemCode = _entity.TableItemCode,
            TableItemName = _entity.TableItemName,
            TableNumber = _entity.TableNumber,
            TableItemUnit = _entity.TableItemUnit,
            OrderCode = _entity.OrderCode,
            OrderType = projectName,
            TableUseLocation = _entity.TableUseLocation,
            CreateTime = _entity.CreateTime,
            TableDeliveryTime = _entity.TableDeliveryTime,
            Applicant = _entity.Applicant,
            ProjectName = _entity.ProjectName,
            ApplicantId = _entity.ApplicantId,
            TableState = _entity.TableState,
            TableUsersName = _entity.TableUsersName + "-" + _entity.TeamName,
            DeliveredNumber = _entity.DeliveredNumber,
            OverloadNumber = _entity.OverloadNumber,
        };

        // Scheduling details for the order are attached from the scheduling service after the
        // order fields are copied.
        orderResponse.schedulings = await _provider.GetService<ISchedulingService>().GetSclhehulingDetailAsync(orderId, cancellationToken);

        return orderResponse;
    }

    /// <summary>
    /// 设置需求表Order
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "PickUp"), HttpPost]
    [DisplayName("设置需求表Order")]
    public virtual async Task<bool> PickUpAsync(SetPickUpOrdersRequest request, CancellationToken cancellationToken = default)
    {
        if (!request.HasVal())
        {
            throw Oops.Oh(ErrorCode.D1000);
        }
        bool result = false;

        // Id is reset to 0, so the insert always creates a new row whatever id the client sent.
        request.Id = 0;
        if (request.TableNumber <= 0)
        {
            throw Oops.Oh(L.Get("order_MaterialPickup_Quantity_tip", "提料数量不能小于1"));
        }

        var _user = User;

        //如果有没按时补单的订单，则要补单后才可提料
        var _hasUnfinishedOrderId = await GetIsOverLoadList(_user.UserId, cancellationToken);
        // Any unfinished overloaded order for the current user blocks a new pickup. Math.Abs(-24)
        // puts 24 into the hour placeholder of the message.
        if (_hasUnfinishedOrderId.HasVal())
        {
            throw Oops.Oh(string.Format(L.Get("order_overload_24h", "当前有订单超过{0}H没有补单，请补单后再提料"), Math.Abs(-24)));
        }

        // Fields mapped from the request are the starting point, and several of them are
        // overwritten by the assignments below.
        var item = request.Adapt<Orders>();

        //获取当前时间的yyyyMMdd字符串
        string TodayStr = DateTime.Today.ToString("yyyyMMdd");

        // 获取三位数的递增数字 - 订单在TodayStr是第几条
        string orderCode = TodayStr + "001";
        // ClearFilter lets rows excluded by repository filters still count toward today's
        // sequence. Descending OrderCode order picks the highest code created today.
        var maxOrderCode = await _repository.AsQueryable()
            .ClearFilter()
            .Where(order => order.CreateTime.ToString("yyyyMMdd") == TodayStr)
            .OrderByDescending(order => order.OrderCode)
            .FirstAsync();

        if (maxOrderCode != null)
        {
            // The last three characters are parsed, incremented and re-padded to three digits; for
            // example, a code ending in 041 yields one ending in 042. With no order today, the
            // suffix stays 001.
            var concatestr = maxOrderCode.OrderCode.substring(maxOrderCode.OrderCode.length() - 3, maxOrderCode.OrderCode.length());
            int serialNumber = concatestr.ToInt() + 1;
            var asb = serialNumber.ToString("D3");
            orderCode = maxOrderCode.OrderCode.substring(0, maxOrderCode.OrderCode.length() - 3) + asb;
        }

        // TableState 0 is the pending state that SetRevokeAsync requires. VerifyStatus is 1 when
        // review is skipped and 0 when the order waits for review.
        item.TableState = 0;
        item.VerifyStatus = request.IsNotAudit ? 1 : 0;
        item.IsStandby = false;
        item.ProjectName = _user.ProjectName;
        item.TableItemId = request.TableItemId;
        item.TableItemCode = request.TableItemCode;
        item.TableItemName = request.TableItemName;

        //项目
        item.TableUsersId = _user.UserId;
        // The current user is recorded as both the table user and the applicant.
        item.TableUsersName = _user.RealName;

        item.ApplicantId = _user.UserId;
        item.Applicant = _user.RealName;

        // A positive TeamId from the request is kept; otherwise the team id and team name come
        // from the current user's claims.
        if (item.TeamId <= 0)
        {
            item.TeamId = _user.TeamId;
            item.TeamName = _user.GetValue<string>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/SampleUser/account/teamname");
        }
        item.OrderCode = orderCode;

        // When review is skipped, the production stir plant and project name replace the values
        // set earlier, including the ProjectName taken from the user. The current user becomes the
        // receiver.
        if (request.IsNotAudit)
        {
            item.StirPlantId = request.ProductionStirPlantId;
            item.ProjectName = request.ProductionProjectName;

            item.ReceiverId = _user.UserId;
            item.ReceiverName = _user.RealName;
        }

        var entity = await _repository.InsertReturnEntityAsync(item, cancellationToken);

        var scService = _provider.GetService<IStatusChangeLogsService>();

        // The first log records the pickup action with SourceType 2, and it is written only if the
        // insert returned an entity.
        bool res = entity.HasVal() && await scService!.AddStatusChangeLogs(new SetStatusChangeRequest
        {
            Id = entity.Id,
            Status = 0,
            StatusName = L.Get("order_MaterialPickup", "提料"),
            MessageStr = $"{_user.RealName}{L.Get("order_MaterialpickupStr","进行了提料操作,提料数量为")}{item.TableNumber}{item.TableItemUnit}",
            SourceType = 2,
            CreateName = _user.RealName
        }, false, cancellationToken);

        if (res)
        {
            // The second log mirrors VerifyStatus: 0 logs under review and waiting for production
            // manager approval, while 1 logs scheduling and waiting for the stir plant. The method
            // reports success only if both logs succeed.
            res = await scService!.AddStatusChangeLogs(new SetStatusChangeRequest
            {
                Id = entity.Id,
                Status = item.VerifyStatus,
                StatusName = item.VerifyStatus == 0 ? L.Get("order_UnderReview", "审核中") : L.Get("order_Schedulingprogress", "排产中"),
                MessageStr = item.VerifyStatus == 0 ? L.Get("order_WaitingpManagerReview", "等待生产经理审核") : L.Get("order_SchedulingprogressStr", "等待搅拌站排产"),
                SourceType = 1,
                CreateName = _user.RealName
            }, false, cancellationToken);
            result = res;
        }

        // The cache clear and the event follow only a fully logged order, so a failed log leaves
        // the inserted row without a notification.
        if (result)
        {
            // 添加消息通知
            await ClearCacheAsync(cancellationToken, entity.StirPlantId).ConfigureAwait(false);

            // The topic sends skip-review orders straight to the scheduling message and all other
            // orders to the pickup message, with the new order id as the payload.
            await _capPublisher.PublishAsync(request.IsNotAudit == true ? "RenneVik.CBP.Orders:SendToSchedulingMessage" : "RenneVik.CBP.Orders:SendPickUpMessage", entity.Id, cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        return result;
    }

    #region =====设置字段值=====

    /// <summary>
    /// 设置撤销单Order
    /// </summary>
    /// <param name="requestId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "SetRevoke"), HttpPost]
    [DisplayName("设置撤销单Order")]
    public virtual async Task<bool> SetRevokeAsync(long requestId, CancellationToken cancellationToken = default)
    {
        if (!requestId.HasVal() || requestId < 1)
        {
            throw Oops.Oh(ErrorCode.D1000);
        }

        bool result = false;

        var service = _provider.GetService<IOrdersService>();

        var Entity = await _repository.GetByIdAsync(requestId, cancellationToken);
        // Only pending orders (TableState 0) can be revoked. A missing order and an order in any
        // other state raise the same error.
        if (!Entity.HasVal() || Entity.TableState != 0)
        {
            throw Oops.Oh(ErrorCode.D1000);
        }

        // Revocation marks the order with TableState -1 and VerifyStatus 6.
        Entity.TableState = -1;
        Entity.VerifyStatus = 6;

        var scService = _provider.GetService<IStatusChangeLogsService>();
        // Only the two state columns are written. The revoke log is added only when at least one
        // row was updated, so result stays false otherwise.
        if (await _repository.AsUpdateable(Entity).UpdateColumns(t => new { t.TableState, t.VerifyStatus }).IgnoreColumns(true).ExecuteCommandAsync(cancellationToken) > 0)
        {

            result = await scService!.AddStatusChangeLogs(new SetStatusChangeRequest
            {
                Id = Entity.Id,
                Status = -1,
                StatusName = L.Get("order_Claim", "申领"),
                MessageStr = string.Format(L.Get("order_CancelOrder", "{0}进行了撤单操作").ToString(), User.RealName),
                SourceType = 2,
                CreateName = User.RealName
            }, false, cancellationToken);
        }
        // The stir plant's cache is cleared only after the log succeeds.
        if (result)
        {
            await ClearCacheAsync(cancellationToken, Entity.StirPlantId).ConfigureAwait(false);
        }
        return result;
    }
    #endregion

    /// <summary>
    /// 内部使用：更新订单表关联的配合比关系
    /// </summary>
    /// <param name="ratioPlanId"></param>
    /// <param name="concreteLabelId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [NonAction, DisplayName("更新订单表关联的配合比关系")]
    public async Task<bool> SetRatioPlanIdAsync(long ratioPlanId, long concreteLabelId, CancellationToken cancellationToken = default)
    {
        // The current user's project id is used as the stir plant filter below.
        long _projectId = User.ProjectId;

        // Non-positive ids are treated as nothing to link and return true.
        if (ratioPlanId <= 0 || concreteLabelId <= 0)
        {
            return true;
        }

        // This selects this stir plant's orders that have no ratio plan yet (RatioPlan 0) and
        // carry the given concrete label.
        var items = await _repository.AsQueryable()
                .Where(g => g.StirPlantId == _projectId && g.RatioPlan == 0 && g.ConcreteLabelId == concreteLabelId)
                .ToListAsync(cancellationToken);

        // No matching orders counts as success.
        if (!items.HasVal())
        {
            return true;
        }

        foreach (var item in items)
        {
            item.RatioPlan = ratioPlanId;
        }

        // Only the RatioPlan column is written. The method returns true when any row was updated.
        return await _repository.AsUpdateable(items)
            .UpdateColumns(it => new { it.RatioPlan })
            .ExecuteCommandAsync(cancellationToken) > 0;
    }
}
