/*
 * Integration tests that drive the scheduling, ship-lot, production-batch, print-log and transfer
 * endpoints over HTTP through the shared app fixture, then check the outcome both in the responses
 * and directly in the database. PickedUpAsync creates two new workshops, a material ratio and a
 * picked-up order under project 100. ScheduledAsync then splits that order between the two
 * workshops and reloads the order and both scheduling rows into a Flow. Most tests start from
 * their own Flow and use DispatchAsync to post loads against its schedulings. Unique names keep
 * each test's lookups from matching rows made by other tests.
 */
using System.Linq.Expressions;
using System.Net;
using System.Net.Http.Json;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Extensions.DependencyInjection;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Models;

namespace RenneVik.CBP.Tests;

/// <summary>An order's path after pick-up: scheduling, delivery, batches, print logs and transfers.</summary>
[Collection(nameof(AppCollection))]
public class ProductionTests(AppFixture app)
{
    private const string Api = "/api/cbp/Scheduling";
    private const string ShipApi = "/api/cbp/ShipLotsTable";

    /// <summary>
    /// A and B stay null after PickedUpAsync and are filled only by ScheduledAsync, so callers of
    /// PickedUpAsync must not read them.
    /// </summary>
    public record Flow(Orders Order, long WorkshopA, long WorkshopB, Scheduling A, Scheduling B);

    /// <summary>
    /// Reads rows straight from the repository, bypassing the API, so tests can check what the
    /// endpoints actually stored. A new DI scope is created on each call, so each read resolves its
    /// own repository instance.
    /// </summary>
    private async Task<List<T>> RowsAsync<T>(Expression<Func<T, bool>> where) where T : class, RenneVik.Attributes.IBaseId, new()
    {
        using var scope = app.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<T>>().AsQueryable().Where(where).ToListAsync();
    }

    /// <summary>
    /// Callers read Id from the returned object, for example ratio.Id and plan.Id, so they rely on
    /// the insert filling Id in on the same instance that was passed in.
    /// </summary>
    private async Task<T> InsertAsync<T>(T row) where T : class, RenneVik.Attributes.IBaseId, new()
    {
        using var scope = app.Services.CreateScope();
        Assert.True(await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<T>>().InsertAsync(row));
        return row;
    }

    /// <summary>
    /// The Set endpoint returns only a bool, so the new workshop's Id is found by looking it up by
    /// its name. Single fails if the name already exists, which is why callers pass a name with a
    /// random key in it.
    /// </summary>
    private async Task<long> WorkshopAsync(string name)
    {
        Assert.True(await app.PostAsync<bool>("/api/cbp/ShopFloorInformation/Set", new SetShopFloorInformationRequest { Name = name, ProjectId = 100 }));
        return (await RowsAsync<ShopFloorInformation>(w => w.Name == name)).Single().Id;
    }

    /// <summary>An order of the plant (project 100) picked up without review, and two workshops.</summary>
    private async Task<Flow> PickedUpAsync(decimal number, long? colorNumberId)
    {
        // The first 8 hex characters of a new GUID make the workshop names and the ratio name
        // unique per call. The order lookup below depends on this, because it matches on the ratio
        // Id.
        var key = Guid.NewGuid().ToString("N")[..8];
        // The tuple elements are awaited left to right, so workshop A is always created before
        // workshop B.
        var (wa, wb) = (await WorkshopAsync($"甲{key}"), await WorkshopAsync($"乙{key}"));
        var ratio = await InsertAsync(new MaterialRatio { Name = key, ConcreteLabel = "C30" });
        // An extra order with today's date and the suffix 500 as its code is stored before the
        // pick-up, so the pick-up always runs while such a code already exists for today.
        await InsertAsync(new Orders { OrderCode = DateTime.Today.ToString("yyyyMMdd") + "500" });
        // TableNumber and Number both carry the full quantity. When colorNumberId is null,
        // DateTime.Now.Ticks supplies a value that differs from call to call.
        Assert.True(await app.PostAsync<bool>("/api/cbp/Orders/PickUp", new SetPickUpOrdersRequest
        {
            TableNumber = number, TableItemUnit = "m³", ProjectId = 100, RatioPlan = ratio.Id, IsNotAudit = true, ProductionStirPlantId = 100,
            ColorNumberId = colorNumberId ?? DateTime.Now.Ticks, Number = number,
        }));
        // The ratio was created just above with a unique name, so exactly one order refers to it.
        return new Flow((await RowsAsync<Orders>(o => o.RatioPlan == ratio.Id)).Single(), wa, wb, null, null);
    }

