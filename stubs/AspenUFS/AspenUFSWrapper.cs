// Stand-in for the solver package's file signature verifier, which can't be had here. It refuses
// every file that carries no Authenticode signature from the solver's maker, the unsigned
// stand-in assemblies among them.
using System.Security.Cryptography.X509Certificates;

namespace AspenTech.AspenUFS
{
  public class AspenUFSWrapper
  {
    public bool VerifyFileIsAspenSigned(string fileName)
    {
      try
      {
        return X509Certificate.CreateFromSignedFile(fileName).Subject.Contains("Aspen Technology");
      }
      catch (System.Security.Cryptography.CryptographicException)
      {
        return false;
      }
    }
  }
}
