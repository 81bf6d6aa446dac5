/*
 * Registers this type with NodeMethods in its static constructor and declares a ShowProperty
 * definition field.
 */
using O2Lib;
using O2Handler.Components;
using O2Handler.Namespaces;

namespace O2Handler
{
    public class NodeMethods_O2HandlerCore : NodeMethods
    {
        static NodeMethods_O2HandlerCore()
        {
            NodeMethods.Register(typeof(NodeMethods_O2HandlerCore));
        }

        public static readonly NodeMethods.Def ShowProperty;
    }
}
