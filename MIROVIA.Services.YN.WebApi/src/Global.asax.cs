/*
 * Boots the Web API application. On start it opens CORS to any origin, header and method, adds
 * JsonBodyEscapeHandler to the message pipeline, maps the action-based route, sets the JSON date
 * output, and launches a background thread for the ScheduleManage jobs. Unhandled request errors
 * and shutdown are written to the shared log4net logger, while the other lifecycle hooks are left
 * empty.
 */
using log4net;
using System;
using System.Web;
using System.Web.Http;
using System.Threading;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.DAL.DRANEVIK;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.WebApi
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            //配置开启CORS,允许全部
            GlobalConfiguration.Configuration.EnableCors(new System.Web.Http.Cors.EnableCorsAttribute("*", "*", "*"));
            // Handlers added here run on every request that passes through GlobalConfiguration,
            // before routing picks a controller.
            GlobalConfiguration.Configuration.MessageHandlers.Add(new JsonBodyEscapeHandler());
            //配置
            GlobalConfiguration.Configuration.Routes.MapHttpRoute(
                name: "default-api",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            //返回数据格式调整
            ReturnDataFormatInJsonSerializersSettings();

            try
            {
                // Show runs first and WuKongWork starts only after it returns, both on this one
                // thread; the surrounding try/catch only covers creating and starting the thread,
                // not exceptions thrown inside it.
                new Thread(() =>
                {
                    ScheduleManage.Show();
                    ScheduleManage.WuKongWork();
                }).Start();
            }
            catch (Exception ex)
            {
                logger.Error("Thread执行失败"+DateTime.Now.ToString()+":"+ex.Message);
            }

            logger.Info("Application Start ...");
        }


        /// <summary>
        /// 设置返回接口数据格式
        /// </summary>
        private static void ReturnDataFormatInJsonSerializersSettings()
        {
            // This edits the settings object held by the configured JSON formatter, so responses
            // serialized through that formatter pick up the values below.
            var jsonSerializerSettings = GlobalConfiguration.Configuration.Formatters.JsonFormatter.SerializerSettings;

            jsonSerializerSettings.DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Local;
            // Dates are written to the second with no offset, after the line above has converted
            // them to local time.
            jsonSerializerSettings.DateFormatString = "yyyy-MM-dd HH:mm:ss";
        }
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Session_Start(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// 请求开始
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 验证请求
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 错误处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_Error(object sender, EventArgs e)
        {
            // GetBaseException unwraps nested exceptions so the log records the innermost cause.
            Exception exception = Server.GetLastError().GetBaseException();
            logger.Error("Application_Error ", exception);
        }

        /// <summary>
        /// Session结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Session_End(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// 程序结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Application_End(object sender, EventArgs e)
        {
            logger.Info("Application End ...");
        }

        private static readonly ILog logger = LogManager.GetLogger("logger");
    }
}
