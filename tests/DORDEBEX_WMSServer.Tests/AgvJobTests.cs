using System.Text.Json;
using DORDEBEX_Common;
using DORDEBEX_Core.Enums;
using DORDEBEX_Model.Models;
using Xunit;
using static DORDEBEX_WMSServer.Tests.ServerFixture;

namespace DORDEBEX_WMSServer.Tests
{
    /// <summary>
    /// AGV and cache-point jobs of TaskService, over the server's HTTP routes.
    /// </summary>
    [Collection("server")]
    public class AgvJobTests
    {
        readonly ServerFixture _server;

        /// <summary>
        /// xUnit creates a new instance for every test, so Reset runs before each test adds its
        /// rows. Tests in the "server" collection never run in parallel with each other.
        /// </summary>
        public AgvJobTests(ServerFixture server)
        {
            _server = server;
            _server.Reset();
        }

        /// <summary>
        /// The name defaults to the code and the depth is always 1. Routes look points up by name,
        /// AreaId or Remark, so tests set those when a job must find a particular point.
        /// </summary>
        static Dt_CachePoint Point(string code, string material = "M1", LocationStatusEnum status = LocationStatusEnum.Free, string name = null, int areaId = 0, string remark = null) =>
            new Dt_CachePoint { PointCode = code, PointName = name ?? code, Materialtype = material, PointStatus = (int)status, AreaId = areaId, Remark = remark, Depth = 1 };

        /// <summary>
        /// Material M1 matches Point's default. The pallet code is "P" plus the number, so
        /// AgvTask(5, ...) carries P5.
        /// </summary>
        static Dt_Task AgvTask(int taskNum, string source, string target, AGVTaskStatusEnum status = AGVTaskStatusEnum.任务新建, TaskTypeEnum type = TaskTypeEnum.人工任务) =>
            new Dt_Task { TaskNum = taskNum, SourceAddress = source, TargetAddress = target, TaskStatus = (int)status, TaskType = (int)type, Materialtype = "M1", PalletCode = "P" + taskNum };

        /// <summary>
        /// Single fails the test unless exactly one point has the code, so a test must not seed a
        /// point code twice.
        /// </summary>
        int PointStatus(string code) => _server.Rows<Dt_CachePoint>(x => x.PointCode == code).Single().PointStatus;

        /// <summary>
        /// "3;alice;false" has the id;name;super-admin shape that HeaderSignInHandler reads, and
        /// the test expects its name part, alice, as Creater. A later call with an empty
        /// stationcode is refused with the empty-scan message behind the route's error prefix.
        /// </summary>
        [Fact]
        public void EmptyInTask_CreatesNumberedTaskAndLocksBothPoints_AndRefusesAnEmptyScan()
        {
            _server.Add(Point("ST01"), Point("KTRHCK01"));

            Assert.True(_server.Post("Task/EmptyInTask", Save(("stationcode", "ST01"), ("PalletCode", "M1")), "3;alice;false").GetProperty("status").GetBoolean());
            Dt_Task task = _server.Rows<Dt_Task>().Single();
            Assert.Equal(("ST01", "KTRHCK01", "alice"), (task.SourceAddress, task.TargetAddress, task.Creater));
            Assert.True(task.TaskNum > 0);
            Assert.Equal((int)LocationStatusEnum.Locked, PointStatus("ST01"));
            Assert.Equal((int)LocationStatusEnum.Locked, PointStatus("KTRHCK01"));

            JsonElement empty = _server.Post("Task/EmptyInTask", Save(("stationcode", ""), ("PalletCode", "M1")));
            Assert.Equal("添加任务异常,错误信息:扫码数据不能为空", empty.GetProperty("message").GetString());
        }

        [Fact]
        public void EmptyOutTask_RefusesAStationThatAlreadyHasATask()
        {
            _server.Add(Point("ST02"), Point("KTRHCK02"));
            // This task names ST02 only as its target, which is enough for EmptyOutTask to refuse
            // the station.
            _server.Add(AgvTask(5, "X", "ST02"));

            JsonElement result = _server.Post("Task/EmptyOutTask", Save(("stationcode", "ST02"), ("PalletCode", "M1")));

            Assert.Equal("添加任务异常,错误信息:该站点已存在任务", result.GetProperty("message").GetString());
        }

