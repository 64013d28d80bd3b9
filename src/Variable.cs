namespace ModelEquations
{
  /// <summary>
  /// A named variable; its written name keys its value on the way to the equations and back from
  /// the solver.
  /// </summary>
  public class Variable
  {
    private readonly string name;

    public Variable(string name)
    {
      this.name = name;
    }

    public string Write()
    {
      return name;
    }
  }
}
