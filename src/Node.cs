using System.Collections.Generic;
using Agilent.SA.Rlbc;

namespace Agilent.SA.Rlbc
{
   /// <summary>
   /// This is a node in the command tree.
   /// </summary>
   public class Node
   {
      /// <summary>
      /// Null only for the tree root.
      /// </summary>
      public Node m_parent;
      public List<Node> m_children;
      public Node()
      {
         m_children = new List<Node>();
      }
   }
}
