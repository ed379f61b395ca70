using Installer.InstallerUtil;

namespace Installer
{
    // All main UI form (page) need to implement this interface
    public interface IPageInFrame
    {
        bool CanExecuteBackPage();

        bool CanExecuteNextPage();
        /// <summary>
        /// May have side effects: UninstallConfigPage starts cancelling its broker when asked this.
        /// </summary>
        bool CanCancel();
    }
}
