// Stand-in for LinqToExcel (ExcelQueryFactory over the ACE OLE DB driver, Windows only): the worksheets
// of an .xls/.xlsx file are read through the ExcelDataReader package instead.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ExcelDataReader;

namespace LinqToExcel
{
    /// <summary>Opens an Excel workbook and reads its worksheets.</summary>
    public class ExcelQueryFactory : IDisposable
    {
        readonly Stream stream;
        readonly IExcelDataReader reader;

        public ExcelQueryFactory(string fileName)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); // .xls (BIFF) text uses Windows code pages
            stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            reader = ExcelReaderFactory.CreateReader(stream);
        }

        /// <summary>The names of the worksheets, in workbook order.</summary>
        public IEnumerable<string> GetWorksheetNames()
        {
            List<string> names = new List<string>();
            reader.Reset();
            do names.Add(reader.Name); while (reader.NextResult());
            return names;
        }

        /// <summary>Every row of the worksheet, the first one included (no header row).</summary>
        public IQueryable<RowNoHeader> WorksheetNoHeader(string worksheetName)
        {
            List<RowNoHeader> rows = new List<RowNoHeader>();
            reader.Reset();
            do
            {
                if (reader.Name != worksheetName)
                    continue;
                while (reader.Read())
                    rows.Add(new RowNoHeader(Enumerable.Range(0, reader.FieldCount).Select(i => new Cell(reader.GetValue(i)))));
                break;
            } while (reader.NextResult());
            return rows.AsQueryable();
        }

        public void Dispose()
        {
            reader.Dispose();
            stream.Dispose();
        }
    }

    /// <summary>A worksheet row read without a header: its cells by column index.</summary>
    public class RowNoHeader : List<Cell>
    {
        public RowNoHeader(IEnumerable<Cell> cells) : base(cells) { }
    }

    /// <summary>One cell value.</summary>
    public class Cell
    {
        public Cell(object value) { Value = value; }

        public object Value { get; }

        public override string ToString() => Value?.ToString() ?? string.Empty;
    }
}
