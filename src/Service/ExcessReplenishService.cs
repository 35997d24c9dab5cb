/*
 * Holds the injected dependencies used by every ExcessReplenishService method, and adds operations
 * driven by orders. GetListByOrderIdSAsync returns the records for a set of order ids.
 * AddExcessReplenishAsync runs inside a unit of work: it loads the order through IOrdersService,
 * rejects orders that are missing or already on standby, and requires the order's OverloadNumber
 * to exceed the quantity already replenished. It then inserts a record with examine status 0,
 * flags the order through UpdateStandbyAsync, and notifies the order's receiver and project
 * manager through SendMessage.
 */
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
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
using RenneVik.Message.Client;
using RenneVik.Message.Request;

namespace RenneVik.CBP.Service
{
    /// <summary>
    /// 超量补单服务类
    /// </summary>
    [Description("超量补单服务类")]
    [DisplayName("超量补单服务类")]
    [ApiDescriptionSettings("CBP", Module = "cbp")]
    public partial class ExcessReplenishService : IDynamicApiController, IExcessReplenishService
    {
        /// <summary>
        /// Used to resolve IOrdersService and INotificationClient at call time rather than through
        /// the constructor.
        /// </summary>
        private readonly IServiceProvider _provider;
        /// <summary>
        /// Supplies the current user's id and real name, which are recorded as the applicant on new
        /// records.
        /// </summary>
        private readonly IUserManager _userManager;
        /// <summary>
        /// Shared with the other partial file, where all the CRUD and sync queries use it too.
        /// </summary>
        private readonly ISqlSugarRepository<ExcessReplenish> _repository;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="userManager"></param>
        /// <param name="repository"></param>
        public ExcessReplenishService(
                IServiceProvider provider,
                IUserManager userManager,
                ISqlSugarRepository<ExcessReplenish> repository)
        {
            this._provider = provider;
            this._userManager = userManager;
            this._repository = repository;
        }

        /// <summary>
        /// 获取超量订单列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPost]
        [DisplayName("获取超量订单列表")]
        [ApiDescriptionSettings(Name = "GetListByOrderIdSAsync")]
        public virtual async Task<IEnumerable<ExcessReplenishItemResponse>> GetListByOrderIdSAsync(IEnumerable<long> request, CancellationToken cancellationToken = default)
        {
            // An id list for which HasVal is false is rejected with D1000 before any query runs.
            if (!request.HasVal())
                throw Oops.Oh(ErrorCode.D1000);

            // Keeps rows whose OrderId is in the given list; an order with several replenishment
            // records returns all of them.
            return await _repository.AsQueryable().Where(m => request.ToList().Contains(m.OrderId)).Select<ExcessReplenishItemResponse>().ToListAsync(cancellationToken);
        }

