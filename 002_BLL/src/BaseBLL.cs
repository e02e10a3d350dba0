/*
 * Base for business-logic classes: each instance creates its own DAL, CommonDAL and GoodDAL and
 * holds the customer code that scopes their queries. The code reaches the DALs through
 * SetCustomerCode or through a successful interface login check, which looks it up from the
 * username. Subclasses also get helpers that fill a ReturnModel from a DataTable and read a
 * client's area from a view.
 */
using System;
using System.Data;
using System.Collections;
using System.Security.Cryptography;
using MySqlDAL;
using BasePaySdk;

namespace BLL
{
    public class BaseBLL
    {
        protected DAL _XSDAL;
        protected CommonDAL _CDAL;

        protected GoodDAL _GoodDAL;

        protected string _CustomerCode = "";

        public BaseBLL()
        {
            _XSDAL = new DAL();

            _CDAL = new CommonDAL();

            _GoodDAL = new GoodDAL();

        }
         
        public void SetCustomerCode(string customerCode)
        {
            _CustomerCode = customerCode;

            // Only _GoodDAL receives the code here; the interface login check below sets it on
            // _XSDAL as well.
            _GoodDAL._CustomerCode = customerCode;
        }


        /// <summary>
        /// Succeeds only for the interface password (setting InterfacePassword) and a username that maps
        /// to a customer code. A failed lookup still overwrites _CustomerCode with the empty result.
        /// </summary>
        protected bool CheckInterfaceUserPassword(string username, string password)
        {
            if (password == Tools.InterfacePassword)
            {
                _CustomerCode = _XSDAL.CustomerCodeReturn(username);

 
                if (_CustomerCode == "")
                    return false;
                else
                {
                    // Both DALs get the looked-up code so later queries through either one are
                    // scoped to this customer.
                    _GoodDAL._CustomerCode = _CustomerCode;

                    _XSDAL._CustomerCode = _CustomerCode;

                    return true;
                }

            }
            else
                return false;
        }

        protected void A_ReturnModelInfoWhenDataTable(DataTable dt, ReturnModel md)
        {

            // A null table and an empty table both give isok "fail" and leave md.result unchanged.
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

        protected String GetClientArea(string AccountNo,string CustomreCode)
        {
            var ht = new Hashtable()
            {
                {"AccountNo",AccountNo },
                {"CustomerCode",CustomreCode }
            };

            var area =_CDAL.CommonSingleTableSingleColums("ClientStoreAccountNoView", "Area", ht);

            // A null lookup result is turned into an empty string, so callers never receive null.
            if (string.IsNullOrEmpty(area))
                return "";
            return area;
        }

    }
}
