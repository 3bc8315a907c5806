using System.IO;
using System.Reflection;

namespace AlsaBex
{
        /// <summary>
        /// Copies an embedded manifest resource to a file on disk.
        /// </summary>
        public static class ResourceExtractor
        {
          public static void ExtractResourceToFile
            (string resourceName, string filename)
          {
            // A wrong resource name returns a null stream, which throws once s.Length is read,
            // before the target file is opened.
            using(Stream s=Assembly.GetExecutingAssembly()
                  .GetManifestResourceStream(resourceName))
            {
              byte[]  b = new byte[s.Length];
              // Only a single Read call is made. Its result is not checked, so the whole resource
              // must arrive in that one read.
              s.Read(b, 0, b.Length);
              using(FileStream fs=new FileStream(filename, FileMode.Create))
              {
                fs.Write(b, 0, b.Length);
              }
            }
          }
        }
}
