/*
 * Stock entities: a pallet at a location with its material details, quantity change records, and
 * _Hty variants that add OperateType and SourceId. The free quantity of a detail is StockQuantity
 * minus OutboundQuantity. Outbound assignment raises OutboundQuantity in memory, and
 * LockOutboundStockDataUpdate saves it.
 */
using DORDEBEX_Core.DB.Models;
using SqlSugar;

namespace DORDEBEX_Model.Models
{
    /// <summary>
    /// 库存 (one pallet)
    /// </summary>
    [SugarTable("Dt_StockInfo")]
    public class Dt_StockInfo : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string PalletCode { get; set; }
        public string LocationCode { get; set; }
        /// <summary>
        /// Automatic outbound assignment only takes pallets whose status is
        /// StockStatusEmun.InComplete.
        /// </summary>
        public int StockStatus { get; set; }
        /// <summary>
        /// Not a column; StockInfoRepository fills it with a second query, and queries that skip
        /// that step leave it unloaded.
        /// </summary>
        [SugarColumn(IsIgnore = true)]
        public List<Dt_StockInfoDetail> Details { get; set; }
    }

    [SugarTable("Dt_StockInfo_Hty")]
    public class Dt_StockInfo_Hty : Dt_StockInfo
    {
        public string OperateType { get; set; }
        public int SourceId { get; set; }
    }

    /// <summary>
    /// 库存明细; OutboundQuantity is the part locked for outbound.
    /// </summary>
    [SugarTable("Dt_StockInfoDetail")]
    public class Dt_StockInfoDetail : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public int StockId { get; set; }
        public string MaterielCode { get; set; }
        public string OrderNo { get; set; }
        /// <summary>
        /// A detail counts as stored stock only while this exceeds OutboundQuantity.
        /// </summary>
        public decimal StockQuantity { get; set; }
        public decimal OutboundQuantity { get; set; }
    }

    [SugarTable("Dt_StockInfoDetail_Hty")]
    public class Dt_StockInfoDetail_Hty : Dt_StockInfoDetail
    {
        public string OperateType { get; set; }
        public int SourceId { get; set; }
    }

    /// <summary>
    /// 库存数量变动记录
    /// </summary>
    [SugarTable("Dt_StockQuantityChangeRecord")]
    public class Dt_StockQuantityChangeRecord : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public int StockId { get; set; }
        public string PalletCode { get; set; }
        public string MaterielCode { get; set; }
        public string OrderNo { get; set; }
        /// <summary>
        /// Set to the detail's StockQuantity, while Before and After are the pallet-level values
        /// passed to AddStockChangeRecord.
        /// </summary>
        public decimal ChangeQuantity { get; set; }
        public decimal BeforeQuantity { get; set; }
        public decimal AfterQuantity { get; set; }
        public int ChangeType { get; set; }
        public int TaskNum { get; set; }
    }
}
