// Stand-in for the app's backend: the SOAP time service at Service.svc and the expenses REST service under api/.
using System.Reflection;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using GartaRio.Requests;
using Newtonsoft.Json;

namespace Server;

public class StandInServer
{
    public WebApplication App { get; private init; }
    public Store Store { get; private init; }
    public string Url => App.Urls.First();

    /// <summary>Starts the server in-process, e.g. on http://127.0.0.1:0 for a free port (see Url).</summary>
    public static async Task<StandInServer> Start(string url)
    {
        var server = Build(["--urls", url]);
        await server.App.StartAsync();
        return server;
    }

    public static StandInServer Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
        var soap = new TimeService(store);
        var rest = new ExpenseService(store);
        app.MapPost("/Service.svc", ctx => Soap(ctx, soap, store));
        app.MapGet("/api/Ping", () => Results.Ok());
        foreach (var m in typeof(ExpenseService).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            app.MapPost("/api/" + m.Name, async (HttpContext ctx) =>
            {
                var json = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
                var req = (RequestBase)JsonConvert.DeserializeObject(json, m.GetParameters()[0].ParameterType);
                string Field(string name) => (string)req.GetType().GetProperty(name)?.GetValue(req);
                lock (store)
                {
                    var user = store.FindUser(req.UserInitials, req.UserPasswordHash);
                    if (user == null || Field("AppCode") != null && !store.IsCompany(Field("AppCode"), Field("CompanyNumber")))
                        return Results.Unauthorized();
                    return Results.Content(JsonConvert.SerializeObject(m.Invoke(rest, [req, user])), "application/json");
                }
            });
        return new StandInServer { App = app, Store = store };
    }

    /// <summary>Reads the request message named by the SOAPAction header with WCF's own converter, calls the
    /// operation of that name and writes its reply the same way.</summary>
    static async Task Soap(HttpContext ctx, TimeService service, Store store)
    {
        var action = ctx.Request.Headers["SOAPAction"].ToString().Trim('"');
        var op = typeof(TimeService).GetMethod(action[(action.LastIndexOf('/') + 1)..]);
        // An operation the service lacks gets a bare 404 here, whereas WCF answers an unknown
        // SOAPAction with a SOAP fault.
        if (op == null)
        {
            ctx.Response.StatusCode = 404;
            return;
        }
        // Only the declared Content-Length is checked, so a body sent without one is read in full,
        // while WCF counts the bytes it actually receives against maxReceivedMessageSize.
        if (ctx.Request.ContentLength > store.MaxReceivedMessageSize)
        {
            ctx.Response.StatusCode = 413;
            return;
        }
        var body = new MemoryStream();
        await ctx.Request.Body.CopyToAsync(body);
        body.Position = 0;
        var request = TypedMessageConverter.Create(op.GetParameters()[0].ParameterType, action)
            .FromMessage(Message.CreateMessage(XmlReader.Create(body), int.MaxValue, MessageVersion.Soap11));
        object result;
        lock (store) result = service.Call(op, request);
        var reply = TypedMessageConverter.Create(op.ReturnType, action + "Response").ToMessage(result, MessageVersion.Soap11);
        reply.Headers.Action = null;
        var output = new MemoryStream();
        using (var writer = XmlDictionaryWriter.CreateTextWriter(output)) reply.WriteMessage(writer);
        ctx.Response.ContentType = "text/xml; charset=utf-8";
        await ctx.Response.Body.WriteAsync(output.ToArray());
    }
}