    /// <summary>A picked-up order of a + b m³, scheduled a to workshop A and b to workshop B.</summary>
    public async Task<Flow> ScheduledAsync(decimal a = 6, decimal b = 4, long? colorNumberId = null)
    {
        // With the defaults, a = 6 and b = 4 give an order of 10 m³.
        var flow = await PickedUpAsync(a + b, colorNumberId);
        // The two parts add up exactly to the order quantity. The first test shows that a total
        // that does not match is rejected.
        Assert.True(await app.PostAsync<bool>($"{Api}/SetScheduling", new[]
        {
            new SetSchedulingPCRequest { OrderId = flow.Order.Id, ProductionWorkShopId = flow.WorkshopA, Number = a },
            new SetSchedulingPCRequest { OrderId = flow.Order.Id, ProductionWorkShopId = flow.WorkshopB, Number = b },
        }));
        // Each workshop gets exactly one row here, so Single picks A and B by workshop. The order
        // is reloaded because scheduling changes its TableState, and the first test asserts the
        // new value of 1.
        var rows = await RowsAsync<Scheduling>(s => s.OrderId == flow.Order.Id);
        return flow with { Order = (await RowsAsync<Orders>(o => o.Id == flow.Order.Id)).Single(), A = rows.Single(s => s.ProductionWorkShopId == flow.WorkshopA), B = rows.Single(s => s.ProductionWorkShopId == flow.WorkshopB) };
    }

    /// <summary>
    /// For example, number 4 gives the batch text "B4". IsOffSite is true only when a car is given,
    /// and end is sent as IsChangeStatus. The train text and CarMessageId are fixed.
    /// </summary>
    private Task<bool> DispatchAsync(long schedulingId, decimal number, bool end = false, string car = null) =>
        app.PostAsync<bool>($"{ShipApi}/DispatchAsync", new ShipLotsTableRequest { SchedulingId = schedulingId, DistributeNumber = number, DeliveryTrains = "1", ProductionBatches = $"B{number}", IsChangeStatus = end, IsOffSite = car != null, CarMessageId = 1, CarMessage = car, RunTime = DateTime.Now });

    [Fact]
    public async Task Scheduling_splits_the_order_over_workshops_numbers_each_per_workshop_and_day_and_notifies()
    {
        var picked = await PickedUpAsync(10, null);
        // Only 3 of the 10 m³ are scheduled, so the request is expected to fail with 400 and the
        // expected message text.
        var response = await app.Client.PostAsJsonAsync($"{Api}/SetScheduling", new[] { new SetSchedulingPCRequest { OrderId = picked.Order.Id, ProductionWorkShopId = picked.WorkshopA, Number = 3 } });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("排产数量需要和需求单数量一致", await response.Content.ReadAsStringAsync());
        // 4 + 6 = 10 matches the order, so this passes even though both parts go to the same
        // workshop.
        Assert.True(await app.PostAsync<bool>($"{Api}/SetScheduling", new[] { 4m, 6m }.Select(n => new SetSchedulingPCRequest { OrderId = picked.Order.Id, ProductionWorkShopId = picked.WorkshopA, Number = n })));
        // Two rows for one workshop on one day must end in 001 and 002, compared by their last
        // three characters.
        Assert.Equal(["001", "002"], (await RowsAsync<Scheduling>(s => s.OrderId == picked.Order.Id)).Select(s => s.SclNumber[^3..]).Order());

        var flow = await ScheduledAsync();
        Assert.Equal((1, 6m, 4m), (flow.Order.TableState, flow.A.Number, flow.B.Number));
        // Workshop A is new, so its first scheduling of the day must end in 001 after the CJ
        // prefix, the digits, "sc" and today's date.
        Assert.Matches($"^CJ\\d+sc{DateTime.Now:yyyyMMdd}001$", flow.A.SclNumber);
        Assert.Equal([1, 1], new[] { flow.A.Status, flow.B.Status });
        Assert.Contains((await RowsAsync<StatusChangeLogs>(l => l.OrderId == flow.Order.Id)), l => l.Status == 1 && l.MessageStr.Contains("进行了排产"));
        // Checks that the fixture recorded a notification for these two arguments.
        Assert.True(await app.Notifications.SentAsync(7003, 7));
    }

