/*
 * Runs a tray-resident Windows Forms editor for scheduled task records kept in a local SQLite
 * file, and drives a job service that answers on localhost over HTTP. The constructor sets up the
 * tray icon, reads the service port and a wait value from configuration, and opens the one
 * DbContext that every handler shares. Load pushes the stored tasks to the service, binds the
 * grid, starts three timers, applies command-line switches and launches the startup tasks. Grid
 * events copy a record into the editor and record its Id in _selectedTaskId, where -1 means an
 * unsaved record. Save and Delete write to the database first and then ask the service to reload.
 * Before most service calls the port is re-read from the AppCfgs row with key 1, and type-3 tasks
 * are started locally as processes with their outcome written back to the same database.
 */
using Hangfire;
using HealthChecks.UI.Client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32.TaskScheduler;
using Newtonsoft.Json;
using Serilog;
using PriroLio.Classes;
using PriroLio.Data;
using PriroLio.Models;
using PriroLio.Services;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Web;
using Task = System.Threading.Tasks.Task;

namespace PriroLio
{
    public partial class FrmTaskManager : Form
    {
        /// <summary>
        /// Every handler reads and writes through this one context for the form's lifetime, so
        /// entities returned by FindAsync are tracked. Later Update and SaveChangesAsync calls act
        /// on those same instances, and a save also flushes any other pending change.
        /// </summary>
        private readonly AppDbContext _dbContext;
        /// <summary>
        /// Holds the Id of the record shown in the editor. It stays 0 until a handler sets it. The
        /// value -1 means "no stored record": SaveUpdateTaskAsync then inserts, while the delete
        /// and execute buttons return without doing anything.
        /// </summary>
        private int _selectedTaskId;
        private const string ServiceName = "JalsanixTaskService";
        /// <summary>
        /// One static client serves every call to the service. It has no base address, so each
        /// method builds the full localhost URL from the current port.
        /// </summary>
        private static readonly HttpClient HttpClient = new();
        /// <summary>
        /// Replaced by a FindAsync on key 1 before most service calls. If that row is missing the
        /// result is null and the previous port value stays in use.
        /// </summary>
        private AppCfg? _cfg = new AppCfg();
        /// <summary>
        /// Starts as the port of the configured Kestrel endpoint and is overwritten with HttpPort
        /// whenever the configuration row exists. PauseServiceTasks uses whatever value was set
        /// last, because it does not re-read the row.
        /// </summary>
        private int port;
        private readonly NotifyIcon _notifyIcon;
        /// <summary>
        /// OnFormClosing lets the window really close only while this is true. Only CloseForm sets
        /// it, so the title-bar close and Alt+F4 just hide the window.
        /// </summary>
        private bool _doClose;
        /// <summary>
        /// The raw command-line arguments. Load examines them one by one, in order, to choose how
        /// the window appears.
        /// </summary>
        private readonly string[] arguments;
        /// <summary>
        /// Lets StatusServiceTasks show its exception message box once per outage instead of on
        /// every 5-second tick. A successful status response sets it back to false.
        /// </summary>
        private bool _errorOnce;
        /// <summary>
        /// Windows Task Scheduler session used by Create_task, List_task and the T button.
        /// </summary>
        private readonly TaskService _taskService = new TaskService();
        /// <summary>
        /// Configured as seconds and multiplied by 1000 when it becomes the backendPdvTimer
        /// interval.
        /// </summary>
        private int _backendPdvWait;

        public FrmTaskManager(string[] args)
        {
            // Has to run first, because every following line touches controls that it creates.
            InitializeComponent();
            arguments = args;

            tasksDataGridView.SelectionChanged += new EventHandler(tasksDataGridView_SelectionChanged);

            // Configurar para que la aplicación se oculte al arrancar
            Hide();
            // Together with Hide and ShowInTaskbar this leaves only the tray icon visible. Load
            // may bring the window back for the /normal switch.
            WindowState = FormWindowState.Minimized;
            ShowInTaskbar = false;

            // Configurar el NotifyIcon
            _notifyIcon = new NotifyIcon
            {
                Icon = new System.Drawing.Icon("TaskManager.ico"),
                Text = "RenvoNex",
                Visible = true
            };

            // Agregar opciones al menú contextual
            ContextMenuStrip notifyIconMenu = new ContextMenuStrip();
            // "Abrir" restores the window. "Cerrar" goes through CloseForm, which is the only path
            // that actually ends the application.
            notifyIconMenu.Items.Add("Abrir", null, Open_Click);
            notifyIconMenu.Items.Add("Cerrar", null, Exit_Click);
            _notifyIcon.ContextMenuStrip = notifyIconMenu;

            _notifyIcon.DoubleClick += new EventHandler(NotifyIcon_DoubleClick);

            // The build data is expected as two fields separated by a pipe, for example "A|B".
            // Index 0 is shown as the version and index 1 as the build date; without a pipe, index
            // 1 throws.
            var version = new BuildVersion().GetBuildVersionData();
            versionLabel.Text = $"{version.Split("|")[0]} {version.Split("|")[1]}";

            Log.Information("////===-===-=== Iniciando {AppName} v{Version} {BuildDate} ===-===-===\\\\\\\\",
                VarGlobals.AppName, version.Split('|')[0], version.Split('|')[1]);

            Log.Debug("BaseDirectory: {baseDirectory}", VarGlobals.BaseDirectory);
            Log.Debug("DataDirectory: {dataDirectory}", VarGlobals.DataDirectory);
            Log.Debug(" LogDirectory: {logDirectory}", VarGlobals.LogDirectory);

            if (!VarGlobals.DbExists)
            {
                Log.Debug("Primera ejecución, creando bases de datos...");
            }

            Uri uri = new Uri(Program.Configuration["Kestrel:Endpoints:Http:Url"] ?? "http://0.0.0.0:10200");
            port = uri.Port;
            Log.Information("Servicio Http listo en puerto: {port}", port);

            // A non-numeric BackendWait makes Convert throw here, in the constructor. The default
            // "300000" is logged as seconds and becomes 300,000,000 ms in Load.
            _backendPdvWait = Convert.ToInt32(Program.Configuration["BackendWait"] ?? "300000");
            Log.Information("Espera de verificacion del servicio {servicio}: {wait}, en segundos", "BackendPdv", _backendPdvWait);

            DbContextOptionsBuilder<AppDbContext> optionsBuilder = new();

            // This path must match the one LoadData checks with File.Exists. Otherwise the grid
            // reports missing data even though the context can open or create the file.
            optionsBuilder.UseSqlite($"Data Source={VarGlobals.DataDirectory}/sierratask.db");

            _dbContext = new(optionsBuilder.Options);
        }

        private async void FrmTaskManager_Load(object sender, EventArgs e)
        {
            // The minutes box is only meaningful while "Usar hora de Pdv" is checked.
            // usePdvCheck_CheckedChanged shows it again.
            pdvMinutesNumericUpDown.Visible=false;
            executeAtDateTimePicker.CustomFormat = "HH:mm";
            executeAtDateTimePicker.Format = DateTimePickerFormat.Custom;

            skipStartTimeDateTimePicker.CustomFormat = "HH:mm";
            skipStartTimeDateTimePicker.Format = DateTimePickerFormat.Custom;

            skipEndTimeDateTimePicker.CustomFormat = "HH:mm";
            skipEndTimeDateTimePicker.Format = DateTimePickerFormat.Custom;

            // Duplicate stays hidden until a grid row has been loaded into the editor, so there is
            // always a record to copy.
            dupButton.Visible = false;

            // The editor starts locked and empty. Setting SelectedIndex to -1 runs
            // TaskTypeFormat(-1), which disables the type-specific fields as well.
            TaskEnableDisable(false);
            TaskClear();
            taskTypeComboBox.SelectedIndex = -1;

            VarGlobals.LoadTasks = true;
            // Sends the stored tasks to the service before the grid is filled. Passing false keeps
            // the service's reply message out of the log at startup.
            await ReloadServiceTasks(false);
            // LoadData is async void, so it cannot be awaited. The grid fills after this method
            // has moved on to the timers.
            LoadData();
            VarGlobals.IsProcessingEnabled = true;
            
            // A 250 ms tick redraws the clock four times a second, so the label is never more than
            // a quarter second behind.
            clockTimer.Interval = 250;
            clockTimer.Enabled = true;

            // The status label asks the service every few seconds.
            statusTimer.Interval = 5000;
            // Each tick awaits StatusServiceTasks. Because the handler is async void, a call that
            // takes longer than 5 seconds overlaps with the next one.
            statusTimer.Enabled = true;

            // With the default of 300000 seconds the interval is 300,000,000 ms. The tick handler
            // disables the timer the first time it acts.
            backendPdvTimer.Interval = _backendPdvWait * 1000;
            backendPdvTimer.Enabled = true;

            // Switches are applied in order, so a later one overrides an earlier one; "/hide
            // /normal" ends with the window shown. Any unrecognised argument hides the window.
            // With no arguments the loop does not run and the window stays hidden from the
            // constructor.
            foreach (string arguement in arguments)
            {
                if (arguement.StartsWith("/minimize"))
                {
                    WindowState = FormWindowState.Minimized;
                }
                else if (arguement.StartsWith("/hide"))
                {
                    Hide();
                    WindowState = FormWindowState.Minimized;
                    ShowInTaskbar = false;
                }
                else if (arguement.StartsWith("/normal"))
                {
                    this.Show();
                    WindowState = FormWindowState.Normal;
                    ShowInTaskbar = true;
                }
                else if (arguement.StartsWith("/install"))
                {
                    // /install creates the logon task only when no task named AppName is found in
                    // the scheduler's root folder. It then hides the window like /hide.
                    if (!List_task())
                    {
                        Create_task();
                    }
                    Hide();
                    WindowState = FormWindowState.Minimized;
                    ShowInTaskbar = false;
                }
                else
                {
                    Hide();
                    WindowState = FormWindowState.Minimized;
                    ShowInTaskbar = false;
                }
            }
            // Fire-and-forget: runs the enabled type-3 tasks once for this launch, after the
            // switches have been handled.
            LoadStartupProcessAsync();
        }



