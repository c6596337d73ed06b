using Hangfire;
using Hangfire.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.CircuitBreaker;
using Polly.Retry;
using PriroLio.Classes;
using PriroLio.Data;
using PriroLio.Models;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using IWshRuntimeLibrary;

namespace PriroLio.Services
{
    /// <summary>
    /// Represents a hosted service responsible for managing and executing tasks based on recurring job triggers.
    /// </summary>
    public class HangfireWorker(ILogger<HangfireWorker> logger, IServiceProvider serviceProvider) : BackgroundService
    {
        private readonly ILogger<HangfireWorker> _logger = logger;
        private readonly IServiceProvider _serviceProvider = serviceProvider;
        private bool _backendPdv = false;

        /// <summary>
        /// Holds no entries in this class; concurrency is limited by DisableConcurrentExecution on
        /// each job method.
        /// </summary>
        private Dictionary<string, bool> _taskLocks = [];

        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// The java process started for each jar, by the jar's path: a jar runs under java's name.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, Process> _jarProcesses = new();

        /// <summary>
        /// Executes the main logic of the Hangfire worker, which includes loading configuration and executing tasks based on recurring jobs.
        /// </summary>
        /// <param name="stoppingToken">a cancellation token that is used to signal when the execution should stop</param>
        /// <returns>a Task object representing the execution of the method</returns>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // LoadConfigurationAsync is not awaited, but it is synchronous and returns a completed
            // task, so the jobs are registered before the delay starts.
            await Task.Run(() =>
            {
                if (VarGlobals.LoadTasks)
                {
                    LoadConfigurationAsync(stoppingToken);
                }
            }, stoppingToken);

            // Keeps the hosted service alive until shutdown; cancellation ends it with a
            // TaskCanceledException.
            await Task.Delay(Timeout.Infinite, stoppingToken);
        }

