/*
 * Checks that OSAMtoIFC_SA reads a JSON structural model and writes an IFC structural analysis
 * file next to it, and that Frames can extend that result. The constructor writes the JSON fixture
 * into a new temporary folder before each test. The first test converts the fixture and opens the
 * written IFC with xBIM to check the nodes, the curve members, the surface member and their
 * material associations, then adds one frame to the model. The second test checks that bad inputs
 * give error messages and write no IFC file. AssociatedName reads back the material or profile
 * name that the converter attached to a member.
 */
using System.IO;
using System.Linq;
using Friends;
using IfcBIMmodel;
using Rhino.Geometry;
using Structure;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MaterialResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.StructuralAnalysisDomain;
using Xunit;

namespace Tests
{
    public class FriendsTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test writes into its
        /// own folder.
        /// </summary>
        private readonly string osamPath = Path.Combine(Host.NewFolder(), "portal.json");

        // A 3D frame: a truss post, a beam and a four-node shell, and a brick that does not convert
        public FriendsTests()
        {
            // Five six-dof nodes and four elements. The truss uses uniaxial material 1, the beam
            // uses section 1 at each integration point, and the shell uses section 2 with
            // thickness 0.25. The eight-node brick is the element that the converter has to report
            // as skipped.
            File.WriteAllText(osamPath, @"{""StructuralAnalysisModel"": {
  ""properties"": {
    ""uniaxialMaterials"": [{""name"": ""1"", ""type"": ""Elastic"", ""E"": 2.1e8}],
    ""nDMaterials"": [{""name"": ""2"", ""type"": ""ElasticIsotropic"", ""E"": 3e7, ""nu"": 0.2, ""rho"": 0}],
    ""sections"": [{""name"": ""1"", ""type"": ""ElasticSection3d"", ""E"": 2.1e8, ""A"": 0.01, ""Iz"": 1e-4, ""Iy"": 1e-4, ""G"": 8e7, ""Jx"": 1e-5},
                   {""name"": ""2"", ""type"": ""ElasticMembranePlateSection"", ""E"": 3e7, ""nu"": 0.2, ""thickness"": 0.25, ""rho"": 0}]
  },
  ""geometry"": {
    ""nodes"": [{""name"": 1, ""ndf"": 6, ""crd"": [0, 0, 0]}, {""name"": 2, ""ndf"": 6, ""crd"": [0, 0, 3]}, {""name"": 3, ""ndf"": 6, ""crd"": [4, 0, 3]},
              {""name"": 4, ""ndf"": 6, ""crd"": [4, 3, 3]}, {""name"": 5, ""ndf"": 6, ""crd"": [0, 3, 3]}],
    ""elements"": [{""name"": 1, ""type"": ""Truss"", ""nodes"": [1, 2], ""A"": 0.01, ""material"": ""1""},
                 {""name"": 2, ""type"": ""ForceBeamColumn3d"", ""nodes"": [2, 3], ""sections"": [""1"", ""1"", ""1""], ""crdTransformation"": ""1""},
                 {""name"": 3, ""type"": ""ShellMITC4"", ""nodes"": [2, 3, 4, 5], ""section"": ""2""},
                 {""name"": 4, ""type"": ""stdBrick"", ""nodes"": [1, 2, 3, 4, 5, 1, 2, 3], ""material"": ""2""}]
  }
}}");
        }

        private static string AssociatedName(IfcStore store, IfcStructuralMember member)
        {
            // Takes the first association relation that lists the member. If there is none,
            // FirstOrDefault yields null and reading RelatingMaterial throws, which fails the
            // test.
            var relating = store.Instances.FirstOrDefault<IfcRelAssociatesMaterial>(r => r.RelatedObjects.Contains(member)).RelatingMaterial;
            // A plain IfcMaterial gives its own name. Any other relating material is cast to a
            // profile set usage and gives the name of its first profile.
            return relating is IfcMaterial material ? material.Name : ((IfcMaterialProfileSetUsage)relating).ForProfileSet.MaterialProfiles[0].Profile.ProfileName;
        }

        [Fact]
        public void OsamBecomesAnAnalysisModelThatFramesExtend()
        {
            // The inputs are the JSON path, the new file name without extension, and the editor
            // info as three comma-separated parts.
            var convert = Host.Solve(new OSAMtoIFC_SA(), osamPath, "Portal", "Ann, Lee, ACME");

            Assert.Equal("", convert.Errors());
            // Output 1 is a text summary. "2 frames" counts the truss and the beam, and the two
            // materials and two sections match the JSON properties.
            Assert.Equal("Converted portal.json to Portal.ifc: 5 nodes, 2 frames, 1 shells, 2 materials, 2 sections\n" +
                "Skipped 1 elements: 4 (stdBrick): 8 nodes, only 2 (frame) or 3 and 4 (shell) convert", convert.Output(1));
            var model = (IfcSA)convert.Output(0);
            // The IFC is written in the JSON file's folder under the given name plus ".ifc".
            Assert.Equal(Path.Combine(Path.GetDirectoryName(osamPath), "Portal.ifc"), model.Path);
            using (var store = IfcStore.Open(model.Path))
            {
                var nodes = store.Instances.OfType<IfcStructuralPointConnection>().ToList();
                // Nodes keep the JSON order, and each is named by its number.
                Assert.Equal(new[] { "1", "2", "3", "4", "5" }, nodes.Select(n => n.Name));
                // nodes[3] is node 4, whose first representation item is a vertex point at the
                // JSON coordinates (4, 3, 3).
                var vertex = (Xbim.Ifc4.TopologyResource.IfcVertexPoint)nodes[3].Representation.Representations[0].Items[0];
                Assert.Equal(new[] { 4.0, 3, 3 }, ((Xbim.Ifc4.GeometryResource.IfcCartesianPoint)vertex.VertexGeometry).Coordinates);

                var frames = store.Instances.OfType<IfcStructuralCurveMember>().ToList();
                // The truss becomes a pin-joined member and the beam a rigid-joined one.
                Assert.Equal((IfcStructuralCurveMemberTypeEnum.PIN_JOINED_MEMBER, "1"), (frames[0].PredefinedType, AssociatedName(store, frames[0])));
                Assert.Equal((IfcStructuralCurveMemberTypeEnum.RIGID_JOINED_MEMBER, "1"), (frames[1].PredefinedType, AssociatedName(store, frames[1])));
                // The beam connects to its end nodes in element order.
                Assert.Equal(new[] { "2", "3" }, frames[1].ConnectedBy.Select(c => c.RelatedStructuralConnection.Name));

                var shell = store.Instances.FirstOrDefault<IfcStructuralSurfaceMember>();
                // The shell is named by its element number and takes its thickness from section 2.
                Assert.Equal(("3", 0.25, "2"), (shell.Name, shell.Thickness.Value, AssociatedName(store, shell)));
                Assert.Equal(new[] { "2", "3", "4", "5" }, shell.ConnectedBy.Select(c => c.RelatedStructuralConnection.Name));
            }

            // Frames reuses the converted nodes and numbers after them
            var frame = Host.Solve(new Frames(), model, new[] { new Line(new Point3d(4, 0, 3), new Point3d(4, 0, 0)) }, "1", "1", "RIGID_JOINED_MEMBER");
            // The new line starts at node 3's position and uses the material and profile named "1"
            // that the converter wrote.
            Assert.Equal("", frame.Errors());
            // The start reuses node 3 and the end becomes node 6, numbered after the five
            // converted nodes.
            Assert.Equal(new[] { "3", "6" }, frame.Outputs<string>(1));
            // The new member is expected as 3, the next number after frames 1 and 2.
            Assert.Equal(new[] { "3" }, frame.Outputs<string>(3));
        }

        [Fact]
        public void OsamReportsWrongInputs()
        {
            Assert.Equal("The file does not exist", Host.Solve(new OSAMtoIFC_SA(), osamPath + ".missing", "Portal", "Ann, Lee, ACME").Errors());
            // The editor info has no commas, so it cannot be split into three parts.
            Assert.Equal("Editor info is not in the correct format, please read input description", Host.Solve(new OSAMtoIFC_SA(), osamPath, "Portal", "Ann Lee ACME").Errors());
            // Neither failing call leaves a converted file behind.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(osamPath), "Portal.ifc")));
        }
    }
}
