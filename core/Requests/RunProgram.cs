using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Installer;

namespace BrokerRequests
{
    /// <summary>
    /// Runs the program that the request element's Program and Arguments attributes name, without a window.
    /// Every line it writes is sent as progress; exit code 0 ends it Completed, any other Failed.
    /// A time-out or a cancel kills the process.
    /// </summary>
    public class RunProgram : Request
    {
        protected internal override RequestResultState Execute(CancellationToken cancel, out string reason)
        {
            string program = BrokerXml.GetAttributeValue(RequestElement, "Program");
            ProcessStartInfo startInfo = new ProcessStartInfo(program, BrokerXml.GetAttributeValue(RequestElement, "Arguments", string.Empty));
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            using (Process process = new Process())
            {
                process.StartInfo = startInfo;
                process.OutputDataReceived += OnOutputLine;
                process.ErrorDataReceived += OnOutputLine;
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                using (cancel.Register(() => Kill(process)))
                {
                    process.WaitForExit();
                }

                if (process.ExitCode == 0)
                {
                    reason = null;
                    return RequestResultState.Completed;
                }
                reason = string.Format("{0} ended with exit code {1}.", program, process.ExitCode);
                return RequestResultState.Failed;
            }
        }

        private void OnOutputLine(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                ReportProgress(e.Data);
            }
        }

        private static void Kill(Process process)
        {
            try
            {
                process.Kill();
            }
            catch (InvalidOperationException)
            {
                // it has already exited
            }
            catch (Win32Exception)
            {
                // it is exiting
            }
        }
    }
}
