using System;
using System.Collections;
using System.Collections.Generic;

namespace BRATEZA
{
  /// <summary>
  /// Base of the data objects of a BRATEZADatabase: sets, parameters, variables and equations
  /// </summary>
  public class BRATEZASymbol : IEnumerable
  {
    internal BRATEZADatabase fBRATEZADatabase;
    internal IntPtr fSymPtr = IntPtr.Zero;
    protected string fName;
    protected int fDim;
    protected string fText;

    /// <summary>
    /// Wraps a symbol already present in the database.
    /// </summary>
    internal BRATEZASymbol(BRATEZADatabase database, IntPtr symPtr)
    {
      int type = 0;
      fBRATEZADatabase = database;
      fSymPtr = symPtr;
      database.CheckForGMDError(database.GMD.gmdSymbolInfo(symPtr, ref fName, ref fDim, ref type, ref fText));
    }

    /// <summary>
    /// Prepares a new symbol; the derived constructor adds it to the database.
    /// </summary>
    internal BRATEZASymbol(BRATEZADatabase database, string identifier, int dimension, string explanatoryText)
    {
      if (database.fSymbolLock)
        throw new BRATEZAException("Cannot add symbols to symbol-locked database");
      fBRATEZADatabase = database;
      fName = identifier;
      fDim = dimension;
      fText = explanatoryText;
    }

