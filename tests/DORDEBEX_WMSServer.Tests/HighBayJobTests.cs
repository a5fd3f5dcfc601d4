using System.Text.Json;
using DORDEBEX_Common;
using DORDEBEX_Core.Enums;
using DORDEBEX_Model.Models;
using Xunit;

namespace DORDEBEX_WMSServer.Tests
{
    /// <summary>
    /// High-bay store jobs of TaskService: one roadway R1 (in-station IN1, out-station OUT1) of double-deep
    /// locations, column c holding the pair Lc-1 (depth 1, in front) and Lc-2 (depth 2).
    /// </summary>
    [Collection("server")]
    public class HighBayJobTests
    {
        readonly ServerFixture _server;

        public HighBayJobTests(ServerFixture server)
        {
            _server = server;
            _server.Reset();
            // The routes name IN1, OUT1 and R1, so every test needs this roadway row after Reset.
            _server.Add(new Dt_RoadwayInfo { RoadwayNo = "R1", InStationCode = "IN1", OutStationCode = "OUT1" });
        }

        /// <summary>
        /// A non-negative frontStatus overrides front, which lets a test put a StatusEnum value,
        /// another enum, into the front location; an example is Pair(2, frontStatus:
        /// (int)StatusEnum.Free) for an empty pallet.
        /// </summary>
        void Pair(int column, LocationStatusEnum front = LocationStatusEnum.Free, LocationStatusEnum back = LocationStatusEnum.Free, int frontStatus = -1) =>
            _server.Add(Location($"L{column}-1", column, 1, frontStatus < 0 ? (int)front : frontStatus), Location($"L{column}-2", column, 2, (int)back));

        /// <summary>
        /// Every location shares roadway R1, row 1 and layer 1, so a Pair's two rows differ only in
        /// Depth. That is the partner that DepthTask looks for.
        /// </summary>
        static Dt_LocationInfo Location(string code, int column, int depth, int status) =>
            new Dt_LocationInfo { LocationCode = code, RoadwayNo = "R1", Row = 1, Column = column, Layer = 1, Depth = depth, LocationStatus = status };

        void Stock(string palletCode, string locationCode, StockStatusEmun status, params (string material, decimal quantity)[] details)
        {
            _server.Add(new Dt_StockInfo { PalletCode = palletCode, LocationCode = locationCode, StockStatus = (int)status });
            // The stock's Id is an identity key, so it is read back by pallet code, which
            // therefore must be unique within a test. With no details, the stock becomes an empty
            // pallet, such as EMPTY3, E1 or E4.
            int stockId = _server.Rows<Dt_StockInfo>(x => x.PalletCode == palletCode).Single().Id;
            _server.Add(details.Select(x => new Dt_StockInfoDetail { StockId = stockId, MaterielCode = x.material, StockQuantity = x.quantity, OrderNo = "PO-1" }).ToArray());
        }

        int OrderDetail(string material, decimal quantity, string orderNo = null)
        {
            // The order number defaults to "SO-" plus the material, so MAT gives SO-MAT. An order
            // row is added only if its number is new, so several details can share one order, as
            // with SO-2.
            orderNo ??= "SO-" + material;
            if (!_server.Rows<Dt_OutboundOrder>(x => x.OrderNo == orderNo).Any())
            {
                _server.Add(new Dt_OutboundOrder { OrderNo = orderNo, OrderStatus = (int)OutboundStatusEnum.New });
            }
            int orderId = _server.Rows<Dt_OutboundOrder>(x => x.OrderNo == orderNo).Single().Id;
            _server.Add(new Dt_OutboundOrderDetail { OrderId = orderId, MaterielCode = material, OrderQuantity = quantity, OrderDetailStatus = (int)OrderDetailStatusEnum.New });
            // Identity keys grow, so the largest detail Id of the order is the row just added.
            return _server.Rows<Dt_OutboundOrderDetail>(x => x.OrderId == orderId).Max(x => x.Id);
        }

