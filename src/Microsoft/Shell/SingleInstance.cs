/*
 * Lets one instance of the application run. The first launch takes a named mutex made from the
 * unique key and opens an IPC channel; a later launch finds the mutex taken, hands its command-line
 * arguments to the first through that channel, and is told to exit. The arguments reach
 * ISingleInstanceApp.SignalExternalCommandLineArgs on the first application's dispatcher.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Shell
{
    /// <summary>
    /// Window messages, as named by NativeMethods.MessageHandler.
    /// </summary>
    internal enum WM
    {
    }

    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private const string ServiceName = "SingleInstanceService";

        private static Mutex instanceMutex;
        private static IpcServerChannel channel;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string identifier = uniqueName + Environment.UserName;
            bool first;
            instanceMutex = new Mutex(true, identifier, out first);
            if (first)
            {
                channel = new IpcServerChannel(identifier);
                ChannelServices.RegisterChannel(channel, true);
                RemotingServices.Marshal(new ArgumentsService(), ServiceName);
            }
            else
            {
                SignalFirstInstance(identifier);
            }
            return first;
        }

        public static void Cleanup()
        {
            if (instanceMutex != null)
            {
                instanceMutex.ReleaseMutex();
                instanceMutex.Close();
                instanceMutex = null;
            }
            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
                channel = null;
            }
        }

        private static void SignalFirstInstance(string identifier)
        {
            IpcClientChannel clientChannel = new IpcClientChannel();
            ChannelServices.RegisterChannel(clientChannel, true);
            ArgumentsService service = (ArgumentsService)RemotingServices.Connect(typeof(ArgumentsService),
                string.Format("ipc://{0}/{1}", identifier, ServiceName));
            service.Deliver(NativeMethods.CommandLineToArgvW(Environment.CommandLine));
        }

        /// <summary>
        /// Published by the first instance; a later instance calls Deliver through the channel.
        /// </summary>
        private class ArgumentsService : MarshalByRefObject
        {
            public void Deliver(string[] args)
            {
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ((TApplication)Application.Current).SignalExternalCommandLineArgs(args);
                }));
            }

            // Lives as long as the channel, not for remoting's default lease.
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }
    }
}
