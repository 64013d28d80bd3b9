/*
 * Names the kinds of model or solve failure reported.
 */
namespace ModelEquations
{
  public enum ModelErrors
  {
    SolverFailure,
    NoEquations,
    TooManySpecifications,
    TooFewSpecifications,
    InvalidValue
  }
}
