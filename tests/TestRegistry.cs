using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

namespace ModelEquations.Solvers.Tests
{
  [CollectionDefinition("Registry")]
  public class RegistryCollection : ICollectionFixture<TestRegistry>
  {
  }

  /// <summary>
  /// Points mono's machine registry at a folder of the tests' own, with a solver install folder
  /// whose bin holds copies of the stand-in assemblies.
  /// </summary>
  public class TestRegistry : IDisposable
  {
    internal const string AosKey = @"SOFTWARE\AspenTech\AOS";
    internal readonly string AosTop = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public TestRegistry()
    {
      Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(AosTop, "registry"));
      Directory.CreateDirectory(Path.Combine(AosTop, "bin"));
      foreach (var module in new[] { "AMOS.dll", "AMOSNonLinear.dll" })
      {
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, module), Path.Combine(AosTop, "bin", module));
      }
    }

    internal void Register(string version)
    {
      using (var key = Registry.LocalMachine.CreateSubKey($@"{AosKey}\{version}"))
      {
        key.SetValue("AOSTOP", AosTop);
      }
    }

    internal void Clear()
    {
      Registry.LocalMachine.DeleteSubKeyTree(AosKey, false);
    }

    public void Dispose()
    {
      Directory.Delete(AosTop, true);
    }
  }
}
