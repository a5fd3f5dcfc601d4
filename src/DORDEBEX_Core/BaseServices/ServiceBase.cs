/*
 * Generic service layer. ServiceBase forwards add and update calls to the repository it was built
 * with and wraps the outcome in a WebResponseContent; derived services can override the virtual
 * methods or reach BaseDal directly.
 */
using DORDEBEX_Core.BaseRepository;

namespace DORDEBEX_Core.BaseServices
{
    public interface IService<TEntity> where TEntity : class, new()
    {
        WebResponseContent AddData(TEntity entity);
        WebResponseContent AddData(List<TEntity> entities);
        WebResponseContent UpdateData(TEntity entity);
    }

    public class ServiceBase<TEntity, TRepository> : IService<TEntity> where TEntity : class, new() where TRepository : IRepository<TEntity>
    {
        public ServiceBase(TRepository BaseDal)
        {
            this.BaseDal = BaseDal;
        }

        protected TRepository BaseDal { get; }

        public virtual WebResponseContent AddData(TEntity entity)
        {
            // The repository's return value is not looked at, so the response is OK whatever it
            // returns; exceptions propagate to the caller.
            BaseDal.AddData(entity);
            return WebResponseContent.Instance.OK();
        }

        public virtual WebResponseContent AddData(List<TEntity> entities)
        {
            BaseDal.AddData(entities);
            return WebResponseContent.Instance.OK();
        }

        public virtual WebResponseContent UpdateData(TEntity entity)
        {
            BaseDal.UpdateData(entity);
            return WebResponseContent.Instance.OK();
        }
    }
}
