/*
 * These methods maintain the per-package volume rows of a waybill (T_SAL_WAYBILL_V) and keep the
 * waybill's total quantity, weight, volume and amount in step with them; a last method sets the
 * completion flag on a set of waybills. The three volume methods share one path: they validate the
 * ids, open a connection and transaction, read the waybill's status, refuse a waybill that is
 * missing or already out of the warehouse, change the rows, and rebuild the totals on
 * T_SAL_WAYBILL. Totals are always recomputed from the rows that remain rather than adjusted by a
 * difference, so the row change must run before the total update inside the same transaction.
 * After the commit, follow-up helpers that take only the waybill id refresh the goods name,
 * statistics or sub-orders. Every method either returns true or throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using MIROVIA.Services.YN.Library;
using Quartz;
using Dapper;
using System.Data.SqlClient;
using MIROVIA.Services.YN.Model;
using Newtonsoft.Json;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
         /// <summary>
        /// 修改订单体积
        /// </summary>
        /// <param name="WayBillVolumeModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ModifyWayBillVolume(WayBillVolumeModel wayBillVolumeModel, UserSession userSession)
        {
            bool flag = false;
            IDbTransaction transaction = null;
            try
            {
                // The volume row's own Id is required here; a null Id counts as 0, so null, 0 and
                // negative ids are all rejected.
                if (wayBillVolumeModel == null || (wayBillVolumeModel.Id ?? 0) <= 0)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                if ((wayBillVolumeModel.WayBillId ?? 0) <= 0)
                {
                    throw new Exception(string.Format("收货单号不可为空 "));
                }
                // PackagingType arrives as a comma-separated list of packaging type ids, for
                // example "3,7", which becomes ["3","7"].
                List<string> DTypes = new List<string>();
                if(!string.IsNullOrWhiteSpace(wayBillVolumeModel.PackagingType))
                {
                    DTypes = wayBillVolumeModel.PackagingType.Split(',').ToList();
                    // The list is cleared once its values are captured, so the model handed to
                    // GetSearchFormate and later bound to the update no longer carries it; the ids
                    // are stored in a separate link table below.
                    wayBillVolumeModel.PackagingType = null;
                }

                 // The UpdateField and PKField fragments produced here are spliced into the update
                 // statement below, and Dapper binds their parameters from the same model object.
                 SearchFormateModel formateModel = CommonFunctionHelper.GetSearchFormate<WayBillVolumeModel>(wayBillVolumeModel);

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    string strSql = $@"select t1.FStatus as Status,FNUMBER Number from T_SAL_WAYBILL t1 
                                                --left join  T_SAL_WAYBILL_FEE t2 on t2.FWAYBILLID=t1.FId
                                                where t1.FID = @Id  ";
                    // QueryFirstOrDefault yields null when no waybill has this id, so the
                    // null-conditional reads leave Status null and the check below rejects the
                    // call.
                    dynamic model = conn.QueryFirstOrDefault(strSql, new { Id = wayBillVolumeModel.WayBillId}, transaction);
                    string Status =model?.Status;
                    string  Number =model?.Number;
                    // A blank status means the waybill was not found; an OutWarehouse status means
                    // it has shipped, and its volumes may no longer change.
                    if (string.IsNullOrWhiteSpace(Status) || Status == WayBillStatus.OutWarehouse)
                    {
                        throw new Exception($"收货单{Number}不存在或收货单{WayBillStatus.OutWarehouse}。");
                    }
                    strSql = $@"update T_SAL_WAYBILL_V set {formateModel.UpdateField}
                                                                where {formateModel.PKField};";
                    int num = conn.Execute(strSql, wayBillVolumeModel, transaction);

                    // Each total is the sum over all volume rows still linked to the waybill, with
                    // null columns read as 0 and the outer ISNULL giving 0 when no rows remain.
                    // For example, rows weighing 1.5 and 2.0 set FWEIGHT to 3.5. It runs after the
                    // row update so the new values are included.
                    conn.Execute($@"update t1 set FQTY=ISNULL((select sum(isnull(FQTY,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(isnull(e.FWEIGHT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(isnull(e.FVOLUME,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FAMOUNT=ISNULL((select SUM(isnull(e.FAMOUNT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId}, transaction);

                    List<object> objects = new List<object>();
                    // Links are replaced only when packaging types were supplied; a blank
                    // PackagingType leaves the existing links untouched.
                    if (DTypes != null && DTypes.Count > 0)
                    {
                        foreach (var item in DTypes)
                        {
                            // Convert.ToInt32 throws for a non-numeric item, such as the empty
                            // item produced by "3,,7"; the exception leaves the method before
                            // Commit, so the uncommitted transaction is rolled back when the
                            // connection is disposed.
                            objects.Add(new { PackagingId = wayBillVolumeModel.Id, PackagingTypeId = Convert.ToInt32(item) });
                        }
                        // Deleting every link of this volume row before inserting makes the stored
                        // set exactly the supplied list, with no leftovers from earlier edits.
                        strSql = $@"delete T_SAL_WAYBILL_PACKAGINGTYPE where FPACKAGINGID=@Id";
                        conn.Execute(strSql, new { Id = wayBillVolumeModel.Id }, transaction);
                        strSql = $@"insert T_SAL_WAYBILL_PACKAGINGTYPE(FPACKAGINGID,FPACKAGINGTYPEID) 
                                                        values(@PackagingId,@PackagingTypeId);";
                        // Given a list of parameter objects, Dapper runs the insert once per
                        // element, so two ids produce two link rows.
                        int i = conn.Execute(strSql, objects, transaction);
                    }

                    // The row and total changes become permanent here; the helpers that follow
                    // receive only the waybill id, not this connection or transaction.
                    transaction.Commit();
                    UpdateWayBillGoodsName(Convert.ToInt64(wayBillVolumeModel.WayBillId));
                    InsertWayBillStatistics(Convert.ToInt64(wayBillVolumeModel.WayBillId));
                    UpdateWayBillStatistics(Convert.ToInt64(wayBillVolumeModel.WayBillId));
                    List<OperationLogModel> requestLogModel = new List<OperationLogModel>();
                    requestLogModel.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt64(wayBillVolumeModel.WayBillId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "收货单修改材积信息",
                        Contents = $"收货单{wayBillVolumeModel.WayBillId}修改体积重量",
                        JsonData = JsonConvert.SerializeObject(wayBillVolumeModel),
                        Remarks = ""
                    });
                    CommonDALHelper.WriteOperateLog(requestLogModel, conn, transaction);
                    // Only reached once every step has succeeded, so the method never returns
                    // false: any failure surfaces as an exception instead.
                    flag = true;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

            return flag;
        }
        
         /// <summary>
        /// 删除订单体积
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="WayBillVolumeModel"></param>
        /// <returns></returns>
        public static bool DeleteWayBillVolume(UserSession userSession, WayBillVolumeModel wayBillVolumeModel)
        {
            bool flag = false;
            IDbTransaction transaction = null;
            try
            {
                // Both the volume row id and its waybill id must be at least 1; nulls are treated
                // as 0 and fail.
                if (wayBillVolumeModel == null || (wayBillVolumeModel.Id ?? 0) < 1 || (wayBillVolumeModel.WayBillId??0)<1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }
                string sqlFormat = "";

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    sqlFormat = $@"select t1.FStatus as Status,FNUMBER Number from T_SAL_WAYBILL t1 
                                                --left join  T_SAL_WAYBILL_FEE t2 on t2.FWAYBILLID=t1.FId
                                                where t1.FID = @Id  ";
                    dynamic model = conn.QueryFirstOrDefault(sqlFormat, new { Id = wayBillVolumeModel.WayBillId }, transaction);
                    string Status =model?.Status;
                    string  Number =model?.Number;
                    if (string.IsNullOrWhiteSpace(Status) || Status == WayBillStatus.OutWarehouse)
                    {
                        throw new Exception($"收货单{Number}不存在或收货单{WayBillStatus.OutWarehouse}。");
                    }

                    // One batch removes the volume row by its own FID and every packaging-type
                    // link keyed by the same id, which is why the parameter below is the volume
                    // row Id rather than the waybill id.
                    sqlFormat = $@"delete T_SAL_WAYBILL_V  where FID = @Id;delete T_SAL_WAYBILL_PACKAGINGTYPE where FPACKAGINGID=@Id;";

                    int num = conn.Execute(sqlFormat, new { Id  = wayBillVolumeModel.Id }, transaction);

                    // The same recomputation as in ModifyWayBillVolume; deleting a waybill's last
                    // volume row sets all four totals to 0.
                    conn.Execute($@"update t1 set FQTY=ISNULL((select sum(isnull(FQTY,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(isnull(e.FWEIGHT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(isnull(e.FVOLUME,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FAMOUNT=ISNULL((select SUM(isnull(e.FAMOUNT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId}, transaction);
                    transaction.Commit();
                    // Here, unlike the modify path, the statistics refresh runs after the
                    // operation log is written.
                    UpdateWayBillGoodsName(Convert.ToInt64(wayBillVolumeModel.WayBillId));
                    
                    List<OperationLogModel> requestLogModel = new List<OperationLogModel>();
                    requestLogModel.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = Convert.ToInt64(wayBillVolumeModel.WayBillId),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "收货单删除材积信息",
                        Contents = $"收货单{wayBillVolumeModel.WayBillId}删除材积信息",
                        JsonData = JsonConvert.SerializeObject(wayBillVolumeModel),
                        Remarks = ""
                    });
                    CommonDALHelper.WriteOperateLog(requestLogModel, conn, transaction);
                    InsertWayBillStatistics(Convert.ToInt64(wayBillVolumeModel.WayBillId));
                    UpdateWayBillStatistics(Convert.ToInt64(wayBillVolumeModel.WayBillId));
                    flag = true;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return flag;
        }

        /// <summary>
        /// 清空订单体积
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="WayBillVolumeModel"></param>
        /// <returns></returns>
        public static bool ClearWayBillVolume(UserSession userSession, WayBillVolumeModel wayBillVolumeModel)
        {
            bool flag = false;
            IDbTransaction transaction = null;
            try
            {
                // Clearing acts on the whole waybill, so only WayBillId is required and any volume
                // row Id is ignored.
                if (wayBillVolumeModel == null || (wayBillVolumeModel.WayBillId ?? 0) < 1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }
                string sqlFormat = "";

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    // The left join to the fee table adds the payment status; a waybill with no
                    // fee row still returns its status, with PaymentStatus null.
                    sqlFormat = $@"select t1.FStatus as Status,t2.FPAYMENTSTATUS PaymentStatus from T_SAL_WAYBILL t1 
                                                left join  T_SAL_WAYBILL_FEE t2 on t2.FWAYBILLID=t1.FId
                                                where t1.FID = @Id  ";
                    dynamic model = conn.QueryFirstOrDefault(sqlFormat, new { Id = wayBillVolumeModel.WayBillId }, transaction);
                    string Status =model?.Status;
                    string  paymentStatus =model?.PaymentStatus;
                    if (string.IsNullOrWhiteSpace(Status) || Status == WayBillStatus.OutWarehouse)
                    {
                        throw new Exception($"收货单{wayBillVolumeModel.WayBillId}不存在或收货单已出货。");
                    }

                    // Clearing is allowed when no payment status is recorded, or when it is
                    // updatedFreight or NoPaid; any other status blocks the clear.
                    if ( !string.IsNullOrWhiteSpace(paymentStatus) && paymentStatus != PaymentStatus.updatedFreight  && paymentStatus != PaymentStatus.NoPaid)
                    {
                        throw new Exception($"收货单{wayBillVolumeModel.WayBillId}已设置运费不可删除体积。");
                    }

                    // Every volume row of the waybill is removed, keyed by the waybill id rather
                    // than by a volume row id.
                    sqlFormat = $@"delete T_SAL_WAYBILL_V  where FWayBillId = @Id;";

                    int num = conn.Execute(sqlFormat, new { Id = wayBillVolumeModel.WayBillId }, transaction);

                    // For three specific login companies, FQTY counts a full-volume row as 1
                    // instead of its own quantity: rows with FQTY 5 (full volume) and 3 give 4,
                    // where the other branch gives 8. Both branches also round weight and volume
                    // to three decimals and set FCUSTOMERVOLUME. Because all rows were just
                    // deleted, each subquery here sums zero rows and ISNULL sets every total to 0.
                    if (userSession.LoginCompany == "示例公司甲" || userSession.LoginCompany == "示例公司乙" || userSession.LoginCompany=="示例公司丙")
                    {
                        conn.Execute($@"update t1 set FQTY=ISNULL((select SUM(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FAMOUNT=ISNULL((select SUM(isnull(e.FAMOUNT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                    from T_SAL_WAYBILL t1
                                                    where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId }, transaction);
                    }
                    else
                    {
                        conn.Execute($@"update t1 set FQTY=ISNULL((select SUM(e.FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FWEIGHT=ISNULL((select Convert(decimal(23,3), SUM(e.FWEIGHT)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FVOLUME=ISNULL((select Convert(decimal(23,3),SUM(e.FVOLUME)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FAMOUNT=ISNULL((select SUM(isnull(e.FAMOUNT,0)) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                    ,FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                    from T_SAL_WAYBILL t1
                                                    where t1.FID=@Id", new { Id = wayBillVolumeModel.WayBillId}, transaction);
                    }
                    transaction.Commit();
                    // The goods name is refreshed only for another fixed set of three login
                    // companies.
                    if(userSession.LoginCompany=="示例公司丁" || userSession.LoginCompany=="示例公司戊" || userSession.LoginCompany=="示例公司己")
                    {
                        UpdateWayBillGoodsName(Convert.ToInt64(wayBillVolumeModel.WayBillId));
                    }
                    // Sub-orders are updated after the commit for every company, and this call
                    // also receives the session.
                    UpdateSubOrder(Convert.ToInt64(wayBillVolumeModel.WayBillId),userSession);
                    
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }


        #region 封账记录
         /// <summary>
        /// 设置订单完税或未完税
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="forbiddenModel">封账对象</param>
        /// <returns></returns>
        public static bool UpdateCompleteWayBill(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool flag = false;
            try
            {
                // At least one waybill id is required; a null model or an empty IdCollection is
                // rejected.
                if (forbiddenModel == null || forbiddenModel.IdCollection.Count == 0) throw new Exception("Id不允许为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Dapper expands "in @Ids" into one parameter per id in the collection, and
                    // opens the closed connection for this single statement, so no explicit
                    // transaction is used.
                    string strSql = $@"Update T_SAL_WAYBILL set FISCOMPLETE=@ForbidStatus
                                                                ,FMODIFIERID=@ForbidderId,FMODIFYDATE=getdate()
                                                                where  FID in @Ids;";
                    int num = conn.Execute(strSql, new { ForbidderId = userSession.UserId, ForbidStatus = forbiddenModel.Status, Ids = forbiddenModel.IdCollection });
                    // True when at least one waybill was updated; ids with no matching row are
                    // skipped, so three ids of which two exist give num 2 and still return true.
                    flag = num > 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;

        }
        #endregion
    }
}
