/*
 * Defines a delegate type for handlers receiving one string message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;

namespace rxpod_wpf
{
    public delegate void ConnMessageEventHandler(string msg);
}
