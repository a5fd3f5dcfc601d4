/*
 * Outbound order entities: the order, its material lines, and lock rows that tie a line to the
 * pallets reserved for it. The _Hty variants inherit every column and add OperateType and
 * SourceId. The open quantity of a line is OrderQuantity minus LockQuantity.
 */
using DORDEBEX_Core.DB.Models;
using SqlSugar;

namespace DORDEBEX_Model.Models
{
    /// <summary>
    /// 出库单
    /// </summary>
    [SugarTable("Dt_OutboundOrder")]
    public class Dt_OutboundOrder : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string OrderNo { get; set; }
        public int OrderStatus { get; set; }
    }

    [SugarTable("Dt_OutboundOrder_Hty")]
    public class Dt_OutboundOrder_Hty : Dt_OutboundOrder
    {
        public string OperateType { get; set; }
        public int SourceId { get; set; }
    }

    /// <summary>
    /// 出库单明细
    /// </summary>
    [SugarTable("Dt_OutboundOrderDetail")]
    public class Dt_OutboundOrderDetail : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public int OrderId { get; set; }
        public string MaterielCode { get; set; }
        public decimal OrderQuantity { get; set; }
        /// <summary>
        /// AssignStockOutbound raises this by the sum of the lock rows it builds; e.g. 10 ordered
        /// with 4 locked leaves 6 to assign.
        /// </summary>
        public decimal LockQuantity { get; set; }
        public int OrderDetailStatus { get; set; }
    }

    [SugarTable("Dt_OutboundOrderDetail_Hty")]
    public class Dt_OutboundOrderDetail_Hty : Dt_OutboundOrderDetail
    {
        public string OperateType { get; set; }
        public int SourceId { get; set; }
    }

    /// <summary>
    /// 出库详情 (库存锁定)
    /// </summary>
    [SugarTable("Dt_OutStockLockInfo")]
    public class Dt_OutStockLockInfo : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// The line's Id; each assignment adds one row for each pallet that gave quantity to that
        /// line.
        /// </summary>
        public int OrderDetailId { get; set; }
        public int StockId { get; set; }
        public string PalletCode { get; set; }
        public string LocationCode { get; set; }
        public string MaterielCode { get; set; }
        public decimal AssignQuantity { get; set; }
        /// <summary>
        /// Filled from the task whose PalletCode matches, or 0 when no task matches.
        /// </summary>
        public int TaskNum { get; set; }
        public int Status { get; set; }
    }
}
