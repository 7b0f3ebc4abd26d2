/*
 * Represents a variable symbol. One constructor wraps an existing handle, and the other adds a new
 * symbol with type code 2 and the variable type as its user info. The record methods hide the base
 * ones only to cast their result to BRATEZAVariableRecord, which MakeRecord builds for variables.
 */
using System;

namespace BRATEZA
{
  /// <summary>
  /// data object for BRATEZA variables
  /// </summary>
  public class BRATEZAVariable : BRATEZASymbol
  {
    internal BRATEZAVariable(BRATEZADatabase database, IntPtr symPtr)
      : base(database, symPtr)
    {
    }

    internal BRATEZAVariable(BRATEZADatabase database, string identifier, int dimension, VarType varType, string explanatoryText, params object[] domains)
      : base(database, identifier, dimension, explanatoryText)
    {
      // Code 2 is what BRATEZADatabase.Wrap maps back to BRATEZAVariable. The VarType value
      // travels as the symbol's user info.
      AddSymbol(2, (int)varType, domains);
    }

    public new BRATEZAVariableRecord AddRecord(params string[] keys)
    {
      return (BRATEZAVariableRecord)base.AddRecord(keys);
    }

    public new BRATEZAVariableRecord FindRecord(params string[] keys)
    {
      return (BRATEZAVariableRecord)base.FindRecord(keys);
    }

    public new BRATEZAVariableRecord MergeRecord(params string[] keys)
    {
      return (BRATEZAVariableRecord)base.MergeRecord(keys);
    }

    /// <summary>
    /// A call with no arguments still binds to this overload. SliceRecord turns the empty slice
    /// into null, which gives the first record of the whole variable.
    /// </summary>
    public new BRATEZAVariableRecord FirstRecord(params string[] slice)
    {
      return (BRATEZAVariableRecord)base.FirstRecord(slice);
    }

    public new BRATEZAVariableRecord LastRecord(params string[] slice)
    {
      return (BRATEZAVariableRecord)base.LastRecord(slice);
    }
  }
}
