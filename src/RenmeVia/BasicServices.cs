/*
 * Services for the warehouse layout. BasicService only bundles the layout services for injection,
 * and each entity service wraps a repository through ServiceBase and exposes it as Repository.
 * LocationInfoService carries the double-deep rules: a depth-2 location is usable only while the
 * depth-1 location in front of it is Free. Locking or releasing a depth-2 location moves that
 * front location between Free and Locked. Each status change in LocationInfoService goes through
 * ChangeStatus, which saves the location and then writes a change record.
 */
using DORDEBEX_Common;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_IBasicService;
using DORDEBEX_IRecordService;
using DORDEBEX_IStockRepository;
using DORDEBEX_Model.Models;

namespace RenmeVia
{
    public class BasicService : IBasicService
    {
        public BasicService(ICachePointService cachePointService, IAreaRouterService areaRouterService, IAreaInfoService areaInfoService, IEquipmentService equipmentService, ILocationInfoService locationInfoService, IRoadwayInfoService roadwayInfoService)
        {
            CachePointService = cachePointService;
            AreaRouterService = areaRouterService;
            AreaInfoService = areaInfoService;
            EquipmentService = equipmentService;
            LocationInfoService = locationInfoService;
            RoadwayInfoService = roadwayInfoService;
        }

        public ICachePointService CachePointService { get; }
        public IAreaRouterService AreaRouterService { get; }
        public IAreaInfoService AreaInfoService { get; }
        public IEquipmentService EquipmentService { get; }
        public ILocationInfoService LocationInfoService { get; }
        public IRoadwayInfoService RoadwayInfoService { get; }
    }

    public class CachePointService : ServiceBase<Dt_CachePoint, IRepository<Dt_CachePoint>>, ICachePointService
    {
        public CachePointService(IRepository<Dt_CachePoint> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_CachePoint> Repository => BaseDal;

        /// <summary>
        /// 分配区域内空闲缓存点
        /// </summary>
        public Dt_CachePoint AssignCachePoint(int areaId)
        {
            // Returns the first Free point of the area; the point's status is not changed here.
            return BaseDal.QueryFirst(x => x.AreaId == areaId && x.PointStatus == (int)LocationStatusEnum.Free);
        }

        /// <summary>
        /// 区域内有货缓存点
        /// </summary>
        public Dt_CachePoint GetIbStockCachePoint(int areaId)
        {
            // Same lookup as AssignCachePoint, but for a point that holds goods.
            return BaseDal.QueryFirst(x => x.AreaId == areaId && x.PointStatus == (int)LocationStatusEnum.InStock);
        }
    }

    public class AreaRouterService : ServiceBase<Dt_AreaRouter, IRepository<Dt_AreaRouter>>, IAreaRouterService
    {
        public AreaRouterService(IRepository<Dt_AreaRouter> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_AreaRouter> Repository => BaseDal;
    }

    public class AreaInfoService : ServiceBase<Dt_AreaInfo, IRepository<Dt_AreaInfo>>, IAreaInfoService
    {
        public AreaInfoService(IRepository<Dt_AreaInfo> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_AreaInfo> Repository => BaseDal;
    }

    public class EquipmentService : ServiceBase<Dt_Equipment, IRepository<Dt_Equipment>>, IEquipmentService
    {
        public EquipmentService(IRepository<Dt_Equipment> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_Equipment> Repository => BaseDal;
    }

    public class RoadwayInfoService : ServiceBase<Dt_RoadwayInfo, IRepository<Dt_RoadwayInfo>>, IRoadwayInfoService
    {
        public RoadwayInfoService(IRepository<Dt_RoadwayInfo> BaseDal) : base(BaseDal)
        {
        }

        public IRepository<Dt_RoadwayInfo> Repository => BaseDal;
    }

    public class LocationInfoService : ServiceBase<Dt_LocationInfo, IRepository<Dt_LocationInfo>>, ILocationInfoService
    {
        readonly IRepository<Dt_RoadwayInfo> _roadwayRepository;
        readonly ILocationStatusChangeRecordSetvice _locationStatusChangeRecordSetvice;
        readonly IStockInfoRepository _stockInfoRepository;

        public LocationInfoService(IRepository<Dt_LocationInfo> BaseDal, IRepository<Dt_RoadwayInfo> roadwayRepository, ILocationStatusChangeRecordSetvice locationStatusChangeRecordSetvice, IStockInfoRepository stockInfoRepository) : base(BaseDal)
        {
            _roadwayRepository = roadwayRepository;
            _locationStatusChangeRecordSetvice = locationStatusChangeRecordSetvice;
            _stockInfoRepository = stockInfoRepository;
        }

        public IRepository<Dt_LocationInfo> Repository => BaseDal;

        /// <summary>
        /// 分配货位: a Free location of the roadway whose in-station is the station
        /// </summary>
        public Dt_LocationInfo AssignLocation(string stationCode, int taskType)
        {
            // The first roadway whose in-station is this station decides the roadway; when there
            // is no such roadway, the result is null.
            Dt_RoadwayInfo roadwayInfo = _roadwayRepository.QueryFirst(x => x.InStationCode == stationCode);
            return roadwayInfo == null ? null : AssignLocation(roadwayInfo.RoadwayNo);
        }