    /// <summary>
    /// Adds the symbol with type and user info (VarType or EquType) and its domains, given as in
    /// BRATEZASet: sets, names, or one list of either.
    /// </summary>
    internal void AddSymbol(int type, int userInfo, object[] domains)
    {
      if ((domains == null) || (domains.Length == 0))
      {
        fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdAddSymbol(fName, fDim, type, userInfo, fText, ref fSymPtr));
        return;
      }
      IntPtr[] domPtr = new IntPtr[fDim];
      string[] domNames = new string[fDim];
      object[] dom = domains;
      if ((domains.Length == 1) && (domains[0] is List<BRATEZASet>))
        dom = ((List<BRATEZASet>)domains[0]).ToArray();
      else if ((domains.Length == 1) && (domains[0] is List<string>))
        dom = ((List<string>)domains[0]).ToArray();
      for (int i = 0; i < fDim; i++)
      {
        if (dom[i] is BRATEZASet)
          domPtr[i] = ((BRATEZASet)dom[i]).fSymPtr;
        else if (dom[i] is string)
          domNames[i] = (string)dom[i];
        else
          throw new BRATEZAException("Domain must be BRATEZASet or string but saw " + dom[i].GetType() + " on index " + i);
      }
      fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdAddSymbolX(fName, fDim, type, userInfo, fText, ref domPtr[0], domNames, ref fSymPtr));
    }

    public string Name { get { return fName; } }
    public int Dim { get { return fDim; } }
    public IntPtr SymPtr { get { return fSymPtr; } }
    public BRATEZADatabase BRATEZADatabase { get { return fBRATEZADatabase; } }

    /// <summary>
    /// Wraps a record handle in the record class of this symbol.
    /// </summary>
    private BRATEZASymbolRecord MakeRecord(IntPtr recPtr)
    {
      if (this is BRATEZAVariable) return new BRATEZAVariableRecord((BRATEZAVariable)this, recPtr);
      if (this is BRATEZAEquation) return new BRATEZAEquationRecord((BRATEZAEquation)this, recPtr);
      if (this is BRATEZAParameter) return new BRATEZAParameterRecord((BRATEZAParameter)this, recPtr);
      return new BRATEZASetRecord((BRATEZASet)this, recPtr);
    }

    private void CheckDim(string[] keys)
    {
      if (keys.Length != fDim)
        throw new BRATEZAException("Different dimensions: " + keys.Length + " vs. " + fDim);
    }

    private delegate bool RecordCall(IntPtr symPtr, string[] keys, ref IntPtr recPtr);

    /// <summary>
    /// Checks the record lock (for a call that adds) and the dimension, and wraps the record the call gives.
    /// </summary>
    private BRATEZASymbolRecord Record(RecordCall call, string[] keys, bool adds)
    {
      if (adds && fBRATEZADatabase.fRecordLock)
        throw new BRATEZAException("Cannot add data records to record-locked database");
      CheckDim(keys);
      IntPtr recPtr = IntPtr.Zero;
      fBRATEZADatabase.CheckForGMDError(call(fSymPtr, keys, ref recPtr));
      return MakeRecord(recPtr);
    }

    public BRATEZASymbolRecord AddRecord(params string[] keys) { return Record(fBRATEZADatabase.GMD.gmdAddRecord, keys, true); }

    public BRATEZASymbolRecord FindRecord(params string[] keys) { return Record(fBRATEZADatabase.GMD.gmdFindRecord, keys, false); }

    /// <summary>
    /// The record with the given keys, added with default values when it is not there.
    /// </summary>
    public BRATEZASymbolRecord MergeRecord(params string[] keys) { return Record(fBRATEZADatabase.GMD.gmdMergeRecord, keys, true); }

    /// <summary>
    /// Removes the record with the given keys.
    /// </summary>
    public void DeleteRecord(params string[] keys)
    {
      if (fBRATEZADatabase.fRecordLock)
        throw new BRATEZAException("Cannot remove data records from record-locked database");
      CheckDim(keys);
      fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdDeleteRecord(fSymPtr, keys));
    }

    private BRATEZASymbolRecord SliceRecord(string[] slice, bool last)
    {
      if (slice != null && slice.Length == 0) slice = null;
      if (slice != null) CheckDim(slice);
      IntPtr recPtr = IntPtr.Zero;
      fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdFindRecordSlice(fSymPtr, slice, last, ref recPtr));
      return MakeRecord(recPtr);
    }

    public BRATEZASymbolRecord FirstRecord() { return SliceRecord(null, false); }

    /// <summary>
    /// First record whose keys match the slice; "*" matches any label.
    /// </summary>
    public BRATEZASymbolRecord FirstRecord(params string[] slice) { return SliceRecord(slice, false); }

    public BRATEZASymbolRecord LastRecord() { return SliceRecord(null, true); }

    /// <summary>
    /// Last record whose keys match the slice; "*" matches any label.
    /// </summary>
    public BRATEZASymbolRecord LastRecord(params string[] slice) { return SliceRecord(slice, true); }

    public BRATEZASymbolEnumerator GetEnumerator() { return new BRATEZASymbolEnumerator(this); }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    /// <summary>
    /// Records with a label outside the set given as its domain; domains given by name are not checked.
    /// </summary>
    public List<BRATEZASymbolDomainViolation> GetSymbolDVs()
    {
      IntPtr[] domPtr = null;
      IntPtr recPtr = IntPtr.Zero;
      fBRATEZADatabase.CheckForGMDError(fBRATEZADatabase.GMD.gmdGetDomain(fSymPtr, ref domPtr));
      List<BRATEZASymbolDomainViolation> dvs = new List<BRATEZASymbolDomainViolation>();
      foreach (BRATEZASymbolRecord rec in this)
      {
        string[] keys = rec.Keys;
        bool[] viol = new bool[fDim];
        bool any = false;
        for (int i = 0; i < fDim; i++)
          if (domPtr[i] != IntPtr.Zero)
          {
            viol[i] = !fBRATEZADatabase.GMD.gmdFindRecord(domPtr[i], new string[] { keys[i] }, ref recPtr);
            if (viol[i]) any = true;
            else gmdcs.dll_gmdFreeSymbolIterator(IntPtr.Zero, recPtr);
          }
        if (any) dvs.Add(new BRATEZASymbolDomainViolation(viol, rec));
      }
      return dvs;
    }
  }
}
