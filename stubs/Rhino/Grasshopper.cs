// Stand-in for Grasshopper's plug-in SDK (the host, which cannot run here): just the types and
// members that the components call, plus what a host needs to fill their inputs, solve them and
// read their outputs and runtime messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Data;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess
    {
        item,
        list,
        tree
    }

    public enum GH_RuntimeMessageLevel
    {
        Blank,
        Remark,
        Warning,
        Error
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual Bitmap Icon => null;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
    }

    /// <summary>
    /// A component's input or output: its description, the kind of data it takes and the data it
    /// holds.
    /// </summary>
    public interface IGH_Param
    {
        string Name { get; }
        string NickName { get; }
        string Description { get; }
        GH_ParamAccess Access { get; }
        string TypeName { get; }
        /// <summary>
        /// Volatile data in this stub is one flat list with no paths, while in Grasshopper it is a
        /// data tree whose branches are keyed by GH_Path.
        /// </summary>
        IList<object> VolatileData { get; }
        int VolatileDataCount { get; }
        void AddVolatileData(GH_Path path, int index, object data);
        void ClearData();
    }

    internal class GH_Param : IGH_Param
    {
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public GH_ParamAccess Access { get; set; }
        public string TypeName { get; set; }
        public IList<object> VolatileData { get; } = new List<object>();
        public int VolatileDataCount => VolatileData.Count;

        public void AddVolatileData(GH_Path path, int index, object data)
        {
            // The path is ignored here, and the item goes into the flat list. An index past the
            // end is clamped, so the item is appended.
            VolatileData.Insert(Math.Min(index, VolatileData.Count), data);
        }

        public void ClearData()
        {
            VolatileData.Clear();
        }
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int paramIndex, object data);
        bool SetDataList(int paramIndex, IEnumerable data);
        bool SetDataTree(int paramIndex, IGH_Structure tree);
    }

    public abstract class GH_Component
    {
        private readonly List<(GH_RuntimeMessageLevel level, string text)> messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            messages.Add((level, text));
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            return messages.Where(m => m.level == level).Select(m => m.text).ToList();
        }

        /// <summary>
        /// Solves the component on the data its inputs hold, as the host does; an exception
        /// becomes an error message on the component.
        /// </summary>
        public void ComputeData()
        {
            messages.Clear();
            Params.Output.ForEach(p => p.ClearData());
            try
            {
                // SolveInstance runs once per ComputeData call. The stub does not iterate over
                // items or branches as Grasshopper does, so an item input is read only from its
                // first value.
                SolveInstance(new GH_DataAccess(Params));
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
        }

        public abstract class GH_ParamManager
        {
            private readonly List<IGH_Param> parameters;

            internal GH_ParamManager(List<IGH_Param> parameters)
            {
                this.parameters = parameters;
            }

            private int Add(string typeName, string name, string nickname, string description, GH_ParamAccess access)
            {
                parameters.Add(new GH_Param { Name = name, NickName = nickname, Description = description, Access = access, TypeName = typeName });
                return parameters.Count - 1;
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Text", name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Number", name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Integer", name, nickname, description, access);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Point", name, nickname, description, access);
            public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Line", name, nickname, description, access);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Brep", name, nickname, description, access);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Generic Data", name, nickname, description, access);
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<IGH_Param> parameters) : base(parameters)
            {
            }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<IGH_Param> parameters) : base(parameters)
            {
            }
        }
    }

    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_ComponentParamServer parameters;

        public GH_DataAccess(GH_ComponentParamServer parameters)
        {
            this.parameters = parameters;
        }

        private static T Cast<T>(object item)
        {
            return item is T value ? value : (T)Convert.ChangeType(item, typeof(T), CultureInfo.InvariantCulture);
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var data = parameters.Input[index].VolatileData;
            if (data.Count == 0)
            {
                return false;
            }
            destination = Cast<T>(data[0]);
            return true;
        }

        public bool GetData<T>(string name, ref T destination)
        {
            return GetData(parameters.Input.FindIndex(p => p.Name == name), ref destination);
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var data = parameters.Input[index].VolatileData;
            list.AddRange(data.Select(Cast<T>));
            return data.Count > 0;
        }

        public bool SetData(int paramIndex, object data)
        {
            parameters.Output[paramIndex].ClearData();
            parameters.Output[paramIndex].VolatileData.Add(data);
            return true;
        }

        public bool SetDataList(int paramIndex, IEnumerable data)
        {
            parameters.Output[paramIndex].ClearData();
            foreach (var item in data)
            {
                parameters.Output[paramIndex].VolatileData.Add(item);
            }
            return true;
        }

        public bool SetDataTree(int paramIndex, IGH_Structure tree)
        {
            // The whole tree is stored as one output item, whereas Grasshopper's SetDataTree
            // places each branch at its own path in the output.
            return SetData(paramIndex, tree);
        }
    }
}

namespace Grasshopper.Kernel.Data
{
    public class GH_Path
    {
        private readonly int[] indices;

        public GH_Path(params int[] indices)
        {
            this.indices = indices;
        }

        public override bool Equals(object obj) => obj is GH_Path other && indices.SequenceEqual(other.indices);
        public override int GetHashCode() => string.Join(";", indices).GetHashCode();
        public override string ToString() => "{" + string.Join(";", indices) + "}";
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
    }

    /// <summary>
    /// A data tree: one branch of items per path, in the order the paths were first used.
    /// </summary>
    public class GH_Structure<T> : IGH_Structure
    {
        public IList<GH_Path> Paths { get; } = new List<GH_Path>();
        public List<List<T>> Branches { get; } = new List<List<T>>();

        public void Append(T data, GH_Path path)
        {
            int index = Paths.IndexOf(path);
            if (index < 0)
            {
                Paths.Add(path);
                Branches.Add(new List<T>());
                index = Paths.Count - 1;
            }
            Branches[index].Add(data);
        }

        public override string ToString()
        {
            return string.Join(" ", Paths.Select((p, i) => $"{p} {string.Join(",", Branches[i])}"));
        }
    }
}

namespace Grasshopper.Kernel.Types
{
    public class GH_Integer
    {
        public GH_Integer(int value)
        {
            Value = value;
        }

        public int Value { get; set; }
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }
}
