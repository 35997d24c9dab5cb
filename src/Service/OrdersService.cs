/*
 * Serves the HTTP endpoints for concrete orders. The endpoints filter, page and project the
 * `Orders` table for back-office and app lists, the excess-order and review lists, the
 * outside-order report and two Excel exports, and they send order notifications. Every query
 * starts from `_repository` and chains SqlSugar `WhereIF` calls, so a filter applies only when its
 * request field is set. A zero id, a null date or an empty string leaves that filter out. The
 * exports fill a MiniExcel template from the web root into a memory stream and return it as a
 * file. Each message method loads order data with `GetOrderMessageDataAsync`, picks recipients and
 * passes a numeric message code with per-user parameters to `SendMessageAsync`.
 */
using Microsoft.AspNetCore.Hosting;
using MiniExcelLibs;

namespace RenneVik.CBP.Service;


/// <summary>
/// 需求表Order服务类
/// </summary>
[Description("需求表Order服务类"), DisplayName("需求表Order服务类"), ApiDescriptionSettings("CBP", Module = "cbp")]
public partial class OrdersService : BaseService, IOrdersService
{
    /// <summary>
    /// Composite format string with one `{0}` slot, used to build a cache key for page lists.
    /// </summary>
    private const string PageList_CacheKey_Format = "RenneVik.CBP:Orders:PageList:{0}";
    /// <summary>
    /// Used as a service locator: the message methods resolve `IAuthClient` from it at call time
    /// instead of having it injected.
    /// </summary>
    private readonly IServiceProvider _provider;
    /// <summary>
    /// Repository over `Orders` that every list, report and export here starts from;
    /// `GetIsOverLoadList` also uses its `DbContext` to query `Detail`.
    /// </summary>
    private readonly ISqlSugarRepository<Orders> _repository;
    private readonly ISqlSugarRepository<Scheduling> _schedulingRepository;
    private readonly ISqlSugarRepository<ChangeNumberLogs> _editLogrepository;
    private readonly ISqlSugarRepository<StatusChangeLogs> _scLogrepository;
    private readonly ICapPublisher _capPublisher;
    /// <summary>
    /// Hosting environment whose `WebRootPath` is the base for the `template` folder that both
    /// Excel exports read.
    /// </summary>
    private readonly IWebHostEnvironment _env;

