/*
 * Builds and runs filtered container searches against T_SAL_CONTAINER through Dapper. Both methods
 * take a ContainerModel as the filter. They first pull out the fields that need custom SQL (status
 * groups, track text, marks, and in the second method the cargo mode number) and clear them on the
 * model. CommonFunctionHelper.GetSearchFormate then turns the remaining fields into conditions.
 * Clauses for keywords, a loading date range, the session's stocks and companies, and
 * CommonFunctionDALHelper.GetDefaultProcessStatus are appended in that order to one condition
 * string, which is formatted into the SELECT. The same model is then passed as the Dapper
 * parameter object, so it is changed in place and callers see the changed values afterwards.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// Returns full container rows with the names of related staff, ports, channels, companies
        /// and warehouses, plus track dates and day spans, or an empty list when nothing matches.
        /// The passed model is both the filter and the parameter object, and this call may change
        /// its Status, NewTrack, Marks and Keywords. Reusing the same instance for a second call
        /// therefore does not repeat the first search.
        /// </summary>
        public static List<ContainerModel> QueryContainer(ContainerModel containerModel, UserSession userSession = null)
        {
            List<ContainerModel> resultModel = new List<ContainerModel>();

            try
            {
                // Holds a comma-separated list of statuses that replaces an equality test on
                // Status for the two grouped status values below.
                string commonProcessStatus = "";
                // For this value the list ' ,装车中,未完成' is used, and the IN clause built further
                // down turns it into (' ','装车中','未完成'), so its first entry is a single space.
                // Status is set to null so GetSearchFormate no longer receives it.
                if (containerModel.Status == "预装柜")
                {
                    commonProcessStatus = " ,装车中,未完成";
                    containerModel.Status = null;
                }
                else if (containerModel.Status == "卸车中")
                {
                    // Joins the three ContainerStatus values with commas; with values A, B and C
                    // this becomes A,B,C and later ('A','B','C'). The list is split on commas, so
                    // no status value may itself contain a comma.
                    commonProcessStatus = ContainerStatus.Finish + "," + ContainerStatus.Arrived + "," + ContainerStatus.Unloaded;
                    containerModel.Status = null;
                }
                // NewTrack is matched as a substring with LIKE rather than handed to
                // GetSearchFormate, so it is moved into this local and cleared on the model.
                string querytrackField = "";
                if (!string.IsNullOrWhiteSpace(containerModel.NewTrack))
                {
                    querytrackField = containerModel.NewTrack;
                    containerModel.NewTrack = null;
                }
                // ' 1=1 ' lets every later clause start with ' and ', whichever filters are
                // present.
                string sqlCondition = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(containerModel.Marks))
                {
                    // Selects containers that hold at least one waybill whose FMARKS or FNUMBER
                    // equals the trimmed text exactly. Single quotes are doubled because the value
                    // is written into the SQL text, not bound as a parameter.
                    sqlCondition += string.Format(@" and t1.FId in(select FCONTAINERID from T_SAL_CONTAINER_W a inner join T_SAL_WAYBILL b on a.FWAYBILLID =b.FID where (b.FMARKS ='{0}' or b.FNUMBER='{0}')) ", containerModel.Marks.Trim().Replace("'", "''"));
                    containerModel.Marks = null;
                }
                // Runs after the special fields are cleared, so the generated QueryField covers
                // only the model's remaining filter fields.
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<ContainerModel>(containerModel);

                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                {
                    // Prefixes each column with the t1 alias and the F column prefix. For a
                    // QueryField such as 'Status=@Status and CompanyId=@CompanyId' the result is '
                    // and t1.FStatus=@Status and t1.FCompanyId=@CompanyId'.
                    sqlCondition += " and t1.F" + searchFormateModel.QueryField.Replace("and ", "and t1.F");
                }
                if (!string.IsNullOrWhiteSpace(containerModel.Keywords))
                {
                    // The wrapped value is written back onto the model, which is the Dapper
                    // parameter object. Whatever the keyword condition appended through the ref
                    // parameter binds from Keywords therefore gets the wildcard form; for example
                    // ' abc ' becomes '%abc%'.
                    containerModel.Keywords = string.Format("%{0}%", containerModel.Keywords.Trim());
                    string strKeywords = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryContainer, ref sqlCondition);

                }
                if (!string.IsNullOrWhiteSpace(containerModel.BegEndDate))
                {
                    // Expects 'start - end' with the separator spaced exactly like that. A value
                    // without it leaves one element, and reading the second throws
                    // IndexOutOfRangeException, which reaches the caller through the catch block.
                    string[] begEndDates = containerModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    // DATEDIFF in days compares calendar days only. The first test keeps loading
                    // dates on or after the start day and the second keeps those on or before the
                    // end day, so both ends are inclusive and a start equal to the end selects one
                    // day.
                    sqlCondition += string.Format(" and DATEDIFF(dd,t1.FLOADINGDATE,'{0}')<=0 and DATEDIFF(dd,t1.FLOADINGDATE,'{1}')>=0 ", begEndDates[0].Replace("'", "''"), begEndDates[1].Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(commonProcessStatus))
                {
                    // Turns 'A,B,C' into t1.FStatus in ('A','B','C').
                    sqlCondition += string.Format(" and t1.FStatus in ('{0}') ", commonProcessStatus.Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(querytrackField))
                {
                    // Contains match on the track text. Quotes are doubled, but % and _ in the
                    // input still act as LIKE wildcards.
                    sqlCondition += string.Format(" and t1.FNewTrack like ('%{0}%') ", querytrackField.Replace("'", "''"));
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.Stock))
                {
                    // Stock is inserted as-is into both IN lists, so it must already be a
                    // comma-separated list of SQL values. A container passes when either its start
                    // warehouse or its end warehouse is in the list.
                    sqlCondition += string.Format(" and (t1.FStockId in ({0}) or t1.FENDSTOCKID in ({0})) ", userSession.Stock);
                }
                // FormNO is upper-cased only when a session with AllCompany is given, so it must
                // be non-null in that case. For PCGL and DDRK a container is kept when its own
                // company is in the list, or when its stowage channel equals the channel of one of
                // its own waybills whose company is in the list.
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && (containerModel.FormNO.ToUpper() == "PCGL" || containerModel.FormNO.ToUpper() == "DDRK"))
                {
                    sqlCondition += string.Format(@" and (t1.FCARGOSTOWAGEMODEID in(select sw.FCARGOSTOWAGEMODEID from T_SAL_Container_W sc left join T_SAL_WAYBILL sw on sw.FID=sc.FWAYBILLID 
                                                where sc.FContainerId=t1.FID and sw.FCompanyId in ({0})) or  t1.FCompanyId in ({0})) ", userSession.AllCompany);
                }
                else if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && containerModel.FormNO.ToUpper() == "QGGL")
                {
                    // For QGGL only the container's own company counts; for any other FormNO no
                    // company filter is added here.
                    sqlCondition += string.Format(" and t1.FCompanyId in ({0})", userSession.AllCompany);
                }
                // Appends further conditions chosen by FormNO through the ref parameter. It runs
                // last, after every filter taken from the model and the session.
                CommonFunctionDALHelper.GetDefaultProcessStatus(containerModel.FormNO, ref sqlCondition);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The Track CTE keeps only track rows whose support info number is YLG or YDG,
                    // and each number is joined once. A container with more than one track row for
                    // the same number appears once per match. The day columns chain the loading
                    // date, FFXDATE, the YLG time, the YDG time and FArrivalEndStockDate, and a
                    // span is null when either of its dates is null.
                    string sql = string.Format(@"
                                                with Track as (
                                                select  bs.FNAME,bs.FNUMBER, sct.FTRACKID,Convert(nvarchar,sct.FCREATEDATE,20) FCREATEDATE,sct.FCONTAINERID FID from T_SAL_CONTAINER_T sct
                                                left join T_BD_SUPPORTINFO bs on sct.FTRACKID=bs.FID  
                                                where bs.FNUMBER in ('YLG','YDG')--,'YDK'
                                                )
                                                select t1.FSTOCKID StockId,w.FNAME StockName,t1.FCMHC CMHC
                                                ,t1.FID as Id,t1.FEXTERNALNO as ExternalNO,t1.FTITLENO as TitleNO,t1.FINSIDENO as InsideNO
                                                ,Convert(nvarchar,t1.FESTIMATEDARRIVALDATE,23) as EstimatedArrivalDate
                                                ,CONVERT(nvarchar,t1.FETDDATE,23) as ETDDate,t1.FQTY QTY--,t7.WaybillCount
                                                ,CONVERT(nvarchar,t1.FLOADINGDATE,23) as LoadingDate,t1.FREMARKS as Remarks,t1.FSTATUS as Status
                                                ,t1.FFORBIDSTATUS as ForbidStatus,jy.FNAME as ForbidderName,Convert(nvarchar,t1.FFORBIDDATE,20) as Forbiddate
                                                ,xg.FNAME as ModiferName,Convert(nvarchar, t1.FMODIFYDATE,20) as ModifyDate
                                                ,cj.FNAME as CreaterName,Convert(nvarchar, t1.FCREATEDATE,20) as CreateDate
                                                ,t1.FFROMPORTID as FromPortId,qyg.FNAME as FromPortName,t1.FBLNO BLNO
                                                ,t1.FENDPORTID as EndPortId,mdg.FNAME as EndPortName,t1.FCOMPANYID as CompanyId --,t7.Qty,t7.Volume,t7.Weight
                                                ,t1.FCABINETTYPEID as CabinetTypeId,gx.FNAME as CabinetTypeName 
                                                ,t1.FCARGOMODEID as CargoModeId,cy.FNAME as CargoModeName,cy.FNumber as CargoModeNumber,t1.FNEWTRACK as NewTrack 
                                                ,t1.FCARGOSTOWAGEMODEID CargoStowageModeId,hwpz.FName as CargoStowageModeName,FCORGOLOADINGMETHOD CorgoLoadingMethod
                                                --,t1.FCORGOLOADINGMETHODID CargoLoadingMethodId,pzfs.FName as CargoLoadingMethodName
                                                ,t1.FSHIPPINGCOMPANYID ShippingCompanyId,cgs.FName as ShippingCompanyName
                                                ,t1.FHANDLECOMPANYID HandleCompanyId,qggs.FName as HandleCompanyName,t1.FENDSTOCKID EndStockId,we.FName EndStockName
                                                ,CONVERT(nvarchar,t1.FFXDATE,20) FXDate,DATEDIFF(day,t1.FLOADINGDATE,t1.FFXDATE) CustomsDeclarationDays
												,CONVERT(nvarchar,t1.FTDCDate,20) TDCDate,CONVERT(nvarchar,t1.FDFDate,20) DFDate
                                                ,Convert(nvarchar,ylg.FCREATEDATE,20) YLGDate,DATEDIFF(day,t1.FFXDATE,ylg.FCREATEDATE) StorageDays
												,Convert(nvarchar,ydg.FCREATEDATE,20) YDGDate,DATEDIFF(day,ylg.FCREATEDATE,ydg.FCREATEDATE) ShippingDays
                                                --,Convert(nvarchar, ydd.FCREATEDATE,20) YDDDate
												,Convert(nvarchar, t1.FArrivalEndStockDate,23) ArrivalEndStockDate,DATEDIFF(day,ydg.FCREATEDATE,t1.FArrivalEndStockDate) CustomsClearanceDays
                                                from T_SAL_CONTAINER t1
                                                left join T_BD_STAFF cj on t1.FCREATERID=cj.FID --创建人
                                                left join T_BD_STAFF xg on t1.FMODIFIERID=xg.FID --修改人
                                                left join T_BD_STAFF jy on t1.FFORBIDDERID=jy.FID --禁用人
                                                left join T_BD_SUPPORTINFO qyg on t1.FFROMPORTID=qyg.FID--起运港
                                                left join T_BD_SUPPORTINFO mdg on t1.FENDPORTID=mdg.FID --目的港
                                                left join T_BD_SUPPORTINFO gx on t1.FCABINETTYPEID=gx.FID --柜型
                                                left join T_BD_SUPPORTINFO cy on t1.FCARGOMODEID=cy.FID --承运方式
                                                --left join (select FContainerId ContainerId,count(FId) WaybillCount--,sum(Weight) as Weight,sum(QTY) as Qty,sum(Volume) as Volume 
                                                -- from T_SAL_Contrainer_W group by FContainerId) as t7 on t1.FID=t7.ContainerId 
                                                left join T_BD_LOADINGCHANNELS hwpz on t1.FCARGOSTOWAGEMODEID=hwpz.FID --配载渠道
                                                --left join T_BD_SUPPORTINFO pzfs on t1.FCORGOLOADINGMETHODID=pzfs.FID --货物配载方式 
                                                left join T_BD_SUPPORTINFO cgs on t1.FSHIPPINGCOMPANYID=cgs.FID --船公司
                                                left join T_BD_SUPPORTINFO qggs on t1.FHANDLECOMPANYID=qggs.FID --清关公司
                                                --left join Track ycy on t1.FID=ycy.FID and ycy.FNUMBER='YCY' --已出运 
                                                --left join Track yfx on t1.FID=yfx.FID and yfx.FNUMBER='YFX' --已放行轨迹 
                                                --left join Track blc on t1.FID=blc.FID and blc.FNUMBER='BLC' --提单COPY时间 
                                                --left join Track trt on t1.FID=trt.FID and trt.FNUMBER='TRT' --电放时间 
                                                left join Track ylg on t1.FID=ylg.FID and ylg.FNUMBER='YLG' --实际离港轨迹 
                                                left join Track ydg on t1.FID=ydg.FID and ydg.FNUMBER='YDG' --实际到港轨迹 
                                                --left join Track ydd on t1.FID=ydd.FID and ydd.FNUMBER='YDK' --实际到达印尼 (已到库)
                                                left join T_BD_WAREHOUSE w on w.fid=t1.FSTOCKID
                                                left join T_BD_WAREHOUSE we on we.fid=t1.FENDSTOCKID
                                                                where  {0} order by t1.FId desc ;", sqlCondition);
                    // Dapper maps each selected alias to the ContainerModel property of the same
                    // name. It takes @-parameters from the model's current property values,
                    // including those changed above.
                    resultModel = conn.Query<ContainerModel>(sql, containerModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return resultModel;
        }

        /// <summary>
        /// Returns only Id and InsideNO for each container; all other properties stay at their
        /// defaults. It uses the same filters as QueryContainer, plus a cargo mode number filter
        /// and an exclusion of the 装车中 and 未完成 statuses.
        /// </summary>
        public static List<ContainerModel> QueryContainerInsideNO(ContainerModel containerModel, UserSession userSession = null)
        {
            List<ContainerModel> resultModel = new List<ContainerModel>();

            try
            {
                string commonProcessStatus = "";
                // Same status grouping as in QueryContainer; Status is cleared so GetSearchFormate
                // does not receive it.
                if (containerModel.Status == "预装柜")
                {
                    commonProcessStatus = " ,装车中,未完成";
                    containerModel.Status = null;
                }
                else if (containerModel.Status == "卸车中")
                {
                    commonProcessStatus = ContainerStatus.Finish + "," + ContainerStatus.Arrived + "," + ContainerStatus.Unloaded;
                    containerModel.Status = null;
                }
                string querytrackField = "";
                if (!string.IsNullOrWhiteSpace(containerModel.NewTrack))
                {
                    querytrackField = containerModel.NewTrack;
                    containerModel.NewTrack = null;
                }
                string sqlCondition = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(containerModel.Marks))
                {
                    sqlCondition += string.Format(@" and t1.FId in(select FCONTAINERID from T_SAL_CONTAINER_W a inner join T_SAL_WAYBILL b on a.FWAYBILLID =b.FID where (b.FMARKS ='{0}' or b.FNUMBER='{0}')) ", containerModel.Marks.Trim().Replace("'", "''"));
                    containerModel.Marks = null;
                }
                // CargoModeNumber is matched against the joined support info number
                // (bscy.FNUMBER), not against a container column. It is therefore taken off the
                // model before GetSearchFormate runs, because every condition that step produces
                // is prefixed with t1.
                string querycargoModeField = "";
                if (!string.IsNullOrWhiteSpace(containerModel.CargoModeNumber))
                {
                    querycargoModeField = containerModel.CargoModeNumber;
                    containerModel.CargoModeNumber = null;
                }
                SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<ContainerModel>(containerModel);

                if (!string.IsNullOrWhiteSpace(searchFormateModel.QueryField))
                {
                    sqlCondition += " and t1.F" + searchFormateModel.QueryField.Replace("and ", "and t1.F");
                }
                if (!string.IsNullOrWhiteSpace(containerModel.Keywords))
                {
                    containerModel.Keywords = string.Format("%{0}%", containerModel.Keywords.Trim());
                    string strKeywords = CommonFunctionDALHelper.GetKeywordsSearchCondition(FormNumber.QueryContainer, ref sqlCondition);
                  
                }
                if (!string.IsNullOrWhiteSpace(containerModel.BegEndDate))
                {
                    string[] begEndDates = containerModel.BegEndDate.Split(new string[] { " - " }, StringSplitOptions.None);
                    sqlCondition += string.Format(" and DATEDIFF(dd,t1.FLOADINGDATE,'{0}')<=0 and DATEDIFF(dd,t1.FLOADINGDATE,'{1}')>=0 ", begEndDates[0].Replace("'", "''"), begEndDates[1].Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(commonProcessStatus))
                {
                    sqlCondition += string.Format(" and t1.FStatus in ('{0}') ", commonProcessStatus.Replace(",", "','"));
                }
                if (!string.IsNullOrWhiteSpace(querytrackField))
                {
                    sqlCondition += string.Format(" and t1.FNewTrack like ('%{0}%') ", querytrackField.Replace("'", "''"));
                }
                if (!string.IsNullOrWhiteSpace(querycargoModeField))
                {
                    // Exact match on the cargo mode's number through the bscy join in the SELECT
                    // below.
                    sqlCondition += string.Format(" and bscy.FNUMBER = '{0}' ", querycargoModeField.Replace("'", "''"));
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.Stock))
                {
                    // Same warehouse rule as in QueryContainer: the start or the end warehouse
                    // must be in the session's list.
                    sqlCondition += string.Format(" and (t1.FStockId in ({0}) or t1.FENDSTOCKID in ({0})) ", userSession.Stock);
                }
                if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && (containerModel.FormNO.ToUpper() == "PCGL" || containerModel.FormNO.ToUpper() == "DDRK"))
                {
                    sqlCondition += string.Format(@" and (t1.FCARGOSTOWAGEMODEID in(select sw.FCARGOSTOWAGEMODEID from T_SAL_Container_W sc left join T_SAL_WAYBILL sw on sw.FID=sc.FWAYBILLID 
                                                where sc.FContainerId=t1.FID and sw.FCompanyId in ({0})) or  t1.FCompanyId in ({0})) ", userSession.AllCompany);
                }
                else if (userSession != null && !string.IsNullOrWhiteSpace(userSession.AllCompany) && containerModel.FormNO.ToUpper() == "QGGL")
                {
                    sqlCondition += string.Format(" and t1.FCompanyId in ({0})", userSession.AllCompany);
                }
                // Applied whatever status was requested. With Status '预装柜', the IN list ('
                // ','装车中','未完成') combined with this NOT IN leaves only containers whose status
                // matches the single-space entry.
                sqlCondition += " and FSTATUS not in ('装车中','未完成')";
                // Appended after the status exclusion, so both conditions hold together.
                CommonFunctionDALHelper.GetDefaultProcessStatus(containerModel.FormNO, ref sqlCondition);
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The bscy join exists for the cargo mode filter. Because it is a left join,
                    // containers without a cargo mode are kept when that filter is absent.
                    string sql = string.Format(@"select t1.FID Id, t1.FInsideNO InsideNO  from T_SAL_CONTAINER t1
                                                    left join T_BD_SUPPORTINFO bscy on bscy.FID=t1.FCARGOMODEID  --承运方式（出货渠道）
                                                                where  {0} order by t1.FId desc ;", sqlCondition);
                    // Only Id and InsideNO are selected, so Dapper fills just those two properties
                    // of each model.
                    resultModel = conn.Query<ContainerModel>(sql, containerModel).ToList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return resultModel;
        }
    }
}
