/*
 * Status codes stored as integers on locations, tasks, orders and stock. Task families sit in
 * separate number ranges: 1–8 for AGV task states, the 100s for inbound and relocation tasks and
 * the 200s for outbound tasks and orders. A status value alone therefore shows its family; for
 * example, 102 is an inbound Complete and 203 an outbound one.
 */
namespace DORDEBEX_Common
{
    /// <summary>
    /// 货位/缓存点状态
    /// </summary>
    public enum LocationStatusEnum
    {
        Free = 0,
        Locked = 1,
        InStock = 2
    }

    /// <summary>
    /// 空托盘货位状态: locked for an empty-pallet inbound, and an empty pallet stored.
    /// </summary>
    public enum StatusEnum
    {
        Lock = 11,
        Free = 12
    }

    public enum AGVTaskStatusEnum
    {
        任务新建 = 1,
        任务下发 = 2,
        任务执行中 = 3,
        任务交付 = 4,
        任务完成 = 5,
        任务取消 = 6,
        人工完成 = 7,
        人工取消 = 8
    }

    public enum InTaskStatusEnum
    {
        InBoundWaiting = 100,
        Wait = 101,
        Complete = 102,
        Cancel = 103,
        /// <summary>
        /// Relocation states share the inbound range, starting at 110.
        /// </summary>
        RelocationNew = 110,
        Waitreshel = 111,
        RelocationFinish = 112,
        Recovery = 113
    }

    public enum OutTaskStatusEnum
    {
        OutNew = 200,
        下发未上报 = 201,
        Executing = 202,
        Complete = 203,
        Cancel = 204
    }

    /// <summary>
    /// 出库单状态; New equals OutTaskStatusEnum.OutNew, as OutboundTask counts tasks by it.
    /// </summary>
    public enum OutboundStatusEnum
    {
        New = 200,
        Executing = 202,
        Finished = 203
    }

    public enum OrderDetailStatusEnum
    {
        New = 0,
        Finished = 1
    }

    public enum OutStockStatus
    {
        Wait = 1
    }

    public enum StockStatusEmun
    {
        /// <summary>
        /// Stock states run from 0 to 5 and are a separate scale from location states.
        /// </summary>
        New = 0,
        InBound = 1,
        InComplete = 2,
        OutComplete = 3,
        PalletOutbound = 4,
        RelocationOutbound = 5
    }

    public enum StockChangeType
    {
        Inbound = 1,
        Outbound = 2
    }

    public enum PrintEnum
    {
        已打印 = 1
    }
}
