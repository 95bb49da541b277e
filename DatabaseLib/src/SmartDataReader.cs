/*
 * Wraps an OdbcDataReader and reads columns by name as typed values. Each Read method indexes the
 * reader by name and unboxes the value directly. The column's runtime type must therefore match
 * exactly, and a NULL column throws unless IsDbNull is checked first. The Secure variants catch
 * any failure and return a fallback. The wrapper never closes the reader; callers close it through
 * Reader, as GetDBSize does.
 */
using System;
using System.Data.Odbc;

namespace DatabaseLib
{
    public class SmartDataReader
    {
        OdbcDataReader m_reader;
        public OdbcDataReader Reader { get { return m_reader; } }

        public SmartDataReader(OdbcDataReader reader)
        {
            m_reader = reader;
        }

        public static SmartDataReader GetIstance(OdbcDataReader reader)
        {
            return new SmartDataReader(reader);
        }

        public bool HasRows()
        {
            return m_reader.HasRows;
        }

        public bool Read()
        {
            return m_reader.Read();
        }

        public ushort ReadUshort(string columnName)
        {
            // The value must be boxed as int; the int is then narrowed to ushort.
            return (ushort)(int)m_reader[columnName];
        }

        public short ReadShort(string columnName)
        {
            return (short)m_reader[columnName];
        }

        public ulong ReadULong(string columnName)
        {
            return (ulong)m_reader[columnName];
        }

        public long ReadLong(string columnName)
        {
            // A value boxed as int throws InvalidCastException here, even though it would fit in a
            // long.
            return (long)m_reader[columnName];
        }

        public int ReadInt(string columnName)
        {
            return (int)m_reader[columnName];
        }

        public string ReadString(string columnName)
        {
            return (string)m_reader[columnName];
        }

        public DateTime ReadDateTime(string columnName)
        {
            return (DateTime)m_reader[columnName];
        }

        public string ReadStringTrimmed(string columnName)
        {
            return ((string)m_reader[columnName]).Trim();
        }

        public byte ReadByte(string columnName)
        {
            return (byte)m_reader[columnName];
        }

        public byte[] ReadBlob(string columnName)
        {
            return (byte[])m_reader[columnName];
        }

        public bool IsDbNull(string columnName)
        {
            return typeof(System.DBNull).IsInstanceOfType(m_reader[columnName]);
        }

        public double ReadDouble(string columnName)
        {
            return (double)m_reader[columnName];
        }

        public double ReadDoubleFromDecimal(string columnName)
        {
            return Decimal.ToDouble((decimal)m_reader[columnName]);
        }

        public ulong ReadULongFromDecimal(string columnName)
        {
            // Decimal.ToUInt64 drops any fraction and throws OverflowException outside the ulong
            // range.
            return Decimal.ToUInt64((decimal)m_reader[columnName]);
        }

        public decimal ReadDecimal(string columnName)
        {
            return (decimal)m_reader[columnName];
        }

        public bool ReadBool(string columnName)
        {
            // The column must be boxed as short; only 1 gives true, so 2 reads as false.
            return ((short)m_reader[columnName]) == 1;
        }

        /// <summary>
        /// Any failure, DBNull included, returns 0 instead of throwing.
        /// </summary>
        public double ReadDoubleSecure(string columnName)
        {
            try
            {
                return ReadDouble(columnName);
            }
            catch (Exception) { return 0; }
        }

        public double ReadLongSecure(string columnName)
        {
            try
            {
                return ReadLong(columnName);
            }
            catch (Exception) { return 0; }
        }

        /// <summary>
        /// On any failure, DBNull included, the current time is returned, so a NULL cannot be told
        /// apart from a real value.
        /// </summary>
        public DateTime ReadDateTimeSecure(string columnName)
        {
            try
            {
                return ReadDateTime(columnName);
            }
            catch (Exception) { return DateTime.Now; }
        }
    }
}
