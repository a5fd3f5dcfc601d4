/*
 * Outbound order services; OutboundService bundles three of them for injection.
 * OutboundOrderDetailService reserves stock for an order line in two steps. AssignStockOutbound
 * works only in memory: it raises detail OutboundQuantity and the line's LockQuantity and builds
 * lock rows and a location list. LockOutboundStockDataUpdate then writes all of that and matches
 * task numbers by pallet code. The service is registered scoped, so pallets given out by earlier
 * calls in the same scope are kept out of later automatic assignments.
 */
using DORDEBEX_Common;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_DTO.Stock;
using DORDEBEX_IOutboundService;
using DORDEBEX_IStockRepository;
using DORDEBEX_Model.Models;

namespace RenmeVia
{
    public class OutboundService : IOutboundService
    {
        public OutboundService(IOutboundOrderService outboundOrderService, IOutboundOrderDetailService outboundOrderDetailService, IOutboundStockLockInfoService outboundStockLockInfoService)
        {
            OutboundOrderService = outboundOrderService;
            OutboundOrderDetailService = outboundOrderDetailService;
            OutboundStockLockInfoService = outboundStockLockInfoService;
        }

        public IOutboundOrderService OutboundOrderService { get; }
        public IOutboundOrderDetailService OutboundOrderDetailService { get; }
        public IOutboundStockLockInfoService OutboundStockLockInfoService { get; }
    }

    public class OutboundOrderService : ServiceBase<Dt_OutboundOrder, IRepository<Dt_OutboundOrder>>, IOutboundOrderService
    {
        public OutboundOrderService(IRepository<Dt_OutboundOrder> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_OutboundOrder> Repository => BaseDal;
    }

    public class OutboundStockLockInfoService : ServiceBase<Dt_OutStockLockInfo, IRepository<Dt_OutStockLockInfo>>, IOutboundStockLockInfoService
    {
        public OutboundStockLockInfoService(IRepository<Dt_OutStockLockInfo> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_OutStockLockInfo> Repository => BaseDal;

        public List<Dt_OutStockLockInfo> GetByOrderDetailId(int orderDetailId)
        {
            // Returns the lock rows of one order line, across all pallets.
            return BaseDal.QueryData(x => x.OrderDetailId == orderDetailId);
        }
    }

    public class OutboundOrderDetailService : ServiceBase<Dt_OutboundOrderDetail, IRepository<Dt_OutboundOrderDetail>>, IOutboundOrderDetailService
    {
        readonly IStockInfoRepository _stockInfoRepository;
        readonly IRepository<Dt_StockInfoDetail> _stockInfoDetailRepository;
        readonly IRepository<Dt_LocationInfo> _locationInfoRepository;
        readonly IRepository<Dt_OutStockLockInfo> _outStockLockInfoRepository;
        // The pallets given out in this request and not yet saved: a later detail of the same batch does not get them.
        readonly List<int> _assignedStockIds = new List<int>();

        public OutboundOrderDetailService(IRepository<Dt_OutboundOrderDetail> BaseDal, IStockInfoRepository stockInfoRepository, IRepository<Dt_StockInfoDetail> stockInfoDetailRepository, IRepository<Dt_LocationInfo> locationInfoRepository, IRepository<Dt_OutStockLockInfo> outStockLockInfoRepository) : base(BaseDal)
        {
            _stockInfoRepository = stockInfoRepository;
            _stockInfoDetailRepository = stockInfoDetailRepository;
            _locationInfoRepository = locationInfoRepository;
            _outStockLockInfoRepository = outStockLockInfoRepository;
        }

        public IRepository<Dt_OutboundOrderDetail> Repository => BaseDal;

