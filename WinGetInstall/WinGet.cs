/*
 * Runs the winget command-line tool as a hidden child process to read its version, install a
 * package or uninstall one, and turns the result into an AppState on the InstallableApp. Install
 * and uninstall share one pattern. They start the process with redirected streams, read stdout on
 * a pool thread while logging lines and replying "Y" to the agreement prompt, and race the Exited
 * event against the configured timeout. A timeout kills the process and yields -1; otherwise the
 * exit code goes through GetState or GetUninstallState.
 */
using Elretra.Tools.Helpers;
using Prism.Events;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using WinGetInstall.Properties;

namespace WinGetInstall
{
    public class WinGet
    {
        private readonly IEventAggregator eventAggregator;
        private readonly LlTraceSource ts;
        /// <summary>
        /// Read from the TimeoutSeconds app setting once per instance and used by install and
        /// uninstall; the version check uses its own fixed 5000 ms instead.
        /// </summary>
        private readonly TimeSpan timeout = TimeSpan.FromSeconds(Convert.ToDouble(ConfigurationManager.AppSettings["TimeoutSeconds"]));

        public WinGet(IEventAggregator eventAggregator, LlTraceSource Ts)
        {
            this.eventAggregator = eventAggregator;
            ts = Ts;
        }

        /// <summary>
        /// Logger-only constructor, used by the no-window path in App; eventAggregator stays null
        /// with it.
        /// </summary>
        public WinGet(LlTraceSource Ts)
        {
            ts = Ts;
        }

        #region GetWinGetVersion
        /// <summary>
        /// Returns the first line winget prints for --version with leading 'v' characters removed.
        /// It returns "unknown" if the process fails to start, prints nothing, or does not exit
        /// within 5 seconds.
        /// </summary>
        public async Task<string> GetWinGetVersionAsync()
        {
            string version = "unknown";
            var psi = new ProcessStartInfo
            {
                FileName = "winget",
                Arguments = "--version",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = new Process { StartInfo = psi })
            {
                try
                {
                    var tcs = new TaskCompletionSource<string>();
                    // Exited is raised only with EnableRaisingEvents on; the handler then hands
                    // the output line to tcs.
                    process.EnableRaisingEvents = true;
                    process.Exited += (s, e) =>
                    {
                        try
                        {
                            // Read remaining output for newline
                            string remainingOutput = process.StandardOutput.ReadLine();
                            tcs.TrySetResult(remainingOutput);
                        }
                        catch (Exception ex)
                        {
                            tcs.TrySetException(ex);
                        }
                    };

                    process.Start();

                    // Wait for either the exit event or a timeout
                    var completedTask = await Task.WhenAny(tcs.Task, Task.Delay(5000));

                    if (completedTask == tcs.Task)
                    {
                        // Process exited gracefully
                        string output = await tcs.Task;
                        // TrimStart('v') strips every leading 'v', not just one.
                        if (!string.IsNullOrEmpty(output))
                            version = output.TrimStart('v');
                    }
                    else
                    {
                        // Timeout occurred
                        try
                        {
                            // Kill throws if the process ended in between; that error is ignored,
                            // and only the timeout is logged.
                            process.Kill();
                        }
                        catch { }
                        ts.TraceInformation("The operation timed out.");
                    }
                }
                catch (Exception e)
                {
                    ts.TraceInformation($"Error getting winget version: {e.Message}");
                }
            }
            return version;
        }
        #endregion GetWinGetVersion

