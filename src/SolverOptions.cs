using System;

namespace BRATEZA
{
  internal abstract class SolverOptions
  {
    internal optcs fOPT;    

    protected string SolverName = String.Empty;

    protected bool _disposed = false;

    internal string getSolverName()
    {
      return SolverName;
    }

    internal void exportOptFile(string FileName)
    {
      fOPT.optWriteParameterFile(FileName);
    }

    /// <summary>
    /// The finalizer passes true, so fOPT.Dispose is also reached during finalization.
    /// </summary>
    ~SolverOptions()
    {
      Dispose(true);
    }

    internal void Dispose()
    {
      // Dispose of unmanaged resources.
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the option handle once. If disposing equals true,
    /// the option object is disposed as well.
    /// </summary> 
    internal void Dispose(bool disposing)
    {
      // The _disposed flag makes repeated calls harmless; fOPT is released at most once.
      if (!this._disposed)
      {
        // If disposing equals true, dispose all managed
        // and unmanaged resources.
        if (disposing)
        {
          // Dispose managed resources.
          if (fOPT != null)
            fOPT.Dispose();
        }
        _disposed = true;
      }
    }

    /// <summary>
    /// These methods use fOPT without a null or disposed check.
    /// </summary>
    internal void ResetToDefault()
    {
      fOPT.optResetAll();
    }

    internal optcs OPT
    {
      get { return fOPT; }
    }
  }
}
