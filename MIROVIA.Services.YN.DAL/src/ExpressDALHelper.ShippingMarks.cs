/*
 * Links a batch of parcel express numbers to a shipping mark. RelateShippingMarks checks the
 * input, then reads the most recently modified mark with the given number, along with its
 * customer. It then reads every delivery-express row for the given numbers. It throws an exception
 * if any number has no row, or if a row's customer differs from the mark's customer. Otherwise it
 * stamps the mark, and the mark's customer when it has one, on rows still lacking either; every
 * failure is an exception, so a normal return is always true.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Dapper;
using log4net;
using Newtonsoft.Json;
using Quartz;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {
        public static bool RelateShippingMarks(UserSession userSession, RelExpressModel relExpressModel)
        {
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(relExpressModel.ShippingMarksNO) || (relExpressModel.ExpressCollection == null || relExpressModel.ExpressCollection.Count == 0))
                {
                    throw new Exception($"关联失败！快递单号，唛头不能为空！");
                }
                // When several marks share a number, ordering by FMODIFYDATE descending with top 1
                // picks the most recently edited one.
                string strSql = $@"select top 1 FID as Id,FCUSTOMERID as CustomerId
                                                        from T_BD_SHIPPINGMARKS where FNUMBER=@Number order by FMODIFYDATE desc ;";
                var shippingMarksList = CommonDALHelper.QueryData(strSql, new { Number = relExpressModel.ShippingMarksNO }).ToList();
                if (shippingMarksList == null || shippingMarksList.Count == 0)
                {
                    throw new Exception($"唛头：{relExpressModel.ShippingMarksNO}不存在，请核查！");
                }
                long shippingMarksId = shippingMarksList[0].Id;
                // A mark customer of 0 or less counts as no customer: it skips the mismatch check
                // below and leaves FCUSTOMERID unchanged in the update.
                long shippingMarksCustomerId = shippingMarksList[0].CustomerId;
                var expressNOArr = relExpressModel.ExpressCollection.Select(i => i.ExpressNO).ToList();
                strSql = $@"select FID as Id,FEXPRESSNO as ExpressNO,FCUSTOMERID as CustomerId 
                                                            from T_SAL_DELIVERYEXPRESS where FEXPRESSNO in @ExpressNO;";
                // Dapper expands the list into an IN clause; one number can match several rows, so
                // found numbers are recorded only once each.
                var expressList = CommonDALHelper.QueryData(strSql, new { ExpressNO = expressNOArr }).ToList();

                List<string> foundExpressNos = new List<string>();

                foreach (var express in expressList)
                {
                    if (!foundExpressNos.Contains(express.ExpressNO))
                    {
                        foundExpressNos.Add(express.ExpressNO);
                    }
                    // A parcel with a null or zero customer always passes; for example, parcel
                    // customer 5 against mark customer 7 throws, but against mark customer 0 it
                    // passes.
                    if (express.CustomerId != null && express.CustomerId > 0 && express.CustomerId != shippingMarksCustomerId && shippingMarksCustomerId > 0)
                    {
                        throw new Exception(string.Format("快递单号{0}的客户和唛头的客户不一致，请检查！", express.ExpressNO));
                    }
                }
                // Except yields each requested number that had no matching row, listed once even
                // if it was requested twice.
                List<string> missingExpressNos = expressNOArr.Except(foundExpressNos).ToList();
                if (missingExpressNos != null && missingExpressNos.Count > 0)
                {
                    throw new Exception($"快递单号：{string.Join(";", missingExpressNos)}不存在，请核查！");
                }
                // Only parcels missing a customer or a mark are stamped. A parcel with a customer
                // but no mark keeps its customer unless the mark has one, which the loop above has
                // matched when both are set.
                strSql = $@"update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=case when @CustomerId>0 then @CustomerId else FCUSTOMERID end,FSHIPPINGMARKSID=@ShippingMarksId 
                                                    ,FMODIFYDATE=getdate(),FMODIFIERID=@ModifierId 
                                                    where FEXPRESSNO in @ExpressNO and (isnull(FCUSTOMERID,0)<1 or isnull(FShippingMarksId,0)<1) ;";
                using (var sqlConnection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Rows that already have both a customer and a mark are left out, so zero
                    // affected rows means every parcel was already fully set.
                    int effectRowCount = sqlConnection.Execute(strSql,
              new { CustomerId = shippingMarksCustomerId, ShippingMarksId = shippingMarksId, ModifierId = userSession.UserId, ExpressNO = expressNOArr });
                    result = effectRowCount > 0 ? true : false;
                    if (!result)
                    {
                        throw new Exception($"更新失败，可能您输入的快递，都已经有唛头！");
                    }
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
            return result;
        }
    }
}
