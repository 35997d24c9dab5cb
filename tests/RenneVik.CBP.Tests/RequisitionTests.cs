/*
 * Exercises the raw-material requisition and overload-replenishment endpoints end to end through
 * the shared AppFixture. Each test calls the HTTP API or publishes a CAP message, then reads the
 * database directly through a SqlSugar repository to check what was written. RowsAsync and
 * InsertAsync are the only direct database access here. EndedWithOverloadAsync builds on
 * ProductionTests to produce an ended order with 2 m³ over its schedule, which the requisition and
 * replenishment tests start from. Ticks from DateTime.Now serve as ids wherever a test needs rows
 * no other test in the shared collection uses. CAP handlers are checked with EventuallyAsync
 * polling, while HTTP results are asserted at once.
 */
using System.Linq.Expressions;
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Enums;
using RenneVik.Models;

namespace RenneVik.CBP.Tests;

/// <summary>Raw-material requisitions when an order ends, and the replenishment of its overload.</summary>
[Collection(nameof(AppCollection))]
public class RequisitionTests(AppFixture app)
{
    private const string Api = "/api/cbp/RawMaterialRrequisition";
    private const string ReplenishApi = "/api/cbp/ExcessReplenish";

    /// <summary>
    /// Opens a fresh DI scope per call, so the repository is resolved and disposed within this one
    /// read.
    /// </summary>
    private async Task<List<T>> RowsAsync<T>(Expression<Func<T, bool>> where) where T : class, RenneVik.Attributes.IBaseId, new()
    {
        using var scope = app.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<T>>().AsQueryable().Where(where).ToListAsync();
    }

    /// <summary>
    /// Fails the test at once when the repository reports the insert did not succeed. The row is
    /// returned so callers can read its Id afterwards, as they do when linking requisitions to an
    /// inserted order.
    /// </summary>
    private async Task<T> InsertAsync<T>(T row) where T : class, RenneVik.Attributes.IBaseId, new()
    {
        using var scope = app.Services.CreateScope();
        Assert.True(await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<T>>().InsertAsync(row));
        return row;
    }

    /// <summary>An order of 10 m³ scheduled 6 + 4, delivered 6 + 6 and ended: 2 m³ of overload.</summary>
    private async Task<Orders> EndedWithOverloadAsync(long colorNumberId)
    {
        // The color card id passes through to the scheduled order, which is how ratio details
        // inserted by the caller become tied to it.
        var flow = await new ProductionTests(app).ScheduledAsync(colorNumberId: colorNumberId);
        // Both dispatches deliver 6 m³, but only the second sets IsChangeStatus. It comes last so
        // the order ends after the full 12 m³ are dispatched, giving 12 − 10 = 2 m³ of overload.
        foreach (var (scheduling, number, end) in new[] { (flow.A.Id, 6m, false), (flow.B.Id, 6m, true) })
            Assert.True(await app.PostAsync<bool>("/api/cbp/ShipLotsTable/DispatchAsync", new ShipLotsTableRequest { SchedulingId = scheduling, DistributeNumber = number, DeliveryTrains = "1", ProductionBatches = "B", IsChangeStatus = end }));
        // Reads the order back rather than returning flow.Order, so callers see the state the
        // dispatches left behind.
        return (await RowsAsync<Orders>(o => o.Id == flow.Order.Id)).Single();
    }

