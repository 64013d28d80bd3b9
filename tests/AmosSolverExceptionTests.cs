/*
 * Round-trips an AmosSolverException through BinaryFormatter and expects its AmosError,
 * AmosRetcode, ModelError and message back unchanged. Each value this type adds to SolverException
 * must therefore survive its serialization.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;

namespace ModelEquations.Solvers.Tests
{
  public class AmosSolverExceptionTests
  {
    [Fact]
    public void SurvivesBinarySerialization()
    {
      var original = new AmosSolverException(AmosErrors.AosSolveFailed, ModelErrors.InvalidValue, "failed") { AmosRetcode = 2 };
      var formatter = new BinaryFormatter();
      using (var stream = new MemoryStream())
      {
        formatter.Serialize(stream, original);
        // Rewinds the stream so Deserialize reads from the start.
        stream.Position = 0;
        var copy = (AmosSolverException)formatter.Deserialize(stream);

        Assert.Equal(AmosErrors.AosSolveFailed, copy.AmosError);
        Assert.Equal(2, copy.AmosRetcode);
        Assert.Equal(ModelErrors.InvalidValue, copy.ModelError);
        Assert.Equal("failed", copy.Message);
      }
    }
  }
}
