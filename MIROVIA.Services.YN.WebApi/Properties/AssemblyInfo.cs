// log4net reads its configuration from the <log4net> section of Web.config.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
