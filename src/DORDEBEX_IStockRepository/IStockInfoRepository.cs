/*
 * Stock lookups beyond the generic repository: by pallet, by roadway for an empty pallet, and by a
 * list of pallet codes.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IStockRepository
{
    public interface IStockInfoRepository : IRepository<Dt_StockInfo>
    {
        /// <summary>
        /// 托盘库存, with its details
        /// </summary>
        Dt_StockInfo GetStockInfo(string palletCode);

        /// <summary>
        /// 巷道内一个已存放的空托盘
        /// </summary>
        Dt_StockInfo GetPalletStockInfo(string roadwayNo);

        List<Dt_StockInfo> GetStockInfosByPalletCodes(List<string> palletCodes);
    }
}
