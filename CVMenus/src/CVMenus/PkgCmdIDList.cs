/*
 * Holds the numeric command IDs that Initialize pairs with handlers under the package's
 * command-set GUID. Each value must match the ID of the same command in the menu resource.
 */
namespace CVMenus
{
    internal static class PkgCmdIDList
    {
        public const uint NewProjectCVBtn1 = 0x1;
        public const uint NewProjectCWBtn1 = 0x2;
        public const uint ImportCVProjectBtn1 = 0x3;
        public const uint ToolsCWBtn1 = 0x4;
        public const uint ToolsUploadArduinoBtn1 = 0x5;
        public const uint ToolsUploadBootloaderBtn1 = 0x6;
        public const uint ToolsLCDVisionBtn1 = 0x7;
        public const uint ToolsCVTerminalBtn1 = 0x8;
        /// <summary>
        /// IDs 0x9 to 0xd are toolbar copies of 0x4 to 0x8 in the same order, and 0x16 and 0x17
        /// copy 0x1 and 0x2. Each copy reuses its menu command's handler.
        /// </summary>
        public const uint ToolsCWBtn1Toolbar = 0x9;
        public const uint ToolsUploadArduinoBtn1Toolbar = 0xa;
        public const uint ToolsUploadBootloaderBtn1Toolbar = 0xb;
        public const uint ToolsLCDVisionBtn1Toolbar = 0xc;
        public const uint ToolsCVTerminalBtn1Toolbar = 0xd;
        public const uint ProjectConfigureBtn1 = 0xe;
        public const uint CVAVRHelpBtn1 = 0xf;
        public const uint AboutCVAVRBtn1 = 0x10;
        public const uint CVAVRWebBtn1 = 0x11;
        public const uint LicenseTransferBtn1 = 0x12;
        public const uint LicenseUpgradeBtn1 = 0x13;
        public const uint AddProjectCVBtn1 = 0x14;
        public const uint AddProjectCWBtn1 = 0x15;
        public const uint NewProjectCVToolbarBtn1 = 0x16;
        public const uint NewProjectCWToolbarBtn1 = 0x17;
        public const uint DisplayBuildInfoBtn1 = 0x18;
        public const uint DisplayFunctionCallTreeBtn1 = 0x19;
    }
}
