/*
 * Lets InstallUtil register this assembly's MMC snap-in through SnapInInstaller.
 */
using System.ComponentModel;
using Microsoft.ManagementConsole;

namespace LBPSettingUI {
    [RunInstaller(true)]
    public class InstallUtilSupport : SnapInInstaller {
        public InstallUtilSupport(){}
    }
}
