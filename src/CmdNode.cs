/*
 * Leaf of the command tree holding a command string; the constructor stores its first action list
 * inside m_commandActions.
 */
using System.Collections;

namespace Agilent.SA.Rlbc
{
   public class CmdNode : Node
   {
      public ArrayList m_commandActions = null;
      public string m_command = "";

      public CmdNode(string command, Node p, ArrayList actions)
      {
         m_command = command;
         m_parent = p;
         m_commandActions = new ArrayList();
         m_commandActions.Add(actions);
      }
   }
}
