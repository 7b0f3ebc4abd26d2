using System;
using System.IO;

namespace BRATEZA
{
    public class BRATEZACheckpoint
    {
        /// <summary>
        /// Workspace this checkpoint should attach to.
        /// </summary>
        private BRATEZAWorkspace fWorkspace;

        /// <summary>
        /// Filename of the checkpoint
        /// </summary>
        private string fCheckpointFileName;

        /// <summary>
        /// Name of the checkpoint
        /// </summary>
        private string fName;

        /// <summary>
        /// Internal Constructor for a BRATEZACheckpoint
        /// </summary>
        /// <param name="workspace"></param>
        /// <param name="checkpointName"></param>
        internal BRATEZACheckpoint(BRATEZAWorkspace workspace, String checkpointName = null)
        {
            workspace.DebugOut("---- Entering BRATEZACheckpoint constructor ----", (int)DebugLevel.Off);
            fWorkspace = workspace;

            // Without a name the workspace generates one; a given name must be unused, otherwise
            // construction throws and nothing is stored.
            if (checkpointName == null)
                fName = fWorkspace.CheckpointAdd();
            else
            {
                if (!fWorkspace.CheckpointAdd(checkpointName))
                {
                    throw new BRATEZAException("Checkpoint with name " + checkpointName + " already exists");
                }
                fName = checkpointName;
            }

            // A rooted name is used as the full path; a relative one is placed inside the
            // workspace's working directory.
            if (Path.IsPathRooted(fName))
                fCheckpointFileName = fName;
            else
                fCheckpointFileName = fWorkspace.WorkingDirectory + Path.DirectorySeparatorChar + fName;

            // Any extension on the name is replaced with .g00, so "run.txt" gives "run.g00" and
            // "a" gives "a.g00".
            fCheckpointFileName = Path.ChangeExtension(fCheckpointFileName, ".g00");
        }

        /// <summary>
        /// Destructor for a BRATEZACheckpoint
        /// </summary>
        ~BRATEZACheckpoint()
        {
            // Runs on the finalizer thread and only writes debug output; it releases no files or
            // workspace state.
            fWorkspace.DebugOut("---- Entering BRATEZACheckpoint destructor ----", (int)DebugLevel.Off);
        }

        /// <summary>
        /// Get the BRATEZAWorkspace to which this checkpoint belongs
        /// </summary>
        public BRATEZAWorkspace WorkSpace
        {
            get { return fWorkspace; }
        }

        /// <summary>
        /// Get the full filename of the checkpoint
        /// </summary>
        internal string FileName
        {
            get { return this.fCheckpointFileName; }
        }

        public string Name
        {
            get { return fName; }
        }

        /// <summary>
        /// Create a new ModelInstance object attached to this checkpoint.
        /// </summary>
        public BRATEZAModelInstance AddModelInstance(String modelInstanceName = null)
        {
            // Each call creates a new model instance bound to this checkpoint; a null name is
            // passed through unchanged.
            return new BRATEZAModelInstance(this, modelInstanceName);
        }
    }
}
