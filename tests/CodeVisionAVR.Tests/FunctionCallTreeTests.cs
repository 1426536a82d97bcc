/*
 * Tests for the Function Call Tree tool window. Each test writes a .fct file in which tab depth
 * gives call depth, shows the tree by menu command or by opening the solution, and compares the
 * TreeView with a compact text shape. The registry value FunctionCallTreeVisible under Settings
 * records whether the window opens with the solution. The base class puts that value back after
 * each test.
 */
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace CodeVisionAVR.Tests
{
    public class FunctionCallTreeTests : StudioTest
    {
        /// <summary>
        /// Key of the tool window in Studio.ToolWindows.
        /// </summary>
        private const string Window = "{91ba9196-e91b-44cd-ac89-11f71e63a58e}";

        /// <summary>
        /// Writes the open-with-solution flag under HKCU, where the next Studio.Open reads it.
        /// CreateSubKey makes the key if it is absent.
        /// </summary>
        private static void SetVisibleOnOpening(int visible)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Settings))
                key.SetValue("FunctionCallTreeVisible", visible);
        }

        /// <summary>
        /// Reads the flag back. The cast to int throws if the value is missing.
        /// </summary>
        private static int VisibleOnOpening()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Settings))
                return (int)key.GetValue("FunctionCallTreeVisible");
        }

        private TreeView Tree
        {
            // The TreeView is the first child of the window's first child control. Any other
            // layout makes this cast fail.
            get { return (TreeView)Studio.ToolWindows[Window].Controls[0].Controls[0]; }
        }

        /// <summary>
        /// Flattens the tree into text: a leaf gives its text, a parent gives its text and then its
        /// children in parentheses, and siblings are split by spaces. For example, main with
        /// children init and loop, where init has port_init, gives "main(init(port_init) loop)".
        /// </summary>
        private static string Shape(TreeNodeCollection nodes)
        {
            return string.Join(" ", nodes.Cast<TreeNode>().Select(n => n.Nodes.Count == 0 ? n.Text : n.Text + "(" + Shape(n.Nodes) + ")"));
        }

        [Fact]
        public void CommandShowsTheTreeOfTheFctFile()
        {
            Create("main.c");
            Write("p.fct", "main\n\tinit\n\t\tport_init\n\t\tadc_init\n\tloop\n\t\tread_adc\ntimer0_isr\n\tread_adc\n");

            Assert.True(Studio.Menu("DisplayFunctionCallTreeBtn1"));

            const string tree = "main(init(port_init adc_init) loop(read_adc)) timer0_isr(read_adc)";
            Assert.True(Studio.ToolWindows[Window].Visible);
            Assert.Equal(tree, Shape(Tree.Nodes));
            // The file is cut down, yet refreshing with false must leave the loaded tree as it
            // was. After the file is deleted, refreshing with true must clear it, so only true
            // reloads.
            Write("p.fct", "main\n");
            CVMenus.FunctionCallTreeView.DisplayFunctionCallTree(false);
            Assert.Equal(tree, Shape(Tree.Nodes));
            System.IO.File.Delete(PathOf("p.fct"));
            CVMenus.FunctionCallTreeView.DisplayFunctionCallTree(true);
            Assert.Empty(Tree.Nodes);
        }

        [Fact]
        public void TreeFollowsTheSolutionAndKeepsItsVisibility()
        {
            Create("main.c");
            Write("p.fct", "main\n\tinit\n");
            Studio.CloseSolution();
            SetVisibleOnOpening(1);

            Studio.Open(PathOf("p.cproj"));
            Assert.True(Studio.ToolWindows[Window].Visible);
            Assert.Equal("main(init)", Shape(Tree.Nodes));

            Studio.ToolWindows[Window].Close();
            Studio.CloseSolution();
            Assert.Empty(Tree.Nodes);
            Assert.Equal(0, VisibleOnOpening());

            Studio.Open(PathOf("p.cproj"));
            Assert.False(Studio.ToolWindows[Window].Visible);
            Assert.Empty(Tree.Nodes);
        }
    }
}
