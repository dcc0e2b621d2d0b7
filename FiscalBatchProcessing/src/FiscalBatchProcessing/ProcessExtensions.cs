/*
 * Finds a process's parent through Windows performance counters: the process is first matched to
 * its counter instance name, then that instance's "Creating Process ID" counter yields the parent
 * id.
 */
using System.Diagnostics;


namespace FiscalBatchProcessing
{
    public static class ProcessExtensions
    {
		/// <summary>
		/// Throws if either process has exited or no counter instance exists.
		/// </summary>
		public static Process Parent(this Process process)
		{
			return FindParentProcess(FindIndexedProcessName(process.Id));
		}
        public static string FindIndexedProcessName(int pid)
        {
            var processName = Process.GetProcessById(pid).ProcessName;
            var processesByName = Process.GetProcessesByName(processName);
            string processIndexdName = null;

            for (var index = 0; index < processesByName.Length; index++)
            {
                // The first same-named process is the bare name, later ones get "#1", "#2" and so
                // on.
                processIndexdName = index == 0 ? processName : processName + "#" + index;
                var processId = new PerformanceCounter("Process", "ID Process", processIndexdName);
                if ((int) processId.NextValue() == pid)
                {
                    return processIndexdName;
                }
            }

            // If nothing matches, the last name tried is returned, or null when no process had
            // that name.
            return processIndexdName;
        }

		private static Process FindParentProcess(string processName)
		{
			var parentId = new PerformanceCounter("Process", "Creating Process ID", processName);
			return Process.GetProcessById((int)parentId.NextValue());
		}
    }
}
