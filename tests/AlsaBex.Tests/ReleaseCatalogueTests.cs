/*
 * Builds small catalogue documents in memory and checks XMLProcessing on them. Media and Catalogue
 * write MEDIA nodes inside one repository element, so CompareAndUpdateXmlFiles can merge a fresh
 * catalogue into a local one and write the result into an empty diff document. The other tests
 * load hand-written XML to check the look-ups by product code, repository, family and details
 * file, plus one private update reached through reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using AlsaBex;
using Xunit;

namespace AlsaBex.Tests
{
    /// <summary>
    /// The release catalogue (XMLProcessing): merging a fresh catalogue into the local one, and
    /// the look-ups by product code, family and details file.
    /// </summary>
    public class ReleaseCatalogueTests
    {
        private const string Repository = "http://media.example/rel";

        private static string Media(string id, string type, string product, string status, params string[] files)
        {
            // Each file argument is "name:checksum" split at the colon, so "a.cab:11" becomes a
            // file node with checksum 11 and text a.cab; every media gets the same release version
            // and date.
            string fileNodes = string.Concat(files.Select(file => "<file checksum='" + file.Split(':')[1] + "'>" + file.Split(':')[0] + "</file>"));
            return "<MEDIA id='" + id + "' TYPE='" + type + "'><PRODUCT>" + product + "</PRODUCT><RELEASE_VERSION>17.2</RELEASE_VERSION>"
                + "<RELEASE_DATE>2016</RELEASE_DATE><MEDIASTATUS>" + status + "</MEDIASTATUS><FILES>" + fileNodes + "</FILES></MEDIA>";
        }

        private static XmlDocument Catalogue(params string[] medias)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<root><repository url='" + Repository + "' localid='1' type='remote'>" + string.Concat(medias) + "</repository></root>");
            return doc;
        }

        private static XmlDocument EmptyDiff()
        {
            XmlDocument diff = new XmlDocument();
            diff.LoadXml("<root/>");
            return diff;
        }

        private static XmlNode DiffMedia(XmlDocument diff, string id)
        {
            return diff.SelectSingleNode("//repository/MEDIA[@id='" + id + "']");
        }

        [Fact]
        public void CompareAndUpdateXmlFilesMergesTempIntoMain()
        {
            // In the local catalogue, 2 has checksum 22 and 4 exists only here. The fresh one
            // keeps 1 as is, changes 2's checksum to 99, adds a second file to 3, drops 4 and adds
            // 5.
            XmlDocument main = Catalogue(
                Media("1", "BASE", "Same", "LOCAL", "a.cab:11"),
                Media("2", "BASE", "Changed", "LOCAL", "b.cab:22"),
                Media("3", "HOTFIX", "MoreFiles", "LOCAL", "c.cab:33"),
                Media("4", "BASE", "Withdrawn", "ACTIVE", "d.cab:44"));
            XmlDocument temp = Catalogue(
                Media("1", "BASE", "Same", "SERVER", "a.cab:11"),
                Media("2", "BASE", "Changed", "SERVER", "b.cab:99"),
                Media("3", "HOTFIX", "MoreFiles", "SERVER", "c.cab:33", "e.cab:55"),
                Media("5", "BASE", "New", "SERVER", "f.cab:66"));
            XmlDocument diff = EmptyDiff();

            Assert.True(XMLProcessing.CompareAndUpdateXmlFiles(main, temp, diff));

            // Every id from either side ends up in the diff. 1 keeps its local status because
            // nothing changed, 2 takes the new checksum, 3 gets both files, 4 is marked EOL since
            // the fresh catalogue lacks it, and 5 arrives as new.
            Assert.Equal(5, diff.SelectNodes("//repository/MEDIA").Count);
            Assert.Equal("LOCAL", DiffMedia(diff, "1").SelectSingleNode("MEDIASTATUS").InnerText);
            Assert.Equal("99", DiffMedia(diff, "2").SelectSingleNode("descendant::file").Attributes["checksum"].Value);
            Assert.Equal(2, DiffMedia(diff, "3").SelectNodes("descendant::file").Count);
            Assert.Equal("EOL", DiffMedia(diff, "4").SelectSingleNode("MEDIASTATUS").InnerText);
            Assert.Equal("New", DiffMedia(diff, "5").SelectSingleNode("PRODUCT").InnerText);
        }

        [Fact]
        public void CompareAndUpdateXmlFilesTellsWhetherAFileChanged()
        {
            XmlDocument main = Catalogue(Media("1", "BASE", "Same", "LOCAL", "a.cab:11", "b.cab:22"));

            // File order does not count: the same two files listed the other way round give false,
            // while one altered checksum gives true.
            Assert.False(XMLProcessing.CompareAndUpdateXmlFiles(main,
                Catalogue(Media("1", "BASE", "Same", "SERVER", "b.cab:22", "a.cab:11")), EmptyDiff()));
            Assert.True(XMLProcessing.CompareAndUpdateXmlFiles(main,
                Catalogue(Media("1", "BASE", "Same", "SERVER", "a.cab:11", "b.cab:23")), EmptyDiff()));
        }

        [Fact]
        public void ProductCodeLookUpsTellBaseFromHotfix()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<root><MEDIA TYPE='BASE'><GUID>{G}</GUID><PRODUCT>Trial</PRODUCT><RELEASE_VERSION>17.2</RELEASE_VERSION></MEDIA>"
                + "<MEDIA TYPE='HOTFIX'><GUID>{G}</GUID><PRODUCT>Trial hotfix</PRODUCT><RELEASE_VERSION>17.2-s003</RELEASE_VERSION></MEDIA></root>");
            string productName = "unchanged", version = "unchanged";

            // Both entries share one GUID. The update version comes from the HOTFIX entry and the
            // product name from the BASE one, and an unknown GUID gives an empty string for each.
            Assert.Equal("17.2-s003", XMLProcessing.GetUpdateVersionOnServer(doc, "{G}"));
            Assert.Equal(string.Empty, XMLProcessing.GetUpdateVersionOnServer(doc, "{X}"));
            Assert.Equal("Trial", XMLProcessing.GetProductNameFromGuid(doc, "{G}"));
            Assert.Equal(string.Empty, XMLProcessing.GetProductNameFromGuid(doc, "{X}"));

            // With an unknown GUID the ref values stay as they were; with a known one they take
            // the BASE name and version, 17.2 rather than 17.2-s003.
            XMLProcessing.GetProductNameAandVersionFromGuid(doc, "{X}", ref productName, ref version);
            Assert.Equal("unchanged", productName);
            XMLProcessing.GetProductNameAandVersionFromGuid(doc, "{G}", ref productName, ref version);
            Assert.Equal("Trial", productName);
            Assert.Equal("17.2", version);
        }

        [Fact]
        public void FamiliesAndPackagesComeFromTheNamedRepositoryOnly()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<root><repository url='R1'><release family='spb'><package><server>p1</server></package></release>"
                + "<release family='psp'><package><server>p2</server><server>p3</server></package></release></repository>"
                + "<repository url='R2'><release family='other'><package><server>p4</server></package></release></repository></root>");

            // Only releases under the repository with url R1 count, in document order, and the
            // server names of all their packages come back flattened into one list.
            List<string> families = XMLProcessing.GetFamilyNames(doc, "R1");

            Assert.Equal(new[] { "spb", "psp" }, families);
            Assert.Equal(new[] { "p1", "p2", "p3" }, XMLProcessing.GetPackageNames(doc, families, "R1").Select(node => node.InnerText));
            // The repository check matches on the url attribute alone.
            Assert.True(XMLProcessing.CheckExistingRepositoryTag(doc, "R2"));
            Assert.False(XMLProcessing.CheckExistingRepositoryTag(doc, "R3"));
        }

        [Fact]
        public void LocalMachineInfoTakesTheNewNameAndVersionOfARecordedProduct()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<root><LocalMachineInfo><Product name='Trial' DisplayName='Trial 17.2' DisplayVersion='17.2'/></LocalMachineInfo></root>");
            // The method is private and static, so the test finds it through reflection and calls
            // it with the document, product name, new display name and new version.
            MethodInfo createOrUpdate = typeof(XMLProcessing).GetMethod("CreateOrUpdateLocalMachineInfoNodeInXml", BindingFlags.NonPublic | BindingFlags.Static);

            createOrUpdate.Invoke(null, new object[] { doc, "Trial", "Trial 17.2-s003", "17.2-s003" });

            XmlNode product = doc.SelectSingleNode("//LocalMachineInfo/Product[@name='Trial']");
            Assert.Equal("Trial 17.2-s003", product.Attributes["DisplayName"].Value);
            Assert.Equal("17.2-s003", product.Attributes["DisplayVersion"].Value);
        }

        /// <summary>
        /// A named details file matches in any letter case, and a named file that is absent gives
        /// false even when release notes exist. An empty or absent DETAILSFILE falls back to
        /// release_notes.pdf in any case; with neither, the result is false.
        /// </summary>
        [Theory]
        [InlineData("<DETAILSFILE>notes.txt</DETAILSFILE><file>NOTES.TXT</file>", true)]
        [InlineData("<DETAILSFILE>notes.txt</DETAILSFILE><file>Release_Notes.pdf</file>", false)]
        [InlineData("<DETAILSFILE></DETAILSFILE><file>release_notes.pdf</file>", true)]
        [InlineData("<file>Release_Notes.pdf</file>", true)]
        [InlineData("<file>setup.exe</file>", false)]
        public void DetailsFileIsTheNamedOneOrTheDefaultReleaseNotes(string mediaContent, bool expected)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<MEDIA>" + mediaContent + "</MEDIA>");

            Assert.Equal(expected, XMLProcessing.IsDetailsFileAvailable(doc.DocumentElement));
        }
    }
}