        /// <summary>
        /// async void, so callers such as Save and Delete continue before the grid is refreshed.
        /// When the SQLite file is missing it shows a message and leaves the grid as it was.
        /// </summary>
        private async void LoadData()
        {
            if (!File.Exists(VarGlobals.DataDirectory + "/sierratask.db"))
            {
                MessageBox.Show("No se encuentran datos - " + VarGlobals.DataDirectory + "/sierratask.db");
                return;
            }

            try
            {
                // Unbinding first makes the grid drop the previous rows and generated columns
                // before the new list is attached.
                tasksDataGridView.DataSource = null;

                var tasks = await _dbContext.AppTasks.OrderBy(task => task.Id).ToListAsync();
                SubsFunctions.DgvFormat(tasksDataGridView, false);
                tasksDataGridView.DataSource = tasks;
                SubsFunctions.DgvFormat(tasksDataGridView, false);
                tasksDataGridView.Refresh();
                try
                {
                    // Freezes every column up to and including Name so that column stays visible
                    // while scrolling horizontally. If there is no Name column, Columns["Name"] is
                    // null, and the empty catch skips the freezing.
                    foreach (DataGridViewColumn column in tasksDataGridView.Columns)
                    {
                        if (column.Index <= tasksDataGridView.Columns["Name"].Index)
                        {
                            column.Frozen = true;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // After a reload no record is loaded into the editor, so the editor is locked and
                // cleared, just as in Load.
                TaskEnableDisable(false);
                TaskClear();
                taskTypeComboBox.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pueden mostrar tareas - " + ex.Message);
            }
        }

        /// <summary>
        /// A control can have only one parent, so adding the log box to serviceTabPage moves it off
        /// the form itself. The TextChanged hook keeps logCountLabel in step with the box.
        /// </summary>
        public void SetRichTextBox(RichTextBox richTextBoxLogs)
        {
            Controls.Add(richTextBoxLogs);
            serviceTabPage.Controls.Add(richTextBoxLogs);
            richTextBoxLogs.TextChanged += richTextBox_TextChanged;
        }

        /// <summary>
        /// Closing is honoured only after CloseForm has set _doClose. Any other close request is
        /// cancelled and the window goes back to the tray, so the timers keep running.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (_doClose)
            {
                _notifyIcon.Visible = false;  // Ocultar el NotifyIcon al cerrar la aplicación
                Log.Information("////===-===-=== Finalizando {AppName} v{Version} {BuildDate} ===-===-===\\\\\\\\",
                    VarGlobals.AppName, new BuildVersion().GetBuildVersionData().Split('|')[0],
                    new BuildVersion().GetBuildVersionData().Split('|')[1]);
                // Flushes buffered Serilog events, including the shutdown banner, before the form
                // is torn down.
                Log.CloseAndFlush();

                base.OnFormClosing(e);
            }
            else
            {
                // Si el evento de cierre es originado por otra razón (como Alt+F4),
                // cancelamos el cierre y ocultamos el formulario.
                e.Cancel = true;
                Hide();
            }
        }

        private void loadButton_Click(object sender, EventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// Works in a fixed order: remove the task's job from the service by name, delete the row,
        /// have the service reload, then refresh the grid. The job is removed while the row still
        /// gives its name. A service error that is only a non-success status does not stop the row
        /// from being deleted.
        /// </summary>
        private async void deleteButton_Click(object sender, EventArgs e)
        {
            if (_selectedTaskId == -1) return;

            AppTask? task = await _dbContext.AppTasks.FindAsync(_selectedTaskId);
            if (task == null) return;

            try
            {
                await DeleteServiceTasks(task, true);
                _dbContext.AppTasks.Remove(task);
                await _dbContext.SaveChangesAsync();
                await ReloadServiceTasks(true);
                LoadData();
            }
            catch (Exception)
            {
                MessageBox.Show("Error eliminando tarea", "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Opens the editor for a new record without clearing the fields, so the values already
        /// shown become the starting point. Setting _selectedTaskId to -1 makes Save insert.
        /// </summary>
        private void newButton_Click(object sender, EventArgs e)
        {
            TaskEnableDisable(true);
            // Going through -1 before 0 makes SelectedIndexChanged fire even when the index was
            // already 0, so TaskTypeFormat lays out the type-0 fields.
            taskTypeComboBox.SelectedIndex = -1;
            taskTypeComboBox.SelectedIndex = 0;
            isEnabledCheckBox.Checked = true;
            skipTimeCheckbox.Checked = false;
            skipStartTimeDateTimePicker.Enabled = false;
            skipEndTimeDateTimePicker.Enabled = false;
            useBdPdvTime.Enabled = false;
            useBdPdvTime.Checked = false;
            // TaskEnableDisable(true) above enabled Delete. A record that is not yet stored has
            // nothing to delete, so it is switched off again.
            deleteButton.Enabled = false;
            _selectedTaskId = -1;
        }


        private async void saveButton_Click(object sender, EventArgs e)
        {
            await SaveUpdateTaskAsync();
        }

        private async void dupButton_Click(object sender, EventArgs e)
        {
            await DuplicateTaskAsync();
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            // Clearing the selection also raises SelectionChanged, which locks and clears the
            // editor on its own.
            tasksDataGridView.ClearSelection();
            TaskEnableDisable(false);
            TaskClear( );
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            // A new dialog replaces the designer's instance on every click, so the start folder is
            // always C:\ rather than the last folder used.
            exeOpenFileDialog = new() {
                InitialDirectory = @"C:\",
                RestoreDirectory = false,
                Title = "Archivos ejecutables",
                DefaultExt = "exe",
                Filter = "executable files |*.exe;*.com;*.cmd;*.bat;*.lnk|exe files (*.exe)|*.exe|com files (*.com)|*.com|cmd files (*.cmd)|*.cmd|bat files (*.bat)|*.bat|shortcut files (*.lnk)|*.lnk|All files (*.*)|*.*",
                CheckFileExists = true,
                CheckPathExists = true
            };

            if (exeOpenFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            pathTextBox.Text = exeOpenFileDialog.FileName;
            // The name is filled from the file stem only when it is still empty. The svrpdv test
            // runs only in that case, so choosing a new file for a named task leaves the PDV
            // option as it was.
            if (String.IsNullOrEmpty(nameTextBox.Text))
            {
                nameTextBox.Text = System.IO.Path.GetFileNameWithoutExtension(exeOpenFileDialog.FileName);

                if (System.IO.Path.GetFileNameWithoutExtension(nameTextBox.Text.ToLower()) == "svrpdv")
                {
                    useBdPdvTime.Enabled = true;
                }
                else
                {
                    useBdPdvTime.Enabled = false;
                    useBdPdvTime.Checked = false;
                }
            }
        }

        private void taskTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            TaskTypeFormat(taskTypeComboBox.SelectedIndex);
        }

        private void skipCheckbox_CheckedChanged(object sender, EventArgs e)
        {
            // The skip window can be edited only while "No ejecutar en rango" is checked.
            skipEndTimeDateTimePicker.Enabled = skipTimeCheckbox.Checked;
            skipStartTimeDateTimePicker.Enabled = skipTimeCheckbox.Checked;

            if (skipTimeCheckbox.Checked)
            {
                // The PDV-time option is offered only when a skip range is on and the name,
                // lower-cased with any extension removed, equals "svrpdv". Unchecking it raises
                // usePdvCheck_CheckedChanged, which hides the minutes box.
                if (System.IO.Path.GetFileNameWithoutExtension(nameTextBox.Text.ToLower()) == "svrpdv")
                {
                    useBdPdvTime.Enabled = true;
                }
                else
                {
                    useBdPdvTime.Enabled = false;
                    useBdPdvTime.Checked = false;
                }
            }
            else
            {
                useBdPdvTime.Enabled = false;
                useBdPdvTime.Checked = false;
            }

        }

        private void exitAppButton_Click(object sender, EventArgs e)
        {
            CloseForm();
        }

        private void tasksDataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            Dgv_UtcToLocalTime(sender, e);
        }

        private void tasksDataGridView_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Whenever binding leaves any row selected, row 0 is deselected so that no record
            // looks loaded while the editor is locked. The resulting SelectionChanged then clears
            // the editor.
            if(tasksDataGridView.SelectedRows.Count > 0)
            {
                tasksDataGridView.Rows[0].Selected = false ;
            }
            
        }


        private void NotifyIcon_DoubleClick(object? sender, EventArgs e)
        {
            ShowForm();
        }

        private void Open_Click(object? sender, EventArgs e)
        {
            ShowForm();
        }

        private void Exit_Click(object? sender, EventArgs e)
        {
            CloseForm();
        }

        private void ShowForm()
        {
            // Restarts the clock, which CloseForm switches off.
            clockTimer.Enabled = true;
            Show();
            WindowState = FormWindowState.Normal;
            ShowInTaskbar = true;
        }

        private void CloseForm()
        {
            clockTimer.Enabled = false;
            _notifyIcon.Visible = false;
            // Has to be set before Close, otherwise OnFormClosing would cancel the close and only
            // hide the window.
            _doClose = true;
            Close();
        }

        /// <summary>
        /// Switches the whole editor as one unit, with New as the inverse, so New is available only
        /// while the editor is locked. useBdPdvTime and the PDV minutes box are not touched here;
        /// the type and skip handlers manage them.
        /// </summary>
        private void TaskEnableDisable(bool enabled)
        {
            taskTypeComboBox.Enabled = enabled;
            pathLabel.Enabled = enabled;
            argumentsLabel.Enabled = enabled;
            taskTypeLabel.Enabled = enabled;
            executedAtLabel.Enabled = enabled;
            intervalMinutesLabel.Enabled = enabled;
            skipEndTimeLabel.Enabled = enabled;
            skipStartTimeLabel.Enabled = enabled;
            nameTextBox.Enabled = enabled;
            executeAtDateTimePicker.Enabled = enabled;
            intervalMinutesNumericUpDown.Enabled = enabled;
            skipStartTimeDateTimePicker.Enabled = enabled;
            skipEndTimeDateTimePicker.Enabled = enabled;
            pathTextBox.Enabled = enabled;
            argumentsTextBox.Enabled = enabled;
            isEnabledCheckBox.Enabled = enabled;
            skipTimeCheckbox.Enabled = enabled;
            browseButton.Enabled = enabled;
            nameLabel.Enabled = enabled;
            deleteButton.Enabled = enabled;
            newButton.Enabled = !enabled;
            saveButton.Enabled = enabled;
            dupButton.Enabled = enabled;
            executeButton.Enabled = enabled;
        }

        private void TaskClear()
        {
            idLabel.Text = string.Empty;
            nameTextBox.Clear();
            pathTextBox.Clear();
            argumentsTextBox.Clear();
            // Setting -1 here raises SelectedIndexChanged, so TaskTypeFormat(-1) runs and resets
            // the labels and type-specific fields.
            taskTypeComboBox.SelectedIndex = -1;
            isEnabledCheckBox.Checked = false;
            intervalMinutesNumericUpDown.Value = 1;
            // Today's date, cut to the start of the current hour. At 14:37 the execute time
            // becomes 14:00 and the skip range 14:00–14:20 (set just below).
            executeAtDateTimePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0);
            skipTimeCheckbox.Checked = false;
            skipStartTimeDateTimePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0);
            skipEndTimeDateTimePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 20, 0);
        }

        /// <summary>
        /// Loads the clicked record into the editor and unlocks it. The row is read from
        /// SelectedRows[0] rather than e.RowIndex, and a click on the header row (RowIndex -1)
        /// locks and clears the editor instead.
        /// </summary>
        private async void tasksDataGridView_CellClick(object? sender, DataGridViewCellEventArgs e)
        {
            if(tasksDataGridView.Rows.Count == 0)
            {
                return;
            }

            if (tasksDataGridView.SelectedRows.Count == 0)
            {
                return;
            }

            dupButton.Visible = false;
            idLabel.Text = string.Empty;
            // Reset before the lookup so that, if the row cannot be found, no stale Id is left
            // behind for Save, Delete or Execute.
            _selectedTaskId = -1;
            if (e.RowIndex != -1)
            {
                if (tasksDataGridView.CurrentCell.RowIndex >= 0)
                {
                    DataGridViewRow row = tasksDataGridView.SelectedRows[0];
                    _selectedTaskId = Convert.ToInt32(row.Cells["Id"].Value);

                    AppTask? task = await _dbContext.AppTasks.FindAsync(_selectedTaskId);

                    if (task != null)
                    {
                        idLabel.Text = task.Id.ToString();
                        nameTextBox.Text = task.Name;
                        pathTextBox.Text = task.Path;
                        argumentsTextBox.Text = task.Arguments;

                        executeAtDateTimePicker.Value = task.ExecuteAt.Value;
                        // The editor may still be disabled at this point. TaskTypeFormat returns
                        // early while the combo is disabled, which is why it is called again after
                        // TaskEnableDisable(true).
                        taskTypeComboBox.SelectedIndex = task.TaskType;
                        // Stored ints map straight onto CheckState: 0 Unchecked, 1 Checked, 2
                        // Indeterminate. This is the same mapping SaveUpdateTaskAsync writes back.
                        isEnabledCheckBox.CheckState = (CheckState)task.IsEnabled;
                        skipTimeCheckbox.CheckState = (CheckState)task.SkipTime;

                        if (task.SkipStartTime != null)
                        {
                            skipStartTimeDateTimePicker.Value = task.SkipStartTime.Value;
                        }
                        else
                        {
                            skipStartTimeDateTimePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                        }
                        if (task.SkipEndTime != null)
                        {
                            skipEndTimeDateTimePicker.Value = task.SkipEndTime.Value;
                        }
                        else
                        {
                            skipEndTimeDateTimePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                        }
                        intervalMinutesNumericUpDown.Value = task.IntervalInMinutes;

                        if (String.IsNullOrEmpty(task.Path))
                        {
                            // A record without a path shows "localhost:8080" in the path box.
                            // Saving without editing it stores that text.
                            pathTextBox.Text = "localhost:8080";
                        }

                        TaskEnableDisable(true);
                        deleteButton.Enabled = true;
                        newButton.Enabled = false;
                        saveButton.Enabled = true;
                        dupButton.Visible = true;

                        // The second call now sees an enabled combo and applies the type layout.
                        // For type 2 it overwrites the name with "BackendPdv" and the arguments
                        // with "localhost:8080", so those fields always show the fixed values.
                        TaskTypeFormat(task.TaskType);

                        // TaskTypeFormat disabled the skip pickers, so they are matched to the
                        // loaded checkbox again.
                        skipEndTimeDateTimePicker.Enabled = skipTimeCheckbox.Checked;
                        skipStartTimeDateTimePicker.Enabled = skipTimeCheckbox.Checked;
                        // TaskTypeFormat has just unchecked this box, so restoring a checked value
                        // raises CheckedChanged: the minutes box appears and ReadBdPdv replaces
                        // both skip times with values from the PDV database. Setting the minutes
                        // next can query again if the value changes.
                        useBdPdvTime.CheckState = (CheckState)task.UseBdPdvTime;
                        pdvMinutesNumericUpDown.Value =task.PdvMinutesRange;
                        // The option survives only for a svrpdv task with a skip range. Otherwise
                        // it is unchecked again, which hides the minutes box.
                        if (skipTimeCheckbox.Checked)
                        {
                            if (System.IO.Path.GetFileNameWithoutExtension(nameTextBox.Text.ToLower()) == "svrpdv")
                            {
                                useBdPdvTime.Enabled = true;
                            }
                            else
                            {
                                useBdPdvTime.Enabled = false;
                                useBdPdvTime.Checked = false;
                            }
                        }
                        else
                        {
                            useBdPdvTime.Enabled = false;
                            useBdPdvTime.Checked = false;
                        }

                    }
                    else
                    {
                        // The row's Id no longer exists in the database, for example after another
                        // delete, so the editor is locked and cleared.
                        nameTextBox.Enabled = false;
                        executeAtDateTimePicker.Enabled = false;
                        intervalMinutesNumericUpDown.Enabled = false;
                        skipTimeCheckbox.Enabled = false;
                        skipStartTimeDateTimePicker.Enabled = false;
                        skipEndTimeDateTimePicker.Enabled = false;
                        pathTextBox.Enabled = false;
                        TaskEnableDisable(false);
                        TaskClear();
                    }
                }

            }
            else
            {
                nameTextBox.Enabled = false;
                executeAtDateTimePicker.Enabled = false;
                intervalMinutesNumericUpDown.Enabled = false;
                skipTimeCheckbox.Enabled = false;
                skipStartTimeDateTimePicker.Enabled = false;
                skipEndTimeDateTimePicker.Enabled = false;
                pathTextBox.Enabled = false;
                TaskEnableDisable(false);
                TaskClear();
            }
        }
        /// <summary>
        /// Loads the record in the same way as CellClick when a row is entered, for instance by
        /// keyboard. Here the PDV checkbox and minutes are restored before the skip pickers are
        /// re-enabled.
        /// </summary>
        private async void tasksDataGridView_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (tasksDataGridView.SelectedRows.Count == 0)
            {
                nameTextBox.Enabled = false;
                executeAtDateTimePicker.Enabled = false;
                intervalMinutesNumericUpDown.Enabled = false;
                skipTimeCheckbox.Enabled = false;
                skipStartTimeDateTimePicker.Enabled = false;
                skipEndTimeDateTimePicker.Enabled = false;
                pathTextBox.Enabled = false;
                TaskEnableDisable(false);
                TaskClear();
            }
            else if (e.RowIndex >= 0)
            {
                DataGridViewRow row = tasksDataGridView.SelectedRows[0];
                _selectedTaskId = Convert.ToInt32(row.Cells["Id"].Value);
                // FindAsync returns the tracked instance when the context already holds it, so a
                // record that has not been saved since it was loaded comes back without a new
                // query.
                AppTask? task = await _dbContext.AppTasks.FindAsync(_selectedTaskId);

                if (task != null)
                {
                    idLabel.Text = task.Id.ToString();
                    nameTextBox.Text = task.Name;
                    pathTextBox.Text = task.Path;
                    argumentsTextBox.Text = task.Arguments;

                    executeAtDateTimePicker.Value = task.ExecuteAt.Value;
                    taskTypeComboBox.SelectedIndex = task.TaskType;
                    isEnabledCheckBox.CheckState = (CheckState)task.IsEnabled;
                    skipTimeCheckbox.CheckState = (CheckState)task.SkipTime;

                    if (task.SkipStartTime != null)
                    {
                        skipStartTimeDateTimePicker.Value = task.SkipStartTime.Value;
                    }
                    else
                    {
                        skipStartTimeDateTimePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    }
                    if (task.SkipEndTime != null)
                    {
                        skipEndTimeDateTimePicker.Value = task.SkipEndTime.Value;
                    }
                    else
                    {
                        skipEndTimeDateTimePicker.Value = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    }
                    intervalMinutesNumericUpDown.Value = task.IntervalInMinutes;

                    if (String.IsNullOrEmpty(task.Path))
                    {
                        pathTextBox.Text = "localhost:8080";
                    }
                    TaskEnableDisable(true);
                    deleteButton.Enabled = true;
                    newButton.Enabled = false;
                    saveButton.Enabled = true;
                    dupButton.Visible = true;
                    TaskTypeFormat(task.TaskType);

                    useBdPdvTime.CheckState = (CheckState)task.UseBdPdvTime;
                    pdvMinutesNumericUpDown.Value = task.PdvMinutesRange;
                    skipEndTimeDateTimePicker.Enabled = skipTimeCheckbox.Checked;
                    skipStartTimeDateTimePicker.Enabled = skipTimeCheckbox.Checked;
                    if (skipTimeCheckbox.Checked)
                    {
                        if (System.IO.Path.GetFileNameWithoutExtension(nameTextBox.Text.ToLower()) == "svrpdv")
                        {
                            useBdPdvTime.Enabled = true;
                        }
                        else
                        {
                            useBdPdvTime.Enabled = false;
                            useBdPdvTime.Checked = false;
                        }
                    }
                    else
                    {
                        useBdPdvTime.Enabled = false;
                        useBdPdvTime.Checked = false;
                    }

                }
                else
                {
                    nameTextBox.Enabled = false;
                    executeAtDateTimePicker.Enabled = false;
                    intervalMinutesNumericUpDown.Enabled = false;
                    skipTimeCheckbox.Enabled = false;
                    skipStartTimeDateTimePicker.Enabled = false;
                    skipEndTimeDateTimePicker.Enabled = false;
                    pathTextBox.Enabled = false;
                    TaskEnableDisable(false);
                    TaskClear();

                }
            }
            else
            {
                nameTextBox.Enabled = false;
                executeAtDateTimePicker.Enabled = false;
                intervalMinutesNumericUpDown.Enabled = false;
                skipTimeCheckbox.Enabled = false;
                skipStartTimeDateTimePicker.Enabled = false;
                skipEndTimeDateTimePicker.Enabled = false;
                pathTextBox.Enabled = false;
                TaskEnableDisable(false);
                TaskClear();
            }
        }
        /// <summary>
        /// Handles only the empty-selection case. Loading a selected row is left to CellClick and
        /// RowEnter.
        /// </summary>
        private async void tasksDataGridView_SelectionChanged(object sender, EventArgs e)
        {
            if (tasksDataGridView.SelectedRows.Count > 0)
            {
                return;
            }
            else
            {
                nameTextBox.Enabled = false;
                executeAtDateTimePicker.Enabled = false;
                intervalMinutesNumericUpDown.Enabled = false;
                skipTimeCheckbox.Enabled = false;
                skipStartTimeDateTimePicker.Enabled = false;
                skipEndTimeDateTimePicker.Enabled = false;
                pathTextBox.Enabled = false;
                TaskEnableDisable(false);
                TaskClear();
            }
        }

