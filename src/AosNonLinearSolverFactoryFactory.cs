/*
 * Creates the AMOS nonlinear solver factory bound to the aos_sparse.dll library.
 */
using AMOS;
using AMOSNonLinear;

namespace ModelEquations.Solvers
{
  internal class AosNonLinearSolverFactoryFactory
  {
    internal IAMOSNonLinearEquationSolverFactory CreateNonLinearSolverFactory()
    {
      return new NonLinearSolverFactory("aos_sparse.dll");
    }
  }
}
