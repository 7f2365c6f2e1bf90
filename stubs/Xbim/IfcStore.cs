// Stand-in for the Xbim toolkit (an IFC library not served here): a small working IFC store that
// reads and writes IFC STEP files (ISO 10303-21) and creates entities inside transactions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xbim.Common;
using Xbim.Common.Step21;
using Xbim.Ifc4.Kernel;
using Xbim.IO;

namespace Xbim.Ifc
{
    public class XbimEditorCredentials
    {
        public string ApplicationDevelopersName { get; set; }
        public string ApplicationFullName { get; set; }
        public string ApplicationIdentifier { get; set; }
        public string ApplicationVersion { get; set; }
        public string EditorsFamilyName { get; set; }
        public string EditorsGivenName { get; set; }
        public string EditorsOrganisationName { get; set; }
    }

    /// <summary>
    /// The entities of one model, by label.
    /// </summary>
    public class EntityCollection
    {
        private readonly IfcStore store;

        internal EntityCollection(IfcStore store)
        {
            this.store = store;
        }

        public IEnumerable<T> OfType<T>() => store.Entities.Values.OfType<T>();
        public T FirstOrDefault<T>() => OfType<T>().FirstOrDefault();
        public T FirstOrDefault<T>(Func<T, bool> condition) => OfType<T>().FirstOrDefault(condition);

        public T New<T>() where T : PersistEntity, new()
        {
            if (store.Transaction == null)
            {
                throw new InvalidOperationException("Entities can only be created inside a transaction");
            }
            var entity = store.Add(new T());
            if (entity is IfcRoot root)
            {
                root.GlobalId = NewGlobalId();
                root.OwnerHistory = store.OwnerHistory();
            }
            return entity;
        }

        public T New<T>(Action<T> init) where T : PersistEntity, new()
        {
            var entity = New<T>();
            init(entity);
            return entity;
        }

        // 128 random bits in IFC's 22-character base 64: two bits, then 21 digits of six
        private static string NewGlobalId()
        {
            const string digits = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
            var bytes = Guid.NewGuid().ToByteArray();
            ulong high = BitConverter.ToUInt64(bytes, 0), low = BitConverter.ToUInt64(bytes, 8);
            var id = new char[22];
            for (int i = 21; i >= 0; i--)
            {
                id[i] = digits[(int)(low & 63)];
                low = (low >> 6) | (high << 58);
                high >>= 6;
            }
            return new string(id);
        }
    }

    public class IfcStore : IDisposable
    {
        internal readonly SortedDictionary<int, PersistEntity> Entities = new SortedDictionary<int, PersistEntity>();
        internal ITransaction Transaction;
        private readonly XbimEditorCredentials editor;
        private readonly string schema;
        private PersistEntity ownerHistory;
        private int lastLabel;

        private IfcStore(XbimEditorCredentials editor, string schema)
        {
            this.editor = editor;
            this.schema = schema;
            Instances = new EntityCollection(this);
        }

        public EntityCollection Instances { get; }

        public static IfcStore Create(XbimEditorCredentials editorDetails, XbimSchemaVersion schema, XbimStoreType storageType)
        {
            // storageType is ignored, and only Ifc4 maps to "IFC4". Every other version, Ifc2X3
            // included, is declared as IFC4X3_ADD2, whereas Xbim builds an IFC2X3 model for
            // Ifc2X3.
            return new IfcStore(editorDetails, schema == XbimSchemaVersion.Ifc4 ? "IFC4" : "IFC4X3_ADD2");
        }

