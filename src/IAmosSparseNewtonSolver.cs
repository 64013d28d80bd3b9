/*
 * Contract of the sparse Newton solver: tolerances and an iteration limit, a solve from named
 * guesses, and the final status and values.
 */
using System.Collections.Generic;
using AMOS;

namespace ModelEquations.Solvers
{
  internal interface IAmosSparseNewtonSolver
  {
    AMOSretcode SolveStatus { get; }

    double RelativeTolerance { get; set; }
    double ResidualTolerance { get; set; }
    double MaximumIterations { get; set; }
    
    IReadOnlyDictionary<string, double> VariableValues { get; }

    void Solve(IReadOnlyDictionary<string, double> variableInitialGuesses);
  }
}
