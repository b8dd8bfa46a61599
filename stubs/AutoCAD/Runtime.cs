// Stand-in for the host: the part of AutoCAD's Autodesk.AutoCAD.Runtime namespace that the plug-ins call.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; private set; }
    }

    public enum LispDataType
    {
        Double = 5001,
        Int16 = 5003,
        Text = 5005,
        Nil = 5019
    }

    public class RXClass
    {
        /// <summary>
        /// RXClass is built from a name here; AutoCAD's RXClass has no public constructor.
        /// </summary>
        public RXClass(string name) { Name = name; }
        public string Name { get; private set; }
    }
}
