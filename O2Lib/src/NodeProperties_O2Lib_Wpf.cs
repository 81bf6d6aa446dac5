/*
 * Declares a NodeProperties subclass that adds no members of its own.
 */
using O2Lib.Components;

namespace O2Lib
{
    public class NodeProperties_O2Lib_Wpf : NodeProperties
    {
    }
}
