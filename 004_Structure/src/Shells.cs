using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using IfcBIMmodel;
using Xbim.Ifc;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.StructuralAnalysisDomain;
using Xbim.Ifc4.TopologyResource;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.MaterialResource;
using Rhino.Geometry;
using Rhino;
using System.Drawing;
using Xbim.Ifc4.Interfaces;
using Xbim.Common;
using Rhino.DocObjects;

using Structure.Properties;

namespace Structure
{
    public class Shells : GH_Component
    {
        public Shells() : base("Shells", "IfcStructuralSurfaceMember", "Create shells as IfcStructuralCurveMemebers for an IFC structural model", "MatchFEM", "07 MatchStructure")
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("IfcSA", "IfcSA", "Ifc Structural Analysis model", GH_ParamAccess.item);
            pManager.AddBrepParameter("Surfaces", "S", "Surfaces to create IfcStructuralSurfaceMemebers (shells)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Thickness", "T", "Thickness of the IfcStructuralSurfaceMemebers (shells)", GH_ParamAccess.item);
            pManager.AddTextParameter("Material", "M", "Material of the IfcStructuralSurfaceMemebers (shells)", GH_ParamAccess.item);
            pManager.AddTextParameter("Type", "T", "Type of the structural surface members (BENDING_ELEMENT, MEMBRANE_ELEMENT, SHELL)", GH_ParamAccess.item);

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("IfcSA", "IfcSA", "Ifc Structural Analysis model", GH_ParamAccess.item);
            pManager.AddTextParameter("Nodes IDs", "NGIDs", "IDs of the created nodes", GH_ParamAccess.list);
            pManager.AddPointParameter("Nodes", "N", "Created IfcStructuralConnectionPoint (nodes)", GH_ParamAccess.list);
            pManager.AddTextParameter("Shells IDs", "SGIDs", "IDs of the created shells", GH_ParamAccess.list);
            pManager.AddBrepParameter("Shells", "S", "Created IfcStructuralSurfaceMembers (shells)", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Shells Nodes", "SN", "Nodes IDs for each shell", GH_ParamAccess.tree);
            pManager.AddBrepParameter("Nodes Labels", "NL", "Labels of the created nodes", GH_ParamAccess.list);
            pManager.AddBrepParameter("Shells Labels", "SL", "Labels of the created shells", GH_ParamAccess.list);

        }



        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Verify input
            if (!GHInputUtils.CheckSingleItemInput(this, 0, "IfcSA")) return;
            if (!GHInputUtils.CheckSingleItemInput(this, 2, "Thickness")) return;
            if (!GHInputUtils.CheckSingleItemInput(this, 3, "Material")) return;
            if (!GHInputUtils.CheckSingleItemInput(this, 4, "Type")) return;

            // Verify there is at least one input item
            IfcSA IfcSA = null;
            List<Brep> surfaces = new List<Brep>();
            double Thickness = 0;
            string Material = null;
            string ElementType = null;


            if (!DA.GetData(0, ref IfcSA)) return;
            if (!DA.GetDataList(1, surfaces)) return;
            if (!DA.GetData(2, ref Thickness)) return;
            if (!DA.GetData(3, ref Material)) return;
            if (!DA.GetData(4, ref ElementType)) return;