    [Fact]
    public async Task Ending_an_order_requisitions_its_color_cards_materials_publishes_them_and_the_warehouse_audit_comes_back()
    {
        // Ticks give a color card id no other test's ratio details share, so the requisitions
        // found later come only from the two rows below.
        var color = DateTime.Now.Ticks;
        await InsertAsync(new MaterialRatioDetail { ColorCardId = color, Type = 1, TableItemId = 31, TableItemName = "水泥", Number = 2, StandardQuantitiy = 1 });
        await InsertAsync(new MaterialRatioDetail { ColorCardId = color, Type = 0, TableItemId = 32, TableItemName = "水", Number = 1, StandardQuantitiy = 2 });
        var order = await EndedWithOverloadAsync(color);

        var requisitions = await RowsAsync<RawMaterialRrequisition>(r => r.OrderId == order.Id);
        // One requisition is expected per ratio detail, with TableItemId carried over as
        // RawMaterialId. Sorting by that id makes the comparison independent of row order.
        Assert.Equal([(31L, 40m), (32L, 10m)], requisitions.OrderBy(r => r.RawMaterialId).Select(r => (r.RawMaterialId, r.RawMaterialNumber)));
        // Publishing is asynchronous, so this polls the probe until some published batch contains
        // the first requisition. Which requisition is first does not matter, because the next
        // assertion compares the whole batch.
        var published = await AppFixture.EventuallyAsync(() => Task.FromResult(SyncResultProbe.UseApplies.FirstOrDefault(l => l.Any(a => a.OuterId == requisitions[0].Id.ToString()))), l => l != null);
        // Sorting both sides checks that the batch carries exactly the order's requisition ids as
        // OuterId, no more and no fewer.
        Assert.Equal(requisitions.Select(r => r.Id.ToString()).Order(), published.Select(a => a.OuterId).Order());
        Assert.True(await app.Notifications.SentAsync(7005, 7));

        // A rejected outer audit, addressed by OuterId, must move that requisition to
        // Review_Failed. The consumer runs in the background, hence the polling below.
        await app.PublishAsync("RenneVik.Cbp.RawMaterialRrequisition:OuterAudit", new ApplyAuditRequest { OuterId = requisitions[0].Id.ToString(), IsApproved = false });
        await AppFixture.EventuallyAsync(() => RowsAsync<RawMaterialRrequisition>(r => r.Id == requisitions[0].Id), l => l.Single().ApplicationStatus == ApplyStatus.Review_Failed);
    }

    [Fact]
    public async Task A_batches_application_status_changes_over_http_and_cap_and_a_bad_status_is_refused()
    {
        // Ticks make the production batch id unique, so Single below finds only the requisition
        // this Set created.
        var batchId = DateTime.Now.Ticks;
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", new SetRawMaterialRrequisitionRequest { ProductionBatchId = batchId, RawMaterialName = "砂", ApplicationStatus = ApplyStatus.Pending }));
        var requisition = (await RowsAsync<RawMaterialRrequisition>(r => r.ProductionBatchId == batchId)).Single();

        // ChangeStatus addresses requisitions by production batch id, not requisition id. As this
        // test checks them, the codes are 0 Pending, 1 Completed and 2 Review_Failed, and the HTTP
        // change is visible immediately.
        Assert.True(await app.PostAsync<bool>($"{Api}/ChangeStatus", new ChangeStatusRequest { productionBatchId = batchId, ApplicationStatus = 1 }));
        Assert.Equal(ApplyStatus.Completed, (await app.GetAsync<RawMaterialRrequisitionResponse>($"{Api}/Get?Id={requisition.Id}")).ApplicationStatus);
        // The same change sent over CAP is handled asynchronously, so the row is polled until it
        // shows the new status.
        await app.PublishAsync("RenneVik.CBP.RawMaterialRrequisition:ChangeStatus", new ChangeStatusRequest { productionBatchId = batchId, ApplicationStatus = 2 });
        await AppFixture.EventuallyAsync(() => RowsAsync<RawMaterialRrequisition>(r => r.Id == requisition.Id), l => l.Single().ApplicationStatus == ApplyStatus.Review_Failed);
        Assert.True(await app.PostAsync<bool>($"{Api}/ChangeStatus", new ChangeStatusRequest { productionBatchId = batchId, ApplicationStatus = 0 }));
        Assert.Equal(ApplyStatus.Pending, (await app.GetAsync<RawMaterialRrequisitionResponse>($"{Api}/Get?Id={requisition.Id}")).ApplicationStatus);

        // Code 5 lies outside those checked above and is answered with 400. The raw client is used
        // so the status code can be inspected.
        var bad = await app.Client.PostAsJsonAsync($"{Api}/ChangeStatus", new ChangeStatusRequest { productionBatchId = batchId, ApplicationStatus = 5 });
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
    }

