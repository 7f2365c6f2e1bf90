/*
 * Tests Frames, Shells and FrameLoads against an IFC4 structural analysis model that the
 * constructor writes fresh for each test. The model holds a project, an IfcStructuralAnalysisModel
 * with an empty group assignment, the material S355 and the profile IPE200. Each component takes
 * the IfcSA as its first input and writes into the same file, so tests read the file back with
 * xBIM to check nodes, members, material associations and loads. Frames turns lines into curve
 * members and merges their ends with existing nodes. Shells does the same for planar four-corner
 * surfaces. FrameLoads puts linear actions on frames, chosen by name, under a load case that it
 * finds or creates by name. The error tests check the message and, where they compare the text,
 * that the file is left unchanged.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using IfcBIMmodel;
using Rhino.Geometry;
using Structure;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MaterialResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.StructuralAnalysisDomain;
using Xbim.Ifc4.StructuralLoadResource;
using Xunit;

namespace Tests
{
    public class StructureTests
    {
        /// <summary>
        /// A left column up, a beam across at height 3, and a right column down. The lines share
        /// ends at (0,0,3) and (4,0,3).
        /// </summary>
        private static readonly Line[] Portal =
        {
            new Line(new Point3d(0, 0, 0), new Point3d(0, 0, 3)),
            new Line(new Point3d(0, 0, 3), new Point3d(4, 0, 3)),
            new Line(new Point3d(4, 0, 3), new Point3d(4, 0, 0)),
        };

        private readonly IfcSA model;

        // An empty IFC4 structural analysis model with one material and one profile
        public StructureTests()
        {
            string path = Path.Combine(Host.NewFolder(), "model.ifc");
            // The material and profile here are the only names that Frames and Shells accept. C30
            // and HEB300 are absent on purpose.
            File.WriteAllText(path, "ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION((''),'2;1');\nFILE_NAME('model.ifc','2024-01-01T00:00:00',(''),(''),'','','');\n" +
                "FILE_SCHEMA(('IFC4'));\nENDSEC;\nDATA;\n" +
                "#1=IFCPROJECT('0AvctVUKr0kugbFTf53O9L',$,'Portal',$,$,$,$,(#2),$);\n" +
                "#2=IFCGEOMETRICREPRESENTATIONCONTEXT($,'Model',3,1.E-05,#3,$);\n#3=IFCAXIS2PLACEMENT3D(#4,$,$);\n#4=IFCCARTESIANPOINT((0.,0.,0.));\n" +
                "#5=IFCSTRUCTURALANALYSISMODEL('1AvctVUKr0kugbFTf53O9L',$,'Portal',$,$,.LOADING_3D.,$,$,$,$);\n" +
                "#6=IFCRELASSIGNSTOGROUP('2AvctVUKr0kugbFTf53O9L',$,$,$,(),$,#5);\n" +
                "#7=IFCMATERIAL('S355',$,$);\n#8=IFCPROFILEPROPERTIES('IPE200',$,$,#9);\n#9=IFCPROFILEDEF(.AREA.,'IPE200');\n" +
                "ENDSEC;\nEND-ISO-10303-21;\n");
            model = new IfcSA(path, new XbimEditorCredentials { EditorsGivenName = "Ann", EditorsFamilyName = "Lee", EditorsOrganisationName = "ACME" });
        }

        /// <summary>
        /// Names of the member's connected nodes, in ConnectedBy order.
        /// </summary>
        private static List<string> EndNodes(IfcStructuralMember member) => member.ConnectedBy.Select(c => c.RelatedStructuralConnection.Name).ToList();

        [Fact]
        public void FramesBecomeMembersBetweenSharedNodes()
        {
            // Appends the beam reversed. It covers the same segment, so it counts as a duplicate
            // even though its direction differs.
            var lines = Portal.Concat(new[] { new Line(Portal[1].To, Portal[1].From) }).ToList();
            var frames = Host.Solve(new Frames(), model, lines, "S355", "IPE200", "RIGID_JOINED_MEMBER");

            // The duplicate is reported as a remark, so Errors() would still be empty.
            Assert.Equal(new[] { "Removed 1 duplicate line(s) from input" }, frames.RuntimeMessages(Grasshopper.Kernel.GH_RuntimeMessageLevel.Remark));
            // Nodes are numbered as they are first met: (0,0,0)=1, (0,0,3)=2, (4,0,3)=3,
            // (4,0,0)=4.
            Assert.Equal(new[] { "1", "2", "3", "4" }, frames.Outputs<string>(1));
            Assert.Equal(new[] { "0,0,0", "0,0,3", "4,0,3", "4,0,0" }, frames.Outputs<Point3d>(2).Select(p => p.ToString()));
            Assert.Equal(new[] { "1", "2", "3" }, frames.Outputs<string>(3));
            // Output 4 holds the three unique lines in their original direction, and the reversed
            // copy is dropped.
            Assert.Equal(Portal, frames.Outputs<Line>(4));
            // The counts match the four nodes and the three members.
            Assert.Equal((4, 3), (frames.Outputs<Brep>(5).Count, frames.Outputs<Brep>(6).Count));
            using (var store = IfcStore.Open(((IfcSA)frames.Output(0)).Path))
            {
                var members = store.Instances.OfType<IfcStructuralCurveMember>().ToList();
                Assert.Equal(new[] { "1", "2", "3" }, members.Select(m => m.Name));
                // The beam runs from node 2 to node 3, the shared column tops.
                Assert.Equal(new[] { "2", "3" }, EndNodes(members[1]));
                Assert.All(members, m => Assert.Equal(IfcStructuralCurveMemberTypeEnum.RIGID_JOINED_MEMBER, m.PredefinedType));
                // Members are tied to a profile set usage whose first material profile carries
                // both names.
                var usage = (IfcMaterialProfileSetUsage)store.Instances.FirstOrDefault<IfcRelAssociatesMaterial>(r => r.RelatedObjects.Contains(members[2])).RelatingMaterial;
                Assert.Equal(("S355", "IPE200"), (usage.ForProfileSet.MaterialProfiles[0].Material.Name, usage.ForProfileSet.MaterialProfiles[0].Profile.ProfileName));
            }

            // A second run reuses the node at a shared end and numbers new ones after the highest,
            // and adds no member on a line that already holds one
            var more = Host.Solve(new Frames(), model, new[] { new Line(Portal[2].To, Portal[2].From), new Line(new Point3d(4, 0, 3), new Point3d(8, 0, 3)) }, "S355", "IPE200", "PIN_JOINED_MEMBER");
            // The first line maps to nodes 4 and 3, and the shared end reuses 3. The new end
            // becomes 5, one past the highest existing node.
            Assert.Equal(new[] { "4", "3", "5" }, more.Outputs<string>(1));
            // Only the new beam becomes a member, so the second run writes member 4 and nothing
            // for the column.
            Assert.Equal(new[] { "4" }, more.Outputs<string>(3));
            using (var store = IfcStore.Open(model.Path))
            {
                // One node and one member were added.
                Assert.Equal((5, 4), (store.Instances.OfType<IfcStructuralPointConnection>().Count(), store.Instances.OfType<IfcStructuralCurveMember>().Count()));
                var added = store.Instances.FirstOrDefault<IfcStructuralCurveMember>(m => m.Name == "4");
                // The added member keeps this run's type, PIN_JOINED_MEMBER, not the type of the
                // first run.
                Assert.Equal((IfcStructuralCurveMemberTypeEnum.PIN_JOINED_MEMBER, "3", "5"), (added.PredefinedType, EndNodes(added)[0], EndNodes(added)[1]));
            }
        }

        [Fact]
        public void FramesReportWrongInputs()
        {
            string before = File.ReadAllText(model.Path);
            Assert.Equal("One or more types of the elements are not a standard type, please read input description",
                Host.Solve(new Frames(), model, Portal, "S355", "IPE200", "BEAM").Errors());
            Assert.Equal("The material do not exist in the IFC file, please check your input",
                Host.Solve(new Frames(), model, Portal, "C30", "IPE200", "CABLE").Errors());
            Assert.Equal("The cross section do not exist in the IFC file, please check your inputs",
                Host.Solve(new Frames(), model, Portal, "S355", "HEB300", "CABLE").Errors());
            Assert.Equal("Material must be a single item, not a list",
                Host.Solve(new Frames(), model, Portal, new[] { "S355", "S355" }, "IPE200", "CABLE").Errors());
            // No rejected call has written to the file.
            Assert.Equal(before, File.ReadAllText(model.Path));
        }

        private static Brep Quad(double x0, double x1, double z = 0)
        {
            // A quad one unit deep in y spanning x0 to x1. A non-zero z lifts one corner and makes
            // the surface non-planar.
            return Brep.CreateFromCornerPoints(new Point3d(x0, 0, 0), new Point3d(x1, 0, 0), new Point3d(x1, 1, z), new Point3d(x0, 1, 0), 0.001);
        }

        [Fact]
        public void ShellsShareTheNodesOfTheirCommonEdge()
        {
            // The two quads share the edge at x = 1, so their eight corners collapse to six nodes.
            var shells = Host.Solve(new Shells(), model, new[] { Quad(0, 1), Quad(1, 2) }, 0.2, "S355", "SHELL");

            Assert.Equal("", shells.Errors());
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, shells.Outputs<string>(1));
            Assert.Equal(new[] { "1", "2" }, shells.Outputs<string>(3));
            // Output 5 is a tree with one branch per shell, under paths {0} and {1}, that lists
            // the shell's node numbers.
            var tree = (GH_Structure<GH_Integer>)shells.Output(5);
            Assert.Equal(new[] { new GH_Path(0), new GH_Path(1) }, tree.Paths);
            // The second shell reuses nodes 2 and 1 from the shared edge.
            Assert.Equal(new[] { "1,2,3,4", "5,6,2,1" }, tree.Branches.Select(b => string.Join(",", b)));
            using (var store = IfcStore.Open(model.Path))
            {
                var members = store.Instances.OfType<IfcStructuralSurfaceMember>().ToList();
                // The member's connections follow the same node order as its tree branch.
                Assert.Equal(new[] { "5", "6", "2", "1" }, EndNodes(members[1]));
                Assert.All(members, m => Assert.Equal((0.2, IfcStructuralSurfaceMemberTypeEnum.SHELL), (m.Thickness.Value, m.PredefinedType)));
                Assert.Equal(6, store.Instances.OfType<IfcStructuralPointConnection>().Count());
            }
        }

        [Fact]
        public void ShellsReportWrongInputs()
        {
            // The lifted corner makes the quad non-planar.
            Assert.Equal("One or more surfaces are not planar", Host.Solve(new Shells(), model, new[] { Quad(0, 1, 0.5) }, 0.2, "S355", "SHELL").Errors());
            // A thickness of zero is rejected.
            Assert.Equal("Thickness must be greater than 0", Host.Solve(new Shells(), model, new[] { Quad(0, 1) }, 0.0, "S355", "SHELL").Errors());
            Assert.Equal("One or more types of the elements are not a standard type, please read input description",
                Host.Solve(new Shells(), model, new[] { Quad(0, 1) }, 0.2, "S355", "PLATE").Errors());
            Assert.Equal("The material do not exist in the IFC file, please check your inputs",
                Host.Solve(new Shells(), model, new[] { Quad(0, 1) }, 0.2, "C30", "SHELL").Errors());
        }

        /// <summary>
        /// Runs FrameLoads with direction FZ and hands back the component through loads, so callers
        /// can read its messages. It returns the IfcSA from output 0.
        /// </summary>
        private IfcSA Load(string loadCase, string type, int[] frames, double[] x1, double[] x2, double[] w1, double[] w2, out FrameLoads loads)
        {
            loads = Host.Solve(new FrameLoads(), model, loadCase, type, "FZ", frames, x1, x2, w1, w2, 1.0);
            return (IfcSA)loads.Output(0);
        }

        [Fact]
        public void FrameLoadsAddLinearActionsToALoadCase()
        {
            // Creates frames 1 to 3 first so that the frame ids given to FrameLoads exist.
            Host.Solve(new Frames(), model, Portal, "S355", "IPE200", "RIGID_JOINED_MEMBER");
            // Frame 2 gets a load from 0.25 to 0.75 that varies from -2 to -4. Frame 1 gets a
            // uniform -5 over its full length.
            Load("Live", "LIVE", new[] { 2, 1 }, new[] { 0.25, 0.0 }, new[] { 0.75, 1.0 }, new[] { -2.0, -5 }, new[] { -4.0, -5 }, out var loads);

            Assert.Equal("", loads.Errors());
            Assert.NotEmpty(loads.Outputs<Brep>(1));
            using (var store = IfcStore.Open(model.Path))
            {
                var loadCase = store.Instances.FirstOrDefault<IfcStructuralLoadCase>();
                // LIVE maps to a variable action with a live-load source.
                Assert.Equal(("Live", IfcActionTypeEnum.VARIABLE_Q, IfcActionSourceTypeEnum.LIVE_LOAD_Q), (loadCase.Name, loadCase.ActionType, loadCase.ActionSource));
                var connection = store.Instances.OfType<IfcRelConnectsStructuralActivity>().First();
                // The first relation belongs to frame 2, the first id given, so actions are
                // written in input order.
                Assert.Equal("2", ((IfcStructuralCurveMember)connection.RelatingElement).Name);
                var configuration = (IfcStructuralLoadConfiguration)connection.RelatedStructuralActivity.AppliedLoad;
                // X values are fractions of the member length. On the 4-unit beam, 0.25 and 0.75
                // are stored as 1.0 and 3.0.
                Assert.Equal(new[] { 1.0, 3.0 }, configuration.Locations.Select(l => l[0]).Select(l => (double)l.Value));
                // W1 and W2 become the Z components of the linear forces at the two locations.
                Assert.Equal(new double?[] { -2, -4 }, configuration.Values.Cast<IfcStructuralLoadLinearForce>().Select(v => v.LinearForceZ));
            }

            // The load case is found by name and takes the new action too
            Load("Live", "SNOW", new[] { 3 }, new[] { 0.0 }, new[] { 1.0 }, new[] { 1.0 }, new[] { 1.0 }, out loads);
            using (var store = IfcStore.Open(model.Path))
            {
                // Reusing the name "Live" adds no second load case.
                Assert.Single(store.Instances.OfType<IfcStructuralLoadCase>());
                var group = store.Instances.FirstOrDefault<IfcStructuralLoadGroup>(g => !(g is IfcStructuralLoadCase));
                // The group that is not a load case must group three objects. Three frame loads
                // were applied over the two runs.
                Assert.Equal(3, group.IsGroupedBy.Single().RelatedObjects.Count);
            }
        }

        [Fact]
        public void FrameLoadsReportWrongInputs()
        {
            Host.Solve(new Frames(), model, Portal, "S355", "IPE200", "RIGID_JOINED_MEMBER");
            var one = new[] { 1 };
            Load("L", "TRAFFIC", one, new[] { 0.0 }, new[] { 1.0 }, new[] { 1.0 }, new[] { 1.0 }, out var loads);
            // TRAFFIC is not an accepted load type.
            Assert.Equal("A load type is not a standard cases, please read input description", loads.Errors());
            Assert.Equal("A load direction is not a standard cases, please read input description",
                Host.Solve(new FrameLoads(), model, "L", "LIVE", "FW", one, new[] { 0.0 }, new[] { 1.0 }, new[] { 1.0 }, new[] { 1.0 }, 1.0).Errors());
            Load("L", "LIVE", one, new[] { 0.5 }, new[] { 0.5 }, new[] { 1.0 }, new[] { 1.0 }, out loads);
            // X1 equal to X2 fails, so X1 must be strictly below X2.
            Assert.Equal("X1 must be less than X2 (Frame ID: 1).", loads.Errors());
            Load("L", "LIVE", one, new[] { 0.0 }, new[] { 1.0 }, new[] { -1.0 }, new[] { 1.0 }, out loads);
            // Loads from -1 to 1 change sign along the frame and are rejected.
            Assert.Equal("W1 and W2 cannot have opposite signs (Frame ID: 1).", loads.Errors());
            Load("L", "LIVE", new[] { 1, 2 }, new[] { 0.0 }, new[] { 1.0 }, new[] { 1.0 }, new[] { 1.0 }, out loads);
            // Two frame ids with one-item position and value lists are rejected.
            Assert.Equal("All list inputs must have the same number of items", loads.Errors());
            Load("L", "LIVE", new[] { 9 }, new[] { 0.0 }, new[] { 1.0 }, new[] { 1.0 }, new[] { 1.0 }, out loads);
            // Missing ids are listed in the message.
            Assert.Equal("The following frame IDs were not found: 9", loads.Errors());
            using (var store = IfcStore.Open(model.Path))
            {
                // None of the rejected calls created a load case.
                Assert.Empty(store.Instances.OfType<IfcStructuralLoadCase>());
            }
        }
    }
}
