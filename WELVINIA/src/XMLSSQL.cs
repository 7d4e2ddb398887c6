/*
 * Builds SQL statement text from table names, column and value maps, and paging arguments; callers
 * run the strings themselves. The insert, update, keyed delete and keyed single-row builders pass
 * every value through the given XMLSVerify. Test may rewrite the value through its ref argument.
 * GetDbValue then produces the literal that is written into the statement. If any value fails
 * Test, the builder returns null instead of a partial statement. The count, page and free-form
 * select builders take condition and order text exactly as passed.
 */
using System;
using System.Collections;
using System.Text;
using System.Data.OleDb;

namespace WELVINIA
{
    public class XMLSSql
    {
        public static string CreateInsert(string table, Hashtable data, XMLSVerify verify)
        {
            StringBuilder sql = new StringBuilder();
            StringBuilder sqlKey = new StringBuilder();
            StringBuilder sqlValues = new StringBuilder();
            sql.Append("insert into " + table + "(");
            // Columns and values are appended in the same pass, so each value stays paired with
            // its column even though Hashtable order is not fixed.
            foreach (DictionaryEntry h in data)
            {
                sqlKey.Append("[" + h.Key + "],");

                string val = Convert.ToString(h.Value);
                if (verify.Test(h.Key.ToString(), ref val))
                {
                    sqlValues.AppendFormat("{0},", verify.GetDbValue(h.Key.ToString(), val));
                }
                else
                {
                    return null;
                }
            }
            // Drops the trailing comma of each list. data needs at least one entry: with none,
            // Length would become -1 and throw ArgumentOutOfRangeException.
            sqlKey.Length = sqlKey.Length - 1;
            sqlValues.Length = sqlValues.Length - 1;
            sql.Append(sqlKey);
            sql.Append(") values(");
            sql.Append(sqlValues);
            sql.Append(");");
            return sql.ToString();
        }

