/*
 * Holds the package and command set identifiers as string constants, plus a command group and
 * command id named ATStartDebug.
 */
namespace ToolchainProvider {
    using System;

    /// <summary>
    /// Contains a list of all guids for this package.
    /// </summary>
    static class GuidList {
        public const string guidAvrStudioToolchainExtensionPackageString = "44caabd0-f67b-46b7-af4d-6b9f9b080f98";

        public const string guidAvrStudioToolchainExtensionPackageCmdSetString = "9d27c4ef-7889-44d4-aa6f-7a8d03515a0c";
        /// <summary>
        /// Parsed once from the string constant above when the class is first used.
        /// </summary>
        public static readonly Guid guidAvrStudioToolchainExtensionPackageCmdSet = new Guid(guidAvrStudioToolchainExtensionPackageCmdSetString);

        public const string guidATStartDebug = "{99AECED6-12F2-43A5-926F-A5FAE70D058D}";

        public const int cmdidATStartDebug = 0x130;
    };
}