        /// <summary>
        /// Loads the configuration asynchronously.
        /// </summary>
        /// <param name="stoppingToken">a cancellation token used to signal the operation to stop</param>
        /// <returns>a Task representing the asynchronous operation</returns>
        public Task LoadConfigurationAsync(CancellationToken stoppingToken)
        {
            // Cargar tareas desde la base de datos usando el Scope
            using (var scope = _serviceProvider.CreateScope())
            {
                // Obtener el DatabaseService y asegurar que se inicialice
                var databaseService = scope.ServiceProvider.GetRequiredService<DatabaseService>();
                // The database is initialized before the tasks are read, so the AppTasks query
                // runs against an initialized store.
                databaseService.Initialize();

                var context = scope.ServiceProvider.GetRequiredService<AppDbContext>();
                var appTasks = context.AppTasks.ToList();

                // Crear los trabajos recurrentes en Hangfire
                ConfigureJobs(appTasks);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Configures the jobs for each application task based on its type.
        /// </summary>
        /// <param name="appTasks">a list of application tasks to configure jobs for</param>
        private void ConfigureJobs(List<AppTask> appTasks)
        {
            // Every recurring job in storage is deleted first, so tasks removed or disabled in the
            // database stop running. This includes jobs this class did not create.
            using (var connection = JobStorage.Current.GetConnection())
            {
                var recurringJobs = connection.GetRecurringJobs();
                foreach (var job in recurringJobs)
                {
                    // The delete pass relies on the storage connection being disposed before the
                    // jobs are added again.
                    RecurringJob.RemoveIfExists(job.Id);
                }
            }

            if (appTasks != null && appTasks.Count > 0)
            {
                foreach (var task in appTasks)
                {
                    // Solo configura las tareas habilitadas
                    if (task.IsEnabled == 0) continue;

                    // Relaxed misfire handling runs a missed occurrence once after downtime
                    // instead of replaying every missed one.
                    var recurringJobOptions = new RecurringJobOptions
                    {
                        TimeZone = TimeZoneInfo.Local,
                        MisfireHandling = MisfireHandlingMode.Relaxed
                    };

                    // Crear los trabajos recurrentes dependiendo del TaskType
                    if (task.TaskType == 0) // Scheduled task (e.g., run at 3:00 AM)
                    {
                        if (task.ExecuteAt != null)
                        {
                            // Only the hour and minute of ExecuteAt reach the cron string; seconds
                            // and the date part are ignored.
                            string cronExpression = GetCronExpression((DateTime)task.ExecuteAt);
                            // The job id is the task name, so two tasks with the same name
                            // overwrite each other and only the last one is kept.
                            RecurringJob.AddOrUpdate(
                                recurringJobId: task.Name,
                                methodCall: () => ExecuteDailyTask(task, task.Name),
                                cronExpression: cronExpression,
                                options: recurringJobOptions
                            );
                            _logger.LogInformation("Creando tarea diaria {taskName}", task.Name);
                        }
                    }
                    else if (task.TaskType == 1) // Application check (e.g., verificar cada 9 minutos)
                    {
                        string cronExpression = GetIntervalCronExpression(task.IntervalInMinutes);
                        RecurringJob.AddOrUpdate(
                            recurringJobId: task.Name,
                            methodCall: () => CheckApplication(task, task.Name),
                            cronExpression: cronExpression,
                            options: recurringJobOptions
                        );
                        _logger.LogInformation("Creando tarea recurrente {checkName}", task.Name);
                    }
                    else if (task.TaskType == 2) // BackendPdv check (e.g., verificar cada 9 minutos)
                    {
                        string cronExpression = GetIntervalCronExpression(task.IntervalInMinutes);
                        RecurringJob.AddOrUpdate(
                            recurringJobId: task.Name,
                            methodCall: () => CheckBackendPdv(task, task.Name),
                            cronExpression: cronExpression,
                            options: recurringJobOptions
                        );
                        _logger.LogInformation("Creando tarea recurrente {checkName}", task.Name);
                    }
                }
            }
            else
            {
                _logger.LogInformation("No se encuentran tareas");
            }
        }

        /// <summary>
        /// Generates a cron expression based on the provided execution date and time.
        /// </summary>
        /// <param name="executeAt">the date and time when the task should be executed</param>
        /// <returns>a string representing the cron expression for the task execution time</returns>
        private static string GetCronExpression(DateTime executeAt)
        {
            // Obtener la fecha actual
            var now = DateTime.Now;

            // Extraer solo la hora y minutos del valor proporcionado
            TimeSpan timeOfDay = executeAt.TimeOfDay;

            // Crear una nueva fecha combinando la fecha actual y la hora dada
            DateTime dateTimeExecute = new(now.Year, now.Month, now.Day, timeOfDay.Hours, timeOfDay.Minutes, timeOfDay.Seconds);

            // Si la fecha combinada es anterior a la fecha y hora actual, se ajusta al siguiente día
            if (now > dateTimeExecute)
            {
                dateTimeExecute = dateTimeExecute.AddDays(1); // Ajustar la fecha si ya pasó
            }

            // Extraer minutos y horas del nuevo valor
            int hours = dateTimeExecute.Hour;
            int minutes = dateTimeExecute.Minute;

            // Generar y devolver la expresión cron
            return $"{minutes} {hours} * * *";
        }

        /// <summary>
        /// Generates the cron expression of a check repeated every given number of minutes.
        /// </summary>
        /// <param name="intervalInMinutes">the interval in minutes (the form allows 0 to 120)</param>
        /// <returns>a cron expression that runs the check at least that often</returns>
        private static string GetIntervalCronExpression(int intervalInMinutes)
        {
            // A minute step takes 1 to 59: 0 runs every minute, and an hour or more steps the
            // hours, so a part of an hour is dropped (90 runs every hour).
            if (intervalInMinutes < 60)
                return $"*/{Math.Max(intervalInMinutes, 1)} * * * *";
            return $"0 */{intervalInMinutes / 60} * * *";
        }


        /// <summary>
        /// Executes a daily task.
        /// </summary>
        /// <param name="task">the task to be executed</param>
        /// <param name="taskName">the name of the task</param>
        /// <returns>a Task representing the execution of the daily task</returns>
        /// <exception cref="Exception">Thrown when the task fails to execute</exception>
        [AutomaticRetry(Attempts = 5, DelaysInSeconds = new[] { 60, 60, 60, 60, 60 })]
        [JobDisplayName("Daily Task - {1}")]
        [Queue("sierratask")]
        [DisableConcurrentExecution(timeoutInSeconds: 300)]
        public async Task ExecuteDailyTask(AppTask task, string taskName)
        {
            if (task.IsEnabled == 0)
            {
                return;
            }

            // Five retries 10 seconds apart, so at most six attempts per run. Each failed attempt
            // writes its own log row and status update.
            var retryPolicy = Policy
                .Handle<Exception>()
                .WaitAndRetryAsync(5, retryAttempt =>
                {
                    var delay = TimeSpan.FromSeconds(10);
                    _logger.LogWarning("Intento {retryAttempt} fallido en la tarea {taskName}, reintentando en {delay}...", retryAttempt, task.Name, delay.TotalSeconds);
                    return delay;
                });

            // The breaker is created again on every call, so its state never lasts beyond one run.
            // With one allowed failure, the first thrown attempt opens it and the remaining
            // retries fail with BrokenCircuitException.
            var circuitBreakerPolicy = Policy
                .Handle<Exception>()
                .CircuitBreakerAsync(exceptionsAllowedBeforeBreaking: 1, durationOfBreak: TimeSpan.FromMinutes(1), onBreak: (ex, timespan) =>
                {
                    _logger.LogWarning("Circuit-Breaker habilitado para la tarea {taskName} debido a una excepción. No se intentará la operación durante {timespan}.", task.Name, timespan);
                },
                onReset: () =>
                {
                    _logger.LogInformation("Circuit-Breaker restablecido para la tarea {taskName}.", task.Name);
                },
                onHalfOpen: () =>
                {
                    _logger.LogInformation("Circuit-Breaker en estado Half-Open para la tarea {taskName}.", task.Name);
                });

            try
            {
                await Policy.WrapAsync(circuitBreakerPolicy, retryPolicy).ExecuteAsync(async () =>
                {
                    var success = false;
                    int status = 0;
                    _logger.LogInformation("Ejecutando tarea diaria: {taskName} para la aplicación: {app}", task.Name, Path.GetFileNameWithoutExtension(task.Path));
                    string msg = "Error (190) ejecutando " + task.Name;

                    try
                    {
                        // When Path is null, nothing is started and success stays false, so the
                        // run is logged with code 190 and then retried.
                        if (task.Path != null)
                        {
                            if (StartProcess(task.Path, task.Arguments, Path.GetDirectoryName(task.Path)))
                            {
                                success = true;
                                status = 1;
                                msg = "La tarea " + task.Name + " se ha ejecutado correctamente.";
                            }
                            else
                            {
                                success = false;
                                status = 0;
                                msg = "Error (192) ejecutando la tarea " + task.Path;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        status = 0;
                        _logger.LogError(ex, "Error al ejecutar la tarea diaria. {taskName}", task.Name);
                        msg = "Error (194) ejecutando la tarea " + task.Path + " - " + ex.Message;
                    }

                    // Guardar el registro del estado de la tarea
                    await LogExecution(task.Id, task.Name, task.TaskType, status, msg);
                    await SaveExecuteAtdata(task, status);
                    if (!success)
                    {
                        // Throwing after the log and status writes is what triggers the Polly
                        // retry and then the Hangfire retry.
                        throw new Exception("Tarea " + task.Name + " - Fallo en ejecucion.");
                    }
                });
            }
            catch (Exception)
            {
                // The exception is rethrown so Hangfire records the failure and applies
                // AutomaticRetry.
                throw;
            }
        }

        /// <summary>
        /// Check if the application is running and execute it if not.
        /// </summary>
        /// <param name="task">the task to execute</param>
        /// <param name="taskName">the name of the task</param>
        /// <returns>a Task representing the execution of the application check</returns>
        [JobDisplayName("Application Check - {1}")]
        [Queue("sierratask")]
        [DisableConcurrentExecution(timeoutInSeconds: 300)]
        public async Task CheckApplication(AppTask task, string taskName)
        {
            // Omit tasks not enabled
            if (task.IsEnabled == 0)
            {
                return;
            }

            var retryPolicy = Policy
                .Handle<Exception>()
                .WaitAndRetryAsync(5, retryAttempt =>
                {
                    var delay = TimeSpan.FromSeconds(10); // Tiempo entre reintentos
                    _logger.LogWarning("Intento {retryAttempt} fallido en la tarea {taskName}, reintentando en {delay}...", retryAttempt, task.Name, delay.TotalSeconds);
                    return delay;
                });

            // With five allowed failures and at most six attempts in one execution, the breaker
            // can open only on the final attempt.
            var circuitBreakerPolicy = Policy
                .Handle<Exception>()
                .CircuitBreakerAsync(exceptionsAllowedBeforeBreaking: 5, durationOfBreak: TimeSpan.FromMinutes(1), onBreak: (ex, timespan) =>
                {
                    _logger.LogWarning("Circuit-Breaker habilitado para la tarea {taskName} debido a una excepción. No se intentará la operación durante {timespan}.", task.Name, timespan);
                },
                 onReset: () =>
                 {
                     _logger.LogInformation("Circuit-Breaker restablecido para la tarea {taskName}.", task.Name);
                 },
                 onHalfOpen: () =>
                 {
                     _logger.LogInformation("Circuit-Breaker en estado Half-Open para la tarea {taskName}.", task.Name);
                 });

            try
            {
                await Policy.WrapAsync(circuitBreakerPolicy, retryPolicy).ExecuteAsync(async () =>
                {
                    var now = DateTime.Now;
                    var currentTime = now.TimeOfDay;
                    string appName = Path.GetFileNameWithoutExtension(task.Path);
                    int status = 0;


                    string msg;

                    // Revisar si debemos omitir la verificacion debido a que estamos ejecutandola tarea dentro del tiempo de espera
                    try
                    {
                        if (task.SkipTime == 1)
                        {
                            if (task.SkipStartTime.HasValue && task.SkipEndTime.HasValue)
                            {
                                TimeSpan skipStartTime = task.SkipStartTime.Value.TimeOfDay;
                                TimeSpan skipEndTime = task.SkipEndTime.Value.TimeOfDay;

                                // The window is inclusive at both ends; one that ends before it
                                // starts, such as 22:00 to 02:00, crosses midnight.
                                if (skipStartTime <= skipEndTime
                                    ? currentTime >= skipStartTime && currentTime <= skipEndTime
                                    : currentTime >= skipStartTime || currentTime <= skipEndTime)
                                {
                                    _logger.LogInformation("Tarea {checkName} - Omitiendo verificación de la aplicación entre {start} y {end}. Hora actual: {time}", task.Name, skipStartTime, skipEndTime, currentTime);
                                    // A skipped check is logged with status 0, the same status as
                                    // a failure.
                                    await LogExecution(task.Id, task.Name, task.TaskType, status, "Omitiendo verificacion tarea " + task.Name);
                                    return;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Tarea {checkName} - Error al validar tiempos de espera.", task.Name);
                        throw;
                    }

                    // Verificar si la aplicación ya está corriendo
                    // A shortcut runs under its target's name, and a jar as the java process
                    // started for it.
                    string runningPath = Path.GetExtension(task.Path) == ".lnk" ? GetShortcutData(task.Path).TargetPath : task.Path;
                    if (string.Equals(Path.GetExtension(runningPath), ".jar", StringComparison.OrdinalIgnoreCase)
                        ? _jarProcesses.TryGetValue(runningPath, out var jarProcess) && !jarProcess.HasExited
                        : IsApplicationRunning(Path.GetFileNameWithoutExtension(runningPath)))
                        return;

                    _logger.LogInformation("Tarea {checkName} - La aplicación {appName} no se está ejecutando. Iniciando...", task.Name, appName);
                    bool success = false;

                    // Iniciar la aplicación si no está en ejecución
                    try
                    {
                        // A null path ends the check silently, with no log row.
                        if (task.Path == null)
                            return;
                        if (StartProcess(task.Path, task.Arguments, Path.GetDirectoryName(task.Path)))
                        {
                            status = 1;
                            msg = "La tarea " + task.Name + " se ha ejecutado correctamente.";
                            success = true;
                        }
                        else
                        {
                            status = 0;
                            msg = "Error (292) ejecutando la tarea " + task.Path;
                            success = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Tarea {checkName} - Error al iniciar la aplicación.", task.Name);
                        msg = "Error (294) ejecutando la tarea " + task.Path + " - " + ex.Message;
                        status = 0;
                        success = false;
                    }

                    // Guardar el registro del estado de la tarea
                    await LogExecution(task.Id, task.Name, task.TaskType, status, msg);
                    await SaveExecuteAtdata(task, status);
                    if (!success)
                    {
                        throw new Exception("Tarea " + task.Name + " - Fallo en ejecucion.");
                    }
                });
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Check the backend PDV.
        /// </summary>
        /// <param name="task">the task to be executed</param>
        /// <param name="taskName">the name of the task</param>
        /// <returns>a Task representing the execution of the BackendPdv check task</returns>
        [JobDisplayName("BackendPdv Check - {1}")]
        [Queue("sierratask")]
        [DisableConcurrentExecution(timeoutInSeconds: 300)]
        public async Task CheckBackendPdv(AppTask task, string taskName)
        {
            // A global switch turns off every backend check without removing the jobs.
            if (VarGlobals.BackendPdvCheck == false)
                return;

            // Omit tasks not enabled
            if (task.IsEnabled == 0)
                return;

            var retryPolicy = Policy
                .Handle<Exception>()
                .WaitAndRetryAsync(5, retryAttempt =>
                {
                    var delay = TimeSpan.FromSeconds(10); // Tiempo entre reintentos
                    _logger.LogWarning("Intento {retryAttempt} fallido en la tarea {taskName}, reintentando en {delay}...", retryAttempt, task.Name, delay.TotalSeconds);
                    return delay;
                });

            var circuitBreakerPolicy = Policy
                .Handle<Exception>()
                .CircuitBreakerAsync(exceptionsAllowedBeforeBreaking: 5, durationOfBreak: TimeSpan.FromMinutes(1), onBreak: (ex, timespan) =>
                {
                    _logger.LogWarning("Circuit-Breaker habilitado para la tarea {taskName} debido a una excepción. No se intentará la operación durante {timespan}.", task.Name, timespan);
                },
                 onReset: () =>
                 {
                     _logger.LogInformation("Circuit-Breaker restablecido para la tarea {taskName}.", task.Name);
                 },
                 onHalfOpen: () =>
                 {
                     _logger.LogInformation("Circuit-Breaker en estado Half-Open para la tarea {taskName}.", task.Name);
                 });

            try
            {
                await Policy.WrapAsync(circuitBreakerPolicy, retryPolicy).ExecuteAsync(async () =>
                {
                    bool success = false;
                    int status = 0;
                    string msg;
                    try
                    {
                        // Arguments holds host[:port]; the scheme and API path are added here.
                        if (task.Arguments != null && task.Arguments != "")
                        {
                            var apiUrl = "http://" + task.Arguments + "/api/parametrosGenerales/serverState";
                            // No cancellation token is passed, so a hung call is limited only by
                            // the shared HttpClient's default timeout.
                            var response = await HttpClient.GetAsync(apiUrl);
                            if (response.IsSuccessStatusCode)
                            {
                                success = true;
                                status = 1;
                                msg = "La tarea " + task.Name + " se ha ejecutado correctamente.";
                            }
                            else
                            {
                                success = false;
                                msg = $"Error (382) al llamar al API - {task.Name}: {response.StatusCode}";
                                _logger.LogWarning("Error (382) al llamar al API - {taskName}: {statusCode}", task.Name, response.StatusCode);
                            }
                        }
                        else
                        {
                            // An empty argument is counted as success, so it is not retried, even
                            // though the message reports an error.
                            success = true;
                            msg = "Error (386) al llamar al API - " + task.Name + ": argumento invalido: " + task.Arguments;
                            _logger.LogWarning("Error (386) al llamar al API - {taskName}: argumento invalido: {taskArguments}", task.Name, task.Arguments);
                            _backendPdv = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        msg = "Error (388) al al llamar al API - Tarea " + task.Name + " - " + ex.Message;
                        _logger.LogError(ex, "Error (388) al al llamar al API - Tarea {taskName} - {error}", task.Name, ex.Message);
                        _backendPdv = false;
                    }

                    // Only the first result after a failure or an invalid argument is logged.
                    // Consecutive successes write no log row, and this flag is shared by every
                    // backend task on this instance.
                    if (_backendPdv == false)
                    {
                        _backendPdv = true;
                        await LogExecution(task.Id, task.Name ?? "", task.TaskType, status, msg);
                    }
                    await SaveExecuteAtdata(task, status);
                    if (!success)
                    {
                        throw new Exception("Tarea " + task.Name + " - Fallo en ejecucion.");
                    }
                });
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Starts a process with the specified file path, arguments, and working directory.
        /// </summary>
        /// <param name="filePath">  filePath - the path of the file to start</param>
        /// <param name="arguments"> arguments - the arguments to pass to the file</param>
        /// <param name="workingDirectory">  workingDirectory - the working directory for the process</param>
        /// <returns>true if the process was started, false otherwise</returns>
        private bool StartProcess(string filePath, string? arguments, string? workingDirectory)
        {
            // For a .lnk path this checks the shortcut file, not its target.
            if (!System.IO.File.Exists(filePath))
            {
                _logger.LogError("Error al iniciar el proceso, No se encuentra el archivo {filePath}.", filePath);
                return false;
            }

            if (Path.GetExtension(filePath) == ".lnk")
            {
                // The target and working directory from the shortcut replace the given ones, but
                // the shortcut's own arguments are not read; the task's Arguments are used.
                IWshShortcut shortcut = GetShortcutData(filePath);
                filePath = shortcut.TargetPath;
                workingDirectory = shortcut.WorkingDirectory;
            }

            ProcessStartInfo processStartInfo = new()
            {
                FileName = filePath,
                WorkingDirectory = workingDirectory,
                Arguments = arguments,
                UseShellExecute = true,
                Verb = "runas", // "runas" solicita privilegios de administrador
                WindowStyle = ProcessWindowStyle.Minimized, // Minimiza la ventana del programa
            };

            try
            {
                // Verificar si el archivo es un .jar
                if (Path.GetExtension(filePath).Equals(".jar", StringComparison.OrdinalIgnoreCase))
                {
                    // For a .jar the prepared start info, including task Arguments and elevation,
                    // is not used; java -jar runs without arguments.
                    if (ExecuteJarFile(filePath))
                        return true;
                }
                else
                {
                    Process.Start(processStartInfo);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error al iniciar el proceso {filePath}.", filePath);
            }

            return false;
        }



        /// <summary>
        /// Checks if an application is running by its name.
        /// </summary>
        /// <param name="appName">- the name of the application to check</param>
        /// <returns>
        ///  True if the application is running, false otherwise
        /// </returns>
        private static bool IsApplicationRunning(string appName)
        {
            // The extension is stripped again, so either a name or a file name can be passed.
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appName)).Length != 0;
        }

        /// <summary>
        /// Logs the execution of a task with the given parameters.
        /// </summary>
        /// <param name="id">the id of the task</param>
        /// <param name="name">the name of the task</param>
        /// <param name="type">the type of the task</param>
        /// <param name="status">the execution status of the task</param>
        /// <param name="result">the result of the task execution</param>
        private async Task LogExecution(int id, string name, int type, int status, string result)
        {
            try
            {
                using var scope = _serviceProvider.CreateScope();
                var context = scope.ServiceProvider.GetRequiredService<AppDbContext>();

                // ExecutionTime is UTC, while skip windows and cron times use local time.
                var log = new TaskLog
                {
                    TaskId = id,
                    TaskName = name ?? "Unknown",
                    TaskType = type,
                    ExecutionTime = DateTime.UtcNow,
                    ExecutionStatus = status,
                    Result = result
                };

                context.TaskLogs.Add(log);
                await context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error (519) al salvar bitacora de ejecucion de tarea {taskName}.", name);
            }
        }

        /// <summary>
        /// Saves the execution data of a task.
        /// </summary>
        /// <param name="task">the task for which to save the execution data</param>
        /// <param name="sta">the status of the task execution</param>
        public async Task SaveExecuteAtdata(AppTask task, int sta)
        {
            try
            {
                using var scope = _serviceProvider.CreateScope();
                var context = scope.ServiceProvider.GetRequiredService<AppDbContext>();

                // These fields are set on the passed object before the save, so they change in
                // memory even when the save fails.
                task.LastExecutedAt = DateTime.UtcNow;
                task.LastExecutedStatus = sta;

                // Only the two execution columns are written, so edits made to the row since the
                // job took its copy of the task are kept.
                context.AppTasks.Attach(task);
                context.Entry(task).Property(t => t.LastExecutedAt).IsModified = true;
                context.Entry(task).Property(t => t.LastExecutedStatus).IsModified = true;
                await context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error (534) al salvar tiempo de ejecucion de tarea {taskName}.", task.Name);
            }
        }


        /// <summary>
        /// Retrieves the shortcut data from a .lnk file.
        /// </summary>
        /// <param name="rutaAccesoDirecto">Path to the shortcut (.lnk) file</param>
        /// <returns>Shortcut data as IWshShortcut</returns>
        private IWshShortcut GetShortcutData(string rutaAccesoDirecto)
        {
            // The WSH COM object is never released.
            WshShell shell = new WshShell();

            return (IWshShortcut)shell.CreateShortcut(rutaAccesoDirecto);
        }

        /// <summary>
        /// Executes a JAR file using the specified file path.
        /// </summary>
        /// <param name="rutaJar">file path</param>
        /// <returns>true if the process was started, false otherwise</returns>
        private bool ExecuteJarFile(string rutaJar)
        {
            try
            {
                // Configurar el proceso
                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = "java", // Asegúrate de que "java" esté en el PATH
                    Arguments = $"-jar \"{rutaJar}\"", // Usar -jar para ejecutar el archivo .jar
                    WorkingDirectory = Path.GetDirectoryName(rutaJar), // Directorio del archivo
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                // java must be on the PATH. A missing runtime throws and gives false, but a jar
                // that exits right after starting still gives true.
                _jarProcesses[rutaJar] = Process.Start(processStartInfo);
                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

    }
}
