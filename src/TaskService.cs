/*
 * Manages warehouse task rows (Dt_Task). It creates them for cache-point carries and AGV requests,
 * and for inbound and outbound moves between stations and storage locations. It ends them as
 * completed or cancelled, updating cache points, locations, stock and history records along the
 * way. Cache-point requests check points through _basicService.CachePointService, insert a task
 * numbered by Repository.GetTaskNum("SeqTaskNum") and then call HCJLock; AGV completion in Update
 * and manual completion in TaskCompleted call AddTaskHty, HCJFree and DeleteData in that order.
 * Storage-location tasks are built inside a _unitOfWorkManage transaction, posted to url +
 * "ReceiveTask/", and rolled back when that post reports failure. The static lockObj serialises
 * the cache-point request methods, url and agvUrl are read from configuration when the service is
 * built, and OutboundTaskCompleted chains into ShelfOutboundCarry through OnOutboundTaskCompleted.
 */
using AutoMapper;
using Newtonsoft.Json;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DORDEBEX_Common.AGVEunm;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Core.DB.Models;
using DORDEBEX_Core.Enums;
using DORDEBEX_Core.Helper;
using DORDEBEX_Core.Log;
using DORDEBEX_DTO;
using DORDEBEX_DTO.Stock;
using DORDEBEX_ITaskInfoRepository;
using DORDEBEX_ITaskInfoService;
using DORDEBEX_Model.Models;
using DORDEBEX_DTO.Task;
using DORDEBEX_Common;
using System.Drawing;
using System.Drawing.Printing;
using DORDEBEX_DTO.Basic;
using DORDEBEX_IStockRepository;
using DORDEBEX_IBasicService;
using DORDEBEX_IOutboundService;
using DORDEBEX_IInboundService;
using DORDEBEX_IRecordService;
using DORDEBEX_IStockService;


namespace RenmeVia
{
    public partial class TaskService : ServiceBase<Dt_Task, ITaskRepository>, ITaskService
    {
        //初始化构造函数
        readonly IMapper _mapper;
        /// <summary>
        /// Owns the transaction around multi-table changes: AssignLocUpdateData,
        /// GenerateOutboundTaskDataUpdate, PalletOutboundTask, UpdateTaskStatus and the inbound,
        /// outbound and relocation completion and cancel handlers call BeginTran first. They call
        /// CommitTran only after every write and remote post has succeeded, and RollbackTran in
        /// their catch blocks.
        /// </summary>
        readonly IUnitOfWorkManage _unitOfWorkManage;
        /// <summary>
        /// Single entry point for the basic-data services used here: cache points, area routers,
        /// area info, locations, roadways and equipment records. Every cache-point status change in
        /// this class goes through its CachePointService repository.
        /// </summary>
        readonly IBasicService _basicService;
        readonly IOutboundService _outboundService;
        readonly IInboundService _inboundService;
        readonly IRecordService _recordService;
        readonly IStockService _stockService;
        /// <summary>
        /// AddTaskHty(task, status) writes the history copy of a task with the given final status.
        /// Callers in this class run it before Repository.DeleteData, so the history row exists
        /// before the live row is removed.
        /// </summary>
        readonly ITask_HtyService _taskHtyService;
        readonly ILocationInfoService _locationInfoService;
        /// <summary>
        /// Static, so one lock object is shared by every TaskService instance in the process.
        /// EmptyInTask, EmptyOutTask, PartiallyTask, InboundTask and OutboundTasks hold it across
        /// their whole check-then-insert. Without it, two requests for the same station could both
        /// pass the "no task at this station" check before either inserted its task.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// Exposes the ITaskRepository handed to the base constructor (BaseDal). Every task read,
        /// insert, update and move to history in this class goes through this property.
        /// </summary>
        public ITaskRepository Repository
        {
            get
            {
                return BaseDal;
            }
        }

        /// <summary>
        /// Only stores the injected services. The public url and agvUrl fields are field
        /// initialisers, so they are already read from AppSettings.Configuration before this
        /// constructor body runs.
        /// </summary>
        public TaskService(ITaskRepository BaseDal, IMapper mapper, IUnitOfWorkManage unitOfWorkManage,
                           IBasicService basicService, IOutboundService outboundService, IInboundService inboundService, IRecordService recordService, IStockService stockService, ITask_HtyService taskHtyService
            , ILocationInfoService locationInfoService) : base(BaseDal)
        {
            _mapper = mapper;
            _unitOfWorkManage = unitOfWorkManage;
            _basicService = basicService;
            _outboundService = outboundService;
            _inboundService = inboundService;
            _recordService = recordService;
            _stockService = stockService;
            _taskHtyService = taskHtyService;
            _locationInfoService = locationInfoService;
        }

        #region 托盘搬运
        /// <summary>
        /// 上架区 载有托盘的机器人 搬运至 上架缓存点
        /// </summary>
        /// <param name="outTask"></param>
        /// <returns></returns>
        public WebResponseContent ShelfOutboundCarry(Dt_Task outTask)
        {
            //查询上架缓存点
            Dt_CachePoint dt_CachePoint = GetCachePointByStartPoint(outTask.TargetAddress);
            // The carry task starts where the finished outbound task ended, its TargetAddress, and
            // goes to the cache point that GetCachePointByStartPoint picked through the area
            // router. The pallet code gets the suffix "-AGV", so pallet P01 becomes P01-AGV, and
            // SourceKey stores the outbound task's TaskId as the link back. There is no try here,
            // so a routing failure that throws leaves this method; when it runs from
            // OutboundTaskCompleted, that method's catch rolls the completion back.
            Dt_Task dt_Task = new Dt_Task
            {
                CurrentAddress = outTask.TargetAddress,
                Grade = 0,
                NextAddress = dt_CachePoint.PointCode,
                OrderNo = outTask.OrderNo,
                PalletCode = outTask.PalletCode + "-AGV",
                Roadway = "",
                SourceAddress = outTask.TargetAddress,
                TargetAddress = dt_CachePoint.PointCode,
                SourceKey = outTask.TaskId,
                TaskNum = Repository.GetTaskNum("SeqTaskNum"),
                TaskStatus = UtilConvert.ObjToInt(AGVTaskStatusEnum.任务新建),
                TaskType = UtilConvert.ObjToInt(TaskTypeEnum.人工任务),
                CreateDate = DateTime.Now,
                Creater = App.User.UserId > 0 ? App.User.UserName : "System"
            };


            // The point is marked Locked and saved before the carry task is inserted. No
            // transaction is opened here, so when this is called from OutboundTaskCompleted both
            // writes fall inside that method's open transaction and are committed or rolled back
            // with it.
            dt_CachePoint.PointStatus = UtilConvert.ObjToInt(LocationStatusEnum.Locked);
            _basicService.CachePointService.Repository.UpdateData(dt_CachePoint);
            Repository.AddData(dt_Task);
            return WebResponseContent.Instance.OK();
        }

