// Stand-in for the host: AutoCAD's active document and its command line. The editor writes to
// standard output and reads its prompts' answers, handles in hex, from standard input; an empty
// answer cancels the prompt.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Application
    {
        static readonly DocumentCollection _documents = new DocumentCollection();
        public static DocumentCollection DocumentManager { get { return _documents; } }
        /// <summary>
        /// This only flushes standard output, where AutoCAD redraws the screen.
        /// </summary>
        public static void UpdateScreen() { Console.Out.Flush(); }
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
    }

    public class Document
    {
        public Document(Database database) { Database = database; Editor = new Editor(database); }
        public Database Database { get; private set; }
        public Editor Editor { get; private set; }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        readonly Database _database;
        internal Editor(Database database) { _database = database; }

        public void WriteMessage(string message) { Console.Write(message); }

        public PromptSelectionResult GetSelection()
        {
            List<ObjectId> ids = new List<ObjectId>();
            foreach (string handle in Prompt("Select objects: ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                ids.Add(Find(handle));
            return new PromptSelectionResult(ids.Count == 0 ? null : new SelectionSet(ids.ToArray()));
        }

        public PromptEntityResult GetEntity(string message)
        {
            string handle = Prompt(message + ": ").Trim();
            // A handle that is not hex, or not in the drawing, throws here, where AutoCAD's
            // GetEntity asks again after a miss.
            return new PromptEntityResult(handle.Length == 0 ? new ObjectId() : Find(handle));
        }

        string Prompt(string message)
        {
            WriteMessage("\n" + message);
            return Console.ReadLine() ?? "";
        }

        ObjectId Find(string handle)
        {
            return _database.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0);
        }
    }

    /// <summary>
    /// AutoCAD's PromptStatus has more members than these two, such as Error and None.
    /// </summary>
    public enum PromptStatus { OK, Cancel }

    public class SelectionSet
    {
        readonly ObjectId[] _ids;
        internal SelectionSet(ObjectId[] ids) { _ids = ids; }
        public int Count { get { return _ids.Length; } }
        public ObjectId[] GetObjectIds() { return _ids; }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(SelectionSet value) { Value = value; }
        public SelectionSet Value { get; private set; }
        public PromptStatus Status { get { return Value == null ? PromptStatus.Cancel : PromptStatus.OK; } }
    }

    public class PromptEntityResult
    {
        internal PromptEntityResult(ObjectId objectId) { ObjectId = objectId; }
        public ObjectId ObjectId { get; private set; }
        public PromptStatus Status { get { return ObjectId.Target == null ? PromptStatus.Cancel : PromptStatus.OK; } }
    }
}
