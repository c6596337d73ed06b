using System.Reflection;
using Microsoft.Win32.TaskScheduler;
using PriroLio.Models;

namespace PriroLio.Tests;

[Collection("app")]
public class WindowTests(AppFixture app)
{
    /// <summary>A new window with these switches, joined as Main joins it, once its Load has handled them.</summary>
    private FrmTaskManager Open(params string[] args) => app.Loaded(app.Ui(() => AppFixture.ShowAsMain(new FrmTaskManager(args))));

    private (bool visible, FormWindowState state) State(Form form) => app.Ui(() => (form.Visible, form.WindowState));

    /// <summary>Whether the form's window is mapped on the screen, neither hidden nor iconified.</summary>
    private bool Mapped(Form form) => AppFixture.Output("xwininfo", $"-id {app.Ui(() => form.Handle)}").Contains("IsViewable");

    [Fact]
    public void Switches_set_the_window_state()
    {
        var forms = new[] { Open("/normal"), Open("/minimize"), Open("/hide"), Open("/otro"), Open() };
        try
        {
            (bool, bool) Shown(Form form) => app.Ui(() => (form.Visible, form.ShowInTaskbar));
            // The window manager answers a state change a little later.
            AppFixture.WaitFor(() => State(forms[0]) == (true, FormWindowState.Normal));
            Assert.Equal([(true, true), (true, false), (false, false), (false, false), (true, false)], forms.Select(Shown));
            // The other starts leave the window out of sight and minimized; without a switch, as the
            // constructor left it.
            bool OutOfSight() => forms.Skip(1).All(f => State(f).state == FormWindowState.Minimized && !Mapped(f));
            AppFixture.WaitFor(OutOfSight);
            Thread.Sleep(1000);
            Assert.True(OutOfSight());
            Assert.True(Mapped(forms[0]));
        }
        finally
        {
            foreach (var form in forms) app.Ui(() => form.Dispose());
        }
    }

    [Fact]
    public void Closing_only_hides_the_window_and_the_tray_Abrir_shows_it_after_any_start_with_Leer_Datos_above_the_tabs()
    {
        // Started without switches and closed, or started with /hide or /minimize, the window is out of
        // sight and has no taskbar entry until "Abrir" gives it one.
        var closed = Open();
        app.Ui(() => closed.Close());
        Assert.Equal((false, false), app.Ui(() => (closed.Visible, closed.IsDisposed)));
        foreach (var form in new[] { closed, Open("/hide"), Open("/minimize") })
        {
            var tray = (NotifyIcon)typeof(FrmTaskManager).GetField("_notifyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            app.Ui(() => tray.ContextMenuStrip.Items[0].PerformClick());
            AppFixture.WaitFor(() => State(form) == (true, FormWindowState.Normal) && Mapped(form));
            Assert.Equal("Abrir", app.Ui(() => tray.ContextMenuStrip.Items[0].Text));
            // The window made again keeps the grid as LoadData formatted it.
            Assert.Equal(("nombre", false, true), app.Ui(() =>
            {
                var columns = app.Find<DataGridView>(form, "tasksDataGridView").Columns;
                return (columns["Name"].HeaderText, columns["Id"].Visible, columns["Name"].Frozen);
            }));

            // A row added behind the form's back shows once "Leer Datos" is clicked on the screen.
            var task = app.AddTask(new AppTask { Name = "Fila por Leer Datos", Path = "/bin/true", TaskType = 3, ExecuteAt = DateTime.Now });
            var point = app.Ui(() => app.Find<Button>(form, "loadButton").PointToScreen(new System.Drawing.Point(20, 10)));
            AppFixture.WaitFor(() =>
            {
                AppFixture.Output("xdotool", $"mousemove {point.X} {point.Y} click 1");
                Thread.Sleep(500);
                return app.Ui(() => app.Find<DataGridView>(form, "tasksDataGridView").Rows.Cast<DataGridViewRow>().Any(r => (int)r.Cells["Id"].Value == task.Id));
            });
            app.Ui(() => form.Dispose());
            app.Db(db => { db.AppTasks.Remove(task); return db.SaveChanges(); });
        }
    }

    [Fact]
    public void Install_switch_registers_the_logon_task_once()
    {
        foreach (var form in new[] { Open("/install"), Open("/install") }) app.Ui(() => form.Dispose());
        var task = Assert.Single(new TaskService().RootFolder.Tasks);
        Assert.Equal(VarGlobals.AppName, task.Name);
        Assert.Contains("Trigger=LogonTrigger", File.ReadAllLines(Path.Combine(TaskService.Folder, task.Name + ".task")));
    }

    [Fact]
    public void L_and_T_open_the_logs_folder_and_the_scheduler_view()
    {
        var form = app.Form;
        var opened = app.Opened(() => { app.Click(form, "logsButton"); app.Click(form, "taskMgrButton"); }, 2);
        Assert.Equal([VarGlobals.LogDirectory, TaskService.Folder], opened.OrderBy(o => o.Contains("logs") ? 0 : 1));
    }

    [Fact]
    public void Clock_label_ticks_while_the_window_is_shown()
    {
        var form = Open("/normal");
        AppFixture.WaitFor(() => app.Ui(() => app.Find<Label>(form, "timeLabel").Text) == DateTime.Now.ToString("HH:mm:ss"));
        app.Ui(() => form.Dispose());
    }
}
