/*
 * Task repositories: the task one adds numbers drawn from a named sequence, and the history one a
 * direct insert.
 */
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Model.Models;

namespace DORDEBEX_ITaskInfoRepository
{
    public interface ITaskRepository : IRepository<Dt_Task>
    {
        /// <summary>
        /// 获取序列的下一个号
        /// </summary>
        int GetTaskNum(string sequenceName);
    }

    public interface ITask_HtyRepository : IRepository<Dt_Task_Hty>
    {
        bool InsertTask(Dt_Task_Hty task);
    }
}
