// Stand-in for the solver package's AMOS interface assembly, which can't be had here: only the
// types and members that ModelEquations.Solvers uses.
using System;
using System.Collections;

namespace AMOS
{
  public enum AMOSretcode
  {
    AMOS_NORMALEXIT,
    AMOS_CONTINUE,
    AMOS_ABORT
  }

  public enum AMOSSolverDirective
  {
    AMOS_INITSTEP,
    AMOS_TAKESTEP
  }

  [Flags]
  public enum AMOSTask
  {
    AMOS_RESIDS = 1,
    AMOS_DERIVS = 2
  }

  public enum AMOSvartype
  {
    AMOS_VAR
  }

  public interface IAMOSMessagesHandler
  {
    void FlushOutputDevice();
    void WriteToOutputDevice(string s);
  }

  public interface IAMOSParameterTable
  {
    void SetParameter(string name, int value);
    void SetParameter(string name, double value);
    void SetParameter(string name, string value);
  }

  public interface IAMOSNonLinearEquationSolver
  {
    AMOSretcode SolveStep(AMOSSolverDirective directive, out int numIterations);
  }

  public interface IAMOSNonLinearEquationSolverFactory
  {
    AMOSretcode CreateSolver(IAMOSNonLinearAlgebraicESO eso, IAMOSMessagesHandler messages, out IAMOSNonLinearEquationSolver solver);
  }

  /// <summary>
  /// The system of equations as the solver sees it. An empty index list means every index.
  /// </summary>
  public interface IAMOSNonLinearAlgebraicESO
  {
    int GetNumVars();
    int GetNumEqns();
    int GetNumNonzeros();
    AMOSretcode GetBounds(ArrayList indices, ref double[] lowerb_CA, ref double[] upperb_CA);
    AMOSretcode SetVariables(ArrayList indices, ref double[] var_values);
    AMOSretcode GetVariables(ArrayList indices, ref double[] var_values_CA);
    AMOSretcode GetVariableName(int var_offset, out string var_name);
    AMOSretcode GetEquationName(int equ_offset, out string equ_name);
    AMOSretcode GetResidDeriv(ArrayList indices, ref double[] residuals_CA, ref double[] jac_values_CA, int task);
    AMOSretcode GetJacobianStruct(ref int[] irows, ref int[] icols, ref int[] etype);
  }
}
