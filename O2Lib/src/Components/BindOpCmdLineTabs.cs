/*
 * Hands the tab container its command lines: each new BindOpCmdLine gets the same resolver,
 * default finder and default target given to the constructor.
 */
namespace O2Lib.Components
{
    using System;

    public class BindOpCmdLineTabs : OpCmdLineTabs<BindOpCmdLine>
    {
        private readonly NodeResolver resolver;
        private readonly IFinder defaultFinder;
        private readonly INode defaultTarget;

        public BindOpCmdLineTabs(NodeResolver resolver, IFinder defaultFinder, INode defaultTarget)
        {
            // Only resolver is checked; defaultFinder and defaultTarget may be null and are passed
            // on as given.
            if (resolver == null) throw new ArgumentNullException("resolver");

            this.resolver = resolver;
            this.defaultFinder = defaultFinder;
            this.defaultTarget = defaultTarget;
        }

        protected override BindOpCmdLine NewOpCmdLine() 
        { 
            return new BindOpCmdLine(resolver, defaultFinder, defaultTarget); 
        }
    }
}
