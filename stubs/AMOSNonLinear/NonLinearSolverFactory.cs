// Stand-in for the solver package's non-linear solver library, which can't be had here: a factory
// and parameter table that build a plain Newton solver over the equation set object it is given.
using AMOS;
using System.Collections.Generic;

namespace AMOSNonLinear
{
  public class NonLinearSolverFactory : IAMOSNonLinearEquationSolverFactory, IAMOSParameterTable
  {
    private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

    /// <summary>
    /// The stand-in has one solver of its own and needs no library.
    /// </summary>
    public NonLinearSolverFactory(string library)
    {
    }

    public void SetParameter(string name, int value) { parameters[name] = value; }
    public void SetParameter(string name, double value) { parameters[name] = value; }
    public void SetParameter(string name, string value) { parameters[name] = value; }

    /// <summary>
    /// Uses ResTol as the largest absolute residual that counts as solved, and CreepIter as the
    /// most Newton steps taken.
    /// </summary>
    public AMOSretcode CreateSolver(IAMOSNonLinearAlgebraicESO eso, IAMOSMessagesHandler messages, out IAMOSNonLinearEquationSolver solver)
    {
      solver = new NewtonSolver(eso, messages, System.Convert.ToDouble(parameters["ResTol"]), System.Convert.ToInt32(parameters["CreepIter"]));
      return AMOSretcode.AMOS_NORMALEXIT;
    }
  }
}
