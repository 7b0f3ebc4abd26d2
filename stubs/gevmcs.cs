// Stand-in for the BRATEZA system's native environment API wrapper (gev): options read from a solver
// control file, the solver log and the interrupt flag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BRATEZA
{
  internal class gevmcs
  {
    private class LogState
    {
      public int Option;
      public string File;
      public Action<string, IntPtr> Writer;
      public IntPtr UsrMem;
    }

    private Dictionary<string, string> fOpts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    private string fCntrFile;
    private LogState fLog = new LogState();
    private IntPtr fPtr;
    private static volatile bool fTerminate;

    /// <summary>Unless quiet, a system directory without brateza.exe is reported in msg.</summary>
    public gevmcs(string systemDirectory, ref string msg, bool quiet)
    {
      msg = CheckSystem(systemDirectory, quiet);
      fPtr = gmdcs.Handle(this);
    }

    internal static string CheckSystem(string systemDirectory, bool quiet)
    {
      if (quiet || File.Exists(Path.Combine(systemDirectory, "brateza.exe"))) return string.Empty;
      return "No BRATEZA system (brateza.exe) in " + systemDirectory;
    }

    public IntPtr GetgevPtr() { return fPtr; }

    /// <summary>Reads the key=value lines of a control file.</summary>
    public int gevInitEnvironmentLegacy(string cntrFile)
    {
      if (!File.Exists(cntrFile)) return 1;
      fCntrFile = cntrFile;
      foreach (string line in File.ReadAllLines(cntrFile))
      {
        int i = line.IndexOf('=');
        if (i > 0) fOpts[line.Substring(0, i)] = line.Substring(i + 1);
      }
      fLog = new LogState { Option = gevGetIntOpt("LogOption"), File = gevGetStrOpt("NameLogFile") };
      return 0;
    }

    public string gevGetStrOpt(string name)
    {
      string v;
      return fOpts.TryGetValue(name, out v) ? v : string.Empty;
    }

    public int gevGetIntOpt(string name)
    {
      int v;
      return int.TryParse(gevGetStrOpt(name), out v) ? v : 0;
    }

    public void gevSetIntOpt(string name, int value) { fOpts[name] = value.ToString(); }

    /// <summary>Writes a line to the log as the log option says: 2 appends to the log file, 3 prints it.</summary>
    internal void Log(string line)
    {
      if (fLog.Option == 2) Directory.CreateDirectory(Path.GetDirectoryName(fLog.File));
      if (fLog.Option == 2) File.AppendAllText(fLog.File, line + Environment.NewLine);
      else if (fLog.Option == 3) Console.Out.WriteLine(line);
      if (fLog.Writer != null) fLog.Writer(line, fLog.UsrMem);
    }

    /// <summary>Saves the log state into lsHandle and switches to the one given.</summary>
    public int gevSwitchLogStat(int logOption, string logFileName, bool logAppend, string staFileName, bool staAppend,
      Action<string, IntPtr> writer, IntPtr usrMem, ref IntPtr lsHandle)
    {
      lsHandle = gmdcs.Handle(fLog);
      fLog = new LogState { Option = logOption, File = logFileName, Writer = writer, UsrMem = usrMem };
      if (logOption == 2 && !logAppend) File.WriteAllText(logFileName, "");
      return 0;
    }

    public int gevRestoreLogStat(ref IntPtr lsHandle)
    {
      fLog = gmdcs.Get<LogState>(lsHandle);
      gmdcs.Free(lsHandle);
      lsHandle = IntPtr.Zero;
      return 0;
    }

    /// <summary>Restores the log state and starts its log file anew.</summary>
    public int gevRestoreLogStatRewrite(ref IntPtr lsHandle)
    {
      gevRestoreLogStat(ref lsHandle);
      if (fLog.Option == 2) File.WriteAllText(fLog.File, "");
      return 0;
    }

    /// <summary>Copies the scratch directory and writes a control file there that names the new paths.</summary>
    public int gevDuplicateScratchDir(string scrDir, string logFileName, ref string cntrFile)
    {
      string old = gevGetStrOpt("ScrDir");
      if (fCntrFile == null || !Directory.Exists(old)) return 1;
      Directory.CreateDirectory(scrDir);
      foreach (string f in Directory.GetFiles(old)) File.Copy(f, Path.Combine(scrDir, Path.GetFileName(f)), true);
      cntrFile = Path.Combine(scrDir, Path.GetFileName(fCntrFile));
      File.WriteAllLines(cntrFile, fOpts.Select(kv => kv.Key + "=" +
        (kv.Key.Equals("NameLogFile", StringComparison.OrdinalIgnoreCase) ? logFileName : kv.Value.Replace(old, scrDir))));
      return 0;
    }

    /// <summary>Asks the next solver run, in any model instance, to stop.</summary>
    public void gevTerminateRaise() { fTerminate = true; }

    internal static bool TakeTerminate()
    {
      bool raised = fTerminate;
      fTerminate = false;
      return raised;
    }

    public void Dispose()
    {
      if (fPtr != IntPtr.Zero) gmdcs.Free(fPtr);
      fPtr = IntPtr.Zero;
    }
  }
}
