/*
 * Reads and updates delivery express records in SQL Server through Dapper. It covers inspection
 * photos, copying an express's volume lines onto its waybill, returning an express to stock,
 * linking an express to a customer, and small per-company rules. Each public method opens its own
 * connection from the configured connection string. The write paths do their statements in one
 * transaction and only run the follow-up statistics or sub-order refresh after the commit. They
 * share the express table, its photo (_I) and volume (_V) child tables, the express–waybill link
 * table, and the waybill and waybill-volume tables. Errors are raised as plain exceptions with
 * Chinese messages and passed on to the caller.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;


namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {

        /// <summary>
        /// 验货
        /// </summary>
        /// <returns></returns>
        public static bool GroupExpressInspection(ExpressPhotoModel expressPhotoModel)
        {
            // Set to true by the end of a successful run; any failure leaves through the catch
            // block as an exception, so callers never get false from a completed call.
            bool result = false;
            try
            {
                if (string.IsNullOrWhiteSpace(expressPhotoModel.ExpressNO))
                {
                    throw new Exception("快递号不允许为空！");
                }

                if (string.IsNullOrWhiteSpace(expressPhotoModel.ImageUri))
                {
                    throw new Exception("图片链接地址不允许为空！");
                }

                // Both the express number and the image list are checked before any connection is
                // opened.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    IDbTransaction transaction = conn.BeginTransaction();

                    // The express must exist and must not be in Waitstock status. A zero or
                    // missing Id means the parcel is unknown or not yet stocked in.
                    var sql = string.Format(@"select FID as Id from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@Number and FStatus<>@Status;");
                    // QueryFirstOrDefault<long> returns 0 when no row matches, which the next
                    // check turns into an error.
                    var expressId = conn.QueryFirstOrDefault<long>(sql, new { Number = expressPhotoModel.ExpressNO, Status = ExpressStatus.Waitstock }, transaction);
                    if (expressId <= 0)
                    {
                        string str = string.Format("快递号为{0}的运单不存在或未入库！", expressPhotoModel.ExpressNO);
                        throw new Exception(str);
                    }

                    // ImageUri carries several links joined by "@@#". With
                    // StringSplitOptions.None, empty segments are kept, so "a@@#b" gives two rows
                    // and "a@@#" gives "a" plus an empty string.
                    var lst = expressPhotoModel.ImageUri.Split(new string[] { "@@#" }, StringSplitOptions.None).ToList();
                    // Builds one anonymous parameter object per image, all sharing the same
                    // express Id and number, for the batched insert below.
                    List<object> lstParameter = new List<object>();
                    for (int i = 0; i < lst.Count; i++)
                    {
                        string imgPath = lst[i];
                        var parameter = new { ExpressNO = expressPhotoModel.ExpressNO,  ExpressId = expressId, ImageUri = imgPath };
                        lstParameter.Add(parameter);
                    }

                    // Deleting first makes the call replace the express's whole photo set rather
                    // than add to it, so repeating the call does not duplicate images.
                    sql = string.Format(@"delete T_SAL_DELIVERYEXPRESS_I where FEXPRESSID=@ExpressId;");
                    conn.Execute(sql, new { ExpressId = expressId }, transaction);

                    sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS_I(FEXPRESSID,FEXPRESSNO,FIMAGEURI) values(@ExpressId,@ExpressNO,@ImageUri);");
                    // Given a list, Dapper runs the insert once per element and returns the summed
                    // row count. For example, three links give cnt 3.
                    int cnt = conn.Execute(sql, lstParameter, transaction);

                    // The remarks and group update runs only when at least one photo row was
                    // inserted.
                    result = cnt > 0;
                    if (result)
                    {
                        string updateOrder = "";
                        // A GroupId of 0 or more is written directly into the SQL text. For
                        // example, GroupId 12 yields ",FGROUPID=12"; a null or negative GroupId
                        // leaves the group unchanged.
                        if (expressPhotoModel.GroupId != null && expressPhotoModel.GroupId >= 0)
                        {
                            updateOrder = string.Format(",FGROUPID={0}", expressPhotoModel.GroupId);
                        }
                        // New remarks are appended to the existing FREMARKS text, not substituted
                        // for it; a null Remarks appends an empty string.
                        sql = string.Format(@"Update T_SAL_DELIVERYEXPRESS set FREMARKS=FREMARKS + @Remarks {0} where FId = @ExpressId ;",
                                                                                                        updateOrder);
                        int cntRemarks = conn.Execute(sql, new { ExpressId = expressId, Remarks = expressPhotoModel.Remarks ?? "" }, transaction);

                        logger.Info("拼团快递验货，参数：" + JsonConvert.SerializeObject(expressPhotoModel)+ "快递Id:"+ expressId);
                    }

                    // All four statements commit together, so an exception before this point
                    // leaves nothing written.
                    transaction.Commit();

                    // The image-count statistics are refreshed after the commit and outside the
                    // transaction, so they see the new photo rows.
                    UpdateExpressImageCountStatistics(expressId);

                    result = true;
                }

            }
            catch (Exception ex)
            {
                // Failures are logged with the full request model and then passed on to the
                // caller.
                logger.Info("拼团快递验货失败，参数：" + JsonConvert.SerializeObject(expressPhotoModel));
                throw (ex);
            }

            return result;
        }

        /// <summary>
        /// 根据图片Id查询图片
        /// </summary>
        /// <returns></returns>
        public static List<ExpressPhotoModel> QueryExpressPhotoById(long? ExpressId)
        {
            List<ExpressPhotoModel> list = new List<ExpressPhotoModel>();
            try
            {
                // A null Id is rejected. An Id with no photos just gives an empty list.
                if (ExpressId == null)
                {
                    throw new Exception("传入参数不对，快递Id必传！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select a.FID as Id,FIMAGEURI as ImageUri from T_SAL_DELIVERYEXPRESS_I a  
                                        where FEXPRESSID=@Id;");
                    // Only Id and ImageUri are filled on each returned photo model.
                    list = conn.Query<ExpressPhotoModel>(sql, new { Id = ExpressId }, buffered: true).ToList();
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }

            return list;
        }

        /// <summary>
        /// 根据图片Id查询图片
        /// </summary>
        /// <returns></returns>
        public static ExpressModel QueryExpressPhotoByExpressNO(string ExpressNO)
        {
            // This placeholder is replaced by the query result, so the method returns null when no
            // express has that number.
            ExpressModel expModel = new ExpressModel();
            try
            {
                if (string.IsNullOrWhiteSpace(ExpressNO))
                {
                    throw new Exception("传入参数不对，快递单号必传！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // If several express rows share the number, only the first one returned is
                    // used.
                    var sql = string.Format(@"select FID Id,FRemarks Remarks from T_SAL_DELIVERYEXPRESS where FEXPRESSNO=@ExpressNO");
                    expModel = conn.QueryFirstOrDefault<ExpressModel>(sql, new { ExpressNO = ExpressNO });
                    // Photos are loaded only for a found express with a positive Id; otherwise
                    // PhotoCollection is left as the model sets it.
                    if (expModel != null &&
                        expModel.Id != null && expModel.Id > 0)
                    {
                        sql = string.Format(@"select a.FID as Id,FIMAGEURI as ImageUri from T_SAL_DELIVERYEXPRESS_I a  
                                        where FEXPRESSID=@Id;");
                        expModel.PhotoCollection = conn.Query<ExpressPhotoModel>(sql, new { Id = expModel.Id }, buffered: true).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }

            return expModel;
        }

        /// <summary>
        /// 更新快递体积到运单
        /// </summary>
        /// <returns></returns>
        public static bool UpdateExpressVolumeToWaybill(long ExpressId, UserSession userSession)
        {
            List<WayBillVolumeModel> lstModel = new List<WayBillVolumeModel>();
            bool result = false;

            // Only the Id's sign is checked here; a positive Id with no matching rows does nothing
            // and still returns true.
            if (ExpressId <= 0)
            {
                throw new Exception("请传入快递单号");
            }

            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (conn.State == ConnectionState.Closed) conn.Open();
                IDbTransaction transaction = conn.BeginTransaction();

                // By default only express rows typed as large parcels are copied. For the
                // companies named in the list below, every express type is copied.
                string WHERE = " and t1.FEXPRESSTYPE='大件货' ";
                // This is a substring search of the comma-separated name list, so the login
                // company matches if its text appears anywhere in that list.
                if ("甲公司,乙公司,丙公司,丁公司,戊公司,己公司".LastIndexOf(userSession.LoginCompany) > -1)
                {
                    WHERE = "";
                }

                // Joins the express to its volume lines and to its waybill link, producing one row
                // per volume line. WayBillNumber is filled with a single space.
                var sql = string.Format(@"select t3.FWAYBILLID as WayBillId, t1.FID as ExpressId, t2.FLENGTH as Length,t2.FWIDTH as Width,t2.FHEIGHT as Height
                                                            ,t2.FVOLUME as Volume,t2.FWeight as Weight,t2.FQTY as QTY,t2.FISFULLVOLUME as IsFullVolume 
                                                            ,FExpressNo as ExpressNumber,' ' as WayBillNumber
                                                            from T_SAL_DELIVERYEXPRESS t1 
                                                            inner join T_SAL_DELIVERYEXPRESS_V t2 on t1.FID=t2.FEXPRESSID  
                                                            inner join T_SAL_Waybill_E  t3 on t3.FEXPRESSID=t1.FId
                                                            where t1.FID = @ExpressId {0}", WHERE);
                lstModel = conn.Query<WayBillVolumeModel>(sql, new { ExpressId = ExpressId }, transaction, buffered: true).ToList();

                long waybillId = 0;

                if (lstModel != null && lstModel.Count > 0)
                {
                    // The waybill Id is taken from the first row only, which treats the express as
                    // linked to one waybill.
                    waybillId = Convert.ToInt64(lstModel[0].WayBillId);

                    // Run once per volume row, this clears earlier copies of this express's lines
                    // on the waybill before they are inserted again, so repeated calls do not
                    // stack duplicates.
                    sql = string.Format(@"delete  T_SAL_WAYBILL_V  where FWAYBILLID=@WayBillId and FEXPRESSNUMBER= @ExpressNumber");
                    conn.Execute(sql, lstModel, transaction);

                    conn.Execute(@"insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FEXPRESSNUMBER,FWAYBILLNUMBER)
                                    values(@WayBillId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume,@ExpressNumber,@WayBillNumber);", 
                                    lstModel, transaction);
                                    
                    
                    // For these three companies, a full-volume line counts as one piece whatever
                    // its FQTY. For example, lines (FQTY 3, full) and (FQTY 2, not full) total
                    // 1+2=3 here, against 5 in the other branch.
                    if (userSession.LoginCompany == "庚公司" || userSession.LoginCompany == "辛公司" || userSession.LoginCompany == "壬公司")
                    {
                        // Weight, volume and customer volume are recomputed as sums over all of
                        // the waybill's volume lines, including other expresses' lines, with
                        // ISNULL turning an empty set into 0.
                        conn.Execute(@"update t1 set FQTY=ISNULL((select sum(case when e.FISFULLVOLUME=1 then 1 else e.FQTY end ) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0),
                                                        FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = waybillId }, transaction);
                    }
                    else
                    {
                        conn.Execute(@"update t1 set FQTY=ISNULL((select sum(FQTY) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FWEIGHT=ISNULL((select SUM(e.FWEIGHT) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0)
                                                        ,FVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0),
                                                        FCUSTOMERVOLUME=ISNULL((select SUM(e.FVOLUME) from T_SAL_WAYBILL_V e where e.FWAYBILLID=t1.FID),0) 
                                                        from T_SAL_WAYBILL t1
                                                        where t1.FID=@Id", new { Id = waybillId }, transaction);
                    }
                }

                // Commits even when no volume rows were found, in which case nothing was changed.
                transaction.Commit();

                if (waybillId > 0)
                {
                    // The sub-order refresh runs after the commit on its own and is skipped when
                    // no waybill was found.
                    WayBillDALHelper.UpdateSubOrder(waybillId, userSession);
                }

                result = true;

            }

            return result;
        }

        /// <summary>
        /// Puts an express back into the in-stock state and removes its link to any waybill,
        /// recording the action in the operation log.
        /// </summary>
        public static bool ReturnTraditionExpress(UserSession userSession, ExpressModel expressModel)
        {
            bool result = false;
            IDbTransaction transaction = null;

            try
            {
                if (expressModel == null) throw new Exception("传入的参数不允许为空！");
                // The Id must be present and at least 1.
                if (expressModel.Id == null || expressModel.Id < 1)
                {
                    throw new Exception("传入的参数必须包含Id！");
                }
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();

                    //检查当前快递所关联的运单上的其他快递是否已上架或正常
                    var sql = string.Format(@"select Distinct FStatus as Status, FWAYBILLID as WayBillId from T_SAL_DELIVERYEXPRESS a left join T_SAL_WAYBILL_E b on a.FId=b.FEXPRESSID where FWAYBILLID in 
                                (select FWAYBILLID from  T_SAL_WAYBILL_E  where FEXPRESSID=@ExpressId) and a.FId<>@ExpressId ");
                    var lstObj = conn.Query(sql, new { ExpressId = expressModel.Id }, transaction, buffered: true).ToList();
                    long waybillId = 0;
                    // If this express is the only one on its waybill, the query returns nothing,
                    // waybillId stays 0 and no statistics refresh happens.
                    if (lstObj != null && lstObj.Count > 0)
                    {
                        waybillId = Convert.ToInt64(lstObj[0].WayBillId);
                    }


                    // One batch clears FISORDER, sets the status to Instock and deletes every
                    // waybill link for this express, all inside the transaction.
                    conn.Execute(@"update T_SAL_DELIVERYEXPRESS set FISORDER='',FStatus=@Status where FID=@Id; delete T_SAL_WAYBILL_E where FEXPRESSID=@Id;",
                        new { Id = expressModel.Id, Status = ExpressStatus.Instock }, transaction);

                    // The log entry goes through the same connection and transaction, so it is
                    // committed or dropped together with the status change.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = expressModel.Id,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.DelExpress,
                        Contents = string.Format("退回到货快递{0}", expressModel.ExpressNO),
                        JsonData = JsonConvert.SerializeObject(expressModel)
                    }, conn, transaction);

                    // The logged waybill info is the row list from the first query, serialised as
                    // JSON.
                    logger.Info("退回快递成功，参数：" + JsonConvert.SerializeObject(expressModel) +"运单信息：" +JsonConvert.SerializeObject(lstObj));

                    transaction.Commit();

                    //更新运单统计根据运单Id
                    if(waybillId >0)
                    {
                        // Waybill statistics are recomputed after the commit, so the removed link
                        // is no longer counted.
                        WayBillDALHelper.UpdateWayBillStatistics(Convert.ToInt64(waybillId));
                    }

                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }

            return result;
        }

        /// <summary>
        /// Links an express to an active customer and copies that customer's company onto the
        /// express.
        /// </summary>
        public static bool ExpresssRelateCustomer(UserSession userSession, ExpressModel expressModel)
        {

            bool result = false;
            IDbTransaction transaction = null;

            try
            {
                // The customer Id is checked first, so a request missing both Ids reports the
                // customer error.
                if (expressModel == null ||
                    expressModel.CustomerId == null ||
                    expressModel.CustomerId <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，客户编码必填! "));
                }

                if (expressModel == null ||
                    expressModel.Id == null ||
                    expressModel.Id <= 0)
                {
                    throw new Exception(string.Format("传入的参数不对，快递号必填! "));
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    transaction = conn.BeginTransaction();

                    //获取销售人信息
                    var sql = string.Format(@"select FID as Id,FSALEERID as SaleerId,FCompany Company,FNAME as Name from T_BD_CUSTOMER where FID=@CustomerId and FFORBIDSTATUS=0;");
                    var customerMode = conn.QueryFirstOrDefault<CustomerModel>(sql, new { CustomerId = expressModel.CustomerId }, transaction);
                    if (customerMode == null)
                    {
                        throw new Exception(string.Format("客户{0}不存在，请检查！", expressModel.CustomerId));
                    }

                    // Stays empty, so the update's {0} placeholder adds no extra columns.
                    string updateKG = "";

                    // FCOMPANYID comes from the customer row, not from the request, and the modify
                    // time is set on the server with GETDATE().
                    sql = string.Format(@"update T_SAL_DELIVERYEXPRESS set FCUSTOMERID=@CustomerId,FCOMPANYID=@Company,FMODIFIERID=@ModifierId,FMODIFYDATE=GETDATE(){0}
                                                        where FID = @Id; ", updateKG);
                    int row = conn.Execute(sql, new
                    {
                        CustomerId = customerMode.Id,
                        Id = expressModel.Id,
                        Company = customerMode.Company,
                        ModifierId = userSession.UserId
                    }, transaction);

                    // The log entry is written only when the express row was actually updated; an
                    // unknown express Id still commits and returns true.
                    if (row > 0)
                    {
                        // The log text puts the customer Id in the customer-name slot and mentions
                        // the shelf only when ShelfNO is given.
                        string contents = string.Format("快递{0}关联客户，客户名称是{1}", expressModel.ExpressNO, expressModel.CustomerId);
                        if (!string.IsNullOrWhiteSpace(expressModel.ShelfNO))
                        {
                            contents += string.Format("并上架到{0}", expressModel.ShelfNO);
                        }

                        var lstOptLog = new List<OperationLogModel>();
                        lstOptLog.Add(new OperationLogModel
                        {
                            UserId = userSession.UserId,
                            BillId = expressModel.Id,
                            TableName = DBTableName.DeliveryExpress,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = OperationLogType.RelateCustomer,
                            Contents = contents,
                            JsonData = JsonConvert.SerializeObject(expressModel),
                            Remarks = ""
                        });
                        CommonDALHelper.WriteOperateLog(lstOptLog, conn, transaction);
                    }

                    transaction.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }

            return result;
        }

        /// <summary>
        /// 判断公司是否全部转大件
        /// </summary>
        /// <param name="LoginCompany"></param>
        /// <returns></returns>
        private static bool isAllSet2LargeParcel(string LoginCompany)
        {
            // Returns true only for three exact company names; any other value, including null,
            // gives false.
            if (LoginCompany == "乙公司" || LoginCompany == "甲公司" || LoginCompany == "丁公司")
                return true;
            else
                return false;
        }

        /// <summary>
        /// 自动保存数量为xx单位后是小数点后保留一位还是两位
        /// </summary>
        /// <param name="LoginCompany"></param>
        /// <returns></returns>
        private static int isAllSetReservedDigits(string LoginCompany)
        {
            // Returns 2 for one exact company name and 3 for every other value.
            if (LoginCompany == "癸公司")
            {
                return 2;
            }
            else
                return 3;
        }

        /// <summary>
        /// 由体积数量重新定义件数
        /// </summary>
        /// <param name="expressModel"></param>
        private static void renewExpressQtyFromVolume(ExpressModel expressModel)
        {
            // Raises the piece count (PCS) to the total of the volume lines' quantities when that
            // total is larger. It never lowers PCS.
            int oldPCS = 0;
            ExpressModel oldExpressModel = null;

            // With no PCS on the request, the stored record is read instead. A lookup failure is
            // swallowed, leaving the baseline at 0.
            if (!expressModel.PCS.HasValue)
            {
                try
                {
                    oldExpressModel = QueryExpressById(expressModel.Id);
                }
                catch (Exception) { }
                if (oldExpressModel != null && oldExpressModel.PCS.HasValue)
                {
                    oldPCS = oldExpressModel.PCS.Value;
                }
            }
            else
            {
                oldPCS = expressModel.PCS.Value;
            }

            var volumeQTY = 0.0;
            // Request volume lines take priority; lines with no QTY add nothing. For example,
            // quantities 2, 3 and null give 5.
            if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
            {
                for (var i = 0; i < expressModel.VolumeCollection.Count; i++)
                {
                    if (!expressModel.VolumeCollection[i].QTY.HasValue)
                    {
                        volumeQTY += 0;
                    }
                    else
                    {
                        volumeQTY += expressModel.VolumeCollection[i].QTY.Value;
                    }
                }
            }
            else
            {
                // This runs only when the stored record was not already loaded above. If it was,
                // the sum stays 0 and PCS is left unchanged.
                if (oldExpressModel == null)
                {
                    try
                    {
                        oldExpressModel = QueryExpressById(expressModel.Id);
                    }
                    catch (Exception) { }
                    if (oldExpressModel != null && oldExpressModel.VolumeCollection != null && oldExpressModel.VolumeCollection.Count > 0)
                    {
                        for (var i = 0; i < oldExpressModel.VolumeCollection.Count; i++)
                        {
                            if (!oldExpressModel.VolumeCollection[i].QTY.HasValue)
                            {
                                volumeQTY += 0;
                            }
                            else
                            {
                                volumeQTY += oldExpressModel.VolumeCollection[i].QTY.Value;
                            }
                        }
                    }
                }

            }
            // Convert.ToInt32 rounds to the nearest whole number with ties to even, so 4.5 becomes
            // 4 and 5.5 becomes 6. For example, PCS 4 with a total of 5 becomes 5.
            if (volumeQTY > oldPCS)
            {
                expressModel.PCS = Convert.ToInt32(volumeQTY);
            }
        }

        /// <summary>
        /// 查询同一快递转单的条数？
        /// </summary>
        /// <returns></returns>
        public static long QueryExpresssSplitTimes(long PrimaryId)
        {
            long result = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Counts express rows whose FPRIMARYID points at the given Id; the result is 0
                    // when none do.
                    var sql = string.Format(@"select Count(FId) from T_SAL_DELIVERYEXPRESS
                                                where FPRIMARYID=@PrimaryId ;");
                    result = conn.Query<long>(sql, new { PrimaryId = PrimaryId }, buffered: true).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
            return result;
        }

    }

}
