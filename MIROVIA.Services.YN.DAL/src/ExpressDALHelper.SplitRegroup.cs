/*
 * Handles parcel operations on the delivery-express tables: splitting a child parcel off a stored
 * parcel, moving delayed parcels to a later open group, recording parcel dimensions, and reading a
 * parcel with its dimension and product rows. The writing methods open one SqlConnection, start a
 * transaction at once and run their checks inside it, so a failed check throws before commit and
 * nothing is saved. Recording dimensions passes its connection and transaction to
 * UpdateEVolumeToWVoluem, so the large-parcel flag and the waybill dimension copies commit with
 * the new dimension row. Image-count and volume statistics are updated only after the commit.
 */
using Dapper;
using Newtonsoft.Json;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;
using Aspose.Cells;
using System.Data;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {
        /// <summary>
        /// 快递拆分
        /// </summary>
        /// <param name="expressSplitModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool ExpressSplitting(ExpressSplitModel expressSplitModel,UserSession userSession)
        {
            // Stays false unless the insert returns a new identity greater than zero; an exception
            // ends the method before it is returned.
            var resultBoolean = false;
            if (string.IsNullOrWhiteSpace(expressSplitModel.ExpressNO))
            {
                throw new Exception("快递单号接收失败！");
            }

            System.Data.IDbTransaction dbTransaction = null;
            try
            {
                using (var oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == System.Data.ConnectionState.Closed) oDapper.Open();
                    // Every read and write below uses this transaction, so the checks and the
                    // inserts commit together.
                    dbTransaction = oDapper.BeginTransaction();

                    var sql = "";

                    sql = string.Format(@"select * from V_SAL_DELIVERYEXPRESS where Id=@Id; ");
                    // PrimaryId names the parcel being split; its row comes from the view and is
                    // expected to exist, because the status check below reads it.
                    var expressMod = oDapper.QueryFirstOrDefault<ExpressModel>(sql,new { Id = expressSplitModel.PrimaryId }, dbTransaction);

                    sql = string.Format(@"select FID from T_SAL_DELIVERYEXPRESS where FEXpressNO=@ExpressNO");
                    // Splitting needs a stored parcel: an empty status or the waiting-for-stock
                    // status stops the split.
                    if (string.IsNullOrWhiteSpace(expressMod.Status) || expressMod.Status == ExpressStatus.Waitstock)
                    {
                        logger.Error("拆分快递包裹失败，参数：" + JsonConvert.SerializeObject(expressSplitModel) + "操作人：" + JsonConvert.SerializeObject(userSession) + "拆分快递的信息：" + JsonConvert.SerializeObject(expressMod));
                        throw new Exception("待入库包裹不可以拆分");
                    }

                    // The parent's own PrimaryId is set only on rows made by an earlier split, so
                    // a positive value marks a child, and children cannot be split again.
                    if (expressMod.PrimaryId > 0)
                    {
                        logger.Error("拆分快递包裹失败，参数：" + JsonConvert.SerializeObject(expressSplitModel) + "操作人：" + JsonConvert.SerializeObject(userSession) + "拆分快递的信息：" + JsonConvert.SerializeObject(expressMod));
                        throw new Exception("快递拆分的子单不可再拆分，请拆分原始快递");
                    }

                    // The query returns the FID of a parcel already holding the new number, or 0
                    // when none has it, so any non-zero value means the number is taken.
                    var count = oDapper.QueryFirstOrDefault<long>(sql, new { ExpressNO = expressSplitModel.ExpressNO }, dbTransaction);
                    if (count > 0)
                    {
                        logger.Error("拆分快递包裹失败，参数：" + JsonConvert.SerializeObject(expressSplitModel) + "操作人：" + JsonConvert.SerializeObject(userSession));
                        throw new Exception("快递单号已使用，请重新生成快递单号");
                    }

                    // Copies the parent row, replacing the number, status, remarks, creator and
                    // modifier with the current time, group and parent link, and clearing
                    // FISORDER; SCOPE_IDENTITY returns the new row's id.
                    sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS (FCUSTOMERID,FSHIPPINGMARKSID,FEXPRESSNO,FSHELFNO,FSTATUS,FIMAGEURI,FGOODSNATUREID,FGOODSNAME,FSTOCKID,FREMARKS,FRELMARKUSERID,FRELMARKDATE,
                                            FPACKINGUSERID,FPACKINGDATE,FSTUFFUSERID,FSTUFFDATE,FCREATERID,FCREATEDATE,FMODIFIERID,FMODIFYDATE,FEXPRESSTYPE,FPAIDAMOUNT,FSTORAGEDATE,FPUTAWAYDATE,FDELIVERYDATE,
                                            FBATCHNUMBER,FREJECTSTATUS,FREJECTDATE,FISFORECAST,FPRINTCOUNT,FEXPRESSCOMPANY,FISOPEN,FMARKS,FPCS,FGROUPNAME,FISORDER,FCOMPANYID,FGOODSVALUE,FGROUPID,FPRIMARYID)

                                            select FCUSTOMERID,FSHIPPINGMARKSID,@EXPRESSNO,FSHELFNO,@STATUS,FIMAGEURI,FGOODSNATUREID,FGOODSNAME,FSTOCKID,@Remarks,FRELMARKUSERID,FRELMARKDATE,
                                            FPACKINGUSERID,FPACKINGDATE,FSTUFFUSERID,FSTUFFDATE,@CREATERID,getdate(),@CREATERID,getdate(),FEXPRESSTYPE,FPAIDAMOUNT,FSTORAGEDATE,FPUTAWAYDATE,FDELIVERYDATE,
                                            FBATCHNUMBER,FREJECTSTATUS,FREJECTDATE,FISFORECAST,FPRINTCOUNT,FEXPRESSCOMPANY,FISOPEN,FMARKS,FPCS,FGROUPNAME,'',FCOMPANYID,FGOODSVALUE,@GROUPID,@PRIMARYID
                                            from  T_SAL_DELIVERYEXPRESS where FID=@Id;SELECT SCOPE_IDENTITY();");

                    // Id and PrimaryId are both the parent id: one selects the source row, the
                    // other is written as the child's parent link. The new parcel starts in stock.
                    var result = oDapper.QueryFirstOrDefault<int>(sql, new { ExpressNO = expressSplitModel.ExpressNO, STATUS = ExpressStatus.Instock, Remarks = expressSplitModel.Remarks, CREATERID = userSession.UserId,GroupId= expressSplitModel.GroupId,PrimaryId= expressSplitModel.PrimaryId, Id = expressSplitModel.PrimaryId }, dbTransaction);
                    resultBoolean = result > 0 ? true : false;
                    if (!string.IsNullOrWhiteSpace(expressSplitModel.ImageUri))
                    {
                        // Image paths arrive as one string joined by @@#; with
                        // StringSplitOptions.None, "a.jpg@@#b.jpg" gives two rows and an empty
                        // segment still gives a row.
                        var imageUri = expressSplitModel.ImageUri.Split(new string[] { "@@#" }, StringSplitOptions.None).ToList();
                        var parm = new List<object>();
                        for (var i = 0; i < imageUri.Count; i++)
                        {
                            var d = imageUri[i];
                            // Each image row is tied to the new child id, not to the parent.
                            var item = new { ExpressNO = expressSplitModel.ExpressNO, ExpressId = result, ImageUri = d.Trim() };
                            parm.Add(item);
                        }

                        sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS_I(FEXPRESSID,FEXPRESSNO,FIMAGEURI) values(@ExpressId,@ExpressNO,@ImageUri);");
                        // Given a list of parameter objects, Dapper runs the insert once per
                        // element.
                        var count1 = oDapper.Execute(sql, parm, dbTransaction);
                    }
                    // The image-count update runs after the commit, outside the transaction, so it
                    // sees the committed image rows.
                    dbTransaction.Commit();

                    //图片数量统计
                    UpdateExpressImageCountStatistics(result);

                    //操作记录不写日志，调用入库时候会写入库的，所以在这不需要写
                    logger.Info("拆分快递包裹成功，参数：" + JsonConvert.SerializeObject(expressSplitModel) + "操作人：" + JsonConvert.SerializeObject(userSession));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the validation throws above, is logged with the request
                // and the user, then the same exception object is rethrown.
                logger.Error("拆分快递包裹失败，参数：" + JsonConvert.SerializeObject(expressSplitModel) + "操作人：" + JsonConvert.SerializeObject(userSession)+ "错误信息：" + JsonConvert.SerializeObject(ex));
                throw ex;
            }

            return resultBoolean;
        }


        /// <summary>
        /// 批量转团
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="expressIdModel"></param>
        /// <returns></returns>
        public static bool BatchTurnGroup(UserSession userSession, ExpressIdModel expressIdModel)
        {
            var result = false;
            System.Data.IDbTransaction dbTransaction = null;
            try
            {
                // A null model, a null id list or an empty list is refused before any connection
                // is opened.
                if (expressIdModel == null || expressIdModel.ExpressIds == null || expressIdModel.ExpressIds.Count == 0)
                {
                    throw new Exception(string.Format("传入的参数不对，请传入需转团的快递Id "));
                }

                using (var oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == System.Data.ConnectionState.Closed) oDapper.Open();
                    // The lookup, the checks, the group update and the operation logs all share
                    // this transaction.
                    dbTransaction = oDapper.BeginTransaction();

                    string sql = "";

                    // The left joins keep parcels with no current group or no later open group, so
                    // the checks below can name them. Candidate groups share the parcel's channel
                    // and customer, are still open, and end after its current group. The candidate
                    // with the earliest end date is taken, the lowest id among ties.
                    sql = string.Format(@"select  FISDELAY IsDelay,FGROUPId as GroupId,FEXPRESSNO AS ExpressNO,(select top 1 g.FId from T_SAL_GROUP g where g.FSHIPPINGCHANNELID=t3.FID and g.FCUstomerId=t2.FCUSTOMERID and g.FSTATUS='未截团' and g.FENDDATE>t2.FENDDATE order by g.FENDDATE, g.FId) as NGroupId,t1.FId as ExpressId from T_SAL_DELIVERYEXPRESS t1 
                                        left join T_SAL_GROUP t2 on t2.FID=t1.FGROUPID 
                                        left join T_BD_SHIPPINGCHANNELENTRY t3 on t3.FID=t2.FSHIPPINGCHANNELID
                                        where t1.FID in @Ids;");

                    // The final true asks Dapper to buffer the rows into memory; one row comes
                    // back per parcel id found.
                    var lstdata = oDapper.Query<ExpressTurnGroupModel>(sql, new { Ids = expressIdModel.ExpressIds }, dbTransaction, true).ToList();

                    if (lstdata == null || !(lstdata.Count > 0)) {
                        throw new Exception("未找到所传入的快递信息");
                    }

                    //验证开始
                    var expressNOs = lstdata.Where(i => i.IsDelay != "1").ToList();
                    // The checks run in order and each names all failing parcel numbers at once:
                    // first parcels not flagged delayed, where IsDelay must equal the string "1",
                    // then parcels with no group, then parcels with no later open group.
                    if (expressNOs != null && expressNOs.Count > 0) {
                        var notDelayNOs = expressNOs.Select(d => d.ExpressNO).ToList();

                        throw new Exception(string.Format("快递{0}不是延迟快递，不可做转团操作", string.Join(",", notDelayNOs.ToArray())));
                    }

                    // A null or non-positive group id comes from the left join when the parcel is
                    // in no group.
                    var lstGroupIdIsnull = lstdata.Where(i => i.GroupId == null || i.GroupId <= 0).ToList();
                    if (lstGroupIdIsnull != null && lstGroupIdIsnull.Count > 0)
                    {
                        var noGroupNOs = lstGroupIdIsnull.Select(d => d.ExpressNO).ToList();

                        throw new Exception(string.Format("快递{0}未加入过拼团，不可做转团操作", string.Join(",", noGroupNOs.ToArray())));
                    }

                    // A null NGroupId means the subquery found no open group of the same channel
                    // and customer ending later.
                    var lstNGroupIdIsnull = lstdata.Where(i => i.NGroupId == null || i.NGroupId <= 0).ToList();
                    if (lstNGroupIdIsnull != null && lstNGroupIdIsnull.Count > 0)
                    {
                        var noNewGroupNOs = lstNGroupIdIsnull.Select(d => d.ExpressNO).ToList();

                        throw new Exception(string.Format("快递{0}未找可转拼团，不可做转团操作", string.Join(",", noNewGroupNOs.ToArray())));
                    }

                    // Dapper runs this once per row of lstdata, binding each row's NGroupId and
                    // ExpressId, and clears the delay flag as the parcel moves.
                    sql = string.Format(@"update T_SAL_DELIVERYEXPRESS set FISDELAY=0,FGroupID=@NGroupId where FId=@ExpressId ");
                    var count = oDapper.Execute(sql, lstdata, dbTransaction);
                    var expressNO = lstdata.Select(d => d.ExpressNO).ToList();
                    foreach (var item in lstdata)
                    {
                        // Each log entry is written on the same connection and transaction, so the
                        // logs are saved only if the group update commits.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel { UserId = userSession.UserId, BillId = item.ExpressId, TableName = DBTableName.DeliveryExpress, OperateDate = DateTime.Now.ToString(), OperateType = OperationLogType.DelExpress, Contents = string.Format(@"更新到货快递{0}的所属拼团", item.ExpressNO), JsonData = JsonConvert.SerializeObject(item) }, oDapper, dbTransaction);
                    }
                    logger.Info(string.Format("更新快递{0}的所属拼团,所传参数：{1}", string.Join(",", expressNO.ToArray()), JsonConvert.SerializeObject(expressIdModel)));

                    // Commit happens only after all parcels pass; one bad id stops the whole
                    // batch.
                    dbTransaction.Commit();

                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Stores one dimension row for a stored parcel, computes its volume, re-evaluates the
        /// large-parcel flag in the same transaction, then refreshes the parcel's volume
        /// statistics.
        /// </summary>
        public static bool AddExpressVolume(ExpressVModel expressVModel,UserSession userSession)
        {
            var result = false;
            System.Data.IDbTransaction dbTransaction = null;
            ExpressModel expressModel= null;
            try
            {
                if (expressVModel == null)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                if (string.IsNullOrWhiteSpace(expressVModel.ExpressNO))
                {
                    throw new Exception(string.Format("快递单号不可为空 "));
                }

                // The parcel is found by number through QueryExpress; the first match is used and
                // none means it has not been stored yet.
                expressModel = QueryExpress(new ExpressModel() { ExpressNO = expressVModel.ExpressNO }, null).FirstOrDefault();
                if (expressModel == null)
                {
                    throw new Exception(string.Format("快递单号{0}未入库，请入库后再录体积 ", expressVModel.ExpressNO));
                }

                expressVModel.ExpressNO = null;

                // Parcels already ordered get no new dimensions, but only for three login-company
                // values; other companies pass this check.
                if (!string.IsNullOrWhiteSpace(expressModel.IsOrder)&& expressModel.IsOrder == "已下单" &&(userSession.LoginCompany== "KEC" || userSession.LoginCompany == "天齐" || userSession.LoginCompany == "润峯"))
                {
                    throw new Exception(string.Format("已下单快递不可添加体积",expressVModel.ExpressNO));
                }
                // The dimension row is keyed by the parcel id found above, not by the number.
                expressVModel.ExpressId = expressModel.Id;

                if (expressVModel.ExpressId == null || expressVModel.ExpressId <= 0) {
                    throw new Exception(string.Format("快递单号不可为空 "));
                }

                // Length, Width and Height must all be set; Value on an empty nullable throws
                // InvalidOperationException.
                decimal l = expressVModel.Length.Value, w = expressVModel.Width.Value, h = expressVModel.Height.Value;

                // A missing, zero or negative quantity counts as one piece.
                if (expressVModel.QTY == null || expressVModel.QTY <= 0) {
                    expressVModel.QTY = 1;
                }

                // Each side is divided by 100 before multiplying; for example 50, 40 and 30 with
                // QTY 2 give 0.5 × 0.4 × 0.3 × 2 = 0.12.
                expressVModel.Volume = (l / 100) * (w / 100) * (h / 100) * expressVModel.QTY;

                // The insert column and value lists come from
                // CommonFunctionHelper.GetSearchFormate for this model and are spliced into the
                // SQL, while the values bind as parameters from the same model.
                var searchModel = CommonFunctionHelper.GetSearchFormate(expressVModel);
                using (var oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == System.Data.ConnectionState.Closed) oDapper.Open();
                    dbTransaction = oDapper.BeginTransaction();

                    string sql = "";

                    sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS_V {0}
                                                                values {1};", searchModel.InsertField, searchModel.InsertValue);
                    var d = oDapper.Execute(sql, expressVModel, dbTransaction);

                    // The large-parcel check runs only when the dimension row was inserted, and
                    // only for this parcel id.
                    if (d > 0) {
                        List<string> ExpressIds = new List<string>();
                        ExpressIds.Add(expressVModel.ExpressId.ToString());

                        UpdateEVolumeToWVoluem(ExpressIds, oDapper, dbTransaction, userSession);
                    }

                    // The LIKE pattern matches push content holding a JSON field expressno equal
                    // to the parameter, with null read as empty, among pushes of the 入库 type.
                    sql = string.Format(@"select ISPUSH from T_BD_PUSH where  FCONTENT like '%""expressno"":""' + isnull(@ExpressNO,'') + '""%' and FPUSHTYPE='入库'");

                    var FSIZENOPULLIN = oDapper.QueryFirstOrDefault<string>(sql, new { ExpressNO = expressVModel.ExpressNO }, dbTransaction);

                    // No push flag found is read as 未推送.
                    if (string.IsNullOrWhiteSpace(FSIZENOPULLIN)) {
                        FSIZENOPULLIN = "未推送";
                    }

                    dbTransaction.Commit();

                    // The volume statistics are refreshed after the commit, outside the
                    // transaction.
                    ExpressDALHelper.UpdateExpressVolumeStatistics(Convert.ToInt64(expressVModel.ExpressId));

                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// 更新体积是大件货 
        /// </summary>
        /// <param name="ExpressIds"></param>
        /// <param name="oDapper"></param>
        /// <param name="oDbTransaction"></param>
        /// <param name="userSession"></param>
        public static void UpdateEVolumeToWVoluem(List<string> ExpressIds, SqlConnection oDapper, System.Data.IDbTransaction oDbTransaction, UserSession userSession)
        {

            string sql = "";

            //大件货，有些公司，大件货数据设置全赋值，有些公司是否考虑体积。
            if (isAllSet2LargeParcel(userSession.LoginCompany))
            {
                // In this branch every listed parcel becomes a large parcel whatever its
                // dimensions.
                sql = string.Format(@"update T_SAL_DELIVERYEXPRESS set FEXPRESSTYPE = '大件货' where FId in @Ids");
            }
            else
            {
                // A parcel becomes large when at least one of its dimension rows has two sides
                // over 30 and the third over 20, for example length 35, width 25 and height 40
                // matches the third pattern. Parcels that do not match keep their current type.
                sql = string.Format(@"update T_SAL_DELIVERYEXPRESS set FEXPRESSTYPE='大件货' where FId in @Ids 
                        and FId in (select FExpressId from T_SAL_DELIVERYEXPRESS_V where FExpressId in @Ids
                        and((FLENGTH > 30 and FWIDTH > 30 and FHEIGHT > 20)or(FLENGTH > 20 and FWIDTH > 30 and FHEIGHT > 30)or(FLENGTH > 30 and FWIDTH > 20 and FHEIGHT > 30)) group by FExpressId )");
            }

            // The ids are strings; Dapper expands the list into the IN clause.
            var sql1 = oDapper.Execute(sql, new { Ids = ExpressIds }, oDbTransaction);

            // Copies the dimension rows of large parcels already linked to a waybill onto that
            // waybill, replacing earlier copies. Parcels without a waybill link get nothing. The waybill number is written
            // as a single space.
            sql = string.Format(@"delete t4 from T_SAL_WAYBILL_V t4
                                        inner join T_SAL_WAYBILL_E t3 on t4.FWAYBILLID=t3.FWAYBILLID
                                        inner join T_SAL_DELIVERYEXPRESS t1 on t1.FID=t3.FEXPRESSID and t4.FEXPRESSNUMBER=t1.FEXPRESSNO
                                        where t1.FID in @Ids and t1.FEXPRESSTYPE='大件货';
                                        insert T_SAL_WAYBILL_V(FWAYBILLID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME,FEXPRESSNUMBER,FWAYBILLNUMBER)
                                        select t3.FWAYBILLID as FWAYBILLID, t2.FLENGTH as Length,t2.FWIDTH as Width,t2.FHEIGHT as Height
                                                ,t2.FVOLUME as Volume,t2.FWeight as Weight,t2.FQTY as QTY,t2.FISFULLVOLUME as IsFullVolume 
                                                ,FExpressNo as ExpressNumber,' ' as WayBillNumber
                                                from T_SAL_DELIVERYEXPRESS t1 
                                                inner join T_SAL_WAYBILL_E t3 on t1.FID=t3.FEXPRESSID 
                                                inner join T_SAL_DELIVERYEXPRESS_V t2 on t1.FID=t2.FEXPRESSID  
                                                where t1.FID in @Ids and t1.FEXPRESSTYPE='大件货' and isnull(t3.FEXPRESSID,0)>0");

            // Runs after the type update, so only parcels now marked large have their dimension
            // rows copied to the waybill.
            var sql2 = oDapper.Execute(sql, new { Ids=ExpressIds }, oDbTransaction);
        }

        /// <summary>
        /// 根据单号查快递信息
        /// </summary>
        /// <param name="ExpressNO"></param>
        /// <returns></returns>
        public static ExpressModel QueryExpressByExpressNO(string ExpressNO)
        {
            var result = new ExpressModel();
            try
            {
                if (string.IsNullOrWhiteSpace(ExpressNO))
                {
                    throw new Exception(string.Format("传入参数不对，快递单号必传！"));
                }

                // QueryExpress does the lookup; only the first match is used, and none leads to
                // the exception below.
                result = QueryExpress(new ExpressModel() { ExpressNO = ExpressNO }, null).FirstOrDefault();
                if (result != null)
                {
                    // This connection opens no transaction; the two reads see whatever is
                    // committed at the time.
                    using (var oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                    {
                        string sql = string.Format(@"select FID as Id,FEXPRESSID as ExpressId,FLENGTH as Length,FWIDTH as Width,FHEIGHT as Height
																,FVOLUME as Volume,FWEIGHT as Weight,FQTY as QTY,FISFULLVOLUME as IsFullVolume 
																from T_SAL_DELIVERYEXPRESS_V
																where FEXPRESSID=@ExpressId ;");

                        result.VolumeCollection = new List<ExpressVModel>();

                        // Every dimension row of the parcel is loaded, mapped by the column
                        // aliases onto ExpressVModel.
                        result.VolumeCollection = oDapper.Query<ExpressVModel>(sql, new { ExpressId = (long?)result.Id }).ToList();

                        sql = string.Format(@"select FEXPRESSID AS ExpressId,FProductName ProductName,FUNITPRICE UnitPrice ,FQTY QTY  FROM T_SAL_DELIVERYEXPRESS_P where FEXPRESSID=@ExpressId ;");

                        result.ProductCollection = new List<ExpressPModel>();

                        // The product lines are loaded the same way, by parcel id.
                        result.ProductCollection = oDapper.Query<ExpressPModel>(sql, new { ExpressId=(long?)result.Id }).ToList();
                    }
                }
                else
                {
                    // An unknown number ends in this exception instead of returning an empty
                    // model.
                    throw new Exception(string.Format("快递单号{0}未入库！", ExpressNO));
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
