/*
 * Keeps one sub-order row per physical package of a waybill in T_BD_KERRY, and moves a batch of
 * waybill fees straight to paid. UpdateSubOrder reads the waybill's package lines with their
 * counts, compares the total with the rows already stored, and rebuilds the rows only when no
 * tracking number exists yet. WayBillPaid checks that every requested waybill belongs to the
 * allowed customers and awaits a freight update, then zeroes its amounts and sets it to paid. Both
 * open a new connection per call and pass any exception on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Data.SqlClient;
using System.Data;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Aspose.Words;
using Newtonsoft.Json;
using Aspose.Cells;
using log4net;
namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {

        /// <summary>
        /// 增加箱规
        /// </summary>
        /// <param name="WaybillID"></param>
        public static void UpdateSubOrder(long WaybillID, UserSession userSession)
        {
            try
            {
                // Only these three login companies get sub-orders; any other company returns
                // without touching the database.
                if (userSession.LoginCompany != "ZALDAREN" && userSession.LoginCompany != "evdadex"&&userSession.LoginCompany!="bratenex")
                {
                    return;
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Returns one row per waybill line with positive quantity. Because the join
                    // groups by waybill, sCount (existing sub-order rows) and TrackingNumber are
                    // the same on every returned row.
                    string sql = string.Format(@"select t1.FId Id, FQTY QTY,isnull(sCount,0) sCount,t1.FWAYBILLID WaybillID,isnull(FTRACKINGNUMBER,'') TrackingNumber from T_SAL_WAYBILL_V t1 
                                left join (select count(FId) sCount,FWAYBILLID,MAX(FTRACKINGNUMBER) FTRACKINGNUMBER from T_BD_KERRY group by FWAYBILLID) 
                                t2 on t2.FWAYBILLID=t1.FWAYBILLID  where t1.FQTY >0 and t1.FWAYBILLID=@Id", new string[] { });
                    var result = conn.Query(sql, new { Id = WaybillID }).ToList();
                    // The same sql variable holds the delete text for both the empty branch and
                    // the rebuild below.
                    sql = string.Format(@"delete T_BD_KERRY where FWAYBILLID=@Id;", new string[] { });

                    // With no line left that has a quantity, all stored sub-orders for the waybill
                    // are removed.
                    if (result == null || result.Count() <= 0)
                    {
                        conn.Execute(sql, new { Id = WaybillID });
                        return;
                    }

                    List<WayBillSubOrderModel> details = new List<WayBillSubOrderModel>();

                    // Once any tracking number has been assigned, the stored rows are kept even if
                    // the quantities have changed.
                    if (result.Where(i => !string.IsNullOrWhiteSpace(i.TrackingNumber)).ToList() != null && result.Where(i => !string.IsNullOrWhiteSpace(i.TrackingNumber)).ToList().Count > 0)
                    {
                        //已经获取过单号
                        return;
                    }

                    bool isNeedInsert = false;

                    int sQty = 0;
                    for (int i = 0; i < result.Count; i++)
                    {
                        sQty += Convert.ToInt32(result[i].QTY);
                    }

                    // Example: lines with QTY 2 and 3 give sQty 5. With 5 stored rows nothing is
                    // written; with 4 the rows are rebuilt. The details list below is built either
                    // way but is only used on a rebuild.
                    if (sQty != Convert.ToInt32(result[0].sCount))
                    {
                        isNeedInsert = true;
                    }

                    foreach (var item in result)
                    {
                        int k = 0;

                        while (k < Convert.ToInt32(item.QTY))
                        {
                            WayBillSubOrderModel detail = new WayBillSubOrderModel();
                            // The index runs across all lines. For waybill 100 with lines of QTY 2
                            // and 1, this gives 100-1 and 100-2 for the first line's Id and 100-3
                            // for the second.
                            int index = details.Count + 1;
                            detail.PackageId = item.Id;
                            detail.WaybillId = WaybillID;
                            detail.ReferenceNumber = WaybillID.ToString() + "-" + index.ToString();
                            details.Add(detail);
                            k++;
                        }
 
                    }

                    if (isNeedInsert)
                    {
                        // The old rows are deleted first so they do not remain beside the new
                        // ones. The delete and the insert run as separate commands.
                        conn.Execute(sql, new { Id = WaybillID });
                        sql = string.Format(@"insert T_BD_KERRY (FWAYBILLID,FREFERENCENUMBER,FPACKAGEID) values(@WaybillId,@ReferenceNumber,@PackageId);", new string[] { });

                        // Dapper runs the insert once for each element of the list.
                        conn.Execute(sql, details);
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }



        /// <summary>
        /// 将收货单转已支付(只支持销售出库类型的收货单改状态为未更新运费，状态不对者不支持调整)
        /// </summary>
        public static bool WayBillPaid(BatchWaybillModel batchWaybillModel, UserSession userSession) {
            bool result = false;
            try
            {
                if (batchWaybillModel.WaybillIds == null || batchWaybillModel.WaybillIds.Count < 1)
                {
                    throw new Exception(string.Format("请传入收货单的Id"));
                }
                // companyNo is a list of quoted customer numbers placed straight into the SQL
                // text. For other companies it stays empty, and no customer filter is applied.
                string companyNo = "";
              if (userSession.LoginCompany == "vellazo")
                       {
                           companyNo = "'W1','L1'";
                       }
                else if (userSession.LoginCompany == "obmedor")
                           {
                               companyNo = "'Q7568','belvanor','LEE-6265','MIROVIA-1003'";
                           }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //查询收货单的客户和付款状态
                    string sql = string.Format(@"select  PaymentStatus,Number,CustomerNumber,Id from V_SAL_WAYBILL_FEE 
                                                    where Id in @Ids ", companyNo);
                    if (!string.IsNullOrWhiteSpace(companyNo)) {
                        sql += string.Format(" and CustomerNumber in ({0});",companyNo);
                    }
                    List<V_WayBillModel> listGet =   conn.Query<V_WayBillModel>( sql,new { Ids = batchWaybillModel.WaybillIds }).ToList();
                    if (listGet == null || listGet.Count < 1)
                    {
                        throw new Exception(string.Format("传入的收货单都不支持此操作，客户是示例客户甲和示例客户乙的待更新运费收货单才支持此操作"));
                    }
                    // A missing id, an id for another customer or a repeated id all yield fewer
                    // rows than ids, so the whole batch is refused.
                    if (listGet.Count != batchWaybillModel.WaybillIds.Count) {
                        throw new Exception(string.Format("客户是示例客户甲和示例客户乙的收货单才支持此操作"));
                    }
                    // Collects every waybill number that is not awaiting a freight update, so a
                    // single error names all of them.
                    List<string> listWayBillNo = listGet.Where(w => w.PaymentStatus != PaymentStatus.updatedFreight).Select(s =>s.Number).ToList();
                    if (listWayBillNo != null&&listWayBillNo.Count>0)
                    {
                        throw new Exception(string.Format("{0}收货单付款状态不是待更新运费，待更新运费的收货单才支持此操作", string.Join(",", listWayBillNo.ToArray())));
                    }
                    // Sets the status to paid, zeroes the actual payment, coupon and total, and
                    // records who changed the row and when.
                    sql = string.Format(@"update  T_SAL_WAYBILL_FEE set FPaymentStatus=@Status,FACTUALPAYMENT=0,FCOUPON=0,FTOTALAMOUNT=0.00,
                                            FMODIFIERID=@ModifierId,FMODIFYDATE=getdate() where FWaybillID in @Ids;");
                    int ret =   conn.Execute(sql, new {
                        Status = PaymentStatus.Paid,
                        Ids=batchWaybillModel.WaybillIds,
                        ModifierId = userSession.UserId
                    });
                    // True when at least one fee row was updated; the count is of fee rows, not of
                    // requested ids.
                    result = ret > 0 ? true : false;
                    if (result)
                    {
                        logger.Info(("直接转已付款成功，参数：" + StringUtils.JsonToString(batchWaybillModel)));
                    }
                    else
                    {
                        logger.Error(("直接转已付款失败，参数：" + StringUtils.JsonToString(batchWaybillModel)));
                    }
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
