/*
 * Builds and searches category trees. GetCategorys turns a category string into segment paths.
 * TreeNode.AddLeaf walks or creates child nodes along one path and stores the target at its end.
 * GetChildNode follows a slash path back down from a root.
 */
using System;
using System.Xml.XPath;
using System.Windows;
using System.Collections;
using System.Collections.Generic;
using System.Reflection.Emit;
using Quarovan.WPFLib.Common;
using Quarovan.WPFLib.Common.PhotoMovie;
using Quarovan.WPFLib.Model.PhotoMovie;
using Quarovan.WPFLib.ViewModels.PhotoMovie;
using Quarovan.WPFLib.Control.PhotoMovie;


namespace Quarovan.WPFLib.AppHandler
{
    public static class TreeHelper
    {
        /// <summary>
        /// Splits on ';' into one path per entry, then splits each path on '/'. If there are two or
        /// more entries and the first is wrapped in brackets, it becomes a prefix for the rest. For
        /// example, "[Photo];Frame/Simple;Text" gives {Photo,Frame,Simple} and {Photo,Text}. A null
        /// or empty string gives one empty path. "[X]" on its own stays a plain path.
        /// </summary>
        public static string[][] GetCategorys(string category)
        {
            List<string[]> retlist = new List<string[]>();
            if (string.IsNullOrEmpty(category))
                return new string[][]{new string[0]};
            string[] data = category.Split(';');
            string prefix = string.Empty;
            int pos = 0;
            if ((data.Length >= 2)&&(data[0].Length > 0)&&(data[0][0] == '[')&&(data[0][data[0].Length - 1] == ']'))
            {
                prefix = data[0].Substring(1, data[0].Length - 2);
                pos = 1;
            }
            for (int i = pos; i < data.Length; i++)
            {
                if (string.IsNullOrEmpty(prefix))
                    retlist.Add(data[i].Split('/'));
                else
                {
                    string[] split = (prefix + '/' + data[i]).Split('/');
                    retlist.Add(split);
                }
            }
            return retlist.ToArray();
        }
        /// <summary>
        /// Looks up one segment at a time. For "A/B" it finds child A of root, then B under A. It
        /// returns null at the first missing segment.
        /// </summary>
        public static TreeNode GetChildNode( TreeNode root, string path )
        {
            string[] Tokens = path.Split( '/' );
            TreeNode curnode = null;
            for( int i = 0; i < Tokens.Length; i++ )
            {
                if( curnode == null )
                    curnode = root.GetNode( Tokens[i] );
                else
                    curnode = curnode.GetNode( Tokens[i] );
                if( curnode == null )
                    return null;
            }
            return curnode;
        }
    }

    /// <summary>
    /// MyList holds child nodes and leaves mixed in insertion order, while the hashtable indexes
    /// only the child nodes by name.
    /// </summary>
    public class TreeNode
    {
        public TreeNode()
        { MyList = new List<object>(); tree = new System.Collections.Hashtable( 11 ); }
        public TreeNode GetNode( string name )
        { return tree[name] as TreeNode; }
        /// <summary>
        /// Returns child nodes in insertion order. Nodes returns the same children copied from the
        /// hashtable, in hash order.
        /// </summary>
        public TreeNode[] GetNodes()
		{		
            List<TreeNode> list = new List<TreeNode>();
            foreach( object obj in MyList )
            {
                TreeNode node = obj as TreeNode;
                if( null != node )
                    list.Add( node );
            }
            return list.ToArray();
		}
        /// <summary>
        /// Skips null entries, whereas Leafs keeps them.
        /// </summary>
        public object[] GetLeafs()
        {
            List<Object> list = new List<object>();
            foreach( object obj in MyList )
                if( ( !(obj is TreeNode) ) && (null != obj) )
                    list.Add( obj );
            return list.ToArray();
        }
        public void AddLeaf( object target, string[] node )
        { AddLeaf( target, node, 0 ); }
        /// <summary>
        /// Recurses one segment per call. For {A,B}, the target lands in MyList of A's child B. A
        /// path that is already used up stores the target here, and adding the same target twice
        /// stores it twice.
        /// </summary>
        public void AddLeaf( object target, string[] node, int pos )
        {
            if( node.Length == pos )
            {
                MyList.Add(target);
                return;
            }
            AddNode( node[pos] ).AddLeaf( target, node, pos + 1 );
        }
        /// <summary>
        /// Reuses an existing child with this name, so repeated categories share one node.
        /// </summary>
        protected TreeNode AddNode( string node )
        {
            TreeNode nc = tree[node] as TreeNode;
            if( nc != null )
                return nc;
            TreeNode TnTmp = new TreeNode();
            TnTmp.Name = node;
            tree.Add( node, TnTmp );
            MyList.Add(TnTmp);
            return TnTmp;
        }

        public string Name { get; set; }
        public System.Collections.Generic.IList<object> MyList { get; private set; }
        public TreeNode[] Nodes
        {
            get 
            {
                TreeNode[] result = new TreeNode[tree.Count];
                tree.Values.CopyTo( result, 0 );
                return result;
            }
        }
        public object[] Leafs
        {
            get
            {
                List<object> result = new List<object>();
                foreach (object obj in MyList)
                    if( !(obj is TreeNode ) )
                        result.Add( obj );
                return result.ToArray();
            }
        }
        public Hashtable NodeHash { get { return tree; } }

        private Hashtable tree;
    };
}
