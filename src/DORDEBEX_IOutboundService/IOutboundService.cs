/*
 * Contracts for outbound orders, their details and stock locks; IOutboundService groups the three
 * services.
 */
using DORDEBEX_Common;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_DTO.Stock;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IOutboundService
{
    public interface IOutboundService
    {
        IOutboundOrderService OutboundOrderService { get; }
        IOutboundOrderDetailService OutboundOrderDetailService { get; }
        IOutboundStockLockInfoService OutboundStockLockInfoService { get; }
    }

    public interface IOutboundOrderService : IService<Dt_OutboundOrder>
    {
        IRepository<Dt_OutboundOrder> Repository { get; }
    }

    public interface IOutboundOrderDetailService : IService<Dt_OutboundOrderDetail>
    {
        IRepository<Dt_OutboundOrderDetail> Repository { get; }

        (List<Dt_StockInfo> stockInfos, Dt_OutboundOrderDetail outboundOrderDetails, List<Dt_OutStockLockInfo> outStockLockInfos, List<Dt_LocationInfo> locationInfos) AssignStockOutbound(Dt_OutboundOrderDetail outboundOrderDetail, List<StockSelectViewDTO> stockSelectViews);

        /// <summary>
        /// Takes the target location status and the created tasks alongside the stock, details,
        /// locks and locations, all in one call.
        /// </summary>
        WebResponseContent LockOutboundStockDataUpdate(List<Dt_StockInfo> stockInfos, List<Dt_OutboundOrderDetail> outboundOrderDetails, List<Dt_OutStockLockInfo> outStockLockInfos, List<Dt_LocationInfo> locationInfos, LocationStatusEnum locationStatus, List<Dt_Task> tasks);
    }

    public interface IOutboundStockLockInfoService : IService<Dt_OutStockLockInfo>
    {
        IRepository<Dt_OutStockLockInfo> Repository { get; }
        List<Dt_OutStockLockInfo> GetByOrderDetailId(int orderDetailId);
    }
}
