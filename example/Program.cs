/*
 * Builds a circle and line system in x, y and r and holds r at 2 as a known. It starts x and y
 * from guesses and prints each solved variable by its written name, returning 0, or prints the
 * error and returns 1 when the solve throws AmosSolverException. Substituting y = x gives 2x² = 4,
 * so the roots are x = y = ±√2.
 */
using ModelEquations;
using ModelEquations.Solvers;
using System;
using System.Collections.Generic;

namespace Example
{
  /// <summary>
  /// Finds where the circle x*x + y*y = r*r meets the line x = y, for a known radius r.
  /// </summary>
  internal static class Program
  {
    private static int Main()
    {
      var x = new Variable("x");
      var y = new Variable("y");
      var r = new Variable("r");
      // The lambdas look values up by the strings given to each Variable, so "x", "y" and "r" must
      // match exactly or the lookup fails.
      var system = new SystemOfEquations(
        new[]
        {
          new Equation(v => v["x"] * v["x"] + v["y"] * v["y"] - v["r"] * v["r"]),
          new Equation(v => v["x"] - v["y"])
        },
        new[] { x, y, r });
      try
      {
        var solution = new AmosSolver().Solve(system,
          new Dictionary<Variable, double> { [r] = 2.0 },
          new Dictionary<Variable, double> { [x] = 1.0, [y] = 0.5 });
        foreach (var pair in solution)
        {
          Console.WriteLine($"{pair.Key.Write()} = {pair.Value}");
        }
        return 0;
      }
      catch (AmosSolverException ex)
      {
        Console.Error.WriteLine(ex.Message);
        return 1;
      }
    }
  }
}
