/*
 * SqlSugar entities for the warehouse layout: areas, routes between areas, cache points, roadways
 * and storage locations, plus a log row for each location status change. Each class maps to the
 * table named in its SugarTable attribute and has an identity Id key. Program initializes these
 * tables at startup from that attribute. The services link these tables by code strings and
 * integer status values.
 */
using DORDEBEX_Core.DB.Models;
using SqlSugar;

namespace DORDEBEX_Model.Models
{
    /// <summary>
    /// 区域
    /// </summary>
    [SugarTable("Dt_AreaInfo")]
    public class Dt_AreaInfo : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string AreaCode { get; set; }
    }

    /// <summary>
    /// 区域路由
    /// </summary>
    [SugarTable("Dt_AreaRouter")]
    public class Dt_AreaRouter : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string StartArea { get; set; }
        public string NextArea { get; set; }
    }

    /// <summary>
    /// 缓存点; Remark holds the pallet code or the row order number.
    /// </summary>
    [SugarTable("Dt_CachePoint")]
    public class Dt_CachePoint : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// Matched by the cache point services when they pick a free or a loaded point within one
        /// area.
        /// </summary>
        public int AreaId { get; set; }
        public string PointCode { get; set; }
        public string PointName { get; set; }
        /// <summary>
        /// Compared against LocationStatusEnum.Free and LocationStatusEnum.InStock cast to int.
        /// </summary>
        public int PointStatus { get; set; }
        public string Materialtype { get; set; }
        public int Depth { get; set; }
    }

    /// <summary>
    /// 巷道
    /// </summary>
    [SugarTable("Dt_RoadwayInfo")]
    public class Dt_RoadwayInfo : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string RoadwayNo { get; set; }
        /// <summary>
        /// AssignLocation by station looks up the roadway whose in-station equals the given station
        /// code.
        /// </summary>
        public string InStationCode { get; set; }
        public string OutStationCode { get; set; }
    }

    /// <summary>
    /// 货位; a depth-2 location is reached through the depth-1 location of the same roadway, row, column and layer.
    /// </summary>
    [SugarTable("Dt_LocationInfo")]
    public class Dt_LocationInfo : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string LocationCode { get; set; }
        public string RoadwayNo { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public int Layer { get; set; }
        /// <summary>
        /// Either 1 or 2; AssignLocation tries depth 2 first, and isDepth only looks for a front
        /// location when this is 2.
        /// </summary>
        public int Depth { get; set; }
        /// <summary>
        /// Holds LocationStatusEnum values as int, or StatusEnum.Free for a location whose pallet
        /// is empty after a relocation.
        /// </summary>
        public int LocationStatus { get; set; }
    }

    /// <summary>
    /// 货位状态变动记录
    /// </summary>
    [SugarTable("Dt_LocationStatusChangeRecord")]
    public class Dt_LocationStatusChangeRecord : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public int LocationId { get; set; }
        public string LocationCode { get; set; }
        /// <summary>
        /// ChangeStatus stores the status it read before overwriting the location, and AfterStatus
        /// holds the new one.
        /// </summary>
        public int BeforeStatus { get; set; }
        public int AfterStatus { get; set; }
        public int ChangeType { get; set; }
        public string OrderNo { get; set; }
        public int TaskNum { get; set; }
    }
}
