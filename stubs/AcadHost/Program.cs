// Stand-in for the host: a console program that does AutoCAD's part for the plug-ins. It opens a
// sample drawing, loads the plug-in assemblies and reads typed commands and LISP calls, one a line,
// from standard input; editor prompts read the next line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Gis.Map;
using Autodesk.Gis.Map.ObjectData;
using Autodesk.Gis.Map.Project;
using Autodesk.Gis.Map.Utilities;

namespace AcadHost
{
    public class Host
    {
        static readonly string[] PlugIns = { "QuataNia", "CYRAVEL", "EG_StlbBau" };

        readonly Dictionary<string, MethodInfo> _commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, MethodInfo> _functions = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public Host()
        {
            Database db = OpenSampleDrawing();
            HostApplicationServices.WorkingDatabase = db;
            Application.DocumentManager.MdiActiveDocument = new Document(db);

            foreach (string plugIn in PlugIns)
                foreach (Type type in Assembly.Load(plugIn).GetTypes())
                    foreach (MethodInfo method in type.GetMethods())
                    {
                        foreach (CommandMethodAttribute command in method.GetCustomAttributes(typeof(CommandMethodAttribute), false))
                            _commands[command.GlobalName] = method;
                        foreach (LispFunctionAttribute function in method.GetCustomAttributes(typeof(LispFunctionAttribute), false))
                            _functions[function.GlobalName] = method;
                    }
        }

        // Handles: block table 1, model space 2, block Baum 3, then the entities from 4 in the order below.
        static Database OpenSampleDrawing()
        {
            Database db = new Database();
            ObjectId area, tree;
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                BlockTable blocks = (BlockTable)t.GetObject(db.BlockTableId, OpenMode.ForWrite);
                ObjectId baum = blocks.Add(new BlockTableRecord { Name = "Baum" });
                BlockTableRecord model = (BlockTableRecord)t.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                Polyline closed = new Polyline { Closed = true };
                closed.AddVertexAt(0, new Point2d(0, 0), 0, 0, 0);
                closed.AddVertexAt(1, new Point2d(20, 0), 0, 0, 0);
                closed.AddVertexAt(2, new Point2d(20, 12.5), 0, 0, 0);
                closed.XData = new ResultBuffer(
                    new TypedValue(1001, "StadTCAD_NT"), new TypedValue(1000, "Parkplatz"), new TypedValue(1070, (short)3),
                    new TypedValue(1001, "StadTCAD_TB"), new TypedValue(1000, "TB-4711"),
                    new TypedValue(1001, "StadTCAD_LEG"), new TypedValue(1040, 2.5));
                area = model.AppendEntity(closed);

                Polyline open = new Polyline();
                open.AddVertexAt(0, new Point2d(0, 20), 0, 0, 0);
                open.AddVertexAt(1, new Point2d(30, 20), 0, 0, 0);
                model.AppendEntity(open);

                tree = model.AppendEntity(new BlockReference(new Point3d(25, 5, 0), baum) { Rotation = 0.5 });
                model.AppendEntity(new BlockReference(new Point3d(28, 8, 0), baum) { ScaleFactors = new Scale3d(2, 2, 1) });
                model.AppendEntity(new MText { Contents = "Stadtpark", Location = new Point3d(2, 3, 0) });
                model.AppendEntity(new Hatch { PatternName = "ANSI31", PatternScale = 1, PatternAngle = Math.PI / 4 });

                foreach (ObjectId id in model)
                {
                    DBObject entity = t.GetObject(id, OpenMode.ForRead);
                    Console.WriteLine(entity.Handle + " " + entity.GetRXClass().Name);
                }
                t.Commit();
            }

            ProjectModel project = new ProjectModel(db);
            Table table = project.ODTables.Add("Kataster", new FieldDefinitions {
                new FieldDefinition("NR"), new FieldDefinition("FLAECHE"), new FieldDefinition("NAME"), new FieldDefinition("LAGE") });
            table.AddRecord(new Record(new MapValue(7), new MapValue(250.5), new MapValue("Parkplatz"), new MapValue(new Point3d(10, 6, 0))), area);
            table.AddRecord(new Record(new MapValue(12), new MapValue(0.8), new MapValue("Linde"), new MapValue(new Point3d(25, 5, 0))), tree);
            HostMapApplicationServices.Application.ActiveProject = project;
            return db;
        }

