/*
 * Drives Grasshopper components without Grasshopper. Solve loads each argument into the input
 * parameter at the same index and runs ComputeData, and the extension methods read outputs and
 * runtime messages back. NewFolder gives the caller its own temporary directory. Data drops an IFC
 * file's header so that two files can be compared by content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

namespace Tests
{
    /// <summary>
    /// Plays Grasshopper's part for the component tests.
    /// </summary>
    internal static class Host
    {
        // Fills the inputs in order (a list input from a collection), then solves the component
        internal static T Solve<T>(T component, params object[] inputs) where T : GH_Component
        {
            for (int i = 0; i < inputs.Length; i++)
            {
                var param = component.Params.Input[i];
                param.ClearData();
                // A string is enumerable, so it is excluded and stays a single item. Any other
                // collection is spread into one item per element.
                var items = inputs[i] is IEnumerable list && !(inputs[i] is string) ? list.Cast<object>() : new[] { inputs[i] };
                foreach (var item in items)
                {
                    // All items go into branch {0}. Using the current count as the index appends
                    // them in order.
                    param.AddVolatileData(new GH_Path(0), param.VolatileDataCount, item);
                }
            }
            component.ComputeData();
            return component;
        }

        /// <summary>
        /// Returns the first output item, or null when the output is empty.
        /// </summary>
        internal static object Output(this GH_Component component, int index) => component.Params.Output[index].VolatileData.FirstOrDefault();

        internal static List<T> Outputs<T>(this GH_Component component, int index) => component.Params.Output[index].VolatileData.Cast<T>().ToList();

        internal static string Errors(this GH_Component component)
        {
            // Errors come before warnings. The result is an empty string when there are none,
            // which the tests treat as success.
            return string.Join(" | ", component.RuntimeMessages(GH_RuntimeMessageLevel.Error).Concat(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning)));
        }

        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ifc-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static string Data(string ifcFile)
        {
            string text = File.ReadAllText(ifcFile);
            // Keeps the text from "DATA;" onward, so the HEADER section with its file name and
            // timestamp is not compared.
            return text.Substring(text.IndexOf("DATA;", StringComparison.Ordinal));
        }
    }
}
