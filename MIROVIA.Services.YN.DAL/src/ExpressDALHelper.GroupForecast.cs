/*
 * Registers batches of courier tracking numbers as forecasts for one customer, and flags courier
 * records as rejected, each batch inside a single SQL Server transaction run through Dapper.
 * BatchAddGroupExpress passes each number through UpdateExpressNO and aborts on any number already
 * in a blocking state. It then inserts a new record with its product lines, or refreshes an
 * unowned or same-customer record, and derives a short goods summary from the products. After
 * commit it re-reads the submitted numbers to report a status for each. RejectExpress checks that
 * every given record is still waiting for stock before flagging and logging it; failures in either
 * method are rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 快递的DAL类
    /// </summary>
    public partial class ExpressDALHelper
    {




        #region 预报相关


        /// <summary>
        /// 批量预报快递
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="batchExpressModel"></param>
        /// <returns></returns>
        public static List<ExpressModel> BatchAddGroupExpress(UserSession userSession, BatchExpressModel batchExpressModel)
        {
            // Filled only after the commit by the status query; an exception always propagates
            // instead of returning a partial list.
            List<ExpressModel> results = new List<ExpressModel>();
            IDbTransaction tran = null;
            try
            {
                // GroupId, PCS, GoodsValue and the other optional fields may be null; only the
                // number list and the customer are required.
                if (batchExpressModel == null || batchExpressModel.ExpressCollection == null || batchExpressModel.ExpressCollection.Count == 0 || batchExpressModel.CustomerId == null)
                {
                    throw new Exception("传入参数不对，快递信息和客户信息不能够为空！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // Every query below passes this transaction, so a throw before Commit leaves
                    // none of the batch's row changes committed.
                    tran = conn.BeginTransaction();
                    #region 处理快递信息
                    string strSql = string.Empty;

                    foreach (var express in batchExpressModel.ExpressCollection)
                    {
                        // Whitespace-only entries are skipped silently, but they still take part
                        // in the final status query.
                        if (express.Trim() == "")
                        {
                            continue;
                        }
                        // New records always start in Waitstock, the same status RejectExpress
                        // requires.
                        var status = ExpressStatus.Waitstock;

                        // A hit means the number is in one of the listed statuses, owned by a
                        // different positive customer, or already in a group (FGroupID > 0); a
                        // single hit aborts the whole batch.
                        strSql = @"select FID as Id,FCUSTOMERID as CustomerId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO and (FSTATUS in ('已下单','已拣货') 
                                            or (isnull(FCUSTOMERID,0)>0 and FCUSTOMERID<>@CustomerId) or (isnull(FGRoupID,0)>0)) ;";
                        var exp = conn.QueryFirstOrDefault<ExpressModel>(strSql, new { ExpressNO = UpdateExpressNO(express, userSession), CustomerId = batchExpressModel.CustomerId }, tran);
                        if (exp != null)
                        {
                            throw new Exception(string.Format("快递单号{0}已预报。", express.Trim().ToUpper()));
                        }
                        // Stays empty when the customer id is zero or negative, so FMARKS is
                        // stored empty in that case.
                        string company = "";
                        if (batchExpressModel.CustomerId != null && batchExpressModel.CustomerId > 0)
                        {
                            var customerInfo = conn.QueryFirstOrDefault<CustomerModel>("select FCompany as Company,FNUMBER as Number from T_BD_Customer where FId=@CustomerId", new { CustomerId = batchExpressModel.CustomerId }, tran);
                            // Overwrites the caller's session company with the customer's company;
                            // that value is then written as FCOMPANYID on insert or update.
                            userSession.Company = Convert.ToInt32(customerInfo.Company);
                            company = customerInfo.Number;
                        }
                        strSql = string.Format("select FID as Id,FCUSTOMERID as CustomerId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO;");
                        // This lookup matches on the number from UpdateExpressNO, as do the
                        // check above and the insert.
                        var express1 = conn.QueryFirstOrDefault<ExpressModel>(strSql, new { ExpressNO = UpdateExpressNO(express, userSession) }, tran);
                        int expressId;
                        // No record yet for this number, so a new one is created; otherwise the
                        // existing record may be updated below.
                        if (express1 == null)
                        {
                            strSql = string.Format(@"insert T_SAL_DELIVERYEXPRESS(FCUSTOMERID,FEXPRESSNO,FSTATUS,FCREATERID,FEXPRESSTYPE,
                                                                                        FISFORECAST,FEXPRESSCOMPANY,FISOPEN,FREMARKS,FCOMPANYID,FMARKS,FPCS,FGOODSNAME,FGOODSVALUE,FGOODSNATUREID,FGROUPID)
                                                                                        values(@CustomerId,@ExpressNO,@Status,@CreaterId,@ExpressType,@IsForecast,@ExpressCompany,@IsOpen,@Remarks,
                                                                                        @CompanyId,@Marks,@PCS,@GoodsName,@GoodsValue,@GoodsNatureId,@GroupId );
                                                                                        SELECT SCOPE_IDENTITY();");
                            // SCOPE_IDENTITY returns the new FID, which is then the key for the
                            // product lines, the goods-name update and the operation log. Null
                            // optional fields are defaulted: PCS 1, GoodsValue, GroupId and
                            // GoodsNatureId 0, text fields empty.
                            expressId = conn.QueryFirstOrDefault<int>(strSql, new
                            {
                                ExpressNO = UpdateExpressNO(express, userSession),
                                Status = status,
                                CreaterId = userSession.UserId,
                                CustomerId = batchExpressModel.CustomerId,
                                ExpressType = "小件货",
                                IsForecast = 1,
                                GroupId = batchExpressModel.GroupId == null ? 0 : batchExpressModel.GroupId,
                                ExpressCompany = batchExpressModel.ExpressCompany,
                                IsOpen = batchExpressModel.IsOpen,
                                Remarks = batchExpressModel.Remarks != null ? batchExpressModel.Remarks : "",
                                CompanyId = userSession.Company,
                                Marks = company,
                                PCS = batchExpressModel.PCS == null ? 1 : batchExpressModel.PCS,
                                GoodsName = batchExpressModel.GoodsName != null ? batchExpressModel.GoodsName : "",
                                GoodsValue = batchExpressModel.GoodsValue == null ? 0 : batchExpressModel.GoodsValue,
                                GoodsNatureId = batchExpressModel.GoodsNatureId == null ? 0 : batchExpressModel.GoodsNatureId
                            }, tran);
                            if (batchExpressModel.ProductCollection != null && batchExpressModel.ProductCollection.Count > 0)
                            {
                                // GoodsName lives on the shared batch model, so clearing it here
                                // means any later number in the same batch is inserted with the
                                // summary built from the products rather than the caller's value.
                                batchExpressModel.GoodsName = "";
                                foreach (var add in batchExpressModel.ProductCollection)
                                {
                                    string strsql = @"insert T_SAL_DELIVERYEXPRESS_P (FEXPRESSID,FPRODUCTNAME,FUNITPRICE,FQTY) values (@ExpressId,@ProductName,@UnitPrice,@QTY);";
                                    conn.Execute(strsql, new
                                    {
                                        ExpressId = expressId,
                                        ProductName = add.ProductName,
                                        UnitPrice = add.UnitPrice,
                                        QTY = add.QTY,
                                    }, tran);
                                }
                                // Builds "name*qty," pairs from non-blank product names. Because
                                // the counter hits 3 before the third append, at most two products
                                // are listed: products A×2, B×1, C×5 give "A*2,B*1," and then
                                // "A*2,B*1" once the trailing comma is cut. It also stops as soon
                                // as the text reaches 50 characters.
                                int qty = 0;
                                string Goods = "";
                                for (int i = 0; i < batchExpressModel.ProductCollection.Count; i++)
                                {
                                    if (!string.IsNullOrWhiteSpace(batchExpressModel.ProductCollection[i].ProductName))
                                    {
                                        qty++;
                                        if (qty == 3)
                                        {
                                            break;
                                        }
                                        Goods = Goods + batchExpressModel.ProductCollection[i].ProductName + "*" + batchExpressModel.ProductCollection[i].QTY + ",";
                                        if (Goods.Length >= 50)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (!string.IsNullOrWhiteSpace(Goods))
                                {
                                    // Drops the trailing comma left by the last appended pair.
                                    batchExpressModel.GoodsName = Goods.Substring(0, Goods.Length - 1);
                                }
                            }
                            //添加日志
                            CommonDALHelper.WriteOperateLog(new OperationLogModel
                            {
                                UserId = userSession.UserId,
                                BillId = expressId,
                                TableName = DBTableName.DeliveryExpress,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Batch,
                                Contents = string.Format("快递{0}预报", express)
                            });
                            // With products this writes the summary; without products it rewrites
                            // the model's own GoodsName, which the insert already stored.
                            if (!string.IsNullOrWhiteSpace(batchExpressModel.GoodsName))
                            {
                                strSql = "update T_SAL_DELIVERYEXPRESS set FGOODSNAME=@GoodsName where FID=@Id;";
                                conn.Execute(strSql, new { GoodsName = batchExpressModel.GoodsName, Id = expressId }, tran);
                            }
                        }
                        else
                        {
                            // Records owned by a different positive customer were already rejected
                            // above, so this lets unowned or same-customer records through;
                            // otherwise nothing is written for this number and no log is made.
                            if (express1.CustomerId == null || express1.CustomerId == 0 || express1.CustomerId == batchExpressModel.CustomerId)
                            {
                                //更新快递信息
                                strSql = string.Format(@"update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=@CustomerId,FCOMPANYID=@CompanyId,FMARKS = @Marks,FPCS=@PCS,FGOODSNAME=@GoodsName,FGOODSVALUE=@GoodsValue
                                 ,FISFORECAST=1,FEXPRESSCOMPANY=@ExpressCompany,FISOPEN=@IsOpen,FREMARKS=@Remarks,FGroupId=@GroupId where FID=@Id;");

                                // Unlike the insert, Remarks and GroupId are passed as-is and may
                                // be null, and FSTATUS, FEXPRESSTYPE and FGOODSNATUREID are left
                                // untouched.
                                conn.Execute(strSql, new
                                {
                                    Id = express1.Id,
                                    CustomerId = batchExpressModel.CustomerId,
                                    ExpressCompany = batchExpressModel.ExpressCompany,
                                    IsOpen = batchExpressModel.IsOpen,
                                    Remarks = batchExpressModel.Remarks,
                                    GroupId = batchExpressModel.GroupId,
                                    CompanyId = userSession.Company,
                                    Marks = company,
                                    PCS = batchExpressModel.PCS == null ? 1 : batchExpressModel.PCS,
                                    GoodsName = batchExpressModel.GoodsName != null ? batchExpressModel.GoodsName : "",
                                    GoodsValue = batchExpressModel.GoodsValue == null ? 0 : batchExpressModel.GoodsValue
                                }, tran);
                                // Product lines are replaced only when new products are supplied;
                                // without them the existing lines and goods name stay as updated
                                // above, and no operation log is written.
                                if (batchExpressModel.ProductCollection != null && batchExpressModel.ProductCollection.Count > 0)
                                {
                                    // Removing the old lines first keeps the record from
                                    // accumulating duplicates when the same number is forecast
                                    // again.
                                    conn.Execute("delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@Id;", new
                                    {
                                        Id = express1.Id,
                                    }, tran);
                                    batchExpressModel.GoodsName = "";
                                    foreach (var add in batchExpressModel.ProductCollection)
                                    {
                                        conn.Execute(@"insert T_SAL_DELIVERYEXPRESS_P (FEXPRESSID,FPRODUCTNAME,FUNITPRICE,FQTY) values (@ExpressId,@ProductName,@UnitPrice,@QTY);", new
                                        {
                                            ExpressId = express1.Id,
                                            ProductName = add.ProductName,
                                            UnitPrice = add.UnitPrice,
                                            QTY = add.QTY,
                                        }, tran);
                                    }
                                    // Same two-product, 50-character summary as in the insert
                                    // branch.
                                    int qty = 0;
                                    string Goods = "";
                                    for (int i = 0; i < batchExpressModel.ProductCollection.Count; i++)
                                    {
                                        if (!string.IsNullOrWhiteSpace(batchExpressModel.ProductCollection[i].ProductName))
                                        {
                                            qty++;
                                            if (qty == 3)
                                            {
                                                break;
                                            }
                                            Goods = Goods + batchExpressModel.ProductCollection[i].ProductName + "*" + batchExpressModel.ProductCollection[i].QTY + ",";
                                            if (Goods.Length >= 50)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    if (!string.IsNullOrWhiteSpace(Goods))
                                    {
                                        batchExpressModel.GoodsName = Goods.Substring(0, Goods.Length - 1);
                                    }
                                    if (!string.IsNullOrWhiteSpace(batchExpressModel.GoodsName))
                                    {
                                        strSql = "update T_SAL_DELIVERYEXPRESS set FGOODSNAME=@GoodsName where FID=@Id;";
                                        conn.Execute(strSql, new { GoodsName = batchExpressModel.GoodsName, Id = express1.Id }, tran);
                                    }
                                    //添加日志
                                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                                    {
                                        UserId = userSession.UserId,
                                        BillId = express1.Id,
                                        TableName = DBTableName.DeliveryExpress,
                                        OperateDate = DateTime.Now.ToString(),
                                        OperateType = OperationLogType.Batch,
                                        Contents = string.Format("快递{0}预报时修改", express)
                                    });
                                }
                            }
                        }
                    }
                    #endregion
                    // Logged before the commit, so this message can appear even if the commit
                    // itself then throws.
                    logger.Info("快递批量预报成功！ " + Newtonsoft.Json.JsonConvert.SerializeObject(batchExpressModel));
                    tran.Commit();

                    // Status per number: any linked waybill row gives the ordered status, then the
                    // picked status, then a different customer, and otherwise success. Numbers are
                    // matched exactly as submitted, not as produced by UpdateExpressNO.
                    strSql = string.Format(@"select t1.FEXPRESSNO as ExpressNO
                                                                ,(case when (select COUNT(e.FID) from T_SAL_WAYBILL_E e where e.FEXPRESSID=t1.FID)>0 then '已下单'
	                                                                when t1.FSTATUS='已拣货'then '已拣货'
	                                                                when t1.FCUSTOMERID<>@CustomerId then '已有客户预报' else '预报成功' end) as Status 
                                                                from T_SAL_DELIVERYEXPRESS  t1
                                                                where FEXPRESSNO in @ExpressNO;");
                    // Dapper expands the list into an IN clause; numbers with no record produce no
                    // row, so the result can be shorter than the input.
                    results = conn.Query<ExpressModel>(strSql, new { CustomerId = batchExpressModel.CustomerId ?? 0, ExpressNO = batchExpressModel.ExpressCollection }).ToList();
                }
            }
            catch (Exception ex)
            {
                // Serializes both the exception and the submitted batch for diagnosis, then
                // rethrows so the caller sees the failure.
                logger.Error("快递批量预报失败！错误信息：" + Newtonsoft.Json.JsonConvert.SerializeObject(ex) + ",提交数据： " + Newtonsoft.Json.JsonConvert.SerializeObject(batchExpressModel));
                throw ex;
            }

            return results;
        }

        /// <summary>
        /// 转换快递号，包含但不限于：需要去掉快递号判断符号
        /// </summary>
        public static string UpdateExpressNO(string ExpressNO, UserSession userSession)
        {
            //强制大写
            ExpressNO = ExpressNO.Trim().ToUpper();
            //京东的单号需要去掉"-"后面的字母
            if (ExpressNO.Substring(0, 2) == "JD" && userSession.LoginCompany == "启跑线")
            {
                // Only the first hyphen counts: for the number "jd123-a" under the matching login
                // company, trimming and uppercasing give "JD123-A", and cutting at index 5 returns
                // "JD123".
                int Index = ExpressNO.IndexOf("-");
                if (Index >= 0)
                {
                    ExpressNO = ExpressNO.Substring(0, Index);
                }
            }
            // Every query and insert in BatchAddGroupExpress matches on this value, so changing
            // the rule changes which existing records are found.
            return ExpressNO;
        }


        #endregion

        #region 拒收相关
        /// <summary>
        /// Here ExpressCollection holds record ids (FID), not tracking numbers; each is turned into
        /// a long for the log. Returns true after commit, or throws; it never returns false.
        /// </summary>
        public static bool RejectExpress(UserSession userSession, BatchExpressModel batchExpressModel)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                // Unlike forecasting, no customer is required.
                if (batchExpressModel == null || batchExpressModel.ExpressCollection == null || batchExpressModel.ExpressCollection.Count == 0) throw new Exception("传入的参数不允许为空！");

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    tran = conn.BeginTransaction();
                    // Any listed record that is not in Waitstock or is already rejected blocks the
                    // whole request.
                    string strSql = string.Format(@"select FID as Id,FEXPRESSNO as ExpressNO from T_SAL_DELIVERYEXPRESS where FID in @Ids and (FSTATUS<>@Status or FREJECTSTATUS=1);");
                    var expressinfo = conn.Query<ExpressModel>(strSql, new { Ids = batchExpressModel.ExpressCollection, Status = ExpressStatus.Waitstock }, tran).ToList();
                    if (expressinfo != null && expressinfo.Count > 0)
                    {
                        // The message lists every offending number joined by semicolons, so the
                        // caller can refresh all of them at once.
                        throw new Exception(string.Format("快递单号：{0} 的状态不对，请重新刷新数据后再提交！", string.Join(";", expressinfo.Select(i => i.ExpressNO))));
                    }
                    // Each id gets its own operation log, written on the same connection and
                    // transaction so it commits or rolls back together with the flag.
                    foreach (var i in batchExpressModel.ExpressCollection)
                    {
                        // Sets the reject flag and stamps the date from the database server's
                        // clock for all listed ids.
                        conn.Execute("Update T_SAL_DELIVERYEXPRESS set FREJECTSTATUS=1,FREJECTDATE=GETDATE() where FID in @Ids;", new { Ids = batchExpressModel.ExpressCollection }, tran);
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = Convert.ToInt64(i),
                            TableName = DBTableName.DeliveryExpress,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.RejectExpress,
                            Contents = "申请拒收快递",
                            JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(batchExpressModel)
                        }, conn, tran);
                    }
                    // Nothing is flagged until this commit; an exception before it disposes the
                    // connection with the transaction uncommitted.
                    tran.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion
    }
}
