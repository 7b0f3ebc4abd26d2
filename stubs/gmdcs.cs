// Stand-in for the BRATEZA system's native database API wrapper (gmd): an in-memory database of
// symbols and records, linked to a model instance loaded by the gmomcs stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace BRATEZA
{
  internal class gmdcs
  {
    internal class Sym
    {
      public string Name, Text;
      public int Dim, Type, UserInfo;
      public IntPtr[] DomPtr;
      public IntPtr Handle;
      public List<Rec> Recs = new List<Rec>();
      public Dictionary<string, Rec> Index = new Dictionary<string, Rec>(StringComparer.OrdinalIgnoreCase);
    }

    internal class Rec
    {
      public string[] Keys;
      public double[] Vals;
      public string Text = "";
    }

    /// <summary>Record and iterator handles point at one of these.</summary>
    private class Cursor
    {
      public Sym S;
      public Rec R;
      public string[] Slice;
    }

    private List<Sym> fSyms = new List<Sym>();
    private Dictionary<string, Sym> fByName = new Dictionary<string, Sym>(StringComparer.OrdinalIgnoreCase);
    private string fLastError = "";
    private gmomcs fGMO;

    internal static IntPtr Handle(object o) { return GCHandle.ToIntPtr(GCHandle.Alloc(o)); }
    internal static void Free(IntPtr p) { GCHandle.FromIntPtr(p).Free(); }
    internal static T Get<T>(IntPtr p) { return (T)GCHandle.FromIntPtr(p).Target; }
    internal static string Key(string[] keys) { return string.Join("\u0001", keys); }

    /// <summary>Level, marginal, lower, upper and scale a new record gets for a symbol type.</summary>
    internal static double[] Defaults(int type, int userInfo)
    {
      double inf = double.PositiveInfinity;
      if (type == 2)
      {
        // VarType: Binary 1, Integer 2, Positive 3, Negative 4, Free 5
        double lo = (userInfo == 4 || userInfo == 5 || userInfo == 0) ? -inf : 0;
        double up = userInfo == 1 ? 1 : userInfo == 4 ? 0 : inf;
        return new double[] { 0, 0, lo, up, 1 };
      }
      if (type == 3)
      {
        // EquType: E 0, G 1, L 2, anything else free
        return new double[] { 0, 0, (userInfo == 0 || userInfo == 1) ? 0 : -inf, (userInfo == 0 || userInfo == 2) ? 0 : inf, 1 };
      }
      return new double[5];
    }

    private bool Fail(string msg)
    {
      fLastError = msg;
      return false;
    }

    public string gmdGetLastError() { return fLastError; }

    public bool gmdAddSymbol(string name, int dim, int type, int userInfo, string text, ref IntPtr symPtr)
    {
      if (fByName.ContainsKey(name)) return Fail("Symbol " + name + " already exists");
      Sym s = new Sym { Name = name, Dim = dim, Type = type, UserInfo = userInfo, Text = text ?? "", DomPtr = new IntPtr[dim] };
      s.Handle = Handle(s);
      fSyms.Add(s);
      fByName[name] = s;
      symPtr = s.Handle;
      return true;
    }

    /// <summary>domPtr is the first element of an array of dim set handles (zero where a name is given).</summary>
    public unsafe bool gmdAddSymbolX(string name, int dim, int type, int userInfo, string text, ref IntPtr domPtr, string[] domNames, ref IntPtr symPtr)
    {
      if (!gmdAddSymbol(name, dim, type, userInfo, text, ref symPtr)) return false;
      Sym s = Get<Sym>(symPtr);
      fixed (IntPtr* p = &domPtr)
        for (int i = 0; i < dim; i++) s.DomPtr[i] = p[i];
      return true;
    }

    public bool gmdFindSymbol(string name, ref IntPtr symPtr)
    {
      Sym s;
      if (!fByName.TryGetValue(name, out s)) return Fail("Symbol " + name + " not found");
      symPtr = s.Handle;
      return true;
    }

    public bool gmdGetSymbolByIndex(int index, ref IntPtr symPtr)
    {
      if (index < 0 || index >= fSyms.Count) return Fail("Symbol index " + index + " out of range");
      symPtr = fSyms[index].Handle;
      return true;
    }

    public bool gmdSymbolInfo(IntPtr symPtr, ref string name, ref int dim, ref int type, ref string text)
    {
      Sym s = Get<Sym>(symPtr);
      name = s.Name; dim = s.Dim; type = s.Type; text = s.Text;
      return true;
    }

    public bool gmdGetDomain(IntPtr symPtr, ref IntPtr[] domPtr)
    {
      domPtr = (IntPtr[])Get<Sym>(symPtr).DomPtr.Clone();
      return true;
    }

    /// <summary>key 0: number of symbols, key 1: number of distinct labels.</summary>
    public bool gmdInfo(int key, ref int ival, ref double dval, ref string sval)
    {
      if (key == 0) ival = fSyms.Count;
      else if (key == 1) ival = fSyms.SelectMany(s => s.Recs).SelectMany(r => r.Keys).Distinct(StringComparer.OrdinalIgnoreCase).Count();
      else return Fail("Unknown info key " + key);
      return true;
    }

    public bool gmdAddRecord(IntPtr symPtr, string[] keys, ref IntPtr recPtr)
    {
      Sym s = Get<Sym>(symPtr);
      if (keys.Length != s.Dim) return Fail("Different dimensions: " + keys.Length + " vs. " + s.Dim);
      if (s.Index.ContainsKey(Key(keys))) return Fail("Record (" + string.Join(",", keys) + ") of " + s.Name + " already exists");
      recPtr = Handle(new Cursor { S = s, R = Store(s, (string[])keys.Clone(), Defaults(s.Type, s.UserInfo), "") });
      return true;
    }

    public bool gmdFindRecord(IntPtr symPtr, string[] keys, ref IntPtr recPtr)
    {
      Sym s = Get<Sym>(symPtr);
      Rec r;
      if (keys.Length != s.Dim) return Fail("Different dimensions: " + keys.Length + " vs. " + s.Dim);
      if (!s.Index.TryGetValue(Key(keys), out r)) return Fail("Cannot find record (" + string.Join(",", keys) + ") of " + s.Name);
      recPtr = Handle(new Cursor { S = s, R = r });
      return true;
    }

    public bool gmdMergeRecord(IntPtr symPtr, string[] keys, ref IntPtr recPtr)
    {
      return gmdFindRecord(symPtr, keys, ref recPtr) || gmdAddRecord(symPtr, keys, ref recPtr);
    }

    public bool gmdDeleteRecord(IntPtr symPtr, string[] keys)
    {
      Sym s = Get<Sym>(symPtr);
      Rec r;
      if (!s.Index.TryGetValue(Key(keys), out r)) return Fail("Cannot find record (" + string.Join(",", keys) + ") of " + s.Name);
      s.Index.Remove(Key(keys));
      s.Recs.Remove(r);
      return true;
    }

    private static bool Matches(Rec r, string[] slice)
    {
      for (int i = 0; slice != null && i < slice.Length; i++)
        if (slice[i] != "*" && !string.Equals(slice[i], r.Keys[i], StringComparison.OrdinalIgnoreCase)) return false;
      return true;
    }

    /// <summary>Opens an iterator at the first (or last) record matching slice ("*" is any label, null all).</summary>
    public bool gmdFindRecordSlice(IntPtr symPtr, string[] slice, bool last, ref IntPtr iterPtr)
    {
      Sym s = Get<Sym>(symPtr);
      if (slice != null && slice.Length != s.Dim) return Fail("Different dimensions: " + slice.Length + " vs. " + s.Dim);
      IEnumerable<Rec> recs = last ? Enumerable.Reverse(s.Recs) : s.Recs;
      Rec r = recs.FirstOrDefault(x => Matches(x, slice));
      if (r == null) return Fail("No record of " + s.Name + " found");
      iterPtr = Handle(new Cursor { S = s, R = r, Slice = slice });
      return true;
    }

    public bool gmdFindFirstRecord(IntPtr symPtr, ref IntPtr iterPtr)
    {
      return gmdFindRecordSlice(symPtr, null, false, ref iterPtr);
    }

    public bool gmdRecordMoveNext(IntPtr iterPtr)
    {
      Cursor c = Get<Cursor>(iterPtr);
      for (int i = c.S.Recs.IndexOf(c.R) + 1; i < c.S.Recs.Count; i++)
        if (Matches(c.S.Recs[i], c.Slice)) { c.R = c.S.Recs[i]; return true; }
      return false;
    }

    public bool gmdCopySymbolIterator(IntPtr iterPtr, ref IntPtr newPtr)
    {
      Cursor c = Get<Cursor>(iterPtr);
      newPtr = Handle(new Cursor { S = c.S, R = c.R, Slice = c.Slice });
      return true;
    }

    public static bool dll_gmdFreeSymbolIterator(IntPtr gmdPtr, IntPtr iterPtr)
    {
      Free(iterPtr);
      return true;
    }

    public bool gmdGetKeys(IntPtr recPtr, ref string[] keys)
    {
      keys = (string[])Get<Cursor>(recPtr).R.Keys.Clone();
      return true;
    }

    private bool GetVal(IntPtr recPtr, int i, ref double value) { value = Get<Cursor>(recPtr).R.Vals[i]; return true; }
    private bool SetVal(IntPtr recPtr, int i, double value) { Get<Cursor>(recPtr).R.Vals[i] = value; return true; }
    public bool gmdGetLevel(IntPtr recPtr, ref double value) { return GetVal(recPtr, 0, ref value); }
    public bool gmdSetLevel(IntPtr recPtr, double value) { return SetVal(recPtr, 0, value); }
    public bool gmdGetMarginal(IntPtr recPtr, ref double value) { return GetVal(recPtr, 1, ref value); }
    public bool gmdSetMarginal(IntPtr recPtr, double value) { return SetVal(recPtr, 1, value); }
    public bool gmdGetLower(IntPtr recPtr, ref double value) { return GetVal(recPtr, 2, ref value); }
    public bool gmdSetLower(IntPtr recPtr, double value) { return SetVal(recPtr, 2, value); }
    public bool gmdGetUpper(IntPtr recPtr, ref double value) { return GetVal(recPtr, 3, ref value); }
    public bool gmdSetUpper(IntPtr recPtr, double value) { return SetVal(recPtr, 3, value); }
    public bool gmdGetScale(IntPtr recPtr, ref double value) { return GetVal(recPtr, 4, ref value); }
    public bool gmdSetScale(IntPtr recPtr, double value) { return SetVal(recPtr, 4, value); }

    public bool gmdGetElemText(IntPtr recPtr, ref string text)
    {
      text = Get<Cursor>(recPtr).R.Text;
      return true;
    }

    public bool gmdSetElemText(IntPtr recPtr, string text)
    {
      Get<Cursor>(recPtr).R.Text = text ?? "";
      return true;
    }

    /// <summary>Adds copies of all symbols and records of source; set domains are matched by name.</summary>
    public bool gmdCopySymbols(gmdcs source)
    {
      foreach (Sym s in source.fSyms)
      {
        IntPtr p = IntPtr.Zero;
        if (!gmdAddSymbol(s.Name, s.Dim, s.Type, s.UserInfo, s.Text, ref p)) return false;
        Sym c = Get<Sym>(p);
        for (int i = 0; i < s.Dim; i++)
          if (s.DomPtr[i] != IntPtr.Zero) c.DomPtr[i] = fByName[Get<Sym>(s.DomPtr[i]).Name].Handle;
        foreach (Rec r in s.Recs) Store(c, r.Keys, (double[])r.Vals.Clone(), r.Text);
      }
      return true;
    }

    private static Rec Store(Sym s, string[] keys, double[] vals, string text)
    {
      Rec r = new Rec { Keys = keys, Vals = vals, Text = text };
      s.Recs.Add(r);
      s.Index[Key(keys)] = r;
      return r;
    }

    // ---- model link ----

    public bool gmdRegisterGMO(IntPtr gmoPtr)
    {
      fGMO = Get<gmomcs>(gmoPtr);
      return true;
    }

    /// <summary>The record of a model column or row, added with its symbol where missing.</summary>
    private Rec EntryRecord(GenModel.Entry e)
    {
      Sym s;
      Rec r;
      if (!fByName.TryGetValue(e.Sym, out s))
      {
        IntPtr p = IntPtr.Zero;
        gmdAddSymbol(e.Sym, e.Labels.Length, e.IsRow ? 3 : 2, e.Type, "", ref p);
        s = Get<Sym>(p);
      }
      return s.Index.TryGetValue(Key(e.Labels), out r) ? r : Store(s, e.Labels, Defaults(s.Type, s.UserInfo), "");
    }

    /// <summary>Registers the model and adds its variables and equations with their records, filling same-named symbols.</summary>
    public bool gmdInitFromDict(IntPtr gmoPtr)
    {
      gmdRegisterGMO(gmoPtr);
      GenModel m = fGMO.Model;
      foreach (GenModel.Entry e in m.Cols.Concat(m.Rows)) EntryRecord(e).Vals = (double[])e.V.Clone();
      return true;
    }

    public bool gmdInitUpdate(IntPtr gmoPtr)
    {
      if (fGMO == null || fGMO != Get<gmomcs>(gmoPtr)) return Fail("Model not registered with this database");
      return true;
    }

    /// <summary>
    /// Sets model data from dataSym: a parameter's values (action 0), or the attribute of a variable or
    /// equation that action names. updType 0 Zero, 1 BaseCase, 2 Accumulate decides what entries that the
    /// data lacks get. noMatch counts data records that match nothing in the model.
    /// </summary>
    public bool gmdUpdateModelSymbol(IntPtr symPtr, int action, IntPtr dataSymPtr, int updType, ref int noMatch)
    {
      Sym s = Get<Sym>(symPtr), d = Get<Sym>(dataSymPtr);
      GenModel m = fGMO.Model;
      noMatch = 0;
      try
      {
        if (s.Type == 1)
        {
          noMatch = m.Source.UpdateParameter(s.Name, d.Recs.Select(r => new KeyValuePair<string[], double>(r.Keys, r.Vals[0])), updType);
          m.Source.Generate(m);
          return true;
        }
        var entries = (s.Type == 3 ? m.Rows : m.Cols).Where(e => string.Equals(e.Sym, s.Name, StringComparison.OrdinalIgnoreCase)).ToList();
        var keys = new HashSet<string>(entries.Select(e => Key(e.Labels)), StringComparer.OrdinalIgnoreCase);
        noMatch = d.Recs.Count(r => !keys.Contains(Key(r.Keys)));
        int[] attr = action == 3 ? new[] { 2, 3 } : new[] { action == 1 ? 3 : action == 2 ? 2 : action == 4 ? 0 : 1 };
        foreach (GenModel.Entry e in entries)
        {
          Rec r;
          bool found = d.Index.TryGetValue(Key(e.Labels), out r);
          foreach (int a in attr)
            if (found) e.V[a] = r.Vals[0];
            else if (updType == 0) e.V[a] = 0;
            else if (updType == 1) e.V[a] = e.Base[a];
        }
        return true;
      }
      catch (InterpException ex)
      {
        return Fail(ex.Message);
      }
    }

    /// <summary>Runs a solver on the registered model and writes levels and marginals back.</summary>
    public bool gmdCallSolver(string solverName)
    {
      if (fGMO == null) return Fail("No model registered");
      string err = Solvers.Run(solverName, fGMO.Model, fGMO.Environment, fGMO.gmoOptFile(), fGMO.gmoNameOptFile());
      if (err != null) return Fail(err);
      foreach (GenModel.Entry e in fGMO.Model.Cols.Concat(fGMO.Model.Rows))
      {
        Rec r = EntryRecord(e);
        r.Vals[0] = e.V[0];
        r.Vals[1] = e.V[1];
      }
      return true;
    }
  }
}
