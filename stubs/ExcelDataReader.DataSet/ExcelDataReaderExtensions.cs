// Stand-in for ExcelDataReader.DataSet (not served by the package registry): only the members this program calls.
using System;
using System.Collections.Generic;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataSetConfiguration
    {
        /// <summary>Asked once per sheet, with the reader on that sheet, for how to read it.</summary>
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public class ExcelDataTableConfiguration
    {
        /// <summary>The first row gives the column names instead of being data.</summary>
        public bool UseHeaderRow { get; set; }

        /// <summary>Asked once per column, with the reader on the first row: false leaves the column out.</summary>
        public Func<IExcelDataReader, int, bool> FilterColumn { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        /// <summary>Reads every sheet, from the start, into a DataTable named after the sheet.</summary>
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            configuration ??= new ExcelDataSetConfiguration();
            reader.Reset();

            var result = new DataSet();
            do
            {
                var tableConfiguration = configuration.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                var table = ReadTable(reader, tableConfiguration);
                if (result.Tables.Contains(table.TableName))
                {
                    table.TableName += "_" + result.Tables.Count;
                }

                result.Tables.Add(table);
            }
            while (reader.NextResult());

            result.AcceptChanges();
            return result;
        }

        private static DataTable ReadTable(IExcelDataReader reader, ExcelDataTableConfiguration configuration)
        {
            var table = new DataTable(reader.Name ?? string.Empty);
            var columns = new List<int>();
            var first = true;

            while (reader.Read())
            {
                if (first)
                {
                    first = false;
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        if (configuration.FilterColumn != null && !configuration.FilterColumn(reader, i))
                        {
                            continue;
                        }

                        var name = configuration.UseHeaderRow ? Convert.ToString(reader.GetValue(i)) : null;
                        table.Columns.Add(UniqueName(table, string.IsNullOrEmpty(name) ? "Column" + i : name), typeof(object));
                        columns.Add(i);
                    }

                    if (configuration.UseHeaderRow)
                    {
                        continue;
                    }
                }

                var row = table.NewRow();
                for (var c = 0; c < columns.Count; c++)
                {
                    row[c] = columns[c] < reader.FieldCount ? reader.GetValue(columns[c]) ?? DBNull.Value : DBNull.Value;
                }

                table.Rows.Add(row);
            }

            return table;
        }

        private static string UniqueName(DataTable table, string name)
        {
            var unique = name;
            for (var n = 2; table.Columns.Contains(unique); n++)
            {
                unique = name + "_" + n;
            }

            return unique;
        }
    }
}
