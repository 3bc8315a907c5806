/*
 * Reads embedded resources of the program assembly and checks what the helpers make of them: a
 * byte-exact extraction to a temp file, the licence text, the uninstall registry script, and at
 * least one product graphic.
 */
using System.IO;
using System.Reflection;
using AlsaBex;
using Xunit;

namespace AlsaBex.Tests
{
    /// <summary>
    /// The resources that the start, the licence window, the cancel and the product graphics load.
    /// </summary>
    public class StartResourcesTests
    {
        /// <summary>
        /// Ends with the closing bracket, so each expected line is a complete .reg section header;
        /// the '-' before each hive tells the registry editor to delete that key.
        /// </summary>
        private const string UninstallKey = @"\Microsoft\Windows\CurrentVersion\Uninstall\{2D444666-5875-4B28-9ED8-15F750802BF5}]";
        private static readonly Assembly Program = typeof(ResourceExtractor).Assembly;

        [Fact]
        public void ExtractResourceToFileWritesMfpDllByteForByte()
        {
            byte[] expected;
            using (Stream resource = Program.GetManifestResourceStream("AlsaBex.Resources.mfp.dll"))
            using (MemoryStream copy = new MemoryStream())
            {
                resource.CopyTo(copy);
                expected = copy.ToArray();
            }
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                ResourceExtractor.ExtractResourceToFile("AlsaBex.Resources.mfp.dll", file);

                // The non-empty check keeps an empty resource from passing as equal to an empty
                // file.
                Assert.NotEmpty(expected);
                Assert.Equal(expected, File.ReadAllBytes(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void LicenceAndUninstallRegistryFileReadBack()
        {
            Assert.Contains("LICENSE AGREEMENT", DrataTiaLiteUtil.GetTextFileContent("AlsaBex.Resources.license.txt"));

            string reg = DrataTiaLiteUtil.GetFileContent("AlsaBex.Resources.UninstallLite.reg");
            Assert.StartsWith("Windows Registry Editor Version 5.00", reg);
            Assert.Contains(@"[-HKEY_CURRENT_USER\Software" + UninstallKey, reg);
            Assert.Contains(@"[-HKEY_LOCAL_MACHINE\Software" + UninstallKey, reg);
            Assert.Contains(@"[-HKEY_LOCAL_MACHINE\Software\Wow6432Node" + UninstallKey, reg);
        }

        [Fact]
        public void AProductGraphicIsEmbedded()
        {
            // Only the presence of some resource whose name contains bbrd is checked.
            Assert.Contains(Program.GetManifestResourceNames(), name => name.Contains("bbrd"));
        }
    }
}
