using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace BRATEZA
{
    /// <summary>
    /// A class to define model instances
    /// </summary>
    /// <remarks>
    /// The BRATEZAModelInstance class represents instances of models that are derived from other models within the same checkpoint. 
    /// The creation of a model instance from given BRATEZAModifiers (parameters and bounds) is expensive. 
    /// Once created, instances of models are therefore allowed to change those values of their modifiers.
    /// To get meaningful results, the instance of a model needs to be solved, right now only the 
    /// BRATEZAModelInstance.SymbolUpdateType.Zero, the BRATEZAModelInstance.SymbolUpdateType.BaseCase, and the 
    /// BRATEZAModelInstance.SymbolUpdateType.Accumulate updates are supported.
    /// </remarks>
    /// <example><para>The following example executes an example transportation problem:</para><para><code>
    /// BRATEZAWorkspace ws = new BRATEZAWorkspace();
    /// string TransCode = @"
    ///     Sets
    ///        i 'canning plants' / seattle, san-diego /
    ///        j 'markets'        / new-york, chicago, topeka / ;
    ///     Parameters
    ///        a(i) 'capacity of plant i in cases'
    ///        /    seattle    350
    ///             san-diego  600  /
    ///        b(j) 'demand at market j in cases'
    ///        /    new-york   325
    ///             chicago    300
    ///             topeka     275  / ;
    ///     Table d(i,j) 'distance in thousands of miles'
    ///                   new-york    chicago   topeka
    ///        seattle        2.5        1.7       1.8
    ///        san-diego      2.5        1.8       1.4  ;
    ///     Scalar f 'freight in dollars per case per thousand miles' /90/ ;
    ///     Parameter c(i,j) 'transport cost in thousands of dollars per case';
    ///                       c(i,j) = f * d(i,j) / 1000 ;
    ///     Variables
    ///        x(i,j) 'shipment quantities in cases'
    ///        z      'total transportation costs in thousands of dollars' ;
    ///     Positive Variable x ;
    ///     Equations
    ///        cost      'define objective function'
    ///        supply(i) 'observe supply limit at plant i'
    ///        demand(j) 'satisfy demand at market j' ;
    ///     cost..      z  =e=  sum((i,j), c(i,j)*x(i,j)) ;
    ///     supply(i). sum(j, x(i,j))  =l=  a(i) ;
    ///     demand(j). sum(i, x(i,j))  =g=  b(j) ;
    ///     Model transport /all/ ;
    ///     solve transport using lp minimizing z ;";
    /// BRATEZAJob ji = ws.AddJobFromString(TransCode);
    /// ji.Run();
    /// BRATEZAModelInstance mi = ji.OutDB.AddModelInstance("mi");
    /// BRATEZAVariable x = ((BRATEZAVariable)ji.OutDB.GetSymbol("x"));
    /// BRATEZAModifier m = new BRATEZAModifier(x, BRATEZAModelInstance.SymbolUpdateType.Accumulate, ji.OutDB.GetParameter("x.l"), BRATEZAModelInstance.SymbolUpdateType.BaseCase);
    /// mi.Instantiate("transport", m);
    /// double[] x_val = new double[] { 58, 40, 0.5 };
    /// for (int i = 0; i &lt; 3; i++)
    ///     ji.OutDB.GetParameter("x.l").SetRecord(x._item + " . '" + ji.OutDB.GetSet("all")[i].Keys[1] + "'", x_val[i]);
    /// mi.Solve(BRATEZAModelInstance.SymbolUpdateType.BaseCase);
    /// Console.WriteLine("z.l = " + ji.OutDB.GetVariable("z").FindRecord().Level);
    /// for (int i = 0; i &lt; 3; i++)
    ///     Console.WriteLine("x.l(" + ji.OutDB.GetSet("all")[i].Keys[0] + ",'" + ji.OutDB.GetSet("all")[i].Keys[1] + "') = " + x.FindRecord(ji.OutDB.GetSet("all")[i].Keys[0], ji.OutDB.GetSet("all")[i].Keys[1]));
    /// </code></para></example>

    public class BRATEZAModelInstance : IDisposable
    {
        private gevmcs fGEV;
        private gmomcs fGMO;
        private BRATEZACheckpoint fCheckpoint;
        private string fModelInstanceName;
        private string fScrDir;
        private BRATEZADatabase fSyncDB;
        private List<BRATEZAModifier> fModifiers;
        private bool fInstantiated;
        private bool fLogAvailable;
        private string fSelectedSolver = string.Empty;
        internal BRATEZAModelInstance(BRATEZACheckpoint checkpoint, string modelInstanceName = null)
        {
            string msgStr = string.Empty;
            checkpoint.WorkSpace.DebugOut("---- Entering BRATEZAModelInstance constructor ----", (int)DebugLevel.Off);
            // Without a name the workspace generates a unique one. With a name, a duplicate throws
            // before any resources are created.
            if (modelInstanceName == null) fModelInstanceName = checkpoint.WorkSpace.ModelInstanceAdd();
            else
            {
                if (!checkpoint.WorkSpace.ModelInstanceAdd(modelInstanceName)) throw new BRATEZAException("ModelInstance with name " + modelInstanceName + " already exists");
                fModelInstanceName = modelInstanceName;
            }
            fCheckpoint = checkpoint;
            // Each instance gets its own scratch directory under the workspace working directory,
            // named after the instance.
            fScrDir = Path.Combine(fCheckpoint.WorkSpace.WorkingDirectory, fModelInstanceName);
            // The new sync database refuses records until Instantiate completes; Instantiate also
            // checks that it is still empty.
            fSyncDB = new BRATEZADatabase(fCheckpoint.WorkSpace, null, null, false);
            fSyncDB.fRecordLock = true;
            fGEV = new gevmcs(fCheckpoint.WorkSpace.SystemDirectory, ref msgStr, false);
            if (!string.IsNullOrEmpty(msgStr)) throw new BRATEZAException(msgStr);
            fGMO = new gmomcs(fCheckpoint.WorkSpace.SystemDirectory, ref msgStr, false);
            if (!string.IsNullOrEmpty(msgStr)) throw new BRATEZAException(msgStr);
            fModifiers = new List<BRATEZAModifier>();
            fInstantiated = false;
        }

        internal BRATEZAModelInstance(BRATEZAModelInstance sourceMI, string modelInstanceName = null)
        {
            string msgStr = string.Empty;
            sourceMI.Checkpoint.WorkSpace.DebugOut("---- Entering BRATEZAModelInstance constructor ----", (int)DebugLevel.Off);
            // Copying needs the source's environment and loaded model, so the source must be
            // undisposed and already instantiated.
            if (sourceMI._disposed) throw new BRATEZAException("Source BRATEZAModelInstance was disposed already, cannot copy from it");
            if (!sourceMI.fInstantiated) throw new BRATEZAException("Source BRATEZAModelInstance not instantiated, cannot copy from it");
            if (modelInstanceName == null) fModelInstanceName = sourceMI.Checkpoint.WorkSpace.ModelInstanceAdd();
            else
            {
                if (!sourceMI.Checkpoint.WorkSpace.ModelInstanceAdd(modelInstanceName)) throw new BRATEZAException("ModelInstance with name " + modelInstanceName + " already exists");
                fModelInstanceName = modelInstanceName;
            }
            fCheckpoint = sourceMI.Checkpoint;
            fScrDir = Path.Combine(fCheckpoint.WorkSpace.WorkingDirectory, fModelInstanceName);
            // A leftover directory with the new name is removed before duplication. Failures are
            // ignored so that a locked leftover does not stop the copy.
            if (Directory.Exists(fScrDir))
            {
                try { Directory.Delete(fScrDir, true); } catch { }
            }
            // The copy's sync database is built from the source's sync database. The modifiers
            // below are rebound to its symbols by name.
            fSyncDB = fCheckpoint.WorkSpace.AddDatabase(sourceMI.SyncDB, null, null);
            fGEV = new gevmcs(fCheckpoint.WorkSpace.SystemDirectory, ref msgStr, false);
            if (!string.IsNullOrEmpty(msgStr)) throw new BRATEZAException(msgStr);
            fGMO = new gmomcs(fCheckpoint.WorkSpace.SystemDirectory, ref msgStr, false);
            if (!string.IsNullOrEmpty(msgStr)) throw new BRATEZAException(msgStr);
            fModifiers = new List<BRATEZAModifier>();
            foreach (var mod in sourceMI.fModifiers)
            {
                // A modifier without a data symbol is a parameter modifier, and it keeps only its
                // update type.
                if (mod.DataSym == null) fModifiers.Add(new BRATEZAModifier(fSyncDB.GetParameter(mod.BratezaSym.Name), mod.UpdType));
                else if (mod.BratezaSym is BRATEZAVariable) fModifiers.Add(new BRATEZAModifier(fSyncDB.GetVariable(mod.BratezaSym.Name), mod.UpdAction, fSyncDB.GetParameter(mod.DataSym.Name), mod.UpdType));
                else if (mod.BratezaSym is BRATEZAEquation) fModifiers.Add(new BRATEZAModifier(fSyncDB.GetEquation(mod.BratezaSym.Name), mod.UpdAction, fSyncDB.GetParameter(mod.DataSym.Name), mod.UpdType));
                else throw new BRATEZAException("Unexpected Symbol as Modifier");
            }
            string cntrFile = string.Empty;
            // Duplicating the source scratch directory also yields the control file path used to
            // initialise this instance's own environment.
            if (sourceMI.fGEV.gevDuplicateScratchDir(fScrDir, Path.Combine(fScrDir, "gamslog.dat"), ref cntrFile) != 0) throw new BRATEZAException("Problem duplicating scratch directory");
            if (fGEV.gevInitEnvironmentLegacy(cntrFile) != 0) throw new BRATEZAException("Could not initialize model instance");
            fGMO.gmoRegisterEnvironment(fGEV.GetgevPtr(), ref msgStr);
            if (fGMO.gmoLoadDataLegacy(ref msgStr) != 0) throw new BRATEZAException("Could not load model instance: " + msgStr);
            // Registering GMO binds the copied sync database to the copied model, which Solve
            // relies on for its updates.
            fSyncDB.CheckForGMDError(fSyncDB.GMD.gmdRegisterGMO(fGMO.GetgmoPtr()));
            fLogAvailable = sourceMI.fLogAvailable;
            fSelectedSolver = sourceMI.fSelectedSolver;
            string OldOptFileName = sourceMI.fGMO.gmoNameOptFile();
            // This rebuilds the option file name from the source's name and the copied solver
            // selection, in the same way Instantiate does.
            fGMO.gmoNameOptFileSet(Path.Combine(Path.GetDirectoryName(OldOptFileName), fSelectedSolver + Path.GetExtension(OldOptFileName)));
            fInstantiated = true;
            // The lock state matches that of an instance after Instantiate.
            fSyncDB.fSymbolLock = true;
            fSyncDB.fRecordLock = false;
        }
        /// <summary> Make a copy of an existing model instance provided the original model instance was already instantiated. Any modifiers in the copy can be updated.</summary>
        /// <param name="modelInstanceName">An optional name for the copied model instance. The name may not be in use already.</param>
        public BRATEZAModelInstance CopyModelinstance(string modelInstanceName = null)
        {
            // The copy requires that this instance is instantiated and not disposed; otherwise the
            // constructor throws.
            return new BRATEZAModelInstance(this, modelInstanceName);
        }

        /// <summary> Destructor </summary>
        ~BRATEZAModelInstance()
        {
            // A constructor that threw may have left fCheckpoint unset.
            if (fCheckpoint != null) fCheckpoint.WorkSpace.DebugOut("---- Entering BRATEZAModelInstance destructor ----", (int)DebugLevel.Off);
            Dispose(true);
        }


        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }


        // This Dispose method is risky because it is being called by the finalizer during garbage collection. 
        // When the garbage collector runs the finalizer, it does not wait for other objects because it assumes 
        // that there is only one thread that is running the code (it is designed this way for performance and 
        // to avoid potential deadlocks). As a result, the object to be disposed might itself be finalized, 
        // meaning that its finalize method might have already run and cleaned up the resources. 
        // This second Dispose method runs only if the Dispose method has not been called already 
        // it checks a private field that indicates whether or not the resources have already been freed.
        private bool _disposed = false;

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this._disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (fGMO != null) fGMO.Dispose();
                    if (fGEV != null) fGEV.Dispose();
                }

                // Note disposing has been done.
                _disposed = true;
            }
        }

        /// <summary> Get the checkpoint that this model instance was created from</summary>
        public BRATEZACheckpoint Checkpoint { get { return fCheckpoint; } }

        /// <summary>
        /// The name is unique within the workspace and is also used as the scratch directory name.
        /// </summary>
        public string Name { get { return fModelInstanceName; } }

        /// <summary> Get the BRATEZA sync database of this model instance</summary>
        public BRATEZADatabase SyncDB { get { return fSyncDB; } }

        public void Instantiate(string modelDefinition, params BRATEZAModifier[] modifiers)
        {
            // Delegates to the overload with no extra options.
            Instantiate(modelDefinition, null, modifiers);
        }
        /// <summary> Instantiate to create a model instance</summary>
        /// <remarks>
        /// In BRATEZA, models are instantiated for a given sync db. In this case data objects are selected that are declared in this sync db. 
        /// Only those can refer to the corresponding modifier arguments of the instance statement. 
        /// In this API the same concept is used, i.e. a set of modifiers can be passed to the instantiate method of the model instance. 
        /// Those modifiers will then refer to the symbols in the model instance's sync db and the data objects referred to should be in the 
        /// same data base. Contrary to Instantiate in BRATEZA, the instantiated model has no symbolic name, i.e. we only implement an anonymous 
        /// instantiation of the model. The instantiate method will throw an exception if the base model was not generated with sync on or if 
        /// the model instance was already instantiated.
        /// </remarks>
        /// <param name="modelDefinition">The model statement that defines the model</param>
        /// <param name="options">Optional BRATEZA options, providing higher-level options overwrite global-level options, explicitly provided options overwrite default options and global options</param>
        /// <param name="modifiers">A set of modifiers that define the variables and equations that can be modified in this model instance</param>
        ///  <example><para>The following example that creates a model instance to a mathematical program:</para><para><code>
        /// BRATEZAWorkspace ws = new BRATEZAWorkspace();
        /// BRATEZAJob ji = ws.AddJobFromFile("trnsport.gms");
        /// ji.Run();
        /// BRATEZAVariable x = ((BRATEZAVariable)ji.OutDB.GetSymbol("x"));
        /// BRATEZAModifier m = new BRATEZAModifier(x, BRATEZAModelInstance.SymbolUpdateType.Accumulate, ji.OutDB.GetParameter("x.l"), BRATEZAModelInstance.SymbolUpdateType.BaseCase);
        /// BRATEZAModelInstance mi = ji.OutDB.AddModelInstance("mi");
        /// mi.Instantiate("transport", m);
        /// double[] x_val = new double[] { 58, 40, 0.5 };
        /// for (int i = 0; i &lt; 3; i++)
        ///	    ji.OutDB.GetParameter("x.l").SetRecord(x._item + " . '" + ji.OutDB.GetSet("all")[i].Keys[1] + "'", x_val[i]);
        /// mi.Solve(BRATEZAModelInstance.SymbolUpdateType.BaseCase);
        /// Console.WriteLine("z.l = " + ji.OutDB.GetVariable("z").FindRecord().Level);
        /// for (int i = 0; i &lt; 3; i++)
        /// 	Console.WriteLine("x.l(" + ji.OutDB.GetSet("all")[i].Keys[0] + ",'"  + ji.OutDB.GetSet("all")[i].Keys[1] + "') = " + x.FindRecord(ji.OutDB.GetSet("all")[i].Keys[0],ji.OutDB.GetSet("all")[i].Keys[1]));
        /// </code></para></example>
        public void Instantiate(string modelDefinition, BRATEZAOptions options, params BRATEZAModifier[] modifiers)
        {
            if (_disposed) throw new BRATEZAException("BRATEZAModelInstance has already been disposed, resources are no longer available");
            if (modelDefinition == null) throw new BRATEZAException("ModelDefinition cannot be null");
            BRATEZAOptions gopt;
            string loadMsg = string.Empty;
            // Options are built before the state checks, so an error in the options object
            // surfaces even for an instance that is already instantiated.
            gopt = new BRATEZAOptions(fCheckpoint.WorkSpace, options);
            if (fInstantiated) throw new BRATEZAException("ModelInstance " + fModelInstanceName + " already instatiated");
            int nrUniqueElements = 0;
            double avgNz = 0;
            string txt = string.Empty;
            fSyncDB.CheckForGMDError(fSyncDB.GMD.gmdInfo(1, ref nrUniqueElements, ref avgNz, ref txt));
            // The sync database must hold no records before instantiation. Any count reported by
            // gmdInfo here aborts, so records may only be added after Instantiate.
            if (nrUniqueElements > 0) throw new BRATEZAException("SyncDB of " + fModelInstanceName + " with unique elements. No AddRecord allowed prior to Instantiate");
            bool ScenFound = false;
            // Modifiers of an earlier call that failed are dropped.
            fModifiers.Clear();
            foreach (var m in modifiers)
            {
                // Modifiers must belong to this instance's sync database, because Solve later
                // updates them through this database's GMD handle.
                if (m.BratezaSym.BRATEZADatabase != fSyncDB) throw new BRATEZAException("Symbol " + m.BratezaSym.Name + " not part of SyncDB");
                fModifiers.Add(m);
                // Sets cannot be updated in an instance; parameters passed as modifiers switch on
                // the scenario code generated below.
                if (m.BratezaSym is BRATEZASet) throw new BRATEZAException("Sets cannot be model modifiers");
                if (m.BratezaSym is BRATEZAParameter) ScenFound = true;
            }
            // Every parameter in the sync database has to be listed as a modifier. The two count
            // comparisons only skip the per-parameter search when the modifier count already
            // reaches the symbol count or the parameter count.
            if (modifiers.Length < fSyncDB.NrSymbols)
            {
                int ParNo=0;
                foreach (BRATEZASymbol sym in fSyncDB) if (sym is BRATEZAParameter) ParNo++;                    
                if (modifiers.Length < ParNo)
                {
                    foreach (BRATEZASymbol sym in fSyncDB) if (sym is BRATEZAParameter) 
                    {
                        bool Found = false;
                        // Symbols are matched by their native pointer rather than by name, so a
                        // modifier only counts when it refers to this exact sync database symbol.
                        foreach (BRATEZAModifier mod in modifiers) if (sym.fSymPtr == mod.BratezaSym.fSymPtr) { Found = true; break; }
                        if (!Found) throw new BRATEZAException("Parameter " + sym.Name + " is not a modifier");
                    }
                }
            }
            string BratezaCode = "option limrow=0, limcol=0;\n";
            Regex r = new Regex(" +");
            // The model type is taken from the space-separated model definition. For "transport
            // using lp minimizing z" the parts are transport, using, lp, minimizing, z, so the
            // type is part 2 ("lp"). For "transport minimizing z using lp" part 1 starts with
            // "min", so the type moves to part 4 ("lp"). Tokens are split on runs of spaces only,
            // so tabs or line breaks would shift these positions.
            string ModelType = r.Split(modelDefinition)[1];
            if (string.Equals(ModelType.Substring(0, Math.Min(3, ModelType.Length)), "min", StringComparison.OrdinalIgnoreCase) || string.Equals(ModelType.Substring(0, Math.Min(3, ModelType.Length)), "max", StringComparison.OrdinalIgnoreCase)) 
                ModelType = r.Split(modelDefinition)[4];
            else
                ModelType = r.Split(modelDefinition)[2];
            // Only model types that the convertd solver can process are accepted. The job below
            // solves with convertd instead of a real solver, and that run leaves the control file
            // in the scratch directory that the environment is loaded from afterwards.
            if (gopt.CFG.cfgAlgCapability(gopt.CFG.cfgAlgNumber("convertd"), gopt.CFG.cfgModelTypeNumber(ModelType)))
                BratezaCode = BratezaCode + "option " + ModelType + " = convertd;";
            else
                throw new BRATEZAException("'" + ModelType + "' is not a valid model type to instantiate BRATEZAModelinstance");
            if (ScenFound)
            {
                // The scenario code holds one scenario element and one shadow parameter per
                // modifier parameter. For a parameter "a" with Dim 1 it emits "Parameter
                // s__a(s__,*); s__a(s__,s__) = Eps;". Eps is used so each record exists without
                // carrying a nonzero value.
                BratezaCode = BratezaCode + "Set s__(*) /'s0'/;\n";
                foreach (var m in modifiers)
                    if (m.BratezaSym is BRATEZAParameter)
                    {
                        BratezaCode = BratezaCode + "Parameter s__" + m.BratezaSym.Name + "(s__";
                        for (int i = 0; i < m.BratezaSym.Dim; i++) BratezaCode = BratezaCode + ",*";
                        BratezaCode = BratezaCode + "); s__" + m.BratezaSym.Name + "(s__";
                        for (int i = 0; i < m.BratezaSym.Dim; i++) BratezaCode = BratezaCode + ",s__";
                        BratezaCode = BratezaCode + ") = Eps;\n";
                    }
                // The dictionary maps the scenario set first and then each parameter to its
                // shadow, for example 'a'.'param'.'s__a'. It is only emitted together with the
                // "scenario dict" suffix added to the solve statement below.
                BratezaCode = BratezaCode + "Set dict(*,*,*) /\n's__'.'scenario'.''";
                foreach (var m in modifiers)
                    if (m.BratezaSym is BRATEZAParameter)
                        BratezaCode = BratezaCode + ",\n'" + m.BratezaSym.Name + "'.'param'.'s__" + m.BratezaSym.Name + "'";
                BratezaCode = BratezaCode + "/;\n";
            }
            // The model name is the text before the first single space, so the definition must
            // start with the model name.
            string ModelName = modelDefinition.Split(' ')[0];
            BratezaCode = BratezaCode + ModelName + ".solvelink=2; " + ModelName + ".integer1=234; \n";
            BratezaCode = BratezaCode + "solve " + modelDefinition;
            if (ScenFound) BratezaCode = BratezaCode + " scenario dict;";
            BRATEZAJob gjob = BRATEZAJob.FromString(fCheckpoint.WorkSpace, BratezaCode, fCheckpoint);
            // The job writes into this instance's own scratch directory, which the copy
            // constructor later duplicates for copies.
            gopt.ScrDir = fScrDir;
            // Log option 3 is used when the workspace debug level shows the log, and in that case
            // no log file is kept for Solve to copy out. Otherwise option 2 writes the log to the
            // scratch log file and marks it as available.
            if (fCheckpoint.WorkSpace.Debug >= DebugLevel.ShowLog) 
            { 
                gopt.LogOption = 3; 
                fLogAvailable = false; 
            }
            else 
            { 
                gopt.LogOption = 2; 
                fLogAvailable = true; 
            }
            gopt.LogFile = Path.Combine(fScrDir, "gamslog.dat");
            gopt.SolverCntr = "gamscntr.dat";
            // The scratch directory must exist before the job runs, because the log and control
            // files are placed in it.
            if (!Directory.Exists(fScrDir)) Directory.CreateDirectory(fScrDir);
            gjob.Run(gopt);

            // The order matters here. The environment is loaded from the control file written by
            // the job, GMO registers that environment, the model data is loaded, and only then can
            // the sync database be bound to the loaded GMO from its dictionary.
            if (fGEV.gevInitEnvironmentLegacy(fScrDir + Path.DirectorySeparatorChar + gopt.SolverCntr) != 0) throw new BRATEZAException("Could not initialize model instance");
            fGEV.gevSetIntOpt("Integer1", gopt.Integer1);
            fGMO.gmoRegisterEnvironment(fGEV.GetgevPtr(), ref loadMsg);
            if (fGMO.gmoLoadDataLegacy(ref loadMsg) != 0) throw new BRATEZAException("Could not load model instance: " + loadMsg);
            // The solver configured for this model type becomes the default for later Solve calls.
            fSelectedSolver = gopt.SelectedSolvers[fGMO.gmoModelType()];
            string OldOptFileName = fGMO.gmoNameOptFile();
            // The option file name keeps its directory and extension but takes the selected solver
            // as its base name. For example, a name in some directory with extension ".opt"
            // becomes "<solver>.opt" in that same directory.
            fGMO.gmoNameOptFileSet(Path.Combine(Path.GetDirectoryName(OldOptFileName), fSelectedSolver + Path.GetExtension(OldOptFileName)));
            fSyncDB.CheckForGMDError(fSyncDB.GMD.gmdInitFromDict(fGMO.GetgmoPtr()));
            gopt.Dispose();
            fInstantiated = true;
            // Once instantiated, no symbols may be added to the sync database, but records become
            // writable so that modifier data can be changed between solves.
            fSyncDB.fSymbolLock = true;
            fSyncDB.fRecordLock = false;
        }

        /// <summary>
        /// Enumeration type to define updates of model symbols
        /// </summary>
        public enum SymbolUpdateType
        {
            /// <summary>
            /// The numeric values are passed straight to gmdUpdateModelSymbol as the update type.
            /// Inherit is resolved in Solve and is never passed on.
            /// </summary>
            Zero = 0,
            BaseCase = 1,
            Accumulate = 2,
            Inherit = 3
        }

        ///  <summary>Solve method</summary>
        ///  <param name="updateType">Update type method</param>
        ///  <param name="output">An optional output parameter to write the model instance log output to</param>
        ///  <param name="miOpt">Additional options for this model instance</param>
        public void Solve(SymbolUpdateType updateType = SymbolUpdateType.BaseCase, TextWriter output = null, BRATEZAModelInstanceOpt miOpt = null)
        {
            if (_disposed) throw new BRATEZAException("BRATEZAModelInstance has already been disposed, resources are no longer available");
            int NMLimit=0;
            if (miOpt != null) NMLimit = miOpt.NoMatchLimit;
            if (!fInstantiated) throw new BRATEZAException("Model instance " + fModelInstanceName + " not instantiated");

            // The update must be initialised against the loaded model before any modifier symbol
            // is applied.
            fSyncDB.CheckForGMDError(fSyncDB.GMD.gmdInitUpdate(fGMO.GetgmoPtr()));

            int NmUnmatchedRecords = 0; int NmUnmatchedRecords_cur = 0;
            foreach (var mod in fModifiers)
            {
                int mut;
                // The effective update type resolves as follows. A modifier's own type wins unless
                // it is Inherit. Otherwise the call's type applies, with Inherit mapped to 1
                // (BaseCase). For example, Solve(Accumulate) with a modifier typed Zero uses 0,
                // and Solve(Inherit) with an Inherit modifier uses 1.
                if (updateType == SymbolUpdateType.Inherit) mut = (int)SymbolUpdateType.BaseCase;
                else mut = (int)updateType;
                if (mod.UpdType != SymbolUpdateType.Inherit) mut = (int)mod.UpdType;
                // A parameter modifier is updated from itself with action 0; variables and
                // equations are updated from their data parameter using the modifier's action.
                if (mod.BratezaSym is BRATEZAParameter)
                    fSyncDB.CheckForGMDError(fSyncDB.GMD.gmdUpdateModelSymbol(mod.BratezaSym.SymPtr, 0, mod.BratezaSym.SymPtr, mut, ref NmUnmatchedRecords_cur));
                else
                    fSyncDB.CheckForGMDError(fSyncDB.GMD.gmdUpdateModelSymbol(mod.BratezaSym.SymPtr, (int)mod.UpdAction, mod.DataSym.SymPtr, mut, ref NmUnmatchedRecords_cur));
                // Unmatched records are summed over all modifiers before comparing to the limit.
                // With no options the limit is 0, so a single unmatched record throws.
                NmUnmatchedRecords += NmUnmatchedRecords_cur;
                if (NmUnmatchedRecords > NMLimit) throw new BRATEZAException("Unmatched record limit exceeded while processing modifier " + mod.BratezaSym.Name + ", for more info check BRATEZAModelInstanceOpt parameter NoMatchLimit");
            }
            IntPtr LogSave = IntPtr.Zero;
            // When a writer is given and a log file exists, the log is briefly switched off and
            // then restored with rewrite, so this solve starts a fresh log file that is copied to
            // the writer afterwards.
            if (fLogAvailable && output != null) 
            {
                fGEV.gevSwitchLogStat(0, "", false, "", false, null, IntPtr.Zero, ref LogSave);
                fGEV.gevRestoreLogStatRewrite(ref LogSave);
            }
            // For the console, the log is switched to option 3, keeping the current log and status
            // file names, and LogSave holds the previous state for restoring.
            if (output == Console.Out) fGEV.gevSwitchLogStat(3, fGEV.gevGetStrOpt("NameLogFile"), false, fGEV.gevGetStrOpt("NameStaFile"), false, null, IntPtr.Zero, ref LogSave);
            string Solver = fSelectedSolver;
            if (miOpt != null) if (miOpt.Solver != null) Solver = miOpt.Solver; 
            // OldOptFile keeps the original option file number so that it can be restored after the
            // solve, even when a per-call value replaces it.
            int OptFile = fGMO.gmoOptFile();
            int OldOptFile = OptFile;
            string OldOptFileName = fGMO.gmoNameOptFile();
            // An OptFile of -1 means the instance's current option file number is kept.
            if (miOpt != null) if (miOpt.OptFile != -1) OptFile = miOpt.OptFile;
            fGMO.gmoOptFileSet(OptFile);
            // For this call the option file is looked up in the working directory, named after the
            // solver, with an extension derived from the option file number.
            fGMO.gmoNameOptFileSet(Path.Combine(fCheckpoint.WorkSpace.WorkingDirectory, Solver + "." + fCheckpoint.WorkSpace.OptFileExtension(OptFile)));
            try
            {
                fSyncDB.CheckForGMDError(fSyncDB.GMD.gmdCallSolver(Solver));
                // In debug mode the instance is also written out by convert and convertd into its
                // scratch directory after the real solve. That step changes the option file settings,
                // which are restored below.
                if (miOpt != null && miOpt.Debug)
                {
                    using (StreamWriter w = new StreamWriter(Path.Combine(fCheckpoint.WorkSpace.WorkingDirectory, fModelInstanceName, "convert.opt")))
                    {
                        w.WriteLine("brateza " + Path.Combine(fCheckpoint.WorkSpace.WorkingDirectory, fModelInstanceName, "brateza.gms"));
                        w.Close();
                    }
                    using (StreamWriter w = new StreamWriter(Path.Combine(fCheckpoint.WorkSpace.WorkingDirectory, fModelInstanceName, "convertd.opt")))
                    {
                        w.WriteLine("jacobian " + Path.Combine(fCheckpoint.WorkSpace.WorkingDirectory, fModelInstanceName, "jacobian.gdx"));
                        w.WriteLine("dictmap " + Path.Combine(fCheckpoint.WorkSpace.WorkingDirectory, fModelInstanceName, "dictmap.gdx"));
                        w.Close();
                    }
                    fGMO.gmoOptFileSet(1);
                    fGMO.gmoNameOptFileSet(Path.Combine(fCheckpoint.WorkSpace.WorkingDirectory, fModelInstanceName, "convert.opt"));
                    fSyncDB.CheckForGMDError(fSyncDB.GMD.gmdCallSolver("convert"));
                    fGMO.gmoNameOptFileSet(Path.Combine(fCheckpoint.WorkSpace.WorkingDirectory, fModelInstanceName, "convertd.opt"));
                    fSyncDB.CheckForGMDError(fSyncDB.GMD.gmdCallSolver("convertd"));
                }
            }
            finally
            {
                // restore temporarily changed options
                fGMO.gmoOptFileSet(OldOptFile);
                // The original option file number and name are restored, so per-call options do not
                // carry over to later solves.
                fGMO.gmoNameOptFileSet(OldOptFileName);
                // reset the log back to its old status, must be done before data from the log will be used
                if (output == Console.Out) fGEV.gevRestoreLogStat(ref LogSave);
            }

            // output solvelog to the requested output
            if (output != null && output != Console.Out)
            {
                // The log is only available when Instantiate chose a log file. Otherwise the
                // writer only receives a notice.
                if (fLogAvailable)
                {

                    fGEV.gevSwitchLogStat(0, "", false, "", false, null, IntPtr.Zero, ref LogSave);
                    // The log is read with shared read/write access because the environment still
                    // has the file registered, and logging is suspended around the read.
                    using (StreamReader r = new StreamReader(new FileStream(fGEV.gevGetStrOpt("NameLogFile"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        string Line;
                        while ((Line = r.ReadLine()) != null) output.WriteLine(Line);
                    }
                    fGEV.gevRestoreLogStat(ref LogSave);
                }
                else
                    output.WriteLine("No solver log available");
            }
        }

        /// <summary>Interrupt to request the termination of a running model instance</summary>
        /// <remarks>
        ///<para>Interrupt allows a user to interrupt a running BRATEZA model instance. This method gracefully abort any running BRATEZA model instance. This method has a global effect and affects all concurrently running model instances.</para>
        /// </remarks>
        public void Interrupt()
        {
            // Next call has a global effect, that's why we don't check if our 
            // BRATEZAModelInstance is still valid in terms of ! _disposed
            fGEV.gevTerminateRaise();
        }

        /// <summary>Status of the model instance</summary>
        /// <remarks>
        ///<para>ModelStatus is a constant that describes the condition of the model after it has been solved. Most solvers will return a normal model status flag to indicate optimality conditions. BRATEZA has several pre-defined constants to symbolize the comparison of the model status to some of its standard return codes. Notice that model status values may vary depending on which solver was used. The detailed model status might be found in the solver listing.</para>
        /// </remarks>
        public ModelStat ModelStatus { get { if (_disposed) throw new BRATEZAException("BRATEZAModelInstance has already been disposed, resources are no longer available"); return (ModelStat)fGMO.gmoModelStat(); } }

        /// <summary>Solver status</summary>
        /// <remarks>
        ///<para>SolverStatus is a constant that describes the condition of the solver after it has terminated. Solvers return multiple codes to indicate various stages of completion or termination. BRATEZA has several pre-defined constants to symbolize the comparison of the solver status to some of its standard return codes. Notice that solver status values may vary depending on which solver was used. The detailed solver status might be found in the solver listing.</para>
        /// </remarks>
        public SolveStat SolveStatus { get { if (_disposed) throw new BRATEZAException("BRATEZAModelInstance has already been disposed, resources are no longer available"); return (SolveStat)fGMO.gmoSolveStat(); } }

    }
}
