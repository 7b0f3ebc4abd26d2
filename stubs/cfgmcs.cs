// Stand-in for the BRATEZA system's native configuration API wrapper (cfg): the model types and the
// solvers with their capabilities and the default solver of each model type.
using System;

namespace BRATEZA
{
  internal class cfgmcs
  {
    private static readonly string[] ModelTypes = { "", "lp", "mip", "rmip", "nlp" };
    private static readonly string[] Algs = { "", "glpk", "convert", "convertd" };

    public int cfgModelTypeNumber(string modelType) { return Math.Max(0, Array.FindIndex(ModelTypes, t => t.Equals(modelType, StringComparison.OrdinalIgnoreCase))); }
    public int cfgAlgNumber(string alg) { return Math.Max(0, Array.FindIndex(Algs, a => a.Equals(alg, StringComparison.OrdinalIgnoreCase))); }
    public string cfgAlgName(int alg) { return Algs[alg]; }
    public int cfgNumModelTypes() { return ModelTypes.Length - 1; }

    /// <summary>Every solver here handles the linear types lp, mip and rmip.</summary>
    public bool cfgAlgCapability(int alg, int modelType) { return alg > 0 && modelType >= 1 && modelType <= 3; }

    public int cfgDefaultAlg(int modelType) { return cfgAlgCapability(1, modelType) ? 1 : 0; }
  }
}
