/*
 * Handles two parcel operations on the delivery-express tables. ReturnExpress takes a parcel off
 * its waybill inside one transaction. It refuses the return once freight has been set, subtracts
 * the parcel's weight and volume from the waybill, removes its waybill rows, resets the parcel to
 * in-stock and writes an operation log. After committing, it refreshes the waybill's sub-orders
 * and statistics. ExpressInspection looks up a parcel by express number, replaces its inspection
 * photos with the URIs in a separator-joined string, may append remarks, then refreshes the
 * parcel's image-count statistics; both methods report failures by throwing rather than returning
 * false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using Newtonsoft.Json;
using System.Transactions;
using Dapper;
using System.Security.Cryptography;
using log4net;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 快递管理类
    /// </summary>
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// Returns true on success; every failure, validation included, is thrown, so callers never
        /// receive false. userSession supplies the user id for the operation log and for the
        /// post-commit sub-order update.
        /// </summary>
        public static bool ReturnExpress(UserSession userSession, ExpressModel expressModel)
        {
            bool flag = false;
            IDbTransaction tr = null;
            try
            {
                if (expressModel == null)
                    throw new Exception("传入的参数不允许为空！");
                // A null Id or one below 1 is rejected before any connection is opened.
                if (expressModel.Id == null || expressModel.Id < 1)
                {
                    throw new Exception("传入的参数必须包含Id！");
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed) connection.Open();
                    // Every statement up to the commit, the operation log included, shares this
                    // transaction, so the waybill deductions, link deletions and status change are
                    // committed together.
                    tr = connection.BeginTransaction();
                    var sql = "";
                    // Looks for the parcels on this parcel's waybill, the parcel itself included.
                    // When the parcel is on no waybill, no rows come back and wayBillId stays 0.
                    sql = string.Format(@"select Distinct FStatus as Status, b.FWAYBILLID as WayBillId,c.FPAYMENTStatus PaymentStatus from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FId=b.FEXPRESSID
                                             left join T_SAL_WAYBILL_FEE c on   b.FWAYBILLID= c.FWAYBILLID    where b.FWAYBILLID in 
                                (select FWAYBILLID from  T_SAL_WAYBILL_E  where FEXPRESSID=@ExpressId) ");
                    var queryResult = connection.Query<dynamic>(sql, new { ExpressId = expressModel.Id }, tr).ToList();
                    long sid = 0;
                    long wayBillId = 0;
                    // Only the first row is read, both for the payment status and for the waybill
                    // id.
                    if (queryResult != null && queryResult.Count > 0)
                    {
                        string paymentStatus = queryResult[0].PaymentStatus;
                        // An empty payment status or updatedFreight lets the return go on; any
                        // other status means freight has been set, and the return is refused
                        // before anything is changed.
                        if (!String.IsNullOrWhiteSpace(paymentStatus) && paymentStatus != PaymentStatus.updatedFreight)
                        {
                            throw new Exception("已设置运费运单不可回退快递");
                        }
                        wayBillId = Convert.ToInt64(queryResult[0].WayBillId);
                        if (wayBillId > 0)
                        {
                            // Volume is length × width × height divided by 1,000,000; for example
                            // 50, 40 and 30 give 60000 / 1000000 = 0.06.
                            sql = @"  select FWEIGHT Weight,FLENGTH*FWIDTH*FHEIGHT/1000000 Volume from T_SAL_DELIVERYEXPRESS_V  where FExpressId='"+ expressModel.Id + "'";
                            var DeliveryExpress= connection.QueryFirstOrDefault<ExpressVModel>(sql, null, tr);
                            if (DeliveryExpress != null)
                            {
                                // A missing weight or volume counts as 0, so that part of the
                                // subtraction leaves the waybill total as it was.
                                decimal? weight = DeliveryExpress?.Weight??0;
                                decimal? Volume = DeliveryExpress?.Volume??0;
                                // Both statements run in one Execute call. The waybill totals drop
                                // by this parcel's weight and volume, and the waybill's detail row
                                // matching this parcel's express number is removed.
                                sql = " update T_SAL_WAYBILL set  FWEIGHT=FWEIGHT-" + weight + ",FVOLUME=FVOLUME-" + Volume + " where fid=" +Convert.ToInt64(queryResult[0].WayBillId) + ";";
                                sql +="delete T_SAL_WAYBILL_V where FEXPRESSNUMBER=(select FExpressNO from T_SAL_DELIVERYEXPRESS where FId="+expressModel.Id+") and FWAYBILLID="+ Convert.ToInt64(queryResult[0].WayBillId) + ";";
                                connection.Execute(sql, null, tr); 
                            }
                        }
                    }
                    sql = "update T_SAL_DELIVERYEXPRESS set FISORDER=''where FID=@Id;";
                    connection.Execute(sql, new { Id = expressModel.Id }, tr);
                    // Status goes back to Instock only when the parcel is currently FinishPacking,
                    // and other statuses are left as they are. The waybill link is deleted in
                    // every case.
                    sql = @" update T_SAL_DELIVERYEXPRESS set FSTATUS=@Status where FID=@Id and FSTATUS=@FinishPacking; 
                                            delete T_SAL_WAYBILL_E where FEXPRESSID=@Id  ;";
                    connection.Execute(sql, new { Id = expressModel.Id, Status = ExpressStatus.Instock, FinishPacking = ExpressStatus.FinishPacking }, tr);

                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = expressModel.Id,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelExpress,
                        Contents = string.Format("退回到货快递{0}", expressModel.ExpressNO),
                        JsonData = JsonConvert.SerializeObject(expressModel)
                    }, connection, tr);
                    // The commit comes before the waybill refresh below, so those calls run
                    // outside this transaction. If they fail, the return is already committed.
                    tr.Commit();
                    logger.Info("退回快递成功，参数："+JsonConvert.SerializeObject(expressModel)+ "运单信息："+ JsonConvert.SerializeObject(queryResult));
                    if (wayBillId > 0)
                    {
                        // Uses the wayBillId captured before the link rows were deleted, because
                        // after the commit the parcel can no longer be traced to its waybill.
                        WayBillDALHelper.UpdateSubOrder(Convert.ToInt64(wayBillId), userSession);
                        WayBillDALHelper.UpdateWayBillStatistics(Convert.ToInt64(wayBillId));
                    }

                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;
        }

        public static bool ExpressInspection(ExpressPhotoModel expressPhotoModel)
        {
            bool flag = false;
            try
            {
                if (string.IsNullOrWhiteSpace(expressPhotoModel.ExpressNO))
                {
                    throw new Exception("快递号不允许为空！");
                }

                if (string.IsNullOrWhiteSpace(expressPhotoModel.ImageUri))
                {
                    throw new Exception("图片链接地址不允许为空！");
                }
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select FID as Id from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@Number ;");

                    // QueryFirstOrDefault<long> yields 0 when no parcel has this number, and the
                    // check below turns that into an error.
                    var DeliveryExpressId= connection.QueryFirstOrDefault<long>(sql, new { Number = expressPhotoModel.ExpressNO }, null, null, null);
                    if (DeliveryExpressId <= 0)
                    {
                        string txt = string.Format("快递号为{0}的运单不存在！",expressPhotoModel.ExpressNO); 
                        throw new Exception(txt);
                    }
                    // Splits on the literal "@@#"; "a.jpg@@# b.jpg" gives two entries, trimmed to
                    // "a.jpg" and "b.jpg". Empty entries are kept, so a trailing separator
                    // produces a row with an empty URI.
                    List<string> ImageUrilist = expressPhotoModel.ImageUri.Split(new string[] { "@@#" }, StringSplitOptions.None).ToList();
                    List<object> lis = new List<object>();
                    for (int i = 0; i < ImageUrilist.Count; i++)
                    {
                        string imgUri = ImageUrilist[i];
                        var param = new
                        {
                            ExpressNo = expressPhotoModel.ExpressNO,
                            ExpressId = DeliveryExpressId,
                            ImageUri = imgUri.Trim()
                        };
                        lis.Add(param);
                    }
                    // The parcel's existing photos are deleted first, so the new list replaces
                    // them rather than adding to them. These statements run without a transaction.
                    sql = string.Format(@"delete T_SAL_DELIVERYEXPRESS_I where FEXPRESSID=@ExpressId;");
                    connection.Execute(sql, new { ExpressId = DeliveryExpressId }, null, null, null);

                    sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS_I(FEXPRESSID,FEXPRESSNO,FIMAGEURI) values(@ExpressId,@ExpressNO,@ImageUri);");
                    // Dapper runs the insert once for each element of lis and returns the summed
                    // count of affected rows.
                    var resultInt = connection.Execute(sql, lis);
                    flag = resultInt > 0;
                    if (flag)
                    {
                        if (!string.IsNullOrWhiteSpace(expressPhotoModel.Remarks))
                        {
                            // Remarks are appended to the existing FREMARKS text rather than
                            // replacing it, and only when at least one photo row was inserted.
                            sql = @"Update T_SAL_DELIVERYEXPRESS set FREMARKS=FREMARKS + @Remarks where FId = @ExpressId ;";
                            int resut = connection.Execute(sql, new { ExpressId = DeliveryExpressId, Remarks = expressPhotoModel.Remarks });
                        }
                    }
                    // Runs after the inserts so the image count reflects the new photo set. flag
                    // is then set to true whatever the insert count was.
                    UpdateExpressImageCountStatistics(DeliveryExpressId);
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return flag;
        }
    }
}
