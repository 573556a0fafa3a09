/*
 * Finds the longest command in a character tree that matches the input at a position. Each
 * CharNode first tries its child CharNodes, going one character deeper. Longer matches therefore
 * win, and a CmdNode at this depth is used only when no child branch succeeds.
 */
using System;
using System.Collections;

namespace Agilent.SA.Rlbc
{
   public class CharNode : Node
   {
      public char m_char = ' ';
      public CharNode(char c, Node p)
      {
         this.m_char = c;
         this.m_parent = p;
      }
      public CmdNode Parse(string input, int pos)
      {
         char c;
         String u = input.ToUpper();
         if (pos < u.Length)
         {
            c = u[pos];
         }
         else
         {
            // Past the end of the input, '\0' is used so no ordinary character branch matches and
            // the search falls to CmdNode children.
            c = '\0';
         }
         for (int i = 0; i < m_children.Count; i++)
         {
            CharNode n = m_children[i] as CharNode;
            if (n != null)
            {
               if (n.m_char == c)
               {
                  CmdNode n2 = n.Parse(input, pos + 1);
                  if (n2 != null)
                     return n2;
               }
            }
         }
         for (int i = 0; i < m_children.Count; i++)
         {
            if (m_children[i].GetType() == typeof(CmdNode))
            {
               String upCommand;
               String cmdMatchFrom;
               CmdNode tmpN = m_children[i] as CmdNode;
               // Element 6 of the first action list makes the comparison case-sensitive; otherwise
               // both sides are upper-cased. The compared text is the command's length ending just
               // before pos.
               if ((bool)(tmpN.m_commandActions[0] as ArrayList)[6])
               {
                  upCommand = input.Substring(pos - tmpN.m_command.Length, tmpN.m_command.Length);
                  cmdMatchFrom = tmpN.m_command;
               }
               else
               {
                  upCommand = input.Substring(pos - tmpN.m_command.Length, tmpN.m_command.Length).ToUpper();
                  cmdMatchFrom = (tmpN.m_command).ToUpper();
               }
               if (cmdMatchFrom == upCommand)
               {
                  return m_children[i] as CmdNode;
               }
            }
         }
         return null;
      }
   }
}