        /// <summary>
        /// 下料区 空闲叉车 搬运 缓存托盘至 下料区对应站台
        /// </summary>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        public WebResponseContent CallMateriel(string endPoint)
        {
            // Walks the router the other way from ShelfOutboundCarry. It finds the route whose
            // NextArea is endPoint, then takes a stocked cache point in that route's StartArea and
            // carries from it to endPoint. Any lookup failure throws inside
            // GetCachePointByEndPoint and comes back as an Error response carrying the exception
            // message.
            try
            {
                //查询下料缓存点
                Dt_CachePoint dt_CachePoint = GetCachePointByEndPoint(endPoint);
                // The pallet code is read from the cache point's Remark, SourceKey is 0 because
                // there is no originating task, and CreateDate and Creater are not set here,
                // unlike in ShelfOutboundCarry.
                Dt_Task dt_Task = new Dt_Task
                {
                    CurrentAddress = dt_CachePoint.PointCode,
                    Grade = 0,
                    NextAddress = endPoint,
                    OrderNo = "",
                    PalletCode = dt_CachePoint.Remark,
                    Roadway = "",
                    SourceAddress = dt_CachePoint.PointCode,
                    TargetAddress = endPoint,
                    SourceKey = 0,
                    TaskNum = Repository.GetTaskNum("SeqTaskNum"),
                    TaskStatus = UtilConvert.ObjToInt(AGVTaskStatusEnum.任务新建),
                    TaskType = UtilConvert.ObjToInt(TaskTypeEnum.人工任务),
                };

                // Locking the source point claims it for this carry. When AGVTaskFeedBack later
                // arrives for the task, it sets the point at SourceAddress back to Free and the
                // one at TargetAddress to InStock.
                dt_CachePoint.PointStatus = UtilConvert.ObjToInt(LocationStatusEnum.Locked);
                _basicService.CachePointService.Repository.UpdateData(dt_CachePoint);
                Repository.AddData(dt_Task);
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// 供料站点 执行结束载货后 供料站点搬运 空托盘至 供料缓存点
        /// </summary>
        /// <param name="startPoint"></param>
        /// <returns></returns>
        public WebResponseContent MaterielCarry(string startPoint)
        {
            // Routes from startPoint like ShelfOutboundCarry, but the start is the given station
            // itself. The pallet code is built from the station, so station S1 gives S1-AGV, and
            // the task carries no order number and a SourceKey of 0.
            try
            {
                //查询供料缓存点
                Dt_CachePoint dt_CachePoint = GetCachePointByStartPoint(startPoint);
                Dt_Task dt_Task = new Dt_Task
                {
                    CurrentAddress = startPoint,
                    Grade = 0,
                    NextAddress = dt_CachePoint.PointCode,
                    OrderNo = "",
                    PalletCode = startPoint + "-AGV",
                    Roadway = "",
                    SourceAddress = startPoint,
                    TargetAddress = dt_CachePoint.PointCode,
                    SourceKey = 0,
                    TaskNum = Repository.GetTaskNum("SeqTaskNum"),
                    TaskStatus = UtilConvert.ObjToInt(AGVTaskStatusEnum.任务新建),
                    TaskType = UtilConvert.ObjToInt(TaskTypeEnum.人工任务),
                };

                // The target point is locked before the task insert; if AddData throws afterwards,
                // the catch returns an error while the point stays Locked, because nothing here is
                // transactional.
                dt_CachePoint.PointStatus = UtilConvert.ObjToInt(LocationStatusEnum.Locked);
                _basicService.CachePointService.Repository.UpdateData(dt_CachePoint);
                Repository.AddData(dt_Task);
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// 根据起点查询缓存信息
        /// </summary>
        /// <param name="startPoint"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Dt_CachePoint GetCachePointByStartPoint(string startPoint)
        {
            //获取路由
            Dt_AreaRouter dt_Area = _basicService.AreaRouterService.Repository.QueryFirst(x => x.StartArea == startPoint);
            // The lookups chain: first the route whose StartArea equals startPoint, then the area
            // whose AreaCode is that route's NextArea, then a cache point from AssignCachePoint
            // for that area's Id. Each missing link throws a plain Exception with its own message.
            // QueryFirst takes a single route, so when several routes share a StartArea only the
            // first one returned is followed.
            if (dt_Area == null)
            {
                throw new Exception("未找到路由信息!");
            }

            //查询下一个区域
            Dt_AreaInfo dt_AreaInfo = _basicService.AreaInfoService.Repository.QueryFirst(x => x.AreaCode == dt_Area.NextArea);
            if (dt_AreaInfo == null)
            {
                throw new Exception("未找到下一区域信息!");
            }

            //根据下一区域查询空闲的缓存点
            Dt_CachePoint dt_CachePoint = _basicService.CachePointService.AssignCachePoint(dt_AreaInfo.Id);
            // A null result means no point was handed out for the area; throwing here means the
            // caller creates no task and locks nothing.
            if (dt_CachePoint == null)
            {
                throw new Exception("未找到空闲缓存点!");
            }

            return dt_CachePoint;
        }

        /// <summary>
        /// 根据终点查询缓存信息
        /// </summary>
        /// <param name="endPoint"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Dt_CachePoint GetCachePointByEndPoint(string endPoint)
        {
            //获取路由
            Dt_AreaRouter dt_Area = _basicService.AreaRouterService.Repository.QueryFirst(x => x.NextArea == endPoint);
            // Mirror of GetCachePointByStartPoint. Here the route is matched on NextArea, the area
            // on the route's StartArea, and the point comes from GetIbStockCachePoint.
            // CallMateriel then uses that point's Remark as the pallet code, so the point it
            // returns must carry the pallet identifier there.
            if (dt_Area == null)
            {
                throw new Exception("未找到路由信息!");
            }

            //查询起点区域
            Dt_AreaInfo dt_AreaInfo = _basicService.AreaInfoService.Repository.QueryFirst(x => x.AreaCode == dt_Area.StartArea);
            if (dt_AreaInfo == null)
            {
                throw new Exception("未找到起点缓存区域信息!");
            }

            //根据起点区域查询有货的缓存点
            Dt_CachePoint dt_CachePoint = _basicService.CachePointService.GetIbStockCachePoint(dt_AreaInfo.Id);
            if (dt_CachePoint == null)
            {
                throw new Exception("未找到有货缓存点!");
            }

            return dt_CachePoint;
        }
        #endregion


        #region agv系统
        /// <summary>
        /// 任务反馈
        /// </summary>
        /// <param name="model"></param>
        public object AGVTaskFeedBack(AGVTaskFeedBackModel model)
        {
            //查询任务信息
            Dt_Task task = Repository.QueryFirst(x => x.TaskId == Convert.ToInt32(model.Task_id));
            // Task_id is converted with Convert.ToInt32 inside the query expression, so a value
            // that is not an integer throws, and nothing in this method catches it. An unknown id
            // returns the anonymous object with code 404 instead of a WebResponseContent.
            if (task == null)
            {
                return new { code = 404, message = "未找到该任务!" };
            }

            //任务开始，将原点置为空，目标点变为有货
            Dt_CachePoint outCachePoint = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == task.SourceAddress);
            // Either end may be a plain station rather than a cache point; a null lookup just
            // skips that side. Only the task id is read from the model, so any feedback for a
            // found task frees the source point, marks the target InStock and ends the task.
            if (outCachePoint != null)
            {
                outCachePoint.PointStatus = UtilConvert.ObjToInt(LocationStatusEnum.Free);
                _basicService.CachePointService.Repository.UpdateData(outCachePoint);
            }
            // The target becomes InStock here without any check of its current status, so a point
            // that was Free or Locked ends up InStock alike.
            Dt_CachePoint inCachePoint = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == task.TargetAddress);
            if (inCachePoint != null)
            {
                inCachePoint.PointStatus = UtilConvert.ObjToInt(LocationStatusEnum.InStock);
                _basicService.CachePointService.Repository.UpdateData(inCachePoint);
            }

            //任务完成移入历史 
            Repository.DeleteAndMoveIntoHty(task, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);
            return new { code = 200, message = "成功" };
        }


        /// <summary>
        /// Returns the first task still in 任务新建, or null when there is none. No ordering is
        /// applied, so which of several new tasks comes back depends on the query result order.
        /// </summary>
        public Dt_Task GetTasks()
        {
            return Repository.QueryFirst(x => x.TaskStatus == UtilConvert.ObjToInt(AGVTaskStatusEnum.任务新建));
        }
        /// <summary>
        /// Matches the tasks that OutboundTasks creates: type Outbound, status 任务执行中, and a
        /// SourceAddress taken from a cache point whose code contains "原材料库", which also contains
        /// "原材料". It returns null when none is running.
        /// </summary>
        public Dt_Task GetTasksout()
        {
            return Repository.QueryFirst(x => x.TaskType == UtilConvert.ObjToInt(TaskTypeEnum.Outbound) && x.SourceAddress.Contains("原材料") && x.TaskStatus == UtilConvert.ObjToInt(AGVTaskStatusEnum.任务执行中));
        }

        /// <summary>
        /// Returns the first cache point whose code contains "成品库" and whose status is InStock, or
        /// null. HCJFree sets such a target InStock when a task into "成品库" finishes.
        /// </summary>
        public Dt_CachePoint GetTasksoin()
        {
            return _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode.Contains("成品库") && x.PointStatus == UtilConvert.ObjToInt(LocationStatusEnum.InStock));
        }
        /// <summary>
        /// 设备类
        /// </summary>
        /// <returns></returns>
        public WCSback EquipmentTask(AGVEunm.AGVTaskEquipment saveModel)
        {
            // Only the first detail of the payload is read. An empty detail list leaves AGVlist
            // null, and any null field makes its ToString() throw; both reach the catch below.
            WCSback webResponse = new WCSback();
            try
            {
                // Only the first detail is stored. A failure comes back as the WCSback error.
                var AGVlist = saveModel.data.detail.FirstOrDefault();
                // Each alarm field is copied as text. Creater is the signed-in user name, or
                // "System" when no user id is set.
                Dt_Equipment dt = new Dt_Equipment()
                {
                    deviceId = AGVlist.deviceId.ToString(),
                    deviceName = AGVlist.deviceName.ToString(),
                    taskNo = AGVlist.taskNo.ToString(),
                    eventId = AGVlist.eventId.ToString(),
                    title = AGVlist.title.ToString(),
                    message = AGVlist.message.ToString(),
                    status = AGVlist.status.ToString(),
                    Creater = App.User.UserId > 0 ? App.User.UserName : "System"
                };
                // The stored rows are what GetConfig reads back; it reports the first record
                // created within the last 1000 seconds.
                _basicService.EquipmentService.AddData(dt);
                webResponse = WCSback.Instance.OK();

            }
            catch (Exception ex)
            {
                webResponse = WCSback.Instance.Error("异常,错误信息:" + ex.Message);
            }
            return webResponse;
        }
        /// <summary>
        /// 打印状态更新
        /// </summary>
        /// <param name="tasknum"></param>
        /// <param name="palletCode"></param>
        /// <returns></returns>
        public WebResponseContent PrintStatusUp(int tasknum, string palletCode)
        {
            // The match needs both TaskNum and PalletCode, so a correct task number with another
            // pallet code reports 打印信息不存在. The value written is PrintEnum.已打印 into the task's
            // Status field, which is separate from TaskStatus.
            WebResponseContent responseContent = new WebResponseContent();
            try
            {
                var dr = Repository.QueryFirst(x => x.TaskNum == tasknum && x.PalletCode == palletCode);
                if (dr == null)
                {
                    return responseContent.Error("打印信息不存在");
                }
                dr.Status = UtilConvert.ObjToInt(PrintEnum.已打印);
                Repository.UpdateData(dr);
                return responseContent.OK();
            }
            catch (Exception ex)
            {
                // On an exception the error is set on responseContent itself and returned after
                // the catch, rather than through WebResponseContent.Instance as the other paths
                // do.
                responseContent.Error("错误:" + ex.Message);
            }

            return responseContent;
        }
        /// <summary>
        /// 设备告警通知接口
        /// </summary>
        /// <returns></returns>
        public WebResponseContent GetConfig()
        {
            // When no equipment row is newer than the window, this freshly constructed response is
            // returned unchanged, with no data and no OK or Error call.
            WebResponseContent responseContent = new WebResponseContent();
            // 获取当前时间
            DateTime now = DateTime.Now;
            // The window goes back 1000 seconds, which is 16 minutes 40 seconds. The first record in
            // that window is returned.
            DateTime windowStart = now.AddSeconds(-1000);
            // 执行查询
            Dt_Equipment equipment = _basicService.EquipmentService.Repository.QueryFirst(x => x.CreateDate > windowStart);
            if (equipment != null)
            {
                // The message is one string of labelled fields separated by three spaces; eventId
                // is appended without a label. Each field's ToString() throws if that field is
                // null, and nothing here catches it.
                string data = "设备id" + equipment.deviceId.ToString() + "   设备名称" + equipment.deviceName.ToString() + "   任务号" + equipment.taskNo.ToString() + "   " + equipment.eventId.ToString() + "   告警标题" + equipment.title.ToString() + "   告警内容" + equipment.message.ToString() + "   告警状态" + equipment.status.ToString();
                responseContent = WebResponseContent.Instance.OK(null, data);
            }
            return responseContent;
        }

        /// <summary>
        /// 任务状态更新
        /// </summary>
        /// <param name="feedback"></param>
        /// <returns></returns>
        public WCSback UpdateAgvTask(AGVEunm.AGVTaskFeedback feedback)
        {
            try
            {
                // Only the first detail of the feedback is handled. taskNo and taskState are both
                // converted through UtilConvert.ObjToInt before the lookup.
                WCSback webResponse = new WCSback();
                var tasklist = feedback.data.detail.FirstOrDefault();
                int tasknum = UtilConvert.ObjToInt(tasklist.taskNo);//任务号
                int taskState = UtilConvert.ObjToInt(tasklist.taskState);

                // First() throws on an empty result, so an unknown task number comes back through
                // the catch as a WCSback error with the exception message.
                Dt_Task task = Repository.QueryData(x => x.TaskNum == tasknum).First();
                if (task != null)
                {
                    Update(task, taskState);
                    webResponse.code = 200;
                    webResponse.message = "处理成功";
                }
                // When a task is found the reply carries code 200 whatever the state value was; a
                // state that Update does not handle still reports 处理成功 after Update changes
                // nothing.
                return webResponse;
            }
            catch (Exception ex)
            {
                return WCSback.Instance.Error(ex.Message);
            }
        }

        private void Update(Dt_Task task, int taskState)
        {
            // Blocks the request thread for one second on every call, whatever the state. State 99
            // completes the task, 90 cancels it and 60 moves it to 任务交付. Any other value leaves
            // the task as it is.
            Thread.Sleep(1000);
            //执行完成
            if (taskState == 99)
            {
                //更改任务状态为已完成
                int Status = UtilConvert.ObjToInt(AGVTaskStatusEnum.任务完成);
                //任务移入历史表
                _taskHtyService.AddTaskHty(task, Status);
                // Only this completion branch calls HCJFree. The cancel branch below writes
                // history and deletes the task without changing any cache-point status.
                HCJFree(task, Status);
                Repository.DeleteData(task);
                WriteLog.GetLog("无人叉车任务完成").Write("任务号：" + task.TaskNum, "无人叉车任务完成");
            }
            //任务取消
            else if (taskState == 90)
            {
                // The cancelled task is recorded with 任务取消 and removed from the live table.
                int Status = UtilConvert.ObjToInt(AGVTaskStatusEnum.任务取消);
                _taskHtyService.AddTaskHty(task, Status);
                Repository.DeleteData(task);
                WriteLog.GetLog("无人叉车任务取消").Write("任务号：" + task.TaskNum, "无人叉车任务取消");
            }
            //任务进行中
            else if (taskState == 60)
            {
                // State 60 is stored as 任务交付, which GetAGVTaskData and GetAGVTaskDataCP label 执行中.
                task.TaskStatus = UtilConvert.ObjToInt(AGVTaskStatusEnum.任务交付);
                Repository.UpdateData(task);
            }
        }

        /// <summary>
        /// AGV任务撤销
        /// </summary>
        /// <param name="tasknum"></param>
        /// <returns></returns>
        public WebResponseContent AGVTaskrevokes(int tasknum)
        {
            try
            {
                // QueryFirst returns null for an unknown number; reading dt.TaskNum below then
                // throws, and the catch returns the exception message as an Error.
                Dt_Task dt = Repository.QueryFirst(x => x.TaskNum == tasknum);


                AGVEunm.AGVTaskrevoke agv = new AGVEunm.AGVTaskrevoke();
                revoke data = new revoke();
                Taskrevoke taskrevoke = new Taskrevoke();
                taskrevoke.taskNo = dt.TaskNum.ToString();
                taskrevoke.stateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // "90" is the same code that Update treats as cancellation when it arrives back
                // through UpdateAgvTask.
                taskrevoke.taskState = "90";
                taskrevoke.toLoc = dt.TargetAddress.ToString();

                // Both times are formatted as local time, yyyy-MM-dd HH:mm:ss; taskDate is the
                // task's CreateDate and stateTime the current time.
                taskrevoke.taskDate = dt.CreateDate.ToString("yyyy-MM-dd HH:mm:ss");
                data.detail.Add(taskrevoke);
                agv.data = data;
                // The signature takes two MD5 rounds, each a lowercase hex string from GetMD5Hex.
                // The first hashes the salt-and-key string; the second hashes that digest joined
                // with the secret, the timestamp and the same timestamp again as uniquestr. The
                // timestamp is computed once in Unix milliseconds, so the value signed is the
                // value sent.
                var timestampMilliseconds = new DateTimeOffset(System.DateTime.Now).ToUnixTimeMilliseconds();
                string appkeystr = "appsalt=YOUR_APP_SALT" + "&appkey=YOUR_APP_KEY";
                string md5appkeystr = GetMD5Hex(appkeystr);
                string str = md5appkeystr + "&appsecret=YOUR_APP_SECRET&timestamp=" + timestampMilliseconds + "&uniquestr=" + timestampMilliseconds;
                string sign = GetMD5Hex(str);
                // appkey, timestamp and sign are passed to HttpHelper.Post as its fourth argument,
                // next to the JSON body. The timestamp must be the same number that went into the
                // signature above.
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("appkey", "YOUR_APP_KEY");
                dic.Add("timestamp", timestampMilliseconds.ToString());
                dic.Add("sign", sign);
                var json = JsonConvert.SerializeObject(agv);
                // The reply is parsed as WebResponseContent and judged by success, and the error
                // text is taken from msg. The WCS calls in this class test Status and Message
                // instead.
                WebResponseContent webUpper = JsonConvert.DeserializeObject<WebResponseContent>(HttpHelper.Post(agvUrl, json, "application/json", dic));
                // Success only reports OK. The local task row is left unchanged here, unlike
                // AGVTaskEnds, which moves the task to history after the AGV side accepts.
                if (webUpper.success)
                {
                    return WebResponseContent.Instance.OK();
                }
                return WebResponseContent.Instance.Error(webUpper.msg);
            }
            catch (Exception ex)
            {
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// AGV任务继续
        /// </summary>
        /// <param name="tasknum"></param>
        /// <returns></returns>
        public WebResponseContent AGVTaskConts(int tasknum)
        {
            try
            {
                // Uses the same signing, headers and agvUrl as AGVTaskrevokes. The payload carries
                // only the task number, and the local task is not modified on either outcome.
                Dt_Task dt = Repository.QueryFirst(x => x.TaskNum == tasknum);

                AGVEunm.AGVTaskCont agv = new AGVEunm.AGVTaskCont();
                Cont data = new Cont();
                TaskCont taskCont = new TaskCont();
                taskCont.taskNo = dt.TaskNum.ToString();
                data.detail.Add(taskCont);
                agv.data = data;
                var timestampMilliseconds = new DateTimeOffset(System.DateTime.Now).ToUnixTimeMilliseconds();
                string appkeystr = "appsalt=YOUR_APP_SALT" + "&appkey=YOUR_APP_KEY";
                string md5appkeystr = GetMD5Hex(appkeystr);
                string str = md5appkeystr + "&appsecret=YOUR_APP_SECRET&timestamp=" + timestampMilliseconds + "&uniquestr=" + timestampMilliseconds;
                string sign = GetMD5Hex(str);
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("appkey", "YOUR_APP_KEY");
                dic.Add("timestamp", timestampMilliseconds.ToString());
                dic.Add("sign", sign);
                var json = JsonConvert.SerializeObject(agv);


                // The raw reply string is deserialised before success is read; a reply that is not
                // JSON throws and is returned by the catch as an Error.
                WebResponseContent webUpper = JsonConvert.DeserializeObject<WebResponseContent>(HttpHelper.Post(agvUrl, json, "application/json", dic));
                if (webUpper.success)
                {
                    return WebResponseContent.Instance.OK();
                }
                return WebResponseContent.Instance.Error(webUpper.msg);

            }
            catch (Exception ex)
            {

                return WebResponseContent.Instance.Error(ex.Message);
            }

        }
        /// <summary>
        /// AGV任务完成
        /// </summary>
        /// <param name="tasknum"></param>
        /// <returns></returns>
        public WebResponseContent AGVTaskEnds(int tasknum)
        {
            try
            {
                Dt_Task dt = Repository.QueryFirst(x => x.TaskNum == tasknum);

                AGVEunm.AGVTaskEnd agv = new AGVEunm.AGVTaskEnd();
                End data = new End();
                TaskEnd agvTaskEnd = new TaskEnd();
                agvTaskEnd.taskNo = dt.TaskNum.ToString();
                // goBack is sent as "1" on every end request; the task number is the only other
                // field.
                agvTaskEnd.goBack = "1";
                data.detail.Add(agvTaskEnd);
                agv.data = data;
                var timestampMilliseconds = new DateTimeOffset(System.DateTime.Now).ToUnixTimeMilliseconds();
                string appkeystr = "appsalt=YOUR_APP_SALT" + "&appkey=YOUR_APP_KEY";
                string md5appkeystr = GetMD5Hex(appkeystr);
                string str = md5appkeystr + "&appsecret=YOUR_APP_SECRET&timestamp=" + timestampMilliseconds + "&uniquestr=" + timestampMilliseconds;
                string sign = GetMD5Hex(str);
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("appkey", "YOUR_APP_KEY");
                dic.Add("timestamp", timestampMilliseconds.ToString());
                dic.Add("sign", sign);
                var json = JsonConvert.SerializeObject(agv);
                WebResponseContent webUpper = JsonConvert.DeserializeObject<WebResponseContent>(HttpHelper.Post(agvUrl, json, "application/json", dic));
                // Only after the AGV side accepts is the task recorded with 任务完成 and deleted.
                // HCJFree is not called on this path, so cache-point statuses stay as they were.
                if (webUpper.success)
                {
                    int Status = UtilConvert.ObjToInt(AGVTaskStatusEnum.任务完成);
                    _taskHtyService.AddTaskHty(dt, Status);
                    Repository.DeleteData(dt);
                    return WebResponseContent.Instance.OK();
                }
                return WebResponseContent.Instance.Error(webUpper.msg);
            }
            catch (Exception ex)
            {

                return WebResponseContent.Instance.Error(ex.Message);
            }

        }

        /// <summary>
        /// AGV任务暂停
        /// </summary>
        /// <param name="tasknum"></param>
        /// <returns></returns>
        public WebResponseContent AGVTaskSuspends(int tasknum)
        {
            try
            {
                // Posts to the WCS base url with the path AGVTaskSuspend/ through the typed
                // HttpHelper.Post overload, without the appkey signature used by revoke, continue
                // and end. An unknown task number throws on dt.TaskNum and is returned by the
                // catch.
                Dt_Task dt = Repository.QueryFirst(x => x.TaskNum == tasknum);

                AGVEunm.AGVTaskSuspend agv = new AGVEunm.AGVTaskSuspend();
                Suspend data = new Suspend();
                TaskSuspend taskSuspend = new TaskSuspend();
                taskSuspend.taskNo = dt.TaskNum.ToString();
                data.detail.Add(taskSuspend);
                agv.data = data;
                // A suspended task stays a live task, so that it can be recovered.
                WebResponseContent webUpper = HttpHelper.Post<WebResponseContent>(url + "AGVTaskSuspend/", agv, "暂停任务");
                if (webUpper.success)
                {
                    return WebResponseContent.Instance.OK();
                }
                return WebResponseContent.Instance.Error(webUpper.msg);
            }
            catch (Exception ex)
            {
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// AGV任务恢复
        /// </summary>
        /// <param name="tasknum"></param>
        /// <returns></returns>
        public WebResponseContent AGVTaskRecoverys(int tasknum)
        {
            try
            {
                // Mirror of AGVTaskSuspends with the path AGVTaskRecovery/; the local task row is
                // not touched on either outcome.
                Dt_Task dt = Repository.QueryFirst(x => x.TaskNum == tasknum);

                AGVEunm.AGVTaskRecovery agv = new AGVEunm.AGVTaskRecovery();
                Recovery data = new Recovery();
                TaskRecovery taskRecovery = new TaskRecovery();
                taskRecovery.taskNo = dt.TaskNum.ToString();
                data.detail.Add(taskRecovery);
                agv.data = data;
                WebResponseContent webUpper = HttpHelper.Post<WebResponseContent>(url + "AGVTaskRecovery/", agv, "恢复任务");
                if (webUpper.success)
                {
                    return WebResponseContent.Instance.OK();
                }
                return WebResponseContent.Instance.Error(webUpper.msg);
            }
            catch (Exception ex)
            {
                return WebResponseContent.Instance.Error(ex.Message);
            }

        }

        public string GetMD5Hex(string appkeystr)
        {
            // Hashes the UTF-8 bytes of the input and writes each of the 16 MD5 bytes as two
            // lowercase hex digits, giving a 32-character string; a byte of 0x0A becomes "0a". The
            // MD5 instance is disposed when the using block ends.
            using (MD5 md5 = MD5.Create())

            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(appkeystr);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("x2")); // 转换为16进制字符串
                }
                return sb.ToString();
            }
        }
        #endregion
        /// <summary>
        /// 空托盘入库任务
        /// </summary>
        /// <param name="saveModel"></param>
        /// <returns></returns>
        public WebResponseContent EmptyInTask(SaveModel saveModel)
        {
            // The whole sequence of checks and the insert runs while holding the shared lockObj.
            // Without it, a concurrent request for the same station could pass the checks before
            // this task and its locks are written.
            lock (lockObj)
            {
                WebResponseContent webResponse = new WebResponseContent();
                try
                {
                    // A null value in MainData makes ToString() throw, which the catch turns into
                    // an error. An empty string is rejected just below.
                    string stationcode = saveModel.MainData["stationcode"].ToString();//站台
                    string PalletCode = saveModel.MainData["PalletCode"].ToString();//物料
                    if (stationcode == "" || PalletCode == "")
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据不能为空");
                    }

                    // The target is the first Free cache point whose code contains "KTRHCK" and
                    // whose Materialtype equals the scanned code. Despite the variable name, the
                    // scanned PalletCode is compared as a material type here and in every check
                    // below.
                    Dt_CachePoint cachePoint = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode.Contains("KTRHCK") && x.Materialtype == PalletCode && x.PointStatus == LocationStatusEnum.Free.ObjToInt());
                    if (cachePoint == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:未找到空托库出库位可用缓存架");
                    }

                    // The station must exist with this material type, must be Free, and must not
                    // appear as source or target of any live task. These are separate queries, so
                    // a Free station with another material type fails the first check.
                    Dt_CachePoint cachePointstation = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == stationcode && x.Materialtype == PalletCode);
                    if (cachePointstation == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据异常，未找到此缓存架或物料类型不匹配");
                    }
                    Dt_CachePoint cachePointFree = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == stationcode && x.PointStatus == LocationStatusEnum.Free.ObjToInt());
                    if (cachePointFree == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据异常，此缓存点已被锁定");
                    }
                    // Any live task at the station blocks a new one, whatever its type or status,
                    // until that task is deleted by completion or cancellation.
                    if (Repository.QueryFirst(x => x.SourceAddress == stationcode || x.TargetAddress == stationcode) != null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:该站点已存在任务");
                    }

                    // Materialtype carries the scanned code while PalletCode, CurrentAddress,
                    // NextAddress and Roadway stay empty. The task is created as 人工任务 in 任务新建 with
                    // Grade 1 and Depth 1.
                    Dt_Task task = new Dt_Task
                    {
                        CurrentAddress = "",
                        Grade = 1,
                        NextAddress = "",
                        PalletCode = "",
                        Roadway = "",
                        SourceAddress = stationcode,
                        TargetAddress = cachePoint.PointCode,
                        TaskStatus = AGVTaskStatusEnum.任务新建.ObjToInt(),
                        TaskType = TaskTypeEnum.人工任务.ObjToInt(),
                        Depth = 1,
                        Materialtype = PalletCode,
                        TaskNum = Repository.GetTaskNum("SeqTaskNum"),
                        Creater = App.User.UserId > 0 ? App.User.UserName : "System"
                    };
                    List<Dt_Task> dt_Tasks = new List<Dt_Task>();
                    dt_Tasks.Add(task);

                    Repository.AddData(dt_Tasks);
                    // HCJLock runs after the insert and sets both the station and the target point
                    // to Locked. That is what makes the Free checks above fail for the next
                    // request at either point.
                    HCJLock(task);
                    webResponse = WebResponseContent.Instance.OK();

                }
                catch (Exception ex)
                {
                    webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:" + ex.Message);
                }

