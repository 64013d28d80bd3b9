/*
 * Stores the given equation and variable sequences by reference, without checking them, for a
 * solver to read.
 */
using System.Collections.Generic;

namespace ModelEquations
{
  public class SystemOfEquations : ISystemOfEquations
  {
    public IEnumerable<Equation> Equations { get; }
    public IEnumerable<Variable> Variables { get; }

    public SystemOfEquations(IEnumerable<Equation> equations, IEnumerable<Variable> variables)
    {
      Equations = equations;
      Variables = variables;
    }
  }
}
