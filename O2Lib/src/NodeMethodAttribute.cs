/*
 * Marks a method for exposure as a node method, carrying its run mode and an optional name.
 */
using System;

namespace O2Lib
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NodeMethodAttribute : Attribute
    {
        private NodeMethodModes methodMode;
        private string name;

        /// <summary>
        /// A method run on the calling thread, named after itself.
        /// </summary>
        public NodeMethodAttribute()
            : this(NodeMethodModes.SyncMethod, null)
        {
        }

        public NodeMethodAttribute(NodeMethodModes mode)
            : this(mode, null)
        {
        }

        /// <summary>
        /// name may be null, as both shorter constructors pass it.
        /// </summary>
        public NodeMethodAttribute(NodeMethodModes mode, string name)
        {
            this.methodMode = mode;
            this.name = name;
        }

        public NodeMethodModes MethodMode
        {
            get { return this.methodMode; }
        }

        public string Name
        {
            get { return this.name; }
        }
    }
}
