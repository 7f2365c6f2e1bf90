// Stand-in for RhinoCommon (the SDK of Rhino, the CAD host, which cannot run here): just the types
// and members that the components call. Points, vectors, lines, planes, arcs and planar polygon
// Breps are computed for real; pipes, cones and text surfaces only feed the preview and are plain
// placeholder Breps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rhino.DocObjects;

namespace Rhino
{
    public class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
    }
}

namespace Rhino.DocObjects
{
    public enum TextHorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public class Font
    {
        public enum FontWeight
        {
            Normal,
            Bold
        }

        public enum FontStyle
        {
            Upright,
            Italic
        }

        /// <summary>
        /// This stub ignores every argument and keeps no family name, weight, style or decoration,
        /// unlike RhinoCommon's Font, which stores them.
        /// </summary>
        public Font(string familyName, FontWeight weight, FontStyle style, bool underlined, bool strikethrough)
        {
        }
    }

    public class DimensionStyle
    {
        public Font Font { get; set; }
        public double TextHeight { get; set; }
        public TextHorizontalAlignment TextHorizontalAlignment { get; set; }
    }
}

namespace Rhino.Geometry
{
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);

        public bool Reverse()
        {
            this = -this;
            return true;
        }

        public bool Unitize()
        {
            double length = Length;
            if (length == 0)
            {
                return false;
            }
            this = this * (1 / length);
            return true;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.X * t, v.Y * t, v.Z * t);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);

        internal Vector3d Unit()
        {
            var unit = this;
            unit.Unitize();
            return unit;
        }
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double DistanceTo(Point3d other) => (this - other).Length;

        /// <summary>
        /// Keeps, in order, each point that lies farther than the tolerance from every point kept
        /// before it.
        /// </summary>
        public static Point3d[] CullDuplicates(IEnumerable<Point3d> points, double tolerance)
        {
            var kept = new List<Point3d>();
            foreach (var point in points)
            {
                if (!kept.Any(k => k.DistanceTo(point) <= tolerance))
                {
                    kept.Add(point);
                }
            }
            return kept.ToArray();
        }

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to)
        {
            From = from;
            To = to;
        }

        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public double Length => From.DistanceTo(To);
        public Point3d PointAt(double t) => From + (To - From) * t;
        public Point3d PointAtLength(double distance) => Length == 0 ? From : From + (To - From) * (distance / Length);
        public override string ToString() => $"{From} {To}";
    }

    public struct Interval
    {
        public Interval(double t0, double t1)
        {
            T0 = t0;
            T1 = t1;
        }

        public double T0 { get; }
        public double T1 { get; }
    }

    public struct Plane
    {
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            XAxis = xDirection.Unit();
            ZAxis = Vector3d.CrossProduct(XAxis, yDirection).Unit();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            var z = normal.Unit();
            var helper = Math.Abs(z.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis;
            this = new Plane(origin, Vector3d.CrossProduct(helper, z), Vector3d.CrossProduct(z, Vector3d.CrossProduct(helper, z)));
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
    }

    public struct Arc
    {
        public Arc(Plane plane, double radius, double angleRadians)
        {
            Plane = plane;
            Radius = radius;
            Angle = angleRadians;
        }

        public Plane Plane { get; }
        public double Radius { get; }
        public double Angle { get; }
        public Point3d StartPoint => PointAt(0);
        public Point3d EndPoint => PointAt(Angle);
        internal Point3d PointAt(double angle) => Plane.Origin + Plane.XAxis * (Radius * Math.Cos(angle)) + Plane.YAxis * (Radius * Math.Sin(angle));
        internal Vector3d TangentAt(double angle) => Plane.XAxis * -Math.Sin(angle) + Plane.YAxis * Math.Cos(angle);
    }

    public struct Cone
    {
        /// <summary>
        /// The plane argument is ignored in this stub, whereas RhinoCommon's Cone keeps it as the
        /// cone's position and orientation.
        /// </summary>
        public Cone(Plane plane, double height, double radius)
        {
            Height = height;
            Radius = radius;
        }

        public double Height { get; }
        public double Radius { get; }
        public bool IsValid => Height != 0 && Radius > 0;
    }

    public enum PipeCapMode
    {
        None,
        Flat,
        Round
    }

    public abstract class Curve
    {
        public abstract Point3d PointAtEnd { get; }
        public virtual Interval Domain => new Interval(0, 1);
        /// <summary>
        /// Validity here means only a positive length, whereas RhinoCommon's IsValid checks the
        /// curve's whole definition.
        /// </summary>
        public bool IsValid => GetLength() > 0;
        public abstract double GetLength();
        public abstract Vector3d TangentAt(double t);
    }

    public class LineCurve : Curve
    {
        private readonly Line line;

        public LineCurve(Point3d from, Point3d to)
        {
            line = new Line(from, to);
        }

        public override Point3d PointAtEnd => line.To;
        public override double GetLength() => line.Length;
        public override Vector3d TangentAt(double t) => (line.To - line.From).Unit();
    }

    public class PolylineCurve : Curve
    {
        private readonly List<Point3d> points;

        public PolylineCurve(IEnumerable<Point3d> points)
        {
            this.points = points.ToList();
        }

        public override Point3d PointAtEnd => points.Last();
        public override double GetLength() => points.Skip(1).Select((p, i) => p.DistanceTo(points[i])).Sum();
        /// <summary>
        /// The parameter is ignored, so the tangent is always that of the first segment, whereas
        /// RhinoCommon evaluates the tangent at t.
        /// </summary>
        public override Vector3d TangentAt(double t) => (points[1] - points[0]).Unit();
    }

    public class ArcCurve : Curve
    {
        private readonly Arc arc;

        public ArcCurve(Arc arc)
        {
            this.arc = arc;
        }

        public override Interval Domain => new Interval(0, arc.Angle);
        public override Point3d PointAtEnd => arc.EndPoint;
        public override double GetLength() => arc.Radius * arc.Angle;
        public override Vector3d TangentAt(double t) => arc.TangentAt(t);
    }

    public class BrepEdge : LineCurve
    {
        internal BrepEdge(Point3d from, Point3d to) : base(from, to)
        {
        }
    }

    /// <summary>
    /// The face of a planar polygon Brep, bounded by the Brep's edges in order.
    /// </summary>
    public class BrepFace
    {
        private readonly Brep brep;

        internal BrepFace(Brep brep)
        {
            this.brep = brep;
        }

        public int[] AdjacentEdges() => Enumerable.Range(0, brep.Edges.Count).ToArray();

        public bool IsPlanar(double tolerance)
        {
            var plane = FitPlane();
            return plane.ZAxis.Length > 0 && brep.Corners.All(c => Math.Abs(Dot(c - plane.Origin, plane.ZAxis)) <= tolerance);
        }

        public bool TryGetPlane(out Plane plane)
        {
            plane = FitPlane();
            return IsPlanar(RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
        }

        // Origin at the first corner, X along the first edge, Z the polygon's normal (Newell)
        private Plane FitPlane()
        {
            var corners = brep.Corners;
            var normal = new Vector3d(0, 0, 0);
            for (int i = 0; i < corners.Count; i++)
            {
                normal = normal + Vector3d.CrossProduct(corners[i] - new Point3d(), corners[(i + 1) % corners.Count] - new Point3d());
            }
            return new Plane(corners[0], corners[1] - corners[0], Vector3d.CrossProduct(normal, corners[1] - corners[0]));
        }

        internal static double Dot(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    }

    /// <summary>
    /// A planar polygon with one face and an edge from each corner to the next, or a placeholder
    /// with no faces.
    /// </summary>
    public class Brep
    {
        internal Brep(IEnumerable<Point3d> corners)
        {
            Corners = corners.ToList();
            for (int i = 0; i < Corners.Count; i++)
            {
                Edges.Add(new BrepEdge(Corners[i], Corners[(i + 1) % Corners.Count]));
            }
            if (Corners.Count > 0)
            {
                Faces.Add(new BrepFace(this));
            }
        }

        internal List<Point3d> Corners { get; }
        public List<BrepFace> Faces { get; } = new List<BrepFace>();
        public List<BrepEdge> Edges { get; } = new List<BrepEdge>();

        /// <summary>
        /// The tolerance is ignored, and the result is a polygon Brep with the given corners rather
        /// than RhinoCommon's surface Brep.
        /// </summary>
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance) => new Brep(new[] { corner1, corner2, corner3 });
        public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance) => new Brep(new[] { corner1, corner2, corner3, corner4 });
        /// <summary>
        /// All arguments are ignored, and the stub returns one placeholder Brep with no faces or
        /// edges, whereas RhinoCommon sweeps a pipe around the rail.
        /// </summary>
        public static Brep[] CreatePipe(Curve rail, double radius, bool localBlending, PipeCapMode cap, bool fitRail, double absoluteTolerance, double angleToleranceRadians) => new[] { new Brep(new Point3d[0]) };
        /// <summary>
        /// Both arguments are ignored, and the result is a placeholder with no faces instead of a
        /// cone surface.
        /// </summary>
        public static Brep CreateFromCone(Cone cone, bool capBottom) => new Brep(new Point3d[0]);
        public override string ToString() => Faces.Count == 0 ? "Brep" : "Brep " + string.Join(" ", Corners);
    }

    public class AreaMassProperties
    {
        public Point3d Centroid { get; private set; }

        /// <summary>
        /// The centroid of a planar polygon Brep, summed over a fan of triangles from its
        /// first corner.
        /// </summary>
        public static AreaMassProperties Compute(Brep brep)
        {
            var c = brep.Corners;
            // The stub reads Faces[0], so a placeholder Brep from CreatePipe, CreateFromCone or
            // CreateSurfaces, which has no face, throws here.
            brep.Faces[0].TryGetPlane(out Plane plane);
            var normal = plane.ZAxis;
            double area = 0;
            var sum = new Vector3d(0, 0, 0);
            for (int i = 1; i + 1 < c.Count; i++)
            {
                double a = BrepFace.Dot(Vector3d.CrossProduct(c[i] - c[0], c[i + 1] - c[0]), normal) / 2;
                var centroid = (c[0] - new Point3d()) + (c[i] - new Point3d()) + (c[i + 1] - new Point3d());
                sum = sum + centroid * (a / 3);
                area += a;
            }
            return new AreaMassProperties { Centroid = new Point3d() + sum * (1 / area) };
        }
    }

    public class TextEntity
    {
        /// <summary>
        /// Every argument is ignored, and the entity holds no text. CreateSurfaces then returns one
        /// faceless placeholder Brep instead of RhinoCommon's surfaces for the text.
        /// </summary>
        public static TextEntity Create(string text, Plane plane, DimensionStyle style, bool wrapped, double rectWidth, double rotationRadians) => new TextEntity();
        public Brep[] CreateSurfaces(DimensionStyle dimStyle, double smallCapsScale, double spacing) => new[] { new Brep(new Point3d[0]) };
    }
}
