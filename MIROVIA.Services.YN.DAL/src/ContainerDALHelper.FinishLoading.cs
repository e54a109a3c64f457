/*
 * Builds commercial invoice Excel workbooks for a container batch and completes container loading.
 * Each print method reads waybill rows for the first container number in the request with Dapper.
 * It attaches every waybill's declared goods lines and passes the lists to ExcelHeper, with the
 * template path and an output path under the configured export folder, then returns the generated
 * file name. The _XC variant prints separately cleared waybills as headers with lines, plus the
 * other waybills as flat detail rows; _ZX prints only separately cleared waybills. FinishContainer
 * runs its container, waybill, track and log writes in one transaction that is committed at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using log4net;
using System.IO;
using Dapper;
using System.Data.SqlClient;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using System.Linq;
using Newtonsoft.Json;

// 集装箱相关数据库公共操作
namespace MIROVIA.Services.YN.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// Only InsideNOCollection[0] is printed; later entries in the collection are ignored. The
        /// method returns just the file name, not the full export path.
        /// </summary>
        public static string PrintCommercialInvoiceList_XC(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string FileName = "";
            try
            {
                if (insideNOCollectionModel == null || !(insideNOCollectionModel.InsideNOCollection.Count > 0)) throw new Exception("请至少选择一个柜子！");

                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    List<ContainerSendModel> pageData = new List<ContainerSendModel>();
                    // The export folder and the invoice template are both resolved under the
                    // configured root, joined with a backslash.
                    string Path = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string ExportPath = $@"{Path}\{ExportFilePath.ExportPath}";
                    string CommercialInvoiceListTemplatePath = $@"{Path}\{ExportFilePath.CommercialInvoiceListTemplate}";
                    // Prunes the export folder through FileHelper before the new workbook is
                    // written into it.
                    FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);

                    List<SendWaybillModel> TitleList = new List<SendWaybillModel>();
                    // Header query for waybills whose IsSeparateCustomsClearance is 1. Currency
                    // code and serial number are grouping columns, so a waybill whose declaration
                    // lines use two currencies yields two header rows. Rows are ordered by
                    // currency code.
                    var sqlStr = $@"select a.CustomerName,a.Marks as ShippingMarksNumber,a.Number,d.InsideNO,d.LoadingDate,f.FUEN as UEN,c.SerialNumber,a.QTY
                         ,(a.Consignees+'  '+ a.Tel+'  '+a.Address) as ShipAddress,f.FCOMPANYNAME as CompanyName,g.FNumber as CurrencyNumber ,a.Remarks
                        from V_SAL_WayBill a left join T_SAL_WAYBILL_D e on a.Id=e.FWAYBILLID left join T_SAL_WAYBILL_Q f on a.Id=f.FWAYBILLID 
                        left join T_BD_CURRENCY g on  e.Fcurrencyid=g.FId
                        left join V_SAL_ContrainerEntry c on a.Id =c.BillId left join V_SAL_Container d on c.ContainerId=d.Id 
                        where d.InsideNO=@InsideNO and  a.IsSeparateCustomsClearance=1  
                        group by a.CustomerName,a.Number,a.Marks,d.InsideNO,d.LoadingDate,f.FUEN ,a.Consignees,a.Tel,a.Address,c.SerialNumber,f.FCOMPANYNAME,g.FNumber,a.QTY,a.Remarks order by g.FNumber";
                    TitleList = connection.Query<SendWaybillModel>(sqlStr, new { InsideNO = insideNOCollectionModel.InsideNOCollection[0] }).ToList();
                    // Runs one query per header row, loading all declaration lines of that waybill
                    // by its number. Duplicate header rows for the same waybill each receive the
                    // same full list.
                    for (int i = 0; i < TitleList.Count; i++)
                    {
                        sqlStr = @"select FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount,FDECLAREENNAME as DeclareEnName,
                                    FOUTQTY as OutQTY from T_SAL_WAYBILL_D where FWAYBILLID in (select Id from V_SAL_WayBill where Number=@Id);";
                        List<WayBillDeclareModel> DeclareList = connection.Query<WayBillDeclareModel>(sqlStr, new { Id = TitleList[i].Number }).ToList();
                        TitleList[i].DeclareCollection = DeclareList;
                    }

                    List<SendWaybillModel> detailList = new List<SendWaybillModel>();   //真实商品

                    // Detail query for waybills whose flag is 0 or NULL. Grouping includes e.FId,
                    // so it returns one row per declaration line. Because the join is a left join,
                    // a waybill with no lines still yields one row whose declaration fields are
                    // null.
                    sqlStr = $@"select  a.CustomerName,a.Marks as ShippingMarksNumber,a.Number,e.FDeclareName as DeclareName,a.QTY,a.Remarks,
                                    e.FQTY as DeclareQTY,e.FPrice as Price,e.FAmount as Amount,d.InsideNO,d.LoadingDate,e.FDECLAREENNAME as DeclareEnName,
                                    e.FOUTQTY as OutQTY,f.FNumber  as CurrencyNumber from V_SAL_WayBill a
                                    left join V_SAL_ContrainerEntry c on a.Id =c.BillId left join V_SAL_Container d on c.ContainerId=d.Id 
                                    left join T_SAL_WAYBILL_D e on a.Id=e.FWAYBILLID left join T_BD_CURRENCY f on  e.Fcurrencyid=f.FId
                                    where d.InsideNO=@InsideNO and  isnull(a.IsSeparateCustomsClearance,0)=0   
                                    group by a.CustomerName,a.Number,e.FDeclareName,e.FQTY,e.FPrice,e.FAmount,a.Marks,d.InsideNO,d.LoadingDate,
                                        e.FDECLAREENNAME,e.FOUTQTY,a.QTY,a.Remarks,f.FNumber,e.FId order by f.FNumber";
                    detailList = connection.Query<SendWaybillModel>(sqlStr, new { InsideNO = insideNOCollectionModel.InsideNOCollection[0] }).ToList();

                    // Throws only when both groups are empty; either group alone is enough to
                    // print a workbook.
                    if (!(detailList.Count > 0) && !(TitleList.Count > 0)) throw new Exception(string.Format("请选择的柜子{0}未找到发票信息！", insideNOCollectionModel.InsideNOCollection[0]));

                    // The name carries no timestamp, so printing the same container again targets
                    // the same path.
                    FileName = $"{ExcelHeper.RemoveSpecialCharacter(insideNOCollectionModel.InsideNOCollection[0]) + "_发票"}.xlsx";
                    // The return value of the Excel call is not used; the method's result is only
                    // the file name.
                    var result = ExcelHeper.PrintCommercialInvoiceList_XC(userSession, CommercialInvoiceListTemplatePath, $@"{ExportPath}\{FileName}", TitleList, detailList);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return FileName;
        }


        /// <summary>
        /// Follows the same flow as _XC, but there is no detail query for waybills that are not
        /// separately cleared, and the file name is timestamped.
        /// </summary>
        public static string PrintCommercialInvoiceList_ZX(UserSession userSession, InsideNOCollectionModel insideNOCollectionModel)
        {
            string FileName = "";
            try
            {
                if (insideNOCollectionModel == null || !(insideNOCollectionModel.InsideNOCollection.Count > 0)) throw new Exception("请至少选择一个柜子！");
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    List<ContainerSendModel> pageData = new List<ContainerSendModel>();
                    string Path = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string ExportPath = $@"{Path}\{ExportFilePath.ExportPath}";
                    string CommercialInvoiceListTemplatePath = $@"{Path}\{ExportFilePath.CommercialInvoiceListTemplate}";
                    FileHelper.DeleteSpecialDirectoryData(ExportPath, 5);

                    List<SendWaybillModel> TitleList = new List<SendWaybillModel>();
                    // The filter on a non-empty FDeclareName keeps only waybills with at least one
                    // named declaration line. Currency is not grouped here, so each waybill gives
                    // one row per serial number.
                    var sqlStr = $@"select a.CustomerName,a.Marks as ShippingMarksNumber,a.Number,d.InsideNO,d.LoadingDate,f.FUEN as UEN,c.SerialNumber
                        ,f.FCOMPANYNAME as CompanyName
                        from V_SAL_WayBill a left join T_SAL_WAYBILL_D e on a.Id=e.FWAYBILLID left join T_SAL_WAYBILL_Q f on a.Id=f.FWAYBILLID 
                    left join (select sum(FAMOUNT) as Freight,FWAYBILLID from T_BD_EXPENSE a left join T_BD_SUPPORTINFO b on a.FFEETYPEID=b.FID where FPAYMENTMETHOD='到付' and b.FNAME='运费' group by FWAYBILLID) f1 on f1.FWAYBILLID=a.Id
                    left join (select sum(FAMOUNT) as Tax,FWAYBILLID from T_BD_EXPENSE a left join T_BD_SUPPORTINFO b on a.FFEETYPEID=b.FID where FPAYMENTMETHOD='到付' and b.FNAME='消费税' group by FWAYBILLID) f2 on f1.FWAYBILLID=a.Id
                    left join (select sum(FAMOUNT) as ExtrasAmount,FWAYBILLID from T_BD_EXPENSE a left join T_BD_SUPPORTINFO b on a.FFEETYPEID=b.FID where FPAYMENTMETHOD='到付' and b.FNAME not in ('运费','消费税')group by FWAYBILLID) f3 on f3.FWAYBILLID=a.Id 
                        left join V_SAL_ContrainerEntry c on a.Id =c.BillId left join V_SAL_Container d on c.ContainerId=d.Id 
                        where d.InsideNO=@InsideNO and  a.IsSeparateCustomsClearance=1  and isnull(FDeclareName,'')<>'' 
                        group by a.CustomerName,a.Number,a.Marks,d.InsideNO,d.LoadingDate,f.FUEN,c.SerialNumber,f.FCOMPANYNAME ";
                    TitleList = connection.Query<SendWaybillModel>(sqlStr, new { InsideNO = insideNOCollectionModel.InsideNOCollection[0] }).ToList();

                    for (int i = 0; i < TitleList.Count; i++)
                    {
                        // All declaration lines are loaded, including any with an empty declare
                        // name that the header filter ignored.
                        sqlStr = @"select FID as Id,FDECLARENAME as DeclareName,FQTY as QTY,FPRICE as Price,FAMOUNT as Amount,FDECLAREENNAME as DeclareEnName,
                                    FOUTQTY as OutQTY from T_SAL_WAYBILL_D where FWAYBILLID in (select Id from V_SAL_WayBill where Number=@Id);";
                        List<WayBillDeclareModel> DeclareList = connection.Query<WayBillDeclareModel>(sqlStr, new { Id = TitleList[i].Number }).ToList();
                        TitleList[i].DeclareCollection = DeclareList;
                    }

                    // With no detail list in this variant, an empty header list is an error.
                    if (!(TitleList.Count > 0)) throw new Exception(string.Format("请选择的柜子{0}未找到发票信息！", insideNOCollectionModel.InsideNOCollection[0]));
                    // The timestamp format is yyyyMMddHHmmss, precise to the second, so two prints
                    // of one container within the same second get the same name.
                    FileName = $"{ExcelHeper.RemoveSpecialCharacter(insideNOCollectionModel.InsideNOCollection[0]) + "_FP_"}{ string.Format("{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"))}";
                    var result = ExcelHeper.PrintCommercialInvoiceList_ZX(userSession, CommercialInvoiceListTemplatePath, $@"{ExportPath}\{FileName}", TitleList);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return FileName;
        }


        /// <summary>
        /// 完成装车
        /// </summary>
        /// <param name="ContainerId"></param>
        /// <param name="Token"></param>
        /// <returns></returns>
        public static bool FinishContainer(UserSession userSession, string ContainerId, string Token)
        {
            bool result = false;
            IDbTransaction tran = null;
            try
            {
                // A blank id is rejected here. A non-numeric id fails later, when it is converted
                // to long for the log, which happens before the commit.
                if (string.IsNullOrWhiteSpace(ContainerId)) throw new Exception("Id不允许为空！");
                List<ContainerModel> lstContModel = new List<ContainerModel>();
                // Container details are read outside the transaction. The first entry supplies
                // LoadingDate and InsideNO, so at least one row is expected.
                lstContModel = ContainerDALHelper.CheckContainerWaybill(ContainerId);
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The connection must be open before BeginTransaction can be called.
                    if (connection.State == ConnectionState.Closed) connection.Open();
                    tran = connection.BeginTransaction();

                    // The next statement sets the container to Finish and stamps the finishing
                    // user and time. It sets FQTY to the sum of quantities in T_SAL_CONTAINER_W
                    // for this container, or 0 when none exist. Its affected-row count, rslt,
                    // becomes the method's result.
                    var sqlStr = "";
                    //更新柜子状态
                    int rslt = connection.Execute(@"Update sc set sc.FSTATUS=@Status,sc.FQTY=isnull(scw.FQTY,0), sc.FFINISHOPERATOR=@UserID,sc.FFINISHDATE=getdate() from T_SAL_CONTAINER sc 
                                  left join (select FCONTAINERID, sum(isnull(w.FQTY,0)) FQTY from T_SAL_CONTAINER_W w group by FCONTAINERID) scw on scw.FCONTAINERID=sc.FID where FID=@Id",
                        new { Status = ContainerStatus.Finish, Id = ContainerId, UserID = userSession.UserId }, tran);
                    //更新运单状态
                    sqlStr = $@"Update t1 set  FMODIFIERID={userSession.UserId},FMODIFYDATE=getdate(),FDELIVERYDATE=getdate(),
                                    FSTATUS= '{WayBillStatus.OutWarehouse}'from T_SAL_WAYBILL t1
                                    where  FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId ) and t1.FSTATUS='{WayBillStatus.Instock}';
                                        ";
                    // Only waybills currently in the Instock status move to OutWarehouse, with the
                    // delivery date set to now. Waybills of this container in any other status
                    // stay unchanged.
                    connection.Execute(sqlStr, new { ContainerId = ContainerId }, tran);

                    logger.Info("更新运单成功");
                    //写入轨迹到装柜轨迹表
                    SupportInfoModel supportInfo = CommonCache.GetSupportInfoBySupportInfoNumber("YCY");
                    // The track id comes from the cached support info "YCY". If that entry is
                    // missing or its id is not positive, no track is written and the method still
                    // continues.
                    long FTrackId = 0;
                    if (supportInfo != null)
                    {
                        FTrackId = Convert.ToInt64(supportInfo.Id);
                    }
                    if (FTrackId > 0)
                    {
                        String strInSql = @"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                    values(@ContainerId,@TrackId,@UserID,getdate());";
                        // With no loading date, a track row stamped with the current time is
                        // inserted and nothing else changes. With a loading date, the row is
                        // stamped with that date, and the latest-track text on the container and
                        // its waybills is recomputed.
                        if (!string.IsNullOrWhiteSpace(lstContModel[0].LoadingDate))
                        {
                            strInSql = @"insert T_SAL_CONTAINER_T(FCONTAINERID,FTRACKID,FCREATERID,FCREATEDATE)
                                    values(@ContainerId,@TrackId,@UserID,@LoadingDate); ";

                            // The latest track is the T_SAL_CONTAINER_T row with the greatest
                            // FCREATEDATE for this container. It is rendered as the support info
                            // name, a comma, then the date in SQL Server style 120 (yyyy-mm-dd
                            // hh:mi:ss).
                            strInSql += @"update t1 set t1.FNEWTRACK = t2.track from T_SAL_CONTAINER t1
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null and a.FCONTAINERID=@ContainerId
                                    ) as t2 on t1.FID = t2.FCONTAINERID where t1.FID =@ContainerId;";

                            // The same latest-track text is copied to every waybill linked to the
                            // container, except waybills already in the SignFor status.
                            strInSql += $@"update t1 set t1.FWAYBILLNEWTRACK = t2.track from T_SAL_WAYBILL t1 
                                    inner join T_SAL_CONTAINER_W t3 on t1.FID=t3.FWAYBILLID
                                    inner join (
                                    select a.FCONTAINERID,c.FNAME + ',' + Convert(varchar(50), a.FCREATEDATE, 120) as track from T_SAL_CONTAINER_T a inner join
                                    (
                                    select FCONTAINERID,max(FCREATEDATE) as FCREATEDATE from T_SAL_CONTAINER_T group by FCONTAINERID
                                    )  as b on a.FCONTAINERID = b.FCONTAINERID and a.FCREATEDATE = b.FCREATEDATE
                                    inner join T_BD_SUPPORTINFO c on a.FTRACKID = c.FID
                                    where a.FCREATEDATE is not null
                                    ) as t2 on t3.FCONTAINERID = t2.FCONTAINERID where t3.FCONTAINERID =@ContainerId and t1.FSTATUS<>'{WayBillStatus.SignFor}';";
                        }
                        // All statements built above run in a single call, sharing one parameter
                        // object, inside the transaction.
                        connection.Execute(strInSql, new { ContainerId = ContainerId, TrackId = FTrackId, UserID = userSession.UserId, LoadingDate = lstContModel[0].LoadingDate }, tran);
                    }
                    logger.Info("更新柜子轨迹成功");

                    var containerId = System.Convert.ToInt64(ContainerId);
                    // The log goes through the same connection and transaction, so it is committed
                    // together with the status and track updates.
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = containerId,
                        TableName = DBTableName.Container,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "完成装车",
                        Contents = $"批次{lstContModel[0].InsideNO}完成装车",
                        JsonData = "",
                        Remarks = ""
                    }, connection, tran);

                    logger.Info("完成装车添加日志完成 参数" + Newtonsoft.Json.JsonConvert.SerializeObject(lstContModel));

                    tran.Commit();
                    // The result depends only on the container update count, captured before the
                    // later statements ran.
                    result = rslt > 0 ? true : false;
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
