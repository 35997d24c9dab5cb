/*
 * Checks the order report, demand report and factory endpoints. Orders and related rows are
 * inserted straight into the database, and the endpoint answers are then compared with values
 * worked out from those rows. RowsAsync and InsertAsync each open their own DI scope for one
 * repository call. Rows are kept apart from those of other tests by random codes from Key,
 * tick-based user ids and months far in the future.
 */
using System.Linq.Expressions;
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Models;

namespace RenneVik.CBP.Tests;

/// <summary>The monthly demand report and the factory orders of OrdersService.</summary>
[Collection(nameof(AppCollection))]
public class OrderReportTests(AppFixture app)
{
    private const string Api = "/api/cbp/Orders";

    private async Task<List<T>> RowsAsync<T>(Expression<Func<T, bool>> where) where T : class, RenneVik.Attributes.IBaseId, new()
    {
        using var scope = app.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<T>>().AsQueryable().Where(where).ToListAsync();
    }

    private async Task<T> InsertAsync<T>(T row) where T : class, RenneVik.Attributes.IBaseId, new()
    {
        using var scope = app.Services.CreateScope();
        // Returns the instance it was given; later steps read its Id, so the insert is relied upon
        // to fill it in.
        Assert.True(await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<T>>().InsertAsync(row));
        return row;
    }

    /// <summary>
    /// "1" followed by the first ten hex digits of a new GUID in N format, eleven characters in
    /// all, for example "1a3f09c2b7d".
    /// </summary>
    private static string Key() => "1" + Guid.NewGuid().ToString("N")[..10];

    [Fact]
    public async Task The_home_page_lists_new_unreviewed_orders()
    {
        var key = Key();
        // Only this order is both TableState 0 and VerifyStatus 0. The next two differ in one of
        // the two fields and must not be listed.
        var fresh = await InsertAsync(new Orders { OrderCode = key, Applicant = key, TableState = 0, VerifyStatus = 0 });
        await InsertAsync(new Orders { OrderCode = key, Applicant = key, TableState = 0, VerifyStatus = 1 });
        await InsertAsync(new Orders { OrderCode = key, Applicant = key, TableState = 1, VerifyStatus = 0 });

        var page = await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/PageIndex", new { applicant = key });
        Assert.Equal([fresh.Id], page.Items.Select(o => o.Id));
    }

    [Fact]
    public async Task A_users_orders_are_those_with_overload_left_unreplenished_between_two_years_and_a_day_ago()
    {
        // The current tick count serves as a user id no other test uses.
        var user = DateTime.Now.Ticks;
        var due = await InsertAsync(new Orders { ApplicantId = user, TableState = 3, OverloadNumber = 1, OverloadTime = DateTime.Now.AddDays(-2) });
        await InsertAsync(new Orders { ApplicantId = user, TableState = 3, OverloadNumber = 1, OverloadTime = DateTime.Now.AddHours(-1) });
        await InsertAsync(new Orders { ApplicantId = user, TableState = 3, OverloadNumber = 1, OverloadTime = DateTime.Now.AddYears(-3) });
        await InsertAsync(new Orders { ApplicantId = user, TableState = 3, OverloadNumber = 1, OverloadTime = DateTime.Now.AddDays(-2), IsStandby = true });

        // Only the order overloaded two days ago is listed. The one from an hour ago is less than
        // a day old, the one from three years ago is more than two years old, and the standby one
        // is left out.
        Assert.Equal([due.Id], (await app.PostAsync<List<OrdersResponse>>($"{Api}/Orders/{user}", new { })).Select(o => o.Id));
    }

