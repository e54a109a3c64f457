/*
 * Builds and runs a filtered query over delivery express records. Filter fields that need
 * hand-written SQL are copied out of the passed ExpressModel and set to null there, so that
 * CommonFunctionHelper.GetSearchFormate, called halfway through, turns only the remaining fields
 * into conditions. The collected values are then appended to one condition string. The caller's
 * model is changed along the way and is passed to Dapper as the parameter object, so its remaining
 * properties bind to @-parameters. When platform equals "count", the method runs nothing and
 * returns a single model whose platform holds the count SQL text.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    { 
        /// <summary>
        /// Returns the matching rows ordered by Id descending. Passing a userSession limits rows to
        /// that session's companies or to rows without a company.
        /// </summary>
        public static List<ExpressModel> QueryExpress(ExpressModel expressModel, UserSession userSession = null)
        {
            var list = new List<ExpressModel>();
            try
            {
                // keyWord holds the raw Status filter, which may be comma-separated, and
                // customerCondition holds the extra clause for the no-customer status value.
                var keyWord = "";
                var customerCondition = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.Status))
                {
                    // For "无会员" Status is cleared before it is copied, so keyWord stays empty and
                    // only the CustomerId-is-zero clause filters.
                    if (expressModel.Status == "无会员")
                    {
                        expressModel.Status = null;
                        customerCondition = string.Format(" and isnull(a.CustomerId,0)=0  ");
                    }
                    keyWord = expressModel.Status;
                    expressModel.Status = null;
                }
                var companyKeyWord = "";

                if (expressModel != null)
                {
                    //客户搜索兼容写法
                    companyKeyWord = expressModel.Company;
                    // Company is cleared even when empty, so the generic formatter never sees it;
                    // it is applied later as a CompanyId list.
                    expressModel.Company = null;
                }
                var OrderStatus = "";
                if (expressModel != null && expressModel.OrderStatus != null)
                {
                    OrderStatus = expressModel.OrderStatus;
                    expressModel.OrderStatus = null;
                }
                var saleId = "";
                // A null SaleerId fails the > 0 test, so only positive ids become a seller filter.
                if (expressModel != null && expressModel.SaleerId > 0)
                {
                    saleId = expressModel.SaleerId.ToString();
                    expressModel.SaleerId = null;
                }
                var OrderType = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.OrderType))
                {
                    OrderType = expressModel.OrderType;
                    expressModel.OrderType = null;
                }
                var storageDate = "";
                if (!string.IsNullOrWhiteSpace(expressModel.StorageDate))
                {
                    storageDate = expressModel.StorageDate;
                    expressModel.StorageDate = null;
                }
                var expressNoList = "";
                if (!string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                {
                    // Upper-casing lets the IN list match the upper-case numbers stored in the
                    // database.
                    expressNoList = expressModel.ExpressNO.ToUpper();//将单号全部都存到数据库的大写
                    expressModel.ExpressNO = null;
                }
                // Starting with 1=1 lets every later clause begin with " and ".
                var condition = " 1=1 " + customerCondition;
                if (!string.IsNullOrEmpty(expressModel.ShelfStatus))
                {
                    // ShelfStatus "0" keeps rows with no shelf number and "1" keeps rows with one;
                    // any other value adds nothing but is still cleared.
                    if (expressModel.ShelfStatus == "0")
                    {
                        condition += string.Format(" and isnull(a.ShelfNO,'')='' ");
                    }
                    else if (expressModel.ShelfStatus == "1")
                    {
                        condition += string.Format(" and isnull(a.ShelfNO,'')<>'' ");
                    }
                    expressModel.ShelfStatus = null;
                }
                //异常件类型，理赔理赔，异常，破损
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.IsDelay))
                {
                    // IsDelay is compared as text after doubling single quotes.
                    condition += string.Format(" and isnull(a.IsDelay,0)='{0}'", expressModel.IsDelay.Replace("'", "''"));
                    expressModel.IsDelay = null;
                }
                //是否下单，也就是揽件状态，是否揽件
                if (!string.IsNullOrWhiteSpace(expressModel.IsOrder) && expressModel.IsOrder == "未下单")
                {
                    // Only the two literal IsOrder values are handled and cleared; any other value
                    // is left on the model for the generic formatter.
                    condition += string.Format(" and isnull(a.IsOrder,'')='' ");
                    expressModel.IsOrder = null;
                }
                //是否下单，也就是揽件状态，是否揽件
                if (!string.IsNullOrWhiteSpace(expressModel.IsOrder) && expressModel.IsOrder == "已下单")
                {
                    condition += string.Format(" and a.IsOrder='已下单' ");
                    expressModel.IsOrder = null;
                }

                // Every field cleared above is now null, so the formatter builds conditions only
                // from the rest of the model.
                var searchCondition = CommonFunctionHelper.GetSearchFormate(expressModel);
                if (!string.IsNullOrWhiteSpace(searchCondition.PKField))
                {
                    // With a key field present, all other generic conditions are dropped and
                    // Dapper binds @Id from the model's Id.
                    condition += string.Format(" and Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchCondition.QueryField))
                    condition += " and " + searchCondition.QueryField;

                // A keyword search clears both date ranges so it is not limited to any period.
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords))
                {
                    expressModel.BegEndDate = null;
                    storageDate = null;
                }
                if (!string.IsNullOrWhiteSpace(storageDate))
                {
                    // The range text is split on " - ". For "X - Y",
                    // DATEDIFF(dd,StorageDate,'X')<=0 keeps days on or after X and
                    // DATEDIFF(dd,StorageDate,'Y')>=0 keeps days on or before Y, so both ends
                    // count.
                    string[] dates = storageDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    condition += string.Format(" and DATEDIFF(dd,StorageDate,'{0}')<=0 and DATEDIFF(dd,StorageDate,'{1}')>=0 ", dates[0], dates[1]);
                }
                if (!string.IsNullOrWhiteSpace(expressModel.BegEndDate))
                {
                    string[] dates = expressModel.BegEndDate.Replace("'", "''").Split(new string[] { " - " }, StringSplitOptions.None);
                    condition += string.Format(" and DATEDIFF(dd,CreateDate,'{0}')<=0 and DATEDIFF(dd,CreateDate,'{1}')>=0 ", dates[0], dates[1]);
                }
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords))
                {
                    // Wrapping the keyword in % gives a contains-style match when it is bound as a
                    // parameter.
                    expressModel.Keywords = string.Format("%{0}%", expressModel.Keywords);
                    CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryExpress, ref condition);
                }
                if (!string.IsNullOrWhiteSpace(keyWord))
                {
                    // A comma list becomes a quoted IN list. For example "A,B" yields Status in
                    // ('A','B').
                    condition += string.Format(" and Status in ('{0}') ", keyWord.Replace("'", "''").Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(expressNoList))
                {
                    condition += string.Format(" and ExpressNO in ('{0}') ", expressNoList.Replace("'", "''").Replace(",", "','"));
                }
                //兼容销售为空查询
                if (!string.IsNullOrWhiteSpace(saleId))
                {
                    // Rows whose customer has no seller are kept alongside the chosen seller's
                    // rows.
                    condition += string.Format(" and (t1.SaleerId ='{0}' or isnull(t1.SaleerId,0)=0)", saleId);
                }

                if (!string.IsNullOrWhiteSpace(OrderType))
                {
                    if (OrderType == "集运运单")
                    {
                        // This OrderType value selects every row whose type is not the literal
                        // "传统运单", including rows with no type.
                        condition += string.Format(" and isnull(OrderType,'') <>'传统运单'");
                    }
                    else
                    {
                        condition += string.Format(" and OrderType ='{0}'", OrderType.Replace("'", "''"));
                    }
                }

                if (!string.IsNullOrWhiteSpace(OrderStatus))
                {
                    // OrderStatus lists statuses to exclude, not to include.
                    condition += string.Format(" and OrderStatus not in('{0}')", OrderStatus.Replace("'", "''").Replace(",", "','"));
                }
                // Both company filters apply only when no positive CustomerId is set, so a
                // customer query is not narrowed by company.
                if (!string.IsNullOrWhiteSpace(companyKeyWord) && expressModel.CustomerId.GetValueOrDefault() <= 0)
                {
                    condition += string.Format(" and CompanyId in ('{0}') ", companyKeyWord.Replace("'", "''").Replace(",", "','"));
                }

                if (userSession != null && expressModel.CustomerId.GetValueOrDefault() <= 0)
                {
                    condition += string.Format(" and (CompanyId in ('{0}') or isnull(CompanyId,0)=0) ", userSession.AllCompany.Replace("'", "''").Replace(",", "','"));
                }
                // The count branch returns before GetDefaultProcessStatus runs, so counts do not
                // get the default process-status condition.
                if (expressModel.platform == "count")//统计功能
                {
                    var count = new ExpressModel();
                    // platform is reused to carry SQL text. The first part counts rows per Status
                    // and the union adds one row labelled "无会员" that counts rows without a
                    // customer. Both tag each row with FormNO as Number and exclude the
                    // self-delivered company value.
                    count.platform = string.Format(@"select '{1}' as Number, count(1) as count,a.Status from V_SAL_DeliveryExpress a 
                                                left join (select FAdditionCoefficient as AdditionCoefficient,FId,FSALEERID as SaleerId from T_BD_CUSTOMER) as t1 on a.CustomerId=t1.FID 
                                                where ISNULL(ExpressCompany,'')<>'自送' and  {0} group by Status 
                                                union all  
                                                select '{1}' as Number,count(1) as count,'无会员' as Status from V_SAL_DeliveryExpress a 
                                                left join (select FAdditionCoefficient as AdditionCoefficient,FId,FSALEERID as SaleerId from T_BD_CUSTOMER) as t1 on a.CustomerId=t1.FID                
                                                where isnull(a.CustomerId,0)=0  and ISNULL(ExpressCompany,'')<>'自送' and  {0}  ", condition, (expressModel.FormNO ?? "").Replace("'", "''"));
                    // The returned list holds only this one model, whose platform property holds
                    // the SQL.
                    list.Add(count);
                    return list;
                }
                // This adds the form's default process-status condition before the SQL is built.
                CommonFunctionDALHelper.GetDefaultProcessStatus(expressModel.FormNO, ref condition);
                using (var cnn = new SqlConnection(ConfigHelper.GetDBConnectionValue())) //获取数据连接字符串
                {
                    // Detail rows are summed per express, so Weight and Volume default to 0 and
                    // QTY to 1 when there are no details. The image columns come from the highest
                    // FID per express. CustomerVolume scales volume by the customer's percentage
                    // coefficient, so Volume 2 with coefficient 10 gives 2*(1+10*0.01)=2.2.
                    var sql = string.Format(@"select  t1.ISSHOWVLOUNM,a.STOCKID,STOCKNAME,isnull(ImageId,'0') as ImageId,Id,CustomerId,CustomerName,CustomerNumber,Marks,ExpressNO,ShelfNO,Status,REPLACE(c.ImageUri,' ','') ImageUri,Remarks,OrderType,ExpressCompany
                                                ,GoodsName,GoodsNatureId,GoodsNatureName,BatchNumber,RejectStatus,isnull(b.Weight,0) as Weight,isnull(b.Volume,0) as Volume,isnull(b.QTY,1) as QTY,IsForecast,b.Length,b.Width,b.Height
                                                ,RelMarksUserId,RelMarkDate,PackingUserId,PackingDate,StuffUserId,StuffDate,CreaterId,CreateDate,PrintCount,IsDelay
                                                ,ModifierId,ModifyDate,ExpressType,PaidAmount,StorageDate,PutawayDate,DeliveryDate,OrderNumber,OrderStatus,PCS,GoodsValue,CompanyId
                                                ,b.Volume*(1+isnull(t1.AdditionCoefficient,0)*0.01) as CustomerVolume,a.ModifyName,t1.SaleerId,CompanyName,IsOrder,GroupId,PostStationName,IsGroup
                                                from V_SAL_DeliveryExpress a left join 
                                                (select FEXPRESSID,sum(isnull(FWEIGHT,0)) as Weight, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FQTY,0)) as QTY,max(FLENGTH) Length,max(FWIDTH) Width,max(FHEIGHT) Height from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) b
                                                    on b.FEXPRESSID =a.Id left join (select FAdditionCoefficient as AdditionCoefficient,FId,FSALEERID as SaleerId,FISSHOWVLOUNM ISSHOWVLOUNM from T_BD_CUSTOMER) as t1 on a.CustomerId=t1.FID 
                                                    left join (select FEXPRESSID, max(FID) as ImageId,max(FImageUri) ImageUri from T_SAL_DELIVERYEXPRESS_I group by FEXPRESSID) as c on a.Id=c.FEXPRESSID 

                                                where 1=1 and ISNULL(ExpressCompany,'')<>'自送' and  {0} order by Id Desc;", condition);
                    // When ExpressNoFindWillWay is set, the text from "where 1=1 " onward is
                    // replaced by a single LIKE filter on ExpressNO. This drops every other
                    // condition and the ordering.
                    if (!string.IsNullOrWhiteSpace(expressModel.ExpressNoFindWillWay))
                    {
                        condition = string.Format(" where  ExpressNO like '%{0}%'", expressModel.ExpressNoFindWillWay.Replace("'", "''"));
                        sql = sql.Substring(0, sql.IndexOf("where 1=1 ")) + condition;
                        list = cnn.Query<ExpressModel>(sql, expressModel).ToList();
                    }

                    // The query runs on the SQL as it stands here, whether or not it was rewritten
                    // above.
                    list = cnn.Query<ExpressModel>(sql, expressModel).ToList();
                    
                }
            }
            catch (Exception e)
            {
                // Any failure, including a malformed date range that leaves one part, is rethrown
                // to the caller.
                throw e;
            }
            return list;
        }
      }
}
