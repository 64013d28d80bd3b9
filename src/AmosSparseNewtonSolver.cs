/*
 * Adapts a list of equation delegates to the AMOS nonlinear callback interface. Solve records
 * variable names and initial values in two parallel lists, validates that the system is square,
 * then steps the AMOS solver until it stops asking to continue. During the steps, AMOS calls back
 * to read and write values, fetch bounds and residuals, and fetch a dense Jacobian estimated by
 * central differences. The AMOS solver and its factory are created on first use, inside Solve
 * after validation, so tolerance changes only take effect before that point. Dispose releases
 * both.
 */
using AMOS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ModelEquations.Solvers
{
  internal sealed class AmosSparseNewtonSolver : IAMOSNonLinearAlgebraicESO, IAmosSparseNewtonSolver, IDisposable
  {
    internal readonly IReadOnlyList<EvaluateEquation> equations;
    internal IAMOSMessagesHandler messages;
    /// <summary>
    /// Parallel to variables: index i in both lists refers to the same variable, and AMOS
    /// overwrites entries through SetVariables.
    /// </summary>
    internal IList<double> values;
    internal IReadOnlyList<string> variables;
    private bool disposedValue;
    /// <summary>
    /// Built on first access to Solver, which reads the tolerance properties once at that time.
    /// </summary>
    internal IAMOSNonLinearEquationSolver _solver;
    internal IAMOSNonLinearEquationSolver Solver
    {
      get
      {
        if(_solver == null)
        {
          _solver = SetupSparseSolver();
        }
        return _solver;
      }
    }

    internal IAMOSNonLinearEquationSolverFactory _factory;
    internal IAMOSNonLinearEquationSolverFactory SolverFactory
    {
      get
      {
        if(_factory == null)
        {
          _factory = new AosNonLinearSolverFactoryFactory().CreateNonLinearSolverFactory();
        }
        return _factory;
      }
    }

    /// <summary>
    /// Overwritten by the result of CreateSolver and then by each SolveStep; the last value is the
    /// final outcome.
    /// </summary>
    public AMOSretcode SolveStatus { get; internal set; } = AMOSretcode.AMOS_ABORT;

    public double RelativeTolerance { get; set; } = 1E-4;
    public double ResidualTolerance { get; set; } = 1E-6;
    public double MaximumIterations { get; set; } = 100;

    /// <summary>
    /// Rebuilt on each access from the current values; it is empty before Solve, when both lists
    /// are null.
    /// </summary>
    public IReadOnlyDictionary<string, double> VariableValues => ZipValues(variables, values);

    internal AmosSparseNewtonSolver(IAMOSMessagesHandler messageHandler, IReadOnlyList<EvaluateEquation> system)
    {
      messages = messageHandler;
      // Copied into an array, so later changes to the caller's list have no effect.
      equations = system.ToArray();
    }

    internal IAMOSNonLinearEquationSolver SetupSparseSolver()
    {
      // The factory also acts as the parameter table; these settings apply to the solver created
      // just below.
      IAMOSParameterTable table = SolverFactory as IAMOSParameterTable;

      table.SetParameter("PrintLevel", 0);
      table.SetParameter("SeriouslyVerbose", 0);
      table.SetParameter("RelTol", RelativeTolerance);
      table.SetParameter("ResTol", ResidualTolerance);
      table.SetParameter("DogLeg", 1);
      table.SetParameter("CreepIter", MaximumIterations);
      table.SetParameter("CreepSize", 1.0);
      table.SetParameter("MA48.ScaleMatrix", 1);
      table.SetParameter("ConvTest", 3);
      table.SetParameter("NewtonMethod", "Fast Newton");

      SolveStatus = SolverFactory.CreateSolver(this, messages, out IAMOSNonLinearEquationSolver solver);

      return solver;
    }

    public void Solve(IReadOnlyDictionary<string, double> variableInitialGuesses)
    {
      // Names and values are paired by position, taken from the keys and values of the same
      // dictionary.
      variables = variableInitialGuesses.Keys.ToList();
      values = variableInitialGuesses.Values.ToList();

      // Runs before Solver is first touched, so an invalid system throws before any AMOS solver is
      // created.
      ValidateSystem();

      int numIterations;

      // One initial step, then further steps for as long as AMOS returns AMOS_CONTINUE; the loop
      // has no cap of its own.
      SolveStatus = Solver.SolveStep(AMOSSolverDirective.AMOS_INITSTEP, out numIterations);
      while (SolveStatus == AMOSretcode.AMOS_CONTINUE)
      {
        SolveStatus = Solver.SolveStep(AMOSSolverDirective.AMOS_TAKESTEP, out numIterations);
      }
    }

    internal void ValidateSystem()
    {
      // Checks run in this order; e.g. 3 variables and 2 equations give TooFewSpecifications, and
      // a NaN or infinite guess is only reported once the counts match.
      if (equations.Count == 0)
      {
        throw new AmosSolverException(AmosErrors.AosSolveFailed, ModelErrors.NoEquations, Properties.Resources.NoEquationsProvided);
      }
      if (variables.Count < equations.Count)
      {
        throw new AmosSolverException(AmosErrors.AosSolveFailed, ModelErrors.TooManySpecifications, Properties.Resources.AosSparseTooManySpecs);
      }
      if (variables.Count > equations.Count)
      {
        throw new AmosSolverException(AmosErrors.AosSolveFailed, ModelErrors.TooFewSpecifications, Properties.Resources.AosSparseTooFewSpecs);
      }
      if (values.Any(v => double.IsNaN(v) || double.IsInfinity(v)))
      {
        throw new AmosSolverException(AmosErrors.AosSolveFailed, ModelErrors.InvalidValue, Properties.Resources.InvalidVariableValue);
      }
    }

    public int GetNumVars()
    {
      return variables.Count;
    }

    public int GetNumEqns()
    {
      return equations.Count;
    }

    /// <summary>
    /// Dense: every equation is treated as depending on every variable, e.g. 3×3 gives 9 entries,
    /// matching GetJacobianStruct.
    /// </summary>
    public int GetNumNonzeros()
    {
      return GetNumVars() * GetNumEqns();
    }

    public AMOSretcode GetBounds(ArrayList indices, ref double[] lowerb_CA, ref double[] upperb_CA)
    {
      foreach (var i in FixIndices(indices, variables.Count))
      {
        lowerb_CA[i] = -1E20;
        upperb_CA[i] = 1E20;
      }
      return AMOSretcode.AMOS_NORMALEXIT;
    }

    /// <summary>
    /// Values are read from the same position in the array, not from a compacted list.
    /// </summary>
    public AMOSretcode SetVariables(ArrayList indices, ref double[] var_values)
    {
      foreach (var i in FixIndices(indices, variables.Count))
      {
        values[i] = var_values[i];
      }
      return AMOSretcode.AMOS_NORMALEXIT;
    }

    public AMOSretcode GetVariables(ArrayList indices, ref double[] var_values_CA)
    {
      foreach (var i in FixIndices(indices, variables.Count))
      {
        var_values_CA[i] = values[i];
      }
      return AMOSretcode.AMOS_NORMALEXIT;
    }

    public AMOSretcode GetVariableName(int var_offset, out string var_name)
    {
      var_name = variables[var_offset];
      return AMOSretcode.AMOS_NORMALEXIT;
    }

    public AMOSretcode GetEquationName(int equ_offset, out string equ_name)
    {
      equ_name = $"Equation{equ_offset}";
      return AMOSretcode.AMOS_NORMALEXIT;
    }

    /// <summary>
    /// Residuals use the current values. Derivatives are computed only when the residual flag is
    /// clear, because the branches are exclusive.
    /// </summary>
    public AMOSretcode GetResidDeriv(ArrayList indices, ref double[] residuals_CA, ref double[] jac_values_CA, int task)
    {
      var equationsToSolve = FixIndices(indices, equations.Count);
      if ((task & (int)AMOSTask.AMOS_RESIDS) > 0)
      {
        foreach (var i in equationsToSolve)
        {
          residuals_CA[i] = equations[i](VariableValues);
        }
      }
      else if((task & (int)AMOSTask.AMOS_DERIVS) > 0)
      {
        // Central Difference Method for Gradient Estimation
        double delta = 1E-3;
        // For each variable j, two copies of all values are built with only x_j shifted, e.g. 2.0
        // becomes 2.001 and 1.999, giving a slope of (f(2.001) − f(1.999)) / 0.002. The 2n
        // dictionaries are shared by every equation.
        var variableEstimatesPlus = new List<IReadOnlyDictionary<string, double>>();
        var variableEstimatesSubtract = new List<IReadOnlyDictionary<string, double>>();
        for(int i=0;i<variables.Count;i++)
        {
          var valuesCopy = values.ToList();
          valuesCopy[i] += delta;
          variableEstimatesPlus.Add(ZipValues(variables, valuesCopy));
          valuesCopy[i] -= 2.0 * delta;
          variableEstimatesSubtract.Add(ZipValues(variables, valuesCopy));
        }

        foreach (var i in equationsToSolve)
        {
          for (int j = 0; j < variables.Count; j++)
          {
            var xPlus = equations[i](variableEstimatesPlus[j]);
            var xMinus = equations[i](variableEstimatesSubtract[j]);
            // The entry for equation i and variable j lands at j·n + i, the same variable-major
            // order as GetJacobianStruct. This holds because validation forces the equation count
            // to equal n; e.g. with n = 2, equation 1 and variable 0 go to index 1.
            jac_values_CA[i + variables.Count * j] = (xPlus - xMinus) / (2.0 * delta);
          }
        }
      }
      return AMOSretcode.AMOS_NORMALEXIT;
    }

    /// <summary>
    /// Lists every entry in variable-major order with one-based row and column numbers; the arrays
    /// must hold variables × equations entries.
    /// </summary>
    public AMOSretcode GetJacobianStruct(ref int[] irows, ref int[] icols, ref int[] etype)
    {
      int index = 0;
      for (int var_idx = 0; var_idx < variables.Count; var_idx++)
      {
        for (int eq_idx = 0; eq_idx < equations.Count; eq_idx++)
        {
          irows[index] = eq_idx + 1;
          icols[index] = var_idx + 1;
          etype[index] = (int)AMOSvartype.AMOS_VAR;
          ++index;
        }
      }
      return AMOSretcode.AMOS_NORMALEXIT;
    }

    /// <summary>
    /// An empty list means every index from 0 to upperRangeIfEmpty − 1; otherwise each boxed entry
    /// is cast to int.
    /// </summary>
    private IEnumerable<int> FixIndices(ArrayList indices, int upperRangeIfEmpty)
    {
      if(indices.Count == 0)
      {
        return Enumerable.Range(0, upperRangeIfEmpty);
      }
      return indices.Cast<int>();
    }

    /// <summary>
    /// Both inputs are null only before Solve, when an empty map is returned.
    /// </summary>
    private IReadOnlyDictionary<string, double> ZipValues(IEnumerable<string> names, IEnumerable<double> vals)
    {
      if(names == null && vals == null)
      {
        return new Dictionary<string, double>();
      }
      return names.Zip(vals, (name, val) => new { name, val }).ToDictionary(p => p.name, p => p.val);
    }

    /// <summary>
    /// Repeat calls do nothing. The solver is disposed before the factory that created it.
    /// </summary>
    public void Dispose()
    {
      if (disposedValue) { return; }

      if (_solver is IDisposable disposableSolver)
      {
        disposableSolver.Dispose();
        _solver = null;
      }

      if (_factory is IDisposable disposableFactory)
      {
        disposableFactory.Dispose();
        _factory = null;
      }

      disposedValue = true;
    }
  }
}