        /// <summary>
        /// Resets the labels and type-specific fields to a locked baseline first, then unlocks
        /// fields by type, so no field enabled for a previous type stays enabled. Nothing is
        /// unlocked while the combo itself is disabled.
        /// </summary>
        private void TaskTypeFormat(int type)
        {
            pathLabel.Text = "Ruta";
            argumentsLabel.Text = "Argumentos";
            nameTextBox.Enabled = false;
            executeAtDateTimePicker.Enabled = false;
            intervalMinutesNumericUpDown.Enabled = false;
            skipTimeCheckbox.Enabled = false;
            skipStartTimeDateTimePicker.Enabled = false;
            skipEndTimeDateTimePicker.Enabled = false;
            useBdPdvTime.Enabled = false;
            useBdPdvTime.Checked = false;
            pathTextBox.Enabled = false;

            if (!taskTypeComboBox.Enabled)
            {
                return;
            }

            switch (type)
            {
                case 0:  //0 ejecuta a una hora definida
                    nameTextBox.Enabled = true;
                    executeAtDateTimePicker.Enabled = true;
                    pathTextBox.Enabled = true;
                    break;
                case 1:   //1 ejecuta por intervalo de minutos
                    nameTextBox.Enabled = true;
                    intervalMinutesNumericUpDown.Enabled = true;
                    skipTimeCheckbox.Enabled = true;
                    pathTextBox.Enabled = true;
                    break;
                // Type 2 is always named "BackendPdv". The path box is relabelled as the service
                // name and the arguments box as the URL, but the path box stays locked.
                case 2:   //2 verifica si el proceso esta funcionando, de lo contrario lo ejecuta
                    nameTextBox.Enabled = false;
                    nameTextBox.Text = "BackendPdv";
                    intervalMinutesNumericUpDown.Enabled = true;
                    skipTimeCheckbox.Enabled = true;
                    argumentsTextBox.Text = "localhost:8080";
                    pathLabel.Text = "Nombre Servicio";
                    argumentsLabel.Text = "URL";
                    break;
                // Startup tasks need no time fields. They are run by LoadStartupProcessAsync or on
                // demand by ExecuteTaskAsync.
                case 3:  //3 solo ejecuta el programa una sola vez al incio del servicio tareas
                    nameTextBox.Enabled = true;
                    pathTextBox.Enabled = true;
                    break;
                case -1: //-1 no definida
                default:
                    break;
            }
        }

