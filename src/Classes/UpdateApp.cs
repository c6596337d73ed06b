/*
 * Checks a remote files API for a newer build of the running program and, when one is found,
 * downloads its installer and runs it silently with elevation. CheckUpdate builds the query with
 * BuildFilesUrl, reads a JSON list of FileData, compares versions, checks the installer name and
 * the https scheme, then calls DownloadFileV2Async and StartProcess in that order. Marker files
 * named "noupdate" or "alwaysupdate" in the data directory skip the check or let a manual run
 * force a reinstall. UpdateApiUrl must be set before the constructor runs, because the constructor
 * copies it into the shared client's User-Agent, and before CheckUpdate builds its query.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.Versioning;
using PriroLio.Services;
using Newtonsoft.Json;
using Serilog;

namespace PriroLio.Classes
{
    internal class UpdateApp
    {
        //? control de aplicaciones updater
        public static int SystemApp = 30;

        // Usar HttpClient como campo estático para reutilización
        private static readonly HttpClient HttpClient = new();

        /// <summary>
        /// Base address of the files API; if it is null, BuildFilesUrl throws on TrimEnd and
        /// CheckUpdate only logs that error.
        /// </summary>
        public static string? UpdateApiUrl;

        public UpdateApp()
        {
            var frameworkName = "N/A";
            var assembly = Assembly.GetExecutingAssembly();
            var targetFrameworkAttribute = assembly.GetCustomAttribute<TargetFrameworkAttribute>();
            // A FrameworkName such as ".NETCoreApp,Version=v8.0" yields "v8.0"; without the
            // attribute or an '=' the header value stays "N/A".
            if (targetFrameworkAttribute != null && targetFrameworkAttribute.FrameworkName.Contains('='))
            {
                frameworkName = targetFrameworkAttribute.FrameworkName.Split('=')[1];
            }

            HttpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(".NET", frameworkName));
            HttpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(assembly.GetName().Name, FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion));
            // The one-argument ProductInfoHeaderValue is a header comment, which must be wrapped
            // in parentheses; a null UpdateApiUrl produces "(+)".
            HttpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("(+" + UpdateApiUrl + ")"));
        }

        /// <summary>
        /// Being async void, callers cannot await it or see its errors; every exception is caught
        /// below and only logged, so a failure at any step simply leaves the program un-updated.
        /// </summary>
        public async void CheckUpdate(bool autorun = true)
        {
            try
            {
                // A file named exactly "noupdate" or "noupdate" with any extension turns the check
                // off.
                if (Directory.EnumerateFiles(VarGlobals.DataDirectory, "noupdate").Concat(Directory.EnumerateFiles(VarGlobals.DataDirectory, "noupdate.*")).Any())
                {
                    Log.Information("Omitiendo Revision de actualizaciones...");
                    return;
                }

                Log.Information("Revisando si hay actualizaciones...");

                var filesData = new List<FileData>();
                // Becomes true only when the API answers with a success status, so an error
                // response is logged and then stops the check.
                var res = false;

                // Obtener versión local
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Environment.ProcessPath!);
                string? version = myFileVersionInfo.FileVersion;
                string queryUrl = BuildFilesUrl(
                    baseUrl: UpdateApiUrl!,
                    systemApp: SystemApp.ToString(),
                    version: version,
                    client: VarGlobals.Client,
                    site: VarGlobals.Site,
                    clientName: VarGlobals.ClientName);

                HttpResponseMessage responseMessage = await HttpClient.GetAsync(queryUrl);

                string? strMessage;
                if (responseMessage.IsSuccessStatusCode)
                {
                    // A JSON body of "null" deserializes to null, which the count check further
                    // down treats as "no update".
                    filesData = JsonConvert.DeserializeObject<List<FileData>>(await responseMessage.Content.ReadAsStringAsync());
                    strMessage = JsonConvert.SerializeObject(filesData, Formatting.Indented);
                    res = true;
                }
                else
                {
                    strMessage = $"Error (382) al llamar al API - {responseMessage.StatusCode}";
                }


                if (strMessage != null) Log.Debug("{msg}", strMessage);

                if (!res) return;

                if (filesData == null || filesData.Count <= 0) return;
                // Only the first entry returned by the server is considered.
                var fileRemoto = filesData[0];

                if (fileRemoto.Version == null) return;

                if (fileRemoto.Enabled != 1)
                {
                    Log.Information("Version Remota se encuentra deshabilidata");
                    return;
                }

                // Obtener la versión remota y local
                if (Environment.ProcessPath == null) return;

                var versionLocal = myFileVersionInfo.FilePrivatePart;
                var partsVersion = fileRemoto.Version.Split('.');
                var versionRemota = int.Parse(partsVersion[partsVersion.Length - 1]);
                Log.Information("Version Local:  {version}", version);
                Log.Information("Version Remota: {version}", fileRemoto.Version);

                bool alwaysVersion = Directory.EnumerateFiles(VarGlobals.DataDirectory, "alwaysupdate").Concat(Directory.EnumerateFiles(VarGlobals.DataDirectory, "alwaysupdate.*")).Any();

                // The force prompt is offered only on manual runs; an automatic run never asks.
                if (autorun) alwaysVersion = false;

                // An equal or lower remote number stops here, unless a manual run with an
                // alwaysupdate marker asks the user and the user confirms.
                if (versionRemota <= versionLocal)
                {
                    if (alwaysVersion)
                    {
                        var dialogResult = MessageBox.Show("Ya estás ejecutando la última versión: " + fileRemoto.Version + ". ¿Deseas forzar la actualización?", "Confirmación", MessageBoxButtons.YesNo);
                        if (dialogResult != DialogResult.Yes)
                        {
                            Log.Information("Usuario selecciono la opcion No, Cancelando la actualización...");
                            return;
                        }
                    }
                    else
                    {
                        Log.Information("Ya estás ejecutando la última versión: {version}, abortando la actualización", fileRemoto.Version);
                        return;
                    }
                }

                Log.Information("Version mas actualizada encontrada en servidor remoto, version: {version}", fileRemoto.Version);
                Log.Information("Descargando archivo desde servidor remoto, {fileName}", fileRemoto.FileName);

                Directory.CreateDirectory(Path.Combine(VarGlobals.ParentDirectory, "installer"));
                // With no name from the server, the remote number names the file, e.g. 47 becomes
                // "47.exe".
                fileRemoto.FileName ??= versionRemota + ".exe";
                // GetFileName keeps only the last path part, so a server name such as
                // "sub/setup.exe" is saved as "setup.exe" inside the installer folder.
                string installerFileName = Path.GetFileName(fileRemoto.FileName);
                if (string.IsNullOrWhiteSpace(installerFileName)
                    || installerFileName == "."
                    || installerFileName == ".."
                    || installerFileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    Log.Error("Nombre de archivo de actualizacion no valido: {fileName}", fileRemoto.FileName);
                    return;
                }
                string installerDirectory = Path.GetFullPath(Path.Combine(VarGlobals.ParentDirectory, "installer"));
                string downloadedFilePath = Path.GetFullPath(Path.Combine(installerDirectory, installerFileName));
                // The resolved path must sit directly inside the installer folder; the comparison
                // ignores case and any trailing separator.
                if (!string.Equals(Path.GetDirectoryName(downloadedFilePath), installerDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                {
                    Log.Error("Nombre de archivo de actualizacion no valido: {fileName}", fileRemoto.FileName);
                    return;
                }
                if (fileRemoto.Url == null) return;
                // The installer runs silently, so both the answer that names it and its download
                // must come over https.
                if (!Uri.TryCreate(fileRemoto.Url, UriKind.Absolute, out Uri downloadUri) || downloadUri.Scheme != Uri.UriSchemeHttps
                    || new Uri(queryUrl).Scheme != Uri.UriSchemeHttps)
                {
                    Log.Error("Direccion de actualizacion no segura: {url}", fileRemoto.Url);
                    return;
                }

                // A failed download throws from EnsureSuccessStatusCode into the catch, so the
                // installer is never started after a failed download.
                await DownloadFileV2Async(fileRemoto.Url, downloadedFilePath);

                // "/FORCECLOSEAPPLICATIONS" contains "CLOSE", which makes StartProcess flush and
                // close the log before launching.
                StartProcess(downloadedFilePath, "/VERYSILENT /SUPPRESSMSGBOXES /FORCECLOSEAPPLICATIONS /NORESTART");

                Log.Information("Finalizando actualizacion a version {version}", fileRemoto.Version);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error al revisar version - {exMessage}", e.Message);
                return;
            }
        }

        private static string BuildFilesUrl(
            string baseUrl,
            string systemApp,
            string? version,
            int? client,
            int? site,
            string? clientName)
        {
            var segments = new List<string> { "files", systemApp };

            if (!string.IsNullOrWhiteSpace(version) && client.HasValue && site.HasValue)
            {
                segments.Add(version);
                segments.Add(client.Value.ToString());
                segments.Add(site.Value.ToString());
            }

            var path = string.Join(
                "/",
                segments.Select(Uri.EscapeDataString));

            var builder = new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), path);
            if (string.IsNullOrWhiteSpace(clientName))
            {
                return builder.ToString();
            }

            var uriBuilder = new UriBuilder(builder)
            {
                Query = "clientName=" + Uri.EscapeDataString(clientName)
            };

            return uriBuilder.Uri.ToString();
        }

        /// <summary>
        /// Buffers the whole response in memory before writing it, unlike DownloadFileV2Async,
        /// which streams it.
        /// </summary>
        private static async Task DownloadFileAsync(string fileUrl, string destinationPath)
        {
            using var client = new HttpClient();
            var response = await client.GetAsync(fileUrl);
            response.EnsureSuccessStatusCode();

            var fileBytes = await response.Content.ReadAsByteArrayAsync();
            await File.WriteAllBytesAsync(destinationPath, fileBytes);
            Log.Information("Archivo descargado y guardado en {destinationPath}, {size} Kb", destinationPath, (fileBytes.Length / 1024d).ToString("N2"));
        }

        private static async Task DownloadFileV2Async(string fileUrl, string destinationPath)
        {
            using HttpClient client = new HttpClient();
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed
            // straight to disk instead of being held in memory.
            var response = await client.GetAsync(fileUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            using var stream = await response.Content.ReadAsStreamAsync();
            // FileMode.Create overwrites any installer already at this path, and FileShare.None
            // keeps it locked until the copy finishes.
            using var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);
            await stream.CopyToAsync(fileStream);

            // After the copy, the length is the number of bytes written: 2,097,152 bytes logs as
            // 2,048.00, formatted for the current culture.
            Log.Information("Archivo descargado y guardado en {destinationPath}, {size} Kb", destinationPath, (fileStream.Length / 1024d).ToString("N2"));
        }


        /// <summary>
        /// Returns true once the installer has been launched, and false if the file is missing or
        /// the launch throws.
        /// </summary>
        private bool StartProcess(string filePath, string arguments)
        {
            // Verificar si el archivo existe antes de intentar iniciar el proceso
            if (!File.Exists(filePath))
            {
                Log.Error("Error al iniciar el proceso, No se encuentra el archivo de actualizacion {filePath}.", filePath);
                return false;
            }

            // Crear una instancia de StartInfo
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = filePath,
                WorkingDirectory = Path.GetDirectoryName(filePath),
                Arguments = arguments,
                // Verb and WindowStyle apply only through the shell.
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Minimized
            };

            try
            {
                Log.Information("Ejecutando el archivo de actualizacion: {filePath}", filePath);
                // Serilog's CloseAndFlush swaps the global logger for a silent one, so once it
                // runs, the error log in the catch below and CheckUpdate's final message are not
                // written.
                if (arguments != null && arguments.Contains("CLOSE"))
                {
                    Log.Information("Se cerrara el proceso actual");
                    // Splits the build data on '|' and uses its first two parts; with fewer parts
                    // the index throws, and the catch skips the launch.
                    Log.Information("////===-===-=== Finalizando {AppName} v{Version} {BuildDate} ===-===-===\\\\\\\\",
                        VarGlobals.AppName
                        , new BuildVersion().GetBuildVersionData().Split('|')[0]
                        , new BuildVersion().GetBuildVersionData().Split('|')[1]);
                    Log.CloseAndFlush();
                }
                // The "runas" verb asks for elevation; if the user declines, Process.Start throws,
                // and this method logs the error and returns false.
                Process.Start(startInfo);
                return true;
            }
            catch (Exception ex)
            {
                // Manejar errores al iniciar el proceso
                Log.Error(ex, "Error al iniciar el proceso de actualizacion {filePath}.", filePath);
            }
            return false;
        }
    }
}
