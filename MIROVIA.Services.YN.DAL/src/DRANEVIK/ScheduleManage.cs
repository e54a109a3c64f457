/*
 * Writes start-up and job-run notices to the shared "logger" log4net logger; neither method does
 * any other work.
 */
using log4net;

namespace MIROVIA.Services.YN.DAL.DRANEVIK
{
    /// <summary>
    /// 后台计划任务，由 Global.Application_Start 在线程中启动
    /// </summary>
    public class ScheduleManage
    {
        private static readonly ILog logger = LogManager.GetLogger("logger");

        /// <summary>
        /// 显示计划任务已启动
        /// </summary>
        public static void Show()
        {
            logger.Info("ScheduleManage started");
        }

        /// <summary>
        /// 悟空任务（代码中没有登记的作业）
        /// </summary>
        public static void WuKongWork()
        {
            // Runs no job; each call only writes this informational line.
            logger.Info("ScheduleManage.WuKongWork: no job is registered");
        }
    }
}
