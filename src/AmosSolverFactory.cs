/*
 * Makes sparse Newton solvers; it can be replaced through the virtual creation method.
 */
using AMOS;
using System.Collections.Generic;

namespace ModelEquations.Solvers
{
  internal class AmosSolverFactory
  {
    internal virtual IAmosSparseNewtonSolver CreateSparseNewtonSolver(IAMOSMessagesHandler messages, IReadOnlyList<EvaluateEquation> equations)
    {
      return new AmosSparseNewtonSolver(messages, equations);
    }
  }
}