        [Fact]
        public void PartiallyTask_TargetsTheFreePointNamedByToaddress()
        {
            // toaddress is matched against PointName, not PointCode: the request names 半成品区, and
            // the task's target becomes the code HC-A1.
            _server.Add(Point("ST03"), Point("HC-A1", name: "半成品区"));

            _server.Post("Task/PartiallyTask", Save(("stationcode", "ST03"), ("PalletCode", "M1"), ("toaddress", "半成品区")));

            Assert.Equal("HC-A1", _server.Rows<Dt_Task>().Single().TargetAddress);
            Assert.Equal((int)LocationStatusEnum.Locked, PointStatus("HC-A1"));
        }

        [Fact]
        public void InboundTask_RefusesAStationPointThatIsLocked()
        {
            _server.Add(Point("ST04", status: LocationStatusEnum.Locked), Point("成品库-01", name: "成品库A排"));

            JsonElement result = _server.Post("Task/InboundTask", Save(("stationcode", "ST04"), ("PalletCode", "M1"), ("PointName", "A排")));

            Assert.Equal("添加任务异常,错误信息:扫码数据异常，此缓存点已被锁定", result.GetProperty("message").GetString());
            Assert.Empty(_server.Rows<Dt_Task>());
        }

        /// <summary>
        /// ST05 and ST06 share the name Row5, and Remark gives each point's place in the row. The
        /// request for ST05 (remark 2) is refused while ST06 (remark 1) has no task. ST06 then
        /// succeeds with the free 原材料库-01 as its source, and its task starts at 任务执行中.
        /// </summary>
        [Fact]
        public void OutboundTasks_GoesFromInsideToOutsideOfARow()
        {
            _server.Add(Point("原材料库-01"), Point("ST05", name: "Row5", remark: "2"), Point("ST06", name: "Row5", remark: "1"));

            JsonElement blocked = _server.Post("Task/OutboundTasks", Save(("stationcode", "ST05"), ("PalletCode", "M1")));
            Assert.Equal("添加任务异常,错误信息:请按从里到外缓存点顺序请求任务", blocked.GetProperty("message").GetString());

            Assert.True(_server.Post("Task/OutboundTasks", Save(("stationcode", "ST06"), ("PalletCode", "M1"))).GetProperty("status").GetBoolean());
            Dt_Task task = _server.Rows<Dt_Task>().Single();
            Assert.Equal(("原材料库-01", "ST06", (int)AGVTaskStatusEnum.任务执行中), (task.SourceAddress, task.TargetAddress, task.TaskStatus));
        }

        [Fact]
        public void ConfirmTask_FreesAReceivedPoint()
        {
            _server.Add(Point("ST07", status: LocationStatusEnum.InStock));

            Assert.True(_server.Post("Task/ConfirmTask", Save(("stationcode", "ST07"), ("PalletCode", "M1"))).GetProperty("status").GetBoolean());

            Assert.Equal((int)LocationStatusEnum.Free, PointStatus("ST07"));
        }

        [Fact]
        public void RequestInbound_ResetsTheStationsTaskToNew()
        {
            // The task has ST08 as its source and is at 任务交付; RequestInbound finds it by that
            // station.
            _server.Add(AgvTask(8, "ST08", "T", AGVTaskStatusEnum.任务交付));

            _server.Post("Task/RequestInbound", Save(("stationcode", "ST08"), ("PalletCode", "M1")));

            Assert.Equal((int)AGVTaskStatusEnum.任务新建, _server.Rows<Dt_Task>().Single().TaskStatus);
        }

