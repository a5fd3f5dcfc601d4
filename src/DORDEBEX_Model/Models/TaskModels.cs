/*
 * Task entities with a history variant, the named counters behind task numbers, and device event
 * rows. TaskRepository.GetTaskNum increments a Dt_Sequence row by name, and the number goes into
 * Dt_Task.TaskNum. Outbound lock rows copy that number by matching PalletCode.
 */
using DORDEBEX_Core.DB.Models;
using SqlSugar;

namespace DORDEBEX_Model.Models
{
    [SugarTable("Dt_Task")]
    public class Dt_Task : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int TaskId { get; set; }
        /// <summary>
        /// Taken from GetTaskNum; copied into lock rows whose pallet code equals this task's
        /// PalletCode.
        /// </summary>
        public int TaskNum { get; set; }
        public string PalletCode { get; set; }
        public string Roadway { get; set; }
        public int TaskType { get; set; }
        public int TaskStatus { get; set; }
        public string SourceAddress { get; set; }
        public string TargetAddress { get; set; }
        public string CurrentAddress { get; set; }
        public string NextAddress { get; set; }
        public int Grade { get; set; }
        public int Depth { get; set; }
        public string OrderNo { get; set; }
        public int SourceKey { get; set; }
        public string Materialtype { get; set; }
        /// <summary>
        /// 打印状态
        /// </summary>
        public int Status { get; set; }
        public DateTime? Dispatchertime { get; set; }
    }

    [SugarTable("Dt_Task_Hty")]
    public class Dt_Task_Hty : Dt_Task
    {
        public string OperateType { get; set; }
        public int SourceId { get; set; }
    }

    /// <summary>
    /// 序列号 (GetTaskNum)
    /// </summary>
    [SugarTable("Dt_Sequence")]
    public class Dt_Sequence
    {
        /// <summary>
        /// The primary key makes SeqName unique, and the ON CONFLICT clause in GetTaskNum relies on
        /// that; this class has no BaseEntity columns.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public string SeqName { get; set; }
        /// <summary>
        /// The last number handed out; GetTaskNum inserts 1 for a new name.
        /// </summary>
        public int Value { get; set; }
    }

    [SugarTable("Dt_Equipment")]
    public class Dt_Equipment : BaseEntity
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        public string deviceId { get; set; }
        public string deviceName { get; set; }
        public string taskNo { get; set; }
        public string eventId { get; set; }
        public string title { get; set; }
        public string message { get; set; }
        public string status { get; set; }
    }
}
