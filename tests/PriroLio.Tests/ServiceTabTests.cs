/*
 * Drives the program hosted by the shared AppFixture through its HTTP API for reloading, listing,
 * deleting and triggering jobs and for the status. It also covers the form's service-tab buttons
 * and their output in the log box, the Hangfire and health dashboards, and the health checks that
 * a host registers from the AppCfg flags. The database, the recurring jobs and the log box are
 * shared by the tests of the "app" collection. Tests that need given jobs therefore start with
 * Reload, which deletes every task and log before the service rebuilds its jobs.
 */
using System.Net;
using System.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Newtonsoft.Json.Linq;
using PriroLio.Models;

namespace PriroLio.Tests;

[Collection("app")]
public class ServiceTabTests(AppFixture app)
{
    /// <summary>
    /// Every method is sent with an empty body, and the answer must be JSON, since JToken.Parse
    /// throws on anything else.
    /// </summary>
    private async Task<(HttpStatusCode status, JToken body)> Call(HttpMethod method, string path)
    {
        var response = await app.Http.SendAsync(new HttpRequestMessage(method, path) { Content = new StringContent("") });
        return (response.StatusCode, JToken.Parse(await response.Content.ReadAsStringAsync()));
    }

    private async Task<JArray> Jobs() => (JArray)(await Call(HttpMethod.Get, "api/jobs")).body;

    /// <summary>
    /// The tasks go straight into the database; only the POST to api/reload makes the service build
    /// jobs from them.
    /// </summary>
    private async Task Reload(params AppTask[] tasks)
    {
        app.ClearTasks();
        foreach (var task in tasks) app.AddTask(task);
        Assert.Equal(HttpStatusCode.OK, (await Call(HttpMethod.Post, "api/reload")).status);
    }

    /// <summary>
    /// TaskType 1 with an interval becomes a repeating job whose method is CheckApplication, as the
    /// first test checks.
    /// </summary>
    private static AppTask Check(string name, int enabled = 1, int interval = 5) =>
        new() { Name = name, Path = "/bin/true", TaskType = 1, IntervalInMinutes = interval, IsEnabled = enabled, ExecuteAt = DateTime.Now };

    [Fact]
    public async Task Reload_makes_jobs_of_the_enabled_tasks_only_with_their_cron_text()
    {
        // The form allows intervals from 0 to 120 minutes; those that a minute step cannot hold come first.
        await Reload(Check("Cada 90", interval: 90), Check("Cada 0", interval: 0), Check("Vigilar"), Check("Apagada", enabled: 0),
            new AppTask { Name = "Diaria", Path = "/bin/true", TaskType = 0, IsEnabled = 1, ExecuteAt = new DateTime(2026, 1, 1, 3, 15, 0) });

        var jobs = (await Jobs()).ToDictionary(j => (string)j["Id"]);
        // Apagada has IsEnabled 0 and gets no job; the jobs' ids are the task names.
        Assert.Equal(["Cada 0", "Cada 90", "Diaria", "Vigilar"], jobs.Keys.OrderBy(k => k));
        // 90 minutes is written as hourly at minute 0, and 0 minutes as every minute.
        Assert.Equal(("0 */1 * * *", "*/1 * * * *"), ((string)jobs["Cada 90"]["Cron"], (string)jobs["Cada 0"]["Cron"]));
        Assert.Equal(("*/5 * * * *", "CheckApplication", "cada 5 minutos de cada hora, todos los días, todos los meses, todos los días de la semana"),
            ((string)jobs["Vigilar"]["Cron"], (string)jobs["Vigilar"]["MethodName"], (string)jobs["Vigilar"]["CronTranslate"]));
        // A TaskType 0 task runs daily at ExecuteAt's time: 03:15 gives minute 15 and hour 3, and
        // the date is not used.
        Assert.Equal(("15 3 * * *", "a los 15 minutos a las 3 horas, todos los días, todos los meses, todos los días de la semana"),
            ((string)jobs["Diaria"]["Cron"], (string)jobs["Diaria"]["CronTranslate"]));
    }

