/*
 * Holds a gmd handle and presents it as a collection of symbols. The Add methods build new set,
 * parameter, variable and equation objects, which add themselves through this database's handle.
 * Lookups by name or by index wrap an existing symbol handle in the class that matches its type
 * code. Every gmd call returns a success flag, and CheckForGMDError turns a false flag into a
 * BRATEZAException carrying the handle's last error text. The two lock flags are read by the
 * symbol classes before they add symbols or records.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BRATEZA
{
    /// <summary>
    /// A database of sets, parameters, variables and equations with their records.
    /// </summary>
    public class BRATEZADatabase : IEnumerable<BRATEZASymbol>
    {
        private gmdcs fGMD;
        private string fName;

        /// <summary>
        /// While set, records may not be added.
        /// </summary>
        internal bool fRecordLock;

        /// <summary>
        /// While set, symbols may not be added.
        /// </summary>
        internal bool fSymbolLock;

        /// <summary>
        /// A new database, holding copies of the symbols and records of sourceDatabase when one is given.
        /// </summary>
        internal BRATEZADatabase(BRATEZAWorkspace workspace, BRATEZADatabase sourceDatabase, string databaseName, bool symbolLock)
        {
            // The message is printed only when the workspace's debug level is above Off.
            workspace.DebugOut("---- Entering BRATEZADatabase constructor ----", (int)DebugLevel.Off);
            fName = databaseName;
            fGMD = new gmdcs();
            if (sourceDatabase != null)
                CheckForGMDError(fGMD.gmdCopySymbols(sourceDatabase.fGMD));
            fSymbolLock = symbolLock;
        }

        public string Name { get { return fName; } }

        /// <summary>
        /// The raw handle that the symbol and record classes call directly, with this database
        /// checking their results.
        /// </summary>
        internal gmdcs GMD { get { return fGMD; } }

        /// <summary>
        /// Throws the database's last error when a gmd call failed.
        /// </summary>
        internal void CheckForGMDError(bool ok)
        {
            if (!ok) throw new BRATEZAException(fGMD.gmdGetLastError());
        }

        public int NrSymbols
        {
            get
            {
                int count = 0;
                double dummy = 0;
                string txt = string.Empty;
                // The symbol count is read from gmdInfo's integer output for query 0. The double
                // and string outputs are discarded.
                CheckForGMDError(fGMD.gmdInfo(0, ref count, ref dummy, ref txt));
                return count;
            }
        }

        /// <summary>
        /// Each Add method leaves the work to the symbol constructor. That constructor throws while
        /// fSymbolLock is set, then adds the symbol through AddSymbol, where the domains must be
        /// sets or names, one per dimension.
        /// </summary>
        public BRATEZASet AddSet(string identifier, int dimension, string explanatoryText = "", params object[] domains)
        {
            return new BRATEZASet(this, identifier, dimension, explanatoryText, domains);
        }

        public BRATEZAParameter AddParameter(string identifier, int dimension, string explanatoryText = "", params object[] domains)
        {
            return new BRATEZAParameter(this, identifier, dimension, explanatoryText, domains);
        }

        public BRATEZAVariable AddVariable(string identifier, int dimension, VarType varType, string explanatoryText = "", params object[] domains)
        {
            return new BRATEZAVariable(this, identifier, dimension, varType, explanatoryText, domains);
        }

        public BRATEZAEquation AddEquation(string identifier, int dimension, EquType equType, string explanatoryText = "", params object[] domains)
        {
            return new BRATEZAEquation(this, identifier, dimension, equType, explanatoryText, domains);
        }

        /// <summary>
        /// Wraps a symbol handle in the class of its type.
        /// </summary>
        private BRATEZASymbol Wrap(IntPtr symPtr)
        {
            string name = null, text = null;
            int dim = 0, type = 0;
            CheckForGMDError(fGMD.gmdSymbolInfo(symPtr, ref name, ref dim, ref type, ref text));
            // The type codes are 0 for a set, 1 for a parameter and 2 for a variable. Any other
            // code becomes an equation, which covers the 3 that BRATEZAEquation passes to
            // AddSymbol.
            switch (type)
            {
                case 0: return new BRATEZASet(this, symPtr);
                case 1: return new BRATEZAParameter(this, symPtr);
                case 2: return new BRATEZAVariable(this, symPtr);
                default: return new BRATEZAEquation(this, symPtr);
            }
        }

        private T GetSymbol<T>(string identifier) where T : BRATEZASymbol
        {
            IntPtr symPtr = IntPtr.Zero;
            // A name that is not found fails here with gmd's own error text, before any wrapping.
            CheckForGMDError(fGMD.gmdFindSymbol(identifier, ref symPtr));
            // The as cast gives null when the wrapped class differs, for example GetVariable on a
            // parameter name. That case is then reported with the identifier and the wanted class
            // name.
            T sym = Wrap(symPtr) as T;
            if (sym == null) throw new BRATEZAException("Symbol " + identifier + " is not a " + typeof(T).Name);
            return sym;
        }

        public BRATEZAParameter GetParameter(string identifier) { return GetSymbol<BRATEZAParameter>(identifier); }

        public BRATEZAVariable GetVariable(string identifier) { return GetSymbol<BRATEZAVariable>(identifier); }

        public BRATEZAEquation GetEquation(string identifier) { return GetSymbol<BRATEZAEquation>(identifier); }

        public IEnumerator<BRATEZASymbol> GetEnumerator()
        {
            // NrSymbols is read again on every pass, so each step costs a gmdInfo call. Because
            // the iterator is lazy, symbols are wrapped only as they are reached, at indices 0 to
            // count-1.
            for (int i = 0; i < NrSymbols; i++)
            {
                IntPtr symPtr = IntPtr.Zero;
                CheckForGMDError(fGMD.gmdGetSymbolByIndex(i, ref symPtr));
                yield return Wrap(symPtr);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