    [Fact]
    public async Task The_scheduling_lists_show_workshops_ship_lots_and_the_order_detail()
    {
        var flow = await ScheduledAsync();
        // A 2 m³ load from A leaves A with 6 − 2 = 4 remaining and one ship lot, which the list
        // checks below rely on.
        Assert.True(await DispatchAsync(flow.A.Id, 2));

        var page = await app.PostAsync<PagedList<PageSchedulingItemResponse>>($"{Api}/GetPageList", new { orderCode = flow.Order.OrderCode });
        // The page is filtered by order code, so it holds only this order's two schedulings.
        Assert.Equal((2, 1, "配送中", "内部订单"), (page.Items.Count, page.Items.Single(s => s.Id == flow.A.Id).Trainnumber, page.Items.Single(s => s.Id == flow.B.Id).TableStateName, page.Items.Single(s => s.Id == flow.A.Id).OrderType));
        var byOrder = await app.PostAsync<List<SchedulingList>>($"{Api}/GetSchedulingListByOrderId", new { id = flow.Order.Id });
        Assert.Equal((4m, 1), (byOrder.Single(s => s.Id == flow.A.Id).Remainingumber, byOrder.Single(s => s.Id == flow.A.Id).ShipLotsTables.Count()));
        Assert.Equal(2, (await app.PostAsync<List<SchedulingItemResponse>>($"{Api}/list", new { id = flow.Order.Id })).Count);
        Assert.Equal(2, (await app.PostAsync<List<SchedulingResponse>>($"{Api}/GetSclhehulingDetail/{flow.Order.Id}", new { })).Count);
        var workshopA = (await RowsAsync<ShopFloorInformation>(w => w.Id == flow.WorkshopA)).Single().Name;
        var got = await app.GetAsync<SchedulingResponse>($"{Api}/Get?Id={flow.A.Id}");
        Assert.Equal((flow.Order.OrderCode, workshopA), (got.OrderCode, got.ProductionWorkShop));
        Assert.Equal(6m, (await app.GetAsync<SearchProductionOrderResponse>($"{Api}/GetByOrderIdAsync?Id={flow.A.Id}")).Number);

        var detail = await app.GetAsync<OrdersItemResponse>($"/api/cbp/Orders/GetDetailByOrderId/{flow.Order.Id}");
        Assert.Equal([flow.WorkshopA, flow.WorkshopB], detail.schedulings.Select(s => s.ProductionWorkShopId).Order());
        Assert.Equal((1, 0), (detail.schedulings.Single(s => s.Id == flow.A.Id).ShipLotsTable.Count(), detail.schedulings.Single(s => s.Id == flow.B.Id).ShipLotsTable.Count()));

        // Updates B's quantity from 4 to 5. The same Id, order, workshop and number are passed so
        // that the update keeps them.
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", new SetSchedulingRequest { Id = flow.B.Id, OrderId = flow.Order.Id, ProductionWorkShopId = flow.WorkshopB, Number = 5, Status = 1, SclNumber = flow.B.SclNumber }));
        Assert.Equal(5m, (await RowsAsync<Scheduling>(s => s.Id == flow.B.Id)).Single().Number);
        Assert.True(await (await app.Client.DeleteAsync($"{Api}/Delete?Id={flow.B.Id}")).Content.ReadFromJsonAsync<bool>());
        // A second delete of the same Id finds no row and must return 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.DeleteAsync($"{Api}/Delete?Id={flow.B.Id}")).StatusCode);
    }

