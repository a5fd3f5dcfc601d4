/*
 * Groups the stock header and detail services; StockInfoService exposes the specialized
 * IStockInfoRepository, while the detail service has only the generic one.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_IStockRepository;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IStockService
{
    public interface IStockService
    {
        IStockInfoService StockInfoService { get; }
        IStockInfoDetailService StockInfoDetailService { get; }
    }

    public interface IStockInfoService : IService<Dt_StockInfo>
    {
        IStockInfoRepository Repository { get; }
    }

    public interface IStockInfoDetailService : IService<Dt_StockInfoDetail>
    {
        IRepository<Dt_StockInfoDetail> Repository { get; }
    }
}