                return webResponse;

            }
        }
        /// <summary>
        /// 空托盘出库任务
        /// </summary>
        /// <param name="saveModel"></param>
        /// <returns></returns>
        public WebResponseContent EmptyOutTask(SaveModel saveModel)
        {
            // Same checks, lock and task shape as EmptyInTask: the station is the source and the
            // target is a Free "KTRHCK" point with the same material type. Only the error texts
            // differ.
            lock (lockObj)
            {
                WebResponseContent webResponse = new WebResponseContent();
                try
                {
                    string stationcode = saveModel.MainData["stationcode"].ToString();//站台
                    string PalletCode = saveModel.MainData["PalletCode"].ToString();//物料类型
                    if (stationcode == "" || PalletCode == "")
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据不能为空");
                    }
                    Dt_CachePoint cachePoint = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode.Contains("KTRHCK") && x.Materialtype == PalletCode && x.PointStatus == LocationStatusEnum.Free.ObjToInt());
                    if (cachePoint == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:未找到空托库入库位可用缓存架");
                    }
                    Dt_CachePoint cachePointstation = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == stationcode && x.Materialtype == PalletCode);
                    if (cachePointstation == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据异常，未找到此缓存架或物料类型不匹配");
                    }
                    Dt_CachePoint cachePointFree = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == stationcode && x.PointStatus == LocationStatusEnum.Free.ObjToInt());
                    if (cachePointFree == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据异常，此缓存点已被锁定");
                    }
                    if (Repository.QueryFirst(x => x.SourceAddress == stationcode || x.TargetAddress == stationcode) != null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:该站点已存在任务");
                    }
                    //小车带到缓存架移位
                    Dt_Task task = new Dt_Task
                    {
                        CurrentAddress = "",
                        Grade = 1,
                        NextAddress = "",
                        PalletCode = "",
                        Roadway = "",
                        SourceAddress = stationcode,
                        TargetAddress = cachePoint.PointCode,
                        TaskStatus = AGVTaskStatusEnum.任务新建.ObjToInt(),
                        TaskType = TaskTypeEnum.人工任务.ObjToInt(),
                        Depth = 1,
                        Materialtype = PalletCode,
                        TaskNum = Repository.GetTaskNum("SeqTaskNum"),
                        Creater = App.User.UserId > 0 ? App.User.UserName : "System"
                    };

                    List<Dt_Task> dt_Tasks = new List<Dt_Task>();
                    dt_Tasks.Add(task);
                    // The task is inserted before HCJLock; if locking throws, the catch reports an
                    // error while the task row stays.
                    Repository.AddData(dt_Tasks);
                    HCJLock(task);
                    webResponse = WebResponseContent.Instance.OK();

                }
                catch (Exception ex)
                {
                    webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:" + ex.Message);
                }

                return webResponse;

            }
        }
        /// <summary>
        /// 半成品出库任务生成
        /// </summary>
        /// <param name="saveModel"></param>
        /// <returns></returns>
        public WebResponseContent PartiallyTask(SaveModel saveModel)
        {
            // Needs a third key, toaddress. The target is the first Free point whose PointName
            // equals it and whose Materialtype matches the scanned code, so toaddress "A" picks
            // any Free point named A with that material type.
            lock (lockObj)
            {
                WebResponseContent webResponse = new WebResponseContent();
                try
                {
                    string stationcode = saveModel.MainData["stationcode"].ToString();//站台
                    string PalletCode = saveModel.MainData["PalletCode"].ToString();//物料类型
                    string toaddress = saveModel.MainData["toaddress"].ToString();//终点
                    if (stationcode == "" || PalletCode == "" || toaddress == "")
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据不能为空");
                    }
                    Dt_CachePoint cachePointend = _basicService.CachePointService.Repository.QueryFirst(x => x.Materialtype == PalletCode && x.PointName == toaddress && x.PointStatus == LocationStatusEnum.Free.ObjToInt());
                    if (cachePointend == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:未找到终点区域可用缓存架");
                    }

                    // The station checks match EmptyInTask: it must exist with this material type,
                    // be Free, and have no live task as source or target.
                    Dt_CachePoint cachePoint = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == stationcode && x.Materialtype == PalletCode);
                    if (cachePoint == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据异常，未找到此缓存架或物料类型不匹配");
                    }
                    Dt_CachePoint cachePointFree = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == stationcode && x.PointStatus == LocationStatusEnum.Free.ObjToInt());
                    if (cachePointFree == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据异常，此缓存点已被锁定");
                    }
                    if (Repository.QueryFirst(x => x.SourceAddress == stationcode || x.TargetAddress == stationcode) != null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:该站点已存在任务");
                    }
                    //小车带到缓存架移位

                    Dt_Task task = new Dt_Task
                    {
                        CurrentAddress = "",
                        Grade = 1,
                        NextAddress = "",
                        PalletCode = "",
                        Roadway = "",
                        SourceAddress = stationcode,
                        TargetAddress = cachePointend.PointCode,
                        TaskStatus = AGVTaskStatusEnum.任务新建.ObjToInt(),
                        TaskType = TaskTypeEnum.人工任务.ObjToInt(),
                        Depth = 1,
                        Materialtype = PalletCode,
                        TaskNum = Repository.GetTaskNum("SeqTaskNum"),
                        Creater = App.User.UserId > 0 ? App.User.UserName : "System",

                    };

                    List<Dt_Task> dt_Tasks = new List<Dt_Task>();
                    dt_Tasks.Add(task);
                    // The task goes from the station to the chosen point under lockObj, and
                    // HCJLock then locks both of them.
                    Repository.AddData(dt_Tasks);
                    HCJLock(task);
                    webResponse = WebResponseContent.Instance.OK();

                }
                catch (Exception ex)
                {
                    webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:" + ex.Message);
                }

                return webResponse;

            }
        }
        /// <summary>
        /// 收货接口
        /// </summary>
        /// <param name="saveModel"></param>
        /// <returns></returns>
        public WebResponseContent ConfirmTask(SaveModel saveModel)
        {
            // Runs without lockObj. It returns a station to Free when the station has the scanned
            // material type, is Locked or InStock, and no live task still references it. A pallet
            // can therefore only be confirmed after its carry task has been completed or
            // cancelled.
            WebResponseContent webResponse = new WebResponseContent();
            try
            {
                string stationcode = saveModel.MainData["stationcode"].ToString();//站台
                string PalletCode = saveModel.MainData["PalletCode"].ToString();//物料
                if (stationcode == "" || PalletCode == "")
                {
                    return webResponse = WebResponseContent.Instance.Error("收货异常,错误信息:扫码数据不能为空");
                }
                // The status filter accepts both Locked and InStock. A Free station fails with
                // 缓存位不是锁定状态, even when it otherwise matches.
                Dt_CachePoint cachePoint = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == stationcode && x.Materialtype == PalletCode && (x.PointStatus == LocationStatusEnum.Locked.ObjToInt() || x.PointStatus == LocationStatusEnum.InStock.ObjToInt()));
                if (cachePoint == null)
                {
                    return webResponse = WebResponseContent.Instance.Error("收货异常,错误信息:缓存位不是锁定状态");
                }

                Dt_CachePoint cachePointstation = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == stationcode && x.Materialtype == PalletCode);
                if (cachePointstation == null)
                {
                    return webResponse = WebResponseContent.Instance.Error("收货异常,错误信息:扫码数据异常，未找到此缓存架或物料类型不匹配");
                }

                // Any live task with the station as source or target blocks the confirmation, so
                // the point is not freed while a carry is still assigned to it.
                if (Repository.QueryFirst(x => x.SourceAddress == stationcode || x.TargetAddress == stationcode) != null)
                {
                    return webResponse = WebResponseContent.Instance.Error("收货异常,错误信息:该站点已存在任务");
                }
                //修改缓存状态
                cachePoint.PointStatus = UtilConvert.ObjToInt(LocationStatusEnum.Free);
                // Only the status changes; the point's Materialtype and other fields stay as they
                // were for the next request.
                _basicService.CachePointService.Repository.UpdateData(cachePoint);

                webResponse = WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                webResponse = WebResponseContent.Instance.Error("收货异常,错误信息:" + ex.Message);
            }


            return webResponse;

        }

        /// <summary>
        /// 生成入库任务
        /// </summary>
        /// <param name="stationCode"></param>
        /// <returns></returns>
        public WebResponseContent GenerateInboundTask(string stationCode, int taskType, string palletCode)
        {
            // Dispatches by reflection: the TaskTypeEnum name for taskType plus "Request" must
            // name a public method taking (stationCode, palletCode). TaskTypeEnum.PalletInbound
            // resolves to PalletInboundRequest and TaskTypeEnum.Inbound to InboundRequest.
            string name = Enum.GetName(typeof(TaskTypeEnum), taskType);
            var method = this.GetType().GetMethod(name + "Request");
            // An undefined taskType makes Enum.GetName return null, so the lookup is for "Request"
            // alone; when that finds nothing, the caller gets 未找到该任务类型业务.
            if (method != null)
            {
                // Invoke wraps any exception from the target in a TargetInvocationException. Both
                // request methods catch their own exceptions and return an Error instead.
                WebResponseContent contenResult = (WebResponseContent)method.Invoke(this, new object[] { stationCode, palletCode });
                if (contenResult != null)
                {
                    return contenResult;
                }
            }
            else
            {
                return WebResponseContent.Instance.Error("未找到该任务类型业务");
            }
            // Reached only when the invoked method returns null.
            return WebResponseContent.Instance.Error("错误");

        }

        /// <summary>
        /// 组托空盘入库业务
        /// </summary>
        /// <param name="stationCode"></param>
        /// <param name="palletCode"></param>
        /// <returns></returns>
        public WebResponseContent PalletInboundRequest(string stationCode, string palletCode)
        {
            // Passes isCheckStock false, so the pallet must not exist in stock at all.
            // AssignLocUpdateData is then told not to touch stock, so it locks the location with
            // StatusEnum.Lock and lowers the task Grade to 1.
            WebResponseContent responseContent = new WebResponseContent();
            try
            {
                (bool Status, string Message) = CheckRequestInbound(stationCode, palletCode, false);
                if (!Status)
                {
                    return responseContent = WebResponseContent.Instance.Error(Message);
                }

                responseContent = AssignLocUpdateData(stationCode, TaskTypeEnum.PalletInbound.ObjToInt(), palletCode, false);
            }
            catch (Exception ex)
            {
                responseContent = WebResponseContent.Instance.Error(ex.Message ?? "");
            }
            return responseContent;
        }
        /// <summary>
        /// 入库任务请求
        /// </summary>
        /// <param name="stationCode"></param>
        /// <param name="palletCode"></param>
        /// <returns></returns>
        public WebResponseContent InboundRequest(string stationCode, string palletCode)
        {
            WebResponseContent responseContent = new WebResponseContent();
            try
            {
                // The stock record is read once and passed to both the check and the assignment,
                // so AssignLocUpdateData later sets StockStatus to InBound on the same object that
                // was checked.
                Dt_StockInfo stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(palletCode);
                (bool Status, string Message) = CheckRequestInbound(stationCode, palletCode, true, stockInfo);
                if (!Status)
                {
                    return responseContent = WebResponseContent.Instance.Error(Message);
                }

                responseContent = AssignLocUpdateData(stationCode, TaskTypeEnum.Inbound.ObjToInt(), palletCode, true, stockInfo);
            }
            catch (Exception ex)
            {
                responseContent = WebResponseContent.Instance.Error(ex.Message ?? "");
            }
            return responseContent;
        }

        /// <summary>
        /// 分配货位,货位库存更新
        /// </summary>
        /// <param name="stationCode"></param>
        /// <param name="taskType"></param>
        /// <param name="palletCode"></param>
        /// <param name="isUpdateStock"></param>
        /// <param name="stockInfo"></param>
        /// <returns></returns>
        private WebResponseContent AssignLocUpdateData(string stationCode, int taskType, string palletCode, bool isUpdateStock = true, Dt_StockInfo stockInfo = null, string orderNo = "")
        {
            WebResponseContent responseContent = new WebResponseContent();
            try
            {
                // One transaction covers the task insert, the location and stock updates and the
                // status-change record. It commits only after WCS accepts the task at
                // ReceiveTask/.
                _unitOfWorkManage.BeginTran();  //开启事务
                // AssignLocation(stationCode, taskType) picks the target location; a null result
                // ends with 未找到可分配货位.
                Dt_LocationInfo locationInfo = _basicService.LocationInfoService.AssignLocation(stationCode, taskType);
                if (locationInfo != null)
                {
                    List<Dt_Task> tasks = new List<Dt_Task>();
                    // The task starts at the station in InBoundWaiting with Grade 2, which the
                    // empty-pallet branch below lowers to 1. Depth and Roadway come from the
                    // assigned location, and CreateDate and Creater are not set here.
                    Dt_Task task = new Dt_Task
                    {
                        CurrentAddress = stationCode,
                        Grade = 2,
                        PalletCode = palletCode,
                        NextAddress = locationInfo.LocationCode,
                        Roadway = locationInfo.RoadwayNo,
                        SourceAddress = stationCode,
                        TargetAddress = locationInfo.LocationCode,
                        TaskStatus = InTaskStatusEnum.InBoundWaiting.ObjToInt(),
                        TaskType = taskType,
                        Depth = locationInfo.Depth,
                        TaskNum = Repository.GetTaskNum("SeqTaskNum")
                    };
                    // The task row is inserted before the location is locked, so both writes
                    // belong to the same transaction and a rejected WCS post below removes both.
                    Repository.AddData(task);

                    // The status before the change is kept so that AddLocationStatusChangeRecord
                    // below can store both the old and the new value.
                    int locationStatus = locationInfo.LocationStatus; //记录原库存状态
                    if (isUpdateStock)
                    {
                        // Goods inbound locks the location as LocationStatusEnum.Locked. Depth 2
                        // locations also go through UpdateLocationLock with this task's number.
                        locationInfo.LocationStatus = UtilConvert.ObjToInt(LocationStatusEnum.Locked);
                        if (locationInfo.Depth == 2)
                        {
                            _basicService.LocationInfoService.UpdateLocationLock(locationInfo, task.TaskNum, StockChangeType.Inbound.ObjToInt(), false);
                        }
                        if (stockInfo != null && stockInfo.Details != null && stockInfo.Details.Count > 0)
                        {
                            // orderNo is replaced by the first stock detail's OrderNo, or "" when
                            // that is null, and the stock moves to InBound. Stock without details
                            // returns 未找到库存信息.
                            orderNo = stockInfo.Details.FirstOrDefault()?.OrderNo ?? "";
                            stockInfo.StockStatus = StockStatusEmun.InBound.ObjToInt();
                            _stockService.StockInfoService.Repository.UpdateData(stockInfo);
                        }
                        else
                        {
                            return responseContent = WebResponseContent.Instance.Error("未找到库存信息");
                        }
                    }
                    else
                    {
                        // The empty-pallet path uses StatusEnum.Lock instead of
                        // LocationStatusEnum.Locked. RelocationTasks treats either value as
                        // locked.
                        locationInfo.LocationStatus = UtilConvert.ObjToInt(StatusEnum.Lock);
                        if (locationInfo.Depth == 2)
                        {
                            _basicService.LocationInfoService.UpdateLocationLock(locationInfo, task.TaskNum, StockChangeType.Inbound.ObjToInt(), false);
                        }

                        task.Grade = 1;
                    }
                    // The location is saved with its new status before the change record and
                    // before the WCS post.
                    _basicService.LocationInfoService.Repository.UpdateData(locationInfo);

                    tasks.Add(task);

                    _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(locationInfo, locationStatus, StockChangeType.Inbound.ObjToInt(), orderNo, task.TaskNum);

                    // The posted list holds only this task. A false Status rolls back everything
                    // written above, including the task row, and returns the WCS message.
                    WebResponseContent result = HttpHelper.Post<WebResponseContent>(url + "ReceiveTask/", tasks, "入库任务下发");
                    if (!result.Status)
                    {
                        _unitOfWorkManage.RollbackTran();
                        return responseContent = WebResponseContent.Instance.Error(result.Message ?? "");
                    }

                    _unitOfWorkManage.CommitTran();
                    return responseContent = WebResponseContent.Instance.OK();
                }

                else { return responseContent = WebResponseContent.Instance.Error("未找到可分配货位"); }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by HttpHelper.Post, rolls the transaction
                // back and returns the message.
                _unitOfWorkManage.RollbackTran();
                responseContent = WebResponseContent.Instance.Error(ex.Message ?? "");
            }
            return responseContent;
        }

        /// <summary>
        /// 入库任务申请校验
        /// </summary>
        /// <param name="stationCode"></param>
        /// <param name="palletCode"></param>
        /// <param name="isCheckStock"></param>
        /// <param name="stockInfo"></param>
        /// <returns></returns>
        private (bool Status, string Message) CheckRequestInbound(string stationCode, string palletCode, bool isCheckStock = true, Dt_StockInfo stockInfo = null)
        {
            // The checks run in order and the first failure wins: first any live task with this
            // pallet, then an InBoundWaiting task at this station as SourceAddress or
            // CurrentAddress, then the stock rules below.
            if (Repository.QueryFirst(x => x.PalletCode == palletCode) != null)
            {
                return (false, "该托盘号已有任务!");
            }
            //校验是否存在相同站台 任务状态是入库等待的任务
            if (Repository.QueryFirst(x => (x.SourceAddress == stationCode || x.CurrentAddress == stationCode) && x.TaskStatus == (int)InTaskStatusEnum.InBoundWaiting) != null)
            {
                return (false, "当前入库站台已有一条新建任务!");
            }
            // With isCheckStock, the grouped stock must exist, be New, have no LocationCode and
            // have at least one detail. Without it, the pallet must not exist in stock at all.
            if (isCheckStock)
            {
                if (stockInfo == null)
                {
                    return (false, "未找到组盘信息!");
                }
                if (stockInfo.StockStatus != StockStatusEmun.New.ObjToInt())
                {
                    return (false, "该组盘状态不可入库!");
                }
                if (!string.IsNullOrEmpty(stockInfo.LocationCode))
                {
                    return (false, "该托盘已绑定货位!");
                }
                if (stockInfo.Details == null || stockInfo.Details.Count == 0)
                {
                    return (false, "没有库存明细信息!");
                }
            }
            else
            {
                // Used by the empty-pallet path: any stock row with this pallet code, in any
                // status, blocks the request.
                if (_stockService.StockInfoService.Repository.QueryFirst(x => x.PalletCode == palletCode) != null)
                {
                    return (false, "该托盘已存在库内!");
                }
            }
            return (true, "成功!");
        }
        /// <summary>
        /// 小车组盘放货入库任务
        /// </summary>
        /// <param name="saveModel"></param>
        /// <returns></returns>
        public WebResponseContent InboundTask(SaveModel saveModel)
        {
            // The target is the first Free point whose code contains "成品库" and whose PointName
            // contains the scanned PointName, so a short name can match several racks and
            // QueryFirst takes one of them. Unlike the other cache-point requests, the task type
            // is Inbound and no Creater is set.
            lock (lockObj)
            {
                WebResponseContent webResponse = new WebResponseContent();
                try
                {
                    string stationcode = saveModel.MainData["stationcode"].ToString();//站台
                    string PalletCode = saveModel.MainData["PalletCode"].ToString();//物料类型
                    string PointName = saveModel.MainData["PointName"].ToString();//缓存架名称
                    if (stationcode == "" || PalletCode == "" || PointName == "")
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据不能为空");
                    }
                    Dt_CachePoint cachePointfinished = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode.Contains("成品库") && x.PointName.Contains(PointName) && x.PointStatus == LocationStatusEnum.Free.ObjToInt());
                    if (cachePointfinished == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:未找到成品库可用存放缓存架");
                    }

                    // The station checks match the other cache-point requests: it must exist with
                    // this material type, be Free, and have no live task.
                    Dt_CachePoint cachePoint = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == stationcode && x.Materialtype == PalletCode);
                    if (cachePoint == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据异常，未找到此缓存架或物料类型不匹配");
                    }
                    Dt_CachePoint cachePointFree = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == stationcode && x.PointStatus == LocationStatusEnum.Free.ObjToInt());
                    if (cachePointFree == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据异常，此缓存点已被锁定");
                    }
                    if (Repository.QueryFirst(x => x.SourceAddress == stationcode || x.TargetAddress == stationcode) != null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:该站点已存在任务");
                    }
                    //小车带到缓存架移位

                    Dt_Task task = new Dt_Task
                    {
                        CurrentAddress = "",
                        Grade = 1,
                        NextAddress = "",
                        PalletCode = "",
                        Roadway = "",
                        SourceAddress = stationcode,
                        TargetAddress = cachePointfinished.PointCode,
                        TaskStatus = AGVTaskStatusEnum.任务新建.ObjToInt(),
                        TaskType = TaskTypeEnum.Inbound.ObjToInt(),
                        Materialtype = PalletCode,
                        Depth = 1,
                        TaskNum = Repository.GetTaskNum("SeqTaskNum")
                    };

                    List<Dt_Task> dt_Tasks = new List<Dt_Task>();
                    dt_Tasks.Add(task);
                    // When the task finishes, HCJFree finds "成品库" in the target and marks that
                    // point InStock as well as freeing the station.
                    Repository.AddData(dt_Tasks);
                    HCJLock(task);
                    webResponse = WebResponseContent.Instance.OK();

                }
                catch (Exception ex)
                {
                    webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:" + ex.Message);
                }

                return webResponse;

            }
        }

        #region 出库逻辑

        /// <summary>
        /// 出库任务生成
        /// </summary>
        /// <param name="stockInfos"></param>
        /// <returns></returns>
        public List<Dt_Task> GetTasks(List<Dt_StockInfo> stockInfos)
        {
            // Builds one Outbound task per stock row, from its location to the roadway's
            // OutStationCode, with Grade 3 and status OutNew. The tasks are returned, not saved.
            List<Dt_Task> dt_Tasks = new List<Dt_Task>();
            for (int i = 0; i < stockInfos.Count; i++)
            {
                Dt_StockInfo stockInfo = stockInfos[i];
                if (stockInfo != null)
                {
                    // A missing location record makes locationInfo.RoadwayNo throw in the next
                    // query. Null stock rows and rows whose roadway is not found are skipped
                    // without error.
                    Dt_LocationInfo locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == stockInfo.LocationCode);
                    Dt_RoadwayInfo roadwayInfo = _basicService.RoadwayInfoService.Repository.QueryFirst(x => x.RoadwayNo == locationInfo.RoadwayNo);
                    if (roadwayInfo != null)
                    {
                        Dt_Task dt_Task = new Dt_Task
                        {
                            CurrentAddress = stockInfo.LocationCode,
                            Grade = 3,
                            PalletCode = stockInfo.PalletCode,
                            NextAddress = roadwayInfo.OutStationCode,
                            Roadway = locationInfo.RoadwayNo,
                            SourceAddress = stockInfo.LocationCode,
                            TargetAddress = roadwayInfo.OutStationCode,
                            TaskStatus = OutTaskStatusEnum.OutNew.ObjToInt(),
                            TaskType = TaskTypeEnum.Outbound.ObjToInt(),
                            Depth = locationInfo.Depth,
                            TaskNum = Repository.GetTaskNum("SeqTaskNum")
                        };
                        dt_Tasks.Add(dt_Task);
                    }
                }

            }
            return dt_Tasks;
        }

        /// <summary>
        /// 分配出库任务处理
        /// </summary>
        /// <param name="orderDetailId">出库单明细Id</param>
        /// <param name="stockSelectViews">页面选中的库存</param>
        /// <returns></returns>
        public (List<Dt_Task> tasks, List<Dt_StockInfo> stockInfos, List<Dt_OutboundOrderDetail> outboundOrderDetails, List<Dt_OutStockLockInfo> outStockLockInfos, List<Dt_LocationInfo> locationInfos) OutboundTaskDataHandle(int orderDetailId, List<StockSelectViewDTO> stockSelectViews)
        {
            List<Dt_Task> dt_Tasks = new List<Dt_Task>();

            //获取明细
            Dt_OutboundOrderDetail dt_OutboundOrderDetail = _outboundService.OutboundOrderDetailService.Repository.QueryFirst(x => x.Id == orderDetailId);
            if (dt_OutboundOrderDetail == null)
            {
                throw new Exception($"未找到出库单明细信息!");
            }
            //校验页面选中的库存的量是否超出
            if (stockSelectViews.Sum(x => x.UseableQuantity) > dt_OutboundOrderDetail.OrderQuantity - dt_OutboundOrderDetail.LockQuantity)
            {
                // Thrown when the selection exceeds what is still open on the detail. With
                // OrderQuantity 100 and LockQuantity 30, 70 is open, so a selection totalling 80
                // throws and one totalling 70 passes.
                throw new Exception($"选择数量超出单据数量!");
            }

            List<Dt_StockInfo> stockInfos = null;
            Dt_OutboundOrderDetail detail = null;
            List<Dt_OutStockLockInfo> dt_OutStockLocks = null;
            List<Dt_LocationInfo> dt_Locations = null;

            // Only a New detail gets fresh stock assigned through AssignStockOutbound. For any
            // other status, tasks are rebuilt from the pallets already locked for the detail, and
            // the four data lists stay null so that the caller skips the stock and document
            // update.
            if (dt_OutboundOrderDetail.OrderDetailStatus == (int)OrderDetailStatusEnum.New)
            {
                //Step2:库存分配
                var outbound = _outboundService.OutboundOrderDetailService.AssignStockOutbound(dt_OutboundOrderDetail, stockSelectViews);
                // An assignment that yields no stock throws 无库存, which reaches the caller's catch
                // before any transaction is opened.
                if (outbound.stockInfos != null && outbound.stockInfos.Count > 0)
                {
                    //出库任务
                    dt_Tasks = GetTasks(outbound.stockInfos);

                    // The detail is marked Finished and each lock row set to Wait here. They are
                    // saved later, by the caller's GenerateOutboundTaskDataUpdate.
                    outbound.outboundOrderDetails.OrderDetailStatus = OrderDetailStatusEnum.Finished.ObjToInt();
                    outbound.outStockLockInfos.ForEach(x => x.Status = OutStockStatus.Wait.ObjToInt());

                    stockInfos = outbound.stockInfos;
                    detail = outbound.outboundOrderDetails;
                    dt_OutStockLocks = outbound.outStockLockInfos;
                    dt_Locations = outbound.locationInfos;
                }
                else
                {
                    throw new Exception($"无库存!");
                }
            }
            else
            {

                List<Dt_OutStockLockInfo> dt_OutStockLockInfos = _outboundService.OutboundStockLockInfoService.GetByOrderDetailId(dt_OutboundOrderDetail.Id);
                if (dt_OutStockLockInfos != null && dt_OutStockLockInfos.Count > 0)
                {
                    // Distinct pallet codes mean a pallet locked by several lock rows still gets a
                    // single task.
                    List<Dt_StockInfo> dt_StockInfos = _stockService.StockInfoService.Repository.GetStockInfosByPalletCodes(dt_OutStockLockInfos.Select(x => x.PalletCode).Distinct().ToList());
                    dt_Tasks = GetTasks(dt_StockInfos);
                }
            }
            // The one detail is wrapped in a list, or null when the non-New branch ran.
            return (dt_Tasks, stockInfos, detail != null ? new List<Dt_OutboundOrderDetail>() { detail } : null, dt_OutStockLocks, dt_Locations);

        }

        /// <summary>
        /// 生成出库任务
        /// </summary>
        /// <param name="orderDetailId">出库单明细Id</param>
        /// <param name="stockSelectViews">页面选中的库存</param>
        /// <returns></returns>
        public WebResponseContent GenerateOutboundTask(int orderDetailId, List<StockSelectViewDTO> stockSelectViews)
        {
            // Any exception from OutboundTaskDataHandle, such as over-selection or no stock,
            // arrives here before a transaction exists and is returned as an Error.
            try
            {
                //出库任务绑定对应库存
                var outbound = OutboundTaskDataHandle(orderDetailId, stockSelectViews);

                return GenerateOutboundTaskDataUpdate(outbound.tasks, outbound.stockInfos, outbound.outboundOrderDetails, outbound.outStockLockInfos, outbound.locationInfos);

            }
            catch (Exception ex)
            {
                return WebResponseContent.Instance.Error(ex.Message ?? "");
            }
        }

        /// <summary>
        /// 更新出库任务 出库单据 库存数据
        /// </summary>
        /// <param name="tasks"></param>
        /// <param name="stockInfos"></param>
        /// <param name="outboundOrderDetails"></param>
        /// <param name="outStockLockInfos"></param>
        /// <param name="locationInfos"></param>
        /// <returns></returns>
        public WebResponseContent GenerateOutboundTaskDataUpdate(List<Dt_Task> tasks, List<Dt_StockInfo> stockInfos = null, List<Dt_OutboundOrderDetail> outboundOrderDetails = null, List<Dt_OutStockLockInfo> outStockLockInfos = null, List<Dt_LocationInfo> locationInfos = null)
        {
            WebResponseContent responseContent = new WebResponseContent();
            try
            {
                // The transaction spans every insert, post and update below, so a WCS rejection at
                // either post or a failed stock update undoes the tasks saved before it.
                _unitOfWorkManage.BeginTran();  //开启事务

                // Tasks are sorted by ascending Depth, depth 1 before depth 2, before
                // RelocationTasks splits them into relocation pairs and direct tasks.
                var relocations = RelocationTasks(tasks.OrderBy(x => x.Depth).ToList());

                // receiveTasks holds pairs: a relocation task for the blocking location, followed
                // by the outbound task raised to Grade 2. They are saved and posted first, and a
                // rejected post rolls back the whole transaction.
                if (relocations.receiveTasks != null && relocations.receiveTasks.Count > 0)
                {
                    //入库类型的是同步下发的,本系统只添加,后续入库系统会重新请求任务入库
                    AddData(relocations.receiveTasks);
                    WebResponseContent result = HttpHelper.Post<WebResponseContent>(url + "ReceiveTask/", relocations.receiveTasks, "出库任务下发");
                    if (!result.Status)
                    {
                        _unitOfWorkManage.RollbackTran();
                        return responseContent = WebResponseContent.Instance.Error(result.Message ?? "");
                    }
                }

                if (relocations.executeTasks != null && relocations.executeTasks.Count > 0)
                {
                    for (int i = 0; i < relocations.executeTasks.Count; i++)
                    {
                        // Each direct task at a Depth 2 source calls UpdateLocationLock with its
                        // task number before the tasks are saved. A missing location makes .Depth
                        // throw into the catch, which rolls back.
                        Dt_LocationInfo dt_LocationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == relocations.executeTasks[i].SourceAddress && x.RoadwayNo == relocations.executeTasks[i].Roadway);
                        if (dt_LocationInfo.Depth == 2)
                        {
                            _basicService.LocationInfoService.UpdateLocationLock(dt_LocationInfo, relocations.executeTasks[i].TaskNum, StockChangeType.Outbound.ObjToInt(), false);
                        }
                    }

                    // The direct tasks are saved and posted in one call; their list order follows
                    // the Depth sort above.
                    AddData(relocations.executeTasks);
                    WebResponseContent result = HttpHelper.Post<WebResponseContent>(url + "ReceiveTask/", relocations.executeTasks, "出库任务下发");
                    if (!result.Status)
                    {
                        _unitOfWorkManage.RollbackTran();
                        return responseContent = WebResponseContent.Instance.Error(result.Message ?? "");
                    }
                }

                // The full update through LockOutboundStockDataUpdate needs all four lists
                // non-null, as the New-detail path supplies. It receives the tasks and
                // LocationStatusEnum.Locked too, and a failed result rolls everything back.
                if (stockInfos != null && outboundOrderDetails != null && outStockLockInfos != null && locationInfos != null)
                {
                    //库存和单据和货位更新
                    responseContent = _outboundService.OutboundOrderDetailService.LockOutboundStockDataUpdate(stockInfos, outboundOrderDetails, outStockLockInfos, locationInfos, LocationStatusEnum.Locked, tasks);
                    if (!responseContent.Status)
                    {
                        _unitOfWorkManage.RollbackTran();
                        return responseContent;
                    }
                }
                else
                {
                    // Without the full data, any details passed in are only set Finished and
                    // saved.
                    if (outboundOrderDetails != null && outboundOrderDetails.Count > 0)
                    {
                        outboundOrderDetails.ForEach(x => x.OrderDetailStatus = OrderDetailStatusEnum.Finished.ObjToInt());
                        _outboundService.OutboundOrderDetailService.Repository.UpdateData(outboundOrderDetails);
                    }
                }

                // Each processed detail is moved to history. With the last of its details in this
                // batch, an order with no New details left is finished and moved to history too;
                // otherwise it is marked Executing.
                if (outboundOrderDetails != null && outboundOrderDetails.Count() > 0)
                {
                    for (int i = 0; i < outboundOrderDetails.Count(); i++)
                    {
                        _outboundService.OutboundOrderDetailService.Repository.DeleteAndMoveIntoHty(outboundOrderDetails[i], App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);
                        // The look-ahead delays the order check to the last detail of each order
                        // in this batch. With details d1 and d2 of order 7 in that order, d1
                        // continues here and d2 checks order 7 once.
                        if (outboundOrderDetails.Skip(i + 1).Any(x => x.OrderId == outboundOrderDetails[i].OrderId))
                        {
                            continue;
                        }

                        // The order row is assumed to exist; a null order makes
                        // dt_OutboundOrder.Id throw into the catch, which rolls the whole batch
                        // back.
                        Dt_OutboundOrder dt_OutboundOrder = _outboundService.OutboundOrderService.Repository.QueryFirst(x => x.Id == outboundOrderDetails[i].OrderId);

                        // This batch's details were already set Finished, so only other New
                        // details of the order keep it Executing.
                        if (_outboundService.OutboundOrderDetailService.Repository.QueryData(x => x.OrderId == dt_OutboundOrder.Id && x.OrderDetailStatus == (int)OrderDetailStatusEnum.New).ToList().Count <= 0)
                        {
                            dt_OutboundOrder.OrderStatus = (int)OutboundStatusEnum.Finished;

                            _outboundService.OutboundOrderService.Repository.DeleteAndMoveIntoHty(dt_OutboundOrder, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);
                        }
                        else
                        {
                            dt_OutboundOrder.OrderStatus = (int)OutboundStatusEnum.Executing;

                            _outboundService.OutboundOrderService.Repository.UpdateData(dt_OutboundOrder);
                        }
                    }

                }



                // Reached only when every post and update above succeeded.
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();

            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }
            finally
            {
                //记录日志
                WriteLog writeLog = WriteLog.GetLog("出库任务下发");
                // Runs in finally, so the log is written on every exit, including the early
                // returns and the catch.
                writeLog.Write(JsonConvert.SerializeObject(responseContent), "出库任务下发");
            }

        }
        /// <summary>
        /// 出库换区解决方法
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public (List<Dt_Task> receiveTasks, List<Dt_Task> executeTasks) RelocationTasks(List<Dt_Task> task)
        {
            try
            {
                // Sorts tasks into two lists. receiveTasks holds relocation-plus-task pairs;
                // executeTasks holds tasks that can run as they are.
                List<Dt_Task> receiveTasks = new List<Dt_Task>();
                List<Dt_Task> executeTasks = new List<Dt_Task>();
                if (task.Count > 0)
                {
                    for (int i = 0; i < task.Count; i++)
                    {
                        // The source location must exist in the task's roadway; otherwise the
                        // whole call throws 任务异常.
                        Dt_LocationInfo location = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task[i].SourceAddress && x.RoadwayNo == task[i].Roadway);
                        if (location != null)
                        {
                            // isDepth(location) supplies the location that this task's source is
                            // checked against, or null when there is none.
                            Dt_LocationInfo dt_Location = _basicService.LocationInfoService.isDepth(location);
                            // Entered when that location is occupied in a state other than Locked,
                            // Lock or Free, for example InStock.
                            if (dt_Location != null && ((dt_Location.LocationStatus != (int)LocationStatusEnum.Locked) && (dt_Location.LocationStatus != (int)StatusEnum.Lock) && (dt_Location.LocationStatus != (int)LocationStatusEnum.Free)))
                            {

                                // Counts the batch tasks that start at that location. If the batch
                                // already contains a task from it, the count is 1 and this task
                                // goes to executeTasks without a relocation.
                                int blockingTaskCount = 0;
                                for (int j = 0; j < task.Count; j++)
                                {
                                    if (dt_Location.LocationCode == task[j].SourceAddress)
                                    {
                                        blockingTaskCount++;
                                    }

                                }

                                if (blockingTaskCount == 0)
                                {
                                    // The relocation is added first and the task raised to Grade 2
                                    // after it, so each pair stays in order in receiveTasks.
                                    Dt_Task dt = RelocationTask(dt_Location);
                                    task[i].Grade = 2;
                                    receiveTasks.Add(dt);
                                    receiveTasks.Add(task[i]);
                                }
                                else
                                {
                                    executeTasks.Add(task[i]);
                                }
                            }
                            else if (dt_Location == null)//未找到需要移库的,下发当前任务
                            {
                                // No location to check, so the task is added to the direct list
                                // unchanged.
                                executeTasks.Add(task[i]);
                            }
                            else if (dt_Location != null && (dt_Location.LocationStatus == (int)LocationStatusEnum.Free))
                            {
                                // A Free location needs nothing moved, so the task runs directly.
                                executeTasks.Add(task[i]);
                            }
                            else if (dt_Location != null && (dt_Location.LocationStatus == (int)LocationStatusEnum.Locked || dt_Location.LocationStatus == (int)StatusEnum.Lock))
                            {
                                // A Locked location is accepted only when a live task already has
                                // it as SourceAddress. Otherwise the whole call throws 货位被锁定不可出库,
                                // and the caller rolls back.
                                Dt_Task dt_task = Repository.QueryFirst(x => x.SourceAddress == dt_Location.LocationCode);
                                if (dt_task != null)
                                {
                                    executeTasks.Add(task[i]);
                                }
                                else
                                {
                                    throw new Exception("货位被锁定不可出库");
                                }
                            }
                        }
                        else
                        {
                            throw new Exception("任务异常");
                        }
                    }
                    return (receiveTasks, executeTasks);
                }

                else
                {
                    // Only an empty list reaches this throw.
                    throw new Exception($"生成移库任务失败");
                }
            }
            catch (Exception) when (task.Count == 0)
            {
                // The filter catches exceptions only when the list is empty, which turns the throw
                // above into (null, null). With tasks present, exceptions propagate to the
                // caller's rollback.
                return (null, null);
            }
        }


        /// <summary>
        /// 移库任务
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public Dt_Task RelocationTask(Dt_LocationInfo location)
        {
            try
            {
                // Needs stock at the location and a free spot from AssignLocation(roadwayNo). The
                // relocation task, with Grade 0, status RelocationNew and type Reshelving, goes
                // from this location to the assigned one and is not saved here; the caller saves
                // it with the rest of receiveTasks.
                Dt_StockInfo stock = _stockService.StockInfoService.Repository.QueryFirst(x => x.LocationCode == location.LocationCode);
                if (stock != null)
                {
                    Dt_LocationInfo Locationout = _basicService.LocationInfoService.AssignLocation(location.RoadwayNo); //申请移库位置
                    if (Locationout != null)
                    {
                        //生成库存任务
                        Dt_Task task = new Dt_Task
                        {
                            CurrentAddress = location.LocationCode,
                            Grade = 0,
                            PalletCode = stock.PalletCode,
                            NextAddress = Locationout.LocationCode,  //目标库位
                            Roadway = location.RoadwayNo,
                            SourceAddress = location.LocationCode,
                            TargetAddress = Locationout.LocationCode,
                            TaskStatus = InTaskStatusEnum.RelocationNew.ObjToInt(),
                            TaskType = TaskTypeEnum.Reshelving.ObjToInt(),
                            Depth = location.Depth,
                            TaskNum = Repository.GetTaskNum("SeqTaskNum")//重新获取任务号
                        };
                        //更新库存表的库存状态为移库出库中
                        _basicService.LocationInfoService.RelocationLock(location, Locationout, task.TaskNum);
                        // RelocationLock has already been called with both locations and the new
                        // task number; the stock is then marked RelocationOutbound.
                        stock.StockStatus = (int)StockStatusEmun.RelocationOutbound;
                        _stockService.StockInfoService.Repository.UpdateData(stock);
                        return task;
                    }
                    else
                    {
                        throw new Exception($"生成移库任务失败");
                    }
                }
                else
                {
                    throw new Exception($"未找到库存信息");
                }

            }
            catch (Exception)
            {
                // Every failure, including missing stock and no free spot, is rethrown with the
                // same text 生成移库任务失败, so the original message does not reach the caller.
                throw new Exception($"生成移库任务失败");
            }
        }
        /// <summary>
        /// 手动生成出库任务
        /// </summary>
        /// <param name="keys">出库单Id</param>
        /// <returns></returns>
        public WebResponseContent GenerateOutboundTask(int[] keys)
        {
            try
            {
                // Each detail id is processed with an empty selection list, so the quantity check
                // compares a sum of 0 and passes whenever the detail's open quantity is not
                // negative. All results are merged into one GenerateOutboundTaskDataUpdate call
                // and one transaction.
                List<Dt_Task> tasks = new List<Dt_Task>();
                List<StockSelectViewDTO> stockSelectViews = new List<StockSelectViewDTO>();

                List<Dt_StockInfo> stockInfos = new List<Dt_StockInfo>();
                List<Dt_OutboundOrderDetail> outboundOrderDetails = new List<Dt_OutboundOrderDetail>();
                List<Dt_OutStockLockInfo> outStockLockInfos = new List<Dt_OutStockLockInfo>();
                List<Dt_LocationInfo> locationInfos = new List<Dt_LocationInfo>();
                foreach (var item in keys)
                {
                    // An exception for any id stops the loop, and the batch is not written.
                    var outbound = OutboundTaskDataHandle(item, stockSelectViews);
                    if (outbound.stockInfos != null && outbound.stockInfos.Count > 0)
                    {
                        stockInfos.AddRange(outbound.stockInfos);
                    }
                    if (outbound.outboundOrderDetails != null && outbound.outboundOrderDetails.Count > 0)
                    {
                        outboundOrderDetails.AddRange(outbound.outboundOrderDetails);
                    }

                    if (outbound.outStockLockInfos != null && outbound.outStockLockInfos.Count > 0)
                    {
                        outStockLockInfos.AddRange(outbound.outStockLockInfos);
                    }

                    if (outbound.locationInfos != null && outbound.locationInfos.Count > 0)
                    {
                        locationInfos.AddRange(outbound.locationInfos);
                    }

                    if (outbound.tasks != null && outbound.tasks.Count > 0)
                    {
                        tasks.AddRange(outbound.tasks);
                    }

                }

                // The merged lists are non-null even when empty, so the full update path runs
                // whenever the loop completed.
                return GenerateOutboundTaskDataUpdate(tasks, stockInfos, outboundOrderDetails, outStockLockInfos, locationInfos);
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// 空托盘出库任务
        /// </summary>
        /// <param name="roadwayNo"></param>
        /// <param name="endStation"></param>
        /// <returns></returns>
        public WebResponseContent PalletOutboundTask(string roadwayNo, string endStation)
        {

            try
            {
                //查询空托盘库存
                Dt_StockInfo palletStockInfo = _stockService.StockInfoService.Repository.GetPalletStockInfo(roadwayNo);
                // GetPalletStockInfo(roadwayNo) supplies the empty-pallet stock; its location must
                // belong to the same roadway, and endStation must be that roadway's InStationCode.
                if (palletStockInfo == null)
                {
                    return WebResponseContent.Instance.Error("未找到空托盘库存");
                }
                //获取货位
                Dt_LocationInfo palletLocationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == palletStockInfo.LocationCode && x.RoadwayNo == roadwayNo);
                if (palletLocationInfo == null)
                {
                    return WebResponseContent.Instance.Error("未找到空托盘库存对应的货位信息");
                }
                //查询终点
                Dt_RoadwayInfo roadwayInfo = _basicService.RoadwayInfoService.Repository.QueryFirst(x => x.InStationCode == endStation && x.RoadwayNo == roadwayNo);
                if (roadwayInfo == null)
                {
                    return WebResponseContent.Instance.Error("未找到终点巷道信息");
                }

                List<Dt_Task> dt_Tasks = new List<Dt_Task>();
                // The task goes from the pallet's location to endStation with type PalletOutbound,
                // status OutNew and Grade 1.
                Dt_Task task = new Dt_Task
                {
                    CurrentAddress = palletStockInfo.LocationCode,
                    Grade = 1,
                    NextAddress = endStation,
                    PalletCode = palletStockInfo.PalletCode,
                    Roadway = roadwayNo,
                    SourceAddress = palletStockInfo.LocationCode,
                    TargetAddress = endStation,
                    TaskStatus = OutTaskStatusEnum.OutNew.ObjToInt(),
                    TaskType = TaskTypeEnum.PalletOutbound.ObjToInt(),
                    Depth = palletLocationInfo.Depth,
                    TaskNum = Repository.GetTaskNum("SeqTaskNum")
                };

                // The location status is read before any change so that the change record written
                // at the end stores the old value.
                int locationStatus = palletLocationInfo.LocationStatus;
                _unitOfWorkManage.BeginTran();


                // Stock and location statuses are set on the objects now but saved only after both
                // WCS posts below succeed.
                palletStockInfo.StockStatus = (int)StockStatusEmun.PalletOutbound;
                palletLocationInfo.LocationStatus = (int)LocationStatusEnum.Locked;
                dt_Tasks.Add(task);
                // Even a single task goes through RelocationTasks, so a blocking location yields a
                // relocation plus this task. Every resulting task is set to Grade 1 below,
                // replacing the Grade 2 that RelocationTasks gives.
                var relocations = RelocationTasks(dt_Tasks.OrderBy(x => x.Depth).ToList());

                if (relocations.receiveTasks != null && relocations.receiveTasks.Count > 0)
                {
                    for (int i = 0; i < relocations.receiveTasks.Count; i++)
                    {
                        relocations.receiveTasks[i].Grade = 1;
                    }
                    AddData(relocations.receiveTasks);
                    WebResponseContent result = HttpHelper.Post<WebResponseContent>(url + "ReceiveTask/", relocations.receiveTasks, "入库任务下发");
                    if (!result.Status)
                    {
                        _unitOfWorkManage.RollbackTran();
                        return WebResponseContent.Instance.Error(result.Message ?? "");
                    }
                }

                if (relocations.executeTasks != null && relocations.executeTasks.Count > 0)
                {
                    for (int i = 0; i < relocations.executeTasks.Count; i++)
                    {
                        Dt_LocationInfo dt_LocationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == relocations.executeTasks[i].SourceAddress && x.RoadwayNo == relocations.executeTasks[i].Roadway);
                        if (dt_LocationInfo.Depth == 2)
                        {
                            _basicService.LocationInfoService.UpdateLocationLock(dt_LocationInfo, relocations.executeTasks[i].TaskNum, StockChangeType.Outbound.ObjToInt(), false);
                        }
                        // Each direct task is forced to Grade 1 before it is saved and posted.
                        relocations.executeTasks[i].Grade = 1;
                    }

                    AddData(relocations.executeTasks);
                    WebResponseContent result = HttpHelper.Post<WebResponseContent>(url + "ReceiveTask/", relocations.executeTasks, "出库任务下发");
                    if (!result.Status)
                    {
                        _unitOfWorkManage.RollbackTran();
                        return WebResponseContent.Instance.Error(result.Message ?? "");
                    }
                }

                _stockService.StockInfoService.UpdateData(palletStockInfo);
                _basicService.LocationInfoService.UpdateData(palletLocationInfo);
                // Unlike the Depth 2 check in the loop above, this call runs for the pallet
                // location at any depth.
                _basicService.LocationInfoService.UpdateLocationLock(palletLocationInfo, task.TaskNum, StockChangeType.Outbound.ObjToInt(), false);

                // Records the move from the saved old status to Locked with an empty order number.
                _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(palletLocationInfo, locationStatus, StockChangeType.Outbound.ObjToInt(), "", task.TaskNum);
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// 出库任务下发
        /// </summary>
        /// <param name="taskDTO"></param>
        /// <returns></returns>
        public WebResponseContent OutboundTask(TaskDTO taskDTO)
        {
            WebResponseContent webResponse = new WebResponseContent();
            try
            {
                //计算总页数
                int count = Convert.ToInt32(Math.Ceiling(Repository.QueryData(x => x.TaskStatus == (int)OutboundStatusEnum.New && x.TaskType == (int)TaskTypeEnum.Outbound).ToList().Count() / 10.0));
                // With 23 matching tasks, Ceiling(23 / 10.0) gives 3 pages, so pageNo 3 returns
                // the last 3 tasks and pageNo 4 gets the message 已到最后一页. The count and the page
                // use the same filter, comparing TaskStatus with OutboundStatusEnum.New.
                if (taskDTO.pageNo <= count)
                {
                    // The returned list is page pageNo, 10 a page, of the tasks counted above.
                    List<Dt_Task> dt_Task = Repository.Db.Queryable<Dt_Task>().Where(x => x.TaskStatus == (int)OutboundStatusEnum.New && x.TaskType == (int)TaskTypeEnum.Outbound).OrderByDescending(x => x.CreateDate)
                    .Select(x => new Dt_Task
                    {
                        TaskNum = x.TaskNum,
                        TaskId = x.TaskId,
                        CreateDate = x.CreateDate,
                        Creater = x.Creater,
                        Materialtype = x.Materialtype,
                    }).ToPageList(taskDTO.pageNo, 10);
                    webResponse = WebResponseContent.Instance.OK(data: dt_Task);

                }

                else
                {
                    // Past the last page the response is still OK, with a message and no data.
                    webResponse = WebResponseContent.Instance.OK("已到最后一页");
                }
            }
            catch (Exception ex)
            {
                webResponse = WebResponseContent.Instance.Error($"查询入库单据错误,错误信息:{ex.Message}");
            }
            return webResponse;
        }

        /// <summary>
        /// 设备请求下发任务接口
        /// </summary>
        /// <param name="saveModel"></param>
        /// <returns></returns>
        public WebResponseContent RequestInbound(SaveModel saveModel)
        {
            WebResponseContent webResponse = new WebResponseContent();
            try
            {
                string stationcode = saveModel.MainData["stationcode"].ToString();
                string PalletCode = saveModel.MainData["PalletCode"].ToString();
                // Runs without lockObj. It finds the first task starting at the station with this
                // material type and sets it back to 任务新建, whatever its current status.
                Dt_Task task = Repository.QueryFirst(x => x.SourceAddress == stationcode && x.Materialtype == PalletCode);
                if (task != null)
                {
                    task.TaskStatus = UtilConvert.ObjToInt(AGVTaskStatusEnum.任务新建);
                    Repository.UpdateData(task);
                    webResponse = WebResponseContent.Instance.OK();
                }
                else
                {
                    return webResponse = WebResponseContent.Instance.Error("未找到此任务或物料类型不匹配");
                }

            }
            catch (Exception ex)
            {
                webResponse = WebResponseContent.Instance.Error("任务起点异常,错误信息:" + ex.Message);
            }

            return webResponse;
        }
        /// <summary>
        /// 请求出库的任务业务
        /// </summary>
        /// <param name="saveModel"></param>
        /// <returns></returns>
        public WebResponseContent OutboundTasks(SaveModel saveModel)
        {
            lock (lockObj)
            {
                WebResponseContent webResponse = new WebResponseContent();
                try
                {
                    string stationcode = saveModel.MainData["stationcode"].ToString();//站台
                    string PalletCode = saveModel.MainData["PalletCode"].ToString();//物料类型
                    if (stationcode == "" || PalletCode == "")
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码信息不能为空");
                    }
                    // The source is the first Free point whose code contains "原材料库", and the
                    // station is the target, the reverse direction of EmptyInTask. The four checks
                    // run before the row-order rule below.
                    Dt_CachePoint cachePointsta = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode.Contains("原材料库") && x.PointStatus == LocationStatusEnum.Free.ObjToInt());
                    if (cachePointsta == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:未找到原材料库可用缓存位");
                    }
                    // The scanned code must match the station's Materialtype, the station must be
                    // Free, and no live task may reference it.
                    Dt_CachePoint cachePoint = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == stationcode && x.Materialtype == PalletCode);
                    if (cachePoint == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据异常，未找到此缓存架或物料类型不匹配");
                    }
                    Dt_CachePoint cachePointFree = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == stationcode && x.PointStatus == LocationStatusEnum.Free.ObjToInt());
                    if (cachePointFree == null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:扫码数据异常，此缓存点已被锁定");
                    }
                    if (Repository.QueryFirst(x => x.SourceAddress == stationcode || x.TargetAddress == stationcode) != null)
                    {
                        return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:该站点已存在任务");
                    }
                    // Points sharing this point's name form a row ordered by the number in Remark.
                    // A point with a smaller Remark that is still Free blocks the request, so
                    // requests must go from inside to outside.
                    List<Dt_CachePoint> cachePointstation = _basicService.CachePointService.Repository.QueryData(x => x.PointName == cachePoint.PointName).ToList();
                    foreach (var item in cachePointstation)
                    {
                        // With this station at Remark 3 and points of the same name at Remark 1
                        // (Free) and 2 (Locked), point 1 blocks the request. Points with the same
                        // or a higher Remark never block it.
                        int rowPosition = UtilConvert.ObjToInt(cachePoint.Remark);
                        if (UtilConvert.ObjToInt(item.Remark) < rowPosition)
                        {
                            var cachePointst = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == item.PointCode && x.PointStatus == LocationStatusEnum.Free.ObjToInt());
                            if (cachePointst != null)
                            {
                                return webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:请按从里到外缓存点顺序请求任务");
                            }

                        }
                    }
                    //小车带到缓存架移位

                    Dt_Task task = new Dt_Task
                    {
                        CurrentAddress = "1",
                        Grade = 1,
                        NextAddress = "1",
                        PalletCode = "",
                        Roadway = "1",
                        SourceAddress = cachePointsta.PointCode,
                        TargetAddress = stationcode,
                        TaskStatus = UtilConvert.ObjToInt(AGVTaskStatusEnum.任务执行中),
                        TaskType = UtilConvert.ObjToInt(TaskTypeEnum.Outbound),
                        Materialtype = PalletCode,
                        Depth = 1,
                        TaskNum = Repository.GetTaskNum("SeqTaskNum")
                    };

                    // The task is created directly in 任务执行中 as type Outbound, with CurrentAddress,
                    // NextAddress and Roadway set to "1"; GetTasksout and GetAGVTaskData select
                    // tasks in this state.
                    List<Dt_Task> dt_Tasks = new List<Dt_Task>();
                    dt_Tasks.Add(task);
                    Repository.AddData(dt_Tasks);
                    // Locks both the "原材料库" source point and the station. On completion, HCJFree
                    // frees only the source, because the station's record does not contain "成品库".
                    HCJLock(task);
                    webResponse = WebResponseContent.Instance.OK();

                }
                catch (Exception ex)
                {
                    webResponse = WebResponseContent.Instance.Error("添加任务异常,错误信息:" + ex.Message);
                }

                return webResponse;

            }
        }

        #endregion

        #region 小车打印

        public void Main()
        {

            // 创建 PrintDocument 对象
            PrintDocument printDocument = new PrintDocument();
            // PrintPage supplies the content of one page, and Print() starts the job on the
            // printer set in the document's default settings.
            printDocument.PrintPage += new PrintPageEventHandler(PrintPage);

            // 打印文档
            printDocument.Print();
        }
        /// <summary>
        /// 打印页面的内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            // Picks the newest task in 任务执行中 by CreateDate. First() throws when there is none, and
            // that exception is raised during Print() in Main.
            Dt_Task dr = Repository.QueryData(x => x.TaskStatus == UtilConvert.ObjToInt(AGVTaskStatusEnum.任务执行中))
                .OrderByDescending(x => x.CreateDate).First(); // 获取最新的执行中任务

            // 在这里绘制要打印的内容，例如文本
            string text = $"放货货位位：{dr.SourceAddress}{Environment.NewLine}物料类型：{dr.Materialtype}{Environment.NewLine}任务创建时间：{dr.CreateDate}";
            // The text is drawn in a 12-point Arial font at (10, 10) in page units, three lines
            // joined with Environment.NewLine.
            Font font = new Font("Arial", 12);
            e.Graphics.DrawString(text, font, Brushes.Black, 10, 10);
        }

        #endregion

        /// <summary>
        /// Both endpoints are read from configuration once, when the service is created. AGV
        /// control posts use agvUrl, and WCS dispatch uses url.
        /// </summary>
        public string agvUrl = AppSettings.Configuration["AGVTaskrevokes"];
        /// <summary>
        /// Both values are used by plain string concatenation with paths such as "ReceiveTask/" or
        /// "AGVTaskSuspend/", so the configured WCS value must already end where those paths can
        /// follow.
        /// </summary>
        public string url = AppSettings.Configuration["WCS"];

        /// <summary>
        /// 任务完成处理
        /// </summary>
        /// <param name="taskNum">任务号</param>
        /// <returns>处理结果</returns>
        public WebResponseContent TaskCompleted(int taskNum)
        {
            WebResponseContent responseContent = new WebResponseContent();
            try
            {
                // Manual completion with status 人工完成. It follows the same order as state 99 in
                // Update — history, HCJFree, then delete — without opening a transaction of its
                // own.
                Dt_Task task = Repository.QueryFirst(x => x.TaskNum == taskNum);
                if (task == null)
                {
                    return WebResponseContent.Instance.Error("未找到任务信息");
                }
                //更改任务状态为已完成
                int Status = UtilConvert.ObjToInt(AGVTaskStatusEnum.人工完成);
                //任务移入历史表
                _taskHtyService.AddTaskHty(task, Status);
                // HCJFree frees the source point and, when the target's record contains "成品库",
                // marks the target InStock.
                HCJFree(task, Status);

                Repository.DeleteData(task);

                return responseContent = WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return responseContent = WebResponseContent.Instance.Error(ex.Message);
            }
            finally
            {
                //记录日志
                WriteLog writeLog = WriteLog.GetLog("任务完成");
                writeLog.Write($"操作人：{(App.User.UserId > 0 ? App.User.UserName : "System")}{Environment.NewLine}任务号：{taskNum}{Environment.NewLine}{JsonConvert.SerializeObject(responseContent)}", "任务完成");

            }
        }

        /// <summary>
        /// 任务取消处理
        /// </summary>
        /// <param name="taskNum">任务号</param>
        /// <returns>处理结果</returns>
        public WebResponseContent TaskCancel(int taskNum)
        {
            WebResponseContent responseContent = new WebResponseContent();
            try
            {
                // Manual cancel with status 人工取消. Unlike TaskCompleted, HCJFree is not called, so
                // cache-point statuses stay as HCJLock left them.
                Dt_Task task = Repository.QueryFirst(x => x.TaskNum == taskNum);
                if (task == null)
                {
                    return responseContent = WebResponseContent.Instance.Error("未找到任务信息");
                }

                //更改任务状态为已取消
                int Status = UtilConvert.ObjToInt(AGVTaskStatusEnum.人工取消);
                //任务移入历史表
                _taskHtyService.AddTaskHty(task, Status);

                Repository.DeleteData(task);

                return responseContent = WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return responseContent = WebResponseContent.Instance.Error(ex.Message);
            }
            finally
            {
                //记录日志
                WriteLog writeLog = WriteLog.GetLog("任务取消");
                writeLog.Write($"操作人：{(App.User.UserId > 0 ? App.User.UserName : "System")}{Environment.NewLine}任务号：{taskNum}{Environment.NewLine}{JsonConvert.SerializeObject(responseContent)}", "任务取消");
            }
        }
        /// <summary>
        /// 任务状态更新下发
        /// </summary>
        /// <param name="taskNum"></param>
        /// <returns></returns>
        public WebResponseContent UpdateTaskStatus(int taskNum)
        {
            try
            {
                Dt_Task task = Repository.QueryFirst(x => x.TaskNum == taskNum);

                if (task == null)
                {
                    return WebResponseContent.Instance.Error("未找到任务信息");
                }
                // Outbound and PalletOutbound move to 下发未上报, Inbound and PalletInbound to Wait,
                // and Reshelving to Waitreshel. Any other type, such as the 人工任务 tasks from the
                // cache-point requests, throws and is returned as an Error.
                if (task.TaskType == UtilConvert.ObjToInt(TaskTypeEnum.Outbound) || task.TaskType == UtilConvert.ObjToInt(TaskTypeEnum.PalletOutbound))
                {
                    task.TaskStatus = UtilConvert.ObjToInt(OutTaskStatusEnum.下发未上报);
                }
                else if (task.TaskType == UtilConvert.ObjToInt(TaskTypeEnum.Inbound) || task.TaskType == UtilConvert.ObjToInt(TaskTypeEnum.PalletInbound))
                {
                    task.TaskStatus = UtilConvert.ObjToInt(InTaskStatusEnum.Wait);
                }
                else if (task.TaskType == UtilConvert.ObjToInt(TaskTypeEnum.Reshelving))
                {
                    task.TaskStatus = UtilConvert.ObjToInt(InTaskStatusEnum.Waitreshel);
                }
                else
                {
                    throw new Exception($"任务类型错误,未找到该任务类型,任务号:【{task.TaskNum}】,任务类型:【{task.TaskType}】");
                }
                _unitOfWorkManage.BeginTran();  //开启事务
                // Dispatchertime and ModifyDate both take the current time; Modifier is the user
                // name, or "System" when no user id is set.
                task.Dispatchertime = DateTime.Now;
                task.ModifyDate = DateTime.Now;
                task.Modifier = App.User.UserId > 0 ? App.User.UserName : "System";
                Repository.UpdateData(task);
                _unitOfWorkManage.CommitTran(); //提交事务
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// 入库任务完成
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public WebResponseContent InboundTaskCompleted(Dt_Task task)
        {
            try
            {
                // A null stock or location throws on the assignments that follow CheckCompleted,
                // and the catch rolls back and returns the message.
                _unitOfWorkManage.BeginTran();  //开启事务
                decimal oldQuaitity = 0;//记录原库存
                //获取库存
                Dt_StockInfo stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(task.PalletCode);
                //获取货位
                Dt_LocationInfo endLocationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.TargetAddress);

                // The location is set to the task's TargetAddress and the stock to InComplete,
                // then saved before the location update.
                CheckCompleted(stockInfo, endLocationInfo);
                //更新库存信息
                stockInfo.LocationCode = endLocationInfo.LocationCode;
                stockInfo.StockStatus = UtilConvert.ObjToInt(StockStatusEmun.InComplete);

                _stockService.StockInfoService.Repository.UpdateData(stockInfo);

                //获取到库存后直接获取原先明细总量
                oldQuaitity = stockInfo.Details.Where(x => x.Id != 0).Sum(x => x.StockQuantity);

                // The old status is kept for the change record. The location then becomes InStock,
                // and UpdateLocationFree is called with the task number at every depth before the
                // location is saved.
                int endLocationInfoStatus = endLocationInfo.LocationStatus; //原状态
                //更新货位状态
                endLocationInfo.LocationStatus = UtilConvert.ObjToInt(LocationStatusEnum.InStock);
                _basicService.LocationInfoService.UpdateLocationFree(endLocationInfo, task.TaskNum, StockChangeType.Inbound.ObjToInt(), false);
                _basicService.LocationInfoService.Repository.UpdateData(endLocationInfo);
                //更新任务状态
                task.TaskStatus = UtilConvert.ObjToInt(InTaskStatusEnum.Complete);

                // TaskStatus is set to Complete just before the move, so the history copy carries
                // Complete.
                Repository.DeleteAndMoveIntoHty(task, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);
                //记录货位变动
                _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(endLocationInfo, endLocationInfoStatus, StockChangeType.Inbound.ObjToInt(), stockInfo.Details?.FirstOrDefault()?.OrderNo ?? "", task.TaskNum);
                // Old and new quantities are computed from the same Details list and passed with
                // the task number as an Inbound change record.
                _recordService.StockQuantityChangeRecordService.AddStockChangeRecord(stockInfo, stockInfo.Details, oldQuaitity, stockInfo.Details.Sum(x => x.StockQuantity) + oldQuaitity, StockChangeType.Inbound, task.TaskNum);
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }
        /// <summary>
        /// 空托盘入库任务完成
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public WebResponseContent PalletInboundTaskCompleted(Dt_Task task)
        {
            try
            {
                // Creates a new stock row for the pallet at the target location, with no details.
                // Creater is the user name, or "System" when no user id is set.
                _unitOfWorkManage.BeginTran();  //开启事务
                //添加库存
                Dt_StockInfo stockInfo = new Dt_StockInfo
                {
                    PalletCode = task.PalletCode,
                    LocationCode = task.TargetAddress,
                    StockStatus = (int)StockStatusEmun.InComplete,
                    Creater = App.User.UserId > 0 ? App.User.UserName : "System",
                    CreateDate = DateTime.Now
                };

                // A missing target location throws when its status is read below, and the catch
                // rolls back the stock insert.
                Dt_LocationInfo endLocationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.TargetAddress);

                CheckCompleted(stockInfo, endLocationInfo);

                _stockService.StockInfoService.Repository.AddData(stockInfo);

                int endLocationInfoStatus = endLocationInfo.LocationStatus; //原状态
                //更新货位状态
                endLocationInfo.LocationStatus = UtilConvert.ObjToInt(StatusEnum.Free);
                // The location is set to StatusEnum.Free, UpdateLocationFree runs with the task
                // number, and then the location is saved.
                _basicService.LocationInfoService.UpdateLocationFree(endLocationInfo, task.TaskNum, StockChangeType.Inbound.ObjToInt(), false);
                _basicService.LocationInfoService.Repository.UpdateData(endLocationInfo);
                //更新任务状态
                task.TaskStatus = UtilConvert.ObjToInt(InTaskStatusEnum.Complete);

                // The change record carries an empty order number, because an empty-pallet stock
                // has no details.
                Repository.DeleteAndMoveIntoHty(task, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);
                //记录货位变动
                _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(endLocationInfo, endLocationInfoStatus, StockChangeType.Inbound.ObjToInt(), "", task.TaskNum);
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// 入库完成处理流程
        /// </summary>
        /// <param name="stockInfo">库存信息</param>
        /// <param name="locationInfo">库位信息</param>
        /// <param name="isCheckStockDetail">是否校验组盘明细</param>
        /// <returns>校验结果</returns>
        private (bool Status, string Message) CheckCompleted(Dt_StockInfo stockInfo, Dt_LocationInfo locationInfo, bool isCheckStockDetail = true)
        {
            if (stockInfo == null)
            {
                return (false, "未找到组盘信息");
            }
            if (locationInfo == null)
            {
                return (false, "未找到货位信息");
            }

            if (isCheckStockDetail)
            {
                if (stockInfo.Details == null || stockInfo.Details.Count == 0)
                {
                    return (false, "未找到组盘明细信息");
                }
            }

            return (true, "成功");
        }

        /// <summary>
        /// 出库任务完成
        /// </summary>
        /// <param name="task"></param>
        public WebResponseContent OutboundTaskCompleted(Dt_Task task)
        {
            try
            {
                //更新任务状态
                _unitOfWorkManage.BeginTran();
                // The pallet leaves the store. The stock goes to OutComplete and the location to
                // Free, the task, the stock and its details all move to history, and change
                // records are written; OnOutboundTaskCompleted then runs before the commit.
                decimal newQuaitity = 0;
                //获取库存
                Dt_StockInfo stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(task.PalletCode);
                //获取货位
                Dt_LocationInfo locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.SourceAddress);
                // A missing stock or location throws on the next lines, and the catch rolls back
                // and returns the message.
                CheckCompleted(stockInfo, locationInfo);
                //更新库存信息
                stockInfo.LocationCode = locationInfo.LocationCode;
                stockInfo.StockStatus = UtilConvert.ObjToInt(StockStatusEmun.OutComplete);
                _stockService.StockInfoService.Repository.UpdateData(stockInfo);

                int locationInfoStatus = locationInfo.LocationStatus; //记录原来状态
                //是否存在其他任务   货位被锁定 未成功修改状态
                if (locationInfo.Depth == 2 && !DepthTask(locationInfo))
                {
                    // For a Depth 2 location, UpdateLocationFree runs only when
                    // DepthTask(locationInfo) returns false; Depth 1 locations skip it.
                    _basicService.LocationInfoService.UpdateLocationFree(locationInfo, task.TaskNum, StockChangeType.Outbound.ObjToInt(), false);
                }
                // The location is set Free at every depth, after the conditional call above.
                locationInfo.LocationStatus = UtilConvert.ObjToInt(LocationStatusEnum.Free);
                _basicService.LocationInfoService.Repository.UpdateData(locationInfo);

                //更新任务状态
                task.TaskStatus = UtilConvert.ObjToInt(OutTaskStatusEnum.Complete);

                Repository.DeleteAndMoveIntoHty(task, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);
                _stockService.StockInfoService.Repository.DeleteAndMoveIntoHty(stockInfo, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);
                _stockService.StockInfoDetailService.Repository.DeleteAndMoveIntoHty(stockInfo.Details, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);
                // The quantity is summed over details with a non-zero Id after the details have
                // been moved to history.
                newQuaitity = stockInfo.Details.Where(x => x.Id != 0).Sum(x => x.StockQuantity);
                //记录货位异动
                _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(locationInfo, locationInfoStatus, StockChangeType.Outbound.ObjToInt(), stockInfo.Details?.FirstOrDefault()?.OrderNo ?? "", task.TaskNum);
                // The stock change record is written as Outbound with the task number, using the
                // quantities computed from the same Details list.
                _recordService.StockQuantityChangeRecordService.AddStockChangeRecord(stockInfo, stockInfo.Details, newQuaitity, stockInfo.Details.Sum(x => x.StockQuantity) - newQuaitity, StockChangeType.Outbound, task.TaskNum);
                WebResponseContent content = (OnOutboundTaskCompleted?.Invoke(task)) ?? WebResponseContent.Instance.OK();
                _unitOfWorkManage.CommitTran();
                return content;
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }

        }
        /// <summary>
        /// 空托盘出库任务完成
        /// </summary>
        /// <param name="task"></param>
        public WebResponseContent PalletOutboundTaskCompleted(Dt_Task task)
        {
            try
            {
                // Follows OutboundTaskCompleted, except that stock details are not moved to
                // history, no quantity record is written and no follow-up carry task is created.
                _unitOfWorkManage.BeginTran();
                //更新库存信息
                Dt_StockInfo stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(task.PalletCode);
                //获取货位
                Dt_LocationInfo locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.SourceAddress);
                // A missing stock or location throws on the following lines, and the catch rolls
                // back.
                CheckCompleted(stockInfo, locationInfo);
                //更新货位信息
                int locationInfoStatus = locationInfo.LocationStatus; //记录原来状态
                //是否存在其他任务   货位被锁定 未成功修改状态
                if (locationInfo.Depth == 2 && !DepthTask(locationInfo))
                {
                    _basicService.LocationInfoService.UpdateLocationFree(locationInfo, task.TaskNum, StockChangeType.Outbound.ObjToInt(), false);
                }
                locationInfo.LocationStatus = UtilConvert.ObjToInt(LocationStatusEnum.Free);
                _basicService.LocationInfoService.Repository.UpdateData(locationInfo);

                //更新任务状态
                task.TaskStatus = UtilConvert.ObjToInt(OutTaskStatusEnum.Complete);

                // Both the task and the stock row move to history, so the empty pallet no longer
                // appears in stock.
                Repository.DeleteAndMoveIntoHty(task, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);
                _stockService.StockInfoService.Repository.DeleteAndMoveIntoHty(stockInfo, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);
                //记录货位异动
                _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(locationInfo, locationInfoStatus, StockChangeType.Outbound.ObjToInt(), stockInfo.Details?.FirstOrDefault()?.OrderNo ?? "", task.TaskNum);
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }

        }
        /// <summary>
        /// 移库完成任务
        /// </summary>
        /// <param name="task"></param>
        public WebResponseContent RelocationTaskCompleted(Dt_Task task)
        {
            try
            {
                // The stock moves to the target location and becomes InComplete. The source
                // location's status is changed only when it is Depth 1, and RelocationFree is then
                // called with the target location and task number.
                _unitOfWorkManage.BeginTran();  //开启事务

                //获取库存
                Dt_StockInfo stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(task.PalletCode);
                //获取货位
                Dt_LocationInfo endLocationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.TargetAddress);
                // A missing source location makes locationInfo.Depth throw, and the catch rolls
                // back.
                Dt_LocationInfo locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.SourceAddress);

                CheckCompleted(stockInfo, endLocationInfo);
                //更新库存信息
                stockInfo.LocationCode = endLocationInfo.LocationCode;
                stockInfo.StockStatus = UtilConvert.ObjToInt(StockStatusEmun.InComplete);

                _stockService.StockInfoService.Repository.UpdateData(stockInfo);


                // A Depth 2 source is left as it is; a Depth 1 source becomes Free on both
                // branches.
                if (locationInfo.Depth == 1)
                {
                    if (!DepthTask(locationInfo))
                    {
                        locationInfo.LocationStatus = UtilConvert.ObjToInt(LocationStatusEnum.Free);
                        _basicService.LocationInfoService.RelocationFree(endLocationInfo, task.TaskNum);
                        _basicService.LocationInfoService.Repository.UpdateData(locationInfo);
                    }
                    else
                    {
                        locationInfo.LocationStatus = UtilConvert.ObjToInt(LocationStatusEnum.Free);
                        _basicService.LocationInfoService.Repository.UpdateData(locationInfo);
                    }
                }

                // Called on every path, after the Depth 1 handling above.
                _basicService.LocationInfoService.RelocationFree(endLocationInfo, task.TaskNum);
                //更新任务状态
                task.TaskStatus = UtilConvert.ObjToInt(InTaskStatusEnum.RelocationFinish);

                Repository.DeleteAndMoveIntoHty(task, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);

                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// 入库任务取消
        /// </summary>
        /// <param name="task"></param>
        public WebResponseContent InboundTaskCancel(Dt_Task task)
        {
            try
            {
                // The stock goes back to New, which CheckRequestInbound requires, so the pallet
                // can be requested for inbound again; the target location returns to Free.
                _unitOfWorkManage.BeginTran();  //开启事务
                                                //获取库存
                Dt_StockInfo stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(task.PalletCode);
                //获取货位
                Dt_LocationInfo endLocationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.TargetAddress);

                CheckCompleted(stockInfo, endLocationInfo);

                stockInfo.StockStatus = UtilConvert.ObjToInt(StockStatusEmun.New);
                _stockService.StockInfoService.Repository.UpdateData(stockInfo);
                //获取原先明细总量
                decimal oldQuaitity = stockInfo.Details.Where(x => x.Id != 0).Sum(x => x.StockQuantity);
                // The old status is kept for the Inbound change record written before the commit.
                int endLocationInfoStatus = endLocationInfo.LocationStatus;
                //更新货位状态
                endLocationInfo.LocationStatus = UtilConvert.ObjToInt(LocationStatusEnum.Free);
                // Depth 2 targets also go through UpdateLocationFree, passed
                // StockChangeType.Outbound and the task number.
                if (endLocationInfo.Depth == 2)
                {
                    _basicService.LocationInfoService.UpdateLocationFree(endLocationInfo, task.TaskNum, StockChangeType.Outbound.ObjToInt());
                }
                _basicService.LocationInfoService.Repository.UpdateData(endLocationInfo);

                //更新任务状态
                task.TaskStatus = UtilConvert.ObjToInt(InTaskStatusEnum.Cancel);

                // The task is set to Cancel and then moved to history, so the history copy carries
                // Cancel.
                Repository.DeleteAndMoveIntoHty(task, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);

                //记录货位异动
                _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(endLocationInfo, endLocationInfoStatus, StockChangeType.Inbound.ObjToInt(), stockInfo.Details?.FirstOrDefault()?.OrderNo ?? "", task.TaskNum);
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }

        }
        /// <summary>
        /// 空托盘入库任务取消
        /// </summary>
        /// <param name="task"></param>
        public WebResponseContent PalletInboundTaskCancel(Dt_Task task)
        {
            try
            {
                // An empty-pallet inbound has no stock row until PalletInboundTaskCompleted
                // creates one, so cancelling only frees the target location.
                _unitOfWorkManage.BeginTran();  //开启事务

                //获取货位
                Dt_LocationInfo endLocationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.TargetAddress);
                // A missing target location throws here, and the catch rolls back.
                int endLocationInfoStatus = endLocationInfo.LocationStatus;
                //更新货位状态
                endLocationInfo.LocationStatus = UtilConvert.ObjToInt(LocationStatusEnum.Free);
                if (endLocationInfo.Depth == 2)
                {
                    _basicService.LocationInfoService.UpdateLocationFree(endLocationInfo, task.TaskNum, StockChangeType.Outbound.ObjToInt());
                }
                _basicService.LocationInfoService.Repository.UpdateData(endLocationInfo);

                //更新任务状态
                task.TaskStatus = UtilConvert.ObjToInt(InTaskStatusEnum.Cancel);

                Repository.DeleteAndMoveIntoHty(task, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);

                //记录货位异动
                _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(endLocationInfo, endLocationInfoStatus, StockChangeType.Inbound.ObjToInt(), "", task.TaskNum);
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// 出库任务取消
        /// </summary>
        /// <param name="task"></param>
        public WebResponseContent OutboundTaskCancel(Dt_Task task)
        {
            try
            {
                // The pallet stays at its location: the stock returns to InComplete, the location
                // to InStock, and the first detail's OutboundQuantity is reset to 0, since
                // newQuaitity is still 0 at that point.
                _unitOfWorkManage.BeginTran();  //开启事务
                                                //获取库存
                decimal newQuaitity = 0;//新库存
                Dt_StockInfo stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(task.PalletCode);
                // Only the first detail found for the stock is reset. A missing stock throws here
                // on stockInfo.Id, and the catch rolls back.
                Dt_StockInfoDetail dt_StockInfoDetail = _stockService.StockInfoDetailService.Repository.QueryFirst(x => x.StockId == stockInfo.Id);
                //获取货位
                Dt_LocationInfo locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.SourceAddress);
                CheckCompleted(stockInfo, locationInfo);
                //回退库存数量
                //恢复库存出状态为可出库
                stockInfo.LocationCode = locationInfo.LocationCode;
                stockInfo.StockStatus = UtilConvert.ObjToInt(StockStatusEmun.InComplete);
                dt_StockInfoDetail.OutboundQuantity = newQuaitity;
                _stockService.StockInfoService.Repository.UpdateData(stockInfo);
                _stockService.StockInfoDetailService.Repository.UpdateData(dt_StockInfoDetail);
                int locationInfoStatus = locationInfo.LocationStatus;
                //是否存在其他任务锁定
                if (locationInfo.Depth == 2 && !DepthTask(locationInfo))
                {
                    // For Depth 2 this runs only when DepthTask(locationInfo) returns false,
                    // passing true as the last argument where the completion handlers pass false.
                    _basicService.LocationInfoService.UpdateLocationFree(locationInfo, task.TaskNum, StockChangeType.Outbound.ObjToInt(), true);
                }
                // The location goes back to InStock because the pallet never left it.
                locationInfo.LocationStatus = UtilConvert.ObjToInt(LocationStatusEnum.InStock);
                _basicService.LocationInfoService.Repository.UpdateData(locationInfo);

                //更新任务状态
                task.TaskStatus = UtilConvert.ObjToInt(OutTaskStatusEnum.Cancel);

                Repository.DeleteAndMoveIntoHty(task, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);
                // The quantity is summed over details with a non-zero Id after the task has moved
                // to history.
                newQuaitity = stockInfo.Details.Where(x => x.Id != 0).Sum(x => x.StockQuantity);

                //记录货位异动
                _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(locationInfo, locationInfoStatus, StockChangeType.Outbound.ObjToInt(), stockInfo.Details?.FirstOrDefault()?.OrderNo ?? "", task.TaskNum);
                _recordService.StockQuantityChangeRecordService.AddStockChangeRecord(stockInfo, stockInfo.Details, newQuaitity, stockInfo.Details.Sum(x => x.StockQuantity) - newQuaitity, StockChangeType.Outbound, task.TaskNum);
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }

        }

        /// <summary>
        /// 空托盘出库任务取消
        /// </summary>
        /// <param name="task"></param>
        public WebResponseContent PalletOutboundTaskCancel(Dt_Task task)
        {
            try
            {
                // The location becomes StatusEnum.Free and the stock InComplete. The stock row
                // stays in place, and the task moves to history as Cancel.
                _unitOfWorkManage.BeginTran();
                //更新库存信息
                Dt_StockInfo stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(task.PalletCode);
                //获取货位
                Dt_LocationInfo locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.SourceAddress);
                CheckCompleted(stockInfo, locationInfo);
                //更新货位信息
                int locationInfoStatus = locationInfo.LocationStatus; //记录原来状态
                //是否存在其他任务   货位被锁定 未成功修改状态
                if (locationInfo.Depth == 2 && !DepthTask(locationInfo))
                {
                    _basicService.LocationInfoService.UpdateLocationFree(locationInfo, task.TaskNum, StockChangeType.Outbound.ObjToInt(), true);
                }
                // Set after the conditional Depth 2 UpdateLocationFree call, and then saved.
                locationInfo.LocationStatus = UtilConvert.ObjToInt(StatusEnum.Free);
                _basicService.LocationInfoService.Repository.UpdateData(locationInfo);

                //锁定库存更新
                stockInfo.StockStatus = UtilConvert.ObjToInt(StockStatusEmun.InComplete);
                _stockService.StockInfoService.Repository.UpdateData(stockInfo);
                //更新任务状态
                task.TaskStatus = UtilConvert.ObjToInt(OutTaskStatusEnum.Cancel);

                Repository.DeleteAndMoveIntoHty(task, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);

                //记录货位异动
                _recordService.LocationStatusChangeRecordSetvice.AddLocationStatusChangeRecord(locationInfo, locationInfoStatus, StockChangeType.Outbound.ObjToInt(), stockInfo.Details?.FirstOrDefault()?.OrderNo ?? "", task.TaskNum);
                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }

        }

        /// <summary>
        /// 移库任务取消
        /// </summary>
        /// <param name="task"></param>
        public WebResponseContent RelocationTaskCancel(Dt_Task task)
        {
            try
            {
                // No CheckCompleted call is made here; a missing stock or location throws and the
                // catch rolls back. The stock becomes InComplete, the target location Free,
                // RelocationFree is called with the source location, and the task goes to history
                // as Recovery.
                _unitOfWorkManage.BeginTran();  //开启事务

                //获取库存
                Dt_StockInfo stockInfo = _stockService.StockInfoService.Repository.GetStockInfo(task.PalletCode);
                //获取货位
                Dt_LocationInfo endLocationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.TargetAddress);
                Dt_LocationInfo locationInfo = _basicService.LocationInfoService.Repository.QueryFirst(x => x.LocationCode == task.SourceAddress);

                //恢复库存状态
                stockInfo.StockStatus = UtilConvert.ObjToInt(StockStatusEmun.InComplete);

                _stockService.StockInfoService.Repository.UpdateData(stockInfo);
                //恢复货位状态
                endLocationInfo.LocationStatus = UtilConvert.ObjToInt(LocationStatusEnum.Free);
                // Called with the source location, while completion calls it with the target.
                _basicService.LocationInfoService.RelocationFree(locationInfo, task.TaskNum);
                _basicService.LocationInfoService.Repository.UpdateData(endLocationInfo);
                //更新任务状态
                task.TaskStatus = UtilConvert.ObjToInt(InTaskStatusEnum.Recovery);

                Repository.DeleteAndMoveIntoHty(task, App.User.UserId == 0 ? OperateType.自动 : OperateType.手动);

                _unitOfWorkManage.CommitTran();
                return WebResponseContent.Instance.OK();
            }
            catch (Exception ex)
            {
                _unitOfWorkManage.RollbackTran();
                return WebResponseContent.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// 获取最新任务信息
        /// </summary>
        /// <returns></returns>
        public WebResponseContent GetTaskInfo()
        {
            WebResponseContent responseContent = new WebResponseContent();
            try
            {
                Expression<Func<Dt_Task, bool>> expression = x => true;
                // Users who are not super admin see only the 10 newest tasks they created.
                if (!App.User.IsSuperAdmin)
                {
                    expression = x => x.Creater == App.User.UserName;
                }
                // Only five fields are projected, so the other properties of the returned tasks
                // keep their default values.
                var outBoundtask = Repository.Db.Queryable<Dt_Task>().Where(expression).OrderByDescending(x => x.CreateDate).Take(10)
                    .Select(x => new Dt_Task
                    {
                        TaskNum = x.TaskNum,
                        PalletCode = x.PalletCode,
                        TaskType = x.TaskType,
                        SourceAddress = x.SourceAddress,
                        TargetAddress = x.TargetAddress
                    }).ToList();
                // The list is returned as data, with no message; an empty list is still OK.
                responseContent = WebResponseContent.Instance.OK(null, outBoundtask);
            }
            catch (Exception ex)
            {
                responseContent = WebResponseContent.Instance.Error(ex.Message);
            }
            return responseContent;
        }
        #region agv任务管理
        public WebResponseContent GetAGVTaskData(SaveModel saveModel)
        {
            WebResponseContent webResponse = new WebResponseContent();
            try
            {
                string name = saveModel.MainData["AGVName"].ToString();
                // Only tasks in 任务执行中 are loaded. The Remark label below is set on the returned
                // objects only, and nothing is saved.
                List<Dt_Task> tasks = Repository.QueryData(x => x.TaskStatus == UtilConvert.ObjToInt(AGVTaskStatusEnum.任务执行中)).ToList();
                if (tasks.Count > 0)
                {
                    foreach (var item in tasks)
                    {
                        item.Remark = item.TaskStatus == UtilConvert.ObjToInt(AGVTaskStatusEnum.任务新建) ? "新建" :
         item.TaskStatus == UtilConvert.ObjToInt(AGVTaskStatusEnum.任务执行中) ? "队列中" :
         item.TaskStatus == UtilConvert.ObjToInt(AGVTaskStatusEnum.任务交付) ? "执行中" :
         item.TaskStatus == UtilConvert.ObjToInt(AGVTaskStatusEnum.任务下发) ? "已下发" :
         "";

                    }
                    return webResponse.OK(null, tasks);
                }
                else
                {
                    // An empty result is reported as an Error, not as an empty list.
                    return webResponse.Error("未找到任务");
                }
            }
            catch (Exception)
            {

                // Exceptions are rethrown to the caller instead of being turned into Error
                // responses.
                throw;
            }
        }

        public WebResponseContent GetAGVTaskDataCP(SaveModel saveModel)
        {
            WebResponseContent webResponse = new WebResponseContent();
            try
            {
                string name = saveModel.MainData["AGVName"].ToString();
                // Lists every Inbound-type task, such as those InboundTask creates, whatever its
                // status, with the same Remark labels.
                List<Dt_Task> tasks = Repository.QueryData(x => x.TaskType == UtilConvert.ObjToInt(TaskTypeEnum.Inbound)).ToList();
                if (tasks.Count > 0)
                {
                    foreach (var item in tasks)
                    {
                        item.Remark = item.TaskStatus == UtilConvert.ObjToInt(AGVTaskStatusEnum.任务新建) ? "新建" :
         item.TaskStatus == UtilConvert.ObjToInt(AGVTaskStatusEnum.任务执行中) ? "队列中" :
         item.TaskStatus == UtilConvert.ObjToInt(AGVTaskStatusEnum.任务交付) ? "执行中" :
         item.TaskStatus == UtilConvert.ObjToInt(AGVTaskStatusEnum.任务下发) ? "已下发" :
         "";

                    }
                    return webResponse.OK(null, tasks);
                }
                else
                {
                    return webResponse.Error("未找到任务");
                }
            }
            catch (Exception)
            {

                throw;
            }
        }
        #endregion


        #region 添加缓存点状态

        /// <summary>
        /// 放货
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public WebResponseContent HCJLock(Dt_Task task)
        {
            WebResponseContent webResponseContent = new WebResponseContent();
            // Both points must exist. If either lookup returns null, nothing is locked, so a
            // source that is not a cache point leaves the target unlocked too. A new response is
            // returned in both cases, and no caller in this class reads it.
            Dt_CachePoint cachePointSource = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == task.SourceAddress);
            Dt_CachePoint cachePoint = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == task.TargetAddress);
            if (cachePoint != null && cachePointSource != null)
            {
                cachePointSource.PointStatus = UtilConvert.ObjToInt(LocationStatusEnum.Locked);
                _basicService.CachePointService.Repository.UpdateData(cachePointSource);
                cachePoint.PointStatus = UtilConvert.ObjToInt(LocationStatusEnum.Locked);
                _basicService.CachePointService.Repository.UpdateData(cachePoint);
            }
            return webResponseContent;
        }
        /// <summary>
        /// 取货
        /// </summary>
        /// <param name="task"></param>
        /// <param name="TaskStatus"></param>
        /// <returns></returns>
        public WebResponseContent HCJFree(Dt_Task task, int TaskStatus)
        {
            WebResponseContent webResponseContent = new WebResponseContent();
            Dt_CachePoint cachePointSource = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == task.SourceAddress);
            Dt_CachePoint cachePoint = _basicService.CachePointService.Repository.QueryFirst(x => x.PointCode == task.TargetAddress);
            // The target is serialised to JSON and searched for "成品库", so the text can match in
            // any field, not only PointCode. With a match the target becomes InStock and the
            // source Free; otherwise only the source is freed.
            string cachePointJson = JsonConvert.SerializeObject(cachePoint);
            if (cachePoint != null && cachePointSource != null)
            {
                if (cachePointJson.Contains("成品库"))
                {
                    cachePointSource.PointStatus = UtilConvert.ObjToInt(LocationStatusEnum.Free);
                    _basicService.CachePointService.Repository.UpdateData(cachePointSource);
                    cachePoint.PointStatus = UtilConvert.ObjToInt(LocationStatusEnum.InStock);
                    _basicService.CachePointService.Repository.UpdateData(cachePoint);
                }
                else
                {
                    cachePointSource.PointStatus = UtilConvert.ObjToInt(LocationStatusEnum.Free);
                    _basicService.CachePointService.Repository.UpdateData(cachePointSource);
                }
            }
            return webResponseContent;
        }
        #endregion
        /// <summary>
        /// 缓存架 信号点状态
        /// </summary>
        /// <param name="saveModel"></param>
        /// <returns></returns>
        public WebResponseContent CacheStatus(SaveModel saveModel)
        {
            WebResponseContent webResponse = new WebResponseContent();
            List<object> list = new List<object>();
            try
            {
                // One entry per "成品库" point, in query order. value is the point's Depth and isUav
                // is true only when the point is Free.
                List<Dt_CachePoint> cachePoints = _basicService.CachePointService.Repository.QueryData(x => x.PointCode.Contains("成品库")).ToList();
                foreach (var item in cachePoints)
                {

                    bool isFree = item.PointStatus == UtilConvert.ObjToInt(LocationStatusEnum.Free);
                    string statusText = "";
                    // Free, Locked and InStock are shown as 空闲, 锁定 and 有货. Any other status
                    // gives an empty text.
                    switch (item.PointStatus)
                    {
                        case (int)LocationStatusEnum.Free:
                            statusText = "空闲";
                            break;
                        case (int)LocationStatusEnum.Locked:
                            statusText = "锁定";
                            break;
                        case (int)LocationStatusEnum.InStock:
                            statusText = "有货";
                            break;
                    }
                    // Each entry is an anonymous object; its property names value, isUav and txt
                    // are the JSON keys the caller receives.
                    object sensorValue = new { value = item.Depth, isUav = isFree, txt = statusText };
                    list.Add(sensorValue);
                }

                object sensorData = new { sensor = list };
                // OK is called on webResponse itself rather than on WebResponseContent.Instance,
                // and the same object is returned.
                webResponse.OK(null, sensorData);
            }
            catch (Exception ex)
            {
                webResponse.Error(ex.Message);
            }
            return webResponse;
        }

        /// <summary>
        /// Name and count pair serialised into the LED summary returned by LEDloctionList.
        /// </summary>
        private class areaLocation
        {
            public string name { get; set; }
            public int count { get; set; }
        }

        public WebResponseContent LEDloctionList()
        {
            WebResponseContent webResponse = new WebResponseContent();
            List<areaLocation> areaLocations = new List<areaLocation>();
            // Four queries over the "成品库" points: all, Free, InStock and Locked. Points in any
            // other status count only toward 总货位, so 10 points with 4 Free, 3 Locked, 2 InStock
            // and 1 other give parts that add up to 9.
            List<Dt_CachePoint> cachePoints = _basicService.CachePointService.Repository.QueryData(x => x.PointCode.Contains("成品库"));
            List<Dt_CachePoint> free = _basicService.CachePointService.Repository.QueryData(x => x.PointCode.Contains("成品库") && x.PointStatus == UtilConvert.ObjToInt(LocationStatusEnum.Free));
            List<Dt_CachePoint> instock = _basicService.CachePointService.Repository.QueryData(x => x.PointCode.Contains("成品库") && x.PointStatus == UtilConvert.ObjToInt(LocationStatusEnum.InStock));
            List<Dt_CachePoint> locked = _basicService.CachePointService.Repository.QueryData(x => x.PointCode.Contains("成品库") && x.PointStatus == UtilConvert.ObjToInt(LocationStatusEnum.Locked));
            // The order of entries is fixed: 空货位, 总货位, 执行货位, 有货货位.
            areaLocations.Add(new areaLocation { name = "空货位", count = free.Count });
            areaLocations.Add(new areaLocation { name = "总货位", count = cachePoints.Count });
            areaLocations.Add(new areaLocation { name = "执行货位", count = locked.Count });
            areaLocations.Add(new areaLocation { name = "有货货位", count = instock.Count });
            return webResponse.OK(null, new
            {
                sensor = areaLocations,
            });
        }
        /// <summary>
        /// Completing an outbound task calls this delegate before the commit, so each finished
        /// outbound task immediately creates a follow-up carry task through ShelfOutboundCarry, and
        /// a failed carry task rolls the completion back. Its result becomes the caller's result,
        /// and OK is used only when the delegate is null.
        /// </summary>
        public Func<Dt_Task, WebResponseContent> OnOutboundTaskCompleted { get { return ShelfOutboundCarry; } }
    }
}
