/*
 * Exposes the warehouse task service over HTTP. Every action of TaskController is a POST under
 * api/Task that passes its bound arguments to ITaskService and returns the service's result
 * unchanged. Task_HtyController does the same for task history under api/Task_Hty. Neither
 * controller holds state beyond the injected service or catches exceptions, and apart from one
 * pallet code they do nothing with their input, so any checking, transactions and error replies
 * belong to the services. AGV platform messages use the DORDEBEX_Common.AGVEunm shapes, and the
 * other actions use the DTO and model types.
 */
using DORDEBEX_Common.AGVEunm;
using DORDEBEX_Core;
using DORDEBEX_DTO.Basic;
using DORDEBEX_DTO.Stock;
using DORDEBEX_DTO.Task;
using DORDEBEX_ITaskInfoService;
using DORDEBEX_Model.Models;
using Microsoft.AspNetCore.Mvc;

namespace DORDEBEX_WMSServer.Controllers
{
    /// <summary>
    /// 任务: one action per job of TaskService; models and lists come from the body, numbers and codes from the query.
    /// </summary>
    [Route("api/Task")]
    [ApiController]
    public class TaskController : ControllerBase
    {
        /// <summary>
        /// The only dependency, set once by the constructor; every action forwards to it.
        /// </summary>
        readonly ITaskService _service;

        public TaskController(ITaskService service)
        {
            _service = service;
        }

