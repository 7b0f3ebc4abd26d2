using System;

namespace BRATEZA
{
    /// <summary>
    /// Options of a job run: scratch directory, log, solver control file, and the solver selected for
    /// each model type.
    /// </summary>
    public class BRATEZAOptions : IDisposable
    {
        private cfgmcs fCFG;
        private string[] fSelectedSolvers;

        /// <param name="workspace">Workspace the options are for</param>
        /// <param name="optionsFrom">Options to copy the values from</param>
        public BRATEZAOptions(BRATEZAWorkspace workspace, BRATEZAOptions optionsFrom = null)
        {
            workspace.DebugOut("---- Entering BRATEZAOptions constructor ----", (int)DebugLevel.Off);
            LogOption = 3;
            if (optionsFrom != null)
            {
                ScrDir = optionsFrom.ScrDir;
                LogOption = optionsFrom.LogOption;
                LogFile = optionsFrom.LogFile;
                SolverCntr = optionsFrom.SolverCntr;
                Integer1 = optionsFrom.Integer1;
            }
            fCFG = new cfgmcs();
            fSelectedSolvers = new string[fCFG.cfgNumModelTypes() + 1];
            for (int i = 1; i < fSelectedSolvers.Length; i++)
                fSelectedSolvers[i] = fCFG.cfgAlgName(fCFG.cfgDefaultAlg(i));
        }

        /// <summary>
        /// Scratch directory of the job; the working directory when null
        /// </summary>
        public string ScrDir { get; set; }

        /// <summary>
        /// 0 no log, 2 append to LogFile, 3 standard output
        /// </summary>
        public int LogOption { get; set; }

        public string LogFile { get; set; }

        /// <summary>
        /// Name of the solver control file in the scratch directory
        /// </summary>
        public string SolverCntr { get; set; }

        public int Integer1 { get; set; }

        internal cfgmcs CFG { get { return fCFG; } }

        /// <summary>
        /// Solver of each model type, indexed by model type number
        /// </summary>
        internal string[] SelectedSolvers { get { return fSelectedSolvers; } }

        public void Dispose()
        {
            fCFG = null;
            fSelectedSolvers = null;
        }
    }
}
