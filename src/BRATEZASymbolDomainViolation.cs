using System;

namespace BRATEZA
{
    /// <summary>
    /// Pairs a record that violates its symbol's domain with per-index flags showing which
    /// positions are out of domain.
    /// </summary>
    public class BRATEZASymbolDomainViolation
    {
        /// <summary>
        /// Record violating the domain of its symbol.
        /// </summary>
        private BRATEZASymbolRecord fViolRec;

        /// <summary>
        /// Flags telling which indexes of the record violate the domain.
        /// </summary>
        private bool[] fViolInd;

        internal BRATEZASymbolDomainViolation(bool[] violInd, BRATEZASymbolRecord violRec)
        {
            this.fViolRec = violRec;
            this.fViolInd = violInd;
        }

        /// <summary>
        /// Access to the record violating the domain.
        /// </summary>
        public BRATEZASymbolRecord ViolRec
        {
            get { return this.fViolRec; }
        }

        /// <summary>
        /// Access to the flags telling which indexes violate the domain.
        /// </summary>
        public bool[] ViolInd
        {
            // The array is returned as stored, not copied, so callers who change it change this
            // object's flags.
            get { return this.fViolInd; }
        }
    }
}
