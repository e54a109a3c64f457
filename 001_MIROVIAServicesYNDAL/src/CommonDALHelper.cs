using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 公共数据访问（禁用、关键字条件等继承自 CommonFunctionDALHelper）
    /// </summary>
    public class CommonDALHelper : CommonFunctionDALHelper
    {
        /// <summary>
        /// 查询数据
        /// </summary>
        /// <param name="StrSql"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public static IEnumerable<dynamic> QueryData(string StrSql, object param = null)
        {
            using (SqlConnection sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                return sqlConnection.Query(StrSql, param).ToList();
            }
        }

        /// <summary>
        /// 判断配载渠道名称是否重复
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public static bool JudgeLoadingChannelsRepeat(string Name, long? Id)
        {
            string StrSql = @"select FID from T_BD_LOADINGCHANNELS where FNAME=@Name and FID<>@Id;";
            List<dynamic> results = QueryData(StrSql, new { Name = Name, Id = Id ?? 0 }).ToList();
            return results.Count > 0;
        }
    }
}
