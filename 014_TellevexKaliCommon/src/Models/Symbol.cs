/*
 * Symbol is a mutable record with four string properties and value equality over all of them.
 * Equals and GetHashCode agree: symbols that compare equal share Ticker and ScCode, so they hash
 * alike. This lets symbols serve as keys in hash-based collections.
 */
namespace Tellevex.Kali.Common.Models
{
    /// <summary>
    /// Represents a valid trading entity that users can subscribe to
    /// </summary>
    public class Symbol
    {
        public Symbol()
        {
        }

        public Symbol(string ticker, string name, string exchange, string scCode)
        {
            Ticker = ticker;
            Name = name;
            Exchange = exchange;
            ScCode = scCode;
        }

        public string Ticker { get; set; }
        public string Name { get; set; }
        public string Exchange { get; set; }
        public string ScCode { get; set; }

        /// <summary>
        /// A null argument or a non-Symbol argument is unequal. String comparisons are ordinal and
        /// case-sensitive, and two null fields count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Symbol other = obj as Symbol;     

            if (other == null)
            {
                return false;
            }
           
            if (this.Exchange != other.Exchange)
            {
                return false;
            }

            if (this.Name != other.Name)
            {
                return false;
            }

            if (this.ScCode != other.ScCode)
            {
                return false;
            }

            if (this.Ticker != other.Ticker)
            {
                return false;
            }

            return true;           
        }
        /// <summary>
        /// Only Ticker and ScCode are hashed, and Equals checks both of them. So Ticker "AB" with
        /// ScCode "C" collides with Ticker "A" with ScCode "BC", yet the two stay unequal.
        /// </summary>
        public override int GetHashCode()
        {
            return (Ticker + ScCode).GetHashCode();
        }
    }
}