        /// <summary>
        /// P2 (material MAT, asked for by the returned order detail) stands in L1-2 behind P3 in L1-1; column 2 is free.
        /// </summary>
        int WalledInPallet()
        {
            // P3 in front (L1-1) blocks P2 in back (L1-2). The detail asks for all 6 of P2's MAT.
            // The free pair in column 2 is the only place P3 can be moved to.
            Pair(1, LocationStatusEnum.InStock, LocationStatusEnum.InStock);
            Pair(2);
            Stock("P3", "L1-1", StockStatusEmun.InComplete, ("OTHER", 1));
            Stock("P2", "L1-2", StockStatusEmun.InComplete, ("MAT", 6));
            return OrderDetail("MAT", 6);
        }

        /// <summary>
        /// Pallet i (from 1) stored in the front location Li-1, with a free Li-2 behind it.
        /// </summary>
        void FrontPallets(params (string palletCode, string material, decimal quantity)[] pallets)
        {
            // Counting from 1 makes the column equal the pallet's position: the first pallet goes
            // to L1-1 and the second to L2-1.
            for (int i = 1; i <= pallets.Length; i++)
            {
                Pair(i, front: LocationStatusEnum.InStock);
                Stock(pallets[i - 1].palletCode, $"L{i}-1", StockStatusEmun.InComplete, (pallets[i - 1].material, pallets[i - 1].quantity));
            }
        }

        int LocationStatus(string code) => _server.Rows<Dt_LocationInfo>(x => x.LocationCode == code).Single().LocationStatus;
        /// <summary>
        /// Single requires exactly one task of the type, so a test calls this only while there is
        /// one.
        /// </summary>
        Dt_Task Task(TaskTypeEnum type) => _server.Rows<Dt_Task>(x => x.TaskType == (int)type).Single();
        Dt_StockInfo StockOf(string palletCode) => _server.Rows<Dt_StockInfo>(x => x.PalletCode == palletCode).SingleOrDefault();
        bool Ok(string route, object body = null) => _server.Post("Task/" + route, body).GetProperty("status").GetBoolean();
        string Message(string route, object body = null) => _server.Post("Task/" + route, body).GetProperty("message").GetString();

        [Fact]
        public void Inbound_GoesToDepthTwoBehindAFreeFront_ThenCompletes()
        {
            Pair(1);
            Stock("P100", null, StockStatusEmun.New, ("MAT", 5));

            Assert.True(Ok("GenerateInboundTask?stationCode=IN1&taskType=100&palletCode=P100"));
            Dt_Task task = Task(TaskTypeEnum.Inbound);
            Assert.Equal(("L1-2", 2, (int)InTaskStatusEnum.InBoundWaiting), (task.TargetAddress, task.Depth, task.TaskStatus));
            Assert.Contains(_server.StandInLines, x => x.StartsWith("POST /api/Task/ReceiveTask/") && x.Contains("P100"));
            Assert.Equal((int)LocationStatusEnum.Locked, LocationStatus("L1-2"));
            Assert.Equal((int)LocationStatusEnum.Locked, LocationStatus("L1-1"));
            Assert.Equal((int)StockStatusEmun.InBound, StockOf("P100").StockStatus);
            Assert.Contains(_server.Rows<Dt_LocationStatusChangeRecord>(), x => x.LocationCode == "L1-2" && x.AfterStatus == (int)LocationStatusEnum.Locked);

            // The task row read back is posted as the body, and the completion route finds the
            // task from it.
            Assert.True(Ok("InboundTaskCompleted", task));
            Assert.Equal(("L1-2", (int)StockStatusEmun.InComplete), (StockOf("P100").LocationCode, StockOf("P100").StockStatus));
            Assert.Equal((int)LocationStatusEnum.InStock, LocationStatus("L1-2"));
            Assert.Equal((int)LocationStatusEnum.Free, LocationStatus("L1-1"));
            Assert.Equal((int)InTaskStatusEnum.Complete, _server.Rows<Dt_Task_Hty>().Single().TaskStatus);
            Assert.Single(_server.Rows<Dt_StockQuantityChangeRecord>());
        }

