/*
 * Task type codes grouped by hundreds (inbound, outbound, reshelving), and whether an operation
 * ran automatically or by hand.
 */
namespace DORDEBEX_Core.Enums
{
    public enum TaskTypeEnum
    {
        人工任务 = 1,
        Inbound = 100,
        PalletInbound = 101,
        Outbound = 200,
        PalletOutbound = 201,
        Reshelving = 300
    }

    public enum OperateType
    {
        自动 = 1,
        手动 = 2
    }
}
