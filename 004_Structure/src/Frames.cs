/*
 * Adds structural frame members to an IFC structural analysis model stored on disk, and reuses
 * nodes and frames that are already in the file. SolveInstance checks the inputs and drops
 * repeated lines using CreateLineKey and RemoveDuplicateLines. It then opens the file through xbim
 * and, inside one transaction, calls CreateNode for each endpoint that has no node yet and
 * CreateElement for each line that no member holds yet. New nodes and frames get integer names
 * that continue from the highest existing one. String keys built from coordinates rounded to three
 * decimals tie Rhino points to IFC vertices. After saving the model back to the same path, it
 * builds text-surface labels for the reported nodes and frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ifc = Xbim.Ifc;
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
using Rhino.DocObjects;
using IfcBIMmodel;

namespace Structure
{
    /// <summary>
    /// Grasshopper component; the base constructor arguments are the display name, nickname,
    /// description, tab and panel under which it appears.
    /// </summary>
    public class Frames : GH_Component
    {
        // Constructor
        public Frames()
          : base("Frames", "IfcStructuralCurveMember",
              "Create frames as IfcStructuralCurveMemebers for an IFC structural model",
              "MatchFEM", "07 MatchStructure")
        {
        }

        // Register inputs
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads inputs by index: 0 model wrapper, 1 line list, 2 material name,
            // 3 cross-section name, 4 member type. Reordering these means changing those indices
            // too.
            pManager.AddGenericParameter("IfcSA", "IfcSA", "Ifc Structural Analysis model", GH_ParamAccess.item);
            // List access: each line becomes one candidate frame, and its start and end points
            // become candidate nodes.
            pManager.AddLineParameter("Lines", "L", "Lines to create IfcStructuralCurveMemebers (frames)", GH_ParamAccess.list);
            // Must equal the Name of an IfcMaterial already in the file, compared after ToString,
            // or SolveInstance stops with an error.
            pManager.AddTextParameter("Material", "M", "Material of the IfcStructuralCurveMemebers (frames)", GH_ParamAccess.item);
            // Must equal the Name of an IfcProfileProperties entity already in the file, or
            // SolveInstance stops with an error.
            pManager.AddTextParameter("CrossSection", "CS", "Cross Section of the IfcStructuralCurveMemebers (frames)", GH_ParamAccess.item);
            // The value must be one of these five strings exactly. It is matched against a list in
            // SolveInstance and mapped to the enum in CreateElement.
            pManager.AddTextParameter("Type", "T", "Type of the structural members (RIGID_JOINED_MEMBER, PIN_JOINED_MEMBER, " +
                                                                                 "COMPRESSION_MEMBER, TENSION_MEMBER, CABLE)", GH_ParamAccess.item);
        }

        // Register outputs
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 is set only after the model has been saved; outputs 1 to 6 are filled at
            // the end of SolveInstance.
            pManager.AddGenericParameter("IfcSA", "IfcSA", "Ifc Structural Analysis model", GH_ParamAccess.item);
            // One name per cleaned endpoint, whether the node existed or was created, in the same
            // order as the points of output 2.
            pManager.AddTextParameter("Nodes IDs", "NGIDs", "IDs of the created nodes", GH_ParamAccess.list);
            pManager.AddPointParameter("Nodes", "N", "Created IfcStructuralConnectionPoint (nodes)", GH_ParamAccess.list);
            pManager.AddTextParameter("Frames IDs", "FGIDs", "IDs of the created frames", GH_ParamAccess.list);
            pManager.AddLineParameter("Frames", "F", "Created IfcStructuralCurveMembers (frames)", GH_ParamAccess.list);
            // Labels are text converted to Brep surfaces, so they can be previewed or baked as
            // geometry.
            pManager.AddBrepParameter("Nodes Labels", "NL", "Labels of the created nodes", GH_ParamAccess.list);
            pManager.AddBrepParameter("Frame Labels", "FL", "Labels of the created frames", GH_ParamAccess.list);

        }

        // Helper method to create a unique key for a line, considering rounded coordinates and direction
        private string CreateLineKey(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // Rounding to three decimals makes endpoints that differ only past the third decimal
            // give the same key, matching the rounding SolveInstance uses for node keys.
            x1 = Math.Round(x1, 3);
            y1 = Math.Round(y1, 3);
            z1 = Math.Round(z1, 3);
            x2 = Math.Round(x2, 3);
            y2 = Math.Round(y2, 3);
            z2 = Math.Round(z2, 3);

            // Comparing X, then Y, then Z puts the smaller endpoint first, so a line and its
            // reverse share one key. Example: (1,0,0)→(0,0,0) fails every test here, so the else
            // branch returns "0_0_0_TO_1_0_0", the same key as (0,0,0)→(1,0,0).
            if (x1 < x2 || (x1 == x2 && y1 < y2) || (x1 == x2 && y1 == y2 && z1 < z2))
            {
                return $"{x1}_{y1}_{z1}_TO_{x2}_{y2}_{z2}";
            }
            else
            {
                return $"{x2}_{y2}_{z2}_TO_{x1}_{y1}_{z1}";
            }
        }

        // Method to remove duplicate lines
        private List<Line> RemoveDuplicateLines(List<Line> lines, double tolerance = 0.001)
        {
            // Keeps the first line for each key and preserves input order; any later line with the
            // same rounded endpoints, in either direction, is dropped.
            List<Line> uniqueLines = new List<Line>();
            HashSet<string> uniqueLineKeys = new HashSet<string>();

            foreach (var line in lines)
            {
                // PointAtLength(0) and PointAtLength(Length) give the start and end points of the
                // line.
                Point3d start = line.PointAtLength(0.0);
                Point3d end = line.PointAtLength(line.Length);

                string lineKey = CreateLineKey(start.X, start.Y, start.Z, end.X, end.Y, end.Z);

                if (!uniqueLineKeys.Contains(lineKey))
                {
                    uniqueLineKeys.Add(lineKey);
                    uniqueLines.Add(line);
                }
            }

            return uniqueLines;
        }

        // Gets element informarion from previously created ifc file with help of xbim toolkit. 
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Check inputs
            if (!GHInputUtils.CheckSingleItemInput(this, 0, "IfcSA")) return;
            // Each check gets the parameter index and a display name; a false result ends the
            // solve before any data is read or output is set.
            if (!GHInputUtils.CheckSingleItemInput(this, 2, "Material")) return;
            if (!GHInputUtils.CheckSingleItemInput(this, 3, "Cross Section")) return;
            if (!GHInputUtils.CheckSingleItemInput(this, 4, "Type")) return;

            // Gets input from user
            IfcSA ifcSA = null;
            List<Line> elementsInput = new List<Line>();
            string Material = null;
            string CrossSection = null;
            string Type = null;

            // check for input data
            if (!DA.GetData(0, ref ifcSA)) { return; }
            if (!DA.GetDataList(1, elementsInput)) { return; }
            if (!DA.GetData(2, ref Material)) { return; }
            if (!DA.GetData(3, ref CrossSection)) { return; }
            if (!DA.GetData(4, ref Type)) { return; }

            // Remove duplicate lines
            int initialCount = elementsInput.Count;
            // Repeated lines are removed before anything else uses the list, so a repeated or
            // reversed line never yields a second frame; the number removed is reported as a
            // remark.
            elementsInput = RemoveDuplicateLines(elementsInput);
            if (initialCount != elementsInput.Count)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"Removed {initialCount - elementsInput.Count} duplicate line(s) from input");
            }

            // Check types of elements inpud
            List<string> types = new List<string> { "RIGID_JOINED_MEMBER", "PIN_JOINED_MEMBER", "COMPRESSION_MEMBER", "TENSION_MEMBER", "CABLE" };
            // List.Contains compares strings exactly, so a value with different case or extra
            // spaces is rejected here with an error.
            if (!types.Contains(Type))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "One or more types of the elements are not a standard type, please read input description");
                return;
            }

            // Input ifcSA
            string filePath = ifcSA.Path;
            // The credentials are reused for the output wrapper, and the file at this path is
            // later overwritten with the edited model.
            ifc.XbimEditorCredentials credentials = ifcSA.Credentials;
            List<string> nodeLableList = new List<string>();
            List<Point3d> nodePoints = new List<Point3d>();
            List<string> frameLableList = new List<string>();
            List<Line> frameOutput = new List<Line>();
            ifc.IfcStore model = ifc.IfcStore.Open(filePath, credentials);

            // The finally block disposes the model on every exit. That includes the early returns
            // for a missing material or profile, which leave all outputs unset.
            try
            {
                // Find the material and cross section by name
                var material = model.Instances.FirstOrDefault<Xbim.Ifc4.MaterialResource.IfcMaterial>(d => d.Name.ToString() == Material);
                // This lookup only checks that the material exists; CreateElement repeats the same
                // search for each frame.
                if (material == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The material do not exist in the IFC file, please check your input");
                    return;
                }

                var profile = model.Instances.FirstOrDefault<Xbim.Ifc4.ProfileResource.IfcProfileProperties>(d => d.Name == CrossSection);
                if (profile == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The cross section do not exist in the IFC file, please check your inputs");
                    return;
                }
                // All nodes, frames and relations are created inside this one transaction, which
                // is committed only after the frame loop.
                using (var txn = model.BeginTransaction("Creating content"))
                {
                    // The first analysis model and the first group relation pointing at it are
                    // used; every new node and frame is added to that relation's RelatedObjects.
                    var AnalysisModel = model.Instances.FirstOrDefault<IfcStructuralAnalysisModel>();
                    IfcRelAssignsToGroup relAssigns = model.Instances.FirstOrDefault<IfcRelAssignsToGroup>(d => d.RelatingGroup == AnalysisModel);

                    // Create points for the node creation
                    List<Point3d> points = new List<Point3d>();

                    // Each line contributes both endpoints, so points holds twice as many entries
                    // as there are lines before culling.
                    for (int i = 0; i < elementsInput.Count; i++)
                    {
                        var element = elementsInput[i];
                        Point3d start = element.PointAtLength(0.0);
                        Point3d end = element.PointAtLength(element.Length);
                        points.Add(start);
                        points.Add(end);
                    }

                    IEnumerable<Point3d> cleanPointList = points.AsEnumerable();
                    // CullDuplicates with tolerance 0.001 merges endpoints shared by lines, so a
                    // joint gets one node. The order of the culled points fixes the order of
                    // nodesIDs, pointOutput and nodePoints, which are then indexed in parallel.
                    cleanPointList = Point3d.CullDuplicates(cleanPointList, 0.001);

                    // Create dictionaries etc to keep track of nodes that has already been created
                    var existingNodes = model.Instances.OfType<IfcStructuralPointConnection>().ToList();
                    // All three maps use the key format X_Y_Z, built from coordinates rounded to
                    // three decimals. They map a key to its connection, a key to its vertex, and a
                    // node name to its key.
                    Dictionary<string, IfcStructuralPointConnection> nodeDictionary = new Dictionary<string, IfcStructuralPointConnection>();
                    Dictionary<string, IfcVertexPoint> vertexDictionary = new Dictionary<string, IfcVertexPoint>();
                    Dictionary<string, string> nodeNameToCoordinates = new Dictionary<string, string>();

                    // Collect IDs of exisiting nodes
                    int lastID;
                    int maxExistingNodeID;
                    if (existingNodes.Count == 0)
                    {
                        lastID = 0;
                        maxExistingNodeID = 0;
                    }
                    else
                    {
                        var existingNodeIDs = new List<int>();

                        foreach (var node in existingNodes)
                        {
                            // Node names are parsed as integers; int.Parse throws if any existing
                            // node has a non-numeric name.
                            existingNodeIDs.Add(int.Parse(node.Name));
                        }
                        // maxExistingNodeID stays fixed at the highest existing node number, and
                        // lastID counts up for new nodes. Any ID greater than maxExistingNodeID
                        // therefore marks a node to create. Example: with existing nodes 1..5,
                        // maxExistingNodeID = 5 and new points get 6, 7, and so on.
                        lastID = existingNodeIDs.Max();
                        maxExistingNodeID = existingNodeIDs.Max();


                        // Add existing nodes to dictionary
                        foreach (var node in existingNodes)
                        {
                            // Reads the vertex from the first item of the first representation,
                            // which is the layout CreateNode builds.
                            var vertex = ((node.Representation.Representations[0].Items[0]) as IfcVertexPoint);
                            IfcCartesianPoint cartPoint = vertex.VertexGeometry as IfcCartesianPoint;
                            double Xd = Math.Round(cartPoint.X, 3);
                            double Yd = Math.Round(cartPoint.Y, 3);
                            double Zd = Math.Round(cartPoint.Z, 3);
                            string key = $"{Xd}_{Yd}_{Zd}";
                            // If two existing nodes round to the same key, the first one found is
                            // kept in the maps and the other is not reused.
                            if (!nodeDictionary.ContainsKey(key))
                            {
                                nodeDictionary[key] = node;
                                vertexDictionary[key] = vertex;
                                nodeNameToCoordinates[node.Name] = key;
                            }
                        }
                    }
                    // Find existing frames
                    HashSet<string> existingFrameLineKeys = new HashSet<string>();
                    var existingFrames = model.Instances.OfType<IfcStructuralCurveMember>().ToList();
                    foreach (var frame in existingFrames)
                    {
                        // Each connection relation whose relating member is this frame gives one
                        // node of the frame. The full relation list is scanned once per existing
                        // frame.
                        var relConnections = model.Instances.OfType<IfcRelConnectsStructuralMember>().Where(c => c.RelatingStructuralMember == frame).ToList();

                        if (relConnections.Count >= 2)
                        {
                            // Names are taken in relation order; the first two that have known
                            // coordinates form the frame's line key.
                            var nodeNames = relConnections.Select(c => c.RelatedStructuralConnection.Name).ToList();

                            // Get coordinates of the nodes
                            List<string> nodeCoordinates = new List<string>();
                            foreach (var nodeName in nodeNames)
                            {
                                // Only names present in the maps give coordinates, so a frame tied
                                // to nodes missing from the maps adds no key.
                                var node = nodeDictionary.Values.FirstOrDefault(n => n.Name == nodeName);
                                if (node != null && nodeNameToCoordinates.ContainsKey(nodeName))
                                {
                                    nodeCoordinates.Add(nodeNameToCoordinates[nodeName]);
                                }
                            }

                            // Use the first two nodes to create the line key
                            if (nodeCoordinates.Count >= 2)
                            {
                                // The stored key strings are split back into numbers, so
                                // CreateLineKey builds the same direction-independent key used for
                                // input lines.
                                string[] start = nodeCoordinates[0].Split('_');
                                string[] end = nodeCoordinates[1].Split('_');
                                string lineKey = CreateLineKey(double.Parse(start[0]), double.Parse(start[1]), double.Parse(start[2]),
                                                              double.Parse(end[0]), double.Parse(end[1]), double.Parse(end[2]));
                                existingFrameLineKeys.Add(lineKey);
                            }
                        }
                    }

                    // Create nodes
                    List<int> nodesIDs = new List<int>();
                    Dictionary<int, IfcVertexPoint> nodesDic = new Dictionary<int, IfcVertexPoint>();
                    // A cleaned point whose rounded key matches an existing node keeps that node's
                    // ID and vertex; any other point gets the next ID. Example: with existing
                    // nodes 1..5 and cleaned points [at node 3, new, new], nodesIDs becomes [3, 6,
                    // 7].
                    foreach (var node in cleanPointList)
                    {
                        double Xd = Math.Round(node.X, 3);
                        double Yd = Math.Round(node.Y, 3);
                        double Zd = Math.Round(node.Z, 3);
                        string key = $"{Xd}_{Yd}_{Zd}";
                        if (nodeDictionary.ContainsKey(key))
                        {
                            // Node names are integers, so the name parses back to the node's ID.
                            int id = int.Parse(nodeDictionary[key].Name);
                            nodesIDs.Add(id);
                            nodesDic[id] = vertexDictionary[key];
                        }
                        else
                        {
                            // lastID starts at maxExistingNodeID, so new IDs continue upward from
                            // the existing maximum.
                            lastID++;
                            nodesIDs.Add(lastID);
                        }
                    }
                    // pointOutput is indexed by the same i as nodesIDs in the next loop.
                    var pointOutput = cleanPointList.ToList();
                    // Create node geometry
                    List<IfcStructuralPointConnection> nodIfc = new List<IfcStructuralPointConnection>();
                    List<IfcVertexPoint> vertexIfc = new List<IfcVertexPoint>();
                    // Fills nodIfc, vertexIfc and nodeLableList in the cleaned-point order, one
                    // entry per ID.
                    for (int i = 0; i < nodesIDs.Count; i++)
                    {
                        // IDs above maxExistingNodeID are exactly those handed out by lastID++
                        // above, so only these points get a new IfcStructuralPointConnection.
                        if (nodesIDs[i] > maxExistingNodeID)
                        {
                            var nodeTuple = CreateNode(model, relAssigns, nodesIDs[i].ToString(), pointOutput[i].X, pointOutput[i].Y, pointOutput[i].Z);
                            var node = nodeTuple.Item1;
                            nodeLableList.Add(node.Name);
                            nodIfc.Add(node);
                            var vertex = nodeTuple.Item2;
                            vertexIfc.Add(vertex);
                            double Xd = Math.Round(pointOutput[i].X, 3);
                            double Yd = Math.Round(pointOutput[i].Y, 3);
                            double Zd = Math.Round(pointOutput[i].Z, 3);
                            string key = $"{Xd}_{Yd}_{Zd}";
                            // Registering the new node keeps the key and name maps in step with
                            // the file.
                            nodeDictionary[key] = node;
                            vertexDictionary[key] = vertex;
                            nodeNameToCoordinates[node.Name] = key;
                        }
                        else if (nodesDic.ContainsKey(nodesIDs[i]))
                        {
                            // This ID was read from a nodeDictionary entry in the earlier loop, so
                            // the node is found there by its name.
                            var node = nodeDictionary.Values.First(n => n.Name == nodesIDs[i].ToString());
                            nodeLableList.Add(node.Name);
                            nodIfc.Add(node);
                            vertexIfc.Add(nodesDic[nodesIDs[i]]);
                        }
                        else
                        {
                            // This is the fallback for an ID at or below maxExistingNodeID that is
                            // not in nodesDic. The node is looked up in the file by name.
                            var node = model.Instances.FirstOrDefault<IfcStructuralPointConnection>(d => d.Name == nodesIDs[i].ToString());
                            nodeLableList.Add(node.Name);
                            nodIfc.Add(node);
                            var vertex = (node.Representation.Representations[0].Items[0]) as IfcVertexPoint;
                            vertexIfc.Add(vertex);
                        }
                    }

                    // Create output of coordiantes from the nodes
                    List<double> vertex_X = new List<double>();
                    List<double> vertex_Y = new List<double>();
                    List<double> vertex_Z = new List<double>();
                    // Coordinates are rounded here as in the frame loop, because CreateElement
                    // matches line endpoints to vertices by exact equality of these rounded
                    // values.
                    for (int i = 0; i < vertexIfc.Count; i++)
                    {
                        IfcCartesianPoint vert = (IfcCartesianPoint)vertexIfc[i].VertexGeometry;
                        vertex_X.Add(Math.Round(vert.X, 3));
                        vertex_Y.Add(Math.Round(vert.Y, 3));
                        vertex_Z.Add(Math.Round(vert.Z, 3));
                    }

                    // Collect existing frame IDs (not including duplicates)
                    if (existingFrames.Count == 0)
                    {
                        // lastID now switches to frame numbering: it holds the highest existing
                        // frame name, or 0 when the file has no frames.
                        lastID = 0;
                    }
                    else
                    {
                        var existingFrameIDs = new List<int>();

                        foreach (var frame in existingFrames)
                        {
                            // Frame names are parsed as integers too; a non-numeric name throws.
                            existingFrameIDs.Add(int.Parse(frame.Name));
                        }
                        lastID = existingFrameIDs.Max();
                    }

                    // Loop through all input elements in list and only create new elements for unique lines
                    for (int i = 0; i < elementsInput.Count; i++)
                    {
                        var element = elementsInput[i];
                        Point3d start = element.PointAtLength(0.0);
                        Point3d end = element.PointAtLength(element.Length);

                        // Round coordinates for comparison
                        double startX = Math.Round(start.X, 3);
                        double startY = Math.Round(start.Y, 3);
                        double startZ = Math.Round(start.Z, 3);
                        double endX = Math.Round(end.X, 3);
                        double endY = Math.Round(end.Y, 3);
                        double endZ = Math.Round(end.Z, 3);

                        // A line that already holds a member in the file gets no second one
                        string lineKey = CreateLineKey(startX, startY, startZ, endX, endY, endZ);
                        // The key set holds frames already in the file and frames created earlier
                        // in this loop.
                        if (existingFrameLineKeys.Contains(lineKey))
                        {
                            continue;
                        }

                        // Create new element
                        string name = (lastID + frameLableList.Count + 1).ToString();
                        // The name is lastID plus the number of frames created so far plus one, so
                        // skipped lines use up no number. Example: existing frames 1..4 give new
                        // frames 5, 6 and so on.
                        var element_new = CreateElement(model, relAssigns, name, startX, startY, startZ, endX, endY, endZ, vertex_X, vertex_Y, vertex_Z, vertexIfc, nodIfc, Material, CrossSection, Type);
                        frameLableList.Add(element_new.Name);
                        // frameOutput keeps the original, unrounded input line, parallel to
                        // frameLableList, for the label loop.
                        frameOutput.Add(elementsInput[i]);

                        // Add to existing lines key set
                        existingFrameLineKeys.Add(lineKey);

                    }

                    // nodePoints keeps the culled points in the same order as nodeLableList, so
                    // index i pairs a label with its point.
                    nodePoints = cleanPointList.ToList();
                    // Commit transaction
                    txn.Commit();
                }

                // Save the model to a file
                model.SaveAs(filePath, StorageType.Ifc);

                // The model is saved to the original path before this wrapper is output, so
                // components downstream open the updated file.
                IfcSA output = new IfcSA(filePath, credentials);
                DA.SetData(0, output);

            }
            finally
            {
                // Dispose of the model
                model?.Dispose();
            }
            // Create geometry for labels
            DimensionStyle textStyle = new DimensionStyle();
            // One style serves node and frame labels alike: text 0.1 units high, centred
            // horizontally.
            textStyle.Font = new Rhino.DocObjects.Font("NodeLabels",
                                               Rhino.DocObjects.Font.FontWeight.Normal,
                                               Rhino.DocObjects.Font.FontStyle.Upright, false, false);
            textStyle.TextHeight = 0.1;
            textStyle.TextHorizontalAlignment = TextHorizontalAlignment.Center;

            double nudgeDistance = 0.05; // nudges the labels away to be readable

            // Nodes
            List<Brep> nodeLabelsList = new List<Brep>();
            // Each label is moved 0.05 along +X and +Z from its node and placed on a plane whose
            // axes are −X and −Z, so the text lies in the world XZ plane. The text entity is then
            // converted to Brep surfaces.
            for (int i = 0; i < nodeLableList.Count; i++)
            {
                string nodeLabel = nodeLableList[i];
                // nodePoints is read at the label's index; both lists come from the culled points
                // in the same order.
                Point3d originalPoint = nodePoints[i];

                // Offset the label to place it above the node
                Point3d labelPoint = new Point3d(originalPoint.X + nudgeDistance, originalPoint.Y, originalPoint.Z + nudgeDistance);

                // Create a plane for orientation
                Plane labelPlane = new Plane(labelPoint, -Vector3d.XAxis, (-Vector3d.ZAxis));

                // Create the text object
                TextEntity CreatedTextEntity = TextEntity.Create(nodeLabel, labelPlane, textStyle, false, 2.0, 0.0);

                // Create geometry for the label
                var labelGeometry = CreatedTextEntity.CreateSurfaces(textStyle, 1, 0);

                // Add geometry to output
                nodeLabelsList.AddRange(labelGeometry);
            }

            // Frames
            List<Brep> frameLabelsList = new List<Brep>();
            // Frame labels sit at the line midpoint, PointAt(0.5), shifted 0.11 (2.2 × 0.05) along
            // X and 0.05 along Z.
            for (int i = 0; i < frameLableList.Count; i++)
            {
                string frameLabel = frameLableList[i];
                // frameOutput[i] is the line that was created as frame frameLableList[i].
                Line originalLine = frameOutput[i];

                // Offset the label to place it above the line
                Point3d labelPoint = new Point3d(originalLine.PointAt(0.5).X + (2.2 * nudgeDistance), originalLine.PointAt(0.5).Y, originalLine.PointAt(0.5).Z + nudgeDistance);

                // Create a plane for orientation
                Plane labelPlane = new Plane(labelPoint, -Vector3d.XAxis, (-Vector3d.ZAxis));

                // Create the text object
                TextEntity CreatedTextEntity = TextEntity.Create(frameLabel, labelPlane, textStyle, false, 2.0, 0.0);

                // Create geometry for the label
                var labelGeometry = CreatedTextEntity.CreateSurfaces(textStyle, 1, 0);

                // Add geometry to output
                frameLabelsList.AddRange(labelGeometry);
            }

            // Output elements
            DA.SetDataList(1, nodeLableList);
            // These outputs hold only Rhino geometry and strings, so they can be filled after the
            // model is disposed.
            DA.SetDataList(2, nodePoints);
            DA.SetDataList(3, frameLableList);
            DA.SetDataList(4, frameOutput);
            DA.SetDataList(5, nodeLabelsList);
            DA.SetDataList(6, frameLabelsList);
        }

        // Nodes to the created ifc file
        public static (Xbim.Ifc4.StructuralAnalysisDomain.IfcStructuralPointConnection, Xbim.Ifc4.TopologyResource.IfcVertexPoint)
       CreateNode(ifc.IfcStore model, IfcRelAssignsToGroup relAssigns, string name, double Xd, double Yd, double Zd)
        {
            // Creates the connection and gives it a topology representation of type Vertex,
            // holding one IfcVertexPoint at (Xd, Yd, Zd) in the model's first geometric
            // representation context. The vertex is returned too, so frame edges can reference it.
            var node = model.Instances.New<Xbim.Ifc4.StructuralAnalysisDomain.IfcStructuralPointConnection>(n =>
            {
                n.Name = name;
            });

            var shape = model.Instances.New<Xbim.Ifc4.RepresentationResource.IfcProductDefinitionShape>();
            var vertexGeomMap = model.Instances.New<Xbim.Ifc4.RepresentationResource.IfcTopologyRepresentation>();
            var defContext = model.Instances.FirstOrDefault<IfcGeometricRepresentationContext>();
            var vertex = model.Instances.New<Xbim.Ifc4.TopologyResource.IfcVertexPoint>();
            var cp = model.Instances.New<Xbim.Ifc4.GeometryResource.IfcCartesianPoint>();
            cp.SetXYZ(Xd, Yd, Zd);
            vertex.VertexGeometry = cp;

            vertexGeomMap.ContextOfItems = defContext;
            vertexGeomMap.RepresentationType = "Vertex";
            vertexGeomMap.Items.Add(vertex);
            shape.Representations.Add(vertexGeomMap);
            node.Representation = shape;

            // Adding the node to relAssigns is what places it in the structural analysis model
            // group.
            relAssigns.RelatedObjects.Add(node);

            return (node, vertex);
        }

        // Elements to the created ifc file
        private static Xbim.Ifc4.StructuralAnalysisDomain.IfcStructuralCurveMember CreateElement
            (ifc.IfcStore model, IfcRelAssignsToGroup relAssigns, string name, double Xi, double Yi, double Zi, double Xj, double Yj, double Zj,
            List<double> Vx, List<double> Vy, List<double> Vz, List<IfcVertexPoint> vertexIfc, List<IfcStructuralPointConnection> pointConnectIfc,
            string material, string crossSection, string type)
        {
            // Creates a curve member whose Edge representation runs between the vertices matching
            // (Xi,Yi,Zi) and (Xj,Yj,Zj). It also links the member to those nodes, gives it the
            // material and profile, sets its type and adds it to the group.
            var element = model.Instances.New<Xbim.Ifc4.StructuralAnalysisDomain.IfcStructuralCurveMember>(r =>
            {
                r.Name = name;
            });

            var shape = model.Instances.New<Xbim.Ifc4.RepresentationResource.IfcProductDefinitionShape>();
            var geomRep = model.Instances.New<Xbim.Ifc4.RepresentationResource.IfcTopologyRepresentation>();

            var defContext = model.Instances.FirstOrDefault<IfcGeometricRepresentationContext>();

            IfcEdge line = model.Instances.New<Xbim.Ifc4.TopologyResource.IfcEdge>();

            // Vx, Vy, Vz, vertexIfc and pointConnectIfc are parallel lists. Every index whose
            // coordinates equal the start point exactly sets EdgeStart and creates one
            // IfcRelConnectsStructuralMember. If no index matches, the edge gets no start vertex
            // or connection.
            for (int i = 0; i < vertexIfc.Count; i++)
            {
                if (Xi == Vx[i] && Yi == Vy[i] && Zi == Vz[i])
                {
                    line.EdgeStart = vertexIfc[i];
                    var connect_start = model.Instances.New<IfcRelConnectsStructuralMember>();
                    connect_start.RelatingStructuralMember = element;
                    connect_start.RelatedStructuralConnection = pointConnectIfc[i];
                }
            }

            // The end point is matched the same way. On a later run, SolveInstance reads these
            // connection relations back to recognise existing frames.
            for (int i = 0; i < vertexIfc.Count; i++)
            {
                if (Xj == Vx[i] && Yj == Vy[i] && Zj == Vz[i])
                {
                    line.EdgeEnd = vertexIfc[i];
                    var connect_end = model.Instances.New<IfcRelConnectsStructuralMember>();
                    connect_end.RelatingStructuralMember = element;
                    connect_end.RelatedStructuralConnection = pointConnectIfc[i];
                }
            }

            geomRep.ContextOfItems = defContext;
            geomRep.RepresentationType = "Edge";
            geomRep.Items.Add(line);
            shape.Representations.Add(geomRep);
            element.Representation = shape;

            // Create cross section and material list
            var prof = model.Instances.FirstOrDefault<IfcProfileProperties>(d => d.Name == crossSection);
            var profile = prof.ProfileDefinition;
            var mat = model.Instances.FirstOrDefault<Xbim.Ifc4.MaterialResource.IfcMaterial>(d => d.Name.ToString() == material);
            var materialProfile = model.Instances.New<Xbim.Ifc4.MaterialResource.IfcMaterialProfile>();
            materialProfile.Material = mat;
            materialProfile.Profile = profile;

            var materialProfileSet = model.Instances.New<Xbim.Ifc4.MaterialResource.IfcMaterialProfileSet>();
            materialProfileSet.MaterialProfiles.Add(materialProfile);

            var materialProfileSetUsage = model.Instances.New<Xbim.Ifc4.MaterialResource.IfcMaterialProfileSetUsage>();
            materialProfileSetUsage.ForProfileSet = materialProfileSet;

            var AssignMat = model.Instances.New<Xbim.Ifc4.ProductExtension.IfcRelAssociatesMaterial>();
            AssignMat.Name = name;
            AssignMat.RelatingMaterial = materialProfileSetUsage;
            AssignMat.RelatedObjects.Add(element);

            // RIGID_JOINED_MEMBER is the default when the string matches no branch; SolveInstance
            // has already limited the input to the five names.
            Xbim.Ifc4.Interfaces.IfcStructuralCurveMemberTypeEnum typeEnum = IfcStructuralCurveMemberTypeEnum.RIGID_JOINED_MEMBER;

            if (type == "RIGID_JOINED_MEMBER")
            {
                typeEnum = IfcStructuralCurveMemberTypeEnum.RIGID_JOINED_MEMBER;
            }
            else if (type == "PIN_JOINED_MEMBER")
            {
                typeEnum = IfcStructuralCurveMemberTypeEnum.PIN_JOINED_MEMBER;
            }
            else if (type == "CABLE")
            {
                typeEnum = IfcStructuralCurveMemberTypeEnum.CABLE;
            }
            else if (type == "TENSION_MEMBER")
            {
                typeEnum = IfcStructuralCurveMemberTypeEnum.TENSION_MEMBER;
            }
            else if (type == "COMPRESSION_MEMBER")
            {
                typeEnum = IfcStructuralCurveMemberTypeEnum.COMPRESSION_MEMBER;
            }
            element.PredefinedType = typeEnum;

            // Adds the frame to the same group relation as the nodes.
            relAssigns.RelatedObjects.Add(element);

            return element;
        }

        // Icon
        protected override System.Drawing.Bitmap Icon => Properties.Resources.frames;

        // Unique GUID
        public override Guid ComponentGuid => new Guid("EB11D921-9E09-4E66-97E2-AF8342958B74");
    }
}
