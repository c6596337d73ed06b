// Stand-ins for the AspNetCore.HealthChecks.* packages (System, SqlServer, Hangfire, UI, UI.Client):
// the served versions need Microsoft.Extensions 8 or have no net48 build. Only what Program.cs calls:
// a process check, a SQL Server query check through Microsoft.Data.SqlClient, the JSON health
// response and a plain HTML health page in place of the HealthChecks UI.
using System.Diagnostics;
using System.Net;
using System.Text;
using HealthChecks.UI.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Newtonsoft.Json;

namespace HealthChecks.System
{
    public static class ProcessHealthCheckBuilderExtensions
    {
        public static IHealthChecksBuilder AddProcessHealthCheck(this IHealthChecksBuilder builder, string processName,
            Func<Process[], bool> predicate, string name = null, HealthStatus? failureStatus = null, IEnumerable<string> tags = null)
        {
            return builder.Add(new HealthCheckRegistration(name ?? processName, _ => new ProcessHealthCheck(processName, predicate), failureStatus, tags));
        }
    }

    public class ProcessHealthCheck(string processName, Func<Process[], bool> predicate) : IHealthCheck
    {
        public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            Process[] processes = Process.GetProcessesByName(processName);
            return Task.FromResult(predicate(processes)
                ? HealthCheckResult.Healthy()
                : new HealthCheckResult(context.Registration.FailureStatus, $"Process {processName} not running"));
        }
    }
}

namespace HealthChecks.SqlServer
{
    public static class SqlServerHealthCheckBuilderExtensions
    {
        public static IHealthChecksBuilder AddSqlServer(this IHealthChecksBuilder builder, string connectionString, string healthQuery = "SELECT 1;",
            string name = "sqlserver", HealthStatus? failureStatus = null, IEnumerable<string> tags = null, TimeSpan? timeout = null)
        {
            return builder.Add(new HealthCheckRegistration(name, _ => new SqlServerHealthCheck(connectionString, healthQuery, timeout), failureStatus, tags));
        }
    }

    public class SqlServerHealthCheck(string connectionString, string healthQuery, TimeSpan? timeout) : IHealthCheck
    {
        public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            if (timeout.HasValue) cts.CancelAfter(timeout.Value);
            try
            {
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync(cts.Token);
                using var command = connection.CreateCommand();
                command.CommandText = healthQuery;
                await command.ExecuteScalarAsync(cts.Token);
                return HealthCheckResult.Healthy();
            }
            catch (Exception ex)
            {
                return new HealthCheckResult(context.Registration.FailureStatus, ex.Message, ex);
            }
        }
    }
}

namespace HealthChecks.Hangfire
{
    // Program.cs imports this namespace; no Hangfire health check is registered by the program.
    internal static class HangfireHealthCheckNamespace
    {
    }
}

namespace HealthChecks.UI.Client
{
    public static class UIResponseWriter
    {
        public static Task WriteHealthCheckUIResponse(HttpContext httpContext, HealthReport report)
        {
            // Entries carry only status, description and duration, as strings; the
            // UIResponseWriter of HealthChecks.UI.Client also writes each entry's data, tags and
            // exception.
            var body = new
            {
                status = report.Status.ToString(),
                totalDuration = report.TotalDuration.ToString(),
                entries = report.Entries.ToDictionary(e => e.Key, e => new
                {
                    status = e.Value.Status.ToString(),
                    description = e.Value.Description,
                    duration = e.Value.Duration.ToString()
                })
            };
            httpContext.Response.ContentType = "application/json";
            return httpContext.Response.WriteAsync(JsonConvert.SerializeObject(body));
        }
    }
}

namespace HealthChecks.UI.Configuration
{
    public class Options
    {
        public string UIPath { get; set; } = "/healthchecks-ui";
    }

    public static class HealthChecksUIApplicationBuilderExtensions
    {
        /// <summary>Serves a plain HTML page with the result of every registered health check.</summary>
        public static IApplicationBuilder UseHealthChecksUI(this IApplicationBuilder app, Action<Options> setup = null)
        {
            var options = new Options();
            setup?.Invoke(options);
            return app.Map(options.UIPath, page => page.Run(async context =>
            {
                // Runs every registered check on each page request, whereas the HealthChecks UI
                // shows results it collects by polling the health endpoints it is configured with.
                HealthReport report = await context.RequestServices.GetRequiredService<HealthCheckService>().CheckHealthAsync(context.RequestAborted);
                var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Health Checks</title></head><body>");
                html.Append($"<h1>Health Checks: {report.Status}</h1><table border=\"1\"><tr><th>Name</th><th>Status</th><th>Description</th><th>Duration</th></tr>");
                foreach (var entry in report.Entries)
                {
                    html.Append($"<tr><td>{WebUtility.HtmlEncode(entry.Key)}</td><td>{entry.Value.Status}</td><td>{WebUtility.HtmlEncode(entry.Value.Description)}</td><td>{entry.Value.Duration}</td></tr>");
                }
                html.Append("</table></body></html>");
                context.Response.ContentType = "text/html; charset=utf-8";
                await context.Response.WriteAsync(html.ToString());
            }));
        }
    }
}
