/*
 * Defines a generic tree node with a fixed name and value, a list of children and a free-form tag.
 * Children are created only through AddNode, which links the new node's Parent back to this node.
 * RemoveNode and ClearNodes take children off the list but do not reset their Parent.
 */
using System.Collections.Generic;

namespace JaltaTec.DalveRa
{
    public class TreeNode<T>
    {
        private readonly string nodeName;
        private readonly T nodeValue;
        private readonly List<TreeNode<T>> children = new List<TreeNode<T>>();
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private TreeNode<T> parent;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private object tag;

        public TreeNode()
        {
            // A parameterless node gets a fixed default name and default(T) as its value.
            nodeName = Strings.GetString(29177);
            nodeValue = default(T);
        }

        public TreeNode(string name, T value)
        {
            nodeName = name;
            nodeValue = value;
        }

        public TreeNode<T> this[int i]
        {
            // Throws ArgumentOutOfRangeException when i is outside 0..Nodes.Count-1.
            get { return children[i]; }
        }

        public TreeNode<T> Parent
        {
            get { return parent; }
            private set { parent = value; }
        }

        public string Name
        {
            get { return nodeName; }
        }

        public T Value
        {
            get { return nodeValue; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<TreeNode<T>> Nodes
        {
            // The wrapper reads the live list, so children added later show through it, while
            // callers cannot change the list.
            get { return children.AsReadOnly(); }
        }

        public TreeNode<T> AddNode(string name, T value)
        {
            var o = new TreeNode<T>(name, value) { Parent = this };
            children.Add(o);
            return o;
        }

        public bool RemoveNode(TreeNode<T> node)
        {
            // Matching uses Equals, which this class does not override, so only the same instance
            // is removed; it returns false if the node is not a child.
            return children.Remove(node);
        }

        public void ClearNodes()
        {
            children.Clear();
        }
    }
}
