/*
 * Tests the order status-log endpoints through the shared AppFixture: adding single logs and
 * batches, replacing a log's text, and listing logs per order or for a set of orders. Orders are
 * inserted straight into the database with a chosen status and task status, and logs are then
 * added over HTTP. The boolean in the route picks between two behaviours. False replaces the text
 * of a log already held for that order, status and source type; true records another one.
 * Timelines are read per order and source type, and the tests check that type-2 logs neither show
 * among nor change the type-1 ones.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using RenneVik.CBP.DataEntity;
using RenneVik.CBP.Request;
using RenneVik.CBP.Response;
using RenneVik.DataAccess.SqlSugar;

namespace RenneVik.CBP.Tests;

[Collection(nameof(AppCollection))]
public class StatusChangeLogsTests(AppFixture app)
{
    private const string Api = "/api/cbp/StatusChangeLogs";

    /// <summary>
    /// Inserts the order directly so its Status and TaskStatus can take whatever values the list
    /// filters depend on.
    /// </summary>
    private async Task<long> OrderAsync(int status, int taskStatus = 0)
    {
        using var scope = app.Services.CreateScope();
        var order = new Orders { ProjectId = 100, Status = status, TaskStatus = taskStatus };
        Assert.True(await scope.ServiceProvider.GetRequiredService<ISqlSugarRepository<Orders>>().InsertAsync(order));
        return order.Id;
    }

    /// <summary>
    /// StatusName is derived from the status, and sourceType defaults to 1, the type most timelines
    /// below read.
    /// </summary>
    private Task<bool> AddAsync(long orderId, int status, string message, int sourceType = 1, bool ischange = false) =>
        app.PostAsync<bool>($"{Api}/AddStatusChangeLogs/{ischange}", new SetStatusChangeRequest { Id = orderId, Status = status, StatusName = $"状态{status}", MessageStr = message, SourceType = sourceType });

    /// <summary>
    /// The body passes the order id as value and the source type as text.
    /// </summary>
    private Task<List<StatusChangeLogsResponse>> ByOrderAsync(long orderId, int sourceType) =>
        app.PostAsync<List<StatusChangeLogsResponse>>($"{Api}/ListByOrderId", new { value = orderId, text = sourceType });

    [Fact]
    public async Task A_log_is_added_its_text_replaced_and_the_timeline_listed_by_order()
    {
        var order = await OrderAsync(status: 2);
        Assert.True(await AddAsync(order, 2, "待排产"));
        // This second status-2 log replaces the first one's text rather than adding an entry.
        Assert.True(await AddAsync(order, 2, "已排产"));
        Assert.True(await AddAsync(order, 3, "生产中"));
        Assert.True(await AddAsync(order, 2, "操作记录", sourceType: 2));

        var timeline = await ByOrderAsync(order, 1);
        // After the four adds, the type-1 timeline holds one entry: the latest status-2 text, with
        // CreateName returned as Tester.
        Assert.Equal(("已排产", "Tester"), (timeline.Single().MessageStr, timeline.Single().CreateName));

        // With ischange true the same status gets a second entry, while the type-2 log stays as it
        // was.
        Assert.True(await AddAsync(order, 2, "再次排产", ischange: true));
        Assert.Equal(2, (await ByOrderAsync(order, 1)).Count);
        Assert.Equal("操作记录", (await ByOrderAsync(order, 2)).Single().MessageStr);
    }

    [Fact]
    public async Task The_list_for_a_set_of_orders_keeps_a_status_1_log_only_while_its_task_has_not_gone_past_1()
    {
        var waiting = await OrderAsync(status: 1, taskStatus: 1);
        var running = await OrderAsync(status: 1, taskStatus: 2);
        Assert.True(await AddAsync(waiting, 1, "生产中"));
        Assert.True(await AddAsync(running, 1, "生产中"));

        // List/1 keeps the status-1 log of the order whose task status is 1 and drops the one
        // whose task status is 2.
        var logs = await app.PostAsync<List<StatusChangeLogsResponse>>($"{Api}/List/1", new[] { waiting, running });
        Assert.Equal([waiting], logs.Select(l => l.OrderId));
    }

    [Fact]
    public async Task A_batch_inserts_new_logs_and_replaces_the_text_of_existing_ones()
    {
        var order = await OrderAsync(status: 2);
        var other = await OrderAsync(status: 3);
        Assert.True(await AddAsync(order, 2, "旧内容"));
        Assert.True(await AddAsync(order, 2, "旧操作", sourceType: 2));
        var batch = new[]
        {
            new SetStatusChangeRequest { Id = order, Status = 2, MessageStr = "新内容", SourceType = 1 },
            new SetStatusChangeRequest { Id = other, Status = 3, MessageStr = "新增", SourceType = 1 },
            new SetStatusChangeRequest { Id = order, Status = 2, MessageStr = "新操作", SourceType = 2 },
        };
        // With false, the batch replaces text where the order, status and source type already have
        // a log, and inserts one where they do not.
        Assert.True(await app.PostAsync<bool>($"{Api}/AddBachStatusChangeLogs/false", batch));
        Assert.Equal("新操作", (await ByOrderAsync(order, 2)).Single().MessageStr);

        var logs = await app.PostAsync<List<StatusChangeLogsResponse>>($"{Api}/List/1", new[] { order, other });
        // OrderBy on a boolean sorts false first, so the first order's log comes before the
        // other's.
        Assert.Equal(["新内容", "新增"], logs.OrderBy(l => l.OrderId == other).Select(l => l.MessageStr));

        // The same batch sent with true adds entries instead, giving the order a second type-1
        // log.
        Assert.True(await app.PostAsync<bool>($"{Api}/AddBachStatusChangeLogs/true", batch));
        Assert.Equal(2, (await ByOrderAsync(order, 1)).Count);
    }

    [Fact]
    public async Task The_timeline_of_no_order_answers_400()
    {
        // An order id of 0 is refused with 400.
        var response = await app.Client.PostAsJsonAsync($"{Api}/ListByOrderId", new { value = 0, text = 1 });
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }
}
