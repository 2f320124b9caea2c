using System.Windows;
using System.Windows.Interop;

using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace PeldeVia.UI
{
    /// <summary>
    /// Windows that can switch a sunglass overlay on and off.
    /// </summary>
    interface ISunglassWindow
    {
        void SunglassOn();
        void SunglassOff();
    }
}
