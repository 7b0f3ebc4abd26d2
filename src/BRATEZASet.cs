using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BRATEZA
{
  /// <summary>
  /// data object for BRATEZA sets
  /// </summary>
  public class BRATEZASet : BRATEZASymbol
  {
    /// <summary>
    /// Wraps a symbol already present in the database; nothing is added.
    /// </summary>
    internal BRATEZASet(BRATEZADatabase database, IntPtr symPtr)
      : base(database, symPtr)
    {
    }
    internal BRATEZASet(BRATEZADatabase database, string identifier, int dimension, string explanatoryText, params object[] domains)
      : base(database, identifier, dimension, explanatoryText)
    {
      // Null or empty domains add the symbol without domain information. Any domains given must
      // cover every one of the fDim positions.
      if ((domains == null) || (domains.Length == 0))
      {
        fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdAddSymbol(fName, fDim, 0,
          0, fText, ref fSymPtr));
        return;
      }

      object[] dom;
      IntPtr[] domPtr = new IntPtr[fDim];
      string[] domNames = new string[fDim];

      // A lone List<BRATEZASet> or List<string> is expanded into per-position domains. A list of
      // any other element type falls through and is treated as a single domain object.
      if ((domains.Length == 1) && (domains[0] is List<BRATEZASet>))
        dom = ((List<BRATEZASet>)domains[0]).ToArray();
      else if ((domains.Length == 1) && (domains[0] is List<string>))
        dom = ((List<string>)domains[0]).ToArray();
      else
        dom = domains;

      for (int i = 0; i < fDim; i++)
      {
        // A set domain contributes its fSymPtr, so that set must already have been created in the
        // database.
        if (dom[i] is BRATEZASet)
          domPtr[i] = ((BRATEZASet)dom[i]).fSymPtr;
        else if (dom[i] is string)
          domNames[i] = (string)dom[i];
        else
          throw new BRATEZAException("Domain must be BRATEZASet or string but saw " + dom[i].GetType() +
            " on index " + i);
      }

      fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdAddSymbolX(fName, fDim, 0,
        0, fText, ref domPtr[0], domNames, ref fSymPtr));
    }

    private void AddRecords(IDictionary<string, string> data)
    {
      if (fBRATEZADatabase.fRecordLock)
        throw (new BRATEZAException("Cannot add data records to record-locked database"));

      // The single-dimension check runs before the loop, so a wrong dimension adds no records at
      // all.
      if (1 != fDim)
      {
        throw new BRATEZAException("Dimension must be 1");
      }

      foreach (KeyValuePair<string, string> item in data)
      {
        IntPtr recPtr = IntPtr.Zero;
        fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdAddRecord(fSymPtr,
          new string[] { item.Key }, ref recPtr));
        // The element text is attached through the pointer returned by the add call, so the add
        // must come first.
        fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdSetElemText(recPtr,
          item.Value));
      }
    }

    private void AddRecords(IDictionary<Collection<string>, string> data)
    {
      if (fBRATEZADatabase.fRecordLock)
        throw (new BRATEZAException("Cannot add data records to record-locked database"));

      // Unlike the string-keyed overload, this checks each key's length inside the loop. A
      // mismatch is raised only after earlier entries are already stored.
      foreach (KeyValuePair<Collection<string>, string> item in data)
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
        fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdSetElemText(recPtr,
          item.Value));
      }
    }

    /// <summary>
    /// Add a data record to the BRATEZA set using string fData values
    /// </summary>
    /// <param name="keys">String keys to identify record</param>
    /// <returns>Data object for new record</returns>
    public new BRATEZASetRecord AddRecord(params string[] keys)
    {
      // Hides the base method only to return BRATEZASetRecord. The cast throws
      // InvalidCastException if the base returns another record type.
      return (BRATEZASetRecord)base.AddRecord(keys);
    }

    /// <summary>
    /// Find a data record with the given keys
    /// </summary>
    /// <param name="keys">String keys to identify record</param>
    /// <returns>Data object for record</returns>
    public new BRATEZASetRecord FindRecord(params string[] keys)
    {
      return (BRATEZASetRecord)base.FindRecord(keys);
    }

    /// <summary>
    /// Find a data record with the given keys. Create a new one with default data if the
    /// record is not present.
    /// </summary>
    /// <param name="keys">String keys to identify record</param>
    /// <returns>Data object for record</returns>
    public new BRATEZASetRecord MergeRecord(params string[] keys)
    {
      return (BRATEZASetRecord)base.MergeRecord(keys);
    }

    /// <summary>
    /// Get the first data record from the symbol
    /// </summary>
    /// <returns>Data object for first record</returns>
    public new BRATEZASetRecord FirstRecord()
    {
      return (BRATEZASetRecord)base.FirstRecord();
    }

    /// <summary>
    /// Get the first data record from the symbol that matches the slice 
    /// </summary>
    /// <param name="slice">String pattern that the record keys must match. An asterisk can be used to retrieve all keys</param>
    /// <returns>Data object for first record</returns>
    public new BRATEZASetRecord FirstRecord(params string[] slice)
    {
      return (BRATEZASetRecord)base.FirstRecord(slice);
    }

    /// <summary>
    /// Get the last record from the symbol
    /// </summary>
    /// <returns>Data object for last record</returns>
    public new BRATEZASetRecord LastRecord()
    {
      return (BRATEZASetRecord)base.LastRecord();
    }

    /// <summary>
    /// Get the last record from the symbol that matches the slice
    /// </summary>
    /// <param name="slice">String pattern that the record keys must match. An asterisk can be used to retrieve all keys</param>
    /// <returns>Data object for last record</returns>
    public new BRATEZASetRecord LastRecord(params string[] slice)
    {
      return (BRATEZASetRecord)base.LastRecord(slice);
    }
  }
}
