using System;
using System.Text.RegularExpressions;

namespace MySqlDAL
{
    public static class MysqlTools
    {
        /// <summary>
        /// SQL 安全判定 是否存在危险字符
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static bool IsSafeSqlString(string str)
        {
            // True means the string holds one of the listed punctuation characters, despite the
            // method's name.
            return Regex.IsMatch(str, @"[-|;|,|\/|\(|\)|\[|\]|\}|\{|%|@|\*|!|\']");
        }


        /// <summary>
        /// 正则不全面
        /// 判断是否存在sql注入
        /// </summary>
        /// <param name="sInput"></param>
        /// <returns></returns>
        private static bool Filter(string sInput)
        {
            if (sInput == null || sInput == "")
                return false;
            string sInput1 = sInput.ToLower();
            // Each alternative is passed through Regex.Escape on its own, so the "|"
            // separators still act as alternatives.
            string pattern = @"*|and|exec|insert|select|delete|update|count|master|truncate|declare|char(|mid(|chr(|'";
            if (Regex.Match(sInput1, string.Join("|", Array.ConvertAll(pattern.Split('|'), Regex.Escape)), RegexOptions.Compiled | RegexOptions.IgnoreCase).Success)
            {
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// 判定是否安全
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public static bool SqlFilter(string word)
        {
            // True means the word is flagged as risky and false means it passed both checks.
            if (IsSafeSqlString(word) || Filter(word))
            {
                 return true;
            }
            return false;
        }
      
    }
}
