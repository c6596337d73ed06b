/*
 * Drives the fixture's shared task-manager window through its buttons and fields on the UI thread.
 * The tests then check the outcome in the database, the grid, the Hangfire jobs or on disk. Each
 * test begins through Form, which empties the task table and clicks "loadButton" so the grid
 * starts from what is stored. Saves and runs finish later than the click, so results are polled
 * with WaitFor instead of read at once. Tests that leave unsaved edits click "clearButton" at the
 * end, so the shared form is empty for the next test.
 */
using Microsoft.EntityFrameworkCore;
using PriroLio.Models;

namespace PriroLio.Tests;

/// <summary>
/// Tests in one xUnit collection share the AppFixture and do not run in parallel, which matters
/// because they all use the same form and database.
/// </summary>
[Collection("app")]
public class TasksTabTests(AppFixture app)
{
    private FrmTaskManager Form()
    {
        // The table is cleared before the grid is loaded, so rows from earlier tests are not
        // shown.
        app.ClearTasks();
        var form = app.Form;
        app.Click(form, "loadButton");
        return form;
    }

    /// <summary>
    /// Controls are touched through app.Ui because WinForms controls must be used from the thread
    /// that created them.
    /// </summary>
    private void Type(Form form, string box, string text) => app.Ui(() => app.Find<TextBox>(form, box).Text = text);

    /// <summary>
    /// Returns null while no row has the name, which the WaitFor polls rely on; more than one match
    /// throws.
    /// </summary>
    private AppTask Task(string name) => app.Db(db => db.AppTasks.AsNoTracking().SingleOrDefault(t => t.Name == name));

    /// <summary>
    /// Type 3 is the kind that "executeButton" starts straight as a program, as the Ejecutar tests
    /// below show.
    /// </summary>
    private AppTask Startup(string name, string path) =>
        app.AddTask(new AppTask { Name = name, Path = path, TaskType = 3, IsEnabled = 1, ExecuteAt = DateTime.Now });

    [Fact]
    public void New_and_Grabar_insert_the_task_with_the_form_fields()
    {
        var form = Form();
        app.Click(form, "newButton");
        Type(form, "nameTextBox", "Respaldo");
        app.Ui(() => app.Find<ComboBox>(form, "taskTypeComboBox").SelectedIndex = 1);
        Type(form, "pathTextBox", "/bin/true");
        app.Ui(() => app.Find<NumericUpDown>(form, "intervalMinutesNumericUpDown").Value = 7);
        app.Click(form, "saveButton");

        AppFixture.WaitFor(() => Task("Respaldo") != null);
        var task = Task("Respaldo");
        // IsEnabled comes out as 1 although the test never sets it, and the combo box index 1 is
        // stored as TaskType 1.
        Assert.Equal((1, "/bin/true", 7, 1), (task.TaskType, task.Path, task.IntervalInMinutes, task.IsEnabled));
        // Exactly one row is expected, because Form emptied the table before this insert.
        AppFixture.WaitFor(() => app.Ui(() => app.Find<DataGridView>(form, "tasksDataGridView").Rows.Count) == 1);
    }

    [Fact]
    public void A_clashing_name_gets_the_next_number_and_a_task_keeps_its_own_name()
    {
        var form = Form();
        // "Backup" and "Backup 3" are stored, so a new "Backup" must be saved as "Backup 4": the
        // number goes one past the highest suffix rather than filling the gap at 2.
        app.AddTask(new AppTask { Name = "Backup", Path = "/bin/true", TaskType = 3, ExecuteAt = DateTime.Now });
        app.AddTask(new AppTask { Name = "Backup 3", Path = "/bin/true", TaskType = 3, ExecuteAt = DateTime.Now });
        app.Click(form, "newButton");
        Type(form, "nameTextBox", "Backup");
        app.Click(form, "saveButton");
        AppFixture.WaitFor(() => Task("Backup 4") != null);

        app.Select(form, "Backup 3");
        Type(form, "argumentsTextBox", "-x");
        app.Click(form, "saveButton");
        // Saving the selected "Backup 3" updates it under its own name, and the count of 3 shows
        // that no extra row was inserted.
        AppFixture.WaitFor(() => Task("Backup 3")?.Arguments == "-x");
        Assert.Equal(3, app.Db(db => db.AppTasks.Count()));
    }

    [Fact]
    public void Duplicar_saves_a_numbered_copy()
    {
        var form = Form();
        Startup("Copia", "/bin/true");
        app.Select(form, "Copia");
        app.Click(form, "dupButton");
        // The copy takes the next free number after the plain name, and it keeps the original's
        // Path.
        AppFixture.WaitFor(() => Task("Copia 2") != null);
        Assert.Equal("/bin/true", Task("Copia 2").Path);
    }

