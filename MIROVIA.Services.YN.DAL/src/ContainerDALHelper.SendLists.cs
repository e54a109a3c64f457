/*
 * Builds delivery-list Excel exports for the containers named in a ContainerModel. Each export
 * groups those containers' waybills by mark, delivery address and receiver, then passes the groups
 * to an ExcelHeper writer. The _MF, _LK, _HS and _XC methods each run their own grouping query,
 * and all but _XC also run a per-group query for parcel lines. _ETA and _XH share
 * QuerySendListByMarks, which returns groups with their waybill lines and totals, and
 * SendListFileName, which cleans the export folder and names the file. Every public method
 * validates the model, limits waybills to the selected ids (or else to one mark) within the given
 * inside numbers, throws when no group is found, and returns only the file name.
 */
using System;
using System.Data;
using MIROVIA.Services.YN.Model;
using System.Collections.Generic;
using Dapper;
using System.Data.SqlClient;
using System.Linq;
using MIROVIA.Services.YN.Library;
using Newtonsoft.Json;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 货柜操作接口
    /// </summary>
    public partial class ContainerDALHelper
    {
        /// <summary>
        /// 导出派送单，同唛头同地址
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_MF(UserSession userSession, ContainerModel containerModel)
        {
            string fileName = "";
            // Any exception, including the validation messages below, is caught and rethrown, so
            // the caller receives it and no file name is returned on failure.
            try
            {
                #region 验证
                // Both checks run before any query. A null model, an Id of 0 or a blank InsideNO
                // each throw, so later code can treat InsideNO as non-empty.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }
                #endregion

                #region 保存提交数据
                // The filter starts with the always-true " 1=1 " so each condition can be appended
                // with a leading "and". Its trailing space keeps "and t1.Id ..." separated from
                // it.
                string filter = " 1=1 ";
                string insideNos = "";
                string[] insideNoList = new string[0];
                List<long?> waybillIds = new List<long?>();
                // A selection takes priority: when the collection has items, the groups are
                // limited to those waybill ids and Marks is ignored. Only without a selection does
                // a non-empty Marks restrict the rows. With neither, the inside numbers are the
                // only filter.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    filter += string.Format("and t1.Id in @Ids");
                    waybillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (waybillIds.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    filter += "and t1.Marks =@Marks ";
                }
                // InsideNO is always non-empty here after the check above. A leading comma is
                // dropped before splitting, e.g. ",C1,C2" gives insideNos "C1,C2" and insideNoList
                // ["C1","C2"]. The query uses this array, which Dapper expands for "in
                // @InsideNos".
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    insideNos = containerModel.InsideNO;
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        insideNos = insideNos.Substring(1);
                    }
                    insideNoList = insideNos.Split(',');
                    // The caller's model is changed here. InsideNO "C1,C2" first becomes
                    // "(C1,C2)", then after the three replacements "('C1','C2')". The queries in
                    // this method read insideNoList instead.
                    containerModel.InsideNO = "(" + insideNos + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    filter += " and t3.InsideNO in @InsideNos   ";
                }

                var list = new List<ContainerSendWayBillModel>();

                // One connection serves the header query and every per-group parcel query, and it
                // is disposed before the Excel file is written.
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    ///查询出所有派送单头数据
                    string sql = $@" select Max(t1.Id) as Id,t1.CustomerId, Address as ShipAddress,Tel as ShipToTel,Postcode,Consignees as ShipToContact,
                                                        t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t1.CompanyId,t3.InsideNO
                                                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel,t3.ExternalNO
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId 
                                                       where  {filter}  group by Address,Tel,Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId,t3.InsideNO
                                                            ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t3.ExternalNO order by t1.Marks";
                    // Each row is one group of waybills sharing address, phone, postcode,
                    // receiver, customer, mark, company, inside number, peer-info company details
                    // and external number. Id is the largest waybill id in the group, QTY the sum
                    // of waybill quantities and LoadingDate the latest loading date. Rows come
                    // ordered by mark.
                    list = cn.Query<ContainerSendWayBillModel>(sql, new { InsideNos = insideNoList, Ids = waybillIds, Marks = containerModel.Marks }).ToList();
                    // An empty result throws in the else branch, so the Excel step can read
                    // list[0] without another check.
                    if (list != null && list.Count > 0)
                    {
                        string errMarks = "";
                        // Each group gets its own parcel query on the shared connection. Here
                        // pieces, weight and volume come from the container loading record, while
                        // dimensions and goods name come from the waybill volume row whose FID
                        // equals the record's FVOLUMEID. A record without a volume id keeps its
                        // pieces but has no dimensions. Waybill totals, billing method and charge
                        // volume are added to every line.
                        for (int i = 0; i < list.Count; i++)
                        {
                            //查询地址下唛头件毛体数据
                            sql = $@"select t5.FLENGTH as Length,t5.FWIDTH as Width,t5.FHEIGHT as Height,t2.FVOLUME as Volume,t3.UnitPrice 
                                                ,t2.FWEIGHT as Weight,t2.FQTY as QTY,t5.FGOODSNAME as GoodsName,t3.Remarks ,t3.Id as WaybillId
                                                ,t3.QTY as TQTY,t3.VOLUME as TVolume,t3.WEIGHT as TWeight,FBILLINGMETHOD BillingMethod,t3.ChargeVolume
                                                from   V_SAL_Container t1 left join T_SAL_CONTAINER_W t2 on t1.Id =t2.FCONTAINERID 
						                                        left join  V_SAL_WayBill t3 on t3.Id=t2.FWAYBILLID 
						                                        left join T_SAL_WAYBILL_V t5 on t5.FWAYBILLID=t3.Id and t5.FID=t2.FVOLUMEID
                                                left join T_BD_SHIPPINGCHANNEL t6 on t6.FId=t3.ShippingChannelId
                                                where t1.InsideNO in @InsideNos and t3.Marks=@Marks and t3.Address=@Address{(waybillIds.Count > 0 ? " and t3.Id in @Ids" : "")} ;";
                            // Parcel rows are matched by mark, address and the group's inside
                            // number, and by the selected waybill ids when ids are supplied.
                            // A null address makes "Address=@Address" match
                            // nothing, so that group ends up with no parcel rows.
                            list[i].WayBillVolumeCollection = cn.Query<ContainerWayBillVolumeModel>(sql, new { Marks = list[i].Marks, InsideNos = new[] { list[i].InsideNO }, Address = list[i].ShipAddress, Ids = waybillIds }).ToList();
                            if (list[i].ShipAddress == null || string.IsNullOrWhiteSpace(list[i].ShipAddress))
                            {
                                errMarks += list[i].Id + ",";
                            }

                            // Groups that the peer-info join left without a company name get a
                            // sender company filled in here. The peer list is queried with a new,
                            // unfilled filter model, once for each such group.
                            if (list[i].CompanyName == null || string.IsNullOrWhiteSpace(list[i].CompanyName))
                            {
                                ///单独匹配公司信息
                                PeersInfoModel peersInfo = new PeersInfoModel();
                                List<PeersInfoModel> peersInfoModels = CommonDALHelper.QueryPeersInfo(peersInfo);
                                // With a company id, the cached company's ShortName is compared
                                // with each peer's Remarks, and the first peer in the list is used
                                // when none matches.
                                if (list[i].CompanyId != null && list[i].CompanyId > 0)
                                {
                                    V_CompanyInfoModel v_CompanyInfo = CommonCache.GetCompanyInfo(list[i].CompanyId.ToString());
                                    peersInfo = peersInfoModels.Where(x => x.Remarks == v_CompanyInfo.ShortName).FirstOrDefault();
                                    if (peersInfo == null)
                                    {
                                        peersInfo = peersInfoModels[0];
                                    }
                                }
                                if (peersInfo != null)
                                {
                                    // CompanyId takes the matched peer record's own Id, together
                                    // with the name, logo, address and phone that the Excel writer
                                    // uses.
                                    list[i].CompanyId = peersInfo.Id;
                                    list[i].CompanyName = peersInfo.CompanyName;
                                    list[i].CompanyLogo = peersInfo.CompanyLogo;
                                    list[i].CompanyAddr = peersInfo.ShipToAddr;
                                    list[i].CompanyTel = peersInfo.ShipToTel;
                                }
                                else
                                {
                                    throw new Exception("没有找到公司信息！！！");
                                }
                            }

                        }
                    }
                    else
                    {
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
                #endregion

                #region 生成Excel
                List<string> tblSheetName = new List<string>();
                // The export folder and the template file both sit under the configured
                // ExportFilePath root, joined with backslashes.
                string fileSource = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string exportFilePath = $@"{fileSource}\{ExportFilePath.ExportPath}";
                string tempPath = $@"{fileSource}\{ExportFilePath.SendListTemplate}";


                // The export folder is passed to FileHelper.DeleteSpecialDirectoryData before the
                // new workbook is written into it.
                FileHelper.DeleteSpecialDirectoryData(exportFilePath, 5);

                string mark = "";

                // The mark in the file name comes from the first group only, the first in mark
                // order. A blank mark leaves it empty, giving a name ending in "_.xlsx".
                if (!string.IsNullOrWhiteSpace(list[0].Marks))
                {

                    mark = ExcelHeper.RemoveSpecialCharacter(list[0].Marks);
                }
                // This test checks only for a non-null collection, while the filter above needed
                // at least one item, so an empty but non-null collection still gets the
                // insideNos_mark name. Otherwise the name carries the group count, e.g. 4 groups
                // give a name ending in _4.xlsx.
                if (containerModel.WayBillCollection != null)
                {
                    fileName = ExcelHeper.RemoveSpecialCharacter(insideNos) + "_" + $"{mark}.xlsx";
                }
                else
                {
                    fileName = ExcelHeper.RemoveSpecialCharacter(insideNos) + "_" + $"{list.Count}.xlsx";
                }

                // ExportSendList_MF gets the template path, the full output path and the groups.
                // The caller receives only fileName and must combine it with the export folder to
                // reach the file.
                string outputFile = ExcelHeper.ExportSendList_MF(userSession, tempPath, $@"{exportFilePath}\{fileName}", list);
                #endregion

            }
            catch (Exception ex)
            {
                throw ex;
            }

            return fileName;
        }

        /// <summary>
        /// 导出派送单，同唛头同地址 ShipAddress Marks
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_LK(UserSession userSession, ContainerModel containerModel)
        {
            string fileName = "";
            try
            {
                #region 验证
                // Validation, filter building and the rewrite of the caller's InsideNO follow the
                // same rules as ExportSendListToMarks_MF.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }
                #endregion

                #region 保存提交数据
                string filter = " 1=1 ";
                string insideNos = "";
                string[] insideNoList = new string[0];
                List<long?> waybillIds = new List<long?>();
                // As in _MF, selected waybill ids replace the mark filter rather than adding to
                // it.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    filter += string.Format("and t1.Id in @Ids");
                    waybillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (waybillIds.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    filter += "and t1.Marks =@Marks ";
                }
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    insideNos = containerModel.InsideNO;
                    if (containerModel.InsideNO.Substring(0, 1) == ",")//截取第一位
                    {
                        insideNos = insideNos.Substring(1);
                    }
                    insideNoList = insideNos.Split(',');
                    containerModel.InsideNO = "(" + insideNos + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    filter += " and t3.InsideNO in @InsideNos   ";
                }

                var list = new List<ContainerSendWayBillModel>();

                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    ///查询出所有派送单头数据
                    string sql = $@" select Max(t1.Id) as Id,t1.CustomerId, Address as ShipAddress,Tel as ShipToTel,Postcode,Consignees as ShipToContact,State as ShipToState
                                                        ,t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t1.CompanyId,t3.InsideNO
                                                        ,t3.ExternalNO ,t1.Marks,t1.ShippingMethodName,t1.GoodsNatureName
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                       where  {filter}  group by Address,Tel,Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId,t3.InsideNO,t1.State
                                                        ,t3.ExternalNO,t1.ShippingMethodName,t1.GoodsNatureName  order by t1.Marks";
                    // Unlike _MF, these groups also split by state, shipping method and goods
                    // nature and carry ShipToState. There is no peer-info join, so CompanyName and
                    // the other sender fields are not selected, and nothing in this method fills
                    // them in.
                    list = cn.Query<ContainerSendWayBillModel>(sql, new { InsideNos = insideNoList, Ids = waybillIds, Marks = containerModel.Marks }).ToList();
                    if (list != null && list.Count > 0)
                    {
                        string errMarks = "";
                        // Here dimensions, weight, volume and pieces all come from the waybill
                        // volume rows. The join matches a loading record without FVOLUMEID to
                        // every volume row of its waybill, and a record with an id to that row
                        // only. For example, a waybill with 3 volume rows loaded under one record
                        // without an id gives 3 parcel lines. No waybill totals or billing fields
                        // are selected.
                        for (int i = 0; i < list.Count; i++)
                        {
                            //查询地址下唛头件毛体数据
                            sql = $@"select t5.FLENGTH as Length,t5.FWIDTH as Width,t5.FHEIGHT as Height,t5.FVOLUME as Volume,t3.UnitPrice 
                                                ,t5.FWEIGHT as Weight,t5.FQTY as QTY,t5.FGOODSNAME as GoodsName,t3.Remarks ,t3.Id as WaybillId
                                                from   V_SAL_Container t1 left join T_SAL_CONTAINER_W t2 on t1.Id =t2.FCONTAINERID 
						                                        left join  V_SAL_WayBill t3 on t3.Id=t2.FWAYBILLID 
						                                        left join T_SAL_WAYBILL_V t5 on t5.FWAYBILLID=t3.Id and (t2.FVOLUMEID is null or t5.FID=t2.FVOLUMEID)
                                                where t1.InsideNO in @InsideNos and t3.Marks=@Marks and t3.Address=@Address{(waybillIds.Count > 0 ? " and t3.Id in @Ids" : "")} ;";
                            // Parameters are this group's mark, address and single inside number,
                            // plus the selected ids when there are any. A null mark, like a null
                            // address, makes the equality fail and leaves the group without parcel
                            // lines.
                            list[i].WayBillVolumeCollection = cn.Query<ContainerWayBillVolumeModel>(sql, new { Marks = list[i].Marks, InsideNos = new[] { list[i].InsideNO }, Address = list[i].ShipAddress, Ids = waybillIds })?.ToList();
                            if (list[i].ShipAddress == null || string.IsNullOrWhiteSpace(list[i].ShipAddress))
                            {
                                errMarks += list[i].Id + ",";
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
                #endregion

                #region 生成Excel
                List<string> tblSheetName = new List<string>();
                string fileSource = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string exportFilePath = $@"{fileSource}\{ExportFilePath.ExportPath}";
                string tempPath = $@"{fileSource}\{ExportFilePath.SendListTemplate}";

                FileHelper.DeleteSpecialDirectoryData(exportFilePath, 5);

                string mark = "";

                // list holds at least one group here, because an empty result already threw inside
                // the connection block.
                if (!string.IsNullOrWhiteSpace(list[0].Marks))
                {

                    mark = ExcelHeper.RemoveSpecialCharacter(list[0].Marks);
                }
                // The naming rule is the same as in _MF: a non-null collection gives
                // insideNos_mark.xlsx, otherwise insideNos_count.xlsx.
                if (containerModel.WayBillCollection != null)
                {
                    fileName = ExcelHeper.RemoveSpecialCharacter(insideNos) + "_" + $"{mark}.xlsx";
                }
                else
                {
                    fileName = ExcelHeper.RemoveSpecialCharacter(insideNos) + "_" + $"{list.Count}.xlsx";
                }

                // ExportSendList_LK receives groups without sender company details and with parcel
                // lines built from volume rows as described above.
                string outputFile = ExcelHeper.ExportSendList_LK(userSession, tempPath, $@"{exportFilePath}\{fileName}", list);
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return fileName;
        }


        /// <summary>
        /// 导出货栈派送单，同唛头同地址 ShipAddress Marks
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_HS(UserSession userSession, ContainerModel containerModel)
        {
            string fileName = "";
            try
            {
                #region 验证
                // Validation and filter building follow _MF, including the rewrite of the caller's
                // InsideNO into a quoted list.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }
                #endregion

                #region 保存提交数据
                string filter = " 1=1 ";
                string insideNos = "";
                string[] insideNoList = new string[0];
                List<long?> waybillIds = new List<long?>();
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    filter += string.Format("and t1.Id in @Ids");
                    waybillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (waybillIds.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    filter += "and t1.Marks =@Marks ";
                }
                if (!string.IsNullOrEmpty(containerModel.InsideNO))
                {
                    insideNos = containerModel.InsideNO;
                    if (containerModel.InsideNO.Substring(0, 1) == ",")//截取第一位
                    {
                        insideNos = insideNos.Substring(1);
                    }
                    insideNoList = insideNos.Split(',');
                    containerModel.InsideNO = "(" + insideNos + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    filter += " and t3.InsideNO in @InsideNos   ";
                }

                var list = new List<ContainerSendWayBillModel>();

                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    ///查询出所有派送单头数据
                    string sql = $@" select Max(t1.Id) as Id,t1.CustomerId, Address as ShipAddress,Tel as ShipToTel,Postcode,Consignees as ShipToContact,State as ShipToState
                                                        ,t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t1.CompanyId,t3.InsideNO
                                                        ,t3.ExternalNO ,t1.Marks,t1.ShippingMethodName,t1.GoodsNatureName
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                       where  {filter}  group by Address,Tel,Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId,t3.InsideNO,t1.State
                                                        ,t3.ExternalNO,t1.ShippingMethodName,t1.GoodsNatureName  order by t1.Marks";
                    // Groups are built as in _LK, with state, shipping method and goods nature and
                    // without any sender company lookup.
                    list = cn.Query<ContainerSendWayBillModel>(sql, new { InsideNos = insideNoList, Ids = waybillIds, Marks = containerModel.Marks })?.ToList();
                    if (list != null && list.Count > 0)
                    {
                        string errMarks = "";
                        // This parcel query takes dimensions, weight, volume and pieces from the
                        // waybill volume row, which must match the loading record's FVOLUMEID
                        // exactly. A record without an id therefore gives a line with those
                        // columns null. Waybill totals, billing method and charge volume are added
                        // as in _MF.
                        for (int i = 0; i < list.Count; i++)
                        {
                            //查询地址下唛头件毛体数据
                            sql = $@"select t5.FLENGTH as Length,t5.FWIDTH as Width,t5.FHEIGHT as Height,t5.FVOLUME as Volume,t3.UnitPrice 
                                                ,t5.FWEIGHT as Weight,t5.FQTY as QTY,t5.FGOODSNAME as GoodsName,t3.Remarks ,t3.Id as WaybillId
                                                ,t3.QTY as TQTY,t3.VOLUME as TVolume,t3.WEIGHT as TWeight,FBILLINGMETHOD BillingMethod,t3.ChargeVolume
                                                from   V_SAL_Container t1 left join T_SAL_CONTAINER_W t2 on t1.Id =t2.FCONTAINERID 
						                                        left join  V_SAL_WayBill t3 on t3.Id=t2.FWAYBILLID 
						                                        left join T_SAL_WAYBILL_V t5 on t5.FWAYBILLID=t3.Id AND t2.FVOLUMEID=t5.FID
                                                left join T_BD_SHIPPINGCHANNEL t6 on t6.FId=t3.ShippingChannelId
                                                where t1.InsideNO in @InsideNos and t3.Marks=@Marks and t3.Address=@Address{(waybillIds.Count > 0 ? " and t3.Id in @Ids" : "")} ;";
                            // Each group's lines are limited to its own inside number, mark and
                            // address, and to the selected ids when any were given.
                            list[i].WayBillVolumeCollection = cn.Query<ContainerWayBillVolumeModel>(sql, new { Marks = list[i].Marks, InsideNos = new[] { list[i].InsideNO }, Address = list[i].ShipAddress, Ids = waybillIds }).ToList();
                            if (list[i].ShipAddress == null || string.IsNullOrWhiteSpace(list[i].ShipAddress))
                            {
                                errMarks += list[i].Id + ",";
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
                #endregion

                #region 生成Excel
                List<string> tblSheetName = new List<string>();
                string fileSource = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string exportFilePath = $@"{fileSource}\{ExportFilePath.ExportPath}";
                string tempPath = $@"{fileSource}\{ExportFilePath.SendListTemplate}";

                FileHelper.DeleteSpecialDirectoryData(exportFilePath, 5);

                string mark = "";

                // The file name uses the first group's mark; the list is non-empty here because an
                // empty result threw earlier.
                if (!string.IsNullOrWhiteSpace(list[0].Marks))
                {

                    mark = ExcelHeper.RemoveSpecialCharacter(list[0].Marks);
                }

                if (containerModel.WayBillCollection != null)
                {
                    fileName = ExcelHeper.RemoveSpecialCharacter(insideNos) + "_" + $"{mark}.xlsx";
                }
                else
                {
                    fileName = ExcelHeper.RemoveSpecialCharacter(insideNos) + "_" + $"{list.Count}.xlsx";
                }

                // ExportSendList_HS is given the same template and output paths as the other
                // exports.
                string outputFile = ExcelHeper.ExportSendList_HS(userSession, tempPath, $@"{exportFilePath}\{fileName}", list);
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return fileName;
        }

        /// <summary>
        /// 导出派送单（旭晨、铭盛），同柜同唛头同地址一张，带运费、清关费、税费及核销状态
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_XC(UserSession userSession, ContainerModel containerModel)
        {
            string fileName = "";
            try
            {
                #region 验证
                // Same validation messages as the other exports; a blank InsideNO stops the method
                // before the Substring call below.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }
                #endregion

                #region 保存提交数据
                string filter = " 1=1 ";
                string insideNos = "";
                string[] insideNoList = new string[0];
                List<long?> waybillIds = new List<long?>();
                // Here the caller's InsideNO is left unchanged, and the inside-number filter is
                // added unconditionally, since validation guarantees a value.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
                {
                    filter += "and t1.Id in @Ids";
                    waybillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {
                    filter += "and t1.Marks =@Marks ";
                }
                // insideNos keeps the comma-separated numbers for the file name, while the split
                // array feeds the query.
                insideNos = containerModel.InsideNO;
                if (insideNos.Substring(0, 1) == ",")
                {
                    insideNos = insideNos.Substring(1);
                }
                insideNoList = insideNos.Split(',');
                filter += " and t3.InsideNO in @InsideNos   ";

                var list = new List<ContainerSendWayBillModel>();
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // One sheet per container, mark, address and receiver. The fees are the
                    // waybills' own amounts summed over the group; the group counts as written
                    // off only when every waybill in it is.
                    string sql = $@" select Max(t1.Id) as Id,t1.CustomerId, Address as ShipAddress,Tel as ShipToTel,Postcode,Consignees as ShipToContact,max(t1.PsRemarks) as PsRemarks
                                                        ,t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY,sum(t1.Volume) as Volume,sum(t1.Weight) as Weight,t3.InsideNO
                                                        ,max(t3.LoadingDate) as LoadingDate,t3.EstimatedArrivalDate,t1.CompanyId,t5.FNUMBER as PortNumber
                                                        ,sum(isnull(t1.Freight,0)) as Freight,sum(isnull(t1.Tax,0)) as Tax,sum(isnull(t1.CustomsClearanceFee,0)) as CustomsClearanceFee
                                                        ,sum(isnull(t1.ExtrasAmount,0)) as OtherTotalCost
                                                        ,case when sum(case when t1.WriteOffStatus=@Complete then 0 else 1 end)=0 then @Complete else '' end as WriteOffStatus
                                                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join T_BD_SUPPORTINFO t5 on t1.PortId=t5.FID 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId 
                                                       where  {filter}  group by Address,Tel,Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId,t3.InsideNO,t3.EstimatedArrivalDate
                                                            ,t5.FNUMBER,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel order by t3.InsideNO,t1.Marks";
                    // Grouping also splits by estimated arrival date and by port number (FNUMBER
                    // of the support record for PortId), and rows are ordered by inside number,
                    // then mark. Fee sums use isnull(...,0), so a waybill with no freight adds 0.
                    // For write-off, 3 waybills with 2 Complete give an inner sum of 1 and an
                    // empty status. A null status also adds 1, because the comparison is not true.
                    list = cn.Query<ContainerSendWayBillModel>(sql, new { InsideNos = insideNoList, Ids = waybillIds, Marks = containerModel.Marks, Complete = WriteOffStatus.Complete }).ToList();
                    // A null or empty result throws, so list[0] can be read below without a check.
                    if (list == null || list.Count == 0)
                    {
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                    // A group without the sender company from its peer record takes the default one.
                    PeersInfoModel peersInfo = new PeersInfoModel();
                    // The default sender is looked up once, by this Remarks value, before the
                    // loop. Its first match fills every group without a company name. If nothing
                    // is found, those groups keep blank company fields, and CompanyId takes the
                    // peer record's Id.
                    peersInfo.Remarks = "默认地址";
                    List<PeersInfoModel> peersInfoModels = CommonDALHelper.QueryPeersInfo(peersInfo);
                    foreach (var item in list)
                    {
                        if (string.IsNullOrWhiteSpace(item.CompanyName) && peersInfoModels.Count > 0)
                        {
                            item.CompanyId = peersInfoModels[0].Id;
                            item.CompanyName = peersInfoModels[0].CompanyName;
                            item.CompanyLogo = peersInfoModels[0].CompanyLogo;
                            item.CompanyAddr = peersInfoModels[0].ShipToAddr;
                            item.CompanyTel = peersInfoModels[0].ShipToTel;
                        }
                    }
                }
                #endregion

                #region 生成Excel
                // No parcel or waybill lines are loaded for this export; the Excel writer gets
                // only the grouped totals, fees and status.
                string fileSource = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                string exportFilePath = $@"{fileSource}\{ExportFilePath.ExportPath}";
                string tempPath = $@"{fileSource}\{ExportFilePath.SendListTemplate}";
                FileHelper.DeleteSpecialDirectoryData(exportFilePath, 5);

                string mark = "";
                if (!string.IsNullOrWhiteSpace(list[0].Marks))
                {
                    mark = ExcelHeper.RemoveSpecialCharacter(list[0].Marks);
                }
                // Same naming rule as the other exports: a non-null collection gives
                // insideNos_mark.xlsx, otherwise insideNos_count.xlsx.
                if (containerModel.WayBillCollection != null)
                {
                    fileName = ExcelHeper.RemoveSpecialCharacter(insideNos) + "_" + $"{mark}.xlsx";
                }
                else
                {
                    fileName = ExcelHeper.RemoveSpecialCharacter(insideNos) + "_" + $"{list.Count}.xlsx";
                }
                // ExportSendList_XC writes the groups to the export folder under fileName.
                string outputFile = ExcelHeper.ExportSendList_XC(userSession, tempPath, $@"{exportFilePath}\{fileName}", list);
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 导出派送单（ETA），同唛头同地址：运单号*件数、快递单号
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_ETA(UserSession userSession, ContainerModel containerModel)
        {
            string fileName = "";
            try
            {
                string insideNos;
                // QuerySendListByMarks validates the model, builds the groups with their waybill
                // lines and totals, and returns the comma-separated inside numbers through
                // insideNos for the file name.
                var list = QuerySendListByMarks(userSession, containerModel, out insideNos);
                // A separate connection is opened only to add express numbers, after
                // QuerySendListByMarks has closed its own.
                using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    foreach (var item in list)
                    {
                        // The express numbers that delivered the group's waybills into the
                        // warehouse, comma-separated.
                        var ids = item.WayBillCollection.Select(x => x.Id).ToList();
                        // Groups left with no lines are skipped and keep ExpressNo unset, e.g.
                        // when none of their waybills was in the id selection. Blank express
                        // numbers are excluded and duplicates removed. The order of the joined
                        // values is whatever the database returns, e.g. "E1,E2".
                        if (ids.Count > 0)
                        {
                            string sql = @"select distinct b.FEXPRESSNO from T_SAL_WAYBILL_E a inner join T_SAL_DELIVERYEXPRESS b on a.FEXPRESSID=b.FID
                                            where a.FWAYBILLID in @Ids and isnull(b.FEXPRESSNO,'')<>''";
                            item.ExpressNo = string.Join(",", cn.Query<string>(sql, new { Ids = ids }));
                        }
                    }
                }
                // SendListFileName also cleans the export folder, so it must run before the
                // workbook is written, as it does here.
                fileName = SendListFileName(containerModel, insideNos, list);
                string fileSource = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // The template and output paths are built the same way as in the other exports:
                // both sit under the configured root.
                string outputFile = ExcelHeper.ExportSendList_ETA(userSession, $@"{fileSource}\{ExportFilePath.SendListTemplate}", $@"{fileSource}\{ExportFilePath.ExportPath}\{fileName}", list);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 导出派送单（鑫宏），同唛头同地址：品名、派送备注
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_XH(UserSession userSession, ContainerModel containerModel)
        {
            string fileName = "";
            try
            {
                string insideNos;
                // The groups already carry the merged goods names and delivery remarks from
                // QuerySendListByMarks, so no query is needed here.
                var list = QuerySendListByMarks(userSession, containerModel, out insideNos);
                fileName = SendListFileName(containerModel, insideNos, list);
                string fileSource = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                // ExportSendList_XH writes to the export folder under the name from
                // SendListFileName, and only that name is returned.
                string outputFile = ExcelHeper.ExportSendList_XH(userSession, $@"{fileSource}\{ExportFilePath.SendListTemplate}", $@"{fileSource}\{ExportFilePath.ExportPath}\{fileName}", list);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return fileName;
        }

        /// <summary>
        /// 派送单数据：所选柜子里同唛头、同地址、同收件人的运单一组（同 ExportSendListToMarks），
        /// 带组内运单明细、合计的件数体积重量、品名、派送备注、作业号及发件公司信息
        /// </summary>
        private static List<ContainerSendWayBillModel> QuerySendListByMarks(UserSession userSession, ContainerModel containerModel, out string insideNos)
        {
            // Throws the same validation messages as the export methods, so its callers need no
            // checks of their own.
            if (containerModel == null || containerModel.Id == 0)
            {
                throw new Exception("柜号不允许为空，请选择柜子信息！");
            }
            if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
            {
                throw new Exception("查询内部柜号不能为空！");
            }
            string filter = " 1=1 ";
            List<long?> waybillIds = new List<long?>();
            // Selected ids override Marks, as in the other methods, and are also kept for the
            // in-memory line filter below.
            if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)
            {
                filter += "and t1.Id in @Ids";
                waybillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
            }
            else if (!string.IsNullOrEmpty(containerModel.Marks))
            {
                filter += "and t1.Marks =@Marks ";
            }
            // insideNos is set before any query, so the out value holds the list without its
            // leading comma whenever the method returns normally.
            insideNos = containerModel.InsideNO;
            if (insideNos.Substring(0, 1) == ",")
            {
                insideNos = insideNos.Substring(1);
            }
            string[] insideNoList = insideNos.Split(',');
            filter += " and t3.InsideNO in @InsideNos   ";

            List<ContainerSendWayBillModel> list;
            using (SqlConnection cn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                // This grouping leaves out the inside number, so one group can span every selected
                // container. Pieces, weight and volume are not summed in SQL but computed from the
                // lines below. IsShow comes from the peer-info join.
                string sql = $@" select Max(t1.Id) as Id,t1.CustomerId, Address as ShipAddress,Tel as ShipToTel,Postcode,Consignees as ShipToContact,
                                                        t1.CustomerName,t1.Marks,max(t3.LoadingDate) as LoadingDate,t1.CompanyId,t4.IsShow
                                                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId 
                                                       where  {filter}  group by Address,Tel,Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.CompanyId
                                                            ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t4.IsShow order by t1.Marks";
                list = cn.Query<ContainerSendWayBillModel>(sql, new { InsideNos = insideNoList, Ids = waybillIds, Marks = containerModel.Marks }).ToList();
                // An empty result throws, which also lets SendListFileName read list[0] safely.
                if (list == null || list.Count == 0)
                {
                    throw new Exception("所选择的柜子还没有派送单信息！");
                }

                PeersInfoModel peersInfo = new PeersInfoModel();
                // The default sender is fetched once, before the loop, and reused for every group
                // that lacks a company name.
                peersInfo.Remarks = "默认地址";
                List<PeersInfoModel> peersInfoModels = CommonDALHelper.QueryPeersInfo(peersInfo);
                foreach (var item in list)
                {
                    // The lines are what the selected containers hold of each waybill: pieces,
                    // weight and volume summed from the loading records.
                    sql = @"select isnull(b.JobNo,'') as JobNo,a.GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,Address,Tel,Postcode,Consignees,a.Remarks,d.Weight,d.QTY,a.CustomerId,d.Volume 
                                                                from V_SAL_WayBill a left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                             left join V_SAL_Container b on c.ContainerId=b.Id 
                                                            left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                                             where b.InsideNO in @InsideNos and a.Marks=@Marks and a.Address=@Address order by c.SerialNumber,a.Number";
                    // Lines match on mark and address over all selected inside numbers, not on the
                    // selected ids. Groups sharing mark and address but differing in phone,
                    // postcode or receiver therefore get the same lines. Joining subquery d on the
                    // container gives one line per waybill per container, ordered by SerialNumber
                    // and then Number. A null mark or address matches no lines.
                    item.WayBillCollection = cn.Query<WayBillModel>(sql, new { Marks = item.Marks, InsideNos = insideNoList, Address = item.ShipAddress }).ToList();
                    // When ids were selected, lines outside the selection are dropped here, so the
                    // totals match the header filter.
                    if (waybillIds.Count > 0)
                    {
                        item.WayBillCollection = item.WayBillCollection.Where(x => waybillIds.Contains(x.Id)).ToList();
                    }
                    // Every group's InsideNO becomes the whole joined list, e.g. "C1,C2", rather
                    // than a single container.
                    item.InsideNO = insideNos;
                    // Totals count a null as 0, e.g. line pieces 10, null and 5 give QTY 15; an
                    // empty line list gives 0.
                    item.QTY = item.WayBillCollection.Sum(x => x.QTY ?? 0);
                    item.Weight = item.WayBillCollection.Sum(x => x.Weight ?? 0);
                    item.Volume = item.WayBillCollection.Sum(x => x.Volume ?? 0);
                    // JobNo, GoodsName and PsRemarks each join the distinct non-blank values in
                    // line order, e.g. goods "A", "A", null, "B" give "A,B". An empty JobNo from
                    // the isnull in the query is skipped the same way.
                    item.JobNo = string.Join(",", item.WayBillCollection.Select(x => x.JobNo).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct());
                    item.GoodsName = string.Join(",", item.WayBillCollection.Select(x => x.GoodsName).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct());
                    item.PsRemarks = string.Join(",", item.WayBillCollection.Select(x => x.PsRemarks).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct());

                    // The default sender fills any group without a company name, and unlike _XC
                    // this also copies IsShow.
                    if (string.IsNullOrWhiteSpace(item.CompanyName) && peersInfoModels.Count > 0)
                    {
                        var data = peersInfoModels[0];
                        item.CompanyId = data.Id;
                        item.CompanyName = data.CompanyName;
                        item.CompanyLogo = data.CompanyLogo;
                        item.CompanyAddr = data.ShipToAddr;
                        item.CompanyTel = data.ShipToTel;
                        item.IsShow = data.IsShow;
                    }
                }
            }
            // Each returned group has its lines, totals and, where a default sender was found,
            // company details set.
            return list;
        }

        /// <summary>
        /// 派送单文件名：柜号_唛头（指定运单）或 柜号_组数，并清理导出目录
        /// </summary>
        private static string SendListFileName(ContainerModel containerModel, string insideNos, List<ContainerSendWayBillModel> list)
        {
            // The export folder is cleaned here, so callers must call this before writing the
            // workbook, as both exports do.
            string fileSource = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
            FileHelper.DeleteSpecialDirectoryData($@"{fileSource}\{ExportFilePath.ExportPath}", 5);
            string mark = "";
            // list must hold at least one group; QuerySendListByMarks guarantees this by throwing
            // on an empty result.
            if (!string.IsNullOrWhiteSpace(list[0].Marks))
            {
                mark = ExcelHeper.RemoveSpecialCharacter(list[0].Marks);
            }
            // A non-null collection, even an empty one, gives insideNos_mark.xlsx. Otherwise the
            // name uses the group count, e.g. "C1" with 3 groups gives a name ending in _3.xlsx.
            if (containerModel.WayBillCollection != null)
            {
                return ExcelHeper.RemoveSpecialCharacter(insideNos) + "_" + $"{mark}.xlsx";
            }
            return ExcelHeper.RemoveSpecialCharacter(insideNos) + "_" + $"{list.Count}.xlsx";
        }
    }
}
