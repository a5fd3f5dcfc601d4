/*
 * Request and reply shapes. WCSback is the code-and-message reply sent to the AGV platform or WCS;
 * the other classes carry a task id, chosen stock or a page number.
 */
namespace DORDEBEX_DTO
{
    /// <summary>
    /// 回复AGV平台/WCS
    /// </summary>
    public class WCSback
    {
        /// <summary>
        /// A new object on each read; OK sets code 200 and Error sets 500 with the given text.
        /// </summary>
        public static WCSback Instance => new WCSback();

        public int code { get; set; }
        public string message { get; set; }

        public WCSback OK()
        {
            code = 200;
            message = "成功";
            return this;
        }

        public WCSback Error(string msg)
        {
            code = 500;
            message = msg;
            return this;
        }
    }
}

namespace DORDEBEX_DTO.Basic
{
    public class AGVTaskFeedBackModel
    {
        public string Task_id { get; set; }
    }
}

namespace DORDEBEX_DTO.Stock
{
    /// <summary>
    /// 页面选中的库存
    /// </summary>
    public class StockSelectViewDTO
    {
        public string PalletCode { get; set; }
        /// <summary>
        /// Quantity of the selected stock as decimal, passed with its pallet code to
        /// GenerateOutboundTask.
        /// </summary>
        public decimal UseableQuantity { get; set; }
    }
}

namespace DORDEBEX_DTO.Task
{
    public class TaskDTO
    {
        public int pageNo { get; set; }
    }
}
