/*
 * Queries the photos attached to a container, records abnormal-parcel actions against a waybill
 * (moving its status as it goes), and lists a waybill's abnormal records, all through Dapper over
 * SQL Server. WayBillAbnormal carries most of the logic. It validates input, maps the chosen
 * action to a target waybill status and checks the current status. It then inserts a T_BD_ABNORMAL
 * row built from the model, updates the waybill and its container link rows, recomputes container
 * quantities and writes an operation log. Each method creates and disposes its own connection, and
 * no state is shared between calls.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using log4net;
using Newtonsoft.Json;
using System.Data;
using Aspose.Cells;
using System.Web;
using Newtonsoft.Json.Linq;
using ICSharpCode.SharpZipLib.Zip;
using ThoughtWorks.QRCode.Codec;
using Quartz.Impl;
using Quartz;

namespace MIROVIA.Services.YN.DAL
{
    public partial class WayBillDALHelper
    {
        /// <summary>
        /// 查询柜子中的图片
        /// </summary>
        /// <param name="cabinetPhotoModel"></param>
        /// <returns></returns>
        public static List<CabinetPhotoModel> QueryCabinetPhoto(CabinetPhotoModel cabinetPhotoModel)
        {
            string sql = "";
            // Starting the filter with 1=1 lets every later clause be appended with a leading
            // "and".
            string whereStr = " 1=1 ";
            string[] annexTypes = null;
            if (string.IsNullOrWhiteSpace(cabinetPhotoModel.InsideNO))
            {
                throw new Exception("自编名称不允许为空！");
            }
            if (cabinetPhotoModel.ContainerId == null || cabinetPhotoModel.ContainerId <= 0)
            {
                throw new Exception("自编名称Id不允许为空！");
            }
            // Only a value containing a comma takes the list branch, where Dapper expands
            // @AnnexTypes for the IN clause. For example, "A,B" becomes FTYPE in
            // (@AnnexTypes1,@AnnexTypes2), while a single value such as "A" takes the equality
            // branch.
            if (!string.IsNullOrWhiteSpace(cabinetPhotoModel.AnnexTypeNumber)
                && cabinetPhotoModel.AnnexTypeNumber.Contains(","))
            {
                annexTypes = cabinetPhotoModel.AnnexTypeNumber.Split(',');
                whereStr += " and  FTYPE in @AnnexTypes";
            }
            else
            {
                // An empty type defaults to CONTAINER, and this default is written back into the
                // caller's model.
                if (string.IsNullOrWhiteSpace(cabinetPhotoModel.AnnexTypeNumber))
                    cabinetPhotoModel.AnnexTypeNumber = "CONTAINER";
                whereStr += " and FTYPE=@AnnexTypeNumber";
            }
            using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                if (conn.State == ConnectionState.Closed)
                    conn.Open();
                //判断自编名称是否正确性
                sql = string.Format(@"select FID as Id from T_SAL_CONTAINER where FID=@ContainerId  ;");
                // The container is only checked for existence by its id; InsideNO is used just for
                // the validation and error messages.
                var containers = CommonDALHelper.QueryData(sql, new
                {
                    ContainerId = cabinetPhotoModel.ContainerId
                }).ToList();
                if (containers == null || containers.Count <= 0)
                {
                    string messages = string.Format("自编名称为{0}的柜子不存在！", cabinetPhotoModel.InsideNO);
                    throw new Exception(messages);
                }
                // whereStr holds only fixed SQL fragments, and all values travel as parameters.
                // Files are limited to those attached to the T_SAL_CONTAINER row found above.
                sql = string.Format(@"select FTABLEDATAID as ContainerId,FFILEURL as ImageUri ,FTYPE AnnexTypeNumber
                                    from T_BD_FILE where {0} and FTABLEDATAID=@Id and FFORTABLE='T_SAL_CONTAINER';", whereStr);
                // Both AnnexTypes and AnnexTypeNumber are supplied, but the query text names only
                // the one chosen when whereStr was built.
                var list = conn.Query<CabinetPhotoModel>(sql, new
                {
                    Id = containers[0].Id,
                    AnnexTypes = annexTypes,
                    AnnexTypeNumber = cabinetPhotoModel.AnnexTypeNumber
                }).ToList();
                return list;
            }
        }

        /// <summary>
        /// 收货单异常件处理
        /// </summary>
        /// <param name="waybillAbnormal">收货单异常件处理模型</param>
        /// <param name="userSession">用户</param>
        /// <returns></returns>
        public static bool WayBillAbnormal(WaybillAbnormal waybillAbnormal, UserSession userSession)
        {
            // The result becomes true only when the abnormal record insert affects at least one
            // row.
            bool result = false;
            try
            {
                if (waybillAbnormal.WayBillId==null||waybillAbnormal.WayBillId < 1)
                {
                    throw new Exception(string.Format("请传入收货单的Id"));
                }
                if (string.IsNullOrWhiteSpace(waybillAbnormal.AbnormalCause))
                {
                    throw new Exception(string.Format("请传入异常的原因"));
                }
                // The creator and creation date always come from the session and the current time,
                // overriding any values the caller sent.
                waybillAbnormal.CreaterId = userSession.UserId;
                waybillAbnormal.CreateDate = DateTime.Now.ToString();
              // With no method given, the waybill is moved to Abnormal; a method string that
              // matches none of the three cases below also keeps this status.
              string wayBillStatusStr = WayBillStatus.Abnormal; //收货单要设置为的状态
                // The method is kept locally because the model's copy is cleared before the insert
                // is built, yet later steps still branch on it.
                string abnormalMethod = waybillAbnormal.AbnormalMethod;
                long containerId = 0;
                if (!string.IsNullOrWhiteSpace(waybillAbnormal.AbnormalMethod))
                {
                    // Mapping of method to target status: 取消异常 gives Arrived, 转批次 gives
                    // OutWarehouse and needs a target batch, and 取消装柜 gives Instock.
                    if (waybillAbnormal.AbnormalMethod == "取消异常")
                        wayBillStatusStr = WayBillStatus.Arrived;
                    else if (waybillAbnormal.AbnormalMethod == "转批次")
                    {
                        if (waybillAbnormal.ContainerId == null || waybillAbnormal.ContainerId <= 0)
                            throw new Exception(string.Format("请选择需要转的批次"));
                        // The target batch id is moved to a local and cleared on the model; the
                        // later link-row update and quantity recompute use the local copy.
                        containerId = Convert.ToInt64(waybillAbnormal.ContainerId);
                        waybillAbnormal.ContainerId = null;
                        wayBillStatusStr = WayBillStatus.OutWarehouse;
                    }
                    else if (waybillAbnormal.AbnormalMethod == "取消装柜")
                        wayBillStatusStr = WayBillStatus.Instock;
                    // Method and container id are nulled on the model before GetSearchFormate
                    // reads it on the next step.
                    waybillAbnormal.AbnormalMethod = null;
                }
                Model.SearchFormateModel searchForate = Library.CommonFunctionHelper.GetSearchFormate(waybillAbnormal);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection is never opened explicitly; Dapper opens and closes a closed
                    // connection around each call.
                    string sql = string.Format(@"select FStatus from T_SAL_WAYBILL where FID=@Id;");
                    string waybillStatus = conn.QueryFirstOrDefault<string>(sql, new
                    {
                        Id = waybillAbnormal.WayBillId
                    });
                    // Without a method, the waybill must be OutWarehouse, and with a method it
                    // must already be Abnormal. For example, an Abnormal waybill with 取消异常 passes
                    // and moves to Arrived. A missing waybill yields a null status and fails
                    // whichever check applies.
                    if (waybillStatus != WayBillStatus.OutWarehouse && string.IsNullOrWhiteSpace(abnormalMethod))
                    {
                        throw new Exception(string.Format("{0}的收货单才可以异常件处理", WayBillStatus.OutWarehouse));
                    }
                    if (waybillStatus != WayBillStatus.Abnormal && !string.IsNullOrWhiteSpace(abnormalMethod))
                    {
                        throw new Exception(string.Format("{0}的收货单才可以{1}处理", WayBillStatus.Abnormal, abnormalMethod));
                    }

                    sql = string.Format(@"insert T_BD_ABNORMAL {0}
                                                                values {1};",
                        searchForate.InsertField, searchForate.InsertValue);
                    // The insert parameters are bound from the model's own properties.
                    int flag = conn.Execute(sql, waybillAbnormal);
                    result = flag > 0;
                    if (result)
                    {
                        // The status update and any link-row statement are concatenated into one
                        // batch run by the single Execute below; containerId is formatted into the
                        // text as a long.
                        sql = string.Format(@"update T_SAL_WAYBILL set FStatus=@Status where FId=@Id ");
                        if (abnormalMethod == "取消装柜")
                        {
                            sql += string.Format("delete T_SAL_CONTAINER_W where FWAYBILLID=@Id");
                        }
                        else if (abnormalMethod == "转批次")
                        {
                            sql += string.Format("update T_SAL_CONTAINER_W set FCONTAINERID={0} where FWAYBILLID=@Id", containerId);
                        }
                        // Source containers are read before the batch runs, because 取消装柜 deletes
                        // the link rows and 转批次 overwrites their FCONTAINERID.
                        List<long> containerIds = new List<long>();
                        if (abnormalMethod == "取消装柜" || abnormalMethod == "转批次")
                        {
                            containerIds = conn.Query<long>("select FCONTAINERID from T_SAL_CONTAINER_W where FWAYBILLID=@Id", new
                            {
                                Id = waybillAbnormal.WayBillId
                            }).ToList();
                        }
                        conn.Execute(sql, new
                        {
                            Status = wayBillStatusStr,
                            Id = waybillAbnormal.WayBillId
                        });
                        // The target batch is added so both the source and target containers get
                        // their quantities recomputed.
                        if (containerId > 0)
                            containerIds.Add(containerId);
                        if (containerIds.Count > 0)
                        {
                            // The source and target containers' FQTY is recomputed, as the sum of FQTY
                            // over its T_SAL_CONTAINER_W rows. For example, lines of 3 and 5 give
                            // 8. A container with no lines gets 0 through the left join and
                            // isnull.
                            conn.Execute(@"Update sc set sc.FQTY=isnull(scw.FQTY,0) from T_SAL_CONTAINER sc 
                                  left join (select FCONTAINERID, sum(isnull(w.FQTY,0)) FQTY from T_SAL_CONTAINER_W w group by FCONTAINERID) scw on scw.FCONTAINERID=sc.FID where FID in @Ids", new
                            {
                                Ids = containerIds.Distinct().ToList()
                            });
                        }
                    }
                    // The log label falls back to 异常件 when no method was given.
                    string operateName = string.IsNullOrWhiteSpace(abnormalMethod) ? "异常件" : abnormalMethod;
                    // The operation log is written even when the insert affected no rows, and it
                    // reuses the same connection.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = waybillAbnormal.CreaterId,
                        BillId = waybillAbnormal.WayBillId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = operateName + "处理",
                        Contents = string.Format("收货单{0}{1}处理", waybillAbnormal.WayBillId, operateName),
                        JsonData = "",
                        Remarks = ""
                    }, conn, null);
                    logger.Info(operateName + "处理成功，参数：" + JsonConvert.SerializeObject(waybillAbnormal));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// 查询收货单异常件
        /// </summary>
        /// <param name="waybillAbnormal"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static List<WaybillAbnormal> QueryWaybillAbnormal(WaybillAbnormal waybillAbnormal, UserSession userSession)
        {
            List<WaybillAbnormal> waybillAbnormals = new List<WaybillAbnormal>();
           

            // This validation sits outside the try block, so a missing id fails before any
            // connection is created.
            if (waybillAbnormal.WayBillId == null || waybillAbnormal.WayBillId < 1)
            {
                throw new Exception(string.Format("请传入收货单的Id"));
            }
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Convert style 20 formats the date as yyyy-mm-dd hh:mi:ss. The left joins
                    // keep abnormal rows whose creator or waybill has no match, leaving those
                    // names null, and rows are returned newest first.
                    string sql = string.Format(@"select ba.FID Id, ba.FABNORMALCAUSE as AbnormalCause,ba.FWAYBILLID WayBillId,bsc.FNAME CreateName,Convert(nvarchar,ba.FCREATEDATE,20) CreateDate 
                                            ,sw.FNUMBER WaybillNumber
                                            from T_BD_ABNORMAL ba left join T_BD_STAFF bsc on ba.FCREATERID=bsc.FID
                                            left join T_SAL_WAYBILL sw on sw.FID=ba.FWAYBILLID
                                             where ba.FWAYBILLID=@Id order by ba.FCREATEDATE desc ;");
                    waybillAbnormals = conn.Query<WaybillAbnormal>(sql, new
                    {
                        Id = waybillAbnormal.WayBillId
                    }).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return waybillAbnormals;
        }
    }
}