        /// <summary>
        /// 分配巷道内货位: depth 2 before depth 1, and depth 2 only while the location in front of it is Free
        /// </summary>
        public Dt_LocationInfo AssignLocation(string roadwayNo)
        {
            // Loads all Free locations of the roadway, then sorts them in memory by Depth
            // descending and then Id, so depth 2 is tried first. FirstOrDefault stops at the first
            // match, so isDepth runs one query per candidate only until a usable one is found. A
            // candidate passes when it has no front location or its front is Free. Example: A at
            // depth 2 with a Locked front, B at depth 2 with a Free front, C at depth 1; A is
            // skipped and B is returned.
            return BaseDal.QueryData(x => x.RoadwayNo == roadwayNo && x.LocationStatus == (int)LocationStatusEnum.Free)
                .OrderByDescending(x => x.Depth).ThenBy(x => x.Id)
                .FirstOrDefault(x => isDepth(x) is not { } front || front.LocationStatus == (int)LocationStatusEnum.Free);
        }

        /// <summary>
        /// 双深位: the depth-1 location in front of a depth-2 location, else null
        /// </summary>
        public Dt_LocationInfo isDepth(Dt_LocationInfo location)
        {
            // Any depth other than 2 has no front location.
            if (location.Depth != 2)
            {
                return null;
            }
            // The front location shares roadway, row, column and layer and has depth 1;
            // AssignLocation treats a null result as no blocker.
            return BaseDal.QueryFirst(x => x.RoadwayNo == location.RoadwayNo && x.Row == location.Row && x.Column == location.Column && x.Layer == location.Layer && x.Depth == 1);
        }

        /// <summary>
        /// 锁定双深位前排货位 for a depth-2 task; with updateLocation the given location is saved too
        /// </summary>
        public void UpdateLocationLock(Dt_LocationInfo location, int taskNum, int changeType, bool updateLocation = false)
        {
            Dt_LocationInfo front = isDepth(location);
            // Only a Free front is locked, so a front that is already Locked or holds stock keeps
            // its status and gets no record.
            if (front != null && front.LocationStatus == (int)LocationStatusEnum.Free)
            {
                ChangeStatus(front, (int)LocationStatusEnum.Locked, changeType, taskNum);
            }
            if (updateLocation)
            {
                // Saved as the caller set it, with no status change record.
                BaseDal.UpdateData(location);
            }
        }

        /// <summary>
        /// 释放双深位前排货位; with updateLocation the given location is saved too
        /// </summary>
        public void UpdateLocationFree(Dt_LocationInfo location, int taskNum, int changeType, bool updateLocation = false)
        {
            Dt_LocationInfo front = isDepth(location);
            // Only a Locked front is freed, so a front that has since received stock keeps its
            // status.
            if (front != null && front.LocationStatus == (int)LocationStatusEnum.Locked)
            {
                ChangeStatus(front, (int)LocationStatusEnum.Free, changeType, taskNum);
            }
            if (updateLocation)
            {
                BaseDal.UpdateData(location);
            }
        }

        /// <summary>
        /// 移库锁定起点和终点
        /// </summary>
        public void RelocationLock(Dt_LocationInfo location, Dt_LocationInfo targetLocation, int taskNum)
        {
            // The source is logged as an outbound change and the target as an inbound change, one
            // record each under the same task number.
            ChangeStatus(location, (int)LocationStatusEnum.Locked, (int)StockChangeType.Outbound, taskNum);
            ChangeStatus(targetLocation, (int)LocationStatusEnum.Locked, (int)StockChangeType.Inbound, taskNum);
        }

        /// <summary>
        /// 移库释放: the location holds the pallet again, an empty pallet (no details) as StatusEnum.Free, else InStock
        /// </summary>
        public void RelocationFree(Dt_LocationInfo location, int taskNum)
        {
            // The pallet is found by this location's code. When no pallet is found, or the pallet
            // has details, the location becomes InStock. StatusEnum.Free is the value
            // GetPalletStockInfo later searches for to find empty pallets.
            Dt_StockInfo stockInfo = _stockInfoRepository.QueryFirst(x => x.LocationCode == location.LocationCode);
            bool emptyPallet = stockInfo != null && _stockInfoRepository.GetStockInfo(stockInfo.PalletCode).Details.Count == 0;
            ChangeStatus(location, emptyPallet ? (int)StatusEnum.Free : (int)LocationStatusEnum.InStock, (int)StockChangeType.Inbound, taskNum);
        }

        void ChangeStatus(Dt_LocationInfo location, int status, int changeType, int taskNum)
        {
            // The old status has to be read before the overwrite, and the record call has to come
            // after it, because the record takes AfterStatus from the location itself.
            int lastStatus = location.LocationStatus;
            location.LocationStatus = status;
            BaseDal.UpdateData(location);
            _locationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(location, lastStatus, changeType, "", taskNum);
        }
    }
}