        [Fact]
        public void CallMateriel_And_MaterielCarry_FollowTheAreaRoute()
        {
            _server.Add(new Dt_AreaInfo { AreaCode = "HCQ" }, new Dt_AreaInfo { AreaCode = "XLQ" });
            // Area ids are identity keys, so they are read back by area code before points are
            // placed in those areas.
            int cacheArea = _server.Rows<Dt_AreaInfo>(x => x.AreaCode == "HCQ").Single().Id;
            int nextArea = _server.Rows<Dt_AreaInfo>(x => x.AreaCode == "XLQ").Single().Id;
            // CallMateriel with endPoint END01 uses the HCQ→END01 row: it takes the InStock point
            // HC-01 in HCQ and uses its Remark, PAL-9, as the pallet code. MaterielCarry from
            // START01 uses START01→XLQ: it takes the free XL-01, locks it and names the pallet
            // START01-AGV.
            _server.Add(new Dt_AreaRouter { StartArea = "HCQ", NextArea = "END01" }, new Dt_AreaRouter { StartArea = "START01", NextArea = "XLQ" });
            _server.Add(Point("HC-01", status: LocationStatusEnum.InStock, areaId: cacheArea, remark: "PAL-9"), Point("XL-01", areaId: nextArea));

            Assert.True(_server.Post("Task/CallMateriel?endPoint=END01").GetProperty("status").GetBoolean());
            Assert.True(_server.Post("Task/MaterielCarry?startPoint=START01").GetProperty("status").GetBoolean());

            Assert.Contains(_server.Rows<Dt_Task>(), x => (x.SourceAddress, x.TargetAddress, x.PalletCode) == ("HC-01", "END01", "PAL-9"));
            Assert.Contains(_server.Rows<Dt_Task>(), x => (x.SourceAddress, x.TargetAddress, x.PalletCode) == ("START01", "XL-01", "START01-AGV"));
            Assert.Equal((int)LocationStatusEnum.Locked, PointStatus("XL-01"));
            Assert.Contains("未找到路由信息", _server.Post("Task/CallMateriel?endPoint=NOWHERE").GetProperty("message").GetString());
        }

        [Fact]
        public void GetTasks_GetTasksout_GetTasksoin_PickTheirRows()
        {
            // GetTasks answers the new task 11. GetTasksout answers task 12, the running Outbound
            // task from 原材料库-02. GetTasksoin answers the InStock point 成品库-09. Each answer is a
            // single object, not a list.
            _server.Add(AgvTask(11, "A", "B"), AgvTask(12, "原材料库-02", "C", AGVTaskStatusEnum.任务执行中, TaskTypeEnum.Outbound));
            _server.Add(Point("成品库-09", status: LocationStatusEnum.InStock));

            Assert.Equal(11, _server.Post("Task/GetTasks").GetProperty("taskNum").GetInt32());
            Assert.Equal(12, _server.Post("Task/GetTasksout").GetProperty("taskNum").GetInt32());
            Assert.Equal("成品库-09", _server.Post("Task/GetTasksoin").GetProperty("pointCode").GetString());
        }

        [Fact]
        public void UpdateAgvTask_MovesTheTaskOnByTheAgvState()
        {
            _server.Add(Point("S1", status: LocationStatusEnum.Locked), Point("成品库-10", status: LocationStatusEnum.Locked));
            _server.Add(AgvTask(21, "S1", "成品库-10"), AgvTask(22, "S2", "T2"), AgvTask(23, "S3", "T3"));

            // Builds the AGV platform's feedback shape, data.detail[], with taskNo sent as a
            // string.
            object Feedback(int taskNum, string state) => new { data = new { detail = new[] { new { taskNo = taskNum.ToString(), taskState = state } } } };
            // State 60 moves task 22 to 任务交付 and keeps it in Dt_Task. State 99 completes task 21:
            // S1 becomes Free and 成品库-10 becomes InStock. State 90 cancels task 23. Tasks 21 and
            // 23 go to history, so only 22 is left. An unknown task number gets code 500.
            Assert.Equal(200, _server.Post("Task/UpdateAgvTask", Feedback(22, "60")).GetProperty("code").GetInt32());
            _server.Post("Task/UpdateAgvTask", Feedback(21, "99"));
            _server.Post("Task/UpdateAgvTask", Feedback(23, "90"));

            Assert.Equal((int)AGVTaskStatusEnum.任务交付, _server.Rows<Dt_Task>().Single().TaskStatus);
            Assert.Equal((int)LocationStatusEnum.Free, PointStatus("S1"));
            Assert.Equal((int)LocationStatusEnum.InStock, PointStatus("成品库-10"));
            List<Dt_Task_Hty> history = _server.Rows<Dt_Task_Hty>();
            Assert.Equal((int)AGVTaskStatusEnum.任务完成, history.Single(x => x.TaskNum == 21).TaskStatus);
            Assert.Equal((int)AGVTaskStatusEnum.任务取消, history.Single(x => x.TaskNum == 23).TaskStatus);
            Assert.Equal(500, _server.Post("Task/UpdateAgvTask", Feedback(99, "99")).GetProperty("code").GetInt32());
        }

