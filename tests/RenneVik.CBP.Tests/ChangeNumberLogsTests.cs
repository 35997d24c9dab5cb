/*
 * Exercises the ChangeNumberLogs endpoints through the shared AppFixture: logs are written with
 * Set, read back through list, page and Get, then updated and deleted over HTTP, and the same
 * operations are also driven by messages published on the Set, Sync and Delete topics. The tests
 * share a collection fixture, so rows written by other tests may be present. Each test therefore
 * picks a random order id and filters by it. Message-driven steps finish asynchronously, so they
 * poll with EventuallyAsync until the table or SyncResultProbe shows the effect.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.Enums;
using RenneVik.Models;
using RenneVik.Request;

namespace RenneVik.CBP.Tests;

[Collection(nameof(AppCollection))]
public class ChangeNumberLogsTests(AppFixture app)
{
    private const string Api = "/api/cbp/ChangeNumberLogs";

    /// <summary>
    /// Posts an empty list request, so every log comes back and callers narrow the result
    /// themselves, for example by OrderId.
    /// </summary>
    private Task<List<ChangeNumberLogsItemResponse>> ListAsync() =>
        app.PostAsync<List<ChangeNumberLogsItemResponse>>($"{Api}/list", new ListChangeNumberLogsRequest());

    [Fact]
    public async Task Logs_are_set_paged_listed_got_updated_and_deleted_over_http()
    {
        // NextInt64 excludes its upper bound, so the id lies between 1 and long.MaxValue − 1 and
        // is very unlikely to clash with rows left by other tests.
        var orderId = Random.Shared.NextInt64(1, long.MaxValue);
        // No Id is given, so Set inserts a new row and answers true on success.
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", new SetChangeNumberLogsRequest { OrderId = orderId, OldNumber = 12.5m, MessageStr = "first" }));
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", new SetChangeNumberLogsRequest { OrderId = orderId, OldNumber = 3m, MessageStr = "second" }));

        var mine = (await ListAsync()).Where(l => l.OrderId == orderId).ToList();
        // "second" was written after "first" yet comes back first, so the list is expected to be
        // ordered newest first.
        Assert.Equal(["second", "first"], mine.Select(l => l.MessageStr));
        // Neither request sets a creator, so the 7 expected on both rows does not come from the
        // request body.
        Assert.All(mine, l => Assert.Equal(7, l.CreateBy));

        // Size 1 limits Items to a single row while Total still counts every log, which includes
        // at least the two just written.
        var page = await app.PostAsync<PagedList<ChangeNumberLogsItemResponse>>($"{Api}/page", new PageChangeNumberLogsRequest { Page = 1, Size = 1 });
        Assert.Single(page.Items);
        Assert.True(page.Total >= 2);
        // The one row on page 1 must have the highest Id of all logs, so paging also puts the
        // newest row first.
        Assert.Equal(page.Items[0].Id, (await ListAsync()).Max(l => l.Id));

        var first = mine.Single(l => l.MessageStr == "first");
        var got = await app.GetAsync<ChangeNumberLogsResponse>($"{Api}/Get?Id={first.Id}");
        Assert.Equal(12.5m, got.OldNumber);

        // Update by Id with MessageStr left out of the request.
        Assert.True(await app.PostAsync<bool>($"{Api}/Set", new SetChangeNumberLogsRequest { Id = first.Id, OrderId = orderId, OldNumber = 20m }));
        got = await app.GetAsync<ChangeNumberLogsResponse>($"{Api}/Get?Id={first.Id}");
        // Only OldNumber changes: the omitted MessageStr and the CreateTime keep their stored
        // values, so an update does not clear fields the request leaves empty.
        Assert.Equal((20m, "first", first.CreateTime), (got.OldNumber, got.MessageStr, got.CreateTime));

        var deleted = await app.Client.DeleteAsync($"{Api}/Delete?Id={first.Id}");
        Assert.True(await deleted.Content.ReadFromJsonAsync<bool>());
        Assert.DoesNotContain(await ListAsync(), l => l.Id == first.Id);

        // The row is already gone, so the second delete is answered with 400 and an error body
        // whose code property holds the enum name D0017.
        var missing = await app.Client.DeleteAsync($"{Api}/Delete?Id={first.Id}");
        Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
        var error = await missing.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(nameof(ErrorCode.D0017), error.GetProperty("code").GetString());
    }

    [Fact]
    public async Task A_missing_log_is_got_as_an_empty_answer_and_a_request_needs_a_token()
    {
        // A Get for an Id with no row answers 204 with an empty body, not 404. The test relies on
        // no log having Id 1.
        var got = await app.Client.GetAsync($"{Api}/Get?Id=1");
        Assert.Equal(HttpStatusCode.NoContent, got.StatusCode);

        using var anonymous = app.CreateClient();
        // The fresh client sends no bearer token, unlike app.Client, and the list call is rejected
        // with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsJsonAsync($"{Api}/list", new { })).StatusCode);
    }

    [Fact]
    public async Task Set_sync_and_delete_published_on_their_topics_reach_the_table()
    {
        var orderId = Random.Shared.NextInt64(1, long.MaxValue);
        await app.PublishAsync($"{AppInfo.AppName}.ChangeNumberLogs:Set", new SetChangeNumberLogsRequest { OrderId = orderId, MessageStr = "by set" });
        // Publishing does not wait for the handler, so the list is polled until a row with this
        // OrderId appears.
        var set = (await AppFixture.EventuallyAsync(ListAsync, l => l.Any(x => x.OrderId == orderId))).Single(x => x.OrderId == orderId);

        // With no BusinessId this sync inserts a new row. The request's own Id 900 is echoed in
        // the result sent to ResultTopic, where SyncResultProbe collects it.
        await app.PublishAsync($"{AppInfo.AppName}.ChangeNumberLogs:Sync", new SyncRequest<SetChangeNumberLogsRequest>
        {
            TableName = "ChangeNumberLogs", Id = 900, ResultEventId = AppFixture.ResultTopic,
            Data = new SetChangeNumberLogsRequest { OrderId = orderId, MessageStr = "by sync" },
        });
        var result = await AppFixture.EventuallyAsync(() => Task.FromResult(SyncResultProbe.Received.FirstOrDefault(r => r.Id == 900)), r => r != null);
        Assert.Equal(SyncStatus.Success, result.SyncStatus);
        // The result's BusinessId names the row the sync created.
        var synced = (await ListAsync()).Single(x => x.Id == result.BusinessId);
        Assert.Equal((orderId, "by sync"), (synced.OrderId, synced.MessageStr));

        // BusinessId points at the row made by the Set message, so this sync updates that row in
        // place and reports its Id back.
        await app.PublishAsync($"{AppInfo.AppName}.ChangeNumberLogs:Sync", new SyncRequest<SetChangeNumberLogsRequest>
        {
            TableName = "ChangeNumberLogs", Id = 901, BusinessId = set.Id, ResultEventId = AppFixture.ResultTopic,
            Data = new SetChangeNumberLogsRequest { OrderId = orderId, MessageStr = "synced onto set" },
        });
        result = await AppFixture.EventuallyAsync(() => Task.FromResult(SyncResultProbe.Received.FirstOrDefault(r => r.Id == 901)), r => r != null);
        Assert.Equal(set.Id, result.BusinessId);
        Assert.Equal("synced onto set", (await app.GetAsync<ChangeNumberLogsResponse>($"{Api}/Get?Id={set.Id}")).MessageStr);

        await app.PublishAsync($"{AppInfo.AppName}.ChangeNumberLogs:Delete", new KeyChangeNumberLogsRequest { Id = set.Id });
        // Delete by message is also asynchronous, so the list is polled until the deleted Id no
        // longer appears.
        await AppFixture.EventuallyAsync(ListAsync, l => l.All(x => x.Id != set.Id));
    }
}
