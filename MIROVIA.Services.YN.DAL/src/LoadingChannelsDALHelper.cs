/*
 * Reads and writes loading channels in T_BD_LOADINGCHANNELS, together with their company links in
 * T_BD_CHANNEL_COMPANY. Add and modify take the link list as a comma-separated NCompany string and
 * null that property before the model reaches CommonFunctionHelper.GetSearchFormate, which builds
 * the SQL field fragments from the model. The channel row and its link rows are then written on
 * one connection inside one transaction. The query method pulls three filter properties out of the
 * model in the same way and appends them as hand-written conditions. Forbidding is handed off to
 * CommonDALHelper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using Dapper;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace MIROVIA.Services.YN.DAL
{
    /// <summary>
    /// 配载渠道
    /// </summary>
    public class LoadingChannelsDALHelper
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");

        /// <summary>
        /// 添加配载渠道
        /// </summary>
        /// <param name="loadingChannelsModel"></param>
        /// <returns></returns>
        public static bool AddLoadingChannels(LoadingChannelsModel loadingChannelsModel)
        {
            bool result = false;
            try
            {
                List<string> nCompanyList = new List<string>();
                if (!string.IsNullOrWhiteSpace(loadingChannelsModel.NCompany))
                {
                    // Splitting on commas without trimming, so "5,7" gives ["5","7"] and "5, 7"
                    // gives ["5"," 7"].
                    nCompanyList = loadingChannelsModel.NCompany.Split(',').ToList();
                    loadingChannelsModel.NCompany = null;
                }

                // A null format result stops the add before any connection is opened.
                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(loadingChannelsModel);
                if (searchFormate == null)
                    throw new Exception("插入内容不能为空！");

                // The name is checked for duplicates before anything is written, and a clash
                // throws with the name in the message.
                if (CommonDALHelper.JudgeLoadingChannelsRepeat(loadingChannelsModel.Name,loadingChannelsModel.Id))
                    throw new Exception(string.Format("配载渠道名称:{0}不允许重复，请核查！",loadingChannelsModel.Name));

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    conn.Open();
                    // There is no explicit rollback here; if an exception leaves the using block
                    // before Commit, disposing the connection discards the pending transaction.
                    IDbTransaction trans = conn.BeginTransaction();
                    string insertSQL = $@"insert T_BD_LOADINGCHANNELS {searchFormate.InsertField}
                                                                values {searchFormate.InsertValue};SELECT SCOPE_IDENTITY();";
                    // The model is the parameter object, so the @names in InsertValue bind to its
                    // properties. SCOPE_IDENTITY returns the identity created by this insert, and
                    // QueryFirstOrDefault<int> yields 0 if no row comes back.
                    int loadingChannelsId = conn.QueryFirstOrDefault<int>(insertSQL, loadingChannelsModel, transaction: trans);

                    // Link rows are written only when a positive new id came back.
                    result = loadingChannelsId > 0;
                    if (result)
                    {
                        // The add runs in a transaction, so if the link insert fails the
                        // channel row inserted above is not kept.
                        insertSQL = $@"insert T_BD_CHANNEL_COMPANY(FCHANNELID,FCOMPANYID) values";
                        if(nCompanyList != null && nCompanyList.Count > 0)
                        {
                            DynamicParameters companyParams = new DynamicParameters();
                            int index = 0;
                            foreach(var item in nCompanyList)
                            {
                                // Builds one multi-row VALUES list, with the new channel id
                                // inlined as an integer and each company id passed as a parameter.
                                // For id 12 and ["5","7"], the SQL becomes "values
                                // (12,@CompanyId0), (12,@CompanyId1),".
                                insertSQL +=  $@" ({loadingChannelsId},@CompanyId{index}),";
                                companyParams.Add($"CompanyId{index}", item);
                                index++;
                            }
                            // Drops the trailing comma left by the last appended tuple.
                            insertSQL = insertSQL.Substring(0,insertSQL.Length - 1);
                            conn.Execute(insertSQL, companyParams, transaction: trans);
                        }
                    }
                    // Commit runs even when no id came back, and the method then returns false.
                    trans.Commit();

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 修改配载渠道
        /// </summary>
        /// <param name="loadingChannelsModel"></param>
        /// <returns></returns>
        public static bool ModifyLoadingChannels(LoadingChannelsModel loadingChannelsModel)
        {
            IDbTransaction trans = null;
            bool result = false;
            try
            {
                List<string> nCompanyList = new List<string>();
                if (!string.IsNullOrWhiteSpace(loadingChannelsModel.NCompany))
                {
                    nCompanyList = loadingChannelsModel.NCompany.Split(',').ToList();
                    loadingChannelsModel.NCompany = null;
                }
                else
                {
                    // NCompany is nulled on both branches, so it never reaches the generated
                    // update field list.
                    loadingChannelsModel.NCompany = null;
                }

                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(loadingChannelsModel);
                if (searchFormate == null)
                    throw new Exception("更新内容不能为空！");

                // The primary key fragment becomes the WHERE clause of the update, so an update
                // without it is refused.
                if (string.IsNullOrWhiteSpace(searchFormate.PKField))
                    throw new Exception("更新时不能没有主键！");

                if(CommonDALHelper.JudgeLoadingChannelsRepeat(loadingChannelsModel.Name,loadingChannelsModel.Id))
                    throw new Exception(string.Format("配载渠道名称:{0}不允许重复，请核查！", loadingChannelsModel.Name));

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();
                    trans = conn.BeginTransaction();

                    //更新
                    string updateSQL = $@"Update T_BD_LOADINGCHANNELS set {searchFormate.UpdateField}
                                                                where  {searchFormate.PKField};";

                    // Execute returns the affected row count; the company links are only touched
                    // when at least one channel row matched.
                    int i = conn.Execute(updateSQL, loadingChannelsModel, transaction: trans);
                    result = i > 0;
                    if (result)
                    {
                        result = false;
                        if(nCompanyList != null && nCompanyList.Count > 0)
                        {
                            // Dapper expands "in @CompanyId" into one parameter per list element.
                            // This removes links to companies that are no longer listed and keeps
                            // the ones still present.
                            conn.Execute($@"delete T_BD_CHANNEL_COMPANY where FCHANNELID=@LoadingChannelsId and FCOMPANYID not in @CompanyId;", new{LoadingChannelsId = loadingChannelsModel.Id,CompanyId = nCompanyList}, transaction: trans);

                            var nCompanyList1 = conn.Query<string>($@"select FCOMPANYID from T_BD_CHANNEL_COMPANY where FCHANNELID=@LoadingChannelsId;", new{LoadingChannelsId = loadingChannelsModel.Id}, transaction: trans).ToList();

                            // Except compares the ids as strings and returns distinct values. For
                            // a new list ["1","2","3"] and surviving links ["1"], it returns
                            // ["2","3"], so only those are inserted.
                            var differencenCompanyList = nCompanyList.Except(nCompanyList1).ToList();

                            updateSQL = $@"insert T_BD_CHANNEL_COMPANY(FCHANNELID,FCOMPANYID) values";
                            if(differencenCompanyList != null && differencenCompanyList.Count > 0)
                            {
                                DynamicParameters companyParams = new DynamicParameters();
                                int index = 0;
                                foreach(var item in differencenCompanyList)
                                {
                                    // Same multi-row VALUES build as in the add, with the existing
                                    // channel id inlined.
                                    updateSQL +=  $@" ({loadingChannelsModel.Id},@CompanyId{index}),";
                                    companyParams.Add($"CompanyId{index}", item);
                                    index++;
                                }
                                updateSQL = updateSQL.Substring(0,updateSQL.Length - 1);
                                conn.Execute(updateSQL, companyParams, transaction:trans);
                            }

                        }
                        else
                        {
                            // An empty company list removes every link of this channel.
                            conn.Execute($@"delete T_BD_CHANNEL_COMPANY where FCHANNELID=@LoadingChannelsId;", new{LoadingChannelsId = loadingChannelsModel.Id}, transaction: trans);

                            var nCompanyList1 = conn.Query<string>($@"select FCOMPANYID from T_BD_CHANNEL_COMPANY where FCHANNELID=@LoadingChannelsId;", new{LoadingChannelsId = loadingChannelsModel.Id}, transaction: trans).ToList();


                        }

                    }
                    trans.Commit();
                    // Once Commit is reached, the return value is true, including when the update
                    // matched no rows.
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
        /// 禁用配载渠道
        /// </summary>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        public static bool ForbiddenLoadingChannels(UserSession userSession, ForbiddenModel forbiddenModel)
        {
            bool result = false;
            try
            {
                // The table is chosen by the DBTableName.LoadingChannels constant, and the session
                // is passed through.
                result = CommonDALHelper.Forbidden(userSession, DBTableName.LoadingChannels, forbiddenModel);
            }
            catch (Exception ex)
            {

                throw ex;
            }
            return result;
        }

        /// <summary>
        /// 搜索配载渠道
        /// </summary>
        /// <param name="loadingChannelsModel"></param>
        /// <returns></returns>
        public static List<LoadingChannelsModel> QueryLoadingChannels(LoadingChannelsModel loadingChannelsModel, UserSession userSession)
        {
            List<LoadingChannelsModel> result = new List<LoadingChannelsModel>();
            try
            {   
                // These three properties are copied out and nulled, so the generated QueryField
                // leaves them out; each gets its own condition below.
                string ShippingChannelNumber = "";//运输方式
                if (loadingChannelsModel != null && !string.IsNullOrWhiteSpace(loadingChannelsModel.ShippingChannelNumber))
                {
                    ShippingChannelNumber = loadingChannelsModel.ShippingChannelNumber;
                    loadingChannelsModel.ShippingChannelNumber = null;
                }
                string NCompany = "";//公司
                if (loadingChannelsModel != null && !string.IsNullOrWhiteSpace(loadingChannelsModel.NCompany))
                {
                    NCompany = loadingChannelsModel.NCompany;
                    loadingChannelsModel.NCompany = null;
                }
                string ForbidStatus = "";//禁用
                if (loadingChannelsModel != null && !string.IsNullOrWhiteSpace(loadingChannelsModel.ForbidStatus))
                {
                    ForbidStatus = loadingChannelsModel.ForbidStatus;
                    loadingChannelsModel.ForbidStatus = null;
                }

                SearchFormateModel searchFormate = CommonFunctionHelper.GetSearchFormate(loadingChannelsModel);

                // The model's properties become the query parameters, so the @names in QueryField
                // bind to them.
                DynamicParameters parameters = new DynamicParameters(loadingChannelsModel);

                // "1=1" lets every later condition start with "and".
                string wheresql = " 1=1 ";
                if (!string.IsNullOrWhiteSpace(searchFormate.QueryField))
                    wheresql += " and  a.F" + searchFormate.QueryField.Replace("and ", "and a.F"); 
                if (!string.IsNullOrWhiteSpace(searchFormate.PKField))
                {
                    wheresql += $@" and a.FId=@Id";
                }

                if (!string.IsNullOrWhiteSpace(ForbidStatus))
                {
                    // Only the literals "0" and "1" are inlined; any other non-empty value adds no
                    // status condition and so returns all statuses.
                    if(ForbidStatus == "0" || ForbidStatus == "1")
                    {
                        wheresql += $@" and a.FForbidStatus = {ForbidStatus} ";
                    }
                }
                else
                {
                    // With no status given, only rows with FForbidStatus = 0 are returned.
                    wheresql += $@" and a.FForbidStatus = 0 ";
                }
                //所属公司
                if (userSession != null 
                    && !string.IsNullOrWhiteSpace(userSession.AllCompany)
                    && string.IsNullOrWhiteSpace(NCompany))
                {
                    wheresql += $@" and a.FCompanyId in ({userSession.AllCompany}) ";
                }
                //所属公司
                if (!string.IsNullOrWhiteSpace(NCompany))
                {
                    parameters.Add("NCompanyList", NCompany.Split(',').ToList());
                    // An explicit company list matches channels owned by one of the companies or
                    // linked to one through T_BD_CHANNEL_COMPANY.
                    wheresql += $@" and (a.FCompanyId in @NCompanyList or a.FId in (select FCHANNELID from  T_BD_CHANNEL_COMPANY where FCOMPANYID in @NCompanyList)) ";
                }
                if (loadingChannelsModel != null && !string.IsNullOrWhiteSpace(loadingChannelsModel.Keywords))
                {
                    // Wrapping the keyword in % makes a contains match on FNUMBER. Note that this
                    // also rewrites the model's Keywords property.
                    loadingChannelsModel.Keywords = string.Format("%{0}%", loadingChannelsModel.Keywords);
                    parameters.Add("Keywords", loadingChannelsModel.Keywords);
                    wheresql += " and a.FNUMBER like @Keywords";//like模糊搜索
                }

                //运输方式
                if (!string.IsNullOrWhiteSpace(ShippingChannelNumber))
                {
                    parameters.Add("ShippingChannelNumberValue", ShippingChannelNumber);
                    // Filters on the number of the joined T_BD_SUPPORTINFO row, not on the
                    // channel's own columns.
                    wheresql += $@" and bss.FNUMBER = @ShippingChannelNumberValue ";
                }

                using (SqlConnection conn = new SqlConnection(ConfigHelper.GetDBConnectionValue()))
                {
                    // For each channel, the derived table concatenates linked company ids and
                    // names with FOR XML PATH, and STUFF removes the leading comma. For example,
                    // links to companies 3 and 8 give NCompany "3,8". Channels without links get
                    // null for both columns.
                    string selectSQL = $@"select a.FID Id,a.FNUMBER Number, a.FENAME EName,a.FNAME Name,a.FForbidStatus ForbidStatus
                                        ,Convert(nvarchar,a.FCREATEDATE,20) CreateDate,a.FSEQ Seq,a.FSTOCKID StockId,a.FSHIPPINGCHANNELID ShippingChannelId
                                        ,bw.FNAME StockName,bss.FNAME ShippingChannelName,NCompany,NCompanyName,a.FCOMPANYID CompanyId,bc.FCOMPANYNAME CompanyName
                                        from T_BD_LOADINGCHANNELS a 
                                        left join T_BD_WAREHOUSE bw on a.FSTOCKID= bw.FID --仓库
                                        left join T_BD_SUPPORTINFO bss on bss.FId=a.FSHIPPINGCHANNELID --运输方式
                                        left join T_BD_COMPANY bc on bc.FID=a.FCOMPANYID --所属公司
                                        left join (select FCHANNELID
                                        ,NCompany = STUFF((select ','+CONVERT(varchar,FCOMPANYID) from dbo.T_BD_CHANNEL_COMPANY b where a.FCHANNELID = b.FCHANNELID  for xml path('')),1,1,'')
                                        ,NCompanyName = STUFF((select ','+c.FCOMPANYNAME from dbo.T_BD_CHANNEL_COMPANY b left join T_BD_COMPANY c on c.FID=b.FCOMPANYID where a.FCHANNELID = b.FCHANNELID  for xml path('')),1,1,'')
                                        from dbo.T_BD_CHANNEL_COMPANY a  group by FCHANNELID ) c on c.FCHANNELID=a.FId
                                    where {wheresql}   order by a.FSEQ;";
                    // Dapper maps the column aliases (Id, Number, StockName and so on) onto
                    // LoadingChannelsModel properties of the same name.
                    result = conn.Query<LoadingChannelsModel>(selectSQL, parameters).ToList();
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