        [Fact]
        public void AGVTaskFeedBack_FreesTheSourceFillsTheTargetAndMovesTheTaskToHistory()
        {
            _server.Add(Point("S4", status: LocationStatusEnum.Locked), Point("T4", status: LocationStatusEnum.Locked));
            _server.Add(AgvTask(31, "S4", "T4"));
            // TaskId is an identity key, so it is read back and sent as the string Task_id;
            // TaskNum 31 is not used here.
            int taskId = _server.Rows<Dt_Task>().Single().TaskId;

            Assert.Equal(200, _server.Post("Task/AGVTaskFeedBack", new { Task_id = taskId.ToString() }).GetProperty("code").GetInt32());

            Assert.Equal((int)LocationStatusEnum.Free, PointStatus("S4"));
            Assert.Equal((int)LocationStatusEnum.InStock, PointStatus("T4"));
            Dt_Task_Hty history = _server.Rows<Dt_Task_Hty>().Single();
            Assert.Equal((taskId, "自动"), (history.SourceId, history.OperateType));
            Assert.Empty(_server.Rows<Dt_Task>());
        }

        [Fact]
        public void EquipmentTask_StoresTheAlarm_AndGetConfigShowsIt()
        {
            var alarm = new { data = new { detail = new[] { new { deviceId = "AGV-1", deviceName = "小车1", taskNo = "7", eventId = "E1", title = "低电量", message = "电量10%", status = "1" } } } };

            Assert.Equal(200, _server.Post("Task/EquipmentTask", alarm).GetProperty("code").GetInt32());

            Assert.Equal("AGV-1", _server.Rows<Dt_Equipment>().Single().deviceId);
            Assert.Contains("告警标题低电量", _server.Post("Task/GetConfig").GetProperty("data").GetString());
        }

        [Fact]
        public void AgvPlatformCalls_ReachTheStandIn_EndMovesTheTaskToHistory_AndASuspendedTaskIsRecovered()
        {
            _server.Add(AgvTask(41, "S", "T"), AgvTask(42, "S", "T"));

            foreach (string job in new[] { "AGVTaskrevokes", "AGVTaskConts", "AGVTaskEnds" })
            {
                Assert.True(_server.Post($"Task/{job}?tasknum=41").GetProperty("status").GetBoolean(), job);
            }
            foreach (string job in new[] { "AGVTaskSuspends", "AGVTaskRecoverys" })
            {
                Assert.True(_server.Post($"Task/{job}?tasknum=42").GetProperty("status").GetBoolean(), job);
            }

            Assert.Contains(_server.StandInLines, x => x.StartsWith("POST /agv/taskManage") && x.Contains("\"taskState\":\"90\"") && x.Contains("\"taskNo\":\"41\""));
            Assert.Contains(_server.StandInLines, x => x.Contains("\"goBack\":\"1\""));
            Assert.Contains("POST /api/Task/AGVTaskSuspend/ {\"data\":{\"detail\":[{\"taskNo\":\"42\"}]}}", _server.StandInLines);
            Assert.Contains("POST /api/Task/AGVTaskRecovery/ {\"data\":{\"detail\":[{\"taskNo\":\"42\"}]}}", _server.StandInLines);
            Assert.Equal(41, _server.Rows<Dt_Task_Hty>().Single().TaskNum);
            Assert.Equal(42, _server.Rows<Dt_Task>().Single().TaskNum);
        }

