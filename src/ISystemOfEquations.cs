/*
 * Exposes a system's equations and the variables they use.
 */
using System.Collections.Generic;

namespace ModelEquations
{
  public interface ISystemOfEquations
  {
    IEnumerable<Equation> Equations { get; }
    IEnumerable<Variable> Variables { get; }
  }
}
