/*
 * Builds Excel delivery-list workbooks (.xlsx) for waybills and returns the name of the file
 * written. Each method first checks its input. It then turns container numbers and/or selected
 * waybill Ids into a WHERE fragment that uses Dapper list parameters, and runs a grouped query
 * over the waybill, container-entry, container and peer-info views. The rows are handed to an
 * ExcelHeper export method along with a template path and an output path under the configured
 * export directory. Two of the methods re-query per-row waybill details and, when a row has no
 * company name, fill in the company record queried with Remarks "默认地址". Every failure reaches the
 * caller as an exception with a user-facing message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MIROVIA.Services.YN.Model;
using Dapper;
using System.Data.SqlClient;
using MIROVIA.Services.YN.Library;
using System.Web;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System.Data;
using System.Data.OleDb;
using Newtonsoft.Json;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ContainerDALHelper
    {
        #region "导出柜子派送单到Excel"

        /// <summary>
        /// Writes one workbook for the comma-separated container numbers in InsideNO, optionally
        /// narrowed to selected waybills, and returns only the file name; callers must combine it
        /// with the export folder themselves. Id must be non-zero and InsideNO non-blank. As a side
        /// effect, the caller's containerModel.InsideNO is rewritten into a quoted list.
        /// </summary>
        public static string ExportSendListToMarks_QS(UserSession userSession, ContainerModel containerModel)
        {
            // Stays empty until the export has run; it is the method's return value.
            string fileName = "";
            try
            {
                #region 参数验证
                // A null model short-circuits here, so the later member accesses never see null.
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                // This check also guarantees that InsideNO is non-empty, so the Substring(0, 1)
                // call below cannot fail.
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }
                #endregion
                #region "根据柜号查询派送单数据"

                // " 1=1 " ends in a space, so each fragment appended later can start with "and"
                // and still produce valid SQL.
                string strSQL = " 1=1 ";
                List<long?> waybillIds = new List<long?>();
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)//是否按指定的运单Id查询
                {
                    // Dapper expands @Ids from the waybillIds list into one parameter per element.
                    strSQL += string.Format("and t1.Id in @Ids");
                    // Holds the Ids of the explicitly chosen waybills; the list stays empty when
                    // none are passed.
                    waybillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (waybillIds.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                string inSideNo = "";
                List<string> insideNos = new List<string>();
                if (!string.IsNullOrEmpty(containerModel.InsideNO))//是否指定柜号？
                {
                    inSideNo = containerModel.InsideNO;
                    // One leading comma is dropped, so ",A1,B2" becomes "A1,B2".
                    if (containerModel.InsideNO.Substring(0, 1) == ",")
                    {
                        inSideNo = inSideNo.Substring(1);
                    }
                    // Continuing the example, InsideNO becomes "(A1,B2)", and the Replace chain
                    // then turns it into "('A1','B2')". This quoted form is what later reaches
                    // RemoveSpecialCharacter when the file name is built.
                    containerModel.InsideNO = "(" + inSideNo + ")";
                    containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                    // The Dapper list behind @InsideNOs, e.g. ["A1", "B2"]. Items are not trimmed,
                    // so "A1, B2" would look up " B2".
                    insideNos = inSideNo.Split(',').ToList();
                    strSQL += " and t3.InsideNO in @InsideNOs   ";
                }

                List<ContainerSendWayBillModel> dtWaybill = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // Groups by recipient (address, tel, postcode, consignee), customer, marks,
                    // container, company fields, tax, clearance fee, port and the container-entry
                    // SerialNumber. QTY, Volume, Weight and TotalAmount are summed within each
                    // group, and Max(Id)/max(GoodsName) pick one representative value. Rows come
                    // back ordered by SerialNumber.
                    string strGroup = string.Format(@" select Max(t1.Id) as Id,t1.CustomerId, Address as ShipAddress,Tel as ShipToTel,Postcode,Consignees as ShipToContact,t1.Tax,
                                                        t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,t3.InsideNO,t3.LoadingDate,sum(t1.Volume) as Volume,sum(t1.Weight) as Weight,
                                                        t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel,sum(t1.TotalAmount) as TotalAmount,
                                                        t3.EstimatedArrivalDate,t1.CustomsClearanceFee,max(t1.GoodsName) as GoodsName,t5.FNUMBER as PortNumber,t2.SerialNumber 
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join T_BD_SUPPORTINFO t5 on t1.PortId=t5.FID 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId where  {0} 
                                                        group by Address,Tel,Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t3.InsideNO,t3.LoadingDate,t3.EstimatedArrivalDate,
                                                        t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t1.Tax,t1.CustomsClearanceFee,t5.FNUMBER,t2.SerialNumber  order by t2.SerialNumber", strSQL);
                    // Executes the grouped query with the Ids and InsideNOs lists bound as
                    // parameters.
                    dtWaybill = conn.Query<ContainerSendWayBillModel>(strGroup, new { InsideNO = containerModel.InsideNO, InsideNOs = insideNos, Ids = waybillIds }).ToList();
                    #endregion
                    // An empty result goes to the else branch and throws, so no file is produced
                    // for a container with no matching rows.
                    if (dtWaybill != null && dtWaybill.Count > 0)
                    {
                        #region "初始化模板文件路径"
                        List<string> result = new List<string>();
                        string FilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        // Output and template paths are joined with a backslash under the
                        // configured ExportFilePath root.
                        string ResultFilePath = string.Format("{0}\\{1}", FilePath, ExportFilePath.ExportPath);
                        string TemplatePath = string.Format("{0}\\{1}", FilePath, ExportFilePath.SendListTemplate);
                        string TemplatePath_SG = string.Format("{0}\\{1}", FilePath, ExportFilePath.SendListTemplate_SG);
                        //创建目标文件夹
                        FileHelper.DeleteSpecialDirectoryData(ResultFilePath, 5);
                        #endregion
                        #region "输出派送单 --运单模式"
                        string strMarks = "";
                        // Only the first row's Marks are used in the file name, even when the rows
                        // carry different marks.
                        if (!string.IsNullOrWhiteSpace(dtWaybill[0].Marks))
                        {
                            strMarks = ExcelHeper.RemoveSpecialCharacter(dtWaybill[0].Marks);
                        }
                        // strSQL always holds at least " 1=1 ", so the name is built from the
                        // container number, "_PSD_" and the sanitized first-row marks. For
                        // example, marks "AB" give "<container>_PSD_AB.xlsx".
                        if (!string.IsNullOrWhiteSpace(strSQL))
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO) + "_PSD_" + string.Format("{0}.xlsx", strMarks);
                        }
                        else
                        {//按柜子截单
                            fileName = ExcelHeper.RemoveSpecialCharacter(containerModel.InsideNO) + "_" + containerModel.ExternalNO + "_PSD_" + string.Format("{0}.xlsx", dtWaybill.Count);
                        }
                        string ResultCode = "";
                        // The template is chosen by the first row's port number only: "SG" selects
                        // the SG template, and any other value, including null, selects the
                        // default one. Every row is written with that single template.
                        if (dtWaybill[0].PortNumber == "SG")//是上港的模板
                        {
                            ResultCode = ExcelHeper.ExportSendList_QS(userSession, TemplatePath_SG, string.Format("{0}\\{1}", ResultFilePath, fileName), dtWaybill);
                        }
                        else
                        {
                            ResultCode = ExcelHeper.ExportSendList_QS(userSession, TemplatePath, string.Format("{0}\\{1}", ResultFilePath, fileName), dtWaybill);
                        }

                        #endregion
                    }
                    else
                    {
                        // Raised when the query returns no rows for the given containers or
                        // waybills.
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Returns a bare file name such as "A1_PSD_AB.xlsx" that sits inside ResultFilePath.
            return fileName;
        }
        #region -原多客户可以选择 导出派送单
        /// <summary>
        /// Exports one delivery list for an explicit set of waybills, independent of any container
        /// number. All selected waybills must collapse into a single recipient group, or the method
        /// throws. Returns the file name built from the method-level InsideNO and the first row's
        /// marks.
        /// </summary>
        public static string ExportSendListToOrders(UserSession userSession, ContainerModel containerModel)
        {
            string fileName = "";//最后返回的文件名
            // A method-level value that is copied onto the row and used in the file name.
            string InsideNO = "";
            try
            {
                #region 参数验证
                // Requires at least one waybill. A null containerModel makes this access throw,
                // and that exception propagates like the validation errors.
                if (containerModel.WayBillCollection == null || containerModel.WayBillCollection.Count < 1)
                {
                    throw new Exception("运单号不能为空！");
                }
                #endregion
                #region "根据柜号查询派送单数据"

                string strSQL = " 1=1 ";
                List<long?> waybillIds = new List<long?>();
                // Always true after the validation above, so the Id filter is always applied.
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)//是否按指定的运单Id查询
                {
                    strSQL += string.Format("and t1.Id in @Ids");
                    waybillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                }
                List<ContainerSendWayBillModel> dtWaybill = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //查询派送单数据
                    string strGroup = "";
                    // For login company "ENT", Marks is left out of both the select list and the
                    // GROUP BY. Waybills with different marks but the same recipient then merge
                    // into one row.
                    if (userSession != null && userSession.LoginCompany == "ENT")
                    {//查询数据是否需要柜号
                        // Address is taken with max() rather than grouped, so two waybills that
                        // differ only in address still form one row.
                        strGroup = string.Format(@" select t1.CustomerId, max(Address) as ShipAddress,Tel as ShipToTel,Postcode,Consignees as ShipToContact,
                                                        t1.CustomerName,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate
                                                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId where  {0} 
                                                        group by Tel,Postcode,Consignees,t1.CustomerName,t1.CustomerId
                                                            ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel ", strSQL);

                    }
                    else
                    {
                        strGroup = string.Format(@" select t1.CustomerId, max(Address) as ShipAddress,Tel as ShipToTel,Postcode,Consignees as ShipToContact,
                                                        t1.CustomerName,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t1.Marks
                                                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId where  {0} 
                                                        group by Tel,Postcode,Consignees,t1.CustomerName,t1.CustomerId
                                                            ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t1.Marks ", strSQL);
                    }
                    // Only @Ids is bound here, because the WHERE fragment contains no other
                    // parameters.
                    dtWaybill = conn.Query<ContainerSendWayBillModel>(strGroup, new { Ids = waybillIds }).ToList();
                    #endregion
                    #region "客户信息处理"
                    if (dtWaybill != null && dtWaybill.Count > 0)
                    {
                        //查询公司信息
                        if (dtWaybill.Count > 1)
                        {
                            // More than one grouped row means the waybills differ in customer,
                            // tel, postcode, consignee, company fields (or marks, outside ENT).
                            // For example, three waybills with two distinct postcodes give two
                            // rows and raise this error.
                            throw new Exception("运单的：客户，邮编，电话，收件人必须一样才可以导出！");
                        }
                        PeersInfoModel model = new PeersInfoModel();
                        model.Remarks = "默认地址";
                        // Used as a fallback company when a row has no CompanyName; only the first
                        // record returned is read.
                        List<PeersInfoModel> dts = CommonDALHelper.QueryPeersInfo(model);
                        string strExts = "";
                        for (int i = 0; i < dtWaybill.Count; i++)
                        {
                            #region "重新查询派送单明细"

                            // Fetches one detail row per waybill per container entry. Quantities,
                            // weight and volume are summed from T_SAL_CONTAINER_W for that waybill
                            // within that container, so a waybill split across two containers
                            // yields two rows. JobNo is returned as GoodsName and the container
                            // number as DeclareName.
                            strGroup = string.Format(@"select isnull(b.JobNo,'') as GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,Address,Tel,Postcode,Consignees,a.Remarks,d.Weight,d.QTY,
                                                            a.CustomerId,d.Volume,b.InsideNO as DeclareName
                                                                from V_SAL_WayBill a left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                             left join V_SAL_Container b on c.ContainerId=b.Id 
                                                            left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                                             where a.id in  @Ids", strSQL);
                            // Every selected waybill is attached to the row, since the filter is
                            // the full Id list rather than the row's own group.
                            dtWaybill[i].WayBillCollection = conn.Query<WayBillModel>(strGroup, new { Ids = waybillIds }).ToList();
                            if (dtWaybill[i].WayBillCollection.Count > 0)
                            {
                                string PsRemarks = "";
                                string name = "";
                                for (int j = 0; j < dtWaybill[i].WayBillCollection.Count; j++)
                                {
                                    // On the last pass, one trailing character is trimmed from
                                    // each accumulator. The length checks keep Substring from
                                    // running on an empty string.
                                    if (j == dtWaybill[i].WayBillCollection.Count - 1)
                                    {
                                        if (PsRemarks.Length > 0) PsRemarks = PsRemarks.Substring(0, PsRemarks.Length - 1);
                                        if (name.Length > 0) name = name.Substring(0, name.Length - 1);


                                        // InsideNO is shared across iterations of the outer loop,
                                        // so any trimming here carries over to later rows.
                                        if (InsideNO.Length > 0) InsideNO = InsideNO.Substring(0, InsideNO.Length - 1);
                                    }
                                }
                                dtWaybill[i].PsRemarks = PsRemarks;
                                dtWaybill[i].InsideNO = InsideNO;
                                dtWaybill[i].JobNo = name;
                            }
                            #endregion

                            // Rows without a ship address have their Id appended with a trailing
                            // comma, e.g. "12,15,".
                            if (dtWaybill[i].ShipAddress == null || string.IsNullOrWhiteSpace(dtWaybill[i].ShipAddress))
                            {//没有收件地址
                                strExts += dtWaybill[i].Id.ToString() + ",";
                            }

                            if (dtWaybill[i].CompanyName == null || string.IsNullOrWhiteSpace(dtWaybill[i].CompanyName))
                            {//获取公司信息
                                // When the row has no company name and the default-company query
                                // returned nothing, the export stops here with an error.
                                if (dts.Count > 0)
                                {
                                    dtWaybill[i].CompanyId = dts[0].Id;
                                    dtWaybill[i].CompanyName = dts[0].CompanyName;
                                    dtWaybill[i].CompanyLogo = dts[0].CompanyLogo;
                                    dtWaybill[i].CompanyAddr = dts[0].ShipToAddr;
                                    dtWaybill[i].CompanyTel = dts[0].ShipToTel;
                                    // IsShow is copied only in this method;
                                    // ExportSendListToMarks_ZX copies the other company fields but
                                    // not this one.
                                    dtWaybill[i].IsShow = dts[0].IsShow;
                                }
                                else
                                {
                                    throw new Exception("没有找到公司信息！！！");
                                }
                            }
                        }
                        #endregion
                        #region "初始化模板文件路径"
                        List<string> result = new List<string>();
                        string FilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string ResultFilePath = string.Format("{0}\\{1}", FilePath, ExportFilePath.ExportPath);
                        string TemplatePath = string.Format("{0}\\{1}", FilePath, ExportFilePath.SendListTemplate);
                        //创建目标文件夹
                        FileHelper.DeleteSpecialDirectoryData(ResultFilePath, 5);
                        #endregion
                        #region "输出派送单 --运单模式"
                        string strMarks = "";
                        if (!string.IsNullOrWhiteSpace(dtWaybill[0].Marks))
                        {
                            strMarks = ExcelHeper.RemoveSpecialCharacter(dtWaybill[0].Marks);
                        }
                        // Validation guarantees WayBillCollection is non-null, so the name is
                        // InsideNO, an underscore and the sanitized first-row marks, e.g.
                        // "_AB.xlsx" when InsideNO is empty.
                        if (containerModel.WayBillCollection != null)
                        {
                            fileName = ExcelHeper.RemoveSpecialCharacter(InsideNO) + "_" + string.Format("{0}.xlsx", strMarks);
                        }
                        else
                        {//按柜子截单
                            fileName = ExcelHeper.RemoveSpecialCharacter(InsideNO) + "_" + string.Format("{0}.xlsx", dtWaybill.Count);
                        }
                        // Uses the single default template; this method has no port-based template
                        // choice.
                        string ResultCode = ExcelHeper.ExportSendList(userSession, TemplatePath, string.Format("{0}\\{1}", ResultFilePath, fileName), dtWaybill);

                        #endregion
                    }
                    else
                    {
                        // Reached when none of the selected waybill Ids match a row in the grouped
                        // query.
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
        #endregion
        /// <summary>
        /// ExportSendListToMarks_ZX
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="containerModel"></param>
        /// <returns></returns>
        public static string ExportSendListToMarks_ZX(UserSession userSession, ContainerModel containerModel)
        {
            string fileName = "";
            try
            {
                #region 参数验证
                if (containerModel == null || containerModel.Id == 0)
                {
                    throw new Exception("柜号不允许为空，请选择柜子信息！");
                }
                if (string.IsNullOrWhiteSpace(containerModel.InsideNO))
                {
                    throw new Exception("查询内部柜号不能为空！");
                }
                #endregion
                #region "根据柜号查询派送单数据"

                // The Id filter takes priority; the Marks filter applies only when no waybills are
                // passed. With neither, every waybill in the containers is included.
                string strSQL = " 1=1 ";
                List<long?> waybillIds = new List<long?>();
                if (containerModel.WayBillCollection != null && containerModel.WayBillCollection.Count > 0)//是否按指定的运单Id查询
                {
                    strSQL += string.Format("and t1.Id in @Ids");
                    waybillIds = containerModel.WayBillCollection.Select(i => i.Id).ToList();
                    if (waybillIds.Count < 1)
                    {
                        throw new Exception("导出运单数据不能为空！");
                    }
                }
                else if (!string.IsNullOrEmpty(containerModel.Marks))
                {//按唛头查询
                    strSQL += "and t1.Marks =@Marks ";
                }
                // Unlike the QS method, the container filter is always added, because InsideNO is
                // required by the checks above.
                string inSideNo = containerModel.InsideNO;
                if (containerModel.InsideNO.Substring(0, 1) == ",")
                {
                    inSideNo = inSideNo.Substring(1);
                }
                containerModel.InsideNO = "(" + inSideNo + ")";
                containerModel.InsideNO = containerModel.InsideNO.Replace("(", "('").Replace(")", "')").Replace(",", "','");
                // inSideNo keeps the unquoted form, e.g. "A1,B2", and later becomes each row's
                // InsideNO and the file-name prefix.
                List<string> insideNos = inSideNo.Split(',').ToList();
                strSQL += " and t3.InsideNO in @InsideNOs   ";


                List<ContainerSendWayBillModel> dtWaybill = new List<ContainerSendWayBillModel>();
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //查询派送单数据
                    string strGroup = string.Format(@" select Max(t1.Id) as Id,t1.CustomerId, Address as ShipAddress,Tel as ShipToTel,Postcode,Consignees as ShipToContact,t5.FNUMBER as PortNumber,
                                                        t1.CustomerName,t1.Marks,sum(t1.QTY) as QTY ,max(t3.LoadingDate) as LoadingDate,t3.EstimatedArrivalDate,t1.ConfirmVolume
                                                        ,t4.CompanyName,t4.CompanyLogo,t4.ShipToAddr as CompanyAddr,t4.ShipToTel as CompanyTel,t2.SerialNumber
                                                        from V_SAL_WayBill t1 left join V_SAL_ContrainerEntry t2 on t1.Id =t2.BillId  
                                                        left join V_SAL_Container t3 on t2.ContainerId=t3.Id 
                                                        left join V_BD_PeersInfo t4 on t4.CustomerId=t1.CustomerId
                                                        left join T_BD_SUPPORTINFO t5 on t1.PortId=t5.FID where  {0} 
                                                        group by Address,Tel,Postcode,Consignees,t1.CustomerName,t1.Marks,t1.CustomerId,t1.ConfirmVolume,t2.SerialNumber,t1.Number
                                                            ,t4.CompanyLogo,t4.CompanyName,t4.ShipToAddr,t4.ShipToTel,t5.FNUMBER,t3.EstimatedArrivalDate order by t2.SerialNumber,t1.Number", strSQL);
                    // Binds every list and scalar parameter that the two possible WHERE fragments
                    // can reference; Marks may be null when only Ids are used.
                    dtWaybill = conn.Query<ContainerSendWayBillModel>(strGroup, new { InsideNO = containerModel.InsideNO, InsideNOs = insideNos, Marks = containerModel.Marks, Ids = waybillIds }).ToList();
                    #endregion
                    #region "客户信息处理"
                    if (dtWaybill != null && dtWaybill.Count > 0)
                    {
                        //查询公司信息
                        PeersInfoModel model = new PeersInfoModel();
                        model.Remarks = "默认地址";
                        List<PeersInfoModel> dts = CommonDALHelper.QueryPeersInfo(model);
                        string strExts = "";
                        for (int i = 0; i < dtWaybill.Count; i++)
                        {
                            #region 重新查询派送单明细

                            // The details are matched to the row by container numbers, marks and
                            // ship address rather than by the row's Id. Rows sharing marks and
                            // address therefore receive the same detail list. A null ShipAddress
                            // compares as unknown in SQL, which leaves the list empty. Freight,
                            // Tax and ExtrasAmount sum "到付" expenses whose fee names are "运费",
                            // "清关费", or "消费税"/"其他代收费".
                            strGroup = $@"select isnull(b.JobNo,'') as GoodsName, a.PsRemarks,a.Id,a.Number,a.Marks,Address,Tel,Postcode,Consignees,a.Remarks,d.Weight,d.QTY,a.CustomerId,d.Volume, 
                                                            e.Freight,f.Tax,g.ExtrasAmount,a.ConfirmVolume,c.SerialNumber
                                                                from V_SAL_WayBill a left join V_SAL_ContrainerEntry c on a.Id =c.BillId  
                                                                
                                                             left join V_SAL_Container b on c.ContainerId=b.Id 
                                                            left join (select FWAYBILLID,FContainerId,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume
                                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FContainerId) as d  on d.FWAYBILLID=a.Id AND FContainerId =c.ContainerId
                                    left join (select sum(FAMOUNT) as Freight,FWAYBILLID from T_BD_EXPENSE a left join T_BD_SUPPORTINFO b on a.FFEETYPEID=b.FID where FPAYMENTMETHOD='到付' and b.FNAME='运费' group by FWAYBILLID) e on e.FWAYBILLID=a.Id
                                    left join (select sum(FAMOUNT) as Tax,FWAYBILLID from T_BD_EXPENSE a left join T_BD_SUPPORTINFO b on a.FFEETYPEID=b.FID where FPAYMENTMETHOD='到付' and b.FNAME='清关费' group by FWAYBILLID) f on f.FWAYBILLID=a.Id
                                    left join (select sum(FAMOUNT) as ExtrasAmount,FWAYBILLID from T_BD_EXPENSE a left join T_BD_SUPPORTINFO b on a.FFEETYPEID=b.FID where FPAYMENTMETHOD='到付' and b.FNAME  in ('消费税','其他代收费')group by FWAYBILLID) g on g.FWAYBILLID=a.Id
                                                             where b.InsideNO in @InsideNOs and a.Marks=@Marks and a.Address=@Address{(waybillIds.Count > 0 ? " and a.Id in @Ids" : "")} order by c.SerialNumber,a.Number";
                            dtWaybill[i].WayBillCollection = conn.Query<WayBillModel>(strGroup, new { Marks = dtWaybill[i].Marks, InsideNOs = insideNos, Address = dtWaybill[i].ShipAddress, Ids = waybillIds }).ToList();

                            // PsRemarks and JobNo are set to empty strings and InsideNO to the
                            // cleaned container list, but only when detail rows were found.
                            if (dtWaybill[i].WayBillCollection.Count > 0)
                            {
                                string PsRemarks = "";
                                string name = "";
                                dtWaybill[i].PsRemarks = PsRemarks;
                                dtWaybill[i].InsideNO = inSideNo;
                                dtWaybill[i].JobNo = name;
                            }
                            #endregion

                            if (dtWaybill[i].ShipAddress == null || string.IsNullOrWhiteSpace(dtWaybill[i].ShipAddress))
                            {//没有收件地址
                                strExts += dtWaybill[i].Id.ToString() + ",";
                            }

                            // If no default-company record exists, the company fields stay blank
                            // and the export continues, whereas ExportSendListToOrders throws in
                            // this case.
                            if (dtWaybill[i].CompanyName == null || string.IsNullOrWhiteSpace(dtWaybill[i].CompanyName))
                            {//获取公司信息
                                if (dts.Count > 0)
                                {
                                    dtWaybill[i].CompanyId = dts[0].Id;
                                    dtWaybill[i].CompanyName = dts[0].CompanyName;
                                    dtWaybill[i].CompanyLogo = dts[0].CompanyLogo;
                                    dtWaybill[i].CompanyAddr = dts[0].ShipToAddr;
                                    dtWaybill[i].CompanyTel = dts[0].ShipToTel;
                                }
                            }
                        }
                        #endregion
                        #region "初始化模板文件路径"
                        List<string> result = new List<string>();
                        string FilePath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                        string ResultFilePath = string.Format("{0}\\{1}", FilePath, ExportFilePath.ExportPath);
                        string TemplatePath = string.Format("{0}\\{1}", FilePath, ExportFilePath.SendListTemplate);
                        //创建目标文件夹
                        FileHelper.DeleteSpecialDirectoryData(ResultFilePath, 5);
                        #endregion
                        #region "输出派送单 --运单模式"
                        string strMarks = "";
                        if (!string.IsNullOrWhiteSpace(dtWaybill[0].Marks))
                        {
                            strMarks = ExcelHeper.RemoveSpecialCharacter(dtWaybill[0].Marks);
                        }
                        // A null WayBillCollection names the file by row count, e.g. seven rows
                        // for "A1" give "A1_7.xlsx". A non-null but empty collection, as in a
                        // Marks-only request, uses the first-row marks instead.
                        if (containerModel.WayBillCollection != null)
                        {
                            // Uses the unquoted inSideNo, so "A1,B2" passes through
                            // RemoveSpecialCharacter without the added quotes and parentheses.
                            fileName = ExcelHeper.RemoveSpecialCharacter(inSideNo) + "_" + string.Format("{0}.xlsx", strMarks);
                        }
                        else
                        {//按柜子截单
                            fileName = ExcelHeper.RemoveSpecialCharacter(inSideNo) + "_" + string.Format("{0}.xlsx", dtWaybill.Count);
                        }
                        // Always uses the default template; the PortNumber selected by the query
                        // does not affect the template choice here.
                        string ResultCode = ExcelHeper.ExportSendList_ZX(userSession, TemplatePath, string.Format("{0}\\{1}", ResultFilePath, fileName), dtWaybill);

                        #endregion
                    }
                    else
                    {
                        throw new Exception("所选择的柜子还没有派送单信息！");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Reached only after a successful export, since every failure path throws.
            return fileName;
        }
        #endregion
    }
}
