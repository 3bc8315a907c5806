/*
 * Checks the file helpers of DrataTiaLiteUtil against a scratch folder that each test gets new and
 * that Dispose removes. The tests cover the checksum format, deleting read-only files and folders,
 * non-recursive folder deletion, and the write-permission probe.
 */
using System.IO;
using System.Text;
using AlsaBex;
using Xunit;

namespace AlsaBex.Tests
{
    /// <summary>
    /// The file rules that the download (checksums) and the cancel (clean-up) rest on.
    /// </summary>
    public class FileRulesTests : System.IDisposable
    {
        /// <summary>
        /// The name is random under the temp path, and xUnit builds a new instance per test, so no
        /// two tests share a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public FileRulesTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    // Read-only flags are cleared first because Directory.Delete fails on
                    // read-only files, which a failed test may leave behind.
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void FileChecksumIsLowerCaseMd5Hex()
        {
            string file = Path.Combine(folder, "media.cab");
            File.WriteAllText(file, "abc", Encoding.ASCII);

            // The expected value is the MD5 of the three ASCII bytes of "abc", written as 32
            // lower-case hex digits with no separators.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", DrataTiaLiteUtil.GetFileChecksum(file));
        }

        [Fact]
        public void DeleteDirectoryAndDeleteFileRemoveReadOnlyFiles()
        {
            string tree = Path.Combine(folder, "bin");
            Directory.CreateDirectory(Path.Combine(tree, "sub"));
            string nested = Path.Combine(tree, "sub", "tool.dll");
            File.WriteAllText(nested, "x");
            File.SetAttributes(nested, FileAttributes.ReadOnly);
            string single = Path.Combine(folder, "License.dat");
            File.WriteAllText(single, "x");
            File.SetAttributes(single, FileAttributes.ReadOnly);

            DrataTiaLiteUtil.DeleteDirectory(tree, true);
            DrataTiaLiteUtil.DeleteFile(single);

            Assert.False(Directory.Exists(tree));
            Assert.False(File.Exists(single));
        }

        [Fact]
        public void DeleteDirectoryWithoutRecursionLeavesAFolderThatIsNotEmpty()
        {
            string tree = Path.Combine(folder, "doc");
            Directory.CreateDirectory(tree);
            File.WriteAllText(Path.Combine(tree, "README_CCR.txt"), "x");

            // Without recursion, a folder that holds a file must stay, together with its file.
            DrataTiaLiteUtil.DeleteDirectory(tree, false);

            Assert.True(File.Exists(Path.Combine(tree, "README_CCR.txt")));
        }

        [Fact]
        public void WritePermissionsAreProbedWithoutLeavingAFile()
        {
            Assert.True(DrataTiaLiteUtil.CheckIfUserHasWritePermissions(folder));
            // The probe must leave no file behind, and a folder that does not exist must report
            // false rather than throw.
            Assert.Empty(Directory.GetFileSystemEntries(folder));
            Assert.False(DrataTiaLiteUtil.CheckIfUserHasWritePermissions(Path.Combine(folder, "missing")));
        }
    }
}
