/*
 * Contracts behind TaskController and Task_HtyController, one method per action. Methods that
 * answer the AGV platform return WCSback or object, three return entities directly, Main returns
 * nothing, and the rest return WebResponseContent. ITask_HtyService also writes history rows from
 * a task and a status.
 */
using DORDEBEX_Common.AGVEunm;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_DTO;
using DORDEBEX_DTO.Basic;
using DORDEBEX_DTO.Stock;
using DORDEBEX_DTO.Task;
using DORDEBEX_Model.Models;

namespace DORDEBEX_ITaskInfoService
{
    public interface ITaskService : IService<Dt_Task>
    {
        WebResponseContent EmptyInTask(SaveModel saveModel);
        WebResponseContent EmptyOutTask(SaveModel saveModel);
        WebResponseContent PartiallyTask(SaveModel saveModel);
        WebResponseContent InboundTask(SaveModel saveModel);
        WebResponseContent OutboundTasks(SaveModel saveModel);
        WebResponseContent ConfirmTask(SaveModel saveModel);
        WebResponseContent RequestInbound(SaveModel saveModel);
        WebResponseContent CallMateriel(string endPoint);
        WebResponseContent MaterielCarry(string startPoint);
        /// <summary>
        /// Entity results with no envelope, so callers get no status or message.
        /// </summary>
        Dt_Task GetTasks();
        Dt_Task GetTasksout();
        Dt_CachePoint GetTasksoin();
        /// <summary>
        /// WCSback replies carry code 200 or 500 instead of Status and Message.
        /// </summary>
        WCSback UpdateAgvTask(AGVEunm.AGVTaskFeedback feedback);
        object AGVTaskFeedBack(AGVTaskFeedBackModel model);
        WCSback EquipmentTask(AGVEunm.AGVTaskEquipment saveModel);
        WebResponseContent GetConfig();
        WebResponseContent AGVTaskrevokes(int tasknum);
        WebResponseContent AGVTaskConts(int tasknum);
        WebResponseContent AGVTaskEnds(int tasknum);
        WebResponseContent AGVTaskSuspends(int tasknum);
        WebResponseContent AGVTaskRecoverys(int tasknum);
        WebResponseContent TaskCompleted(int taskNum);
        WebResponseContent TaskCancel(int taskNum);
        WebResponseContent PrintStatusUp(int tasknum, string palletCode);
        void Main();
        WebResponseContent GetTaskInfo();
        WebResponseContent OutboundTask(TaskDTO taskDTO);
        WebResponseContent GetAGVTaskData(SaveModel saveModel);
        WebResponseContent GetAGVTaskDataCP(SaveModel saveModel);
        WebResponseContent CacheStatus(SaveModel saveModel);
        WebResponseContent LEDloctionList();
        WebResponseContent GenerateInboundTask(string stationCode, int taskType, string palletCode);
        /// <summary>
        /// Two overloads: one detail id with the chosen stock rows, or an array of keys.
        /// </summary>
        WebResponseContent GenerateOutboundTask(int orderDetailId, List<StockSelectViewDTO> stockSelectViews);
        WebResponseContent GenerateOutboundTask(int[] keys);
        WebResponseContent PalletOutboundTask(string roadwayNo, string endStation);
        WebResponseContent UpdateTaskStatus(int taskNum);
        /// <summary>
        /// Completion and cancel come in pairs for five task kinds: inbound, pallet inbound,
        /// outbound, pallet outbound and relocation.
        /// </summary>
        WebResponseContent InboundTaskCompleted(Dt_Task task);
        WebResponseContent PalletInboundTaskCompleted(Dt_Task task);
        WebResponseContent OutboundTaskCompleted(Dt_Task task);
        WebResponseContent PalletOutboundTaskCompleted(Dt_Task task);
        WebResponseContent RelocationTaskCompleted(Dt_Task task);
        WebResponseContent InboundTaskCancel(Dt_Task task);
        WebResponseContent PalletInboundTaskCancel(Dt_Task task);
        WebResponseContent OutboundTaskCancel(Dt_Task task);
        WebResponseContent PalletOutboundTaskCancel(Dt_Task task);
        WebResponseContent RelocationTaskCancel(Dt_Task task);
    }

    public interface ITask_HtyService : IService<Dt_Task_Hty>
    {
        bool InsertTask(Dt_Task_Hty task);
        /// <summary>
        /// Takes the status as a separate int rather than reading it from the task.
        /// </summary>
        WebResponseContent AddTaskHty(Dt_Task task, int TaskStatus);
        WebResponseContent TaskData(SaveModel saveModel);
    }
}
