// Reads the log4net section of Web.config the first time a page asks for a logger.
[assembly: log4net.Config.XmlConfigurator]

namespace ASP
{
    /// <summary>
    /// The site's application class, the type the pages see as ApplicationInstance.
    /// </summary>
    public class global_asax : System.Web.HttpApplication
    {
    }
}