        [Fact]
        public void Inbound_TakesDepthOneWhenTheDepthTwoIsFilled_AndRefusesAPalletWithoutStock()
        {
            Pair(1, back: LocationStatusEnum.InStock);
            Stock("P101", null, StockStatusEmun.New, ("MAT", 5));

            // The pallet NONE has no stock row, and the request is refused before any location is
            // chosen. taskType 200 is refused as an unknown task type, while 100 is inbound and
            // 101 is empty-pallet inbound.
            Assert.Equal("未找到组盘信息!", _server.Post("Task/GenerateInboundTask?stationCode=IN1&taskType=100&palletCode=NONE").GetProperty("message").GetString());
            Assert.True(Ok("GenerateInboundTask?stationCode=IN1&taskType=100&palletCode=P101"));
            // The back L1-2 is already InStock, so the pallet goes in front.
            Assert.Equal("L1-1", Task(TaskTypeEnum.Inbound).TargetAddress);
            Assert.Equal("未找到该任务类型业务", _server.Post("Task/GenerateInboundTask?stationCode=IN1&taskType=200&palletCode=P101").GetProperty("message").GetString());
        }

        [Fact]
        public void InboundTaskCancel_PutsStockAndLocationsBack()
        {
            Pair(1);
            Stock("P102", null, StockStatusEmun.New, ("MAT", 5));
            Ok("GenerateInboundTask?stationCode=IN1&taskType=100&palletCode=P102");

            // Cancelling returns the stock to New, frees both locations of the pair, and writes
            // the task to history as Cancel.
            Assert.True(Ok("InboundTaskCancel", Task(TaskTypeEnum.Inbound)));

            Assert.Equal((int)StockStatusEmun.New, StockOf("P102").StockStatus);
            Assert.Equal((int)LocationStatusEnum.Free, LocationStatus("L1-2"));
            Assert.Equal((int)LocationStatusEnum.Free, LocationStatus("L1-1"));
            Assert.Equal((int)InTaskStatusEnum.Cancel, _server.Rows<Dt_Task_Hty>().Single().TaskStatus);
        }

        [Fact]
        public void PalletInbound_StoresAnEmptyPallet_AndPalletOutboundTakesItOut()
        {
            Pair(1);

            // An empty pallet needs no stock row before inbound. Its location is set with
            // StatusEnum rather than LocationStatusEnum, and the ReceiveTask body carries Grade 1.
            Assert.True(Ok("GenerateInboundTask?stationCode=IN1&taskType=101&palletCode=EMPTY1"));
            Dt_Task inbound = Task(TaskTypeEnum.PalletInbound);
            Assert.Equal((int)StatusEnum.Lock, LocationStatus("L1-2"));
            Assert.Contains(_server.StandInLines, x => x.Contains("\"PalletCode\":\"EMPTY1\"") && x.Contains("\"Grade\":1"));
            Assert.True(Ok("PalletInboundTaskCompleted", inbound));
            // After completion the location holds StatusEnum.Free, the empty-pallet state, not
            // InStock, and a stock row for EMPTY1 now names L1-2.
            Assert.Equal((int)StatusEnum.Free, LocationStatus("L1-2"));
            Assert.Equal("L1-2", StockOf("EMPTY1").LocationCode);

            Assert.True(Ok("PalletOutboundTask?roadwayNo=R1&endStation=IN1"));
            Dt_Task outbound = Task(TaskTypeEnum.PalletOutbound);
            Assert.Equal(("L1-2", "IN1"), (outbound.SourceAddress, outbound.TargetAddress));
            Assert.Equal((int)LocationStatusEnum.Locked, LocationStatus("L1-2"));
            // PalletOutbound completion deletes the stock row, keeps one copy in Dt_StockInfo_Hty,
            // and frees the location. With no empty pallet left, the next request is refused.
            Assert.True(Ok("PalletOutboundTaskCompleted", outbound));
            Assert.Null(StockOf("EMPTY1"));
            Assert.Single(_server.Rows<Dt_StockInfo_Hty>());
            Assert.Equal((int)LocationStatusEnum.Free, LocationStatus("L1-2"));
            Assert.Equal("未找到空托盘库存", _server.Post("Task/PalletOutboundTask?roadwayNo=R1&endStation=IN1").GetProperty("message").GetString());
        }

