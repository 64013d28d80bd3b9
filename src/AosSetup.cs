/*
 * Finds an installed AOS version under the machine registry, reads its install root and prepends
 * the bin folder to this process's PATH. The version search order is: the host process's product
 * major.minor, then the version named in CurVer, then the last subkey name that parses as a
 * number. Each method is virtual so it can be replaced.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ModelEquations.Solvers
{
  public class AosSetup
  {
    public string AosPath { get; set; }

    private string AosRegistryPath => Path.Combine("SOFTWARE", "AspenTech", "AOS");

    /// <summary>
    /// Returns null when the AOS key is missing. Otherwise, a host product at 12.1 picks subkey
    /// "12.1" if it exists.
    /// </summary>
    public virtual string DetermineAosVersion()
    {
      FileVersionInfo fileVersionInfo = Process.GetCurrentProcess().MainModule.FileVersionInfo;

      var fileVersion = $"{fileVersionInfo.ProductMajorPart}.{fileVersionInfo.ProductMinorPart}";

      string[] versions = null;
      using (var aosKey = Registry.LocalMachine.OpenSubKey(AosRegistryPath))
      {
        if (aosKey != null)
        {
          versions = aosKey.GetSubKeyNames();
        }
      }

      if(versions == null) { return null; }

      if (versions.Contains(fileVersion))
      {
        return fileVersion;
      }

      var aosVersion = GetCurrentAosVersion();
      if(!string.IsNullOrEmpty(aosVersion) && versions.Contains(aosVersion))
      {
        return aosVersion;
      }

      // Takes the last parseable name in GetSubKeyNames order, or null when none parse.
      return versions.LastOrDefault(versionString => double.TryParse(versionString, out _));
    }

    public virtual string GetCurrentAosVersion()
    {
      using (var aosCurVerKey = Registry.LocalMachine.OpenSubKey(Path.Combine(AosRegistryPath, "CurVer")))
      {
        if(aosCurVerKey != null)
        {
          // Reads the key's default (unnamed) value.
          return aosCurVerKey.GetValue(string.Empty)?.ToString();
        }
      }

      return null;
    }

    public virtual bool AddAosToPath()
    {
      var version = DetermineAosVersion();
      if (string.IsNullOrEmpty(version)) { return false; }

      var aosVersionPath = Path.Combine(AosRegistryPath, version);

      // Reset first, so a failed lookup leaves it null, which also makes the assembly resolver
      // skip loading.
      AosPath = null;
      using (var aosKey = Registry.LocalMachine.OpenSubKey(aosVersionPath))
      {
        if(aosKey != null)
        {
          var aosRootPath = aosKey.GetValue("AOSTOP");
          if (aosRootPath != null)
          {
            AosPath = Path.Combine(aosRootPath.ToString(), "bin");
          }
        }
      }

      if(string.IsNullOrEmpty(AosPath)) { return false; }

      var existingPath = System.Environment.GetEnvironmentVariable("PATH");
      // Exact string comparison avoids adding the same folder twice; prepending makes it the first
      // place searched.
      if (!existingPath.Split(Path.PathSeparator).Contains(AosPath))
      {
        System.Environment.SetEnvironmentVariable("PATH", $"{AosPath}{Path.PathSeparator}{existingPath}");
      }
      return true;
    }
  }
}
