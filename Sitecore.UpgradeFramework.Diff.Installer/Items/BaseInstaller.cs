/*
 * Gives every installer one shared log4net logger and a level-based Log method that subclasses can
 * override. It also requires each installer to build a command key, which other installers use as
 * the unique ID of their contingency messages.
 */
using Sitecore.UpgradeFramework.Diff.Interfaces;
using log4net;
using Sitecore.Install.Framework;
using System.ComponentModel.Design;
using System.Configuration;
using System.Xml;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    public abstract class BaseInstaller
    {
        /// <summary>
        /// Shared by every installer. It is set once by the static constructor, before any
        /// installer first uses it.
        /// </summary>
        private static readonly ILog log;

        /// <summary>
        /// Builds the string that identifies a command. Subclasses set it as a message's
        /// UniqueMessageID.
        /// </summary>
        protected abstract string GetCommandKey(ICommand command, PackageEntry entry, params object[] parameters);

        static BaseInstaller()
        {
            // Configures log4net from the "log4net" section of the application configuration
            // before the named logger is fetched.
            log4net.Config.DOMConfigurator.Configure(ConfigurationManager.GetSection("log4net") as XmlElement);
            log = log4net.LogManager.GetLogger("UpgradeAppenderLogger");
        }

        protected enum LogLevel
        {
            Info,
            Warning,
            Error
        }

        public static ILog InstallationLog
        {
            get
            {
                return log;
            }
        }

        /// <summary>
        /// A level outside the three known values is dropped without logging.
        /// </summary>
        protected virtual void Log(LogLevel level, string text)
        {
            switch (level)
            {
                case LogLevel.Error:
                    log.Error(text);
                    break;
                case LogLevel.Warning:
                    log.Warn(text);
                    break;
                case LogLevel.Info:
                    log.Info(text);
                    break;
                default:
                    break;
            }
        }
    }
}
