/*
 * Outcome codes for an install action: zero for success, one for failure.
 */
namespace TelroDor.ToolClasses
{
    public enum InstallActionResult
    {
        Sucess = 0, Failed = 1
    }
}