    [Fact]
    public async Task The_requisition_lists_report_finished_orders_usage_and_sums()
    {
        // The report returns this order's TableNumber 5, not the requisition's RawMaterialNumber
        // 7, which tells the two values apart.
        var order = await InsertAsync(new Orders { StirPlantId = 100, TableState = 3, OrderCode = "1USE", TableNumber = 5 });
        var used = await InsertAsync(new RawMaterialRrequisition { OrderId = order.Id, RawMaterialName = "用量报表石子", RawMaterialNumber = 7, Applicant = "领料员" });
        // The three rows below share a fresh plant id, so the sums count only them. The result is
        // 3 + 4 = 7 with the Status 2 row (TableNumber 50) left out, and filtering by TableItemId
        // 9 leaves just 3.
        var plant = DateTime.Now.Ticks;
        await InsertAsync(new RawMaterialRrequisition { StirPlantId = plant, TableNumber = 3, Status = 1, TableItemId = 9 });
        await InsertAsync(new RawMaterialRrequisition { StirPlantId = plant, TableNumber = 4 });
        await InsertAsync(new RawMaterialRrequisition { StirPlantId = plant, TableNumber = 50, Status = 2 });

        // The name filter must match only the requisition carrying this text in its raw material
        // name. The single row comes back with its applicant and the linked order's volume.
        var report = await app.PostAsync<PagedList<PageUseRawMaterialResponse>>($"{Api}/getPages", new { name = "用量报表" });
        Assert.Equal(("领料员", 5m), (report.Items.Single().MaterialApplicant, report.Items.Single().TableNumber));
        Assert.Equal(7m, (await app.PostAsync<List<SumResponse>>($"{Api}/GetSumItemNumber", new { id = plant })).Single().sum);
        Assert.Equal(3m, (await app.PostAsync<List<SumResponse>>($"{Api}/GetSumItemNumber", new { id = plant, tableItemId = 9 })).Single().sum);

        Assert.Contains(used.Id, (await app.PostAsync<PagedList<PageRawMaterialRrequisitionItemResponse>>($"{Api}/page", new { size = 1000 })).Items.Select(r => r.Id));
        Assert.Contains(used.Id, (await app.PostAsync<List<RawMaterialRrequisitionResponse>>($"{Api}/list", new { })).Select(r => r.Id));
        // Set with an existing Id updates that row instead of adding one.
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", new SetRawMaterialRrequisitionRequest { Id = used.Id, OrderId = order.Id, RawMaterialName = "碎石", RawMaterialNumber = 8 }));
        Assert.Equal("碎石", (await app.GetAsync<RawMaterialRrequisitionResponse>($"{Api}/Get?Id={used.Id}")).RawMaterialName);
        Assert.True(await (await app.Client.DeleteAsync($"{Api}/Delete?Id={used.Id}")).Content.ReadFromJsonAsync<bool>());
        // Deleting the same id again answers 400, since the row is already gone.
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.DeleteAsync($"{Api}/Delete?Id={used.Id}")).StatusCode);
    }

    [Fact]
    public async Task Replenishing_an_overload_records_it_marks_the_order_notifies_and_the_plants_page_shows_what_is_left()
    {
        // Starts from an ended order with 2 m³ of overload, leaving room for a replenishment of 1.
        var order = await EndedWithOverloadAsync(DateTime.Now.Ticks);
        // UpdateColumns limits the write to PmId and PmRealName, so the rest of the order stays as
        // the dispatches left it. This runs before the replenishment, whose second checked
        // notification names 801.
        using (var scope = app.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<Orders>>().AsUpdateable(new Orders { Id = order.Id, PmId = 801, PmRealName = "项目经理" }).UpdateColumns(o => new { o.PmId, o.PmRealName }).ExecuteCommandAsync();

        // The order id goes in Id and the volume to add in OrderNumber.
        Assert.True(await app.PostAsync<bool>($"{ReplenishApi}/AddExcessReplenish", new KeyExcessReplenishRequest { Id = order.Id, OrderNumber = 1, Notes = "补1方" }));
        Assert.Equal(1m, (await RowsAsync<ExcessReplenish>(r => r.OrderId == order.Id)).Single().OrderNumber);
        // Besides recording the replenishment, the order is flagged IsStandby.
        Assert.True((await RowsAsync<Orders>(o => o.Id == order.Id)).Single().IsStandby);
        Assert.True(await app.Notifications.SentAsync(3001004, 7));
        Assert.True(await app.Notifications.SentAsync(3005005, 801));

        var page = (await app.PostAsync<PagedList<PageOrdersItemResponse>>("/api/cbp/Orders/Page", new { orderCode = order.OrderCode })).Items.Single();
        // OverloadNumber reports what is still uncovered: 2 m³ of overload minus 1 m³ replenished
        // leaves 1, with the one replenishment listed in the details.
        Assert.Equal((1m, 1), (page.OverloadNumber, page.ExcessReplenishDetals.Count));

        // Even with 1 m³ left, a second replenishment of the same order is refused with code
        // D5102, as is an order id that does not exist.
        var again = await app.Client.PostAsJsonAsync($"{ReplenishApi}/AddExcessReplenish", new KeyExcessReplenishRequest { Id = order.Id, OrderNumber = 1 });
        Assert.Contains("D5102", await again.Content.ReadAsStringAsync());
        var missing = await app.Client.PostAsJsonAsync($"{ReplenishApi}/AddExcessReplenish", new KeyExcessReplenishRequest { Id = 12345, OrderNumber = 1 });
        Assert.Contains("D5102", await missing.Content.ReadAsStringAsync());
        // An order with no deliveries has no overload, so replenishing it answers 400 with the
        // message below.
        var nothingLeft = await InsertAsync(new Orders { OrderCode = "1NONE", TableNumber = 3 });
        var none = await app.Client.PostAsJsonAsync($"{ReplenishApi}/AddExcessReplenish", new KeyExcessReplenishRequest { Id = nothingLeft.Id, OrderNumber = 1 });
        Assert.Equal(HttpStatusCode.BadRequest, none.StatusCode);
        Assert.Contains("你无需再次补单或者不满足补单条件", await none.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Replenishment_records_are_listed_set_and_deleted_over_http_and_cap()
    {
        // No order row is created for this id; Set accepts an order id with nothing behind it.
        var orderId = DateTime.Now.Ticks;
        Assert.True(await app.PostAsync<bool>($"{ReplenishApi}/Set", new SetExcessReplenishRequest { OrderId = orderId, OrderNumber = 2 }));
        var record = (await RowsAsync<ExcessReplenish>(r => r.OrderId == orderId)).Single();
        // GetListByOrderIdSAsync takes a JSON array of order ids and returns the records of all of
        // them.
        Assert.Equal(2m, (await app.PostAsync<List<ExcessReplenishItemResponse>>($"{ReplenishApi}/GetListByOrderIdSAsync", new[] { orderId })).Single().OrderNumber);
        Assert.Contains(record.Id, (await app.PostAsync<PagedList<ExcessReplenishItemResponse>>($"{ReplenishApi}/page", new { size = 1000 })).Items.Select(r => r.Id));
        Assert.Contains(record.Id, (await app.PostAsync<List<ExcessReplenishItemResponse>>($"{ReplenishApi}/list", new { })).Select(r => r.Id));
        Assert.True(await app.PostAsync<bool>($"{ReplenishApi}/Set", new SetExcessReplenishRequest { Id = record.Id, OrderId = orderId, OrderNumber = 3 }));
        Assert.Equal(3m, (await app.GetAsync<ExcessReplenishResponse>($"{ReplenishApi}/Get?Id={record.Id}")).OrderNumber);
        Assert.True(await (await app.Client.DeleteAsync($"{ReplenishApi}/Delete?Id={record.Id}")).Content.ReadFromJsonAsync<bool>());
        // A second delete of the same id answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.DeleteAsync($"{ReplenishApi}/Delete?Id={record.Id}")).StatusCode);

        await app.PublishAsync("RenneVik.CBP.ExcessReplenish:Set", new SetExcessReplenishRequest { OrderId = orderId, OrderNumber = 4 });
        // Count 1 holds only because the HTTP delete above removed the first record. The CAP Set
        // adds a new one with a new id.
        var viaCap = (await AppFixture.EventuallyAsync(() => RowsAsync<ExcessReplenish>(r => r.OrderId == orderId), l => l.Count == 1)).Single();
        // A sync message carries its own Id, the record to change in BusinessId, the new data, and
        // the topic on which the outcome is reported.
        await app.PublishAsync("RenneVik.CBP.ExcessReplenish:Sync", new RenneVik.Request.SyncRequest<SetExcessReplenishRequest> { Id = 5, BusinessId = viaCap.Id, Data = new SetExcessReplenishRequest { OrderId = orderId, OrderNumber = 5 }, ResultEventId = AppFixture.ResultTopic });
        // The probe collects results from ResultTopic. A result with matching Id and BusinessId
        // and a Success status confirms this message was applied.
        await AppFixture.EventuallyAsync(() => Task.FromResult(SyncResultProbe.Received.Any(r => r.Id == 5 && r.BusinessId == viaCap.Id && r.SyncStatus == SyncStatus.Success)), got => got);
        Assert.Equal(5m, (await RowsAsync<ExcessReplenish>(r => r.Id == viaCap.Id)).Single().OrderNumber);
        // Deletion over CAP takes the record id in Id, and the polling waits for the order's
        // records to be gone.
        await app.PublishAsync("RenneVik.CBP.ExcessReplenish:Delete", new KeyExcessReplenishRequest { Id = viaCap.Id });
        await AppFixture.EventuallyAsync(() => RowsAsync<ExcessReplenish>(r => r.OrderId == orderId), l => l.Count == 0);
    }
}