    [Fact]
    public async Task A_job_is_deleted_by_its_encoded_name_and_an_unknown_name_is_an_error()
    {
        await Reload(Check("Mi tarea"));
        // HttpUtility.UrlEncode sends the space as '+', and the job is still found by that name.
        string path = "api/recurring-jobs/" + HttpUtility.UrlEncode("Mi tarea");
        Assert.Equal(HttpStatusCode.OK, (await Call(HttpMethod.Delete, path)).status);
        Assert.Empty(await Jobs());
        // Deleting the same name again answers 404 with a message naming the task.
        var (status, body) = await Call(HttpMethod.Delete, path);
        Assert.Equal(HttpStatusCode.NotFound, status);
        Assert.Equal("No existe la tarea Mi tarea.", (string)body["msg"]);
    }

    [Fact]
    public async Task A_job_is_triggered_now_and_an_unknown_one_is_an_error()
    {
        string output = Path.Combine(app.Root, "disparo.txt");
        // ExecuteAt is two hours ahead, so the script's file can only come from the trigger below,
        // not from the schedule.
        await Reload(new AppTask { Name = "Disparo", Path = app.Script("disparo.sh", $"date > {output}"), TaskType = 0, IsEnabled = 1, ExecuteAt = DateTime.Now.AddHours(2) });
        Assert.Equal(HttpStatusCode.OK, (await Call(HttpMethod.Post, "api/jobs/Disparo")).status);
        AppFixture.WaitFor(() => File.Exists(output), 40);
        Assert.Equal(HttpStatusCode.NotFound, (await Call(HttpMethod.Post, "api/jobs/Nadie")).status);
    }

    [Fact]
    public void Mostrar_Borrar_and_Recargar_tareas_write_their_results_in_the_log_box()
    {
        var form = app.Form;
        Reload(Check("Listada")).Wait();
        string Box() => app.Ui(() => Program._richTextBox.Text);

        app.Click(form, "showTasksButton");
        // Mostrar writes the jobs as indented JSON into the log box.
        AppFixture.WaitFor(() => Box().Contains("\"CronTranslate\": \"cada 5 minutos"));
        app.Click(form, "deleteTasksButton");
        AppFixture.WaitFor(() => Box().Contains("Se eliminaron 1 tareas del servicio."));
        // Borrar removes the job from the service but not the task, which is why Recargar can
        // bring it back.
        Assert.Empty(Jobs().Result);
        app.Click(form, "reloadTasksButton");
        AppFixture.WaitFor(() => Box().Contains("Tareas recargadas en el servicio."));
        Assert.Single(Jobs().Result);
    }

    [Fact]
    public void Pausar_and_Reiniciar_stop_and_start_processing_as_the_status_label_shows()
    {
        var form = app.Form;
        string Status() => app.Ui(() => app.Find<Label>(form, "serviceStatusLabel").Text);
        AppFixture.WaitFor(() => Status() == "Servicio en ejecucion.");
        app.Click(form, "stopConsoleAppButton");
        AppFixture.WaitFor(() => Status() == "Servicio en pausa.");
        Assert.False((bool)Call(HttpMethod.Post, "api/status").Result.body["status"]);
        app.Click(form, "startConsoleAppButton");
        AppFixture.WaitFor(() => Status() == "Servicio en ejecucion.");
        Assert.True(VarGlobals.IsProcessingEnabled);
    }

    [Fact]
    public async Task Dashboards_answer_with_html()
    {
        // Both pages come from the same host; healthcheck-ui is served by UseHealthChecksUI.
        foreach (string page in new[] { "hangfire", "healthcheck-ui" })
        {
            var response = await app.Http.GetAsync(page);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("<html", await response.Content.ReadAsStringAsync(), StringComparison.OrdinalIgnoreCase);
        }
    }

