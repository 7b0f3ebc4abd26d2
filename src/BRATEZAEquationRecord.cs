using System;

namespace BRATEZA
{
    /// <summary>
    /// A record of a <see cref="BRATEZAEquation"/>, with the level, marginal, lower, upper and scale
    /// values that records of variables have.
    /// </summary>
    public class BRATEZAEquationRecord : BRATEZAVariableRecord
    {
        public BRATEZAEquation Equation { get { return (BRATEZAEquation)fSymbol; } }

        internal BRATEZAEquationRecord(BRATEZAEquation equation, IntPtr symIterPtr)
            : base(equation, symIterPtr)
        { }

        public BRATEZAEquationRecord(BRATEZAEquationRecord record)
            : base(record)
        { }
    }
}
