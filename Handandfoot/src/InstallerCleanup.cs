using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Hand_and_foot
{
    /// <summary>
    /// Finds and removes what older installs left behind: older versions registered with Windows
    /// Installer under the product's upgrade code, Start-Menu shortcuts named for an older version,
    /// and old installers in the updates folder. Windows Installer exists only on Windows; elsewhere
    /// there is nothing to find.
    /// </summary>
    public static class InstallerCleanup
    {
        public const string UpgradeCode = "d3b8f6e2-5c4e-4f3a-9f2e-1c2b3a4d5e6f";
        private const uint ErrorSuccess = 0;
        private static readonly Regex VersionInName = new Regex(@"\d+(\.\d+){1,3}");

        /// <summary>Where downloaded installers are kept.</summary>
        public static string UpdatesFolderCurrent => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OBTENEX HandAndFoot", "updates");

        private static string ResultPath => Path.Combine(UpdatesFolderCurrent, "cleanup-result.json");

        public sealed class CleanupResult
        {
            public int Removed { get; set; }
            public int Failed { get; set; }
            public int ShortcutsRemoved { get; set; }
            public long BytesReclaimed { get; set; }
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiEnumRelatedProducts(string upgradeCode, int reserved, int index, StringBuilder productCode);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiGetProductInfo(string productCode, string property, StringBuilder value, ref int length);

        /// <summary>Installed products with this upgrade code whose version is below current.</summary>
        public static List<(string ProductCode, string Name, Version Version)> OlderInstalledProductsFind(string upgradeCode, Version current)
        {
            var found = new List<(string, string, Version)>();
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return found;
            string code = "{" + Guid.Parse(upgradeCode).ToString().ToUpperInvariant() + "}";
            var product = new StringBuilder(39);
            for (int i = 0; MsiEnumRelatedProducts(code, 0, i, product) == ErrorSuccess; i++)
            {
                string productCode = product.ToString();
                if (Version.TryParse(ProductInfo(productCode, "VersionString"), out var version) && version < current)
                    found.Add((productCode, ProductInfo(productCode, "InstalledProductName"), version));
            }
            return found;
        }

        private static string ProductInfo(string productCode, string property)
        {
            int length = 512;
            var value = new StringBuilder(length);
            return MsiGetProductInfo(productCode, property, value, ref length) == ErrorSuccess ? value.ToString() : string.Empty;
        }

        /// <summary>Start-Menu shortcuts of this game that name a version below current.</summary>
        public static List<string> OldShortcutsFind(Version current)
        {
            var found = new List<string>();
            foreach (var folder in new[] { Environment.SpecialFolder.StartMenu, Environment.SpecialFolder.CommonStartMenu })
            {
                string dir = Environment.GetFolderPath(folder);
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                    continue;
                foreach (var lnk in Directory.GetFiles(dir, "Hand and Foot*.lnk", SearchOption.AllDirectories))
                {
                    var match = VersionInName.Match(Path.GetFileNameWithoutExtension(lnk));
                    if (match.Success && Version.TryParse(match.Value, out var version) && version < current)
                        found.Add(lnk);
                }
            }
            return found;
        }

        /// <summary>
        /// The cleanup itself, run elevated as "--cleanup": uninstalls the older versions, deletes
        /// the stale shortcuts and all but the newest installer, and writes what it did for
        /// ResultRead. The exit code is 1 when an uninstall failed.
        /// </summary>
        public static int RunElevatedCleanup()
        {
            var current = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
            var result = new CleanupResult();
            foreach (var (productCode, _, _) in OlderInstalledProductsFind(UpgradeCode, current))
            {
                using var uninstall = System.Diagnostics.Process.Start("msiexec.exe", $"/x {productCode} /qn /norestart");
                uninstall.WaitForExit();
                if (uninstall.ExitCode == 0) result.Removed++;
                else result.Failed++;
            }
            foreach (var lnk in OldShortcutsFind(current))
            {
                try { File.Delete(lnk); result.ShortcutsRemoved++; } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
            if (Directory.Exists(UpdatesFolderCurrent))
            {
                foreach (var msi in new DirectoryInfo(UpdatesFolderCurrent).GetFiles("*.msi").OrderByDescending(f => f.LastWriteTimeUtc).Skip(1))
                {
                    long size = msi.Length;
                    try { msi.Delete(); result.BytesReclaimed += size; } catch (IOException) { } catch (UnauthorizedAccessException) { }
                }
            }
            Directory.CreateDirectory(UpdatesFolderCurrent);
            File.WriteAllText(ResultPath, JsonSerializer.Serialize(result));
            return result.Failed > 0 ? 1 : 0;
        }

        /// <summary>The result the cleanup wrote after launchUtc; null when it wrote none.</summary>
        public static CleanupResult ResultRead(DateTime launchUtc)
        {
            if (!File.Exists(ResultPath) || File.GetLastWriteTimeUtc(ResultPath) < launchUtc)
                return null;
            return JsonSerializer.Deserialize<CleanupResult>(File.ReadAllText(ResultPath));
        }
    }
}
