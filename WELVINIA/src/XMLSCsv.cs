/*
 * Holds a table of strings as a list of rows, addressed from 1, that can be parsed from CSV text
 * and written back to it. Rows may differ in length: ColCount is the longest row, and reading past
 * the end of a shorter row gives an empty string. The indexer setter grows rows and cells on
 * demand, which AddDataTable relies on. Parse and ToString are the text conversions behind Load
 * and Save, and GetDataTable and AddArray move data between this grid and DataTable or ArrayList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace WELVINIA
{
    /// <summary>
    /// CSV 表格：行列从 1 开始，字段含逗号、引号或换行时加双引号(引号写两次)
    /// </summary>
    public class XMLSCsv
    {
        /// <summary>
        /// Each inner list holds one line's fields; inner lists may have different counts.
        /// </summary>
        List<List<string>> _Rows = new List<List<string>>();

        /// <summary>
        /// 行数
        /// </summary>
        public int RowCount
        {
            get { return _Rows.Count; }
        }

        /// <summary>
        /// 列数(最长一行的列数)
        /// </summary>
        public int ColCount
        {
            get
            {
                // Recomputed by walking every row on each call. The indexer getter calls it on
                // every read.
                int count = 0;
                foreach (List<string> row in _Rows)
                {
                    count = Math.Max(count, row.Count);
                }
                return count;
            }
        }

        /// <summary>
        /// 单元格；读取超出范围时抛出异常，写入时自动扩展行列
        /// </summary>
        public string this[int row, int col]
        {
            get
            {
                // The column bound is the widest row, not this row. With rows of 3 and 5 cells,
                // reading [1,4] passes the check and returns "" below.
                if (row < 1 || row > _Rows.Count || col < 1 || col > ColCount)
                {
                    throw new ArgumentOutOfRangeException("row,col", row + "," + col);
                }
                List<string> line = _Rows[row - 1];
                return col > line.Count ? string.Empty : line[col - 1];
            }
            set
            {
                // Writing [3,2] into an empty table creates rows 1 and 2 as empty lists and makes
                // row 3 contain "" and then the value.
                if (row < 1 || col < 1)
                {
                    throw new ArgumentOutOfRangeException("row,col", row + "," + col);
                }
                while (_Rows.Count < row)
                {
                    _Rows.Add(new List<string>());
                }
                List<string> line = _Rows[row - 1];
                while (line.Count < col)
                {
                    line.Add(string.Empty);
                }
                line[col - 1] = value;
            }
        }

        #region Load/Save
        /// <summary>
        /// 读取文件(encoding 为 null 时按 BOM，否则 UTF-8)
        /// </summary>
        public void Load(string path, Encoding encoding)
        {
            string text;
            // The true argument lets a byte-order mark override the given or default encoding.
            using (StreamReader reader = new StreamReader(path, encoding ?? Encoding.UTF8, true))
            {
                text = reader.ReadToEnd();
            }
            Parse(text);
        }

        /// <summary>
        /// 保存文件(encoding 为 null 时 UTF-8)
        /// </summary>
        public void Save(string path, Encoding encoding)
        {
            File.WriteAllText(path, ToString(), encoding ?? Encoding.UTF8);
        }

        /// <summary>
        /// 解析 CSV 文本，替换现有内容
        /// </summary>
        void Parse(string text)
        {
            // Parse is a character state machine: quoted is true between an opening quote and its
            // closing quote. Commas and line breaks inside quotes stay part of the field.
            _Rows.Clear();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        // A doubled quote inside a quoted field stands for one literal quote; a
                        // single quote ends quoting.
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            field.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    row.Add(field.ToString());
                    field.Length = 0;
                }
                else if (c == '\r' || c == '\n')
                {
                    // A CR LF pair counts as one break, and a lone CR or LF also ends the row. A
                    // blank line yields a row with one empty field.
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    row.Add(field.ToString());
                    field.Length = 0;
                    _Rows.Add(row);
                    row = new List<string>();
                }
                else
                {
                    field.Append(c);
                }
                i++;
            }
            // Keeps a final row with no trailing newline. A trailing newline adds no empty row:
            // "a,b\r\n" gives one row, while "a," gives "a" and "".
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                _Rows.Add(row);
            }
        }

        /// <summary>
        /// CSV 文本(行以 \r\n 结束)
        /// </summary>
        public override string ToString()
        {
            StringBuilder buff = new StringBuilder();
            foreach (List<string> row in _Rows)
            {
                for (int i = 0; i < row.Count; i++)
                {
                    if (i > 0)
                    {
                        buff.Append(',');
                    }
                    // Null cells are written as empty fields.
                    string value = row[i] ?? string.Empty;
                    // Only fields containing a comma, quote or line break are quoted, with inner
                    // quotes doubled, so Parse reads them back unchanged.
                    if (value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
                    {
                        buff.Append('"').Append(value.Replace("\"", "\"\"")).Append('"');
                    }
                    else
                    {
                        buff.Append(value);
                    }
                }
                // Every row, including the last, ends with CR LF; Parse does not turn that final
                // break into an extra row.
                buff.Append("\r\n");
            }
            return buff.ToString();
        }
        #endregion

        #region DataTable/Array
        /// <summary>
        /// 把表格的数据行从第 startRow 行起写入(覆盖原有单元格)
        /// </summary>
        public void AddDataTable(DataTable table, int startRow)
        {
            for (int r = 0; r < table.Rows.Count; r++)
            {
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    // Column names are not written, only values. DBNull converts to an empty
                    // string.
                    this[startRow + r, c + 1] = Convert.ToString(table.Rows[r][c]);
                }
            }
        }

        /// <summary>
        /// 取出表格：从 startRow 行到 maxRow 行、startCol 列到 maxCol 列(-1 为到最后)；
        /// columns 为逗号分隔的列名，依次对应各列，为空时列名为列号
        /// </summary>
        public DataTable GetDataTable(string columns, int startRow, int maxRow, int startCol, int maxCol)
        {
            // Negative or too large limits are clamped to the table's current size.
            if (maxRow < 0 || maxRow > RowCount)
            {
                maxRow = RowCount;
            }
            if (maxCol < 0 || maxCol > ColCount)
            {
                maxCol = ColCount;
            }

            string[] names = string.IsNullOrEmpty(columns) ? new string[0] : columns.Split(',');
            // With ColCount 5, startCol 2 and maxCol -1, four columns are taken. A columns
            // argument of "a,b" cuts that to two.
            int colCount = names.Length > 0 ? Math.Min(names.Length, maxCol - startCol + 1) : maxCol - startCol + 1;

            DataTable table = new DataTable();
            for (int c = 0; c < colCount; c++)
            {
                // Without names, each column is named after its source column number, for example
                // "2" and "3".
                table.Columns.Add(names.Length > 0 ? names[c].Trim() : Convert.ToString(startCol + c));
            }
            for (int r = startRow; r <= maxRow; r++)
            {
                DataRow row = table.NewRow();
                for (int c = 0; c < colCount; c++)
                {
                    // Cells are read through the indexer, so positions past a short row's end come
                    // back as "".
                    row[c] = this[r, startCol + c];
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// 数组作为一行加到最后
        /// </summary>
        public void AddArray(ArrayList array)
        {
            List<string> row = new List<string>();
            foreach (object value in array)
            {
                // Null elements become empty strings; the row goes after the current last row.
                row.Add(Convert.ToString(value));
            }
            _Rows.Add(row);
        }
        #endregion
    }
}
