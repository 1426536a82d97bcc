using CVMenus;
using Microsoft.VisualStudio.Shell;
using System;
using System.Runtime.InteropServices;

namespace CVMenus
{
    /// <summary>
    /// This class implements the tool window exposed by this package and hosts a user control.
    /// </summary>
    [Guid(GuidList.guidFunctionCallTreeWin)]
    public class FunctionCallTree : ToolWindowPane
    {
        public FunctionCallTreeView control;

        public FunctionCallTree() : base(null)
        {
            Caption = "Function Call Tree";
            BitmapResourceID = 900;
            BitmapIndex = 1;
            control = new FunctionCallTreeView();
            // Runs after the view is created, since the static call fills the last view made; the
            // new tree is empty, so passing false still reads the .fct.
            FunctionCallTreeView.DisplayFunctionCallTree(false);
        }

        /// <summary>
        /// This property returns the handle to the user control that should
        /// be hosted in the Tool Window.
        /// </summary>
        override public System.Windows.Forms.IWin32Window Window
        {
            get
            {
                return control;
            }
        }
    }
}
