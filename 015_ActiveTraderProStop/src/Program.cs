/*
 * Asks each running process whose name exactly matches "ActiveTraderPro" to close by sending a
 * close request to its main window.
 */
using System;
using System.Diagnostics; 
namespace ActiveTraderProStop
{
    public class Program
    {
        static void Main(string[] args)
        {

            FindAndKillProcess("ActiveTraderPro");
        }

        private static void FindAndKillProcess(string name)
        {
            foreach (Process process in Process.GetProcesses())
            {
                // ProcessName excludes the ".exe" extension, and Equals compares case-sensitively.
                if (process.ProcessName.Equals(name))
                {
                    // Only requests a close, so a process without a main window keeps running.
                    process.CloseMainWindow();
                    process.Dispose();
                    process.Refresh();
                    process.Close();
                }
            }
        }
    }
}
