/*
 * Removes one arrived-parcel record, identified by Id or by a unique express number. The method
 * first resolves the Id and loads the current record. In one transaction it refuses parcels that
 * are on a waybill or not in Waitstock/Instock status. It then either returns an in-stock forecast
 * parcel to Waitstock or deletes the row with its two child tables. It writes an operation log,
 * commits, and refreshes volume statistics. It returns true or throws; no path returns false.
 */
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Newtonsoft.Json;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 快递数据帮助类
    /// </summary>
    public partial class ExpressDALHelper
    {
            public static bool ExpressmanDeleteExpress(UserSession userSession, ExpressModel expressModel)
        {
            bool result = false;
            IDbTransaction trans = null;

            try
            {
                if (expressModel == null) throw new Exception("传入的参数不允许为空！");
                var exModel = new ExpressModel();

                if (expressModel.Id == null || expressModel.Id < 1)
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                    {
                        var exList = QueryExpress(new ExpressModel() { ExpressNO = expressModel.ExpressNO });

                        if (exList.Count == 1)
                        {
                            expressModel.Id = exList[0].Id;
                            exModel = exList[0];
                        }
                    }
                }
                else if (expressModel.Id != null && expressModel.Id > 0)
                {
                    // If no record has this Id, exModel stays a blank model, so the forecast
                    // branch is skipped and the delete branch runs.
                    exModel = QueryExpress(new ExpressModel() { Id = expressModel.Id }).FirstOrDefault() ?? new ExpressModel();
                }

                if (expressModel.Id == null || expressModel.Id < 1)
                {
                    throw new Exception("传入的参数必须包含Id！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The check, change and log all share trans. Leaving the using block before
                    // Commit, as any throw does, disposes the connection and rolls back the
                    // uncommitted work.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    trans = conn.BeginTransaction();

                    // A row returns when the parcel is on a waybill or its status is neither
                    // Waitstock nor Instock; either condition alone refuses removal.
                    string checksql = $"select FID as Id,FEXPRESSNO as ExpressNO from T_SAL_DELIVERYEXPRESS where FID = @Id and (FID  in (select FEXPRESSID from T_SAL_WAYBILL_E where FEXPRESSID=@Id ) or FSTATUS not in('{ExpressStatus.Waitstock}','{ExpressStatus.Instock}'));";
                    var clist = conn.Query<ExpressModel>(checksql, new { Id = expressModel.Id }, transaction: trans).ToList();
                    if (clist != null && clist.Count > 0)
                    {
                        throw new Exception($"快递单号：{expressModel.ExpressNO} 不能删除，只有待入库和已入库状态，并且未下单的快递可以删除，请检查！");
                    }


                    //如果是预测快递设為待入库
                    if (exModel.Status == ExpressStatus.Instock && exModel.IsForecast == 1)
                    {
                        string delSql = @"update T_SAL_DELIVERYEXPRESS set FSTATUS=@Status   where FID=@Id;";
                        conn.Execute(delSql, new { Id = expressModel.Id, Status = ExpressStatus.Waitstock }, transaction: trans);
                    }
                    else
                    {
                        string delSql = @"delete T_SAL_DELIVERYEXPRESS  where FID=@Id;delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@Id;
                        delete T_SAL_DELIVERYEXPRESS_V where FEXPRESSID=@Id;";
                        conn.Execute(delSql, new { Id = expressModel.Id }, transaction: trans);
                    }


                    // The log is written on the same connection and transaction, so it is kept
                    // only if the change commits.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = expressModel.Id,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelExpress,
                        Contents = $"删除到货快递{expressModel.ExpressNO}",
                        JsonData = JsonConvert.SerializeObject(expressModel)
                    }, conn, trans);

                    trans.Commit();
                    result = true;
                    // Statistics are refreshed after the commit, outside the transaction. An
                    // exception here still reaches the caller through the catch.
                    UpdateExpressVolumeStatistics(Convert.ToInt64(expressModel.Id));
                }
            }
            catch (Exception ex)
            {
               
                throw ex;
            }
            return result;
        }
    }
}
