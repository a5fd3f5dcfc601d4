/*
 * Defines the JSON shapes exchanged with the AGV platform. Each nested class of AGVEunm wraps one
 * message in a single data property, and each data class holds a detail list with one entry per
 * task or device event, so a request reads as data.detail[i]. Every leaf field is a string,
 * including task numbers and states, so whoever reads them must parse any numeric meaning. A
 * message without detail deserializes to an empty list, but a missing data leaves data null.
 */
namespace DORDEBEX_Common.AGVEunm
{
    /// <summary>
    /// AGV平台报文
    /// </summary>
    public class AGVEunm
    {
        /// <summary>
        /// Body of the EquipmentTask action: device events reported against a task.
        /// </summary>
        public class AGVTaskEquipment
        {
            public Equipment data { get; set; }
        }

        /// <summary>
        /// Body of the UpdateAgvTask action: task states reported by the platform, one entry per
        /// task.
        /// </summary>
        public class AGVTaskFeedback
        {
            public Feedback data { get; set; }
        }

        public class AGVTaskrevoke
        {
            public revoke data { get; set; }
        }

        public class AGVTaskCont
        {
            public Cont data { get; set; }
        }

        public class AGVTaskEnd
        {
            public End data { get; set; }
        }

        public class AGVTaskSuspend
        {
            public Suspend data { get; set; }
        }

        public class AGVTaskRecovery
        {
            public Recovery data { get; set; }
        }
    }

    public class Equipment
    {
        /// <summary>
        /// An explicit "detail": null in the JSON overrides this initializer and leaves the list
        /// null.
        /// </summary>
        public List<TaskEquipment> detail { get; set; } = new List<TaskEquipment>();
    }

    public class TaskEquipment
    {
        public string deviceId { get; set; }
        public string deviceName { get; set; }
        /// <summary>
        /// Task number as text, while the controller actions take task numbers as int.
        /// </summary>
        public string taskNo { get; set; }
        public string eventId { get; set; }
        public string title { get; set; }
        public string message { get; set; }
        public string status { get; set; }
    }

    public class Feedback
    {
        public List<TaskFeedback> detail { get; set; } = new List<TaskFeedback>();
    }

    public class TaskFeedback
    {
        public string taskNo { get; set; }
        public string taskState { get; set; }
    }

    public class revoke
    {
        public List<Taskrevoke> detail { get; set; } = new List<Taskrevoke>();
    }

    public class Taskrevoke
    {
        public string taskNo { get; set; }
        public string stateTime { get; set; }
        public string taskState { get; set; }
        public string toLoc { get; set; }
        public string taskDate { get; set; }
    }

    public class Cont
    {
        public List<TaskCont> detail { get; set; } = new List<TaskCont>();
    }

    public class TaskCont
    {
        public string taskNo { get; set; }
    }

    public class End
    {
        public List<TaskEnd> detail { get; set; } = new List<TaskEnd>();
    }

    public class TaskEnd
    {
        public string taskNo { get; set; }
        public string goBack { get; set; }
    }

    public class Suspend
    {
        public List<TaskSuspend> detail { get; set; } = new List<TaskSuspend>();
    }

    public class TaskSuspend
    {
        public string taskNo { get; set; }
    }

    public class Recovery
    {
        public List<TaskRecovery> detail { get; set; } = new List<TaskRecovery>();
    }

    public class TaskRecovery
    {
        public string taskNo { get; set; }
    }
}
