/*
 * Drives the WMS server over HTTP and through its own services to check task rules and failure
 * paths. Each test starts from tables emptied by the shared fixture's Reset. Helper methods seed
 * three things through the fixture's repositories: a one-roadway high bay, a stored pallet with
 * one detail, and an outbound order detail. Tests then call routes with Post and read rows back
 * with Rows. All tests share one server and database through the "server" collection, so they run
 * one at a time and must not count on rows left by another test.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using DORDEBEX_Common;
using DORDEBEX_Core.Enums;
using DORDEBEX_Core.Helper;
using DORDEBEX_ITaskInfoService;
using DORDEBEX_Model.Models;
using Microsoft.Extensions.DependencyInjection;
using RenmeVia;
using Xunit;
using static DORDEBEX_WMSServer.Tests.ServerFixture;

namespace DORDEBEX_WMSServer.Tests
{
    /// <summary>
    /// Rules and error paths that the jobs of TaskService and Task_HtyService rest on.
    /// </summary>
    [Collection("server")]
    public class RuleTests
    {
        readonly ServerFixture _server;

        public RuleTests(ServerFixture server)
        {
            _server = server;
            // Reset runs here because xUnit builds a new class instance for every test, while the
            // fixture, its database and its server are shared.
            _server.Reset();
        }

        void HighBay(params (string code, int column, int depth, LocationStatusEnum status)[] locations)
        {
            // Every location goes into roadway R1 on row 1, layer 1, so only column, depth and
            // status vary. The roadway's IN1 and OUT1 stations are the codes the routes are called
            // with.
            _server.Add(new Dt_RoadwayInfo { RoadwayNo = "R1", InStationCode = "IN1", OutStationCode = "OUT1" });
            _server.Add(locations.Select(x => new Dt_LocationInfo { LocationCode = x.code, RoadwayNo = "R1", Row = 1, Column = x.column, Layer = 1, Depth = x.depth, LocationStatus = (int)x.status }).ToArray());
        }

        int StoredPallet(string palletCode, string locationCode)
        {
            _server.Add(new Dt_StockInfo { PalletCode = palletCode, LocationCode = locationCode, StockStatus = (int)StockStatusEmun.InComplete });
            // The generated stock Id is read back by pallet code so that the detail row below can
            // point to it.
            int stockId = _server.Rows<Dt_StockInfo>(x => x.PalletCode == palletCode).Single().Id;
            _server.Add(new Dt_StockInfoDetail { StockId = stockId, MaterielCode = "MAT", StockQuantity = 5 });
            return stockId;
        }

        int OrderDetail(OrderDetailStatusEnum status)
        {
            // Two orders are added and the detail belongs to the second, SO-2, so its OrderId is
            // not simply the first order's Id.
            _server.Add(new Dt_OutboundOrder { OrderNo = "SO-1" }, new Dt_OutboundOrder { OrderNo = "SO-2" });
            int orderId = _server.Rows<Dt_OutboundOrder>(x => x.OrderNo == "SO-2").Single().Id;
            _server.Add(new Dt_OutboundOrderDetail { OrderId = orderId, MaterielCode = "MAT", OrderQuantity = 5, OrderDetailStatus = (int)status });
            // Single holds because Reset emptied the table and each test adds at most one detail.
            return _server.Rows<Dt_OutboundOrderDetail>().Single().Id;
        }

        [Fact]
        public void InboundTasksGetTheirOwnTaskNumbers()
        {
            HighBay(("L1-1", 1, 1, LocationStatusEnum.Free), ("L2-1", 2, 1, LocationStatusEnum.Free));

            _server.Post("Task/GenerateInboundTask?stationCode=IN1&taskType=101&palletCode=E1");
            // A second roadway row with station IN2 lets the second call create a separate inbound
            // task for another pallet.
            _server.Add(new Dt_RoadwayInfo { RoadwayNo = "R1", InStationCode = "IN2" });
            _server.Post("Task/GenerateInboundTask?stationCode=IN2&taskType=101&palletCode=E2");

            List<int> numbers = _server.Rows<Dt_Task>().Select(x => x.TaskNum).ToList();
            // Exactly two distinct positive numbers are required, so a zero number or two tasks
            // sharing a number both fail.
            Assert.Equal(2, numbers.Distinct().Count(x => x > 0));
        }

        [Fact]
        public void EquipmentTask_AnswersAnEmptyMessageWithTheErrorReply()
        {
            JsonElement reply = _server.Post("Task/EquipmentTask", new { data = new { detail = Array.Empty<object>() } });

            // Post already asserts a success status, so the failure must come back as code 500 in
            // the body, with the server's exception prefix on the message.
            Assert.Equal(500, reply.GetProperty("code").GetInt32());
            Assert.StartsWith("异常,错误信息:", reply.GetProperty("message").GetString());
        }

        [Fact]
        public void GenerateOutboundTask_RebuildsTasksOfAnAssignedDetailFromItsOwnLockInfos()
        {
            HighBay(("L1-1", 1, 1, LocationStatusEnum.Locked));
            int stockId = StoredPallet("P7", "L1-1");
            // The detail is already Finished and its lock row exists, so the route has to build
            // the task from that lock info without allocating stock again.
            int detailId = OrderDetail(OrderDetailStatusEnum.Finished);
            _server.Add(new Dt_OutStockLockInfo { OrderDetailId = detailId, StockId = stockId, PalletCode = "P7", AssignQuantity = 5 });

            Assert.True(_server.Post($"Task/GenerateOutboundTask?orderDetailId={detailId}", Array.Empty<object>()).GetProperty("status").GetBoolean());

            Assert.Equal("P7", _server.Rows<Dt_Task>().Single().PalletCode);
        }

        [Fact]
        public void GenerateOutboundTask_RollsBackAndAnswersTheFailureWhenLockingFails()
        {
            HighBay(("L1-1", 1, 1, LocationStatusEnum.InStock));
            StoredPallet("P8", "L1-1");
            int detailId = OrderDetail(OrderDetailStatusEnum.New);
            // The trigger aborts every insert into the lock table, which makes the locking step
            // fail inside the server's work.
            _server.Execute("CREATE TRIGGER refuse_lock BEFORE INSERT ON Dt_OutStockLockInfo BEGIN SELECT RAISE(ABORT, 'lock refused'); END");
            try
            {
                JsonElement result = _server.Post("Task/GenerateOutboundTasks", new[] { detailId });

                Assert.Contains("lock refused", result.GetProperty("message").GetString());
            }
            finally
            {
                // The trigger is dropped in finally so that later tests on the shared database can
                // insert lock rows again.
                _server.Execute("DROP TRIGGER refuse_lock");
            }
            // After the failure there must be no history row and no task, and the detail must
            // still read New.
            Assert.Empty(_server.Rows<Dt_OutboundOrderDetail_Hty>());
            Assert.Empty(_server.Rows<Dt_Task>());
            Assert.Equal(OrderDetailStatusEnum.New, (OrderDetailStatusEnum)_server.Rows<Dt_OutboundOrderDetail>().Single().OrderDetailStatus);
        }

        [Fact]
        public void RelocationTasks_RefusesTheBatchWhenATaskLocationIsMissing()
        {
            HighBay(("L1-1", 1, 1, LocationStatusEnum.InStock));
            using IServiceScope scope = _server.Factory.Services.CreateScope();
            TaskService service = (TaskService)scope.ServiceProvider.GetRequiredService<ITaskService>();
            Dt_Task stored = new Dt_Task { TaskNum = 1, SourceAddress = "L1-1", Roadway = "R1" };

            // The second task's source address NONE matches no location, so the whole batch must
            // throw with the message checked below.
            Exception refusal = Assert.Throws<Exception>(() => service.RelocationTasks(new List<Dt_Task> { stored, new Dt_Task { TaskNum = 2, SourceAddress = "NONE", Roadway = "R1" } }));

            Assert.Equal("任务异常", refusal.Message);
        }

        [Fact]
        public void OutboundTask_ReturnsThePageOfNewOutboundTasks()
        {
            // Twelve new outbound tasks are created; task i is i minutes old, so task 1 is the
            // newest and task 12 the oldest. The Executing task added next must not be listed.
            _server.Add(Enumerable.Range(1, 12).Select(i => new Dt_Task { TaskNum = i, TaskType = (int)TaskTypeEnum.Outbound, TaskStatus = (int)OutTaskStatusEnum.OutNew, CreateDate = DateTime.Now.AddMinutes(-i) }).ToArray());
            _server.Add(new Dt_Task { TaskNum = 13, TaskType = (int)TaskTypeEnum.Outbound, TaskStatus = (int)OutTaskStatusEnum.Executing });

            JsonElement page = _server.Post("Task/OutboundTask", new { pageNo = 2 }).GetProperty("data");

            // Page 2 holding only 11 and 12 means the list is ordered newest first in pages of
            // ten: tasks 1 to 10 fill page 1 and the two oldest remain.
            Assert.Equal(new[] { 11, 12 }, page.EnumerateArray().Select(x => x.GetProperty("taskNum").GetInt32()));
            // Page 3 lies past the end and is answered with the last-page message instead of data.
            Assert.Equal("已到最后一页", _server.Post("Task/OutboundTask", new { pageNo = 3 }).GetProperty("message").GetString());
        }

        [Fact]
        public void GetTaskInfo_ShowsOthersOnlyTheirOwnTasks_AndASuperAdminAll()
        {
            _server.Add(new Dt_Task { TaskNum = 1, Creater = "alice" }, new Dt_Task { TaskNum = 2, Creater = "bob" });

            // The X-User header is passed as given. With false in the third field, the caller sees
            // only task 1, the one it created; with true, both tasks are returned.
            JsonElement mine = _server.Post("Task/GetTaskInfo", user: "3;alice;false").GetProperty("data");
            JsonElement all = _server.Post("Task/GetTaskInfo", user: "1;admin;true").GetProperty("data");

            Assert.Equal(new[] { 1 }, mine.EnumerateArray().Select(x => x.GetProperty("taskNum").GetInt32()));
            Assert.Equal(2, all.GetArrayLength());
        }

        [Fact]
        public void AGVTaskSuspends_KeepsTheTaskWhenThePlatformRefuses()
        {
            _server.Add(new Dt_Task { TaskNum = 9, SourceAddress = "S", TargetAddress = "T" });
            // The configured WCS address is saved and restored in finally, because the
            // configuration is shared with later tests.
            string wcs = AppSettings.Configuration["WCS"];
            int port = FreePort();
            using HttpListener refusing = new HttpListener();
            refusing.Prefixes.Add($"http://127.0.0.1:{port}/");
            refusing.Start();
            // The listener answers only the first request it receives, with success false and msg
            // refused.
            refusing.GetContextAsync().ContinueWith(context =>
            {
                byte[] body = Encoding.UTF8.GetBytes("{\"success\":false,\"msg\":\"refused\"}");
                context.Result.Response.OutputStream.Write(body);
                context.Result.Response.Close();
            });
            AppSettings.Configuration["WCS"] = $"http://127.0.0.1:{port}/";
            try
            {
                // The platform's msg has to come back to the caller as the reply message.
                Assert.Equal("refused", _server.Post("Task/AGVTaskSuspends?tasknum=9").GetProperty("message").GetString());
            }
            finally
            {
                AppSettings.Configuration["WCS"] = wcs;
            }
            // The refusal has to stop the suspend: the task stays and no history row is written.
            Assert.Single(_server.Rows<Dt_Task>());
            Assert.Empty(_server.Rows<Dt_Task_Hty>());
        }

        [Fact]
        public void TaskData_CountsAMidnightInboundTaskInItsOwnDayOnly()
        {
            // The task is created exactly at today's midnight, the boundary between yesterday and
            // today.
            Assert.True(_server.Post("Task_Hty/InsertTask", new Dt_Task_Hty { TaskNum = 1, TaskType = (int)TaskTypeEnum.Inbound, CreateDate = DateTime.Today }).GetBoolean());

            JsonElement days = _server.Post("Task_Hty/TaskData", Save()).GetProperty("data").GetProperty("convenyorNum");

            // The first convenyorNum entry carries today's MM-dd label with a count of 1. The
            // second counts 0, so the midnight task is not also counted in the neighbouring day.
            Assert.Equal((DateTime.Today.ToString("MM-dd"), 1), (days[0].GetProperty("y").GetString(), days[0].GetProperty("a").GetInt32()));
            Assert.Equal(0, days[1].GetProperty("a").GetInt32());
        }
    }
}
