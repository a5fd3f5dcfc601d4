/*
 * Configures and starts the web host: a SQLite connection from the ConnectionString setting, a
 * scoped SqlSugar client, repositories and services found by reflection, AutoMapper, header-based
 * authentication and controllers. Before serving requests, it initializes the tables of every
 * SugarTable entity with a separate short-lived client.
 */
using System.Reflection;
using DORDEBEX_Core;
using DORDEBEX_Core.BaseRepository;
using DORDEBEX_Core.Helper;
using DORDEBEX_Model.Models;
using DORDEBEX_WMSServer.SignIn;
using Microsoft.AspNetCore.Authentication;
using RenmeVia;
using SqlSugar;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
AppSettings.Configuration = builder.Configuration;
ConnectionConfig connectionConfig = new ConnectionConfig { ConnectionString = builder.Configuration["ConnectionString"], DbType = DbType.Sqlite };

builder.Services.AddHttpContextAccessor();
builder.Services.AddScoped<ISqlSugarClient>(_ => new SqlSugarClient(connectionConfig));
builder.Services.AddScoped<IUnitOfWorkManage, UnitOfWorkManage>();
builder.Services.AddScoped(typeof(IRepository<>), typeof(RepositoryBase<>));
// Every repository, service and facade of RenmeVia, under each interface of its own.
foreach (Type type in typeof(TaskService).Assembly.GetTypes().Where(t => t.Namespace == nameof(RenmeVia) && t.IsClass && !t.IsNested))
{
    // Generic interfaces are skipped, so a closed IRepository<T> resolves through the open-generic
    // registration above; a class with several interfaces gets one scoped registration per
    // interface.
    foreach (Type serviceType in type.GetInterfaces().Where(i => !i.IsGenericType))
    {
        builder.Services.AddScoped(serviceType, type);
    }
}
builder.Services.AddAutoMapper(typeof(TaskService));
builder.Services.AddAuthentication(HeaderSignInHandler.SchemeName).AddScheme<AuthenticationSchemeOptions, HeaderSignInHandler>(HeaderSignInHandler.SchemeName, null);
builder.Services.AddControllers();

WebApplication app = builder.Build();
App.HttpContextAccessor = app.Services.GetRequiredService<IHttpContextAccessor>();
using (SqlSugarClient db = new SqlSugarClient(connectionConfig))
{
    // Runs once before app.Run, so the tables, Dt_Sequence for task numbers among them, exist
    // before any request.
    db.CodeFirst.InitTables(typeof(Dt_Task).Assembly.GetTypes().Where(t => t.GetCustomAttribute<SugarTable>() != null).ToArray());
}

app.UseAuthentication();
app.MapControllers();
app.Run();
