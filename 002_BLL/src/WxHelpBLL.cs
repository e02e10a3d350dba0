/*
 * Connects tenant companies to WeChat and to an online-payment gateway. Public entry points first
 * check the shared interface password, which stores the company code in _CustomerCode and in the
 * two scoped DAL objects; settings, cached tokens and template lookups then follow that code.
 * Template messages are filled by literal placeholder replacement and sent to the official account
 * or the mini program, and each send is recorded. Payment takes two calls: GetWxPayInfo validates
 * the order, requests pay data through BasePaySdk and binds the serial number to the ticket.
 * QueryOrder then confirms the payment and updates order, fee and coupon data.
 */
using MySqlDAL;
using MySqlDAL.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace BLL
{
    /// <summary>
    /// One instance carries one company code at a time. CheckInterfaceUserPassword and
    /// SendMsgWx_AfterOrderAutoHand overwrite it, and most methods read it, so a call that skips
    /// authentication works with whatever code an earlier call left.
    /// </summary>
    public class WxHelpBLL
    {
        /// <summary>
        /// Generic table access by table name and column/value hashtables. It is never given the
        /// company code, so callers add CustomerCode to a filter wherever they need it.
        /// </summary>
        CommonDAL CDAL = null;
        CustomerDAL DAL = null;
        DAL XSDAL = null;
        /// <summary>
        /// Empty until authentication succeeds. Get_WxSetting, the official-account token and
        /// ticket caches, the payment calls and the upload folders all build on this value.
        /// </summary>
        private string _CustomerCode = "";
        /// <summary>
        /// Every WeChat endpoint below is appended directly to this base, which is read once per
        /// process from appSettings.
        /// </summary>
        private static readonly string WxApiBaseUrl = System.Configuration.ConfigurationManager.AppSettings["WxApiBaseUrl"];

        public WxHelpBLL()
        {
            CDAL = new CommonDAL();
            DAL = new CustomerDAL();
            XSDAL = new DAL();
        }

        /// <summary>
        /// 根据接口账号密码查询公司代码
        /// </summary>
        /// <param name="username">接口账号(客户编码)</param>
        /// <param name="password">接口密码</param>
        /// <returns>公司代码</returns>
        private bool CheckInterfaceUserPassword(string username, string password)
        {
            // This is a plain string comparison with the one configured password. The username is
            // then looked up to find its company, and an empty result from that lookup counts as a
            // failed login.
            if (password == Tools.InterfacePassword)
            {
                _CustomerCode = DAL.CustomerCodeReturn(username);
                if (_CustomerCode == "")
                {
                    return false;
                }
                // Pushing the code into DAL and XSDAL scopes their own queries to this company.
                // CDAL is not scoped and depends on explicit filters.
                DAL._CustomerCode = _CustomerCode;
                XSDAL._CustomerCode = _CustomerCode;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 对于获取列表的方法返回列列表信息
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="md"></param>
        private void A_ReturnModelInfoWhenDataTable(DataTable dt, ReturnModel md)
        {
            // A null or empty table yields fail with the no-data message and leaves md.result as
            // it was. Otherwise the rows become a JSON array in md.result.
            if (dt == null || dt.Rows.Count == 0)
            {
                md.isok = "fail";
                md.msg = "无数据";
            }
            else
            {
                md.result = Tools.DataTableToJsonWithJsonNet_new(dt);
                md.isok = "ok";
                md.msg = "";
            }
        }
        #region 相关微信配置信息
        /// <summary>
        /// 获取微信配置信息
        /// </summary>
        /// <param name="type">21列名</param>
        /// <returns>列值</returns>
        private string Get_WxSetting(string type)
        {
            // Reads all setting rows of the company on every call. Callers that need several
            // settings therefore run several queries; GetWxAccessToken runs up to three.
            Hashtable ht = new Hashtable();
            ht["CustomerCode"] = _CustomerCode;
            DataTable dt = CDAL.CommonSingleTableList("CompanyWxSettingTable", ht);
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // The first row whose DomainName is not "localhost" supplies the value. If
                    // every row is a localhost row, the result is "". A column name that does not
                    // exist makes the DataRow indexer throw ArgumentException.
                    if (row["DomainName"].ToString() != "localhost")
                    {
                        return DataHelper.ToStringNew(row[type]);
                    }
                }
                return "";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// 获取微信小程序AccessToken
        /// </summary>
        /// <returns>AccessToken</returns>
        public string GetXcxAccess_token(string CustomerCode)
        {
            // Takes the company code as an argument instead of reading _CustomerCode, so it works
            // without prior authentication. Unlike Get_WxSetting, it reads the first settings row
            // with no localhost filter.
            try
            {
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = CustomerCode;
                string colppid = "XcxAppID", colsecret = "XcxSecret";
                string[] cols = new string[] { colppid, colsecret, "ID", "XcxAccess_token", "XcxAccess_tokenTime" };
                DataTable dt = CDAL.CommonSingleTableList("CompanyWxSettingTable", ht,cols);
                if (dt.Rows.Count > 0)
                {
                    // The cached token is reused only when both token and expiry are filled and
                    // the expiry is not yet past. Otherwise a new client_credential token is
                    // fetched.
                    if (!(DataHelper.ToStringNew(dt.Rows[0]["XcxAccess_token"]) != "" && DataHelper.ToStringNew(dt.Rows[0]["XcxAccess_tokenTime"]) != "" && DataHelper.ToDateTime(dt.Rows[0]["XcxAccess_tokenTime"]) >= DateTime.Now))
                    {
                        string appid, appsecret, tokenUrl, resu;
                        appid = DataHelper.ToStringNew(dt.Rows[0][colppid]);
                        appsecret = DataHelper.ToStringNew(dt.Rows[0][colsecret]);
                        tokenUrl = WxApiBaseUrl + "/cgi-bin/token?grant_type=client_credential&appid=" + appid + "&secret=" + appsecret;
                        resu = HttpRequestHandler.GetUrl(tokenUrl);
                        JObject jarry = new JObject();
                        jarry["info"] = JObject.Parse(resu);
                        string token = jarry["info"]["access_token"].ToString();
                        // Expiry is stored 60 s early so a token is not used at the very end of
                        // its life: expires_in 7200 gives a cached life of 7140 s.
                        DateTime XcxAccess_tokenTime = DateTime.Now.AddSeconds(int.Parse(jarry["info"]["expires_in"].ToString()) - 60);
                        ht.Clear();
                        // The refreshed token is written back to the same settings row, found by
                        // its ID, so later calls and other instances reuse it.
                        ht["ID"] = dt.Rows[0]["ID"].ToString();
                        Hashtable htup = new Hashtable();
                        htup["XcxAccess_token"] = token;
                        htup["XcxAccess_tokenTime"] = XcxAccess_tokenTime;
                        CDAL.CommonUpdate("CompanyWxSettingTable", htup, ht);
                        return token;
                    }
                    else
                    {
                        return dt.Rows[0]["XcxAccess_token"].ToString();
                    }
                }
                else
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                // Every failure ends here as "", and callers then place that empty string into
                // request URLs. This includes a WeChat error body with no access_token, whose
                // missing token makes ToString throw.
                return "";
            }
           
        }
        #endregion

        #region 微信小程序用户openid
        /// <summary>
        /// 获取微信小程序用户openid
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public string GetWxOpenid(string username, string password, string code)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                // Authentication must come first because it fills _CustomerCode, which selects the
                // mini-program AppID and secret below.
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = this._CustomerCode;
                string colppid = "XcxAppID", colsecret = "XcxSecret";
                string[] cols = new string[] {colppid,colsecret,"ID" };
                DataTable dt=CDAL.CommonSingleTableList("CompanyWxSettingTable", ht, cols);
                if (dt.Rows.Count>0)
                {
                    string grant_type = "authorization_code";
                    string appid = DataHelper.ToStringNew(dt.Rows[0][colppid]);
                    string appsecret = DataHelper.ToStringNew(dt.Rows[0][colsecret]);
                    string ID = DataHelper.ToStringNew(dt.Rows[0]["ID"]);
                    // js_code is the one-time login code from the mini program; WeChat exchanges
                    // it for openid and session_key.
                    string tokenUrl = WxApiBaseUrl + "/sns/jscode2session?appid="+ appid + "&secret="+ appsecret+ "&js_code="+ code+ "&grant_type="+grant_type;
                    string resu = HttpRequestHandler.GetUrl(tokenUrl);
                    JObject jarry = new JObject();
                    // Parsing only proves the reply is a JSON object; non-JSON throws into the
                    // catch. The raw text is returned as result, so an errcode reply also comes
                    // back with ok and the caller has to inspect it.
                    jarry["data"] = JObject.Parse(resu);
                    md.msg = "";
                    md.isok = Returnkey.ok;
                    md.result = resu;                   
                }
                else
                {
                    md.isok = Returnkey.fail;
                    md.msg = "未找到公司相关信息";
                }
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = Returnkey.fail;
                return Tools.ModelToJson(md);
            }
        }
        #endregion

        #region 解密微信小程序手机号码
        /// <summary>
        /// 解密微信小程序手机号码
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="encryptedData"></param>
        /// <param name="IV"></param>
        /// <param name="Session_key"></param>
        /// <returns></returns>
        public string GetPhoneNumber(string username,string password,string encryptedData,string IV,string Session_key)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = this._CustomerCode;
                string colppid = "XcxAppID", colsecret = "XcxSecret";
                string[] cols = new string[] { colppid, colsecret, "ID" };
                DataTable dt = CDAL.CommonSingleTableList("CompanyWxSettingTable", ht, cols);
                if (dt.Rows.Count > 0)
                {
                    string appid = DataHelper.ToStringNew(dt.Rows[0][colppid]);
                    string appsecret = DataHelper.ToStringNew(dt.Rows[0][colsecret]);
                    string ID = DataHelper.ToStringNew(dt.Rows[0]["ID"]);
                    //-------解mi过程------------
                    byte[] encryptedDataBytes = Convert.FromBase64String(encryptedData);
                    // The session key is the AES key and the IV comes from the client, both
                    // Base64-decoded. RijndaelManaged keeps its default 128-bit block, so this is
                    // AES in CBC mode with PKCS7 padding, and a 16-byte session key gives AES-128.
                    RijndaelManaged rijndaelCipher = new RijndaelManaged();
                    rijndaelCipher.Key = Convert.FromBase64String(Session_key);
                    rijndaelCipher.IV = Convert.FromBase64String(IV);
                    rijndaelCipher.Mode = CipherMode.CBC;
                    rijndaelCipher.Padding = PaddingMode.PKCS7;

                    ICryptoTransform transform = rijndaelCipher.CreateDecryptor();

                    // A wrong key or IV normally surfaces here as a CryptographicException on the
                    // padding check. Bad Base64 has already failed with FormatException above.
                    // Both come back as fail with the exception message.
                    byte[] plainText = transform.TransformFinalBlock(encryptedDataBytes, 0, encryptedDataBytes.Length);
                    string result = Encoding.Default.GetString(plainText);
                    JObject jarry = new JObject();
                    jarry["data"] = JObject.Parse(result);
                    string phone = DataHelper.ToStringNew(jarry["data"]["phoneNumber"]);
                    // Only a phoneNumber of exactly 11 characters counts as success. A number
                    // carrying a country prefix, or a missing field, is reported as a failed
                    // lookup.
                    if (phone.Length == 11)
                    {
                        md.isok = Returnkey.ok;
                        md.result = phone;
                    }
                    else
                    {
                        md.isok = Returnkey.fail;
                        md.msg = "手机号获取失败";
                    }      
                    
                    
                }
                else
                {
                    md.isok = Returnkey.fail;
                    md.msg = "未找到公司相关信息";
                }
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = Returnkey.fail;
                return Tools.ModelToJson(md);
            }
        }

        #endregion


        /// <summary>
        /// 获取微信AccessToken
        /// </summary>
        /// <returns>AccessToken Json字符串</returns>
        private string GetWxAccessToken()
        {
            Token wxToken = new Token();
            try
            {
                bool isReqWx = false;
                // The official-account token is cached in the AccessTokenTimeOut and AccessToken
                // setting columns. An empty or past timeout forces a refresh; otherwise both
                // cached values are read back.
                string AccessTokenTimeOut_value = Get_WxSetting(settingColumn.AccessTokenTimeOut.ToString());
                if (AccessTokenTimeOut_value == "" || DataHelper.ToDateTime(AccessTokenTimeOut_value) < DateTime.Now)
                {
                    isReqWx = true;
                }
                else
                {
                    wxToken.AccessTokenTimeOut = DataHelper.ToDateTime(AccessTokenTimeOut_value);
                    wxToken.AccessToken = Get_WxSetting(settingColumn.AccessToken.ToString());
                }
                if (isReqWx)
                {
                    string tokenUrl = WxApiBaseUrl + "/cgi-bin/token?grant_type=client_credential&appid=" + Get_WxSetting(settingColumn.WxAppID.ToString()) + "&secret=" + Get_WxSetting(settingColumn.WxSecret.ToString());
                    string resu = HttpRequestHandler.GetUrl(tokenUrl);
                    JObject jarry = new JObject();
                    jarry["info"] = JObject.Parse(resu);
                    wxToken.AccessToken = jarry["info"]["access_token"].ToString();
                    // The same 60-second margin applies as for the mini-program token. The new
                    // pair is saved through Post_WxSettingInfo with the timeout written by
                    // DateTime.ToString() in the current culture, and DataHelper.ToDateTime reads
                    // it back on the next call.
                    wxToken.AccessTokenTimeOut = DateTime.Now.AddSeconds(int.Parse(jarry["info"]["expires_in"].ToString()) - 60);
                    XSDAL.Post_WxSettingInfo(_CustomerCode, "AccessToken", wxToken.AccessToken, wxToken.AccessTokenTimeOut.ToString());
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the company code and turned into "". SendMsg,
                // GetWxApiTicket and WxDownPic_sjln then call WeChat with an empty access_token.
                LogNet.WriteLog("获取token失败[" + _CustomerCode + "]", ex);
                return "";
            }
            return wxToken.AccessToken;
        }
        #region 相关公众号调用

        /// <summary>
        /// 获取微信公众号用户openid H5
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public string GetWxOpenid_H5(string username, string password, string code)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = this._CustomerCode;
                string colppid = "WxAppID", colsecret = "WxSecret";
                string[] cols = new string[] { colppid, colsecret, "ID" };
                DataTable dt = CDAL.CommonSingleTableList("CompanyWxSettingTable", ht, cols);
                if (dt.Rows.Count > 0)
                {
                    string appid = DataHelper.ToStringNew(dt.Rows[0][colppid]);
                    string appsecret = DataHelper.ToStringNew(dt.Rows[0][colsecret]);
                    string ID = DataHelper.ToStringNew(dt.Rows[0]["ID"]);
                    // This is the web OAuth exchange: the page's authorization code plus the
                    // official-account AppID and secret yield an access_token and openid for that
                    // user.
                    string tokenUrl = WxApiBaseUrl + "/sns/oauth2/access_token?appid=" + appid + "&secret=" + appsecret + "&code=" + code + "&grant_type=authorization_code";
                    string resu = HttpRequestHandler.GetUrl(tokenUrl);
                    JObject jarry = new JObject();
                    jarry["data"] = JObject.Parse(resu);
                    // A non-empty access_token is the success signal. openid is then required, and
                    // its absence throws into the catch. unionid is copied only when present and
                    // non-empty.
                    if (jarry["data"]["access_token"]!=null&&jarry["data"]["access_token"].ToString()!="")
                    {
                        MySqlDAL.CommonModel.WxH5InfoModel WxH5InfoModel = new MySqlDAL.CommonModel.WxH5InfoModel();
                        WxH5InfoModel.openid = jarry["data"]["openid"].ToString();
                        if (jarry["data"]["unionid"]!=null&&DataHelper.ToStringNew(jarry["data"]["unionid"])!="")
                        {
                            WxH5InfoModel.unionid = DataHelper.ToStringNew(jarry["data"]["unionid"]);
                        }
                        md.isok = Returnkey.ok;
                        md.result = Tools.ModelToJson(WxH5InfoModel);
                    }
                    else
                    {
                        md.isok = Returnkey.fail;
                        // On failure, the whole WeChat reply, including errcode and errmsg, is
                        // passed back as msg.
                        md.msg = jarry["data"].ToString();
                    }
                    
                }
                else
                {
                    md.isok = Returnkey.fail;
                    md.msg = "未找到公司相关信息";
                }
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = Returnkey.fail;
                return Tools.ModelToJson(md);
            }
        }

        /// <summary>
        /// 发送微信模板信息
        /// </summary>
        /// <param name="dicData"></param>
        /// <param name="userid"></param>
        /// <param name="CustomerCode"></param>
        /// <param name="MouldName"></param>
        /// <param name="ReciverUser"></param>
        /// <param name="openid"></param>
        /// <param name="isWxGZH"></param>
        /// <returns></returns>
        private string WxPushMsgMould(Dictionary<string, string> dicData, string userid, string CustomerCode, string MouldName, string ReciverUser, string openid,bool isWxGZH=true)
        {
            try
            {
                // An empty company argument falls back to the authenticated company. A null
                // argument does not, since only "" is tested.
                if (CustomerCode=="")
                {
                    CustomerCode = this._CustomerCode;
                }
                // Templates are looked up by company and template name. A missing one is written
                // to the system log and its message is returned, and nothing is sent.
                DataTable dt = XSDAL.Wx_GetMouldValue(CustomerCode, MouldName);
                string issucc, retmsg;
                if (dt==null||dt.Rows.Count==0)
                {
                    issucc = "fail";
                    retmsg = "未找到‘"+CustomerCode+"’公司代码下名称为‘"+MouldName +"’的模板";
                    DAL.Post_SysLog_insert(CustomerCode, "", userid, retmsg, "模板消息推送-获取模板", "", issucc);
                    return retmsg;
                }
                CompanyWxMsgPushMouldTableModel md = new CompanyWxMsgPushMouldTableModel();
                md.MouldValue = dt.Rows[0]["MouldValue"].ToString();
                md.MouldValueCn = dt.Rows[0]["MouldValueCn"].ToString();
                string retresult = "";
                // Each dictionary key is replaced by plain substring replacement in both the JSON
                // payload and the readable Chinese copy. Every occurrence of a key anywhere in the
                // template text changes, and keys with no placeholder are ignored.
                foreach (var item in dicData)
                {
                    md.MouldValue = md.MouldValue.Replace(item.Key.ToString(), item.Value.ToString());
                    md.MouldValueCn = md.MouldValueCn.Replace(item.Key, item.Value);

                }
                string resu = "";
                // isWxGZH picks the channel. true posts an official-account template message with
                // that account's token; false posts a mini-program subscribe message with the
                // token of the given company.
                if (isWxGZH)
                {
                    resu = SendMsg(md.MouldValue);
                }
                else
                {
                    resu = SendMsgXcx(md.MouldValue, CustomerCode);
                }             
                // SendMsg and SendMsgXcx turn exceptions into a body with errcode "-1", so there
                // is still a reply to parse. errcode "0" is the only value treated as success.
                PushMsgModel pmm = Tools.JsonToModel2Single<PushMsgModel>(resu);
                CompanyWxMsgPushResultTableModel pushresultmd = new CompanyWxMsgPushResultTableModel();
                pushresultmd.CustomerCode = CustomerCode;
                pushresultmd.PushUser = userid;
                pushresultmd.MouldValueCn = md.MouldValueCn;
                pushresultmd.MouldName = MouldName;
                pushresultmd.PushMsg = resu;
                pushresultmd.ReciverUser = ReciverUser;
                pushresultmd.PushOpenid = openid;
                if (pmm.errcode == "0")
                {
                    pushresultmd.PushResult = "ok";
                    retresult = "ok";
                }
                else
                {
                    pushresultmd.PushResult = "fail";
                    retresult = "发送失败";
                }
                pushresultmd.PushTime = DateTime.Now.ToString();
                // The stored row's CustomerCode ends up as _CustomerCode, replacing the value set
                // from the argument a few lines earlier.
                pushresultmd.CustomerCode = this._CustomerCode;
                // Every send that reaches this point, ok or failed, is recorded with its raw reply
                // in PushMsg. Every caller in this class discards the returned "ok", failure text
                // or exception message.
                XSDAL.Wx_MsgPush_Insert(pushresultmd);                            
                return retresult;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 发送微信公众号信息
        /// </summary>
        /// <param name="msg">信息</param>
        /// <returns></returns>
        private string SendMsg(string msg)
        {         
            try
            {
                // An empty token is not detected here. The request is still made, and whatever
                // WeChat answers is returned for WxPushMsgMould to record.
                string AccessToken = GetWxAccessToken();
                string url = WxApiBaseUrl + "/cgi-bin/message/template/send?access_token=" + AccessToken;
                string result = SendPostHttpRequest(url, msg);
                return result;
            }
            catch (Exception ex)
            {
                // Any exception becomes a JSON body with errcode "-1" and the exception text, the
                // same shape as a WeChat reply, so WxPushMsgMould records it as a failed push.
                PushMsgModel resu = new PushMsgModel();
                resu.errcode = "-1";
                resu.errmsg = ex.Message;
                return Tools.ModelToJson(resu);
            }
        }


        /// <summary>
        /// 发送微信小程序信息
        /// </summary>
        /// <param name="msg">信息</param>
        /// <returns></returns>
        private string SendMsgXcx(string msg,string CustomreCode)
        {
            try
            {
                // Uses the company passed in from WxPushMsgMould, not _CustomerCode, to obtain the
                // mini-program token.
                string AccessToken = GetXcxAccess_token(CustomreCode);
                string url = WxApiBaseUrl + "/cgi-bin/message/subscribe/send?access_token=" + AccessToken;
                string result = SendPostHttpRequest(url, msg);
                return result;
            }
            catch (Exception ex)
            {
                PushMsgModel resu = new PushMsgModel();
                resu.errcode = "-1";
                resu.errmsg = ex.Message;
                return Tools.ModelToJson(resu);
            }
        }
        /// <summary>
        /// json请求
        /// </summary>
        /// <param name="url">http请求url</param>
        /// <param name="requestData">POST请求内容(json格式)</param>
        /// <returns></returns>
        private string SendPostHttpRequest(string url, string requestData)
        {
            Uri address = new Uri(url);    // url即为请求的URL, 如"http://api.weixin.qq.com/cgi2-bin/token?grant_type=client_credential&appid= APPID &secret=SECRET";
            WebRequest request = WebRequest.Create(address);
            request.Method = "POST";

            Byte[] byteArray = null;
            request.ContentType = "application/x-www-form-urlencoded";
            // The body is encoded as UTF-8, and Content-Length is taken from the byte count, not
            // the character count, so Chinese text in a template is measured correctly.
            byteArray = Encoding.UTF8.GetBytes(requestData);
            request.ContentLength = byteArray.Length;           // 设置请求的Content-Length 头值

            // 写入POST参数
            using (Stream reqStream = request.GetRequestStream())
            {
                reqStream.Write(byteArray, 0, byteArray.Length);
            }

            // 获取(发送请求)应答对象
            string result = string.Empty;
            // A non-success HTTP status makes GetResponse throw WebException, which SendMsg and
            // SendMsgXcx convert into an errcode "-1" reply. A success body is read fully as UTF-8
            // text.
            using (WebResponse response = request.GetResponse())
            {
                // 获取应答数据流
                if (response != null)
                {
                    using (var stream = response.GetResponseStream())
                    {
                        // 解析数据流
                        using (var reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// json请求
        /// </summary>
        /// <param name="url">http请求url</param>
        /// <param name="requestData">POST请求内容(json格式)</param>
        /// <returns></returns>
        private byte[] SendPostHttpRequest_GetByte(string url, string requestData)
        {
            Uri address = new Uri(url);    // url即为请求的URL, 如"http://api.weixin.qq.com/cgi2-bin/token?grant_type=client_credential&appid= APPID &secret=SECRET";
            WebRequest request = WebRequest.Create(address);
            // Stays null when there is no response object; GetQrCodeXcx and GetQrCodeXcx_Common
            // write whatever comes back to disk.
            byte[] result = null;
            request.Method = "POST";
           
            // 将POST请求正文转为字节
            Byte[] byteArray = null;
            request.ContentType = "application/x-www-form-urlencoded";
            byteArray = Encoding.UTF8.GetBytes(requestData);
            request.ContentLength = byteArray.Length;           // 设置请求的Content-Length 头值

            // 写入POST参数
            using (Stream reqStream = request.GetRequestStream())
            {
                reqStream.Write(byteArray, 0, byteArray.Length);
            }

            // 获取(发送请求)应答对象
            using (WebResponse response = request.GetResponse())
            {
                // 获取应答数据流
                if (response != null)
                {
                     // The reply is kept as raw bytes because getwxacode answers with image data
                     // rather than text.
                     Stream respon = response.GetResponseStream();
                     result= StreamToBytes(respon);
                }
            }
            return result;
        }

        /// <summary>
        /// Stream对象转为Byte[]对象
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public  byte[] StreamToBytes(Stream stream)
        {
            // Reads one byte at a time until ReadByte returns -1, so the whole body is held in
            // memory before the array copy.
            List<byte> bytes = new List<byte>();

            int temp = stream.ReadByte();
            while (temp != -1)
            {
                bytes.Add((byte)temp);
                temp = stream.ReadByte();
            }
            return bytes.ToArray();
        }
        #endregion

        #region 相关微信模板消息推送
        /// <summary>
        /// 下单成功消息推送
        /// </summary>
        /// <param name="username">接口账号(客户编码)</param>
        /// <param name="password">接口密码</param>
        /// <param name="TicketCode">送货单单号</param>
        /// <param name="Userid">userid</param>
        /// <param name="type">用户类型 商家/配送中心</param>
        /// <param name="orderType">新增、修改</param>
        /// <returns></returns>
        public string SendMsgWx_AfterPurchaseGoods(string username, string password, string TicketCode, string Userid, string type, string orderType)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }
                // The title depends on orderType. The modified and processed values each get their
                // own greeting; any other value, including an empty one, reads as a newly
                // submitted order.
                string firstTitle="";
                if (orderType=="修改")
                {
                    firstTitle = "您好！你的订单已更新"; 
                }
                else if (orderType == "已处理")
                {
                    firstTitle = "您好！你的订单已处理";
                }
                else
                {
                    firstTitle = "您好！你的订单已提交成功";
                }
                // DomainName from settings is the base of the H5 links below. The mini-program
                // push uses a relative page path instead.
                string url = Get_WxSetting(settingColumn.DomainName.ToString());
                    
               
                string Openid="",ClientNo="",ClientName="", XcxOpenid = "";
                // For a merchant user, the account row is found by login number. Otherwise the
                // client is taken from the order ticket and its openids come from
                // GetWxOpneidByClientNoToPushMsg. Either lookup with no row throws
                // IndexOutOfRangeException, which is caught, logged and returned as fail.
                if (type == "商家")
                {                 
                    Hashtable ht = new Hashtable();
                    ht["CustomerCode"] = _CustomerCode;
                    ht["AccountNo"] = Userid;
                    DataTable dt = CDAL.CommonSingleTableList("ClientAccountInfo", ht);
                    Openid = DataHelper.ToStringNew(dt.Rows[0]["Openid"]);
                    ClientNo = DataHelper.ToStringNew(dt.Rows[0]["ClientNo"]);
                    ClientName= DataHelper.ToStringNew(dt.Rows[0]["ClientName"]);
                    XcxOpenid = DataHelper.ToStringNew(dt.Rows[0]["XcxOpenid"]);
                }
                else
                {
                    Hashtable ht = new Hashtable();
                    ht["CustomerCode"] = _CustomerCode;
                    ht["TicketCode"] = TicketCode;
                    ClientNo = CDAL.CommonSingleTableSingleColums("WareHouseOrderTicket", "ClientNo", ht);
                    DataTable dt = DAL.GetWxOpneidByClientNoToPushMsg(ClientNo);
                    Openid = DataHelper.ToStringNew(dt.Rows[0]["Openid"]);
                    ClientName = DataHelper.ToStringNew(dt.Rows[0]["ClientName"]);
                    XcxOpenid = DataHelper.ToStringNew(dt.Rows[0]["XcxOpenid"]);
                }
                    Hashtable ht2 = new Hashtable();
                    ht2["TicketCode"] = TicketCode;
                    DataTable dt2 = CDAL.CommonSingleTableList("WareHouseOrderTicketDetail", ht2);
                    string SpmcSimpleStr = "";//商品名称简易版
                    bool isOutLen = false;
                    decimal shuliangsum = 0;
                    // The length test runs before each append, so names keep being added until the
                    // text passes 15 characters, and quantities are summed only for appended rows.
                    // With names of 7, 6 and 6 characters and quantities 2, 3 and 4, the text
                    // reaches 22 characters and the sum is 9. A fourth row would then be cut, and
                    // the summary would end with "..." and a count of 9.
                    foreach (DataRow row in dt2.Rows)
                    {
                        if (SpmcSimpleStr.Length > 15)
                        {
                            isOutLen = true;
                            break;
                        }
                        SpmcSimpleStr = SpmcSimpleStr + DataHelper.ToStringNew(row["GoodsName"]) + ",";
                        shuliangsum = shuliangsum + DataHelper.ToDecimal(row["Quantity"]);
                    }
                    if (isOutLen)
                    {
                        SpmcSimpleStr = SpmcSimpleStr + "..." + "等" + shuliangsum.ToString() + "件货";
                    }
                    else
                    {
                        SpmcSimpleStr = SpmcSimpleStr + "等" + shuliangsum.ToString() + "件货";
                    }
                    // The placeholders of the order-submitted template are filled once here;
                    // OrderMoney is left empty.
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic["CallBack"] = url+ "/#/pages/BusinessEnd/goodsOrder/goodsOrder?code=" + TicketCode;
                    dic["FirstTitle"] = firstTitle;//首标题提示内容
                    dic["ClientName"] = Userid + " " + ClientName;//顾客名称
                    dic["OrderNumber"] = TicketCode;//订单编号
                    dic["OrderContent"] = SpmcSimpleStr;//订单内容
                    dic["OrderMoney"] = "";//订单金额
                    dic["OrderTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");//时间排序规则
                    dic["RemarkContent"] = "感谢您的使用！点击查看详情可以查看订单哟";//备注内容
            // The client's own official-account push is sent first, while the dictionary still
            // holds the client greeting and the merchant-side link.
            if (Openid!="")
            {
                    dic["UserOpenIDONE"] = Openid;//openid
                WxPushMsgMould(dic, "系统推送", this._CustomerCode, "订单提交通知", Userid + " " + ClientName,Openid);
                
            }

                    DataTable dtPerson= DAL.GetClientResponsiblePersonNameOpenid(ClientNo);
                    if (dtPerson!=null&&dtPerson.Rows.Count>0)
                    {
                        // The same dictionary is then reused for each responsible person. The link
                        // switches to the sales-side page, and title, remark and openid are
                        // overwritten per row. Openids of four characters or fewer are treated as
                        // unset.
                        dic["CallBack"] = url + "/#/pages/SaleEnd/FoodDisplayDL/FoodDisplayDL?TicketCode=" + TicketCode;
                        
                        foreach (DataRow row in dtPerson.Rows)
                        {
                            if (DataHelper.ToStringNew(row["Openid"]).Length>4)
                            {
                                dic["FirstTitle"] = "【" + row["ResponsiblePersonName"].ToString() + "】您好！接收到新的订单";
                                dic["RemarkContent"] = "点击可查看详情";
                                dic["UserOpenIDONE"] = row["Openid"].ToString();//openid
                                WxPushMsgMould(dic, "系统推送", this._CustomerCode, "订单提交通知", row["ResponsiblePersonName"].ToString(), row["Openid"].ToString());
                            }
                            
                        }
                    }


                    // The mini-program notice uses a separate template whose placeholder keys end
                    // in Data. isWxGZH false sends it as a subscribe message.
                    if (XcxOpenid!="")
                    {
                        Dictionary<string, string> dicxcx = new Dictionary<string, string>();
                        dicxcx["userOpenidData"] = XcxOpenid;
                        dicxcx["pageUrlData"] = "pages/BusinessEnd/goodsOrder/goodsOrder?code=" + TicketCode;
                        dicxcx["miniprogram_stateData"] = "formal";
                        dicxcx["mdmcData"] = Userid + " " + ClientName;
                        dicxcx["ddhData"] = TicketCode;
                        dicxcx["spmcData"] = SpmcSimpleStr;
                        dicxcx["ddjeData"] = "";
                        dicxcx["tisjData"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                        WxPushMsgMould(dicxcx, "系统推送", this._CustomerCode, "小程序订单提交通知", Userid + " " + ClientName, XcxOpenid,false);
                    }
                    
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = Returnkey.fail;
                Tools.WriteLog("[单号:"+ TicketCode + "][用户id:" + Userid + "][用户类型:" + type + "][推送类型:" + orderType + "][异常信息:"+ex.Message+"]", "【订单消息推送】");
                return Tools.ModelToJson(md);
          
            }
        }
        /// <summary>
        /// 商家注册通知
        /// </summary>
        /// <param name="username">接口账号(客户编码)</param>
        /// <param name="password">接口密码</param>
        /// <param name="ID">申请ID</param>
        /// <returns></returns>
        public string SendMsgWx_AfterClientRegister(string username, string password, string ID)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }
                // Each returned row is one staff member to notify about the application. The
                // settings query for the domain runs again for every row.
                DataTable dt = DAL.Get_ClientApplySendMsg_AimUserByID(ID);
                foreach (DataRow rows in dt.Rows)
                {
                    string url = Get_WxSetting(settingColumn.DomainName.ToString()) + "/#/pages/SaleEnd/NewClientAD/NewClientAD?ID=" + DataHelper.ToStringNew(rows["ID"]);
                    Dictionary<string, string> dic = new Dictionary<string, string>();

                    dic["UserOpenIDONE"] = DataHelper.ToStringNew(rows["Openid"]);
                    dic["ClientName"] = DataHelper.ToStringNew(rows["ClientName"]);
                    dic["ClientTelPerson"] = DataHelper.ToStringNew(rows["ClientTelPerson"]);
                    dic["ClientTel"] = DataHelper.ToStringNew(rows["ClientTel"]);
                    dic["ClientAddress"] = DataHelper.ToStringNew(rows["ClientAddress"]);
                    dic["ApplayTime"] = rows["ApplayTime"].ToString();
                    dic["CallBack"] = url;
                    // The receiver column records the staff id and name joined by "|".
                    WxPushMsgMould(dic, "系统推送", this._CustomerCode, "新商家注册申请", DataHelper.ToStringNew(rows["woId"]) + "|" + DataHelper.ToStringNew(rows["woname"]), DataHelper.ToStringNew(rows["Openid"]));

                }
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = Returnkey.fail;
                Tools.WriteLog("[ID:" + ID +  "][异常信息:" + ex.Message + "]", "【商家审核】");
                return Tools.ModelToJson(md);
            }
        }

        /// <summary>
        /// 订单自动任务微信消息推送
        /// </summary>
        /// <param name="CustomerCode"></param>
        /// <param name="yaskeyword1">处理方式</param>
        /// <param name="yaskeyword2">开始时间</param>
        /// <param name="yaskeyword3">订单数</param>
        /// <param name="yasremark">备注</param>
        public void SendMsgWx_AfterOrderAutoHand(string CustomerCode, string yaskeyword1, string yaskeyword2, string yaskeyword3, string yasremark)
        {
            // Called without interface credentials. The company code is set directly, so
            // Get_WxSetting and the pushes use it, while DAL and XSDAL keep whatever code they
            // had; the XSDAL query here takes the code as an argument.
            _CustomerCode = CustomerCode;                       
            DataTable dt = XSDAL.Get_NeedPushMsgAfterAutoHandOrder(_CustomerCode);
            if (dt!=null&&dt.Rows.Count>0)
            {
                Hashtable htCom = new Hashtable();
                htCom["CustomerCode"] = _CustomerCode;
                string CustomerName = CDAL.CommonSingleTableSingleColums("Customer", "CustomerName", htCom);
                    // The third keyword is sent as "count;remark", and the remark also goes into
                    // its own placeholder.
                    string yaskeyword3New = yaskeyword3+";"+yasremark;
                string url = Get_WxSetting(settingColumn.DomainName.ToString()) + "/#/pages/SaleEnd/AutoHandOrder/AutoHandOrder";
                foreach (DataRow row in dt.Rows)
                {
                    Dictionary<string, string> dicMag = new Dictionary<string, string>();
                    string openid = DataHelper.ToStringNew(row["Openid"]);
                    // Recipients without an openid are skipped. There is no try block, so an
                    // exception from the queries reaches the caller, although failed sends do not
                    // throw.
                    if (openid=="")
                    {
                        continue;
                    }
                    dicMag["UserOpenIDONE"] = openid;
                    dicMag["CallBack"] = url;
                    dicMag["yasfirst"] = "["+ CustomerName + "]订单自动处理";
                    dicMag["yaskeyword1"] = yaskeyword1;
                    dicMag["yaskeyword2"] = yaskeyword2;
                    dicMag["yaskeyword3"] = yaskeyword3New;
                    dicMag["yasremark"] = yasremark;     
                    WxPushMsgMould(dicMag, "系统推送", this._CustomerCode, "订单自动任务通知", "", openid);

                }
            }
           
        }

        /// <summary>
        /// 商家订单线上支付通知给配送中心
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="TicketCode"></param>
        /// <returns></returns>
        public string SendMsgWx_AfterOrderOnlinePay(string username, string password, string TicketCode)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }
                // Delegates to the company-code overload. Any exception from it, such as an
                // unknown ticket, comes back as fail.
                SendMsgWx_AfterOrderOnlinePay(_CustomerCode, TicketCode);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = Returnkey.fail;
                return Tools.ModelToJson(md);

            }
        }
        /// <summary>
        /// Issues spend-threshold coupons after a paid order and tells the payer by mini-program
        /// message. It is also called from UpdateDataBase_xs for merchant payers and has no try
        /// block, so exceptions go to the caller.
        /// </summary>
        public void SendMsgWx_AfterOrderOnlinePay(string CustomerCode, string TicketCode)
        {
            Hashtable ht = new Hashtable();
            ht["TicketCode"] = TicketCode;
            ht["CustomerCode"] = CustomerCode;
            string[] cols = new string[] { "ClientNo", "ClientName", "TotalQty","TotalDiscountAmount" };
            DataTable dt = CDAL.CommonSingleTableList("WareHouseOrderTicket", ht, cols);
            // An unknown ticket throws IndexOutOfRangeException here. Only orders of client
            // CS00001 continue; every other client returns before any coupon work.
            if (dt.Rows[0]["ClientNo"].ToString()!= "CS00001")
            {
                //非临时客户，不推送优惠券
                return;
            }
            Hashtable htyhj = new Hashtable();
            htyhj["CustomerCode"] = CustomerCode;
            htyhj["ActiveType"] = "系统发放";
            htyhj["Isenable"] = "是";
            // Candidate coupons are the company's enabled, system-issued announcements. Each row
            // is tested on its own, so two rows whose bands overlap both issue a coupon.
            DataTable dtyhj = CDAL.CommonSingleTableList("CouponAnnounce", htyhj);
            DateTime nowDt = DateTime.Now;
            // The order's TotalDiscountAmount is the value compared against each coupon's amount
            // band.
            decimal TotalDiscountAmount = DataHelper.ToDecimal(dt.Rows[0]["TotalDiscountAmount"]);
            Hashtable htup = new Hashtable();
            foreach (DataRow item in dtyhj.Rows)
            {
                if (item["CouponType"].ToString()=="满金额减")
                {                 
                    
                    // Time-range coupons need the current time inside both the validity window
                    // BegDate..EndDate and the display window, and the order amount in [BegValue,
                    // EndValue). With a band of 100 to 200, amounts 100 and 199.99 qualify but 200
                    // does not. The issued coupon keeps the announcement's own dates.
                    if (item["EffectTimeType"].ToString()=="时间段"&&DataHelper.ToDateTime(item["BegDate"])<=nowDt && DataHelper.ToDateTime(item["EndDate"]) >= nowDt && DataHelper.ToDateTime(item["DisPlayBeg"]) <= nowDt && DataHelper.ToDateTime(item["DisPlayEnd"]) >= nowDt && DataHelper.ToDecimal(item["BegValue"]) <= TotalDiscountAmount && DataHelper.ToDecimal(item["EndValue"])> TotalDiscountAmount)
                    {
                      //发放优惠券
                      if (yhj_InsertCouponReceiveUseInf(dt.Rows[0]["ClientNo"].ToString(), dt.Rows[0]["ClientName"].ToString(), item, DataHelper.ToDateTime(item["BegDate"]), DataHelper.ToDateTime(item["EndDate"]))>0)
                            {
                            //推送优惠券信息
                            string yhj_syfw = string.Format("订单在线支付，满{0}元可用", item["EnoughDiscount"]);
                            // The push happens only after the receive row is inserted. The text
                            // quotes EnoughDiscount as the spend threshold.
                            yhj_pushMsg(TicketCode, CustomerCode, dt.Rows[0]["ClientNo"].ToString(), dt.Rows[0]["ClientName"].ToString(), item["CouponName"].ToString(), item["CouponNumerica"].ToString(), yhj_syfw, nowDt.ToString("yyyy-MM-dd HH:mm:ss"), DataHelper.ToDateTime(item["EndDate"]).ToString("yyyy-MM-dd HH:mm:ss"));
                        }

                    }
                    else if (item["EffectTimeType"].ToString() == "天数" && DataHelper.ToDateTime(item["DisPlayBeg"]) <= nowDt && DataHelper.ToDateTime(item["DisPlayEnd"]) >= nowDt && DataHelper.ToDecimal(item["BegValue"]) <= TotalDiscountAmount && DataHelper.ToDecimal(item["EndValue"]) > TotalDiscountAmount)
                    {
                        // Day-count coupons start now and last DayNum days plus HourNum hours plus
                        // MinuteNum minutes. With 3, 12 and 0, a coupon issued at 10:00 expires
                        // three days later at 22:00.
                        DateTime nowDt2 = nowDt.AddDays(DataHelper.ToInt(item["DayNum"]));
                        nowDt2 = nowDt2.AddHours(DataHelper.ToInt(item["HourNum"]));
                        DateTime nowDt333 = nowDt2.AddMinutes(DataHelper.ToInt(item["MinuteNum"]));
                        //发放优惠券
                        if (yhj_InsertCouponReceiveUseInf(dt.Rows[0]["ClientNo"].ToString(), dt.Rows[0]["ClientName"].ToString(), item, nowDt, nowDt333) > 0)
                        {
                            //推送优惠券信息
                            string yhj_syfw = string.Format("订单在线支付，满{0}元可用", item["EnoughDiscount"]);
                            yhj_pushMsg(TicketCode, CustomerCode, dt.Rows[0]["ClientNo"].ToString(), dt.Rows[0]["ClientName"].ToString(), item["CouponName"].ToString(), item["CouponNumerica"].ToString(), yhj_syfw, nowDt.ToString("yyyy-MM-dd HH:mm:ss"), nowDt333.ToString("yyyy-MM-dd HH:mm:ss"));
                        }
                    }

                }


            }
            

        }
        /// <summary>
        /// 商家注册推送优惠券
        /// </summary>
        /// <param name="CustomerCode"></param>
        /// <param name="ClientNo"></param>
        /// <returns></returns>
        public void SendMsgWx_AfterClientRegister(string CustomerCode, string ClientNo)
        {
            // log collects the outcome and is always written by the finally block, so a successful
            // run still logs an empty error entry. A later failure overwrites an earlier message.
            string log="";
            try
            {
                Hashtable ht = new Hashtable();
                ht["ClientNo"] = ClientNo;
                DataTable dt = CDAL.CommonSingleTableList("ClientInfo", ht, new string[] { "ClientName" });
                if (dt.Rows.Count == 0)
                {
                    log = "未找到商家编码";
                    return;
                }
                Hashtable htyhj = new Hashtable();
                htyhj["CustomerCode"] = CustomerCode;
                htyhj["ActiveType"] = "系统发放";
                // Only announcements with this exact coupon name are issued on registration.
                // Unlike the order path, there is no amount band and no message push.
                htyhj["CouponName"] = "新商家注册卷";
                htyhj["Isenable"] = "是";
                DataTable dtyhj = CDAL.CommonSingleTableList("CouponAnnounce", htyhj);
                string ClientName = dt.Rows[0]["ClientName"].ToString();
                DateTime nowDt = DateTime.Now;
                Hashtable htup = new Hashtable();
                // This emptiness check runs after ClientName is read. The client lookup above has
                // already returned early for an unknown client number.
                if (dtyhj == null || dtyhj.Rows.Count == 0)
                {
                    log = "未找到优惠券信息";
                    return;
                }
                foreach (DataRow item in dtyhj.Rows)
                {
                    if (item["CouponType"].ToString() == "满金额减")
                    {

                        if (item["EffectTimeType"].ToString() == "时间段" && DataHelper.ToDateTime(item["BegDate"]) <= nowDt && DataHelper.ToDateTime(item["EndDate"]) >= nowDt && DataHelper.ToDateTime(item["DisPlayBeg"]) <= nowDt && DataHelper.ToDateTime(item["DisPlayEnd"]) >= nowDt)
                        {
                            //发放优惠券
                            if (yhj_InsertCouponReceiveUseInf(ClientNo, ClientName, item, DataHelper.ToDateTime(item["BegDate"]), DataHelper.ToDateTime(item["EndDate"])) > 0)
                            {
                                string yhj_syfw = string.Format("新用户注册，满{0}元可用", item["EnoughDiscount"]);
                            }
                            else
                            { log = "发放失败"; }

                        }
                        else if (item["EffectTimeType"].ToString() == "天数" && DataHelper.ToDateTime(item["DisPlayBeg"]) <= nowDt && DataHelper.ToDateTime(item["DisPlayEnd"]) >= nowDt)
                        {
                            DateTime nowDt2 = nowDt.AddDays(DataHelper.ToInt(item["DayNum"]));
                            nowDt2 = nowDt2.AddHours(DataHelper.ToInt(item["HourNum"]));
                            DateTime nowDt333 = nowDt2.AddMinutes(DataHelper.ToInt(item["MinuteNum"]));
                            //发放优惠券
                            if (yhj_InsertCouponReceiveUseInf(ClientNo, ClientName, item, nowDt, nowDt333) > 0)
                            {
                                string yhj_syfw = string.Format("新用户注册，满{0}元可用", item["EnoughDiscount"]);
                            }
                            else
                            { log = "发放失败"; }
                        }

                    }


                }
            }
            catch (Exception ex)
            {
                log = ex.Message;
            }
            finally
            {
                Tools.WriteLog("[ClientNo:"+ ClientNo + "][错误信息:" + log + "]", "【优惠券发放】");
            }
           
        }

        /// <summary>
        /// 发放优惠券
        /// </summary>
        /// <param name="ClientNo"></param>
        /// <param name="ClientName"></param>
        /// <param name="dryhj"></param>
        /// <param name="begin"></param>
        /// <param name="End"></param>
        /// <returns></returns>
        private int yhj_InsertCouponReceiveUseInf(string ClientNo, string ClientName, DataRow dryhj,DateTime begin,DateTime End)
        {
            // Copies the announcement's company, grant type, id, name, validity mode and day count
            // into a new receive row marked valid. ReceiveTime and DeadLine come from the caller,
            // so each validity mode supplies its own window. Callers treat a CommonInsert result
            // above zero as issued.
            Hashtable ht = new Hashtable();
            ht["CustomerCode"] = dryhj["CustomerCode"];
            ht["GrantType"] = dryhj["ActiveType"];
            ht["ClientNo"] = ClientNo;
            ht["ClientName"] = ClientName;
            ht["CouponID"] = dryhj["ID"];
            ht["CouponName"] = dryhj["CouponName"];
            ht["CouponState"] = "有效";
            ht["EffectTimeType"] = dryhj["EffectTimeType"];
            ht["DayNum"] = dryhj["DayNum"];
            ht["ReceiveTime"] = begin;
            ht["DeadLine"] = End;
            ht["AddName"] = "系统发放";
            return CDAL.CommonInsert("CouponReceiveUseInf", ht);
        }
        /// <summary>
        ///  推送优惠券信息
        /// </summary>
        /// <param name="TicketCode"></param>
        /// <param name="CustomerCode"></param>
        /// <param name="ClientNo"></param>
        /// <param name="ClinetName"></param>
        /// <param name="yhj_mc"></param>
        /// <param name="yhj_je"></param>
        /// <param name="yhj_syfw"></param>
        /// <param name="yhj_dzsj"></param>
        /// <param name="yhj_yxq"></param>
        private void yhj_pushMsg(string TicketCode,string CustomerCode,string ClientNo,string ClinetName,string yhj_mc, string yhj_je, string yhj_syfw, string yhj_dzsj, string yhj_yxq)
        {
            Hashtable ht = new Hashtable();
            ht["CustomerCode"] = CustomerCode;
            ht["TicketCode"] = TicketCode;
            ht["UseState"] = "已使用";
            // The payer is the AddUserID of the ticket's pay record whose UseState is used.
            // UpdateDataBase marks that record used before the XS update reaches this chain, so
            // the lookup finds it. With no such record, nothing is sent.
            string userid = CDAL.CommonSingleTableSingleColums("CompanyOnlinePayRecord", "AddUserID", ht);
            if (userid!="")
            {
                ht.Clear();
                ht["CustomerCode"] = CustomerCode;
                ht["AccountNo"] = userid;
                ht["ClientNo"] = ClientNo;
                string[] cols = new string[] {"XcxOpenid", "Openid","AccountName"};
               // The account must belong to this client; no matching row throws
               // IndexOutOfRangeException.
               DataTable dt= CDAL.CommonSingleTableList("ClientAccountInfo", ht, cols);
                string XcxOpenid = dt.Rows[0]["XcxOpenid"].ToString();
                yhj_pushMsgKid(yhj_mc, yhj_je, yhj_syfw, yhj_dzsj, yhj_yxq, XcxOpenid, userid, ClientNo);
            }
        }

        private void yhj_pushMsgKid(string yhj_mc, string yhj_je, string yhj_syfw, string yhj_dzsj, string yhj_yxq, string XcxOpenid, string userid, string ClientNo)
        {           
            Dictionary<string, string> dicxcx = new Dictionary<string, string>();
            dicxcx["userOpenidData"] = XcxOpenid;
            dicxcx["pageUrlData"] = "pages/BusinessEnd/CouponReceiveUseInf/CouponReceiveUseInf";
            dicxcx["miniprogram_stateData"] = "formal";
            dicxcx["yas1Data"] = yhj_mc;
            dicxcx["yas2Data"] = yhj_je;
            dicxcx["yas3Data"] = yhj_syfw;
            dicxcx["yas4Data"] = yhj_dzsj;
            dicxcx["yas5Data"] = yhj_yxq;
            // The template is looked up under _CustomerCode, and the receiver is recorded as user
            // id plus client number.
            WxPushMsgMould(dicxcx, "系统推送", this._CustomerCode, "小程序优惠券发放", userid + " " + ClientNo, XcxOpenid, false);        
           
        }

        #endregion

        /// <summary>
        /// 货物上架通知给设定客户
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="GoodsCode"></param>
        /// <returns></returns>
        public string SendMsgWx_AfterGoodsUp(string username, string password, string GoodsCode)
        {
            // All work runs on a thread-pool task, and the method returns "" at once. The JSON
            // built inside the task is discarded, so a rejected password gives no answer and
            // exceptions reach only the log. The task reads and writes this instance's fields
            // after the caller has moved on.
            Task.Run(() => {
                ReturnModel md = new ReturnModel();
                try
                {
                    if (!CheckInterfaceUserPassword(username, password))
                    {
                        md.msg = "接口账号密码有错";
                        md.isok = Returnkey.fail;
                        return Tools.ModelToJson(md);
                    }
                    Hashtable ht = new Hashtable();
                    ht["GoodsCode"] = GoodsCode;
                    ht["CustomerCode"] = this._CustomerCode;
                    string[] cols = new string[] { "GoodsName", "GoodsCode" };
                    DataTable dt = CDAL.CommonSingleTableList("Goods", ht, cols);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        string GoodsName = dt.Rows[0]["GoodsName"].ToString();
                        // Recipients come from Get_NeedPushMsgAfterGoodsUp. Each one gets the
                        // arrival template with the goods name, the current minute and a link to
                        // the goods page.
                        DataTable dt2 = XSDAL.Get_NeedPushMsgAfterGoodsUp(_CustomerCode);
                        string url = Get_WxSetting(settingColumn.DomainName.ToString()) + "/#/pages/SaleEnd/BaseGooodsMainDetail/BaseGooodsMainDetail?code=" + GoodsCode + "&type=是";
                        string dateTimeNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                        foreach (DataRow dr in dt2.Rows)
                        {
                            Dictionary<string, string> dic = new Dictionary<string, string>();

                            dic["UserOpenIDONE"] = DataHelper.ToStringNew(dr["Openid"]);
                            dic["yaskeyword1"] = GoodsName;
                            dic["yaskeyword2"] = dateTimeNow;
                            dic["CallBack"] = url;
                            WxPushMsgMould(dic, "系统推送", this._CustomerCode, "货物到仓通知", DataHelper.ToStringNew(dr["TrueName"]), DataHelper.ToStringNew(dr["Openid"]));

                        }
                    }
                    return Tools.ModelToJson(md);
                }
                catch (Exception ex)
                {
                    md.msg = ex.Message;
                    md.isok = Returnkey.fail;
                    Tools.WriteLog("[GoodsCode:" + GoodsCode + "][异常信息:" + ex.Message + "]", "【货物到仓通知】");
                    return Tools.ModelToJson(md);
                }
            });
            return "";
        }


        /// <summary>
        /// 获取当前时间戳
        /// </summary>
        /// <returns></returns>
        private string GetTimeStamp()
        {
            // Seconds since the Unix epoch in UTC, rounded by Convert.ToInt64. The result is
            // signed together with the nonce in GetWxH5SignToPay.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }


        /// <summary>
        /// 获取随机的N个数，数字+字母
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        private string GetNoncestr(int count = 16)
        {
            int i;
            string RndNum = string.Empty;
            byte[] buffer = new byte[4];
            using (RandomNumberGenerator r = RandomNumberGenerator.Create())
            {
                for (i = 0; i < count; i++)
                {
                    r.GetBytes(buffer);
                    // Each character takes a fresh 32-bit random value modulo 36. Values 0–9 map
                    // to '0'–'9' by adding 0x30, and 10–35 map to 'A'–'Z' by adding 0x37, so 12
                    // becomes 'C'. The result holds only digits and uppercase letters.
                    int temp = (int)(BitConverter.ToUInt32(buffer, 0) % 36);
                    if (temp < 10) temp += 0x30;
                    else temp += 0x37;
                    RndNum += Convert.ToChar(temp);
                }
            }
            return RndNum;
        }
        /// <summary>
        /// 获取签名
        /// </summary>
        /// <param name="url"></param>
        /// <param name="jsapi_ticket"></param>
        /// <param name="timestamp"></param>
        /// <param name="noncestr"></param>
        /// <returns></returns>
        public string Signature(string url, string jsapi_ticket, string timestamp, string noncestr)
        {
            // Fields are joined in alphabetical order of their names: jsapi_ticket, noncestr,
            // timestamp, url. url must be the exact page address the client uses.
            // FormsAuthentication returns the SHA-1 digest as uppercase hex.
            string baseString = "jsapi_ticket=" + jsapi_ticket + "&noncestr=" + noncestr +
            "&timestamp=" + timestamp + "&url=" + url;
            string sign_str = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(baseString, "SHA1");
            return sign_str;
        }

        /// <summary>
        /// 获取微信h5调用JsApiTicket
        /// </summary>
        /// <returns>JsApiTicket</returns>
        private string GetWxApiTicket()
        {       
            bool isReqWx = false;
            Token wxToken = new Token();          
            // Uses the same cache scheme as GetWxAccessToken, but with the JSApiTicket columns.
            // There is no try block, so a failed refresh throws into GetWxH5SignToPay.
            string JSApiTicketTimeOut_value = Get_WxSetting(settingColumn.JSApiTicketTimeOut.ToString());
            if (JSApiTicketTimeOut_value == "" || DataHelper.ToDateTime(JSApiTicketTimeOut_value) < DateTime.Now)
            {
                isReqWx = true;
            }
            else
            {
                wxToken.JSApiTicketTimeOut = DataHelper.ToDateTime(JSApiTicketTimeOut_value);
                wxToken.JSApiTicket = Get_WxSetting(settingColumn.JSApiTicket.ToString());                
            }
            if (isReqWx)
            {
                // The ticket request needs the official-account access token, which may itself be
                // refreshed first.
                string AccessToken = GetWxAccessToken();
                string tokenUrl = WxApiBaseUrl + "/cgi-bin/ticket/getticket?access_token=" + AccessToken + "&type=jsapi";
                string resu = HttpRequestHandler.GetUrl(tokenUrl);
                JObject jarry = new JObject();
                jarry["info"] = JObject.Parse(resu);
                wxToken.JSApiTicket = jarry["info"]["ticket"].ToString();
                // Stored 60 s before the real expiry, as with the tokens.
                wxToken.JSApiTicketTimeOut = DateTime.Now.AddSeconds(int.Parse(jarry["info"]["expires_in"].ToString()) - 60);
                XSDAL.Post_WxSettingInfo(_CustomerCode, "JSApiTicket", wxToken.JSApiTicket, wxToken.JSApiTicketTimeOut.ToString());
            }

            return wxToken.JSApiTicket;
        }

        /// <summary>
        /// 前端H5调用微信支付相关接口
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public string GetWxH5SignToPay(string username,string password,string url)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }
                string appId = Get_WxSetting(settingColumn.WxAppID.ToString());
                // The nonce and timestamp returned to the page must be the same ones signed here,
                // because the page passes them to WeChat together with the signature.
                string noncestr = GetNoncestr(16);
                string timestamp = GetTimeStamp();
                 string jsapi_ticket= GetWxApiTicket();
                string signature = Signature(url, jsapi_ticket, timestamp, noncestr);
                WxSignInfo WxSignInfo = new WxSignInfo();
                WxSignInfo.appId = appId;
                WxSignInfo.noncestr = noncestr;
                WxSignInfo.timestamp = timestamp;
                WxSignInfo.signature = signature;               
               
                md.isok = Returnkey.ok;
                md.result = Tools.ModelToJson(WxSignInfo);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = "ex:"+ ex.Message;
                md.isok = Returnkey.fail;
                return Tools.ModelToJson(md);
            }
            finally
            {
                // The finally runs after the return value has been serialised, so the url prefix
                // added to msg appears only in the log line, not in the caller's result.
                md.msg = "【"+url+"】"+md.msg;
                Tools.WriteLog(Tools.ModelToJson(md), "");
            }
        }

        #region 相关微信支付流程处理
        /// <summary>
        /// 新增流水入账信息
        /// </summary>
        /// <returns></returns>
        public bool InsertCompanyOnlinePayRecord(string PayCommonyName,string PayMerchantNo,string payArea,string CustomerCode, string area, string trade_type, string Money,string TicketCode,string PayTransaction_id,string UserID,string SourceType)
        {
            string MerchantNote = "";
            // The note records both areas only when they differ. BindPaylsh passes empty strings
            // for both, so its rows get an empty note.
            if (payArea!=area)
            {
                 MerchantNote = "订单区域【" + area + "】入账区域【" + payArea + "】";
            }
            else
            {
                MerchantNote = area;
            }
            Hashtable caht = new Hashtable();
            caht["CustomerCode"] = CustomerCode;
            caht["PayPlatform"] = PayCommonyName;
            caht["InMerchantNo"] = PayMerchantNo;
            caht["MerchantNote"] = MerchantNote;
            // AccountType is the readable pay type that PayEqTypeNote.HF_GetPayEqTypeCn derives
            // from trade_type.
            caht["AccountType"] = BLL.OnlinePay.PayEqTypeNote.HF_GetPayEqTypeCn(trade_type);
            caht["Money"] = Money;
            caht["TicketCode"] = TicketCode;
            caht["PayTransaction_id"] = PayTransaction_id;
            caht["AddTime"] = DateTime.Now;
            caht["AddUserID"] = UserID;
            caht["SourceType"] = SourceType;
  
            if (CDAL.CommonInsert("CompanyOnlinePayRecord", caht) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 查询支付记录是否存在
        /// </summary>
        /// <param name="PayTransaction_id"></param>
        /// <returns></returns>
        public (string,string,bool) SelectCompanyOnlinePayRecord(string PayTransaction_id)
        {
            string UserID="", SourceType="";
            Hashtable ht = new Hashtable();
            // Matches by serial number alone, without the company, and reads only the first row.
            // The tuple is (payer user id, source type, found); when nothing matches, both strings
            // are empty and found is false.
            ht["PayTransaction_id"] = PayTransaction_id;

            DataTable dt = CDAL.CommonSingleTableList("CompanyOnlinePayRecord", ht);
            if (dt!=null&&dt.Rows.Count>0)
            {
                UserID = dt.Rows[0]["AddUserID"].ToString();
                SourceType = dt.Rows[0]["SourceType"].ToString();                
                return (UserID, SourceType, true);
            
            }
            else
            {
                
                return (UserID, SourceType, false);

            }
           
        }
        /// <summary>
        /// 更新使用状态
        /// </summary>
        /// <param name="PayTransaction_id"></param>
        /// <returns></returns>
        public bool UpdateCompanyOnlinePayRecord(string PayTransaction_id)
        {
            Hashtable where = new Hashtable();
            where["PayTransaction_id"] = PayTransaction_id;
            Hashtable ht = new Hashtable();           
            // Marks every record with this serial as used and stamps the time. The result is
            // whether CommonUpdate reported more than zero rows.
            ht["UseState"] = "已使用";
            ht["UseTime"] = DateTime.Now;

            if (CDAL.CommonUpdate("CompanyOnlinePayRecord", ht, where) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 根据单号判断单据类型
        /// </summary>
        /// <param name="TicketCode"></param>
        /// <returns></returns>
        private string GetTicketTypeByTicketCode(string TicketCode)
        {

            // This is a substring test, not a prefix test, and XS is checked first, so a code
            // containing both XS and PS counts as XS. Anything else gives "", which GetWxPayInfo,
            // BindPaylsh and UpdateDataBase all refuse. A null code throws.
            if (TicketCode.IndexOf("XS") >= 0)
            {
                return "XS";
            }
            else if (TicketCode.IndexOf("PS") >= 0)
            {
                return "PS";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        ///  汇付发起微信支付主类
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="openid"></param>
        /// <param name="TicketCode"></param>
        /// <param name="trade_type"></param>
        /// <param name="Json"></param>
        /// <param name="SourceType"></param>
        /// <returns></returns>
        public string GetWxPayInfo(string username, string password, string userid, string openid, string TicketCode, string trade_type, string Json="",string SourceType="商家")
        {
            string postData = "";
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }

                // The ticket type chooses the flow. XS orders are validated and possibly reduced
                // by deductions first; PS outbound tickets pay their outstanding balance.
                if (GetTicketTypeByTicketCode(TicketCode)== "XS")
                {
                    GetWxPayInfo_xs(md, userid, openid, TicketCode, trade_type,out postData, Json, SourceType);
                }
                else if (GetTicketTypeByTicketCode(TicketCode) == "PS")
                {
                    GetWxPayInfo_ps(md, userid, openid, TicketCode, trade_type,out postData,SourceType);
                }
                else
                {
                    md.msg ="单号不正确";
                    md.isok = Returnkey.fail;
                }
                string responsejson = Tools.ModelToJson(md);
                Tools.WriteLog("userid:"+ userid + ",openid:"+ openid + ",TicketCode:"+ TicketCode + ",trade_type:"+ trade_type + ",Json:" + Json + ",SourceType:" + SourceType + ",returnResult:"+ responsejson, "");
                return responsejson;

            }
            catch (Exception ex)
            {   
                md.msg = "ex:"+ex.Message;
                md.isok = Returnkey.fail;
                // On an exception, the request body built so far is returned as result, so the
                // caller can see what was sent to the gateway.
                md.result = postData;
                Tools.WriteLog("ex:【"+ex.Message+"】"+ postData, "【汇付支付发起调用异常[" + userid + "][" + TicketCode + "][" + trade_type + "]】");
                return Tools.ModelToJson(md);
            }
        }
       
        /// <summary>
        /// 获取微信支付相关数据-销售模式下
        /// </summary>
        /// <param name="md"></param>
        /// <param name="TicketCode"></param>
        /// <param name="trade_type"></param>
        private void GetWxPayInfo_xs(ReturnModel md,string userid, string openid, string TicketCode, string trade_type,out string postData,string Json="",string SourceType="商家")
        {
            postData = "";
            Hashtable ht = new Hashtable();
            ht["CustomerCode"] = _CustomerCode;
            ht["TicketCode"] = TicketCode;
            string[] cols = new string[] { "TicketCode", "ClientNo", "ClientName", "TotalMoney", "State", "PayState" };
            // ExpirationTime is read from this row here, and ID, AddTime and CustomerCode are read
            // from it in IsCanContinuePay.
            DataTable dt = CDAL.CommonSingleTableList("WareHouseOrderTicket", ht);
            if (dt == null || dt.Rows.Count == 0)
            {
                md.msg = "未找到相关单据信息";
                md.isok = Returnkey.fail;
                return;
            }
            // Payment is allowed only while the order is still unprocessed and not yet paid.
            if (dt.Rows[0]["State"].ToString() == "未处理" && dt.Rows[0]["PayState"].ToString() != "已支付")
            {
                 string tzTotalMoney = dt.Rows[0]["TotalMoney"].ToString();
                object ExpirationTimeObj= dt.Rows[0]["ExpirationTime"];
                string time_expire = "";
                // The gateway expiry is now plus 2 minutes, or plus 30 for a sales QR code, cut
                // back to the order's own ExpirationTime when that comes sooner. At 10:00:00, an
                // order expiring at 10:01:00 sends 10:01:00, while one expiring at 10:30:00 sends
                // the 10:02:00 window. Both use the yyyyMMddHHmmss format.
                int minuteNum = 2;
                if (SourceType== "销售二维码")
                {
                    minuteNum = 30;
                }
                DateTime dtNow = DateTime.Now.AddMinutes(minuteNum);
                if (ExpirationTimeObj != null && ExpirationTimeObj.ToString()!="")
                {
                    if (dtNow> DataHelper.ToDateTime(ExpirationTimeObj))
                    {
                        time_expire = DataHelper.ToDateTime(ExpirationTimeObj).ToString("yyyyMMddHHmmss");
                    }
                }
                if (time_expire == "")
                {
                    time_expire = dtNow.ToString("yyyyMMddHHmmss");
                }
                // IsCanContinuePay overwrites tzTotalMoney with the amount to charge. That amount
                // differs from TotalMoney when balance or coupon deductions apply, and the
                // deductions may already have been saved.
                if (IsCanContinuePay(Json, dt, out tzTotalMoney))
                {
                    GetOnlinePayInfo(md, tzTotalMoney, userid, openid, TicketCode, trade_type, SourceType, out postData, time_expire);
                }
                else
                { 
                    md.msg = "当前单据或余额账户发生了变化，支付失败";
                md.isok = Returnkey.fail;
            }

            }
        else
        {
            md.msg = "当前单据已处理，不能支付";
            md.isok = Returnkey.fail;
        }
         
        }

        /// <summary>
        /// 是否可以继续支付
        /// </summary>
        /// <param name="Json"></param>
        /// <param name="dt"></param>
        /// <param name="PayMoney"></param>
        /// <returns></returns>
        private bool IsCanContinuePay(string Json,DataTable dt,out string PayMoney)
        {                   
            DataRow dr = dt.Rows[0];           
            PayMoney = dr["TotalMoney"].ToString();
            // With no deduction JSON, the full TotalMoney is charged and nothing is written.
            if (Json=="")
            {
                return true;
            }
            else
            {
                OrderPayDyModel md=Tools.JsonToModel2Single<OrderPayDyModel>(Json);
                // The client's order total must equal the stored TotalMoney exactly. After a
                // successful call that total is rewritten to the reduced amount, so repeating the
                // same JSON fails here.
                if (md.OrderMoney != DataHelper.ToDecimal(PayMoney))
                {
                    return false;
                }
                else
                {
                    CustomerBLL CB = new CustomerBLL();
                    decimal totalMoney = DataHelper.ToDecimal(CB.GetClientCapitalTotalMoneyNew(dr["ClientNo"].ToString(), dr["CustomerCode"].ToString()));
                    // The balance deduction may not exceed the client's available capital returned
                    // by GetClientCapitalTotalMoneyNew.
                    if (md.YeDkMoney> totalMoney)
                    {
                        return false;
                    }                  
                    decimal ZkjMoney = 0;
                    string ZkjDkIDList = md.ZkjDkIDList.TrimEnd(',');
                    if (ZkjDkIDList != "")
                    {
                        // A trailing comma is trimmed first. Every coupon id must then parse as a
                        // long before the list goes into the coupon query and into the update
                        // statement built below.
                        foreach (string id in ZkjDkIDList.Split(','))
                        {
                            long idValue;
                            if (!long.TryParse(id, out idValue))
                            {
                                return false;
                            }
                        }
                        DataTable dtZkj = DAL.GetGetCouponReceiveUse(ZkjDkIDList);
                        // The number of coupon rows found must equal the number of ids given, so
                        // an id with no matching row rejects the payment.
                        if (dtZkj.Rows.Count!= ZkjDkIDList.Split(',').Length)
                        {
                            return false;
                        }
                        foreach (DataRow drZkj in dtZkj.Rows)
                        {
                            ZkjMoney += DataHelper.ToDecimal(drZkj["CouponNumerica"]);
                        }
                    }
                    // The claimed coupon deduction may not exceed the summed face values of those
                    // coupons.
                    if (md.ZkjDkMoney > ZkjMoney)
                    {
                        return false;
                    }                   
                    // The parts must add up exactly. An order of 120 with a balance deduction of
                    // 20 and coupons of 10 requires a PayMoney of 90, which is then sent as
                    // "90.00". A zero PayMoney is refused, so a fully deducted order cannot go
                    // through this path.
                    if (md.PayMoney == 0 || md.OrderMoney - md.YeDkMoney - md.ZkjDkMoney != md.PayMoney)
                    {
                        return false;
                    }
                    Hashtable ht = new Hashtable();
                    PayMoney = md.PayMoney.ToString("F2");                                       
                    List<string> sqllist = new List<string>();
                    // Up to three statements are submitted together through CommonTranBathSql.
                    // They add a capital expense row for the balance part, mark the coupons used
                    // with the order's AddTime as use time, and rewrite the order's TotalMoney,
                    // BalanceOffsetMoney and DeductionVolumeMoney. If the batch fails, false is
                    // returned and no payment is requested.
                    if (md.YeDkMoney>0)
                    {
                        Hashtable htAdd = new Hashtable();
                        htAdd["CustomerCode"]=dr["CustomerCode"].ToString();
                        htAdd["ClientNo"] = dr["ClientNo"].ToString();
                        htAdd["ClientName"] = dr["ClientName"].ToString();
                        htAdd["InoutType"] = "支出";
                        htAdd["Accounttype"] = "订单抵扣";
                        htAdd["Money"] = md.YeDkMoney;
                        htAdd["Recdate"] = DateTime.Now;
                        htAdd["Financialperson"] = dr["ClientName"].ToString();
                        htAdd["PayTickeCode"] = dr["TicketCode"].ToString();
                        htAdd["Isenable"] = "是";
                        sqllist.Add(CDAL.CommonInsert_ReturnSql("ClientCapitalDetail",htAdd));
                    }
                    if (ZkjDkIDList.Length>0)
                    {
                        sqllist.Add("update CouponReceiveUseInf set CouponState='已使用',UseTime='" + dr["AddTime"].ToString() + "',UseTicketCode='" + dr["TicketCode"].ToString() + "'  where ID in (" + ZkjDkIDList + ")");
                    }
                    sqllist.Add($"update WareHouseOrderTicket set TotalMoney={md.PayMoney},BalanceOffsetMoney={md.YeDkMoney},DeductionVolumeMoney={md.ZkjDkMoney} where ID={dr["ID"]}");
                    if (CDAL.CommonTranBathSql(sqllist)==true)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// 获取微信支付信息-配送模式下
        /// </summary>
        /// <param name="md"></param>
        /// <param name="TicketCode"></param>
        /// <param name="trade_type"></param>
        private void GetWxPayInfo_ps(ReturnModel md, string userid, string openid, string TicketCode, string trade_type, out string postData,string SourceType="商家")
        {
            postData = "";
            Hashtable ht = new Hashtable();
            ht["CustomerCode"] = _CustomerCode;
            ht["TicketCode"] = TicketCode;
            int isExist = CDAL.CommonIsExist("WarehouseOutTicket", ht);
            CustomerBLL CB = new CustomerBLL();
            // The amount is the outstanding balance string from GetBalanceMoney_pS. A missing
            // ticket or a balance of exactly "0" ends with not-found, and no expiry time is sent
            // for PS payments.
            string totalMoneyps = CB.GetBalanceMoney_pS(_CustomerCode, TicketCode);
            if (isExist == 0 || totalMoneyps == "0")
            {
                md.msg = "未找到相关单据信息";
                md.isok = Returnkey.fail;
                return;
            }
            GetOnlinePayInfo(md, totalMoneyps, userid, openid, TicketCode, trade_type, SourceType,out postData);         


        }

        /// <summary>
        /// 获取线上支付相关参数
        /// </summary>
        /// <param name="md"></param>
        /// <param name="TotalMoney"></param>
        /// <param name="userid"></param>
        /// <param name="openid"></param>
        /// <param name="TicketCode"></param>
        /// <param name="trade_type"></param>
        /// <param name="SourceType"></param>
        /// <param name="time_expire"></param>
        private void GetOnlinePayInfo(ReturnModel md, string TotalMoney, string userid, string openid, string TicketCode, string trade_type,string SourceType, out string postData, string time_expire = "")
        {
            string req_amt = TotalMoney;
            Dictionary<string, object> Params = new Dictionary<string, object>();
            // One new serial number serves as both the request id and the merchant order id.
            // QueryOrder later needs it together with today's yyyyMMdd req_date.
            string lsh = BLL.WeChat.CreateUniqueCodeHelp.GetPayUniqueCode();
            Params.Add("req_seq_id", lsh);
            Params.Add("req_date", DateTime.Now.ToString("yyyyMMdd"));
            Params.Add("mer_ord_id", lsh);
            Params.Add("huifu_id", Get_WxSetting(settingColumn.PayHfMchID.ToString()));
            Params.Add("trade_type", trade_type);
            // The amount string is passed on unchanged, for example "90.00" from IsCanContinuePay.
            Params.Add("trans_amt", req_amt);
            Params.Add("goods_desc", TicketCode);
            if (time_expire != "")
            {
                Params.Add("time_expire", time_expire);
            }
            Dictionary<string, object> riskMngInfo = new Dictionary<string, object>();
            riskMngInfo.Add("ipAddr", "203.0.113.10");

            Dictionary<string, object> risk_check_info = new Dictionary<string, object>();
            risk_check_info.Add("subTradeType", "4300");
            riskMngInfo.Add("riskMngInfo", risk_check_info);
            // risk_check_info is sent as a JSON string holding the nested riskMngInfo object,
            // while wx_data below stays a nested object.
            Params.Add("risk_check_info", JsonConvert.SerializeObject(riskMngInfo, Formatting.None));
            Params.Add("notify_url", "virgo://https://webservice.example/OpenWebservice.asmx/ZsAndHfPayNotifty");
            Dictionary<string, object> dicPrivate = new Dictionary<string, object>();
            dicPrivate["TicketCode"] = TicketCode;
            dicPrivate["lsh"] = lsh;
            dicPrivate["CustomerCode"] = _CustomerCode;
            // mer_priv packs ticket, serial and company as key|value pairs separated by commas,
            // for example "TicketCode|XS01,lsh|L1,CustomerCode|C1".
            string mer_priv = $"TicketCode|{TicketCode},lsh|{lsh},CustomerCode|{_CustomerCode}";
            Params.Add("mer_priv", mer_priv);
            Dictionary<string, object> dicwx_data = new Dictionary<string, object>();
            dicwx_data["sub_openid"] = openid;
            Params.Add("wx_data", dicwx_data);
            // The merchant configuration for this company is loaded before postRequest, which is
            // called with the same company name.
            InitMerConfig(_CustomerCode);
            Dictionary<string, object> payResult = null;
            // The body is serialised before the call so GetWxPayInfo can return it if postRequest
            // throws.
            postData = JsonConvert.SerializeObject(Params, Formatting.None);
            payResult = BasePaySdk.BasePayClient.postRequest("top.trans.pullPayInfo", Params, _CustomerCode);
            string resultstr = JsonConvert.SerializeObject(payResult, Formatting.None);
            Tools.WriteLog(resultstr, "【汇付支付发起调用返回结果[" + userid + "][" + TicketCode + "][" + trade_type + "]】");
            object sub_resp_code = null;
            payResult.TryGetValue("sub_resp_code", out sub_resp_code);
            // sub_resp_code 00000000 with trans_stat S, or 00000100 (processing), binds the serial
            // to the ticket and succeeds. 00000000 with any other state fails with that state, and
            // any other code fails with sub_resp_desc. The string casts throw if these fields come
            // back as another type.
            if (string.Equals("00000000", (string)sub_resp_code))
            {
                object trans_stat = null;
                payResult.TryGetValue("trans_stat", out trans_stat);
                if (string.Equals("S", (string)trans_stat)) //成功
                {
                    // A binding failure turns the whole call into fail even though the gateway has
                    // already accepted the request.
                    if (BindPaylsh(lsh, TicketCode, trade_type, req_amt, userid,SourceType) == 0)
                    {
                        md.isok = Returnkey.fail;
                        md.msg = "绑定支付流水号失败";
                    }
                    else
                    {
                        // For a sales QR code, PayQrcodeTools.GetQrCodeInfo fills md from the
                        // returned qr_code, serial and expiry instead of returning the raw reply.
                        if (SourceType== "销售二维码")
                        {
                            object qr_code = null;
                            payResult.TryGetValue("qr_code", out qr_code);
                            string qr_codestr = DataHelper.ToStringNew(qr_code);
                           BLL.OnlinePay.PayQrcodeTools.GetQrCodeInfo(qr_codestr, _CustomerCode, TicketCode, lsh, time_expire, md);
                        }
                        else
                        {
                            md.isok = Returnkey.ok;
                            md.result = resultstr;

                        }
                    }
                }
                else
                {
                    md.isok = Returnkey.fail;
                    md.msg = "交易状态为[" + trans_stat.ToString() + "]";
                    md.result = resultstr;
                }
            }
            else if (string.Equals("00000100", (string)sub_resp_code)) //交易处理中
            {
                if (BindPaylsh(lsh, TicketCode, trade_type, req_amt, userid, SourceType) == 0)
                {
                    md.isok = Returnkey.fail;
                    md.msg = "绑定支付流水号失败";
                }
                else
                {
                    if (SourceType == "销售二维码")
                    {
                        object qr_code = null;
                        payResult.TryGetValue("qr_code", out qr_code);
                        string qr_codestr = DataHelper.ToStringNew(qr_code);
                        BLL.OnlinePay.PayQrcodeTools.GetQrCodeInfo(qr_codestr, _CustomerCode, TicketCode, lsh, time_expire, md);
                    }
                    else
                    {
                        md.isok = Returnkey.ok;
                        md.msg = "交易处理中";
                        md.result = resultstr;
                    }
                }

            }
            else
            {
                object sub_resp_desc = null;
                payResult.TryGetValue("sub_resp_desc", out sub_resp_desc);
                md.isok = Returnkey.fail;
                md.msg = sub_resp_desc.ToString();
                md.result = resultstr;

            }
        }

        private int BindPaylsh(string lsh, string TicketCode, string trade_type, string Money,string UserID, string SourceType)
        {
            string payWay = BLL.OnlinePay.PayEqTypeNote.HF_GetPayEqTypeCn(trade_type);
            Hashtable htSet = new Hashtable();
            htSet["PayTransaction_id"] = lsh;
            htSet["PayType"] = payWay;
            Hashtable htWhere = new Hashtable();
            htWhere["TicketCode"] = TicketCode;
            int count = 0;
            // The pay record is inserted first and the ticket is updated second; the ticket update
            // matches TicketCode only. The return is the updated row count, or 0 when the insert
            // failed or the type is neither XS nor PS.
            if (InsertCompanyOnlinePayRecord("汇付平台","", "", _CustomerCode, "", trade_type, Money,TicketCode, lsh, UserID,SourceType)== true)
            {
                if (GetTicketTypeByTicketCode(TicketCode) == "XS")
                {
                    count = CDAL.CommonUpdate("WareHouseOrderTicket", htSet, htWhere);
                }
                else if (GetTicketTypeByTicketCode(TicketCode) == "PS")
                {
                    count = CDAL.CommonUpdate("WarehouseOutTicket", htSet, htWhere);
                }
            }
            return count;
        }
        /// <summary>
        /// 查询订单相关信息
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="org_req_date"></param>
        /// <param name="org_req_seq_id"></param>
        /// <param name="TicketCode"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public string QueryOrder(string username, string password, string userid,string org_req_date, string org_req_seq_id, string TicketCode, string type = "主动")
        {
            string postData = "";
            // The entry is logged before authentication, so rejected calls appear in the log too;
            // type only labels the log line.
            Tools.WriteLog("org_req_date【"+org_req_date+ "】org_req_seq_id【" + org_req_seq_id + "】TicketCode【" + TicketCode + "】" , "【汇付支付订单查询入口】【" + type +"】");
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }
                Hashtable ht = new Hashtable();
                ht["TicketCode"] = TicketCode;
                ht["PayTransaction_id"] = org_req_seq_id;
               // The serial must have been recorded by BindPaylsh. Its stored payer and source
               // type, not the caller's userid, drive the later updates.
               var recordvalue= SelectCompanyOnlinePayRecord(org_req_seq_id);
                string UserID= recordvalue.Item1;
                string SourceType= recordvalue.Item2;
                bool isExits = recordvalue.Item3;
                if (!isExits)
                {
                    md.isok = Returnkey.fail;
                    md.msg = "当前支付流水号在系统中不存在";
                    return Tools.ModelToJson(md);
                }
                Dictionary<string, object> Params = new Dictionary<string, object>();
                // The query reuses the original serial and req_date from GetOnlinePayInfo, with
                // the company's merchant id from settings.
                Params.Add("req_seq_id", org_req_seq_id);
                Params.Add("sys_id", "SYS_ID_PLACEHOLDER");
                Params.Add("req_date", org_req_date);
                Params.Add("huifu_id", Get_WxSetting(settingColumn.PayHfMchID.ToString()));
                InitMerConfig(_CustomerCode);
                Dictionary<string, object> payResult = null;
                postData = JsonConvert.SerializeObject(Params, Formatting.None);
                payResult = BasePaySdk.BasePayClient.postRequest("topqur.transQuery", Params, _CustomerCode);
                string result = JsonConvert.SerializeObject(payResult, Formatting.None);
                // msg always holds the gateway's raw reply; isok is set only by the branches
                // below.
                md.msg = result;
                object resp_code = null;
                payResult.TryGetValue("sub_resp_code", out resp_code);

                if (string.Equals("00000000", (string)resp_code))
                {
                    object trans_amt = null;
                    payResult.TryGetValue("trans_amt", out trans_amt);

                    object end_time = null;
                    payResult.TryGetValue("end_time", out end_time);

                    object out_trans_id = null;
                    payResult.TryGetValue("out_trans_id", out out_trans_id);

                    object bank_code = null;
                    payResult.TryGetValue("bank_code", out bank_code);
                    // A reply without end_time, or with bank_code NOTPAY, counts as unpaid: isok
                    // stays unset and result says the order is unpaid. A reply with end_time but
                    // no bank_code throws into the catch.
                    if (end_time == null || bank_code.ToString() == "NOTPAY")
                    {
                        md.result = "单据未支付";
                        Tools.WriteLog(md.msg, "【汇付支付订单查询未支付】");
                        return Tools.ModelToJson(md);
                    }

                    string result2 = JsonConvert.SerializeObject(payResult, Formatting.None);
                   // UpdateDataBase returns the ok or fail key, which becomes isok directly.
                   md.isok = UpdateDataBase(TicketCode, _CustomerCode, trans_amt.ToString(), end_time.ToString(), out_trans_id.ToString(), org_req_seq_id, result2, UserID, SourceType);
                   
                  
                }
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                // The catch keeps the raw reply already in msg, appends the exception text, and
                // returns the request body as result.
                md.msg = md.msg + "【ex:】"+ex.Message;
                md.isok = Returnkey.fail;
                md.result = postData;
                Tools.WriteLog(md.msg +"【postData：】"+ postData, "【汇付支付订单查询异常】");
                return Tools.ModelToJson(md);
            }
        }



        /// <summary>
        /// 订单查询完之后，更新数据库
        /// </summary>
        /// <param name="TicketCode"></param>
        /// <param name="CustomerCode"></param>
        /// <param name="trans_amt"></param>
        /// <param name="end_time"></param>
        /// <param name="out_trans_id"></param>
        /// <param name="org_req_seq_id"></param>
        /// <returns></returns>
        public string UpdateDataBase(string TicketCode, string CustomerCode, string trans_amt, string end_time, string out_trans_id, string org_req_seq_id, string result,string PayUserID, string PayUserType)
        {
            //更新是否使用
            UpdateCompanyOnlinePayRecord(org_req_seq_id);
            // The pay record is marked used before anything else, even for an unknown ticket type,
            // and yhj_pushMsg depends on that state. Both branches receive _CustomerCode, not the
            // CustomerCode argument, so the field must be set when this public method is called
            // from elsewhere.
            if (GetTicketTypeByTicketCode(TicketCode)== "XS")
            {
                return UpdateDataBase_xs(TicketCode, _CustomerCode, trans_amt.ToString(), end_time.ToString(), out_trans_id.ToString(), org_req_seq_id, result, PayUserID, PayUserType);
            }
            else if (GetTicketTypeByTicketCode(TicketCode) == "PS")
            {
                return UpdateDataBase_ps(TicketCode, _CustomerCode, trans_amt.ToString(), end_time.ToString(), out_trans_id.ToString(), org_req_seq_id, result, PayUserID);
            }
            else
            {
                return Returnkey.fail;
            }
           
        }
        private string UpdateDataBase_xs(string TicketCode, string CustomerCode, string trans_amt, string end_time, string out_trans_id, string org_req_seq_id, string result,string PayUserID, string PayUserType)
        {
            // An order already marked paid returns ok without touching fees, so a repeated query
            // does not apply the payment twice.
            if (XSDAL.Get_WareHouseOrderTicket_PayState(TicketCode) == true)
            {
                return Returnkey.ok;
            }
            
                // The pay update must affect at least one row for the fee and coupon steps to run.
                // If those later steps throw, the order is already paid, and the next query
                // returns ok at the check above.
                if (XSDAL.Post_WareHouseOrderTicket_PayUpdate(org_req_seq_id, DataHelper.ToDecimal(trans_amt), end_time.ToString(), TicketCode, out_trans_id.ToString())>0)
                {
                    Hashtable ht = new Hashtable();
                    ht["CustomerCode"] = CustomerCode;
                    ht["OrderTicket"] = TicketCode;
                    // Fee rows are created only when no fee detail exists yet for this order.
                    int count = CDAL.CommonIsExist("DeliverTicketCodeDetailFee", ht);
                    if (count == 0)
                    {
                        XSDAL.Post_DeliverTicketCodeDetailFee_Insert(TicketCode, PayUserID);

                        string[] cols = new string[] { "BalanceMoney", "ID" };
            DataTable dt = CDAL.CommonSingleTableList("DeliverTicketCodeTotalFee", ht, cols);
            if (dt.Rows.Count == 0)
            {
                            XSDAL.Post_DeliverTicketCodeTotalFee_Insert(TicketCode, PayUserID);
                        }
                        else
                        {
                            // An existing total-fee row gets TotalTrueMoney set to this payment,
                            // not added to it, and its BalanceMoney reduced by it: 300 outstanding
                            // and 90 paid leave 210.
                            Hashtable ht2 = new Hashtable();
                            ht2["TotalTrueMoney"] = DataHelper.ToDecimal(trans_amt);
                            ht2["BalanceMoney"] = DataHelper.ToDecimal(dt.Rows[0]["BalanceMoney"]) - DataHelper.ToDecimal(trans_amt);
                            ht2["Jstate"] = "线上支付";
                            ht2["Auditor2Note"] = "已有总单再支付修改总单";
                            CDAL.CommonUpdate("DeliverTicketCodeTotalFee", ht2, ht);
                        }
                    }

                    // Coupons are issued only when the payer's source type is merchant.
                    if (PayUserType== "商家")
                    {
                        SendMsgWx_AfterOrderOnlinePay(CustomerCode, TicketCode);
                    }
                    Tools.WriteLog(result, "【OK汇付支付订单查询后数据相关处理】");
                    // Once payment is recorded, RedisBLL.RemoveVaule is called with the company
                    // and ticket.
                    RedisBLL.RemoveVaule(CustomerCode, TicketCode);
                    return Returnkey.ok;
                }
                else
                {
                    Tools.WriteLog(result, "【FAIL汇付支付订单查询后数据相关处理】");
                    return Returnkey.fail;
                }
            
        }

        private string UpdateDataBase_ps(string TicketCode, string CustomerCode, string trans_amt, string end_time, string out_trans_id, string org_req_seq_id, string result, string payUserID)
        {
            Hashtable htSel = new Hashtable();
            htSel["TicketCode"] = TicketCode;
            htSel["CustomerCode"] = CustomerCode;
            string[] cols = new string[] { "CustomerCode", "CustomerName", "ClientNo", "ClientName", "ClientArea", "Address", "TicketCode", "PayState" };
            // Already-paid tickets return ok at once; a missing ticket fails.
            DataTable dt = CDAL.CommonSingleTableList("WarehouseOutTicket", htSel, cols);
            if (dt == null || dt.Rows.Count == 0)
            {
                return Returnkey.fail;
            }
            if (DataHelper.ToStringNew(dt.Rows[0]["PayState"]) == "已支付")
            {
                return Returnkey.ok;
            }
            if (XSDAL.Post_WarehouseOutTicket_PayUpdate(org_req_seq_id, DataHelper.ToDecimal(trans_amt), end_time.ToString(), TicketCode, out_trans_id.ToString())>0)
                {
                CustomerBLL CB = new CustomerBLL();
                    // The balance is read after the pay update. Only when it is not exactly "0"
                    // are the total fee adjusted and a confirmed fee detail inserted, with the
                    // payer's real name as financial person and the payer as first auditor.
                    string totalMoneyps = CB.GetBalanceMoney_pS(CustomerCode, TicketCode);
                    if (totalMoneyps!="0")
                    {
                        XSDAL.Post_DeliverTicketCodeTotalFee_Update_ByPs(TicketCode, DataHelper.ToDecimal(trans_amt));
                        DataRow dr = dt.Rows[0];
                        Hashtable htAdd = new Hashtable();
                        htAdd["CustomerCode"] = dr["CustomerCode"];
                        htAdd["CustomerName"] = dr["CustomerName"];
                        htAdd["ClientNo"] = dr["ClientNo"];
                        htAdd["ClientName"] = dr["ClientName"];
                        htAdd["ClientArea"] = dr["ClientArea"];
                        htAdd["Address"] = dr["Address"];
                        htAdd["TicketCode"] = dr["TicketCode"];
                        htAdd["TrueMoney"] = trans_amt;
                        htAdd["Recdate"] = DateTime.Now;
                        htAdd["Financialperson"] = XSDAL.Get_SysUser_TrueName(payUserID);
                        htAdd["Accounttype"] = "汇付平台";
                        htAdd["IsEnable"] = "是";
                        htAdd["Auditor1"] = payUserID;
                        htAdd["Auditor1Time"] = DateTime.Now;
                        htAdd["Auditor1Result"] = "已确认";
                        // A failed detail insert returns fail although the ticket is already
                        // marked paid, so a later query stops at the paid check.
                        if (CDAL.CommonInsert("DeliverTicketCodeDetailFee", htAdd)<=0)
                        {
                            Tools.WriteLog(result, "【FAIL汇付支付订单查询后数据相关处理】【费用详单插入失败】");
                            return Returnkey.fail;
                        }
                    }
                    Tools.WriteLog(result, "【OK汇付支付订单查询后数据相关处理】");
                    return Returnkey.ok;
            }
            else
            {
                Tools.WriteLog(result, "【FAIL汇付支付订单查询后数据相关处理】【费用总单修改失败】");
                return Returnkey.fail;
                }

        }

        #endregion

        #region 相关微信调用
        /// <summary>
        /// Loads the merchant configuration stored under name. When that throws, a configuration
        /// with fixed product, system and key values is registered under the same name, which
        /// GetOnlinePayInfo and QueryOrder pass to postRequest. A null name makes the fallback
        /// dictionary assignment throw.
        /// </summary>
        public void InitMerConfig(string name = null)
        {
            try
            {
                BasePaySdk.BasePay.fetchConfig(name);
            }
            catch (Exception ex)
            {
                BasePaySdk.MerConfig merConfig = new BasePaySdk.MerConfig();
                merConfig.ProductId = "HSK";
                merConfig.SysId = "SYS_ID_PLACEHOLDER";
                merConfig.RsaPrivateKey = "RSA_PRIVATE_KEY_PLACEHOLDER";
                merConfig.RsaPublicKey = "RSA_PUBLIC_KEY_PLACEHOLDER";
                Dictionary<string, BasePaySdk.MerConfig> merConfigMap = new Dictionary<string, BasePaySdk.MerConfig>();
                merConfigMap[name] = merConfig;
                BasePaySdk.BasePay.initWithMerConfigs(merConfigMap);
            }
        }     
      

        #endregion


        /// <summary>
        /// 下载微信图片到
        /// </summary>
        /// <param name="serverid">微信上的服务器id</param>
        /// <param name="filePath">文件夹</param>
        /// <param name="fileName">文件名</param>
        /// <returns></returns>
        public string WxDownPic_sjln(string serverid, string filePath, string fileName)
        {
            // The text "undefined" is treated as no media id.
            if (serverid=="undefined")
            {
                return "";
            }
            // The media is fetched with the official-account token, so a token failure leaves an
            // empty access_token in this URL.
            string url = $"{WxApiBaseUrl}/cgi-bin/media/get?access_token={GetWxAccessToken()}&media_id={serverid}";
            string pictureName = "";
            #region
            // Files go under UploadFile/<company>/<filePath> below the application root. The
            // containment check rejects a filePath such as "../other" that would leave the company
            // folder.
            string dirPath = "/UploadFile/" + _CustomerCode + "/" + filePath;
            string fileDir = AppDomain.CurrentDomain.BaseDirectory + dirPath;
            string uploadRoot = AppDomain.CurrentDomain.BaseDirectory + "/UploadFile/" + _CustomerCode;
            Tools.WriteLog(fileDir, "文件存储文件夹路径[" + filePath + "][" + fileName + "]");
            try
            {
                if (IsPathInDirectory(fileDir, uploadRoot))
                {
                    HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                    request.Method = "GET";
                    using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            if (!Directory.Exists(fileDir))
                            {
                                Directory.CreateDirectory(fileDir);
                            }
                            string imageLocalUrl = response.ResponseUri.ToString();
                            // The saved name is the caller's fileName used as a prefix, plus the
                            // text between the first pair of double quotes in Content-disposition:
                            // prefix u1_ with filename="a.jpg" gives u1_a.jpg. A missing header
                            // throws, and the result is "".
                            fileName = fileName + response.Headers["Content-disposition"].Split('"')[1];
                            pictureName = Path.Combine(fileDir, fileName);
                            // The combined name is checked again because it contains text supplied
                            // by the server.
                            if (IsPathInDirectory(pictureName, fileDir))
                            {
                                Tools.WriteLog(fileDir, "文件存储全路径[" + filePath + "][" + fileName + "]");
                                WebClient client = new WebClient();
                                // WebClient downloads the file again from the response URI; the
                                // first response only supplied the name.
                                client.DownloadFile(imageLocalUrl, pictureName);
                            }
                            else
                            {
                                fileName = "";
                            }
                        }
                        else
                        {
                            fileName = "";
                        }
                    }
                }
                else
                {
                    fileName = "";
                }
            }
            catch (Exception ex)
            {
                fileName = "";

            }
            #endregion
            if (fileName == "")
            {
                return "";
            }
            else
            {
                // The public address uses http and the current request's host, so this needs an
                // ASP.NET request context.
                fileName = "http://" + HttpContext.Current.Request.Url.Host + dirPath + "/" + fileName;
                Tools.WriteLog(fileDir, "文件返回全路径[" + filePath + "][" + fileName + "]");
                return fileName;
            }
        }
        /// <summary>
        /// 微信下载保存到本地
        /// </summary>
        public string DownWxPicToLocal(string username, string password, string userid, string serverid, string filePath, string fileName)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }
                // An empty string from WxDownPic_sjln, whatever the cause, is reported as an
                // upload failure.
                string result = WxDownPic_sjln(serverid, filePath, fileName);
                if (result == "")
                {
                    md.isok = Returnkey.fail;
                    md.msg = "上传失败";
                }
                else
                {
                    md.isok = Returnkey.ok;
                    md.result = result;
                }
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = "ex:" + ex.Message;
                md.isok = Returnkey.fail;
                Tools.WriteLog(ex.Message, "图片上传【ex】[" + filePath + "][" + fileName + "]");
                return Tools.ModelToJson(md);
            }
        }


        /// <summary>
        /// 获取微信小程序模板Id
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public string GetXcxModuleID(string username, string password, string Type)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }               
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = this._CustomerCode;
                ht["MouldName"] = Type;
                // xcxTempid holds comma-separated template ids. "a,b" becomes two rows, returned
                // as [{"TempID":"a"},{"TempID":"b"}], and an empty value gives the no-data
                // failure.
                string value = CDAL.CommonSingleTableSingleColums("CompanyWxMsgPushMouldTable", "xcxTempid", ht);
                DataTable dt = new DataTable();
                dt.Columns.Add("TempID", typeof(String));
                if (value.Length > 0)
                {
                    string[] temps = value.Split(',');
                    foreach (var item in temps)
                    {
                        dt.Rows.Add(item);
                    }
                }
                A_ReturnModelInfoWhenDataTable(dt, md);
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = Returnkey.fail;
                return Tools.ModelToJson(md);
            }
        }
        /// <summary>
        /// 获取小程序个人二维码
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GetQrCodeXcx(string username, string password, string userid, string json)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = this._CustomerCode;
                ht["type"] = "小程序个人二维码";
                ht["Sign"] = userid;
                ht["Json"] = json;
                // A previously generated code is reused when company, type, user and the exact
                // json all match a stored row; only a miss calls WeChat.
                string url = CDAL.CommonSingleTableSingleColums("PictureBaseTable", "url", ht);
                if (url=="")
                {
                    string AccessToken = GetXcxAccess_token(this._CustomerCode);
                    string uploadUrl = WxApiBaseUrl + "/wxa/getwxacode?access_token=" + AccessToken;
                    // json is posted unchanged as the getwxacode body, and the returned bytes are
                    // written to disk as they are.
                    byte[] reObj = this.SendPostHttpRequest_GetByte(uploadUrl, json);
                    string dirPath = "";
                    string fileDir = GetSaveDirectory(this._CustomerCode, "/SinglePersonQrCode", out dirPath);
                    // The file is named after the user, so a new json for the same user replaces
                    // the image on disk while another row is stored.
                    string fileName = userid + ".jpg";
                    string pictureName = Path.Combine(fileDir, fileName);
                    // A userid with path parts that would leave the folder is rejected before any
                    // write.
                    if (!IsPathInDirectory(pictureName, fileDir))
                    {
                        throw new ArgumentException("文件名无效", nameof(userid));
                    }
                    File.WriteAllBytes(pictureName, reObj);
                    url = "http://" + HttpContext.Current.Request.Url.Host  + dirPath + "/" + fileName;
                    Hashtable htInset = new Hashtable();
                    htInset["CustomerCode"] = this._CustomerCode;
                    htInset["type"] = "小程序个人二维码";
                    htInset["Sign"] = userid;
                    htInset["url"] = url;
                    htInset["Json"] = json;
                    htInset["ModiftyUser"] = userid;
                    htInset["ModiftyTime"] = DateTime.Now;
                    CDAL.CommonInsert("PictureBaseTable", htInset);
                }
                md.isok = Returnkey.ok;
                md.result = url;
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = Returnkey.fail;
                return Tools.ModelToJson(md);
            }
        }


        /// <summary>
        /// 获取小程序二维码通用
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="userid"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public string GetQrCodeXcx_Common(string username, string password, string userid, string json,string Type)
        {
            ReturnModel md = new ReturnModel();
            try
            {
                if (!CheckInterfaceUserPassword(username, password))
                {
                    md.msg = "接口账号密码有错";
                    md.isok = Returnkey.fail;
                    return Tools.ModelToJson(md);
                }
                Hashtable ht = new Hashtable();
                ht["CustomerCode"] = this._CustomerCode;
                ht["type"] = Type;
                ht["Sign"] = userid;
                ht["Json"] = json;
                string url = CDAL.CommonSingleTableSingleColums("PictureBaseTable", "url", ht);
                if (url == "")
                {
                    string AccessToken = GetXcxAccess_token(this._CustomerCode);
                    string uploadUrl = WxApiBaseUrl + "/wxa/getwxacode?access_token=" + AccessToken;
                    byte[] reObj = this.SendPostHttpRequest_GetByte(uploadUrl, json);
                    string dirPath = "";
                    // Type serves both as the cache key and as the folder name. GetSaveDirectory
                    // rejects a Type that escapes the company folder.
                    string fileDir = GetSaveDirectory(this._CustomerCode, "/"+ Type, out dirPath);
                    // A timestamp to the second is added to the name, so each cache miss writes a
                    // new file.
                    string fileName = userid + DateTime.Now.ToString("yyyyMMddHHmmss")+".jpg";
                    string pictureName = Path.Combine(fileDir, fileName);
                    if (!IsPathInDirectory(pictureName, fileDir))
                    {
                        throw new ArgumentException("文件名无效", nameof(userid));
                    }
                    File.WriteAllBytes(pictureName, reObj);
                    url = "http://" + HttpContext.Current.Request.Url.Host + dirPath + "/" + fileName;
                    Hashtable htInset = new Hashtable();
                    htInset["CustomerCode"] = this._CustomerCode;
                    htInset["type"] = Type;
                    htInset["Sign"] = userid;
                    htInset["url"] = url;
                    htInset["Json"] = json;
                    htInset["ModiftyUser"] = userid;
                    htInset["ModiftyTime"] = DateTime.Now;
                    CDAL.CommonInsert("PictureBaseTable", htInset);
                }
                md.isok = Returnkey.ok;
                md.result = url;
                return Tools.ModelToJson(md);
            }
            catch (Exception ex)
            {
                md.msg = ex.Message;
                md.isok = Returnkey.fail;
                return Tools.ModelToJson(md);
            }
        }

        private string GetSaveDirectory(string CustomerCode, string LastDirectory,out string dirPath)
        {
            // dirPath is the web-relative path used in returned URLs. The return value is the
            // physical folder, created if missing.
            dirPath = "/UploadFile/" + CustomerCode + LastDirectory;
            string fileDir = AppDomain.CurrentDomain.BaseDirectory + dirPath;
            if (!IsPathInDirectory(fileDir, AppDomain.CurrentDomain.BaseDirectory + "/UploadFile/" + CustomerCode))
            {
                throw new ArgumentException("目录无效", nameof(LastDirectory));
            }
            if (!Directory.Exists(fileDir))
            {
                Directory.CreateDirectory(fileDir);
            }
            return fileDir;
        }

        private static bool IsPathInDirectory(string path, string directory)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // Both paths are normalised by GetFullPath, trailing separators are trimmed and one is
            // appended, then they are compared as a case-insensitive prefix. The appended
            // separator stops /UploadFile/C1 from matching /UploadFile/C10, and a path equal to
            // the directory counts as inside.
            string root = Path.GetFullPath(directory).TrimEnd(separators) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

    }

}