        public void Run()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                Execute(line.Trim());
        }

        void Execute(string line)
        {
            // An empty line is skipped here, while an empty Enter at AutoCAD's command prompt
            // repeats the last command.
            if (line.Length == 0) return;
            try
            {
                MethodInfo method;
                if (line.StartsWith("("))
                {
                    List<TypedValue> args = new List<TypedValue>();
                    string name = ParseCall(line, args);
                    if (!_functions.TryGetValue(name, out method))
                        Console.WriteLine("; error: no function definition: " + name.ToUpper());
                    else
                        Console.WriteLine(Print(Invoke(method, args.Count == 0 ? null : new ResultBuffer(args.ToArray())) as ResultBuffer));
                }
                else if (_commands.TryGetValue(line, out method))
                {
                    Invoke(method);
                    Console.WriteLine();
                }
                else
                    Console.WriteLine("Unknown command \"" + line.ToUpper() + "\".");
            }
            catch (System.Exception e)
            {
                // An exception from a plug-in method, whether a command or a LISP function, is
                // printed as one "; error:" line and the loop reads on; AutoCAD shows an unhandled
                // exception from a .NET command in a dialog instead.
                Console.WriteLine("; error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
            }
        }

        // One instance of each class with instance methods, kept for the whole run, as AutoCAD keeps one per document.
        object Invoke(MethodInfo method, params object[] args)
        {
            object target = null;
            if (!method.IsStatic && !_instances.TryGetValue(method.DeclaringType, out target))
                _instances[method.DeclaringType] = target = Activator.CreateInstance(method.DeclaringType);
            return method.Invoke(target, args);
        }

        // Reads "(NAME arg ...)": strings in double quotes, nil, integers as Int16, reals as Double.
        static string ParseCall(string line, List<TypedValue> args)
        {
            // Only flat calls are read: a nested list or a quoted symbol fails as a bad argument,
            // where AutoLISP would evaluate it.
            string name = null;
            for (int i = 1; ; )
            {
                if (i >= line.Length) throw new FormatException("malformed list on input");
                if (char.IsWhiteSpace(line[i])) { i++; continue; }
                if (line[i] == ')') return name;
                if (line[i] == '"')
                {
                    StringBuilder text = new StringBuilder();
                    for (i++; line[i] != '"'; i++)
                        text.Append(line[i] == '\\' ? line[++i] : line[i]);
                    args.Add(new TypedValue((int)LispDataType.Text, text.ToString()));
                    i++;
                    continue;
                }
                int start = i;
                while (i < line.Length && !char.IsWhiteSpace(line[i]) && line[i] != ')') i++;
                string atom = line.Substring(start, i - start);
                short integer;
                double real;
                if (name == null) name = atom;
                else if (atom.Equals("nil", StringComparison.OrdinalIgnoreCase)) args.Add(new TypedValue((int)LispDataType.Nil, null));
                else if (short.TryParse(atom, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer)) args.Add(new TypedValue((int)LispDataType.Int16, integer));
                else if (double.TryParse(atom, NumberStyles.Float, CultureInfo.InvariantCulture, out real)) args.Add(new TypedValue((int)LispDataType.Double, real));
                else throw new FormatException("bad argument: " + atom);
            }
        }

        // Prints a result as LISP does: one value as it is, several as a list, none as nil.
        static string Print(ResultBuffer result)
        {
            if (result == null) return "nil";
            List<string> items = new List<string>();
            foreach (TypedValue value in result)
            {
                string text = Convert.ToString(value.Value, CultureInfo.InvariantCulture);
                if (value.Value == null) text = "nil";
                else if (value.TypeCode == (int)LispDataType.Text) text = "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                items.Add(text);
            }
            return items.Count == 1 ? items[0] : "(" + string.Join(" ", items) + ")";
        }
    }

    static class Program
    {
        static void Main()
        {
            new Host().Run();
        }
    }
}
