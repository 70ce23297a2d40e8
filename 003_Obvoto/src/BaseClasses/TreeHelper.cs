using System.Collections.Generic;

namespace BaseClasses.TreeHelper
{
    /// <summary>A node of a tree that lists its children.</summary>
    public interface ITreeNode
    {
        IEnumerable<ITreeNode> Children { get; }
    }

    /// <summary>Walks a tree of ITreeNode.</summary>
    public static class TreeNodeHelper<T> where T : ITreeNode
    {
        /// <summary>
        /// The root, then its children, then theirs, level by level; children that are no T are
        /// passed over with their subtrees.
        /// </summary>
        public static IEnumerable<T> GetAllNodesBreadthFirst(T root)
        {
            Queue<T> queue = new Queue<T>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                T node = queue.Dequeue();
                yield return node;
                if (node.Children == null)
                    continue;
                foreach (ITreeNode child in node.Children)
                {
                    if (child is T typed)
                        queue.Enqueue(typed);
                }
            }
        }
    }
}
