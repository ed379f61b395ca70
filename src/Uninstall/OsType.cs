/*
 * Lists the Windows versions an OS check can report, bracketed by NotSet and NotValid.
 */
namespace Installer
{
    public enum OSType
    {
        NotSet,
        WindowsXP,
        WindowsServer2003,
        WindowsVista,
        WindowsServer2008,
        Windows7,
        WindowsServer2008R2,
        Windows8,
        WindowsServer2012,        
        NotValid
    }
}
