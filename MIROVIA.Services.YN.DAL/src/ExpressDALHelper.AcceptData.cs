/*
 * Accepts an incoming parcel record and decides whether to insert it or to update a stored one. It
 * first resolves the customer: a lookup by id or number for most companies, or a check-digit test
 * on the id for 大管家. Per-company rules then reject unknown customers. Next it looks up any stored
 * parcel with the same express number. A new number goes to AcceptExpressData, and a matching
 * stored parcel goes to ModifyExpress.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.DAL.ToolClass;
using MIROVIA.Services.YN.Library;
using Dapper;
using Quartz;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {
        public static bool AcceptData(ExpressModel expressModel, UserSession userSession)
        {
            bool result = false;
            logger.Info("接收到的快递信息0" + Newtonsoft.Json.JsonConvert.SerializeObject(expressModel));

            // A blank express number is rejected before any database work.
            if (string.IsNullOrWhiteSpace(expressModel.ExpressNO))
            {
                throw new Exception("快递单号不能为空！");
            }

            #region 获取客户
            DataTable dtCustomer = new DataTable();
            if (userSession.LoginCompany != "大管家")
            {
                int cusId = 0;
                int.TryParse(expressModel.CustomerNumber, out cusId);
                string swCondition = "";
                if (cusId > 0)
                {
                    swCondition += " or fid=" + cusId;
                }
                if (!string.IsNullOrWhiteSpace(expressModel.CustomerNumber) && expressModel.CustomerNumber != "null" && expressModel.CustomerNumber != "0")
                {
                    swCondition += " or fnumber='" + expressModel.CustomerNumber.Replace("'", "''") + "' ";
                }
                // A null id becomes 0, so the query is always valid; for example, number "57"
                // yields "fid=0 or fid=57 or fnumber='57'", and "C01" yields "fid=0 or
                // fnumber='C01'".
                expressModel.CustomerId = expressModel.CustomerId == null ? 0 : expressModel.CustomerId;
                dtCustomer = SqlHelper.Query(@"select FID from T_BD_CUSTOMER where " +
                    $" fid={expressModel.CustomerId}{swCondition}").Tables[0];
                logger.Info($"select FID from T_BD_CUSTOMER where " +
                    $" fid={expressModel.CustomerId}{swCondition}  公司：{userSession.LoginCompany}");
            }
            else if (userSession.LoginCompany == "大管家")
            {
                if (expressModel.CustomerId == null || expressModel.CustomerId <= 0)
                {
                    throw new Exception("客户Id不能为空！");
                }
                // The check digit sums the UTF-16 codes of every character except the last, then
                // compares the sum's last digit with the id's last digit; for id 129, '1'+'2' =
                // 49+50 = 99, whose last digit '9' matches, while 123 fails.
                int sum = 0;
                string idStr = expressModel.CustomerId.ToString();
                for (int i = 0; i < idStr.Length - 1; i++)
                {
                    sum += Convert.ToInt32(idStr[i]);
                }
                if (sum.ToString()[sum.ToString().Length - 1] != idStr[idStr.Length - 1])
                {
                    throw new Exception("客户校验码不正确！");
                }
            }

            // When several rows match, the first row's FID is taken.
            if (dtCustomer.Rows.Count > 0)
            {
                expressModel.CustomerId = Convert.ToInt64(dtCustomer.Rows[0]["FID"]);
                expressModel.CustomerNumber = null;
            }
            else
            {
                // These rules reject an unresolved customer only for the named companies, for the
                // fixed token, or, for 大猫, when a real customer number was given.
                if (userSession.LoginCompany == "铭盛" || expressModel.Token == "<SELLER_TOKEN>")
                {
                    throw new Exception("客户ID不存在，请检查！");
                }
                if( userSession.LoginCompany == "大猫" && !string.IsNullOrWhiteSpace(expressModel.CustomerNumber) && expressModel.CustomerNumber.Trim() != "null" && expressModel.CustomerNumber.Trim() != "0")
                {
                    throw new Exception("客户ID不存在，请检查！");
                }
                if (",艺达,".LastIndexOf(userSession.LoginCompany) > -1 && expressModel.CustomerId != 0)
                {
                    throw new Exception("客户ID不存在，请检查！");
                }
                // With no customer found and no rule above rejecting it, the parcel is stored
                // against customer 0, except for 大管家 whose checked id is kept.
                if (userSession.LoginCompany != "大管家")
                {
                    expressModel.CustomerId = 0;
                }
                expressModel.CustomerNumber = null;
            }
            #endregion

            List<dynamic> expressDS = new List<dynamic>();
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // The number is rewritten by UpdateExpressNO before the lookup, so the duplicate
                // check and the later save both use the rewritten value.
                expressModel.ExpressNO = UpdateExpressNO(expressModel.ExpressNO, userSession);
                string sqlCheckIsExit = string.Format(@"select FEXPRESSNO as ExpressNO,FSTATUS Status,FID Id,FCUSTOMERID as CustomerId 
                    from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO");
                expressDS = conn.Query(sqlCheckIsExit, new { ExpressNO = expressModel.ExpressNO }).ToList();
                if (expressDS != null && expressDS.Count > 0)
                {
                    expressModel.Id = expressDS[0].Id;
                }
            }
            List<object> dsList = new List<object>();
            string customerId = "";
            if (expressDS != null && expressDS.Count > 0)
            {
                var companyInfo =  CommonCache.GetSessionCompanyServer();
                // For companies outside the listed names, an existing parcel is only accepted
                // while it is still waiting for stock; any other status is a duplicate.
                if (!companyInfo.CompanyName.Contains("蓝翼") && !companyInfo.CompanyName.Contains("集豹")
                    && expressDS[0].Status != ExpressStatus.Waitstock
                    && !companyInfo.CompanyName.Contains("买呗")
                    && !companyInfo.CompanyName.Contains("123集运")
                    && !companyInfo.CompanyName.Contains("浚臣"))
                {
                    throw new Exception("快递单号重复！");
                }
                // Only stored parcels already in stock decide the update branch below.
                dsList = expressDS.Where(i => i.Status == ExpressStatus.Instock).ToList();
                customerId = Convert.ToString(expressDS[0].CustomerId);

            }

            // The stored parcel's customer overrides the customer resolved above.
            if (!string.IsNullOrWhiteSpace(customerId))
            {
                expressModel.CustomerId = Convert.ToInt32(customerId);
            }

            // With no in-stock match, a waiting parcel is moved to in-stock and updated, any other
            // existing status is a duplicate, and a number not stored yet is inserted.
            if (dsList == null || dsList.Count < 1)
            {
                if (expressDS != null && expressDS.Count > 0)
                {
                    if (expressDS[0].Status != ExpressStatus.Waitstock)
                    {
                        throw new Exception("快递单号重复！");
                    }
                    expressModel.Id = expressDS[0].Id;
                    expressModel.Status = ExpressStatus.Instock;
                    expressModel.StorageDate = DateTime.Now.ToString();
                    if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
                    {
                        foreach (ExpressVModel vModel in expressModel.VolumeCollection)
                        {
                            // Volume rows are tied to the stored parcel's id so ModifyExpress
                            // attaches them to that record.
                            vModel.ExpressId = expressDS[0].Id;
                        }
                    }
                    return ModifyExpress(expressModel, userSession);
                }
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + "添加快递开始");
                result = AcceptExpressData(expressModel, userSession);
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + "添加快递");
                return result;
            }
            else
            {
                // Reached only for companies whose names skip the duplicate check, since others
                // would have thrown earlier for an in-stock parcel.
                result = ModifyExpress(expressModel, userSession);
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + "修改快递");
                return result;
            }
        }
    }
}
