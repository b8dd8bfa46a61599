// Stand-in for ArcViewShapeFileDLL, the shapefile library that CYRAVEL writes through: a small
// working replacement written from CYRAVEL's calls and the published ESRI shapefile (.shp, .shx)
// and dBASE III (.dbf) file layouts, with only the members that CYRAVEL calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ArcViewShapeFileDLL
{
    public class ShapeFiles
    {
        // The shapefile type codes.
        public enum eShapeType
        {
            shpNull = 0, shpPoint = 1, shpPolyLine = 3, shpPolygon = 5, shpMultiPoint = 8,
            shpPointZ = 11, shpPolyLineZ = 13, shpPolygonZ = 15, shpMultiPointZ = 18,
            shpPointM = 21, shpPolyLineM = 23, shpPolygonM = 25, shpMultiPointM = 28,
            shpMultiPatch = 31
        }

        public enum eNew { eNew }

        public enum eFieldType { DBFT_Character, DBFT_Numeric, DBFT_DateTime, DBFT_Logical, DBFT_BinaryNumeric }

        // A measure below -10^38 means "no measure" in the shapefile layout.
        const double NoData = -1e39;
        static readonly Encoding Ansi = Encoding.GetEncoding(28591);

        string _shp, _shx, _dbf;
        eShapeType _type;
        int _records;
        readonly List<Vertex> _written = new List<Vertex>();

        public ShapeFiles()
        {
            Vertices = new Vertices();
            ShapeFields = new Fields();
        }

        public Vertices Vertices { get; private set; }
        public Fields ShapeFields { get; private set; }

        bool HasZ { get { return (_type >= eShapeType.shpPointZ && _type < eShapeType.shpPointM) || _type == eShapeType.shpMultiPatch; } }
        bool HasM { get { return HasZ || _type >= eShapeType.shpPointM; } }
        bool IsPoint { get { return _type == eShapeType.shpPoint || _type == eShapeType.shpPointZ || _type == eShapeType.shpPointM; } }

        // Creates the three files with empty headers; a folder that does not exist throws an IOException.
        public void OpenShape(string fileName, eNew mode, eShapeType shapeType)
        {
            _shp = fileName;
            _shx = Path.ChangeExtension(fileName, ".shx");
            _dbf = Path.ChangeExtension(fileName, ".dbf");
            _type = shapeType;
            File.WriteAllBytes(_shp, Header(50));
            File.WriteAllBytes(_shx, Header(50));
            AppendFieldDefs();
        }

        public void AppendFieldDefs()
        {
            File.WriteAllBytes(_dbf, DbfHeader());
        }

        // Writes the vertices added since the last shape as one record, with the fields' values.
        public void CreateShape()
        {
            List<Vertex> vertices = _type == eShapeType.shpNull ? new List<Vertex>() : Vertices.Items.Take(IsPoint ? 1 : int.MaxValue).ToList();
            byte[] content = Content(vertices);
            long offset = new FileInfo(_shp).Length;
            _written.AddRange(vertices);
            _records++;

            Write(_shp, -1, BigEndian(_records), BigEndian(content.Length / 2), content);
            Write(_shx, -1, BigEndian((int)(offset / 2)), BigEndian(content.Length / 2));
            Write(_shp, 0, Header((int)(offset + 8 + content.Length) / 2));
            Write(_shx, 0, Header(50 + 4 * _records));
            Write(_dbf, -1, Ansi.GetBytes(" " + string.Concat(ShapeFields.Items.Select(f => f.Text()))));
            Write(_dbf, 0, DbfHeader());
            Vertices = new Vertices();
        }

        byte[] Header(int fileLengthInWords)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(BigEndian(9994));
            w.Write(new byte[20]);
            w.Write(BigEndian(fileLengthInWords));
            w.Write(1000);
            w.Write((int)_type);
            double[] box = Box(_written);
            if (!HasZ) box[4] = box[5] = 0;
            if (!HasM) box[6] = box[7] = 0;
            foreach (double value in box) w.Write(value);
            return stream.ToArray();
        }

        byte[] Content(List<Vertex> v)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            w.Write(v.Count == 0 ? 0 : (int)_type);
            if (v.Count == 0) return stream.ToArray();
            double[] box = Box(v);
            if (IsPoint)
            {
                w.Write(v[0].X);
                w.Write(v[0].Y);
            }
            else
            {
                for (int i = 0; i < 4; i++) w.Write(box[i]);
                // A new part number starts a new part; multipoints have no parts.
                List<int> starts = Enumerable.Range(0, v.Count).Where(i => i == 0 || v[i].Part != v[i - 1].Part).ToList();
                bool multiPoint = _type == eShapeType.shpMultiPoint || _type == eShapeType.shpMultiPointZ || _type == eShapeType.shpMultiPointM;
                if (!multiPoint) w.Write(starts.Count);
                w.Write(v.Count);
                if (!multiPoint) starts.ForEach(i => w.Write(i));
                if (_type == eShapeType.shpMultiPatch) starts.ForEach(i => w.Write((int)v[i].PartType));
                v.ForEach(p => { w.Write(p.X); w.Write(p.Y); });
            }
            // Points have no ranges: a Z or M part is the range, then a value per vertex.
            if (HasZ && !IsPoint) { w.Write(box[4]); w.Write(box[5]); }
            if (HasZ) v.ForEach(p => w.Write(p.Z));
            if (HasM && !IsPoint) { w.Write(box[6]); w.Write(box[7]); }
            if (HasM) v.ForEach(p => w.Write(p.M ?? NoData));
            return stream.ToArray();
        }

        byte[] DbfHeader()
        {
            List<Field> fields = ShapeFields.Items;
            MemoryStream stream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(stream);
            DateTime today = DateTime.Today;
            w.Write(new byte[] { 3, (byte)(today.Year - 1900), (byte)today.Month, (byte)today.Day });
            w.Write(_records);
            w.Write((short)(33 + 32 * fields.Count));
            w.Write((short)(1 + fields.Sum(f => f.Width)));
            w.Write(new byte[20]);
            foreach (Field field in fields)
            {
                byte[] name = new byte[11];
                Ansi.GetBytes(field.Name, 0, Math.Min(field.Name.Length, 10), name, 0);
                w.Write(name);
                w.Write((byte)"CNDLB"[(int)field.Type]);
                w.Write(new byte[4]);
                w.Write((byte)field.Width);
                w.Write((byte)field.Decimals);
                w.Write(new byte[14]);
            }
            w.Write((byte)0x0D);
            return stream.ToArray();
        }

        // X, Y, Z and M ranges in the order of the shapefile header: Xmin, Ymin, Xmax, Ymax, Zmin, Zmax, Mmin, Mmax.
        static double[] Box(List<Vertex> v)
        {
            double[] x = Range(v.Select(p => p.X)), y = Range(v.Select(p => p.Y)), z = Range(v.Select(p => p.Z));
            double[] m = Range(v.Where(p => p.M.HasValue).Select(p => p.M.Value));
            return new[] { x[0], y[0], x[1], y[1], z[0], z[1], m[0], m[1] };
        }

        static double[] Range(IEnumerable<double> values)
        {
            return values.Any() ? new[] { values.Min(), values.Max() } : new double[2];
        }

        static byte[] BigEndian(int value)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
        }

        // Writes the parts at the position, or at the end for -1.
        static void Write(string path, long position, params byte[][] parts)
        {
            using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Write))
            {
                file.Position = position < 0 ? file.Length : position;
                foreach (byte[] part in parts) file.Write(part, 0, part.Length);
            }
        }
    }

    public class Vertices
    {
        // The MultiPatch part type codes.
        public enum crpPartType { PART_OUTERRING = 2, PART_INNERRING = 3, PART_RING = 5 }

        internal readonly List<Vertex> Items = new List<Vertex>();

        // m is the measure, null for none; last is not used (CYRAVEL passes null).
        public void AddVertice(double x, double y, short part, double? m, double z, crpPartType partType, object last)
        {
            Items.Add(new Vertex { X = x, Y = y, Z = z, M = m, Part = part, PartType = partType });
        }
    }

    class Vertex
    {
        public double X, Y, Z;
        public double? M;
        public short Part;
        public Vertices.crpPartType PartType;
    }

    public class Fields
    {
        internal readonly List<Field> Items = new List<Field>();

        public void CreateField(string name, ShapeFiles.eFieldType type, int width, int decimals)
        {
            Items.Add(new Field { Name = name, Type = type, Width = width, Decimals = decimals });
        }

        // The field of that name, or null.
        public Field this[string name]
        {
            get { return Items.Find(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }
    }

    public class Field
    {
        internal string Name;
        internal ShapeFiles.eFieldType Type;
        internal int Width, Decimals;

        public object Value { get; set; }

        // The value as the .dbf holds it, in invariant culture and padded to the field's width.
        internal string Text()
        {
            string text = Convert.ToString(Value, CultureInfo.InvariantCulture);
            if (Value is DateTime) text = ((DateTime)Value).ToString("yyyyMMdd");
            else if (Type == ShapeFiles.eFieldType.DBFT_Logical && text.Length > 0) text = "TY1".IndexOf(char.ToUpper(text[0])) >= 0 ? "T" : "F";
            else if (Value != null && (Type == ShapeFiles.eFieldType.DBFT_Numeric || Type == ShapeFiles.eFieldType.DBFT_BinaryNumeric))
                text = Convert.ToDouble(Value, CultureInfo.InvariantCulture).ToString("F" + Decimals, CultureInfo.InvariantCulture);
            return (Type == ShapeFiles.eFieldType.DBFT_Character ? text.PadRight(Width) : text.PadLeft(Width)).Substring(0, Width);
        }
    }
}
