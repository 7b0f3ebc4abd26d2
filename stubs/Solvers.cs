// Stand-in solvers of the BRATEZA system: glpk solves LP and MIP through Debian's libglpk40; convert
// writes the instance as scalar model code; convertd writes its jacobian and row/column dictionary.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace BRATEZA
{
  internal static class Solvers
  {
    /// <summary>Runs a solver on m; returns an error message, or null.</summary>
    internal static string Run(string solver, GenModel m, gevmcs env, int optFile, string optFileName)
    {
      cfgmcs cfg = new cfgmcs();
      int alg = cfg.cfgAlgNumber(solver);
      if (alg == 0) return "Unknown solver " + solver;
      if (!cfg.cfgAlgCapability(alg, m.Type)) return "Solver " + solver + " cannot solve model type " + m.Type;
      if (gevmcs.TakeTerminate())
      {
        m.ModelStat = 14;
        m.SolveStat = 8;
        env.Log("*** Solve of " + m.Name + " interrupted by user");
        return null;
      }
      var opts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      if (optFile > 0)
      {
        if (!File.Exists(optFileName)) return "Option file " + optFileName + " not found";
        env.Log("--- Reading options from " + optFileName);
        foreach (string line in File.ReadAllLines(optFileName).Where(l => l.Trim().Length > 0))
        {
          env.Log(">>  " + line);
          string[] kv = line.Trim().Split(new[] { ' ' }, 2);
          opts[kv[0]] = kv.Length > 1 ? kv[1].Trim() : "";
        }
      }
      string file;
      if (alg == 1) return Glpk(m, env);
      if (!opts.TryGetValue(alg == 2 ? "brateza" : "jacobian", out file)) return solver + " needs an option file that names its output";
      if (alg == 2) File.WriteAllLines(file, Scalar(m));
      else
      {
        File.WriteAllLines(file, m.Rows.SelectMany((r, i) => r.Coefs.Select(c => "e" + (i + 1) + " x" + (c.Key + 1) + " " + Num(c.Value))));
        if (opts.TryGetValue("dictmap", out file))
          File.WriteAllLines(file, m.Rows.Select((r, i) => "e" + (i + 1) + " " + r.Key).Concat(m.Cols.Select((c, j) => "x" + (j + 1) + " " + c.Key)));
      }
      env.Log("--- " + solver + ": instance of " + m.Name + " written");
      return null;
    }

    private static string Num(double v)
    {
      return double.IsPositiveInfinity(v) ? "inf" : double.IsNegativeInfinity(v) ? "-inf" : v.ToString("R", CultureInfo.InvariantCulture);
    }

    /// <summary>The model as scalar code: one variable per column, one equation per row.</summary>
    private static IEnumerable<string> Scalar(GenModel m)
    {
      yield return "* " + m.Name + " as a scalar model";
      yield return "Variables " + string.Join(", ", m.Cols.Select((c, j) => "x" + (j + 1))) + ";";
      yield return "Equations " + string.Join(", ", m.Rows.Select((r, i) => "e" + (i + 1))) + ";";
      foreach (var r in m.Rows.Select((r, i) => new { r, i }))
        yield return "e" + (r.i + 1) + ".. " + string.Join(" + ", r.r.Coefs.Select(c => Num(c.Value) + "*x" + (c.Key + 1)).DefaultIfEmpty("0"))
          + (r.r.Type == 0 ? " =e= " : r.r.Type == 1 ? " =g= " : " =l= ") + Num(r.r.Type == 1 ? r.r.V[2] : r.r.V[3]) + ";";
      foreach (var c in m.Cols.Select((c, j) => new { c, j }))
        yield return "x" + (c.j + 1) + ".lo = " + Num(c.c.V[2]) + "; x" + (c.j + 1) + ".up = " + Num(c.c.V[3]) + ";";
      yield return "Model m / all /;";
      yield return "solve m using " + new[] { "", "lp", "mip", "rmip" }[m.Type] + (m.Max ? " maximizing x" : " minimizing x") + (m.ColIndex[m.ObjVar + "()"] + 1) + ";";
    }

    // ---- GLPK through libglpk.so.40 ----
    private const string Lib = "libglpk.so.40";
    [DllImport(Lib)] private static extern IntPtr glp_create_prob();
    [DllImport(Lib)] private static extern void glp_delete_prob(IntPtr lp);
    [DllImport(Lib)] private static extern int glp_term_out(int flag);
    [DllImport(Lib)] private static extern void glp_set_obj_dir(IntPtr lp, int dir);
    [DllImport(Lib)] private static extern int glp_add_rows(IntPtr lp, int n);
    [DllImport(Lib)] private static extern int glp_add_cols(IntPtr lp, int n);
    [DllImport(Lib)] private static extern void glp_set_row_bnds(IntPtr lp, int i, int type, double lb, double ub);
    [DllImport(Lib)] private static extern void glp_set_col_bnds(IntPtr lp, int j, int type, double lb, double ub);
    [DllImport(Lib)] private static extern void glp_set_col_kind(IntPtr lp, int j, int kind);
    [DllImport(Lib)] private static extern void glp_set_obj_coef(IntPtr lp, int j, double coef);
    [DllImport(Lib)] private static extern void glp_load_matrix(IntPtr lp, int ne, int[] ia, int[] ja, double[] ar);
    [DllImport(Lib)] private static extern int glp_simplex(IntPtr lp, IntPtr parm);
    [DllImport(Lib)] private static extern int glp_intopt(IntPtr lp, IntPtr parm);
    [DllImport(Lib)] private static extern int glp_get_status(IntPtr lp);
    [DllImport(Lib)] private static extern int glp_mip_status(IntPtr lp);
    [DllImport(Lib)] private static extern double glp_get_row_prim(IntPtr lp, int i);
    [DllImport(Lib)] private static extern double glp_get_row_dual(IntPtr lp, int i);
    [DllImport(Lib)] private static extern double glp_get_col_prim(IntPtr lp, int j);
    [DllImport(Lib)] private static extern double glp_get_col_dual(IntPtr lp, int j);
    [DllImport(Lib)] private static extern double glp_mip_row_val(IntPtr lp, int i);
    [DllImport(Lib)] private static extern double glp_mip_col_val(IntPtr lp, int j);

    /// <summary>GLPK bound type of a range: free 1, lower 2, upper 3, double 4, fixed 5.</summary>
    private static int Bounds(double lo, double up)
    {
      if (double.IsNegativeInfinity(lo)) return double.IsPositiveInfinity(up) ? 1 : 3;
      return double.IsPositiveInfinity(up) ? 2 : lo == up ? 5 : 4;
    }

    private static double Finite(double v) { return double.IsInfinity(v) ? 0 : v; }

    private static string Glpk(GenModel m, gevmcs env)
    {
      glp_term_out(0);
      IntPtr lp = glp_create_prob();
      glp_set_obj_dir(lp, m.Max ? 2 : 1);
      if (m.Rows.Count > 0) glp_add_rows(lp, m.Rows.Count);
      glp_add_cols(lp, m.Cols.Count);
      var ia = new List<int> { 0 };
      var ja = new List<int> { 0 };
      var ar = new List<double> { 0 };
      for (int i = 0; i < m.Rows.Count; i++)
      {
        GenModel.Entry r = m.Rows[i];
        glp_set_row_bnds(lp, i + 1, Bounds(r.V[2], r.V[3]), Finite(r.V[2]), Finite(r.V[3]));
        foreach (var c in r.Coefs.Where(c => c.Value != 0)) { ia.Add(i + 1); ja.Add(c.Key + 1); ar.Add(c.Value); }
      }
      bool mip = m.Type == 2 && m.Cols.Any(c => c.Type == 1 || c.Type == 2);
      for (int j = 0; j < m.Cols.Count; j++)
      {
        GenModel.Entry c = m.Cols[j];
        glp_set_col_bnds(lp, j + 1, Bounds(c.V[2], c.V[3]), Finite(c.V[2]), Finite(c.V[3]));
        if (mip && (c.Type == 1 || c.Type == 2)) glp_set_col_kind(lp, j + 1, 2);
      }
      int obj = m.ColIndex[m.ObjVar + "()"];
      glp_set_obj_coef(lp, obj + 1, 1);
      glp_load_matrix(lp, ia.Count - 1, ia.ToArray(), ja.ToArray(), ar.ToArray());
      env.Log("--- GLPK: " + m.Rows.Count + " rows, " + m.Cols.Count + " columns, " + (ia.Count - 1) + " nonzeros");
      int ret = glp_simplex(lp, IntPtr.Zero), status = ret == 0 ? glp_get_status(lp) : 0;
      if (mip && status == 5)
      {
        ret = glp_intopt(lp, IntPtr.Zero);
        status = ret == 0 ? glp_mip_status(lp) : 0;
      }
      // GLPK status: 5 optimal, 2 feasible, 4 no feasible solution, 6 unbounded
      m.SolveStat = ret == 0 ? 1 : 10;
      m.ModelStat = status == 5 ? 1 : status == 2 ? 8 : status == 4 ? (mip ? 10 : 4) : status == 6 ? 3 : 13;
      if (status == 5 || status == 2)
      {
        for (int i = 0; i < m.Rows.Count; i++)
        {
          m.Rows[i].V[0] = mip ? glp_mip_row_val(lp, i + 1) : glp_get_row_prim(lp, i + 1);
          m.Rows[i].V[1] = mip ? 0 : glp_get_row_dual(lp, i + 1);
        }
        for (int j = 0; j < m.Cols.Count; j++)
        {
          m.Cols[j].V[0] = mip ? glp_mip_col_val(lp, j + 1) : glp_get_col_prim(lp, j + 1);
          m.Cols[j].V[1] = mip ? 0 : glp_get_col_dual(lp, j + 1);
        }
      }
      glp_delete_prob(lp);
      env.Log("--- Model status " + m.ModelStat + ", solve status " + m.SolveStat + ", objective " + Num(m.Cols[obj].V[0]));
      return null;
    }
  }
}
