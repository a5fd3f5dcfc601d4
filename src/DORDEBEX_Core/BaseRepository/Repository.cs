/*
 * Generic SqlSugar data access for entity repositories, plus a transaction wrapper. RepositoryBase
 * runs every query and write through the injected ISqlSugarClient, and UnitOfWorkManage begins,
 * commits and rolls back on that client's Ado. Repository writes therefore join a transaction only
 * when both were given the same client instance. DeleteAndMoveIntoHty uses reflection to copy a
 * row into a sibling type whose name ends in _Hty, then deletes the row.
 */
using System.Linq.Expressions;
using System.Reflection;
using DORDEBEX_Core.Enums;
using SqlSugar;

namespace DORDEBEX_Core.BaseRepository
{
    public interface IRepository<TEntity> where TEntity : class, new()
    {
        ISqlSugarClient Db { get; }
        TEntity QueryFirst(Expression<Func<TEntity, bool>> whereExpression);
        List<TEntity> QueryData(Expression<Func<TEntity, bool>> whereExpression);
        int AddData(TEntity entity);
        int AddData(List<TEntity> entities);
        bool UpdateData(TEntity entity);
        bool UpdateData(List<TEntity> entities);
        bool DeleteData(TEntity entity);
        bool DeleteAndMoveIntoHty(TEntity entity, OperateType operateType);
        bool DeleteAndMoveIntoHty(List<TEntity> entities, OperateType operateType);
    }

    public class RepositoryBase<TEntity> : IRepository<TEntity> where TEntity : class, new()
    {
        public RepositoryBase(ISqlSugarClient db)
        {
            Db = db;
        }

        public ISqlSugarClient Db { get; }

        /// <summary>
        /// 查询第一条, null when none
        /// </summary>
        public TEntity QueryFirst(Expression<Func<TEntity, bool>> whereExpression) => Db.Queryable<TEntity>().Where(whereExpression).First();

        /// <summary>
        /// Returns an empty list, not null, when nothing matches.
        /// </summary>
        public List<TEntity> QueryData(Expression<Func<TEntity, bool>> whereExpression) => Db.Queryable<TEntity>().Where(whereExpression).ToList();

        /// <summary>
        /// 新增, setting the new identity back on the entity
        /// </summary>
        public int AddData(TEntity entity) => Db.Insertable(entity).ExecuteCommandIdentityIntoEntity() ? 1 : 0;

        /// <summary>
        /// Returns the list's size on success, e.g. three rows give 3, and 0 otherwise.
        /// </summary>
        public int AddData(List<TEntity> entities) => Db.Insertable(entities).ExecuteCommandIdentityIntoEntity() ? entities.Count : 0;

        public bool UpdateData(TEntity entity) => Db.Updateable(entity).ExecuteCommand() > 0;

        /// <summary>
        /// True if any row changed, so a list in which only some rows matched still reports true.
        /// </summary>
        public bool UpdateData(List<TEntity> entities) => Db.Updateable(entities).ExecuteCommand() > 0;

        public bool DeleteData(TEntity entity) => Db.Deleteable(entity).ExecuteCommand() > 0;

        /// <summary>
        /// 删除数据并移入历史表 &lt;Model&gt;_Hty, with the operate type and the source row's id
        /// </summary>
        public bool DeleteAndMoveIntoHty(TEntity entity, OperateType operateType)
        {
            // Looks the history type up by name in the entity's assembly, e.g. Dt_Task maps to
            // Dt_Task_Hty; passing true makes a missing type throw TypeLoadException.
            Type htyType = typeof(TEntity).Assembly.GetType(typeof(TEntity).FullName + "_Hty", true);
            object hty = Activator.CreateInstance(htyType);
            // Copies each property whose name exists on the history type and skips the others; a
            // same-named property of an incompatible type makes SetValue throw.
            foreach (PropertyInfo property in typeof(TEntity).GetProperties())
            {
                htyType.GetProperty(property.Name)?.SetValue(hty, property.GetValue(entity));
            }
            // The entity needs a property marked IsPrimaryKey, or First throws.
            PropertyInfo key = typeof(TEntity).GetProperties().First(p => p.GetCustomAttribute<SugarColumn>()?.IsPrimaryKey == true);
            // Stored as the enum member's name, e.g. 自动, not its number.
            htyType.GetProperty("OperateType").SetValue(hty, operateType.ToString());
            htyType.GetProperty("SourceId").SetValue(hty, key.GetValue(entity));
            // The history insert runs before the delete, and neither step opens a transaction; run
            // the call inside UnitOfWorkManage if both must succeed or fail together.
            Db.InsertableByObject(hty).ExecuteCommand();
            return DeleteData(entity);
        }

        public bool DeleteAndMoveIntoHty(List<TEntity> entities, OperateType operateType) =>
            entities.Select(entity => DeleteAndMoveIntoHty(entity, operateType)).ToList().All(deleted => deleted);
    }

    public interface IUnitOfWorkManage
    {
        void BeginTran();
        void CommitTran();
        void RollbackTran();
    }

    /// <summary>
    /// 事务: works on the request's one connection.
    /// </summary>
    public class UnitOfWorkManage : IUnitOfWorkManage
    {
        readonly ISqlSugarClient _db;

        public UnitOfWorkManage(ISqlSugarClient db)
        {
            _db = db;
        }

        public void BeginTran() => _db.Ado.BeginTran();
        public void CommitTran() => _db.Ado.CommitTran();
        public void RollbackTran() => _db.Ado.RollbackTran();
    }
}
