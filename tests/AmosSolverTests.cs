/*
 * Runs AmosSolver end to end against the assemblies that the shared TestRegistry fixture copies
 * into its install folder. It covers a good solve, malformed systems, an aborted solve and the
 * assembly resolve hook. Each test first clears the registry and registers version 1.0, because
 * the Registry collection shares one fixture with AosSetupTests, which leaves other versions
 * behind.
 */
using AMOS;
using System;
using System.Collections.Generic;
using Xunit;

namespace ModelEquations.Solvers.Tests
{
  [Collection("Registry")]
  public class AmosSolverTests
  {
    private readonly Variable x = new Variable("x");
    private readonly Variable y = new Variable("y");
    private readonly Variable r = new Variable("r");

    public AmosSolverTests(TestRegistry registry)
    {
      registry.Clear();
      registry.Register("1.0");
    }

    [Fact]
    public void SolvesNonLinearSystemWithKnownValue()
    {
      var system = new SystemOfEquations(new[]
      {
        new Equation(v => v["x"] * v["x"] + v["y"] * v["y"] - v["r"] * v["r"]),
        new Equation(v => v["x"] - 2 * v["y"])
      }, new[] { x, y, r });

      var solution = new AmosSolver().Solve(system, new Dictionary<Variable, double> { [r] = 5.0 },
        new Dictionary<Variable, double> { [x] = 1.0, [y] = 1.0 });

      // With x = 2y, x² + y² = 25 gives 5y² = 25, so y = √5 ≈ 2.23607 and x ≈ 4.47214. The
      // positive root is expected from the positive guesses, checked to 5 decimals.
      Assert.Equal(2 * Math.Sqrt(5.0), solution[x], 5);
      Assert.Equal(Math.Sqrt(5.0), solution[y], 5);
    }

    [Fact]
    public void MalformedSystemsFailWithTheirModelError()
    {
      var xEquation = new Equation(v => v["x"] - 1);
      // The cases are: no equations; one equation with guesses for both x and y; two equations
      // with a guess only for x; and a NaN or infinite guess.
      AssertSolveFails(ModelErrors.NoEquations, new Equation[0], 1.0);
      AssertSolveFails(ModelErrors.TooFewSpecifications, new[] { xEquation }, 1.0, 1.0);
      AssertSolveFails(ModelErrors.TooManySpecifications, new[] { xEquation, xEquation }, 1.0);
      AssertSolveFails(ModelErrors.InvalidValue, new[] { xEquation }, double.NaN);
      AssertSolveFails(ModelErrors.InvalidValue, new[] { xEquation }, double.PositiveInfinity);
    }

    /// <summary>
    /// Guesses fill x and then y in order, so one guess leaves y without a guess. No knowns are
    /// passed.
    /// </summary>
    private void AssertSolveFails(ModelErrors expected, Equation[] equations, params double[] guesses)
    {
      var unknowns = new[] { x, y };
      var initialGuesses = new Dictionary<Variable, double>();
      for (int i = 0; i < guesses.Length; i++)
      {
        initialGuesses[unknowns[i]] = guesses[i];
      }

      var failure = Assert.Throws<AmosSolverException>(() => new AmosSolver().Solve(
        new SystemOfEquations(equations, unknowns), new Dictionary<Variable, double>(), initialGuesses));

      // The outer exception is expected to report only that the solve failed, while its inner
      // SolverException carries the specific ModelErrors code.
      Assert.Equal(AmosErrors.AosSolveFailed, failure.AmosError);
      Assert.Equal(expected, Assert.IsAssignableFrom<SolverException>(failure.InnerException).ModelError);
    }

    [Fact]
    public void SolveWithoutNormalExitReportsRetcodeAndMessage()
    {
      var solver = new AmosSolver();
      // x*x + 1 is never below 1, so no real root exists and the solve cannot reach a zero
      // residual. The test expects the abort code and "aborted" in the flushed messages.
      var system = new SystemOfEquations(new[] { new Equation(v => v["x"] * v["x"] + 1) }, new[] { x });

      var failure = Assert.Throws<AmosSolverException>(() => solver.Solve(system,
        new Dictionary<Variable, double>(), new Dictionary<Variable, double> { [x] = 1.0 }));

      Assert.Equal(AmosErrors.AosSolveFailed, failure.AmosError);
      Assert.Equal((int)AMOSretcode.AMOS_ABORT, failure.AmosRetcode);
      Assert.Contains("aborted", ((AmosMessageHandler)solver.SolverMessages).GetCurrentMessages());
    }

    [Fact]
    public void AssemblyResolveLoadsOnlyUnsignedModulesFromAosPath()
    {
      // The first solver is built inside a lambda so that no local keeps it alive. After
      // GC.Collect it is expected to be gone, so constructing a solver must not leave it
      // reachable.
      Func<WeakReference> hookSolver = () => new WeakReference(new AmosSolver());
      var replaced = hookSolver();
      var solver = new AmosSolver();
      GC.Collect();
      Assert.False(replaced.IsAlive);

      // Calls the second solver's resolve handler directly. The AMOS name should load that
      // assembly, while AMOSNonLinear and an unknown name both give null.
      var amos = solver.AmosAssemblyResolve(null, new ResolveEventArgs("AMOS, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null"));

      Assert.Equal("AMOS", amos.GetName().Name);
      Assert.Null(solver.AmosAssemblyResolve(null, new ResolveEventArgs("AMOSNonLinear, Version=0.0.0.0")));
      Assert.Null(solver.AmosAssemblyResolve(null, new ResolveEventArgs("Other")));
    }
  }
}
