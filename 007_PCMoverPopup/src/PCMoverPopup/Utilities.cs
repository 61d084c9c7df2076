using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;

namespace PCmoverPopup
{
    public enum ProductTypes
    {
        ePro = 0,

        eEnterprise = 1,

        eHome = 2,

        eExpress = 3,

        eOEMPro = 4,

        eOEMExpress = 5,

        // business license
        eBusiness = 6,

        // laptop
        eNotebook = 7,

        eUpgradeAssistant = 8
    }
}
