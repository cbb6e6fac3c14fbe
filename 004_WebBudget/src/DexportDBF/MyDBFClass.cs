using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DexportDBF
{
    /// <summary>
    /// Запись таблицы DBF (dBase III) построчно: поля по типам ExportDBF.getStrFieldTypeName
    /// (Int, Char(n), Memo, Currency, Logical, DateTime), текст в кодировке 866.
    /// </summary>
    public interface IMyDBF
    {
        void Init(string fileName);
        void AddField(string name, string type);
        void CreateTable();
        void AddRow();
        void SetFieldValue(string name, string value);
        void SaveRow();
        void EndSave();
        void Destroy();
    }

    /// <summary>
    /// Rows are kept in memory until EndSave, which creates the file and overwrites any existing
    /// one. Call order: Init, AddField for each field, CreateTable, then AddRow, SetFieldValue and
    /// SaveRow per row, then EndSave.
    /// </summary>
    public class MyDBFClass : IMyDBF
    {
        private class Field
        {
            public string Name;
            public char Type;
            public int Length;
            public int Decimals;
        }

        private readonly List<Field> m_fields = new List<Field>();
        /// <summary>
        /// Keys are compared ignoring case.
        /// </summary>
        private readonly Dictionary<string, string> m_row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<byte[]> m_rows = new List<byte[]>();
        private readonly Encoding m_encoding = Encoding.GetEncoding(866);
        private string m_fileName;

        public void Init(string fileName)
        {
            m_fileName = fileName.Replace('\\', Path.DirectorySeparatorChar);
        }

        public void AddField(string name, string type)
        {
            // Names are cut to 10 characters, the same cut SetFieldValue applies, so long names
            // still match. Two fields sharing their first 10 characters read the same row value.
            // Unknown types become Char(254).
            var field = new Field { Name = name.Length > 10 ? name.Substring(0, 10) : name, Type = 'C', Length = 254 };
            if (type == "Int") { field.Type = 'N'; field.Length = 18; }
            else if (type == "Currency") { field.Type = 'N'; field.Length = 18; field.Decimals = 4; }
            else if (type == "Logical") { field.Type = 'L'; field.Length = 1; }
            else if (type == "DateTime") { field.Type = 'D'; field.Length = 8; }
            else if (type.StartsWith("Char(")) field.Length = Math.Max(1, int.Parse(type.Substring(5, type.Length - 6)));
            m_fields.Add(field);
        }

        public void CreateTable()
        {
            m_rows.Clear();
        }

        public void AddRow()
        {
            m_row.Clear();
        }

        public void SetFieldValue(string name, string value)
        {
            m_row[name.Length > 10 ? name.Substring(0, 10) : name] = value;
        }

        public void SaveRow()
        {
            // Each record starts with one space byte, which is the 1 counted in recordLength.
            var record = new List<byte> { (byte)' ' };
            foreach (Field field in m_fields)
            {
                string value;
                // A field not set for this row is written blank, except Logical, which becomes F.
                m_row.TryGetValue(field.Name, out value);
                value = value ?? string.Empty;
                if (field.Type == 'D')
                {
                    DateTime date;
                    value = DateTime.TryParse(value, out date) ? date.ToString("yyyyMMdd") : string.Empty;
                }
                else if (field.Type == 'L')
                    value = value == "True" || value == "1" ? "T" : "F";
                else if (field.Type == 'N')
                {
                    decimal number;
                    // Parsed in the current culture and written with an invariant dot. Under
                    // ru-RU, "12,5" becomes "12.5000" in a Currency field. Text that does not
                    // parse is written blank.
                    value = decimal.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out number)
                        ? number.ToString(field.Decimals > 0 ? "F" + field.Decimals : "F0", CultureInfo.InvariantCulture) : string.Empty;
                }
                // Numbers are right-aligned and other values left-aligned. Array.Resize then cuts
                // anything longer than the field at the right.
                byte[] bytes = m_encoding.GetBytes(field.Type == 'N' ? value.PadLeft(field.Length) : value.PadRight(field.Length));
                Array.Resize(ref bytes, field.Length);
                record.AddRange(bytes);
            }
            m_rows.Add(record.ToArray());
        }

        public void EndSave()
        {
            // For example, an Int field and a Char(20) field give 1 + 18 + 20 = 39.
            int recordLength = 1;
            foreach (Field field in m_fields) recordLength += field.Length;
            using (var writer = new BinaryWriter(File.Create(m_fileName)))
            {
                DateTime now = DateTime.Now;
                writer.Write((byte)0x03);
                // The year is stored in one byte as years since 1900.
                writer.Write((byte)(now.Year - 1900));
                writer.Write((byte)now.Month);
                writer.Write((byte)now.Day);
                writer.Write(m_rows.Count);
                // The header is 32 bytes, plus 32 bytes per field, plus the terminator byte
                // written below. With 3 fields that is 129.
                writer.Write((short)(32 + 32 * m_fields.Count + 1));
                writer.Write((short)recordLength);
                writer.Write(new byte[20]);
                foreach (Field field in m_fields)
                {
                    byte[] name = new byte[11];
                    // The name is upper-cased and written as ASCII into 11 zero-filled bytes.
                    // Names are at most 10 characters, so at least one zero byte follows.
                    // Non-ASCII characters become '?'.
                    Encoding.ASCII.GetBytes(field.Name.ToUpper(), 0, field.Name.Length, name, 0);
                    writer.Write(name);
                    writer.Write((byte)field.Type);
                    writer.Write(new byte[4]);
                    writer.Write((byte)field.Length);
                    writer.Write((byte)field.Decimals);
                    writer.Write(new byte[14]);
                }
                // This byte closes the field list and is the +1 in the header length.
                writer.Write((byte)0x0D);
                foreach (byte[] row in m_rows) writer.Write(row);
                writer.Write((byte)0x1A);
            }
        }

        /// <summary>
        /// The row buffer and file name are kept. Fields must be added again before the next table.
        /// </summary>
        public void Destroy()
        {
            m_fields.Clear();
            m_rows.Clear();
        }
    }
}
