/*
 * Data-access helpers for goods-receipt waybills (收货单), using Dapper against SQL Server.
 * CopyWaybill_Old runs on the caller's connection and transaction. It clones an agent company's
 * in-stock waybill into a head-company copy, along with its volume, E and T child rows. The other
 * database methods each open their own connection from ConfigHelper, and the write methods among
 * them begin a transaction and commit it as their last database step. QueryAgencyWayBillFee builds
 * a WHERE clause for the fee view from a filter model, and the expense and declaration writers let
 * CommonFunctionHelper.GetSearchFormate turn their models into column and value lists. Two HTTP
 * helpers post a body and return either the response text or the name of a saved PDF.
 */
using BarcodeLib;
using Dapper;
using Quartz.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using ThoughtWorks.QRCode.Codec;
using ThoughtWorks.QRCode.Codec.Data;
using ThoughtWorks.QRCode.Codec.Util;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 数据接口层(收货单)
    /// </summary>

    public partial class WayBillDALHelper
    {
        /// <summary>
        /// Shared log4net logger for this partial class. HttpPostDataToByte writes failures to it,
        /// and BatchModifyWayBillAddress writes rejected and successful requests.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(WayBillDALHelper));


        /// <summary>
        /// 生产副本单新方案（副本单去掉业务关联信息，如费用等）
        /// </summary>
        /// <param name="wayBillModel"></param>
        /// <param name="oDapper"></param>
        public static void CopyWaybill_Old(WayBillModel wayBillModel, IDbTransaction oDbTransaction, SqlConnection oDapper)
        {
            bool result = false;
            try
            {
                //当前入仓公司id
                string sql = string.Empty;
                // The head company (总公司) is looked up first because it becomes both the owning
                // company of the copy and the reference for the early exits below.
                sql = string.Format("select FId from T_BD_COMPANY where FCOMPANYTYPE='总公司'");
                long hCompanyId = oDapper.QueryFirstOrDefault<long>(sql, null, oDbTransaction);
                // QueryFirstOrDefault<long> yields 0 when no head company row exists, so in that
                // case nothing is copied and the method returns silently.
                if (hCompanyId <= 0)
                {
                    return;
                }
                // A waybill already owned by the head company gets no copy.
                if (wayBillModel.CompanyId == hCompanyId)
                {
                    return;
                }
                //下单公司类型 是否是代理
                sql = string.Format("select FId from T_BD_COMPANY where FId=@CompanyId and FCOMPANYTYPE='代理'");
                long agentCompanyId = oDapper.QueryFirstOrDefault<long>(sql, new { wayBillModel.CompanyId }, oDbTransaction);
                if (agentCompanyId <= 0)
                {
                    return;
                }
                //获取总公司客户id
                sql = string.Format("select FID from T_BD_CUSTOMER where FAGENTID = @CompanyId");
                long hCustomerId = oDapper.QueryFirstOrDefault<long>(sql, new { wayBillModel.CompanyId }, oDbTransaction);
                string insertSql = string.Empty;
                // Format slots: {0} is the source waybill id, used both as the copy's FCUSTNUMER
                // and in the source filter. {1} is the head company id written to FCOMPANYID, {2}
                // is the head-company customer written to FCUSTOMERID, and {3} is the in-stock
                // status. Example: source 5001, head company 1, customer 300 gives a new row with
                // FCUSTOMERID 300, FCUSTNUMER '5001' and FCOMPANYID 1. The WHERE clause copies
                // only a source that is in stock and not yet copied, and the copy itself starts
                // with FISCOPY 0.
                insertSql = string.Format(@"insert T_SAL_WAYBILL( FCUSTOMERID,FNUMBER,FSHIPPINGMETHODID,FQTY,FVOLUME,FWEIGHT,FGOODSNAME,FGOODSNATUREID,FSALERID,FPORTID,
                            FSTATUS,FREMARKS,FCREATERID,FCREATEDATE,FMODIFIERID,FMODIFYDATE,FSHIPPINGCHANNELID,FISCOMBINE,FCOMBINENO,FWRITEOFFSTATUS,FWRITEOFFAMOUNT
                            ,FCHANNELSUPPLIERID,FTRACKNO,FCUSTOMERVOLUME,
                            FMARKS,FConsignees,FTEL,FAddress,FPostcode,FORDERTYPE,FADDITIONCOEFFICIENT,FPACKEDDATE,FDELIVERYDATE,FPSREMARKS,FBILLREMARKS,FCUSTNUMER,
                            FISEXPORT,FAUDITSTATUS,FSTORAGEDATE,FISUNPACK,FISSEPARATECUSTOMSCLEARANCE,FGROUPID,
                            FSHIPMENTID,FDESTINATIONPORTID,FSHIPMENTPORTID,FCLEARANCEWAY,FCABINETTYPE,FISFUMIGATION,FISINSURANCE,
                            FISCOMPLETE,FCONFIRMVOLUME,FCONFIRMWEIGHT,FTOTALDECLAREDVALUE,FACTUALDECLAREDVALUE,FCOMPANYID,FPICKERID,FISCOPY )
                    select {2},FNUMBER,FSHIPPINGMETHODID,FQTY,FVOLUME,FWEIGHT,FGOODSNAME,FGOODSNATUREID,FSALERID,FPORTID,
                            FSTATUS,FREMARKS,FCREATERID,FCREATEDATE,FMODIFIERID,FMODIFYDATE,FSHIPPINGCHANNELID,FISCOMBINE,FCOMBINENO,FWRITEOFFSTATUS,FWRITEOFFAMOUNT
                            ,FCHANNELSUPPLIERID,FTRACKNO,FCUSTOMERVOLUME,
                            FMARKS,FConsignees,FTEL,FAddress,FPostcode,FORDERTYPE,FADDITIONCOEFFICIENT,FPACKEDDATE,FDELIVERYDATE,FPSREMARKS,FBILLREMARKS,'{0}',
                            FISEXPORT,FAUDITSTATUS,FSTORAGEDATE,FISUNPACK,FISSEPARATECUSTOMSCLEARANCE,FGROUPID,
                            FSHIPMENTID,FDESTINATIONPORTID,FSHIPMENTPORTID,FCLEARANCEWAY,FCABINETTYPE,FISFUMIGATION,FISINSURANCE,
                            FISCOMPLETE,FCONFIRMVOLUME,FCONFIRMWEIGHT,FTOTALDECLAREDVALUE,FACTUALDECLAREDVALUE,{1},FPICKERID,0 from T_SAL_WAYBILL where fid = {0} and FStatus='{3}' and isnull(FISCOPY,0)=0; ",
                            wayBillModel.Id, hCompanyId, hCustomerId, WayBillStatus.Instock);
                // SCOPE_IDENTITY returns the identity generated by this insert in the same batch,
                // so id is the new copy's FID. It is not affected by inserts made through
                // triggers.
                insertSql += "SELECT SCOPE_IDENTITY();";
                int id = oDapper.QueryFirstOrDefault<int>(insertSql, wayBillModel, oDbTransaction);
                // A positive id means a row was actually inserted, so the source passed the status
                // and not-yet-copied filter.
                if (id > 0)
                {
                    // The copy takes its own FID as its number, which keeps it distinct from the
                    // source's FNUMBER.
                    insertSql = string.Format("Update T_SAL_WAYBILL set FNUMBER=FID where FID={0} ;", id); //副本单单号设为副本单FID
                    // Flagging the source with FISCOPY=1 makes the isnull(FISCOPY,0)=0 filter
                    // above reject it next time, so repeated calls on the same waybill add no
                    // further copies.
                    insertSql += string.Format("Update T_SAL_WAYBILL set FISCOPY=1 where FID={0} ;", wayBillModel.Id); //源单标记为已生成副本
                    //保存收货单体积数据副本单数据
                    insertSql += string.Format(@"insert  T_SAL_WAYBILL_V
                                            (
                                            FWAYBILLID,
                                            FLENGTH,
                                            FWIDTH,
                                            FHEIGHT,
                                            FVOLUME,
                                            FWEIGHT,
                                            FQTY,
                                            FISFULLVOLUME
                                            )
                                            select {0},
                                            FLENGTH,
                                            FWIDTH,
                                            FHEIGHT,
                                            FVOLUME,
                                            FWEIGHT,
                                            FQTY,
                                            FISFULLVOLUME
                                            from T_SAL_WAYBILL_V where FWAYBILLID={1};", id, wayBillModel.Id);
                    // The express rows in T_SAL_WAYBILL_E are re-pointed to the copy the same way
                    // as the volume rows, by selecting the source's rows with the new FWAYBILLID.
                    insertSql += string.Format(@"insert  T_SAL_WAYBILL_E
                                            (
                    FWAYBILLID,
                                            FEXPRESSID
                                            )
                                            select {0},
                                            FEXPRESSID
                                            from T_SAL_WAYBILL_E where FWAYBILLID={1};", id, wayBillModel.Id);
                    // Track rows keep their original creator and creation date rather than getting
                    // new ones.
                    insertSql += string.Format(@"insert T_SAL_WAYBILL_T (FWAYBILLID,FTRACKID,FCREATERID,FCREATEDATE)
                                                                 select {0},FTRACKID,FCREATERID,FCREATEDATE from T_SAL_WAYBILL_T where FWAYBILLID={1};", id, wayBillModel.Id);
                }
                // All the follow-up statements go to the server as one batch inside the caller's
                // transaction. Committing or rolling back is left to the caller.
                id = oDapper.Execute(insertSql, null, oDbTransaction);
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// 查询代理公司运单相关费用
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="v_WayBillModel"></param>
        public static List<V_WayBillModel> QueryAgencyWayBillFee(UserSession userSession, V_WayBillModel v_WayBillModel)
        {
            List<V_WayBillModel> V_WayBillList = new List<V_WayBillModel>();
            try
            {
                string CurrencyId = "";
                // The currency, internal number, marks and company filters are copied out of the
                // model and cleared before the model is passed to GetSearchFormate. The ones used
                // later are added back as explicit conditions below.
                if (v_WayBillModel.CurrencyId != null && !string.IsNullOrWhiteSpace(v_WayBillModel.CurrencyId))
                {
                    CurrencyId = v_WayBillModel.CurrencyId;
                    v_WayBillModel.CurrencyId = null;
                }
                string insideNO = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.InsideNO))
                {
                    insideNO = v_WayBillModel.InsideNO;
                    v_WayBillModel.InsideNO = null;
                }
                string Marks = "";
                if (v_WayBillModel != null && !string.IsNullOrWhiteSpace(v_WayBillModel.Marks))
                {
                    Marks = v_WayBillModel.Marks;
                    v_WayBillModel.Marks = null;
                }
                string CompanyName = "";
                if (v_WayBillModel != null)
                {
                    CompanyName = v_WayBillModel.Company;
                    v_WayBillModel.Company = null;
                }
                // GetSearchFormate derives either a primary-key field or generic query conditions
                // from the remaining non-null model properties.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<V_WayBillModel>(v_WayBillModel);
                string whereStr = " 1=1 ";
                // When a primary key is present, the lookup is by a.Id alone and any generic
                // conditions are not appended.
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    whereStr += string.Format(" and a.Id=@Id");
                }
                else if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    whereStr += " and " + searchFormate.QueryField;

                if (!string.IsNullOrWhiteSpace(v_WayBillModel.Keywords))
                {
                    // The keywords are wrapped for a substring LIKE search, so "AB" becomes
                    // "%AB%". The keyword condition itself comes from CommonFunctionDALHelper for
                    // this form number and is appended to whereStr by reference.
                    v_WayBillModel.Keywords = string.Format("%{0}%", v_WayBillModel.Keywords);
                    string keywordsSql = CommonFunctionDALHelper.GetKeywordsSearchCondition(v_WayBillModel.FormNO, ref whereStr);
                }
                if (!string.IsNullOrWhiteSpace(CurrencyId))
                {
                    long currencyIdValue;
                    // A currency id that does not parse as a long is dropped instead of producing
                    // a condition.
                    if (long.TryParse(CurrencyId, out currencyIdValue))
                        whereStr += string.Format(" and FCurrencyId={0}", currencyIdValue);
                }
                if (!string.IsNullOrWhiteSpace(insideNO))
                {
                    // The model property is reset to the wrapped pattern because the query binds
                    // @InsideNO from the same model object.
                    v_WayBillModel.InsideNO = string.Format("%{0}%", insideNO);
                    whereStr += " and e.InsideNO like @InsideNO";
                }
                if (!string.IsNullOrWhiteSpace(Marks))
                {
                    v_WayBillModel.Marks = string.Format("%{0}%", Marks);
                    // One marks value is matched against both the shipping marks and the waybill
                    // number.
                    whereStr += " and (a.Marks like @Marks or a.Number like @Marks)";
                }


                // Appends the default process-status condition for this form number to whereStr.
                CommonFunctionDALHelper.GetDefaultProcessStatus(v_WayBillModel.FormNO, ref whereStr);

                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = string.Format(@"select FID from T_BD_CUSTOMER where FAGENTID in ({0})", userSession.AllCompany);
                    long custsumerID = oDapper.Query<long>(sql).FirstOrDefault();
                    //获取应收客户
                    whereStr += string.Format(" and a.FEECUSTOMERID=1000000+{0} and a.CompanyId={2} and PaymentStatus='{1}'  ", userSession.Company
                            , PaymentStatus.TobePaid, CommonCache.GetHeadCompanyId());
                    // Derived columns: Profit is TotalAmount minus CostFreight, Arrears is
                    // TotalAmount minus WriteOffAmount, and OtherTotalCost adds the extra charges
                    // and subtracts the discount. QTY, Weight and Volume come from the
                    // container-loading totals (h) when a row exists for the waybill and
                    // container, otherwise from the waybill itself.
                    sql = string.Format(@" select a.Id,FeeCustomerNumber as CustomerNumber,FeeCustomerName as CustomerName,isnull(h.QTY,a.QTY) as QTY,isnull(h.Weight,a.Weight) as Weight,
                                            CombineNO,feeCustomerId CustomerId,f.CurrencyName,a.GoodsNatureName,a.Status,a.Remarks,a.FeeId
                                            ,isnull(h.Volume,a.Volume) as Volume,a.GoodsName,ShippingMethodNumber,ShippingMethodName,ShippingMethodId
                                            ,a.GoodsNatureId,IsCombine,a.CreateDate,ShippingChannelId,ShippingChannelNumber,ShippingChannelName
                                            ,WriteOffStatus,WriteOffAmount,Freight,Tax,ExtrasAmount,PrintFormatId,PrintFormatName,c.Name as PortName
                                            ,DeliveryCharge,PackingCharge,SpecialOperationFee,PayCharge,TotalAmount,ChannelRemark,ChannelSupplierRemark                                                             
                                            ,CustomerVolume,UnitPrice,PreferentialAmount,ChargeVolume,a.CostFreight,ChannelSupplierId
                                            ,a.Postcode,a.Address,a.Tel,a.Marks,a.Consignees,a.PortId ,a.SalerName,a.SalerId,(TotalAmount-CostFreight) as Profit
                                            ,(TotalAmount-WriteOffAmount) as Arrears,d.LoadingDate,e.InsideNO,PackedDate,a.DeliveryDate,a.BillRemarks,PaymentStatus
                                            ,(SpecialOperationFee+DeliveryCharge+ExtrasAmount+PackingCharge+InsuranceCost+FumigationCost-a.PreferentialAmount) as OtherTotalCost,CustNumer
                                            ,a.TOTALAMOUNT as TotalCost,feeCompanyName as CompanyName,a.Number,a.PaymentStatus,f.CurrencyId
                                            from V_SAL_WayBill_Fee a left join V_BD_Channel_supplier b on a.ChannelSupplierId=b.Id
                                            left join V_BD_SupportInfo c on a.PortId=c.Id 
                                                left join (select t3.BillId,max(ContainerId) as ContainerId, STUFF((select ',' + t2.InsideNO from 
                                                V_SAL_ContrainerEntry t1 
                                            left join V_SAL_Container  t2 on t1.ContainerId=t2.Id where t1.BillId=t3.BillId for xml path('')),1,1,'') as InsideNO
	                                            from  V_SAL_ContrainerEntry t3 group by t3.BillId ) e on a.Id=e.BillId
	                                            left join(select Id,LoadingDate from  V_SAL_Container) d on d.Id=e.ContainerId 
                                            left join V_BD_CUSTOMER f on f.Id=a.feeCustomerId
                                            left join (select FWAYBILLID,sum(FQTY) as QTY,sum(FWeight)as Weight,sum(FVOLUME) AS Volume,FCONTAINERID
                                            from T_SAL_CONTAINER_W  group by FWAYBILLID,FCONTAINERID) as h on h.FWAYBILLID=a.Id and h.FCONTAINERID=e.ContainerId
                                                    where  {0}    order by LoadingDate desc,DeliveryDate desc,Id desc;", whereStr);
                    // The model serves as the parameter object, so @Id, @InsideNO, @Marks and the
                    // keyword and generic conditions all bind from its current property values.
                    V_WayBillList = oDapper.Query<V_WayBillModel>(sql, v_WayBillModel).ToList();
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return V_WayBillList;
        }
        #region  提交数据
        public static string HttpPostData(string url, string data, Encoding encode, string contentType, Dictionary<string, string> dicHeader = null)
        {
            string result = string.Empty;
            // ContentLength must be the encoded byte count, not the string length. With UTF-8, one
            // Chinese character counts as three bytes.
            byte[] datas = encode.GetBytes(data);
            HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(url);
            //添加请求头
            if (dicHeader != null && dicHeader.Count > 0)
            {
                foreach (var item in dicHeader)
                {
                    // Each supplied header is added as given. Headers that HttpWebRequest exposes
                    // as properties, such as Content-Type, are set through those properties below.
                    httpReq.Headers.Add(item.Key, item.Value);
                }
            }
            httpReq.Method = "POST";
            httpReq.ContentType = contentType;
            httpReq.ContentLength = datas.Length;
            try
            {
                using (Stream reqStream = httpReq.GetRequestStream())
                {
                    reqStream.Write(datas, 0, datas.Length);
                }
                // GetResponse throws WebException for error HTTP statuses, so those end in the
                // catch block too, not as a returned body.
                using (WebResponse wr = httpReq.GetResponse())
                {

                    // The response is decoded with the same encoding used for the request body.
                    StreamReader sr = new StreamReader(wr.GetResponseStream(), encode);
                    result = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                }
            }
            catch (Exception ex)
            {
                // On any failure the caller gets the fixed string "错误" instead of an exception, so
                // callers must compare against it.
                result = "错误";
            }
            return result;
        }
        /// <summary>
        /// Saves the POST response as a PDF file and returns only its file name, for example pno
        /// "ABC" gives "ABC_" followed by a fourteen-digit timestamp and ".pdf". The file goes
        /// under the configured export root plus the ExportFilePath.ExportPath subfolder. Two calls
        /// with the same pno in the same second produce the same name, and FileMode.Create
        /// overwrites the earlier file.
        /// </summary>
        public static string HttpPostDataToByte(string url, string data, Encoding encode, string contentType, string pno, Dictionary<string, string> dicHeader = null)
        {
            string result = string.Empty;
            byte[] datas = encode.GetBytes(data);
            HttpWebRequest httpReq = (HttpWebRequest)WebRequest.Create(url);
            //添加请求头
            if (dicHeader != null && dicHeader.Count > 0)
            {
                foreach (var item in dicHeader)
                {
                    httpReq.Headers.Add(item.Key, item.Value);
                }
            }
            httpReq.Method = "POST";
            httpReq.ContentType = contentType;
            httpReq.ContentLength = datas.Length;
            try
            {
                using (Stream reqStream = httpReq.GetRequestStream())
                {
                    reqStream.Write(datas, 0, datas.Length);
                }
                using (WebResponse wr = httpReq.GetResponse())
                {
                    Stream s = wr.GetResponseStream();
                    string ExportPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string savePath = string.Format("{0}\\{1}", ExportPath, ExportFilePath.ExportPath);
                    result = pno + "_" + string.Format("{0}.pdf", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    string savePath1 = string.Format("{0}\\{1}", savePath, result);
                    using (FileStream fs = new FileStream(savePath1, FileMode.Create, FileAccess.Write))
                    {
                        int byteLength = 2048;
                        byte[] buff = new byte[2048];
                        // Copies the response in 2048-byte chunks until Read returns 0, which
                        // marks the end of the stream.
                        while (true)
                        {
                            byteLength = s.Read(buff, 0, buff.Length);
                            if (byteLength > 0)
                            {
                                fs.Write(buff, 0, byteLength);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged as JSON, and callers get the same "错误" marker as
                // HttpPostData.
                logger.Error(StringUtils.JsonToString(ex));
                result = "错误";
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Runs a caller-built query and maps its first row. QueryFirst throws when there are no
        /// rows, and that exception, like any other, is caught, so the result is null both for an
        /// empty result and for a failed query.
        /// </summary>
        public static V_WayBillModel GetWayBillModel(string sql)
        {
            V_WayBillModel v_WayBillModel = null;
            try
            {
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    v_WayBillModel = conn.QueryFirst<V_WayBillModel>(sql);
                }
            }
            catch (Exception)
            {

            }
            return v_WayBillModel;
        }
        /// <summary>
        /// 批量修改收货单地址数据
        /// </summary>
        /// <param name="batchWaybillAddress"></param>
        /// <returns></returns>
        public static bool BatchModifyWayBillAddress(BatchWaybillAddress batchWaybillAddress)
        {
            bool result = false;
            try
            {
                IDbTransaction oDbTransaction = null;
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // The transaction is begun on this connection, and each statement below passes
                    // it. Any exception before Commit leaves it uncommitted, and disposing the
                    // connection rolls it back.
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();
                    string strSql = "";
                    //配置收货单中的联系人
                    strSql = string.Format(@"select distinct FCustomerId from T_SAL_WAYBILL where FID in ({0})", string.Join(",", batchWaybillAddress.WaybillIds.ToArray()));
                    var customerIdList = oDapper.Query<long>(strSql, null, oDbTransaction).ToList();
                    if (customerIdList.Count > 1)
                    {
                        logger.Error("批量修改地址失败!传入信息" + Newtonsoft.Json.JsonConvert.SerializeObject(batchWaybillAddress));
                        throw new Exception("批量修改地址只支持修改同客户收货单！");
                    }
                    //加一层 防止前端不传地址所属客户，但是收货单的所属客户已经存在
                    if (customerIdList.Count == 1 && batchWaybillAddress.WayBills.CustomerId != null && batchWaybillAddress.WayBills.CustomerId > 0 && customerIdList[0] != batchWaybillAddress.WayBills.CustomerId)
                    {
                        logger.Error("批量修改地址失败!传入信息" + Newtonsoft.Json.JsonConvert.SerializeObject(batchWaybillAddress));
                        throw new Exception(" 收货单所属客户与地址所属客户不同不可修改 ！");
                    }

                    // The same Marks, Contacts, Tel, Address and Postcode values from WayBills are
                    // written to every listed waybill. Contacts maps to the FConsignees column.
                    strSql = string.Format(@"Update T_SAL_WAYBILL set  FMarks=@Marks,FConsignees=@Contacts,FTel=@Tel,FAddress=@Address,FPostcode=@Postcode
                                                    where FID in ({0});", string.Join(",", batchWaybillAddress.WaybillIds.ToArray())
                                                    );

                    int count = oDapper.Execute(strSql, batchWaybillAddress.WayBills, oDbTransaction);
                    //日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel

                    {
                        UserId = batchWaybillAddress.WayBills.ModifierId,
                        BillId = Convert.ToInt32(batchWaybillAddress.WaybillIds[0]),
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.Modify,
                        Contents = string.Format("批量修改收货单{0}地址", string.Join(",", batchWaybillAddress.WaybillIds.ToArray())),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(batchWaybillAddress)
                    }, oDapper, oDbTransaction);


                    logger.Info("批量修改收货单成功！传入信息" + Newtonsoft.Json.JsonConvert.SerializeObject(batchWaybillAddress));
                    oDbTransaction.Commit();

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
        /// 添加收货单费用
        /// </summary>

        /// <param name="wayBillExpenseDetails"></param>
        /// <returns></returns>
        public static bool AddWayBillExpense(WayBillExpenseDetailsModel wayBillExpenseDetails)
        {
            bool result = false;
            IDbTransaction oDbTransaction = null;
            try
            {
                // The model is validated before any connection is opened, so bad input throws
                // without touching the database.
                if (wayBillExpenseDetails == null)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                if (wayBillExpenseDetails.WayBillId == null || wayBillExpenseDetails.WayBillId <= 0)
                {
                    throw new Exception(string.Format("收货单号不可为空 "));
                }
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<WayBillExpenseDetailsModel>(wayBillExpenseDetails);
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();
                    // InsertField and InsertValue come from GetSearchFormate and are expected to
                    // be a parenthesised column list and a matching parameter list, bound from the
                    // model by Dapper.
                    string strsql = string.Format(@"insert T_BD_EXPENSE {0}
                                                                values {1};", searchFormate.InsertField, searchFormate.InsertValue);
                    var res = oDapper.Execute(strsql, wayBillExpenseDetails, oDbTransaction);
                    oDbTransaction.Commit();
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
        /// 修改收货单费用
        /// </summary>
        /// <param name="wayBillExpenseDetails"></param>
        /// <returns></returns>
        public static bool ModifyWayBillExpense(WayBillExpenseDetailsModel wayBillExpenseDetails)
        {
            bool result = false;
            IDbTransaction oDbTransaction = null;
            try
            {
                // An update needs a positive Id, because GetSearchFormate's PKField becomes the
                // WHERE clause.
                if (wayBillExpenseDetails == null || wayBillExpenseDetails.Id == null || wayBillExpenseDetails.Id <= 0)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<WayBillExpenseDetailsModel>(wayBillExpenseDetails);
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();
                    // UpdateField is the SET list GetSearchFormate builds from the model's
                    // properties, and PKField limits the update to the expense row with that Id.
                    string strsql = string.Format(@"update T_BD_EXPENSE set {0}
                                                                where {1};", searchFormate.UpdateField, searchFormate.PKField);
                    var res = oDapper.Execute(strsql, wayBillExpenseDetails, oDbTransaction);
                    oDbTransaction.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        public static bool DeleteWayBillExpense(UserSession userSession, WayBillExpenseDetailsModel wayBillExpenseDetails)
        {
            bool result = false;
            IDbTransaction oDbTransaction = null;
            try
            {
                // Both the expense Id and its WayBillId must be positive. The delete matches on
                // both, so an expense id that belongs to another waybill deletes nothing.
                if (wayBillExpenseDetails == null || wayBillExpenseDetails.Id == null || wayBillExpenseDetails.Id < 1 || wayBillExpenseDetails.WayBillId == null || wayBillExpenseDetails.WayBillId < 1)
                {
                    throw new Exception("传入的参数不对，订单Id不允许为空！");
                }
                string sql = "";
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();
                    // FOrdertype is read only as an existence check. A missing waybill, or one
                    // whose order type is blank, is reported as not found.
                    sql = string.Format(@"select t1.FOrdertype from T_SAL_WAYBILL t1 
                                                where t1.FID = @Id  ");
                    string status = oDapper.QueryFirstOrDefault<string>(sql, new { Id = wayBillExpenseDetails.WayBillId }, oDbTransaction);
                    if (string.IsNullOrWhiteSpace(status))
                    {
                        throw new Exception("收货单不存在。");
                    }
                    sql = string.Format(@"delete T_BD_EXPENSE  where FID = @Id and FWayBillId=@WayBillId;");
                    // The affected-row count is not checked, so a delete that matches no row still
                    // logs and returns true.
                    int res = oDapper.Execute(sql, new { wayBillExpenseDetails.Id, wayBillExpenseDetails.WayBillId }, oDbTransaction);
                    //记录操作日志

                    CommonDALHelper.WriteOperateLog(new OperationLogModel
                    {
                        UserId = userSession.UserId,
                        BillId = wayBillExpenseDetails.WayBillId,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = "删除收货单费用明细",
                        Contents = string.Format("收货单{1}费用明细{0}已删除", wayBillExpenseDetails.Id, wayBillExpenseDetails.WayBillId),
                        JsonData = Newtonsoft.Json.JsonConvert.SerializeObject(wayBillExpenseDetails)
                    }, oDapper, null);

                    oDbTransaction.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }


        #region 收货单报关单信息



        /// <summary>
        /// Inserts one customs-declaration (报关单) row into T_SAL_WAYBILL_D for an existing waybill
        /// id, following the same validate, build column list, insert and commit steps as
        /// AddWayBillExpense.
        /// </summary>
        public static bool AddWayBillInvoice(WayBillDeclareModel wayBillDeclareModel)
        {
            bool result = false;
            IDbTransaction oDbTransaction = null;
            try
            {
                if (wayBillDeclareModel == null)
                {
                    throw new Exception(string.Format("传入的参数不可为空 "));
                }
                if (wayBillDeclareModel.WayBillId == null || wayBillDeclareModel.WayBillId <= 0)
                {
                    throw new Exception(string.Format("收货单号不可为空 "));
                }
                // GetSearchFormate builds the insert column and value lists from the declaration
                // model's non-null properties, and Dapper binds the values from the same model.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate<WayBillDeclareModel>(wayBillDeclareModel);
                using (SqlConnection oDapper = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (oDapper.State == ConnectionState.Closed) oDapper.Open();
                    oDbTransaction = oDapper.BeginTransaction();
                    string strsql = string.Format(@"insert T_SAL_WAYBILL_D {0}
                                                                values {1};", searchFormate.InsertField, searchFormate.InsertValue);
                    var res = oDapper.Execute(strsql, wayBillDeclareModel, oDbTransaction);
                    oDbTransaction.Commit();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
        #endregion
    }
}
