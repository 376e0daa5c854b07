using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using JalneTor.LightgunMouse.Core;
using JalneTor.LightgunMouse.WindowsInput;

namespace JalneTor.LightgunMouse.App
{
    public partial class MainWindow : Window
    {
    }
}
