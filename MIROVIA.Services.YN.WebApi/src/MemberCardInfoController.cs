/*
 * Exposes POST actions that add, modify, list, enable or disable and give away member cards, and
 * that list cards by customer. Each action starts with a Fail response, checks the Token through
 * CommonFunctionHelper, and passes the model and session to MemberCardInfoDALHelper. Any exception
 * becomes a Fail message inside the JSON body rather than an HTTP error. Writes require a session
 * whose PostName is "管理员", and the two query actions also accept tokens that pass
 * ExternalValidSession.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using MIROVIA.Services.YN.DAL;
using MIROVIA.Services.YN.Library;
using MIROVIA.Services.YN.Model;
using MIROVIA.Services.YN.WebApi.Controllers;

namespace MIROVIA.Services.YN.WebApi
{
    /// <summary>
    /// 会员卡信息接口
    /// </summary>
    public class MemberCardInfoController : ApiController
    {
        /// <summary>
        /// 会员卡信息的添加
        /// </summary>
        /// <param name="memberCardInfo">会员卡实体</param>
        /// <returns>返回添加会员卡成功或失败提示信息</returns>
        [HttpPost]
        public IHttpActionResult AddMemberCard(MemberCardInfoModel memberCardInfo)
        {
            // Fail is preset, so an early return, a caught exception or a DAL call returning false
            // all leave the response marked as failed.
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            try
            {
                // The new UserSession is only a placeholder, because ValidSession replaces it
                // through its out parameter.
                UserSession session = new UserSession();
                if (!CommonFunctionHelper.ValidSession(memberCardInfo.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }
                // Validation runs a second time here. When it passes and PostName is anything but
                // "管理员", the throw below lands in the catch, so the caller gets code Fail with the
                // permission text in msg.
                if(CommonFunctionHelper.ValidSession(memberCardInfo.Token, out session))
                {
                    if (session != null && session.PostName != "管理员")//非总部管理员
                    {
                        throw new Exception("您没有新增会员卡的权限！！！");
                    }
                }
                // The creator is taken from the session, overriding whatever CreaterId the client
                // sent.
                memberCardInfo.CreaterId = session.UserId;
                bool isSuccess = MemberCardInfoDALHelper.AddMemberCard(memberCardInfo);
                // A false result from the DAL keeps code Fail and leaves msg unset.
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "会员卡添加成功！";
                }
            }
            catch (Exception e)
            {
                // Only e.Message reaches the client; the stack trace is dropped and nothing is
                // logged here.
                result.msg = string.Format("会员卡添加失败：{0}！", e.Message);
            }
            return Json(result);
        }

        /// <summary>
        /// 会员卡信息修改
        /// </summary>
        /// <param name="memberCardInfo">会员卡实体</param>
        /// <returns>返回修改会员卡成功或失败提示信息</returns>
        [HttpPost]
        public IHttpActionResult ModifyMemberCard(MemberCardInfoModel memberCardInfo)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            try
            {
                UserSession session = new UserSession();
                if (!CommonFunctionHelper.ValidSession(memberCardInfo.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }
                if (CommonFunctionHelper.ValidSession(memberCardInfo.Token, out session))
                {
                    if (session != null && session.PostName != "管理员")
                    {
                        throw new Exception("您没有修改会员卡的权限！！！");
                    }
                }
                memberCardInfo.ModifierId = session.UserId;
                // ModifyDate is stored as the server's local time, formatted by the current
                // culture, and replaces any value the client sent.
                memberCardInfo.ModifyDate = DateTime.Now.ToString();
                bool isSuccess = MemberCardInfoDALHelper.ModifyMemberCard(memberCardInfo);
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "会员卡修改成功！";
                }
            }
            catch (Exception e)
            {
                result.msg = string.Format("会员卡修改失败：{0}！", e.Message);
            }
            return Json(result);
        }

        /// <summary>
        /// 会员卡信息查询
        /// </summary>
        /// <param name="memberCardInfo">会员卡实体</param>
        /// <returns>返回会员卡信息的列表</returns>
        [HttpPost]
        public IHttpActionResult QueryMemberCard(MemberCardInfoModel memberCardInfo)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            try
            {
                UserSession session = new UserSession();
                // The external check runs first, and ValidSession is tried only if it fails.
                // Because both write session through out, the DAL gets the session from whichever
                // check ran last.
                if (!CommonFunctionHelper.ExternalValidSession(memberCardInfo.Token, out session) && !CommonFunctionHelper.ValidSession(memberCardInfo.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }
                // The session from the check above goes to the DAL alongside the filter model, and
                // the returned list is sent as data.
                List<MemberCardInfoModel> memberList = MemberCardInfoDALHelper.QueryMemberCard(memberCardInfo,session);
                result.data = memberList;
                result.code = HttpResponseCode.Success;
            }
            catch (Exception e)
            {
                // Query failures report code Fail with the exception message, and data stays
                // unset.
                result.msg = string.Format("会员卡查询失败：{0}！", e.Message);
            }
            return Json(result);
        }

        /// <summary>
        /// 启用禁用会员卡
        /// </summary>
        /// <param name="forbiddenModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult ForbiddenMemberCard(ForbiddenModel forbiddenModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            // Declared outside the try so the catch block can hand it to WriteErroLog.
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(forbiddenModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }
                if (CommonFunctionHelper.ValidSession(forbiddenModel.Token, out session))
                {
                    if (session != null && session.PostName != "管理员")
                    {
                        throw new Exception("您没有禁用会员卡的权限！！！");
                    }
                }
                // Unlike add and modify, no user id is copied into the model; the session itself
                // is passed to the DAL.
                bool isSuccess = MemberCardInfoDALHelper.ForbiddenMemberCard(session,forbiddenModel);
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "操作成功！";
                }
                else
                {
                    // A false return gets its own message here, unlike AddMemberCard where msg
                    // stays empty.
                    result.msg = "禁用/反禁用失败，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                // Besides the msg text, the catch records the failure through
                // CommonController.WriteErroLog under ErrorLogType.ModifyCustomer, with the full
                // exception text from GetExceptionMessage.
                result.msg = string.Format("禁用反禁用客户：{0}！", ex.Message);
                //记日志
                Controllers.CommonController.WriteErroLog(session, ErrorLogType.ModifyCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(result);
        }

        /// <summary>
        /// 赠送客户会员卡
        /// </summary>
        /// <param name="customerMemberCardModel"></param>
        /// <returns></returns>
        [HttpPost]
        public IHttpActionResult GiveMemberCard(CustomerMemberCardModel customerMemberCardModel)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            UserSession session = new UserSession();
            try
            {
                if (!CommonFunctionHelper.ValidSession(customerMemberCardModel.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }
                if (CommonFunctionHelper.ValidSession(customerMemberCardModel.Token, out session))
                {
                    if (session != null && session.PostName != "管理员")
                    {
                        // Non-admins are rejected with the same message text as ModifyMemberCard.
                        throw new Exception("您没有修改会员卡的权限！！！");
                    }
                }
                // The giver is recorded from the session, as in AddMemberCard.
                customerMemberCardModel.CreaterId = session.UserId;
                bool isSuccess = MemberCardInfoDALHelper.GiveMemberCard(customerMemberCardModel);
                if (isSuccess)
                {
                    result.code = HttpResponseCode.Success;
                    result.msg = "操作成功！";
                }
                else
                {
                    // Here a false return from the DAL is reported with a message asking the user
                    // to contact an administrator.
                    result.msg = "赠送客户会员卡失败，请联系管理员！";
                }
            }
            catch (Exception ex)
            {
                result.msg = string.Format("赠送客户会员卡失败：{0}！", ex.Message);
                //记日志
                Controllers.CommonController.WriteErroLog(session, ErrorLogType.ModifyCustomer, "", false, CommonFunctionHelper.GetExceptionMessage(ex));
            }
            return Json(result);
        }

        /// <summary>
        /// 根据CustomerId查询会员卡信息
        /// </summary>
        /// <param name="customerMemberCardDetails">会员卡实体</param>
        /// <returns>返回会员卡信息的列表</returns>
        [HttpPost]
        public IHttpActionResult QueryMemberCardbyCustomer(CustomerMemberCardDetailsModel customerMemberCardDetails)
        {
            HttpResponseModel result = new HttpResponseModel();
            result.code = HttpResponseCode.Fail;
            try
            {
                UserSession session = new UserSession();
                // Same two-step token check as QueryMemberCard: external tokens first, then
                // regular ones.
                if (!CommonFunctionHelper.ExternalValidSession(customerMemberCardDetails.Token, out session) && !CommonFunctionHelper.ValidSession(customerMemberCardDetails.Token, out session))
                {
                    result.msg = string.Format("身份识别错误，请重新登录！");
                    return Json(result);
                }
                List<CustomerMemberCardDetailsModel> memberList = MemberCardInfoDALHelper.QueryMemberCardbyCustomer(customerMemberCardDetails, session);
                result.data = memberList;
                // code becomes Success only after the DAL call returns, so an exception there
                // leaves data unset and code Fail.
                result.code = HttpResponseCode.Success;
            }
            catch (Exception e)
            {
                result.msg = string.Format("会员卡查询失败：{0}！", e.Message);
            }
            return Json(result);
        }
    }
}
