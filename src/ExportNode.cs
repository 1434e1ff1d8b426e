/*
 * Tree of models recorded during the export traversal. Only CreateRoot makes a node without a
 * model. Every other node is created through NewChild on its parent, which sets the parent link
 * and appends the node to the parent's Children.
 */
using System.Collections.Generic;
using Elravo.ModelFramework;

namespace Elravo.Reporting.XmlContentExport
{
    public class ExportNode
    {
        public ExportNode Parent { get; private set; }

        public BaseModel Object { get; private set; }

        public List<ExportNode> Children { get; private set; }

        public ExportNode NewChild(BaseModel aObj)
        {
            ExportNode lChild = new ExportNode() { Object = aObj, Parent = this };
            Children.Add(lChild);
            return lChild;
        }

        public static ExportNode CreateRoot() { return new ExportNode(); }

        private ExportNode()
        {
            // The root's parent is the root itself, so stepping up from the root stays on the root
            // instead of reaching null.
            Parent = this; // avoid NullReference
            Object = null;
            Children = new List<ExportNode>();
        }

        public override string ToString()
        {
            if (Object != null) { return Object.GetType().Name; }
            return "Unknown";
        }
    }
}
