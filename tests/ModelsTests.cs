/*
 * Tests OpenModel, which copies an IFC file under a new name and folder and attaches editor
 * credentials. It also tests Site, which adds a site that takes over the project's aggregation of
 * facilities. WriteModel builds a minimal IFC4X3 text file: a project with a metre length unit,
 * aggregated through one IfcRelAggregates with the given facilities. Open runs OpenModel on that
 * file to produce the IfcBIM that Site takes as input. The Site tests first check the written STEP
 * text for the name, angles and elevation. They then read the file with xBIM to check the
 * placement and the aggregation.
 */
using System.IO;
using System.Linq;
using IfcBIMmodel;
using Models;
using Rhino.Geometry;
using Xbim.Ifc;
using Xbim.Ifc4x3.Kernel;
using Xbim.Ifc4x3.ProductExtension;
using Xunit;

namespace Tests
{
    public class ModelsTests
    {
        /// <summary>
        /// Each test instance gets its own folder, so original.ifc and copy.ifc never clash between
        /// tests.
        /// </summary>
        private readonly string folder = Host.NewFolder();

        // An IFC4X3 file whose project aggregates the given facilities
        private string WriteModel(params string[] facilities)
        {
            string path = Path.Combine(folder, "original.ifc");
            // Facility records are numbered from #10, and each GlobalId differs by its leading
            // index digit. IfcBuilding takes two more attributes than IfcBridge and IfcRoad, hence
            // the extra ",$,$".
            var records = facilities.Select((f, i) => $"#{10 + i}={f}('{i}YvctVUKr0kugbFTf53O9L',$,'{f}',$,$,$,$,$,.ELEMENT.,${(f == "IFCBUILDING" ? ",$,$" : "")});");
            // With up to three facilities the records stay below #20, where the aggregation
            // relation is written.
            var related = string.Join(",", facilities.Select((f, i) => $"#{10 + i}"));
            File.WriteAllText(path, "ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION((''),'2;1');\nFILE_NAME('original.ifc','2024-01-01T00:00:00',(''),(''),'','','');\n" +
                "FILE_SCHEMA(('IFC4X3_ADD2'));\nENDSEC;\nDATA;\n" +
                "#1=IFCPROJECT('0AvctVUKr0kugbFTf53O9L',$,'Bridge project',$,$,$,$,(#2),#5);\n" +
                "#2=IFCGEOMETRICREPRESENTATIONCONTEXT($,'Model',3,1.E-05,#3,$);\n#3=IFCAXIS2PLACEMENT3D(#4,$,$);\n#4=IFCCARTESIANPOINT((0.,0.,0.));\n" +
                "#5=IFCUNITASSIGNMENT((#6));\n#6=IFCSIUNIT(*,.LENGTHUNIT.,$,.METRE.);\n" +
                string.Join("\n", records) + $"\n#20=IFCRELAGGREGATES('1AvctVUKr0kugbFTf53O9L',$,$,$,#1,({related}));\nENDSEC;\nEND-ISO-10303-21;\n");
            return path;
        }

        private IfcBIM Open(string path)
        {
            // Copies to copy.ifc in the same folder and returns the IfcBIM from output 0.
            return (IfcBIM)Host.Solve(new OpenModel(), path, "copy", folder, "Ann, Lee, ACME").Output(0);
        }

        [Fact]
        public void OpenSavesACopyUnderTheNewName()
        {
            string original = WriteModel("IFCBUILDING");
            var open = Host.Solve(new OpenModel(), original, "copy", folder, "Ann, Lee, ACME");

            var model = (IfcBIM)open.Output(0);
            Assert.Equal(Path.Combine(folder, "copy.ifc"), model.Path);
            Assert.Equal(("Ann", "Lee", "ACME"), (model.credentials.EditorsGivenName, model.credentials.EditorsFamilyName, model.credentials.EditorsOrganisationName));
            // Only the header may differ, because the DATA sections must match exactly.
            Assert.Equal(Host.Data(original), Host.Data(model.Path));
        }

