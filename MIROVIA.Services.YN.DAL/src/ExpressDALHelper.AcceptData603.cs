/*
 * Takes in one express parcel for intake and either updates its existing record or creates a new
 * one. It first resolves the customer by id or customer number and builds the customer name and a
 * country code for the response. It defaults the stock from the session when none is given. It
 * then looks the parcel number up in T_SAL_DELIVERYEXPRESS and picks a path by the stored status:
 * rows already in stock or waiting for stock are modified through ModifyExpress, and numbers with
 * no row go to AcceptExpressData. The response code is 0 on success and stays 1 on failure, while
 * an empty number or a duplicate in another status throws.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System;
using System.Data.SqlClient;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.DAL.ToolClass;
using log4net;
using Aspose.Cells;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using BarcodeLib;
using Dapper;
using LitJson;
using System.Timers;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {
        public static HttpResponseModel AcceptData_603(ExpressModel expressModel, UserSession userSession)
        {
            HttpResponseModel response = new HttpResponseModel();
            // Code starts at 1 (failure); only the success paths below set it to 0.
            response.code = 1;
            bool result = false;
            logger.Info("603接收到的快递信息0" + Newtonsoft.Json.JsonConvert.SerializeObject(expressModel));
            if (string.IsNullOrWhiteSpace(expressModel.ExpressNO))
            {
                throw new Exception("快递单号不能为空！");
            }

            int fid = 0;
            // A non-numeric number leaves fid at 0, so the id clause is added only for positive
            // numbers; "12345" adds both "or bc.fid=12345" and the fnumber clause.
            int.TryParse(expressModel.CustomerNumber, out fid);
            string str3 = "";
            if (fid > 0)
            {
                str3 += " or bc.fid=" + fid.ToString();
            }
            if (!string.IsNullOrWhiteSpace(expressModel.CustomerNumber) && expressModel.CustomerNumber != "null" && expressModel.CustomerNumber != "0")
            {
                // Single quotes are doubled so the number sits inside the SQL literal.
                str3 += " or bc.fnumber='" + expressModel.CustomerNumber.Replace("'", "''") + "' ";
            }
            // A null id becomes 0 so the query below always has a numeric value.
            expressModel.CustomerId = expressModel.CustomerId == null ? 0 : expressModel.CustomerId;
            // The customer matches by id or by either number clause; only the first returned row
            // is used.
            var dt = SqlHelper.Query("select bc.FID,bs.FREMARKS,bs.FNAME from T_BD_CUSTOMER bc left join T_BD_SUPPORTINFO bs on bs.FID=bc.FCountry where  bc.fid=" + expressModel.CustomerId.ToString() + str3).Tables[0];
            logger.Info("select FID from T_BD_CUSTOMER where  fid=" + expressModel.CustomerId.ToString() + str3 + "  公司：" + userSession.LoginCompany);
            if (dt.Rows.Count>0)
            {
                expressModel.CustomerId = Convert.ToInt64(dt.Rows[0]["FID"]);
                var fname = dt.Rows[0]["FNAME"].ToString();
                var fremarks = dt.Rows[0]["FREMARKS"].ToString();
                // The country remark is tested for three substrings in this order, and the first
                // match gives "1", "2" or "3"; no match, or an empty remark when there is no
                // country row, gives "4".
                var fcountry = fremarks.Contains("喀山") ? "1" : fremarks.Contains("叶卡") ? "2" : fremarks.Contains("白俄") ? "3" : "4";
                response.data = new { CustomerName = fname, Fcountry = fcountry };
                // The number is cleared in both branches, so later steps rely only on CustomerId.
                expressModel.CustomerNumber = null;
            }
            else
            {
              response.data = new { CustomerName = "", Fcountry = "4" };
                expressModel.CustomerId = 0;
                expressModel.CustomerNumber = null;
            }
            // With no positive StockId, the first entry of the comma-separated session stock list
            // is used; "5,8" gives 5, and a non-numeric entry makes Convert.ToInt32 throw.
            if (expressModel.StockId == null || expressModel.StockId <= 0)
            {
                logger.Info("入库操作人信息：" + MIROVIA.Services.YN.Library.StringUtils.JsonToString(userSession));
                if (!string.IsNullOrEmpty(userSession.Stock))
                {
                    var arr = userSession.Stock.Split(',');
                    if (arr != null && arr.Length >= 1)
                    {
                        expressModel.StockId = Convert.ToInt32(arr[0]);
                    }
                }
            }

             var ilist = new List<dynamic>();
            using (var conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                //先判断单号是否重复，如果数据存在则按照单号修改数据
                expressModel.ExpressNO = UpdateExpressNO(expressModel.ExpressNO, userSession);
                var sql = string.Format("select FEXPRESSNO as ExpressNO,FSTATUS Status,FID Id,FCUSTOMERID as CustomerId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO");
                //查询数据是否存在
                ilist = conn.Query(sql, new { ExpressNO = expressModel.ExpressNO }).ToList();
                if (ilist != null && ilist.Count > 0)
                {
                    expressModel.Id = ilist[0].Id;
                }
            }
            var list = new List<dynamic>();

            string cusId = "";
            if (ilist != null && ilist.Count > 0)
            {
                //快递单状态
                list = (from i in ilist where i.Status == MIROVIA.Services.YN.Model.ExpressStatus.Instock select i).ToList<dynamic>();
                // An existing record's customer overrides the customer resolved above.
                cusId = $"{ilist[0].CustomerId}";
            }

            if (!string.IsNullOrWhiteSpace(cusId))
            {
                expressModel.CustomerId = Convert.ToInt32(cusId);
            }
            // This path runs when no row is in stock: either no row exists, or the row has another
            // status.
            if (list == null || list.Count < 1)
            {
                if (ilist != null && ilist.Count > 0)
                {
                    //状态不为待入库则提示单号重复
                    if (ilist[0].Status != MIROVIA.Services.YN.Model.ExpressStatus.Waitstock)
                    {
                        throw new System.Exception("快递单号重复！");
                    }
                    expressModel.Id = ilist[0].Id;
                    // The waiting row becomes in stock with the current time, and its volumes are
                    // tied to the existing id.
                    expressModel.Status = MIROVIA.Services.YN.Model.ExpressStatus.Instock;
                    expressModel.StorageDate = DateTime.Now.ToString();
                    if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
                    {
                        foreach (var item in expressModel.VolumeCollection)
                        {
                            item.ExpressId = ilist[0].Id;
                        }

                    }
                    // If ModifyExpress returns false, control falls through to the insert path
                    // below.
                    if (ModifyExpress(expressModel, userSession))
                    {
                        response.code = 0;
                        response.msg = "录入成功";
                        return response;
                    }
                }

                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + "603添加快递开始");
                //访问系统原本方法
                result = AcceptExpressData(expressModel, userSession);
                if (result)
                {
                    response.code = 0;
                    response.msg = "录入成功";
                    return response;
                }
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + "603添加快递");
            }
            else
            {
                // An in-stock row is entered again, so its data is updated in place.
                if (ilist != null && ilist.Count > 0)
                {
                    expressModel.Id = ilist[0].Id;
                    result = ModifyExpress(expressModel, userSession);
                    if (result)
                    {
                        response.code = 0;
                        response.msg = "录入成功";
                        return response;
                    }
                    logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + "603修改快递");
                }
            }
            // Only failed paths reach here, and the customer data is replaced by an empty string.
            if (response.code == 1)
            {
                response.msg = "录入失败";
                response.data = "";
            }
            return response;
        }
    }


}
