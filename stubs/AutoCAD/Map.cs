// Stand-in for the host: the object-data part of AutoCAD Map's API. Tables hold records attached
// to drawing objects; GetObjectRecords hands out copies, and UpdateRecord stores a copy's values
// back when the records were opened for write.
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Gis.Map.Constants;
using Autodesk.Gis.Map.ObjectData;
using Autodesk.Gis.Map.Project;
using Autodesk.Gis.Map.Utilities;

namespace Autodesk.Gis.Map
{
    public class HostMapApplicationServices
    {
        static readonly MapApplication _application = new MapApplication();
        public static MapApplication Application { get { return _application; } }
    }

    public class MapApplication
    {
        public ProjectModel ActiveProject { get; set; }
    }
}

namespace Autodesk.Gis.Map.Project
{
    public class ProjectModel
    {
        public ProjectModel(Database database) { Database = database; ODTables = new Tables(); }
        public Database Database { get; private set; }
        public Tables ODTables { get; private set; }
    }
}

namespace Autodesk.Gis.Map.Constants
{
    public enum DataType { UnknownType = 0, Integer = 1, Real = 2, Character = 3, Point = 4 }
    public enum OpenMode { OpenForRead, OpenForWrite }
}

namespace Autodesk.Gis.Map.Utilities
{
    public class MapValue
    {
        object _value;
        public MapValue(int value) { Assign(value); }
        public MapValue(double value) { Assign(value); }
        public MapValue(string value) { Assign(value); }
        public MapValue(Point3d value) { _value = value; Type = DataType.Point; }

        public DataType Type { get; private set; }
        public int Int32Value { get { return (int)_value; } }
        public double DoubleValue { get { return (double)_value; } }
        public string StrValue { get { return (string)_value; } }
        public Point3d Point { get { return (Point3d)_value; } }

        public void Assign(int value) { _value = value; Type = DataType.Integer; }
        public void Assign(double value) { _value = value; Type = DataType.Real; }
        public void Assign(string value) { _value = value; Type = DataType.Character; }
        internal MapValue Copy() { return (MapValue)MemberwiseClone(); }
    }
}

namespace Autodesk.Gis.Map.ObjectData
{
    public class FieldDefinition
    {
        public FieldDefinition(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class FieldDefinitions : List<FieldDefinition> { }

    public class Record
    {
        readonly MapValue[] _values;
        public Record(params MapValue[] values) { _values = values; }
        public int Count { get { return _values.Length; } }
        public MapValue this[int index] { get { return _values[index]; } }
        public string TableName { get; internal set; }
        internal DBObject Owner { get; set; }
        internal Record Source { get; set; }

        internal Record Copy()
        {
            Record copy = new Record(System.Array.ConvertAll(_values, v => v.Copy()));
            copy.TableName = TableName;
            copy.Source = this;
            return copy;
        }

        internal void CopyTo(Record target) { for (int i = 0; i < Count; i++) target._values[i] = _values[i].Copy(); }
    }

    public class Records : IEnumerable<Record>, System.IDisposable
    {
        readonly List<Record> _records;
        readonly bool _forWrite;
        internal Records(List<Record> records, bool forWrite) { _records = records; _forWrite = forWrite; }
        public void UpdateRecord(Record record) { if (_forWrite) record.CopyTo(record.Source); }
        /// <summary>
        /// Dispose does nothing in this stub, unlike AutoCAD Map, where disposing Records frees the
        /// native records it wraps.
        /// </summary>
        public void Dispose() { }
        public IEnumerator<Record> GetEnumerator() { return _records.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Table
    {
        internal readonly List<Record> Rows = new List<Record>();
        internal Table(string name, FieldDefinitions fields) { Name = name; FieldDefinitions = fields; }
        public string Name { get; private set; }
        public FieldDefinitions FieldDefinitions { get; private set; }

        public void AddRecord(Record record, ObjectId id)
        {
            record.TableName = Name;
            record.Owner = id.Target;
            Rows.Add(record);
        }
    }

    public class Tables
    {
        readonly Dictionary<string, Table> _tables = new Dictionary<string, Table>(System.StringComparer.OrdinalIgnoreCase);

        public Table this[string name] { get { return _tables[name]; } }

        public Table Add(string name, FieldDefinitions fields) { return _tables[name] = new Table(name, fields); }

        // The records of every table that are attached to the object, as copies.
        public Records GetObjectRecords(int reserved, DBObject target, Constants.OpenMode mode, bool openErased)
        {
            List<Record> found = new List<Record>();
            foreach (Table table in _tables.Values)
                foreach (Record row in table.Rows)
                    if (row.Owner == target) found.Add(row.Copy());
            // Only mode counts here: reserved and openErased are ignored, while AutoCAD Map uses
            // openErased to decide whether erased records are opened too.
            return new Records(found, mode == Constants.OpenMode.OpenForWrite);
        }
    }
}