        private void Dgv_UtcToLocalTime(object? sender, DataGridViewCellFormattingEventArgs e)
        {
            if (sender is not DataGridView dgv)
            {
                return;
            }

            string? column_to_convert = dgv.Columns[e.ColumnIndex].Name.ToLower();

            // Only the creation and last-run columns are converted, matched case-insensitively.
            // Every other cell is displayed as bound.
            if (column_to_convert != "createdat" && column_to_convert != "lastexecutedat") return;
            // Comprueba si el valor es de tipo DateTime
            if (e.Value is not DateTime) return;
            DateTime fecha = Convert.ToDateTime(e.Value);
            switch (fecha.Kind)
            {
                // LastExecutedAt is written from DateTime.UtcNow, but a value read back can carry
                // Kind Unspecified, so it is tagged as UTC before conversion. In a UTC−6 zone,
                // 12:00 becomes 06:00. Values already marked Local are displayed unchanged.
                case DateTimeKind.Unspecified:
                    // Convertir la hora de UTC a la zona horaria local
                    e.Value = DateTime.SpecifyKind(fecha, DateTimeKind.Utc).ToLocalTime();
                    break;
                case DateTimeKind.Utc:
                    // Convertir la hora de UTC a la zona horaria local
                    e.Value = fecha.ToLocalTime();
                    break;
            }
        }