    [Fact]
    public async Task Dispatching_loads_adds_batches_ship_lots_quantities_and_logs_and_the_last_load_ends_the_order()
    {
        var flow = await ScheduledAsync();
        // Two loads of 4 and 3 from A total 7, which is more than A's 6. The order total of 10 is
        // not passed, so OverloadNumber stays 0.
        Assert.True(await DispatchAsync(flow.A.Id, 4));
        Assert.True(await DispatchAsync(flow.A.Id, 3, car: "苏E001"));
        var order = (await RowsAsync<Orders>(o => o.Id == flow.Order.Id)).Single();
        Assert.Equal((2, 7m, 0m), (order.TableState, order.DeliveredNumber, order.OverloadNumber));
        var a = (await RowsAsync<Scheduling>(s => s.Id == flow.A.Id)).Single();
        Assert.Equal((2, 7m), (a.Status, a.DeliveredNumber));
        // Each dispatch adds one production batch with its own quantity, and these are compared in
        // sorted order.
        Assert.Equal([3m, 4m], (await RowsAsync<ProductionBatch>(b => b.SchedulingId == flow.A.Id)).Select(b => b.Number).Order());
        Assert.Equal(2, (await RowsAsync<ShipLotsTable>(s => s.SchedulingId == flow.A.Id)).Count);
        Assert.True(await app.Notifications.SentAsync(7004, 7));

        // A load of zero is rejected.
        var none = await app.Client.PostAsJsonAsync($"{ShipApi}/DispatchAsync", new ShipLotsTableRequest { SchedulingId = flow.B.Id, DistributeNumber = 0, DeliveryTrains = "1" });
        Assert.Equal(HttpStatusCode.BadRequest, none.StatusCode);

        // The closing load of 5 brings the order to 7 + 5 = 12 delivered, which is 12 − 10 = 2
        // over the order. It also sets the order and every scheduling to state 3.
        Assert.True(await DispatchAsync(flow.B.Id, 5, end: true));
        order = (await RowsAsync<Orders>(o => o.Id == flow.Order.Id)).Single();
        Assert.Equal((3, 12m, 2m), (order.TableState, order.DeliveredNumber, order.OverloadNumber));
        Assert.All(await RowsAsync<Scheduling>(s => s.OrderId == flow.Order.Id), s => Assert.Equal(3, s.Status));
        Assert.Contains(await RowsAsync<StatusChangeLogs>(l => l.OrderId == flow.Order.Id), l => l.StatusName == "配送完成");
    }

    [Fact]
    public async Task Dispatches_at_the_same_time_all_count_and_a_failed_one_leaves_nothing_behind()
    {
        var flow = await ScheduledAsync();
        // Five loads of 1 each are sent at the same time. All of them must succeed and all must be
        // counted, so both delivered totals end at 5; a lost update would leave a smaller number.
        Assert.All(await Task.WhenAll(Enumerable.Range(0, 5).Select(_ => DispatchAsync(flow.A.Id, 1))), Assert.True);
        Assert.Equal(5m, (await RowsAsync<Scheduling>(s => s.Id == flow.A.Id)).Single().DeliveredNumber);
        Assert.Equal(5m, (await RowsAsync<Orders>(o => o.Id == flow.Order.Id)).Single().DeliveredNumber);

        // After the order is deleted, a dispatch against its scheduling B must fail. It must also
        // write no ship lot and no batch, so nothing partial is left.
        Assert.True(await (await app.Client.DeleteAsync($"/api/cbp/Orders/Delete?Id={flow.Order.Id}")).Content.ReadFromJsonAsync<bool>());
        await Assert.ThrowsAnyAsync<Exception>(() => DispatchAsync(flow.B.Id, 1));
        Assert.Empty(await RowsAsync<ShipLotsTable>(s => s.SchedulingId == flow.B.Id));
        Assert.Empty(await RowsAsync<ProductionBatch>(b => b.SchedulingId == flow.B.Id));
    }

