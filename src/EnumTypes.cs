/*
 * Declares enumerations for variable and equation kinds, debug levels, update actions, and model
 * and solve status codes; VarType and EquType take implicit values counting from zero, while the
 * others fix each member's integer explicitly.
 */
namespace BRATEZA
{
  public enum VarType { Unknown, Binary, Integer, Positive, Negative, Free, SOS1, SOS2, SemiCont, SemiInt };
  /// <summary>
  /// Equation Types
  /// </summary>
  public enum EquType { E, G, L, N, X, C };
  public enum DebugLevel { Off = 0, KeepFiles = 1, ShowLog = 2, Verbose = 3 };
  public enum UpdateAction { Upper = 1, Lower = 2, Fixed = 3, Primal = 4, Dual = 5 };
  /// <summary>
  /// Numbering starts at 1, so casting 0 to ModelStat gives a value with no named member; the same
  /// holds for SolveStat and UpdateAction.
  /// </summary>
  public enum ModelStat
  {
    OptimalGlobal = 1,
    OptimalLocal = 2,
    Unbounded = 3,
    InfeasibleGlobal = 4,
    InfeasibleLocal = 5,
    InfeasibleIntermed = 6,
    Feasible = 7,
    Integer = 8,
    NonIntegerIntermed = 9,
    IntegerInfeasible = 10,
    LicenseError = 11,
    ErrorUnknown = 12,
    ErrorNoSolution = 13,
    NoSolutionReturned = 14,
    SolvedUnique = 15,
    Solved = 16,
    SolvedSingular = 17,
    UnboundedNoSolution = 18,
    InfeasibleNoSolution = 19
  };

  public enum SolveStat
  {
    Normal = 1,
    Iteration = 2,
    Resource = 3,
    Solver = 4,
    EvalError = 5,
    Capability = 6,
    License = 7,
    User = 8,
    SetupErr = 9,
    SolverErr = 10,
    InternalErr = 11,
    Skipped = 12,
    SystemErr = 13
  };
}
