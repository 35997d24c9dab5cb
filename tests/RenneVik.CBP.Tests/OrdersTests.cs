/*
 * Tests the Orders API and IOrdersService. The tests cover pick-up with daily order codes and
 * notifications, revoking, the filtered list pages, the cached plant page, excess and
 * outside-order reports with their Excel exports, notification messages, record create, read,
 * update and delete over HTTP and message topics, and the service's ratio-linking and monthly
 * counts called directly. Rows are inserted and read through repositories in short-lived DI
 * scopes, and notifications are checked through app.Notifications. Exported files are read back
 * with MiniExcel and checked by column letter.
 */
using System.Net;
using System.Net.Http.Json;
using RenneVik.Enums;
using Microsoft.Extensions.DependencyInjection;
using MiniExcelLibs;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.CBP.Service;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Models;

namespace RenneVik.CBP.Tests;

[Collection(nameof(AppCollection))]
public class OrdersTests(AppFixture app)
{
    private const string Api = "/api/cbp/Orders";

    private async Task<T> InsertAsync<T>(T row) where T : class, RenneVik.Attributes.IBaseId, new()
    {
        using var scope = app.Services.CreateScope();
        Assert.True(await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<T>>().InsertAsync(row));
        return row;
    }

    private async Task<Orders> OrderAsync(long id)
    {
        using var scope = app.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<Orders>>().GetByIdAsync(id);
    }

    private async Task<List<StatusChangeLogs>> LogsAsync(long orderId)
    {
        using var scope = app.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<StatusChangeLogs>>().AsQueryable().Where(l => l.OrderId == orderId).ToListAsync();
    }

    /// <summary>Users of the authorisation stand-in: 501 holds the pick-up menu in project 100, 502 the plant permission in plant 300.</summary>
    private void Users()
    {
        // Writes the two users into configuration at runtime; the pick-up and notification tests
        // expect user 501 to receive type 7001 and user 502 to receive type 7002.
        var config = app.Services.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>();
        (config["Auth:Users:0:Id"], config["Auth:Users:0:Name"], config["Auth:Users:0:ProjectId"], config["Auth:Users:0:Menus:0"]) = ("501", "经理", "100", "1950831529813794817");
        (config["Auth:Users:1:Id"], config["Auth:Users:1:Name"], config["Auth:Users:1:ProjectId"], config["Auth:Users:1:Permissions:0"]) = ("502", "站长", "300", "stirStation:productionOrder:allOrder:output");
    }

    /// <summary>
    /// Inserts a fresh ratio so the new order can be found by RatioPlan, posts a 12 m³ pick-up for
    /// project 100 with production plant 300, and expects exactly one order linked to that ratio.
    /// </summary>
    private async Task<Orders> PickUpAsync(bool isNotAudit = false)
    {
        var ratio = await InsertAsync(new MaterialRatio { Name = "C30配比", ConcreteLabel = "C30" });
        var before = DateTime.Now;
        Assert.True(await app.PostAsync<bool>($"{Api}/PickUp", new SetPickUpOrdersRequest
        {
            TableNumber = 12, TableItemUnit = "m³", TableItemName = "1号楼", ProjectId = 100, RatioPlan = ratio.Id,
            IsNotAudit = isNotAudit, ProductionStirPlantId = 300, ProductionProjectName = "搅拌站",
        }));
        using var scope = app.Services.CreateScope();
        return (await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<Orders>>().AsQueryable().Where(o => o.RatioPlan == ratio.Id).ToListAsync()).Single();
    }

