// Stand-in for the WCS and the AGV platform, which command machines and are not rebuilt here. It prints
// every POST it receives and answers success: { Status, Message } for the WCS's ReceiveTask, and
// { success, msg } for the rest (AGV task suspend, recovery, revoke, continue and end).
WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
WebApplication app = builder.Build();

app.MapPost("/{**path}", async (HttpRequest request, string path) =>
{
    string body = await new StreamReader(request.Body).ReadToEndAsync();
    Console.WriteLine($"POST /{path} {body}");
    return path.Contains("ReceiveTask")
        ? Results.Json(new { Status = true, Message = "成功" })
        : Results.Json(new { success = true, msg = "成功" });
});

Console.WriteLine("WCS/AGV stand-in listening");
app.Run();
