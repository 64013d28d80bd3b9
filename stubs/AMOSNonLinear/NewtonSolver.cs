// Part of the stand-in for the solver package's non-linear solver library: Newton's method on the
// Jacobian that the equation set object gives, with MathNet.Numerics for the linear solve.
using AMOS;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections;
using System.Linq;

namespace AMOSNonLinear
{
  internal class NewtonSolver : IAMOSNonLinearEquationSolver
  {
    private readonly IAMOSNonLinearAlgebraicESO eso;
    private readonly IAMOSMessagesHandler messages;
    private readonly double residualTolerance;
    private readonly int maximumSteps;
    private int[] rows, cols;
    private double[] values, lower, upper, residuals;
    private int steps;

    internal NewtonSolver(IAMOSNonLinearAlgebraicESO eso, IAMOSMessagesHandler messages, double residualTolerance, int maximumSteps)
    {
      this.eso = eso;
      this.messages = messages;
      this.residualTolerance = residualTolerance;
      this.maximumSteps = maximumSteps;
    }

    public AMOSretcode SolveStep(AMOSSolverDirective directive, out int numIterations)
    {
      numIterations = steps;
      if (directive == AMOSSolverDirective.AMOS_INITSTEP)
      {
        int nonzeros = eso.GetNumNonzeros();
        rows = new int[nonzeros];
        cols = new int[nonzeros];
        var types = new int[nonzeros];
        eso.GetJacobianStruct(ref rows, ref cols, ref types);
        values = new double[eso.GetNumVars()];
        lower = new double[values.Length];
        upper = new double[values.Length];
        eso.GetVariables(new ArrayList(), ref values);
        eso.GetBounds(new ArrayList(), ref lower, ref upper);
        residuals = new double[eso.GetNumEqns()];
        steps = 0;
      }
      else
      {
        var derivatives = new double[rows.Length];
        eso.GetResidDeriv(new ArrayList(), ref residuals, ref derivatives, (int)AMOSTask.AMOS_DERIVS);
        var jacobian = Matrix<double>.Build.Dense(residuals.Length, values.Length);
        for (int k = 0; k < derivatives.Length; k++)
        {
          jacobian[rows[k] - 1, cols[k] - 1] += derivatives[k];
        }
        var step = jacobian.Solve(-Vector<double>.Build.DenseOfArray(residuals));
        if (step.Any(d => double.IsNaN(d) || double.IsInfinity(d)))
        {
          return GiveUp("the Jacobian is singular");
        }
        for (int i = 0; i < values.Length; i++)
        {
          values[i] = Math.Min(upper[i], Math.Max(lower[i], values[i] + step[i]));
        }
        eso.SetVariables(new ArrayList(), ref values);
        numIterations = ++steps;
      }
      var unused = new double[rows.Length];
      eso.GetResidDeriv(new ArrayList(), ref residuals, ref unused, (int)AMOSTask.AMOS_RESIDS);
      if (residuals.All(r => Math.Abs(r) <= residualTolerance))
      {
        return AMOSretcode.AMOS_NORMALEXIT;
      }
      return steps >= maximumSteps ? GiveUp($"no convergence in {steps} steps") : AMOSretcode.AMOS_CONTINUE;
    }

    private AMOSretcode GiveUp(string cause)
    {
      messages.WriteToOutputDevice($"Newton solve aborted: {cause}.{Environment.NewLine}");
      messages.FlushOutputDevice();
      return AMOSretcode.AMOS_ABORT;
    }
  }
}
