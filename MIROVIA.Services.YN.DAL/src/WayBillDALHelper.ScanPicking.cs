/*
 * Marks a scanned waybill as shipped out of the warehouse. ScanningPicking trims the scanned
 * number, then loads the waybill by its number or tracking number. It rejects any waybill that is
 * not in stock or not eligible, then picks one of several update branches that set the status to
 * OutWarehouse and stamp the delivery date. When an update changes a row, it writes a
 * flow-tracking row and notifies the customer through an applet message and an app push, when the
 * matching identifiers exist. All database work shares one connection, and validation failures
 * come back as exceptions, not as a Fail response.
 */
using Dapper;
using LitJson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Returns a Success response only when one of the update branches changes at least one
        /// row. Otherwise the response keeps its Fail code and has no message.
        /// </summary>
        public static HttpResponseModel ScanningPicking(WayBillModel wayBillModel, UserSession userSession)
        {
            // Only the update branches set this. If no branch matches, it stays false. Example: a
            // paid waybill with GroupId 0, method "AB" and support Code "1" matches no branch and
            // yields Fail.
            Boolean flag = false;
            HttpResponseModel hrm = new HttpResponseModel();
            hrm.code = HttpResponseCode.Fail;
          


            try
            {

                string Number = wayBillModel.Number;

                // Only the part before the first dash is kept, so "W100-2" is looked up as "W100".
                if (Number.Contains('-'))
                {
                    Number = Number.Split('-')[0];
                }

                string Status = "";

                string TrackNo = "";

                PeersInfoModel PeersInfo = new PeersInfoModel();

                // The scanned value matches the waybill number, the tracking number, or the number
                // with an "LY" prefix, so scanning "LY123" finds waybill "123".
                // QueryFirstOrDefault takes the first row if several match.
                string sql = $"select Id, Status,ShippingMethodNumber,TrackNo,Number,OrderId, PaymentStatus,CustomerId,Marks,OrderType,GroupId from V_SAL_WayBill where Number=@Number or TrackNo=@Number or 'LY'+ Number=@Number;";
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                   
                    // The @ here is the C# verbatim-identifier prefix, so the parameter is simply
                    // the local Number.
                    dynamic wayBill = conn.QueryFirstOrDefault<dynamic>(sql, new { Number = @Number });
                    if (wayBill == null || wayBill.Count == 0)
                    {
                        throw new Exception($"对应的收货单不存在，请核查！传入的单号:{Number}");
                    }
                    Status = wayBill.Status;

                    string ShippingMethodNumber = wayBill.ShippingMethodNumber;

                    // Number now holds the stored waybill number, even when a tracking number was
                    // scanned. The number-based updates and the messages below use this value.
                    Number = wayBill.Number;

                    string PayStatus = wayBill.PaymentStatus;

                    //出货单类型
                    string OrderType = wayBill.OrderType;

                    string Id = Convert.ToString(wayBill.Id);

                    TrackNo = wayBill.TrackNo;

                    string OrderId = Convert.ToString(wayBill.OrderId);

                    long GroupId = wayBill.GroupId;

                    // The checks run in this order: in stock, payment status not updatedFreight,
                    // then not a "DB" or "XB" shipping method.
                    if (Status != WayBillStatus.Instock)
                    {
                        throw new Exception($"该收货单{Number}状态为{Status}，不能出货");
                    }
                    if (PayStatus == PaymentStatus.updatedFreight)
                    {
                        throw new Exception($"该收货单{Number}付款状态为{PayStatus}，不能出货");
                    }
                    if (ShippingMethodNumber == "DB")
                    {
                        throw new Exception($"收货单{Number}为海运大包，不需要扫描！！！");
                    }
                    if (ShippingMethodNumber == "XB")
                    {
                        throw new Exception($"收货单{Number}为海运小包，不需要扫描！！！");
                    }

                    // For one specific LoginCompany, the waybill must already have an OrderId
                    // before it can ship.
                    if (userSession.LoginCompany == "KEC" && string.IsNullOrWhiteSpace(OrderId))
                    {
                        throw new Exception($"收货单{Number}未推送，不能出货");
                    }

                    // The Code, IsDefault and ForbidStatus of this support record, found by
                    // shipping method number, choose among the branches below.
                    var supPortInfo = CommonCache.GetSupportInfoBySupportInfoNumber(ShippingMethodNumber);
                    // This branch applies to one specific LoginCompany and OrderType. It updates
                    // by FNumber rather than FID and needs no payment or quota check.
                    if (userSession !=null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && userSession.LoginCompany == "银合" && OrderType == "传统收货单")
                    {
                        //该客户通过API扫码出仓时，已手动出库的订单直接修改状态出库，按照单号追踪
                        sql = $"update T_SAL_WAYBILL set FStatus=@Status,FDELIVERYDATE=getdate() where FNumber=@Number;";
                        int result1 = conn.Execute(sql, new { Status = WayBillStatus.OutWarehouse, Number = @Number });
                        flag = (result1 > 0 ? true : false);
                    }
                    else if (supPortInfo.Code == "0")
                    {
                        //直接跳过付款判断
                        sql = $"update T_SAL_WAYBILL set FStatus=@Status,FDELIVERYDATE=getdate() where FID=@Id;";
                        int result1 = conn.Execute(sql, new { Status = WayBillStatus.OutWarehouse, Id = Id });
                        flag = (result1 > 0 ? true : false);
                    }
                    else if ((ShippingMethodNumber == "KY" || ShippingMethodNumber == "TY" || (supPortInfo.IsDefault != "1" && supPortInfo.ForbidStatus == "0")) && GroupId <= 0 && PayStatus != PaymentStatus.Paid)
                    {

                        // This branch covers unpaid waybills outside a group. Two LoginCompany
                        // values bypass the quota. For any other company, the write-off check runs
                        // with the waybill Id copied onto the model, and any exception it throws
                        // counts as insufficient quota.
                        bool flagQuota = false;
                        if (userSession!=null && !string.IsNullOrWhiteSpace(userSession.LoginCompany) && (userSession.LoginCompany == "603" || userSession.LoginCompany == "扬城"))
                        {
                            flagQuota = true;
                        }
                        else
                        {
                            try
                            {
                                wayBillModel.Id = Convert.ToInt32(Id);
                                flagQuota = WriteOffDALHelper.CheckAndWriteOffWayBillExpenses(userSession, wayBillModel);
                            }
                            catch
                            {
                                flagQuota = false;
                            }
                        }
                        // When the quota check fails, an exception is thrown, so no update happens
                        // and no Fail response is returned.
                        if (flagQuota)
                        {
                            sql = $"update  T_SAL_WAYBILL set FStatus=@Status,FDELIVERYDATE=getdate() where FNumber=@Number;";
                            int result2 = conn.Execute(sql, new { Status = WayBillStatus.OutWarehouse, Number = @Number });
                            flag = (result2 > 0 ? true : false);
                        }
                        else
                        {
                            throw new Exception($"该收货单{Number}付款状态为{PayStatus}，余额或者信用额度不足，不能出货");
                        }
                    }
                    else if ((PayStatus == PaymentStatus.Paid && Status == WayBillStatus.Instock && (ShippingMethodNumber == "KY" || ShippingMethodNumber == "TY") && GroupId <= 0) || GroupId > 0)
                    {
                        // This branch covers paid KY/TY waybills outside a group, plus any grouped
                        // waybill (GroupId > 0) whatever its payment status. It updates by FID
                        // with no quota check.
                        sql = $"update T_SAL_WAYBILL set FStatus=@Status,FDELIVERYDATE=getdate() where FID=@Id;";
                        int result = conn.Execute(sql, new { Status = WayBillStatus.OutWarehouse, Id = Id });
                        flag = (result > 0 ? true : false);
                    }
                    if (flag)
                    {
                        hrm.code = HttpResponseCode.Success;
                        hrm.msg = "扫描出库成功！";


                        // The check compares the original scanned value, not the trimmed one.
                        // Example: TrackNo "TN9" and number "W1". Scanning "W1" returns "TN9";
                        // scanning "TN9" returns "W1".
                        if (!string.IsNullOrWhiteSpace(TrackNo) && wayBillModel.Number != TrackNo)
                            hrm.data = TrackNo;
                        else if (!string.IsNullOrWhiteSpace(TrackNo) && wayBillModel.Number == TrackNo)
                        {
                            hrm.data = Number;
                        }
                        // When TrackNo is empty, neither branch above sets data, so an empty
                        // string is returned instead of null.
                        if (hrm.data == null)
                        {
                            hrm.data = "";
                        }

                        //写入收货单流转状态
                        long Trackid = conn.QueryFirstOrDefault<long>("select FID from T_BD_SUPPORTINFO where FNUMBER='YFH';");
                        // The flow row is written only if a support-info record numbered 'YFH'
                        // exists. Otherwise the scan still succeeds with no tracking entry.
                        if (Trackid > 0)
                        {
                            string sql2 = @"insert T_SAL_WAYBILL_T(FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)
                                        values(@WaybillId,@TrackId,@UserID,getdate());";
                            conn.Execute(sql2, new { WaybillId = Id, TrackId = Trackid, UserID = userSession.UserId });
                        }

                        //获取openid 判断id是否为空
                        string owsql = $"select FOPENID as OpenId,FCLIENTID as ClientId ,FCOMPANY as Company from T_BD_CUSTOMER where FID=@Id";
                        // The customer is found through the waybill's CustomerId. If no customer
                        // row exists, both notifications are skipped.
                        var openid = conn.Query<dynamic>(owsql, new { Id = wayBill.CustomerId }).FirstOrDefault();

                        if (openid != null)
                        {
                            // The applet message is sent only when the customer has an OpenId. It
                            // carries the stored waybill number, the caller's token and the
                            // waybill Marks.
                            if (!string.IsNullOrWhiteSpace(openid.OpenId))
                            {
                                //发送小程序微信消息推送
                                AppletMessageModel appletMessage = new AppletMessageModel();
                                appletMessage.openid = openid.OpenId;
                                appletMessage.templateId = "YOUR_WECHAT_TEMPLATE_ID";
                                appletMessage.OrderId = Number;
                                appletMessage.Token = wayBillModel.Token;
                                appletMessage.OperationDate = System.DateTime.Now.ToString();
                                appletMessage.Marks = wayBill.Marks;
                                appletMessage.Status = WayBillStatus.OutWarehouse ;
                                // The company short name comes from the cache, keyed by the
                                // customer's company field.
                                V_CompanyInfoModel companyInfo = CommonCache.GetCompanyInfo(openid.Company);
                                appletMessage.CompanyName= companyInfo.ShortName;
                                AppletMessageDALHelper.AddPushMessage(appletMessage,userSession);
                            }

                            // A literal "null" string is treated the same as a missing ClientId,
                            // so no push is sent.
                            if (!string.IsNullOrWhiteSpace(openid.ClientId) && openid.ClientId!="null")
                            {
                                AppletMessageModel getuiAPPPushMsgModel = new AppletMessageModel();
                                getuiAPPPushMsgModel.ClientId = openid.ClientId;
                                getuiAPPPushMsgModel.Title = "订单出货通知";                               
                                getuiAPPPushMsgModel.Boby = $"您的订单{Number}出货成功。请注意签收";
                                bool flagPushMessage = ToolHeple.getuiAPi.GeTuiPushToSingle(getuiAPPPushMsgModel);
                            }

                        }
                    

                    }
                }

               
            }
            catch (Exception ex)
            {

                // Every exception, including the validation messages above, reaches the caller, so
                // callers must handle both thrown errors and a Fail response.
                throw ex;
            }
            return hrm;
        }
    }
}