        public static IfcStore Open(string path, XbimEditorCredentials editorDetails = null, double? ifcDatabaseSizeThreshHold = null, object progDelegate = null, XbimDBAccess accessMode = XbimDBAccess.Read, int codePageOverride = -1)
        {
            // Only IFC STEP text is read, whereas Xbim also opens ifcXML, zipped IFC and its own
            // database files. The size threshold, progress delegate, access mode and code page
            // override are all ignored.
            string text = File.ReadAllText(path);
            int data = text.IndexOf("DATA;", StringComparison.Ordinal);
            if (!text.TrimStart().StartsWith("ISO-10303-21;") || data < 0)
            {
                throw new FormatException($"{path} is not an IFC STEP file");
            }
            var schemaHeader = System.Text.RegularExpressions.Regex.Match(text.Substring(0, data), @"FILE_SCHEMA\s*\(\s*\(\s*'([^']*)'");
            var store = new IfcStore(editorDetails, schemaHeader.Success ? schemaHeader.Groups[1].Value : "IFC4");
            var types = Schema.Types(store.schema);
            var references = new List<PersistEntity>();

            // Each record: #label=NAME(attributes);
            var reader = new StepReader(text, data + 5);
            while (reader.NextRecord(out int label, out string name, out List<object> values, out int start, out int end))
            {
                if (types.TryGetValue(name, out Type type))
                {
                    var entity = (PersistEntity)Activator.CreateInstance(type);
                    // Values past a class's arity are dropped rather than kept, so such an entity
                    // is written back with fewer attributes than it was read with.
                    for (int i = 0; i < values.Count && i < entity.Attributes.Length; i++)
                    {
                        entity.Attributes[i] = values[i];
                    }
                    references.Add(store.Add(entity, label));
                }
                else
                {
                    // A record whose name has no class here is kept as its raw attribute text,
                    // whereas Xbim parses every entity of the schema. Its references are never
                    // resolved, and SaveAs writes it back exactly as read.
                    store.Add(new RawEntity { Name = name, Text = text.Substring(start, end - start) }, label);
                }
            }

            // References point at the entities once all are read
            foreach (var entity in references)
            {
                for (int i = 0; i < entity.Attributes.Length; i++)
                {
                    entity.Attributes[i] = store.Resolve(entity.Attributes[i]);
                }
            }
            return store;
        }

        public ITransaction BeginTransaction(string name)
        {
            if (Transaction != null)
            {
                throw new InvalidOperationException("A transaction is already open");
            }
            return Transaction = new StoreTransaction(this);
        }

        /// <summary>
        /// Writes the model as an IFC STEP file; a path without an extension gets ".ifc".
        /// </summary>
        public void SaveAs(string path, StorageType? storageType = null, object progDelegate = null)
        {
            if (!Path.HasExtension(path))
            {
                path += ".ifc";
            }
            // STEP text is written whatever the extension or storageType, whereas Xbim writes
            // ifcXML or zipped IFC for those. progDelegate is ignored, the FILE_DESCRIPTION is
            // fixed and the timestamp is local time.
            var text = new StringBuilder();
            text.Append("ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');\n");
            text.AppendFormat("FILE_NAME({0},{1},({2}),({3}),'Xbim stand-in',{4},'');\n",
                StepWriter.Text(Path.GetFileName(path)), StepWriter.Text(DateTime.Now.ToString("s", CultureInfo.InvariantCulture)),
                StepWriter.Text($"{editor?.EditorsGivenName} {editor?.EditorsFamilyName}".Trim()), StepWriter.Text(editor?.EditorsOrganisationName ?? ""),
                StepWriter.Text(editor?.ApplicationFullName ?? ""));
            text.AppendFormat("FILE_SCHEMA(({0}));\nENDSEC;\nDATA;\n", StepWriter.Text(schema));
            foreach (var entity in Entities.Values)
            {
                text.Append('#').Append(entity.EntityLabel).Append('=').Append(entity.ExpressName);
                text.Append(entity is RawEntity raw ? raw.Text : StepWriter.Value(entity.Attributes.ToList())).Append(";\n");
            }
            text.Append("ENDSEC;\nEND-ISO-10303-21;\n");
            File.WriteAllText(path, text.ToString());
        }

        public void Dispose()
        {
        }

        // A new entity takes the label after the highest one
        internal T Add<T>(T entity) where T : PersistEntity
        {
            return Add(entity, lastLabel + 1);
        }

        internal T Add<T>(T entity, int label) where T : PersistEntity
        {
            lastLabel = Math.Max(lastLabel, label);
            entity.EntityLabel = label;
            entity.Store = this;
            Entities[label] = entity;
            return entity;
        }

        private object Resolve(object value)
        {
            if (value is Express.Reference reference)
            {
                return Entities.TryGetValue(reference.Label, out var target) ? target : null;
            }
            if (value is List<object> list)
            {
                return list.Select(Resolve).ToList();
            }
            return value;
        }

        private PersistEntity Generic(string name, params object[] attributes)
        {
            var entity = new GenericEntity { Name = name, Attributes = attributes };
            return Add(entity);
        }