        [Fact]
        public void PalletInboundTaskCancel_And_PalletOutboundTaskCancel_FreeTheirLocations()
        {
            Pair(1);
            Ok("GenerateInboundTask?stationCode=IN1&taskType=101&palletCode=EMPTY2");
            Assert.True(Ok("PalletInboundTaskCancel", Task(TaskTypeEnum.PalletInbound)));
            Assert.Equal((int)LocationStatusEnum.Free, LocationStatus("L1-2"));

            Pair(2, frontStatus: (int)StatusEnum.Free);
            // EMPTY3 has no details and its location is marked StatusEnum.Free, so it is the empty
            // pallet that PalletOutboundTask takes. Cancel puts both the location and the stock
            // back.
            Stock("EMPTY3", "L2-1", StockStatusEmun.InComplete);
            Ok("PalletOutboundTask?roadwayNo=R1&endStation=IN1");
            Assert.True(Ok("PalletOutboundTaskCancel", Task(TaskTypeEnum.PalletOutbound)));
            Assert.Equal((int)StatusEnum.Free, LocationStatus("L2-1"));
            Assert.Equal((int)StockStatusEmun.InComplete, StockOf("EMPTY3").StockStatus);
        }

        [Fact]
        public void GenerateOutboundTask_WithASelection_LocksTheStockAndFinishesTheOrder()
        {
            Pair(1, front: LocationStatusEnum.InStock);
            Stock("P1", "L1-1", StockStatusEmun.InComplete, ("MAT", 6));
            int detailId = OrderDetail("MAT", 10);

            // The selection is checked against the order quantity of 10: 11 is refused, and 4
            // passes even though P1 holds only 6.
            Assert.Equal("选择数量超出单据数量!", _server.Post($"Task/GenerateOutboundTask?orderDetailId={detailId}", new[] { new { PalletCode = "P1", UseableQuantity = 11 } }).GetProperty("message").GetString());
            Assert.True(Ok($"GenerateOutboundTask?orderDetailId={detailId}", new[] { new { PalletCode = "P1", UseableQuantity = 4 } }));

            Dt_Task task = Task(TaskTypeEnum.Outbound);
            Assert.Equal(("L1-1", "OUT1", (int)OutTaskStatusEnum.OutNew), (task.SourceAddress, task.TargetAddress, task.TaskStatus));
            Assert.Contains(_server.StandInLines, x => x.StartsWith("POST /api/Task/ReceiveTask/") && x.Contains("\"PalletCode\":\"P1\""));
            // The 4 are reserved three ways: as OutboundQuantity on the stock detail, as a lock
            // row tying the detail to the task number, and as LockQuantity on the order detail.
            // The detail and its order are then found in history with the order Finished.
            Assert.Equal(4, _server.Rows<Dt_StockInfoDetail>().Single().OutboundQuantity);
            Dt_OutStockLockInfo lockInfo = _server.Rows<Dt_OutStockLockInfo>().Single();
            Assert.Equal((detailId, 4m, task.TaskNum), (lockInfo.OrderDetailId, lockInfo.AssignQuantity, lockInfo.TaskNum));
            Assert.Equal((int)LocationStatusEnum.Locked, LocationStatus("L1-1"));
            Assert.Equal(4, _server.Rows<Dt_OutboundOrderDetail_Hty>().Single().LockQuantity);
            Assert.Equal((int)OutboundStatusEnum.Finished, _server.Rows<Dt_OutboundOrder_Hty>().Single().OrderStatus);
        }

