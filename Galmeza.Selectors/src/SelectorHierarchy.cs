/*
 * A chain of selectors, one per level, in which each selector's matches become the next one's
 * input nodes. For "ul li", the first level finds ul nodes reached from the start node and the
 * second finds li nodes below those.
 */
using System.Collections.Generic;

namespace Galmeza.Selectors
{
    public class SelectorHierarchy : List<Selector>
    {
        public SelectorHierarchy()
            : base()
        {
        }

        public List<T> GetMatchingNodes<T>(T node, ISelectable<T> selectable)
        {
            List<T> nodes = new List<T>();
            nodes.Add(node);

            return GetMatchingNodes(nodes, selectable);
        }

        public List<T> GetMatchingNodes<T>(List<T> nodes, ISelectable<T> selectable)
        {
            List<T> currentNodes = nodes;

            foreach (Selector selector in this)
            {
                currentNodes = selector.GetMatchingNodes(currentNodes, selectable);
                // Stops once a level matches nothing, because later levels would have no input.
                if (currentNodes.Count == 0)
                    break;
            }

            return currentNodes;
        }
    }
}
