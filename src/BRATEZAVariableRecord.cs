using System;

namespace BRATEZA
{
    /// <summary>
    /// This class is derived from <see cref="BRATEZASymbolRecord"/>
    /// and represents a record in a <see cref="BRATEZAVariable"/> object. It provides
    /// special access to the <see cref="BRATEZAVariable"/> object with strong typing as well as
    /// access to level, marginal, upper, lower and scale values contained in
    /// the records of the <see cref="BRATEZAVariable"/> object.
    /// </summary>
    public class BRATEZAVariableRecord : BRATEZASymbolRecord
    {
        /// <summary>
        /// Parent <see cref="BRATEZAVariable"/> object.
        /// </summary>
        public BRATEZAVariable Variable { get { return (BRATEZAVariable)fSymbol; } }

        /// <summary>
        /// Constructor used internally.
        /// </summary>
        /// <param name="variable">parent <see cref="BRATEZAVariable"/> object</param>
        /// <param name="symIterPtr">iterator pointer of the <see cref="BRATEZAVariable"/> object</param>
        internal BRATEZAVariableRecord(BRATEZAVariable variable, IntPtr symIterPtr)
            : base(variable, symIterPtr)
        {
        }

        /// <summary>
        /// Constructor used internally for records of equations, which have the same values.
        /// </summary>
        internal BRATEZAVariableRecord(BRATEZASymbol symbol, IntPtr symIterPtr)
            : base(symbol, symIterPtr)
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="record">original <see cref="BRATEZAVariableRecord"/></param>
        public BRATEZAVariableRecord(BRATEZAVariableRecord record)
            : base(record)
        {
        }

        /// <summary>
        /// Get/Set level value of the <see cref="BRATEZAVariableRecord"/>
        /// </summary>
        public double Level
        {
            // Reads go through the record's current iterator position; if the data layer reports
            // failure the getter returns NaN instead of throwing, so callers must test with
            // double.IsNaN rather than compare for equality.
            get
            {
                double value = 0;
                // The getter's NaN result can't be told apart from a level that was really stored
                // as NaN.
                return fSymbol.BRATEZADatabase.GMD.gmdGetLevel(fSymIterPtr, ref value) ? value : double.NaN;
            }
            // Unlike the getter, a failed write is passed to CheckForGMDError, so setting can
            // raise where getting only yields NaN.
            set { fSymbol.BRATEZADatabase.CheckForGMDError(fSymbol.BRATEZADatabase.GMD.gmdSetLevel(fSymIterPtr, value)); }
        }

        /// <summary>
        /// Get/Set marginal value of the <see cref="BRATEZAVariableRecord"/>.
        /// </summary>
        public double Marginal
        {
            // Same contract as Level: a failed read gives NaN, a failed write goes through
            // CheckForGMDError.
            get
            {
                double value = 0;
                return fSymbol.BRATEZADatabase.GMD.gmdGetMarginal(fSymIterPtr, ref value) ? value : double.NaN;
            }
            set { fSymbol.BRATEZADatabase.CheckForGMDError(fSymbol.BRATEZADatabase.GMD.gmdSetMarginal(fSymIterPtr, value)); }
        }

        /// <summary>
        /// Get/Set upper value of the <see cref="BRATEZAVariableRecord"/>.
        /// </summary>
        public double Upper
        {
            // Same contract as Level: a failed read gives NaN, a failed write goes through
            // CheckForGMDError.
            get
            {
                double value = 0;
                return fSymbol.BRATEZADatabase.GMD.gmdGetUpper(fSymIterPtr, ref value) ? value : double.NaN;
            }
            set { fSymbol.BRATEZADatabase.CheckForGMDError(fSymbol.BRATEZADatabase.GMD.gmdSetUpper(fSymIterPtr, value)); }
        }

        /// <summary>
        /// Get/Set lower value of the <see cref="BRATEZAVariableRecord"/>.
        /// </summary>
        public double Lower
        {
            // Same contract as Level: a failed read gives NaN, a failed write goes through
            // CheckForGMDError.
            get
            {
                double value = 0;
                return fSymbol.BRATEZADatabase.GMD.gmdGetLower(fSymIterPtr, ref value) ? value : double.NaN;
            }
            set { fSymbol.BRATEZADatabase.CheckForGMDError(fSymbol.BRATEZADatabase.GMD.gmdSetLower(fSymIterPtr, value)); }
        }

        /// <summary>
        /// Get/Set scale value of the <see cref="BRATEZAVariableRecord"/>.
        /// </summary>
        public double Scale
        {
            // Same contract as Level: a failed read gives NaN, a failed write goes through
            // CheckForGMDError.
            get
            {
                double value = 0;
                return fSymbol.BRATEZADatabase.GMD.gmdGetScale(fSymIterPtr, ref value) ? value : double.NaN;
            }
            set { fSymbol.BRATEZADatabase.CheckForGMDError(fSymbol.BRATEZADatabase.GMD.gmdSetScale(fSymIterPtr, value)); }
        }
    }
}
