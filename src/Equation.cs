using System;
using System.Collections.Generic;

namespace ModelEquations
{
  /// <summary>
  /// An equation written as a residual that is zero when it holds.
  /// </summary>
  public class Equation
  {
    private readonly Func<IReadOnlyDictionary<string, double>, double> residual;

    public Equation(Func<IReadOnlyDictionary<string, double>, double> residual)
    {
      this.residual = residual;
    }

    /// <summary>
    /// Gets the values by written variable name and returns the residual.
    /// </summary>
    public double Evaluate(IReadOnlyDictionary<string, double> values)
    {
      return residual(values);
    }
  }
}
