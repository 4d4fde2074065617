using Microsoft.EntityFrameworkCore;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Behaviours;
using LANBERO.Application.Common.EventMappers;
using LANBERO.Application.HangFireEvents;
using LANBERO.Infrastructure;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddMediatR(options => options.RegisterServicesFromAssemblyContaining<Program>()
    .AddOpenBehavior(typeof(UnhandledExceptionBehaviour<,>)));

// The same setting that puts Hangfire on SQL Server puts EF Core there; otherwise SQLite runs the
// outbox, with a stand-in for the one SQL Server batch.
_ = bool.TryParse(builder.Configuration["SiteSettings:UseSqlServer"], out bool useSqlServer);
string? connectionString = builder.Configuration["ConnectionStrings:SqlConnection"];
builder.Services.AddDbContext<BackendDbContext>(options =>
{
    if (useSqlServer)
    {
        options.UseSqlServer(connectionString);
    }
    else
    {
        options.UseSqlite(connectionString).AddInterceptors(new SqliteClaimBatchInterceptor());
    }
});
builder.Services.AddScoped<IUnitOfWork, UnitOfWork>();
builder.Services.AddSingleton<IIntegrationEventMapper, ApplicationIntegrationEventMapper>();

builder.Services.ConfigureHangfire(builder.Configuration);

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<BackendDbContext>().Database.EnsureCreated();
}

app.ConfigureHangFireJobs();

app.Run();
