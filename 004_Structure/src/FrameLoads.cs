/*
 * Adds linear frame loads to an IFC structural analysis model stored on disk, then draws them as
 * Rhino Breps. SolveInstance reads and checks the inputs, opens the model file, and looks up each
 * frame by the integer in its Name. It takes each frame's end points from its two connections and,
 * inside one transaction, either creates a load case and group through CreateLoadCaseGroup or
 * reuses an existing one. It calls CreateFrameLoad once per frame, commits, and saves over the
 * same file. Drawing runs only after the model is closed, from cached end points, and goes through
 * DrawFrameLoadVisuals, which hands moments to DrawFrameMomentVisuals.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Ifc4.GeometryResource;
using System.Drawing;
using Xbim.Ifc;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.StructuralAnalysisDomain;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.StructuralLoadResource;
using Structure.Properties;
using IfcBIMmodel;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.TopologyResource;
using Xbim.IO;

namespace Structure
{
    /// <summary>
    /// Holds no instance state: each solve reopens the file named by the incoming model, so the
    /// result depends only on the inputs and on what that file already contains.
    /// </summary>
    public class FrameLoads : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the FrameLoads class.
        /// </summary>
        public FrameLoads()
          : base("Frame Loads", "Frame Loads",
              "Assign frame loads to an IFC structural model",
              "MatchFEM", "07 MatchStructure")
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Registration order fixes the indices 0 to 9 read in SolveInstance; inserting or
            // reordering an input shifts every one of them.
            pManager.AddGenericParameter("IfcSA", "IfcSA", "Ifc Structural Analysis model", GH_ParamAccess.item);
            pManager.AddTextParameter("Load Case", "LC", "Name of the load case", GH_ParamAccess.item);
            pManager.AddTextParameter("Load Type", "LT", "Source type of the load (DEAD, DEAD+SW, LIVE, WIND, SNOW, PRESTRESSING, EARTHQUAKE)", GH_ParamAccess.item);
            pManager.AddTextParameter("Load Direction", "LD", "Direction of the frame loads (FX, FY, FZ, MX, MY, MZ)", GH_ParamAccess.item);
            // The five list inputs from here on are matched by index, one entry per frame load; a
            // frame ID repeated in the list simply receives one load per occurrence.
            pManager.AddIntegerParameter("FramesIDs", "Fid", "Frames IDs to apply frame loads", GH_ParamAccess.list);
            pManager.AddNumberParameter("x1", "x1", "Start coordinate of the load in relative length distance (0 to 1), 0 as default", GH_ParamAccess.list);
            pManager.AddNumberParameter("x2", "x2", "End coordinate of the load in relative length distance (0 to 1), 1 as default", GH_ParamAccess.list);
            pManager.AddNumberParameter("w1", "w1", "Start value of the load in kN/m or kN-m/m", GH_ParamAccess.list);
            pManager.AddNumberParameter("w2", "w2", "End value of the load in kN/m or kN-m/m", GH_ParamAccess.list);
            pManager.AddNumberParameter("Display Scale", "DS", "Display scale of the applied frame loads", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output 0 is a fresh model object pointing at the saved file; output 1 is one flat
            // list holding the geometry of every frame in input order.
            pManager.AddGenericParameter("IfcSA", "IfcSA", "Ifc Structural Analysis model", GH_ParamAccess.item);
            pManager.AddBrepParameter("Loads View", "LV", "View of the created frame loads", GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Returns before reading any input when the check on input 0 fails.
            if (!GHInputUtils.CheckSingleItemInput(this, 0, "IfcSA")) return;

            // DATA RETRIEVAL
            IfcSA ifcSAmodel = null;
            string loadName = null;
            string loadType = null, loadDir = null;
            List<int> frameIDs = new List<int>();
            List<double> X1 = new List<double>();
            List<double> X2 = new List<double>();
            List<double> W1 = new List<double>();
            List<double> W2 = new List<double>();
            double displayScale = 0;

            // A false return from GetData ends the solve silently, leaving both outputs unset.
            if (!DA.GetData(0, ref ifcSAmodel)) return;
            if (!DA.GetData(1, ref loadName)) return;
            if (!DA.GetData(2, ref loadType)) return;
            if (!DA.GetData(3, ref loadDir)) return;
            if (!DA.GetDataList(4, frameIDs)) return;
            if (!DA.GetDataList(5, X1)) return;
            if (!DA.GetDataList(6, X2)) return;
            if (!DA.GetDataList(7, W1)) return;
            if (!DA.GetDataList(8, W2)) return;
            if (!DA.GetData(9, ref displayScale)) return;

            // INPUT VALIDATIONS
            // Validate Load Type
            var validLoadTypes = new List<string> { "DEAD", "DEAD+SW", "LIVE", "WIND", "SNOW", "PRESTRESSING", "EARTHQUAKE" };
            // List.Contains compares exact, case-sensitive strings, so "dead" is rejected; the
            // accepted type only matters when a new load case is created.
            if (!validLoadTypes.Contains(loadType))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A load type is not a standard cases, please read input description");
                return;
            }

            // Validate Load Direction
            var validLoadDirs = new List<string> { "FX", "FY", "FZ", "MX", "MY", "MZ" };
            // The same exact match applies here; this string later picks both the force or moment
            // component written to the model and the drawing branch.
            if (!validLoadDirs.Contains(loadDir))
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "A load direction is not a standard cases, please read input description");
                return;
            }

            // Validate 1D Load Geometry and Logic
            if (frameIDs.Count == X1.Count && frameIDs.Count == X2.Count && frameIDs.Count == W1.Count && frameIDs.Count == W2.Count)
            {
                // Runs only once all five lists have equal length, and stops at the first bad
                // entry, so nothing is written unless every entry passes. For example, X1 = 0.2,
                // X2 = 0.8, W1 = -5, W2 = -10 passes, and W1 = 0 with W2 = 5 also passes, because
                // zero counts as neither sign.
                for (int i = 0; i < frameIDs.Count; i++)
                {
                    // Validate X1 and X2 range (0 to 1)
                    if (X1[i] < 0 || X1[i] > 1 || X2[i] < 0 || X2[i] > 1)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"X1 and X2 must be between 0 and 1 (Frame ID: {frameIDs[i]}).");
                        return;
                    }
                    // Validate X1 < X2
                    if (X1[i] >= X2[i])
                    {
                        // Equal positions are rejected as well, so every load covers a nonzero
                        // fraction of its frame.
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"X1 must be less than X2 (Frame ID: {frameIDs[i]}).");
                        return;
                    }
                    // Validate W1 and W2 have the same sign
                    if ((W1[i] < 0 && W2[i] > 0) || (W1[i] > 0 && W2[i] < 0))
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"W1 and W2 cannot have opposite signs (Frame ID: {frameIDs[i]}).");
                        return;
                    }
                }
            }
            else
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All list inputs must have the same number of items");
                return;
            }

            // The scale multiplies every arrow length, cone size and pipe radius, so it must be
            // positive for the drawing to have size.
            if (displayScale <= 0)
            {
                this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Display scale must be greater than 0");
                return;
            }

            // EXECUTION
            string filePath = ifcSAmodel.Path;
            // The same path and credentials are used to reopen the file, to save over it, and to
            // build the output model.
            var credentials = ifcSAmodel.Credentials;

            // Getting frame start and end points
            var frameStarts = new List<Point3d>();
            // Both lists share their index with frameIDs; they are filled while the model is open
            // and read after it has been disposed.
            var frameEnds = new List<Point3d>();

            // The model is read, edited and saved inside this using block, so the store is
            // disposed only after SaveAs.
            using (var model = IfcStore.Open(filePath, credentials))
            {
                // Check if all specified frames exist
                var frameDict = model.Instances.OfType<IfcStructuralCurveMember>().ToDictionary(f => int.Parse(f.Name), f => f);
                // Keys come from int.Parse on each curve member's Name, so a non-numeric name
                // throws a FormatException, and two members with the same number make ToDictionary
                // throw. Except returns the distinct requested IDs that have no key; any such ID
                // stops the solve before the model is changed.
                var missingFrames = frameIDs.Except(frameDict.Keys).ToList();
                if (missingFrames.Any())
                {
                    this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The following frame IDs were not found: " + string.Join(", ", missingFrames));
                    return;
                }

                // Kept parallel to frameIDs so that each relative position can be turned into an
                // absolute distance.
                List<double> frameLengths = new List<double>();

                // Retrieve start and end points for each valid frame
                foreach (var fid in frameIDs)
                {
                    var frame = frameDict[fid];
                    // The first relation in the collection is taken as the frame's start and the
                    // second as its end, in the order the collection returns them.
                    var connections = frame.ConnectedBy.ToList();
                    if (connections.Count != 2)
                    {
                        this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Frame {fid} does not have exactly 2 connections.");
                        return;
                    }
                    
                    // Expects the connection's first representation item to be an IfcVertexPoint
                    // whose geometry is an IfcCartesianPoint; otherwise the as-casts give null and
                    // the next member access throws.
                    var startConnection = (connections[0].RelatedStructuralConnection.Representation.Representations[0].Items[0] as IfcVertexPoint).VertexGeometry as IfcCartesianPoint;
                    var startPt = new Point3d(startConnection.X, startConnection.Y, startConnection.Z);
                    frameStarts.Add(startPt);

                    var endConnection = (connections[1].RelatedStructuralConnection.Representation.Representations[0].Items[0] as IfcVertexPoint).VertexGeometry as IfcCartesianPoint;
                    var endPt = new Point3d(endConnection.X, endConnection.Y, endConnection.Z);
                    frameEnds.Add(endPt);
                    
                    // For example, end nodes at (0,0,0) and (6,0,0) give a length of 6.
                    frameLengths.Add(startPt.DistanceTo(endPt));
                }

                // Every new entity is created inside this one transaction, which is committed
                // before the file is saved.
                using (var txn = model.BeginTransaction("Creating content"))
                {
                    // Matches the case name exactly and uses the first match, so running again
                    // with the same name adds loads to the existing case.
                    var LCase = model.Instances.FirstOrDefault<IfcStructuralLoadCase>(lc => lc.Name == loadName);
                    IfcRelAssignsToGroup LGroup;
                    if (LCase == null)
                    {
                        // The returned relation has the new load group as its RelatingGroup, and
                        // each new action is appended to it.
                        LGroup = CreateLoadCaseGroup(model, loadName, loadType);
                    }
                    else
                    {
                        // Follows the case's first grouping relation to its first related object,
                        // the load group, and then finds the first relation whose RelatingGroup is
                        // that group. When the case is reused, the Load Type input has no effect.
                        var loadGroups = LCase.IsGroupedBy.ToList();
                        var loadGroup = loadGroups[0].RelatedObjects.First() as IfcObjectDefinition;
                        LGroup = model.Instances.FirstOrDefault<IfcRelAssignsToGroup>(rel => rel.RelatingGroup == loadGroup);
                    }

                    for (int i = 0; i < frameIDs.Count; i++)
                    {
                        // Convert relative positions to distances along the frame length.
                        double X_1 = Math.Round(X1[i] * frameLengths[i], 2);
                        double X_2 = Math.Round(X2[i] * frameLengths[i], 2);

                        // Load values pass through unchanged; only the positions are converted.
                        CreateFrameLoad(model, frameIDs[i], LGroup, loadDir, X_1, X_2, W1[i], W2[i]);
                    }

                    // Committing before SaveAs is what makes the new actions part of the saved
                    // file.
                    txn.Commit();
                }
                // Overwrites the input file in place, and the output model below refers to that
                // same path.
                model.SaveAs(filePath, StorageType.Ifc);

                var outputIfcSAmodel = new IfcSA(filePath, credentials);
                DA.SetData(0, outputIfcSAmodel);
            }

            // Drawing loads on each frame
            var loadVisuals = new List<Brep>();
            // Uses the end points cached before the model closed, with the original relative
            // positions rather than the rounded distances.
            for (int i = 0; i < frameIDs.Count; i++)
            {
                var currentLoadVisuals = DrawFrameLoadVisuals(
                    frameStarts[i],
                    frameEnds[i],
                    X1[i],
                    X2[i],
                    W1[i],
                    W2[i],
                    loadDir,
                    displayScale
                );
                loadVisuals.AddRange(currentLoadVisuals);
            }

            DA.SetDataList(1, loadVisuals);
        }

        /// <summary>
        /// Creates visual representation for frame loads (forces and moments)
        /// </summary>
        private static List<Brep> DrawFrameLoadVisuals(Point3d frameStart, Point3d frameEnd, double relStart, double relEnd, double valStart, double valEnd, string loadDir, double scale)
        {
            // Branch logic depending on Force (FX, FY, FZ) or Moment (MX, MY, MZ)
            switch (loadDir)
            {
                // The three force directions share one drawing path and differ only in the world
                // axis chosen below.
                case "FX":
                case "FY":
                case "FZ":
                    var forceVisuals = new List<Brep>();
                    // The larger end magnitude becomes the reference, so the longest arrow is
                    // exactly `scale` long; when both ends are zero, an empty list is returned.
                    double maxForce = Math.Max(Math.Abs(valStart), Math.Abs(valEnd));
                    if (maxForce < 1e-9) return forceVisuals;

                    // Only FX, FY or FZ reach this point, so the inner switch always replaces
                    // Unset.
                    Vector3d force = Vector3d.Unset;
                    switch (loadDir)
                    {
                        case "FX": force = Vector3d.XAxis; break;
                        case "FY": force = Vector3d.YAxis; break;
                        case "FZ": force = Vector3d.ZAxis; break;
                    }
                    // Arrow tails extend along this vector from the frame, so it is reversed for positive loads
                    if (valStart > 0 || valEnd > 0) force.Reverse();

                    // The loaded stretch runs between the two relative positions along the
                    // straight frame; for example, a frame of length 6 with 0.25 and 0.75 gives a
                    // stretch of length 3.
                    Vector3d frameVec = frameEnd - frameStart;
                    Point3d loadStart = frameStart + frameVec * relStart;
                    Point3d loadEnd = frameStart + frameVec * relEnd;
                    double loadLength = loadStart.DistanceTo(loadEnd);

                    // Determine number of arrows based on span
                    int numArrows;
                    // Stretches shorter than 1 get two arrows; longer ones get the length rounded
                    // up, for example 3.0 gives 3 and 3.2 gives 4.
                    if (loadLength < 1) {
                        numArrows = 2;
                    } else {
                        numArrows = (int)Math.Ceiling(loadLength);  // more dense arrows for longer spans
                    }
                    // Keeps at least two stations, so the division by numArrows - 1 below is never
                    // by zero.
                    if (numArrows < 2) numArrows = 2;

                    List<Point3d> arrowheads = new List<Point3d>();

                    for (int i = 0; i < numArrows; i++)
                    {
                        // Stations are evenly spaced with t running from 0 to 1, and the value is
                        // interpolated linearly. For example, with 4 arrows, W1 = -5 and W2 = -10,
                        // the station at t = 1/3 has -6.67, so its arrow is 0.667 × scale long.
                        double t = numArrows == 1 ? 0.5 : (double)i / (numArrows - 1);
                        Point3d pt = loadStart + (loadEnd - loadStart) * t;
                        double currentVal = valStart + t * (valEnd - valStart);
                        double arrowLen = (Math.Abs(currentVal) / maxForce) * scale;
                        
                        Vector3d arrowVec = force * arrowLen;
                        // This far end of the arrow is off the frame; the Cone below puts its apex
                        // on the frame at pt, because a Rhino cone's apex is its plane origin.
                        Point3d arrowhead = pt + arrowVec;
                        arrowheads.Add(arrowhead);

                        // Draw individual elements for this arrow
                        bool isFirst = i == 0;
                        bool isLast = i == numArrows - 1;

                        // A zero end value gives an arrow length of zero, so the line is under the
                        // 1e-6 limit and nothing is drawn there, but its point still joins the
                        // envelope and pulls it down to the frame.
                        if ((isFirst && Math.Abs(valStart) < 1e-9) || (isLast && Math.Abs(valEnd) < 1e-9))
                        {
                            // Vanishes at end: draw only tail line
                            LineCurve line = new LineCurve(pt, arrowhead);
                            if (line.IsValid && line.GetLength() > 1e-6)
                                forceVisuals.AddRange(Brep.CreatePipe(line, 0.01 * scale, true, PipeCapMode.Flat, true, 0.01, 0.01));
                        }
                        else
                        {
                            // Normal: draw line + cone
                            double coneLen = 0.3 * scale;
                            double coneRadius = 0.1 * scale;
                            // Short arrows cap the cone at the arrow length, which leaves a tail
                            // of zero length that the length check then skips.
                            if (coneLen > arrowLen && arrowLen > 0) coneLen = arrowLen;

                            Plane plane = new Plane(pt, force);
                            Cone cone = new Cone(plane, coneLen, coneRadius);
                            if (cone.IsValid)
                            {
                                forceVisuals.Add(Brep.CreateFromCone(cone, true));
                            }
                            // The tail starts at the cone's base, so the pipe and the cone do not
                            // overlap.
                            LineCurve tail = new LineCurve(pt + force * coneLen, arrowhead);
                            if (tail.IsValid && tail.GetLength() > 1e-6)
                                forceVisuals.AddRange(Brep.CreatePipe(tail, 0.01 * scale, true, PipeCapMode.Flat, true, 0.01, 0.01));
                        }
                    }

                    // Add the top envelope line if it has more than one arrow
                    if (arrowheads.Count > 1)
                    {
                        // The polyline through the far ends traces the load diagram; there are
                        // always at least two stations, so it is always built.
                        PolylineCurve envelope = new PolylineCurve(arrowheads);
                        if (envelope.IsValid)
                            forceVisuals.AddRange(Brep.CreatePipe(envelope, 0.01 * scale, true, PipeCapMode.Round, true, 0.01, 0.01));
                    }
                    return forceVisuals;

                // Moments are drawn as semicircular arcs around the world axis rather than as
                // arrows.
                case "MX":
                case "MY":
                case "MZ":
                    // Draw circular arcs for moments
                    return DrawFrameMomentVisuals(frameStart, frameEnd, relStart, relEnd, valStart, valEnd, loadDir, scale);

                // Unreachable with validated input; returns an empty list.
                default:
                    return new List<Brep>();
            }
        }

        /// <summary>
        /// Creates visual representation for frame moments (circular arcs with arrowheads)
        /// </summary>
        private static List<Brep> DrawFrameMomentVisuals(Point3d frameStart, Point3d frameEnd, double relStart, double relEnd, double valStart, double valEnd, string loadDir, double scale)
        {
            var momentVisuals = new List<Brep>();
            // The largest end magnitude maps to an arc radius of 0.8 × scale; when both ends are
            // zero, nothing is drawn.
            double maxMoment = Math.Max(Math.Abs(valStart), Math.Abs(valEnd));
            if (maxMoment < 1e-9) return momentVisuals;

            Vector3d momentAxis;
            switch (loadDir)
            {
                case "MX": momentAxis = Vector3d.XAxis; break;
                case "MY": momentAxis = Vector3d.YAxis; break;
                case "MZ": momentAxis = Vector3d.ZAxis; break;
                // Keeps momentAxis assigned on every path and returns nothing for an unknown
                // direction.
                default: return momentVisuals;
            }

            Vector3d frameVec = frameEnd - frameStart;
            Point3d loadStart = frameStart + frameVec * relStart;
            Point3d loadEnd = frameStart + frameVec * relEnd;
            double loadLength = loadStart.DistanceTo(loadEnd);

            // Determine number of arcs based on span
            int numArcs;
            // Uses the same station count as the force arrows: 2 below a length of 1, otherwise
            // the length rounded up.
            if (loadLength < 1) {
                numArcs = 2;
            } else {
                numArcs = (int)Math.Ceiling(loadLength);  // more dense arrows for longer spans
            }
            if (numArcs < 2) numArcs = 2;

            // Draw multiple arcs proportional to the moment value
            for (int i = 0; i < numArcs; i++)
            {
                double t = numArcs == 1 ? 0.5 : (double)i / (numArcs - 1);
                Point3d pt = loadStart + (loadEnd - loadStart) * t;
                double currentVal = valStart + t * (valEnd - valStart);
                
                // Stations with a zero value get no arc; for example, W1 = 0 leaves the first
                // station empty.
                if (Math.Abs(currentVal) < 1e-9) continue;

                double radius = (Math.Abs(currentVal) / maxMoment) * scale * 0.8;
                // The plane's normal is the moment axis, so each semicircle lies perpendicular to
                // that axis, centred on the frame point.
                Plane arcPlane = new Plane(pt, momentAxis);
                Arc arc = new Arc(arcPlane, radius, Math.PI);  // draw semicircular arc
                ArcCurve arcCurve = new ArcCurve(arc);

                // Draw arc with thin pipe
                if (arcCurve.IsValid)
                {
                    momentVisuals.AddRange(Brep.CreatePipe(arcCurve, 0.01 * scale, true, PipeCapMode.Flat, true, 0.01, 0.01));
                }

                // Arrowhead at the end of the arc
                Point3d endP = currentVal > 0 ? arc.EndPoint : arc.StartPoint;
                Vector3d tan = currentVal > 0 ? arcCurve.TangentAt(arcCurve.Domain.T1) : -arcCurve.TangentAt(arcCurve.Domain.T0);
                tan.Unitize();

                double coneLen = 0.2 * scale;
                double coneRadius = 0.08 * scale;
                // The cone's apex is its plane origin, so the tip lies coneLen ahead of the arc
                // end and the base sits back on the arc.
                Point3d basePt = endP + tan * coneLen;

                Plane conePlane = new Plane(basePt, -tan);
                Cone cone = new Cone(conePlane, coneLen, coneRadius);
                if (cone.IsValid)
                {
                    momentVisuals.Add(Brep.CreateFromCone(cone, true));
                }
            }
            return momentVisuals;
        }

        /// <summary>
        /// Creates a new load group and returns the dummy IfcRelAssignsToGroup instance that is used to group the load with its load case.
        /// </summary>
        private static IfcRelAssignsToGroup CreateLoadCaseGroup(IfcStore model, string LName, string LType)
        {
            // Create load case
            var LCase = model.Instances.New<IfcStructuralLoadCase>();
            // The case and its group share the given name, which is how SolveInstance finds the
            // case on later runs.
            LCase.Name = LName;
            LCase.PredefinedType = IfcLoadGroupTypeEnum.LOAD_CASE;

            // Create load group with look-ups
            var LGroup = model.Instances.New<IfcStructuralLoadGroup>();
            LGroup.Name = LName;
            LGroup.PredefinedType = IfcLoadGroupTypeEnum.LOAD_GROUP;

            // Separate ifs, of which exactly one matches a validated type. Each adds three
            // SelfWeightCoefficients, read by IFC as X, Y and Z factors; all are zero except for
            // DEAD+SW, whose Z factor is -1.
            if (LType == "DEAD")
            {
                LCase.ActionType = IfcActionTypeEnum.PERMANENT_G;
                LCase.ActionSource = IfcActionSourceTypeEnum.DEAD_LOAD_G;
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LGroup.ActionType = IfcActionTypeEnum.PERMANENT_G;
                LGroup.ActionSource = IfcActionSourceTypeEnum.DEAD_LOAD_G;
            }

            if (LType == "DEAD+SW")
            {
                LCase.ActionType = IfcActionTypeEnum.PERMANENT_G;
                LCase.ActionSource = IfcActionSourceTypeEnum.DEAD_LOAD_G;
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(-1));
                LGroup.ActionType = IfcActionTypeEnum.PERMANENT_G;
                LGroup.ActionSource = IfcActionSourceTypeEnum.DEAD_LOAD_G;
            }

            if (LType == "PRESTRESSING")
            {
                LCase.ActionType = IfcActionTypeEnum.PERMANENT_G;
                LCase.ActionSource = IfcActionSourceTypeEnum.PRESTRESSING_P;
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LGroup.ActionType = IfcActionTypeEnum.PERMANENT_G;
                LGroup.ActionSource = IfcActionSourceTypeEnum.PRESTRESSING_P;
            }

            if (LType == "LIVE")
            {
                LCase.ActionType = IfcActionTypeEnum.VARIABLE_Q;
                LCase.ActionSource = IfcActionSourceTypeEnum.LIVE_LOAD_Q;
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LGroup.ActionType = IfcActionTypeEnum.VARIABLE_Q;
                LGroup.ActionSource = IfcActionSourceTypeEnum.LIVE_LOAD_Q;
            }

            if (LType == "WIND")
            {
                LCase.ActionType = IfcActionTypeEnum.VARIABLE_Q;
                LCase.ActionSource = IfcActionSourceTypeEnum.WIND_W;
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LGroup.ActionType = IfcActionTypeEnum.VARIABLE_Q;
                LGroup.ActionSource = IfcActionSourceTypeEnum.WIND_W;
            }

            if (LType == "SNOW")
            {
                LCase.ActionType = IfcActionTypeEnum.VARIABLE_Q;
                LCase.ActionSource = IfcActionSourceTypeEnum.SNOW_S;
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LGroup.ActionType = IfcActionTypeEnum.VARIABLE_Q;
                LGroup.ActionSource = IfcActionSourceTypeEnum.SNOW_S;
            }

            if (LType == "EARTHQUAKE")
            {
                LCase.ActionType = IfcActionTypeEnum.EXTRAORDINARY_A;
                LCase.ActionSource = IfcActionSourceTypeEnum.EARTHQUAKE_E;
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LCase.SelfWeightCoefficients.Add(new IfcRatioMeasure(0));
                LGroup.ActionType = IfcActionTypeEnum.EXTRAORDINARY_A;
                LGroup.ActionSource = IfcActionSourceTypeEnum.EARTHQUAKE_E;
            }

            // Create an IfcRelAssignsToGroup relating the load group to the IfcStructuralLoadCase
            var aGroup = model.Instances.New<IfcRelAssignsToGroup>();
            // This relation places the load group under the load case, and SolveInstance follows
            // it back when the case is reused.
            aGroup.RelatingGroup = LCase;
            aGroup.RelatedObjects.Add(LGroup);

            // Create a dummy IfcRelAssignsToGroup to be used only with the IfcStructuralLoadGroup
            var dummyGroup = model.Instances.New<IfcRelAssignsToGroup>();
            // This relation starts with no related objects; CreateFrameLoad appends each new
            // action to it, and it is the relation that reuse finds again by its RelatingGroup.
            dummyGroup.RelatingGroup = LGroup;

            return dummyGroup;
        }

        /// <summary>
        /// Creates a new 1D load applied to the frame model.
        /// </summary>
        private static IfcStructuralLinearAction CreateFrameLoad(IfcStore model, int frameID, IfcRelAssignsToGroup LGroup, string LoadDir, double X1, double X2, double W1, double W2)
        {
            // Create load activity instance
            var newLoad = model.Instances.New<IfcStructuralLinearAction>();
            // Global coordinates match the world axes used when drawing, so FZ means world Z and
            // not the member's local axis.
            newLoad.GlobalOrLocal = IfcGlobalOrLocalEnum.GLOBAL_COORDS;
            newLoad.PredefinedType = IfcStructuralCurveActivityTypeEnum.LINEAR;
            newLoad.ProjectedOrTrue = IfcProjectedOrTrueLengthEnum.TRUE_LENGTH;

            // Create start load instance
            var StartLoad = model.Instances.New<IfcStructuralLoadLinearForce>();

            // Only the component named by the direction is set, and every other component is left
            // unset.
            if (LoadDir == "FX") StartLoad.LinearForceX = W1;
            else if (LoadDir == "FY") StartLoad.LinearForceY = W1;
            else if (LoadDir == "FZ") StartLoad.LinearForceZ = W1;
            else if (LoadDir == "MX") StartLoad.LinearMomentX = W1;
            else if (LoadDir == "MY") StartLoad.LinearMomentY = W1;
            else if (LoadDir == "MZ") StartLoad.LinearMomentZ = W1;

            // Create end load instance
            var EndLoad = model.Instances.New<IfcStructuralLoadLinearForce>();

            // The end values mirror the start values, so a linear load runs from W1 to W2.
            if (LoadDir == "FX") EndLoad.LinearForceX = W2;
            else if (LoadDir == "FY") EndLoad.LinearForceY = W2;
            else if (LoadDir == "FZ") EndLoad.LinearForceZ = W2;
            else if (LoadDir == "MX") EndLoad.LinearMomentX = W2;
            else if (LoadDir == "MY") EndLoad.LinearMomentY = W2;
            else if (LoadDir == "MZ") EndLoad.LinearMomentZ = W2;

            // Create load configuration instance
            var loadConfig = model.Instances.New<IfcStructuralLoadConfiguration>();
            // Values are added in start-then-end order, matching the two location entries below.
            loadConfig.Values.Add(StartLoad);
            loadConfig.Values.Add(EndLoad);

            // Assign steps positions along the 1D frame
            IfcLengthMeasure beginning = new IfcLengthMeasure(X1);
            IfcLengthMeasure end = new IfcLengthMeasure(X2);
            // Each location entry holds one absolute distance along the frame, already rounded in
            // SolveInstance.
            loadConfig.Locations.GetAt(0).Add(beginning);
            loadConfig.Locations.GetAt(1).Add(end);

            // Assign loading to activity instance
            newLoad.AppliedLoad = loadConfig;

            // Create connection instance from activity to frame
            var connection = model.Instances.New<IfcRelConnectsStructuralActivity>();
            connection.RelatedStructuralActivity = newLoad;

            // Find the corresponding 1D frame to relate with the activity
            var targetFrame = model.Instances.FirstOrDefault<IfcStructuralCurveMember>(d => d.Name == frameID.ToString());
            connection.RelatingElement = targetFrame;

            // Assign load to chosen load group
            LGroup.RelatedObjects.Add(newLoad);

            return newLoad;
        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.frameLoads;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("3E38023B-F860-4638-9BD7-32AF6B24A280"); }
        }
    }
}
