using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BRATEZA
{
  /// <summary>
  /// data object for BRATEZA parameters
  /// </summary>
  public class BRATEZAParameter : BRATEZASymbol, System.Collections.IEnumerable
  {
    /// <summary>
    /// Wraps a symbol already present in the database; nothing is added.
    /// </summary>
    internal BRATEZAParameter(BRATEZADatabase database, IntPtr symPtr)
      : base(database, symPtr)
    {
    }

    /// <summary>
    /// Creates a new symbol. With no domains it is added without domain information. Otherwise each
    /// of the fDim index positions takes either a set or a domain name.
    /// </summary>
    internal BRATEZAParameter(BRATEZADatabase database, string identifier, int dimension, string explanatoryText, params object[] domains)
      : base(database, identifier, dimension, explanatoryText)
    {
      if ((domains == null) || (domains.Length == 0))
      {
        fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdAddSymbol(fName, fDim, 1,
          0, fText, ref fSymPtr));
        return;
      }

      object[] dom;
      IntPtr[] domPtr = new IntPtr[fDim];
      string[] domNames = new string[fDim];

      // A single List argument is unpacked, so callers can pass a list instead of separate
      // arguments. Any other shape is read as one domain per index position.
      if ((domains.Length == 1) && (domains[0] is List<BRATEZASet>))
        dom = ((List<BRATEZASet>)domains[0]).ToArray();
      else if ((domains.Length == 1) && (domains[0] is List<string>))
        dom = ((List<string>)domains[0]).ToArray();
      else
        dom = domains;

      // Only the first fDim entries are read, and each position fills only one of the two arrays.
      // For example, (setI, "j") with dimension 2 gives domPtr {setI pointer, IntPtr.Zero} and
      // domNames {null, "j"}.
      for (int i = 0; i < fDim; i++)
      {
        if (dom[i] is BRATEZASet)
          domPtr[i] = ((BRATEZASet)dom[i]).fSymPtr;
        else if (dom[i] is string)
          domNames[i] = (string)dom[i];
        else
          throw new BRATEZAException("Domain must be BRATEZASet or string but saw " + dom[i].GetType() +
            " on index " + i);
      }

      fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdAddSymbolX(fName, fDim, 1,
        0, fText, ref domPtr[0], domNames, ref fSymPtr));
    }

    private void AddRecords(IDictionary<string, double> data)
    {
      // The lock is checked before any record is written, so a locked database is left unchanged.
      if (fBRATEZADatabase.fRecordLock)
        throw (new BRATEZAException("Cannot add data records to record-locked database"));

      if (1 != fDim)
      {
        throw new BRATEZAException("Dimension must be 1");
      }

      foreach (KeyValuePair<string, double> item in data)
      {
        IntPtr recPtr = IntPtr.Zero;
        // The level is set through the pointer this call returns, so these two calls must stay in
        // this order.
        fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdAddRecord(fSymPtr,
          new string[] { item.Key }, ref recPtr));
        fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdSetLevel(recPtr,
          item.Value));
      }
    }

    private void AddRecords(IDictionary<Collection<string>, double> data)
    {
      if (fBRATEZADatabase.fRecordLock)
        throw (new BRATEZAException("Cannot add data records to record-locked database"));

      // Dimension is checked per key, so records added before a mismatched key remain in place
      // when the exception is thrown.
      foreach (KeyValuePair<Collection<string>, double> item in data)
      {
        if (item.Key.Count != fDim)
          throw (new BRATEZAException("Different dimensions: " + item.Key.Count + " vs. " + fDim));
        // Copies the key into an array of exactly fDim strings for the native call.
        string[] keys = new string[fDim];
        for (int i = 0; i < fDim; ++i)
          keys[i] = item.Key[i];

        IntPtr recPtr = IntPtr.Zero;
        fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdAddRecord(fSymPtr,
          keys, ref recPtr));
        fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdSetLevel(recPtr,
          item.Value));
      }
    }

    /// <summary>
    /// Add a data record to the BRATEZA parameter using double fData values
    /// </summary>
    /// <param name="keys">String keys to identify record</param>
    /// <returns>Data object for new record</returns>
    public new BRATEZAParameterRecord AddRecord(params string[] keys)
    {
      // Hides the base method only to return the typed record. The cast throws
      // InvalidCastException if the base returns another record type.
      return (BRATEZAParameterRecord)base.AddRecord(keys);
    }

    /// <summary>
    /// Find a data record with the given keys
    /// </summary>
    /// <param name="keys">String keys to identify record</param>
    /// <returns>Data object for record</returns>
    public new BRATEZAParameterRecord FindRecord(params string[] keys)
    {
      return (BRATEZAParameterRecord)base.FindRecord(keys);
    }

    /// <summary>
    /// Find a data record with the given keys. Create a new one with default data if the
    /// record is not present.
    /// </summary>
    /// <param name="keys">String keys to identify record</param>
    /// <returns>Data object for record</returns>
    public new BRATEZAParameterRecord MergeRecord(params string[] keys)
    {
      return (BRATEZAParameterRecord)base.MergeRecord(keys);
    }

    /// <summary>
    /// Get the first data record from the symbol
    /// </summary>
    /// <returns>Data object for first record</returns>
    public new BRATEZAParameterRecord FirstRecord()
    {
      return (BRATEZAParameterRecord)base.FirstRecord();
    }

    /// <summary>
    /// Get the first data record from the symbol that matches the slice 
    /// </summary>
    /// <param name="slice">String pattern that the record keys must match. An asterisk can be used to retrieve all keys</param>
    /// <returns>Data object for first record</returns>
    public new BRATEZAParameterRecord FirstRecord(params string[] slice)
    {
      return (BRATEZAParameterRecord)base.FirstRecord(slice);
    }

    /// <summary>
    /// Get the last record from the symbol
    /// </summary>
    /// <returns>Data object for last record</returns>
    public new BRATEZAParameterRecord LastRecord()
    {
      return (BRATEZAParameterRecord)base.LastRecord();
    }

    /// <summary>
    /// Get the last record from the symbol that matches the slice
    /// </summary>
    /// <param name="slice">String pattern that the record keys must match. An asterisk can be used to retrieve all keys</param>
    /// <returns>Data object for last record</returns>
    public new BRATEZAParameterRecord LastRecord(params string[] slice)
    {
      return (BRATEZAParameterRecord)base.LastRecord(slice);
    }
  }
}