    [Fact]
    public void Eliminar_removes_the_row_and_its_recurring_job()
    {
        var form = Form();
        app.AddTask(new AppTask { Name = "Vigilar proceso", Path = "/bin/true", TaskType = 1, IntervalInMinutes = 5, IsEnabled = 1, ExecuteAt = DateTime.Now });
        app.Select(form, "Vigilar proceso");
        // The jobs are reloaded and the test waits for this task's job, so that the delete has a
        // registered job to remove.
        app.Ui(() => form.ReloadServiceTasks(false));
        AppFixture.WaitFor(() => app.HasJob("Vigilar proceso"));
        app.Click(form, "deleteButton");
        AppFixture.WaitFor(() => Task("Vigilar proceso") == null);
        AppFixture.WaitFor(() => !app.HasJob("Vigilar proceso"));
    }

    [Fact]
    public void Limpiar_clears_the_selection_and_the_fields()
    {
        var form = Form();
        Startup("Limpio", "/bin/true");
        app.Select(form, "Limpio");
        app.Click(form, "clearButton");
        // After clearing, the name box and id label are empty and saving is disabled until
        // "newButton" or a selection.
        Assert.Equal(("", "", false), app.Ui(() => (app.Find<TextBox>(form, "nameTextBox").Text, app.Find<Label>(form, "idLabel").Text, app.Find<Button>(form, "saveButton").Enabled)));
    }

    [Fact]
    public void Ejecutar_starts_a_type3_program_and_logs_the_run()
    {
        var form = Form();
        string output = Path.Combine(app.Root, "ejecutar.txt");
        // The script writes the date to a file, so the run can be seen on disk.
        Startup("Escribir", app.Script("escribir.sh", $"date > {output}"));
        app.Select(form, "Escribir");
        app.Click(form, "executeButton");

        AppFixture.WaitFor(() => File.Exists(output));
        // LastExecutedAt is written after the program has started, so it is polled separately from
        // the output file.
        AppFixture.WaitFor(() => Task("Escribir").LastExecutedAt != null);
        Assert.Equal(1, Task("Escribir").LastExecutedStatus);
        Assert.Equal(1, app.Db(db => db.TaskLogs.Single(l => l.TaskName == "Escribir").ExecutionStatus));
    }

    [Fact]
    public void Ejecutar_of_a_missing_program_logs_a_failed_run()
    {
        var form = Form();
        // The path points to a file that is never created; the run is still logged, with status 0.
        Startup("Perdido", Path.Combine(app.Root, "no-existe.sh"));
        app.Select(form, "Perdido");
        app.Click(form, "executeButton");
        AppFixture.WaitFor(() => app.Db(db => db.TaskLogs.Any(l => l.TaskName == "Perdido")));
        Assert.Equal(0, app.Db(db => db.TaskLogs.Single(l => l.TaskName == "Perdido").ExecutionStatus));
    }

    [Fact]
    public void Ejecutar_of_a_service_task_runs_its_job_now()
    {
        var form = Form();
        string output = Path.Combine(app.Root, "diaria.txt");
        // ExecuteAt is three hours ahead, so the output can only appear within 40 seconds if
        // "executeButton" triggers the job at once.
        app.AddTask(new AppTask { Name = "Diaria", Path = app.Script("diaria.sh", $"date > {output}"), TaskType = 0, IsEnabled = 1, ExecuteAt = DateTime.Now.AddHours(3) });
        app.Select(form, "Diaria");
        app.Ui(() => form.ReloadServiceTasks(false));
        AppFixture.WaitFor(() => app.HasJob("Diaria"));
        app.Click(form, "executeButton");
        AppFixture.WaitFor(() => File.Exists(output), 40);
    }

    [Fact]
    public void Each_task_type_enables_its_own_fields()
    {
        var form = Form();
        app.Click(form, "newButton");
        (bool name, bool at, bool interval, bool skip, bool path) Fields(int type) => app.Ui(() =>
        {
            // Setting the index inside the same UI call lets the form's type handler update the
            // fields before they are read.
            app.Find<ComboBox>(form, "taskTypeComboBox").SelectedIndex = type;
            return (app.Find<TextBox>(form, "nameTextBox").Enabled, app.Find<DateTimePicker>(form, "executeAtDateTimePicker").Enabled,
                app.Find<NumericUpDown>(form, "intervalMinutesNumericUpDown").Enabled, app.Find<CheckBox>(form, "skipTimeCheckbox").Enabled,
                app.Find<TextBox>(form, "pathTextBox").Enabled);
        });

        // Each tuple lists, in order, whether the name, execute-at, interval, skip-time and path
        // controls are enabled.
        Assert.Equal((true, true, false, false, true), Fields(0));
        Assert.Equal((true, false, true, true, true), Fields(1));
        Assert.Equal((false, false, true, true, false), Fields(2));
        // Choosing type 2 fills in a default name and arguments, which stay after the type changes
        // again.
        Assert.Equal(("BackendPdv", "localhost:8080"), app.Ui(() => (app.Find<TextBox>(form, "nameTextBox").Text, app.Find<TextBox>(form, "argumentsTextBox").Text)));
        Assert.Equal((true, false, false, false, true), Fields(3));
    }