        public static string CreateUpdate(string table, string id, Hashtable data, XMLSVerify verify)
        {
            string val;
            StringBuilder sql = new StringBuilder();
            sql.Append("update " + table + " set ");

            foreach (DictionaryEntry h in data)
            {
                // The id column is left out of the set list and used only in the where clause, so
                // data must carry the key as well as the new values.
                if (h.Key.ToString() != id)
                {
                    val = Convert.ToString(h.Value);
                    if (verify.Test(h.Key.ToString(), ref val))
                    {
                        sql.AppendFormat("[{0}]= {1} ,", h.Key, verify.GetDbValue(h.Key.ToString(), val));
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            sql.Length = sql.Length - 1;
            // A missing id entry reads as null, and Convert.ToString turns it into an empty string
            // before Test sees it.
            val = Convert.ToString(data[id]);
            if (verify.Test(id, ref val))
            {
                sql.AppendFormat(" where [{0}]={1};", id, verify.GetDbValue(id, val));
            }
            else
            {
                return null;
            }
            return sql.ToString();
        }

        public static string CreateDelete(string table, string id, ArrayList array, XMLSVerify verify)
        {
            string val;
            StringBuilder sql = new StringBuilder();
            sql.Append("delete from [" + table + "] where [" + id + "] in (");
            for (int i = 0; i < array.Count; i++)
            {
                val = Convert.ToString(array[i]);
                // Each key is checked with the Test overload that takes no column name, but it is
                // formatted by GetDbValue for the id column.
                if (verify.Test(ref val))
                {
                    sql.AppendFormat("{0},", verify.GetDbValue(id, val));
                }
                else
                {
                    return null;
                }
            }
            sql.Length = sql.Length - 1;
            sql.Append(");");
            return sql.ToString();
        }

        public static string CreateDelete(string table, string id, string value, XMLSVerify verify)
        {
            if (verify.Test(id, ref value))
            {
                return string.Format("delete from [" + table + "] where [{0}]={1};", id, verify.GetDbValue(id, value));
            }
            else
            {
                return null;
            }
        }

        public static string CreateCount(string table, string where)
        {
            // A null or empty where clause counts the whole table.
            if (!string.IsNullOrEmpty(where))
            {
                return "select count(*) from [" + table + "] where " + where;
            }
            return "select count(*) from [" + table + "]";
        }

        /// <summary>
        /// Uses three nested selects. The inner one takes the first startIndex*pageSize rows in the
        /// requested order. The middle one keeps the last SelectNumber of those by reading them in
        /// reverse. The outer one restores the requested order. startIndex counts pages from 1.
        /// </summary>
        public static string CreatePage(string table, string columns, string condition, string order,
            int totalNumber, int pageSize, int startIndex)
        {
            // Example: with totalNumber 23 and pageSize 10, pageCount is 22/10+1 = 3. Page 3 gives
            // SelectNumber 23%10 = 3 and bgPosition 30, so the middle select keeps the last 3 of
            // the 23 rows.
            int pageCount = (totalNumber - 1) / pageSize + 1; //不足一页按1页计算
            int SelectNumber = pageSize; //每页选取记录数
            if (pageCount == startIndex && totalNumber % pageSize > 0)
                SelectNumber = totalNumber % pageSize; //最后一页自动调整记录数
            int bgPosition = startIndex * pageSize; //反序后的起始记录数
            // The always-true 1<2 gives the where keyword written below an expression.
            if (condition == string.Empty)
                condition = "1<2";
            StringBuilder sql = new StringBuilder();
            //再重排成曾经的顺序
            sql.Append("select * from (");
            //选取top记录
            sql.Append("select top ");
            sql.Append(SelectNumber);
            sql.Append(" * from (");
            //查询一定的顺序选取top记录
            sql.Append("select top ");
            sql.Append(bgPosition);
            sql.Append(" ");
            sql.Append(columns);
            sql.Append(" from ");
            sql.Append(table);
            sql.Append(" where ");
            sql.Append(condition);
            sql.Append(" order by ");
            sql.Append(order);
            //查询子结尾
            sql.Append(") as tab1 order by ");
            //反过来
            foreach (var field in order.Split(',')) //遍历每个字段
            {
                var fieldLow = field.ToLower().Trim();
                if (fieldLow.EndsWith(" desc")) //正序排列
                {
                    sql.Append(fieldLow.Substring(0, fieldLow.Length - 5)); //去掉DESC
                }
                else if (fieldLow.EndsWith(" asc")) //反序排列
                {
                    sql.Append(fieldLow.Substring(0, fieldLow.Length - 4));
                    sql.Append(" desc");
                }
                else //无反序排列
                {
                    sql.Append(fieldLow);
                    sql.Append(" desc");
                }
                sql.Append(",");
            }
            sql.Length = sql.Length - 1;
            //选取top记录子结尾
            sql.Append(") as tab2 order by ");
            sql.Append(order);
            return sql.ToString();
        }

        public static string CreateSelectSingle(string table, string columns, string id, string value, XMLSVerify verify)
        {
            if (verify.Test(id, ref value))
            {
                // The table name is joined into the format string, while id, the verified value
                // and columns fill the placeholders.
                return string.Format("select top 1 {2} from [" + table + "] where [{0}]={1};", id,
                                     verify.GetDbValue(id, value), columns);
            }
            return null;
        }
        public static string CreateSelectSingle(string table, string columns, string condition)
        {
            return "select top 1 " + columns + " from [" + table + "] where " + condition;
        }

        public static string CreateSelect(string table, string columns, string condition, string order)
        {
            // An empty condition or order omits its clause. The table name is written as passed,
            // without brackets.
            string sql = "SELECT " + columns + " FROM " + table;
            if (condition != "")
                sql += " WHERE " + condition;
            if (order != "")
                sql += " ORDER BY " + order;
            return sql;
        }

        //将可能引起攻击的符号进行转义
        public static string ToSqlChar(string value)
        {
            // Null gives an empty string; otherwise each single quote is doubled, as in quoted SQL
            // literals.
            if (value == null)
            {
                return "";
            }
            return value.Replace("'", "''");
        }
    }
}
