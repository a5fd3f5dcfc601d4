/*
 * StockService only holds the stock-info and stock-detail services it is built with and exposes
 * them as read-only properties. Each of those two services passes its repository to ServiceBase
 * and returns the same object through Repository, typed as IStockInfoRepository or as the generic
 * detail repository. InboundService adds nothing to IInboundService.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_IInboundService;
using DORDEBEX_IStockRepository;
using DORDEBEX_IStockService;
using DORDEBEX_Model.Models;

namespace RenmeVia
{
    public class StockService : IStockService
    {
        public StockService(IStockInfoService stockInfoService, IStockInfoDetailService stockInfoDetailService)
        {
            StockInfoService = stockInfoService;
            StockInfoDetailService = stockInfoDetailService;
        }

        public IStockInfoService StockInfoService { get; }
        public IStockInfoDetailService StockInfoDetailService { get; }
    }

    public class StockInfoService : ServiceBase<Dt_StockInfo, IStockInfoRepository>, IStockInfoService
    {
        public StockInfoService(IStockInfoRepository BaseDal) : base(BaseDal)
        {
        }

        public IStockInfoRepository Repository => BaseDal;
    }

    public class StockInfoDetailService : ServiceBase<Dt_StockInfoDetail, IRepository<Dt_StockInfoDetail>>, IStockInfoDetailService
    {
        public StockInfoDetailService(IRepository<Dt_StockInfoDetail> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_StockInfoDetail> Repository => BaseDal;
    }

    public class InboundService : IInboundService
    {
    }
}