        #region Install
        /// <summary>
        /// Run winget install command.
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public async Task<int> InstallAsync(InstallableApp app)
        {
            // Set before the process starts; the output reader may overwrite it, and the check
            // after the run replaces it only if it is still Installing.
            app.State = AppState.Installing;
            // run process to start winget install
            var psi = new ProcessStartInfo
            {
                FileName = "winget",
                Arguments = $"install \"{app.Id?.Replace("\"", "")}\"",
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            // The Id has its double quotes removed before being quoted into the arguments, so it
            // stays a single argument; a null Id gives an empty quoted argument.
            using (var process = new Process { StartInfo = psi, EnableRaisingEvents = true })
            {
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    // TaskCompletionSource to detect process exit
                    var tcs = new TaskCompletionSource<bool>();
                    // Completes tcs when winget exits; the timeout races against this event, not
                    // against the end of output.
                    process.Exited += (s, e) => tcs.TrySetResult(true);

                    try
                    {
                        process.Start();

                        // Read output asynchronously
                        var readOutputTask = Task.Run(() =>
                        {
                            // Runs on a pool thread until stdout closes, so State can change off
                            // the UI thread.
                            string line;

                            while ((line = process.StandardOutput.ReadLine()) != null)
                            {
                                // Skips blank and one-character lines, and lines that end in a
                                // one- or two-digit percentage after a word boundary. For example,
                                // "  45%" and "  5%" are not logged, while "100%" and "0%" are,
                                // because [1-9] excludes 0 and \d{2} needs exactly two digits
                                // before the %.
                                if (line.Trim().Length > 1 && Regex.IsMatch(line, @"^(?!.*\b(?:[1-9]|\d{2})%$).*"))
                                    ts.TraceInformation(line);
                                // Each marker is checked against both the current-culture resource
                                // text and the English text, so a line matches in either language.
                                // The already-installed text may appear anywhere in the line; the
                                // other two must start it.
                                if (line.Contains(Resources.WinGet_AlreadyInstalled) || line.Contains(Resources.ResourceManager.GetString("WinGet_AlreadyInstalled", CultureInfo.GetCultureInfo("en"))))
                                    app.State = AppState.AlreadyInstalled;
                                else if (line.StartsWith(Resources.WinGet_NotFound) || line.StartsWith(Resources.ResourceManager.GetString("WinGet_NotFound", CultureInfo.GetCultureInfo("en"))))
                                    app.State = AppState.NotAvailable;
                                else if (line.StartsWith(Resources.WinGet_DoYouAgree) || line.StartsWith(Resources.ResourceManager.GetString("WinGet_DoYouAgree", CultureInfo.GetCultureInfo("en"))))
                                {
                                    // Flush pushes the Y through the redirected stdin right away
                                    // rather than leaving it buffered.
                                    StreamWriter sw = process.StandardInput;
                                    sw.WriteLine("Y");
                                    sw.Flush();
                                }
                            }
                        });

                        // Timeout task
                        var timeoutTask = Task.Delay(timeout, cancellationTokenSource.Token);

                        // Wait until either process exit or timeout
                        var completedTask = await Task.WhenAny(tcs.Task, timeoutTask);
                        // On timeout the reader task is not awaited and the exit code is not read;
                        // the caller gets -1, the same value GetState maps to Failed.
                        if (completedTask == timeoutTask)
                        {
                            try
                            {
                                process.Kill();
                            }
                            catch { }
                            app.State = AppState.Failed;
                            ts.TraceInformation("Install operation timed out.");
                            return -1;
                        }

                        // Ensure output reading ends
                        await readOutputTask;

                        // readOutputTask is awaited first so every line has been seen; a state set
                        // from output, such as AlreadyInstalled or NotAvailable, then wins over
                        // the exit-code mapping.
                        if (app.State == AppState.Installing)
                            app.State = GetState(process.ExitCode);
                    }
                    catch (Exception e)
                    {
                        // Covers a failed Start, for example when winget cannot be found, and any
                        // exception from the reader task that the await surfaces.
                        app.State = AppState.Failed;
                        ts.TraceInformation($"Installation error: {e.Message}");
                        return -1;
                    }
                    // For a completed run the raw winget exit code is returned, whichever State
                    // was chosen above.
                    return process.ExitCode;
                }
            }
        }
        #endregion Install

        #region Uninstall
        /// <summary>
        /// Run winget uninstall command
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public async Task<int> UninstallAsync(InstallableApp app)
        {
            app.State = AppState.Uninstalling;
            var psi = new ProcessStartInfo
            {
                FileName = "winget",
                Arguments = $"uninstall \"{app.Id?.Replace("\"", "")}\"",
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = new Process { StartInfo = psi, EnableRaisingEvents = true })
            {
                using (var cancellationTokenSource = new CancellationTokenSource())
                {
                    // TaskCompletionSource to detect process exit
                    var tcs = new TaskCompletionSource<bool>();
                    process.Exited += (s, e) => tcs.TrySetResult(true);

                    try
                    {
                        process.Start();

                        // Read output asynchronously
                        var readOutputTask = Task.Run(() =>
                        {
                            string line;

                            while ((line = process.StandardOutput.ReadLine()) != null)
                            {
                                // Unlike install, every line with two or more characters after
                                // trimming is logged, progress percentages included.
                                if (line.Trim().Length > 1)
                                    ts.TraceInformation(line);
                                // Only the agreement prompt is looked for here; no output line
                                // sets State.
                                if (line.StartsWith(Resources.WinGet_DoYouAgree) || line.StartsWith(Resources.ResourceManager.GetString("WinGet_DoYouAgree", CultureInfo.GetCultureInfo("en"))))
                                {
                                    StreamWriter sw = process.StandardInput;
                                    sw.WriteLine("Y");
                                    sw.Flush();
                                }
                            }
                        });

                        // Timeout task
                        var timeoutTask = Task.Delay(timeout, cancellationTokenSource.Token);

                        // Wait until either process exit or timeout
                        var completedTask = await Task.WhenAny(tcs.Task, timeoutTask);
                        // Same timeout handling as install: kill the process, set Failed and
                        // return -1 without waiting for the reader.
                        if (completedTask == timeoutTask)
                        {
                            try
                            {
                                process.Kill();
                            }
                            catch { }
                            app.State = AppState.Failed;
                            ts.TraceInformation("Uninstall operation timed out.");
                            return -1;
                        }
                        // Ensure output reading ends
                        else
                            await readOutputTask;
                    }
                    catch (Exception e)
                    {
                        app.State = AppState.Failed;
                        ts.TraceInformation($"Uninstall error: {e.Message}");
                        return -1;
                    }
                    // Reached only after a completed run, where the exit code alone decides the
                    // state.
                    app.State = GetUninstallState(process.ExitCode);
                    return process.ExitCode;
                }
            }
        }
        #endregion Uninstall

        #region Get State
        /// <summary>
        /// Gets user-friendly state string from error code.
        /// </summary>
        /// <param name="exitCode"></param>
        /// <returns></returns>
        public AppState GetState(int exitCode)
        {
            // see https://github.com/microsoft/winget-cli/blob/master/doc/windows/package-manager/winget/returnCodes.md
            switch (exitCode)
            {
                case 0: // windows return codes
                    return AppState.Finished;
                case -1978335212: // Windows Package Manager return codes
                    return AppState.NotAvailable;
                case -1978335189:
                    return AppState.AlreadyInstalled;
                case -2147012889:
                case -2143309803:
                    return AppState.NoInternet;
                // -1 is also what InstallAsync and UninstallAsync return on timeout or error, and
                // it maps to the same Failed state they set there.
                case -1:
                    return AppState.Failed;
                // Any exit code not listed, negative or positive, becomes Unknown.
                default:
                    return AppState.Unknown;
            }
        }

        public AppState GetUninstallState(int exitCode)
        {
            // The code that GetState maps to NotAvailable counts as finished here, just like 0.
            // For example, -1978335212 gives UninstallFinished here but NotAvailable from
            // GetState. Every other code falls through to GetState.
            if (exitCode == -1978335212 || exitCode == 0)
                return AppState.UninstallFinished;
            else
                return GetState(exitCode);
        }
        #endregion Get State
    }
}
