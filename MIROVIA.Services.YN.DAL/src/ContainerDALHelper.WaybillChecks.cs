/*
 * Two private checks run before a container, or batch, may be marked as loaded.
 * CheckContainerWaybill requires the container to be in the Containing status and to have a
 * stowage mode and a cargo mode set. It also requires linked waybills that are all scanned and
 * match both modes, with every waybill detail row given a nature classification.
 * CheckContainerWaybillVolume requires that the container is not finished and that no linked
 * waybill volume line is left partly loaded. Each check opens its own SqlConnection, throws an
 * Exception with a message at the first rule that fails, and otherwise returns the container rows
 * it read.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ContainerDALHelper
    {
        //查找柜子
        private static List<ContainerModel> CheckContainerWaybill(string ContainerId)
        {
            // Starts empty and is returned only when every check below passes.
            List<ContainerModel> Container = new List<ContainerModel>();
            try
            {

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Filtering on both the id and the Containing status means a container in any
                    // other status returns no rows, just as a missing one does.
                    Container = conn.Query<ContainerModel>(string.Format(@"select a.FId as Id,FINSIDENO AS InsideNO,FLOADINGDATE as  LoadingDate, FCARGOMODEID CargoModeId,  
                                                            FEXTERNALNO	ExternalNO,FTITLENO	TitleNO,FESTIMATEDARRIVALDATE EstimatedArrivalDate,	a.FREMARKS Remarks,	
                                                            FETDDATE ETDDate,FSTATUS Status,FENDPORTID EndPortId ,b.FNumber EndPortNumber,FCARGOSTOWAGEMODEID CargoStowageModeId
                                                                from T_SAL_CONTAINER a left join T_BD_SUPPORTINFO b on b.FId=a.FENDPORTID
                                                            where a.FID=@Id and FSTATUS=@Status"), new { Id = ContainerId, Status = ContainerStatus.Containing }).ToList();
                    // The checks after this one read only the first row, Container[0].
                    if (Container == null || Container.Count < 1)
                    {
                        throw new Exception("批次不存在或已完成装车");
                    }
                    // A null or non-positive id counts as unset. Stowage mode is checked before
                    // cargo mode, so a container missing both reports the stowage mode.
                    if (Container[0].CargoStowageModeId == null || Container[0].CargoStowageModeId <= 0)
                    {
                        throw new Exception(string.Format("批次{0}未选择配载渠道", Container[0].InsideNO));
                    }
                    if (Container[0].CargoModeId == null || Container[0].CargoModeId <= 0)
                    {
                        throw new Exception(string.Format("批次{0}未选择承运方式", Container[0].InsideNO));
                    }
                    // Both ids are converted to varchar in SQL so they can be compared as strings
                    // with the container's ids; a CargoModeId of 5 becomes "5" through ToString
                    // and matches a waybill value of "5".
                    var sql = string.Format(@"select a.FNUMBER as Number,FISSCAN IsScan,Convert(varchar, a.FSHIPPINGCHANNELID) ShippingChannelId
                                        ,Convert(varchar,FCARGOSTOWAGEMODEID) CargoStowageModeId from T_SAL_WAYBILL a left join  
                                                T_SAL_CONTAINER_W b on a.FID=b.FWAYBILLID where b.FCONTAINERID=@ContainerId ");
                    // This untyped Dapper query returns dynamic rows, so the string assignments in
                    // the loop read the columns by name at run time.
                    var Waybill = conn.Query(sql, new { ContainerId = ContainerId }).ToList();
                    if (Waybill == null || !(Waybill.Count > 0))
                    {
                        throw new Exception(string.Format("未关联收货单的批次不能完成装车！"));
                    }
                    if (Waybill != null && Waybill.Count > 0)
                    {
                        // The three lists are filled in one pass, so each error message names
                        // every offending waybill rather than only the first.
                        List<string> notScanList = new List<string>();
                        List<string> CargoModeError = new List<string>();
                        List<string> CargoStowageModeError = new List<string>();
                        for (int i = 0; i < Waybill.Count; i++)
                        {
                            string IsScan = Waybill[i].IsScan;
                            // A blank value or "0" counts as not scanned.
                            if (string.IsNullOrWhiteSpace(IsScan) || IsScan == "0")
                            {
                                notScanList.Add(Waybill[i].Number);
                            }
                            string ShippingChannelId = Waybill[i].ShippingChannelId;
                            if (string.IsNullOrWhiteSpace(ShippingChannelId) || ShippingChannelId != Container[0].CargoModeId.ToString())
                            {
                                CargoModeError.Add(Waybill[i].Number);
                            }
                            string CargoStowageModeId = Waybill[i].CargoStowageModeId;
                            if (string.IsNullOrWhiteSpace(CargoStowageModeId) || CargoStowageModeId != Container[0].CargoStowageModeId.ToString())
                            {
                                CargoStowageModeError.Add(Waybill[i].Number);
                            }
                        }

                        // When several lists are non-empty, only one is reported, in this order:
                        // unscanned, then stowage mismatch, then cargo mode mismatch.
                        if (notScanList != null && notScanList.Count > 0)
                        {
                            throw new Exception(string.Format("收货单{0}未扫描,不可完成装车", string.Join(",", notScanList.ToArray())));
                        }
                        if (CargoStowageModeError != null && CargoStowageModeError.Count > 0)
                        {
                            throw new Exception(string.Format("收货单{0}和批次的配置渠道不一致,不可完成装车", string.Join(",", CargoStowageModeError.ToArray())));
                        }
                        if (CargoModeError != null && CargoModeError.Count > 0)
                        {
                            throw new Exception(string.Format("收货单{0}和批次的承运方式不一致,不可完成装车", string.Join(",", CargoModeError.ToArray())));
                        }
                    }
                    // This finds waybill detail rows in this container whose nature id is null or
                    // 0. A waybill appears once for each such row, so its number can repeat in the
                    // message.
                    sql = string.Format(@"select c.FNUMBER as Number from T_SAL_WAYBILL_V a 
                                                left join  T_SAL_WAYBILL c on c.FID=a.FWAYBILLID
                                                left join T_SAL_CONTAINER_W b on a.FWAYBILLID=b.FWAYBILLID 
                                        where b.FCONTAINERID=@ContainerId and isnull(a.FIDNGOODSNATUREID,0)=0");
                    var IsScanNot = conn.Query<string>(sql, new { ContainerId = ContainerId }).ToList();
                    if (IsScanNot != null && IsScanNot.Count > 0)
                    {
                        throw new Exception(string.Format("收货单{0}有未选印尼分类的明细,不可完成装车", string.Join(",", IsScanNot.ToArray())));
                    }
                }
                // Reached only after every check has passed.
                return Container;
            }
            catch (Exception ex)
            {

                // Query failures and validation failures both reach the caller from here.
                throw ex;
            }


        }
        //查找柜子
        private static List<ContainerModel> CheckContainerWaybillVolume(string ContainerId)
        {
            // Returned only if both checks below pass.
            List<ContainerModel> Container = new List<ContainerModel>();
            try
            {

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {

                    // Unlike the first check, this one excludes only the Finish status and does
                    // not select the mode ids.
                    Container = conn.Query<ContainerModel>(string.Format(@"select a.FId as Id,FINSIDENO AS InsideNO,FLOADINGDATE as  LoadingDate,  
                                                            FEXTERNALNO	ExternalNO,FTITLENO	TitleNO,FESTIMATEDARRIVALDATE EstimatedArrivalDate,	a.FREMARKS Remarks,	
                                                            FEXPECTEDDELIVERYDATE ExpectedDeliveryDate,FSTATUS Status,FENDPORTID EndPortId ,b.FNumber EndPortNumber
                                                                from T_SAL_CONTAINER a left join T_BD_SUPPORTINFO b on b.FId=a.FENDPORTID
                                                            where a.FID=@Id and FSTATUS<>@Status"), new { Id = ContainerId, Status = ContainerStatus.Finish }).ToList();
                    if (Container == null || Container.Count < 1)
                    {
                        throw new Exception("柜子不存在或已完成装柜");
                    }
                    // Subquery b totals the quantity and volume loaded for each waybill and volume
                    // line across all container rows, because it is not filtered by container. The
                    // WHERE clause keeps lines where exactly one of quantity or volume remains.
                    // For example, a line with qty 10 and volume 2.0 that has qty 10 and volume
                    // 1.5 loaded leaves qty 0 and volume 0.5, so it is flagged. Lines with both
                    // amounts remaining, or both used up, pass. The reported sQTY and sVolume are
                    // taken from the waybill header totals.
                    var sql = string.Format(@"select a.FNUMBER as Number,a.FQTY-b.QTY as sQTY, a.FVOLUME-b.Volume as sVolume from T_SAL_WAYBILL a
                                                     left join T_SAL_WAYBILL_V v on v.FWAYBILLId=a.FID left join  
                                                (select FWAYBILLID,FVOLUMEID, sum(FQTY) as QTY ,sum(FVOLUME) as Volume from T_SAL_CONTAINER_W group by FWAYBILLID,FVOLUMEID) b 
                                                    on a.FID = b.FWAYBILLID and b.FVOLUMEID=v.FID
                                                    where (((v.FQTY - b.QTY) > 0 and(v.FVOLUME - b.Volume) <= 0) or ((v.FQTY - b.QTY) <= 0 and(v.FVOLUME - b.Volume) > 0))
                                                    and  a.FID in (select FWAYBILLID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId) 
                                                    and v.FID in (select FVOLUMEID from T_SAL_CONTAINER_W where FCONTAINERID=@ContainerId)");
                    var Waybill = conn.Query(sql, new { ContainerId = ContainerId }).ToList();
                    // Only the first offending row goes into the message.
                    if (Waybill.Count > 0)
                    {
                        throw new Exception(string.Format("不能完成装柜！运单{0}装完柜后，件数还剩{1}件，体积还剩{2}m³", Waybill[0].Number, Waybill[0].sQTY, Waybill[0].sVolume));
                    }
                }
                return Container;
            }
            catch (Exception ex)
            {
                // Any failure is passed back to the caller here.
                throw ex;
            }


        }

    }
}
