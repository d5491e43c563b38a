/*
 * Launches executables from the application's base directory through AsyncExe, one per
 * caller-supplied guid, and forwards their output lines to cmdResultEvent. The dictionary maps
 * each guid to its runner so that StopProcess can kill it. When a run exits, its entry is removed
 * and "NormalTip:Exit!" is reported once, under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AndroidTransfer.Utilities.DownLoadMedia
{
    public class CmdManager
    {
        public delegate void CmdResultEventHandler(string guid, string cmdResult);

        private Dictionary<string, AsyncExe> pIDList = new Dictionary<string, AsyncExe>();

        private object ExitLock = new object();

        public CmdResultEventHandler cmdResultEvent;

	    /// <summary>
	    /// Does nothing if the file is not in the base directory. Reusing a guid replaces the
	    /// dictionary entry, but the earlier runner stays subscribed to both handlers.
	    /// </summary>
	    public void AsyncCmdExcute(string filename, string paramsStr, string guid)
	    {
		    string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename);
		    if (File.Exists(exePath))
		    {
			    AsyncExe asyncExe = new AsyncExe(guid);
			    if (pIDList.ContainsKey(guid))
			    {
				    pIDList[guid] = asyncExe;
			    }
			    else
			    {
				    pIDList.Add(guid, asyncExe);
			    }
			    asyncExe.OutputEvent += RunExe_OutputEvent;
			    asyncExe.ExitedEvent += RunExe_ExitedEvent;
			    asyncExe.Run(exePath, paramsStr);
		    }
	    }

	    private void RunExe_ExitedEvent(string guid)
	    {
		    try
		    {
			    lock (ExitLock)
			    {
				    // Checking and removing under the lock means the exit message is sent only
				    // once per entry, even if ExitedEvent is raised several times for the same
				    // guid.
				    if (pIDList.ContainsKey(guid))
				    {
					    pIDList.Remove(guid);
					    if (cmdResultEvent != null)
					    {
						    cmdResultEvent(guid, "NormalTip:Exit!");
					    }
				    }
			    }
		    }
		    catch (Exception)
		    {
		    }
	    }

	    private void RunExe_OutputEvent(string guid, string outPut)
	    {
		    if (!string.IsNullOrEmpty(outPut) && cmdResultEvent != null)
		    {
			    cmdResultEvent(guid, outPut);
		    }
	    }

	    public bool StopProcess(string guid)
	    {
		    bool result = false;
		    if (pIDList.ContainsKey(guid))
		    {
			    pIDList[guid].Kill();
		    }
		    return result;
	    }
    }
}
