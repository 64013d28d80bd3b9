/*
 * Solves a system of model equations with the AMOS sparse Newton solver. Each constructor locates
 * the AOS install, prepends its bin folder to PATH and hooks an assembly resolver that loads the
 * listed AMOS libraries from that folder, checking signatures where required. Solve turns
 * variables into string names with Write(), wraps each equation so that known values are merged
 * with the solver's current estimates, runs the solver, and maps the results back to Variable
 * objects. Failures surface as AmosSolverException, and the inner solver is disposed on every path
 * out.
 */
using AMOS;
using AspenTech.AspenUFS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ModelEquations.Solvers
{
  public delegate double EvaluateEquation(IReadOnlyDictionary<string, double> values);

  public enum AmosErrors
  {
    AosNotRegistered = -2,
    AosSolveFailed = -1
  }

  public class AmosSolver : ISolver
  {
    /// <summary>
    /// The resolver loads only names found in these two lists; names in the signed list must also
    /// pass the signature check.
    /// </summary>
    private static IList<string> unsignedModules = new List<string> { "AMOS.dll" };
    private static IList<string> signedAspenTechModules = new List<string>
        { "AMOSLinear.dll", "AMOSNLP.dll", "AMOSNonLinear.dll" };

    /// <summary>
    /// The resolver hooked by the newest solver.
    /// </summary>
    private static ResolveEventHandler amosResolver;

    /// <summary>
    /// Created on first access and kept for the life of this instance, so messages from successive
    /// Solve calls gather here until a caller reads them.
    /// </summary>
    internal IAMOSMessagesHandler _solverMessages;
    public IAMOSMessagesHandler SolverMessages
    {
      get
      {
        if(_solverMessages == null) { _solverMessages = new AmosMessageHandler(); }
        return _solverMessages;
      }
    }

    /// <summary>
    /// A value preset in this field replaces the default factory, whose creation method is virtual.
    /// </summary>
    internal AmosSolverFactory _solverFactory;
    internal AmosSolverFactory SolverFactory
    {
      get
      {
        if(_solverFactory == null) { _solverFactory = new AmosSolverFactory(); }
        return _solverFactory;
      }
    }

    internal AosSetup _aosSetup;
    internal AosSetup AosSetup
    {
      get
      {
        if(_aosSetup == null) { _aosSetup = new AosSetup(); }
        return _aosSetup;
      }
    }

    public AmosSolver()
    {
      PrepareAmos();
    }

    /// <summary>
    /// The supplied setup must be stored before PrepareAmos, because that call uses it to find AOS.
    /// </summary>
    public AmosSolver(AosSetup setup)
    {
      _aosSetup = setup;
      PrepareAmos();
    }

    /// <summary>
    /// If AOS cannot be found, this throws before the resolver is hooked, so the constructor fails.
    /// </summary>
    internal void PrepareAmos()
    {
      if(!AosSetup.AddAosToPath()) { throw new AmosSolverException(AmosErrors.AosNotRegistered, ModelErrors.SolverFailure, Properties.Resources.AosNotRegistered); }
      // Each construction replaces the previous solver's handler, so only one stays hooked.
      AppDomain.CurrentDomain.AssemblyResolve -= amosResolver;
      amosResolver = AmosAssemblyResolve;
      AppDomain.CurrentDomain.AssemblyResolve += amosResolver;
    }

    public IReadOnlyDictionary<Variable, double> Solve(ISystemOfEquations equations, IDictionary<Variable, double> knowns, IDictionary<Variable, double> initialUnknownGuesses)
    {
      // Names come from Write(); two knowns with the same written name make ToDictionary throw.
      var knownValues = knowns.ToDictionary(p => p.Key.Write(), p => p.Value);

      List<EvaluateEquation> equationEvals = new List<EvaluateEquation>();
      foreach(var equation in equations.Equations)
      {
        // Each call builds one dictionary from the knowns plus the current estimates. A name
        // present in both makes ToDictionary throw, so knowns and unknowns must not overlap.
        equationEvals.Add(currentEstimates => equation.Evaluate(knownValues.Concat(currentEstimates).ToDictionary(p => p.Key, p => p.Value)));
      }

      IAmosSparseNewtonSolver solver = SolverFactory.CreateSparseNewtonSolver(SolverMessages, equationEvals);
      try
      {
        var initialGuesses = initialUnknownGuesses.ToDictionary(pair => pair.Key.Write(), pair => pair.Value);
        try
        {
          // Validation errors raised inside the solver are also caught here and end up as the
          // inner exception of a generic solve failure.
          solver.Solve(initialGuesses);
        }
        catch (Exception ex)
        {
          throw new AmosSolverException(AmosErrors.AosSolveFailed, ModelErrors.SolverFailure, Properties.Resources.AosSolveFailed, ex);
        }
        if (solver.SolveStatus == AMOSretcode.AMOS_NORMALEXIT)
        {
          // Each result name is matched back by comparing Write() output; First throws if no
          // variable in the system has that name.
          return solver.VariableValues.ToDictionary(p => equations.Variables.First(v => v.Write() == p.Key), p => p.Value);
        }
        // Any status other than a normal exit is recorded in AmosRetcode for the caller.
        throw new AmosSolverException(AmosErrors.AosSolveFailed, ModelErrors.SolverFailure, Properties.Resources.AosSolveFailed)
        {
          AmosRetcode = (int)solver.SolveStatus
        };
      }
      finally
      {
        (solver as IDisposable)?.Dispose();
      }
    }

    /// <summary>
    /// The simple name is the text before the first comma, e.g. "AMOSNLP, Version=…" becomes
    /// "AMOSNLP.dll", matched without regard to case. Returning null leaves the load to other
    /// resolvers or lets it fail.
    /// </summary>
    internal Assembly AmosAssemblyResolve(object sender, ResolveEventArgs args)
    {
      if (!string.IsNullOrEmpty(AosSetup.AosPath))
      {
        var filename = $"{args.Name.Split(',').First()}.dll";
        if (signedAspenTechModules.Contains(filename, StringComparer.InvariantCultureIgnoreCase)
          || unsignedModules.Contains(filename, StringComparer.InvariantCultureIgnoreCase))
        {
          var fullPath = Path.Combine(AosSetup.AosPath, filename);
          if (File.Exists(fullPath) && ValidateIfAspenTechFile(fullPath))
            return Assembly.LoadFrom(fullPath);
        }
      }
      return null;
    }

    /// <summary>
    /// Files in the signed list must pass VerifyFileIsAspenSigned; any other file, such as
    /// AMOS.dll, passes without a check.
    /// </summary>
    internal bool ValidateIfAspenTechFile(string fileName)
    {
      if (signedAspenTechModules.Contains(Path.GetFileName(fileName), StringComparer.InvariantCultureIgnoreCase))
      {
        return new AspenUFSWrapper().VerifyFileIsAspenSigned(fileName);
      }
      return true;
    }
  }
}
