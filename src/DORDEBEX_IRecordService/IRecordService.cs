/*
 * Contracts for recording changes to location status and stock quantity.
 */
using DORDEBEX_Common;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IRecordService
{
    public interface IRecordService
    {
        ILocationStatusChangeRecordSetvice LocationStatusChangeRecordSetvice { get; }
        IStockQuantityChangeRecordService StockQuantityChangeRecordService { get; }
    }

    public interface ILocationStatusChangeRecordSetvice : IService<Dt_LocationStatusChangeRecord>
    {
        /// <summary>
        /// Takes the previous status as its own int argument, together with the order number and
        /// task number.
        /// </summary>
        void AddLocationStatusChangeRecord(Dt_LocationInfo locationInfo, int lastStatus, int changeType, string orderNo, int taskNum);
    }

    public interface IStockQuantityChangeRecordService : IService<Dt_StockQuantityChangeRecord>
    {
        /// <summary>
        /// For example, beforeQuantity 10 and afterQuantity 4 with StockChangeType.Outbound for six
        /// units taken out under one task number.
        /// </summary>
        void AddStockChangeRecord(Dt_StockInfo stockInfo, List<Dt_StockInfoDetail> stockInfoDetails, decimal beforeQuantity, decimal afterQuantity, StockChangeType changeType, int taskNum);
    }
}
