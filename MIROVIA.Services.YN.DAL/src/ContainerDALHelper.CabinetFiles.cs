/*
 * Manages a container's attachments and its unload step. It reads a container's photo and file
 * rows from T_BD_FILE and replaces the rows of one attachment type. It exports the packing list
 * workbook, or zips that workbook together with every photo and file fetched through OSSHelper,
 * and moves an arrived container to unloaded. Each method opens its own SqlConnection. Writing
 * methods first confirm the T_SAL_CONTAINER row exists, then run their changes and the operation
 * log in one transaction that commits last. Attachment rows point at a container through
 * FTABLEDATAID equal to its FID and FFORTABLE 'T_SAL_CONTAINER'; FTYPE tells the attachment kinds
 * apart and defaults to "CONTAINER".
 */
using Aspose.Cells;
using Dapper;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using ThoughtWorks.QRCode.Codec;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Model.Container;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ContainerDALHelper
    {
        #region 集装箱

        /// <summary>
        /// 查询集装箱拍照信息:Admin/ContainerStorage/QueryCabinetPhoto
        /// 不显示删除状态的文件，已删除的数据
        /// </summary>
        /// <param name="cabinetPhotoModel"></param>
        /// <returns></returns>
        public static List<CabinetPhotoModel> QueryCabinetPhoto(CabinetPhotoModel cabinetPhotoModel)
        {
            StringBuilder SQLCMD = new StringBuilder();
            List<CabinetPhotoModel> lstFile = new List<CabinetPhotoModel>();
            // Starting with "1=1" lets each later filter be appended with a leading " and "
            // without checking whether one came before it.
            string whereSql = " 1=1 ";
            // InsideNO is not used by the lookup; it only appears in the not-found message below,
            // yet it is still required.
            if (string.IsNullOrWhiteSpace(cabinetPhotoModel.InsideNO)) { throw new Exception("自编名称不允许为空！"); }
            // For a nullable id, null <= 0 evaluates to false, so the second test is the one that
            // rejects a missing id.
            if (cabinetPhotoModel.ContainerId <= 0 || cabinetPhotoModel.ContainerId == null) { throw new Exception("自编名称Id不允许为空！"); }

            // A comma switches to list mode: "A,B" becomes FTYPE in @Types, which Dapper expands
            // into one parameter per element. A single value, or an empty one that defaults to
            // CONTAINER, uses plain equality instead.
            if (!string.IsNullOrWhiteSpace(cabinetPhotoModel.AnnexTypeNumber) && cabinetPhotoModel.AnnexTypeNumber.Contains(","))
            {
                whereSql += @" and  FTYPE in @Types";
           }
            else
            {//默认为空柜照片
                // This writes the default back into the caller's model, so the caller sees
                // "CONTAINER" after the call.
                if (string.IsNullOrWhiteSpace(cabinetPhotoModel.AnnexTypeNumber)) { cabinetPhotoModel.AnnexTypeNumber = "CONTAINER"; }
                whereSql += @" and FTYPE=@Type";
            }

            SQLCMD.Clear();
            using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
            {
                #region 校验
                if (connection.State == ConnectionState.Closed)
                    connection.Open();
                SQLCMD.AppendFormat(@"select FID as Id from T_SAL_CONTAINER where FID=@ContainerId  ;"
                                               );
                // The existence check goes through CommonDALHelper.QueryData rather than this
                // connection. An empty result means the container row is absent.
                var exitsCno = CommonDALHelper.QueryData(SQLCMD.ToString(), new { ContainerId = cabinetPhotoModel.ContainerId }).ToList();
                if (exitsCno == null || exitsCno.Count <= 0)//自编名称不存在或已经被删除
                {
                    SQLCMD.Clear();
                    throw new Exception(string.Format("自编名称为{0}的柜子不存在！", cabinetPhotoModel.InsideNO));
                   
                }
                #endregion
                #region 查询柜子拍照信息
                // Only parameter placeholders are spliced in through whereSql; the actual type
                // values are bound by Dapper.
                SQLCMD.Clear().AppendFormat(@"select FTABLEDATAID as ContainerId,FFILEURL as ImageUri ,FTYPE AnnexTypeNumber
                                    from T_BD_FILE where {0} and FTABLEDATAID=@Id and FFORTABLE='T_SAL_CONTAINER';"
                                            , whereSql);
                // The Id comes from the row the check found, not from the request. Both Types (the
                // split list) and Type (the raw string) are supplied, but whereSql refers to only
                // one of them.
                lstFile = connection.Query<CabinetPhotoModel>(SQLCMD.ToString(), new { Id = exitsCno[0].Id, Types = cabinetPhotoModel.AnnexTypeNumber.Split(','), Type = cabinetPhotoModel.AnnexTypeNumber }).ToList();
                #endregion
            }
            // When no attachment of the requested types exists, this is an empty list, not an
            // error.
            return lstFile;

        }

        /// <summary>
        /// 柜子拍照:Admin/ContainerStorage/CabinetPhotograph
        /// </summary>
        /// <returns></returns>
        public static bool CabinetPhotograph(UserSession userSession, CabinetPhotoModel cabinetPhotoModel)
        {
            bool retCode = false;
            try
            {
                #region 参数校验,完整性校验               
                if (cabinetPhotoModel.ContainerId <= 0 || cabinetPhotoModel.ContainerId == null) { throw new Exception("请输入需要拍照的批次Id！"); }
                // A list with Count < 0 cannot occur, so an empty list gets past this check. It is
                // rejected later, after the container lookup.
                if (cabinetPhotoModel.ImageList == null || cabinetPhotoModel.ImageList.Count < 0) { throw new Exception("请传入图片");
                }
                #endregion

                #region 获取批次信息               
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed)
                        connection.Open();
                    // While this local transaction is pending, SqlClient requires every command on
                    // the connection to carry it, which is why each later call passes transaction.
                    // If an exception escapes before Commit, disposing the connection ends the
                    // uncommitted transaction, and the delete and inserts are not kept.
                    var transaction = connection.BeginTransaction();
                    //校验批次是否存在
                    string sql= string.Format(@"select FID as Id ,FInsideNO as InsideNO ,FSTATUS as Status,FREMARKS Remarks from T_SAL_CONTAINER 
                                                where FId = @ContainerId ;");
                    // FirstOrDefault yields null when no row matches, which the next check turns
                    // into an error.
                    var wModel = connection.Query<ContainerModel>(sql, new { ContainerId = cabinetPhotoModel.ContainerId },transaction).FirstOrDefault();
                    if (wModel == null)
                    {
                        throw new Exception(string.Format("批次{0}未找到", cabinetPhotoModel.InsideNO));
                    }

                    List<string> lstImage = cabinetPhotoModel.ImageList;
                    List<object> fileModelList = new List<object>();
                    #region 验证关业务规则
                    // This is the check that actually rejects an empty image list.
                    if (lstImage.Count < 1)
                    {
                        throw new Exception(string.Format("拍照必须有图片才可以操作"));
                    }
                    #endregion
                    #region 拍照落库
                    //默认为空柜照片
                    string Type = string.IsNullOrWhiteSpace(cabinetPhotoModel.AnnexTypeNumber)?"CONTAINER": cabinetPhotoModel.AnnexTypeNumber;
                    // Builds one parameter object per image; all of them share the container Id,
                    // the table name and the resolved type.
                    for (int i = 0; i < lstImage.Count; i++)
                    {
                        //将拍照存储路径都保存数据库 批次
                        string image = lstImage[i];
                        var model = new
                        {
                            TableDataId = wModel.Id,
                            ImageUri = image,
                            ForTable = "T_SAL_CONTAINER",
                            Type = Type
                        };
                        fileModelList.Add(model);
                    }
                    //清除掉原有的该数据
                    sql = string.Format(@"delete T_BD_FILE where FTABLEDATAID=@TableDataId and FFORTABLE='T_SAL_CONTAINER' and FTYPE=@Type;");
                    // Existing rows of the same type are removed first, so the call replaces that
                    // type's set rather than adding to it. Rows of other types are left untouched.
                    connection.Execute(sql, new { TableDataId = wModel.Id, Type = Type }, transaction);

                    sql = string.Format(@"insert T_BD_FILE(FTABLEDATAID,FFORTABLE,FFILEURL,FTYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);");

                    // Given a list, Dapper runs the insert once per element and sums the affected
                    // rows. For example, three images give flag 3.
                    int flag = connection.Execute(sql, fileModelList, transaction);
                    // The result is true once at least one row was inserted, which is always the
                    // case after the empty-list check passes.
                    retCode = flag > 0 ? true : false;
                    //添加日志
                    var logModel = new List<OperationLogModel>();
                    // The log entry stores the whole request serialized as JSON and trims InsideNO
                    // from the database row for the message text.
                    logModel.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = wModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.ReceiptPhotograph,
                        Contents = string.Format(@"自编名称{0}拍照成功", wModel.InsideNO.Trim()),
                        JsonData = JsonConvert.SerializeObject(cabinetPhotoModel),
                        Remarks = ""
                    });
                    // The log write joins the same transaction, so the log entry and the file rows
                    // commit or vanish together.
                    CommonDALHelper.WriteOperateLog_E(logModel, connection, transaction);                  
                    //提交事物
                    transaction.Commit();
                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retCode;
        }

        /// <summary>
        /// 导出装箱单:Admin/Waybill/ExportPackingList
        /// </summary>
        /// <returns></returns>
        public static string ExportPackingList(UserSession userSession, ContainerModel containerModel)
        {
            string newFileName = "";
            try
            {
                #region 完整性校验
                // Checks short-circuit left to right, so a null model is caught before its Id is
                // read.
                if (containerModel == null || containerModel.Id == null || containerModel.Id <= 0)
                {
                    throw new Exception("请至少选择一个批次！");
                }
                #endregion

                #region 取得批次下所有的收货单信息           
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //导出文件存放的路径
                    string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    // Paths are joined with a backslash: configured root, then the export
                    // subfolder. The template path is built the same way.
                    string dirUri = string.Format("{0}\\{1}", rootPath, ExportFilePath.ExportPath);
                    //模板文件
                    string tempUri = string.Format("{0}\\{1}", rootPath, ExportFilePath.PackingListTemplate);
                    //删除多余的存储目录中的文件
                    FileHelper.DeleteSpecialDirectoryData(dirUri, 5);
                    //根据databan and companyId获取Excel中需要展示的数据  
                    var detailModel = ContainerDALHelper.QueryContainerDetail(containerModel.Id.ToString(), null);
                    if (detailModel == null)
                    {
                        throw new Exception(string.Format(@"未找到所选择批次的信息！"));
                    }
                    // The name is InsideNO_装箱单_ followed by a stamp with second resolution. Two
                    // exports of the same container within the same second therefore get the same
                    // name.
                    newFileName = detailModel.InsideNO + "_" + "装箱单" + "_" + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    // The workbook is written to dirUri\newFileName. The method returns only the
                    // bare name, so callers must resolve it against the export directory.
                    var fileResult = ExcelHeper.ExportPackingList(userSession, tempUri, string.Format(@"{0}\{1}", dirUri, newFileName), detailModel);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return newFileName;
        }

        /// <summary>
        /// 柜子文件上传:/Admin/Waybill/CabinetUploadFile
        /// </summary>
        /// <returns></returns>
        public static bool CabinetUploadFile(UserSession userSession, CabinetPhotoModel cabinetPhotoModel)
        {
            bool retCode = false;
            try
            {
                #region 参数校验,完整性校验   
                if (cabinetPhotoModel.ContainerId <= 0 || cabinetPhotoModel.ContainerId == null) { throw new Exception("请传入需要上传文件的自编名称Id！"); }
                // As with photos, an empty list passes this check; whether it is allowed depends
                // on FormNO below.
                if (cabinetPhotoModel.ImageList == null || cabinetPhotoModel.ImageList.Count < 0) { throw new Exception("请传入文件");
                }
                #endregion

                #region 获取批次信息
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (connection.State == ConnectionState.Closed)
                        connection.Open();
                    var transaction = connection.BeginTransaction();


                    string sql = string.Format(@"select FID as Id ,FInsideNO as InsideNO ,FSTATUS as Status,FREMARKS Remarks from T_SAL_CONTAINER 
                                                where FId = @ContainerId ;");
                    var wModel = connection.Query<ContainerModel>(sql, new { ContainerId = cabinetPhotoModel.ContainerId }, transaction).FirstOrDefault();
                    if (wModel == null)
                    {
                        throw new Exception(string.Format("自编名称{0}未找到", cabinetPhotoModel.InsideNO));
                    }

                    List<string> lstImage = cabinetPhotoModel.ImageList;
                    List<object> fileModelList = new List<object>();
                    #region 验证关业务规则
                    int flag = 0;
                    // FormNO "删除" acts as a delete request. With an empty list it lets the call
                    // remove every row of the given type and insert nothing.
                    if (lstImage.Count < 1 && cabinetPhotoModel.FormNO != "删除")
                    {
                        throw new Exception(string.Format("上传文件必须有文件路径才可以操作"));
                    }
                        #endregion
                    #region 拍照落库                   
                    //清除掉原有的该数据
                    sql = string.Format(@"delete T_BD_FILE where FTABLEDATAID=@TableDataId and FFORTABLE='T_SAL_CONTAINER' and FTYPE=@Type;");
                    // A null type becomes an empty string here, so only rows whose FTYPE is '' are
                    // deleted. flag holds the deleted count at this point.
                    flag = connection.Execute(sql, new { TableDataId = wModel.Id, Type = cabinetPhotoModel.AnnexTypeNumber ?? "" }, transaction);
                    // Inserts happen only when paths were sent, and then flag is overwritten with
                    // the inserted count.
                    if (lstImage != null && lstImage.Count > 0)
                    {
                        for (int i = 0; i < lstImage.Count; i++)
                        {
                            //将拍照存储路径都保存数据库 批次
                            string image = lstImage[i];
                            var model = new
                            {
                                TableDataId = wModel.Id,
                                ImageUri = image,
                                ForTable = "T_SAL_CONTAINER",
                                Type = cabinetPhotoModel.AnnexTypeNumber
                            };
                            fileModelList.Add(model);
                        }
    
                        sql = string.Format(@"insert T_BD_FILE(FTABLEDATAID,FFORTABLE,FFILEURL,FTYPE) values(@TableDataId,@ForTable,@ImageUri,@Type);");
                        flag = connection.Execute(sql, fileModelList, transaction);
                    }
                    // In delete-only mode this is true when at least one old row was removed. If
                    // there was nothing to remove, it is false even though the transaction still
                    // commits.
                    retCode = flag > 0 ? true : false;
                    //添加日志
                    var logModel = new List<OperationLogModel>();
                    logModel.Add(new OperationLogModel()
                    {
                        UserId = userSession.UserId,
                        BillId = wModel.Id,
                        TableName = DBTableName.WAYBILL,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.ReceiptPhotograph,
                        Contents = string.Format(@"自编名称{0}拍照成功", wModel.InsideNO.Trim()),
                        JsonData = JsonConvert.SerializeObject(cabinetPhotoModel),
                        Remarks = ""
                    });
                    // The log goes into the same transaction as the delete and insert, and is
                    // committed with them.
                    CommonDALHelper.WriteOperateLog_E(logModel, connection, transaction);
                    //提交事物
                    transaction.Commit();
                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retCode;
        }

        /// <summary>
        ///  下载柜子信息(文件)-pc下载批次中的所有文件：Admin/ContainerStorage/DownloadCabinetAllFile
        ///  导出装箱单包路到柜子文件打包
        /// </summary>
        /// <returns></returns>
        public static string DownloadCabinetAllFile(UserSession userSession, ContainerModel containerModel)
        {
            string url = "";

            try
            {
                #region 完整性校验
                if (containerModel == null || containerModel.Id == null || containerModel.Id <= 0)
                {
                    throw new Exception("请至少选择一个批次！");
                }
                #endregion

                #region 取得批次下所有的收货单信息           
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    //导出文件存放的路径
                    string rootPath = ConfigHelper.GetConfigValue(ConfigKey.ExportFilePath);
                    string dirUri = string.Format("{0}\\{1}", rootPath, ExportFilePath.ExportPath);
                    //模板文件
                    string tempUri = string.Format("{0}\\{1}", rootPath, ExportFilePath.PackingListTemplate);
                    //删除多余的存储目录中的文件
                    FileHelper.DeleteSpecialDirectoryData(dirUri, 5);
                    //根据databan and companyId获取Excel中需要展示的数据  
                    var detailModel = ContainerDALHelper.QueryContainerDetail(containerModel.Id.ToString(), null);
                    if (detailModel == null)
                    {
                        throw new Exception(string.Format(@"未找到所选择批次的信息！"));
                    }
                    #region 保存结果的容器压缩地址
                    List<string> lstNewFilePath = new List<string>();
                    //保存的路径和文件名
                    string path = string.Format(@"{0}\{1}", dirUri, string.Format(@"{0}.zip", detailModel.InsideNO));
                    #endregion
                    #region 取得装箱单
                    string newFileName = detailModel.InsideNO + "_" + "装箱单" + "_" + string.Format(@"{0}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    // newFileName is replaced by what ExcelHeper returns. A blank return leaves
                    // the packing list out, and the zip is still built from the attachments.
                    newFileName = ExcelHeper.ExportPackingList(userSession, tempUri, string.Format(@"{0}\{1}", dirUri, newFileName), detailModel);
                    if(!string.IsNullOrWhiteSpace(newFileName))
                    {
                        lstNewFilePath.Add(newFileName);
                    }
                    #endregion
                    #region 取得柜子照片
                    foreach (var model in detailModel.PhotoCollection)
                    {
                        // Only the last '/' segment of the stored URI is used. For ".../a%20b.jpg"
                        // the local copy is saved as dirUri\a%20b.jpg, keeping the encoding, while
                        // the decoded "a b.jpg" is the object name requested from OSS.
                        string[] imageArry = model.ImageUri.ToString().Split('/');
                        //文件在服务器上的存储的路劲，含文件名
                        string serverPath = string.Format(@"{0}\{1}", dirUri, System.IO.Path.GetFileName(imageArry[imageArry.Length - 1].Replace('\\', '/')));
                        //文件在服务器上的文件名
                        string serverFileName = HttpUtility.UrlDecode(imageArry[imageArry.Length - 1], Encoding.UTF8);
                        // The path is added to the zip list whatever GetObject returns.
                        var flag= OSSHelper.GetObject(serverFileName, serverPath);
                        lstNewFilePath.Add(serverPath);
                    }
                    #endregion

                    #region 取得文件
                    foreach (var model in detailModel.FileCollection)
                    {
                        // Files are handled the same way as photos. A photo and a file whose last
                        // segments are identical map to one local path, and that path is listed
                        // twice.
                        string[] imageArry = model.ImageUri.ToString().Split('/');
                        //文件在服务器上的存储的路劲，含文件名
                        string serverPath = string.Format(@"{0}\{1}", dirUri, System.IO.Path.GetFileName(imageArry[imageArry.Length - 1].Replace('\\', '/')));
                        //文件在服务器上的文件名
                        string serverFileName = HttpUtility.UrlDecode(imageArry[imageArry.Length - 1], Encoding.UTF8);
                        var flag = OSSHelper.GetObject(serverFileName, serverPath);
                        lstNewFilePath.Add(serverPath);
                    }
                    #endregion
                    #region 压缩文件包
                    // If zipping fails, an exception is raised. On success only the zip's file
                    // name is returned, relative to the export directory.
                    var isOk = FileHelper.ZipFiles(lstNewFilePath, path);
                    if (isOk)
                    {                        
                            url = string.Format(@"{0}.zip", detailModel.InsideNO);
                    }
                    else
                    {
                        throw new Exception("压缩文件失败！");
                    }
                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return url;
        }

        /// <summary>
        /// 卸车完成：/Admin/ContainerStorage/FinishUnLoadingContainer 批量+单个卸车
        /// </summary>
        /// <param name="userSession"></param>
        /// <param name="ContainerId"></param>
        /// <param name="Token"></param>
        /// <returns></returns>
        public static bool FinishUnLoadingContainer(UserSession userSession, string ContainerId, string Token)
        {
            bool retCode = false;
            // Declared outside the using block; no explicit rollback is done, so uncommitted work
            // is dropped when the connection is disposed on an exception.
            IDbTransaction transaction=null;
            try
            {
                // ContainerId is a single id held as a string. It is bound as a query parameter
                // here and converted to long for the log below.
                if (string.IsNullOrWhiteSpace(ContainerId)) throw new Exception("Id不允许为空！");
              
                #region 完整性校验
                ContainerModel model = new ContainerModel();
                using (SqlConnection connection = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {//外部批次编号和提单号暂时未用
                    if (connection.State == ConnectionState.Closed)
                        connection.Open();
                    transaction = connection.BeginTransaction();

                    string sql = "";
                    //完整性校验
                    model = connection.Query<ContainerModel>(string.Format(@"select a.FId as Id,FINSIDENO AS InsideNO,FLOADINGDATE as  LoadingDate,  
                                                            FEXTERNALNO	ExternalNO,FTITLENO	TitleNO,FESTIMATEDARRIVALDATE EstimatedArrivalDate,	a.FREMARKS Remarks,	
                                                            FETDDATE ETDDate,FSTATUS Status,FENDPORTID EndPortId ,b.FNumber EndPortNumber,a.FCOMPANYID CompanyId
                                                                from T_SAL_CONTAINER a left join T_BD_SUPPORTINFO b on b.FId=a.FENDPORTID
                                                            where a.FID=@Id "), new { Id = ContainerId }, transaction).FirstOrDefault();
                    if (model == null)
                    {
                        throw new Exception("批次未找到");
                    }
                    // Only a container in the Arrived status can be unloaded; any other status is
                    // refused.
                    if (model.Status != ContainerStatus.Arrived)
                    {
                        throw new Exception(string.Format("{0}的批次才可以完成卸车",ContainerStatus.Arrived));
                    }
                    // The user's AllCompany must be non-empty and its comma-split values must
                    // contain the container's CompanyId as text. For example, "3,7" allows company
                    // 7 and refuses 5; a value " 7" with a space would not match.
                    if (string.IsNullOrWhiteSpace(userSession.AllCompany) || !(!string.IsNullOrWhiteSpace(userSession.AllCompany) && userSession.AllCompany.Split(',').ToList().Contains(model.CompanyId.ToString())))
                    {
                        throw new Exception(string.Format("当前操作的员工没有批次{0}完成卸车操作的权限", model.InsideNO));
                    }
                    //判断柜子关联收货单信息
                    #endregion
                    #region 是否所有的收获单是否都已扫描
                    sql = string.Format(@"select a.FNUMBER as Number,FISSCAN IsScan from T_SAL_WAYBILL a left join  
                                                T_SAL_CONTAINER_W b on a.FID=b.FWAYBILLID where b.FCONTAINERID=@ContainerId ");
                    // Each row is a waybill linked to the container through T_SAL_CONTAINER_W. The
                    // filter on b means only linked waybills come back.
                    var lst = connection.Query<dynamic>(sql, new { ContainerId = ContainerId }, transaction).ToList();
                    // A container with no linked waybills cannot be unloaded.
                    if (lst == null || lst.Count <= 0)
                    {
                        throw new Exception(string.Format("未关联收货单的批次不能完成卸车！"));
                    }
                    if (lst !=null && lst.Count > 0)
                    {
                        List<string> number = new List<string>();
                        // Every waybill whose IsScan is not exactly "2" is collected, blank or
                        // null included. For rows A "2", B null and C "1", the error lists "B,C".
                        for (int i = 0; i < lst.Count; i++)
                        {
                            string isScan = lst[i].IsScan;
                            if (string.IsNullOrWhiteSpace(isScan) || isScan != "2")
                            {
                                number.Add(lst[i].Number);
                            }
                        }
                        if (number != null && number.Count > 0)
                        {
                            throw new Exception(string.Format("收货单{0}未扫描,不可完成卸车", string.Join(",", number.ToArray())));
                        }
                    }
                  
                    #endregion
                    #region 柜子轨迹落库                                               
                    //修改状态:已卸柜
                    int flag = connection.Execute(@"Update sc set sc.FSTATUS=@Status from T_SAL_CONTAINER sc  where sc.FID=@Id",
                           new { Status = ContainerStatus.Unloaded, Id = ContainerId, UpdateId = userSession.UserId }, transaction);

                    // This message is logged before the transaction commits.
                    logger.Info("更新柜子轨迹成功");
                    #endregion

                    #region 操作日志落库 
                    // The string id is converted here to fill the log's BillId.
                    var billId = Convert.ToInt64(ContainerId);
                    var operateLogModel = new OperationLogModel();
                    operateLogModel.UserId = userSession.UserId;
                    operateLogModel.BillId = billId;
                    operateLogModel.TableName = DBTableName.Container;
                    operateLogModel.OperateDate = DateTime.Now.ToString();
                    operateLogModel.OperateType = "完成卸车";
                    operateLogModel.Contents = string.Format("批次{0}完成卸车", model.InsideNO);
                    operateLogModel.JsonData = "";
                    // The log is written with the same connection and transaction, so it commits
                    // together with the status change.
                    CommonDALHelper.WriteOperateLog(operateLogModel, connection, transaction);
                    logger.Info("完成卸车添加日志完成" + JsonConvert.SerializeObject(model));
                    #endregion

                    //提交
                    transaction.Commit();
                    // The result is computed after the commit and is true when the status update
                    // touched a row.
                    retCode = flag > 0 ? true : false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retCode;
        }
        #endregion
    }
}
