using System;
using System.Collections;
using Agilent.SA.Rlbc;
using Agilent.SA.Types;

namespace Agilent.SA.Rlbc
{
   /// <summary>
   /// Commands are represented by a tree. Characters are
   /// branches. The leafs are CmdNodes which represent
   /// Cmd objects. The Parse method will traverse the
   /// tree and parse from the given index.
   /// The tree is not a true character tree because
   /// two non-sibling branches could have the same character.
   /// </summary>
   public class CmdTree
   {
      private CharNode root;

      public CmdTree()
      {
         // The root holds '\0', which no real command character uses, so paths hang from its
         // children.
         root = new CharNode('\0', null);
      }
      /// <summary>
      /// Create a path from root to the command, and attach a
      /// CmdNode holding the actions to it.
      /// </summary>
      public CmdNode AddCommand(String command, ArrayList actions)
      {
         int pos = 0;
         Node n = root;
         // Paths are built from upper-case characters, which is what CharNode.Parse compares after
         // upper-casing the input.
         foreach (char c in command.ToUpper())
         {
            Node nextN = null;
            for (int i = 0; i < n.m_children.Count; i++)
            {
               // The last matching child is taken; AddCommand itself only adds a CharNode when
               // none matches, so there is at most one per character.
               if (n.m_children[i] is CharNode && (n.m_children[i] as CharNode).m_char == c)
               {
                  nextN = n.m_children[i];
               }
            }
            if (nextN == null)
            {
               nextN = new CharNode(c, n);
               n.m_children.Add(nextN);
            }
            n = nextN;
            // On the last character, a CmdNode with the exact command text is found or added under
            // this node.
            if (pos == command.Length - 1)
            {
               CmdNode curCmd = null;
               for (int i = 0; i < n.m_children.Count; i++)
               {
                  if (n.m_children[i] is CmdNode && (n.m_children[i] as CmdNode).m_command == command)
                  {
                     curCmd = n.m_children[i] as CmdNode;
                  }
               }
               if (curCmd == null)
               {
                  curCmd = new CmdNode(command, n, actions);
                  n.m_children.Add(curCmd);
               }
               else
               {
                  // Adding the same command again appends another action list instead of a second
                  // node, so m_commandActions may hold several lists.
                  curCmd.m_commandActions.Add(actions);
               }
               return curCmd;
            }
            pos++;
         }
         // Reached only for an empty command, which adds nothing.
         return null;
      }
      /// <summary>
      /// Parse the commands from the instr string.
      /// </summary>
      public CmdNode Parse(string instr, int index)
      {
         // Matching starts at index, and the root's children are compared with the character found
         // there.
         return root.Parse(instr, index);
      }
   }
}