        /// <summary>
        /// The owner history of entities made while the store is open, built once from the
        /// editor's credentials: person and organization, and the application.
        /// </summary>
        internal PersistEntity OwnerHistory()
        {
            if (ownerHistory != null || editor == null)
            {
                return ownerHistory;
            }
            var person = Generic("IFCPERSON", null, editor.EditorsFamilyName, editor.EditorsGivenName, null, null, null, null, null);
            var organization = Generic("IFCORGANIZATION", null, editor.EditorsOrganisationName, null, null, null);
            var user = Generic("IFCPERSONANDORGANIZATION", person, organization, null);
            var developer = Generic("IFCORGANIZATION", null, editor.ApplicationDevelopersName, null, null, null);
            var application = Generic("IFCAPPLICATION", developer, editor.ApplicationVersion, editor.ApplicationFullName, editor.ApplicationIdentifier);
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            ownerHistory = Generic("IFCOWNERHISTORY", user, application, null, new Express.Enumeration { Name = "ADDED" }, null, null, null, now);
            return ownerHistory;
        }

        private class StoreTransaction : ITransaction
        {
            private readonly IfcStore store;

            public StoreTransaction(IfcStore store)
            {
                this.store = store;
            }

            public void Commit()
            {
                store.Transaction = null;
            }

            /// <summary>
            /// Dispose only clears the open transaction. Entities made without a Commit stay in the
            /// store, whereas Xbim rolls back an uncommitted transaction when it is disposed.
            /// </summary>
            public void Dispose()
            {
                store.Transaction = null;
            }
        }
    }

