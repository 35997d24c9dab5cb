/*
 * Tests material ratios, which are a header row with detail lines, and the detail-line endpoints.
 * Results are checked both through HTTP answers and by reading the tables directly through
 * ISqlSugarRepository resolved from a fresh DI scope. Each test draws its own label number from a
 * shared counter and puts it into ratio names and label ids, so its rows and orders can be found
 * among those of other tests. Ratio builds an add request and AddAsync posts it, then reads back
 * the one stored ratio by name. The tests cover order linking, stock and budget answers fed from
 * configuration, and the Set, Sync and Delete message topics.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Models;

namespace RenneVik.CBP.Tests;

[Collection(nameof(AppCollection))]
public class MaterialRatioTests(AppFixture app)
{
    private const string Api = "/api/cbp/MaterialRatio";
    private const string DetailApi = "/api/cbp/MaterialRatioDetail";

    /// <summary>
    /// Static and only advanced through Interlocked.Increment, so every test gets a distinct label,
    /// from 5001 upward, even when tests run in parallel.
    /// </summary>
    private static long _label = 5000;

    /// <summary>
    /// Each read gets its own scope so scoped repositories are released afterwards; the scope stays
    /// open until the awaited read has finished.
    /// </summary>
    private async Task<T> ScopedAsync<T>(Func<IServiceProvider, Task<T>> read)
    {
        using var scope = app.Services.CreateScope();
        return await read(scope.ServiceProvider);
    }

    private Task<List<MaterialRatio>> RatiosAsync(string name) =>
        ScopedAsync(s => s.GetRequiredService<ISqlSugarRepository<MaterialRatio>>().AsQueryable().Where(r => r.Name == name).ToListAsync());

    private Task<List<MaterialRatioDetail>> LinesAsync(long hostId) =>
        ScopedAsync(s => s.GetRequiredService<ISqlSugarRepository<MaterialRatioDetail>>().AsQueryable().Where(d => d.HostId == hostId).ToListAsync());

    private Task<Orders> OrderAsync(long id) => ScopedAsync(s => s.GetRequiredService<ISqlSugarRepository<Orders>>().GetByIdAsync(id));

    /// <summary>
    /// Inserts an order for the given plant and label with TableState -1 and no RatioPlan; the
    /// adding and enabling tests check whether such orders receive the ratio's id.
    /// </summary>
    private Task<Orders> NewOrderAsync(long stirPlantId, long labelId) => ScopedAsync(async s =>
    {
        var order = new Orders { StirPlantId = stirPlantId, ConcreteLabelId = labelId, TableState = -1 };
        await s.GetRequiredService<ISqlSugarRepository<Orders>>().InsertAsync(order);
        return order;
    });

    /// <summary>
    /// ProjectId is fixed at 100 and ConcreteLabel is "C" plus the label id, so label 5003 gives
    /// "C5003". Each tuple becomes one line that uses the material number as both TableItemId and
    /// TableItemCode. IsDisabled is true, the state the status test shows to link orders.
    /// </summary>
    private static SetMaterialRatioRequest Ratio(string name, long labelId, params (long Material, decimal Number)[] lines) => new()
    {
        Name = name, ProjectId = 100, ConcreteLabelId = labelId, ConcreteLabel = $"C{labelId}", StandardQuantitiy = 10, IsDisabled = true,
        SetMaterialRatioDetailRequestList = lines.Select(l => new SetMaterialRatioDetailRequest { TableItemId = l.Material, TableItemCode = l.Material, TableItemName = $"物料{l.Material}", Number = l.Number }).ToList(),
    };

    /// <summary>
    /// Expects exactly one ratio with the request's name, so every name used here must be unique to
    /// its test.
    /// </summary>
    private async Task<MaterialRatio> AddAsync(SetMaterialRatioRequest request)
    {
        Assert.True(await app.PostAsync<bool>($"{Api}/AddMaterialRatio", request));
        return (await RatiosAsync(request.Name)).Single();
    }

    [Fact]
    public async Task Adding_a_ratio_stores_its_lines_and_links_the_plants_unlinked_orders_and_updating_replaces_the_lines()
    {
        var label = Interlocked.Increment(ref _label);
        // Two orders with the same label: one at plant 100, the same number as the builder's
        // ProjectId, and one at plant 101.
        var plantOrder = await NewOrderAsync(100, label);
        var otherPlant = await NewOrderAsync(101, label);

        var ratio = await AddAsync(Ratio($"配比{label}", label, (9101, 3), (9102, 1.5m)));
        // The numbers are sorted before comparing because the order of the stored lines is not
        // asserted.
        Assert.Equal([1.5m, 3m], (await LinesAsync(ratio.Id)).Select(l => l.Number).Order());
        // Adding links only the plant 100 order; the plant 101 order keeps RatioPlan 0.
        Assert.Equal((ratio.Id, 0L), ((await OrderAsync(plantOrder.Id)).RatioPlan, (await OrderAsync(otherPlant.Id)).RatioPlan));

        var update = Ratio($"配比{label}改", label, (9103, 7));
        // With an Id, AddAsync's endpoint updates instead of inserting: the name changes and the
        // two old lines are replaced by the single new one.
        update.Id = ratio.Id;
        Assert.True(await app.PostAsync<bool>($"{Api}/AddMaterialRatio", update));
        Assert.Equal("9103", (await LinesAsync(ratio.Id)).Single().TableItemCode);
        Assert.Single(await RatiosAsync($"配比{label}改"));

        // The renamed ratio's name is now taken, so a different ratio under the same name is
        // refused with 400 and D3014 in the body.
        var duplicate = await app.Client.PostAsJsonAsync($"{Api}/AddMaterialRatio", Ratio($"配比{label}改", label + 1000));
        Assert.Equal(HttpStatusCode.BadRequest, duplicate.StatusCode);
        Assert.Contains("D3014", await duplicate.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Enabling_a_ratio_links_orders_and_disabling_does_not()
    {
        var label = Interlocked.Increment(ref _label);
        var disabled = Ratio($"停用{label}", label);
        // Added with IsDisabled false; the order below is created only afterwards, so only
        // SetStatusAsync can link it.
        disabled.IsDisabled = false;
        var ratio = await AddAsync(disabled);
        var order = await NewOrderAsync(100, label);

        Assert.True(await app.PostAsync<bool>($"{Api}/SetStatusAsync", new SetMaterialRatioStatusRequest { Id = ratio.Id, IsDisabled = false }));
        // Setting IsDisabled false leaves the order unlinked.
        Assert.Equal(0L, (await OrderAsync(order.Id)).RatioPlan);
        Assert.True(await app.PostAsync<bool>($"{Api}/SetStatusAsync", new SetMaterialRatioStatusRequest { Id = ratio.Id, IsDisabled = true }));
        Assert.True((await RatiosAsync($"停用{label}")).Single().IsDisabled);
        // Setting IsDisabled true stores that flag and gives the matching order this ratio's id.
        Assert.Equal(ratio.Id, (await OrderAsync(order.Id)).RatioPlan);
    }

    [Fact]
    public async Task The_ratio_lists_and_records_answer_with_their_lines()
    {
        var label = Interlocked.Increment(ref _label);
        var ratio = await AddAsync(Ratio($"列表{label}", label, (9101, 2)));

        // Asked by id, GetPageListAsync answers that ratio together with its lines in the
        // lower-case detail member.
        var withLines = await app.PostAsync<List<PageMaterialRatioResponse>>($"{Api}/GetPageListAsync", new { id = ratio.Id });
        Assert.Equal(9101, withLines.Single().detail.Single().TableItemId);
        Assert.Contains(ratio.Id, (await app.PostAsync<PagedList<MaterialRatioItemResponse>>($"{Api}/page", new { size = 100 })).Items.Select(r => r.Id));
        // A ratio inserted directly under project 101; list must leave it out while listing the
        // project 100 ratio.
        var elsewhere = await ScopedAsync(async s => { var r = new MaterialRatio { Name = $"外项目{label}", ProjectId = 101 }; await s.GetRequiredService<ISqlSugarRepository<MaterialRatio>>().InsertAsync(r); return r; });
        var list = await app.PostAsync<List<MaterialRatioItemResponse>>($"{Api}/list", new { });
        Assert.Contains(ratio.Id, list.Select(r => r.Id));
        Assert.DoesNotContain(elsewhere.Id, list.Select(r => r.Id));
        Assert.Equal([ratio.Id], (await app.PostAsync<List<MaterialRatioItemResponse>>($"{Api}/list", new { id = ratio.Id })).Select(r => r.Id));
        Assert.Equal($"C{label}", (await app.GetAsync<MaterialRatioResponse>($"{Api}/Get?Id={ratio.Id}")).ConcreteLabel);

        // The second line has material 0. Only the 9102 line is stored, so Set drops lines whose
        // TableItemId is 0.
        var set = Ratio($"设置{label}", label + 2000, (9102, 4), (0, 1));
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", set));
        var added = (await RatiosAsync($"设置{label}")).Single();
        Assert.Equal(9102, (await LinesAsync(added.Id)).Single().TableItemId);
        // Setting Id turns the second Set into an update of the same ratio.
        set.Id = added.Id;
        set.Notes = "改备注";
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", set));
        Assert.Equal("改备注", (await app.GetAsync<MaterialRatioResponse>($"{Api}/Get?Id={added.Id}")).Notes);

        Assert.True(await (await app.Client.DeleteAsync($"{Api}/Delete?Id={added.Id}")).Content.ReadFromJsonAsync<bool>());
        // Deleting an Id that is already gone answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.DeleteAsync($"{Api}/Delete?Id={added.Id}")).StatusCode);
    }

    [Fact]
    public async Task The_warehouse_and_the_budget_answer_from_the_ratios_lines()
    {
        // Sets, in memory, the first material of both the Warehouse and HardCost sections to 9201
        // named 水泥 with 25 in stock. The stock and budget answers below are expected to come from
        // these entries, so they must be in place before the calls.
        var config = app.Services.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>();
        foreach (var section in new[] { "Warehouse", "HardCost" })
            (config[$"{section}:Materials:0:Id"], config[$"{section}:Materials:0:Name"], config[$"{section}:Materials:0:StockNum"]) = ("9201", "水泥", "25");
        var label = Interlocked.Increment(ref _label);
        var ratio = await AddAsync(Ratio($"物料{label}", label, (9201, 3), (9999, 1)));

        var stock = await app.PostAsync<List<ConcretesItemResponse>>($"{Api}/GetConcreteItems/C{label}/{ratio.Id}", new { });
        // Only material 9201 comes back, so the unconfigured line is left out. ObjId carries the
        // ratio id and WarnLevel is 0.
        Assert.Equal((9201L, "水泥", ratio.Id, 0), (stock.Single().MaterialId.Value, stock.Single().Name, stock.Single().ObjId, stock.Single().WarnLevel));

        var budget = (await app.PostAsync<List<ConcretesItemResponse>>($"{Api}/GetPartsOfUseConcreteItems/{ratio.Id}", new { })).Single();
        // The budget of 30 equals line number 3 times the builder's StandardQuantitiy of 10. That
        // is more than the 25 in stock, and WarnLevel comes back as 1.
        Assert.Equal((9201L, 30m, 1), (budget.MaterialId.Value, budget.BudgetMaterials.Single().Number, budget.WarnLevel));
    }

    [Fact]
    public async Task Detail_lines_are_set_in_batches_read_by_ratio_and_deleted()
    {
        var label = Interlocked.Increment(ref _label);
        var ratio = await AddAsync(Ratio($"明细{label}", label));
        // Two lines set in one batch call, then a third through Set, all hosted by the same ratio.
        Assert.True(await app.PostAsync<bool>($"{DetailApi}/SetBashAsync", new[] { new SetMaterialRatioDetailRequest { HostId = ratio.Id, TableItemId = 1, Number = 2 }, new SetMaterialRatioDetailRequest { HostId = ratio.Id, TableItemId = 2, Number = 5 } }));
        Assert.True(await app.PostAsync<bool>($"{DetailApi}/Set", new SetMaterialRatioDetailRequest { HostId = ratio.Id, TableItemId = 3, Number = 1 }));

        var byHost = await app.GetAsync<List<MaterialRatioDetailItemResponse>>($"{DetailApi}/ListByHostId/{ratio.Id}");
        // Every line reports the host ratio's StandardQuantitiy of 10, which the lines themselves
        // were never given.
        Assert.Equal([10m, 10m, 10m], byHost.Select(d => d.StandardQuantitiy));
        // GetListByIds takes host ratio ids, not line ids, and answers all three lines.
        Assert.Equal([1L, 2L, 3L], (await app.PostAsync<List<MaterialRatioDetailItemResponse>>($"{DetailApi}/GetListByIds", new[] { ratio.Id })).Select(d => d.TableItemId).Order());

        var line = byHost.Single(d => d.TableItemId == 2);
        // Id is set, so this Set updates the existing line's Number from 5 to 6.
        Assert.True(await app.PostAsync<bool>($"{DetailApi}/Set", new SetMaterialRatioDetailRequest { Id = line.Id, HostId = ratio.Id, TableItemId = 2, Number = 6 }));
        Assert.Equal(6m, (await app.GetAsync<MaterialRatioDetailResponse>($"{DetailApi}/Get?Id={line.Id}")).Number);
        Assert.Contains(line.Id, (await app.PostAsync<PagedList<MaterialRatioDetailItemResponse>>($"{DetailApi}/page", new { size = 1000 })).Items.Select(d => d.Id));
        Assert.Contains(line.Id, (await app.PostAsync<List<MaterialRatioDetailItemResponse>>($"{DetailApi}/list", new { })).Select(d => d.Id));

        Assert.True(await (await app.Client.DeleteAsync($"{DetailApi}/Delete?Id={line.Id}")).Content.ReadFromJsonAsync<bool>());
        // Two of the three lines remain after the delete.
        Assert.Equal(2, (await LinesAsync(ratio.Id)).Count);
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client.DeleteAsync($"{DetailApi}/Delete?Id={line.Id}")).StatusCode);
    }

    [Fact]
    public async Task Ratios_and_lines_are_set_synced_and_deleted_over_cap()
    {
        var label = Interlocked.Increment(ref _label);
        await app.PublishAsync("RenneVik.CBP.MaterialRatio:Set", Ratio($"消息{label}", label, (9101, 1)));
        // The message is handled asynchronously, so the ratio table is polled until exactly one
        // ratio with this name exists.
        var ratio = (await AppFixture.EventuallyAsync(() => RatiosAsync($"消息{label}"), l => l.Count == 1)).Single();
        Assert.Single(await LinesAsync(ratio.Id));

        var sync = Ratio($"消息{label}", label);
        sync.Notes = "已同步";
        // BusinessId points at the stored ratio, so the sync updates it. The result for that
        // BusinessId is sent to ResultTopic and collected by SyncResultProbe.
        await app.PublishAsync("RenneVik.CBP.MaterialRatio:Sync", new RenneVik.Request.SyncRequest<SetMaterialRatioRequest> { Id = 1, BusinessId = ratio.Id, Data = sync, ResultEventId = AppFixture.ResultTopic });
        await AppFixture.EventuallyAsync(() => RatiosAsync($"消息{label}"), l => l.Single().Notes == "已同步");
        await AppFixture.EventuallyAsync(() => Task.FromResult(SyncResultProbe.Received.Any(r => r.BusinessId == ratio.Id)), got => got);

        await app.PublishAsync("RenneVik.CBP.MaterialRatioDetail:Set", new SetMaterialRatioDetailRequest { HostId = ratio.Id, TableItemId = 77 });
        // Waits for the new line, which makes two together with the line from the Set message.
        var line = (await AppFixture.EventuallyAsync(() => LinesAsync(ratio.Id), l => l.Count == 2)).Single(d => d.TableItemId == 77);
        // A detail sync with BusinessId rewrites that line's TableItemId from 77 to 78; no
        // ResultEventId is given, so the test waits on the table instead of the probe.
        await app.PublishAsync("RenneVik.CBP.MaterialRatioDetail:Sync", new RenneVik.Request.SyncRequest<SetMaterialRatioDetailRequest> { BusinessId = line.Id, Data = new SetMaterialRatioDetailRequest { HostId = ratio.Id, TableItemId = 78 } });
        await AppFixture.EventuallyAsync(() => LinesAsync(ratio.Id), l => l.Any(d => d.TableItemId == 78));
        await app.PublishAsync("RenneVik.CBP.MaterialRatioDetail:Delete", new KeyMaterialRatioDetailRequest { Id = line.Id });
        // Back to the single original line once the delete message is handled.
        await AppFixture.EventuallyAsync(() => LinesAsync(ratio.Id), l => l.Count == 1);

        await app.PublishAsync("RenneVik.CBP.MaterialRatio:Delete", new KeyMaterialRatioRequest { Id = ratio.Id });
        await AppFixture.EventuallyAsync(() => RatiosAsync($"消息{label}"), l => l.Count == 0);
    }
}
