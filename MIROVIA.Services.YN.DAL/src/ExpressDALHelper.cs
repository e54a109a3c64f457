/*
 * Exports chosen express records to an Excel file built from a template, and saves a batch of
 * forecast express numbers in one database transaction. ExportExpress keeps only the numeric ids,
 * reads each express with its volume rows, writes them into the template's first sheet from row 2
 * and saves the result under a timestamped name. ExpressForcast checks the batch and drops empty
 * numbers. It passes each number through UpdateExpressNO and rejects numbers repeated in the batch
 * or already stored. Then it inserts each express with its products and goods name summary, logs
 * it and commits.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using MIROVIA.Services.YN.DAL.ToolClass;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Dapper;
using System.Data;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// ids is a comma-separated list of express FID values; the caller gets back only the saved
        /// file's name, not its full path.
        /// </summary>
        public static string ExportExpress(string ids)
        {
            string exportFilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            string uploadFilePath = string.Format("{0}\\{1}", exportFilePath, ExportFilePath.ExportPath);
            string templateFilePath = string.Format("{0}\\{1}", exportFilePath,"Template\\快递清单.xlsx");
            FileHelper.DeleteSpecialDirectoryData(uploadFilePath, 5);

            // Trims each token and keeps only those that parse as long, so only digits and commas
            // reach the concatenated SQL; for example " 12, abc,7" becomes "12,7".
            string safeIds = string.Join(",", (ids ?? string.Empty).Split(',').Select(x => x.Trim()).Where(x => { long v; return long.TryParse(x, out v); }));
            // The left join gives one row per volume record, so an express with three volume rows
            // is exported three times, and one with none gets zeros from ISNULL for its size,
            // weight and quantity columns.
            string sql = @"select a.FCUSTOMERID,FEXPRESSNO,FGOODSNAME,a.FGOODSVALUE,a.FREMARKS,ISNULL(a.FWEIGHT,0) FWEIGHT,a.FVOLUME,ISNULL(a.FQTY,0) FQTY, isnull(CAST(b.FLENGTH as int ),0) FLENGTH,isnull(CAST(b.FWIDTH as int),0) FWIDTH, isnull(CAST(b.FHEIGHT as int) ,0) FHEIGHT,ISNULL(b.FWEIGHT,0) V_WEIGHT,ISNULL(b.FQTY,0) V_QTY from T_SAL_DELIVERYEXPRESS  a 
            left join T_SAL_DELIVERYEXPRESS_V b on a.FID=b.FEXPRESSID where  a.FID in(" + safeIds + ") order by a.FID desc";
            DataSet dataSet = SqlHelper.Query(sql);
            DataTable dataTable = dataSet.Tables[0];
            Workbook book = new Workbook(templateFilePath);
            Aspose.Cells.Worksheet sheet = book.Worksheets[0];
            // Passing false skips the column names, so the template's header row stays and the
            // query's columns fill A2 onward in select order.
            sheet.Cells.ImportDataTable(dataTable, false, "A2");
            // The name starts with the current time as 14 digits (yyyyMMddHHmmss) followed by the
            // fixed suffix.
            string guidName = System.DateTime.Now.ToString("yyyyMMddHHmmss") + "快递清单.xlsx";
            string filePath = uploadFilePath + "\\" + guidName;
            book.Save(filePath);


            return guidName;
        }
 
        /// <summary>
        /// 快递预报
        /// 快递预报时，只获取不为空的快递单号，如果快递单号为空，则不保存到数据库中
        /// </summary>
        public static bool ExpressForcast(UserSession userSession,BatchExpressModel batchExpressModel)
        {
            // Set to true only after the commit; every failure leaves through the rethrow below.
            bool flag = false;
            IDbTransaction dbTransaction = null;
            try
            {
                // These checks run before empty numbers are removed, so a batch of only empty
                // strings passes here and the direct-delivery count includes empty entries.
                if (batchExpressModel == null || batchExpressModel.ExpressCollection == null || batchExpressModel.ExpressCollection.Count == 0)
                    throw new Exception("传入的参数不允许为空！");
                if (batchExpressModel.IsNowDelivery == "1" && batchExpressModel.NowDeliveryOrder == null)
                    throw new Exception("直发订单需要传入地址信息");
                if (batchExpressModel.IsNowDelivery == "1" && batchExpressModel.ExpressCollection.Count != 1)
                    throw new Exception("直发订单只能有一件快递");
                int length = batchExpressModel.ExpressCollection.Count;

                // Walks backwards so RemoveAt does not shift entries that have not been visited
                // yet; whitespace-only numbers have nonzero length and are kept.
                for (int i = length - 1; i >= 0; i--)
                {
                    //删除没有订单号的数据
                    if (batchExpressModel.ExpressCollection[i].Length == 0)
                    {
                        batchExpressModel.ExpressCollection.RemoveAt(i);
                    }
                }
                using (SqlConnection con = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (con.State == ConnectionState.Closed)
                        con.Open();
                    // Every later query passes this transaction, so the inserts and the existence
                    // check run inside it.
                    dbTransaction = con.BeginTransaction();
                    // The collection is replaced by the UpdateExpressNO results, so the duplicate
                    // checks and the inserts all use the converted numbers.
                    batchExpressModel.ExpressCollection = batchExpressModel.ExpressCollection.Select(i=>UpdateExpressNO(i,userSession)).ToList();
                    var ExpressNOList = batchExpressModel.ExpressCollection;

                    //判断快递单号是否重复
                    List<string> forList = (from x in ExpressNOList
                                            group x by x into g
                                            where g.Count() > 1
                                            select g.Key).ToList();
                    // Grouping by value finds repeats within the batch; for example ["A","B","A"]
                    // reports "A".
                    if (forList != null && forList.Count > 0)
                    {
                        throw new Exception(string.Format("不允许重复预报，快递单号为：{0}",
                            string.Join(";", forList.ToArray())));
                    }

                    //判断数据库中是否已经有了这个单号，如果有，则进行相应的提示
                    string sql = string.Format(@"select FEXPRESSNO as ExpressNO from T_SAL_DELIVERYEXPRESS where  FEXPRESSNO in @ExpressNO;");
                    // Dapper expands the list into one parameter per number for the IN clause.
                    var list = con.Query<ExpressModel>(sql, new
                    {
                        ExpressNO = new
                          List<string>(ExpressNOList)
                    }, dbTransaction).ToList();
                    if (list != null && list.Count > 0)
                    {
                        throw new Exception(string.Format("不允许重复预报，快递单号为：{0}", string.Join(";", list.Select(i => i.ExpressNO).Distinct().ToList())));
                    }
                    foreach (var item in batchExpressModel.ExpressCollection)
                    {
                        string FSTATUS = ExpressStatus.Waitstock;
                        string FSHELFNO = string.Empty;   //预报时无需选择库位

                        sql = @"insert T_SAL_DELIVERYEXPRESS
                        (FEXPRESSNO,FSTATUS,FCREATERID,FSHELFNO,FCUSTOMERID,FEXPRESSCOMPANY,FISOPEN,FREMARKS,FIsForecast)
                         values(@ExpressNO,@Status,@CreaterId,@ShelfNo,@CustomerId,@ExpressCompany,@IsOpen,@Remarks,@IsForecast);SELECT SCOPE_IDENTITY();";
                        // SCOPE_IDENTITY returns the new row's identity, used below as the express
                        // id for products, goods name and log.
                        int id= con.QueryFirstOrDefault<int>(sql, new
                        {
                            ExpressNO = UpdateExpressNO(item,userSession),
                            Status = FSTATUS,
                            CreaterId = userSession.UserId,
                            ShelfNo = FSHELFNO,
                            CustomerId = batchExpressModel.CustomerId,
                            ExpressCompany = batchExpressModel.ExpressCompany,
                            IsOpen = batchExpressModel.IsOpen,
                            Remarks = batchExpressModel.Remarks,
                            IsForecast = 1
                        }, dbTransaction);
                        // The same product list is inserted for every express in the batch.
                        if (batchExpressModel.ProductCollection != null && batchExpressModel.ProductCollection.Count > 0)
                        {
                            foreach (var pModel in batchExpressModel.ProductCollection)
                            {
                                sql = @"insert T_SAL_DELIVERYEXPRESS_P(FEXPRESSID,FPRODUCTNAME,FUNITPRICE,FQTY) values (@ExpressId,@ProductName,@UnitPrice,@QTY);";
                                con.Execute(sql, new
                                {
                                    ExpressId = id,
                                    ProductName = pModel.ProductName,
                                    UnitPrice = pModel.UnitPrice,
                                    QTY = pModel.QTY
                                }, dbTransaction);
                            }

                            #region ERP要的物品名称
                            // Builds "name*qty," entries from products with a name. The loop stops
                            // when the third named product is reached, so at most two are listed,
                            // or earlier once the text reaches 50 characters. For example Pen×2,
                            // Cup×1, Hat×3 gives "Pen*2,Cup*1,".
                            int count = 0;
                            string goodsName = "";
                            for (int x = 0; x < batchExpressModel.ProductCollection.Count; x++)
                            {
                                if (!string.IsNullOrWhiteSpace(batchExpressModel.ProductCollection[x].ProductName))
                                {
                                    count += 1;
                                    if (count == 3)
                                        break;
                                    goodsName = goodsName + batchExpressModel.ProductCollection[x].ProductName + "*" + batchExpressModel.ProductCollection[x].QTY+",";
                                    if (goodsName.Length >= 50)
                                        break;
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(goodsName))
                            {
                                // Removes the trailing comma, giving "Pen*2,Cup*1" in the example
                                // above.
                                goodsName = goodsName.Substring(0, goodsName.Length - 1);
                                sql = " Update T_SAL_DELIVERYEXPRESS set FGoodsName=@GoodsName where FId=@Id";
                                con.Execute(sql, new { GoodsName = goodsName, Id = id }, dbTransaction);
                            }
                            #endregion


                        }
                        #region 记录日志
                        var log = new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = id,
                            TableName = DBTableName.DeliveryExpress,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "预报快递",
                            Contents = string.Format("快递{0}预报",item)
                        };
                        // The last two arguments are null, so this connection and transaction are
                        // not handed to the log writer.
                        CommonDALHelper.WriteOperateLog(log, null, null);
                        #endregion 
                    }
                    // Nothing is committed until every express is written; if any step throws, the
                    // using block disposes the connection with the transaction still uncommitted,
                    // and SQL Server rolls it back.
                    dbTransaction.Commit();
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                // The message of any check above reaches the caller unchanged.
                throw ex;
            }
            return flag;
        }
    }
}
