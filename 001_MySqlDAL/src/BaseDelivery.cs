/*
 * Serializable delivery record whose values, the send time and delivery date included, are all
 * kept as strings in private fields behind plain get/set properties. Every new instance takes its
 * ID from BaseInfo.GetNewID() in the constructor. A caller that fills an instance from an existing
 * row overwrites that ID through the setter.
 */
using System;
using MySqlDAL.CommonModel;

namespace MySqlDAL
{
    /// <summary>
    /// 实体类BaseDelivery 。(属性说明自动提取数据库字段的描述信息)
    /// </summary>
    [Serializable]
    public partial class BaseDelivery
    {
        /// <summary>
        /// Runs on every construction, including instances made only to be filled from a query, so
        /// GetNewID is called even when its value is later replaced.
        /// </summary>
        public BaseDelivery()
        {
            ID = BaseInfo.GetNewID();
        }
        #region Model
        /// <summary>
        /// [Serializable] serializes these private fields by name, so renaming one changes the
        /// serialized form of objects already stored or sent.
        /// </summary>
        private string _id;
        private string _deliveryno;
        private string _line;
        private string _delivername;
        private string _cid;
        private string _cname;
        /// <summary>
        /// No parsing or checks: the time and date strings keep whatever format the caller
        /// supplies.
        /// </summary>
        private string _sendtime;
        private string _deliverydate;
        private string _state;
        private string _note;
        private string _yesterdayorderno;
        public string ID
        {
            set { _id = value;  }
            get { return _id; }
        }
        public string DeliveryNo
        {
            set { _deliveryno = value;  }
            get { return _deliveryno; }
        }
        public string Line
        {
            set { _line = value;  }
            get { return _line; }
        }
        public string DeliverName
        {
            set { _delivername = value;  }
            get { return _delivername; }
        }
        public string CID
        {
            set { _cid = value;  }
            get { return _cid; }
        }
        public string CName
        {
            set { _cname = value;  }
            get { return _cname; }
        }
        public string SendTime
        {
            set { _sendtime = value;  }
            get { return _sendtime; }
        }
        public string DeliveryDate
        {
            set { _deliverydate = value;  }
            get { return _deliverydate; }
        }
        public string State
        {
            set { _state = value;  }
            get { return _state; }
        }
        public string Note
        {
            set { _note = value;  }
            get { return _note; }
        }
        public string YesterDayOrderNo
        {
            set { _yesterdayorderno = value;  }
            get { return _yesterdayorderno; }
        }
        #endregion Model

    }
}
