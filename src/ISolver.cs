using System.Collections.Generic;

namespace ModelEquations.Solvers
{
  public interface ISolver
  {
    /// <summary>
    /// Solves the system for the unknowns from their initial guesses, with the known values held.
    /// </summary>
    IReadOnlyDictionary<Variable, double> Solve(ISystemOfEquations equations, IDictionary<Variable, double> knowns, IDictionary<Variable, double> initialUnknownGuesses);
  }
}
