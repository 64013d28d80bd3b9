/*
 * Checks that written text stays out of the log until a flush, that GetCurrentMessages(false)
 * reads without clearing, and that the default call returns the log and then empties it.
 */
using Xunit;

namespace ModelEquations.Solvers.Tests
{
  public class AmosMessageHandlerTests
  {
    [Fact]
    public void OutputReachesLogOnFlushAndReadClearsIt()
    {
      var handler = new AmosMessageHandler();

      handler.WriteToOutputDevice("step 1");
      Assert.Equal(string.Empty, handler.messages.ToString());
      handler.FlushOutputDevice();
      Assert.Equal("step 1", handler.messages.ToString());

      handler.WriteToOutputDevice(" step 2");
      Assert.Equal("step 1 step 2", handler.GetCurrentMessages(false));
      Assert.Equal("step 1 step 2", handler.GetCurrentMessages());
      Assert.Equal(string.Empty, handler.GetCurrentMessages());
    }
  }
}
