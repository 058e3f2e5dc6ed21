// Stand-in for FlexCel's XlsFile: reads .xls and .xlsx workbooks through ExcelDataReader and
// offers the read-only members the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using ExcelDataReader;

namespace FlexCel.XlsAdapter
{
    /// <summary>
    /// A workbook read whole into memory when it is constructed. Sheets, rows and columns are
    /// numbered from 1, as in FlexCel.
    /// </summary>
    public class XlsFile
    {
        private readonly List<string> sheetNames = new List<string>();
        private readonly List<List<object[]>> sheets = new List<List<object[]>>();

        public XlsFile(string fileName)
        {
            using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (int col = 0; col < row.Length; col++)
                        {
                            row[col] = Normalize(reader.GetValue(col));
                        }
                        rows.Add(row);
                    }
                    sheetNames.Add(reader.Name);
                    sheets.Add(rows);
                }
                while (reader.NextResult());
            }
        }

        public int SheetCount => sheets.Count;

        public string GetSheetName(int sheetIndex) => sheetNames[CheckSheet(sheetIndex) - 1];

        /// <summary>
        /// The value of a cell: a string, a double, a bool, a DateTime for a date-formatted
        /// cell, or null when the cell is empty. XF is set to 0, since formats are not kept.
        /// </summary>
        public object GetCellValue(int sheet, int row, int col, ref int XF)
        {
            var rows = sheets[CheckSheet(sheet) - 1];
            XF = 0;
            if (row < 1 || row > rows.Count || col < 1 || col > rows[row - 1].Length)
            {
                return null;
            }
            return rows[row - 1][col - 1];
        }

        private int CheckSheet(int sheet)
        {
            if (sheet < 1 || sheet > sheets.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(sheet), sheet, $"The workbook has sheets 1 to {sheets.Count}.");
            }
            return sheet;
        }

        private static object Normalize(object value)
        {
            switch (value)
            {
                case null:
                case string _:
                case bool _:
                case DateTime _:
                case double _:
                    return value;
                case TimeSpan span:
                    return span.TotalDays;
                case IConvertible number:
                    return number.ToDouble(System.Globalization.CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }
}