        /// <summary>
        /// 设置超量补单
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPost]
        [UnitOfWork]
        [DisplayName("设置超量补单")]
        [ApiDescriptionSettings(Name = "AddExcessReplenish")]
        public virtual async Task<bool> AddExcessReplenishAsync(KeyExcessReplenishRequest request, CancellationToken cancellationToken = default)
        {
            bool result = false;

            // Here request.Id is the order id, not a replenishment id; values below 1 are
            // rejected.
            if (request.Id < 1)
            {
                throw Oops.Oh(ErrorCode.D1000);
            }

            //查询订单数据
            IOrdersService ordersService = _provider.GetService<IOrdersService>();
            OrdersResponse? ordersResponse = await ordersService.GetAsync(new KeyOrdersRequest() { Id = request.Id }, cancellationToken);
            // An order that cannot be found, or that is already flagged as standby, raises D5102,
            // so an order cannot have two open applications at once.
            if (!ordersResponse.HasVal() || ordersResponse.IsStandby)
            {
                throw Oops.Oh(ErrorCode.D5102);
            }

            //查询该订单 超量赔单数量
            var replenish = await _repository.AsQueryable().Where(t => t.OrderId == request.Id).ToListAsync(cancellationToken);
            // Totals the OrderNumber of every existing replenishment for the order, or 0 when
            // there are none.
            decimal sum = replenish.HasVal() ? replenish.Sum(t => t.OrderNumber) : 0;

            //超量需数小于或者等于当前订单 赔单数量，抛异常
            if (ordersResponse.OverloadNumber <= sum)
            {
                // For example, with OverloadNumber 10 and existing records of 4 and 6, the sum is
                // 10, so this throws; with only the 4 recorded, the application goes ahead.
                throw Oops.Oh(L.Get("order_ComplementOrderStr_tip", "你无需再次补单或者不满足补单条件"));
            }

            if (ordersResponse.Id > 0)
            {
                //新增超量补单
                var r = await _repository.AsInsertable(new ExcessReplenish() { OrderId = ordersResponse.Id, ApplicantId = _userManager.UserId, ApplicantName = _userManager.RealName, ExamineStatus = 0
                    , OrderNumber = request.OrderNumber, TableUsers = ordersResponse.TableUsersId, Notes = request.Notes }).IgnoreColumns(true).ExecuteCommandAsync(cancellationToken);
                // ExecuteCommandAsync returns the number of affected rows, so the insert counts as
                // successful when at least one row was written.
                result = r > 0;

                // The order is flagged only after the insert succeeds, and both writes happen
                // inside the method's UnitOfWork.
                if (result)
                {
                    //修改是否超量状态
                    result = await ordersService.UpdateStandbyAsync(ordersResponse.Id, cancellationToken);
                }
                // TableNumber is overwritten only on the in-memory response, so the notifications
                // report the newly requested quantity as Number.
                ordersResponse.TableNumber = request.OrderNumber;
                // Notifications are sent only when both the insert and the standby update
                // succeeded.
                if (result) await SendMessage(ordersResponse, cancellationToken);
            }

            return result;
        }

        /// <summary>
        /// 发送通知
        /// </summary>
        /// <param name="response"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<bool> SendMessage(OrdersResponse response, CancellationToken cancellationToken)
        {
            var notificationClient = _provider.GetService<INotificationClient>();
            // Each recipient gets its own typed notification, and only when its id has a value.
            // Both messages share the same parameters taken from the order, with ApplicantTime
            // formatted in local time while SendDate uses UTC.
            if (response.ReceiverId.HasVal())
            {
                //3001004 （提报人）
                await notificationClient?.SendAsync(new SendTypeNotificationRequest()
                {
                    UserId = response.ReceiverId,
                    ProjectId = response.ProjectId,
                    SendDate = DateTime.UtcNow,
                    Type = 3001004,
                    Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["Name"] = response.ReceiverName, ["OrderCode"] = response.OrderCode
                , ["ApplicantTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["Number"] = response.TableNumber.ToString(), ["TotalNumber"] = response.DeliveredNumber.ToString() },
                    TeamId = 0,
                    CorpId = 0,
                    OwnerId = 0
                }, cancellationToken);
            }

            // The project manager receives a different notification type but the same order code,
            // quantity and delivered total.
            if (response.PmId.HasVal())
            {
                // 3005005 （项目经理）
                await notificationClient?.SendAsync(new SendTypeNotificationRequest()
                {
                    UserId = response.PmId,
                    ProjectId = response.ProjectId,
                    SendDate = DateTime.UtcNow,
                    Type = 3005005,
                    Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { ["Name"] = response.PmRealName, ["OrderCode"] = response.OrderCode
                , ["ApplicantTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), ["Number"] = response.TableNumber.ToString(), ["TotalNumber"] = response.DeliveredNumber.ToString() },
                    TeamId = 0,
                    CorpId = 0,
                    OwnerId = 0
                }, cancellationToken);
            }
            // Returns true whether or not any notification was actually sent.
            return true;
        }
    }
}
