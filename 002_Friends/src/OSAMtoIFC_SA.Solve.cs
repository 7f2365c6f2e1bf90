/*
 * Converts an O-SAM JSON structural model into an IFC4 structural analysis file written beside it,
 * as a Grasshopper component's solve step. SolveInstance checks its three inputs and reads the
 * StructuralAnalysisModel object. Then, inside one transaction on an in-memory store, it builds
 * the project and analysis group, then materials and sections, then nodes, then members, each
 * stage filling a name-keyed dictionary that the next stage looks up. Elements become curve or
 * surface members by node count through CreateFrame or CreateShell, both of which hand the member
 * to Place, and Associate then links its material and section. After commit and save, it outputs
 * the new path with the editor credentials and a count summary that lists skipped elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using IfcBIMmodel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.Geometry;
using Structure;
using Xbim.Common.Step21;
using Xbim.Ifc;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.MaterialResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.StructuralAnalysisDomain;
using Xbim.Ifc4.TopologyResource;
using Xbim.IO;

namespace Friends
{
    public partial class OSAMtoIFC_SA
    {
        /// <summary>
        /// A converted node: the IFC node, its vertex and its point.
        /// </summary>
        private class Node
        {
            public IfcStructuralPointConnection Connection;
            public IfcVertexPoint Vertex;
            /// <summary>
            /// Kept as a Rhino point so CreateShell can build a Brep from the corners without
            /// reading coordinates back out of the IFC vertex.
            /// </summary>
            public Point3d Point;
        }

        /// <summary>
        /// Any failed input or check returns before a model is created, so no file is written and
        /// neither output is set.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            #region Get input values
            string osamPath = null;
            string fileName = "FileName";
            string editor = null;

            // Each input must deliver a value; the first that does not ends the solve before any
            // check runs.
            if (!DA.GetData(0, ref osamPath)) return;
            if (!DA.GetData(1, ref fileName)) return;
            if (!DA.GetData(2, ref editor)) return;
            #endregion

            #region Verifications
            // File.Exists also gives false for a null or empty path, so this check covers an unset
            // path too.
            if (!File.Exists(osamPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The file does not exist");
                return;
            }

            // Given name, family name and organization, as for opening a model
            string[] editorVal = editor.Split(',');
            // Exactly three comma-separated parts are required: "Given, Family, Org" passes and
            // each part is trimmed below, while a value with two or four parts is rejected.
            if (editorVal.Length != 3)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Editor info is not in the correct format, please read input description");
                return;
            }

            // Malformed JSON and a file whose top level lacks StructuralAnalysisModel both leave
            // osam null, so one message covers both.
            JToken osam;
            try
            {
                osam = JObject.Parse(File.ReadAllText(osamPath))["StructuralAnalysisModel"];
            }
            catch (JsonException)
            {
                osam = null;
            }
            if (osam == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The file is not an O-SAM model (no StructuralAnalysisModel)");
                return;
            }
            #endregion

            // The same credentials create the store and travel out in the IfcSA, so the next
            // component edits under this editor; the application fields take the component's
            // Category.
            var editorInfo = new XbimEditorCredentials
            {
                ApplicationDevelopersName = "Alex Example",
                ApplicationFullName = Category,
                ApplicationIdentifier = Category,
                ApplicationVersion = "1.0",
                EditorsFamilyName = editorVal[1].Trim(),
                EditorsGivenName = editorVal[0].Trim(),
                EditorsOrganisationName = editorVal[2].Trim()
            };

            // The new model goes beside the O-SAM file
            string newPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(osamPath)), fileName + ".ifc");
            // A material name seen twice, even once as uniaxial and once as nD, keeps its first
            // entity.
            var materials = new Dictionary<string, IfcMaterial>();
            // A repeated section name replaces the earlier tuple in the lookup; the thickness is
            // null when the section gives none and is read only for shells.
            var sections = new Dictionary<string, (IfcProfileProperties profile, double? thickness)>();
            // Keyed by the name each created connection carries, which element node references
            // must match exactly.
            var nodes = new Dictionary<string, Node>();
            // Counters for the summary only; nodes, materials and sections are counted from their
            // dictionaries instead.
            int frames = 0;
            int shells = 0;
            var skipped = new List<string>();

            // The store lives in memory and is disposed after SaveAs, so the file on disk is the
            // only result that outlives this block.
            using (var model = IfcStore.Create(editorInfo, XbimSchemaVersion.Ifc4, XbimStoreType.InMemoryModel))
            {
                // Creating entities in xbim needs an open transaction; every New call below
                // happens inside this one, which is committed before the model is saved.
                using (var txn = model.BeginTransaction("Converting O-SAM"))
                {
                    // Project, context and the analysis model whose group relation takes every item
                    var relAssigns = CreateAnalysisModel(model, Path.GetFileNameWithoutExtension(osamPath));

                    // Materials and sections, named as in O-SAM so Frames and Shells find them
                    var properties = osam["properties"];
                    // Items gives an empty sequence for a missing list, so a model without
                    // material lists still converts.
                    foreach (var material in Items(properties, "uniaxialMaterials").Concat(Items(properties, "nDMaterials")))
                    {
                        string name = (string)material["name"];
                        if (!materials.ContainsKey(name))
                        {
                            materials[name] = model.Instances.New<IfcMaterial>(m => m.Name = name);
                        }
                    }
                    foreach (var section in Items(properties, "sections"))
                    {
                        string name = (string)section["name"];
                        // Each section becomes an area profile carrying only its name, with no
                        // dimensions; the thickness is kept apart in the tuple.
                        var profile = model.Instances.New<IfcProfileProperties>(p => p.Name = name);
                        profile.ProfileDefinition = model.Instances.New<IfcProfileDef>(d =>
                        {
                            d.ProfileType = IfcProfileTypeEnum.AREA;
                            d.ProfileName = name;
                        });
                        // The nullable cast gives null when "thickness" is absent, for example on
                        // a beam section, rather than throwing.
                        sections[name] = (profile, (double?)section["thickness"]);
                    }

                    // Nodes, named with their numbers; 2D models lie in z = 0
                    var geometry = osam["geometry"];
                    foreach (var node in Items(geometry, "nodes"))
                    {
                        // A two-value crd such as [3, 4] becomes the point (3, 4, 0); a third
                        // value, when present, is the z.
                        var crd = node["crd"].Select(c => (double)c).ToList();
                        var point = new Point3d(crd[0], crd[1], crd.Count > 2 ? crd[2] : 0);
                        // The group relation goes along with the coordinates, and the returned
                        // vertex is kept for the edges of frames and shells.
                        var (connection, vertex) = Frames.CreateNode(model, relAssigns, (string)node["name"], point.X, point.Y, point.Z);
                        nodes[connection.Name] = new Node { Connection = connection, Vertex = vertex, Point = point };
                    }

                    // Two-node elements become frames, three- and four-node elements shells
                    foreach (var element in Items(geometry, "elements"))
                    {
                        string name = (string)element["name"];
                        string type = (string)element["type"];
                        // Node references keep their listed order, which fixes a frame's start and
                        // end and the path of a shell's edge loop.
                        var ends = element["nodes"].Select(n => (string)n).ToList();
                        // A single "section" wins; otherwise the first of a "sections" list is
                        // used, so ["S1", "S2"] gives S1.
                        string sectionName = (string)element["section"] ?? (string)element["sections"]?.FirstOrDefault();
                        // An unknown or missing name leaves section as the default tuple, so
                        // profile and thickness are both null and the member gets no section.
                        sections.TryGetValue(sectionName ?? "", out var section);

                        IfcStructuralMember member;
                        // Checked before the node count, so an element with a missing node is
                        // reported for that reason even if its count is also unsupported; a
                        // skipped element gets no member, material or section.
                        if (ends.Any(n => !nodes.ContainsKey(n)))
                        {
                            skipped.Add($"{name} ({type}): a node is not in the model");
                            continue;
                        }
                        // The element type is passed only so CreateFrame can tell truss elements
                        // from the rest.
                        if (ends.Count == 2)
                        {
                            member = CreateFrame(model, relAssigns, name, type, ends.Select(n => nodes[n]).ToList());
                            frames++;
                        }
                        else if (ends.Count == 3 || ends.Count == 4)
                        {
                            // Thickness comes from the element's section and stays null without
                            // one.
                            member = CreateShell(model, relAssigns, name, section.thickness, ends.Select(n => nodes[n]).ToList());
                            shells++;
                        }
                        else
                        {
                            skipped.Add($"{name} ({type}): {ends.Count} nodes, only 2 (frame) or 3 and 4 (shell) convert");
                            continue;
                        }
                        // A missing or unknown material name gives null, and Associate then adds
                        // no material relation.
                        materials.TryGetValue((string)element["material"] ?? "", out var elementMaterial);
                        Associate(model, member, elementMaterial, section.profile);
                    }

                    txn.Commit();
                }
                // StorageType.Ifc writes the STEP text format, matching the .ifc extension given
                // to newPath.
                model.SaveAs(newPath, StorageType.Ifc);
            }

            // Set output
            string results = $"Converted {Path.GetFileName(osamPath)} to {Path.GetFileName(newPath)}: {nodes.Count} nodes, {frames} frames, {shells} shells, " +
                $"{materials.Count} materials, {sections.Count} sections";
            if (skipped.Count > 0)
            {
                // For example, two skipped elements add one line, "Skipped 2 elements: ", followed
                // by their two reasons joined with "; ".
                results += $"\nSkipped {skipped.Count} elements: " + string.Join("; ", skipped);
            }
            // The output carries the path and credentials rather than the model, which is already
            // disposed here.
            DA.SetData(0, new IfcSA(newPath, editorInfo));
            DA.SetData(1, results);
        }

        /// <summary>
        /// Yields an empty array when the parent is null or has no such member, so a missing
        /// "properties" or "geometry" block just skips its loops.
        /// </summary>
        private static IEnumerable<JToken> Items(JToken parent, string name)
        {
            return parent?[name] ?? new JArray();
        }

        /// <summary>
        /// Creates the project with its representation context, the structural analysis model and
        /// the group relation that the Structure components add their items to.
        /// </summary>
        private static IfcRelAssignsToGroup CreateAnalysisModel(IfcStore model, string name)
        {
            // The project and the analysis model both take the O-SAM file's name without its
            // extension.
            var project = model.Instances.New<IfcProject>(p => p.Name = name);
            var context = model.Instances.New<IfcGeometricRepresentationContext>(c =>
            {
                // A 3D model context at the origin with a precision of 1e-5; Place later attaches
                // every member's representation to the first context found in the model.
                c.ContextType = "Model";
                c.CoordinateSpaceDimension = 3;
                c.Precision = 1e-5;
                c.WorldCoordinateSystem = model.Instances.New<IfcAxis2Placement3D>(a => a.Location = model.Instances.New<IfcCartesianPoint>(p => p.SetXYZ(0, 0, 0)));
            });
            project.RepresentationContexts.Add(context);

            var analysisModel = model.Instances.New<IfcStructuralAnalysisModel>(m =>
            {
                m.Name = name;
                m.PredefinedType = IfcAnalysisModelTypeEnum.LOADING_3D;
            });
            // The relation starts empty and is what ties members to the analysis model: Place adds
            // each member to its RelatedObjects.
            return model.Instances.New<IfcRelAssignsToGroup>(r => r.RelatingGroup = analysisModel);
        }

        /// <summary>
        /// Gives the member a topology representation of the given type holding one item, connects
        /// it to its nodes in order and adds it to the analysis model, as Frames and Shells do.
        /// </summary>
        private static void Place(IfcStore model, IfcRelAssignsToGroup relAssigns, IfcStructuralMember member, string representationType, IfcRepresentationItem item, List<Node> ends)
        {
            // The context is looked up rather than passed in; CreateAnalysisModel makes one before
            // any member is placed.
            var representation = model.Instances.New<IfcTopologyRepresentation>();
            representation.ContextOfItems = model.Instances.FirstOrDefault<IfcGeometricRepresentationContext>();
            representation.RepresentationType = representationType;
            representation.Items.Add(item);
            member.Representation = model.Instances.New<IfcProductDefinitionShape>();
            member.Representation.Representations.Add(representation);

            // One connection relation per end, in list order, so a frame gets two and a shell
            // three or four.
            foreach (var end in ends)
            {
                var connect = model.Instances.New<IfcRelConnectsStructuralMember>();
                connect.RelatingStructuralMember = member;
                connect.RelatedStructuralConnection = end.Connection;
            }
            relAssigns.RelatedObjects.Add(member);
        }

        /// <summary>
        /// A frame is an edge from its start node's vertex to its end node's; truss elements are
        /// pin-joined, the others rigid-joined.
        /// </summary>
        private static IfcStructuralCurveMember CreateFrame(IfcStore model, IfcRelAssignsToGroup relAssigns, string name, string type, List<Node> ends)
        {
            var frame = model.Instances.New<IfcStructuralCurveMember>(f => f.Name = name);
            var edge = model.Instances.New<IfcEdge>();
            // The edge runs from the first listed node to the second, so the node order in O-SAM
            // sets the member's direction.
            edge.EdgeStart = ends[0].Vertex;
            edge.EdgeEnd = ends[1].Vertex;
            Place(model, relAssigns, frame, "Edge", edge, ends);

            // A case-insensitive substring test: "Truss" or "corotTruss" gives a pin-joined
            // member, while "elasticBeamColumn" or a null type gives a rigid-joined one.
            bool truss = type != null && type.IndexOf("Truss", StringComparison.OrdinalIgnoreCase) >= 0;
            frame.PredefinedType = truss ? IfcStructuralCurveMemberTypeEnum.PIN_JOINED_MEMBER : IfcStructuralCurveMemberTypeEnum.RIGID_JOINED_MEMBER;
            return frame;
        }

        /// <summary>
        /// A shell is a face on its plane, placed at its centroid, bounded by a loop of edges
        /// through its nodes' vertices in order.
        /// </summary>
        private static IfcStructuralSurfaceMember CreateShell(IfcStore model, IfcRelAssignsToGroup relAssigns, string name, double? thickness, List<Node> corners)
        {
            var shell = model.Instances.New<IfcStructuralSurfaceMember>(s => s.Name = name);
            shell.Thickness = thickness;
            shell.PredefinedType = IfcStructuralSurfaceMemberTypeEnum.SHELL;

            // Local axes: Z along the normal, X along the first edge
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var p = corners.Select(c => c.Point).ToList();
            // Needs an active Rhino document for the tolerance. Three corners give a triangle,
            // four a quad, the only counts that reach here. The Brep only supplies the face plane
            // and centroid and is not written to the model.
            var brep = p.Count == 3 ? Brep.CreateFromCornerPoints(p[0], p[1], p[2], tolerance) : Brep.CreateFromCornerPoints(p[0], p[1], p[2], p[3], tolerance);
            brep.Faces[0].TryGetPlane(out Plane plane);
            var centroid = AreaMassProperties.Compute(brep).Centroid;
            var placement = model.Instances.New<IfcAxis2Placement3D>();
            // Coordinates are rounded to three decimals, so a centroid of (1.00004, 2.5, 0) is
            // written (1, 2.5, 0); the axis directions are rounded the same way, so 0.7071068
            // becomes 0.707.
            placement.Location = model.Instances.New<IfcCartesianPoint>(c => c.SetXYZ(Math.Round(centroid.X, 3), Math.Round(centroid.Y, 3), Math.Round(centroid.Z, 3)));
            placement.Axis = model.Instances.New<IfcDirection>(d => d.SetXYZ(Math.Round(plane.ZAxis.X, 3), Math.Round(plane.ZAxis.Y, 3), Math.Round(plane.ZAxis.Z, 3)));
            placement.RefDirection = model.Instances.New<IfcDirection>(d => d.SetXYZ(Math.Round(plane.XAxis.X, 3), Math.Round(plane.XAxis.Y, 3), Math.Round(plane.XAxis.Z, 3)));

            // The loop closes from the last corner back to the first
            var loop = model.Instances.New<IfcEdgeLoop>();
            // With four corners the edges run 0→1, 1→2, 2→3 and 3→0, the modulo supplying the last
            // one. Each shell makes its own edges, so neighbouring shells share vertices but not
            // edges.
            for (int i = 0; i < corners.Count; i++)
            {
                var edge = model.Instances.New<IfcEdge>();
                edge.EdgeStart = corners[i].Vertex;
                edge.EdgeEnd = corners[(i + 1) % corners.Count].Vertex;
                loop.EdgeList.Add(model.Instances.New<IfcOrientedEdge>(o =>
                {
                    o.EdgeElement = edge;
                    o.Orientation = true;
                }));
            }
            // One outer bound on a plane at the centroid placement; both orientation flags and
            // SameSense are true, so the edges, bound and surface are each used in their stated
            // sense.
            var face = model.Instances.New<IfcFaceSurface>();
            face.Bounds.Add(model.Instances.New<IfcFaceBound>(b =>
            {
                b.Bound = loop;
                b.Orientation = true;
            }));
            face.FaceSurface = model.Instances.New<IfcPlane>(s => s.Position = placement);
            face.SameSense = true;
            Place(model, relAssigns, shell, "Face", face, corners);
            return shell;
        }

        /// <summary>
        /// Associates the element's material directly, and its section through a profile set
        /// usage, as Frames does.
        /// </summary>
        private static void Associate(IfcStore model, IfcStructuralMember member, IfcMaterial material, IfcProfileProperties section)
        {
            // Each part is optional: a null material or section just skips its relation, and both
            // relations are named after the member.
            if (material != null)
            {
                var assignMaterial = model.Instances.New<IfcRelAssociatesMaterial>(r => r.Name = member.Name);
                assignMaterial.RelatingMaterial = material;
                assignMaterial.RelatedObjects.Add(member);
            }
            if (section != null)
            {
                // A new profile, profile set and usage are made for every member, so ten frames on
                // one section give ten sets, all pointing at the same profile definition.
                var materialProfile = model.Instances.New<IfcMaterialProfile>(m => m.Profile = section.ProfileDefinition);
                var materialProfileSet = model.Instances.New<IfcMaterialProfileSet>();
                materialProfileSet.MaterialProfiles.Add(materialProfile);
                var assignSection = model.Instances.New<IfcRelAssociatesMaterial>(r => r.Name = member.Name);
                assignSection.RelatingMaterial = model.Instances.New<IfcMaterialProfileSetUsage>(u => u.ForProfileSet = materialProfileSet);
                assignSection.RelatedObjects.Add(member);
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("896651B0-578E-4E4D-9517-8B28F71F131D"); }
        }
    }
}
