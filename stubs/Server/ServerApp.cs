// The stand-in for the app's backend: builds the web application (127.0.0.1 only) with the store as
// a singleton, the /api/{Object}[/{segment}] routes the app's TALVITIAClient calls, and the page of
// the payment stand-in. Tests call ServerApp.Build(args) in-process, e.g. with
// --urls http://127.0.0.1:0, and read the store with app.Services.GetRequiredService<Store>().
namespace TALVITIA.StandIn.Server;

public static class ServerApp
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
        foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            if (new Uri(url).Host != "127.0.0.1")
                throw new ArgumentException($"The stand-in server listens on 127.0.0.1 only, not on {url}.");
        }
        builder.WebHost.UseUrls(urls);

        var store = Store.Load(builder.Configuration["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        store.ForcedVersion = builder.Configuration["forced-version"];
        builder.Services.AddSingleton(store);

        var app = builder.Build();
        app.MapGet("/pay/{id}", (string id) => Results.Content(store.PayPage(id), "text/html; charset=utf-8"));
        app.Map("/api/{obj}/{seg?}", async (HttpContext ctx, string obj, string? seg) =>
        {
            var body = "";
            Dictionary<string, byte[]>? upload = null;
            if (ctx.Request.HasFormContentType)
            {
                // The app's uploads carry one part per file, "filename=<guid>.jpg" and no name.
                upload = new();
                foreach (var file in (await ctx.Request.ReadFormAsync()).Files)
                {
                    using var ms = new MemoryStream();
                    await file.CopyToAsync(ms);
                    upload[Path.GetFileName(file.FileName)] = ms.ToArray();
                }
            }
            else
            {
                body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            }
            return store.Handle(ctx, obj, seg, body, upload);
        });
        return app;
    }
}
