/*
 * Repositories over SqlSugar. TaskRepository hands out task numbers from Dt_Sequence, and
 * Task_HtyRepository inserts history rows. StockInfoRepository loads pallets together with their
 * details through WithDetails, which runs one detail query per pallet.
 */
using DORDEBEX_Common;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_ITaskInfoRepository;
using DORDEBEX_IStockRepository;
using DORDEBEX_Model.Models;
using SqlSugar;

namespace RenmeVia
{
    public class TaskRepository : RepositoryBase<Dt_Task>, ITaskRepository
    {
        public TaskRepository(ISqlSugarClient db) : base(db)
        {
        }

        /// <summary>
        /// 获取序列的下一个号, kept in Dt_Sequence; the first number of a sequence is 1.
        /// </summary>
        public int GetTaskNum(string sequenceName)
        {
            // A single statement: a new name is inserted with 1, an existing one is raised by 1,
            // and RETURNING gives the stored value. Example: the first call returns 1 and the next
            // returns 2.
            return Db.Ado.GetInt("INSERT INTO Dt_Sequence (SeqName, Value) VALUES (@name, 1) ON CONFLICT (SeqName) DO UPDATE SET Value = Value + 1 RETURNING Value", new SugarParameter("@name", sequenceName));
        }
    }

    public class Task_HtyRepository : RepositoryBase<Dt_Task_Hty>, ITask_HtyRepository
    {
        public Task_HtyRepository(ISqlSugarClient db) : base(db)
        {
        }

        public bool InsertTask(Dt_Task_Hty task)
        {
            // True when AddData reports more than zero.
            return AddData(task) > 0;
        }
    }

    public class StockInfoRepository : RepositoryBase<Dt_StockInfo>, IStockInfoRepository
    {
        public StockInfoRepository(ISqlSugarClient db) : base(db)
        {
        }

        public Dt_StockInfo GetStockInfo(string palletCode)
        {
            // A missing pallet passes through WithDetails as null.
            return WithDetails(QueryFirst(x => x.PalletCode == palletCode));
        }

        /// <summary>
        /// 空托盘: a stored pallet without details on an empty-pallet location of the roadway
        /// </summary>
        public Dt_StockInfo GetPalletStockInfo(string roadwayNo)
        {
            // Locations in StatusEnum.Free, the status that RelocationFree gives a location whose
            // pallet is empty.
            List<string> locationCodes = Db.Queryable<Dt_LocationInfo>().Where(x => x.RoadwayNo == roadwayNo && x.LocationStatus == (int)StatusEnum.Free).Select(x => x.LocationCode).ToList();
            // Loads each InComplete pallet on those locations with its details, stopping at the
            // first pallet that has none.
            return QueryData(x => locationCodes.Contains(x.LocationCode) && x.StockStatus == (int)StockStatusEmun.InComplete)
                .Select(WithDetails).FirstOrDefault(x => x.Details.Count == 0);
        }

        Dt_StockInfo WithDetails(Dt_StockInfo stockInfo)
        {
            if (stockInfo != null)
            {
                stockInfo.Details = Db.Queryable<Dt_StockInfoDetail>().Where(x => x.StockId == stockInfo.Id).ToList();
            }
            return stockInfo;
        }

        public List<Dt_StockInfo> GetStockInfosByPalletCodes(List<string> palletCodes)
        {
            // Details is not loaded here.
            return QueryData(x => palletCodes.Contains(x.PalletCode));
        }
    }
}
