// Stand-in server for Microsoft 365: the sign-in (SignIn.cs), Microsoft Graph v1.0 (Graph.cs) and the
// meeting store behind the guest link (MeetingStore.cs), in memory, started from office365.json.
namespace Office365Stub
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
            builder.Services.AddSingleton(new GraphStore(Path.Combine(AppContext.BaseDirectory, "office365.json")));
            builder.Services.AddSingleton<SignIn>();

            var app = builder.Build();
            app.UseCors();
            app.Use(async (context, next) =>
            {
                if (context.Request.Path.StartsWithSegments("/v1.0") && !context.Request.Headers.Authorization.ToString().StartsWith("Bearer "))
                {
                    context.Response.StatusCode = 401;
                    return;
                }
                await next();
            });
            SignIn.Map(app);
            Graph.Map(app);
            MeetingStore.Map(app);
            app.Run();
        }
    }
}
