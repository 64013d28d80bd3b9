/*
 * Solver exception that adds an AMOS error category and the raw AMOS return code. The
 * serialization constructor and GetObjectData use the same two keys, "AmosError" and
 * "AmosRetcode", so both values survive a round trip; renaming one side breaks deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace ModelEquations.Solvers
{
  [Serializable]
  public class AmosSolverException : SolverException
  {
    public AmosSolverException(AmosErrors error, ModelErrors code) : base(code)
    {
      AmosError = error;
    }

    public AmosSolverException(AmosErrors error, ModelErrors code, string message) : base(code, message)
    {
      AmosError = error;
    }

    public AmosSolverException(AmosErrors error, ModelErrors code, string message, Exception innerException) : base(code, message, innerException)
    {
      AmosError = error;
    }

    /// <summary>
    /// The base state is restored first, then both AMOS values are read under the keys written by
    /// GetObjectData.
    /// </summary>
    protected AmosSolverException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      AmosError = (AmosErrors)info.GetValue("AmosError", typeof(AmosErrors));
      AmosRetcode = info.GetInt32("AmosRetcode");
    }

    /// <summary>
    /// AosNotRegistered when AOS could not be located; AosSolveFailed for validation and solve
    /// errors.
    /// </summary>
    public AmosErrors AmosError { get; set; }

    /// <summary>
    ///   When the Amos Solver returns an error, this property is set to the returned amos_retcode
    /// </summary>
    public int AmosRetcode { get; set; }

    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if (info == null) throw new ArgumentNullException("info");
      info.AddValue("AmosError", AmosError);
      info.AddValue("AmosRetcode", AmosRetcode);
      base.GetObjectData(info, context);
    }
  }
}
