/*
 * Guards every call into a general plugin. Each member forwards to the wrapped plugin, and any
 * exception it throws is turned into an ErrorOccur event carrying the plugin and the exception
 * message. The caller then gets a neutral value instead: Guid.Empty, null or nothing. Derived
 * wrappers reuse OnPluginError for their own calls, so all of a plugin's failures reach one event.
 */
using System;
using System.Timers;
using System.Windows.Forms;

using System.Net.Sockets;
using TalnoMex.iHunter.Database;

namespace TalnoMex.iHunter
{
    class PluginWrapper : IPlugin, IDisposable
    {
        /// <summary>
        /// Shared by every member. A null value makes each guarded call fail, and that failure is
        /// then reported through OnPluginError.
        /// </summary>
        private IPlugin plugin = null;
        #region IPlugin 成员

        public PluginWrapper(IPlugin plugin)
        {
            try
            {
                this.plugin = plugin;
            }
            catch (Exception e)
            {
                OnPluginError(e);
            }
        }

        public IPlugin Plugin
        {
            get
            {
                return plugin;
            }
        }

        /// <summary>
        /// Only the message travels with the report, and the args name the inner plugin rather than
        /// this wrapper, while the wrapper is the sender.
        /// </summary>
        protected void OnPluginError(Exception e)
        {
            if (ErrorOccur != null)
            {
                ErrorOccur(this, new PluginErrorEventArgs(plugin, e.Message));
            }
        }

        public Guid Guid
        {
            get
            {
                try
                {
                    return plugin.Guid;
                }
                catch (Exception e)
                {
                    OnPluginError(e);
                    // Guid.Empty stands for failure, so a plugin whose real Guid is empty cannot
                    // be told apart from one whose getter threw.
                    return Guid.Empty;
                }
            }
        }

        public void Initialize(IPluginClient client)
        {
            try
            {
                // Initialization failures are only reported. The plugin stays wrapped and can be
                // called afterwards even if it never initialized.
                plugin.Initialize(client);
            }
            catch (Exception e)
            {
                OnPluginError(e);
            }
        }

        public UserControl GetPluginConfigureEditor()
        {
            try
            {
                return plugin.GetPluginConfigureEditor();
            }
            catch (Exception e)
            {
                OnPluginError(e);
                return null;
            }
        }

        public event PluginErrorEventHandler ErrorOccur;

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            try
            {
                plugin.Dispose();
            }
            catch (Exception e)
            {
                // Exceptions are swallowed here, so Dispose never throws to the caller.
                OnPluginError(e);
            }
        }

        #endregion

        #region IPlugin 成员

        public string Name
        {
            get
            {
                try
                {
                    return plugin.Name;
                }
                catch (Exception e)
                {
                    OnPluginError(e);
                    // Null stands for failure, so display code must cope with a missing name or
                    // description.
                    return null;
                }
            }
        }

        public string Description
        {
            get
            {
                try
                {
                    return plugin.Description;
                }
                catch (Exception e)
                {
                    OnPluginError(e);
                    return null;
                }
            }
        }

        #endregion
    }
}