        /// <summary>
        /// 库存分配: the selected pallets, or with no selection the stored pallets holding the material,
        /// oldest first, until the open quantity is covered. Nothing is saved here.
        /// </summary>
        public (List<Dt_StockInfo> stockInfos, Dt_OutboundOrderDetail outboundOrderDetails, List<Dt_OutStockLockInfo> outStockLockInfos, List<Dt_LocationInfo> locationInfos) AssignStockOutbound(Dt_OutboundOrderDetail outboundOrderDetail, List<StockSelectViewDTO> stockSelectViews)
        {
            // Selected pallets are reloaded with their details and capped at their
            // UseableQuantity. With an empty selection, each stored pallet of the material is a
            // candidate, with decimal.MaxValue as its cap.
            List<(Dt_StockInfo stockInfo, decimal quantity)> candidates = stockSelectViews.Count > 0
                ? stockSelectViews.Select(x => (_stockInfoRepository.GetStockInfo(x.PalletCode), x.UseableQuantity)).ToList()
                : GetStoredStock(outboundOrderDetail.MaterielCode).Select(x => (x, decimal.MaxValue)).ToList();

            // What the line still needs; each take below lowers it, and once it reaches 0 every
            // later take is 0.
            decimal openQuantity = outboundOrderDetail.OrderQuantity - outboundOrderDetail.LockQuantity;
            List<Dt_StockInfo> stockInfos = new List<Dt_StockInfo>();
            List<Dt_OutStockLockInfo> outStockLockInfos = new List<Dt_OutStockLockInfo>();
            List<Dt_LocationInfo> locationInfos = new List<Dt_LocationInfo>();
            foreach ((Dt_StockInfo stockInfo, decimal quantity) in candidates)
            {
                if (stockInfo == null)
                {
                    // Thrown when a selected pallet code finds no stock; reservations that earlier
                    // candidates made in memory stay in place.
                    throw new Exception("未找到库存信息!");
                }
                decimal assignQuantity = 0;
                foreach (Dt_StockInfoDetail detail in stockInfo.Details.Where(x => x.MaterielCode == outboundOrderDetail.MaterielCode))
                {
                    // The smallest of three amounts: the detail's free quantity, the line's open
                    // quantity, and what is left of this pallet's cap. Example: with 6 open and no
                    // cap, a detail holding 5 with 1 already out gives 4. The next pallet's 10
                    // free then gives 2, leaving 0 open.
                    decimal take = Math.Min(Math.Min(detail.StockQuantity - detail.OutboundQuantity, openQuantity), quantity - assignQuantity);
                    if (take > 0)
                    {
                        detail.OutboundQuantity += take;
                        assignQuantity += take;
                        openQuantity -= take;
                    }
                }
                // A pallet that gave nothing is left out of every returned list, so the lists stay
                // in step: one stock, one location and one lock row for each used pallet.
                if (assignQuantity > 0)
                {
                    // Keeps this pallet out of GetStoredStock for later lines in the same scope.
                    _assignedStockIds.Add(stockInfo.Id);
                    stockInfos.Add(stockInfo);
                    locationInfos.Add(_locationInfoRepository.QueryFirst(x => x.LocationCode == stockInfo.LocationCode));
                    outStockLockInfos.Add(new Dt_OutStockLockInfo
                    {
                        OrderDetailId = outboundOrderDetail.Id,
                        StockId = stockInfo.Id,
                        PalletCode = stockInfo.PalletCode,
                        LocationCode = stockInfo.LocationCode,
                        MaterielCode = outboundOrderDetail.MaterielCode,
                        AssignQuantity = assignQuantity
                    });
                }
            }
            // Rises only by what was assigned; if stock runs short the line stays partly open,
            // e.g. 10 ordered with 7 found leaves 3 open.
            outboundOrderDetail.LockQuantity += outStockLockInfos.Sum(x => x.AssignQuantity);
            return (stockInfos, outboundOrderDetail, outStockLockInfos, locationInfos);
        }

        /// <summary>
        /// 库存、单据和货位更新: stock details locked for outbound, lock infos with their pallet's task number,
        /// locations set to the given status, and the order details.
        /// </summary>
        public WebResponseContent LockOutboundStockDataUpdate(List<Dt_StockInfo> stockInfos, List<Dt_OutboundOrderDetail> outboundOrderDetails, List<Dt_OutStockLockInfo> outStockLockInfos, List<Dt_LocationInfo> locationInfos, LocationStatusEnum locationStatus, List<Dt_Task> tasks)
        {
            try
            {
                // Writes every detail of each used pallet, including details of other materials
                // that this assignment did not change.
                stockInfos.ForEach(x => _stockInfoDetailRepository.UpdateData(x.Details));
                // Has to run before AddData so the inserted rows carry the task number.
                outStockLockInfos.ForEach(x => x.TaskNum = tasks.FirstOrDefault(t => t.PalletCode == x.PalletCode)?.TaskNum ?? 0);
                _outStockLockInfoRepository.AddData(outStockLockInfos);
                locationInfos.ForEach(x => x.LocationStatus = (int)locationStatus);
                _locationInfoRepository.UpdateData(locationInfos);
                BaseDal.UpdateData(outboundOrderDetails);
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                // A failure in any step comes back as an error response that carries the exception
                // message, instead of being thrown.
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }

        List<Dt_StockInfo> GetStoredStock(string materielCode)
        {
            // A pallet qualifies when one of its details of this material still has free quantity;
            // this list holds those details' stock ids.
            List<int> stockIds = _stockInfoDetailRepository.QueryData(x => x.MaterielCode == materielCode).Where(x => x.StockQuantity > x.OutboundQuantity).Select(x => x.StockId).ToList();
            List<string> locationCodes = _locationInfoRepository.QueryData(x => x.LocationStatus == (int)LocationStatusEnum.InStock).Select(x => x.LocationCode).ToList();
            // A pallet must also have StockStatusEmun.InComplete, sit on an InStock location, and
            // not have been given out earlier in this scope. The oldest CreateDate comes first,
            // and each pallet is reloaded by pallet code with its details, one lookup per pallet.
            return _stockInfoRepository.QueryData(x => stockIds.Contains(x.Id) && x.StockStatus == (int)StockStatusEmun.InComplete && locationCodes.Contains(x.LocationCode) && !_assignedStockIds.Contains(x.Id))
                .OrderBy(x => x.CreateDate).Select(x => _stockInfoRepository.GetStockInfo(x.PalletCode)).ToList();
        }
    }
}
