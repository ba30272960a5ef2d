/*
 * Starts, stops and restarts the guardian helper process, which it finds by process name. Start
 * launches the executable hidden, from a WeldaTor\WeldaTor folder under Program Files (x86), and
 * only when no process with that name is running. Stop kills every match. Both log a fixed message
 * and swallow any exception, so callers never see a failure.
 */
using WeldaTor.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace WeldaTor.Helpers;

public class GuardianProcessController
{
    private const string GUARDIAN_PROCESS_NAME = "WeldaTor.Guardian";
    private const string WeldaTor_FOLDER = "WeldaTor";
    public GuardianProcessController()
    {

    }

    public void Start()
    {
        try
        {
            // GetProcessesByName takes the name without the .exe extension.
            Process[] processes = Process.GetProcessesByName(GUARDIAN_PROCESS_NAME);
            bool guardianRunning = processes.Count() > 0;


            if (!guardianRunning)
            {
                ProcessStartInfo processInfo = new ProcessStartInfo();
                processInfo.FileName = "WeldaTor.Guardian.exe";
                processInfo.UseShellExecute = false;
                processInfo.CreateNoWindow = true;
                string destinationDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), WeldaTor_FOLDER, WeldaTor_FOLDER);
                processInfo.WorkingDirectory = destinationDirectory;
                Process.Start(processInfo);
                Logger.Log("Doctor Gaurdian Process started.");
            }


        }
        catch (Exception ex)
        {
            Logger.Log("Failed to launch Doctor Gaurdian Process.");
        }
    }

    public void Stop()
    {
        try
        {
            Process[] processes = Process.GetProcessesByName(GUARDIAN_PROCESS_NAME);
            bool guardianRunning = processes.Count() > 0;


            if (guardianRunning)
            {
                foreach (Process process in processes)
                {
                    // Each match is killed and logged in turn, and an exception ends the loop,
                    // leaving later matches running.
                    process.Kill();
                    Logger.Log("Doctor Gaurdian Process stopped.");
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log("Failed to Kill Doctor Gaurdian Process.");
        }
    }


    public void Restart()
    {
        Stop();
        // The pause gives killed processes time to exit before Start looks for them again, since a
        // process still listed would make Start skip the launch.
        Thread.Sleep(2000);
        Start();
    }  
}
