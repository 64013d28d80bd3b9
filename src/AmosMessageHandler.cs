/*
 * Collects text written by the solver in a locked staging buffer; FlushOutputDevice moves it into
 * a second locked buffer of messages, which GetCurrentMessages flushes, returns and by default
 * clears. The two locks are taken one at a time, never nested.
 */
using System.Text;

namespace ModelEquations.Solvers
{
  internal class AmosMessageHandler : AMOS.IAMOSMessagesHandler
  {
    internal readonly StringBuilder buffer = new StringBuilder();
    internal readonly StringBuilder messages = new StringBuilder();

    public void FlushOutputDevice()
    {
      string messageBuffer = null;
      lock (buffer)
      {
        messageBuffer = buffer.ToString();
        buffer.Clear();
      }

      if(string.IsNullOrEmpty(messageBuffer)) { return; }

      lock (messages)
      {
        messages.Append(messageBuffer);
      }
    }

    public void WriteToOutputDevice(string s)
    {
      lock (buffer)
      {
        buffer.Append(s);
      }
    }

    /// <summary>
    /// With clear set to false, the text stays, so the next call returns it again along with any
    /// newer output.
    /// </summary>
    public string GetCurrentMessages(bool clear = true)
    {
      FlushOutputDevice();

      string messageReturn = string.Empty;
      lock (messages)
      {
        messageReturn = messages.ToString();
        if (clear) { messages.Clear(); }
      }

      return messageReturn;
    }
  }
}
