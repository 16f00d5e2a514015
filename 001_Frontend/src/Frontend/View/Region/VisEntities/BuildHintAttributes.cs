using System;

namespace Frontend.View.Region.VisEntities
{
    /// <summary>
    /// Build-tool hints on VisNPCCamp (class merged in, method inlined, method kept under a fixed
    /// name). They carry no run-time behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InternalizeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class SmartInlineAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActualizeAttribute : Attribute
    {
        public string Name { get; private set; }

        public ActualizeAttribute(string _name)
        {
            Name = _name;
        }
    }
}
