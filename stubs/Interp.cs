// Stand-in for the BRATEZA system: an interpreter of the small language subset that the library and its
// users write (declarations with data, parameter assignments, linear equations, model, option and solve
// statements), and the model it generates for the solvers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BRATEZA
{
  internal class InterpException : Exception
  {
    public int Line;
    public InterpException(int line, string message) : base(message) { Line = line; }
  }

  /// <summary>A generated model: columns of variables, rows of equations, both with their labels.</summary>
  internal class GenModel
  {
    internal class Entry
    {
      public string Sym;
      public string[] Labels;
      public bool IsRow;
      public int Type;
      public double[] V, Base;
      public Dictionary<int, double> Coefs;
      public string Key { get { return Sym + "(" + string.Join(",", Labels) + ")"; } }
    }

    public List<Entry> Rows = new List<Entry>(), Cols = new List<Entry>();
    public Dictionary<string, int> ColIndex = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    public Interp Source;
    public string Name, ObjVar;
    public int Type, ModelStat, SolveStat;
    public bool Max;

    public int Col(string sym, string[] labels, int varType)
    {
      Entry e = new Entry { Sym = sym, Labels = labels };
      int j;
      if (ColIndex.TryGetValue(e.Key, out j)) return j;
      e.Type = varType;
      e.V = gmdcs.Defaults(2, varType);
      e.Base = (double[])e.V.Clone();
      Cols.Add(e);
      return ColIndex[e.Key] = Cols.Count - 1;
    }
  }

  internal class Interp
  {
    internal class Rec
    {
      public string[] Keys;
      public double Val;
      public string Text;
    }

    internal class Sym
    {
      public string Name, Text = "";
      public int Kind, Dim, Type;   // Kind: 0 set, 1 parameter, 2 variable, 3 equation
      public string[] Dom = new string[0];
      public Dictionary<string, Rec> Recs = new Dictionary<string, Rec>(StringComparer.OrdinalIgnoreCase);
      public Dictionary<string, Rec> Base;
      public string[] EqIdx;
      public E Lhs, Rhs;
    }

    /// <summary>Expression node. Op: n number, r reference, s sum, u minus, + - * /.</summary>
    internal class E
    {
      public char Op;
      public double Num;
      public bool Eps;
      public string Name;
      public string[] Idx;   // set names, or quoted labels starting with '
      public E A, B;
    }

    private class Lin
    {
      public double C;
      public Dictionary<int, double> T = new Dictionary<int, double>();
      public Lin Add(Lin o, double f)
      {
        C += f * o.C;
        foreach (var t in o.T) T[t.Key] = (T.ContainsKey(t.Key) ? T[t.Key] : 0) + f * t.Value;
        return this;
      }
      public Lin Scale(double f) { return new Lin().Add(this, f); }
    }

    internal static readonly string[] TypeWords = { "", "binary", "integer", "positive", "negative", "free" };
    internal Dictionary<string, Sym> Syms = new Dictionary<string, Sym>(StringComparer.OrdinalIgnoreCase);
    internal Dictionary<string, List<string>> Models = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
    internal Dictionary<string, double> Attrs = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
    internal Dictionary<string, string> Options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    internal int Statements;

    /// <summary>Called with the generated model and the solver of a solve statement, returns an error or null; null skips solves.</summary>
    internal Func<GenModel, string, string> OnSolve;

    private string src = "";
    private int pos, stmt;

    private int Line(int at) { return src.Take(Math.Min(at, src.Length)).Count(c => c == '\n') + 1; }
    private InterpException Err(string msg) { return new InterpException(Line(pos), msg); }
    private InterpException ExecErr(string msg) { return new InterpException(Line(stmt), msg); }

    // ---- scanner ----

    private void Ws()
    {
      while (pos < src.Length)
      {
        if ((pos == 0 || src[pos - 1] == '\n') && src[pos] == '*')
          while (pos < src.Length && src[pos] != '\n') pos++;
        else if (char.IsWhiteSpace(src[pos])) pos++;
        else break;
      }
    }

    private bool AtEnd() { Ws(); return pos >= src.Length; }

    private bool Is(string s)
    {
      Ws();
      return string.Compare(src, pos, s, 0, s.Length, StringComparison.OrdinalIgnoreCase) == 0
        && (src.Length - pos >= s.Length);
    }

    private bool Eat(string s)
    {
      if (!Is(s)) return false;
      pos += s.Length;
      return true;
    }

    private void Expect(string s) { if (!Eat(s)) throw Err("'" + s + "' expected"); }

    private string Run(Func<char, bool> ok)
    {
      Ws();
      int start = pos;
      while (pos < src.Length && ok(src[pos])) pos++;
      return src.Substring(start, pos - start);
    }

    private string PeekIdent()
    {
      Ws();
      int p = pos;
      string id = Run(c => char.IsLetterOrDigit(c) || c == '_');
      pos = p;
      return id.Length > 0 && !char.IsDigit(id[0]) ? id : "";
    }

    private bool EatWord(string w)
    {
      if (!string.Equals(PeekIdent(), w, StringComparison.OrdinalIgnoreCase)) return false;
      Run(c => char.IsLetterOrDigit(c) || c == '_');
      return true;
    }

    private string Ident()
    {
      string id = PeekIdent();
      if (id.Length == 0) throw Err("identifier expected");
      pos += id.Length;
      return id;
    }

    private bool AtQuote() { Ws(); return pos < src.Length && (src[pos] == '\'' || src[pos] == '"'); }

    private string Quoted()
    {
      char q = src[pos];
      int end = src.IndexOf(q, pos + 1);
      if (end < 0) throw Err("closing quote missing");
      string s = src.Substring(pos + 1, end - pos - 1);
      pos = end + 1;
      return s;
    }

    private string Label()
    {
      if (AtQuote()) return Quoted();
      string l = Run(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '+');
      if (l.Length == 0) throw Err("label expected");
      return l;
    }

    private double Number()
    {
      if (EatWord("inf")) return double.PositiveInfinity;
      if (EatWord("eps")) return 0;
      bool neg = Eat("-");
      if (neg && EatWord("inf")) return double.NegativeInfinity;
      Ws();
      int start = pos;
      while (pos < src.Length && (char.IsDigit(src[pos]) || src[pos] == '.' && (pos + 1 >= src.Length || src[pos + 1] != '.')
        || (src[pos] == 'e' || src[pos] == 'E') && pos > start
        || (src[pos] == '-' || src[pos] == '+') && (src[pos - 1] == 'e' || src[pos - 1] == 'E'))) pos++;
      double v;
      if (!double.TryParse(src.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
        throw Err("number expected");
      return neg ? -v : v;
    }

    // ---- statements ----

    /// <summary>Runs a program text; solve statements go to OnSolve.</summary>
    internal void Run(string text)
    {
      src = text;
      pos = 0;
      while (!AtEnd())
      {
        stmt = pos;
        if (Eat(";")) continue;
        Statement();
        Statements++;
        if (!Eat(";") && !AtEnd()) throw Err("';' expected");
      }
    }

    private void Statement()
    {
      string w = Ident(), lw = w.ToLowerInvariant();
      int t = Array.IndexOf(TypeWords, lw);
      if (lw == "set" || lw == "sets") Declare(0, -1);
      else if (lw.StartsWith("parameter") || lw.StartsWith("scalar")) Declare(1, -1);
      else if (lw == "variable" || lw == "variables") Declare(2, -1);
      else if (t > 0)
      {
        if (!Ident().ToLowerInvariant().StartsWith("variable")) throw Err("'variable' expected");
        Declare(2, t);
      }
      else if (lw == "equation" || lw == "equations") Declare(3, -1);
      else if (lw == "model" || lw == "models") ModelStatement();
      else if (lw == "option" || lw == "options") OptionStatement();
      else if (lw == "solve") SolveStatement();
      else if (Is("..") || Is("("))
      {
        string[] idx = Eat("(") ? IndexList() : new string[0];
        if (Eat("..")) Define(w, idx);
        else Assign(w, idx);
      }
      else if (Eat("."))
      {
        string attr = Ident();
        Expect("=");
        double v = Number();
        if (!Models.ContainsKey(w)) throw ExecErr("unknown model " + w);
        Attrs[w + "." + attr] = v;
      }
      else Assign(w, new string[0]);
    }

    private string[] IndexList()
    {
      var idx = new List<string>();
      do idx.Add(AtQuote() ? "'" + Quoted() : Is("*") ? Run(c => c == '*') : Ident()); while (Eat(","));
      Expect(")");
      return idx.ToArray();
    }

    internal Sym Find(string name, int kind = -1)
    {
      Sym s;
      if (!Syms.TryGetValue(name, out s)) throw ExecErr("unknown symbol " + name);
      if (kind >= 0 && s.Kind != kind) throw ExecErr(name + " is not a " + new[] { "set", "parameter", "variable", "equation" }[kind]);
      return s;
    }

    private void Declare(int kind, int type)
    {
      do
      {
        string name = Ident();
        Sym s;
        if (Syms.TryGetValue(name, out s) && s.Kind != kind) throw Err(name + " is already declared otherwise");
        if (s == null) Syms[name] = s = new Sym { Name = name, Kind = kind, Type = kind == 2 ? 5 : 0, Dim = kind == 0 ? 1 : 0, Dom = kind == 0 ? new[] { "*" } : new string[0] };
        if (type > 0) s.Type = type;
        if (Eat("("))
        {
          s.Dom = IndexList();
          s.Dim = s.Dom.Length;
          foreach (string d in s.Dom) if (d != "*") Find(d, 0);
        }
        if (AtQuote()) s.Text = Quoted();
        if (Eat("/")) Data(s);
        Eat(",");
      } while (!Is(";") && !AtEnd());
    }

    private void Data(Sym s)
    {
      while (!Eat("/"))
      {
        if (AtEnd()) throw Err("'/' expected");
        string[] keys = new string[s.Dim];
        for (int i = 0; i < s.Dim; i++)
        {
          if (i > 0) Expect(".");
          keys[i] = Label();
        }
        if (s.Kind == 0) s.Recs[gmdcs.Key(keys)] = new Rec { Keys = keys, Text = AtQuote() ? Quoted() : "" };
        else if (s.Kind == 1) s.Recs[gmdcs.Key(keys)] = new Rec { Keys = keys, Val = Number() };
        else throw Err("data only for sets and parameters");
        Eat(",");
      }
    }

    private void Assign(string name, string[] idx)
    {
      Expect("=");
      E e = Expr();
      Sym s = Find(name, 1);
      if (idx.Length != s.Dim) throw ExecErr("dimension of " + name + " is " + s.Dim);
      foreach (var b in Bind(idx, null))
      {
        string[] keys = Labels(idx, b);
        double v = Eval(e, b, null).C;
        if (v == 0 && !e.Eps) s.Recs.Remove(gmdcs.Key(keys));
        else s.Recs[gmdcs.Key(keys)] = new Rec { Keys = keys, Val = v };
      }
    }

    private void Define(string name, string[] idx)
    {
      Sym s = Find(name, 3);
      s.EqIdx = idx;
      s.Lhs = Expr();
      int sense = Eat("=e=") ? 0 : Eat("=g=") ? 1 : Eat("=l=") ? 2 : -1;
      if (sense < 0) throw Err("=e=, =l= or =g= expected");
      s.Type = sense;
      s.Rhs = Expr();
    }

    private void ModelStatement()
    {
      string name = Ident();
      if (AtQuote()) Quoted();
      Expect("/");
      var eqs = new List<string>();
      if (!EatWord("all"))
        do eqs.Add(Find(Ident(), 3).Name); while (Eat(","));
      Expect("/");
      Models[name] = eqs.Count == 0 ? null : eqs;
    }

    private void OptionStatement()
    {
      do
      {
        string key = Ident();
        Expect("=");
        Options[key] = AtQuote() ? Quoted() : Run(c => char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '-');
      } while (Eat(","));
    }

    private void SolveStatement()
    {
      string model = Ident(), type = null, obj = null;
      bool max = false;
      while (!Is(";") && !AtEnd())
      {
        string w = Ident().ToLowerInvariant();
        if (w.StartsWith("us")) type = Ident();
        else if (w.StartsWith("min") || w.StartsWith("max")) { max = w.StartsWith("max"); obj = Ident(); }
        else if (w == "scenario") Find(Ident(), 0);
        else throw Err("unexpected '" + w + "' in solve statement");
      }
      if (!Models.ContainsKey(model)) throw ExecErr("unknown model " + model);
      if (type == null || obj == null) throw ExecErr("solve needs a model type and an objective variable");
      if (Find(obj, 2).Dim != 0) throw ExecErr("objective variable " + obj + " must be scalar");
      cfgmcs cfg = new cfgmcs();
      int t = cfg.cfgModelTypeNumber(type);
      if (t == 0) throw ExecErr("unknown model type " + type);
      string solver;
      if (!Options.TryGetValue(type, out solver)) solver = cfg.cfgAlgName(cfg.cfgDefaultAlg(t));
      if (OnSolve == null) return;
      GenModel m = new GenModel { Name = Models.Keys.First(k => string.Equals(k, model, StringComparison.OrdinalIgnoreCase)), Type = t, Max = max, ObjVar = obj };
      Generate(m);
      string err = OnSolve(m, solver);
      if (err != null) throw ExecErr(err);
    }

    // ---- expressions ----

    private E Expr()
    {
      E e = Term();
      while (true)
      {
        if (Eat("+")) e = new E { Op = '+', A = e, B = Term() };
        else if (Eat("-")) e = new E { Op = '-', A = e, B = Term() };
        else return e;
      }
    }

    private E Term()
    {
      E e = Factor();
      while (true)
      {
        if (Eat("*")) e = new E { Op = '*', A = e, B = Factor() };
        else if (Eat("/")) e = new E { Op = '/', A = e, B = Factor() };
        else return e;
      }
    }

    private E Factor()
    {
      if (Eat("-")) return new E { Op = 'u', A = Factor() };
      if (Eat("+")) return Factor();
      if (Eat("("))
      {
        E e = Expr();
        Expect(")");
        return e;
      }
      string id = PeekIdent().ToLowerInvariant();
      if (id == "" || id == "inf" || id == "eps") return new E { Op = 'n', Eps = id == "eps", Num = Number() };
      Ident();
      if (id == "sum")
      {
        Expect("(");
        string[] sets = Eat("(") ? IndexList() : new[] { Ident() };
        Expect(",");
        E body = Expr();
        Expect(")");
        return new E { Op = 's', Idx = sets, A = body };
      }
      return new E { Op = 'r', Name = id, Idx = Eat("(") ? IndexList() : new string[0] };
    }

    /// <summary>All bindings of the named sets (quoted labels skipped) to their elements, each name bound once, within outer (none when null).</summary>
    private IEnumerable<Dictionary<string, string>> Bind(string[] sets, Dictionary<string, string> outer)
    {
      outer = outer ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      sets = sets.Where(x => x[0] != '\'').ToArray();
      if (sets.Length == 0) { yield return outer; yield break; }
      Sym s = Find(sets[0], 0);
      string[] rest = sets.Skip(1).Where(x => !string.Equals(x, sets[0], StringComparison.OrdinalIgnoreCase)).ToArray();
      foreach (Rec r in s.Recs.Values.ToList())
      {
        var b = new Dictionary<string, string>(outer, StringComparer.OrdinalIgnoreCase);
        b[sets[0]] = r.Keys[0];
        foreach (var inner in Bind(rest, b)) yield return inner;
      }
    }

    private string[] Labels(string[] idx, Dictionary<string, string> b)
    {
      return idx.Select(i =>
      {
        string l;
        if (i[0] == '\'') return i.Substring(1);
        if (!b.TryGetValue(i, out l)) throw ExecErr("uncontrolled set " + i);
        return l;
      }).ToArray();
    }

    private Lin Eval(E e, Dictionary<string, string> b, GenModel g)
    {
      Lin a, c;
      switch (e.Op)
      {
        case 'n': return new Lin { C = e.Num };
        case 'u': return Eval(e.A, b, g).Scale(-1);
        case '+': return Eval(e.A, b, g).Add(Eval(e.B, b, g), 1);
        case '-': return Eval(e.A, b, g).Add(Eval(e.B, b, g), -1);
        case '*':
          a = Eval(e.A, b, g); c = Eval(e.B, b, g);
          if (a.T.Count > 0 && c.T.Count > 0) throw ExecErr("equation is not linear");
          return a.T.Count > 0 ? a.Scale(c.C) : c.Scale(a.C);
        case '/':
          a = Eval(e.A, b, g); c = Eval(e.B, b, g);
          if (c.T.Count > 0) throw ExecErr("equation is not linear");
          if (c.C == 0) throw ExecErr("division by zero");
          return a.Scale(1 / c.C);
        case 's':
          Lin sum = new Lin();
          foreach (var inner in Bind(e.Idx, b)) sum.Add(Eval(e.A, inner, g), 1);
          return sum;
      }
      Sym s = Find(e.Name);
      if (e.Idx.Length != s.Dim) throw ExecErr("dimension of " + s.Name + " is " + s.Dim);
      string[] keys = Labels(e.Idx, b);
      Rec r;
      if (s.Kind == 1) return new Lin { C = s.Recs.TryGetValue(gmdcs.Key(keys), out r) ? r.Val : 0 };
      if (s.Kind != 2 || g == null) throw ExecErr(s.Name + " cannot be used here");
      Lin v = new Lin();
      v.T[g.Col(s.Name, keys, s.Type)] = 1;
      return v;
    }

    /// <summary>(Re)generates the rows of m from the current data; columns keep their values.</summary>
    internal void Generate(GenModel m)
    {
      var old = m.Rows.ToDictionary(r => r.Key, StringComparer.OrdinalIgnoreCase);
      m.Source = this;
      m.Rows = new List<GenModel.Entry>();
      List<string> names = Models[m.Name] ?? Syms.Values.Where(x => x.Kind == 3).Select(x => x.Name).ToList();
      foreach (string n in names)
      {
        Sym s = Find(n, 3);
        if (s.Lhs == null) throw ExecErr("equation " + n + " has no definition");
        foreach (var b in Bind(s.EqIdx, null))
        {
          Lin l = Eval(s.Lhs, b, m).Add(Eval(s.Rhs, b, m), -1);
          var row = new GenModel.Entry { Sym = s.Name, Labels = Labels(s.EqIdx, b), IsRow = true, Type = s.Type, Coefs = l.T };
          row.V = gmdcs.Defaults(3, s.Type);
          if (s.Type != 2) row.V[2] = -l.C;
          if (s.Type != 1) row.V[3] = -l.C;
          GenModel.Entry o;
          row.Base = old.TryGetValue(row.Key, out o) ? o.Base : (double[])row.V.Clone();
          m.Rows.Add(row);
        }
      }
      Sym obj = Find(m.ObjVar, 2);
      m.Col(obj.Name, new string[0], obj.Type);
    }

    /// <summary>
    /// Sets a parameter from data records; entries the data lacks get 0 (updType 0), their value at the
    /// first update (1) or keep theirs (2). Returns the number of records with a label outside the domain.
    /// </summary>
    internal int UpdateParameter(string name, IEnumerable<KeyValuePair<string[], double>> data, int updType)
    {
      Sym s = Find(name, 1);
      if (s.Base == null) s.Base = new Dictionary<string, Rec>(s.Recs, StringComparer.OrdinalIgnoreCase);
      var next = updType == 2 ? s.Recs : updType == 1 ? s.Base : new Dictionary<string, Rec>();
      next = new Dictionary<string, Rec>(next, StringComparer.OrdinalIgnoreCase);
      int noMatch = 0;
      foreach (var d in data)
      {
        if (d.Key.Length != s.Dim || d.Key.Where((l, i) => s.Dom[i] != "*" && !Find(s.Dom[i], 0).Recs.ContainsKey(l)).Any()) noMatch++;
        else next[gmdcs.Key(d.Key)] = new Rec { Keys = d.Key, Val = d.Value };
      }
      s.Recs = next;
      return noMatch;
    }
  }
}
