// Replacement for the SqlSugar ORM (not served by the package registry): only the members that the
// server calls, handing the work to linq2db over SQLite (Microsoft.Data.Sqlite).
using System.Linq.Expressions;
using System.Reflection;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.SQLite;
using LinqToDB.Mapping;
using LinqToDB.Metadata;

namespace SqlSugar
{
    public interface ISqlSugarClient : IDisposable
    {
        AdoProvider Ado { get; }
        CodeFirstProvider CodeFirst { get; }
        ISugarQueryable<T> Queryable<T>() where T : class;
        IInsertable<T> Insertable<T>(T entity) where T : class;
        IInsertable<T> Insertable<T>(List<T> entities) where T : class;
        IInsertable<object> InsertableByObject(object entity);
        IUpdateable<T> Updateable<T>(T entity) where T : class;
        IUpdateable<T> Updateable<T>(List<T> entities) where T : class;
        IDeleteable<T> Deleteable<T>(T entity) where T : class;
    }

    public interface ISugarQueryable<T>
    {
        ISugarQueryable<T> Where(Expression<Func<T, bool>> expression);
        ISugarQueryable<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> expression);
        ISugarQueryable<T> Take(int count);
        ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression);
        T First();
        List<T> ToList();
        List<T> ToPageList(int pageIndex, int pageSize);
    }

    public interface IInsertable<T>
    {
        int ExecuteCommand();
        bool ExecuteCommandIdentityIntoEntity();
    }

    public interface IUpdateable<T>
    {
        int ExecuteCommand();
    }

    public interface IDeleteable<T>
    {
        int ExecuteCommand();
    }

    public class SqlSugarClient : ISqlSugarClient
    {
        static readonly MappingSchema Schema = new MappingSchema();
        readonly DataConnection _db;

        static SqlSugarClient()
        {
            Schema.AddMetadataReader(new SugarMetadataReader());
        }

        public SqlSugarClient(ConnectionConfig config)
        {
            _db = new DataConnection(new DataOptions().UseSQLite(config.ConnectionString, SQLiteProvider.Microsoft).UseMappingSchema(Schema));
            Ado = new AdoProvider(_db);
            CodeFirst = new CodeFirstProvider(_db);
        }

        public AdoProvider Ado { get; }
        public CodeFirstProvider CodeFirst { get; }

        public ISugarQueryable<T> Queryable<T>() where T : class => new SugarQueryable<T>(_db.GetTable<T>());
        public IInsertable<T> Insertable<T>(T entity) where T : class => new Command<T>(() => new List<T> { entity }, e => Insert(e, false), e => Insert(e, true));
        public IInsertable<T> Insertable<T>(List<T> entities) where T : class => new Command<T>(() => entities, e => Insert(e, false), e => Insert(e, true));
        public IInsertable<object> InsertableByObject(object entity) => Insertable(entity);
        public IUpdateable<T> Updateable<T>(T entity) where T : class => new Command<T>(() => new List<T> { entity }, e => _db.Update(e), null);
        public IUpdateable<T> Updateable<T>(List<T> entities) where T : class => new Command<T>(() => entities, e => _db.Update(e), null);
        public IDeleteable<T> Deleteable<T>(T entity) where T : class => new Command<T>(() => new List<T> { entity }, e => _db.Delete(e), null);

        public void Dispose() => _db.Dispose();

        // Inserts into the table of the entity's own type; with an identity column the new key is
        // read back and, when asked, set on the entity.
        int Insert(object entity, bool setIdentity)
        {
            PropertyInfo identity = entity.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<SugarColumn>()?.IsIdentity == true);
            string method = identity == null ? nameof(InsertRow) : nameof(InsertRowWithIdentity);
            int result = (int)typeof(SqlSugarClient).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(entity.GetType()).Invoke(null, BindingFlags.DoNotWrapExceptions, null, new[] { _db, entity }, null);
            if (identity != null && setIdentity)
            {
                identity.SetValue(entity, result);
            }
            return 1;
        }

        static int InsertRow<T>(DataConnection db, T entity) where T : class => db.Insert(entity);
        static int InsertRowWithIdentity<T>(DataConnection db, T entity) where T : class => db.InsertWithInt32Identity(entity);
        internal static void CreateTable<T>(DataConnection db) where T : class => db.CreateTable<T>(tableOptions: TableOptions.CreateIfNotExists);

        sealed class Command<T>(Func<List<T>> entities, Func<T, int> execute, Func<T, int> executeIntoEntity) : IInsertable<T>, IUpdateable<T>, IDeleteable<T>
        {
            public int ExecuteCommand() => entities().Sum(execute);
            public bool ExecuteCommandIdentityIntoEntity() => entities().Sum(executeIntoEntity) > 0;
        }

        sealed class SugarQueryable<T>(IQueryable<T> query) : ISugarQueryable<T>
        {
            public ISugarQueryable<T> Where(Expression<Func<T, bool>> expression) => new SugarQueryable<T>(query.Where(expression));
            public ISugarQueryable<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> expression) => new SugarQueryable<T>(query.OrderByDescending(expression));
            public ISugarQueryable<T> Take(int count) => new SugarQueryable<T>(query.Take(count));
            public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression) => new SugarQueryable<TResult>(query.Select(expression));
            public T First() => query.FirstOrDefault();
            public List<T> ToList() => query.ToList();
            public List<T> ToPageList(int pageIndex, int pageSize) => query.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
        }

        // Reads SugarTable and SugarColumn as linq2db's mapping: every property is a column unless ignored.
        sealed class SugarMetadataReader : IMetadataReader
        {
            public MappingAttribute[] GetAttributes(Type type)
            {
                SugarTable table = type.GetCustomAttribute<SugarTable>(false);
                return table == null ? [] : [new TableAttribute(table.TableName) { IsColumnAttributeRequired = false }];
            }

            public MappingAttribute[] GetAttributes(Type type, MemberInfo memberInfo)
            {
                SugarColumn column = memberInfo.GetCustomAttribute<SugarColumn>();
                if (column == null)
                {
                    return [];
                }
                if (column.IsIgnore)
                {
                    return [new NotColumnAttribute()];
                }
                List<MappingAttribute> attributes = new List<MappingAttribute>();
                if (column.IsPrimaryKey) attributes.Add(new PrimaryKeyAttribute());
                if (column.IsIdentity) attributes.Add(new IdentityAttribute());
                return attributes.ToArray();
            }

            public MemberInfo[] GetDynamicColumns(Type type) => [];
            public string GetObjectID() => nameof(SugarMetadataReader);
        }
    }

    public class AdoProvider
    {
        readonly DataConnection _db;
        internal AdoProvider(DataConnection db) { _db = db; }

        public void BeginTran() => _db.BeginTransaction();

        // Commit and rollback with no open transaction do nothing.
        public void CommitTran()
        {
            if (_db.Transaction != null) _db.CommitTransaction();
        }

        public void RollbackTran()
        {
            if (_db.Transaction != null) _db.RollbackTransaction();
        }

        public int GetInt(string sql, params SugarParameter[] parameters) =>
            _db.Execute<int>(sql, parameters.Select(p => new DataParameter(p.ParameterName, p.Value)).ToArray());
    }

    public class CodeFirstProvider
    {
        readonly DataConnection _db;
        internal CodeFirstProvider(DataConnection db) { _db = db; }

        // Creates each table that is missing; existing tables are left as they are.
        public void InitTables(params Type[] entityTypes)
        {
            // Unlike SqlSugar's InitTables, which also alters an existing table to add columns the
            // entity has gained, a table that already exists keeps its old columns here.
            MethodInfo create = typeof(SqlSugarClient).GetMethod(nameof(SqlSugarClient.CreateTable), BindingFlags.NonPublic | BindingFlags.Static);
            foreach (Type type in entityTypes)
            {
                create.MakeGenericMethod(type).Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { _db }, null);
            }
        }
    }
}
