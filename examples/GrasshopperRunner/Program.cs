/*
 * Chains components through one slot holding the latest model. Whenever a component outputs an
 * IfcBIM or IfcSA, that value replaces the slot, and a later Generic Data input written "@"
 * receives it, so line order decides what each component works on. Component types are gathered
 * from the assemblies of OpenModel, Frames and OSAMtoIFC_SA and keyed by the Name each reports.
 * Main returns 2 for missing arguments, 1 when any line names an unknown component or input or any
 * component reports an error, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Friends;
using Grasshopper.Kernel;
using IfcBIMmodel;
using Models;
using Rhino;
using Rhino.Geometry;
using Structure;

namespace GrasshopperRunner
{
    /// <summary>
    /// Plays Grasshopper's part: reads a definition (one component a line, "Name: Input=value;
    /// Input=value"), creates each component, fills its inputs, solves it and prints its outputs
    /// and runtime messages. The files beside the definition are copied to the output folder and
    /// the components run there, so relative paths are relative to the definition.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: GrasshopperRunner.exe DEFINITION OUTPUT_FOLDER");
                return 2;
            }

            // Work on copies of the definition's files in the output folder
            string definition = Path.GetFullPath(args[0]);
            // Files with the same names already in the output folder are overwritten; only the
            // definition's own folder is copied, not its subfolders.
            string output = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(output);
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(definition)))
            {
                File.Copy(file, Path.Combine(output, Path.GetFileName(file)), true);
            }
            // Relative paths given to components now resolve against the copies, so the
            // definition's folder is not written to.
            Environment.CurrentDirectory = output;

            // The components of the three plug-in parts, by their registered names
            var componentTypes = new[] { typeof(OpenModel), typeof(Frames), typeof(OSAMtoIFC_SA) }
                .SelectMany(t => t.Assembly.GetTypes())
                .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract)
                .ToDictionary(t => ((GH_Component)Activator.CreateInstance(t)).Name);

            // Null until a component outputs a model, so an "@" before then passes null.
            object model = null;
            bool failed = false;
            // Lines are trimmed first, so indented "#" lines are skipped as comments too.
            foreach (var line in File.ReadAllLines(definition).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                int colon = line.IndexOf(':');
                // A line without a colon runs the component with no inputs; otherwise the part
                // before the colon is the name, as in "Name: A=1; B=@".
                string name = colon < 0 ? line : line.Substring(0, colon).Trim();
                Console.WriteLine($"== {name}");
                // The lookup is exact and case-sensitive; an unknown name is reported and the run
                // goes on with the next line.
                if (!componentTypes.TryGetValue(name, out Type type))
                {
                    Console.WriteLine($"  Error: no component is named {name}");
                    failed = true;
                    continue;
                }

                // Inputs by name
                var component = (GH_Component)Activator.CreateInstance(type);
                // Empty entries are dropped, so a trailing ";" adds no input.
                var inputs = colon < 0 ? new string[0] : line.Substring(colon + 1).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var input in inputs)
                {
                    int equals = input.IndexOf('=');
                    // An entry with no "=" gives an empty input name, which matches no input and
                    // is reported as missing.
                    string inputName = input.Substring(0, Math.Max(equals, 0)).Trim();
                    var param = component.Params.Input.FirstOrDefault(p => p.Name == inputName);
                    if (param == null)
                    {
                        Console.WriteLine($"  Error: {name} has no input named '{inputName}'");
                        failed = true;
                        continue;
                    }
                    string text = input.Substring(equals + 1).Trim();
                    // Item inputs take the whole text; list inputs split on "|", so "1|2|3" gives
                    // three values.
                    var values = param.Access == GH_ParamAccess.item ? new[] { text } : text.Split('|');
                    foreach (var value in values)
                    {
                        // Each value is appended under path {0} at the next index, so list values
                        // keep their written order.
                        param.AddVolatileData(new Grasshopper.Kernel.Data.GH_Path(0), param.VolatileDataCount, Parse(param.TypeName, value.Trim(), model));
                    }
                }

                // Solve, then print the outputs and messages
                component.ComputeData();
                foreach (var param in component.Params.Output)
                {
                    var data = param.VolatileData;
                    // Only the first item of each output is tested; if several outputs hold a
                    // model, the last one tested wins.
                    if (data.Count > 0 && (data[0] is IfcBIM || data[0] is IfcSA))
                    {
                        model = data[0];
                    }
                    // Breps are summed up by count; other items print through Show, joined with "
                    // | ".
                    string shown = param.TypeName == "Brep" ? $"{data.Count} Breps" : string.Join(" | ", data.Select(Show));
                    Console.WriteLine($"  {param.Name}: {shown}");
                }
                foreach (var level in new[] { GH_RuntimeMessageLevel.Remark, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Error })
                {
                    foreach (var message in component.RuntimeMessages(level))
                    {
                        Console.WriteLine($"  {level}: {message}");
                        // Only error-level messages mark the run as failed; remarks and warnings
                        // are printed only.
                        failed |= level == GH_RuntimeMessageLevel.Error;
                    }
                }
            }
            return failed ? 1 : 0;
        }

        // A value from the definition, read by the kind of the input it goes to
        private static object Parse(string kind, string text, object model)
        {
            switch (kind)
            {
                case "Number":
                    // Invariant culture, so decimals use "." whatever the machine's locale.
                    return double.Parse(text, CultureInfo.InvariantCulture);
                case "Integer":
                    return int.Parse(text, CultureInfo.InvariantCulture);
                case "Point":
                    // A point input uses the first point written; any others are ignored.
                    return Points(text)[0];
                case "Line":
                    var ends = Points(text);
                    return new Line(ends[0], ends[1]);
                case "Brep":
                    var c = Points(text);
                    double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                    // Three corners give a triangle, and any other count uses the first four; this
                    // also needs an active Rhino document.
                    return c.Count == 3 ? Brep.CreateFromCornerPoints(c[0], c[1], c[2], tolerance) : Brep.CreateFromCornerPoints(c[0], c[1], c[2], c[3], tolerance);
                case "Generic Data":
                    // "@" passes the model from the last component that output one.
                    return text == "@" ? model : text;
                default:
                    return text;
            }
        }

        // Points written "x,y,z", separated by spaces
        private static List<Point3d> Points(string text)
        {
            // Space-separated triples such as "0,0,0 1,0,0" give two points; each needs three
            // numbers, and any beyond three are ignored.
            return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray())
                .Select(v => new Point3d(v[0], v[1], v[2]))
                .ToList();
        }

        private static string Show(object value)
        {
            switch (value)
            {
                case IfcBIM bim:
                    // Models print as full paths, resolved against the output folder set as the
                    // current directory.
                    return Path.GetFullPath(bim.Path);
                case IfcSA sa:
                    return Path.GetFullPath(sa.Path);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