    /// <summary>
    /// 获取需求表Order分页列表
    /// </summary>
    /// <remarks>POST api/background/orders/page-list</remarks>
    [ApiDescriptionSettings(Name = "GetPageList"), DisplayName("获取需求表Order分页列表"), HttpPost]
    public virtual async Task<IPagedList<PageOrdersItemResponse>> GetPageListAsync([Required] PageOrdersRequest request, CancellationToken cancellationToken = default)
    {
        // `ClearFilter()` drops SqlSugar's global query filters, so this list can show rows that
        // `GetAPPPageListAsync` would hide. `TableState` must equal `request.State`. Each date
        // range applies only when both its start and its end are set, and both bounds are
        // inclusive. The text filters trim the input and match it as a substring. `ProjectId` and
        // `OrderSource` are ignored when they are 0 or less. Newest `RequiredTime` comes first.
        return await _repository.AsQueryable()
            .ClearFilter()
            .Where(m => m.TableState == request.State)
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.CreateTime >= request.StartDate && m.CreateTime <= request.EndDate)
            .WhereIF(request.RequiredStartDate.HasValue && request.RequiredEndDate.HasValue, m => m.RequiredTime >= request.RequiredStartDate && m.RequiredTime <= request.RequiredEndDate)
            .WhereIF(request.ProjectId > 0, m => m.ProjectId == request.ProjectId)//订单类型 任务类型
            .WhereIF(request.OrderSource > 0, m => m.OrderSource == request.OrderSource)
            .WhereIF(!request.OrderCode.IsEmpty(), m => m.OrderCode.Contains(request.OrderCode.Trim()))
            .WhereIF(!request.TableItemName.IsEmpty(), m => m.TableItemName.Contains(request.TableItemName.Trim()))//物料名称
            .WhereIF(!request.Applicant.IsEmpty(), m => m.Applicant.Contains(request.Applicant.Trim()))//申请人
            .WhereIF(!request.Account.IsEmpty(), m => m.Account.Contains(request.Account.Trim()))//下单人账号
            .WhereIF(!request.TableUsersName.IsEmpty(), m => m.TableUsersName.Contains(request.TableUsersName.Trim()))//工程名称
            .WhereIF(!request.ConsignorName.IsEmpty(), m => m.ConsignorName.Contains(request.ConsignorName.Trim()))
            .WhereIF(!request.ConsignorPhone.IsEmpty(), m => m.ConsignorPhone.Contains(request.ConsignorPhone.Trim()))
            .OrderByDescending(m => m.RequiredTime)
            .Select<PageOrdersItemResponse>()
            .ToPagedListAsync(request.Page, request.PageSize, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// 获取需求表Order分页列表
    /// </summary>
    /// <remarks>POST api/background/orders/page-list</remarks>
    [ApiDescriptionSettings(Name = "GetAPPPageList"), DisplayName("获取需求表Order分页列表"), HttpPost]
    public virtual async Task<IPagedList<PageOrdersItemResponse>> GetAPPPageListAsync([Required] PageOrdersRequest request, CancellationToken cancellationToken = default)
    {
        // Uses the same filters as `GetPageListAsync` with two differences: the global query
        // filters stay on, and there is no `RequiredStartDate`/`RequiredEndDate` range. A row
        // hidden by a global filter never appears here, even if it matches every request field.
        return await _repository.AsQueryable()
            .Where(m => m.TableState == request.State)
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.CreateTime >= request.StartDate && m.CreateTime <= request.EndDate)
            .WhereIF(request.ProjectId > 0, m => m.ProjectId == request.ProjectId)//订单类型 任务类型
            .WhereIF(request.OrderSource > 0, m => m.OrderSource == request.OrderSource)
            .WhereIF(!request.OrderCode.IsEmpty(), m => m.OrderCode.Contains(request.OrderCode.Trim()))
            .WhereIF(!request.TableItemName.IsEmpty(), m => m.TableItemName.Contains(request.TableItemName.Trim()))//物料名称
            .WhereIF(!request.Applicant.IsEmpty(), m => m.Applicant.Contains(request.Applicant.Trim()))//申请人
            .WhereIF(!request.Account.IsEmpty(), m => m.Account.Contains(request.Account.Trim()))//下单人账号
            .WhereIF(!request.TableUsersName.IsEmpty(), m => m.TableUsersName.Contains(request.TableUsersName.Trim()))//工程名称
            .WhereIF(!request.ConsignorName.IsEmpty(), m => m.ConsignorName.Contains(request.ConsignorName.Trim()))
            .WhereIF(!request.ConsignorPhone.IsEmpty(), m => m.ConsignorPhone.Contains(request.ConsignorPhone.Trim()))
            .OrderByDescending(m => m.RequiredTime)
            .Select<PageOrdersItemResponse>()
            .ToPagedListAsync(request.Page, request.PageSize, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// 获取需求表Order分页列表
    /// </summary>
    /// <remarks>POST api/background/orders/page-list</remarks>
    [ApiDescriptionSettings(Name = "GetExcessivePageList"), DisplayName("获取超量订单分页列表"), HttpPost]
    public virtual async Task<IPagedList<PageOrdersItemResponse>> GetExcessivePageListAsync([Required] PageOrdersRequest request, CancellationToken cancellationToken = default)
    {
        // Both date `WhereIF`s use the same `StartDate`/`EndDate`, so a row must have `CreateTime`
        // and `RequiredTime` inside the range. The `ProjectId` is fixed in code, and the request's
        // `ProjectId` and `OrderSource` are never read. Only rows with `IsIncrease` true and
        // `SendCarState` above 0 are returned.
        return await _repository.AsQueryable()
            .Where(m => m.TableState == request.State)
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.CreateTime >= request.StartDate && m.CreateTime <= request.EndDate)
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.RequiredTime >= request.StartDate && m.RequiredTime <= request.EndDate)
            .Where(m => m.ProjectId == 1950831529813794817)//订单类型 任务类型
            .Where(m => m.IsIncrease == true && m.SendCarState > 0)
            .WhereIF(!request.OrderCode.IsEmpty(), m => m.OrderCode.Contains(request.OrderCode.Trim()))
            .WhereIF(!request.TableItemName.IsEmpty(), m => m.TableItemName.Contains(request.TableItemName.Trim()))//物料名称
            .WhereIF(!request.Applicant.IsEmpty(), m => m.Applicant.Contains(request.Applicant.Trim()))//申请人
            .WhereIF(!request.Account.IsEmpty(), m => m.Account.Contains(request.Account.Trim()))//下单人账号
            .WhereIF(!request.TableUsersName.IsEmpty(), m => m.TableUsersName.Contains(request.TableUsersName.Trim()))//工程名称
            .WhereIF(!request.ConsignorName.IsEmpty(), m => m.ConsignorName.Contains(request.ConsignorName.Trim()))//送货人姓名
            .WhereIF(!request.ConsignorPhone.IsEmpty(), m => m.ConsignorPhone.Contains(request.ConsignorPhone.Trim()))//送货人电话
            .OrderByDescending(m => m.RequiredTime)
            .Select<PageOrdersItemResponse>()
            .ToPagedListAsync(request.Page, request.PageSize, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// 获取已经大于24小时的超量订单列表
    /// </summary>
    /// <remarks>POST api/background/orders/IsOverLoad-list</remarks>
    [ApiDescriptionSettings(Name = "GetIsOverLoadList"), DisplayName("获取已经大于24小时的超量订单列表"), HttpPost]
    public virtual async Task<IEnumerable<OrdersResponse>> GetIsOverLoadList(long userId, CancellationToken cancellationToken)
    {
        ///获取当前时间
        DateTime date = DateTime.Now;
        ///查询条件
        var lands = await _repository.DbContext.Queryable<Detail>().Where(m => m.UserId == userId).Select(m => m.ProjectId).ToListAsync();
        // `date` is read once, so every row is measured against the same instant. `SqlDateDiff`
        // gives the hour difference from now to `RequiredTime` as the database computes it. For
        // example, now 08:00 and `RequiredTime` 09:00 the next day gives 25, which passes `>= 24`.
        // A `RequiredTime` in the past gives a negative value and is excluded. Rows with
        // `TableState` 7 are also excluded. `lands` holds the `Detail` project ids for `userId`,
        // so only increased orders in those projects are returned.
        return await _repository.AsQueryable()
            .ClearFilter()
            .Where(m => SqlFunc.SqlDateDiff(DateType.Hour, date, m.RequiredTime) >= 24 && m.TableState != 7)
            .Where(m => m.IsIncrease == true && lands.Contains(m.ProjectId))
            .OrderByDescending(m => m.RequiredTime)
            .Select<OrdersResponse>()
            .ToListAsync(true, cancellationToken);
    }

    /// <summary>
    /// 获取需求表Order分页列表
    /// </summary>
    /// <remarks>POST api/background/orders/page-list</remarks>
    [ApiDescriptionSettings(Name = "GetRevokePageList"), HttpPost]
    public virtual async Task<IPagedList<PageOrdersItemResponse>> GetRevokePageListAsync([Required] PageOrdersRequest request, CancellationToken cancellationToken = default)
    {
        // Captured once so the projected hour difference for every row uses the same reference
        // time.
        var date = DateTime.Now;
        // `EntityProject` binds `Date` to the hour difference between now and `RequiredTime`. The
        // `Date > 24` filter and the ordering by `Date` both read that value. The test is strict,
        // so an order exactly 24 hours out is left out here but is included by
        // `GetIsOverLoadList`. As in the excessive list, `StartDate`/`EndDate` must cover both
        // `CreateTime` and `RequiredTime`. Only increased orders are returned, with the farthest
        // `RequiredTime` first.
        return await _repository.AsQueryable()
            .ClearFilter(false)
            .EntityProject(p=>p.Date,m=>SqlFunc.SqlDateDiff(DateType.Hour, date, m.RequiredTime))
            .Where(m => m.TableState == request.State)
            .Where(m => m.Date>24)
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.CreateTime >= request.StartDate && m.CreateTime <= request.EndDate)
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.RequiredTime >= request.StartDate && m.RequiredTime <= request.EndDate)
            .WhereIF(request.ProjectId > 0, m => m.ProjectId == request.ProjectId)//订单类型 任务类型
            .WhereIF(request.OrderSource > 0, m => m.OrderSource == request.OrderSource)
            .Where(m => m.IsIncrease == true)
            .WhereIF(!request.OrderCode.IsEmpty(), m => m.OrderCode.Contains(request.OrderCode.Trim()))
            .WhereIF(!request.TableItemName.IsEmpty(), m => m.TableItemName.Contains(request.TableItemName.Trim()))
            .WhereIF(!request.Applicant.IsEmpty(), m => m.Applicant.Contains(request.Applicant.Trim()))
            .WhereIF(!request.Account.IsEmpty(), m => m.Account.Contains(request.Account.Trim()))
            .WhereIF(!request.TableUsersName.IsEmpty(), m => m.TableUsersName.Contains(request.TableUsersName.Trim()))
            .WhereIF(!request.ConsignorName.IsEmpty(), m => m.ConsignorName.Contains(request.ConsignorName.Trim()))
            .WhereIF(!request.ConsignorPhone.IsEmpty(), m => m.ConsignorPhone.Contains(request.ConsignorPhone.Trim()))
            .OrderByDescending(m => m.Date)
            .Select<PageOrdersItemResponse>()
            .ToPagedListAsync(request.Page, request.PageSize, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// 生成经理待审核列表
    /// </summary>
    /// <remarks>POST api/background/orders/api/background/orders/InitiateReview</remarks>
    [ApiDescriptionSettings(Name = "InitiateReviewPageList"), DisplayName("生成经理待审核列表"), HttpPost]
    public virtual async Task<IPagedList<PageOrdersItemResponse>> GetInitiateReviewPageListAsync([Required] PageInitiateReviewRequest request, CancellationToken cancellationToken = default)
    {
        //审批状态(0审批中 1 已通过 2不通过)
        //发起审核(0未发起 11 已发起)
        return await _repository.AsQueryable()
            .Where(m => m.TableState == 11 && m.InitiateState == 1 && m.TeamState != 2)// 查询的订单为 审核中 并且是审批过且审批中班组还没有审核的
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.CreateTime >= request.StartDate && m.CreateTime <= request.EndDate)
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.RequiredTime >= request.StartDate && m.RequiredTime <= request.EndDate)
            .WhereIF(request.OrderSource > 0, m => m.OrderSource == request.OrderSource)
            .WhereIF(request.ProjectId > 0, m => m.ProjectId == request.ProjectId)
            .WhereIF(!request.OrderCode.IsEmpty(), m => m.OrderCode.Contains(request.OrderCode.Trim()))
            .WhereIF(!request.TableItemName.IsEmpty(), m => m.TableItemName.Contains(request.TableItemName.Trim()))
            .WhereIF(!request.Applicant.IsEmpty(), m => m.Applicant.Contains(request.Applicant.Trim()))
            .WhereIF(!request.Account.IsEmpty(), m => m.Account.Contains(request.Account.Trim()))
            .WhereIF(!request.TableUsersName.IsEmpty(), m => m.TableUsersName.Contains(request.TableUsersName.Trim()))
            .WhereIF(!request.ConsignorName.IsEmpty(), m => m.ConsignorName.Contains(request.ConsignorName.Trim()))
            .WhereIF(!request.ConsignorPhone.IsEmpty(), m => m.ConsignorPhone.Contains(request.ConsignorPhone.Trim()))
            .OrderByDescending(m => m.CreateTime)
            .Select<PageOrdersItemResponse>()
            .ToPagedListAsync(request.Page, request.PageSize, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// 我的审核分页列表
    /// </summary>
    /// <remarks>POST api/background/orders/api/background/orders/MyReview</remarks>
    [ApiDescriptionSettings(Name = "MyReviewPageList"), DisplayName("我的审核分页列表"), HttpPost]
    public virtual async Task<IPagedList<PageOrdersItemResponse>> GetMyReviewPageListAsync([Required] PageInitiateReviewRequest request, CancellationToken cancellationToken = default)
    {
        // The request filters apply as in the other lists. The method then keeps only rows with
        // `InitiateState` 1 and `TeamState` not 2. When the current user's `Role` is null or
        // empty, it also limits the rows to the user's own `TeamId` and drops `OrderSource` 3. A
        // user with any role sees all teams. There is no `OrderBy`, so row order across pages is
        // whatever the database returns.
        return await _repository.AsQueryable()
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.CreateTime >= request.StartDate && m.CreateTime <= request.EndDate)
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.RequiredTime >= request.StartDate && m.RequiredTime <= request.EndDate)
            .WhereIF(request.ProjectId > 0, m => m.ProjectId == request.ProjectId)//订单类型 任务类型
            .WhereIF(request.OrderSource > 0, m => m.OrderSource == request.OrderSource)
            .WhereIF(!request.OrderCode.IsEmpty(), m => m.OrderCode.Contains(request.OrderCode.Trim()))
            .WhereIF(!request.TableItemName.IsEmpty(), m => m.TableItemName.Contains(request.TableItemName.Trim()))//物料名称
            .WhereIF(!request.Applicant.IsEmpty(), m => m.Applicant.Contains(request.Applicant.Trim()))//申请人
            .WhereIF(!request.Account.IsEmpty(), m => m.Account.Contains(request.Account.Trim()))//下单人账号
            .WhereIF(!request.TableUsersName.IsEmpty(), m => m.TableUsersName.Contains(request.TableUsersName.Trim()))//工程名称
            .WhereIF(!request.ConsignorName.IsEmpty(), m => m.ConsignorName.Contains(request.ConsignorName.Trim()))
            .WhereIF(!request.ConsignorPhone.IsEmpty(), m => m.ConsignorPhone.Contains(request.ConsignorPhone.Trim()))
            .Where(m => m.InitiateState == 1 && m.TeamState != 2)
            .WhereIF(string.IsNullOrEmpty(User.Role), m => m.OrderSource != 3 && m.TeamId == User.TeamId)
            .Select<PageOrdersItemResponse>()
            .ToPagedListAsync(request.Page, request.PageSize, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// 获取外部订单报表分页列表
    /// </summary>
    /// <remarks>POST api/background/orders/OutSideOder-list</remarks>
    [ApiDescriptionSettings(Name = "OutSideOderPageList"), DisplayName("获取外部订单报表分页列表"), HttpPost]
    public virtual async Task<IPagedList<PageOutSideOrdersItemItemResponse>> GetOutSideOderPageListAsync([Required] PageOutSideOrdersRequest request, CancellationToken cancellationToken = default)
    {
        // Both `request.StirPlantId` and, when positive, `request.ProjectId` are compared against
        // the same `ProjectId` column. If both are set and differ, the page is empty. `TableState`
        // 0 means any state. The projection renames `ConsignorName`/`ConsignorPhone` to
        // `Consignee`/`ConsigneeTel`.
        return await _repository.AsQueryable()
            .ClearFilter()
            .Where(a => a.ProjectId == request.StirPlantId)
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.CreateTime >= request.StartDate && m.CreateTime <= request.EndDate)
            .WhereIF(request.ProjectId > 0, m => m.ProjectId == request.ProjectId)//订单类型 任务类型
            .WhereIF(request.TableState > 0, m => m.TableState == request.TableState)
            .WhereIF(!request.OrderCode.IsEmpty(), m => m.OrderCode.Contains(request.OrderCode.Trim()))
            .WhereIF(!request.TableItemName.IsEmpty(), m => m.TableItemName.Contains(request.TableItemName.Trim()))//物料名称
            .WhereIF(!request.Applicant.IsEmpty(), m => m.Applicant.Contains(request.Applicant.Trim()))//申请人
            .WhereIF(!request.Account.IsEmpty(), m => m.Account.Contains(request.Account.Trim()))//下单人账号
            .WhereIF(!request.TableUsersName.IsEmpty(), m => m.TableUsersName.Contains(request.TableUsersName.Trim()))//工程名称
            .OrderByDescending(m => m.CreateTime)
            .Select(a => new PageOutSideOrdersItemItemResponse()
            {
                ProjectName = a.ProjectName,
                OrderCode = a.OrderCode,
                TableUsersName = a.TableUsersName,
                Consignee = a.ConsignorName,
                ConsigneeTel = a.ConsignorPhone,
                TableItemName = a.TableItemName,
                TableNumber = a.TableNumber,
                ConcreteLabel = a.ConcreteLabel,
                TableState = a.TableState,
                PickUpTime = a.PickUpTime
                
            })
            .ToPagedListAsync(request.Page, request.PageSize, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// 导出外部订单报表分页列表
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "ExportOutSideOderPageList"), DisplayName("导出外部订单报表分页列表"), HttpPost]
    public virtual async Task<FileResult> ExportOutSideOderPageListAsync([Required] OutSideOrdersRequest request, CancellationToken cancellationToken = default)
    {

        // Uses the same filters and projection as `GetOutSideOderPageListAsync` but reads every
        // matching row with no paging, so the file size grows with the result set.
        IEnumerable<ExportOutSideOrderResponse> databases = await _repository
            .AsQueryable()
            .ClearFilter()
            .Where(a => a.ProjectId == request.StirPlantId)
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.CreateTime >= request.StartDate && m.CreateTime <= request.EndDate)
            .WhereIF(request.ProjectId > 0, m => m.ProjectId == request.ProjectId)//订单类型 任务类型
            .WhereIF(request.TableState > 0, m => m.TableState == request.TableState)
            .WhereIF(!request.OrderCode.IsEmpty(), m => m.OrderCode.Contains(request.OrderCode.Trim()))
            .WhereIF(!request.TableItemName.IsEmpty(), m => m.TableItemName.Contains(request.TableItemName.Trim()))//物料名称
            .WhereIF(!request.Applicant.IsEmpty(), m => m.Applicant.Contains(request.Applicant.Trim()))//申请人
            .WhereIF(!request.Account.IsEmpty(), m => m.Account.Contains(request.Account.Trim()))//下单人账号
            .WhereIF(!request.TableUsersName.IsEmpty(), m => m.TableUsersName.Contains(request.TableUsersName.Trim()))//工程名称
            .OrderByDescending(m => m.CreateTime)
            .Select(a => new ExportOutSideOrderResponse
            {
                ProjectName = a.ProjectName,
                OrderCode = a.OrderCode,
                TableUsersName = a.TableUsersName,
                Consignee = a.ConsignorName,
                ConsigneeTel = a.ConsignorPhone,
                TableItemName = a.TableItemName,
                TableNumber = a.TableNumber,
                ConcreteLabel = a.ConcreteLabel,
                TableState = a.TableState,
                PickUpTime = a.PickUpTime
            })
            .ToListAsync(true, cancellationToken)
            .ConfigureAwait(false);

        // The template is resolved under the web root's `template` folder. The query above has
        // already run before this check.
        string _tempPath = Path.Combine(_env.WebRootPath, "template", "cbpApplyFlowTemplate.xlsx");
        // A missing template file stops the export with an error instead of producing an empty
        // workbook.
        if (!System.IO.File.Exists(_tempPath))
        {
            // The localized message carries a `{0}` placeholder, and the sheet title is passed as
            // the extra argument for it.
            throw Oops.Oh(L.Get("Excel_Template_Not_Exists", "{0}模板未配置，请联系管理员处理"), "混凝土申领订单信息表");
        }
        // Wraps the rows in the group response type whose properties the template's placeholders
        // bind to.
        ExportOutSideOrderGroupResponse _result = new(databases);
        // The workbook is built fully in memory. The stream is not disposed here, because the
        // returned `FileResult` takes it over.
        var minemory1 = new MemoryStream();
        // MiniExcel copies the template and fills it from `_result` into the stream, leaving the
        // write position at the end.
        await minemory1.SaveAsByTemplateAsync(_tempPath, _result, cancellationToken: cancellationToken).ConfigureAwait(false);
        // Rewinding is required: without it the response would start reading at the end of the
        // stream and send an empty file.
        minemory1.Position = 0;
        // The download name ends with a 14-digit local timestamp (year to second), so repeated
        // exports get distinct names.
        return File(minemory1, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", $"混凝土申领订单信息表_{DateTime.Now:yyyyMMddHHmmss}.xlsx");
    }

    /// <summary>
    /// 获取外部订单报表
    /// </summary>
    /// <remarks>POST api/background/orders/OutSideOder-report</remarks>
    [ApiDescriptionSettings(Name = "GetOutSideOderReport"), DisplayName("获取外部订单报表"), HttpPost]
    public virtual async Task<OutSideOrdersReportResponse> GetOutSideOderReportAsync([Required] PageOutSideOrdersRequest request, CancellationToken cancellationToken = default)
    {
        // The outer filters only decide which `Orders` rows the page holds. Every total is an
        // uncorrelated subquery over the whole `Orders` table with `TableState` 11, so each row
        // carries the same figures. Excess adds `TableNumber - OrdersQuantity` only where
        // `TableNumber` is larger: 12 against 10 adds 2, while 8 against 10 adds nothing. The four
        // status buckets split `TableState` 11 rows by state. Not initiated means `InitiateState`
        // is neither 1 nor 2. In process means 1 with `TeamState` not 2, submitted means 1 with
        // `TeamState` 2, and completed means 2. The buckets do not overlap, and each is split by
        // whether `ProjectId` equals one fixed id. `?? 0` turns an empty sum into 0.
        var pageInfo = await _repository.AsQueryable()
            .ClearFilter()
            .Where(a => a.ProjectId == request.StirPlantId)
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, m => m.CreateTime >= request.StartDate && m.CreateTime <= request.EndDate)
            .WhereIF(request.ProjectId > 0, m => m.ProjectId == request.ProjectId)//订单类型 任务类型
            .WhereIF(request.TableState > 0, m => m.TableState == request.TableState)
            .WhereIF(!request.OrderCode.IsEmpty(), m => m.OrderCode.Contains(request.OrderCode.Trim()))
            .WhereIF(!request.TableItemName.IsEmpty(), m => m.TableItemName.Contains(request.TableItemName.Trim()))//物料名称
            .WhereIF(!request.Applicant.IsEmpty(), m => m.Applicant.Contains(request.Applicant.Trim()))//申请人
            .WhereIF(!request.Account.IsEmpty(), m => m.Account.Contains(request.Account.Trim()))//下单人账号
            .WhereIF(!request.TableUsersName.IsEmpty(), m => m.TableUsersName.Contains(request.TableUsersName.Trim()))//工程名称
            .Select<OutSideOrdersReportResponse>()
            .Select(a => new OutSideOrdersReportResponse
            {
                TotalExcessNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.TableNumber > o.OrdersQuantity).Sum(o => o.TableNumber - o.OrdersQuantity)??0,
                TotalExcessOutsideNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.TableNumber > o.OrdersQuantity && o.ProjectId == 1950831665601818625).Sum(o => o.TableNumber - o.OrdersQuantity) ?? 0,
                TotalExcessTableNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.TableNumber > o.OrdersQuantity && o.ProjectId != 1950831665601818625).Sum(o => o.TableNumber - o.OrdersQuantity) ?? 0,
                TotalNotInitiateNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.InitiateState != 1 && o.InitiateState != 2).Sum(o => o.TableNumber) ?? 0,
                TotalNotInitiateOutsideNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.InitiateState != 1 && o.InitiateState != 2 && o.ProjectId == 1950831665601818625).Sum(o => o.TableNumber) ?? 0,
                TotalNotInitiateTableNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.InitiateState != 1 && o.InitiateState != 2 && o.ProjectId != 1950831665601818625).Sum(o => o.TableNumber) ?? 0,
                TotalInProcessNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.InitiateState == 1 && o.TeamState != 2).Sum(o => o.TableNumber) ?? 0,
                TotalInProcessOutsideNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.InitiateState == 1 && o.TeamState != 2 && o.ProjectId == 1950831665601818625).Sum(o => o.TableNumber) ?? 0,
                TotalInProcessTableNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.InitiateState == 1 && o.TeamState != 2 && o.ProjectId != 1950831665601818625).Sum(o => o.TableNumber) ?? 0,
                TotalSubmittedNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.InitiateState == 1 && o.TeamState == 2).Sum(o => o.TableNumber) ?? 0,
                TotalSubmittedOutsideNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.InitiateState == 1 && o.TeamState == 2 && o.ProjectId == 1950831665601818625).Sum(o => o.TableNumber) ?? 0,
                TotalSubmittedTableNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.InitiateState == 1 && o.TeamState == 2 && o.ProjectId != 1950831665601818625).Sum(o => o.TableNumber) ?? 0,
                TotalCompletedNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.InitiateState == 2).Sum(o => o.TableNumber) ?? 0,
                TotalCompletedOutsideNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.InitiateState == 2 && o.ProjectId == 1950831665601818625).Sum(o => o.TableNumber) ?? 0,
                TotalCompletedTableNumber = SqlFunc.Subqueryable<Orders>().Where(o => o.TableState == 11 && o.InitiateState == 2 && o.ProjectId != 1950831665601818625).Sum(o => o.TableNumber) ?? 0,
            })
            .ToPagedListAsync(request.Page, request.PageSize, cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // Because every row holds identical totals, the first row is enough. The result is null
        // when the requested page has no rows, for example when nothing matches the outer filters
        // or `Page` is past the last page.
        return pageInfo.Rows.FirstOrDefault();
    }


    /// <summary>
    /// 分页获取已排班/已配送列表
    /// </summary>
    /// <remarks>POST api/background/orders/api/background/orders/SchedulOrder-list</remarks>
    [ApiDescriptionSettings(Name = "GetSchedulOrderPageList"), DisplayName("分页获取已排班/已配送列表"), HttpPost]
    public virtual async Task<IPagedList<OrderItemsPageResponse>> GetSchedulOrderPageListAsync([Required] OrderItemsParamRequest request, CancellationToken cancellationToken = default)
    {
        // Only orders with `TableState` 5 or higher are listed, with global filters cleared.
        // `Projects` filters by membership only when `FastHelper.IsNotEmpty` accepts it.
        // `UnLoadingMethod` must match exactly rather than as a substring. `OrderId`, `TeamId`,
        // `ConcreteLabel` and `PickUpState` apply only when positive.
        return await _repository.AsQueryable()
            .ClearFilter()
            .Where(m => m.TableState>=5)
            .WhereIF(request.OrderId>0,m=>m.Id==request.OrderId)
            .WhereIF (request.TeamId>0,m=>m.TeamId==request.TeamId)
            .WhereIF(request.ConcreteLabel > 0, m => m.ConcreteLabel == request.ConcreteLabel)
            .WhereIF(!string.IsNullOrEmpty(request.UnLoadingMethod),m=>m.UnLoadingMethod== request.UnLoadingMethod)
            .WhereIF(FastHelper.IsNotEmpty(request.Projects),m=>request.Projects.Contains(m.ProjectId))
            .WhereIF(request.PickUpState > 0, m => m.PickUpState == request.PickUpState)
            .WhereIF(!request.OrderCode.IsEmpty(), m => m.OrderCode.Contains(request.OrderCode.Trim()))
            .WhereIF(!request.TableItemName.IsEmpty(), m => m.TableItemName.Contains(request.TableItemName.Trim()))//物料名称
            .WhereIF(!request.Applicant.IsEmpty(), m => m.Applicant.Contains(request.Applicant.Trim()))//申请人
            .WhereIF(!request.Account.IsEmpty(), m => m.Account.Contains(request.Account.Trim()))//下单人账号
            .WhereIF(!request.TableUsersName.IsEmpty(), m => m.TableUsersName.Contains(request.TableUsersName.Trim()))//工程名称
            .OrderByDescending(m => m.RequiredTime)
            .Select<OrderItemsPageResponse>()
            .ToPagedListAsync(request.Page, request.PageSize, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// 获取班组列表
    /// </summary>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "TeamItems"), DisplayName("获取班组列表"), HttpGet]
    public async Task<IEnumerable<ValueText<long>>> GetTeamItemsAsync(CancellationToken cancellationToken = default)
        => await _repository
            .AsQueryable()
            .ClearFilter()
            .Where(o => o.StirPlantId == User.ProjectId && o.TableState >= 1)
            .GroupBy(o => new { o.TeamId, o.TeamName })
            .Select(o => new ValueText<long>() { Value = o.TeamId, Text = o.TeamName })
            .ToListAsync(cancellationToken);

    /// <summary>
    /// 获取混凝土标号列表
    /// </summary>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "ConcreteLabelItems"), DisplayName("获取混凝土标号列表"), HttpGet]
    public async Task<IEnumerable<ValueText<long>>> GetConcreteLabelItemsAsync(CancellationToken cancellationToken = default)
        => await _repository
            .AsQueryable()
            .InnerJoin<MaterialRatio>((o, m) => m.Id == o.RatioPlan && m.ConcreteLabelId == o.ConcreteLabelId)
            .ClearFilter()
            .Where(o => o.StirPlantId == User.ProjectId && o.TableState >= 1)
            .GroupBy((o, m) => new { o.ConcreteLabelId, m.ConcreteLabel })
            .Select((o, m) => new ValueText<long>() { Value = o.ConcreteLabelId, Text = m.ConcreteLabel })
            .ToListAsync(cancellationToken);
    #region
    /// <summary>
    /// 分页获取生产物料申领流水
    /// </summary>
    /// <param name="request">必须订单已审核通过</param>
    /// <param name="cancellationToken">取消标志位</param>
    /// <returns>分页列表</returns>
    [ApiDescriptionSettings(Name = "pageOrderProduction"), DisplayName("分页获取生产物料申领流水"), HttpPost]
    public virtual async Task<IPagedList<PageRawMaterialRrequisitionLevelResponse>> GetOrderProductionListAsync([Required] PageClaimReceiptRequest request, CancellationToken cancellationToken = default)
       => await _repository.AsQueryable()
           .InnerJoin<RawMaterialRrequisition>((o, r) => r.OrderId == o.Id)
           .ClearFilter()
           .Where(o => o.StirPlantId == User.ProjectId && o.TableState == 3)
           .WhereIF(request.SchedulingId > 0, o => o.Id == request.SchedulingId)
           .WhereIF(request.OrderTypeId > 0, o => o.ProjectId == request.OrderTypeId)
           .WhereIF(!request.OrderCode.IsEmpty(), o => o.OrderCode.Contains(request.OrderCode.Trim()))//提料令编号
           .WhereIF(!request.TableUsersName.IsEmpty(), o => o.TableUsersName.Contains(request.TableUsersName.Trim()))//施工单位
           .WhereIF(!request.TableItemName.IsEmpty(), o => o.TableItemName.Contains(request.TableItemName.Trim()))//楼号，工段
           .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, (o, r) => r.CreateTime >= request.StartDate && r.CreateTime <= request.EndDate)
           .OrderByDescending(o => o.OrderCode)
           .Select((o, r) => new PageRawMaterialRrequisitionLevelResponse
           {
               ItemCode = o.OrderCode,//提料令编号
               TableItemName = o.TableItemName,//楼号，工段
               Applicant = o.Applicant,//申请人
               TableUsersName = o.TableUsersName,//施工单位
               Unit = o.TableItemUnit,//混凝土单位
               Number = o.TableNumber,//混凝土数量
               QuisitionNumber = o.DeliveredNumber,//混凝土领数量
               RawMaterialCode = r.RawMaterialCode,//原材料编号
               RawMaterialName = r.RawMaterialName,//原材料名称
               RawMaterialNumber = r.RawMaterialNumber,//原材料单料领数量
               ApplicationStatus = r.ApplicationStatus,//申领状态 0未申领 1已申领
               CreateTime = r.CreateTime//时间
           })
           .ToPagedListAsync(request.Page, request.PageSize, cancellationToken: cancellationToken)
           .ConfigureAwait(false);

    /// <summary>
    /// 导出生产物料申领流水
    /// </summary>
    /// <param name="request">必须订单已审核通过</param>
    /// <param name="cancellationToken">取消标志位</param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "ExportOrderProduction"), DisplayName("导出生产物料申领流水"), HttpPost]
    public async Task<FileResult> ExportOrderProductionAsync([Required] PageClaimReceiptRequest request, CancellationToken cancellationToken = default)
    {
        // Same template file as the outside-order export. Here the check runs before the query, so
        // a missing template fails before any database work.
        string _tempPath = Path.Combine(_env.WebRootPath, "template", "cbpApplyFlowTemplate.xlsx");
        if (!System.IO.File.Exists(_tempPath))
        {
            // Unlike the outside-order export, the title is formatted into the message with
            // `string.Format` before it is thrown.
            throw Oops.Oh(string.Format(L.Get("Excel_Template_Not_Exists", "{0}模板未配置，请联系管理员处理"), "生产物料"));
        }
        // Copied to a local so the query expression captures a plain value for the current user's
        // plant instead of reading `User` inside the expression.
        long projectId = User.ProjectId;
        // The inner join means an order with no `RawMaterialRrequisition` rows is absent, and an
        // order with three requisitions yields three rows. The date range tests the requisition's
        // `CreateTime`, not the order's. Only orders in state 3 at the user's plant are included,
        // and every matching row is exported without paging.
        IEnumerable<RawMaterialRrequisitionLevelExcelResponse> databases = await _repository.AsQueryable()
            .InnerJoin<RawMaterialRrequisition>((o, r) => r.OrderId == o.Id)
            .ClearFilter()
            .Where(o => o.StirPlantId == projectId && o.TableState == 3)
            .WhereIF(request.SchedulingId > 0, o => o.Id == request.SchedulingId)
            .WhereIF(request.OrderTypeId > 0, o => o.ProjectId == request.OrderTypeId)
            .WhereIF(!request.OrderCode.IsEmpty(), o => o.OrderCode.Contains(request.OrderCode.Trim()))//提料令编号
            .WhereIF(!request.TableUsersName.IsEmpty(), o => o.TableUsersName.Contains(request.TableUsersName.Trim()))//施工单位
            .WhereIF(!request.TableItemName.IsEmpty(), o => o.TableItemName.Contains(request.TableItemName.Trim()))//楼号，工段
            .WhereIF(request.StartDate.HasValue && request.EndDate.HasValue, (o, r) => r.CreateTime >= request.StartDate && r.CreateTime <= request.EndDate)
            .OrderByDescending(o => o.OrderCode)
            .Select((o, r) => new RawMaterialRrequisitionLevelExcelResponse
            {
                ItemCode = o.OrderCode,//合同编号
                TableItemName = o.TableItemName,//楼号工段
                Applicant = o.Applicant,//真实姓名
                TableUsersName = o.TableUsersName,//工地名称
                Unit = o.TableItemUnit,//混凝土单位
                Number = o.TableNumber,//混凝土数量
                QuisitionNumber = o.DeliveredNumber,//混凝土领数量
                RawMaterialCode = r.RawMaterialCode,//原材料编号
                RawMaterialName = r.RawMaterialName,//原材料名称
                RawMaterialNumber = r.RawMaterialNumber,//原材料领料数量
                ApplicationStatus = r.ApplicationStatus,//申领状态
                CreateTime = r.CreateTime//创建时间
            })
            .ToListAsync(cancellationToken);

        // Built in memory and handed to `File`, which writes it out and takes ownership, so it is
        // not disposed here.
        var minemory1 = new MemoryStream();
        // The anonymous object exposes the rows as a property named `databases`, which is the key
        // the template binds to. Renaming the local changes that key.
        await minemory1.SaveAsByTemplateAsync(_tempPath, new { databases }, cancellationToken: cancellationToken);
        // Rewind so the response streams the workbook from its first byte.
        minemory1.Position = 0;
        // Uses the same spreadsheet content type and 14-digit timestamp suffix as the other
        // export, with a different file title.
        return File(minemory1, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", $"生产物料申领流水_{DateTime.Now:yyyyMMddHHmmss}.xlsx");
    }
    #endregion

    #region 消息通知
    /// <summary>
    /// 发起提料->发送给生产经理消息
    /// </summary>
    /// <param name="id"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "PickUpMessage"), DisplayName("发起提料->发送给生产经理消息"), HttpGet]
    public virtual async Task<bool> SendPickUpMessageAsync(long id, CancellationToken cancellationToken = default)
    {
        // Loads the order's quantity, label, project and plant for the message text and recipient
        // lookup.
        OrderMessageDataResponse data = await GetOrderMessageDataAsync(id, cancellationToken).ConfigureAwait(false);
        // An order with no data ends the call with `true` and sends nothing, so callers cannot
        // tell a skip from a send.
        if (!data.HasVal()) return true;
        // Recipients are users holding the fixed menu id within the order's project; each result
        // carries both `Id` and `Name`.
        var users = await _provider.GetRequiredService<IAuthClient>().GetUsersWithMenusAsync([1950831529813794817], data.ProjectId, cancellationToken);
        // With no matching users the method again returns `true` without sending.
        if (!users.HasVal()) return true;
        // Sends message code 7001 with one request per recipient. Parameter keys are
        // case-insensitive, so the template's `Name`, `Number` and `Label` can match in any case.
        // `Number` is the order's `TableNumber` as text.
        return await SendMessageAsync(7001, users.Select(s => new SendMessageVoRequest()
        {
            UserId = s.Id,
            Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Name", s.Name },
                { "Number", data.TableNumber.ToString() },
                { "Label", data.ConcreteLabel }
            }
        }), data.ProjectId, cancellationToken);
    }

    /// <summary>
    /// 排产发送消息
    /// </summary>
    /// <param name="id"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "SchedulingMessage"), DisplayName("排产发送消息"), HttpGet]
    public virtual async Task<bool> SendToSchedulingMessageAsync(long id, CancellationToken cancellationToken = default)
    {
        // Uses the same order lookup as the pick-up message, but here recipients are resolved by
        // the order's plant rather than its project.
        OrderMessageDataResponse data = await GetOrderMessageDataAsync(id, cancellationToken).ConfigureAwait(false);
        // Missing order data ends the call with `true` and no message.
        if (!data.HasVal()) return true;
        // Looks up users holding the named permission at `data.StirPlantId`. The call returns bare
        // ids, so this message has no `Name` parameter.
        var users = await _provider.GetRequiredService<IAuthClient>().GetUserIdsWithPermissionsAsync(["stirStation:productionOrder:allOrder:output"], data.StirPlantId, cancellationToken);
        // No permitted users at the plant means nothing is sent, and the result is still `true`.
        if (!users.HasVal()) return true;
        // Code 7002 goes out scoped to the plant id, unlike the other three messages, which pass
        // `ProjectId`.
        return await SendMessageAsync(7002, users.Select(s => new SendMessageVoRequest()
        {
            UserId = s,
            Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "Number", data.TableNumber.ToString() },
                    { "Label", data.ConcreteLabel }
                }
        }), data.StirPlantId, cancellationToken);
    }

    /// <summary>
    /// 混凝土订单已排产
    /// </summary>
    /// <param name="id"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "ScheduledMessage"), DisplayName("混凝土订单已排产"), HttpGet]
    public virtual async Task<bool> SendScheduledMessageAsync(long id, CancellationToken cancellationToken = default)
    {
        // Recipients come from the order data itself (`Users` as value/text pairs) rather than
        // from `IAuthClient`.
        var data = await GetOrderMessageDataAsync(id, cancellationToken).ConfigureAwait(false);
        // Returns `true` without sending when either the order data or its user list is missing or
        // empty.
        if (!data.HasVal() || !data.Users.HasVal()) return true;
        // Code 7003. Each pair's `Value` becomes the recipient id and its `Text` fills `Name`.
        return await SendMessageAsync(7003, data.Users.Select(s => new SendMessageVoRequest()
        {
            UserId = s.Value,
            Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "Name", s.Text },
                    { "Number", data.TableNumber.ToString() },
                    { "Label", data.ConcreteLabel }
                }
        }), data.ProjectId, cancellationToken);
    }

    /// <summary>
    /// 混凝土发车配送
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "DeliveryMessage"), DisplayName("混凝土发车配送"), HttpPost]
    public async Task<bool> SendDeliveryMessageAsync(ValueText<long> request, CancellationToken cancellationToken = default)
    {
        // The order id comes from `request.Value`; `request.Text` is the plate number used below.
        var data = await GetOrderMessageDataAsync(request.Value, cancellationToken).ConfigureAwait(false);
        // Same skip rule as the scheduled message: no data or no users means `true` and no send.
        if (!data.HasVal() || !data.Users.HasVal()) return true;
        // Code 7004 adds a `PlateNumber` parameter. It is an empty string when `request.Text` is
        // null or empty; otherwise it is the text prefixed with a label, so "A123" becomes
        // "车牌号：A123".
        return await SendMessageAsync(7004, data.Users.Select(s => new SendMessageVoRequest()
        {
            UserId = s.Value,
            Params = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "Name", s.Text },
                    { "Number", data.TableNumber.ToString() },
                    { "Label", data.ConcreteLabel },
                    { "PlateNumber", string.IsNullOrEmpty(request.Text)?"":"车牌号："+request.Text }
                }
        }), data.ProjectId, cancellationToken);
    }

    #endregion
}
