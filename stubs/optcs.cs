// Stand-in for the BRATEZA system's native option API wrapper (opt): a table of solver options that is
// written out as a parameter file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BRATEZA
{
  internal class optcs
  {
    private Dictionary<string, string> fValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public void optResetAll() { fValues.Clear(); }

    public int optWriteParameterFile(string fileName)
    {
      File.WriteAllLines(fileName, fValues.Select(kv => kv.Key + " " + kv.Value));
      return 0;
    }

    public void Dispose() { fValues.Clear(); }
  }
}
