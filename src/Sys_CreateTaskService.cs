/*
 * Counts create-task records by status and returns paged grid data, limiting the page to records
 * created by the current user when their department lookup returns zero. The constructor keeps the
 * user repository for that lookup.
 */
using System.Linq;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseServices;
using DORDEBEX_Model.Models;
using DORDEBEX_ISystemRepository;
using DORDEBEX_ITaskInfoService;

namespace RenmeVia
{
    public class Sys_CreateTaskService : ServiceBase<Sys_CreateTask, ISys_CreateTaskRepository>, ISys_CreateTaskService, IDependency
    {
        public readonly ISys_UserRepository _UserRepository;
        public Sys_CreateTaskService(ISys_CreateTaskRepository BaseDal, ISys_UserRepository sys_User) : base(BaseDal)
        {
            _UserRepository = sys_User;
        }
        public int QtCreatea (string statict)
        {
            // Loads every row whose CreateSta matches into a list, then returns how many there
            // are.
            var count =BaseDal.QueryData(x=>x.CreateSta==statict).ToList();
            return count.Count;
        }
        public override PageGridData<Sys_CreateTask> GetPageData(PageDataOptions options)
        {
            string sort = options.ValidatePageOptions(TProperties);
            int enableroles = _UserRepository.GetDeptId(App.User.UserName);
            // A zero department id adds a Creater filter for the current user.
            if (enableroles == 0)
            {
                // A null user name becomes empty, and single quotes are doubled so the name stays
                // inside the quoted literal, e.g. O'Neil becomes O''Neil.
                string userName = (App.User.UserName ?? "").Replace("'", "''");
                // " and " is added only when the validated options already produced a condition.
                if (sort != "")
                {
                    sort = sort + " and Creater='" + userName + "'";
                }
                else
                {
                    sort = sort + "Creater='" + userName + "'";
                }
            }
            var io = options.GetPageDataSort(TProperties);
            PageGridData<Sys_CreateTask> data = new PageGridData<Sys_CreateTask>();
            data = BaseDal.QueryPage(sort, options.Page, options.Rows, io);
            return data;

        }
    }
}
