/*
 * Numbers the programming file types consecutively from 0x0B, so FILETYPE_UBOOT_FULL is 0x0C and
 * FILETYPE_DF_DS is 0x13.
 */
namespace Sdp5ProgrammerCL
{
    public enum FileTypeEnum
    {
        FILETYPE_UBOOT_BASE = 0x0B,
        FILETYPE_UBOOT_FULL,
        FILETYPE_UBOOT_PLUS,
        FILETYPE_SDP5_APP,
        FILETYPE_SDP5_FPGA,
        FILETYPE_KERNEL_FILE,
        FILETYPE_KERNEL_CMD,
        FILETYPE_FILE_LIST,
        FILETYPE_DF_DS
    }
}