        [Fact]
        public void GenerateOutboundTask_RefusesASelectedPalletThatIsNotInStock()
        {
            int detailId = OrderDetail("MAT", 10);

            // An unknown pallet in the selection gives one message; an empty selection gives the
            // no-stock message.
            Assert.Equal("未找到库存信息!", _server.Post($"Task/GenerateOutboundTask?orderDetailId={detailId}", new[] { new { PalletCode = "GONE", UseableQuantity = 1 } }).GetProperty("message").GetString());
            Assert.Equal("无库存!", _server.Post($"Task/GenerateOutboundTask?orderDetailId={detailId}", Array.Empty<object>()).GetProperty("message").GetString());
        }

        [Fact]
        public void GenerateOutboundTasks_RelocatesAWalledInPalletFirst_ThenRelocationAndOutboundComplete()
        {
            int detailId = WalledInPallet();
            Assert.True(Ok("GenerateOutboundTasks", new[] { detailId }));

            Dt_Task relocation = Task(TaskTypeEnum.Reshelving);
            Dt_Task outbound = Task(TaskTypeEnum.Outbound);
            // P3 goes to L2-2, the back of the free pair, which is locked for it, and its stock is
            // marked RelocationOutbound. The outbound task for P2 carries Grade 2.
            Assert.Equal(("P3", "L1-1", "L2-2"), (relocation.PalletCode, relocation.SourceAddress, relocation.TargetAddress));
            Assert.Equal(("P2", 2), (outbound.PalletCode, outbound.Grade));
            Assert.Equal((int)LocationStatusEnum.Locked, LocationStatus("L2-2"));
            Assert.Equal((int)StockStatusEmun.RelocationOutbound, StockOf("P3").StockStatus);

            // UpdateTaskStatus moves the relocation task to Waitreshel before it is completed.
            Assert.True(Ok("UpdateTaskStatus?taskNum=" + relocation.TaskNum));
            Assert.Equal((int)InTaskStatusEnum.Waitreshel, Task(TaskTypeEnum.Reshelving).TaskStatus);
            Assert.True(Ok("RelocationTaskCompleted", relocation));
            Assert.Equal(("L2-2", (int)StockStatusEmun.InComplete), (StockOf("P3").LocationCode, StockOf("P3").StockStatus));
            Assert.Equal((int)LocationStatusEnum.InStock, LocationStatus("L2-2"));
            Assert.Equal((int)LocationStatusEnum.Free, LocationStatus("L1-1"));

            // With no router row from OUT1, completion is refused and leaves P2's stock and the
            // same outbound task in place. The test then adds area SJQ, a router OUT1→SJQ and the
            // point SJ-01, and completes again.
            Assert.Equal("未找到路由信息!", Message("OutboundTaskCompleted", outbound));
            Assert.NotNull(StockOf("P2"));
            Assert.Equal(outbound.TaskNum, Task(TaskTypeEnum.Outbound).TaskNum);
            _server.Add(new Dt_AreaInfo { AreaCode = "SJQ" });
            int shelfArea = _server.Rows<Dt_AreaInfo>().Single().Id;
            _server.Add(new Dt_AreaRouter { StartArea = "OUT1", NextArea = "SJQ" });
            _server.Add(new Dt_CachePoint { PointCode = "SJ-01", AreaId = shelfArea });
            // The second completion deletes P2's stock, keeps one detail in history, frees L1-2,
            // and creates a 人工任务 carry from OUT1 to SJ-01. The carry's pallet code is P2 plus
            // "-AGV", as START01-AGV is in the AGV tests.
            Assert.True(Ok("OutboundTaskCompleted", outbound));
            Assert.Null(StockOf("P2"));
            Assert.Single(_server.Rows<Dt_StockInfoDetail_Hty>());
            Assert.Equal((int)LocationStatusEnum.Free, LocationStatus("L1-2"));
            Dt_Task carry = Task(TaskTypeEnum.人工任务);
            Assert.Equal(("OUT1", "SJ-01", "P2-AGV"), (carry.SourceAddress, carry.TargetAddress, carry.PalletCode));
        }

