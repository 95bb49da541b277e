/*
 * Holds one incoming or outgoing sms as a mutable record passed between gateway and commanders.
 * The constructors fix text, priority, direction and flash flag, which have no setters afterwards,
 * while ID, timestamp, sender, recipient, error and message reference can be set later. Each
 * instance gets a new GUID string at construction, so two objects built from the same data still
 * have different keys.
 */
using System;

namespace SmsServer.Communication
{
    /// <summary>
    /// Un sms in entrata o in uscita, come passa tra gateway e commander.
    /// </summary>
    public class EntitySms
    {
        /// <summary>
        /// In_Entrata is 0 and In_Uscita is 1, and ToString prints the member name.
        /// </summary>
        public enum TipoSms
        {
            In_Entrata, In_Uscita
        }

        private ulong m_ID;
        private string m_Testo;
        private DateTime m_Timestamp;
        private PhoneNumber m_Mittente;
        private PhoneNumber m_Destinatario;
        private byte m_Priorita;
        private TipoSms m_Tipo;
        private bool m_FlashSms;
        /// <summary>
        /// Null until a caller assigns it; nothing in this class clears it.
        /// </summary>
        private Exception m_Error;
        private byte m_SentSimID;
        private string m_ObjectGuid;

        /// <summary>
        /// Passes ID 0 and flash off to the full constructor, which still creates the GUID.
        /// </summary>
        public EntitySms(string testo, DateTime timestamp, PhoneNumber mittente, PhoneNumber destinatario, byte priorita, TipoSms tipo)
            : this(0, testo, timestamp, mittente, destinatario, priorita, tipo, false)
        {
        }

        public EntitySms(ulong id, string testo, DateTime timestamp, PhoneNumber mittente, PhoneNumber destinatario, byte priorita, TipoSms tipo, bool flashSms)
        {
            m_ID = id;
            m_Testo = testo;
            m_Timestamp = timestamp;
            m_Mittente = mittente;
            m_Destinatario = destinatario;
            m_Priorita = priorita;
            m_Tipo = tipo;
            // Priority and direction are stored here only, since no property exposes them.
            m_FlashSms = flashSms;
            // Chiave con cui il WebCommanderSender ritrova la richiesta http dell'sms.
            m_ObjectGuid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 0 finché il MySqlCommander non ha salvato o letto l'sms nel db.
        /// </summary>
        public ulong ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public string Testo
        {
            get { return m_Testo; }
        }

        public DateTime Timestamp
        {
            get { return m_Timestamp; }
            set { m_Timestamp = value; }
        }

        public PhoneNumber Mittente
        {
            get { return m_Mittente; }
            set { m_Mittente = value; }
        }

        public PhoneNumber Destinatario
        {
            get { return m_Destinatario; }
            set { m_Destinatario = value; }
        }

        public bool FlashSms
        {
            get { return m_FlashSms; }
        }

        /// <summary>
        /// L'errore dell'ultimo invio fallito.
        /// </summary>
        public Exception Error
        {
            get { return m_Error; }
            set { m_Error = value; }
        }

        /// <summary>
        /// Il message reference restituito dal modem all'invio.
        /// </summary>
        public byte SentSimID
        {
            get { return m_SentSimID; }
            set { m_SentSimID = value; }
        }

        public string ObjectGuid
        {
            get { return m_ObjectGuid; }
        }

        /// <summary>
        /// Una riga per campo, separate da "\n\r".
        /// </summary>
        public override string ToString()
        {
            // A null sender or recipient prints an empty value instead of throwing. The timestamp
            // is formatted with the current culture through string concatenation. Error, SentSimID
            // and ObjectGuid are left out. For example, an sms with ID 0 starts with "ID:
            // 0\n\rTipo: In_Entrata".
            return "ID: " + m_ID +
                "\n\rTipo: " + m_Tipo +
                "\n\rMittente: " + (m_Mittente != null ? m_Mittente.CompleteNumber : "") +
                "\n\rDestinatario: " + (m_Destinatario != null ? m_Destinatario.CompleteNumber : "") +
                "\n\rData: " + m_Timestamp +
                "\n\rPriorita: " + m_Priorita +
                "\n\rFlash: " + m_FlashSms +
                "\n\rTesto: " + m_Testo;
        }
    }
}