    [Fact]
    public async Task A_month_is_reporting_while_an_order_is_not_reported_and_once_all_are_each_gets_a_log()
    {
        // A month far in the future, so only this test's orders fall inside it.
        var month = new DateTime(2031, 5, 1);
        var reporting = await InsertAsync(new Orders { OrderCode = Key(), TableState = 2, OverloadTime = month.AddDays(9) });
        var reported = await InsertAsync(new Orders { OrderCode = Key(), TableState = 4, OverloadTime = month.AddDays(3) });

        // One order of the month is still at TableState 2, so the month reports 2 and no log is
        // written for the order that is already at 4.
        Assert.Equal(2, (await app.PostAsync<OrdersStatusResponse>($"{Api}/OrdersStatus/2031-05-01", new { })).TableState);
        Assert.Empty(await RowsAsync<StatusChangeLogs>(l => l.OrderId == reported.Id));

        // Updates only the TableState column, leaving every other field of the stored order as it
        // is.
        using (var scope = app.Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<Orders>>().AsUpdateable(new Orders { Id = reporting.Id, TableState = 4 }).UpdateColumns(o => new { o.TableState }).ExecuteCommandAsync();
        Assert.Equal(4, (await app.PostAsync<OrdersStatusResponse>($"{Api}/OrdersStatus/2031-05-01", new { })).TableState);
        foreach (var id in new[] { reporting.Id, reported.Id })
        {
            var log = (await RowsAsync<StatusChangeLogs>(l => l.OrderId == id)).Single();
            // With every order at 4, the month reports 4 and each order gets exactly one log with
            // status 4, the name 继续呈报操作 and creator Tester.
            Assert.Equal(("继续呈报操作", 4, "Tester"), (log.StatusName, log.Status, log.CreateName));
        }
    }

    [Fact]
    public async Task The_months_demand_report_carries_schedulings_replenishments_change_records_approvals_and_totals()
    {
        var key = Key();
        var order = await InsertAsync(new Orders { OrderCode = key, TableItemName = key, RaisedTime = new DateTime(2031, 7, 15), VerifyStatus = 1, PartsOfUse_name = "基础" });
        // Raised in August, so it falls outside the July report although it shares the key.
        await InsertAsync(new Orders { OrderCode = key, TableItemName = key, RaisedTime = new DateTime(2031, 8, 1), VerifyStatus = 1 });
        // The schedulings add up to the expected Total of 5, and the replenishment gives
        // ExcessNumber 1.5.
        await InsertAsync(new Scheduling { OrderId = order.Id, Number = 3 });
        await InsertAsync(new Scheduling { OrderId = order.Id, Number = 2 });
        await InsertAsync(new ExcessReplenish { OrderId = order.Id, OrderNumber = 1.5m });
        // Of the two logs, only the 现场变更物料 one is expected in the report row.
        await InsertAsync(new StatusChangeLogs { OrderId = order.Id, StatusName = "现场变更物料" });
        await InsertAsync(new StatusChangeLogs { OrderId = order.Id, StatusName = "排产" });
        var config = app.Services.GetRequiredService<Microsoft.Extensions.Configuration.IConfiguration>();
        // Writes two in-memory workflow entries for the order, both with Code WMS-004 and
        // BusinessType 25: instance 2 created on 2031-07-20 and instance 1 created on 2031-07-16.
        foreach (var (i, instance, day) in new[] { (0, "2", 20), (1, "1", 16) })
            (config[$"Workflow:Instances:{i}:Code"], config[$"Workflow:Instances:{i}:BusinessType"], config[$"Workflow:Instances:{i}:OrderId"], config[$"Workflow:Instances:{i}:InstanceId"], config[$"Workflow:Instances:{i}:CreateTime"])
                = ("WMS-004", "25", order.Id.ToString(), instance, $"2031-07-{day}");

        var row = (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/OrdersPage", new { orderMonth = "2031-07-01", status = 1, tableItemName = key })).Items.Single();
        Assert.Equal((order.Id, "基础", 5m, 1.5m, 2), (row.Id, row.PartsOfUse, row.Total, row.ExcessNumber, row.Schedulings.Count()));
        Assert.Equal("现场变更物料", row.StatusChangeLogs.Single().StatusName);
        // WMS001 carries instance 1, while BIL001 stays null because no entry is configured for
        // it.
        Assert.Equal(1L, row.WMS001.InstanceId);
        Assert.Null(row.BIL001);
        // A month with none of these orders gives an empty page.
        Assert.Empty((await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/OrdersPage", new { orderMonth = "2032-03-01" })).Items);
    }

    [Fact]
    public async Task Orders_are_listed_by_material_filter_parts_of_use_and_warehouse_with_what_is_left_and_returned()
    {
        var key = Key();
        // The expected SurplusGenerationNumber of 6 is TableNumber 10 minus ApplyNumber 4, and the
        // returned 1.5 comes back as BackNumber.
        var order = await InsertAsync(new Orders { OrderCode = key, TableState = 5, MaterialName = "石灰", PartsOfUseId = DateTime.Now.Ticks, TableNumber = 10, ApplyNumber = 4, WarehouseId = 88, MaterialCode = key });
        // Matches warehouse 88 and the material code too, but is at TableState 6; the inventory
        // answer below must leave it out.
        var scheduled = await InsertAsync(new Orders { OrderCode = key, TableState = 6, WarehouseId = 88, MaterialCode = key });
        await InsertAsync(new Scheduling { OrderId = scheduled.Id, WarehouseId = 88, MaterialCode = key });
        await InsertAsync(new BackWarehouse { OrderId = order.Id, OrderNumber = 1.5m });

        // A page size of 100000 puts the order on the first page however many rows exist; Name
        // comes from MaterialName.
        Assert.Equal("石灰", (await app.PostAsync<PagedList<PageRawMaterialRrequisitionLevelResponse>>($"{Api}/PageList", new { size = 100000 })).Items.Single(r => r.Id == order.Id).Name);
        Assert.Equal([order.Id], (await app.PostAsync<List<OrdersItemResponse>>($"{Api}/Orders", new { orderCode = key, tableState = 5 })).Select(o => o.Id));

        // The tick-based PartsOfUseId is unique, so only this order matches.
        var concrete = (await app.PostAsync<List<ConcretesItemResponse>>($"{Api}/GetConcretes/{order.PartsOfUseId}", new { })).Single();
        Assert.Equal((order.Id, 6m, 1.5m), (concrete.Id, concrete.SurplusGenerationNumber, concrete.BackNumber));
        var inventory = (await app.PostAsync<List<ConcretesItemResponse>>($"{Api}/GetInventoryData", new { warehouseId = 88, materialCode = key })).Single();
        Assert.Equal((order.Id, 6m, 1.5m), (inventory.Id, inventory.SurplusGenerationNumber, inventory.BackNumber));
    }

    [Fact]
    public async Task The_factory_lists_the_plants_revoked_orders()
    {
        // The tick-based applicant id keeps other tests' orders out of the factory page.
        var user = DateTime.Now.Ticks;
        var order = await InsertAsync(new Orders { ProjectId = 200, ProjectName = "二号工地", StirPlantId = 100, TableState = -1, ApplicantId = user, ArtName = "工艺甲" });
        await InsertAsync(new Scheduling { OrderId = order.Id, Number = 2 });
        await InsertAsync(new Orders { StirPlantId = 100, TableState = 0, ApplicantId = user });

        var factory = (await app.PostAsync<PagedList<PageOrdersItemResponse>>($"{Api}/FactoryPage", new { applicantId = user })).Items.Single();
        // Only the revoked order (TableState -1) is listed, with its one scheduling, and OrderType
        // shows the project name because the project is 200.
        Assert.Equal((order.Id, 1, "二号工地"), (factory.Id, factory.SchedulingDetals.Count, factory.OrderType));
        Assert.Equal("工艺甲", (await app.PostAsync<PagedList<OrderItemsPageResponse>>($"{Api}/OrderItemsPage", new { size = 100000 })).Items.Single(o => o.Id == order.Id).ArtName);
    }

    [Fact]
    public async Task Production_quantities_factory_attributes_states_and_locks_are_set_in_batches()
    {
        // TableNumber 10, with 3 already overloaded and FactoryInventory 6.
        var order = await InsertAsync(new Orders { TableNumber = 10, OverloadNumber = 3, FactoryInventory = 6 });
        var tooMuch = await app.Client.PostAsJsonAsync($"{Api}/SetProductionChangeNumber", new[] { new SetProductionChangeNumberRequest { Id = order.Id, DilutionLoad = 8 } });
        // A DilutionLoad of 8 is refused with 400. It exceeds the FactoryInventory of 6 and, with
        // the 3 already overloaded, the TableNumber of 10, so this test does not separate the two
        // limits.
        Assert.Equal(HttpStatusCode.BadRequest, tooMuch.StatusCode);
        Assert.True(await app.PostAsync<bool>($"{Api}/SetProductionChangeNumber", new[] { new SetProductionChangeNumberRequest { Id = order.Id, DilutionLoad = 2 } }));
        var changed = (await RowsAsync<Orders>(o => o.Id == order.Id)).Single();
        // Accepting 2 raises OverloadNumber from 3 to 5, stores DilutionLoad 2, sets Productive to
        // 1 and leaves ZanStorageNumber at 6.
        Assert.Equal((5m, 2m, 1, 6m), (changed.OverloadNumber, changed.DilutionLoad, changed.Productive, changed.ZanStorageNumber));

        var held = await InsertAsync(new Orders { TableState = 2, TableNumber = 8, ZanStorageNumber = 10 });
        var refused = await app.Client.PostAsJsonAsync($"{Api}/SetOrdersCbpandStatus", new[] { new SetOrdersCbpandStatusRequest { Id = held.Id, TableState = -1 } });
        // Moving the order from TableState 2 to -1 through this batch endpoint is refused.
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.True(await app.PostAsync<bool>($"{Api}/SetOrdersCbpandStatus", new[] { new SetOrdersCbpandStatusRequest { Id = held.Id, TableState = 5, IsFactory = 1, IsConstruction = 1 } }));
        var set = (await RowsAsync<Orders>(o => o.Id == held.Id)).Single();
        Assert.Equal((5, 1, 1), (set.TableState, set.IsFactory, set.IsConstruction));
        // The accepted change writes one status log carrying the new state 5.
        Assert.Equal(5, (await RowsAsync<StatusChangeLogs>(l => l.OrderId == held.Id)).Single().Status);

        Assert.True(await app.PostAsync<bool>($"{Api}/KeyOrders", new[] { new KeyOrdersRequest { Id = held.Id, TableState = 6 } }));
        Assert.Equal(6, (await RowsAsync<Orders>(o => o.Id == held.Id)).Single().TableState);
    }
}
