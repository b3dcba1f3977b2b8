/*
 * Runs the external command-line renderer CausticsGeneratorCmd.exe once per animation frame and
 * turns its console output into events for the UI. BeginRenderFrame builds the command line from
 * the shared CausticsParameters and starts a worker thread that launches the process, registers it
 * in renderProcesses and waits for it to exit. Each stdout line is marshalled to the UI thread,
 * matched to its frame and parsed for progress, saved file names, serial prompts and errors.
 * CancelRendering and Dispose kill processes found in the same list, which is guarded by locking
 * on the list itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Windows;
using System.Threading;
using System.Globalization;

namespace CausticsGeneratorGUI.CausticsGenerator
{
    public class Renderer
    {
        public delegate void RenderBegunHandler(AnimationFrame frame);
        public event RenderBegunHandler RenderBegun;
        /// <summary>
        /// Each On... helper checks the event for subscribers, so raising it with none attached
        /// does nothing.
        /// </summary>
        private void OnRenderBegun(AnimationFrame frame)
        {
            if (RenderBegun != null)
                RenderBegun(frame);
        }
        public delegate void RenderCompletedHandler(AnimationFrame frame);
        public event RenderCompletedHandler RenderCompleted;
        private void OnRenderComplete(AnimationFrame frame)
        {
            if (RenderCompleted != null)
                RenderCompleted(frame);
        }
        public delegate void RenderProgressHandler(AnimationFrame frame, float percent);
        public event RenderProgressHandler RenderProgress;
        private void OnRenderProgress(AnimationFrame frame, float percent)
        {
            if (RenderProgress != null)
                RenderProgress(frame, percent);
        }
        /// <summary>
        /// Set true when a progress line shows the renderer got past its serial check, and false
        /// again when it prompts for one; BeginRenderFrame reads it to decide whether later
        /// launches redirect stdin.
        /// </summary>
        public bool HasValidSerial = false;
        /// <summary>
        /// Pairs a running child process with the frame it renders, so output lines and cancel
        /// requests can be matched back to a frame.
        /// </summary>
        private class RenderProcess
        {
            public Process Process = null;
            public AnimationFrame Frame = new AnimationFrame();
        }
        /// <summary>
        /// Raised with the process that asked, so the handler can answer it through
        /// SendSerialNumber.
        /// </summary>
        public delegate void AskForSerialHandler(object sender, Process process);
        public event AskForSerialHandler AskForSerial;
        private void OnAskForSerial(Process process)
        {
            if (AskForSerial != null)
                AskForSerial(this, process);
        }
        public delegate void InvalidSerialHandler(object sender);
        public event InvalidSerialHandler InvalidSerial;
        private void OnInvalidSerial()
        {
            if (InvalidSerial != null)
                InvalidSerial(this);
        }
        public delegate void ErrorHandler(object sender, Process process, string message);
        public event ErrorHandler Error;
        private void OnError(Process process, string message)
        {
            if (Error != null)
                Error(this, process, message);
        }
        /// <summary>
        /// Incremented on the worker thread when a render starts, and decremented on the UI thread
        /// together with RenderCompleted, or directly on the worker if the launch throws.
        /// </summary>
        public int RenderThreadsInProgressCount = 0;
        public CausticsParameters Parameters => parameters;

        private CausticsParameters parameters = new CausticsParameters();
        private List<RenderProcess> renderProcesses = new List<RenderProcess>();

        /// <summary>
        /// Process raises this on a thread-pool thread; all frame updates and events are pushed to
        /// the UI thread instead.
        /// </summary>
        private void RenderProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            SystemAbstraction.RunOnUiThread((object _sender, EventArgs _e) => { RenderProcess_OutputDataReceived_UI(sender, e); });
        }
        /// <summary>
        /// Looks up the frame by the sending process under the lock, because worker threads add and
        /// remove entries concurrently.
        /// </summary>
        private void RenderProcess_OutputDataReceived_UI(object sender, DataReceivedEventArgs e)
        {
            RenderProcess renderProcess = null;
            lock (renderProcesses)
            {
                Process proc = sender as Process;
                foreach (RenderProcess rp in renderProcesses)
                    if (rp.Process == proc)
                    {
                        renderProcess = rp;
                        break;
                    }
            }
            // Output from a process no longer in the list, for example one already removed after
            // exit, is dropped.
            if (renderProcess == null)
                return;
            // A null line marks the end of the output stream, so the frame stops counting as
            // rendering.
            if ((e == null) || (e.Data == null) || (e.Data.Length == 0))
            {
                renderProcess.Frame.IsRendering = false;
            }
            else
            {
                // The checks below are independent, so one line can match several of them.
                // Example: "Progress: 42.5%" gives the text " 42.5" between the colon and the
                // percent sign; NumberStyles.Number allows the leading space, so percent becomes
                // 42.5, or stays 0 if parsing fails.
                if (e.Data.Contains("Progress:"))
                {
                    HasValidSerial = true;
                    int pos1 = e.Data.IndexOf("Progress:") + "Progress:".Length;
                    int pos2 = e.Data.IndexOf("%");
                    String percentStr = e.Data.Substring(pos1, pos2 - pos1);
                    float percent = 0;
                    NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
                    numberFormatInfo.CurrencyDecimalSeparator = ".";
                    float.TryParse(percentStr, NumberStyles.Number, numberFormatInfo, out percent);
                    renderProcess.Frame.RenderProgress = percent;
                    OnRenderProgress(renderProcess.Frame, percent);
                }
                // The file name is taken between the first and last single quote, so "Saving:
                // 'out_0001.png'" yields out_0001.png. One saved file is enough to mark the frame
                // valid.
                if (e.Data.Contains("Saving: "))
                {
                    int fileNameStart = e.Data.IndexOf('\'') + 1;
                    int fileNameEnd = e.Data.LastIndexOf('\'');
                    String fileName = e.Data.Substring(fileNameStart, fileNameEnd - fileNameStart);
                    renderProcess.Frame.FileNames.Add(fileName);
                    renderProcess.Frame.IsValid = true;
                }
                if (e.Data.Contains("Enter serial: "))
                {

                    HasValidSerial = false;
                    OnAskForSerial(renderProcess.Process);
                }
                if (e.Data.Contains("Invalid serial"))
                {
                    OnInvalidSerial();
                }
                // Only the text after "Error: " is passed on as the message.
                if (e.Data.Contains("Error: "))
                {
                    OnError(renderProcess.Process, e.Data.Substring(e.Data.IndexOf("Error: ") + "Error: ".Length));
                }
            }
        }

        /// <summary>
        /// Wraps a value in double quotes using the Windows command-line escaping rules.
        /// Backslashes stay literal unless they precede a quote: before an embedded quote they are
        /// doubled plus one, and at the end they are doubled before the closing quote. Example: a"b
        /// becomes "a\"b", C:\out\ becomes "C:\out\\", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder result = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? "")
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                    result.Append('\\', backslashes * 2 + 1);
                else
                    result.Append('\\', backslashes);
                result.Append(c);
                backslashes = 0;
            }
            result.Append('\\', backslashes * 2);
            result.Append('"');
            return result.ToString();
        }

        /// <summary>
        /// Returns at once; the render runs on its own thread. Start and end are both frameNumber,
        /// so each call renders exactly one frame of a FrameCount-long animation. Background
        /// channels are scaled to 0..1 and then multiplied by the intensity, e.g. R=128 with
        /// intensity 2 gives about 1.0039. Floats use the invariant culture, so the renderer always
        /// gets a dot as the decimal separator.
        /// </summary>
        public void BeginRenderFrame(int frameNumber)
        {
            String arguments =
                (parameters.SaveAsBmpOutput ? "--bmp " : "") +
                "--length " + parameters.FrameCount.ToString() +
                         " --width " + parameters.Width.ToString() +
                         " --height " + parameters.Height.ToString() +
                         " --resolution " + parameters.Resolution.ToString() +

                         " --bg_red " + (parameters.BackgroundColor.R / 255.0f * parameters.BackgroundIntensity).ToString(System.Globalization.CultureInfo.InvariantCulture) +
                         " --bg_green " + (parameters.BackgroundColor.G / 255.0f * parameters.BackgroundIntensity).ToString(System.Globalization.CultureInfo.InvariantCulture) +
                         " --bg_blue " + (parameters.BackgroundColor.B / 255.0f * parameters.BackgroundIntensity).ToString(System.Globalization.CultureInfo.InvariantCulture) +
                         " --start " + frameNumber.ToString() + " --end " + frameNumber.ToString() +
                         " --depth " + parameters.Depth.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                         " --intensity " + parameters.Intensity.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                         " --amp_filter " + parameters.AmplitudeFilter.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                         " --freq_filter " + parameters.FrequencyFilter.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                         " --time_filter " + parameters.TimeFilter.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                         " --antialias " + parameters.Antialiasing.ToString() +
                         " -o " + QuoteArgument(parameters.OutputFileName) + " --verbose";


            Thread thread = new Thread(() =>
            {
                Interlocked.Increment(ref RenderThreadsInProgressCount);
                RenderProcess renderProcess = null;
                try
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = "CausticsGeneratorCmd.exe";
                        process.StartInfo.Arguments = arguments;
                        process.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                        process.StartInfo.CreateNoWindow = true;
                        process.StartInfo.RedirectStandardOutput = true;
                        process.StartInfo.RedirectStandardError = true;

                        // Stdin is redirected only while no valid serial is known, so
                        // SendSerialNumber has a stream to write to when the renderer asks.
                        process.StartInfo.RedirectStandardInput = !this.HasValidSerial;

                        process.StartInfo.UseShellExecute = false;
                        process.StartInfo.ErrorDialog = false;
                        // The Exited event is not used; the worker thread learns of the exit by
                        // blocking in WaitForExit.
                        process.EnableRaisingEvents = false;
                        process.OutputDataReceived += RenderProcess_OutputDataReceived;

                        renderProcess = new RenderProcess();
                        renderProcess.Frame.FrameNr = frameNumber;
                        renderProcess.Frame.IsRendering = true;
                        renderProcess.Frame.IsValid = false;
                        renderProcess.Process = process;
                        // RenderBegun is queued to the UI thread before Start, so it is reported
                        // even if the launch then throws.
                        SystemAbstraction.RunOnUiThread((object _sender, EventArgs _e) => { OnRenderBegun(renderProcess.Frame); });

                        process.Start();

                        // The process is registered only once it has started, so a failed launch
                        // leaves nothing behind; output is read from BeginOutputReadLine on, so the
                        // handler still matches its first lines.
                        lock (renderProcesses)
                            renderProcesses.Add(renderProcess);

                        process.BeginOutputReadLine();
                        process.BeginErrorReadLine();

                        // Blocks this worker thread until the renderer exits, which happens on its
                        // own or through Kill from CancelRendering or Dispose.
                        process.WaitForExit();

                        lock (renderProcesses)
                            renderProcesses.Remove(renderProcess);

                        // Cleared so nothing still holding this entry can reach the disposed
                        // process.
                        renderProcess.Process = null;
                        process.CancelOutputRead();
                        process.CancelErrorRead();
                        process.Close();
                        process.Dispose();

                        AnimationFrame frame = renderProcess.Frame;
                        // The counter is decremented in the same UI callback that raises
                        // RenderCompleted, so a handler that reads the counter already sees this
                        // render as finished.
                        SystemAbstraction.RunOnUiThread((object _sender, EventArgs _e) => { Interlocked.Decrement(ref RenderThreadsInProgressCount); OnRenderComplete(frame); });

                        renderProcess = null;
                    }
                }
                catch (Exception exp)
                {
                    Interlocked.Decrement(ref RenderThreadsInProgressCount);

                    String errorStr = "Failed to launch external renderer CausticsGeneratorCmd.exe\n\n" + exp.Message;
                    SystemAbstraction.RunOnUiThread((object _sender, EventArgs _e) => { SystemAbstraction.ShowMessageBox(errorStr,
                                                                                                "Caustics Generator",
                                                                                                SystemAbstraction.MessageBoxButton.OK, SystemAbstraction.MessageBoxImage.Stop); });

                    // The frame that RenderBegun reported rendering is completed, not valid.
                    renderProcess.Frame.IsRendering = false;
                    SystemAbstraction.RunOnUiThread((object _sender, EventArgs _e) => { OnRenderComplete(renderProcess.Frame); });
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Handles only the first registered entry for the frame that still has a process. The
        /// frame is reset to not rendering, not valid and without files, and RenderCompleted is
        /// raised synchronously on the caller's thread while the lock is held. Kill failures are
        /// ignored, for example when the process has already exited.
        /// </summary>
        public void CancelRendering(int frameNumber)
        {
            lock (renderProcesses)
                foreach (RenderProcess renderProcess in renderProcesses)
                    if (renderProcess.Frame.FrameNr == frameNumber)
                        if (renderProcess.Process != null)
                        {
                            renderProcess.Frame.IsRendering = false;
                            renderProcess.Frame.IsValid = false;
                            renderProcess.Frame.FileNames.Clear();
                            OnRenderComplete(renderProcess.Frame);
                            try
                            {
                                renderProcess.Process.Kill();
                            }
                            catch (Exception)
                            {
                                //ignore exception
                            }
                            break;
                        }
        }

        /// <summary>
        /// Kills every renderer still registered; each worker thread then returns from WaitForExit
        /// and runs its usual cleanup.
        /// </summary>
        public void Dispose()
        {
            lock (renderProcesses)
                foreach (RenderProcess renderProcess in renderProcesses)
                    renderProcess.Process.Kill();
        }

        /// <summary>
        /// Trims the serial and writes it as one line to the renderer's stdin. An
        /// InvalidOperationException, which Process.StandardInput throws when stdin was not
        /// redirected, is swallowed, so the call then has no effect.
        /// </summary>
        public void SendSerialNumber(Process process, String SerialNumber)
        {
            try
            {
                SerialNumber = SerialNumber.Trim();
                process.StandardInput.WriteLine(SerialNumber);
            }
            catch (System.InvalidOperationException)
            {
            }
        }
    }
}
