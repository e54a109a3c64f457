/*
 * Forecasts a batch of express tracking numbers for one customer in a single SQL transaction, then
 * returns a status for each submitted number. It first checks the input and rejects numbers that
 * repeat once normalized by UpdateExpressNO. For each number it checks for blocking rows, resolves
 * the company and warehouse, and then either inserts a new T_SAL_DELIVERYEXPRESS row with its
 * product lines or updates an existing row that has no owner or the same owner. After the commit,
 * a second query reads back each number's status. The loop changes userSession.Company and
 * batchExpressModel.GoodsName, and those values carry into later iterations and into the success
 * log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using log4net;
using System.Data;
using Newtonsoft.Json;
using System.Data.SqlClient;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 批量预报
        /// </summary>
        /// <param name="batchExpressModel"></param>
        /// <returns></returns>
        public static List<ExpressModel> BatchAddExpress(UserSession userSession, BatchExpressModel batchExpressModel)
        {
            // The caller gets this list empty unless the batch commits and the final status query
            // runs.
            List<ExpressModel> expressModels = new List<ExpressModel>();
            // Declared outside the using block, but only assigned inside it; there is no explicit
            // rollback, so an exception before Commit leaves the transaction uncommitted when the
            // connection is disposed.
            IDbTransaction transaction = null;
            try
            {
                // A null model, a null or empty collection, or a null CustomerId aborts before any
                // database work; a CustomerId of 0 still passes this check.
                if (batchExpressModel == null || batchExpressModel.ExpressCollection == null
                        || batchExpressModel.ExpressCollection.Count == 0 || batchExpressModel.CustomerId == null)//条件不满足时，退出操作
                {
                    throw new Exception("传入参数不对，快递信息和客户信息不能够为空！");
                }

                #region 判断提交的快递单号是否有重复的
                //合格装换处理之后的快递单号
                var convertExpressNOs = batchExpressModel.ExpressCollection.Select(x => ExpressDALHelper.UpdateExpressNO(x, userSession)).ToList();


                // Duplicates are found on the normalized numbers, so two raw entries that
                // normalize to the same value also count. For example, normalized values X, Y, X
                // give a group X with count 2, so the message lists X.
                var duplicateList = convertExpressNOs.GroupBy(x => x).Where(x => x.Count() > 1).Select(x => x.Key).ToList();

                if (duplicateList != null && duplicateList.Count > 0)
                {
                    // All repeated numbers are joined with ";" into one message, and nothing has
                    // been written yet.
                    throw new Exception(string.Format("快递单号不允许重复提交，重复单号为：{0}", string.Join(";", duplicateList.ToArray())));
                }

                #endregion

                
                // One connection and one transaction cover every read and write for every number,
                // so a throw on any number abandons the whole batch.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();
                    var sql = string.Empty;

                    foreach (string preExpress in batchExpressModel.ExpressCollection)
                    {
                        // Blank entries are skipped here but still take part in the duplicate
                        // check above and in the final status query.
                        if (preExpress.Trim() == "") continue;
                        // The status is only used by the insert path; existing rows keep their
                        // status. One specific login company gets the in-stock status instead of
                        // waiting-for-stock.
                        string status = ExpressStatus.Waitstock;
                        if(userSession.LoginCompany=="优速")
                        {
                            status = ExpressStatus.Instock;
                        }

                        // Matches a row that is already picked, already ordered, or already
                        // assigned to a positive customer id.
                        sql = string.Format("select FID as Id,FCUSTOMERID as CustomerId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO and (FSTATUS ='已拣货'  or FISORDER='已下单' or isnull(FCUSTOMERID,0)>0);");

                       var exists = conn.QueryFirstOrDefault<ExpressModel>(sql, new
                        {
                            ExpressNO = ExpressDALHelper.UpdateExpressNO(preExpress,userSession)
                        }, transaction);

                        // A blocking row fails the batch only when the batch has more than one
                        // entry. For most login companies any blocking row throws; for one
                        // specific company it throws only when the row's customer is positive and
                        // differs. Example: with two entries, a row owned by customer 5 and a
                        // batch for customer 7 throws for every company, while a batch for
                        // customer 5 under that company continues.
                        if (exists != null && batchExpressModel.ExpressCollection.Count > 1 && (userSession.LoginCompany != "艺达" || (exists.CustomerId != null && exists.CustomerId > 0 && exists.CustomerId != batchExpressModel.CustomerId)))
                            throw new Exception(string.Format("快递单号{0}已预报。", preExpress.Trim().ToUpper()));
                   
                        // Stays empty when CompanyId is supplied, so FMARKS is then written as an
                        // empty string.
                        string customerCode = "";
                        string stockId = batchExpressModel.StockId;

                        // An explicit CompanyId wins. Otherwise a positive CustomerId supplies
                        // both the company and the customer code. With neither,
                        // userSession.Company keeps its current value, possibly one set by an
                        // earlier iteration.
                        if (!string.IsNullOrWhiteSpace(batchExpressModel.CompanyId))
                        {
                            userSession.Company = Convert.ToInt32(batchExpressModel.CompanyId);
                        }
                        else if (batchExpressModel.CustomerId != null && batchExpressModel.CustomerId > 0)
                        {
                            CustomerModel customerModel = conn.QueryFirstOrDefault<CustomerModel>("select FCompany as Company,FNUMBER as Number from T_BD_Customer where FId=@CustomerId",
                                new { CustomerId = batchExpressModel.CustomerId }, transaction);
                            userSession.Company = Convert.ToInt32(customerModel.Company);
                            customerCode = customerModel.Number;
                        }

                        // Defaulting runs only when the stock id is blank or parses to zero or
                        // less; a non-numeric, non-blank value bypasses it.
                        if (string.IsNullOrWhiteSpace(stockId) || (int.TryParse(stockId, out int stockId1) && stockId1 <= 0))
                        {

                            List<WarehouseModel> queryWareHouseList = WarehouseDALHelper.QueryWarehouse(new WarehouseModel() { CompanyId = Convert.ToInt32(userSession.Company) }, userSession).ToList();

                            // With several warehouses, two specific login companies must pick one
                            // and the batch fails; other companies take the first in the list.
                            // With none found, stockId stays as given and the insert stores NULL.
                            if (queryWareHouseList != null && queryWareHouseList.Count > 1)
                            {
                                if (userSession.LoginCompany == "旭晨" || userSession.LoginCompany == "603")
                                {
                                    throw new Exception(string.Format("请选择仓库信息"));
                                }
                                else
                                {
                                    stockId = queryWareHouseList[0].Id.ToString();
                                }
                            }
                            else if (queryWareHouseList != null && queryWareHouseList.Count == 1)
                            {
                                stockId = queryWareHouseList[0].Id.ToString();
                            }
                        }

                        
                        // Unlike the earlier lookup, this has no status filter, so any row with
                        // this number sends control to the update path instead of the insert.
                        sql = string.Format("select FID as Id,FCUSTOMERID as CustomerId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO;");
                        ExpressModel preExpressModel = conn.QueryFirstOrDefault<ExpressModel>(sql, new
                            {
                                ExpressNO = ExpressDALHelper.UpdateExpressNO(preExpress, userSession)
                            }, transaction);

                        if (preExpressModel == null)
                        {
                            // SCOPE_IDENTITY returns the new FID in the same batch, and it is read
                            // as an int for the product lines and the log.
                            sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS(FCUSTOMERID,FEXPRESSNO,FSTATUS,FCREATERID,FEXPRESSTYPE,
                                FISFORECAST,FREMARKS,FCOMPANYID,FMARKS,FQTY,FPCS,FGOODSNAME,FGOODSVALUE,FSupplier,FSTOCKID)
                                values(@CustomerId,@ExpressNO,@Status,@CreaterId,@ExpressType,@IsForecast,@Remarks,
                                @CompanyId,@Marks,@QTY,@PCS,@GoodsName,@GoodsValue,@Supplier ,@StockId);
                                SELECT SCOPE_IDENTITY();");

                            // Missing values default to QTY and PCS of 1, GoodsValue 0 and empty
                            // strings. ExpressType is fixed, IsForecast is 1, and StockId becomes
                            // NULL when it is blank or not positive.
                            int expressId = conn.QueryFirstOrDefault<int>(sql, new
                            {
                                ExpressNO = ExpressDALHelper.UpdateExpressNO(preExpress, userSession),
                                Status = status,
                                CreaterId = userSession.UserId,
                                CustomerId = batchExpressModel.CustomerId,
                                ExpressType = "小件货",
                                Marks = customerCode,
                                IsForecast = 1,
                                StockId = ((string.IsNullOrWhiteSpace(stockId) || Convert.ToInt32(stockId) <= 0) ? null : stockId),
                                Remarks = batchExpressModel.Remarks == null ? "" : batchExpressModel.Remarks,
                                CompanyId = userSession.Company,
                                QTY = batchExpressModel.QTY == null ? 1 : batchExpressModel.QTY,
                                PCS = batchExpressModel.PCS == null ? 1 : batchExpressModel.PCS,
                                GoodsName = batchExpressModel.GoodsName == null ? "" : batchExpressModel.GoodsName,
                                GoodsValue = batchExpressModel.GoodsValue == null ? 0 : batchExpressModel.GoodsValue,
                                Supplier = batchExpressModel.Supplier == null ? "" : batchExpressModel.Supplier
                            }, transaction);


                            #region 批量写入商品名称
                            // GoodsName is cleared so that the summary built below replaces any
                            // name the caller sent. If no product has a name, the row keeps the
                            // caller's name written by the insert, because the later update is
                            // skipped.
                            if (batchExpressModel.ProductCollection != null && batchExpressModel.ProductCollection.Count > 0)
                            {
                                batchExpressModel.GoodsName = "";
                                foreach (ExpressPModel expressPModel in batchExpressModel.ProductCollection)
                                {
                                    conn.Execute(("insert T_SAL_DELIVERYEXPRESS_P (FEXPRESSID,FPRODUCTNAME,FUNITPRICE,FQTY) values (@ExpressId,@ProductName,@UnitPrice,@QTY);"), new
                                    {
                                        ExpressId = expressId,
                                        ProductName = expressPModel.ProductName,
                                        UnitPrice = expressPModel.UnitPrice,
                                        QTY = expressPModel.QTY
                                    }, transaction);
                                }

                                // The insert-path summary takes at most two named products,
                                // because the third named product breaks before it is appended. It
                                // also stops once the text reaches 50 characters. Example: Cup qty
                                // 2, Pen qty 5, Box qty 1 gives "Cup*2,Pen*5,".
                                int QTY1 = 0;
                                string goodsName1 = "";
                                int i = 0;
                                for (; i < batchExpressModel.ProductCollection.Count; i++)
                                {
                                    if (!string.IsNullOrWhiteSpace(batchExpressModel.ProductCollection[i].ProductName))
                                    {
                                        QTY1 = QTY1 + 1;
                                        if (QTY1 == 3)
                                        {
                                            break;
                                        }
                                        goodsName1 = goodsName1 + batchExpressModel.ProductCollection[i].ProductName + "*" + batchExpressModel.ProductCollection[i].QTY + ",";
                                        if (goodsName1.Length>=50)
                                        {
                                            break;
                                        }
                                    }
                                }

                                if (!string.IsNullOrWhiteSpace(goodsName1))
                                {
                                    // Drops the final character, which here is always the trailing
                                    // comma, e.g. "Cup*2,Pen*5".
                                    batchExpressModel.GoodsName = goodsName1.Substring(0, goodsName1.Length - 1);
                                }
                            }

                            #endregion

                            #region 操作日志

                            // One log entry per inserted number, keyed by the new row id and the
                            // number as submitted.
                            CommonDALHelper.WriteOperateLog(new OperationLogModel()
                            {
                                UserId = userSession.UserId,
                                BillId = expressId,
                                TableName = DBTableName.DeliveryExpress,
                                OperateDate = DateTime.Now.ToString(),
                                OperateType = OperationLogType.Batch,
                                Contents = string.Format("快递{0}预报", preExpress)
                            }, null, null);

                            #endregion

                            // Overwrites FGOODSNAME only when a summary was built; GoodsName also
                            // stays set on the model for later iterations.
                            if (!string.IsNullOrWhiteSpace(batchExpressModel.GoodsName))
                            {
                                sql = string.Format("update T_SAL_DELIVERYEXPRESS set FGOODSNAME=@GoodsName where FID=@Id;");

                                #region 写入指定的商品名称
                                conn.Execute(sql, new
                                {
                                    GoodsName = batchExpressModel.GoodsName,
                                    Id = expressId
                                }, transaction);
                                #endregion
                            }

                        }
                        else
                        {
                            // A row owned by a different positive customer is left untouched
                            // without error, and the status query later reports it as forecast by
                            // another customer.
                            if (preExpressModel.CustomerId == null || preExpressModel.CustomerId == 0
                                || preExpressModel.CustomerId == batchExpressModel.CustomerId)
                            {
                                // The WHERE clause repeats the picked, ordered and ownership
                                // guards, so a blocked row matches nothing and updated is 0. This
                                // update never changes status, stock, quantity or piece count.
                                sql = string.Format(@"update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=@CustomerId,FCOMPANYID=@CompanyId,FMARKS = @Marks,FGOODSNAME=@GoodsName
                                  ,FGOODSVALUE=@GoodsValue,FSupplier=@Supplier
                                 ,FISFORECAST=1,FREMARKS=@Remarks 
                                    where FID=@Id and FSTATUS<>'已拣货' and isnull(FISORDER,'')<>'已下单' and (isnull(FCUSTOMERID,0)<=0 or FCUSTOMERID=@CustomerId);");
                                int updated = conn.Execute(sql, new
                                {
                                    Id = preExpressModel.Id,
                                    CustomerId = batchExpressModel.CustomerId,
                                    Remarks = batchExpressModel.Remarks == null ? "" : batchExpressModel.Remarks,
                                    Supplier = batchExpressModel.Supplier == null ? "" : batchExpressModel.Supplier,
                                    CompanyId = userSession.Company,
                                    Marks = customerCode,
                                    GoodsName = batchExpressModel.GoodsName == null ? "" : batchExpressModel.GoodsName,
                                    GoodsValue = batchExpressModel.GoodsValue == null ? 0 : batchExpressModel.GoodsValue
                                }, transaction);


                                #region 批量写入商品名称
                                // Product lines are replaced only when the update matched, by
                                // deleting the old lines and then inserting the new ones in the
                                // same transaction.
                                if (updated > 0 && batchExpressModel.ProductCollection != null && batchExpressModel.ProductCollection.Count > 0)
                                {
                                    conn.Execute(("delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@Id;"), new
                                    {
                                       Id=preExpressModel.Id
                                    }, transaction);

                                    batchExpressModel.GoodsName = "";
                                    foreach (ExpressPModel expressPModel in batchExpressModel.ProductCollection)
                                    {
                                        conn.Execute(("insert T_SAL_DELIVERYEXPRESS_P (FEXPRESSID,FPRODUCTNAME,FUNITPRICE,FQTY) values (@ExpressId,@ProductName,@UnitPrice,@QTY);"), new
                                        {
                                            ExpressId = preExpressModel.Id,
                                            ProductName = expressPModel.ProductName,
                                            UnitPrice = expressPModel.UnitPrice,
                                            QTY = expressPModel.QTY
                                        }, transaction);
                                    }
                                    



                                    // The update-path summary differs from the insert path: it
                                    // includes every named product, and whenever the text reaches
                                    // 100 characters it is cut to 99.
                                    int QTY1 = 0;
                                    string goodsName1 = "";
                                    int i = 0;
                                    for (; i < batchExpressModel.ProductCollection.Count; i++)
                                    {
                                        if (!string.IsNullOrWhiteSpace(batchExpressModel.ProductCollection[i].ProductName))
                                        {
                                            QTY1 = QTY1 + 1;
                                            goodsName1 = goodsName1 + batchExpressModel.ProductCollection[i].ProductName + "*" + batchExpressModel.ProductCollection[i].QTY + ",";
                                            if (goodsName1.Length >= 100)
                                            {
                                                goodsName1 = goodsName1.Substring(0, 99);
                                            }
                                        }
                                    }

                                    if (!string.IsNullOrWhiteSpace(goodsName1))
                                    {
                                        // After a cut, the 99-character text loses its last
                                        // character and ends at 98, whatever that character was;
                                        // otherwise this removes the trailing comma.
                                        batchExpressModel.GoodsName = goodsName1.Substring(0, goodsName1.Length - 1);
                                    }

                                    if (!string.IsNullOrWhiteSpace(batchExpressModel.GoodsName))
                                    {
                                        sql = string.Format("update T_SAL_DELIVERYEXPRESS set FGOODSNAME=@GoodsName where FID=@Id;");

                                        #region 写入指定的商品名称
                                        conn.Execute(sql, new
                                        {
                                            GoodsName = batchExpressModel.GoodsName,
                                            Id = preExpressModel.Id
                                        }, transaction);
                                        #endregion
                                    }

                                    #region 操作日志

                                    // Logged only when the product lines were replaced, so an
                                    // update without products writes no log entry.
                                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                                    {
                                        UserId = userSession.UserId,
                                        BillId = preExpressModel.Id,
                                        TableName = DBTableName.DeliveryExpress,
                                        OperateDate = DateTime.Now.ToString(),
                                        OperateType = OperationLogType.Batch,
                                        Contents = string.Format("快递{0}预报时修改",preExpress)
                                    }, null, null);

                                    #endregion
                                }

                                #endregion

                            }

                            
                        }                       

                    }

                    // Runs before Commit and serializes the model as changed by the loop,
                    // including the last derived GoodsName.
                    logger.Info("快递批量预报成功！ " + JsonConvert.SerializeObject(batchExpressModel));

                    // Commits once, after every number has succeeded; the status query below runs
                    // outside the transaction.
                    transaction.Commit();

                    // Status precedence: any linked waybill row means ordered, then picked, then a
                    // different customer, else success. A NULL FCUSTOMERID makes the comparison
                    // unknown, so it falls through to success. Dapper expands the list parameter
                    // for IN, and numbers with no row are simply absent from the result.
                    sql = string.Format(@"select t1.FEXPRESSNO as ExpressNO
                                                                ,(case when (select COUNT(e.FID) from T_SAL_WAYBILL_E e where e.FEXPRESSID=t1.FID)>0 then '已下单'
	                                                                when t1.FSTATUS='已拣货'then '已拣货'
	                                                                when t1.FCUSTOMERID<>@CustomerId then '已有客户预报' else '预报成功' end) as Status 
                                                                from T_SAL_DELIVERYEXPRESS  t1
                                                                where FEXPRESSNO in @ExpressNO;");

                    // Matches on the raw submitted numbers, not the UpdateExpressNO results used
                    // when writing the rows.
                    expressModels = conn.Query<ExpressModel>(sql, new
                    {
                        CustomerId = batchExpressModel.CustomerId ?? 0,
                        ExpressNO = batchExpressModel.ExpressCollection
                    }).ToList();

                }
            }
            catch (Exception exp)
            {
                // Logs the serialized exception together with the request, then rethrows so the
                // caller sees the failure.
                logger.Error("快递批量预报失败！错误信息：" + JsonConvert.SerializeObject(exp) + ",提交数据： " + JsonConvert.SerializeObject(batchExpressModel));
                throw exp;
            }
            // Empty on no path that returns normally; it holds whatever rows the status query
            // found.
            return expressModels;
        }              
    }
}
