/*
 * Records arriving parcels and their photos, and forwards both to a partner service.
 * AcceptExpressData classifies a parcel as small or large goods from its dimension rows. In one
 * transaction it inserts the parcel, its dimension rows and an operation log entry. After the
 * commit it refreshes volume statistics and, for parcels tied to a customer, sends an in-stock
 * message. AcceptImage decodes a base64 image, saves it locally, uploads it to object storage and
 * links the URL to an existing parcel; the two ENT methods post the same kind of data to the URL
 * in the EntPartnerUrl setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dapper;
using System.Data.SqlClient;
using log4net;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.Library;
using System.Data;
using Newtonsoft.Json;
using LitJson;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.IO;
using System.Web;
using MIROVIA.Services.YN.DAL.JYWMS;

namespace MIROVIA.Services.YN.DAL
{
    public partial class ExpressDALHelper
    {

        #region 上传到货快递信息
        public static bool AcceptExpressData(ExpressModel expressModel, UserSession userSession)
        {
            // Thresholds for the large-goods test below: all three sides must exceed VMaxNum, and
            // the two longest must also exceed VNum.
            int VMaxNum = 20;//材积单边最长
            int VNum = 30;//材积体积数

            // Divisor applied to each of length, width and height before they are multiplied into
            // a volume.
            int VMaxNum1 = 100;//长宽高单位
            bool isSuccess = false;
            IDbTransaction transaction = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(expressModel.ExpressNO))
                {
                    expressModel.ExpressNO = expressModel.ExpressNO.Trim();
                }
                // Status is fixed to in-stock here, so the in-stock check before the push message
                // further down always holds.
                expressModel.Status = ExpressStatus.Instock;
                expressModel.StorageDate = DateTime.Now.ToString();
                string sql = "";
                expressModel.ExpressNO = ExpressDALHelper.UpdateExpressNO(expressModel.ExpressNO, userSession);


                logger.Info("AcceptExpressData方法开始，传入参数：" + JsonConvert.SerializeObject(expressModel));
                logger.Info("AcceptExpressData方法开始，查询快递公司后：" + JsonConvert.SerializeObject(expressModel));
                CustomerModel customerModel = new CustomerModel();

                // Default type, overridden for the 集豹 login company and by any dimension row that
                // passes the size test.
                expressModel.ExpressType = "小件货";
                if (userSession.LoginCompany == "集豹")
                {
                    expressModel.ExpressType = "大件货";
                }
                if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
                {
                    foreach (var item in expressModel.VolumeCollection)
                    {
                        // A null dimension compares as false, so rows missing a side never upgrade
                        // the type. Example: 25×35×40 sorts to [25,35,40], and 40 and 35 both
                        // exceed 30, giving large goods; 25×25×40 fails because the middle value
                        // 25 is not above 30.
                        if (item.Length > VMaxNum && item.Width > VMaxNum && item.Height > VMaxNum)
                        {
                            decimal?[] VArrary = { item.Length, item.Width, item.Height };
                            Array.Sort(VArrary);
                            if (VArrary[2] > VNum && VArrary[1] > VNum)
                            {
                                expressModel.ExpressType = "大件货";
                            }
                        }
                    }
                }


                // Every parcel accepted here is written against stock id 1.
                expressModel.StockId = 1;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    transaction = conn.BeginTransaction();

                    // When the customer id matches no row, customerModel becomes null and
                    // CompanyId is not taken from it; only the scan platform treats that as an
                    // error, and the null model is what gets passed to InStockPushMessage later.
                    if (expressModel.CustomerId > 0)
                    {
                        string customerSql = string.Format(@"select FNUMBER Number, FOPENID as OpenId,FCLIENTID as ClientId,FCOMPANY as Company from T_BD_CUSTOMER where FID=@Id");
                        customerModel = conn.Query<CustomerModel>(customerSql, new { Id = expressModel.CustomerId }, transaction).FirstOrDefault();
                        if (customerModel != null)
                        {
                            expressModel.CompanyId = Convert.ToInt32(customerModel.Company);
                            expressModel.Marks = customerModel.Number;
                        }
                        if (expressModel.platform != null && expressModel.platform == "scan" && customerModel == null)
                        {
                            throw new Exception("该客户ID不存在！");
                        }
                    }

                    // A missing or non-positive company falls back to the head company so the
                    // inserted row always has a positive company id.
                    if (expressModel.CompanyId == null || expressModel.CompanyId <= 0)
                    {
                        expressModel.CompanyId = CommonCache.GetHeadCompanyId();
                    }

                    // The column list and parameter list of the insert are built from the model's
                    // populated properties, so only those fields are written.
                    SearchFormateModel searchFormateModel = CommonFunctionHelper.GetSearchFormate<ExpressModel>(expressModel);
                    if (searchFormateModel == null)
                        throw new Exception("插入内容不能为空！");

                    sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS {0}
                                                                values {1};SELECT SCOPE_IDENTITY();", searchFormateModel.InsertField, searchFormateModel.InsertValue);
                    // SCOPE_IDENTITY returns the id generated by this insert in this session; a
                    // result of 0 means no id came back and the dimension rows are skipped.
                    int expressId = conn.QueryFirstOrDefault<int>(sql, expressModel, transaction);
                    isSuccess = expressId > 0 ? true : false;

                    if (isSuccess)
                    {
                        if (expressModel.VolumeCollection != null && expressModel.VolumeCollection.Count > 0)
                        {
                            // Weight and volume are reset so the parcel totals become the sums
                            // over its dimension rows, not the values sent in.
                            expressModel.Weight = 0;
                            expressModel.Volume = 0;
                            List<ExpressVModel> expressVList = new List<ExpressVModel>();
                            foreach (var item in expressModel.VolumeCollection)
                            {
                                item.ExpressId = expressId;
                                // Volume is computed only when all five values are present.
                                // Example: 50×40×30 gives 0.5×0.4×0.3 = 0.06, kept to three
                                // decimals, or two for the 蓝翼 login company.
                                if (item.Width != null && item.Weight != null && item.QTY != null && item.Height != null && item.Length != null)
                                {
                                    //材积体积=长/100 * 宽/100 * 高/100
                                    item.Volume = (item.Width / VMaxNum1) * (item.Length / VMaxNum1) * (item.Height / VMaxNum1);
                                    int density = 3;
                                    if (userSession.LoginCompany == "蓝翼")
                                    {
                                        density = 2;
                                    }
                                    item.Volume = Math.Round(item.Volume.Value, density);
                                    expressVList.Add(item);
                                }
                                // Only positive weights and volumes count toward the totals; a row
                                // lacking any dimension still adds its own Volume if that was sent
                                // positive.
                                if (item.Weight > 0)
                                {
                                    expressModel.Weight = expressModel.Weight + item.Weight;
                                }
                                if (item.Volume > 0)
                                {
                                    expressModel.Volume = expressModel.Volume + item.Volume;
                                }
                            }
                            // Runs only when at least one row had all five values; Dapper then
                            // runs the insert once for each entry of VolumeCollection, inside the
                            // same transaction.
                            if (expressVList != null && expressVList.Count > 0)
                            {
                                sql = string.Format(@"insert T_SAL_DELIVERYEXPRESS_V(FEXPRESSID,FLENGTH,FWIDTH,FHEIGHT,FVOLUME,FWEIGHT,FQTY,FISFULLVOLUME)
                                                                   values (@ExpressId,@Length,@Width,@Height,@Volume,@Weight,@QTY,@IsFullVolume);");
                                conn.Execute(sql, expressModel.VolumeCollection, transaction);
                            }
                        }
                    }
                    //记录操作日志
                    CommonDALHelper.WriteOperateLog(new OperationLogModel()
                    {
                        UserId = expressModel.CreaterId,
                        BillId = expressId,
                        TableName = DBTableName.DeliveryExpress,
                        OperateDate = DateTime.Now.ToString(),
                        OperateType = OperationLogType.AddExpress,
                        Contents = string.Format("新增到货快递{0}，并入库", expressModel.ExpressNO),
                        JsonData = "",
                        Remarks = userSession.LoginType
                    }, conn, null);

                    // After the commit the parcel and its dimension rows are stored, so an
                    // exception from the statistics update or the push message below still
                    // propagates even though the data stays saved.
                    transaction.Commit();
                    logger.Info("AcceptExpressData 方法参数：" + JsonConvert.SerializeObject(expressModel));
                    // Set to true here whatever the insert returned.
                    isSuccess = true;
                    ExpressDALHelper.UpdateExpressVolumeStatistics(expressId);

                    if (expressModel.CustomerId > 0 && expressModel.Status == ExpressStatus.Instock)
                    {
                        ExpressDALHelper.InStockPushMessage(expressModel, customerModel, userSession);
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return isSuccess;
        }

        /// <summary>
        /// Posts the token, parcel number and dimension rows as JSON to the partner's AcceptData
        /// endpoint. The reply must parse as JSON, otherwise deserialization throws; there is no
        /// catch, so errors reach the caller.
        /// </summary>
        public static string AcceptDataEnt(ExpressModel expressModel)
        {
            string url = ConfigHelper.GetConfigValue("EntPartnerUrl") + "/api/Express/AcceptData";
            string contentType = "application/json";

            var obj = new
            {
                Token = expressModel.Token,
                ExpressNO = expressModel.ExpressNO,
                VolumeCollection = expressModel.VolumeCollection
            };
            string jsonStr = JsonConvert.SerializeObject(obj); //转换为json字符串
            string returnStr = CommonFun.HttpPostData(url, jsonStr, Encoding.UTF8, contentType, null);
            JObject jsonMsg = JsonConvert.DeserializeObject<JObject>(returnStr);
            return "";
        }
        #endregion

        #region 上传快递图片
        /// <summary>
        /// 上传快递图片
        /// </summary>
        /// <returns></returns>
        public static HttpResponseModel AcceptImage(ExpressModel expressModel)
        {
            // Code 1 means failure and stays unless the image row is inserted, when it becomes 0.
            HttpResponseModel res = new HttpResponseModel();
            res.code = 1;
            try
            {
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " 开始存文件");
                string path = HttpContext.Current.Server.MapPath("~/Image/");

                // The parcel number goes into the file name, and a two-digit fraction of a second
                // in the timestamp separates repeated uploads for one parcel.
                string fileName = string.Format("XC_{0}_{1}.png", expressModel.ExpressNO, DateTime.Now.ToString("yyyyMMddHHmmssff"));
                string basePath = Path.GetFullPath(path);
                // The trailing separator makes the prefix test below exact, so a sibling folder
                // whose name merely starts with the same letters does not pass.
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                string filePath = Path.GetFullPath(Path.Combine(basePath, fileName));
                // Rejects any parcel number whose resolved file path falls outside the image
                // folder, before anything is written.
                if (!filePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    res.msg = string.Format("快递单号{0}无效", expressModel.ExpressNO);
                    return res;
                }
                // The folder is created if absent before saving. The file is saved and uploaded
                // before the parcel is looked up, so an unknown parcel number still leaves an
                // object in storage.
                Bitmap bit = CommonFunctionDALHelper.ImageBase64ConvertBitMap(expressModel.ExpressImage);
                //在相位目录里面先生成一份图片
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                bit.Save(filePath);//通过bit保存到iamge
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " 文件存完，开始上传oss");

                //上传OSS
                OSSHelper.PutObject(fileName, filePath);
                logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " oss上传完成");

                //原图片地址
                string imageUrl = OSSHelper.GetUrl() + fileName.Trim();  
                //原图删除掉
                fileoperate.DeleteFile(filePath);

                // Stays 0 when no parcel has this number, because QueryFirstOrDefault returns the
                // default for an empty result.
                long expressId = 0;
                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    string sql = "";
                    sql = "select FId from T_SAL_DELIVERYEXPRESS where FEXPRESSNO =@ExpressNO";
                    expressId = conn.QueryFirstOrDefault<long>(sql, new { ExpressNO = expressModel.ExpressNO });
                    if (expressId <= 0)
                    {
                        res.msg = string.Format("快递单号{0}不存在", expressModel.ExpressNO);
                        return res;
                    }

                    // The insert uses a select so the server's getdate() supplies the creation
                    // time; the creator id is written as '0'.
                    sql = "insert T_SAL_DELIVERYEXPRESS_I (FEXPRESSID, FEXPRESSNO, FIMAGEURI, FCREATERID, FCREATEDATE)" +
                                         " select @ExpressId, @ExpressNO, @ImageUrl, '0', getdate() ";

                    int result = conn.Execute(sql, new { ExpressId = expressId, ExpressNO = expressModel.ExpressNO, ImageUrl = imageUrl.Trim() });
                    logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " oss保存完成");

                    if (result > 0)
                    {
                        res.msg = "上传成功";
                        res.code = 0;
                    }
                    else
                    {
                        // The base64 image is replaced with a short marker before the model is
                        // logged, keeping the image data out of the error log.
                        if (!string.IsNullOrWhiteSpace(expressModel.ExpressImage))
                        {
                            expressModel.ExpressImage = "有图片";
                        }
                        logger.Error("上传失败！上传参数：" + StringUtils.JsonToString(expressModel));
                        res.msg = "上传失败";
                    }
                }
                // Reached after both a successful and a failed insert, but not when the parcel was
                // not found, since that path returns early.
                UpdateExpressImageCountStatistics(expressId);
            }
            catch (Exception ex)
            {
                // Every exception, including a failed decode or upload, is turned into a failure
                // response with code 1 instead of being thrown.
                res.msg = "服务器发生错误" + ex.Message;
            }
            logger.Info(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff:ffffff") + " 返回API层");
            return res;
        }
        #endregion


        #region 上传快递图片
        /// <summary>
        /// 上传快递图片
        /// </summary>
        /// <returns></returns>
        public static HttpResponseModel AcceptImageENT(ExpressModel expressModel)
        {
            HttpResponseModel res = new HttpResponseModel();
            res.code = 1;
            try
            {
                // Only parcels already in stock are looked up; a match owned by a customer stops
                // the sync, while no match at all lets the image go to the partner.
                List<ExpressModel> expressModelList = QueryExpress(new ExpressModel { ExpressNO = expressModel.ExpressNO, Status = ExpressStatus.Instock }, null);
                if (expressModelList != null && expressModelList.Count > 0)
                {
                    if (expressModelList[0].CustomerId > 0)
                    {
                        res.msg = "该快递归属于本公司，不需要同步到合作方";
                        return res;
                    }
                }
                string url = ConfigHelper.GetConfigValue("EntPartnerUrl") + "/api/Express/AcceptImage";
                string contentType = "application/json";

                var obj = new
                {
                    Token = expressModel.Token,
                    ExpressNO = expressModel.ExpressNO,
                    ExpressImage = expressModel.ExpressImage
                };
                string jsonStr = JsonConvert.SerializeObject(obj); //转换为json字符串
                // The partner answers as its own AcceptImage does; its code and message are passed on.
                string returnStr = CommonFun.HttpPostData(url, jsonStr, Encoding.UTF8, contentType, null);
                HttpResponseModel reply = JsonConvert.DeserializeObject<HttpResponseModel>(returnStr);
                // A null reply leaves code 1 and an empty message; a reply that cannot be parsed
                // throws and is reported through the catch below.
                if (reply != null) { res.code = reply.code; res.msg = reply.msg; }
            }
            catch (Exception ex)
            {
                res.msg = "服务器发生错误" + ex.Message;
            }
            return res;
        }

        #endregion

    }
}
