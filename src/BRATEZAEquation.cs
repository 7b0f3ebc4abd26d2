/*
 * Represents an equation symbol. One constructor wraps an existing handle, and the other adds a
 * new symbol with type code 3 and the equation type as its user info. The record methods hide the
 * base ones only to cast their result to BRATEZAEquationRecord, which is the class the base's
 * MakeRecord builds for an equation.
 */
using System;

namespace BRATEZA
{
  /// <summary>
  /// data object for BRATEZA equations
  /// </summary>
  public class BRATEZAEquation : BRATEZASymbol
  {
    internal BRATEZAEquation(BRATEZADatabase database, IntPtr symPtr)
      : base(database, symPtr)
    {
    }

    internal BRATEZAEquation(BRATEZADatabase database, string identifier, int dimension, EquType equType, string explanatoryText, params object[] domains)
      : base(database, identifier, dimension, explanatoryText)
    {
      // Code 3 is what BRATEZADatabase.Wrap later maps back to an equation, since any code above 2
      // becomes one.
      AddSymbol(3, (int)equType, domains);
    }

    public new BRATEZAEquationRecord AddRecord(params string[] keys)
    {
      return (BRATEZAEquationRecord)base.AddRecord(keys);
    }

    public new BRATEZAEquationRecord FindRecord(params string[] keys)
    {
      return (BRATEZAEquationRecord)base.FindRecord(keys);
    }

    public new BRATEZAEquationRecord MergeRecord(params string[] keys)
    {
      return (BRATEZAEquationRecord)base.MergeRecord(keys);
    }

    /// <summary>
    /// A call with no arguments still binds to this overload. SliceRecord turns the empty slice
    /// into null, which gives the first record of the whole equation.
    /// </summary>
    public new BRATEZAEquationRecord FirstRecord(params string[] slice)
    {
      return (BRATEZAEquationRecord)base.FirstRecord(slice);
    }

    public new BRATEZAEquationRecord LastRecord(params string[] slice)
    {
      return (BRATEZAEquationRecord)base.LastRecord(slice);
    }
  }
}
