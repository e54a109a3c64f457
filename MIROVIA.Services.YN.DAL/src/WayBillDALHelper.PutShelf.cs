/*
 * Waybill data-access helpers that run Dapper queries against SqlConnections built from the
 * configured connection string. One path exports a customer's volume statistics to an Excel file
 * made from a template, then updates the state of the exported bills. Another loads grouped
 * shipment rows for batch label printing. Shelving and freight editing validate their input, check
 * the bills or the fee row first, update in place, and write an operation log or a logger entry.
 * Two helpers branch on the company name of the cached session server: one appends the waybill
 * number to a shipping mark and can persist it, the other decides whether customer remarks join
 * bill remarks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 导出客户体积统计
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        /// <returns></returns>
        public static string ExportCustomerVolumeStatistics(UserSession userSession,V_WayBillModel v_WayBillModel)
        {
            string fileName = "";
            string sWhere = " 1=1 ";
            try
            {
                AccountStatementModel accountStatementModel = new AccountStatementModel();
                var v_WayBillModels = new List<V_WayBillModel>();
                var dates = "";
                if (!string.IsNullOrWhiteSpace(v_WayBillModel.BegEndDate))
                {
                    // BegEndDate is expected as "start - end", so "A - B" becomes "A至B ". A value
                    // without the " - " separator yields one part, and date[1] then throws
                    // IndexOutOfRangeException.
                    var date = v_WayBillModel.BegEndDate.Split(new[] { " - " }, StringSplitOptions.None);
                    dates += string.Format("{0}至{1} ", date[0], date[1]);
                }
                accountStatementModel.BegEndDate = dates;
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Bill rows come from QueryWayBillProfit, which is not passed this connection.
                    // The connection here serves only the company name lookup.
                    v_WayBillModels = QueryWayBillProfit(userSession, v_WayBillModel);

                    var sSQl = string.Format("select CompanyName from V_BD_PeersInfo where CustomerId=@CustomerId");
                    // QueryFirstOrDefault gives null when no peer row matches the customer, so the
                    // statement model can carry a null CompanyName into the template.
                    var CompanyName = conn.QueryFirstOrDefault<string>(sSQl, new
                    {
                        CustomerId = v_WayBillModel.CustomerId
                    });
                    accountStatementModel.CompanyName = CompanyName;
                    if (v_WayBillModels.Count > 0)
                    {
                        var wayBillDirPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        var expFolderPath = string.Format(@"{0}\{1}", wayBillDirPath, ExportFilePath.ExportPath);
                        var WaybillCustomerStartTemplatePath = string.Format(@"{0}\{1}", wayBillDirPath, ExportFilePath.CustomerVolumeStatisticsTemplate);

                        // Existing data in the export folder is pruned through FileHelper before
                        // the new file is written.
                        FileHelper.DeleteSpecialDirectoryData(expFolderPath, 5);
                        // The file is named after the first row's customer only, with special
                        // characters removed by ExcelHeper.
                        var nameFigure = ExcelHeper.RemoveSpecialCharacter(v_WayBillModels[0].CustomerName);

                        // Ensures exactly one dash before the suffix. "ABC" becomes
                        // "ABC-HL_yyyyMMddHHmmss.xlsx", while "ABC-" keeps its single dash. An
                        // empty name gives '\0' from LastOrDefault and so becomes "-".
                        if (nameFigure.LastOrDefault() != '-')
                        {
                            nameFigure += "-";
                        }
                        fileName = nameFigure + "HL_"+ string.Format("{0}.xlsx",DateTime.Now.ToString("yyyyMMddHHmmss"));
                        accountStatementModel.v_WayBillModels = v_WayBillModels;
                        // The template and the output both sit under the configured export root.
                        // Only the bare file name is returned, so the caller must resolve the
                        // export folder itself.
                        ExcelHeper.ExportCustomerVolumeStatistics(userSession, WaybillCustomerStartTemplatePath, string.Format(@"{0}\{1}", expFolderPath, fileName), accountStatementModel);

                        // Null Ids become 0 through GetValueOrDefault. The state update runs only
                        // after the Excel file has been written, so an export failure leaves bill
                        // states untouched.
                        var ids = v_WayBillModels.Select(i => i.Id.GetValueOrDefault()).ToList();
                        //修改对账单状态
                        ExportAccountStatementState(ids);
                    }
                    else
                    {
                        // With no rows the method throws instead of returning, so a successful
                        // call never returns an empty file name.
                        throw new Exception("没有查相关收货单！");
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 如果是特定公司，并且mark不是空，把单号加到mark后面，多余一个杠不加了，isNeedExecUpdateSQL为true时表示需要调用update更新数据库字段
        /// 这个主要是注意调用附近的代码有没有执行数据库更新，如果已执行，则不需要再更新，如果有需要的附近位置没有执行更新数据库Mark的，则注意需要执行
        /// </summary>
        /// <returns></returns>
        public static string appendWaybillNO2Mark(string mark, long? waybill, bool isNeedExecUpdateSQL)
        {
            // With no cached company server the mark is returned unchanged.
            CompanyServerModel server = CommonCache.GetSessionCompanyServer();
            if (server != null)
            {
                // Only one specific company name triggers the append. Every other company gets the
                // mark back as passed in.
                if (server.CompanyName.Equals("蓝翼"))
                {//该公司Mark要加单号显示
                    if (mark != null && mark.Length > 0)
                    {
                        // The number is appended when the mark has no dash, or does not already
                        // end with "-" plus the number. For example, "ABC" with 123 becomes
                        // "ABC-123", "ABC-123" stays as is, and "A-B" becomes "A-B-123".
                        if (mark.IndexOf("-") == -1 || !mark.Trim().EndsWith("-" + waybill))
                        {
                            // A null or non-positive waybill leaves the mark unchanged, and
                            // nothing is written.
                            if (waybill != null && waybill > 0)
                            {
                                mark = mark + "-" + waybill;
                                // When this flag is false, the caller must persist the returned
                                // mark itself.
                                if (isNeedExecUpdateSQL)
                                {
                                    String logResult = "";
                                    using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                                    {
                                        // The waybill value is used as the FID key. Zero affected
                                        // rows is logged as a failure, but the appended mark is
                                        // still returned.
                                        int result = connection.Execute(@"update T_SAL_WAYBILL set FMARKS = @Marks
                                            where FID=@Id", new { Id = waybill, Marks = mark });
                                        if (result > 0)
                                        {
                                            logResult = "更新成功";
                                        }
                                        else
                                        {
                                            logResult = "更新失败";
                                        }
                                    }
                                    //记录日志
                                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                                    {
                                        UserId = 1,
                                        BillId = waybill,
                                        TableName = DBTableName.WAYBILL,
                                        OperateDate = DateTime.Now.ToString(),
                                        OperateType = OperationLogType.Create,
                                        Contents = string.Format("收货单{0}更新唛头为{1}:星河需求,结果：{2}", waybill, mark, logResult),
                                    }, null, null);
                                }
                            }
                        }
                    }
                }
            }
            // The returned mark includes the appended number whether or not the database update
            // succeeded.
            return mark;
        }

        /// <summary>
        /// 特定公司走此特殊逻辑
        /// </summary>
        /// <returns></returns>
        public static bool isAddCustRemarkToWayBillProfit()
        {
            // Returns true only when the cached server's company name equals one specific value. A
            // null server gives false.
            CompanyServerModel server = CommonCache.GetSessionCompanyServer();
            if (server != null)
            {
                if (server.CompanyName.Equals("集豹"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 特定公司模式，把备注的内容显示到 WayBillProfit 里。
        /// 此方法为了区分该公司，不影响其他公司的场景
        /// </summary>
        /// <param name="v_wayBill"></param>
        /// <returns></returns>
        public static String assembleCustRemarkToWayBillProfit(V_WayBillModel v_wayBill)
        {
            // BillRemarks is always included. Remarks is added only in the special company mode.
            bool specialMode = isAddCustRemarkToWayBillProfit();
            String charToAssemble = ", ";
            String SummaryRemarks = "";
            // Example: with BillRemarks "x", Remarks "y" and special mode on, the result is "x,
            // y". With special mode off, the result is just "x".
            if (Library.StringUtils.RemoveNull(v_wayBill.BillRemarks) != "")
            {
                SummaryRemarks = SummaryRemarks + Library.StringUtils.RemoveNull(v_wayBill.BillRemarks) + charToAssemble;
            }
            if (specialMode && Library.StringUtils.RemoveNull(v_wayBill.Remarks) != "")
            {
                SummaryRemarks = SummaryRemarks + Library.StringUtils.RemoveNull(v_wayBill.Remarks) + charToAssemble;
            }
            // Each appended part carries a trailing ", ", so the last separator is cut off here.
            if (SummaryRemarks.EndsWith(charToAssemble))
            {
                SummaryRemarks = SummaryRemarks.Substring(0, SummaryRemarks.Length - charToAssemble.Length);
            }
            // A non-empty summary overwrites v_wayBill.Remarks, so the caller's model changes as a
            // side effect.
            if (SummaryRemarks.Length > 0)
            {
                logger.Info("Add CustomRemark/BillRemarks/Remarks, wayBillId ["
                        + v_wayBill.Id + "],SummaryRemarks:" + SummaryRemarks + "SpecialMode:" + specialMode);
                v_wayBill.Remarks = SummaryRemarks;
                return SummaryRemarks;
            }
            else
            {
                // When both parts are empty, the original Remarks is returned untouched, which may
                // be null.
                return v_wayBill.Remarks;
            }
        }

        /// <summary>
        /// 拼团合单批量打印标签
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchWaybillModel"></param>
        /// <returns></returns>
        public static List<HySmallLABELModel> BatchGetGroupPrintDataCOMONE(UserSession userSession,BatchWaybillModel batchWaybillModel)
        {
            List<HySmallLABELModel> hySmallLABELModels = new List<HySmallLABELModel>();
            try
            {
                // Dapper expands "in @WayBillId" into one parameter per list element. The column
                // aliases must match HySmallLABELModel property names for the mapping to fill
                // them.
                var sSql = string.Format(@"select t1.FNUMBER as WayBillNumber, 
                t1.FCONTACT as ShipToContact,t2.FNAME AS PortName,t1.FMARKS as ShippingMarks,
                t1.FAddr as ShipToAddress,t1.FWEIGHT as Weight,t1.FVolume as Volume,
                t1.FCity as ShipToCity,t1.FState as ShipToState,t3.FNAME as CustomerName,t3.FNUMBER as CustomerNumber,
                t1.FPostcode as ShipToPostCode,t1.FTEL as ShipToTel,t1.FSTATUS AS Status, t1.FQTY as Qty,t1.FRemarks as Remarks
                from T_SAL_Group t1
                left join T_BD_CUSTOMER t3 on t1.FCUSTOMERID=t3.FID
                left join T_BD_SUPPORTINFO t2 on t1.FPORTID=t2.FID
                    where t1.FID in @WayBillId;");
                using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // A newly created connection is always closed, so this opens it. The log write
                    // below then reuses the open connection.
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // No matches give an empty list. The log entry that follows stores the found
                    // rows as JsonData, and its Contents lists the requested ids, or nothing when
                    // the list is null.
                    hySmallLABELModels = conn
                        .Query<HySmallLABELModel>(sSql, new
                        {
                            WayBillId = batchWaybillModel.WaybillIds
                        })
                        .ToList();
                    //写日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = userSession.UserId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "拼团批量打印标签",
                        Contents = string.Format("收货单{0}打印标签", batchWaybillModel.WaybillIds == null ? "" : string.Join(",", batchWaybillModel.WaybillIds)),
                        JsonData = JsonConvert.SerializeObject(hySmallLABELModels)
                    }, conn, null);
                }


            }
            catch (Exception ex)
            {

                throw ex;
            }
            return hySmallLABELModels;
        }

        /// <summary>
        /// 上架
        /// </summary>
        /// <param name="batchWaybillDeclare"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static Boolean WayBillPutShelf(BatchWaybillDeclare batchWaybillDeclare, UserSession userSession)
        {
            Boolean result = false;
            try
            {
                // Both inputs are checked before any connection is created. An empty id list and a
                // blank shelf number each throw.
                if (batchWaybillDeclare.lstWayBillId == null || !(batchWaybillDeclare.lstWayBillId.Count > 0))
                {
                    throw new Exception(string.Format("请传入收货单的Id"));

                }

                if (string.IsNullOrWhiteSpace(batchWaybillDeclare.ShelfNO))
                {
                    throw new Exception(string.Format("货架号是必填参数"));
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    var sSql = string.Format(@"select  FStatus as Status from T_SAL_WAYBILL where FID in @Ids;");
                    // The statuses serve only to prove that at least one id exists; their values
                    // are not inspected. If only some ids exist, the update still proceeds.
                    var Statuss = conn.Query<String>(sSql, new
                    {
                        Ids = batchWaybillDeclare.lstWayBillId
                    }).ToList();
                    if (Statuss == null || !(Statuss.Count > 0))
                    {
                        throw new Exception(string.Format("未找到收货单"));
                    }

                    var updateResult = 0;
                    // Every listed id gets the same shelf number, whatever its status.
                    sSql = string.Format(@"update  T_SAL_WAYBILL set FSHELFNO=@ShelfNO where   FID in @Ids;");
                    updateResult = conn.Execute(sSql, new
                    {
                        ShelfNO = batchWaybillDeclare.ShelfNO,
                        Ids = batchWaybillDeclare.lstWayBillId,
                        Status = WayBillStatus.Instock
                    });
                    // True when at least one row changed. For example, three ids with two existing
                    // bills give 2 rows, so the result is true.
                    result = updateResult > 0 ? true : false;
                    if(result)
                    {
                        // BillId records only the first id. The full list goes into Contents, and
                        // the whole request into JsonData.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel()
                        {
                            UserId = userSession.UserId,
                            BillId = batchWaybillDeclare.lstWayBillId[0],
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "收货单上架",
                            Contents = string.Format("收货单{0}上架成功", string.Join(",",batchWaybillDeclare.lstWayBillId.ToArray())),
                            JsonData = JsonConvert.SerializeObject(batchWaybillDeclare)
                        }, conn, null);
                   
                        logger.Info(string.Format("收货单{0}上架成功,参数：{1}", string.Join(",", batchWaybillDeclare.lstWayBillId.ToArray()), JsonConvert.SerializeObject(batchWaybillDeclare)));

                    }
                    else
                    {
                        // A zero-row update only logs an error and returns false; it does not
                        // throw.
                        logger.Error(string.Format("收货单{0}上架失败,参数：{1}", string.Join(",", batchWaybillDeclare.lstWayBillId.ToArray()), JsonConvert.SerializeObject(batchWaybillDeclare))); ;
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 修改运费
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <returns></returns>
        public static Boolean ModifyWaybillFee(V_WayBillModel wayBillModel)
        {
            Boolean result = false;
            try
            {
                // Preconditions: a positive bill id and a positive payment. Either failure throws
                // and is logged by the catch below.
                if (wayBillModel.Id == null || wayBillModel.Id <= 0)
                {
                    throw new Exception(string.Format("收货单号不可为空"));

                }

                if (wayBillModel.ActualPayment == null || wayBillModel.ActualPayment <= 0)
                {
                    throw new Exception(string.Format("运费不可为零"));

                }

                // Editing the freight resets the fee to to-be-paid and sets TotalAmount equal to
                // ActualPayment, so 150 gives both fields 150.
                WayBillFeeDetailsModel model = new WayBillFeeDetailsModel();
                model.PaymentStatus = PaymentStatus.TobePaid;
                model.ModifierId = Convert.ToInt32(wayBillModel.ModifierId);
                model.ModifyDate = wayBillModel.ModifyDate;
                model.ActualPayment = wayBillModel.ActualPayment;
                model.TotalAmount = wayBillModel.ActualPayment;
                model.WayBillId = wayBillModel.Id;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Reads the current payment status of the fee row. With no fee row the result
                    // is null, which is not Paid, so the method continues.
                    var sSql = string.Format(@"select FPaymentStatus from T_SAL_WAYBILL_FEE where FWaybillId=@Id");
                    var PaymentStatus1 = conn.QueryFirstOrDefault<String>(sSql, new
                    {
                        Id =wayBillModel.Id
                    });
                    // A fee already marked paid blocks the change, and the error is logged before
                    // the throw.
                    if (PaymentStatus1 == PaymentStatus.Paid)
                    {
                        logger.Error(string.Format("修改运费失败,参数：{0},错误：{1}", JsonConvert.SerializeObject(wayBillModel),"收货单已付款,不可修改运费"));
                        throw new Exception("收货单已付款,不可修改运费");
                    }
                    sSql = string.Format(@"update  T_SAL_WAYBILL_FEE set FPaymentStatus=@PaymentStatus,FModifierId=@ModifierId, FMODIFYDATE=@ModifyDate,
                                                FActualPayment=@ActualPayment,FTOTALAMOUNT=@TotalAmount  where FWaybillId=@WayBillId;");
                    // Dapper binds the SQL parameters from the model's property names, such as
                    // WayBillId to @WayBillId. With no fee row, zero rows are affected and the
                    // method returns false without an exception.
                    var num = conn.Execute(sSql, model);
                    logger.Info(string.Format("收货单{0}修改运费成功", wayBillModel.Id) + JsonConvert.SerializeObject(model));
                    result = num > 0 ? true : false;
                    if (result)
                    {
                        logger.Info(string.Format("修改运费成功,参数：{0}", JsonConvert.SerializeObject(wayBillModel)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including validation errors and the paid-fee rejection, is logged
                // with the request serialized and then rethrown to the caller.
                logger.Error(string.Format("修改运费失败,参数：{0},错误{1}", JsonConvert.SerializeObject(wayBillModel), ex));
                throw ex;
            }
            return result;
        }
    }
}