    [Fact]
    public void The_grid_shows_CreatedAt_and_LastExecutedAt_in_local_time()
    {
        var form = Form();
        var utc = new DateTime(2026, 1, 15, 12, 30, 0);
        app.AddTask(new AppTask { Name = "Hora", Path = "/bin/true", TaskType = 3, ExecuteAt = utc, CreatedAt = utc, LastExecutedAt = utc });
        // The grid is loaded a second time because the row was added after Form's load.
        app.Click(form, "loadButton");
        string local = DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
        // This guard fails on a machine whose zone equals UTC, where the next check could not tell
        // converted values from raw ones.
        Assert.NotEqual(utc.ToString("yyyy/MM/dd HH:mm:ss"), local);
        AppFixture.WaitFor(() => app.Ui(() => app.Find<DataGridView>(form, "tasksDataGridView").Rows.Count) == 1);
        Assert.Equal((local, local), app.Ui(() =>
        {
            var row = app.Find<DataGridView>(form, "tasksDataGridView").Rows[0];
            return ((string)row.Cells["CreatedAt"].FormattedValue, (string)row.Cells["LastExecutedAt"].FormattedValue);
        }));
    }

    [Fact]
    public void Usar_hora_de_Pdv_without_SQL_Server_logs_the_error_and_keeps_the_pickers()
    {
        var form = Form();
        app.Click(form, "newButton");
        app.Ui(() => app.Find<ComboBox>(form, "taskTypeComboBox").SelectedIndex = 1);
        Type(form, "nameTextBox", "svrpdv");
        Type(form, "argumentsTextBox", "/x 127.0.0.1");
        app.Ui(() => app.Find<CheckBox>(form, "skipTimeCheckbox").Checked = true);
        // The picker values are saved before the box is ticked, to prove afterwards that the
        // failed read left them unchanged.
        var before = app.Ui(() => (app.Find<DateTimePicker>(form, "skipStartTimeDateTimePicker").Value, app.Find<DateTimePicker>(form, "skipEndTimeDateTimePicker").Value));
        // The box is enabled here because the name is "svrpdv" and skip time is checked.
        Assert.True(app.Ui(() => app.Find<CheckBox>(form, "useBdPdvTime").Enabled));
        app.Ui(() => app.Find<CheckBox>(form, "useBdPdvTime").Checked = true);

        // The longer wait gives the database connection time to fail and write its error to the
        // shared log box.
        AppFixture.WaitFor(() => app.Ui(() => Program._richTextBox.Text).Contains("ReadBdPdv"), 30);
        Assert.Equal(before, app.Ui(() => (app.Find<DateTimePicker>(form, "skipStartTimeDateTimePicker").Value, app.Find<DateTimePicker>(form, "skipEndTimeDateTimePicker").Value)));
        // Clearing drops the unsaved edit from the shared form.
        app.Click(form, "clearButton");
    }

    [Fact]
    public void Browse_fills_the_path_and_the_empty_name_and_offers_Pdv_time_for_svrpdv()
    {
        var form = Form();
        app.Click(form, "newButton");
        app.Ui(() => app.Find<ComboBox>(form, "taskTypeComboBox").SelectedIndex = 1);
        app.Ui(() => app.Find<CheckBox>(form, "skipTimeCheckbox").Checked = true);
        string program = app.Script("svrpdv.sh", "true");
        // BeginInvoke queues the click, so the UI call returns while the modal file dialog is
        // open; a direct PerformClick would block until the dialog closed.
        app.Ui(() => app.Find<Button>(form, "browseButton").BeginInvoke((MethodInvoker)(() => app.Find<Button>(form, "browseButton").PerformClick())));
        AppFixture.WaitFor(() => AppFixture.Output("xdotool", "search --name \"Archivos ejecutables\"").Length > 0);
        // The pause gives the dialog time to take keyboard focus before typing starts.
        Thread.Sleep(500);
        AppFixture.Output("xdotool", $"type --delay 30 {program}");
        AppFixture.Output("xdotool", "key Return");
        AppFixture.WaitFor(() => app.Ui(() => app.Find<TextBox>(form, "pathTextBox").Text) == program);
        // The empty name is filled from the file name without its extension, and that name enables
        // the Pdv time box.
        Assert.Equal(("svrpdv", true), app.Ui(() => (app.Find<TextBox>(form, "nameTextBox").Text, app.Find<CheckBox>(form, "useBdPdvTime").Enabled)));
        app.Click(form, "clearButton");
    }
}
