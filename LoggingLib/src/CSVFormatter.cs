/*
 * Writes values as CSV fields on a stream. Each value is written as its ToString text with
 * separators escaped, or as Base64 of its BinaryFormatter bytes when wrapped in BinaryObject, and
 * is then followed by a field or row separator. InitializeStream writes a header row from a list
 * of names. The two-argument IFormatter.Serialize writes a field that is not last in its row. Each
 * write creates its own StreamWriter and flushes it, so no text stays buffered between calls.
 */
using System;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class CSVFormatter : IFormatter
{
    #region Formatter Members

    /// <summary>
    /// Marks a value to be binary-serialized and Base64-encoded instead of being written with
    /// ToString.
    /// </summary>
    public class BinaryObject
    {
        public object Container
        {
            get
            {
                return m_container;
            }
        }

        public BinaryObject(object Container)
        {
            m_container = Container;
        }

        private object m_container;
    }

    protected const string FIELD_SEPARATOR = ";";
    protected const string ROW_SEPARATOR = "\r\n";

    public CSVFormatter()
        : this(new StreamingContext(StreamingContextStates.All))
    {
    }

    public CSVFormatter(StreamingContext context)
    {
        m_context = context;
        m_bFormatter = new BinaryFormatter();
    }

    /// <summary>
    /// Writes each name except the last followed by ";", and the last followed by "\r\n"; for
    /// example ("A","B") gives "A;B\r\n". An empty array makes fields[fields.Length - 1] throw
    /// IndexOutOfRangeException.
    /// </summary>
    public void InitializeStream(Stream serializationStream, params string[] fields)
    {
        for (int i = 0; i < fields.Length - 1; i++)
            Serialize(serializationStream, fields[i]);

        Serialize(serializationStream, fields[fields.Length - 1], true);
    }

    public void Serialize(Stream serializationStream, object graph, bool lastRowElement)
    {
        if (graph is BinaryObject)
        {
            // In Base64, perché i byte non contengano separatori del CSV
            MemoryStream ms = new MemoryStream();
            m_bFormatter.Serialize(ms, ((BinaryObject)graph).Container);
            StreamWriter sw = new StreamWriter(serializationStream);
            sw.Write(Convert.ToBase64String(ms.ToArray()));
            sw.Flush();
        }
        else
        {
            StreamWriter sw = new StreamWriter(serializationStream);
            // Escaping replaces ";" with "\" and "\r\n" with "|", so "a;b\r\nc" is written as
            // "a\b|c". A lone "\n" is left unchanged. graph must not be null, because ToString is
            // called on it.
            string data = graph.ToString().Replace(FIELD_SEPARATOR, "\\").Replace(ROW_SEPARATOR, "|");
            sw.Write(data);
            sw.Flush();
        }

        // Indica che questo campo è l'ultimo di questa riga...
        StreamWriter sw2 = new StreamWriter(serializationStream);
        if (!lastRowElement)
            sw2.Write(FIELD_SEPARATOR);
        else
            sw2.Write(ROW_SEPARATOR);

        sw2.Flush();
    }

    #endregion

    #region IFormatter Members

    public System.Runtime.Serialization.SerializationBinder Binder
    {
        get
        {
            return m_binder;
        }
        set
        {
            m_binder = value;
        }
    }

    public System.Runtime.Serialization.StreamingContext Context
    {
        get
        {
            return m_context;
        }
        set
        {
            m_context = value;
        }
    }

    public object Deserialize(System.IO.Stream serializationStream)
    {
        throw new Exception("The method or operation is not implemented.");
    }

    public void Serialize(System.IO.Stream serializationStream, object graph)
    {
        Serialize(serializationStream, graph, false);
    }

    public System.Runtime.Serialization.ISurrogateSelector SurrogateSelector
    {
        get
        {
            return m_surrogateSelector;
        }
        set
        {
            m_surrogateSelector = value;
        }
    }

    #endregion

    private SerializationBinder m_binder;
    private StreamingContext m_context;
    private ISurrogateSelector m_surrogateSelector;
    private BinaryFormatter m_bFormatter;
}
