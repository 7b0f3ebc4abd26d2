// Stand-in for the BRATEZA system: brateza.exe <input file> Key=Value ... runs a program of the language
// subset (see Interp), restarting from and saving into plain-text checkpoints, and logs per LogOption.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BRATEZA
{
  internal static class Program
  {
    private static int Main(string[] args)
    {
      var opt = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      foreach (string a in args.Skip(1).Where(a => a.IndexOf('=') > 0))
        opt[a.Substring(0, a.IndexOf('='))] = a.Substring(a.IndexOf('=') + 1);
      Func<string, string, string> get = (k, d) => opt.ContainsKey(k) ? opt[k] : d;
      string cwd = Directory.GetCurrentDirectory(), msg = "";
      string input = Path.GetFullPath(args.Length > 0 ? args[0] : "");
      string scrDir = Path.GetFullPath(get("ScrDir", cwd)), logFile = Path.GetFullPath(get("LogFile", Path.ChangeExtension(input, ".log")));
      int logOption = int.Parse(get("LogOption", "3"));
      gevmcs env = new gevmcs(AppDomain.CurrentDomain.BaseDirectory, ref msg, true);
      IntPtr state = IntPtr.Zero;
      env.gevSwitchLogStat(logOption, logFile, true, "", false, null, IntPtr.Zero, ref state);
      Interp ip = new Interp();
      try
      {
        env.Log("--- Job " + Path.GetFileName(input) + " started");
        string restart = opt.ContainsKey("Restart") ? File.ReadAllText(opt["Restart"]) : "", text = File.ReadAllText(input);
        string program = restart + "\n;\n" + text;
        ip.Run(restart);
        ip.OnSolve = (m, solver) =>
        {
          env.Log("--- Solve " + m.Name + " with " + solver);
          if (!solver.Equals("convertd", StringComparison.OrdinalIgnoreCase)) return Solvers.Run(solver, m, env, 0, "");
          // The instance for a model instance: the program and a control file that names it.
          Directory.CreateDirectory(scrDir);
          string prog = Path.Combine(scrDir, "bratezaprog.gms"), cntr = Path.Combine(scrDir, get("SolverCntr", "bratezacntr.dat"));
          double integer1;
          ip.Attrs.TryGetValue(m.Name + ".integer1", out integer1);
          File.WriteAllText(prog, program);
          File.WriteAllLines(cntr, new[] {
            "ScrDir=" + scrDir, "NameLogFile=" + logFile, "NameStaFile=" + Path.Combine(scrDir, "bratezasta.dat"),
            "LogOption=" + logOption, "Integer1=" + (int)integer1, "OptFile=0", "NameOptFile=" + Path.Combine(cwd, solver + ".opt"),
            "ModelName=" + m.Name, "ModelType=" + m.Type, "Direction=" + (m.Max ? "max" : "min"), "ObjVar=" + m.ObjVar, "ProgramFile=" + prog });
          env.Log("--- Instance of " + m.Name + " written to " + cntr);
          return null;
        };
        ip.Run(text);
        if (opt.ContainsKey("Save")) File.WriteAllText(opt["Save"], program);
        env.Log("--- Job " + Path.GetFileName(input) + ": " + ip.Statements + " statements executed");
        env.Log("*** Status: Normal completion");
        return 0;
      }
      catch (InterpException e)
      {
        env.Log("*** Error " + e.Line + ": " + e.Message);
      }
      catch (IOException e)
      {
        env.Log("*** Error: " + e.Message);
      }
      env.Log("*** Status: Execution error(s)");
      return 2;
    }
  }
}
