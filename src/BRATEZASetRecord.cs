/*
 * Wraps one record of a set symbol and exposes its element text, which is read and written through
 * the owning database's GMD handle at the record's iterator position.
 */
using System;

namespace BRATEZA
{
    public class BRATEZASetRecord : BRATEZASymbolRecord
    {
        public BRATEZASet Set { get { return (BRATEZASet)this.fSymbol; } }
        internal BRATEZASetRecord(BRATEZASet set, IntPtr symIterPtr) : base(set, symIterPtr) { }
        public BRATEZASetRecord(BRATEZASetRecord record) 
            : base(record) 
        { }

        public string Text 
        {
            get 
            { 
                string value = String.Empty;
                // The read status goes to CheckForGMDError before the text is returned.
                fSymbol.BRATEZADatabase.CheckForGMDError(fSymbol.BRATEZADatabase.GMD.gmdGetElemText(fSymIterPtr, ref value));
                return value; 
            }
            set
            {
                this.fSymbol.BRATEZADatabase.CheckForGMDError(this.fSymbol.BRATEZADatabase.GMD.gmdSetElemText(this.fSymIterPtr, value));
            }
        }
    }

}
