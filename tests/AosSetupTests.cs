/*
 * Walks AosSetup through its install lookup on the shared registry fixture. With no keys there is
 * no version, and the AmosSolver constructor throws AosNotRegistered. Among the versions "abc" and
 * "7.1", 7.1 is expected. A CurVer default value then overrides that choice, and a version
 * matching the test host's product major.minor overrides CurVer. Finally, AddAosToPath must put
 * the bin folder first on PATH only once.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ModelEquations.Solvers.Tests
{
  [Collection("Registry")]
  public class AosSetupTests
  {
    private readonly TestRegistry registry;

    public AosSetupTests(TestRegistry registry)
    {
      this.registry = registry;
    }

    [Fact]
    public void VersionOrderPathAndMissingInstall()
    {
      var setup = new AosSetup();
      registry.Clear();
      Assert.Null(setup.DetermineAosVersion());
      var missing = Assert.Throws<AmosSolverException>(() => new AmosSolver());
      Assert.Equal(AmosErrors.AosNotRegistered, missing.AmosError);

      registry.Register("abc");
      registry.Register("7.1");
      Assert.Equal("7.1", setup.DetermineAosVersion());

      // CurVer is a subkey whose unnamed default value names the version to use.
      using (var curVer = Registry.LocalMachine.CreateSubKey($@"{TestRegistry.AosKey}\CurVer"))
      {
        curVer.SetValue(string.Empty, "abc");
      }
      Assert.Equal("abc", setup.DetermineAosVersion());

      var host = Process.GetCurrentProcess().MainModule.FileVersionInfo;
      var hostVersion = $"{host.ProductMajorPart}.{host.ProductMinorPart}";
      registry.Register(hostVersion);
      Assert.Equal(hostVersion, setup.DetermineAosVersion());

      Assert.True(setup.AddAosToPath());
      // The second call checks that adding the folder again neither fails nor duplicates the PATH
      // entry.
      Assert.True(setup.AddAosToPath());
      var binFolder = Path.Combine(registry.AosTop, "bin");
      Assert.Equal(binFolder, setup.AosPath);
      var path = Environment.GetEnvironmentVariable("PATH").Split(Path.PathSeparator);
      Assert.Equal(binFolder, path[0]);
      Assert.Single(path, binFolder);
    }
  }
}
