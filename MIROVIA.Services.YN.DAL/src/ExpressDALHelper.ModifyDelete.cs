/*
 * Edits and deletes arrival express records in T_SAL_DELIVERYEXPRESS, together with their volume
 * rows (_V) and product rows (_P). Each public method opens its own SqlConnection and transaction.
 * It checks the target record inside that transaction, writes the changes and an operation log,
 * and then commits. ModifyExpress finds the record by Id or by express number, rebuilds the child
 * rows from the incoming collections and sets the parcel type. It then recalculates statistics
 * after the commit and sends an in-stock notice when the status becomes in-stock. DeleteExpress
 * removes one record, and BachDeleteExpress removes a list of ids unless any of them fails the
 * status or waybill checks.
 */
using Dapper;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.DAL.ToolClass;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        ///     修改到货快递
        /// </summary>
        /// <param name="expressModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ModifyExpress(ExpressModel expressModel, UserSession userSession)
        {
            // These are size thresholds in the same unit as Length, Width and Height. They are
            // used below to decide between small and large parcel types.
            int maxSmallParcelLength = 20;
            int maxLongParcelLength = 30;

            bool result = false;
            string back_wayBillId = "";
            IDbTransaction tran = null;
            try
            {
                ExpressModel oldExpress = new ExpressModel();
                int totalCount = 0;
                // Only a null or negative Id falls back to a lookup by express number. An Id of 0
                // takes the else branch and is looked up as given.
                if (expressModel.Id == null || expressModel.Id < 0)
                {
                    if (!string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                    {
                        expressModel.ExpressNO = UpdateExpressNO(expressModel.ExpressNO, userSession);
                        
                        //根据快递单号修改时，查找对应的库存
                        List<ExpressModel> model = QueryExpressSpeed(new ExpressModel() { ExpressNO = expressModel.ExpressNO, Status = ExpressStatus.Instock, page = 1, limit = 999 }, ref totalCount, null);
                        if (model == null || model.Count < 1)
                        {
                            throw new Exception("找不到的快递单号，请确定快递状态是否为已入库！");
                        }
                        else if (model != null && model.Count == 1)
                        {
                            expressModel.Id = model[0].Id;
                            oldExpress = model[0];


                            // The incoming volume rows are stamped with the resolved Id so they
                            // are written against the right parent later.
                            if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
                            {
                                foreach (ExpressVModel dt in expressModel.VolumeCollection)
                                {
                                    dt.ExpressId = model[0].Id;
                                }
                            }



                        }
                    }
                }
                else
                {
                    oldExpress = QueryExpressSpeed(new ExpressModel() { Id = expressModel.Id, page = 1, limit = 1 }, ref totalCount, null)?.FirstOrDefault();
                }

                //检测是否已预报
                if (oldExpress != null && oldExpress.IsForecast == 1)
                {
                    if (expressModel.CustomerId > 0 && expressModel.CustomerId != oldExpress.CustomerId)
                    {
                        throw new Exception("已预报快递不可修改所属客户！预报有误请删除重新入库");
                    }

                }


                string back_wayBillNo = "";
                // CustomerName is cleared before the update statement is built from this model.
                expressModel.CustomerName = null;
                string Status = "";

                // This stays an empty CustomerModel unless the lookup below runs. If the lookup
                // finds nothing it becomes null. Either value is handed to InStockPushMessage at
                // the end.
                CustomerModel oldCustomerModel = new CustomerModel();
                // CompanyId is filled from the customer only when the caller gave a customer but
                // no company. Convert.ToInt32 throws if the stored Company is not numeric. A null
                // CustomerId matches neither branch and stays null.
                if (expressModel.CustomerId > 0 && string.IsNullOrWhiteSpace(expressModel.Company))
                {
                    oldCustomerModel = CustomerDALHelper.QueryCustomer(new CustomerModel() { Id = expressModel.CustomerId }).FirstOrDefault();
                    if (oldCustomerModel != null)
                    {
                        expressModel.CompanyId = Convert.ToInt32(oldCustomerModel.Company);
                    }
                }
                else if (expressModel.CustomerId <= 0)
                {
                    expressModel.CustomerId = null;
                }

                if (expressModel.StockId == null || expressModel.StockId <= 0)
                {
                    expressModel.StockId = null;
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    // The duplicate check, the row read, the update and the child-row rewrites
                    // share this transaction. If any step throws before Commit, nothing is
                    // committed, because disposing the connection rolls back the open transaction.
                    tran = conn.BeginTransaction();

                    string sql = "";
                    //如果更新了快递单号要检查是否重复

                    if (!string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                    {
                        // The number is upper-cased before the duplicate check and the update, so
                        // the check compares the same text that will be stored.
                        expressModel.ExpressNO = expressModel.ExpressNO.ToUpper();


                        // Any other row with the same number blocks the edit. The current row is
                        // excluded through FId<>@Id.
                        sql = string.Format(@"select FID as Id from T_SAL_DELIVERYEXPRESS where FExpressNO=@ExpressNO and FId<>@Id");
                        List<ExpressModel> flag = conn.Query<ExpressModel>(sql, new { expressModel.ExpressNO, expressModel.Id }, tran).ToList();
                        if (flag != null && flag.Count > 0)
                        {
                            throw new Exception("快递单号不可重复！");
                        }
                    }

                    ExpressModel ems = new ExpressModel();
                    // This row is read inside the transaction before the update. It holds the old
                    // status, customer, totals and remarks that the in-stock notice below falls
                    // back on. The Id must match a row, or the edit is refused.
                    sql = string.Format(@"select FID as Id,FExpressNO ExpressNO,FStatus Status,FCUSTOMERID as CustomerId,isnull(b. Volume,0) Volume,isnull(b. Weight,0) Weight,FRemarks Remarks,FISORDER IsOrder,isnull(b.QTY,0) QTY from T_SAL_DELIVERYEXPRESS a
                                left join (select sum(isnull(FQTY,0)) as QTY, sum(isnull(FVOLUME,0)) as Volume,sum(isnull(FWeight,0)) Weight,FEXPRESSID from T_SAL_DELIVERYEXPRESS_V group by FEXPRESSID) b on a.FId=b.FEXPRESSID where  a.FId=@Id", expressModel.Id);
                    ems = conn.QueryFirstOrDefault<ExpressModel>(sql, new { expressModel.Id }, tran);
                    if (ems == null)
                    {
                        throw new Exception("找不到对应的快递，请确定快递Id或快递单号是否唯一且正确！");
                    }

                    Status = ems.Status;

                    // For the KEC login company, a record marked "已下单" can only be edited while it
                    // is still in the Waitstock status.
                    if (userSession.LoginCompany == "KEC")
                    {
                        if (!string.IsNullOrWhiteSpace(ems.IsOrder) && ems.IsOrder == "已下单" && ems.Status != ExpressStatus.Waitstock)
                        {
                            throw new Exception("已下单快递不可修改！");
                        }
                    }

                    // The SET list and the key condition come from the model. The update's
                    // parameters are the model's own properties, bound by Dapper. Throwing when
                    // there is no key prevents an update with no WHERE condition.
                    SearchFormateModel managementFormate = CommonFunctionHelper.GetSearchFormate(expressModel);
                    if (managementFormate == null) throw new Exception("更新内容不能为空！");
                    if (string.IsNullOrWhiteSpace(managementFormate.PKField)) throw new Exception("更新时不能没有主键！");
                    sql = string.Format(@"Update T_SAL_DELIVERYEXPRESS set {0}
                                                                where  {1};",
                                            managementFormate.UpdateField, managementFormate.PKField);

                    int updateResult = conn.Execute(sql, expressModel, tran);
                    // updateResult only controls whether the child collections below are
                    // rewritten. Once the method reaches its end it returns true whatever count
                    // came back here.
                    result = updateResult > 0 ? true : false;

                    back_wayBillId = "";
                    if (result)
                    {
                        // Volume rows are replaced wholesale: every existing _V row for the
                        // express is deleted first, and then the incoming rows are inserted. The
                        // type starts as small and is only raised to large below.
                        if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
                        {
                            expressModel.ExpressType = "小件货";

                            sql = string.Format(@"delete T_SAL_DELIVERYEXPRESS_V where FEXPRESSID=@ExpressId;");
                            conn.Execute(sql, new { ExpressId = expressModel.Id }, tran);

                            List < ExpressVModel > Info = new List<ExpressVModel>();
                            List<WayBillVolumeModel> wayBillVolumeInfo = new List<WayBillVolumeModel>();
                            decimal Weight = 0M;

                            //对大件货的对象进行赋值
                            foreach (ExpressVModel item in expressModel.VolumeCollection)
                            {
                                // A row counts as a large parcel when all three sides exceed 20
                                // and its two longest sides exceed 30. For example, 25×35×40 sorts
                                // to [25,35,40], and since 40 and 35 both exceed 30 it is large.
                                // 25×25×40 is not, because the middle value 25 is not above 30. A
                                // row with a null side fails the first test, so nulls never reach
                                // the sort. Once any row marks the express as large it stays
                                // large.
                                if (item.Length > maxSmallParcelLength && item.Width > maxSmallParcelLength && item.Height > maxSmallParcelLength)
                                {
                                    decimal?[] array = new decimal?[] { item.Length, item.Width, item.Height };
                                    Array.Sort(array);
                                    if (array[2] > maxLongParcelLength && array[1] > maxLongParcelLength)
                                    {
                                        expressModel.ExpressType = "大件货";
                                    }
                                }
                                item.ExpressId = expressModel.Id;

                                //长宽高都有值，数量和重量有值,添加到一个集合中，用于第二次写入对象集合
                                if (item.Width != null && item.Weight != null && item.QTY != null && item.Height != null && item.Length != null)
                                {
                                    Info.Add(item);
                                }
                                if (item.Weight != null)
                                {
                                    Weight += Convert.ToDecimal(item.Weight);
                                }


                            }

                            // A summed weight of 0 leaves the caller's Weight unchanged. Otherwise
                            // the sum replaces it on the model, which is what the in-stock notice
                            // later sees.
                            if (Weight > 0)
                            {
                                expressModel.Weight = Weight;
                            }
                            if (Info != null && Info.Count > 0)
                            {
                                // Dapper runs this insert once for each element of Info, all
                                // inside the transaction.
                                sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS_V(FEXPRESSID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME)
                                                                   values (@ExpressId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume);");
                                conn.Execute(sql, Info, tran);
                            }

                            // Some login companies force every edited express to the large type,
                            // whatever the measurements are.
                            if (isAllSet2LargeParcel(userSession.LoginCompany))
                            {
                                expressModel.ExpressType = "大件货";
                            }

                            if (!string.IsNullOrWhiteSpace(expressModel.ExpressType))
                            {
                                conn.Execute("update T_SAL_DELIVERYEXPRESS set FEXPRESSTYPE=@ExpressType where FId=@Id", new { expressModel.ExpressType, expressModel.Id }, tran);
                            }
                        }

                        //更改货物信息
                        if (expressModel.ProductCollection != null && expressModel.ProductCollection.Count > 0)
                        {
                            // Product rows are also replaced wholesale. Every incoming product is
                            // inserted, including ones with a blank name, but only named products
                            // count toward GoodsName below.
                            conn.Execute("delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@Id;", new { expressModel.Id }, tran);

                            expressModel.GoodsName = "";
                            foreach (ExpressPModel item in expressModel.ProductCollection)
                            {
                                conn.Execute("insert T_SAL_DELIVERYEXPRESS_P (FEXPRESSID,FPRODUCTNAME,FUNITPRICE,FQTY) values (@ExpressId,@ProductName,@UnitPrice,@QTY);", new { ExpressId = expressModel.Id, item.ProductName, item.UnitPrice, item.QTY }, tran);
                            }

                            //填充货物名称
                            int totalQTY = 0;
                            string goodName = "";
                            // Each named product adds "name*qty,". For example, Cup×2 and Pen×5
                            // give "Cup*2,Pen*5,", and trimming the last character gives
                            // "Cup*2,Pen*5". When the text reaches 100 characters it is cut to 99,
                            // so the final trim then removes whatever character ends the cut text.
                            for (int i = 0; i < expressModel.ProductCollection.Count; i++)
                            {
                                if (!string.IsNullOrWhiteSpace(expressModel.ProductCollection[i].ProductName))
                                {
                                    totalQTY++;
                                    goodName += expressModel.ProductCollection[i].ProductName + "*" + expressModel.ProductCollection[i].QTY + ",";
                                    if (goodName.Length >= 100)
                                    {
                                        goodName = goodName.Substring(0, 99);
                                    }
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(goodName))
                            {
                                expressModel.GoodsName =goodName.Substring(0, goodName.Length - 1);
                            }
                            if (!string.IsNullOrWhiteSpace(expressModel.GoodsName))
                            {
                                sql = "update T_SAL_DELIVERYEXPRESS set FGOODSNAME=@GoodsName where FID=@Id;";
                                conn.Execute(sql, new { expressModel.GoodsName, expressModel.Id }, tran);
                            }


                            //添加日志类型
                            CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = expressModel.ModifierId, BillId = expressModel.Id, TableName = DBTableName.DeliveryExpress, OperateDate = DateTime.Now.ToString(), OperateType = OperationLogType.Batch, Contents = string.Format("快递{0}时修改货物信息", expressModel.ExpressNO) });
                        }
                    }
                    //添加日志类型
                    CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = expressModel.ModifierId, BillId = expressModel.Id, TableName = DBTableName.DeliveryExpress, OperateDate = DateTime.Now.ToString(), OperateType = OperationLogType.ModifyExpress, Contents = string.Format("修改到货快递{0}", expressModel.ExpressNO), JsonData = JsonConvert.SerializeObject(expressModel), Remarks = userSession.LoginType }, conn, tran);

                    // Everything after the commit runs on saved data. If any call below throws,
                    // the edit stays saved and the exception still reaches the caller.
                    tran.Commit();

                    //添加或修改日志类型
                    logger.Info("修改到货快递" + JsonConvert.SerializeObject(expressModel));
                    // The waybill volume and the express statistics are recalculated from the
                    // committed rows.
                    UpdateExpressVolumeToWaybill(Convert.ToInt32(expressModel.Id), userSession);

                    if (!string.IsNullOrWhiteSpace(back_wayBillId))
                    {
                        WayBillDALHelper.UpdateWayBillStatistics(Convert.ToInt64(back_wayBillId));
                    }
                    UpdateExpressVolumeStatistics(Convert.ToInt64(expressModel.Id));

                    if (!string.IsNullOrWhiteSpace(back_wayBillNo))
                    {
                        var trackId = CommonCache.GetSupportInfoBySupportInfoNumber("YDRK").Id;
                        TrackDALHelper.AddWayBillTrack(new SupportTrackModel
                        {
                            Token = expressModel.Token,
                            WayBillId = Convert.ToInt32(back_wayBillNo),
                            TrackId = trackId
                        });
                    }


                    // The notice goes out only when this edit moves the status into in-stock from
                    // another status, measured against the row read before the update. Re-saving a
                    // record that is already in stock sends nothing.
                    if (ems.Status != ExpressStatus.Instock && expressModel.Status == ExpressStatus.Instock)
                    {
                        // Missing values on the incoming model are filled from the pre-update row,
                        // so the notice has a customer, weight, volume, number and remarks even
                        // when the edit only changed the status. Without a customer no notice is
                        // sent.
                        if (expressModel.CustomerId == null || expressModel.CustomerId <= 0)
                        {
                            expressModel.CustomerId = ems.CustomerId;
                        }
                        if (expressModel.CustomerId > 0)
                        {
                            if (expressModel.Weight == null || expressModel.Weight <= 0)
                            {
                                expressModel.Weight = ems.Weight;
                            }
                            if (expressModel.Volume == null || expressModel.Volume <= 0)
                            {
                                expressModel.Volume = ems.Volume;
                            }

                            if (string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                            {
                                expressModel.ExpressNO = ems.ExpressNO;
                            }
                            if (string.IsNullOrWhiteSpace(expressModel.Remarks))
                            {
                                expressModel.Remarks = ems.Remarks;
                            }

                            InStockPushMessage(expressModel, oldCustomerModel, userSession);
                        }
                    }

                    // This point is only reached without an exception, so the method reports
                    // success here.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged as JSON and thrown again. Any uncommitted work is rolled
                // back when the connection is disposed.
                logger.Info("修改到货快递 " + JsonConvert.SerializeObject(ex));
                throw ex;
            }
            return result;
        }

        /// <summary>
        ///     删除到货快递
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="expressModel"></param>
        /// <returns></returns>
        public static bool DeleteExpress(UserSession userSession, ExpressModel expressModel)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                if (expressModel == null) throw new Exception("传入的参数不允许为空！");

                // When no Id is given, the express number is used, but only if it matches exactly
                // one record. Zero or several matches leave Id unset, and the next check throws.
                if ((expressModel.Id == null || expressModel.Id < 1) && !string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                {
                    List<ExpressModel> expresses = QueryExpress(new ExpressModel() { ExpressNO = expressModel.ExpressNO });
                    if (expresses.Count == 1)
                    {
                        expressModel.Id = expresses[0].Id;
                    }
                }

                if (expressModel.Id == null || expressModel.Id < 1)
                {
                    throw new Exception("传入的参数必须包含Id！");
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    tran = conn.BeginTransaction();

                    // This finds the record only if it is linked to a waybill in T_SAL_WAYBILL_E
                    // and its status is anything other than Waitstock. Such a record blocks the
                    // delete. A record that is not linked to any waybill can be deleted in any
                    // status.
                    string sql = string.Format(@"select FID as Id,FEXPRESSNO as ExpressNO from T_SAL_DELIVERYEXPRESS where FID  in (select FEXPRESSID from T_SAL_WAYBILL_E where FEXPRESSID=@Id ) and  FID = @Id and FSTATUS not in('{0}');", ExpressStatus.Waitstock);
                    List<ExpressModel> models = conn.Query<ExpressModel>(sql, new { expressModel.Id }, tran).ToList();
                    if (models != null && models.Count > 0)
                    {
                        throw new Exception(string.Format("快递单号：{0} 不能删除，只有已预报状态，并且未下单的快递可以删除，请检查！", expressModel.ExpressNO));
                    }
                    // The statement deletes the main row and its volume rows. Everything after --
                    // on the first SQL line is a SQL comment and does not run.
                    conn.Execute(@"delete T_SAL_DELIVERYEXPRESS  where FID=@Id;--delete T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@Id;
                        delete T_SAL_DELIVERYEXPRESS_V where FEXPRESSID=@Id;", new { expressModel.Id }, tran);

                    //添加或修改日志类型
                    CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = userSession.UserId, BillId = expressModel.Id, TableName = DBTableName.DeliveryExpress, OperateDate = DateTime.Now.ToString(), OperateType = OperationLogType.DelExpress, Contents = string.Format("删除到货快递{0}", expressModel.ExpressNO), JsonData = JsonConvert.SerializeObject(expressModel) }, conn, tran);
                    tran.Commit();
                    result = true;

                    // The statistics are recalculated only after the commit, using the deleted
                    // express's Id.
                    UpdateExpressVolumeStatistics(Convert.ToInt64(expressModel.Id));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;

        }
        /// <summary>
        /// 批量删除快递信息
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool BachDeleteExpress(UserSession userSession, Conditions c)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    tran = conn.BeginTransaction();
                    // The ids are comma-separated. Each one is trimmed and parsed as a long, so
                    // "3, 7,9" becomes "3,7,9". A blank or non-numeric entry throws before any SQL
                    // is built.
                    string ids = string.Join(",", c.ids.Split(',').Select(id => Convert.ToInt64(id.Trim())));
                    string sql = "";
                    // A record in the list is blocked if it is linked to any waybill or if its
                    // status is anything other than Waitstock or Instock. The second statement
                    // returns a second result table.
                    sql += "select FID as Id,FEXPRESSNO as ExpressNO from T_SAL_DELIVERYEXPRESS where (FID  in (select FEXPRESSID from T_SAL_WAYBILL_E where FEXPRESSID in("+ids + ") ) or FSTATUS not in('"+ExpressStatus.Waitstock+"','"+ExpressStatus.Instock+"') ) and  FID in("+ids+") ;";
                    sql += "select  FSTATUS , FWAYBILLID from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FId=b.FEXPRESSID where FWAYBILLID in "+
                    " (select FWAYBILLID from "+
                    " T_SAL_WAYBILL_E "+
                    " where FEXPRESSID in("+ids+")) and a.FId not in("+ids+") group by  FStatus , FWAYBILLID ;";
                    // Both checks are read through SqlHelper.Query rather than through conn and
                    // tran.
                    DataSet ds =SqlHelper.Query(sql);
                    DataTable table = ds.Tables[0];
                    DataTable table2= ds.Tables[1];
                    string wrongStr = "";
                    // Every blocked express number is collected so that a single error names all
                    // of them. If even one id is blocked, none of the ids are deleted.
                    for (int i = 0;i< table.Rows.Count ; i++)
                    {
                        wrongStr += table.Rows[i]["ExpressNO"].ToString()+",";
                    }
                    if(wrongStr!="")
                    {
                        throw new Exception("快递单号："+wrongStr+ " 不能删除，只有待入库和已入库状态，未下单的快递可以删除，请检查！");
                    }
                    sql = "";
                    string sql2= "";
                    // The main rows and their volume rows for all ids are deleted in one statement
                    // list.
                    sql += "delete T_SAL_DELIVERYEXPRESS  where FID  in(" + ids + "); delete T_SAL_DELIVERYEXPRESS_V where FEXPRESSID in(" + ids + ");";

                    string[] strid= ids.Split(',');
                    for (int i = 0; i < strid.Length; i++)
                    {
                        // For each id, the main row's FQTY, FVOLUME and FWEIGHT are set from sums
                        // over that id's volume rows. These statements are appended after the
                        // deletes and sent in the same Execute.
                        sql2 += @"update  t1 set t1.FQTY=t2.QTY,t1.FVOLUME=isnull(t2.VOLUME,0),t1.FWEIGHT=t2.Weight from T_SAL_DELIVERYEXPRESS t1 left join 
                    (select a.FEXPRESSID ,sum(isnull(a.FQTY,0)) QTY ,sum(isnull(a.FVOLUME,0)) Volume,sum(isnull(a.FWEIGHT,0)) Weight from T_SAL_DELIVERYEXPRESS_V a where FEXPRESSID=" + strid[i] + @"  group by FEXPRESSID) t2
                    on t1.FID=t2.FEXPRESSID  where t1.FID=" + strid[i] + ";";
                    }
                    
                    conn.Execute(sql+sql2, null, tran);

                    //添加或修改日志类型
                    CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = userSession.UserId, BillId = 0, TableName = DBTableName.DeliveryExpress, OperateDate = DateTime.Now.ToString(), OperateType = OperationLogType.DelExpress, Contents = string.Format("删除到货快递{0}", wrongStr), JsonData = "" }, conn, tran);
                    // The deletes and the log entry commit together. An exception before this
                    // point leaves all of the ids in place.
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
    }
}
