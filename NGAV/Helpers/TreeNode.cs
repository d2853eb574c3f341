using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NGAV.Helpers
{
    /// <summary>
    /// A generic tree used to keep process trees. Depth is counted from this node, where the root
    /// is 0.
    /// </summary>
    public class TreeNode<T>
    {
        public T Value { get; private set; }
        public List<TreeNode<T>> Children { get; private set; }
        public TreeNode<T> Parent { get; set; }
        public int Depth { get; set; }


        public TreeNode(T value)
        {
            Value = value;
            Children = new List<TreeNode<T>>();
            Depth = 0;
        }
        /// <summary>
        /// init new node, set list of children and init depth
        /// </summary>
        /// <param name="value">new node to initlaized</param>
        /// <returns></returns>
        public TreeNode<T> AddChild(T value)
        {
            //initlize new node
            TreeNode<T> node = new TreeNode<T>(value);
            //set node parent
            node.Parent = this;
            //set node depth
            node.Depth = node.Parent.Depth + 1;
            //set add node to children in inverted order to fid first backchild first
            Children.Insert(0, node);
            return node;
        }
        /// <summary>
        /// Move all the nodes as a group to the Children list. It returns a list of the moved TreeNodes
        /// </summary>
        /// <param name="nodes"></param>
        /// <returns></returns>
        public TreeNode<T>[] MoveNodes(IEnumerable<TreeNode<T>> nodes)
        {
            // A null collection returns null rather than an empty array.
            if (nodes is null)
            {
                return null;
            }

            // The Depth of moved nodes and of their subtrees is recalculated. MoveNode appends
            // to the end, while AddChild inserts at the front.
            return nodes.Select(MoveNode).ToArray();
        }
        /// <summary>
        /// The current node is deleted from it's parent's children
        /// </summary>
        /// <returns></returns>
        public bool Delete()
        {
            // Calling this on a root node throws, because Parent is null.
            return Parent.RemoveChild(this);
        }
        /// <summary>
        /// Remove given node from the Children list
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool RemoveChild(TreeNode<T> node)
        {
            return Children.Remove(node);
        }
        /// <summary>
        /// Try to find a node with specific value in the current node's sub-tree
        /// </summary>
        /// <param name="match"></param>
        /// <param name="outValue"></param>
        /// <returns>If a node was found, outValue will be the same node. Otherwise, outValue will be null.</returns>
        public bool TryFind(Predicate<T> match, out TreeNode<T> outValue)
        {
            outValue = null;

            // Find keeps searching later siblings after a match. Since outValue is only ever set
            // when a node matches, the last match in traversal order wins, not the first.
            Find(match, ref outValue);

            return outValue != null;
        }

        public string Print()
        {
            StringBuilder stringBuilder = new StringBuilder();
            Print(string.Empty, ref stringBuilder);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// get an ancestors of an object for specific depth
        /// </summary>
        /// <param name="requestedDepth"></param>
        /// <param name="Ancestor"></param>
        /// <param name="rootCondition"></param>
        /// <returns></returns>
        public bool GetAncestor(int requestedDepth, ref TreeNode<T> Ancestor, Predicate<T> rootCondition)
        {
            // On return Ancestor points to the node reached, even when the method returns false.
            Ancestor = this;
            if (this.Depth < requestedDepth)
            {
                return false;
            }
            // The walk climbs requestedDepth levels, stopping early when rootCondition holds. For
            // example, at depth 5 a request of 2 returns the node at depth 3.
            while (requestedDepth != 0 && !rootCondition(Ancestor.Value))
            {
                Ancestor = Ancestor.Parent;
                requestedDepth--;
            }
            // The result is true only when the full distance was climbed and the tree root was not
            // reached.
            return requestedDepth == 0 && Ancestor.Depth != 0;

        }
        /// <summary>
        /// print object and its child iterate recuresevly
        /// </summary>
        /// <param name="space"></param>
        /// <param name="sb"></param>
        protected void Print(string space, ref StringBuilder sb)
        {
            sb.Append(space + Value.ToString() + Environment.NewLine);
            space += "---";
            foreach (TreeNode<T> child in Children)
            {
                child.Print(space, ref sb);
            }
        }
        /// <summary>
        /// clear all children objects
        /// </summary>
        public void Clear()
        {
            Children.Clear();
        }
        /// <summary>
        /// Find the first node in the sub-tree that matches the requested value. 
        /// </summary>
        /// <param name="match"></param>
        /// <param name="outValue">If the function was unable to find a match, the value will be set to null</param>
        protected void Find(Predicate<T> match, ref TreeNode<T> outValue)
        {
            if (match(Value))
            {
                outValue = this;
                return;
            }

            foreach (TreeNode<T> child in Children)
            {
                child.Find(match, ref outValue);
            }
        }
        /// <summary>
        /// The node nwill be removed from it's current parent and it will be placed in the Children list of the current node.
        /// If the node is null, this function will return null. If the current node is the same as the moved node, nothing happens.
        /// The newly added node will be returend.</summary>
        /// <param name="node"></param>
        /// <returns></returns>
        protected TreeNode<T> MoveNode(TreeNode<T> node)
        {
            if (node is null)
            {
                return null;
            }
            if (ReferenceEquals(node, this))
            {
                return node;
            }

            // Delete needs a parent, so moving a parentless root node throws.
            node.Delete();
            node.Parent = this;
            SetDepth(node, Depth + 1);
            Children.Add(node);
            return node;
        }

        private static void SetDepth(TreeNode<T> node, int depth)
        {
            node.Depth = depth;
            foreach (TreeNode<T> child in node.Children)
            {
                SetDepth(child, depth + 1);
            }
        }
        /// <summary>
        /// Flatten all the object to IEnumrator - remove levels of hierachy
        /// </summary>
        /// <returns></returns>
        public IEnumerable<T> Flatten()
        {
            // Union removes duplicate values, so equal values that appear in different nodes come
            // out only once.
            return new T[] { Value }.Union(Children.SelectMany(x => x.Flatten()));
        }

    }
}