    [Fact]
    public async Task Pick_up_creates_the_days_next_order_with_its_logs_and_notifies_the_managers()
    {
        Users();
        var today = DateTime.Today.ToString("yyyyMMdd");
        // Seeding the code ending in 900 makes the next two pick-ups expect the codes ending in
        // 901 and 902, each one more than the day's previous code.
        await InsertAsync(new Orders { OrderCode = today + "900" });
        var first = await PickUpAsync();
        var second = await PickUpAsync();

        Assert.Equal((today + "901", today + "902"), (first.OrderCode, second.OrderCode));
        // The new order is unreviewed and open, and its applicant is the calling user 7, Tester,
        // not a value from the request.
        Assert.Equal((0, 0, 7L, "Tester"), (first.TableState, first.VerifyStatus, first.ApplicantId, first.Applicant));
        // A pick-up writes two logs, both with status 0.
        Assert.Equal([0, 0], (await LogsAsync(first.Id)).Select(l => l.Status));
        Assert.True(await app.Notifications.SentAsync(7001, 501));

        var direct = await PickUpAsync(isNotAudit: true);
        // IsNotAudit skips review (VerifyStatus 1), StirPlantId takes ProductionStirPlantId 300,
        // and the caller becomes the receiver.
        Assert.Equal((1, 300L, 7L), (direct.VerifyStatus, direct.StirPlantId, direct.ReceiverId));
        Assert.True(await app.Notifications.SentAsync(7002, 502));
    }

    [Fact]
    public async Task Pick_up_is_refused_for_no_quantity_and_while_an_excess_order_is_overdue()
    {
        var response = await app.Client.PostAsJsonAsync($"{Api}/PickUp", new SetPickUpOrdersRequest { TableNumber = 0 });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        // A quantity of 0 is refused with the message that the pick-up quantity may not be below
        // 1.
        Assert.Contains("提料数量不能小于1", await response.Content.ReadAsStringAsync());

        var overdue = await InsertAsync(new Orders { ProjectId = 4100, IsIncrease = true, RequiredTime = DateTime.Now.AddDays(3), TableState = 3 });
        var elsewhere = await InsertAsync(new Orders { ProjectId = 4200, IsIncrease = true, RequiredTime = DateTime.Now.AddDays(3), TableState = 3 });
        // Links user 7 to project 4100, so only that project's excess order counts for the user.
        var land = await InsertAsync(new Detail { UserId = 7, ProjectId = 4100 });
        // While these rows exist, pick-ups by user 7 are refused, so they are removed in finally
        // even if an assertion fails.
        try
        {
            // The project 4100 order is listed for user 7 although its RequiredTime is three days
            // ahead; the project 4200 order is not.
            Assert.Equal([overdue.Id], (await app.PostAsync<List<OrdersResponse>>($"{Api}/GetIsOverLoadList/7", new { })).Select(o => o.Id));
            response = await app.Client.PostAsJsonAsync($"{Api}/PickUp", new SetPickUpOrdersRequest { TableNumber = 5 });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            // The pick-up carries no project, yet it is refused because of the user's outstanding
            // excess order.
            Assert.Contains("补单后再提料", await response.Content.ReadAsStringAsync());
        }
        finally
        {
            using var scope = app.Services.CreateScope();
            await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<Orders>>().DeleteAsync(o => o.Id == overdue.Id || o.Id == elsewhere.Id);
            await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<Detail>>().DeleteAsync(d => d.Id == land.Id);
        }
    }