        /// <summary>
        /// TaskCompleted frees the source S5 but leaves the target T5 Locked. A second cancel of 52
        /// finds no task, because the first one moved it to history.
        /// </summary>
        [Fact]
        public void TaskCompleted_And_TaskCancel_MoveTasksToHistory()
        {
            _server.Add(Point("S5", status: LocationStatusEnum.Locked), Point("T5", status: LocationStatusEnum.Locked));
            _server.Add(AgvTask(51, "S5", "T5"), AgvTask(52, "S6", "T6"));

            Assert.True(_server.Post("Task/TaskCompleted?taskNum=51").GetProperty("status").GetBoolean());
            Assert.True(_server.Post("Task/TaskCancel?taskNum=52").GetProperty("status").GetBoolean());

            Assert.Equal((int)LocationStatusEnum.Free, PointStatus("S5"));
            Assert.Equal((int)LocationStatusEnum.Locked, PointStatus("T5"));
            List<Dt_Task_Hty> history = _server.Rows<Dt_Task_Hty>();
            Assert.Equal((int)AGVTaskStatusEnum.人工完成, history.Single(x => x.TaskNum == 51).TaskStatus);
            Assert.Equal((int)AGVTaskStatusEnum.人工取消, history.Single(x => x.TaskNum == 52).TaskStatus);
            Assert.Equal("未找到任务信息", _server.Post("Task/TaskCancel?taskNum=52").GetProperty("message").GetString());
        }

        [Fact]
        public void PrintStatusUp_MarksATaskWithoutPalletCodePrinted_AndMainPrintsTheLabel()
        {
            Dt_Task task = AgvTask(61, "HC-61", "T", AGVTaskStatusEnum.任务执行中);
            task.PalletCode = "";
            _server.Add(task);
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                _server.Post("Task/Main");
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("放货货位位：HC-61", printed.ToString());
            Assert.True(_server.Post("Task/PrintStatusUp?tasknum=61&palletCode=").GetProperty("status").GetBoolean());
            Assert.Equal((int)PrintEnum.已打印, _server.Rows<Dt_Task>().Single().Status);
        }

        /// <summary>
        /// The remark does not follow the enum name. Task 71 at 任务执行中 shows 队列中, and inbound task
        /// 72 at 任务交付 shows 执行中.
        /// </summary>
        [Fact]
        public void AgvTaskLists_ShowTheirTasksWithDisplayWords()
        {
            _server.Add(AgvTask(71, "A", "B", AGVTaskStatusEnum.任务执行中), AgvTask(72, "C", "D", AGVTaskStatusEnum.任务交付, TaskTypeEnum.Inbound));

            JsonElement running = _server.Post("Task/GetAGVTaskData", Save(("AGVName", "AGV1"))).GetProperty("data");
            JsonElement inbound = _server.Post("Task/GetAGVTaskDataCP", Save(("AGVName", "AGV1"))).GetProperty("data");

            Assert.Equal((71, "队列中"), (running[0].GetProperty("taskNum").GetInt32(), running[0].GetProperty("remark").GetString()));
            Assert.Equal((72, "执行中"), (inbound[0].GetProperty("taskNum").GetInt32(), inbound[0].GetProperty("remark").GetString()));
        }

        [Fact]
        public void CacheStatus_And_LEDloctionList_CountTheFinishedGoodsPoints()
        {
            // Only the 成品库 points count. CacheStatus gives one sensor per point in seeded order.
            // In LEDloctionList, the single 3 equals the number of 成品库 points, so 原材料库-1 is left
            // out; each state holds one point, so the other counts are 1.
            _server.Add(Point("成品库-1"), Point("成品库-2", status: LocationStatusEnum.Locked), Point("成品库-3", status: LocationStatusEnum.InStock), Point("原材料库-1"));

            JsonElement sensors = _server.Post("Task/CacheStatus", Save()).GetProperty("data").GetProperty("sensor");
            JsonElement counts = _server.Post("Task/LEDloctionList").GetProperty("data").GetProperty("sensor");

            Assert.Equal(new[] { "空闲", "锁定", "有货" }, sensors.EnumerateArray().Select(x => x.GetProperty("txt").GetString()));
            Assert.Equal(new[] { 1, 3, 1, 1 }, counts.EnumerateArray().Select(x => x.GetProperty("count").GetInt32()));
        }
    }
}