    /// <summary>
    /// The typed classes of a schema by their STEP names: IFC4's, and for IFC4X3 its own classes
    /// in place of IFC4's of the same name.
    /// </summary>
    internal static class Schema
    {
        internal static Dictionary<string, Type> Types(string schema)
        {
            var types = new Dictionary<string, Type>();
            var all = typeof(Schema).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(PersistEntity).IsAssignableFrom(t) && t.Namespace != null).ToList();
            foreach (var type in all.Where(t => t.Namespace.StartsWith("Xbim.Ifc4.")))
            {
                types[type.Name.ToUpperInvariant()] = type;
            }
            if (schema.StartsWith("IFC4X3", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var type in all.Where(t => t.Namespace.StartsWith("Xbim.Ifc4x3.")))
                {
                    types[type.Name.ToUpperInvariant()] = type;
                }
            }
            return types;
        }
    }

    /// <summary>
    /// Reads the records and values of a STEP file's data section.
    /// </summary>
    internal class StepReader
    {
        private readonly string text;
        private int position;

        internal StepReader(string text, int position)
        {
            this.text = text;
            this.position = position;
        }

        /// <summary>
        /// Reads the next "#label=NAME(...);" and gives its attribute values and their span.
        /// </summary>
        internal bool NextRecord(out int label, out string name, out List<object> values, out int start, out int end)
        {
            label = 0;
            name = null;
            values = null;
            start = end = 0;
            SkipBlank();
            if (position >= text.Length || text[position] != '#')
            {
                return false;
            }
            position++;
            label = int.Parse(Word(), CultureInfo.InvariantCulture);
            SkipBlank();
            position++;
            SkipBlank();
            name = Word().ToUpperInvariant();
            SkipBlank();
            start = position;
            values = (List<object>)Value();
            end = position;
            SkipBlank();
            position++;
            return true;
        }

        internal object Value()
        {
            SkipBlank();
            char c = text[position];
            switch (c)
            {
                case '$':
                    position++;
                    return null;
                case '*':
                    position++;
                    return Express.Derived;
                case '#':
                    position++;
                    return new Express.Reference { Label = int.Parse(Word(), CultureInfo.InvariantCulture) };
                case '\'':
                    return String();
                case '.':
                    int close = text.IndexOf('.', position + 1);
                    string word = text.Substring(position + 1, close - position - 1);
                    position = close + 1;
                    return word == "T" ? true : word == "F" ? false : word == "U" ? null : (object)new Express.Enumeration { Name = word };
                case '(':
                    position++;
                    var list = new List<object>();
                    SkipBlank();
                    while (text[position] != ')')
                    {
                        list.Add(Value());
                        SkipBlank();
                        if (text[position] == ',')
                        {
                            position++;
                        }
                        SkipBlank();
                    }
                    position++;
                    return list;
            }
            string token = Word();
            if (char.IsLetter(token[0]))
            {
                // A typed value such as IFCLABEL('x')
                var inner = (List<object>)Value();
                return new Express.Typed { Name = token, Value = inner.FirstOrDefault() };
            }
            if (token.IndexOfAny(new[] { '.', 'E', 'e' }) >= 0)
            {
                return double.Parse(token, CultureInfo.InvariantCulture);
            }
            return long.Parse(token, CultureInfo.InvariantCulture);
        }

        private string Word()
        {
            int start = position;
            while (position < text.Length && (char.IsLetterOrDigit(text[position]) || "_-+.".IndexOf(text[position]) >= 0))
            {
                position++;
            }
            return text.Substring(start, position - start);
        }

        // A quoted string, with '' for a quote and the \X\, \X2\ and \S\ escapes decoded
        private string String()
        {
            var result = new StringBuilder();
            position++;
            while (true)
            {
                char c = text[position++];
                if (c == '\'')
                {
                    if (position < text.Length && text[position] == '\'')
                    {
                        result.Append('\'');
                        position++;
                        continue;
                    }
                    return result.ToString();
                }
                if (c == '\\' && string.CompareOrdinal(text, position, "X2\\", 0, 3) == 0)
                {
                    int endEscape = text.IndexOf("\\X0\\", position, StringComparison.Ordinal);
                    for (int i = position + 3; i + 4 <= endEscape; i += 4)
                    {
                        result.Append((char)Convert.ToInt32(text.Substring(i, 4), 16));
                    }
                    position = endEscape + 4;
                }
                else if (c == '\\' && string.CompareOrdinal(text, position, "X\\", 0, 2) == 0)
                {
                    result.Append((char)Convert.ToInt32(text.Substring(position + 2, 2), 16));
                    position += 4;
                }
                else if (c == '\\' && string.CompareOrdinal(text, position, "S\\", 0, 2) == 0)
                {
                    result.Append((char)(text[position + 2] + 128));
                    position += 3;
                }
                else if (c == '\\' && text[position] == '\\')
                {
                    result.Append('\\');
                    position++;
                }
                else
                {
                    result.Append(c);
                }
            }
        }

        private void SkipBlank()
        {
            while (position < text.Length)
            {
                if (char.IsWhiteSpace(text[position]))
                {
                    position++;
                }
                else if (string.CompareOrdinal(text, position, "/*", 0, 2) == 0)
                {
                    position = text.IndexOf("*/", position + 2, StringComparison.Ordinal) + 2;
                }
                else
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Writes values in STEP's notation.
    /// </summary>
    internal static class StepWriter
    {
        internal static string Value(object value)
        {
            switch (value)
            {
                case null:
                    return "$";
                case string text:
                    return Text(text);
                case bool flag:
                    return flag ? ".T." : ".F.";
                case Enum _:
                case Express.Enumeration _:
                    return "." + value + ".";
                case double number:
                    string written = number.ToString("R", CultureInfo.InvariantCulture);
                    int exponent = written.IndexOf('E');
                    return written.Contains(".") ? written : exponent < 0 ? written + "." : written.Insert(exponent, ".");
                case int _:
                case long _:
                    return System.Convert.ToString(value, CultureInfo.InvariantCulture);
                case PersistEntity entity:
                    return "#" + entity.EntityLabel;
                case Express.Typed typed:
                    return typed.Name + "(" + Value(typed.Value) + ")";
                case System.Collections.IEnumerable list:
                    return "(" + string.Join(",", list.Cast<object>().Select(Value)) + ")";
            }
            return value == Express.Derived ? "*" : throw new InvalidOperationException($"{value.GetType().Name} cannot be written to a STEP file");
        }

        internal static string Text(string text)
        {
            var result = new StringBuilder("'");
            foreach (char c in text)
            {
                if (c == '\'' || c == '\\')
                {
                    result.Append(c).Append(c);
                }
                else if (c > 126 || c < 32)
                {
                    result.Append("\\X2\\").Append(((int)c).ToString("X4")).Append("\\X0\\");
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.Append('\'').ToString();
        }
    }
}
