using System;
using System.Text.RegularExpressions;

using SmsServer.Communication.CommunicationExceptions;

namespace SmsServer.Communication
{
	/// <summary>
	/// Encapsulate the phone number.
	/// </summary>
    public class PhoneNumber
    {
		/// <summary>
		/// An optional "+" with two digits, then 9 or 10 digits and nothing else; spaces or
		/// separators fail. Example: "+393471234567" gives iprefix "+39" and number "3471234567".
		/// </summary>
		const string PHONE_NUMBER_REGEX = @"^(?<iprefix>\+\d{2})?(?<number>\d{9,10})$";

		Regex		m_phoneNumberRegex;

		CountryNumber	m_internationalPrefix;
		string			m_operatorPrefix;
		string			m_number;

        string m_customNumber;

		/// <summary>
		/// Gets an empty PhoneNumber.
		/// </summary>
        public static PhoneNumber NoNumber
        {
            // Returns a new instance on every read, so two NoNumber values are never the same
            // reference.
            get { return new PhoneNumber(""); }
        }
		
		/// <summary>
		/// The international prefix of the phone number.
		/// </summary>
		public CountryNumber InternationalPrefix
        {
            get { return m_internationalPrefix; }
        }
		
		/// <summary>
		/// The operator prefix of the phone number.
		/// </summary>
		public string OperatorPrefix
        {
            get { return m_operatorPrefix; }
        }

		/// <summary>
		/// The number itself.
		/// </summary>
        public string Number
		{
			get { return m_number; }
		}

		/// <summary>
		/// The complete number, including all the prefixes.
		/// </summary>
		public string CompleteNumber
		{
			get 
			{
                if (m_internationalPrefix == CountryNumber.CUSTOM)
                    return m_customNumber;
                else
				    return ("+" + ((int)m_internationalPrefix).ToString() + m_operatorPrefix.ToString() + m_number.ToString());
			
			}
		}
		
		/// <summary>
		/// Create a PhoneNumber from the standard number string. Italian numbers handling.
		/// </summary>
		/// <param name="number">
		public PhoneNumber(string number) : this( number, CountryNumber.ITALY) {}
		
		/// <summary>
		/// </summary>
		/// <param name="number">
		/// A <see cref="System.String"/>
		/// </param>
		/// <param name="prefix">
		/// A <see cref="PhoneNumber.CountryNumber"/>
		/// </param>
		public PhoneNumber(string number, CountryNumber country )
		{

			m_phoneNumberRegex = new Regex(PHONE_NUMBER_REGEX);

            // Null number case.
            if( number == "" || country == CountryNumber.CUSTOM)
            {
                // An empty string or CUSTOM skips parsing; CompleteNumber then returns the string
                // exactly as given.
                this.m_internationalPrefix = CountryNumber.CUSTOM;
                this.m_customNumber = number;
            }
            else
                switch(country)
                {
                    case CountryNumber.ITALY:
                        ReadNumber_IT(number, country);
                        break;
                }
		}

        public static bool isValidNumber(string number, CountryNumber country)
        {
            if (number == "")
                return false;

            Regex regex = new Regex(PHONE_NUMBER_REGEX);

            Match match = regex.Match(number);

            return match.Success;
        }

        public static bool isValidNumber(string number)
        {
            return isValidNumber(number, CountryNumber.ITALY);
        }

        bool ReadNumber_IT(string number, CountryNumber country)
        {
            if (number == "")
                return false;

            Match matchRegex = m_phoneNumberRegex.Match(number);

            //If has international prefix, get it.
            if (matchRegex.Success && matchRegex.Groups["iprefix"].Value != "")
            {
                // short.Parse accepts the leading "+", so "+39" becomes 39; any other two-digit
                // prefix is kept as an unnamed enum value.
                this.m_internationalPrefix = (CountryNumber)short.Parse(matchRegex.Groups["iprefix"].Value);

                // The first three digits are the operator prefix: "3471234567" splits into "347"
                // and "1234567".
                this.m_operatorPrefix = matchRegex.Groups["number"].Value.Substring(0, 3);

                this.m_number = matchRegex.Groups["number"].Value.Substring(3);

                return true;
            }

            //If does not have an international prefix, set it to the chosen one.
            if (matchRegex.Success)
            {
                this.m_internationalPrefix = CountryNumber.ITALY;

                this.m_operatorPrefix = matchRegex.Groups["number"].Value.Substring(0, 3);

                this.m_number = matchRegex.Groups["number"].Value.Substring(3);

                // The result only tells whether a prefix was present; the constructor ignores it.
                return false;
            }

            // If expression recognition failed, throw CommunicationException.
            throw new CommunicationException("Numero di telefono non valido.\n" + number);
        }

        public enum CountryNumber : int
        {
            ITALY = 39,
            /// <summary>
            /// 400 lies outside the two-digit range the pattern allows, so a parsed prefix never
            /// equals CUSTOM.
            /// </summary>
            CUSTOM = 400
        }
	    
    }
}
