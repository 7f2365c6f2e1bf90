// Stand-in for the Xbim toolkit (an IFC library not served here): the entity base, typed lists and
// transactions of a small working IFC store. Only the members that the components call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xbim.Ifc;

namespace Xbim.Common
{
    public interface ITransaction : IDisposable
    {
        void Commit();
    }

    /// <summary>
    /// A value written as a measure or other defined type; the file holds its Value.
    /// </summary>
    public interface IExpressValueType
    {
        object Value { get; }
    }

    /// <summary>
    /// One record of an IFC file. A type the store knows keeps its attributes as values (null for
    /// $, text, numbers, enumerations, entities and lists) at their schema positions; any other
    /// record keeps its text as it was read.
    /// </summary>
    public abstract class PersistEntity
    {
        internal object[] Attributes;

        protected PersistEntity()
        {
            Attributes = new object[Arity];
        }

        public int EntityLabel { get; internal set; }
        internal IfcStore Store { get; set; }
        internal virtual string ExpressName => GetType().Name.ToUpperInvariant();

        /// <summary>
        /// How many attributes the type has in the schema, its supertypes' included.
        /// </summary>
        protected virtual int Arity => 0;

        protected T Get<T>(int index)
        {
            return Express.Convert<T>(Attributes[index]);
        }

        protected void Set(int index, object value)
        {
            Attributes[index] = Express.Store(value);
        }

        protected ItemSet<T> Items<T>(int index)
        {
            return new ItemSet<T>(create =>
            {
                if (create && !(Attributes[index] is List<object>))
                {
                    Attributes[index] = new List<object>();
                }
                return Attributes[index] as List<object>;
            });
        }

        /// <summary>
        /// The relations of type TRel whose attribute points at this entity (an inverse attribute),
        /// in the order they were made.
        /// </summary>
        protected IEnumerable<TRel> Inverse<TRel>(Func<TRel, object> relating) where TRel : PersistEntity
        {
            return Store.Instances.OfType<TRel>().Where(r => relating(r) == this);
        }
    }

    /// <summary>
    /// A record of a type the store does not know, written back as it was read.
    /// </summary>
    internal class RawEntity : PersistEntity
    {
        internal string Name;
        internal string Text;
        internal override string ExpressName => Name;
    }

    /// <summary>
    /// A record the store writes from attribute values without a typed class (owner history).
    /// </summary>
    internal class GenericEntity : PersistEntity
    {
        internal string Name;
        internal override string ExpressName => Name;
    }

    /// <summary>
    /// A typed view of a list attribute; the list is made on the first addition.
    /// </summary>
    public class ItemSet<T> : IEnumerable<T>
    {
        private readonly Func<bool, List<object>> items;

        internal ItemSet(Func<bool, List<object>> items)
        {
            this.items = items;
        }

        private List<object> Read => items(false) ?? new List<object>();
        public int Count => Read.Count;
        public T this[int index] => Express.Convert<T>(Read[index]);

        public void Add(T item)
        {
            items(true).Add(Express.Store(item));
        }

        public void Clear()
        {
            items(false)?.Clear();
        }

        /// <summary>
        /// The inner list at index of a list of lists, made (with any before it) when missing.
        /// </summary>
        public T GetAt(int index)
        {
            var list = items(true);
            while (list.Count <= index)
            {
                list.Add(new List<object>());
            }
            return Express.Convert<T>(list[index]);
        }

        public IEnumerator<T> GetEnumerator() => Read.Select(Express.Convert<T>).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Values of the STEP file that have no C# type of their own.
    /// </summary>
    internal static class Express
    {
        internal static readonly object Derived = new object();

        internal class Enumeration
        {
            internal string Name;
            public override string ToString() => Name;
        }

        internal class Reference
        {
            internal int Label;
        }

        internal class Typed
        {
            internal string Name;
            internal object Value;
        }

        internal static object Store(object value)
        {
            return value is IExpressValueType measure ? measure.Value : value;
        }

        internal static T Convert<T>(object value)
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value == null || value == Derived)
            {
                return default(T);
            }
            if (value is T same)
            {
                return same;
            }
            if (value is Typed typed)
            {
                return Convert<T>(typed.Value);
            }
            if (type.IsEnum)
            {
                return (T)Enum.Parse(type, value.ToString());
            }
            if (value is List<object> list)
            {
                Func<bool, List<object>> items = create => list;
                return (T)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { items }, null);
            }
            if (typeof(IExpressValueType).IsAssignableFrom(type))
            {
                return (T)Activator.CreateInstance(type, System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

namespace Xbim.Common.Step21
{
    public enum XbimSchemaVersion
    {
        Ifc4,
        Ifc4x3
    }
}

namespace Xbim.IO
{
    public enum StorageType
    {
        Ifc
    }

    public enum XbimDBAccess
    {
        Read,
        ReadWrite
    }

    public enum XbimStoreType
    {
        InMemoryModel
    }
}