        [Fact]
        public void OpenReportsWrongInputs()
        {
            string original = WriteModel("IFCBUILDING");
            Assert.Equal("The file does not exist", Host.Solve(new OpenModel(), Path.Combine(folder, "none.ifc"), "copy", folder, "Ann, Lee, ACME").Errors());
            // An editor string with two parts is rejected.
            Assert.Equal("Editor info is not in the correct format, please read input description", Host.Solve(new OpenModel(), original, "copy", folder, "Ann Lee").Errors());
            // Naming the copy "original" in the same folder would overwrite the source.
            Assert.Equal("New file name and path is the same as the existing file", Host.Solve(new OpenModel(), original, "original", folder, "Ann, Lee, ACME").Errors());
            // None of the three failures writes the copy.
            Assert.False(File.Exists(Path.Combine(folder, "copy.ifc")));
        }

        [Theory]
        [InlineData("IFCBRIDGE")]
        [InlineData("IFCROAD")]
        [InlineData("IFCBUILDING")]
        public void SiteTakesOverTheProjectAndAggregatesTheFacility(string expected)
        {
            var facilities = new[] { "IFCBUILDING", "IFCROAD", "IFCBRIDGE" };
            // Takes the facilities up to and including the expected one, so the expected facility
            // is always written last. IFCBRIDGE writes all three, IFCROAD writes building and
            // road, and IFCBUILDING writes only the building.
            var model = Open(WriteModel(facilities.Take(System.Array.IndexOf(facilities, expected) + 1).ToArray()));
            // Latitude and longitude are given as four dot-separated parts. The last number is the
            // elevation.
            var site = Host.Solve(new Site(), model, "Riverside", "Bridge site", new Point3d(1, 2, 3), "41.53.30.00", "-87.35.40.00", 180.0);

            Assert.Equal("", site.Errors());
            Assert.Equal(model.Path, ((IfcBIM)site.Output(0)).Path);
            Assert.Contains("'Riverside','Bridge site',$,#", Host.Data(model.Path));
            Assert.Contains(",.ELEMENT.,(41,53,30,0),(-87,-35,-40,0),180.,$,$);", Host.Data(model.Path));
            using (var store = IfcStore.Open(model.Path))
            {
                var created = store.Instances.FirstOrDefault<IfcSite>();
                var placement = (Xbim.Ifc4.GeometricConstraintResource.IfcLocalPlacement)created.ObjectPlacement;
                // The site placement is located at the input point.
                Assert.Equal(new[] { 1.0, 2, 3 }, placement.RelativePlacement.Location.Coordinates);
                var projectParts = store.Instances.FirstOrDefault<IfcRelAggregates>(r => r.RelatingObject is IfcProject).RelatedObjects;
                // The project now aggregates only the site.
                Assert.Equal(new object[] { created }, projectParts);
                var siteParts = store.Instances.FirstOrDefault<IfcRelAggregates>(r => r.RelatingObject == created).RelatedObjects;
                // The site aggregates exactly one facility, the one written last.
                Assert.Equal(expected, siteParts.Single().Name);
            }
        }

        [Fact]
        public void SiteReportsWrongCoordinatesAndLeavesTheFile()
        {
            var model = Open(WriteModel("IFCBUILDING"));
            string before = File.ReadAllText(model.Path);

            Assert.Equal("Latitude is not in the correct format, please read input description",
                Host.Solve(new Site(), model, "S", "D", new Point3d(), "41.53.30", "-87.35.40.00", 0.0).Errors());
            Assert.Equal("Longitude is not in the correct format, please read input description",
                Host.Solve(new Site(), model, "S", "D", new Point3d(), "41.53.30.00", "-87.35.x.00", 0.0).Errors());
            Assert.Equal("Latitude coordinate muste be between -90.00 and 90.00",
                Host.Solve(new Site(), model, "S", "D", new Point3d(), "91.0.0.0", "-87.35.40.00", 0.0).Errors());
            Assert.Equal("Longitude coordinate muste be between -180.00 and 180.00",
                Host.Solve(new Site(), model, "S", "D", new Point3d(), "41.53.30.00", "-181.0.0.0", 0.0).Errors());
            Assert.Equal("Datum elevation muste be between -11000 and 8850",
                Host.Solve(new Site(), model, "S", "D", new Point3d(), "41.53.30.00", "-87.35.40.00", 9000.0).Errors());
            // The file is byte-for-byte unchanged after every rejected call.
            Assert.Equal(before, File.ReadAllText(model.Path));
        }
    }
}
