namespace DORDEBEX_IInboundService
{
    /// <summary>
    /// 入库单服务; TaskService takes it in and calls nothing on it.
    /// </summary>
    public interface IInboundService
    {
    }
}