    [Fact]
    public async Task A_new_order_is_revoked_with_a_log_and_any_other_is_refused()
    {
        var order = await InsertAsync(new Orders { ProjectId = 100, TableState = 0 });
        Assert.True(await app.PostAsync<bool>($"{Api}/SetRevoke/{order.Id}", new { }));
        var revoked = await OrderAsync(order.Id);
        // Revoking a TableState 0 order sets TableState -1 and VerifyStatus 6 and writes a single
        // log mentioning 撤单.
        Assert.Equal((-1, 6), (revoked.TableState, revoked.VerifyStatus));
        Assert.Contains("撤单", (await LogsAsync(order.Id)).Single().MessageStr);

        var response = await app.Client.PostAsync($"{Api}/SetRevoke/{order.Id}", null);
        // The order is no longer at TableState 0, so a second revoke is refused.
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task The_order_lists_apply_their_filters()
    {
        // "1L" plus GUID digits, cut to twelve characters; suffixes 2 to 5 below give each order a
        // related but distinct code.
        var code = $"1L{Guid.NewGuid():N}"[..12];
        var ratio = await InsertAsync(new MaterialRatio { Name = "列表配比", ConcreteLabel = "C35", ConcreteLabelId = 35 });
        // Each order below is shaped to be the one answer of a particular list page.
        var open = await InsertAsync(new Orders { OrderCode = code, ProjectId = 100, StirPlantId = 100, TableState = 1, TeamId = 8, TeamName = "一班", TableNumber = 4, DeliveredNumber = 4, RatioPlan = ratio.Id, ConcreteLabelId = 35, Account = "acc1", TableUsersName = "工地A" });
        var delivering = await InsertAsync(new Orders { OrderCode = code + "2", ProjectId = 100, OwnerId = 10, StirPlantId = 100, TableState = 2, IsIncrease = true, SendCarState = 1, TableNumber = 6, OverloadNumber = 2 });
        var review = await InsertAsync(new Orders { OrderCode = code + "3", TableState = 11, InitiateState = 1, TeamState = 0, OrderSource = 2, TeamId = 0 });
        var scheduled = await InsertAsync(new Orders { OrderCode = code + "4", TableState = 5, TeamId = 99, PickUpState = 2 });
        await InsertAsync(new Orders { OrderCode = code + "5", ProjectId = 200, ProjectName = "二号工地", StirPlantId = 100, TableState = 1, OverloadNumber = 1 });

        // The account filter leaves only the open order among this code's state-1 orders.
        Assert.Equal([open.Id], (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/GetPageList", new { state = 1, orderCode = code, account = "acc1" })).Items.Select(o => o.Id));
        Assert.Equal([open.Id], (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/GetAPPPageList", new { state = 1, tableUsersName = "工地A" })).Items.Select(o => o.Id));
        // Only the TableState 11 order with InitiateState 1 and OrderSource 2 matches.
        Assert.Equal([review.Id], (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/InitiateReviewPageList", new { orderCode = code, orderSource = 2 })).Items.Select(o => o.Id));
        Assert.Contains(review.Id, (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/MyReviewPageList", new { orderCode = code + "3" })).Items.Select(o => o.Id));
        Assert.Equal([scheduled.Id], (await app.PostAsync<PagedList<OrderItemsPageResponse>>($"{Api}/GetSchedulOrderPageList", new { orderCode = code, pickUpState = 2 })).Items.Select(o => o.Id));
        Assert.Equal([delivering.Id], (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/ExcessPage", new { orderCode = code + "2" })).Items.Select(o => o.Id));
        // For a project other than 100, OrderType carries the project name.
        Assert.Equal("二号工地", (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/ExcessPage", new { orderCode = code + "5" })).Items.Single().OrderType);
        // Two workshops and two excess orders, each order scheduled in its own workshop.
        var shops = new[] { await InsertAsync(new ShopFloorInformation { Name = code + "甲" }), await InsertAsync(new ShopFloorInformation { Name = code + "乙" }) };
        var excess = new[] { await InsertAsync(new Orders { StirPlantId = 100, OverloadNumber = 1, ApplicantId = 4300 }), await InsertAsync(new Orders { StirPlantId = 100, OverloadNumber = 1, ApplicantId = 4300 }) };
        for (var i = 0; i < 2; i++) await InsertAsync(new Scheduling { OrderId = excess[i].Id, ProductionWorkShopId = shops[i].Id });
        var excessPage = (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/ExcessPage", new { applicantId = 4300 })).Items;
        // Each order reports the name of its own workshop, so rows and workshops are not mixed up.
        Assert.Equal(shops.Select(s => s.Name), excess.Select(o => excessPage.Single(i => i.Id == o.Id).WorkShopName));

        var plant = await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/Page", new { tableState = 1, orderCode = code });
        // RatioPlanName is the linked ratio's name, OrderType for project 100 is 内部订单, and
        // TableProduced equals DeliveredNumber 4.
        Assert.Equal(("列表配比", "内部订单", 4m), (plant.Items.Single().RatioPlanName, plant.Items.Single().OrderType, plant.Items.Single().TableProduced));
        Assert.Equal("二号工地", (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/Page", new { orderCode = code + "5" })).Items.Single().OrderType);
        var owner = await app.PostAsync<PagedList<OrdersItemResponse>>($"{Api}/OwnerPage", new { tableState = 2, orderCode = code + "2" });
        // TableState 2 is named 配送中.
        Assert.Equal("配送中", owner.Items.Single().TableStateName);
        Assert.Contains(await app.GetAsync<List<ValueText<long>>>($"{Api}/TeamItems"), t => t.Value == 8 && t.Text == "一班");
        Assert.Contains(await app.GetAsync<List<ValueText<long>>>($"{Api}/ConcreteLabelItems"), t => t.Value == 35 && t.Text == "C35");
        // The option lists include team 8, label 35 and order type 100 with the same texts the
        // rows use.
        Assert.Contains(await app.GetAsync<List<ValueText<long>>>($"{Api}/OrderTypes"), t => t.Value == 100 && t.Text == "内部订单");
    }

    [Fact]
    public async Task The_plants_first_page_is_cached_until_an_order_changes_and_the_state_1_filter_also_matches_2()
    {
        var probe = await InsertAsync(new Orders { StirPlantId = 100 });
        // UpdateStandby changes an order, so the page read next is fresh and becomes the cached
        // first page.
        Assert.True(await app.PostAsync<bool>($"{Api}/UpdateStandby/{probe.Id}", new { }));
        var first = await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/Page", new { });
        var hidden = await InsertAsync(new Orders { StirPlantId = 100, TableState = 2, OrderCode = "1cache" });
        // The order was inserted straight into the table, not through the service, so the cached
        // total does not change.
        Assert.Equal(first.Total, (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/Page", new { })).Total);

        Assert.True(await app.PostAsync<bool>($"{Api}/UpdateStandby/{hidden.Id}", new { }));
        // Changing the hidden order through UpdateStandby drops the cache, and the new total
        // includes it.
        Assert.Equal(first.Total + 1, (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/Page", new { })).Total);
        // The hidden order is at TableState 2, yet a filter of 1 lists it.
        Assert.Contains(hidden.Id, (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/Page", new { tableState = 1, size = 100 })).Items.Select(o => o.Id));
        // The order was created this month, so last month's filter leaves it out.
        Assert.DoesNotContain(hidden.Id, (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/Page", new { orderMonth = DateTime.Now.AddMonths(-1), size = 100 })).Items.Select(o => o.Id));

        using var site = app.CreateClient();
        // A second client signs its own token with the configured key for user 8 in project 200.
        site.DefaultRequestHeaders.Authorization = new("Bearer", AppFixture.Token(app.Services.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>()["Jwt:Key"], ("UserId", "8"), ("RealName", "工地"), ("ProjectId", "200")));
        Assert.True((await site.PostAsJsonAsync($"{Api}/PickUp", new SetPickUpOrdersRequest { TableNumber = 3, ProjectId = 200, StirPlantId = 100 })).IsSuccessStatusCode);
        // A pick-up through the API also drops the cache, so the total grows by one more.
        Assert.Equal(first.Total + 2, (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/Page", new { })).Total);
    }

    [Fact]
    public async Task Overdue_excess_orders_are_listed_for_revoke_by_hours_left()
    {
        var code = $"1R{Guid.NewGuid():N}"[..12];
        var soon = await InsertAsync(new Orders { OrderCode = code, TableState = 7, IsIncrease = true, RequiredTime = DateTime.Now.AddHours(30) });
        await InsertAsync(new Orders { OrderCode = code, TableState = 7, IsIncrease = true, RequiredTime = DateTime.Now.AddHours(10) });
        var later = await InsertAsync(new Orders { OrderCode = code, TableState = 7, IsIncrease = true, RequiredTime = DateTime.Now.AddHours(90) });

        var page = await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/GetRevokePageList", new { state = 7, orderCode = code });
        // The order due in 10 hours is left out, and the ones due in 30 and 90 hours are listed
        // with the later one first.
        Assert.Equal([later.Id, soon.Id], page.Items.Select(o => o.Id));
    }

    [Fact]
    public async Task The_outside_orders_report_lists_totals_and_exports_the_rows()
    {
        // Used as the ProjectId of both orders but sent as the stirPlantId filter.
        const long plant = 777;
        await InsertAsync(new Orders { ProjectId = plant, OrderCode = "1OUT1", TableNumber = 10, OrdersQuantity = 12, TableState = 11, InitiateState = 0, ConsignorName = "老王" });
        await InsertAsync(new Orders { ProjectId = plant, OrderCode = "1OUT2", TableNumber = 5, OrdersQuantity = 3, TableState = 11, InitiateState = 1, TeamState = 2 });

        var page = await app.PostAsync<PagedList<PageOutSideOrdersItemItemResponse>>($"{Api}/OutSideOderPageList", new { stirPlantId = plant, orderCode = "1OUT1" });
        // Consignee comes from the order's ConsignorName.
        Assert.Equal("老王", page.Items.Single().Consignee);

        var report = await app.PostAsync<OutSideOrdersReportResponse>($"{Api}/GetOutSideOderReport", new { stirPlantId = plant });
        // The excess total of 2 matches the first order's OrdersQuantity 12 over its TableNumber
        // 10; 10 and 5 are the TableNumbers of the not-initiated and the initiated order.
        Assert.Equal((2m, 10m, 5m), (report.TotalExcessNumber, report.TotalNotInitiateNumber, report.TotalSubmittedNumber));

        var file = await app.Client.PostAsJsonAsync($"{Api}/ExportOutSideOderPageList", new { stirPlantId = plant });
        file.EnsureSuccessStatusCode();
        var rows = (await new MemoryStream(await file.Content.ReadAsByteArrayAsync()).QueryAsync()).Cast<IDictionary<string, object>>().ToList();
        // Row 0 is the header. Column C holds the order codes, the later-inserted order first.
        Assert.Equal(["1OUT2", "1OUT1"], rows.Skip(1).Select(r => r["C"]));
    }

    [Fact]
    public async Task The_production_material_flow_lists_and_exports_finished_orders_requisitions()
    {
        var order = await InsertAsync(new Orders { StirPlantId = 100, TableState = 3, OrderCode = "1FLOW1", TableNumber = 9 });
        await InsertAsync(new Orders { StirPlantId = 100, TableState = 2, OrderCode = "1FLOW2" });
        await InsertAsync(new RawMaterialRrequisition { OrderId = order.Id, RawMaterialCode = "SN01", RawMaterialName = "水泥", RawMaterialNumber = 3, ApplicationStatus = ApplyStatus.Completed });

        // Only the TableState 3 order with a completed requisition is listed, although "1FLOW"
        // also matches the other order's code.
        var page = await app.PostAsync<PagedList<PageRawMaterialRrequisitionLevelResponse>>($"{Api}/pageOrderProduction", new { orderCode = "1FLOW" });
        Assert.Equal(("1FLOW1", "水泥", 3m), (page.Items.Single().ItemCode, page.Items.Single().RawMaterialName, page.Items.Single().RawMaterialNumber));

        var file = await app.Client.PostAsJsonAsync($"{Api}/ExportOrderProduction", new { orderCode = "1FLOW" });
        file.EnsureSuccessStatusCode();
        var rows = (await new MemoryStream(await file.Content.ReadAsByteArrayAsync()).QueryAsync()).Cast<IDictionary<string, object>>().ToList();
        // In the first data row, column A holds the order code and column P the raw material code.
        Assert.Equal(("1FLOW1", "SN01"), ((string)rows[1]["A"], (string)rows[1]["P"]));
    }

    [Fact]
    public async Task The_notifications_reach_their_users()
    {
        Users();
        var ratio = await InsertAsync(new MaterialRatio { ConcreteLabel = "C40" });
        // Two managers come from Users(); applicant 601 and table user 602 are also to be
        // notified.
        var order = await InsertAsync(new Orders { ProjectId = 100, StirPlantId = 300, RatioPlan = ratio.Id, TableNumber = 5, DeliveredNumber = 6, ApplicantId = 601, Applicant = "甲", TableUsersId = 602, TableUsersName = "乙" });

        Assert.True(await app.GetAsync<bool>($"{Api}/PickUpMessage/{order.Id}"));
        Assert.True(await app.GetAsync<bool>($"{Api}/SchedulingMessage/{order.Id}"));
        Assert.True(await app.GetAsync<bool>($"{Api}/ScheduledMessage/{order.Id}"));
        Assert.True(await app.PostAsync<bool>($"{Api}/DeliveryMessage", new { value = order.Id, text = "苏A123" }));
        Assert.True(await app.GetAsync<bool>($"{Api}/OverageMessage/{order.Id}"));
        // The types and receivers the five message calls above are expected to produce.
        foreach (var (type, user) in new[] { (7001, 501L), (7002, 502L), (7003, 601L), (7003, 602L), (7004, 602L), (7005, 601L) })
            Assert.True(await app.Notifications.SentAsync(type, user));
        // The delivery notice to the applicant includes the licence plate passed as text.
        Assert.Contains(app.Notifications.Lines, l => l.StartsWith("Notification 7004 to user 601 ") && l.Contains("车牌号：苏A123"));

        var scheduling = await InsertAsync(new Scheduling { OrderId = order.Id });
        await InsertAsync(new ShipLotsTable { SchedulingId = scheduling.Id });
        // With a scheduling that has a shipped lot, SendExcessiveMsg sends the applicant a second
        // type 7005 notice.
        Assert.True(await app.PostAsync<bool>($"{Api}/SendExcessiveMsg/{order.Id}", new { }));
        Assert.Equal(2, app.Notifications.Lines.Count(l => l.StartsWith("Notification 7005 to user 601 ")));
    }

    [Fact]
    public async Task Order_records_are_set_read_replenished_and_deleted_over_http_and_cap()
    {
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", new SetOrdersRequest { ProjectId = 100, TableNumber = 7, TableItemName = "RECORD" }));
        using var scope = app.Services.CreateScope();
        var orders = scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<Orders>>();
        var id = (await orders.AsQueryable().Where(o => o.TableItemName == "RECORD").ToListAsync()).Single().Id;
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", new SetOrdersRequest { TableNumber = 1, TableItemName = "RECORD-NEXT" }));
        // Sorting by name length puts RECORD before RECORD-NEXT, which gives the codes in the
        // order they were created.
        var codes = (await orders.AsQueryable().Where(o => o.TableItemName.StartsWith("RECORD")).ToListAsync()).OrderBy(o => o.TableItemName.Length).Select(o => o.OrderCode).ToList();
        Assert.StartsWith(DateTime.Today.ToString("yyyyMMdd"), codes[0]);
        // Both codes carry today's date, and the second is the first plus one.
        Assert.Equal(long.Parse(codes[0]) + 1, long.Parse(codes[1]));

        var read = await app.GetAsync<OrdersResponse>($"{Api}/Get?Id={id}");
        // The applicant is the calling user 7, Tester.
        Assert.Equal((7m, 7L, "Tester"), (read.TableNumber, read.ApplicantId, read.Applicant));
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", new SetOrdersRequest { Id = id, TableNumber = 8, TableItemName = "RECORD" }));
        Assert.Equal(8m, (await app.GetAsync<OrdersResponse>($"{Api}/Get?Id={id}")).TableNumber);

        Assert.True(await app.PostAsync<bool>($"{Api}/UpdateStandby/{id}", new { }));
        Assert.True((await OrderAsync(id)).IsStandby);
        // Standby writes one log with the CBP_REFELLED status.
        Assert.Equal((int)CbpOrdersStatus.CBP_REFELLED, (await LogsAsync(id)).Single().Status);

        Assert.True(await (await app.Client.DeleteAsync($"{Api}/Delete?Id={id}")).Content.ReadFromJsonAsync<bool>());
        Assert.Null(await OrderAsync(id));
        // The order is gone, so a second delete answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.DeleteAsync($"{Api}/Delete?Id={id}")).StatusCode);

        await app.PublishAsync("RenneVik.CBP.Orders:Set", new SetOrdersRequest { TableItemName = "VIA-CAP", TableNumber = 3 });
        // The message is handled asynchronously, so the table is polled until the order appears.
        var viaCap = await AppFixture.EventuallyAsync(() => orders.AsQueryable().Where(o => o.TableItemName == "VIA-CAP").ToListAsync(), l => l.Count == 1);
        await app.PublishAsync("RenneVik.CBP.Orders:Sync", new RenneVik.Request.SyncRequest<SetOrdersRequest> { Id = 25, BusinessId = viaCap[0].Id, Data = new SetOrdersRequest { TableItemName = "VIA-CAP", TableNumber = 4 }, ResultEventId = AppFixture.ResultTopic });
        // Waits for the success result of sync 25 for this order before reading the updated
        // TableNumber.
        await AppFixture.EventuallyAsync(() => Task.FromResult(SyncResultProbe.Received.Any(r => r.Id == 25 && r.BusinessId == viaCap[0].Id && r.SyncStatus == SyncStatus.Success)), got => got);
        Assert.Equal(4m, (await OrderAsync(viaCap[0].Id)).TableNumber);
        await app.PublishAsync("RenneVik.CBP.Orders:Delete", new KeyOrdersRequest { Id = viaCap[0].Id });
        await AppFixture.EventuallyAsync(() => OrderAsync(viaCap[0].Id), o => o == null);
    }

    [Fact]
    public async Task Other_services_link_ratio_plans_and_count_the_months_orders()
    {
        var unlinked = await InsertAsync(new Orders { StirPlantId = 888, ConcreteLabelId = 4242, TableState = -1 });
        var linked = await InsertAsync(new Orders { StirPlantId = 888, ConcreteLabelId = 4242, TableState = -1, RatioPlan = 1 });

        using var scope = app.Services.CreateScope();
        var http = new Microsoft.AspNetCore.Http.DefaultHttpContext { RequestServices = scope.ServiceProvider };
        // The service is called outside a request, so an HttpContext whose user has the ProjectId
        // claim 888 is put on the accessor for it to read.
        http.User = new System.Security.Claims.ClaimsPrincipal(new System.Security.Claims.ClaimsIdentity([new System.Security.Claims.Claim("ProjectId", "888")]));
        scope.ServiceProvider.GetRequiredService<Microsoft.AspNetCore.Http.IHttpContextAccessor>().HttpContext = http;
        var service = scope.ServiceProvider.GetRequiredService<IOrdersService>();

        Assert.True(await service.SetRatioPlanIdAsync(99, 4242));
        // Only the order without a RatioPlan receives 99; the order already linked to 1 keeps its
        // plan.
        Assert.Equal((99L, 1L), ((await OrderAsync(unlinked.Id)).RatioPlan, (await OrderAsync(linked.Id)).RatioPlan));

        await InsertAsync(new Orders { StirPlantId = 888, TableState = 0, TableNumber = 10 });
        await InsertAsync(new Orders { StirPlantId = 888, TableState = 2, TableNumber = 4 });
        await InsertAsync(new Orders { StirPlantId = 888, TableState = 3, TableNumber = 20, DeliveredNumber = 18 });
        await InsertAsync(new Orders { StirPlantId = 888, TableState = 3, CreateTime = DateTime.Now.AddMonths(-2), DeliveredNumber = 50 });
        var month = await service.Run(DateTime.Now);
        // This month's TableState 0 order gives NotOrder 10 and the TableState 2 order gives
        // RunOrder 4. The TableState 3 order counts its DeliveredNumber 18, each with a count of
        // 1. The order created two months ago and the two TableState -1 orders above are not
        // counted.
        Assert.Equal((10m, 1, 4m, 1, 18m, 1), (month.NotOrder, month.NotOrderCount, month.RunOrder, month.RunOrderCount, month.EndOrder, month.EndOrderCount));
    }
}
