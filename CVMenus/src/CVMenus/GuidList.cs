/*
 * Holds the GUID strings and command ID shared by the package, its command set, a debug command
 * and the function call tree window.
 */
using System;

namespace CVMenus
{
    static class GuidList
    {
        public const string guidCVMenusPkgString = "ab1f98ba-6fb8-4fc5-b69a-a5be7790ce39";
        public const string guidCommandSetString = "7a9ed740-56b2-4d9d-9869-d9a01eacf21f";

        public const string guidATStartDebug = "{99AECED6-12F2-43A5-926F-A5FAE70D058D}";
        public const int cmdidATStartDebug = 0x130;

        public const string guidFunctionCallTreeWin = "91ba9196-e91b-44cd-ac89-11f71e63a58e";
        /// <summary>
        /// Same GUID as guidFunctionCallTreeWin, written with braces.
        /// </summary>
        public const string guidFunctionCallTreeItem = "{91ba9196-e91b-44cd-ac89-11f71e63a58e}";

        public static readonly Guid guidCVMenusCmdSet = new Guid(guidCommandSetString);
    };
}
