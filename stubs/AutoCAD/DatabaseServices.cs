// Stand-in for the host: the part of AutoCAD's drawing database (Autodesk.AutoCAD.DatabaseServices)
// that the plug-ins and the console host call. Objects live in memory for the run; transactions
// hand out the objects themselves and roll nothing back.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite, ForNotify }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; private set; }
        public object Value { get; private set; }
    }

    public class ResultBuffer : IEnumerable<TypedValue>
    {
        readonly List<TypedValue> _values;
        public ResultBuffer(params TypedValue[] values) { _values = new List<TypedValue>(values); }
        public TypedValue[] AsArray() { return _values.ToArray(); }
        public IEnumerator<TypedValue> GetEnumerator() { return _values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; private set; }
        public override string ToString() { return Value.ToString("X"); }
    }

    public struct ObjectId
    {
        internal ObjectId(DBObject target) { Target = target; }
        internal DBObject Target { get; private set; }
        /// <summary>
        /// With no open transaction, TopTransaction is null and this throws a
        /// NullReferenceException, where AutoCAD throws its own exception for no active
        /// transaction.
        /// </summary>
        public DBObject GetObject(OpenMode mode) { return Target.Database.TransactionManager.TopTransaction.GetObject(this, mode); }
    }

    public class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public class Database
    {
        readonly Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();

        public Database()
        {
            TransactionManager = new TransactionManager();
            BlockTable blockTable = new BlockTable();
            BlockTableId = Add(blockTable);
            blockTable.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
        }

        public ObjectId BlockTableId { get; private set; }
        public TransactionManager TransactionManager { get; private set; }

        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            DBObject target;
            if (!_objects.TryGetValue(objHandle.Value, out target)) throw new ArgumentException("Unknown handle " + objHandle);
            return target.Id;
        }

        internal ObjectId Add(DBObject target)
        {
            target.Database = this;
            target.Handle = new Handle(_objects.Count + 1);
            _objects.Add(target.Handle.Value, target);
            return target.Id;
        }
    }

    public class TransactionManager
    {
        readonly Stack<Transaction> _open = new Stack<Transaction>();
        public Transaction TopTransaction { get { return _open.Count == 0 ? null : _open.Peek(); } }
        public Transaction StartTransaction() { Transaction t = new Transaction(this); _open.Push(t); return t; }
        internal void End(Transaction t) { if (_open.Count > 0 && _open.Peek() == t) _open.Pop(); }
    }

    public class Transaction : IDisposable
    {
        readonly TransactionManager _manager;
        internal Transaction(TransactionManager manager) { _manager = manager; }
        public DBObject GetObject(ObjectId id, OpenMode mode) { return GetObject(id, mode, false); }
        /// <summary>
        /// The mode and openErased are ignored and the object itself comes back, so an object got
        /// ForRead can still be changed, where AutoCAD throws on writing to an object not open for
        /// write.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.Target == null) throw new ArgumentNullException("id");
            return id.Target;
        }
        public void Commit() { _manager.End(this); }
        /// <summary>
        /// Dispose does the same as Commit, where AutoCAD aborts a transaction that is disposed
        /// without a commit.
        /// </summary>
        public void Dispose() { _manager.End(this); }
    }

    public class DBObject : IDisposable
    {
        public Database Database { get; internal set; }
        public Handle Handle { get; internal set; }
        public ObjectId Id { get { return new ObjectId(this); } }
        public ResultBuffer XData { get; set; }

        public RXClass GetRXClass() { return new RXClass("AcDb" + GetType().Name); }

        // The group of one registered application, starting with its 1001 name, or null.
        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            List<TypedValue> group = null;
            foreach (TypedValue value in XData ?? new ResultBuffer())
            {
                if (value.TypeCode == 1001)
                {
                    if (group != null) break;
                    if (string.Equals((string)value.Value, applicationName, StringComparison.OrdinalIgnoreCase)) group = new List<TypedValue>();
                }
                if (group != null) group.Add(value);
            }
            return group == null ? null : new ResultBuffer(group.ToArray());
        }

        public void Dispose() { }
    }

    public class Entity : DBObject { }

    public class Polyline : Entity
    {
        readonly List<Point2d> _vertices = new List<Point2d>();
        public bool Closed { get; set; }
        public int NumberOfVertices { get { return _vertices.Count; } }
        /// <summary>
        /// The bulge and widths are dropped and only the point is kept.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) { _vertices.Insert(index, pt); }
        public Point2d GetPoint2dAt(int index) { return _vertices[index]; }
    }

    public class Hatch : Entity
    {
        public string PatternName { get; set; }
        public double PatternScale { get; set; }
        public double PatternAngle { get; set; }
    }

    public class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            Position = position;
            BlockTableRecord = blockTableRecord;
            ScaleFactors = new Scale3d(1, 1, 1);
        }
        public Point3d Position { get; set; }
        public ObjectId BlockTableRecord { get; private set; }
        public Scale3d ScaleFactors { get; set; }
        public double Rotation { get; set; }
    }

    public class MText : Entity
    {
        public string Contents { get; set; }
        public Point3d Location { get; set; }
    }

    public class BlockTable : DBObject
    {
        readonly Dictionary<string, ObjectId> _records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public ObjectId this[string name] { get { return _records[name]; } }
        /// <summary>
        /// A duplicate name silently replaces the table entry while the old record stays in the
        /// database, where AutoCAD throws for a duplicate record name.
        /// </summary>
        public ObjectId Add(BlockTableRecord record) { return _records[record.Name] = Database.Add(record); }
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        readonly List<ObjectId> _entities = new List<ObjectId>();
        public string Name { get; set; }
        public ObjectId AppendEntity(Entity entity) { ObjectId id = Database.Add(entity); _entities.Add(id); return id; }
        public IEnumerator<ObjectId> GetEnumerator() { return _entities.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