        /// <summary>
        /// POSTs to /api/reload so the service picks up the stored tasks, then removes the
        /// recurring job of each disabled task from the service. Returns true only if the reload
        /// succeeded and the clean-up loop did not throw. Individual delete failures inside the
        /// loop are silent.
        /// </summary>
        public async Task<bool> ReloadServiceTasks(bool showMsg = true)
        {
            var res = false;

            _cfg = await _dbContext.AppCfgs.FindAsync(1);

            if (_cfg != null)
            {
                port = _cfg.HttpPort;
            }
            try
            {
                string apiUrl = $"http://localhost:{port}/api/reload";

                HttpResponseMessage response = await HttpClient.PostAsync(apiUrl, null);

                string data;
                if (response.IsSuccessStatusCode)
                {
                    res = true;
                    using (JsonDocument jsonDocument = JsonDocument.Parse(await response.Content.ReadAsStringAsync()))
                    {
                        JsonElement root = jsonDocument.RootElement;
                        // A success body without a "msg" property makes GetProperty throw. The
                        // catch below then reports it as a reload error.
                        data = root.GetProperty("msg").GetString()!;
                    }
                }
                else
                {
                    res = false;
                    data = $"Error (382) al llamar al API - BackendPdv: {response.StatusCode}";
                }

                if (showMsg && data != null)
                {
                    Serilog.Log.Information(data);
                }

            }
            catch (Exception ex)
            {
                res = false;
                MessageBox.Show("Error al recargar datos a servicio - " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            try
            {
                List<AppTask> tasks = await _dbContext.AppTasks.OrderBy(task => task.Id).ToListAsync();
                foreach (AppTask task in tasks)
                {
                    // Only IsEnabled == 0 counts as disabled. A task with A enabled and B disabled
                    // leads to a DELETE of /api/recurring-jobs/B after the reload.
                    if (task.IsEnabled == 0)
                    {
                        await DeleteServiceTasks(task, false);
                    }
                }
            }
            catch (Exception ex)
            {
                res = false;
                MessageBox.Show("Error al borrar tarea desabilitada en servicio - " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return res;
        }


        /// <summary>
        /// Removes the service's recurring job named after the task. Returns false on a non-success
        /// status without any message; the message box appears only on an exception and only when
        /// msg is true.
        /// </summary>
        public async Task<bool> DeleteServiceTasks(AppTask task, bool msg = true)
        {
            var res = false;

            _cfg = await _dbContext.AppCfgs.FindAsync(1);

            if (_cfg != null)
            {
                port = _cfg.HttpPort;
            }

            try
            {
                // UrlEncode turns a space into '+' and escapes '/', so "Copia Diaria" becomes
                // "Copia+Diaria" and a name containing '/' stays a single path segment.
                string apiUrl = $"http://localhost:{port}/api/recurring-jobs/" + HttpUtility.UrlEncode(task.Name);

                HttpResponseMessage response = await HttpClient.DeleteAsync(apiUrl);

                if (response.IsSuccessStatusCode)
                {
                    res = true;
                }
                else
                {
                    res = false;
                }

            }
            catch (Exception ex)
            {
                res = false;
                if (msg)
                {
                    MessageBox.Show("Error al eliminar datos a servicio - " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return res;
        }

        public async Task<bool> PauseServiceTasks()
        {
            var res = false;

            try
            {
                // Uses the port as last set. Unlike its siblings, this method does not re-read the
                // configuration row first.
                string apiUrl = $"http://localhost:{port}/api/pause";

                HttpResponseMessage response = await HttpClient.PostAsync(apiUrl, null);

                string data;
                if (response.IsSuccessStatusCode)
                {
                    res = true;
                    using (JsonDocument jsonDocument = JsonDocument.Parse(await response.Content.ReadAsStringAsync()))
                    {
                        JsonElement root = jsonDocument.RootElement;
                        data = root.GetProperty("msg").GetString()!;
                    }
                }
                else
                {
                    res = false;
                    data = $"Error (382) al llamar al API - Pausa: {response.StatusCode}";
                }

                if (data != null)
                {
                    Serilog.Log.Information(data);
                }

            }
            catch (Exception ex)
            {
                res = false;
                MessageBox.Show("Error al pausar servicio - " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return res;
        }

        public async Task<bool> RestartServiceTasks()
        {
            var res = false;

            _cfg = await _dbContext.AppCfgs.FindAsync(1);

            if (_cfg != null)
            {
                port = _cfg.HttpPort;
            }

            try
            {
                string apiUrl = $"http://localhost:{port}/api/restart";

                HttpResponseMessage response = await HttpClient.PostAsync(apiUrl, null);

                string data;
                if (response.IsSuccessStatusCode)
                {
                    res = true;
                    using (JsonDocument jsonDocument = JsonDocument.Parse(await response.Content.ReadAsStringAsync()))
                    {
                        JsonElement root = jsonDocument.RootElement;
                        data = root.GetProperty("msg").GetString()!;
                    }
                }
                else
                {
                    res = false;
                    data = $"Error (382) al llamar al API - Reinicio: {response.StatusCode}";
                }

                if (data != null)
                {
                    Serilog.Log.Information(data);
                }

            }
            catch (Exception ex)
            {
                res = false;
                MessageBox.Show("Error al reiniciar servicio - " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return res;
        }

        public async Task<bool> GetJobsList()
        {
            var res = false;

            _cfg = await _dbContext.AppCfgs.FindAsync(1);

            if (_cfg != null)
            {
                port = _cfg.HttpPort;
            }

            try
            {
                string apiUrl = $"http://localhost:{port}/api/jobs";

                HttpResponseMessage response = await HttpClient.GetAsync(apiUrl);

                string data;
                if (response.IsSuccessStatusCode)
                {
                    res = true;
                    // Re-serialising with Newtonsoft's indented formatting makes the job list
                    // readable in the log. Passing it through the "{msg}" template keeps braces
                    // inside the JSON from being read as template holes.
                    var jsonObject = JsonConvert.DeserializeObject(await response.Content.ReadAsStringAsync());
                    data = JsonConvert.SerializeObject(jsonObject, Formatting.Indented);
                }
                else
                {
                    res = false;
                    data = $"Error (382) al llamar al API - Listado: {response.StatusCode}";
                }

                if (data != null)
                {
                    Serilog.Log.Information("{msg}", data);
                }

            }
            catch (Exception ex)
            {
                res = false;
                MessageBox.Show("Error en listado de taras - " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return res;
        }

        public async Task<bool> DeleteJobsList()
        {
            var res = false;

            _cfg = await _dbContext.AppCfgs.FindAsync(1);

            if (_cfg != null)
            {
                port = _cfg.HttpPort;
            }

            try
            {
                string apiUrl = $"http://localhost:{port}/api/jobs";

                // Deletes every job the service holds, not just one task's. The service's "msg"
                // reply is logged.
                HttpResponseMessage response = await HttpClient.DeleteAsync(apiUrl);

                string data;
                if (response.IsSuccessStatusCode)
                {
                    res = true;
                    using (JsonDocument jsonDocument = JsonDocument.Parse(await response.Content.ReadAsStringAsync()))
                    {
                        JsonElement root = jsonDocument.RootElement;
                        data = root.GetProperty("msg").GetString()!;
                    }
                }
                else
                {
                    res = false;
                    data = $"Error (382) al llamar al API - Listado: {response.StatusCode}";
                }

                if (data != null)
                {
                    Serilog.Log.Information("{msg}", data);
                }

            }
            catch (Exception ex)
            {
                res = false;
                MessageBox.Show("Error en listado de tareas - " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return res;
        }

        /// <summary>
        /// A type-3 task is started here as a local process, and its outcome is logged and stored
        /// just as at startup. Other types are handed to the service by POSTing the encoded task
        /// name to /api/jobs/, which runs the job on the service side.
        /// </summary>
        public async Task<bool> ExecuteTaskAsync(AppTask task)
        {
            var res = false;

            try
            {
                if (task.TaskType >= 3)
                {
                    var sta = 0;
                    var result = "Error (390) ejecutando " + task.Name;

                    // The working directory is the folder that contains the file. For a shortcut,
                    // StartProcess swaps in the shortcut's own target and directory.
                    if (StartProcess(task.Path, task.Arguments, Path.GetDirectoryName(task.Path)))
                    {
                        sta = 1;
                        result = "La tarea " + task.Name + " se ha ejecutado correctamente.";
                    }
                    await LogExecution(task.Id, task.Name, task.TaskType, sta, result);
                    await SaveExecuteAtdata(task, sta);
                    Log.Information(result);
                    return res;
                }

                _cfg = await _dbContext.AppCfgs.FindAsync(1);

                if (_cfg != null)
                {
                    port = _cfg.HttpPort;
                }

                string apiUrl = $"http://localhost:{port}/api/jobs/" + HttpUtility.UrlEncode(task.Name);
                HttpResponseMessage response = await HttpClient.PostAsync(apiUrl, null);

                if (response.IsSuccessStatusCode)
                {
                    res = true;
                    using (JsonDocument jsonDocument = JsonDocument.Parse(await response.Content.ReadAsStringAsync()))
                    {
                        JsonElement root = jsonDocument.RootElement;
                        var data = root.GetProperty("msg").GetString()!;
                    }
                }
                else
                {
                    res = false;
                }

            }
            catch (Exception ex)
            {
                res = false;
                MessageBox.Show("Error en ejecucion de tarea - " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return res;
        }

        /// <summary>
        /// Writes the editor to the database as an insert when _selectedTaskId is -1 and as an
        /// update otherwise. Only after a successful write does it refresh the grid and have the
        /// service reload.
        /// </summary>
        private async Task SaveUpdateTaskAsync()
        {
            bool ok = false;

            try
            {
                // The trimmed name is both the lookup key and the base for a numbered name, so "
                // Copia " and "Copia" clash.
                string originalName = nameTextBox.Text.Trim();
                string taskName = originalName;

                // Only a row with the same name but a different Id is a clash, so saving an
                // existing task under its own name never renames it; the rows whose names start
                // with that name give the highest number in use. While _selectedTaskId is -1
                // (new or duplicate), every row counts.
                var tasks = await _dbContext.AppTasks.Where(t => t.Name.StartsWith(originalName) && t.Id != _selectedTaskId).ToListAsync();
                // The name is changed only when a row holds exactly this name. Example: with only
                // "Copia" stored, a new "Copia" finds it, maxNumber becomes 1 and the new row is
                // saved as "Copia 2".
                if (tasks.Any(t => t.Name == originalName))
                {
                    int maxNumber = 0;
                    foreach (AppTask task in tasks)
                    {
                        // task.Name!.Equals(originalName): Comprueba si el nombre de la tarea es igual a originalName (sin considerar mayúsculas/minúsculas).
                        // int.TryParse(task.Name.Substring(originalName.Length).Trim(), out int taskNumber): Intenta extraer un número al final del nombre de la tarea y guardarlo en taskNumber. Si tiene éxito, la condición se cumple.
                        // taskNumber > maxNumber: Comprueba si el número extraído es mayor que el máximo actual.
                        // maxNumber = taskNumber: Si las condiciones anteriores se cumplen, actualiza maxNumber con el nuevo valor encontrado.
                        if (task.Name != null)
                        {
                            if (task.Name!.Equals(originalName, StringComparison.OrdinalIgnoreCase))
                            {
                                maxNumber = 1;
                            }
                            else if (int.TryParse(task.Name!.Substring(originalName.Length).Trim(), out int taskNumber) && taskNumber > maxNumber)
                            {
                                maxNumber = taskNumber;
                            }
                        }
                    }
                    taskName = maxNumber > 0 ? $"{originalName} {maxNumber + 1}" : originalName;
                }



                if (_selectedTaskId == -1)
                {
                    // ExecuteAt and the skip times store the pickers' full date and time, even
                    // though only HH:mm is shown. Check states are stored as the 0/1/2 ints that
                    // the grid handlers cast back.
                    AppTask newTask = new AppTask
                    {
                        Name = taskName,
                        Path = pathTextBox.Text.Trim(),
                        Arguments = argumentsTextBox.Text.Trim(),
                        TaskType = taskTypeComboBox.SelectedIndex,
                        ExecuteAt = executeAtDateTimePicker.Value,
                        IsEnabled = (int)isEnabledCheckBox.CheckState,
                        IntervalInMinutes = (int)intervalMinutesNumericUpDown.Value,
                        SkipTime = (int)skipTimeCheckbox.CheckState,
                        SkipStartTime = skipStartTimeDateTimePicker.Value,
                        SkipEndTime = skipEndTimeDateTimePicker.Value,
                        UseBdPdvTime = (int)useBdPdvTime.CheckState,
                        PdvMinutesRange = (int)pdvMinutesNumericUpDown.Value
                    };
                    await _dbContext.AppTasks.AddAsync(newTask);
                    await _dbContext.SaveChangesAsync();
                    ok = true;
                }
                else
                {
                    // If the row has been deleted in the meantime, ok stays false and the method
                    // returns quietly, leaving the editor as it is.
                    AppTask? existingTask = await _dbContext.AppTasks.FindAsync(_selectedTaskId);
                    if (existingTask != null)
                    {
                        existingTask.Name = taskName;
                        existingTask.Path = pathTextBox.Text.Trim();
                        existingTask.Arguments = argumentsTextBox.Text.Trim();
                        existingTask.TaskType = taskTypeComboBox.SelectedIndex;
                        existingTask.ExecuteAt = executeAtDateTimePicker.Value;
                        existingTask.IsEnabled = (int)isEnabledCheckBox.CheckState;
                        existingTask.IntervalInMinutes = (int)intervalMinutesNumericUpDown.Value;
                        existingTask.SkipTime = (int)skipTimeCheckbox.CheckState;
                        existingTask.SkipStartTime = skipStartTimeDateTimePicker.Value;
                        existingTask.SkipEndTime = skipEndTimeDateTimePicker.Value;
                        existingTask.UseBdPdvTime = (int)useBdPdvTime.CheckState;
                        existingTask.PdvMinutesRange = (int)pdvMinutesNumericUpDown.Value;

                        // The entity is already tracked from FindAsync. Update marks every
                        // property as modified, so the whole row is written.
                        _dbContext.AppTasks.Update(existingTask);
                        await _dbContext.SaveChangesAsync();
                        ok = true;
                    }
                }
            }
            catch (Exception ex)
            {

                ok = false;

                MessageBox.Show("Error al grabar registro - " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


            // After a failed write the grid and service are left untouched, so the user can
            // correct the editor and save again.
            if (!ok)
            {
                return;
            }


            // The grid reload clears the editor, and only then is the service asked to reload with
            // its reply logged. LoadData is not awaited, so both run side by side.
            taskTypeComboBox.SelectedIndex = -1;
            LoadData();
            await ReloadServiceTasks(true);
        }

        private async Task DuplicateTaskAsync()
        {
            // With the Id cleared, Save inserts the editor's values as a new row and renames it by
            // the clash rule, so copying "Copia" gives "Copia 2".
            _selectedTaskId = -1;
            await SaveUpdateTaskAsync();
        }

        private void richTextBox_TextChanged(object? sender, EventArgs e)
        {
            if (Program._richTextBox == null) return;
            if (Program._richTextBox.Lines.Length == 0)
            {
                logCountLabel.Text = "0";
            }
            else
            {
                // A log that ends with a newline has an empty last line, so "a\nb\n" has 3 lines
                // and shows 2. N0 adds the current culture's group separators, for example 1,234.
                logCountLabel.Text = (Program._richTextBox.Lines.Length - 1).ToString("N0");
            }
        }

        public void UpdateLineCount(int lineCount)
        {
            // Asegúrate de que las actualizaciones de UI se realicen en el hilo de la interfaz de usuario
            if (this.InvokeRequired)
            {
                // Invoke runs the assignment on the UI thread and blocks the calling thread until
                // it has finished.
                this.Invoke(new MethodInvoker(() => logCountLabel.Text = $"{lineCount}"));
            }
            else
            {
                logCountLabel.Text = $"{lineCount}";
            }
        }


        private void logClearButton_Click(object? sender, EventArgs e)
        {
            Program.ClearRichTextBox();
        }

        private async void stopConsoleAppButton_Click(object? sender, EventArgs e)
        {
            await PauseServiceTasks();
        }

        private async void startConsoleAppButton_Click(object? sender, EventArgs e)
        {
            await RestartServiceTasks();
        }

        private async void statusTimer_Tick(object sender, EventArgs e)
        {
            await StatusServiceTasks();
        }

        /// <summary>
        /// Shows the service's status message in the label. Success also re-arms the one-time error
        /// box; a non-success status shows an error text instead; an exception leaves the label
        /// empty and shows a message box only once per outage.
        /// </summary>
        public async Task<bool> StatusServiceTasks()
        {
            var res = false;

            _cfg = await _dbContext.AppCfgs.FindAsync(1);

            if (_cfg != null)
            {
                port = _cfg.HttpPort;
            }

            try
            {
                //Verificando si el servicio esta corriendo
                serviceStatusLabel.Text = string.Empty;

                string apiUrl = $"http://localhost:{port}/api/status";

                HttpResponseMessage response = await HttpClient.PostAsync(apiUrl, null);

                string data;
                if (response.IsSuccessStatusCode)
                {
                    res = true;
                    using (JsonDocument jsonDocument = JsonDocument.Parse(await response.Content.ReadAsStringAsync()))
                    {
                        JsonElement root = jsonDocument.RootElement;
                        data = root.GetProperty("msg").GetString()!;
                        var status = root.GetProperty("status").GetBoolean();
                    }
                    _errorOnce = false;
                }
                else
                {
                    res = false;
                    data =  $"Error (382) al llamar al API - Status: {response.StatusCode}";

                }
                if (data != null)
                {
                    serviceStatusLabel.Text = data;
                }
            }
            catch (Exception ex)
            {
                res = false;
                if (!_errorOnce)
                {
                    _errorOnce = true;
                    MessageBox.Show("Error al revisar status servicio - " + ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            return res;
        }

        private void serviceTabPage_Click(object sender, EventArgs e)
        {

        }

        private void clockTimer_Tick(object sender, EventArgs e)
        {
            // 24-hour format, for example 21:05:09.
            timeLabel.Text = DateTime.Now.ToString("HH:mm:ss");
        }


        /// <summary>
        /// Registers a Windows Task Scheduler task named AppName that starts this executable at
        /// logon with the highest run level and BaseDirectory as its working directory. Failures
        /// are logged and not rethrown.
        /// </summary>
        public void Create_task()
        {
            string currentPath = Application.ExecutablePath;
            string taskName = VarGlobals.AppName;

            TaskDefinition td = _taskService.NewTask();
            try
            {
                //Desabilitado, solo se requiere el inicio con el inicio de sesion, se habilita en el futuro
                BootTrigger bootTrigger = new()
                {
                    Delay = TimeSpan.FromMinutes(5),
                };


                // Configura el activador para el inicio de sesión
                LogonTrigger logonTrigger = new() { Enabled = true };

                td.RegistrationInfo.Description = "Administador de Tareas Jalsanix.";
                // Only the logon trigger is added. The boot trigger built above is never attached
                // to the definition.
                td.Triggers.Add(logonTrigger);                

                //Entrega el path a ejecutar y los argumentos
                td.Actions.Add(new ExecAction(currentPath, "", VarGlobals.BaseDirectory));

                td.Settings.Enabled = true;         // Habilitar la tarea
                td.Settings.WakeToRun = true;       // Despertar la computadora para ejecutar la tarea
                td.Settings.ExecutionTimeLimit = TimeSpan.Zero; // No limitar el tiempo de ejecución
                td.Settings.StartWhenAvailable = true;          // Iniciar la tarea tan pronto como sea posible después de que se pierda
                td.Settings.AllowDemandStart = true;            // Habilitar la ejecución de la tarea a pedido

                td.Principal.RunLevel = TaskRunLevel.Highest;


                // Registra la tarea en el programador de tareas
                _taskService.RootFolder.RegisterTaskDefinition(taskName, td);
                Log.Information("Tarea creada para ejecutarse al inicio de sesion.");

            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Creaando tarea al inicio de sesion - {ex}", ex.Message);
            }
        }

        /// <summary>
        /// Searches only the scheduler's root folder, comparing names case-sensitively. An
        /// exception is logged and reported as false, so /install then tries to create the task.
        /// </summary>
        public bool List_task()
        {
            try
            {
                // Accede a la carpeta raíz del Programador de tareas
                TaskFolder rootFolder = _taskService.GetFolder("\\"); // "\\" representa la carpeta raíz

                // Itera sobre todas las tareas
                foreach (Microsoft.Win32.TaskScheduler.Task task in rootFolder.Tasks)
                {
                    if (task.Name == VarGlobals.AppName)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Listado de tareas programadas - {ex}", ex.Message);
            }
            return false;
        }

        private async void showTasksButton_Click(object sender, EventArgs e)
        {
            Log.Information("Obteniendo listado de tareas de Hangfire.");
           await GetJobsList();
        }

        private async void deleteTasksButton_Click(object sender, EventArgs e)
        {
            Log.Information("Borrando todas las tareas de hangfire.");  
            await DeleteJobsList();
        }

        private async void reloadTasksButton_Click(object sender, EventArgs e)
        {
            Log.Information("Cargando todas las tareas a Hangfire.");
            // Sends the stored tasks to the service and logs the service's reply message, as the
            // Save path does.
            await ReloadServiceTasks(true);
        }

        /// <summary>
        /// Checking the option shows the minutes box and at once recomputes the skip window from
        /// the PDV closing time. Unchecking only hides the box and leaves the skip times as they
        /// are.
        /// </summary>
        private async void usePdvCheck_CheckedChanged(object sender, EventArgs e)
        {
            if(useBdPdvTime.Checked)
            {
                pdvMinutesNumericUpDown.Visible = true;
                await ReadBdPdv();
            }
            else
            {
                pdvMinutesNumericUpDown.Visible = false;
            }
        }

        private void tasksDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Sets the skip window to the PDV closing time read from SQL Server, plus or minus the
        /// minutes in pdvMinutesNumericUpDown. Any failure is logged and the pickers are left as
        /// they were.
        /// </summary>
        private async Task ReadBdPdv()
        {
            if (!string.IsNullOrEmpty(argumentsLabel.Text))
            {
                try
                {
                    // Used when the query returns no rows. A closing time of 06:00 with 5 minutes
                    // gives a window of 05:55–06:05.
                    string horCie = "06:00";
                    DataTable dt = new DataTable();
                    // The server is the second space-separated token of the arguments box, so "x
                    // SRV01" gives "SRV01". With no space, the indexing throws and the catch logs
                    // it.
                    string servidor = argumentsTextBox.Text.Split(" ")[1];

                    if (!string.IsNullOrEmpty(servidor))
                    {
                        // Builds a SQL Server connection to the BdPdv database on that server,
                        // with a 10-second connection timeout.
                        string conn = "Server=" + servidor + ";uid=sa;pwd=<password>;Integrated Security=False;TrustServerCertificate=True;Connection Timeout=10;Database=BdPdv;";
                        string querystr = "SELECT PdvPrm_HorCie FROM PdvPrm";

                        using (SqlConnection connection = new(conn))
                        {
                            using (SqlCommand command = new(querystr, connection))
                            {
                                command.CommandType = CommandType.Text;
                                using (SqlDataAdapter sda = new SqlDataAdapter(command))
                                {
                                    // The blocking Fill runs on a pool thread so the window stays
                                    // responsive. The code after the await resumes on the UI
                                    // thread, where the pickers may be set.
                                    await Task.Run(() => sda.Fill(dt));
                                    if (dt.Rows.Count > 0)
                                    {
                                        horCie = dt.Rows[0][0].ToString();
                                    }
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(horCie))
                    {
                        // ParseExact needs exactly two-digit hours and minutes. "6:00", or a value
                        // with seconds, throws and is logged. The result carries today's date.
                        DateTime horCieTime = DateTime.ParseExact(horCie, "HH:mm", CultureInfo.InvariantCulture);


                        // The window can cross midnight. With a closing time of 00:02 and 5
                        // minutes, the start moves to 23:57 of the previous day and the end is
                        // 00:07.
                        DateTime start = horCieTime.AddMinutes(-(int)pdvMinutesNumericUpDown.Value); // Resta los minutos del rango a la hora de cierre
                        DateTime end = horCieTime.AddMinutes((int)pdvMinutesNumericUpDown.Value); // Suma los minutos del rango a la hora de cierre

                        // Asigna los valores al control DateTimePicker
                        skipStartTimeDateTimePicker.Value = start;
                        skipEndTimeDateTimePicker.Value = end;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "ReadBdPdv - {e}", ex.Message);
                }
            }

        }

        private void skipStartTimeDateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            ValidateTime();
        }

        private async void pdvMinutesNumericUpDown_ValueChanged(object sender, EventArgs e)
        {
            // Each step of the minutes box re-queries the database, so holding an arrow key runs
            // one query per step.
            await ReadBdPdv();
        }

        private async void executeButton_Click(object sender, EventArgs e)
        {
            // The task is executed from the stored record, not from the editor, so unsaved edits
            // are not used.
            if (_selectedTaskId == -1) return;

            AppTask? task = await _dbContext.AppTasks.FindAsync(_selectedTaskId);
            if (task == null) return;

            Log.Information("Ejecutando tarea {task}", task.Name);
            await ExecuteTaskAsync(task);
        }

        private void OpenUrl(string url)
        {
            try
            {
                // Each & becomes ^&, the cmd escape. The URLs built in this file contain no &, so
                // it has no effect on them.
                url = url.Replace("&", "^&");
                // With UseShellExecute the URL opens in the default browser. If that throws, the
                // platform branches below try again and rethrow on an unknown platform.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    url = url.Replace("&", "^&");
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    Process.Start("xdg-open", url);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    Process.Start("open", url);
                }
                else
                {
                    throw;
                }
            }
        }

        private void skipEndTimeDateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            ValidateTime();
        }

        private void ValidateTime()
        {
        }

        private async void hangfireButton_Click(object sender, EventArgs e)
        {
            string apiUrl;

            _cfg = await _dbContext.AppCfgs.FindAsync(1);

            if (_cfg != null)
            {
                port = _cfg.HttpPort;
            }

            // Opens the Hangfire dashboard that the service serves on the current port.
            apiUrl = $"http://localhost:{port}/hangfire";

            OpenUrl(apiUrl);

        }

        private async void healthButton_Click(object sender, EventArgs e)
        {
            string apiUrl;

            _cfg = await _dbContext.AppCfgs.FindAsync(1);

            if (_cfg != null)
            {
                port = _cfg.HttpPort;
            }

            apiUrl = $"http://localhost:{port}/healthcheck-ui";

            OpenUrl(apiUrl);

        }

        private void logsButton_Click(object sender, EventArgs e)
        {
            // Opens Explorer on the log folder.
            Process.Start("Explorer.exe", VarGlobals.LogDirectory);
        }

        private void registerServiceButton_Click(object sender, EventArgs e)
        {
            // Unlike /install, this does not check for an existing task first.
            Create_task();
        }

        private void serviceStatusLabel_Click(object sender, EventArgs e)
        {

        }

        private void taskMgrButton_Click(object sender, EventArgs e)
        {
            // Opens the Windows Task Scheduler console, where the logon task registered by
            // Create_task can be inspected.
            _taskService.StartSystemTaskSchedulerManager();
        }



        /// <summary>
        /// Starts every enabled type-3 task once, in Id order, logging each outcome and storing its
        /// last-run time. Any exception ends the loop silently, and the tasks after it are not
        /// started.
        /// </summary>
        private async void LoadStartupProcessAsync()
        {
            try
            {
                var tasks = await _dbContext.AppTasks.OrderBy(task => task.Id).ToListAsync();
                // Filtering happens in memory after all rows are loaded. Only IsEnabled == 1
                // counts as enabled here.
                var startupTask = tasks.Where(appTask => appTask != null && appTask.TaskType == 3 && appTask.IsEnabled == 1);

                foreach (var appTask in startupTask)
                {
                    var sta = 0;
                    var result = "Error (490) ejecutando " + appTask.Name;

                    if (StartProcess(appTask.Path, appTask.Arguments, Path.GetDirectoryName(appTask.Path)))
                    {
                        sta = 1;
                        result = "La tarea " + appTask.Name + " se ha ejecutado correctamente.";
                    }
                    await LogExecution(appTask.Id, appTask.Name, appTask.TaskType, sta, result);
                    await SaveExecuteAtdata(appTask, sta);
                    Log.Information(result);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true as soon as the process has been launched, without waiting for it. The
        /// existence check applies to the path as given, so for a shortcut it checks the .lnk file
        /// and not its target.
        /// </summary>
        private bool StartProcess(string filePath, string arguments, string workingDirectory)
        {
            if(!File.Exists(filePath))
            {
                Log.Error("Error al iniciar el proceso, No se encuentra el archivo {filePath}.", filePath);
                return false;
            }
            // Verifica si la ruta apunta a un acceso directo (.lnk)
            if (Path.GetExtension(filePath) == ".lnk")
            {
                var shortcut = GetShortcutData(filePath);
                filePath = shortcut.TargetPath;
                workingDirectory = shortcut.WorkingDirectory;
            }

            // With UseShellExecute the "runas" verb asks Windows for elevation, which can show a
            // consent prompt when this process is not already elevated. The window starts
            // minimised.
            ProcessStartInfo processStartInfo = new ProcessStartInfo()
            {
                FileName = filePath,
                WorkingDirectory = workingDirectory,
                Arguments = arguments,
                Verb = "runas",
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Minimized
            };
            try
            {
                // Checked after shortcut resolution, so a shortcut that points at a .jar also runs
                // through java.
                if (Path.GetExtension(filePath).Equals(".jar", StringComparison.OrdinalIgnoreCase))
                {
                    if (ExecuteJarFile(filePath))
                    {
                        return true;
                    }
                }
                else
                {
                    Process.Start(processStartInfo);
                    return true;
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error al iniciar el proceso {filePath}.", filePath);
            }
            return false;
        }

        /// <summary>
        /// WshShell.CreateShortcut on an existing path loads that shortcut, so its TargetPath and
        /// WorkingDirectory can be read.
        /// </summary>
        private IWshRuntimeLibrary.IWshShortcut GetShortcutData(string rutaAccesoDirecto)
        {
            dynamic shell = new IWshRuntimeLibrary.WshShell();
            return (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(rutaAccesoDirecto);
        }

        /// <summary>
        /// Runs "java -jar" on the quoted path, so a path with spaces still works. java must be
        /// found on the PATH. Any start failure is swallowed and reported as false.
        /// </summary>
        private bool ExecuteJarFile(string rutaJar)
        {
            var res = false;
            try
            {
                // Configura la información del proceso para ejecutar el archivo .jar
                ProcessStartInfo processStartInfo = new ProcessStartInfo()
                {
                    FileName = "java",  // Ejecuta Java
                    Arguments = "-jar \"" + rutaJar + "\"", // Argumentos para ejecutar el archivo .jar
                    WorkingDirectory = Path.GetDirectoryName(rutaJar), // Directorio de trabajo
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                // Inicia el proceso
                Process.Start(processStartInfo);
                res = true;
            }
            catch (Exception)
            {
            }
            return res;
        }

        /// <summary>
        /// Appends one TaskLogs row with a UTC timestamp, and "Unknown" when the name is null. The
        /// save goes through the shared context, so it also writes any other pending change; errors
        /// are logged and not rethrown.
        /// </summary>
        private async Task LogExecution(int id,string? name, int type, int status, string result)
        {
            try
            {
                var executionLog = new TaskLog
                {
                    TaskId = id,
                    TaskName = name ?? "Unknown",
                    TaskType = type,
                    ExecutionTime = DateTime.UtcNow,
                    ExecutionStatus = status,
                    Result = result
                };

                _dbContext.TaskLogs.Add(executionLog);
                await _dbContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error (519) al salvar bitacora de ejecucion de tarea {taskName}.", name);
            }
        }

        public async Task SaveExecuteAtdata(AppTask task, int sta)
        {
            try
            {
                // Stored in UTC. The grid converts it back to local time in Dgv_UtcToLocalTime.
                task.LastExecutedAt = DateTime.UtcNow;
                task.LastExecutedStatus = sta;
                _dbContext.AppTasks.Update(task);
                await _dbContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error (534) al salvar tiempo de ejecucion de tarea {taskName}.", task.Name);
            }
        }

        /// <summary>
        /// Acts on the first tick only while VarGlobals.BackendPdvCheck is false: it stops the
        /// timer and sets the flag. If the flag is already set, it returns and leaves the timer
        /// running.
        /// </summary>
        private void backendPdvTimer_Tick(object sender, EventArgs e)
        {
            if (VarGlobals.BackendPdvCheck)
            {
                return;
            }
            backendPdvTimer.Enabled = false;
            VarGlobals.BackendPdvCheck = true;
            Log.Information("Inicio de verificación del servicio {taskName}.", "BackendPdv");
        }

    }
}
