/*
 * Records and reports task history through the shared repository BaseDal. InsertTask and
 * AddTaskHty store history rows; AddTaskHty first copies a live task into a new history row.
 * TaskData reads history rows back and counts inbound tasks created on each of the last seven
 * days, today included.
 */
using DORDEBEX_Core;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Core.Enums;
using DORDEBEX_Core.Helper;
using DORDEBEX_ITaskInfoRepository;
using DORDEBEX_ITaskInfoService;
using DORDEBEX_Model.Models;

namespace RenmeVia
{
    public class Task_HtyService : ServiceBase<Dt_Task_Hty, ITask_HtyRepository>, ITask_HtyService
    {
        public Task_HtyService(ITask_HtyRepository BaseDal) : base(BaseDal)
        {

        }

        /// <summary>
        /// Passes the row straight to the repository and returns its boolean result unchanged.
        /// </summary>
        public bool InsertTask(Dt_Task_Hty task)
        {
            return BaseDal.InsertTask(task);
        }

        /// <summary>
        /// 添加历史任务数据
        /// </summary>
        /// <param name="task">任务单数据</param>
        public WebResponseContent AddTaskHty(Dt_Task task, int TaskStatus)
        {
            WebResponseContent Content = new WebResponseContent();
            // Every field comes from the task except TaskStatus, which comes from the parameter,
            // and ModifyDate, which is set to the current local time.
            Dt_Task_Hty task_Hty = new Dt_Task_Hty
            {
                TaskNum = task.TaskNum,
                PalletCode = task.PalletCode,
                Roadway = task.Roadway,
                TaskType = task.TaskType,
                TaskStatus = TaskStatus,
                SourceAddress = task.SourceAddress,
                TargetAddress = task.TargetAddress,
                CurrentAddress = task.CurrentAddress,
                NextAddress = task.NextAddress,
                Grade = task.Grade,
                Dispatchertime = task.Dispatchertime,
                Creater = task.Creater,
                CreateDate = task.CreateDate,
                ModifyDate = DateTime.Now,
                Modifier = task.Modifier,
                Remark = task.Remark
            };
            BaseDal.AddData(task_Hty);
            return Content;
        }

        /// <summary>
        /// 任务历史单统计
        /// </summary>
        public WebResponseContent TaskData(SaveModel saveModel)
        {
            WebResponseContent Content = new WebResponseContent();
            // Each entry is an anonymous object with a day label y and a count a.
            List<object> dayCounts = new List<object>();

            try
            {
                //这里是指从今天开始计算 
                DateTime dayEnd = DateTime.Today.AddDays(1);


                // The window moves backward, so entries come newest first; if today is 03-15, the
                // first entry covers 03-15 and the seventh covers 03-09.
                for (int i = 1; i <= 7; i++)
                {
                    //查询遍历的一天 也就是最早的一天
                    DateTime date = dayEnd.AddDays(-1);

                    // Each window runs from midnight of one day up to, not including, midnight of
                    // the next, so a task created exactly at midnight is counted in one day.
                    var inboundTasks = BaseDal.QueryData(x => x.TaskType == UtilConvert.ObjToInt(TaskTypeEnum.Inbound) && x.CreateDate >= date && x.CreateDate < dayEnd);

                    // Without this step every pass would count today again.
                    dayEnd = date;
                    // The label is the window's start day, for example "03-14" for tasks from
                    // 03-14 00:00 up to 03-15 00:00.
                    dayCounts.Add(new { y = date.ToString("MM-dd"), a = inboundTasks.Count() });
                }

                // The day list goes out under ConvenyorNum, and WarehouseNum carries the current
                // time.
                Content.OK(null, new { ConvenyorNum = dayCounts, WarehouseNum = DateTime.Now });
            }
            catch (Exception ex)
            {
                // On failure only the exception message comes back, and no day data is sent.
                Content.Error(ex.Message);
            }
            return Content;
        }

    }
}
