// Stand-in for the LINE Notify API (POST /line/api/notify with a Bearer token and a "message"
// field). The notices are kept, one JSON line each, in the file named by LineNotify:File
// (App_Data/line-notify.jsonl), and GET /line/api/notify lists them.
using System.Text.Json;

public static class LineNotify
{
    static readonly object FileLock = new();

    public static void MapLineNotify(this IEndpointRouteBuilder app)
    {
        var configuration = app.ServiceProvider.GetRequiredService<IConfiguration>();
        var file = Path.GetFullPath(configuration["LineNotify:File"] ?? "App_Data/line-notify.jsonl");

        app.MapPost("/line/api/notify", async (HttpRequest request) =>
        {
            var token = request.Headers.Authorization.ToString();
            if (!token.StartsWith("Bearer ") || token.Length <= "Bearer ".Length)
                return Results.Json(new { status = 401, message = "Invalid access token" }, statusCode: 401);
            var message = request.HasFormContentType ? (await request.ReadFormAsync())["message"].ToString() : "";
            if (string.IsNullOrEmpty(message))
                return Results.Json(new { status = 400, message = "message: must not be empty" }, statusCode: 400);
            lock (FileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllText(file, JsonSerializer.Serialize(new { time = DateTime.Now, message }) + "\n");
            }
            return Results.Json(new { status = 200, message = "ok" });
        });

        app.MapGet("/line/api/notify", () =>
        {
            lock (FileLock)
            {
                var lines = File.Exists(file) ? File.ReadAllLines(file) : Array.Empty<string>();
                return Results.Json(lines.Select(e => JsonSerializer.Deserialize<JsonElement>(e)));
            }
        });
    }
}
