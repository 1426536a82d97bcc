namespace CVMenus
{
    using CVUtils;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// The control of the Function Call Tree window: the function call tree of the active
    /// CodeVisionAVR project, read from its .fct file (one function a line, each call one tab
    /// deeper than its caller).
    /// </summary>
    public class FunctionCallTreeView : UserControl
    {
        // The Function Call Tree window is single instance
        private static FunctionCallTreeView instance;

        private readonly TreeView treeView = new TreeView();

        public FunctionCallTreeView()
        {
            treeView.Dock = DockStyle.Fill;
            Controls.Add(treeView);
            // The static methods always work on the most recently created view.
            instance = this;
        }

        /// <summary>
        /// Fills the tree from the active project's .fct file; the file is read again when reload is set.
        /// </summary>
        public static void DisplayFunctionCallTree(bool reload)
        {
            // Without reload a filled tree is kept as it is; before any view exists there is
            // nothing to fill.
            if ((instance == null) || (!reload && (instance.treeView.Nodes.Count > 0)))
                return;

            // Cleared before the project checks, so a project that is not CodeVisionAVR, or one
            // with no .fct, leaves the tree empty.
            ClearFunctionCallTree();

            bool IsCodeVisionProject = false;
            var proj = ProjectUtils.GetActiveProject(ref IsCodeVisionProject);

            if (!IsCodeVisionProject || (proj == null))
                return;

            var FctFileName = Path.ChangeExtension(proj.FullName, ".fct");
            if (!File.Exists(FctFileName))
                return;

            // callers[i]: where a function called at depth i goes
            var callers = new List<TreeNodeCollection> { instance.treeView.Nodes };
            foreach (var line in File.ReadAllLines(FctFileName))
            {
                var function = line.TrimStart('\t');
                if (function.Trim().Length == 0)
                    continue;

                // Leading tabs give the depth, capped at one below the deepest open node. After
                // "main" at depth 0, callers has 2 entries, so a line with 3 tabs gets depth
                // min(3, 1) = 1 and becomes a child of main.
                int depth = System.Math.Min(line.Length - function.Length, callers.Count - 1);
                // Drops the deeper levels so that a sibling line does not attach under the
                // previous line's subtree.
                callers.RemoveRange(depth + 1, callers.Count - depth - 1);
                callers.Add(callers[depth].Add(function.Trim()).Nodes);
            }
            instance.treeView.ExpandAll();
        }

        public static void ClearFunctionCallTree()
        {
            if (instance != null)
                instance.treeView.Nodes.Clear();
        }
    }
}
