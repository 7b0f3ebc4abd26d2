/*
 * Wraps one record of a parameter symbol, reading and writing its level through the owning
 * database's GMD handle at the record's iterator position.
 */
using System;

namespace BRATEZA
{
    public class BRATEZAParameterRecord : BRATEZASymbolRecord
    {
        public BRATEZAParameter Parameter { get { return (BRATEZAParameter)this.fSymbol; } }
        internal BRATEZAParameterRecord(BRATEZAParameter parameter, IntPtr symIterPtr)
            : base(parameter, symIterPtr)
        { }

        public BRATEZAParameterRecord(BRATEZAParameterRecord record)
            : base(record)
        { }

        /// <summary>
        /// Gets/Sets the Level value of a BRATEZAParameter record
        /// </summary>
        public double Value
        {
            get
            {
                double value = 0.0;
                // A failed read returns NaN instead of raising, so callers must test with
                // Double.IsNaN, while the setter passes its status to CheckForGMDError.
                if (fSymbol.BRATEZADatabase.GMD.gmdGetLevel(this.fSymIterPtr, ref value))
                    return value;
                else
                    return Double.NaN;
            }
            set
            {
                this.fSymbol.BRATEZADatabase.CheckForGMDError(this.fSymbol.BRATEZADatabase.GMD.gmdSetLevel(this.fSymIterPtr, value));
            }
        }
    }
}
