/*
 * Checks command lookup in a CmdTree built by hand, without the host: registered names are found
 * regardless of case and from an offset inside a string of several commands, and an unknown word
 * gives null. The assembly attribute runs all tests in sequence, so no two tests in the document
 * share the host at once.
 */
using System.Collections;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agilent.SA.Rlbc.Tests
{
    public class CommandTreeTests
    {
        // An action list as Parser.AddCommand builds it: element 6 is the case-sensitive flag.
        static ArrayList Actions()
        {
            // Element 7 is the command type; the remaining elements are left null.
            return new ArrayList { null, null, null, null, null, null, false, CmdType.Normal };
        }

        [Fact]
        public void FindsARegisteredCommandAndNoUnknownWord()
        {
            CmdTree tree = new CmdTree();
            tree.AddCommand("CF", Actions());
            tree.AddCommand("CA", Actions());
            tree.AddCommand("IP", Actions());

            Assert.Equal("CF", tree.Parse("cf 100MZ;", 0).m_command);
            // Parsing starts at offset 4, just past "CF?;", so the command found there is IP.
            Assert.Equal("IP", tree.Parse("CF?;IP;", 4).m_command);
            Assert.Null(tree.Parse("XQZ;", 0));
        }
    }
}