    [Fact]
    public void Hangfire_and_Healthcheck_buttons_hand_their_pages_to_the_system_opener()
    {
        var form = app.Form;
        // Two clicks, so the wait ends when the recording opener holds two lines, one URL per
        // click in click order.
        var opened = app.Opened(() => { app.Click(form, "hangfireButton"); app.Click(form, "healthButton"); }, 2);
        Assert.Equal([$"http://localhost:{app.Port}/hangfire", $"http://localhost:{app.Port}/healthcheck-ui"], opened);
    }

    /// <summary>The checks that a start registers from the AppCfg flags, as a restart would see them.</summary>
    private Dictionary<string, HealthStatus> HealthAfterRestart(int checkBdPdv, int checkSiePdv)
    {
        app.Db(db => { var cfg = db.AppCfgs.Single(); cfg.CheckBdPdv = checkBdPdv; cfg.CheckSiePdv = checkSiePdv; return db.SaveChanges(); });
        // A second host on the same configuration and database. It is never started; only its
        // HealthCheckService is run, and the host is disposed after the report.
        using var host = Program.BuildHost([], Program.Configuration);
        var report = host.Services.GetRequiredService<HealthCheckService>().CheckHealthAsync().Result;
        return report.Entries.ToDictionary(e => e.Key, e => e.Value.Status);
    }

    [Fact]
    public void Health_checks_follow_the_AppCfg_flags_and_the_SvrPdv_process()
    {
        string program = Path.Combine(app.Root, "SvrPdv");
        // A copy of sleep named SvrPdv runs as a process with that name, which the SvrPdv check
        // looks for.
        File.Copy("/bin/sleep", program, true);
        try
        {
            // With only CheckSiePdv set and no such process running, the SvrPdv check fails with
            // the Degraded status.
            Assert.Equal(new Dictionary<string, HealthStatus> { ["SvrPdv"] = HealthStatus.Degraded }, HealthAfterRestart(0, 1));
            using (var process = AppFixture.Process(program, "30"))
            {
                AppFixture.WaitFor(() => System.Diagnostics.Process.GetProcessesByName("SvrPdv").Length > 0);
                Assert.Equal(new Dictionary<string, HealthStatus> { ["SvrPdv"] = HealthStatus.Healthy }, HealthAfterRestart(0, 1));
                // CheckBdPdv alone also adds the SqlServer check, which fails here and reports
                // Degraded, while SvrPdv is still listed.
                Assert.Equal(new Dictionary<string, HealthStatus> { ["SqlServer"] = HealthStatus.Degraded, ["SvrPdv"] = HealthStatus.Healthy }, HealthAfterRestart(1, 0));
                // Both flags: SvrPdv is registered once, or the health check service refuses to start.
                Assert.Equal(new Dictionary<string, HealthStatus> { ["SqlServer"] = HealthStatus.Degraded, ["SvrPdv"] = HealthStatus.Healthy }, HealthAfterRestart(1, 1));
                process.Kill();
            }
            Assert.Empty(HealthAfterRestart(0, 0));
        }
        finally
        {
            // Leaves both flags at 0 in the shared database even when an assertion above fails.
            HealthAfterRestart(0, 0);
        }
    }

    [Fact]
    public void Count_label_follows_the_log_box_and_Limpiar_zeroes_both()
    {
        var form = app.Form;
        Serilog.Log.Information("linea de prueba");
        string Count() => app.Ui(() => app.Find<Label>(form, "logCountLabel").Text);
        // The label shows the box's line count minus the empty line after the final newline, in
        // the culture's N0 format.
        AppFixture.WaitFor(() => app.Ui(() => Program._richTextBox.Text).Contains("linea de prueba")
            && Count() == app.Ui(() => (Program._richTextBox.Lines.Length - 1).ToString("N0")));
        app.Click(form, "logClearButton");
        Assert.Equal(("", "0"), (app.Ui(() => Program._richTextBox.Text), Count()));
    }
}
