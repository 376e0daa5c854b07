/*
 * Defines a three-member enumeration whose values default to 0, 1 and 2.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;

namespace JalneTor.LightgunMouse.App
{
    public enum RecordingViewMode
    {
        NormalOnly,
        TheatricalOnly,
        /// <summary>
        /// Both is 2, not a bitwise combination of the other two.
        /// </summary>
        Both
    }
}
