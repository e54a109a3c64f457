/*
 * Builds and runs a filtered, paged search over delivery-express records joined to customers,
 * waybills, warehouses and box dimensions, using SQL Server and Dapper. QueryExpressSpeed moves
 * each filter field off the incoming model into a local and turns it into SQL text appended to one
 * condition string. It then maps the model-facing column names onto table aliases and F-prefixed
 * physical columns. The same model is passed to Dapper as the parameter object, so placeholders
 * such as @Id bind from its remaining properties. In count mode the method returns the SQL for
 * per-status totals without running anything; otherwise it sets the total match count by reference
 * and returns one page. EscapeSqlValue doubles single quotes for values placed inside quoted
 * literals.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Data;
using Dapper;


using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Aspose.Cells;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Aspose.Words.Lists;
using System.Data.OleDb;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {


        /// <summary>
        /// Returns one page of express records matching the filters on expressModel and writes the
        /// total match count, before paging, into iCount. When expressModel.platform is "count" it
        /// instead returns a single model whose platform holds a per-status count query, and iCount
        /// is left unchanged. The model is changed in place: most filter properties are set to
        /// null, and a free-text Keywords value is wrapped in % signs, so it no longer holds the
        /// caller's original values afterwards.
        /// </summary>
        public static List<ExpressModel> QueryExpressSpeed(ExpressModel expressModel, ref int iCount, UserSession userSession = null)
        {
            List<ExpressModel> resModel = new List<ExpressModel>();
            try
            {
                string Status = "";
                string whereNocustomer = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.Status))
                {
                    // Three Status values are shortcuts that become conditions rather than
                    // statuses: "无会员" selects rows without a customer, "已下单" selects rows already
                    // ordered and "无唛头" selects rows with empty Marks. The count query below emits
                    // these same labels in its Status column, so a count row's Status can be
                    // passed back as a filter. Any other value is kept in the local Status for the
                    // IN list further down.
                    if (expressModel.Status == "无会员")
                    {
                        expressModel.Status = null;
                        whereNocustomer = string.Format(" and isnull(t1.CustomerId,0)=0  ");
                    }
                    else if (expressModel.Status == "已下单")
                    {
                        expressModel.Status = null;
                        whereNocustomer = string.Format(" and t1.IsOrder='已下单'  ");
                    }
                    else if (expressModel.Status == "无唛头")
                    {
                        expressModel.Status = null;
                        whereNocustomer = string.Format(" and isnull(Marks,'')=''  ");
                    }
                    else
                    {
                        Status = expressModel.Status;
                        expressModel.Status = null;
                    }
                }
                // Each filter handled by this method is copied to a local and nulled on the model
                // here, before the model is handed to GetSearchFormate and later to Dapper.
                var omnipotent = expressModel.Omnipotent;
                if (!string.IsNullOrWhiteSpace(omnipotent))
                {
                    expressModel.Omnipotent = null;
                }
                string company = "";
                if (expressModel != null)
                {
                    company = expressModel.Company;
                    expressModel.Company = null;
                }
                string saleerId = "";
                if (expressModel != null && expressModel.SaleerId > 0)
                {
                    saleerId = expressModel.SaleerId.ToString();
                    expressModel.SaleerId = null;
                }
                string orderType = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.OrderType))
                {
                    orderType = expressModel.OrderType.Trim();
                }
                expressModel.OrderType = null;
                string storageDate = "";
                if (!string.IsNullOrWhiteSpace(expressModel.StorageDate))
                {
                    storageDate = expressModel.StorageDate.Trim();
                    expressModel.StorageDate = null;
                }
                string expressNo = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                {
                    expressNo = expressModel.ExpressNO.Trim();
                    expressModel.ExpressNO = null;
                }
                // CustomerId is cleared only when it is positive; a zero or negative id stays on
                // the model and adds no customer condition.
                long customerId = 0;
                if (expressModel.CustomerId > 0)
                {
                    customerId = (long)expressModel.CustomerId;
                    expressModel.CustomerId = null;
                }
                string orderNumber = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.OrderNumber))
                {
                    orderNumber = expressModel.OrderNumber.Trim();
                    expressModel.OrderNumber = null;
                }
                string marks = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.Marks))
                {
                    marks = expressModel.Marks.Trim();
                    expressModel.Marks = null;
                }
                string remarks = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.Remarks))
                {
                    remarks = expressModel.Remarks.Trim();
                    expressModel.Remarks = null;
                }
                string goodsName = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.GoodsName))
                {
                    goodsName = expressModel.GoodsName;
                    expressModel.GoodsName = null;
                }
                string customerName = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.CustomerName))
                {
                    customerName = expressModel.CustomerName.Trim();
                    expressModel.CustomerName = null;
                }
                string customerNumber = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.CustomerNumber))
                {
                    customerNumber = expressModel.CustomerNumber.Trim();
                    expressModel.CustomerNumber = null;
                }
                string shelfNO = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.ShelfNO))
                {
                    shelfNO = expressModel.ShelfNO.Trim();
                    expressModel.ShelfNO = null;
                }
                string expressType = "";
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.ExpressType))
                {
                    expressType = expressModel.ExpressType.Trim();
                    expressModel.ExpressType = null;
                }
                // id is the WHERE body, not a key. It starts from " 1=1 " so every later clause
                // can begin with " and ", and any status shortcut condition comes first.
                // Conditions must name t1 columns without their F prefix, because the remap before
                // the query turns every "t1." into "t1.F".
                string id = " 1=1 " + whereNocustomer;

                #region 拼接查询条件SQL
                // ShelfStatus "0" keeps rows with no shelf number and "1" keeps rows that have
                // one; any other value adds nothing but is still cleared.
                if (!string.IsNullOrEmpty(expressModel.ShelfStatus))
                {
                    if (expressModel.ShelfStatus == "0")
                    {
                        id += string.Format(" and isnull(ShelfNO,'')='' ");
                    }
                    else if (expressModel.ShelfStatus == "1")
                    {
                        id += string.Format(" and isnull(ShelfNO,'')<>'' ");
                    }
                    expressModel.ShelfStatus = null;
                }
                if (expressModel != null && !string.IsNullOrWhiteSpace(expressModel.IsDelay))
                {
                    // IsDelay is compared as a quoted string, with null read as 0, so passing "0"
                    // also matches rows whose IsDelay is null.
                    id += string.Format(" and isnull(t1.IsDelay,0)='{0}'", EscapeSqlValue(expressModel.IsDelay));
                    expressModel.IsDelay = null;
                }
                if (!string.IsNullOrWhiteSpace(expressModel.IsOrder))
                {
                    // "未下单" matches an empty or null IsOrder; any other value must equal the
                    // column exactly.
                    if (expressModel.IsOrder == "未下单")
                    {
                        id += string.Format(" and isnull(t1.IsOrder,'')='' ");
                    }
                    else
                    {
                        id += string.Format(" and isnull(t1.IsOrder,'')='{0}'", EscapeSqlValue(expressModel.IsOrder));
                    }
                    expressModel.IsOrder = null;
                }

                // With Keywords blank or "精确搜索" the customer id must match exactly. With "模糊搜索" it
                // is matched as text containing the digits, so 12 also matches 112 or 1203. Any
                // other Keywords value adds no customer condition. Keywords is read here before it
                // may be rewritten further down.
                if (customerId > 0)
                {
                    if (string.IsNullOrWhiteSpace(expressModel.Keywords) || expressModel.Keywords == "精确搜索" || string.IsNullOrWhiteSpace(expressModel.Keywords))
                    {
                        id += " and t1.CustomerId=" + customerId.ToString();
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        id += " and t1.CustomerId like '%" + customerId.ToString() + "%'";
                    }
                }
                string searchWhere = "";
                if (expressModel != null && expressModel.StockId != null)
                {
                    id += string.Format(" and t1.STOCKID= " + expressModel.StockId);
                    expressModel.StockId = null;
                }


                // GetSearchFormate receives the model after the handled filters are cleared. Its
                // PKField and QueryField results decide the clause added below.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate(expressModel);
                // The omnipotent text is tested against six columns at once. "精确搜索" requires
                // equality with any one of them; any other Keywords value, including none, uses
                // contains matching. The unqualified names are mapped to their tables by the
                // Replace calls before the query.
                if (!string.IsNullOrWhiteSpace(omnipotent))
                {
                    if (expressModel.Keywords == "精确搜索")
                    {
                        id += string.Format(" and (ExpressNO = '{0}' or OrderNumber='{0}' or CustomerNumber='{0}' or CustomerName='{0}' or ShelfNO='{0}' or Remarks='{0}' ) ", EscapeSqlValue(omnipotent));
                    }
                    else
                    {
                        id += string.Format(" and (ExpressNO like '%{0}%' or OrderNumber like '%{0}%' or CustomerNumber like '%{0}%' or CustomerName like '%{0}%' or ShelfNO like '%{0}%' or Remarks like '%{0}%' ) ", EscapeSqlValue(omnipotent));
                    }
                }
                // When PKField is set, only the id condition is added and QueryField is ignored.
                // @Id binds to the model's Id property because the model is the Dapper parameter
                // object.
                if (!string.IsNullOrWhiteSpace(searchFormateModel.PKField))
                {
                    id += " and t1.Id=@Id";
                }
                else if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField)) id = id + " and " + searchFormateModel.QueryField;

                // StorageDate must hold two dates joined by " - "; without that separator the
                // second array index is out of range and the exception is rethrown. Both bounds
                // are inclusive by whole day: DATEDIFF(dd, column, start) <= 0 means the column
                // falls on or after the start day, and DATEDIFF(dd, column, end) >= 0 means it
                // falls on or before the end day.
                if (!string.IsNullOrWhiteSpace(storageDate))
                {
                    string[] storagedateTime = storageDate.Split(new string[] {" - "}, StringSplitOptions.None);
                    id += string.Format(" and DATEDIFF(dd,t1.StorageDate,'{0}')<=0 and DATEDIFF(dd,t1.StorageDate,'{1}')>=0 ", EscapeSqlValue(storagedateTime[0]), EscapeSqlValue(storagedateTime[1]));
                }

                // Uses the same " - " range format and whole-day inclusive test as StorageDate,
                // applied to the creation date.
                if (!string.IsNullOrWhiteSpace(expressModel.BegEndDate))
                {
                    string[] createDateTime = expressModel.BegEndDate.Split(new string[] {" - "}, StringSplitOptions.None);
                    id += string.Format(" and DATEDIFF(dd,t1.CreateDate,'{0}')<=0 and DATEDIFF(dd,t1.CreateDate,'{1}')>=0 ", EscapeSqlValue(createDateTime[0]), EscapeSqlValue(createDateTime[1]));

                }

                // Keywords doubles as the search-mode switch. Any value other than the two mode
                // strings is free text, which is wrapped as %text% on the model and matched
                // against the express number. The column is written as FEXPRESSNO, and the
                // case-sensitive remap leaves that unchanged. After this, Keywords equals neither
                // mode string, so the field filters below add nothing, and neither does a single
                // express number.
                if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords != "精确搜索" && expressModel.Keywords != "模糊搜索")
                {
                    expressModel.Keywords = string.Format("%{0}%", expressModel.Keywords.Trim());
                    id += string.Format(" and FEXPRESSNO like '{0}'", EscapeSqlValue(expressModel.Keywords));
                }

                if (!string.IsNullOrWhiteSpace(Status))
                {
                    // Status may be a comma list. It is escaped first and then each comma becomes
                    // ',' so "A,B" yields in ('A','B'). Escaping before the replacement keeps the
                    // quotes added here from being doubled.
                    id += string.Format(" and t1.Status in ('{0}') ", EscapeSqlValue(Status).Replace(",","','"));
                }
                // userSession must be non-null whenever SaleerId was positive, since its
                // LoginCompany is read here. For one specific LoginCompany value, only customers
                // assigned to that salesperson match; for any other company, customers with no
                // salesperson match as well.
                if (!string.IsNullOrWhiteSpace(saleerId))
                {
                    if (userSession.LoginCompany == "示例公司")
                    {
                        id += string.Format(" and (t2.FSaleerId ='{0}')", saleerId);
                    }
                    else
                    {
                        id += string.Format(" and (t2.FSaleerId ='{0}' or isnull(t2.FSaleerId,0)=0)", saleerId);
                    }
                }
                if (!string.IsNullOrWhiteSpace(orderType))
                {
                    // "集运运单" selects everything whose order type is not "传统运单". That includes rows
                    // without a waybill, because a null order type compares as empty. Any other
                    // value must match exactly.
                    if (orderType == "集运运单")
                    {
                        id += string.Format(" and isnull(t6.FOrderType,'') <>'传统运单'");
                    }
                    else
                    {
                        id += string.Format(" and t6.FOrderType ='{0}'", EscapeSqlValue(orderType));
                    }
                }

                // Order number, shelf, remarks, goods name, customer name and customer number all
                // follow one pattern. "精确搜索" gives equality, "模糊搜索" gives contains matching, and
                // blank or free-text Keywords adds no condition for that field.
                if (!string.IsNullOrWhiteSpace(orderNumber))
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        id += string.Format(" and OrderNumber = '{0}'", EscapeSqlValue(orderNumber));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        id += string.Format(" and OrderNumber like '%{0}%'", EscapeSqlValue(orderNumber));
                    }
                }

                if (!string.IsNullOrWhiteSpace(expressNo))
                {
                    // A multi-line input is treated as a list: newlines become commas and then
                    // quoted IN items, so "X1\nX2" gives in ('X1','X2') regardless of Keywords. A
                    // single number matches exactly when Keywords is blank or "精确搜索", and by
                    // containment when it is "模糊搜索".
                    if (expressNo.Contains("\n"))
                    {
                        expressNo = expressNo.Replace("\n", ",");
                        id += string.Format(" and ExpressNO in ('{0}') ", EscapeSqlValue(expressNo).Replace(",", "','"));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        id += string.Format(" and ExpressNO = '{0}'", EscapeSqlValue(expressNo.Trim()));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        id += string.Format(" and ExpressNO like '%{0}%'", EscapeSqlValue(expressNo.Trim()));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressNo) && string.IsNullOrWhiteSpace(expressModel.Keywords))
                    {
                        id += string.Format(" and ExpressNO = '{0}'", EscapeSqlValue(expressNo.Trim()));
                    }
                    

                }

                if (!string.IsNullOrWhiteSpace(shelfNO))
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        id += string.Format(" and ShelfNO = '{0}'", EscapeSqlValue(shelfNO));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        id += string.Format(" and ShelfNO like '%{0}%'", EscapeSqlValue(shelfNO));
                    }
                }

                if (!string.IsNullOrWhiteSpace(remarks))
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        id += string.Format(" and Remarks = '{0}'", EscapeSqlValue(remarks));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        id += string.Format(" and Remarks like '%{0}%'", EscapeSqlValue(remarks));
                    }
                }

                if (!string.IsNullOrWhiteSpace(goodsName))
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        id += string.Format(" and t1.GoodsName = '{0}'", EscapeSqlValue(goodsName));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        id += string.Format(" and t1.GoodsName like '%{0}%'", EscapeSqlValue(goodsName));
                    }
                }

                if (!string.IsNullOrWhiteSpace(customerName))
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        id += string.Format(" and t2.FName = '{0}'", EscapeSqlValue(customerName));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        id += string.Format(" and t2.FName like '%{0}%'", EscapeSqlValue(customerName));
                    }
                }

                if (!string.IsNullOrWhiteSpace(customerNumber))
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "精确搜索")
                    {
                        id += string.Format(" and t2.FNumber = '{0}'", EscapeSqlValue(customerNumber));
                    }
                    else if (!string.IsNullOrWhiteSpace(expressModel.Keywords) && expressModel.Keywords == "模糊搜索")
                    {
                        id += string.Format(" and t2.FNumber like '%{0}%'", EscapeSqlValue(customerNumber));
                    }
                }
                if (!string.IsNullOrWhiteSpace(expressType))
                {
                    id += string.Format(" and t1.ExpressType= '" + EscapeSqlValue(expressType) + "'");
                }
                // This runs after every local clause, so whatever it appends to id by reference
                // also passes through the column remap below.
                CommonFunctionDALHelper.GetDefaultProcessStatus(expressModel.FormNO, ref id);
                #endregion

                using (IDbConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The Replace chain maps the model-facing names in id onto the joined aliases,
                    // then prefixes every t1 column with F. For example, "ExpressNO = 'X'" becomes
                    // "t1.ExpressNO = 'X'" and then "t1.FExpressNO = 'X'", and "t1.CustomerId=5"
                    // becomes "t1.FCustomerId=5". Replace is case-sensitive. The order matters:
                    // the t1 prefixing runs last so it also reaches the columns that earlier steps
                    // qualified.
                    id = id.Replace("CustomerName", "t2.FNAME");
                    id = id.Replace("CustomerNumber", "t2.FNUMBER");
                    id = id.Replace("Marks", "t1.MARKS");
                    id = id.Replace("ExpressNO", "t1.ExpressNO");
                    id = id.Replace("OrderNumber", "t6.FNumber");
                    id = id.Replace("Remarks", "t1.Remarks");
                    id = id.Replace("ShelfNO", "t1.ShelfNO");
                    id = id.Replace("PostStationName", "t11.FNAME");
                    id = id.Replace("t1.", "t1.F");
                    // Count mode runs nothing. It returns one model whose platform holds a
                    // four-part UNION ALL query built from the same conditions. The parts total
                    // rows per FStatus, rows without a customer, rows without marks, and ordered
                    // rows whose waybill status is WayBillStatus.Instock. Every row carries the
                    // escaped FormNO in its Number column.
                    if (expressModel.platform == "count")
                    {
                        ExpressModel expressModelCount = new ExpressModel();
                        expressModelCount.platform = string.Format(@"select '{1}' as Number, count(1) as count,t1.FStatus Status from T_SAL_DELIVERYEXPRESS t1 
                                        left join T_SAL_WAYBILL_E AS t5 ON t1.FID = t5.FEXPRESSID 
                                        left join T_SAL_WAYBILL AS t6 ON t5.FWAYBILLID = t6.FID
                                                where 1=1 and  {0} group by t1.FStatus 
                                                union all  
                                                select '{1}' as Number,count(1) as count,'无会员' as Status from T_SAL_DELIVERYEXPRESS t1 
                                        left join T_SAL_WAYBILL_E AS t5 ON t1.FID = t5.FEXPRESSID 
                                        left join T_SAL_WAYBILL AS t6 ON t5.FWAYBILLID = t6.FID
                                                where 1=1 and isnull(t1.FCustomerId,0)=0   and  {0} 
                                                union all  
                                                select '{1}' as Number,count(1) as count,'无唛头' as Status from T_SAL_DELIVERYEXPRESS t1 
                                        left join T_SAL_WAYBILL_E AS t5 ON t1.FID = t5.FEXPRESSID 
                                        left join T_SAL_WAYBILL AS t6 ON t5.FWAYBILLID = t6.FID
                                                where 1=1 and isnull(t1.FMarks,'')=''  and  {0} 
                                                union all
                                        select '{1}' as Number, count(1) as count,t1.FIsOrder Status from T_SAL_DELIVERYEXPRESS t1 
                                        left join T_SAL_WAYBILL_E AS t5 ON t1.FID = t5.FEXPRESSID 
                                        left join T_SAL_WAYBILL AS t6 ON t5.FWAYBILLID = t6.FID
                                        where 1=1 and  {0} and isnull(t1.FIsOrder,'')='已下单' 
                                        and t6.FSTATUS='{2}' group by t1.FIsOrder ", id, EscapeSqlValue(expressModel.FormNO), WayBillStatus.Instock);

                        resModel.Add(expressModelCount);
                        return resModel;
                    }
                    // t16 collapses T_SAL_DELIVERYEXPRESS_V to one row per express holding the
                    // largest length, width and height, so several dimension rows do not repeat an
                    // express. Dapper fills ExpressModel properties by matching the column aliases
                    // to property names.
                    string sql = string.Format(@"  select t16.Length,t16.Width,t16.Height, t1.FID as Id,isnull(t1.FCUSTOMERID,'') as CustomerId,isnull(t2.FNAME,'') as CustomerName,isnull(t2.FNUMBER,'') as CustomerNumber
                                        ,t1.FMARKS as Marks,t1.FEXPRESSNO as ExpressNO,t1.FSHELFNO as ShelfNO,t1.FSTATUS as Status
                                        ,t1.FIMAGEURI as ImageUri,t1.FREMARKS as Remarks,t1.FGOODSNATUREID as GoodsNatureId,t4.FNAME as GoodsNatureName
                                        ,t1.FRELMARKUSERID as RelMarksUserId,Convert(nvarchar,t1.FRELMARKDATE,20) as RelMarkDate
                                        ,t1.FPACKINGUSERID as PackingUserId,Convert(nvarchar,t1.FPACKINGDATE,20) as PackingDate
                                        ,t1.FSTUFFUSERID as StuffUserId,Convert(nvarchar,t1.FSTUFFDATE,20) as StuffDate
                                        ,t1.FCREATERID as CreaterId,Convert(nvarchar,t1.FCREATEDATE,20) as CreateDate
                                        ,t1.FMODIFIERID as ModifierId,Convert(nvarchar,t1.FMODIFYDATE,20) as ModifyDate
                                        ,t1.FEXPRESSTYPE as ExpressType,t8.FNAME as ModifyName
                                        ,ISNULL(t6.FNUMBER, '') AS OrderNumber, t6.FSTATUS AS OrderStatus,t6.FID WaybillID
                                        ,Convert(nvarchar,t1.FSTORAGEDATE,20) as StorageDate,FISORDER as IsOrder
                                        ,t1.FGOODSNAME as GoodsName--,t1.FPCS as PCS,t1.FGOODSVALUE as GoodsValue
                                        --,Convert(nvarchar,t1.FDELIVERYDATE,20) as DeliveryDate,t1.FEXPRESSCOMPANY as ExpressCompany
                                        -- ,t1.FBATCHNUMBER as BatchNumber, t1.FREJECTSTATUS as RejectStatus, CONVERT(nvarchar, t1.FREJECTDATE, 20)  as RejectDate
                                        ,t10.FCOMPANYNAME as CompanyName,t1.FCOMPANYID as CompanyId,t1.FISFORECAST IsForecast,t1.FGOODSVALUE GoodsValue,t1.FSUPPLIER Supplier
                                        ,t1.FQTY as QTY,t1.FPCS as PCS,t1.FVOLUME Volume,t1.FWEIGHT Weight,isnull(t1.FIMAGECOUNT,0) as ImageId,t15.fname STOCKNAME,t1.fSTOCKID StockId
                                        from T_SAL_DELIVERYEXPRESS t1
                                        left join T_BD_CUSTOMER t2 on t1.FCUSTOMERID=t2.FID
                                        left join T_BD_SUPPORTINFO t4 on t1.FGOODSNATUREID=t4.FID
                                        left join T_SAL_WAYBILL_E AS t5 ON t1.FID = t5.FEXPRESSID 
                                        left join T_SAL_WAYBILL AS t6 ON t5.FWAYBILLID = t6.FID
                                        left join T_BD_STAFF t7 on t1.FCREATERID=t7.FID
                                        left join T_BD_STAFF t8 on t1.FMODIFIERID=t8.FID
                                        left join T_BD_COMPANY t10 on t1.FCOMPANYID=t10.FID
                                        left join T_BD_WAREHOUSE t15 on t15.fid=t1.fSTOCKID
										left join (select FEXPRESSID,MAX(FLENGTH) Length,MAX(FWIDTH) Width,MAX(FHEIGHT) Height from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) t16 on t1.FID=t16.FEXPRESSID
                                         where 1=1 and  {0} ", id);

                    // When ExpressNoFindWillWay is set, everything from "where 1=1 " onward is
                    // replaced by a single contains match on the express number, and the filters
                    // built above are dropped. The count and the paged query below then run on
                    // this reduced text.
                    if (!string.IsNullOrWhiteSpace(expressModel.ExpressNoFindWillWay))
                    {
                        id = string.Format(" where  t1.FEXPRESSNO like '%{0}%'", EscapeSqlValue(expressModel.ExpressNoFindWillWay));
                        sql = sql.Substring(0, sql.IndexOf("where 1=1 ")) + id;
                        resModel = conn.Query<ExpressModel>(sql, expressModel).ToList();
                    }
                    // The count reuses the query from its first lowercase "from", so the select
                    // list above must not contain that word. The joins and filters are unchanged,
                    // which makes iCount the total before paging.
                    string sqlCount = string.Format("select count(1) as Id " + sql.Substring(sql.IndexOf("from")));
                    iCount = conn.QueryFirstOrDefault<int>(sqlCount, expressModel);
                    string orderby = "t1.FID desc";
                    // Only an exact single Status of "已收货" sorts by newest storage date first.
                    // Otherwise, including when Status is a comma list, rows come newest id first.
                    if (Status == "已收货")
                    {
                        orderby = " t1.FSTORAGEDATE desc ";
                    }
                    // page is 1-based: a limit of 20 with page 3 skips 40 rows and fetches 20.
                    // OFFSET/FETCH needs the ORDER BY added in the same string.
                    sql += string.Format(@"order by " + orderby + "  OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY ",
                            expressModel.limit * (expressModel.page - 1), expressModel.limit);
                    resModel = conn.Query<ExpressModel>(sql, expressModel).ToList();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return resModel;
        }

        /// <summary>
        /// Doubles each single quote so a value stays inside the '...' literal it is placed in; for
        /// example a'b becomes a''b, and null comes back as null. Any % or _ in a value keeps its
        /// wildcard meaning when the value is placed in a LIKE pattern.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }
    }

}
