using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace BRATEZA
{
    /// <summary>
    /// Model code that runs in the BRATEZA system, restarting from a checkpoint and saving into one.
    /// </summary>
    public class BRATEZAJob
    {
        private BRATEZAWorkspace fWorkspace;
        private string fSource;
        private BRATEZACheckpoint fCheckpointStart;
        private string fJobName;

        /// <summary>
        /// Raised for each message of the running job, and when it has finished.
        /// </summary>
        public event EventHandler<BRATEZAEventArgs> BRATEZAEvent;

        private BRATEZAJob(BRATEZAWorkspace workspace, string source, BRATEZACheckpoint checkpoint)
        {
            workspace.DebugOut("---- Entering BRATEZAJob constructor ----", (int)DebugLevel.Off);
            fWorkspace = workspace;
            fSource = source;
            fCheckpointStart = checkpoint;
            fJobName = "_job" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <param name="workspace">Workspace the job runs in</param>
        /// <param name="source">Model code</param>
        /// <param name="checkpoint">Checkpoint to restart from</param>
        public static BRATEZAJob FromString(BRATEZAWorkspace workspace, string source, BRATEZACheckpoint checkpoint = null)
        {
            return new BRATEZAJob(workspace, source, checkpoint);
        }

        internal void GenerateBRATEZAEvent(BRATEZAEventArgs e)
        {
            EventHandler<BRATEZAEventArgs> handler = BRATEZAEvent;
            if (handler != null) handler(this, e);
        }

        private static string Arg(string key, object value)
        {
            return "\"" + key + "=" + value + "\"";
        }

        /// <summary>
        /// Runs the job in the BRATEZA system.
        /// </summary>
        /// <param name="options">Options of the run</param>
        /// <param name="checkpoint">Checkpoint to save into</param>
        public void Run(BRATEZAOptions options = null, BRATEZACheckpoint checkpoint = null)
        {
            if (options == null) options = new BRATEZAOptions(fWorkspace);
            string jobFile = Path.Combine(fWorkspace.WorkingDirectory, fJobName + ".gms");
            File.WriteAllText(jobFile, fSource);
            string args = "\"" + jobFile + "\" " + Arg("LogOption", options.LogOption);
            if (options.ScrDir != null) args += " " + Arg("ScrDir", options.ScrDir);
            if (options.LogFile != null) args += " " + Arg("LogFile", options.LogFile);
            if (options.SolverCntr != null) args += " " + Arg("SolverCntr", options.SolverCntr);
            if (fCheckpointStart != null) args += " " + Arg("Restart", fCheckpointStart.FileName);
            if (checkpoint != null) args += " " + Arg("Save", checkpoint.FileName);

            MessageReceiver mr = MessageReceiver.CreateAndStart(this);
            while (!mr.IsHandleCreated) Thread.Sleep(10);
            args += " " + Arg("MsgHandle", mr.Handle);

            string exe = Path.Combine(fWorkspace.SystemDirectory, "brateza.exe");
            // Under Mono a managed exe is started through the mono runtime.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo psi = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args);
            psi.UseShellExecute = false;
            psi.WorkingDirectory = fWorkspace.WorkingDirectory;
            int exitCode;
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                exitCode = p.ExitCode;
            }
            mr.Stop();
            if (exitCode != 0)
                throw new BRATEZAException("BRATEZA system exited with return code " + exitCode + " running " + jobFile);
        }
    }
}