    [Fact]
    public async Task Ending_dispatch_finishes_the_orders_schedulings_and_ship_lots()
    {
        var flow = await ScheduledAsync();
        // A single load of 6 gives exactly one ship lot, so Single can pick it.
        Assert.True(await DispatchAsync(flow.A.Id, 6));
        var lot = (await RowsAsync<ShipLotsTable>(s => s.SchedulingId == flow.A.Id)).Single();
        Assert.True(await app.PostAsync<bool>($"{ShipApi}/SetEndShipLotsTable/{lot.Id}", new { }));
        Assert.Equal(3, (await RowsAsync<ShipLotsTable>(s => s.Id == lot.Id)).Single().Status);
        var workshopA = (await RowsAsync<ShopFloorInformation>(w => w.Id == flow.WorkshopA)).Single().Name;
        // Ending by scheduling Id writes a status-3 log whose message starts with workshop A's
        // name and contains the total of 6 delivered.
        Assert.True(await app.PostAsync<bool>($"{ShipApi}/SetEndShipLotsTableByBatchSchId/{flow.A.Id}", new { }));
        Assert.Contains(await RowsAsync<StatusChangeLogs>(l => l.OrderId == flow.Order.Id), l => l.Status == 3 && l.MessageStr.StartsWith(workshopA) && l.MessageStr.Contains("共配送6"));

        // Ending dispatch through B, which had no loads, still sets the order and all of its
        // schedulings to state 3.
        Assert.True(await app.PostAsync<bool>($"{Api}/SetEndDispatch/{flow.B.Id}", new { }));
        Assert.Equal(3, (await RowsAsync<Orders>(o => o.Id == flow.Order.Id)).Single().TableState);
        Assert.All(await RowsAsync<Scheduling>(s => s.OrderId == flow.Order.Id), s => Assert.Equal(3, s.Status));
    }

    [Fact]
    public async Task The_delivery_flow_is_listed_and_its_file_opens_as_pdf_and_docx()
    {
        var flow = await ScheduledAsync();
        Assert.True(await DispatchAsync(flow.A.Id, 2));
        Assert.True(await DispatchAsync(flow.B.Id, 3, car: "苏E002"));

        var history = await app.PostAsync<PagedList<PageDeliveryReceiptItemResponse>>($"{ShipApi}/PageHistoryList", new { orderId = flow.Order.Id });
        // There is one history entry per load (2 and 3). OrderId in the response holds the order
        // code.
        Assert.Equal([2m, 3m], history.Items.Select(h => h.DistributeNumber).Order());
        Assert.Equal(flow.Order.OrderCode, history.Items[0].OrderId);

        var pdf = await app.Client.GetAsync($"{ShipApi}/GetFilePath?Id={flow.Order.Id}");
        Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
        // A PDF body starts with the ASCII marker "%PDF", so the first four bytes are checked.
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(await pdf.Content.ReadAsByteArrayAsync())[..4]);
        // The Section query value is percent-encoded UTF-8. The rows below are expected to contain
        // the order code followed by that same section text.
        var docx = await app.Client.GetAsync($"{ShipApi}/GetFilePath?Id={flow.Order.Id}&Format=docx&Section=%E4%B8%80%E5%B1%82");
        using var word = WordprocessingDocument.Open(new MemoryStream(await docx.Content.ReadAsByteArrayAsync()), false);
        // Skip(1) drops the table's header row, which leaves one row per load.
        var rows = word.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.TableRow>().Skip(1).Select(r => r.InnerText).ToList();
        Assert.Equal(2, rows.Count);
        Assert.All(rows, r => Assert.Contains(flow.Order.OrderCode + "一层", r));
        Assert.Contains(rows, r => r.Contains("苏E002"));

