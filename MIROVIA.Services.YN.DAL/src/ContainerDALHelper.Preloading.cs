/*
 * Loads waybills into a container and exports delivery lists for containers. EstimatedContainer
 * checks the requested waybills against the waiting-to-load query, the container's company, its
 * carrier mode and its stowage channel. It then inserts the container-waybill rows, writes a log
 * for each and marks the container as containing, inside one transaction. ExportSendListToMarks
 * selects waybills by container inside numbers, plus either waybill ids or a mark, and groups them
 * by consignee address and mark. For each group it loads detail lines and fills in missing company
 * header data from peer records, then writes an Excel file from a template. Both methods rethrow
 * any exception, so callers get failures as exceptions, not as a false or empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Model.Container;
using System.Linq.Expressions;
using System.Data;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using System.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;
using System.Net.WebSockets;
using System.Net.Mail;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 将运单批量指定一个柜子中-装柜
        /// </summary>
        /// <param name="containerModel"></param>
        /// <param name="userSession"></param>
        /// <returns></returns>
        public static bool EstimatedContainer(ContainerModel containerModel, UserSession userSession)
        {
            // Stays false until the commit succeeds, and every failure throws, so the method only
            // ever returns true.
            bool isSuccess = false;
            IDbTransaction transaction = null;
            try
            {
                // Id 0 counts as no container chosen.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("自编名称不允许为空，请选择柜子信息！");
                }
                if (containerModel.WayBillCollection == null || containerModel.WayBillCollection.Count == 0)
                {
                    throw new Exception("收货单信息不能为空！");
                }

                #region 检测预装车的运单信息
                // Waybill ids become strings so they can be matched against the query result
                // below. A missing WayBillId turns into "0", which the waiting-to-load query
                // cannot return, so it is reported at the except check.
                List<string> numberList = containerModel.WayBillCollection.Select(i => i.WayBillId.GetValueOrDefault().ToString()).ToList();
                List<V_WayBillModel> sourceWayBillList = new List<V_WayBillModel>();
                //1.获取待装柜的运单信息-待装柜的运单
                sourceWayBillList = QueryWaitLoadingWayBill(numberList);

                // The container's company, carrier mode and stowage channel come from here, and
                // every later check compares against them.
                var containerInfo = QueryContainerDetail(containerModel.Id.ToString(), null);

                // The check runs only when the container has a company and a session is given. The
                // user's AllCompany value is split on commas and must hold the container's company
                // id exactly, e.g. "3,7" allows company 7 but not 17.
                if (containerInfo.CompanyId != null && containerInfo.CompanyId > 0 && userSession != null && !userSession.AllCompany.Split(',').Contains(containerInfo.CompanyId.ToString()))
                {
                    throw new Exception($"登录的用户没有预装车到批次{containerInfo.InsideNO}的权限");
                }

                if (sourceWayBillList == null || sourceWayBillList.Count <= 0)
                {
                    throw new Exception("收货单信息不能为空！");
                }

                // Quantity, volume and stowage channel must be set for every returned waybill. The
                // first bad waybill stops the whole batch, so nothing is inserted.
                for (int i = 0; i < sourceWayBillList.Count; i++)
                {
                    if (sourceWayBillList[i].QTY == null || sourceWayBillList[i].QTY <= 0)
                    {
                        throw new Exception("收货单" + sourceWayBillList[i].Number + "装车件数小于等于零，不能预装！");
                    }
                    if (sourceWayBillList[i].Volume == null || sourceWayBillList[i].Volume <= 0)
                    {
                        throw new Exception("收货单" + sourceWayBillList[i].Number + "装车体积小于等于零，不能预装！");
                    }

                    //增加查询待配载渠道
                    if (string.IsNullOrWhiteSpace(sourceWayBillList[i].CargoStowageModeId))
                    {
                        throw new Exception("收货单" + sourceWayBillList[i].Number + "配载渠道为空，不能预装！");
                    }
                }

                //已不是待装柜的
                List<string> limitNumberList = numberList.Except(sourceWayBillList.Select(i => i.WaybillId.ToString()).ToList()).ToList();
                if (limitNumberList != null && limitNumberList.Count > 0)
                {
                    throw new Exception($"收货单{String.Join(",", limitNumberList)}不可预装柜！！请确认是否已装柜完成！");
                }

                //承运方式不相等的
                var shippingMethodFilterList = sourceWayBillList.Where(i => i.ShippingChannelId != containerInfo.CargoModeId).ToList();
                if (shippingMethodFilterList.Count > 0)
                {
                    List<string> limitNumberList2 = shippingMethodFilterList.Select(i => i.Number.Trim()).ToList();
                    throw new Exception($"传入收货单{String.Join(",", limitNumberList2)}的运输方式和所选批次的承运方式不同，不可预装柜！");
                }

                //配载方式不相等的
                var cargoModeFilterList = sourceWayBillList.Where(i => i.CargoStowageModeId != containerInfo.CargoStowageModeId.ToString()).ToList();
                if (cargoModeFilterList.Count > 0)
                {
                    List<string> limitNumberList2 = cargoModeFilterList.Select(i => i.Number.Trim()).ToList();
                    throw new Exception($"传入收货单{String.Join(",", limitNumberList2)}的配载渠道和所选批次的配载渠道不同，不可预装柜！");
                }
                #endregion
                // Every check above runs before the connection opens, so a rejected request writes
                // nothing.
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed) conn.Open();
                    // The inserts and the status update share this transaction. If anything throws
                    // before the commit, the connection is disposed with the transaction still
                    // open, so none of the rows persist.
                    transaction = conn.BeginTransaction();

                    // Reads the waybills already linked to this container, so a waybill is never
                    // linked to the same container twice.
                    string strSql1 = string.Format("select FWAYBILLID  from T_SAL_CONTAINER_W where FContainerId=@ContainerId");
                    //1,检查是否已插入
                    List<long> existsEntryList = conn.Query<long>(strSql1, new { ContainerId = containerModel.Id },
                        transaction: transaction).ToList();


                    List<long> requestEntryList = containerModel.WayBillCollection.Select(i => i.WayBillId.GetValueOrDefault()).ToList();

                    // Any overlap between the linked and the requested waybills rejects the whole
                    // request. Changing the quantities of an existing link is left to the
                    // container detail screen.
                    List<long> newList = existsEntryList.Intersect(requestEntryList).ToList();
                    if (newList != null && newList.Count > 0)
                    {
                        throw new Exception($"收货单{String.Join(",", newList)}已在所选批次。如需继续装车，请到柜子详情修改收货单装车信息！");
                    }

                    // The caller's own entry objects are changed here. Each gets the container id,
                    // and its carrier, channel, stowage and number fields are cleared. The caller
                    // sees these changed values afterwards.
                    foreach (var wayEntry in containerModel.WayBillCollection)
                    {
                        wayEntry.ContainerId = containerModel.Id;
                        wayEntry.WayBillId = wayEntry.WayBillId;
                        wayEntry.ShippingMethodId = null;
                        wayEntry.ShippingChannelId = null;
                        wayEntry.CargoStowageModeId = null;
                        wayEntry.Number = null;

                        // The column and value lists of the insert are built from the entry, and
                        // the entry itself is passed as the Dapper parameter object.
                        var searchObj = CommonFunctionHelper.GetSearchFormate<ContainerWaybillModel>(wayEntry);
                        string saveSql = $@"insert T_SAL_CONTAINER_W {searchObj.InsertField}
                                                                values {searchObj.InsertValue};";
                        conn.Execute(saveSql, wayEntry, transaction);

                        // One log record per inserted entry, keyed on the entry's Id and holding
                        // the entry's full JSON.
                        CommonDALHelper.WriteOperateLog(new OperationLogModel
                        {
                            UserId = containerModel.CreaterId,
                            BillId = wayEntry.Id,
                            TableName = DBTableName.WAYBILL,
                            OperateDate = DateTime.Now.ToString(),
                            OperateType = "预装车",
                            Contents = $"收货单{wayEntry.Id}预装车",
                            JsonData = JsonConvert.SerializeObject(wayEntry)
                        }, conn, null);
                    }

                    //1.2 更新柜子状态
                    conn.Execute("Update T_SAL_CONTAINER set FMODIFYDATE=getdate(),FSTATUS=@Status where FID=@Id",
                        new { CreaterId = containerModel.CreaterId, Status = ContainerStatus.Containing, Id = containerModel.Id },
                        transaction);


                    transaction.Commit();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller. The transaction is not committed on this path.
                throw ex;
            }
            return isSuccess;
        }

        /// <summary>
        /// 导出派送单
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks(UserSession userSession, ContainerModel containerModel)
        {
            //Excel导出
            string fileName = "";
            try
            {
                // Both a container id and an inside number list are required before any query
                // runs.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }

                // The filter starts with "1=1", so each condition can be appended with a leading
                // "and".
                string strFilter = " 1=1 ";
                string insideNoString = "";
                List<long?> idList = new List<long?>();
                List<string> insideNoList = new List<string>();
                // Given waybills take priority. The mark filter is used only when no waybill
                // collection is passed, and with neither the export covers the whole of the chosen
                // containers.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    // Dapper expands the list bound to @Ids into an IN list.
                    strFilter += $"and t1.Id in @Ids";
                    idList = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (idList.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    strFilter += $"and t1.Marks =@Marks ";
                }

                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    insideNoString = containerModel.InsideNO;
                    // Safe to take the first character because blank InsideNO was rejected above.
                    // A leading comma is dropped, e.g. ",A1,A2" becomes "A1,A2", and the list
                    // becomes [A1, A2].
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        insideNoString = insideNoString.Substring(1);
                    }
                    insideNoList = insideNoString.Split(',').ToList();
                    // The caller's InsideNO is rewritten in quoted list form, e.g. "A1,A2" becomes
                    // "('A1','A2')". The queries bind insideNoList, not this string.
                    containerModel.InsideNO = "(" + insideNoString + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    strFilter += $" and t3.InsideNO in @InsideNOs   ";
                }

                List<ContainerSendWayBillModel> dataList = new List<ContainerSendWayBillModel>();

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // One row per delivery group. Rows are grouped by address, tel, postcode,
                    // consignee, customer, mark, company and peer company fields. The query sums
                    // QTY, takes the largest Id and latest loading date, and orders the groups by
                    // mark.
                    string strSql = $@" select Max(t1.Id) as Id,t1.CustomerId, Address as ShipAddress,Tel as ShipToTel,Postcode,Consignees as ShipToContact,
                                                        t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t1.CompanyId,t4.IsShow
                                                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId 
                                                        
                                                       where  {strFilter}  group by Address,Tel,Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId
                                                            ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t4.IsShow order by t1.Marks";

                    // Ids and Marks are always bound, but the SQL only uses those parameters when
                    // the filter above added them.
                    dataList = conn.Query<ContainerSendWayBillModel>(strSql, new { InsideNOs = insideNoList, Ids = idList, Marks = containerModel.Marks }).ToList();

                    if (dataList != null && dataList.Count > 0)
                    {

                        // Its Remarks value is the only filter passed to the peer lookup. For the
                        // login company the code singles out, Remarks stays unset.
                        PeersInfoModel peersInfoModel1 = new PeersInfoModel();
                        // For logins other than jalvera, the peer lookup is narrowed to entries
                        // remarked as the default address.
                        if (userSession.LoginCompany != "jalvera")
                        {
                            peersInfoModel1.Remarks = "默认地址";
                        }
                        List<PeersInfoModel> fuJianInfo = CommonDALHelper.QueryPeersInfo(peersInfoModel1);

                        string errorShowAddress = "";
                        // One detail query runs per group, so the export makes as many extra round
                        // trips as there are groups.
                        for (int i = 0; i < dataList.Count; i++)
                        {
                            #region 获取明细

                            // Detail lines are fetched per group by mark and address within the
                            // chosen containers, and among the chosen waybills when some are given.
                            // Quantity, weight and volume come from the loaded container entries
                            // summed per waybill and container.
                            strSql = $@"select isnull(b.JobNo,'') as JobNo,a.GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,Address,Tel,Postcode,Consignees,a.Remarks,d.Weight,d.QTY,a.CustomerId,d.Volume 
                                                                from V_SAL_WayBill a left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                             left join V_SAL_Container b on c.ContainerId=b.Id 
                                                            left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                                             where b.InsideNO in @InsideNOs and a.Marks=@Marks and a.Address=@Address{(idList.Count > 0 ? " and a.Id in @Ids" : "")} ";

                            // Quantity, weight and volume on each detail line are the
                            // container-entry amounts summed per waybill and container. So a
                            // waybill loaded in two chosen containers appears once per container.
                            dataList[i].WayBillCollection = conn.Query<WayBillModel>(strSql, new { Marks = dataList[i].Marks, InsideNOs = insideNoList, Address = dataList[i].ShipAddress, Ids = idList }).ToList();
                            if (dataList[i].WayBillCollection.Count > 0)
                            {
                                // The group's remark, job number and goods name start out empty.
                                // Because goodsName is empty, the trim of its trailing character
                                // is skipped.
                                string PsRemarks = "";
                                string jobNo = "";
                                string goodsName = "";
                                dataList[i].PsRemarks = PsRemarks;
                                // Every group carries the full comma-separated inside number list
                                // as it was passed in.
                                dataList[i].InsideNO = insideNoString;
                                dataList[i].JobNo = jobNo;
                                dataList[i].GoodsName = goodsName.Length > 0 ? goodsName.Substring(0, goodsName.Length - 1) : goodsName;
                            }
                            #endregion

                            if (dataList[i].ShipAddress == null || string.IsNullOrWhiteSpace(dataList[i].ShipAddress))
                            {
                                errorShowAddress += dataList[i].Id + ",";
                            }

                            #region 设置公司信息
                            // Company header data is filled only when the peer join gave no
                            // company name. Groups that already have one keep it.
                            if (dataList[i].CompanyName == null || string.IsNullOrWhiteSpace(dataList[i].CompanyName))
                            {
                                if (fuJianInfo.Count > 0)
                                {
                                    // Without the special login or a company id, the first peer
                                    // record is used. For other logins, the lookup already kept
                                    // only default-address records.
                                    var data = fuJianInfo[0];//默认公司信息有，若没有则没有获取到相应的公司值
                                    // Only for jalvera logins is the group's own company matched
                                    // by short name. If that fails, the record remarked as the
                                    // default address is used, and without one the export stops.
                                    if (dataList[i].CompanyId != null && dataList[i].CompanyId > 0 && userSession.LoginCompany == "jalvera")
                                    {
                                        var customerInfo = CommonCache.GetCompanyInfo(dataList[i].CompanyId.ToString());
                                        if (customerInfo != null)
                                        {
                                            // If no peer record's Remarks equals the company's
                                            // short name, the default-address record is tried
                                            // next. When the company is not found in the cache,
                                            // the first record stays.
                                            data = fuJianInfo.Where(x => x.Remarks == customerInfo.ShortName).FirstOrDefault();
                                        }
                                        if (data == null)
                                        {
                                            //如果找不到就会默认福建的公司
                                            var defaultFuJian = fuJianInfo.Where(x => x.Remarks == "默认地址").FirstOrDefault();
                                            if (defaultFuJian != null)
                                            {
                                                data = defaultFuJian;
                                            }
                                            else
                                            {
                                                throw new Exception("没有找到公司信息！！！");
                                            }
                                        }
                                    }
                                    // The peer record's Id replaces the group's CompanyId, along
                                    // with its name, logo, address, tel and IsShow flag.
                                    dataList[i].CompanyId = data.Id;
                                    dataList[i].CompanyName = data.CompanyName;
                                    dataList[i].CompanyLogo = data.CompanyLogo;
                                    dataList[i].CompanyAddr = data.ShipToAddr;
                                    dataList[i].CompanyTel = data.ShipToTel;
                                    dataList[i].IsShow = data.IsShow;
                                }
                                else
                                {
                                    // No peer records at all makes the export fail for the first
                                    // group that lacks a company.
                                    throw new Exception("没有找到公司信息！！！");
                                }
                            }
                            #endregion
                        }

                        List<string> idList1 = new List<string>();

                        //模版文件
                        //模版文件
                        string path = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);

                        //导出目录
                        string exportPath = $@"{path}\{ExportFilePath.ExportPath}";
                        // The export and template paths both sit under the configured export root.
                        string templatePath = $@"{path}\{ExportFilePath.SendListTemplate}";

                        // The export folder is cleaned before the new file is written.
                        FileHelper.DeleteSpecialDirectoryData(exportPath, 5);
                        string loadbillfilename = "";

                        // Groups are ordered by mark, so the file name uses the first mark in that
                        // order, with special characters removed.
                        if (!string.IsNullOrWhiteSpace(dataList[0].Marks))
                        {
                            loadbillfilename = ExcelHeper.RemoveSpecialCharacter(dataList[0].Marks);
                        }
                        // With waybills given, the name is insideNo_mark.xlsx. Otherwise the group
                        // count goes before the mark, e.g. 3 groups with mark M gives
                        // insideNo_3M.xlsx.
                        if (containerModel.WayBillCollection != null)
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(insideNoString) + "_" + $@"{loadbillfilename}.xlsx";
                        }
                        else
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(insideNoString) + "_" + $@"{dataList.Count.ToString() + loadbillfilename}.xlsx";
                        }

                        // The workbook is written to the export folder from the template. Only the
                        // file name is returned to the caller.
                        idList1.Add(ExcelHeper.ExportSendList(userSession, templatePath, $@"{exportPath}\{fileName}", dataList));

                    }
                    else
                    {
                        // Reached when the grouped query finds no waybills for the chosen
                        // containers and filters.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }


                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }
    }
}
