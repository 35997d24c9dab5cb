/*
 * Tests the workshop endpoints over HTTP through the shared AppFixture: create and update via Set,
 * then paging, listing, disabling and deleting. It also covers the errors for duplicate names and
 * bad keys, and the producible-volume query per ratio plan. AddAsync is the common way to create a
 * workshop. Because Set only answers true or false, AddAsync finds the new row again by its unique
 * name in the full list. The volume test writes warehouse dosage data into the application's
 * configuration before it calls the endpoint.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.CBP.Response.Information;
using RenneVik.Enums;
using RenneVik.Models;

namespace RenneVik.CBP.Tests;

[Collection(nameof(AppCollection))]
public class ShopFloorInformationTests(AppFixture app)
{
    private const string Api = "/api/cbp/ShopFloorInformation";

    private async Task<ShopFloorInformationItemResponse> AddAsync(SetShopFloorInformationRequest request)
    {
        // A GUID name keeps workshops from different tests and runs apart, which the Single lookup
        // relies on. The caller's request object is changed in place.
        request.Name ??= $"车间{Guid.NewGuid():N}";
        // ProjectId is set to 100 whatever the caller passed.
        request.ProjectId = 100;
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", request));
        return (await ListAsync()).Single(w => w.Name == request.Name);
    }

    private Task<List<ShopFloorInformationItemResponse>> ListAsync() =>
        app.PostAsync<List<ShopFloorInformationItemResponse>>($"{Api}/list", new ListShopFloorInformationRequest());

    [Fact]
    public async Task Workshops_are_set_paged_listed_got_disabled_and_deleted_over_http()
    {
        var workshop = await AddAsync(new SetShopFloorInformationRequest { Type = 1, ProductionCapacity = 80m, Leader = "王工" });
        // The code is generated on the server with a CJ prefix.
        Assert.StartsWith("CJ", workshop.Code);

        // Updating by Id changes type and capacity but must leave the generated code as it was.
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", new SetShopFloorInformationRequest { Id = workshop.Id, ProjectId = 100, Name = workshop.Name, Type = 2, ProductionCapacity = 90m }));
        var got = await app.GetAsync<ShopFloorInformationResponse>($"{Api}/Get?Id={workshop.Id}");
        Assert.Equal((2, 90m, workshop.Code), (got.Type, got.ProductionCapacity, got.Code));

        var page = await app.PostAsync<PagedList<ShopFloorInformationItemResponse>>($"{Api}/page", new PageShopFloorInformationRequest { Size = 100, Sort = "Name" });
        Assert.Contains(page.Items, w => w.Id == workshop.Id);
        // The page sorted by Name is checked against an ordinal ordering of the same names.
        Assert.Equal(page.Items.Select(w => w.Name).Order(StringComparer.Ordinal), page.Items.Select(w => w.Name));

        // SetDisabled takes an array of keys and one boolean applied to them.
        Assert.True(await app.PostAsync<bool>($"{Api}/SetDisabled", new { key = new[] { workshop.Id }, value = true }));
        Assert.True((await ListAsync()).Single(w => w.Id == workshop.Id).IsDisabled);

        Assert.True(await (await app.Client.DeleteAsync($"{Api}/Delete?Id={workshop.Id}")).Content.ReadFromJsonAsync<bool>());
        var missing = await app.Client.DeleteAsync($"{Api}/Delete?Id={workshop.Id}");
        Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
        // A second delete of the same id answers 400, with S5004 in the body's code field.
        Assert.Equal(nameof(ErrorCode.S5004), (await missing.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
    }

    [Fact]
    public async Task A_workshop_name_that_exists_answers_the_message_of_its_IfException()
    {
        var workshop = await AddAsync(new SetShopFloorInformationRequest());
        // Reusing a name in the same project is refused, and the message field carries the
        // duplicate check's text.
        var again = await app.Client.PostAsJsonAsync($"{Api}/Set", new SetShopFloorInformationRequest { Name = workshop.Name, ProjectId = 100 });
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        var error = await again.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("车间名称已存在，无法重复添加", error.GetProperty("message").GetString());

        // A negative id in the key array is answered with code D1000.
        var negative = await app.Client.PostAsJsonAsync($"{Api}/SetDisabled", new { key = new[] { -1L }, value = true });
        Assert.Equal(nameof(ErrorCode.D1000), (await negative.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("code").GetString());
    }

    [Fact]
    public async Task ShopFloorItems_gives_the_producible_volume_of_each_enabled_workshop_of_the_ratio_plan()
    {
        var aggregate = await AddAsync(new SetShopFloorInformationRequest { Type = 3, MaterialCategory = (int)MaterialCategory.AggregateCategory });
        var cement = await AddAsync(new SetShopFloorInformationRequest { Type = 5, MaterialCategory = 2 });
        var unconfigured = await AddAsync(new SetShopFloorInformationRequest { Type = 7, MaterialCategory = 2 });
        // The disabled workshop exists only to show that it is left out of the volume list.
        var disabled = await AddAsync(new SetShopFloorInformationRequest { Type = 5, MaterialCategory = 2, IsDisabled = true });
        // A random plan id keeps this test's dosage rows apart from other plans in the
        // configuration.
        var plan = Random.Shared.NextInt64(1, long.MaxValue);
        var warehouse = app.Services.GetRequiredService<IConfiguration>();
        // Two cement rows share one workshop and plan, yet the answer holds a single entry for
        // that workshop. The unconfigured workshop's row has Type 8 while the workshop is Type 7.
        // The disabled workshop has a row but must be missing from the result.
        var dosages = new (long ShopFloor, int Type, decimal Dosage, decimal Consumed)[]
        {
            (aggregate.Id, 3, 2000m, 0m), (cement.Id, 5, 0m, 1500m), (cement.Id, 5, 0m, 500m), (unconfigured.Id, 8, 10m, 10m), (disabled.Id, 5, 0m, 900m),
        };
        for (var i = 0; i < dosages.Length; i++)
        {
            // Writing through the IConfiguration indexer puts the rows into the running
            // application's configuration at indices 0 to 4, replacing anything already under
            // those keys.
            warehouse[$"Warehouse:ShopFloorDosages:{i}:RatioPlanId"] = plan.ToString();
            warehouse[$"Warehouse:ShopFloorDosages:{i}:ShopFloorId"] = dosages[i].ShopFloor.ToString();
            warehouse[$"Warehouse:ShopFloorDosages:{i}:Type"] = dosages[i].Type.ToString();
            warehouse[$"Warehouse:ShopFloorDosages:{i}:Dosage"] = dosages[i].Dosage.ToString();
            warehouse[$"Warehouse:ShopFloorDosages:{i}:ConsumedQuantity"] = dosages[i].Consumed.ToString();
        }
        // One material category entry, with an aggregate factor of 50, is set the same way.
        warehouse["Warehouse:MaterialCategories:0:Category"] = "1";
        warehouse["Warehouse:MaterialCategories:0:Value"] = "3";
        warehouse["Warehouse:MaterialCategories:0:AggregateFactor"] = "50";

        var items = await app.GetAsync<List<CanApplyVolumeResponse>>($"{Api}/ShopFloorItems/{plan}");

        // Volumes come back as strings with four decimals. The workshop whose dosage row has a
        // different type gets 0.0000.
        Assert.Equal("1.0000", items.Single(i => i.Id == aggregate.Id).CanApplyVolume);
        Assert.Equal("2.0000", items.Single(i => i.Id == cement.Id).CanApplyVolume);
        Assert.Equal("0.0000", items.Single(i => i.Id == unconfigured.Id).CanApplyVolume);
        Assert.DoesNotContain(items, i => i.Id == disabled.Id);
    }
}
