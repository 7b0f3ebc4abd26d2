using System;

namespace BRATEZA
{
    /// <summary>
    /// Base of the records of a BRATEZASymbol: the record a record handle points at.
    /// </summary>
    public class BRATEZASymbolRecord
    {
        protected BRATEZASymbol fSymbol;
        protected IntPtr fSymIterPtr = IntPtr.Zero;

        internal BRATEZASymbolRecord(BRATEZASymbol symbol, IntPtr symIterPtr)
        {
            fSymbol = symbol;
            fSymIterPtr = symIterPtr;
        }

        /// <summary>
        /// Copy Constructor: a second handle on the same record
        /// </summary>
        public BRATEZASymbolRecord(BRATEZASymbolRecord record)
        {
            fSymbol = record.fSymbol;
            fSymbol.BRATEZADatabase.CheckForGMDError(fSymbol.BRATEZADatabase.GMD.gmdCopySymbolIterator(record.fSymIterPtr, ref fSymIterPtr));
        }

        ~BRATEZASymbolRecord()
        {
            if (fSymIterPtr != IntPtr.Zero)
                gmdcs.dll_gmdFreeSymbolIterator(IntPtr.Zero, fSymIterPtr);
        }

        /// <summary>
        /// Labels of the record, one per dimension of its symbol
        /// </summary>
        public string[] Keys
        {
            get
            {
                string[] keys = null;
                fSymbol.BRATEZADatabase.CheckForGMDError(fSymbol.BRATEZADatabase.GMD.gmdGetKeys(fSymIterPtr, ref keys));
                return keys;
            }
        }
    }
}
