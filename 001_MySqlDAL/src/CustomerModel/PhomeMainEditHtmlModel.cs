/*
 * Stores one editable HTML fragment for the phone home page, with an ID, a type, a name and an int
 * sort position.
 */
using System;

namespace MySqlDAL.CustomerModel
{
    public class PhomeMainEditHtmlModel
    {
        public int ID { get; set; }

        public string Type { get; set; }

        public string htmlName { get; set; }

        public string EditHtml { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get; set; }
    }
}
