/*
 * Gives the package its identity GUID; all behaviour comes from CVMenusPackageBase.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;

namespace CVMenus
{
    [Guid(GuidList.guidCVMenusPkgString)]
    public class CVMenusPackage : CVMenusPackageBase { }
}
