/*
 * Declares a Web API controller that holds only a log4net logger named "logger" and defines no
 * action methods, so no request can be routed to it.
 */
using log4net;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Web.Http;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

#pragma warning disable CS1591
namespace MIROVIA.Services.YN.WebApi.Controllers
{
    /// <summary>
    /// 接口对接
    /// </summary>
    public class InterfaceDockingController : ApiController
    {
        readonly ILog logger = LogManager.GetLogger("logger");//log4net

    }
}
