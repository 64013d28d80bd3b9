/*
 * Carries a ModelErrors code alongside an ordinary exception and keeps that code through binary
 * serialization. GetObjectData stores it under "ModelError" and the protected constructor reads it
 * back under the same name.
 */
using System;
using System.Runtime.Serialization;

namespace ModelEquations.Solvers
{
  [Serializable]
  public class SolverException : Exception
  {
    /// <summary>
    /// Leaves Message at the base Exception default.
    /// </summary>
    public SolverException(ModelErrors code)
    {
      ModelError = code;
    }

    public SolverException(ModelErrors code, string message) : base(message)
    {
      ModelError = code;
    }

    public SolverException(ModelErrors code, string message, Exception innerException) : base(message, innerException)
    {
      ModelError = code;
    }

    protected SolverException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      ModelError = (ModelErrors)info.GetValue("ModelError", typeof(ModelErrors));
    }

    /// <summary>
    /// Tells what was wrong with the model or its solve.
    /// </summary>
    public ModelErrors ModelError { get; set; }

    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if (info == null) throw new ArgumentNullException("info");
      // This key must match the one the protected constructor reads, or deserialization cannot
      // find the value.
      info.AddValue("ModelError", ModelError);
      base.GetObjectData(info, context);
    }
  }
}
