/*
 * Audit columns shared by entities; CreateDate takes the local time when the object is
 * constructed, and ModifyDate stays null until set.
 */
namespace DORDEBEX_Core.DB.Models
{
    public class BaseEntity
    {
        public string Creater { get; set; }
        public DateTime CreateDate { get; set; } = DateTime.Now;
        public string Modifier { get; set; }
        public DateTime? ModifyDate { get; set; }
        public string Remark { get; set; }
    }
}
