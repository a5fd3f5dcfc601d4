/*
 * Contracts for the basic-data services. IBasicService gathers six services, one per property, and
 * each service offers the add and update of IService plus its repository for direct queries.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Model.Models;

namespace DORDEBEX_IBasicService
{
    public interface IBasicService
    {
        ICachePointService CachePointService { get; }
        IAreaRouterService AreaRouterService { get; }
        IAreaInfoService AreaInfoService { get; }
        IEquipmentService EquipmentService { get; }
        ILocationInfoService LocationInfoService { get; }
        IRoadwayInfoService RoadwayInfoService { get; }
    }

    public interface ICachePointService : IService<Dt_CachePoint>
    {
        IRepository<Dt_CachePoint> Repository { get; }
        /// <summary>
        /// Both take an area id and return one cache point.
        /// </summary>
        Dt_CachePoint AssignCachePoint(int areaId);
        Dt_CachePoint GetIbStockCachePoint(int areaId);
    }

    public interface IAreaRouterService : IService<Dt_AreaRouter>
    {
        IRepository<Dt_AreaRouter> Repository { get; }
    }

    public interface IAreaInfoService : IService<Dt_AreaInfo>
    {
        IRepository<Dt_AreaInfo> Repository { get; }
    }

    public interface IEquipmentService : IService<Dt_Equipment>
    {
        IRepository<Dt_Equipment> Repository { get; }
    }

    public interface IRoadwayInfoService : IService<Dt_RoadwayInfo>
    {
        IRepository<Dt_RoadwayInfo> Repository { get; }
    }

    public interface ILocationInfoService : IService<Dt_LocationInfo>
    {
        IRepository<Dt_LocationInfo> Repository { get; }
        /// <summary>
        /// Two overloads: one by station code and task type, the other by roadway number, matching
        /// the arguments that GenerateInboundTask and PalletOutboundTask receive.
        /// </summary>
        Dt_LocationInfo AssignLocation(string stationCode, int taskType);
        Dt_LocationInfo AssignLocation(string roadwayNo);
        Dt_LocationInfo isDepth(Dt_LocationInfo location);
        /// <summary>
        /// Lock and free take the task number and an int change type; updateLocation defaults to
        /// false.
        /// </summary>
        void UpdateLocationLock(Dt_LocationInfo location, int taskNum, int changeType, bool updateLocation = false);
        void UpdateLocationFree(Dt_LocationInfo location, int taskNum, int changeType, bool updateLocation = false);
        /// <summary>
        /// Relocation locks a source and a target location under one task number, but frees with a
        /// single location.
        /// </summary>
        void RelocationLock(Dt_LocationInfo location, Dt_LocationInfo targetLocation, int taskNum);
        void RelocationFree(Dt_LocationInfo location, int taskNum);
    }
}