        [Fact]
        public void OutboundTaskCancel_And_RelocationTaskCancel_PutThePalletsBack()
        {
            Ok("GenerateOutboundTasks", new[] { WalledInPallet() });

            // The relocation is cancelled first and the outbound second. Afterwards both pallets
            // are back, L2-2 is free, the 6 of MAT are no longer reserved, and both tasks are in
            // history.
            Assert.True(Ok("RelocationTaskCancel", Task(TaskTypeEnum.Reshelving)));
            Assert.True(Ok("OutboundTaskCancel", Task(TaskTypeEnum.Outbound)));

            Assert.Equal((int)LocationStatusEnum.InStock, LocationStatus("L1-1"));
            Assert.Equal((int)LocationStatusEnum.Free, LocationStatus("L2-2"));
            Assert.Equal((int)LocationStatusEnum.InStock, LocationStatus("L1-2"));
            Assert.Equal(0, _server.Rows<Dt_StockInfoDetail>(x => x.MaterielCode == "MAT").Single().OutboundQuantity);
            Assert.Equal(2, _server.Rows<Dt_Task_Hty>().Count);
        }

        [Fact]
        public void GenerateOutboundTasks_MovesTwoDetailsOfOneOrderAndTheFinishedOrderToHistory()
        {
            // P4 in L1-1 serves the MAT detail and P5 in L2-1 the OTHER detail, both of order
            // SO-2. Both details and the finished order move to history, and Dt_OutboundOrder is
            // left empty.
            FrontPallets(("P4", "MAT", 5), ("P5", "OTHER", 1));

            Assert.True(Ok("GenerateOutboundTasks", new[] { OrderDetail("MAT", 5, "SO-2"), OrderDetail("OTHER", 1, "SO-2") }));

            Assert.Equal(2, _server.Rows<Dt_OutboundOrderDetail_Hty>().Count);
            Assert.Equal((int)OutboundStatusEnum.Finished, _server.Rows<Dt_OutboundOrder_Hty>().Single().OrderStatus);
            Assert.Empty(_server.Rows<Dt_OutboundOrder>());
        }

        [Fact]
        public void GenerateOutboundTasks_GivesAPalletToOnlyOneDetailOfTheBatch()
        {
            // PH1 holds 5 and PH2 holds 10 of the same material, and each of two orders asks for
            // 5. The first detail gets PH1. The second gets PH2 rather than PH1 again, so each
            // pallet has exactly one task.
            FrontPallets(("PH1", "MAT-H", 5), ("PH2", "MAT-H", 10));
            int first = OrderDetail("MAT-H", 5, "SO-5"), second = OrderDetail("MAT-H", 5, "SO-6");

            Assert.True(Ok("GenerateOutboundTasks", new[] { first, second }));

            List<Dt_OutStockLockInfo> lockInfos = _server.Rows<Dt_OutStockLockInfo>();
            Assert.Equal(("PH1", "PH2"), (lockInfos.Single(x => x.OrderDetailId == first).PalletCode, lockInfos.Single(x => x.OrderDetailId == second).PalletCode));
            Assert.Equal(new[] { "PH1", "PH2" }, _server.Rows<Dt_Task>().Select(x => x.PalletCode).OrderBy(x => x));
        }

