using log4net.Config;

namespace RalleTor.VegaLayer
{
    /// <summary>
    /// Process set-up that runs before the services are used.
    /// </summary>
    public static class MainEnv
    {
        /// <summary>
        /// Configures log4net from the log4net section of the host program's config file.
        /// </summary>
        public static void Initialize()
        {
            XmlConfigurator.Configure();
        }
    }
}