            // Input Validations
            List<string> types = new List<string> { "BENDING_ELEMENT", "MEMBRANE_ELEMENT", "SHELL" };
            // The match is exact and case sensitive, so "shell" is rejected.
            if (!types.Contains(ElementType))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or more types of the elements are not a standard type, please read input description");
                return;
            }
            // Check the Breps that only have 1 surface and it is planar and make them shells
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            // All surfaces are checked before the file is opened, so a single bad brep stops the
            // whole batch.
            foreach (Brep brep in surfaces)
            {
                if (brep.Faces.Count > 1)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or more breps has more than 1 face, breps must have only one face to convert them to shells");
                    return;
                }
                if (!brep.Faces[0].IsPlanar(tolerance))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or more surfaces are not planar");
                    return;
                }
            }
            if (Thickness <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Thickness must be greater than 0");
                return;
            }
           
            // Access Ifc file
            string path = IfcSA.Path;
            Xbim.Ifc.XbimEditorCredentials credentials = IfcSA.Credentials;
            // Create the list of nodes names
            List<string> NodesNames = new List<string>();
            // Create the lists of each surface's corners and of all the corners (nodes)
            List<List<Point3d>> surfacesCorners = new List<List<Point3d>>();
            List<Point3d> nodesFinalPoints = new List<Point3d>();
            List<Vector3d> Zdir = new List<Vector3d>();
            List<Vector3d> Xdir = new List<Vector3d>();
            List<Point3d> centroids = new List<Point3d>();
            List<string> surfacesNames = new List<string>();
            // Create the surface groups list
            List<List<int>> surfacesGroupsIDs = new List<List<int>>();
            // Open and change
            using (IfcStore model = IfcStore.Open(path, credentials, null, null, Xbim.IO.XbimDBAccess.Read, -1))
            {
                // Verify the material exists
                IfcMaterial material = model.Instances.FirstOrDefault<IfcMaterial>(d => d.Name == Material);
                // An unknown material ends the run before any transaction starts, so the file
                // stays unchanged and no outputs are set.
                if (material == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The material do not exist in the IFC file, please check your inputs");
                    return;
                }

                using (ITransaction txn = model.BeginTransaction("Creating content"))
                {
                    // Get the analysis model and its group assignment
                    IfcStructuralAnalysisModel analysisModel = model.Instances.FirstOrDefault<IfcStructuralAnalysisModel>();
                    // New nodes and shells are added to this group relation so they belong to the
                    // analysis model.
                    IfcRelAssignsToGroup relAssigns = model.Instances.FirstOrDefault<IfcRelAssignsToGroup>(d => d.RelatingGroup == analysisModel);
     
                    // Loop for breps: Create fundamental necessary points, vectors and groups
                    // The final point by point list is created for the breps   (nodes)                 
                    foreach (Brep brep in surfaces)
                    {
                        // Access the face
                        BrepFace brepface = brep.Faces[0];

                        // Create the list of this surface's corners
                        List<Point3d> brepCorners = new List<Point3d>();

                        // Get the edges of the brep
                        List<Curve> sEdges = new List<Curve>();
                        foreach (int e in brepface.AdjacentEdges())
                        {
                            sEdges.Add(brep.Edges[e]);
                        }

                        // Try to add this points of the vertices to the final list of nodes
                        foreach (Curve curve in sEdges)
                        {
                            
                            // Each adjacent edge adds its end point, so a face with n edges gives
                            // n corners in edge order, e.g. four corners for a quad. This order
                            // becomes the order of the shell's edge loop.
                            brepCorners.Add(curve.PointAtEnd); 
                            nodesFinalPoints.Add(curve.PointAtEnd);
                        }

                        // Add this surface's corners to the list
                        surfacesCorners.Add(brepCorners);
                    
                        
                        // Get the normal of the surface to get the local axis of the beam
                        bool isPlanarNormals = brepface.IsPlanar(tolerance);
                        // Verify that the surface is planar
                        if (isPlanarNormals)
                        {
                            brepface.TryGetPlane(out Plane normalPlane);
                            // Get the centroid of the surface
                            centroids.Add(AreaMassProperties.Compute(surfaces[surfacesCorners.Count - 1]).Centroid);
                            // Get the directions of the plane X and Z
                            Zdir.Add(normalPlane.ZAxis);
                            Xdir.Add(normalPlane.XAxis);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "One or more surfaces are not planar");
                            return;
                        }
                        
                    }
                    // Nodes generation
                    
                    
                    // Remove duplicate points
                    IEnumerable<Point3d> pointsEnumerable = nodesFinalPoints.AsEnumerable<Point3d>();
                    // This merges corners shared by adjacent surfaces with a 0.001 tolerance, so
                    // each corner position gets a single node. Its order sets the order of
                    // lastIfcNodes and NodesNames.
                    pointsEnumerable = Point3d.CullDuplicates(pointsEnumerable, 0.001);
                    List<Point3d> pointsList = pointsEnumerable.ToList();

                    // Checar cuales ya existen
                    List<IfcStructuralPointConnection> pointsIfcExisting = model.Instances.OfType<IfcStructuralPointConnection>().ToList();
                    var pointsIfcDict = new Dictionary<string, IfcStructuralPointConnection>(); 
                    int maxNodeName;
                    if (pointsIfcExisting.Count == 0)
                    {
                        maxNodeName = 0; 
                    }
                    else
                    {
                        // Node names must all parse as integers, or int.Parse throws here. New
                        // nodes continue numbering from the highest existing name, e.g. existing
                        // names 1, 2 and 7 give new nodes 8, 9 and so on.
                        maxNodeName = pointsIfcExisting.Select(p => int.Parse(p.Name)).Max();
                        foreach (IfcStructuralPointConnection existingNode in pointsIfcExisting)
                        {
                            // This reads the layout CreateNode writes: the first representation's
                            // first item is an IfcVertexPoint holding an IfcCartesianPoint. Nodes
                            // built any other way would not fit it.
                            IfcCartesianPoint pointpt = (existingNode.Representation.Representations[0].Items[0] as IfcVertexPoint).VertexGeometry as IfcCartesianPoint;
                            // Round coordinates to avoid floating point issues
                            double roundedX = Math.Round(pointpt.X, 3);
                            double roundedY = Math.Round(pointpt.Y, 3);
                            double roundedZ = Math.Round(pointpt.Z, 3);
                            // Create the key string from the rounded coordinates
                            string keyp = $"{roundedX}_{roundedY}_{roundedZ}";

                            // If two existing nodes round to the same key, the first one found is
                            // kept and later ones are never reused.
                            if (!pointsIfcDict.ContainsKey(keyp))
                            {
                                pointsIfcDict[keyp] = existingNode;
                            }
                        }
                    }

                    // Check 
                    List<IfcStructuralPointConnection> lastIfcNodes = new List<IfcStructuralPointConnection>();

                    foreach (Point3d point in pointsList)
                    {
                        // Round
                        double roundedX = Math.Round(point.X, 3);
                        double roundedY = Math.Round(point.Y, 3);
                        double roundedZ = Math.Round(point.Z, 3);

                        // Create key
                        string key = $"{roundedX}_{roundedY}_{roundedZ}";

                        // If a node already sits at this rounded position, it is reused instead of
                        // adding a duplicate to the file.
                        if (pointsIfcDict.ContainsKey(key))
                        {
                            // Use existing node
                            IfcStructuralPointConnection existingPoint = pointsIfcDict[key];
                            lastIfcNodes.Add(existingPoint);
                            NodesNames.Add(existingPoint.Name);
                        }
                        else
                        {
                            // Create new node
                            maxNodeName++;
                            IfcStructuralPointConnection structuralPointCreate = CreateNode(model, relAssigns, maxNodeName.ToString(), point.X, point.Y, point.Z);
                            lastIfcNodes.Add(structuralPointCreate);
                            NodesNames.Add(structuralPointCreate.Name);
                            // The new node is put in the dictionary so a later point that rounds
                            // to the same key reuses it.
                            pointsIfcDict[key] = structuralPointCreate; // update the dict
                        }
                    }
                    // Shells generation
                    
                    // Get the nodes as points and start the point wrt the surfaces
                    List<List<double>> pointsFinal_array = new List<List<double>>();
                    foreach (IfcStructuralPointConnection lastIfcNode in lastIfcNodes)
                    {
                        var pointpt = (lastIfcNode.Representation.Representations[0].Items[0] as IfcVertexPoint).VertexGeometry as IfcCartesianPoint;    
                        pointsFinal_array.Add(new List<double> { pointpt.X, pointpt.Y, pointpt.Z });
                    }
                   
                    // Create the groups list for the shells
                    List<List<IfcStructuralPointConnection>> IfcPointsGroups = new List<List<IfcStructuralPointConnection>>();
                    // This tolerance is wider than the 0.001 cull and the 3-decimal rounding, so a
                    // corner still matches the node it was merged into.
                    double t = 0.002; // Comparison threshold due to floating point approximation
                    for (int i = 0; i < surfacesCorners.Count; i++) // Count the lists that represent each surface (list for point connections)
                    {
                        IfcPointsGroups.Add(new List<IfcStructuralPointConnection>());
                        surfacesGroupsIDs.Add(new List<int>());
                        for (int j = 0; j < surfacesCorners[i].Count; j++)  // Count the points of that group (For each point in the surface) find the point equals
                        {
                            int k = 0;
                            // The loop does not stop at the first match. Every node within t on
                            // all three axes is added, so a corner can pick up more than one node
                            // if nodes lie closer than 0.002.
                            while (k < pointsFinal_array.Count)  // list for nodes 
                            {
                                // Compare that the point j of the surface is equal to thr point k of the nodes
                                if (Math.Abs(surfacesCorners[i][j].X - pointsFinal_array[k][0]) <= t) 
                                {
                                    if (Math.Abs(surfacesCorners[i][j].Y - pointsFinal_array[k][1]) <= t) 
                                    {
                                        if (Math.Abs(surfacesCorners[i][j].Z - pointsFinal_array[k][2]) <= t) 
                                        {
                                            // Get the corresponding node from the model
                                            IfcStructuralPointConnection modelpoint = model.Instances.FirstOrDefault<IfcStructuralPointConnection>(d => d.Name == NodesNames[k]);
                                            // Add it to the list for proucts (IfcBeams)
                                            IfcPointsGroups[i].Add(modelpoint);
                                            // Shell node groups hold names as integers for the
                                            // tree output, which again needs numeric node names.
                                            surfacesGroupsIDs[i].Add(int.Parse(modelpoint.Name));
                                        }
                                    }
                                }
                                k++;
                            }
                        }
                    } 
                    
                    // Create the shells groups and their properties in the IFC model
                    // Must identify existing shells
                    IEnumerable<IfcStructuralSurfaceMember> existingSM = model.Instances.OfType<IfcStructuralSurfaceMember>();
                    int maxSName;
                    if (existingSM.Count() == 0)
                    {
                        maxSName = 0;
                    }
                    else
                    {
                        List<int> namesSM = new List<int>();
                        foreach (IfcStructuralSurfaceMember sM  in existingSM)
                        {
                            // Read node names
                            namesSM.Add(int.Parse(sM.Name));
                        }
                        maxSName = namesSM.Max();
                    }

                    // Create shells
                    for (int i = 0; i < surfaces.Count; i++) // For the surfaces as pre-existing curves were created their properties are given from these
                    {  
                        // Create Shells names (different and continuing, ask which is the highest beam name in the model)
                        int igroup = i + 1 + maxSName;
                        string ig = igroup.ToString(); // Beams can only have names as string type
                        // The lists Zdir, Xdir, centroids and IfcPointsGroups each hold one entry
                        // per surface, in the same order as surfaces, so index i refers to the
                        // same surface in all of them.
                        IfcStructuralSurfaceMember surfacemodel = CreateShell(model, relAssigns, ig, Zdir[i], Xdir[i], centroids[i], IfcPointsGroups[i], material, Thickness, ElementType);

                        // Save the graphic IDs
                        surfacesNames.Add(surfacemodel.Name);
                    }
                    // Store the unique node points
                    nodesFinalPoints = pointsEnumerable.ToList();
                    txn.Commit();
                }
                model.SaveAs(path, Xbim.IO.StorageType.Ifc, null);
                // The returned wrapper points at the saved file, so downstream components read the
                // updated model.
                IfcSA newIfcSA = new IfcSA(path, credentials);
                DA.SetData(0, newIfcSA);

            }
            GH_Structure<GH_Integer> finalStructure = new GH_Structure<GH_Integer>();
            for (int i = 0; i < surfacesGroupsIDs.Count; i++)
            {
                for (int j = 0; j < surfacesGroupsIDs[i].Count; j++)
                {
                    GH_Integer gh = new GH_Integer(surfacesGroupsIDs[i][j]);
                    // There is one tree branch per surface, numbered by its index, holding that
                    // shell's node names.
                    GH_Path ghPath = new GH_Path(i);
                    finalStructure.Append(gh, ghPath);

                }
            }

            // Dynamic legend
            // Node labels
            DimensionStyle style = new DimensionStyle();
            style.Font = new Rhino.DocObjects.Font("NodeLabels", Rhino.DocObjects.Font.FontWeight.Normal, Rhino.DocObjects.Font.FontStyle.Upright, false, false);
            style.TextHeight = 0.1;
            style.TextHorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center;
            // Create the refined (better in visualization) surfaces names text (including "." just for a better visualization)
            // First move the origin of the text to the top right part of the node
            double distance_value = 0.05;
            List<Brep> nodesLabels = new List<Brep>();
            for (int i = 0; i < NodesNames.Count; i++)
            {
                string texto = NodesNames[i];
                // The label is moved 0.05 along +X and +Z so it sits beside the node and does not
                // cover it.
                Point3d location_text = new Point3d(nodesFinalPoints[i].X + distance_value, nodesFinalPoints[i].Y, nodesFinalPoints[i].Z + distance_value);
                // The plane's axes are -X and -Z, so the label stands upright in a vertical plane
                // parallel to XZ.
                Plane textPlane = new Plane(location_text, -Vector3d.XAxis, -Vector3d.ZAxis);
                // Create the bounding box (text as surface)
                Rhino.Geometry.Brep[] breps = TextEntity.Create(texto, textPlane, style, false, 2.0, 0.0).CreateSurfaces(style, 1.0, 0.0);
                nodesLabels.AddRange(breps);
            }

            // Surface labels
            List<Brep> surfacesLabels = new List<Brep>();
            for (int i = 0; i < surfacesNames.Count; i++)
            {
                string texto = surfacesNames[i];
                // The label goes 0.05 above the surface centroid. surfacesNames[i] belongs to
                // surfaces[i] because shells are created in surface order.
                Point3d location_text = AreaMassProperties.Compute(surfaces[i]).Centroid;
                Point3d location_text2 = new Point3d(location_text.X, location_text.Y, location_text.Z + distance_value);

                Plane textPlane = new Plane(location_text2, -Vector3d.XAxis, -Vector3d.ZAxis);
                        // Create the bounding box (text as surface)
                Rhino.Geometry.Brep[] breps = TextEntity.Create(texto, textPlane, style, false, 2.0, 0.0).CreateSurfaces(style, 1.0, 0.0);
                surfacesLabels.AddRange(breps);

            }

            // Show in grasshopper the nodes and groups ids
            DA.SetDataList(1, NodesNames);
            DA.SetDataList(2, nodesFinalPoints);
            DA.SetDataList(3, surfacesNames);
            DA.SetDataList(4, surfaces);
            DA.SetDataTree(5, finalStructure);
            DA.SetDataList(6, nodesLabels);
            DA.SetDataList(7, surfacesLabels);
        }

        /// <summary>
        /// This builds a node as a vertex topology representation holding one Cartesian point and
        /// adds it to the analysis group. Existing-node lookups rely on this exact layout.
        /// </summary>
        private static IfcStructuralPointConnection CreateNode(IfcStore model, IfcRelAssignsToGroup relAssigns, string name, double Xd, double Yd, double Zd)
        {
            // Create the node
            IfcStructuralPointConnection node = model.Instances.New<IfcStructuralPointConnection>();
            node.Name = name;
            IfcProductDefinitionShape shape = model.Instances.New<IfcProductDefinitionShape>();
            IfcTopologyRepresentation shapeRepresentation = model.Instances.New<IfcTopologyRepresentation>();
            // The first geometric representation context in the file is used, and the code assumes
            // one exists.
            IfcGeometricRepresentationContext geometry = model.Instances.FirstOrDefault<IfcGeometricRepresentationContext>();
            IfcVertexPoint pointFinal = model.Instances.New<IfcVertexPoint>();
            IfcCartesianPoint pointGeometry = model.Instances.New<IfcCartesianPoint>();
            pointGeometry.SetXYZ(Xd, Yd, Zd);
            pointFinal.VertexGeometry = pointGeometry;
            shapeRepresentation.ContextOfItems = geometry;
            shapeRepresentation.RepresentationType = "Vertex";
            shapeRepresentation.Items.Add(pointFinal);
            shape.Representations.Add(shapeRepresentation);
            node.Representation = shape;
            relAssigns.RelatedObjects.Add(node);
            return node;
        }

        /// <summary>
        /// This builds a planar face member whose boundary loop runs through the shared node
        /// vertices in the given order. It links each node through a connection relation, assigns
        /// the material and sets the member type.
        /// </summary>
        private static IfcStructuralSurfaceMember CreateShell(IfcStore model, IfcRelAssignsToGroup relAssigns, string name, Vector3d Zdir, Vector3d Xdir, Point3d centroid, List<IfcStructuralPointConnection> pointsConnectIfc, IfcMaterial material, double thickness, string type)
        {
            IfcStructuralSurfaceMember shell = model.Instances.New<IfcStructuralSurfaceMember>();
            shell.Name = name;
            shell.Thickness = thickness;
            IfcProductDefinitionShape ShellShape = model.Instances.New<IfcProductDefinitionShape>();
            IfcTopologyRepresentation ShellShapeRepre = model.Instances.New<IfcTopologyRepresentation>();
            IfcGeometricRepresentationContext ShellGeom = model.Instances.FirstOrDefault<IfcGeometricRepresentationContext>();
            IfcFaceSurface Shellface = model.Instances.New<IfcFaceSurface>();

            // Geometry
            ShellShapeRepre.ContextOfItems = ShellGeom; 
            ShellShapeRepre.RepresentationType = "Face";
            ShellShapeRepre.Items.Add(Shellface);
            ShellShape.Representations.Add(ShellShapeRepre);
            shell.Representation = ShellShape;

            // Local coordinate system indicates the orientation of the element
            IfcPlane shellPlane = model.Instances.New<IfcPlane>();
            IfcAxis2Placement3D AxisPlacement = model.Instances.New<IfcAxis2Placement3D>();
            IfcDirection localz = model.Instances.New<IfcDirection>();
            // The axis components are rounded to 3 decimals before they are written to the file.
            localz.SetXYZ(Math.Round(Zdir.X, 3), Math.Round(Zdir.Y, 3), Math.Round(Zdir.Z, 3));
            IfcDirection localx = model.Instances.New<IfcDirection>();
            localx.SetXYZ(Math.Round(Xdir.X, 3), Math.Round(Xdir.Y, 3), Math.Round(Xdir.Z, 3));
            IfcCartesianPoint AxisLocation = model.Instances.New<IfcCartesianPoint>();
            // The plane is placed at the surface centroid, with Z along the face normal and X
            // along the face plane's X axis.
            AxisLocation.SetXYZ(Math.Round(centroid.X, 3), Math.Round(centroid.Y, 3), Math.Round(centroid.Z, 3)); 
            AxisPlacement.Axis = localz;
            AxisPlacement.RefDirection = localx;
            AxisPlacement.Location = AxisLocation;
            shellPlane.Position = AxisPlacement;
            

            // Settings
            IfcFaceBound shellBound = model.Instances.New<IfcFaceBound>();
            Shellface.Bounds.Add(shellBound);
            Shellface.FaceSurface = shellPlane;
            Shellface.SameSense = true;

            // Connecting edges with nodes
            List<IfcVertex> pointsConnectVertices = new List<IfcVertex>();

            foreach (IfcStructuralPointConnection pointConnected in pointsConnectIfc)
            {
                IfcRepresentation pc = pointConnected.Representation.Representations[0];
                // The node's own vertex is reused, so adjacent shells share the same vertex
                // instances at common corners.
                pointsConnectVertices.Add(pc.Items[0] as IfcVertexPoint); // Vertices  and IfcVertexPoint inherits from vertices
                // Relation between structural model (point connections) and members
                IfcRelConnectsStructuralMember relbeamnode = model.Instances.New<IfcRelConnectsStructuralMember>();
                relbeamnode.RelatingStructuralMember = shell;
                relbeamnode.RelatedStructuralConnection = pointConnected; // Its important to have the connection beetwen the local structure
            }
            
            // Shells are a group of closed edges as points already exist they make an entire loop
            IfcEdgeLoop shellLoop = model.Instances.New<IfcEdgeLoop>();

            // For the number of points - 1 Connect them 
            for (int i = 0; i < pointsConnectVertices.Count - 1; i++)
            {
                IfcEdge newedge = model.Instances.New<IfcEdge>();
                newedge.EdgeStart = pointsConnectVertices[i];
                newedge.EdgeEnd = pointsConnectVertices[i + 1];
                IfcOrientedEdge neworiented = model.Instances.New<IfcOrientedEdge>();
                neworiented.EdgeElement = newedge;
                neworiented.Orientation = true;
                shellLoop.EdgeList.Add(neworiented);
            }
            // But the last point need to be connected to the first one
            IfcEdge edgeLast = model.Instances.New<IfcEdge>();
            // An empty vertex list makes Last() throw, so every shell needs at least one matched
            // node.
            edgeLast.EdgeStart = pointsConnectVertices.Last();
            edgeLast.EdgeEnd = pointsConnectVertices[0];
            IfcOrientedEdge orientedLast = model.Instances.New<IfcOrientedEdge>();
            orientedLast.EdgeElement = edgeLast;
            orientedLast.Orientation = true;
            shellLoop.EdgeList.Add(orientedLast);

            // The last loop matches the shell group
            shellBound.Bound = shellLoop;
            shellBound.Orientation = true;

            IfcRelAssociatesMaterial materialRel = model.Instances.New<IfcRelAssociatesMaterial>();
            materialRel.Name = "shell_" + name;
            materialRel.RelatingMaterial = material;
            materialRel.RelatedObjects.Add(shell);  // Create the conection of the material

            // If the type matches none of the branches, the enum's default value stays. The input
            // is checked earlier against the same three strings.
            IfcStructuralSurfaceMemberTypeEnum elementtype = new IfcStructuralSurfaceMemberTypeEnum();
            if (type == "BENDING_ELEMENT")
            {
                elementtype = IfcStructuralSurfaceMemberTypeEnum.BENDING_ELEMENT;
            }
            else if (type == "MEMBRANE_ELEMENT")
            {
                elementtype = IfcStructuralSurfaceMemberTypeEnum.MEMBRANE_ELEMENT;
            }
            else if (type == "SHELL")
            {
                elementtype = IfcStructuralSurfaceMemberTypeEnum.SHELL;
            }
            
            

            shell.PredefinedType = elementtype;

            relAssigns.RelatedObjects.Add(shell);  // Create the conection from the file to the shell

            return shell;

        }

        /// <summary>
        /// This icon is shown on the component in the Grasshopper canvas.
        /// </summary>
        protected override Bitmap Icon
        {
            get
            {
                return Resources.shells;
            }
        }

        public override Guid ComponentGuid
        {
            // This fixed identifier ties saved Grasshopper definitions to this component, so it
            // must not change.
            get { return new Guid("4A2020F1-8003-419C-AE78-D0F48D427F33"); }
        }
    }
}