        [Fact]
        public void RefusalsOfTheRelocationCheck_ReachTheCaller_AndNothingIsKept()
        {
            // First case: P6 (MAT) is in L1-2 behind a Locked L1-1.
            Pair(1, LocationStatusEnum.Locked, LocationStatusEnum.InStock);
            Stock("P6", "L1-2", StockStatusEmun.InComplete, ("MAT", 6));
            // With this task, DepthTask is true for L1-2: it finds the partner L1-1 and this task
            // targeting it.
            _server.Add(new Dt_Task { TaskNum = 1, TaskType = (int)TaskTypeEnum.Inbound, SourceAddress = "IN1", TargetAddress = "L1-1" });
            // Second case: P7 (MAT2) in L3-2 is walled in by P3. Third case: E4, a stock without
            // details in L4-2, is walled in by P8. No pair is free, so both relocations fail.
            Pair(3, LocationStatusEnum.InStock, LocationStatusEnum.InStock);
            Stock("P3", "L3-1", StockStatusEmun.InComplete, ("OTHER", 1));
            Stock("P7", "L3-2", StockStatusEmun.InComplete, ("MAT2", 6));
            _server.Add(Location("L4-1", 4, 1, (int)LocationStatusEnum.InStock), Location("L4-2", 4, 2, (int)StatusEnum.Free));
            Stock("P8", "L4-1", StockStatusEmun.InComplete, ("OTHER", 1));
            Stock("E4", "L4-2", StockStatusEmun.InComplete);

            Assert.Equal("货位被锁定不可出库", Message("GenerateOutboundTasks", new[] { OrderDetail("MAT", 6) }));
            Assert.Equal("生成移库任务失败", Message("GenerateOutboundTasks", new[] { OrderDetail("MAT2", 6) }));
            Assert.Equal("生成移库任务失败", Message("PalletOutboundTask?roadwayNo=R1&endStation=IN1"));

            // The six locations sorted by code are L1-1, L1-2, L3-1, L3-2, L4-1 and L4-2. Each
            // number is the status that row was seeded with: Locked, four InStock, then
            // StatusEnum.Free. Together with the checks below, this shows that a refused request
            // kept no change and sent no ReceiveTask.
            Assert.Equal(new[] { 1, 2, 2, 2, 2, 12 }, _server.Rows<Dt_LocationInfo>().OrderBy(x => x.LocationCode).Select(x => x.LocationStatus));
            Assert.All(_server.Rows<Dt_StockInfo>(), x => Assert.Equal((int)StockStatusEmun.InComplete, x.StockStatus));
            Assert.All(_server.Rows<Dt_OutboundOrderDetail>(), x => Assert.Equal((int)OrderDetailStatusEnum.New, x.OrderDetailStatus));
            Assert.Empty(_server.Rows<Dt_OutStockLockInfo>());
            Assert.Single(_server.Rows<Dt_Task>());
            Assert.DoesNotContain(_server.StandInLines, x => x.Contains("ReceiveTask"));
        }

        /// <summary>
        /// Runs twice. Completing the relocation moves E1 to L2-2, and cancelling it leaves E1 in
        /// L1-1. Either way, E1's location ends as StatusEnum.Free, the empty-pallet state, and not
        /// InStock.
        /// </summary>
        [Theory]
        [InlineData("RelocationTaskCompleted", "L2-2")]
        [InlineData("RelocationTaskCancel", "L1-1")]
        public void ARelocatedEmptyPallet_StaysAnEmptyPalletInTheStore(string job, string locationCode)
        {
            Pair(1, back: LocationStatusEnum.InStock, frontStatus: (int)StatusEnum.Free);
            Pair(2);
            Stock("E1", "L1-1", StockStatusEmun.InComplete);
            Stock("P2", "L1-2", StockStatusEmun.InComplete, ("MAT", 6));
            Ok("GenerateOutboundTasks", new[] { OrderDetail("MAT", 6) });

            Assert.True(Ok(job, Task(TaskTypeEnum.Reshelving)));

            Assert.Equal((int)StatusEnum.Free, LocationStatus(locationCode));
        }
    }
}
