/*
 * Starts an external executable with no window and relays each non-empty line of its standard
 * output and standard error through OutputEvent, tagged with the id given at construction, then
 * raises ExitedEvent when the process ends. The isAlive flag, set after a successful start and
 * cleared by Kill, gates both events, so nothing is relayed once Kill has been called. Kill walks
 * the process tree through WMI and kills descendants before the process itself.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace AndroidTransfer.Utilities.DownLoadMedia
{
    public class AsyncExe
    {
        public delegate void ExitedEventHandler(string guid);

        public delegate void OutputEventHandler(string guid, string outPut);

        private string _id;

	    private Process _process;

	    private bool isAlive;

	    public event OutputEventHandler OutputEvent;

	    public event ExitedEventHandler ExitedEvent;

	    public AsyncExe(string id)
	    {
		    _id = id;
	    }

	    /// <summary>
	    /// Returns "OK" once the process has started, or "Error:" plus the exception message;
	    /// output arrives later through the handlers, not through this return value.
	    /// </summary>
	    public string Run(string exeFullpath, string parameters)
	    {
		    string runResult = "OK";
		    try
		    {
			    ProcessStartInfo processStartInfo = new ProcessStartInfo(exeFullpath, parameters);
			    processStartInfo.UseShellExecute = false;
			    processStartInfo.CreateNoWindow = true;
			    processStartInfo.RedirectStandardOutput = true;
			    processStartInfo.RedirectStandardError = true;
			    _process = new Process();
			    _process.StartInfo = processStartInfo;
			    // Without this the Exited event is not raised, so ProcessExited and ExitedEvent
			    // would never run.
			    _process.EnableRaisingEvents = true;
			    _process.OutputDataReceived += ProcessDataOutput;
			    _process.ErrorDataReceived += ProcessDataError;
			    _process.Exited += ProcessExited;
			    _process.Start();
			    isAlive = true;
			    _process.BeginErrorReadLine();
			    _process.BeginOutputReadLine();
		    }
		    catch (Exception ex)
		    {
			    runResult = "Error:" + ex.Message;
		    }
		    return runResult;
	    }

	    private void ProcessDataError(object sender, DataReceivedEventArgs e)
	    {
		    if (!string.IsNullOrEmpty(e.Data) && OutputEvent != null && isAlive)
		    {
			    OutputEvent(_id, e.Data);
		    }
	    }

	    private void ProcessDataOutput(object sender, DataReceivedEventArgs e)
	    {
		    if (!string.IsNullOrEmpty(e.Data))
		    {
			    if (OutputEvent != null && isAlive)
			    {
				    OutputEvent(_id, e.Data);
			    }
			    // Output lines can still arrive after exit, so whichever handler sees the exit
			    // first closes the process and clears the field.
			    if (_process != null && _process.HasExited)
			    {
				    _process.Close();
				    _process = null;
			    }
		    }
	    }

	    private void ProcessExited(object sender, EventArgs e)
	    {
		    if (ExitedEvent != null && isAlive)
		    {
			    ExitedEvent(_id);
		    }
		    if (_process != null)
		    {
			    _process.Close();
			    _process = null;
		    }
	    }

	    public void Kill()
	    {
		    isAlive = false;
		    if (_process != null)
		    {
			    try
			    {
				    // Any exception here is swallowed and the field is cleared even though Close
				    // is not called.
				    KillProcessAndChildren(_process.Id);
			    }
			    catch (Exception)
			    {
			    }
			    _process = null;
		    }
	    }

	    public bool KillProcessAndChildren(int pid)
	    {
		    bool result = false;
		    // Child processes are found by ParentProcessID and recursed into first, so the deepest
		    // descendants are killed before their parents.
		    ManagementObjectCollection managementObjectCollection = new ManagementObjectSearcher("Select * From Win32_Process Where ParentProcessID=" + pid).Get();
		    foreach (ManagementObject item in managementObjectCollection)
		    {
			    KillProcessAndChildren(Convert.ToInt32(item["ProcessID"]));
		    }
		    try
		    {
			    Process processById = Process.GetProcessById(pid);
			    Console.WriteLine(pid);
			    processById.Kill();
			    result = true;
		    }
		    catch (Exception)
		    {
			    // Returns false if the process is already gone or cannot be killed; the children's
			    // results are not combined into this value.
			    result = false;
		    }
		    return result;
	    }
    }
}
