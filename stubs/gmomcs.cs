// Stand-in for the BRATEZA system's native model API wrapper (gmo): loads the program that a control
// file names, generates its model and keeps the option file and the statuses of the last solve.
using System;
using System.IO;

namespace BRATEZA
{
  internal class gmomcs
  {
    internal GenModel Model;
    internal gevmcs Environment;
    private IntPtr fPtr;
    private int fOptFile;
    private string fNameOptFile = string.Empty;

    /// <summary>Unless quiet, a system directory without brateza.exe is reported in msg.</summary>
    public gmomcs(string systemDirectory, ref string msg, bool quiet)
    {
      msg = gevmcs.CheckSystem(systemDirectory, quiet);
      fPtr = gmdcs.Handle(this);
    }

    public IntPtr GetgmoPtr() { return fPtr; }

    public void gmoRegisterEnvironment(IntPtr gevPtr, ref string msg)
    {
      Environment = gmdcs.Get<gevmcs>(gevPtr);
    }

    /// <summary>Runs the program (solves skipped) and generates the model the control file names.</summary>
    public int gmoLoadDataLegacy(ref string msg)
    {
      try
      {
        Interp ip = new Interp();
        ip.Run(File.ReadAllText(Environment.gevGetStrOpt("ProgramFile")));
        Model = new GenModel
        {
          Name = Environment.gevGetStrOpt("ModelName"),
          Type = Environment.gevGetIntOpt("ModelType"),
          Max = Environment.gevGetStrOpt("Direction") == "max",
          ObjVar = Environment.gevGetStrOpt("ObjVar")
        };
        ip.Generate(Model);
        fOptFile = Environment.gevGetIntOpt("OptFile");
        fNameOptFile = Environment.gevGetStrOpt("NameOptFile");
        return 0;
      }
      catch (Exception e) when (e is InterpException || e is IOException)
      {
        msg = e.Message;
        return 1;
      }
    }

    public int gmoModelType() { return Model.Type; }
    public int gmoModelStat() { return Model == null ? 0 : Model.ModelStat; }
    public int gmoSolveStat() { return Model == null ? 0 : Model.SolveStat; }
    public int gmoOptFile() { return fOptFile; }
    public void gmoOptFileSet(int optFile) { fOptFile = optFile; }
    public string gmoNameOptFile() { return fNameOptFile; }
    public void gmoNameOptFileSet(string name) { fNameOptFile = name; }

    public void Dispose()
    {
      if (fPtr != IntPtr.Zero) gmdcs.Free(fPtr);
      fPtr = IntPtr.Zero;
    }
  }
}
