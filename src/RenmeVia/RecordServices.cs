/*
 * Change log services; RecordService bundles the two for injection.
 * LocationStatusChangeRecordSetvice writes one row per location status change, and
 * StockQuantityChangeRecordService writes one row per pallet detail. Both stamp each row with the
 * current user name, or with System when App.User has no positive UserId.
 */
using DORDEBEX_Common;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_IRecordService;
using DORDEBEX_Model.Models;

namespace RenmeVia
{
    public class RecordService : IRecordService
    {
        public RecordService(ILocationStatusChangeRecordSetvice locationStatusChangeRecordSetvice, IStockQuantityChangeRecordService stockQuantityChangeRecordService)
        {
            LocationStatusChangeRecordSetvice = locationStatusChangeRecordSetvice;
            StockQuantityChangeRecordService = stockQuantityChangeRecordService;
        }

        public ILocationStatusChangeRecordSetvice LocationStatusChangeRecordSetvice { get; }
        public IStockQuantityChangeRecordService StockQuantityChangeRecordService { get; }
    }

    public class LocationStatusChangeRecordSetvice : ServiceBase<Dt_LocationStatusChangeRecord, IRepository<Dt_LocationStatusChangeRecord>>, ILocationStatusChangeRecordSetvice
    {
        public LocationStatusChangeRecordSetvice(IRepository<Dt_LocationStatusChangeRecord> BaseDal) : base(BaseDal)
        {
        }

        /// <summary>
        /// 货位状态变动记录: from lastStatus to the location's status now
        /// </summary>
        public void AddLocationStatusChangeRecord(Dt_LocationInfo locationInfo, int lastStatus, int changeType, string orderNo, int taskNum)
        {
            // AfterStatus is read from the location, so a caller sets the new status before
            // calling, as ChangeStatus does. LocationId and LocationCode also come from that same
            // object.
            BaseDal.AddData(new Dt_LocationStatusChangeRecord
            {
                LocationId = locationInfo.Id,
                LocationCode = locationInfo.LocationCode,
                BeforeStatus = lastStatus,
                AfterStatus = locationInfo.LocationStatus,
                ChangeType = changeType,
                OrderNo = orderNo,
                TaskNum = taskNum,
                Creater = App.User.UserId > 0 ? App.User.UserName : "System"
            });
        }
    }

    public class StockQuantityChangeRecordService : ServiceBase<Dt_StockQuantityChangeRecord, IRepository<Dt_StockQuantityChangeRecord>>, IStockQuantityChangeRecordService
    {
        public StockQuantityChangeRecordService(IRepository<Dt_StockQuantityChangeRecord> BaseDal) : base(BaseDal)
        {
        }

        /// <summary>
        /// 库存变动记录: one row for each detail of the pallet
        /// </summary>
        public void AddStockChangeRecord(Dt_StockInfo stockInfo, List<Dt_StockInfoDetail> stockInfoDetails, decimal beforeQuantity, decimal afterQuantity, StockChangeType changeType, int taskNum)
        {
            // Each row takes the detail's own StockQuantity as ChangeQuantity but shares the
            // pallet-level before and after values. Example: details of 3 and 5 with before 8 and
            // after 0 give two rows, 3 and 5, both going from 8 to 0.
            BaseDal.AddData(stockInfoDetails.Select(x => new Dt_StockQuantityChangeRecord
            {
                StockId = stockInfo.Id,
                PalletCode = stockInfo.PalletCode,
                MaterielCode = x.MaterielCode,
                OrderNo = x.OrderNo,
                ChangeQuantity = x.StockQuantity,
                BeforeQuantity = beforeQuantity,
                AfterQuantity = afterQuantity,
                ChangeType = (int)changeType,
                TaskNum = taskNum,
                Creater = App.User.UserId > 0 ? App.User.UserName : "System"
            }).ToList());
        }
    }
}
