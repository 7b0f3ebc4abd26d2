using System;
using System.Collections.Generic;
using System.IO;

namespace BRATEZA
{
    /// <summary>
    /// The base of the API: a working directory, the BRATEZA system directory and a debug level, and
    /// the names of the checkpoints and model instances made in it.
    /// </summary>
    public class BRATEZAWorkspace
    {
        private string fWorkingDirectory;
        private string fSystemDirectory;
        private DebugLevel fDebug;
        private HashSet<string> fCheckpoints = new HashSet<string>();
        private HashSet<string> fModelInstances = new HashSet<string>();

        /// <param name="workingDirectory">Folder for the files of jobs and checkpoints; a new temporary folder when null</param>
        /// <param name="systemDirectory">Folder of brateza.exe; the application's base directory when null</param>
        /// <param name="debug">Debug level</param>
        public BRATEZAWorkspace(string workingDirectory = null, string systemDirectory = null, DebugLevel debug = DebugLevel.Off)
        {
            fDebug = debug;
            fWorkingDirectory = Path.GetFullPath(workingDirectory ?? Path.Combine(Path.GetTempPath(), "brateza" + Path.GetRandomFileName()));
            Directory.CreateDirectory(fWorkingDirectory);
            fSystemDirectory = systemDirectory ?? AppDomain.CurrentDomain.BaseDirectory;
            DebugOut("---- Entering BRATEZAWorkspace constructor ----", (int)DebugLevel.Off);
        }

        public string WorkingDirectory { get { return fWorkingDirectory; } }

        public string SystemDirectory { get { return fSystemDirectory; } }

        public DebugLevel Debug { get { return fDebug; } }

        /// <summary>
        /// Writes msg when the debug level is above level.
        /// </summary>
        internal void DebugOut(string msg, int level)
        {
            if ((int)fDebug > level) Console.WriteLine(msg);
        }

        /// <summary>
        /// A name not yet in names, which it is added to.
        /// </summary>
        private static string NewName(HashSet<string> names, string prefix)
        {
            int i = names.Count + 1;
            while (names.Contains(prefix + i)) i++;
            names.Add(prefix + i);
            return prefix + i;
        }

        internal string CheckpointAdd() { return NewName(fCheckpoints, "_cp"); }

        /// <summary>
        /// Registers a checkpoint name; false when it is in use.
        /// </summary>
        internal bool CheckpointAdd(string checkpointName) { return fCheckpoints.Add(checkpointName); }

        internal string ModelInstanceAdd() { return NewName(fModelInstances, "_mi"); }

        /// <summary>
        /// Registers a model instance name; false when it is in use.
        /// </summary>
        internal bool ModelInstanceAdd(string modelInstanceName) { return fModelInstances.Add(modelInstanceName); }

        public BRATEZACheckpoint AddCheckpoint(string checkpointName = null)
        {
            return new BRATEZACheckpoint(this, checkpointName);
        }

        /// <summary>
        /// A new database, or a copy of sourceDatabase.
        /// </summary>
        public BRATEZADatabase AddDatabase(BRATEZADatabase sourceDatabase = null, string databaseName = null, string inModelName = null)
        {
            return new BRATEZADatabase(this, sourceDatabase, databaseName ?? inModelName, false);
        }

        /// <summary>
        /// Extension of option file number n: "opt" up to 1, "op2", "op3", ... above.
        /// </summary>
        internal string OptFileExtension(int n)
        {
            return n <= 1 ? "opt" : "op" + n;
        }
    }
}
