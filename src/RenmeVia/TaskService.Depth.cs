using DORDEBEX_Model.Models;

namespace RenmeVia
{
    public partial class TaskService
    {
        /// <summary>
        /// 双深位: whether a task uses the other location of the location's pair
        /// </summary>
        private bool DepthTask(Dt_LocationInfo location)
        {
            Dt_LocationInfo other = _basicService.LocationInfoService.Repository.QueryFirst(x => x.RoadwayNo == location.RoadwayNo && x.Row == location.Row && x.Column == location.Column && x.Layer == location.Layer && x.Depth != location.Depth);
            return other != null && Repository.QueryFirst(x => x.SourceAddress == other.LocationCode || x.TargetAddress == other.LocationCode) != null;
        }
    }
}
