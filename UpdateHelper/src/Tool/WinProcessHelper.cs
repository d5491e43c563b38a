/*
 * Windows process helpers that kill processes by id or by name and use WMI queries on
 * Win32_Process to find parent and child processes. GetUsedProcess checks every process with one
 * fixed name and records each one's running parent in a list, leaving out this process. It kills a
 * checked process whose parent can no longer be found. KillAllChildProcess kills the direct
 * children of a process whose names match either of two fixed executable names. The kernel32
 * imports expose _lopen and CloseHandle, together with flag constants for _lopen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Management;

namespace UpdateHelper.Tool
{
    public static class WinProcessHelper
    {

        [DllImport("kernel32.dll")]
        public static extern IntPtr _lopen(string lpPathName, int iReadWrite);
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);
        /// <summary>
        /// These flags combine with bitwise OR, e.g. 2 | 0x40 = 0x42.
        /// </summary>
        public static int OF_READWRITE = 2;
        public static int OF_SHARE_DENY_NONE = 0x40;
        public static readonly IntPtr HFILE_ERROR = new IntPtr(-1);

        /// <summary>
        /// Kill指定PID进程
        /// </summary>
        /// <param name="PID"></param>
        public static void KillProc(int PID)
        {
            // A full snapshot is scanned, so an id that is not running is a no-op; exceptions from
            // Kill are not caught.
            Process[] Proc = Process.GetProcesses();
            foreach (Process p in Proc)
            {
                if (p.Id == PID)
                {
                    p.Kill();
                }
            }
        }

        /// <summary>
        /// Names are compared after current-culture lower-casing and without an extension. An
        /// InvalidOperationException from reading the name or from Kill is swallowed, and other
        /// exceptions propagate.
        /// </summary>
        public static void KillProc(string processname)
        {
            Process[] Proc = Process.GetProcesses();
            foreach (Process p in Proc)
            {
                try
                {
                    // A process that ended after the snapshot has no name any more; skip it.
                    if (p.ProcessName.ToString().ToLower() == processname.ToLower())
                    {
                        p.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// 获取占用进程
        /// </summary>
        /// <returns></returns>
        public static List<ProcessEntry> GetUsedProcess()
        {
            List<ProcessEntry> processList = new List<ProcessEntry>();
            Process[] processes = Process.GetProcessesByName("ATH");
            if (processes != null && processes.Count() > 0)
            {
                foreach (Process proc in processes)
                {
                    // The overload returns only true or false, so a kill happens exactly when the
                    // parent lookup failed.
                    bool? used = GetUsedProcess(proc.Id, ref processList);
                    if (used == false)
                    {
                        proc.Kill();
                    }
                }
            }
            return processList;
        }
        /// <summary>
        /// 杀掉掉线进程
        /// </summary>
        /// <param name="processid"></param>
        /// <returns></returns>
        public static bool KillAllChildProcess(int processid)
        {
            int id = 0;
            // Only direct children are queried, and grandchildren are not visited. A child matches
            // when its lower-cased name contains either fixed name as a substring. The method
            // always returns true.
            using (var searcher = new ManagementObjectSearcher("Select ProcessId, Name, ParentProcessId From Win32_Process Where ParentProcessId=" + processid.ToString()))
            using (var results = searcher.Get())
            {
                string name = "";
                foreach (var mo in results)
                {
                    id = Convert.ToInt32(mo["ProcessId"]);
                    name = mo["Name"].ToString().ToLower();
                    if (name.Contains("imobieupdate.exe") || name.Contains("ath.exe"))
                    {
                        WinProcessHelper.KillProc(id);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Throws when WMI has no Win32_Process row for processid, for example when the process has
        /// already ended. Returns true when GetProcessById finds the parent and false when that
        /// call throws. A found parent other than this process is appended to processlist, with
        /// ".exe" added to its name.
        /// </summary>
        public static bool? GetUsedProcess(int processid, ref List<ProcessEntry> processlist)
        {
            bool? used = false;

            int procId = processid;
            string wmiQueryString = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", procId);
            var searcher = new ManagementObjectSearcher("root\\CIMV2", wmiQueryString);
            var results = searcher.Get().GetEnumerator();
            if (!results.MoveNext()) throw new Exception("Huh?");
            // WMI gives ParentProcessId as a boxed unsigned 32-bit value, so it must be unboxed as
            // uint before the cast to int.
            uint parentPid = (uint)results.Current["ParentProcessId"];



            Process parentProcess = null;
            try
            {
                parentProcess = Process.GetProcessById((int)parentPid);
                used = true;
            }
            catch
            {
                used = false;
            }
            if (used == true && parentProcess.Id != Process.GetCurrentProcess().Id)
            {
                ProcessEntry entry = new ProcessEntry();
                entry.Processname = parentProcess.ProcessName + ".exe";
                entry.Pid = Convert.ToInt32(parentProcess.Id);
                processlist.Add(entry);
            }

            return used;
        }


    }

    /// <summary>
    /// The process name (with ".exe") and id that GetUsedProcess records for each parent it finds.
    /// </summary>
    public class ProcessEntry
    {
        private string _processname = "";
        private int _pid;
        public string Processname { get { return _processname; } set { _processname = value; } }
        public int Pid { get { return _pid; } set { _pid = value; } }
    }
}