        var lot = (await RowsAsync<ShipLotsTable>(s => s.SchedulingId == flow.A.Id)).Single();
        // A page size of 1000 keeps this lot inside the first page even when other tests have
        // added rows.
        Assert.Contains(lot.Id, (await app.PostAsync<PagedList<ShipLotsTableItemResponse>>($"{ShipApi}/page", new { size = 1000 })).Items.Select(s => s.Id));
        Assert.Contains(lot.Id, (await app.PostAsync<List<ShipLotsTableItemResponse>>($"{ShipApi}/list", new { })).Select(s => s.Id));
        // Changes only the train text to "9". The scheduling and amount are sent again unchanged.
        Assert.True(await app.PostAsync<bool>($"{ShipApi}/Set", new SetShipLotsTableRequest { Id = lot.Id, SchedulingId = flow.A.Id, DeliveryTrains = "9", DistributeNumber = 2 }));
        Assert.Equal("9", (await app.GetAsync<ShipLotsTableResponse>($"{ShipApi}/Get?Id={lot.Id}")).DeliveryTrains);
        Assert.True(await (await app.Client.DeleteAsync($"{ShipApi}/Delete?Id={lot.Id}")).Content.ReadFromJsonAsync<bool>());
        Assert.Empty(await RowsAsync<ShipLotsTable>(s => s.Id == lot.Id));
    }

    [Fact]
    public async Task Production_batches_are_listed_with_their_plan_and_kept()
    {
        const string BatchApi = "/api/cbp/ProductionBatch";
        // Builds the chain that getPages joins: sales order, then task (with a material as its
        // product), then scheduling plan, then batch.
        var order = await InsertAsync(new SalesOrder { ProjectId = 100, SoCode = "SO-77" });
        var task = await InsertAsync(new ProductionTask { SoId = order.Id, Goodid = (await InsertAsync(new MaterialBasic { MaterialCode = "M1", MaterialName = "C30砼" })).Id });
        var plan = await InsertAsync(new ProductionScheduling { TaskId = task.Id, SchedulingNo = "PS-77", WorkcenterId = 3 });
        var batch = await InsertAsync(new ProductionBatch { SchedulingId = plan.Id, BatchNum = "PB-77", Number = 8, Materialname = "水泥" });

        // "SO-7" and "PB" are only parts of "SO-77" and "PB-77", yet the page must return exactly
        // this batch. This shows both filters match on partial text.
        var pages = await app.PostAsync<PagedList<PageRawMaterialRrequisitionLevelResponse>>($"{BatchApi}/getPages", new { soCode = "SO-7", batchNum = "PB" });
        Assert.Equal(("PS-77", "C30砼", "水泥", 8m), (pages.Items.Single().SchedulingNo, pages.Items.Single().Productname, pages.Items.Single().Materialname, pages.Items.Single().Number));

        Assert.Contains(batch.Id, (await app.PostAsync<PagedList<ProductionBatchItemResponse>>($"{BatchApi}/page", new { size = 1000 })).Items.Select(b => b.Id));
        Assert.Contains(batch.Id, (await app.PostAsync<List<RawMaterialRrequisitionResponse>>($"{BatchApi}/list", new { })).Select(b => b.Id));
        Assert.True(await app.PostAsync<bool>($"{BatchApi}/Set", new SetProductionBatchRequest { Id = batch.Id, SchedulingId = plan.Id, BatchNum = "PB-78", Number = 9 }));
        Assert.Equal("PB-78", (await app.GetAsync<RawMaterialRrequisitionResponse>($"{BatchApi}/Get?Id={batch.Id}")).BatchNum);
        Assert.True(await (await app.Client.DeleteAsync($"{BatchApi}/Delete?Id={batch.Id}")).Content.ReadFromJsonAsync<bool>());
        // The second delete of the same batch must return 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.DeleteAsync($"{BatchApi}/Delete?Id={batch.Id}")).StatusCode);
    }

    [Fact]
    public async Task Printing_versions_each_workshops_schedulings_and_reuses_the_version_while_they_are_unchanged()
    {
        const string PrintApi = "/api/cbp/SchedulPrintLog";
        var flow = await ScheduledAsync();
        var code = (await RowsAsync<ShopFloorInformation>(w => w.Id == flow.WorkshopA)).Single().Code;
        var today = DateTime.Now.ToString("yyMMdd");

        // The first print for a workshop gets version 001 for today, made from the workshop code
        // and a yyMMdd date.
        var first = await app.PostAsync<List<ValueText<long>>>($"{PrintApi}/PrintLog", new { sfId = flow.WorkshopA });
        Assert.Equal($"WSP-{code}-{today}-001", first.Single().Text);
        // Printing again with no change to the workshop's schedulings must return the same
        // version.
        Assert.Equal(first.Single().Text, (await app.PostAsync<List<ValueText<long>>>($"{PrintApi}/PrintLog", new { sfId = flow.WorkshopA })).Single().Text);
        // With no Id, Set adds a new 1 m³ scheduling to workshop A. That changes the printed
        // content, so the next print gets version 002.
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", new SetSchedulingRequest { OrderId = flow.Order.Id, ProductionWorkShopId = flow.WorkshopA, Number = 1 }));
        Assert.Equal($"WSP-{code}-{today}-002", (await app.PostAsync<List<ValueText<long>>>($"{PrintApi}/PrintLog", new { sfId = flow.WorkshopA })).Single().Text);

        var history = await app.PostAsync<PagedList<HistoryPrintLogResponse>>($"{PrintApi}/HistoryPrintLog", new { sfId = flow.WorkshopA });
        // Two versions exist, so the history total is 2, and the print is recorded under the
        // fixture's user name.
        Assert.Equal((2, "Tester"), (history.Total, history.Items[0].PrintPersonal));
        Assert.Equal($"WSP-{code}-{today}-002", (await app.PostAsync<List<HistoryPrintLogResponse>>($"{PrintApi}/NewPrintLogVersionByDate", new { sfId = flow.WorkshopA })).Single().Version);

        var log = (await RowsAsync<SchedulPrintLog>(l => l.SFId == flow.WorkshopA)).First();
        Assert.Contains(log.Id, (await app.PostAsync<PagedList<SchedulPrintLogItemResponse>>($"{PrintApi}/page", new { size = 1000 })).Items.Select(l => l.Id));
        Assert.Contains(log.Id, (await app.PostAsync<List<SchedulPrintLogItemResponse>>($"{PrintApi}/list", new { })).Select(l => l.Id));
        // Only Version is changed; md5 is copied from the stored log.
        Assert.True(await app.PostAsync<bool>($"{PrintApi}/Set", new SetSchedulPrintLogRequest { Id = log.Id, SFId = flow.WorkshopA, Version = "V9", md5 = log.md5 }));
        Assert.Equal("V9", (await app.GetAsync<SchedulPrintLogResponse>($"{PrintApi}/Get?Id={log.Id}")).Version);
        Assert.True(await (await app.Client.DeleteAsync($"{PrintApi}/Delete?Id={log.Id}")).Content.ReadFromJsonAsync<bool>());
    }

    [Fact]
    public async Task A_transfer_moves_part_of_a_scheduling_to_another_workshop_and_never_more_than_is_left()
    {
        const string TransferApi = "/api/cbp/TransferLog";
        var flow = await ScheduledAsync();
        // Id is the source scheduling A, SchedulingId is B, and the request moves 2 m³ from
        // workshop A into workshop B.
        var transfer = new SetTransferLogRequest { Id = flow.A.Id, SchedulingId = flow.B.Id, TransferIn = flow.WorkshopB, TransferOut = flow.WorkshopA, Number = 2 };

        // 7 is more than A's 6, so this is rejected with 400.
        var tooMuch = await app.Client.PostAsJsonAsync($"{TransferApi}/SetTransferProduction", new[] { new SetTransferLogRequest { Id = flow.A.Id, SchedulingId = flow.B.Id, TransferIn = flow.WorkshopB, TransferOut = flow.WorkshopA, Number = 7 } });
        Assert.Equal(HttpStatusCode.BadRequest, tooMuch.StatusCode);
        // TransferOut is missing, so the call fails. The checks that follow confirm it changed
        // nothing: A has no converting amount, there are still two schedulings and there are no
        // logs.
        await Assert.ThrowsAnyAsync<Exception>(() => app.PostAsync<bool>($"{TransferApi}/SetTransferProduction", new[] { new SetTransferLogRequest { Id = flow.A.Id, SchedulingId = flow.B.Id, TransferIn = flow.WorkshopB, Number = 2 } }));
        Assert.Equal((0m, 2), ((await RowsAsync<Scheduling>(s => s.Id == flow.A.Id)).Single().ConvertingNumber, (await RowsAsync<Scheduling>(s => s.OrderId == flow.Order.Id)).Count));
        Assert.Empty(await RowsAsync<TransferLog>(l => l.SchedulingId == flow.B.Id));

        Assert.True(await DispatchAsync(flow.B.Id, 1));
        // A transfer of 2 sets A's ConvertingNumber to 2. It also creates a new scheduling in
        // workshop B with SourceId = A, number 2 and nothing delivered.
        Assert.True(await app.PostAsync<bool>($"{TransferApi}/SetTransferProduction", new[] { transfer }));
        var rows = await RowsAsync<Scheduling>(s => s.OrderId == flow.Order.Id);
        Assert.Equal(2m, rows.Single(s => s.Id == flow.A.Id).ConvertingNumber);
        var moved = rows.Single(s => s.SourceId == flow.A.Id);
        Assert.Equal((flow.WorkshopB, 2m, 0m), (moved.ProductionWorkShopId, moved.Number, moved.DeliveredNumber));
        var workshopA = (await RowsAsync<ShopFloorInformation>(w => w.Id == flow.WorkshopA)).Single().Name;
        // The log message must equal workshop A's name followed by the expected suffix.
        Assert.Contains(await RowsAsync<StatusChangeLogs>(l => l.OrderId == flow.Order.Id), l => l.StatusName == "转产" && l.MessageStr == workshopA + "向");
        Assert.True(await DispatchAsync(moved.Id, 2));

        var log = (await app.PostAsync<List<TransferLogItemResponse>>($"{TransferApi}/list", new { })).Single(l => l.SchedulingId == flow.B.Id);
        Assert.Equal((flow.WorkshopB, 2m), (log.TransferIn, log.Number));
        Assert.Contains(log.Id, (await app.PostAsync<PagedList<TransferLogItemResponse>>($"{TransferApi}/page", new { size = 1000 })).Items.Select(l => l.Id));
        Assert.Equal(flow.WorkshopA, (await app.GetAsync<TransferLogResponse>($"{TransferApi}/Get?Id={log.Id}")).TransferOut);

        // A second transfer raises A's ConvertingNumber to 4, and a 1 m³ load is then taken from
        // A.
        Assert.True(await app.PostAsync<bool>($"{TransferApi}/SetTransferProduction", new[] { transfer }));
        Assert.True(await DispatchAsync(flow.A.Id, 1));
        // Three transfers of 2 (6 in total) in one Set call are rejected. Two transfers (4) are
        // accepted, which raises ConvertingNumber from 4 to 8.
        var overLeft = await app.Client.PostAsJsonAsync($"{TransferApi}/Set", new[] { transfer, transfer, transfer });
        Assert.Equal(HttpStatusCode.BadRequest, overLeft.StatusCode);
        Assert.True(await app.PostAsync<bool>($"{TransferApi}/Set", new[] { transfer, transfer }));
        Assert.Equal(8m, (await RowsAsync<Scheduling>(s => s.Id == flow.A.Id)).Single().ConvertingNumber);
        Assert.True(await (await app.Client.DeleteAsync($"{TransferApi}/Delete?Id={log.Id}")).Content.ReadFromJsonAsync<bool>());
        // Four logs were written for B: two single transfers, then two through Set. Deleting one
        // leaves three.
        Assert.Equal(3, (await RowsAsync<TransferLog>(l => l.SchedulingId == flow.B.Id)).Count);
    }
}