        /// <summary>
        /// With [ApiController], SaveModel binds from the JSON body, and its MainData dictionary
        /// carries the fields, so the controller itself never sees which keys the service expects.
        /// </summary>
        [HttpPost("EmptyInTask")] public WebResponseContent EmptyInTask(SaveModel saveModel) => _service.EmptyInTask(saveModel);
        [HttpPost("EmptyOutTask")] public WebResponseContent EmptyOutTask(SaveModel saveModel) => _service.EmptyOutTask(saveModel);
        [HttpPost("PartiallyTask")] public WebResponseContent PartiallyTask(SaveModel saveModel) => _service.PartiallyTask(saveModel);
        [HttpPost("InboundTask")] public WebResponseContent InboundTask(SaveModel saveModel) => _service.InboundTask(saveModel);
        [HttpPost("OutboundTasks")] public WebResponseContent OutboundTasks(SaveModel saveModel) => _service.OutboundTasks(saveModel);
        [HttpPost("ConfirmTask")] public WebResponseContent ConfirmTask(SaveModel saveModel) => _service.ConfirmTask(saveModel);
        [HttpPost("RequestInbound")] public WebResponseContent RequestInbound(SaveModel saveModel) => _service.RequestInbound(saveModel);
        /// <summary>
        /// endPoint and startPoint are simple strings, so they bind from the query string, as in
        /// POST api/Task/CallMateriel?endPoint=..., and not from the body.
        /// </summary>
        [HttpPost("CallMateriel")] public WebResponseContent CallMateriel(string endPoint) => _service.CallMateriel(endPoint);
        [HttpPost("MaterielCarry")] public WebResponseContent MaterielCarry(string startPoint) => _service.MaterielCarry(startPoint);
        /// <summary>
        /// These three return the entity itself rather than a WebResponseContent; with the default
        /// output formatters a null result is sent as 204 No Content.
        /// </summary>
        [HttpPost("GetTasks")] public Dt_Task GetTasks() => _service.GetTasks();
        [HttpPost("GetTasksout")] public Dt_Task GetTasksout() => _service.GetTasksout();
        [HttpPost("GetTasksoin")] public Dt_CachePoint GetTasksoin() => _service.GetTasksoin();
        /// <summary>
        /// Declared as object although the service returns WCSback, so the JSON serializer writes
        /// the runtime type's code and message fields.
        /// </summary>
        [HttpPost("UpdateAgvTask")] public object UpdateAgvTask(AGVEunm.AGVTaskFeedback feedback) => _service.UpdateAgvTask(feedback);
        [HttpPost("AGVTaskFeedBack")] public object AGVTaskFeedBack(AGVTaskFeedBackModel model) => _service.AGVTaskFeedBack(model);
        [HttpPost("EquipmentTask")] public object EquipmentTask(AGVEunm.AGVTaskEquipment saveModel) => _service.EquipmentTask(saveModel);
        [HttpPost("GetConfig")] public WebResponseContent GetConfig() => _service.GetConfig();
        /// <summary>
        /// These five take only a task number from the query, not the AGVEunm message classes; a
        /// missing tasknum binds as 0, while a non-numeric one makes [ApiController] answer 400
        /// before the service runs.
        /// </summary>
        [HttpPost("AGVTaskrevokes")] public WebResponseContent AGVTaskrevokes(int tasknum) => _service.AGVTaskrevokes(tasknum);
        [HttpPost("AGVTaskConts")] public WebResponseContent AGVTaskConts(int tasknum) => _service.AGVTaskConts(tasknum);
        [HttpPost("AGVTaskEnds")] public WebResponseContent AGVTaskEnds(int tasknum) => _service.AGVTaskEnds(tasknum);
        [HttpPost("AGVTaskSuspends")] public WebResponseContent AGVTaskSuspends(int tasknum) => _service.AGVTaskSuspends(tasknum);
        [HttpPost("AGVTaskRecoverys")] public WebResponseContent AGVTaskRecoverys(int tasknum) => _service.AGVTaskRecoverys(tasknum);
        /// <summary>
        /// TaskCompleted and TaskCancel identify the task by number, while the typed completion and
        /// cancel actions further down take a whole Dt_Task from the body.
        /// </summary>
        [HttpPost("TaskCompleted")] public WebResponseContent TaskCompleted(int taskNum) => _service.TaskCompleted(taskNum);
        [HttpPost("TaskCancel")] public WebResponseContent TaskCancel(int taskNum) => _service.TaskCancel(taskNum);
        /// <summary>
        /// A palletCode left out of the query binds as null; it is replaced with an empty string so
        /// the service never receives null here.
        /// </summary>
        [HttpPost("PrintStatusUp")] public WebResponseContent PrintStatusUp(int tasknum, string palletCode) => _service.PrintStatusUp(tasknum, palletCode ?? "");
        /// <summary>
        /// Returns nothing, so a successful call gives an empty 200 response, and an exception from
        /// the service surfaces as a 500.
        /// </summary>
        [HttpPost("Main")] public void Main() => _service.Main();
        [HttpPost("GetTaskInfo")] public WebResponseContent GetTaskInfo() => _service.GetTaskInfo();
        [HttpPost("OutboundTask")] public WebResponseContent OutboundTask(TaskDTO taskDTO) => _service.OutboundTask(taskDTO);
        [HttpPost("GetAGVTaskData")] public WebResponseContent GetAGVTaskData(SaveModel saveModel) => _service.GetAGVTaskData(saveModel);
        [HttpPost("GetAGVTaskDataCP")] public WebResponseContent GetAGVTaskDataCP(SaveModel saveModel) => _service.GetAGVTaskDataCP(saveModel);
        [HttpPost("CacheStatus")] public WebResponseContent CacheStatus(SaveModel saveModel) => _service.CacheStatus(saveModel);
        [HttpPost("LEDloctionList")] public WebResponseContent LEDloctionList() => _service.LEDloctionList();
        /// <summary>
        /// All three arguments come from the query; a missing taskType binds as 0, which matches no
        /// TaskTypeEnum member.
        /// </summary>
        [HttpPost("GenerateInboundTask")] public WebResponseContent GenerateInboundTask(string stationCode, int taskType, string palletCode) => _service.GenerateInboundTask(stationCode, taskType, palletCode);
        /// <summary>
        /// Mixes sources: orderDetailId from the query and the chosen stock rows from the body,
        /// which is why [FromBody] is written out.
        /// </summary>
        [HttpPost("GenerateOutboundTask")] public WebResponseContent GenerateOutboundTask(int orderDetailId, [FromBody] List<StockSelectViewDTO> stockSelectViews) => _service.GenerateOutboundTask(orderDetailId, stockSelectViews);
        /// <summary>
        /// Calls the int[] overload of GenerateOutboundTask; the keys are posted as a bare JSON
        /// array body, e.g. [3,7].
        /// </summary>
        [HttpPost("GenerateOutboundTasks")] public WebResponseContent GenerateOutboundTasks([FromBody] int[] keys) => _service.GenerateOutboundTask(keys);
        [HttpPost("PalletOutboundTask")] public WebResponseContent PalletOutboundTask(string roadwayNo, string endStation) => _service.PalletOutboundTask(roadwayNo, endStation);
        [HttpPost("UpdateTaskStatus")] public WebResponseContent UpdateTaskStatus(int taskNum) => _service.UpdateTaskStatus(taskNum);
        /// <summary>
        /// From here on each action takes the full Dt_Task as JSON, and the controller passes the
        /// posted object rather than one loaded by task number.
        /// </summary>
        [HttpPost("InboundTaskCompleted")] public WebResponseContent InboundTaskCompleted(Dt_Task task) => _service.InboundTaskCompleted(task);
        [HttpPost("PalletInboundTaskCompleted")] public WebResponseContent PalletInboundTaskCompleted(Dt_Task task) => _service.PalletInboundTaskCompleted(task);
        [HttpPost("OutboundTaskCompleted")] public WebResponseContent OutboundTaskCompleted(Dt_Task task) => _service.OutboundTaskCompleted(task);
        [HttpPost("PalletOutboundTaskCompleted")] public WebResponseContent PalletOutboundTaskCompleted(Dt_Task task) => _service.PalletOutboundTaskCompleted(task);
        [HttpPost("RelocationTaskCompleted")] public WebResponseContent RelocationTaskCompleted(Dt_Task task) => _service.RelocationTaskCompleted(task);
        [HttpPost("InboundTaskCancel")] public WebResponseContent InboundTaskCancel(Dt_Task task) => _service.InboundTaskCancel(task);
        [HttpPost("PalletInboundTaskCancel")] public WebResponseContent PalletInboundTaskCancel(Dt_Task task) => _service.PalletInboundTaskCancel(task);
        [HttpPost("OutboundTaskCancel")] public WebResponseContent OutboundTaskCancel(Dt_Task task) => _service.OutboundTaskCancel(task);
        [HttpPost("PalletOutboundTaskCancel")] public WebResponseContent PalletOutboundTaskCancel(Dt_Task task) => _service.PalletOutboundTaskCancel(task);
        [HttpPost("RelocationTaskCancel")] public WebResponseContent RelocationTaskCancel(Dt_Task task) => _service.RelocationTaskCancel(task);
    }

    /// <summary>
    /// Separate route prefix for the task history service.
    /// </summary>
    [Route("api/Task_Hty")]
    [ApiController]
    public class Task_HtyController : ControllerBase
    {
        readonly ITask_HtyService _service;

        public Task_HtyController(ITask_HtyService service)
        {
            _service = service;
        }

        [HttpPost("TaskData")] public WebResponseContent TaskData(SaveModel saveModel) => _service.TaskData(saveModel);
        /// <summary>
        /// Returns the bare bool, so the client gets true or false instead of a WebResponseContent
        /// envelope.
        /// </summary>
        [HttpPost("InsertTask")] public bool InsertTask(Dt_Task_Hty task) => _service.InsertTask(task);
    }
}
